using System;
using System.Collections.Generic;
using System.IO;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Util;

namespace Cyredor.Search
{
	//
	// Provides storage for frequently used token streams.
	internal class SavedStreams
	{
		//
		// Standard tokenizer previously used
		public StandardTokenizer tokenStream;

		//
		// Consumes the current document's tokens.
		public TokenStream filteredTokenStream;
	}

	//
	// Provides text analysis utilities
	public class TextAnalyzer : StandardAnalyzer
	{
		//
		// Initialies a new instance of the TextAnalyzer class
		//
		// Parameters:
		//   stopWords:
		//     Set of words to exclude from indexing
		public TextAnalyzer(ISet<string> stopWords)
			: base(
				Lucene.Net.Util.Version.LUCENE_29,
				stopWords)
		{
			m_stopWords = stopWords;
		}

		public override TokenStream TokenStream(string fieldName, TextReader reader)
		{
			StandardTokenizer tokenizer = new StandardTokenizer(
				Lucene.Net.Util.Version.LUCENE_29,
				reader);

			// The length limit must be applied on every call, because the analyzer's
			// MaxTokenLength may change after construction.
			tokenizer.MaxTokenLength = this.MaxTokenLength;

			TokenStream tokenStream = new StandardFilter(tokenizer);
			tokenStream = new LowerCaseFilter(tokenStream);
			// With position increments enabled, a removed stop word leaves a gap, so phrase
			// queries do not match across it.
			tokenStream = new StopFilter(
				enablePositionIncrements:  true,
				input: tokenStream,
				stopWords: m_stopWords);
			// Folding runs after lowercasing and stop removal, so stop words are matched before
			// accents are stripped.
			tokenStream = new ASCIIFoldingFilter(tokenStream);
			return tokenStream;
		}

		public override TokenStream ReusableTokenStream(string fieldName, TextReader reader)
		{
			// The chain is cached per thread by the base Analyzer; later calls only reset the
			// tokenizer onto the new reader.
			var streams = (SavedStreams)PreviousTokenStream;

			if (streams == null)
			{
				streams = new SavedStreams();

				PreviousTokenStream = streams;

				streams.tokenStream = new StandardTokenizer(
					Lucene.Net.Util.Version.LUCENE_29,
					reader);

				streams.filteredTokenStream = new StandardFilter(streams.tokenStream);
				streams.filteredTokenStream = new LowerCaseFilter(streams.filteredTokenStream);

				streams.filteredTokenStream = new StopFilter(
					enablePositionIncrements: true,
					input: streams.filteredTokenStream,
					stopWords: m_stopWords);

				streams.filteredTokenStream = new ASCIIFoldingFilter(streams.filteredTokenStream);
			}
			else
			{
				streams.tokenStream.Reset(reader);
			}

			// Reapplied on reuse so that a changed MaxTokenLength also affects the cached
			// tokenizer.
			streams.tokenStream.MaxTokenLength = MaxTokenLength;

			return streams.filteredTokenStream;
		}

		//
		// Words to be excluded from indexing
		private ISet<string> m_stopWords;
	}
}
