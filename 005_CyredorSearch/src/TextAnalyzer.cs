using System;
using System.Collections.Generic;
using System.IO;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Core;
using Lucene.Net.Analysis.Miscellaneous;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Analysis.Util;
using Lucene.Net.Util;

namespace Cyredor.Search
{
	//
	// Provides text analysis utilities
	public class TextAnalyzer : StopwordAnalyzerBase
	{
		//
		// Initialies a new instance of the TextAnalyzer class
		//
		// Parameters:
		//   stopWords:
		//     Set of words to exclude from indexing
		public TextAnalyzer(ISet<string> stopWords)
			: base(
				LuceneVersion.LUCENE_48,
				new CharArraySet(LuceneVersion.LUCENE_48, stopWords, false))
		{
			m_stopWords = stopWords;
		}

		//
		// Longest token the tokenizer emits; longer ones are skipped
		public int MaxTokenLength
		{
			get { return m_maxTokenLength; }
			set { m_maxTokenLength = value; }
		}

		protected override TokenStreamComponents CreateComponents(string fieldName, TextReader reader)
		{
			// The chain is cached per thread by the base Analyzer; later calls only reset the
			// tokenizer onto the new reader.
			// The 3.0 grammar keeps e-mail addresses and host names whole, as the index always had.
			StandardTokenizer tokenizer = new StandardTokenizer(
#pragma warning disable 612, 618
				LuceneVersion.LUCENE_30,
#pragma warning restore 612, 618
				reader);

			tokenizer.MaxTokenLength = this.MaxTokenLength;

			TokenStream tokenStream = new StandardFilter(
#pragma warning disable 612, 618
				LuceneVersion.LUCENE_30,
#pragma warning restore 612, 618
				tokenizer);
			tokenStream = new LowerCaseFilter(LuceneVersion.LUCENE_48, tokenStream);
			// With position increments enabled, a removed stop word leaves a gap, so phrase
			// queries do not match across it.
			tokenStream = new StopFilter(
				LuceneVersion.LUCENE_48,
				tokenStream,
				StopwordSet);
			// Folding runs after lowercasing and stop removal, so stop words are matched before
			// accents are stripped.
			tokenStream = new ASCIIFoldingFilter(tokenStream);
			return new TokenStreamComponents(tokenizer, tokenStream);
		}

		//
		// Words to be excluded from indexing
		private ISet<string> m_stopWords;

		//
		// Longest token the tokenizer emits
		private int m_maxTokenLength = StandardAnalyzer.DEFAULT_MAX_TOKEN_LENGTH;
	}
}
