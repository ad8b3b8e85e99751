using System.IO;
using Lucene.Net.Analysis;

namespace Cyredor.Search
{
	//
	// Provides analysis of hierarchical file paths for searching
	public class FolderAnalyzer : Analyzer
	{
		protected override TokenStreamComponents CreateComponents(string fieldName, TextReader reader)
		{
			// The components are cached per thread by the base Analyzer; later calls only reset
			// the FolderTokenizer onto the new reader.
			return new TokenStreamComponents(new FolderTokenizer(reader));
		}
	}
}
