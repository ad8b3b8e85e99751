using System.IO;
using Lucene.Net.Analysis;

namespace Cyredor.Search
{
	//
	// Provides analysis of hierarchical file paths for searching
	public class FolderAnalyzer : Analyzer
	{
		public override TokenStream TokenStream(string fieldName, TextReader reader)
		{
			return new FolderTokenizer(reader);
		}

		public override TokenStream ReusableTokenStream(string fieldName, TextReader reader)
		{
			// The cached stream is reused per thread; only the first call builds a
			// FolderTokenizer.
			var tokenizer = (Tokenizer)PreviousTokenStream;

			if (tokenizer == null)
			{
				tokenizer = new FolderTokenizer(reader);
				PreviousTokenStream = tokenizer;
			}
			else
			{
				tokenizer.Reset(reader);
			}

			return tokenizer;
		}
	}
}
