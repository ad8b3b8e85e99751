using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using Lucene.Net.Analysis.Core;
using Lucene.Net.Queries;
using Lucene.Net.Util;
using Lucene.Net.Search;
using Lucene.Net.Analysis;
using ValvaRo.Search;

namespace Cyredor.Search
{
	/// <summary>
	/// A class to do the search.
	/// </summary>
	public class QueryRunner : QueryProcessor
	{
		/// <summary>
		/// The query builder
		/// </summary>
		private QueryBuilder m_queryBuilder = null;

		/// <summary>
		/// static cache used
		/// </summary>
		private static Dictionary<string, Filter> m_filterCache = new Dictionary<string, Filter>(StringComparer.OrdinalIgnoreCase);
		
		/// <summary>
		/// Initializes a new instance of the <see cref="QueryRunner"/> class.
		/// </summary>
		/// <param name="indexData">The index data.</param>
		/// <param name="queryBuilder">The query builder.</param>
		public QueryRunner(Index indexData, QueryBuilder queryBuilder)
			: base(indexData)
		{
			m_queryBuilder = queryBuilder;
		}

		/// <summary>
		/// Builds the query.
		/// </summary>
		protected override void BuildQuery()
		{
			base.BuildQuery();

			string query = m_queryBuilder.QueryContents;

			// Empty query text from the builder means match everything.
			if (query.Length > 0)
			{
				Query = Searcher.BuildQuery(
					IndexData.FieldConfigurations
					, IndexData.Analyzer
					, BuildDefaultFields()
					, query);
			}
			else
			{
				// Without a query we will match all documents
				Query = new MatchAllDocsQuery();
			}
		}

		/// <summary>
		/// Builds the filter.
		/// </summary>
		protected override void BuildFilter()
		{
			base.BuildFilter();

			ReadOnlyCollection<Tuple<string, bool> > filters = m_queryBuilder.FilterContents;

			if (filters.Count > 0)
			{
				List<Filter> lstFilters = new List<Filter>();

				foreach (Tuple<string, bool> filter in filters)
				{
					// Checked between filters, so a stop request ends the build early. The
					// remaining filters are skipped and the filter that results is looser.
					if (((IStoppable)this).Finish)
					{
						break;
					}

					string filterQueryText = filter.Item1;
					bool filterIsCachable = filter.Item2;
					// The empty default field means every filter term must name its field
					// explicitly.
					string prefix = String.Empty;

					if (filterIsCachable)
					{
						Filter f = null;

						lock (m_filterCache)
						{
							if (!m_filterCache.TryGetValue(filterQueryText, out f))
							{
								QueryParser qp = new QueryParser(IndexData.FieldConfigurations, LuceneVersion.LUCENE_48, prefix, IndexData.Analyzer);

								Query b = qp.Parse(filterQueryText);

								// The cache has no size limit, so builders that set
								// CachableFilters to false keep one-off filter texts out of it.
								f = new CachingWrapperFilter(new QueryWrapperFilter(b));
								m_filterCache.Add(filterQueryText, f);
							}
						}

						lstFilters.Add(f);
					}
					else
					{
						QueryParser qp = new QueryParser(IndexData.FieldConfigurations, LuceneVersion.LUCENE_48, prefix, IndexData.Analyzer);

						Query b = qp.Parse(filterQueryText);

						Filter f = new QueryWrapperFilter(b);
						lstFilters.Add(f);
					}
				}

				BooleanFilter bf = new BooleanFilter();
				foreach (Filter x in lstFilters)
				{
					// MUST on every clause means a document has to pass all the filters, an AND
					// across them.
					FilterClause fc = new FilterClause(x, Occur.MUST);
					bf.Add(fc);
				}

				Filter = bf;
			}
			else
			{
				Filter = null;
			}
		}

		/// <summary>
		/// Builds the sort.
		/// </summary>
		protected override void BuildSort()
		{
			base.BuildSort();

			ReadOnlyCollection<Tuple<string, bool>> sortContents = m_queryBuilder.SortContents;

			if (sortContents.Count > 0)
			{
				List<SortField> lstFields = new List<SortField>();

				foreach (Tuple<string, bool> sortContent in sortContents)
				{
					string field = sortContent.Item1;
					bool isReverse = sortContent.Item2;
					FieldConfiguration c = IndexData.FieldConfigurations[field];

					// Only DateTime fields marshalled as plain keywords are accepted, because the
					// sort reads the field as LONG and other values would fail to parse.
					if (c.MarshalAs != FieldType.DateTime)
					{
						throw new InvalidOperationException("Sort field should use DateTime as MarshalAs type");
					}

					if (!(c.Analyzer is KeywordAnalyzer))
					{
						throw new InvalidOperationException("Sort field should use a KeywordAnalyzer");
					}

					lstFields.Add(new SortField(sortContent.Item1, SortFieldType.INT64, sortContent.Item2));
				}

				Sort = new Sort(lstFields.ToArray());
			}
			else
			{
				Sort = null;
			}
		}

		/// <summary>
		/// Determines whether the specified document allows processing.
		/// </summary>
		/// <param name="document">The document.</param>
		/// <returns></returns>
		protected override bool AllowProcessing(Metadata document)
		{
			bool allowProcessing = base.AllowProcessing(document);

			if (allowProcessing && m_queryBuilder.ItemName.Length > 0)
			{
				List<string> names = new List<string>(2);
				names.Add("Location");
				names.Add("Protocol");

				// Only Location and Protocol are loaded, which keeps per-hit document loading
				// small. UnloadDocument in the finally runs even if the name test throws.
				document.LoadDocument(names);

				try
				{
					// Case-insensitive substring match, done by lower-casing both sides in the
					// current culture.
					allowProcessing = document.ItemName.ToLower(System.Globalization.CultureInfo.CurrentCulture).Contains(m_queryBuilder.ItemName);
				}
				finally
				{
					document.UnloadDocument();
				}
			}

			GC.KeepAlive(this);
			return allowProcessing;
		}

		/// <summary>
		/// Gets or sets the builder.
		/// </summary>
		/// <value>The builder.</value>
		protected QueryBuilder Builder
		{
			get
			{
				return m_queryBuilder;
			}

			set
			{
				m_queryBuilder = value;
			}
		}

		/// <summary>
		/// Builds the default fields.
		/// </summary>
		private IEnumerable<string> BuildDefaultFields()
		{
			List<string> documentFields = new List<string>();

			foreach (string key in IndexData.FieldConfigurations.Keys)
			{
				// Only fields marked as default query fields are searched when a term does not name
				// a field.
				if (IndexData.FieldConfigurations[key].QueryField == QueryFieldType.Default)
				{
					documentFields.Add(key);
				}
			}

			ReadOnlyCollection<string> result = documentFields.AsReadOnly();

			GC.KeepAlive(this);
			return result;
		}
	}
}
