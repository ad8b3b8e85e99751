using Lucene.Net.Search;

namespace Cyredor.Search
{
	/// <summary>
	/// A class to do the search.
	/// </summary>
	public class QueryAllDocumentsRunner : QueryProcessor
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="QueryAllDocumentsRunner"/> class.
		/// </summary>
		/// <param name="indexData">The index data.</param>
		public QueryAllDocumentsRunner(Index indexData)
			: base(indexData)
		{
		}

		/// <summary>
		/// Builds the query.
		/// </summary>
		protected override void BuildQuery()
		{
			base.BuildQuery();
			// Always replaces whatever the base class set, so every document matches and only the
			// filter and AllowProcessing narrow the results.
			Query = new MatchAllDocsQuery();
		}
	}
}
