using System.IO;
using Lucene.Net.Analysis;

namespace ValvaRo.Search.Utilities
{
	/// <summary>
	/// Analyzer which is capable of splitting incoming attachment streams into terms
	/// 
	/// Note: This is different than an Analyzer due to the need for a re-used tokenizer object
	/// 
	/// </summary>
	class AttachmentsAnalyzer : Analyzer
	{
		/// <summary>
		/// Builds a fresh tokenizer on every call, so nothing is shared between callers of this
		/// overload.
		/// </summary>
		public override TokenStream TokenStream(string fieldName, TextReader reader)
		{
			return new AttachmentsTokenizer(reader);
		}

		public override TokenStream ReusableTokenStream(string fieldName, TextReader reader)
		{
			// Reuses the tokenizer stored on this analyzer, so each call resets the same instance
			// rather than allocating one per field.
			Tokenizer tokenizer = (Tokenizer)PreviousTokenStream;
			if (tokenizer == null)
			{
				tokenizer = new AttachmentsTokenizer(reader);
				PreviousTokenStream = tokenizer;
			}
			else
				tokenizer.Reset(reader);
			return tokenizer;
		}
	}
}
