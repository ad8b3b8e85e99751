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
		/// Builds a fresh tokenizer for the first call on each thread; the base Analyzer keeps it and
		/// later calls reset the same instance onto the new reader rather than allocating one per
		/// field.
		/// </summary>
		protected override TokenStreamComponents CreateComponents(string fieldName, TextReader reader)
		{
			return new TokenStreamComponents(new AttachmentsTokenizer(reader));
		}
	}
}
