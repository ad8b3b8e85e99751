/*
 * Builds Lucene MoreLikeThis queries that find documents resembling either a document already in
 * the index, found by its location, or a piece of free text. It also builds a collector that keeps
 * only a fixed number of top-scored hits. The constructor used decides which source applies.
 * BuildQuery runs the base step, sets up MoreLikeThis with the index reader and analyzer, the
 * fields marked as similarity fields, a fixed stop word set and a two-character minimum word
 * length, then branches on the similarity type. Static helpers compute a running mean and sample
 * variance of scores and a normal density from them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using ValvaRo.Search;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Lucene.Net.Queries.Mlt;
using Pellenex.Diagnostics;

namespace Cyredor.Search
{
    /// <summary>
    /// Query runner to encapsulate similarity queries on the lucene back end.
    /// </summary>
    public class QuerySimilarityRunner : QueryProcessor
    {
        /// <summary>
        /// Text to compare against; only the text constructor sets it, and only the value branch of
        /// BuildQuery reads it.
        /// </summary>
        private string m_documentText;
        /// <summary>
        /// Location of the indexed document to compare against; only the location constructor sets
        /// it, and BuildQuery resolves it to a document number.
        /// </summary>
        private Location m_documentLocation;
        /// <summary>
        /// Chooses the BuildQuery branch; the constructor fixes it unless a subclass uses the
        /// SimilarityType setter.
        /// </summary>
        private SimilarityQueryType m_similarityType;
        /// <summary>
        /// Number of top hits that BuildCollector keeps; it is passed unchecked to
        /// TopScoreDocCollector.Create.
        /// </summary>
        private int m_sampleSize;

        #region New Methods
        /// <summary>
        /// Utility method to calculate the mean and variance of query results
        /// </summary>
        /// <param name="values">Query scores to series</param>
        /// <returns>Mean and variance</returns>
        public static Tuple<Single, Single> CalculateVariance(IEnumerable<Single> values)
        {
            // Welford's single-pass method updates the mean and the sum of squared deviations for
            // each value, so the sequence is enumerated once and no running total is kept. For 2,
            // 4, 6 the mean goes 2, 3, 4 and sSquared goes 0, 2, 8, giving a variance of 8 / 2 =
            // 4.
            int count = 0;
            Single mean = 0;
            Single sSquared = 0;

            foreach (Single value in values)
            {
                count++;
                Single difference = value - mean;
                mean = (difference / count) + mean;
                // The old difference times the distance from the updated mean is exactly how much
                // this value adds to the squared-deviation sum.
                sSquared = (value - mean) * difference + sSquared;
            }

            // Divides by count - 1 to give the sample variance; one value gives 0 through the
            // guard, and an empty sequence gives mean 0 and 0 divided by -1, a negative zero.
            return new Tuple<Single, Single>(mean, count == 1 ? 0 : sSquared / (count - 1));
        }

        /// <summary>
        /// Gaussian normal distribution function
        /// </summary>
        /// <param name="mean">Mean of dataset</param>
        /// <param name="variance">Square of standard deviatiion</param>
        /// <param name="x">Value to calculate density for</param>
        /// <returns>Density value</returns>
        public static double CalculateNormalDistribution(Single mean, Single variance, Single x)
        {
            // Evaluates exp(-(x - mean)^2 / (2 * variance)) / sqrt(2 * pi * variance). For mean 0,
            // variance 1 and x 0 the result is 1 / sqrt(2 * pi), about 0.399. A variance of zero,
            // which CalculateVariance returns for a single value, makes both the exponent and the
            // coefficient divide by zero and yields NaN.
            double difference = x - mean;
            double v = variance * 2;
            double expCoefficient = 1.0 / Math.Sqrt(v * Math.PI);
            return Math.Exp(-difference * difference / v) * expCoefficient;
        }
        #endregion

        #region Runtime Methods
        /// <summary>
        /// Builds the query id to search on
        /// </summary>
        protected virtual int BuildDocumentId(Location documentLocation)
        {
            // -1 means no document number has been read yet.
            int id = -1;
            // Looks up the entries stored for this location; exactly one hit is required, so a
            // missing entry and a duplicated entry both stop the query build with
            // IndexerException.
            TopDocs hits = Searcher.GetLocationHits(IndexData.FieldConfigurations, IndexData.Searcher,
                IndexData.Analyzer, documentLocation);

            if (hits.TotalHits == 0)
            {
                throw new IndexerException("Missing entry in index");
            }
            else if (hits.TotalHits > 1)
            {
                throw new IndexerException("Duplicate entries in index");
            }

            ScoreDoc[] resultDocs = hits.ScoreDocs;

            // With TotalHits equal to one the array holds at most one entry, so the loop takes
            // that hit's internal document number; an empty array leaves -1 and throws below.
            for (int counter = 0; counter < resultDocs.Length; counter++)
            {
                id = resultDocs[counter].Doc;
            }

            if (id == -1)
            {
                throw new IndexerException("Invalid document Id obtained");
            }

            // Keeps the runner reachable until this point; MoreLikeThis.Like reads the returned
            // number as a document in IndexData.Reader.
            GC.KeepAlive(this);
            return id;
        }
        /// <summary>
        /// Builds the queries by source type
        /// </summary>
        protected override void BuildQuery()
        {
            // The base step runs before the MoreLikeThis setup and before Query is assigned here.
            base.BuildQuery();

            MoreLikeThis similarity = new MoreLikeThis(IndexData.Reader);
            similarity.Analyzer = IndexData.Analyzer;

            // If no field is configured with SimilarityFieldType.Yes the array is empty, and the
            // value branch fails on FieldNames[0] with IndexOutOfRangeException.
            List<string> fieldNames = new List<string>(SimilarityFieldNames);
            similarity.FieldNames = fieldNames.ToArray();
            // The property getter rebuilds the stop word set, so each query build gets a new set.
            similarity.StopWords = SimilarityStopWords;
            // Terms shorter than two characters are ignored when query terms are chosen.
            similarity.MinWordLen = 2;

            // There is no default branch, so any other type value leaves Query as it was before
            // this switch.
            switch (m_similarityType)
            {
                case SimilarityQueryType.LocationSimilarity:
                    // Reads the virtual DocumentLocation property, so a subclass override changes
                    // which entry is looked up; zero or several hits make this throw.
                    Query = similarity.Like(BuildDocumentId(DocumentLocation));
                    break;
                case SimilarityQueryType.ValueSimilarity:
                    // Analyses the given text as if it were a document. A null DocumentText passes
                    // a null string into the StringReader.
                    // The first similarity field names the analysis; terms are still scored
                    // against every similarity field.
                    Query = similarity.Like(new StringReader(DocumentText), similarity.FieldNames[0]);
                    break;
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Builds the collector to capture scored query results
        /// </summary>
        protected override void BuildCollector()
        {
            // Only go for the top X results to prevent query explosion
            Collector = TopScoreDocCollector.Create(m_sampleSize, false);
            GC.KeepAlive(this);
        }
        #endregion

        #region Initialisation
        /// <summary>
        /// Compares against an indexed document; the text field stays null, which matters only if
        /// the type is later switched to value similarity.
        /// </summary>
        public QuerySimilarityRunner(Index indexData, Location documentLocation, int sampleSize)
            : base(indexData)
        {
            m_documentLocation = documentLocation;
            m_similarityType = SimilarityQueryType.LocationSimilarity;
            m_sampleSize = sampleSize;
        }

        /// <summary>
        /// Compares against free text that need not be in the index; the location stays unset.
        /// </summary>
        public QuerySimilarityRunner(Index indexData, String documentText, int sampleSize)
            : base(indexData)
        {
            m_documentText = documentText;
            m_similarityType = SimilarityQueryType.ValueSimilarity;
            m_sampleSize = sampleSize;
        }

        /// <summary>
        /// Creates the stop word list
        /// </summary>
        /// <returns>Stop word set</returns>
        protected static ISet<String> BuildStopWords()
        {
            // Returns a new mutable set on every call. All entries are lowercase, so they match
            // only terms that the analyzer emits in lowercase.
            HashSet<string> stopWords = new HashSet<string>();

            #region Non-lucene stop words
            stopWords.Add("i");
            stopWords.Add("me");
            stopWords.Add("my");
            stopWords.Add("myself");
            stopWords.Add("we");
            stopWords.Add("our");
            stopWords.Add("ours");
            stopWords.Add("ourselves");
            stopWords.Add("you");
            stopWords.Add("your");
            stopWords.Add("yours");
            stopWords.Add("yourself");
            stopWords.Add("yourselves");
            stopWords.Add("he");
            stopWords.Add("him");
            stopWords.Add("his");
            stopWords.Add("himself");
            stopWords.Add("she");
            stopWords.Add("her");
            stopWords.Add("hers");
            stopWords.Add("herself");
            stopWords.Add("it");
            stopWords.Add("its");
            stopWords.Add("itself");
            stopWords.Add("they");
            stopWords.Add("them");
            stopWords.Add("their");
            stopWords.Add("theirs");
            stopWords.Add("themselves");
            stopWords.Add("what");
            stopWords.Add("which");
            stopWords.Add("who");
            stopWords.Add("whom");
            stopWords.Add("this");
            stopWords.Add("that");
            stopWords.Add("these");
            stopWords.Add("those");
            stopWords.Add("am");
            stopWords.Add("is");
            stopWords.Add("are");
            stopWords.Add("was");
            stopWords.Add("were");
            stopWords.Add("be");
            stopWords.Add("been");
            stopWords.Add("being");
            stopWords.Add("have");
            stopWords.Add("has");
            stopWords.Add("had");
            stopWords.Add("having");
            stopWords.Add("do");
            stopWords.Add("does");
            stopWords.Add("did");
            stopWords.Add("doing");
            stopWords.Add("would");
            stopWords.Add("should");
            stopWords.Add("could");
            stopWords.Add("ought");
            // Contractions keep their apostrophes, so they match only when the analyzer leaves the
            // apostrophe inside a single token.
            stopWords.Add("i'm");
            stopWords.Add("you're");
            stopWords.Add("he's");
            stopWords.Add("she's");
            stopWords.Add("it's");
            stopWords.Add("we're");
            stopWords.Add("they're");
            stopWords.Add("i've");
            stopWords.Add("you've");
            stopWords.Add("we've");
            stopWords.Add("they've");
            stopWords.Add("i'd");
            stopWords.Add("you'd");
            stopWords.Add("he'd");
            stopWords.Add("she'd");
            stopWords.Add("we'd");
            stopWords.Add("they'd");
            stopWords.Add("i'll");
            stopWords.Add("you'll");
            stopWords.Add("he'll");
            stopWords.Add("she'll");
            stopWords.Add("we'll");
            stopWords.Add("they'll");
            stopWords.Add("isn't");
            stopWords.Add("aren't");
            stopWords.Add("wasn't");
            stopWords.Add("weren't");
            stopWords.Add("hasn't");
            stopWords.Add("haven't");
            stopWords.Add("hadn't");
            stopWords.Add("doesn't");
            stopWords.Add("don't");
            stopWords.Add("didn't");
            stopWords.Add("won't");
            stopWords.Add("wouldn't");
            stopWords.Add("shan't");
            stopWords.Add("shouldn't");
            stopWords.Add("can't");
            stopWords.Add("cannot");
            stopWords.Add("couldn't");
            stopWords.Add("mustn't");
            stopWords.Add("let's");
            stopWords.Add("that's");
            stopWords.Add("who's");
            stopWords.Add("what's");
            stopWords.Add("here's");
            stopWords.Add("there's");
            stopWords.Add("when's");
            stopWords.Add("where's");
            stopWords.Add("why's");
            stopWords.Add("how's");
            stopWords.Add("a");
            stopWords.Add("an");
            stopWords.Add("the");
            stopWords.Add("and");
            stopWords.Add("but");
            stopWords.Add("if");
            stopWords.Add("or");
            stopWords.Add("because");
            stopWords.Add("as");
            stopWords.Add("until");
            stopWords.Add("while");
            stopWords.Add("of");
            stopWords.Add("at");
            stopWords.Add("by");
            stopWords.Add("for");
            stopWords.Add("with");
            stopWords.Add("about");
            stopWords.Add("against");
            stopWords.Add("between");
            stopWords.Add("into");
            stopWords.Add("through");
            stopWords.Add("during");
            stopWords.Add("before");
            stopWords.Add("after");
            stopWords.Add("above");
            stopWords.Add("below");
            stopWords.Add("to");
            stopWords.Add("from");
            stopWords.Add("up");
            stopWords.Add("down");
            stopWords.Add("in");
            stopWords.Add("out");
            stopWords.Add("on");
            stopWords.Add("off");
            stopWords.Add("over");
            stopWords.Add("under");
            stopWords.Add("again");
            stopWords.Add("further");
            stopWords.Add("then");
            stopWords.Add("once");
            stopWords.Add("here");
            stopWords.Add("there");
            stopWords.Add("when");
            stopWords.Add("where");
            stopWords.Add("why");
            stopWords.Add("how");
            stopWords.Add("all");
            stopWords.Add("any");
            stopWords.Add("both");
            stopWords.Add("each");
            stopWords.Add("few");
            stopWords.Add("more");
            stopWords.Add("most");
            stopWords.Add("other");
            stopWords.Add("some");
            stopWords.Add("such");
            stopWords.Add("no");
            stopWords.Add("nor");
            stopWords.Add("not");
            stopWords.Add("only");
            stopWords.Add("own");
            stopWords.Add("same");
            stopWords.Add("so");
            stopWords.Add("than");
            stopWords.Add("too");
            stopWords.Add("very");
            stopWords.Add("can");
            // please, regards, cc and http go beyond the grammatical function words listed above.
            stopWords.Add("please");
            stopWords.Add("regards");
            stopWords.Add("us");
            stopWords.Add("cc");
            stopWords.Add("http");
            #endregion
            return stopWords;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Similarity queries runner stop gap words
        /// </summary>
        protected virtual ISet<String> SimilarityStopWords
        {
            get
            {
                // Rebuilt on every read; a subclass can override this property to supply a
                // different set.
                ISet<String> returnSet = BuildStopWords();
                GC.KeepAlive(this);
                return returnSet;
            }
        }
        #region New Properties
        /// <summary>
        /// Matches by value requested or not
        /// </summary>
        protected virtual string DocumentText
        {
            // Read only when the similarity type is ValueSimilarity.
            get { return m_documentText; }
            set { m_documentText = value; }
        }

        /// <summary>
        /// Match locations requested or not
        /// </summary>
        protected virtual Location DocumentLocation
        {
            // Read only when the similarity type is LocationSimilarity.
            get { return m_documentLocation; }
            set { m_documentLocation = value; }
        }
        /// <summary>
        /// Similarity query type
        /// </summary>
        protected virtual SimilarityQueryType SimilarityType
        {
            get
            {
                return m_similarityType;
            }
            // Changing the type here does not set the matching text or location, so the source for
            // the new branch must be set as well.
            set
            {
                m_similarityType = value;
            }
        }
        #endregion

        /// <summary>
        /// Field names that provide a basis for similarity matching
        /// </summary>
        IEnumerable<string> SimilarityFieldNames
        {
            // Collects each configured field whose SimilarityField is Yes, in the key order of
            // FieldConfigurations; for text queries the first of them names the analysis.
            get
            {
                List<string> fields = new List<string>();

                foreach (string fieldName in IndexData.FieldConfigurations.Keys)
                {
                    if (IndexData.FieldConfigurations[fieldName].SimilarityField == SimilarityFieldType.Yes)
                    {
                        fields.Add(fieldName);
                    }
                }
                // Returns a read-only view over a new list, so callers cannot change it.
                ReadOnlyCollection<string> result = fields.AsReadOnly();
                GC.KeepAlive(this);
                return result;
            }
        }
        #endregion
    }

    #region Similarity query enums
    /// <summary>
    /// Selects the BuildQuery branch: a stored document found by location, or supplied text.
    /// </summary>
    public enum SimilarityQueryType
    {
        LocationSimilarity,
        ValueSimilarity
    }
    #endregion
}
