using System.Collections.Generic;
using Lucene.Net.Index;

namespace Cyredor.Search.Mm
{
	/// <summary>
	/// This is the MAPI version of QuerySimilarityRunner.
	/// Please see the base class for explanations.
	/// This class hides all of the Lucene references from the C++ code.
	/// </summary>
	public class QuerySimilarityRunner : Search.QuerySimilarityRunner
	{
		/// <summary>
		/// Set to true when the stop words are loaded from the index.
		/// Built so that any attempt to take a copy without them loaded will throw and exception.
		/// </summary>
		private static volatile bool m_stopWordsValid = false;

		/// <summary>
		/// The store for the stop words.
		/// Have to use this because we can't load them in the constructor.
		/// </summary>
		private static ISet<string> m_stopWords = null;

		/// <summary>
		/// MAPI versions of the initialise method
		/// builds the stop words.
		/// </summary>
		/// <param name="indexData">the reader</param>
		public static void Initialise(Index indexData)
		{
			// Initialise may run only once per process; a second call throws rather than
			// reloading, so the stop word set never changes after it is published.
			if (m_stopWordsValid)
				throw new System.InvalidOperationException("Stopwords have already been loaded");
			
          // The base set is built first and the index terms are added on top, so the result is the
          // union of both with duplicates absorbed by the set.
          m_stopWords = Search.QuerySimilarityRunner.BuildStopWords();
			// We use what's in the index.  It may be that it will produce very strange results, but we'll see
			foreach (string stopWord in LoadStopWords(indexData))
			{
				m_stopWords.Add(stopWord);
			}

			// Set last, after the set is complete: the volatile write means a reader that sees
			// true also sees the fully populated set.
			m_stopWordsValid = true;
		}

		/// <summary>
		/// Constructor for the basic query constructor with a location.
		/// </summary>
		/// <param name="indexData">the index data - not null</param>
		/// <param name="location">the location to draw the sample from - not null or empty</param>
		/// <param name="sampleSize">How many messages to [attempt to] use as the sample size - not negative</param>
		public QuerySimilarityRunner(Index indexData, ValvaRo.Search.Location location, int sampleSize)
			: base(indexData, location, sampleSize)
		{}

		/// <summary>
		/// Constructor for the basic query constructor providing some text.
		/// </summary>
		/// <param name="indexData">the index data - not null</param>
		/// <param name="text">the text to use to search - not null or empty</param>
		/// <param name="sampleSize">How many items to limit the search to - not negative</param>
		public QuerySimilarityRunner(Index indexData, string text, int sampleSize) : base(indexData, text, sampleSize)
		{}

		/// <summary>
		/// Provides the stopwords set for looking up query similarity and
		/// make ensure that they exist.
		/// </summary>
		protected override ISet<string> SimilarityStopWords
		{
			get
			{
				// Queries built before Initialise fail here instead of running with no stop words.
				if (!m_stopWordsValid)
					throw new System.InvalidOperationException("Stopwords have not been loaded");

				// The shared static set itself is returned, so anything added through it changes
				// the stop words for every instance.
				return m_stopWords;
			}
		}

		/// <summary>
		/// Loads stopwords from the index.
		/// </summary>
		/// <param name="indexData">the index data for accessing the index - not null</param>
		/// <returns>the hash set containing the stop words</returns>
		private static ISet<string> LoadStopWords(Index indexData)
		{
			if (indexData == null)
				throw new System.ArgumentNullException("indexData");

			// The set removes duplicates, so a term seen under several address fields is stored
			// once.
			HashSet<string> stopWords = new HashSet<string>();
			// Only address fields are read; field names are matched case-sensitively, so "from"
			// would not match "From".
			HashSet<string> targetFields = new HashSet<string>();
			// Try to determine the stopwords from the index data.
			targetFields.Add("From");
			targetFields.Add("To");
			targetFields.Add("Cc");
			targetFields.Add("Bcc");

			// Set up the reader that we will be using.
			IndexReader reader = indexData.LockReader();

			// The reader is taken from the index before the try, so it is released on every path,
			// including when enumeration throws.
			try
			{
				// Terms are walked field by field; a field with no terms in the index has none.
				foreach (string field in targetFields)
				{
					Terms terms = MultiFields.GetTerms(reader, field);
					if (terms == null)
						continue;

					TermsEnum termsEnum = terms.GetEnumerator();
					while (termsEnum.MoveNext())
					{
						// Get the actual string
						string stopWord = termsEnum.Term.Utf8ToString();

						// If it doesn't currently exist, add it
						if (!stopWords.Contains(stopWord))
							stopWords.Add(stopWord);
					}
				} // foreach (string field in targetFields)
			} // try
			finally
			{
				// Release the reader even after an exception, otherwise the locked reader is never
				// handed back to the index.
				Index.ReleaseReader(reader);
			} // finally

			// An index with no address terms gives an empty set, and only the base stop words
			// apply.
			return stopWords;
		} // private static ISet<string> LoadStopWords(Index indexData)
	}
}
