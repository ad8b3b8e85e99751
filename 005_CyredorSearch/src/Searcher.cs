using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text;
using Lucene.Net.Index;
using Lucene.Net.Analysis;
using Lucene.Net.QueryParsers.Classic;
using Lucene.Net.Search;
using Lucene.Net.Util;
using ValvaRo.Search;

namespace Cyredor.Search
{
	/// <summary>
	/// Provides static methods for creating Lucene objects and queries, and for executing those queries.
	/// </summary>
	public sealed class Searcher
	{
		/// <summary>
		/// static cache used
		/// </summary>
		private static Dictionary<string, Filter> m_filterCache = new Dictionary<string, Filter>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// static cache used
		/// </summary>
		private static Dictionary<Location, Query> m_locationQueryCache = new Dictionary<Location, Query>();

		/// <summary>
		/// Prevents a default instance of the <see cref="Searcher"/> class from being created.
		/// </summary>
		private Searcher()
		{
		}

		/// <summary>
		/// Gets the hits for a certain location.
		/// </summary>
		/// <param name="fieldConfigurations">The field configurations.</param>
		/// <param name="searcher">The searcher.</param>
		/// <param name="indexAnalyzer">The index analyzer.</param>
		/// <param name="location">The location.</param>
		/// <returns></returns>
		public static TopDocs GetLocationHits(FieldConfigurationDictionary fieldConfigurations, IndexSearcher searcher, Analyzer indexAnalyzer, Location location)
		{
			StoppableCollector collector = CreateStoppableCollector(searcher.IndexReader);
			return ExecuteQuery(
				searcher
				, BuildLocationFilter(fieldConfigurations, indexAnalyzer, location)
				, new MatchAllDocsQuery()
				, collector);
		}

		/// <summary>
		/// Gets the hits for a certain location.
		/// </summary>
		/// <param name="fieldConfigurations">The field configurations.</param>
		/// <param name="searcher">The searcher.</param>
		/// <param name="indexAnalyzer">The index analyzer.</param>
		/// <param name="location">The location.</param>
		/// <param name="collector">The collector.</param>
		/// <returns></returns>
		public static TopDocs GetLocationHits(FieldConfigurationDictionary fieldConfigurations, IndexSearcher searcher, Analyzer indexAnalyzer, Location location, StoppableCollector collector)
		{
			return ExecuteQuery(
				searcher
				, BuildLocationFilter(fieldConfigurations, indexAnalyzer, location)
				, new MatchAllDocsQuery()
				, collector);
		}

		/// <summary>
		/// Builds the query text for a set of locations.
		/// </summary>
		/// <param name="locations"></param>
		/// <returns></returns>
		public static string BuildLocationsQueryText(ReadOnlyCollection<Location> locations)
		{
			// Produces one "(Protocol:"p" AND (Location:"a" OR Location:"b"))" group per distinct
			// protocol, with groups joined by OR. An empty collection yields an empty string,
			// which callers treat as "no location filter".
			StringBuilder q = new StringBuilder();

			if (locations.Count > 0)
			{
				// Build a map of our protocols to the folders within it
				Dictionary<string, HashSet<string>> locs = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);

				foreach (Location l in locations)
				{
					string proto = l.Protocol;
					HashSet<string> paths = null;

					if (!locs.TryGetValue(proto, out paths))
					{
						paths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
						locs.Add(proto, paths);
					}

					paths.Add(l.Path);
				}

				List<String> protocols = new List<string>(locs.Keys);
				int protocolsLength = protocols.Count;

				// ilen is the last index, so the group separator " OR " is written after every
				// group except the final one.
				for (int i = 0, ilen = protocolsLength - 1; i != protocolsLength; ++i)
				{
					String protocol = protocols[i];

					q.Append('(');
					string p = Lucene.Net.QueryParsers.Classic.QueryParser.Escape(protocol);
					string format_p = "Protocol:\"{0}\" AND ";
					q.AppendFormat(CultureInfo.InvariantCulture, format_p, p);

					// HashSet order is not defined, so the order of paths inside a group can vary;
					// the OR makes the result the same.
					List<String> paths = new List<string>(locs[protocol]);

					int pathsLength = paths.Count;

					q.Append('(');

					// Same last-index trick as the outer loop: " OR " goes only between Location
					// terms, never after the last one.
					for (int j = 0, jlen = pathsLength - 1; j != pathsLength; ++j)
					{
						string path = Lucene.Net.QueryParsers.Classic.QueryParser.Escape(paths[j]);
						string format = "Location:\"{0}\"";
						q.AppendFormat(CultureInfo.InvariantCulture, format, path);

						if (j != jlen)
						{
							q.Append(" OR ");
						}
					}

					q.Append(')');

					q.Append(')');

					if (i != ilen)
					{
						q.Append(" OR ");
					}
				}
			}

			return q.ToString();
		}

		/// <summary>
		/// Builds the query text for a specific location.
		/// </summary>
		/// <param name="location">The location.</param>
		/// <returns></returns>
		public static string BuildLocationQueryText(Location location)
		{
			// Both values are escaped and quoted, so special query characters in a protocol or
			// path cannot change the query structure.
			return String.Format(
				CultureInfo.InvariantCulture
				, "(Protocol:\"{0}\" AND Location:\"{1}\")"
				, Lucene.Net.QueryParsers.Classic.QueryParser.Escape(location.Protocol)
				, Lucene.Net.QueryParsers.Classic.QueryParser.Escape(location.Path));
		}

		/// <summary>
		/// Builds the query for a specific location.
		/// </summary>
		/// <param name="fieldConfigurations">The field configurations.</param>
		/// <param name="indexAnalyzer">The analyzer used during index creation.</param>
		/// <param name="location">The location.</param>
		/// <returns></returns>
		public static Query BuildLocationQuery(FieldConfigurationDictionary fieldConfigurations, Analyzer indexAnalyzer, Location location)
		{
			// The cache is keyed by Location itself, so reuse depends on Location's equality. The
			// cache is never emptied, so it grows with each distinct location seen.
			lock (m_locationQueryCache)
			{
				Query data = null;

				if (!m_locationQueryCache.TryGetValue(location, out data))
				{
					// The parsed query is cached under the location alone, so a later call with
					// different field configurations or a different analyzer gets the query built
					// the first time.
					QueryParser qp = new QueryParser(fieldConfigurations, LuceneVersion.LUCENE_48, "Location", indexAnalyzer);
					string query = BuildLocationQueryText(location);
					data = qp.Parse(query);
					m_locationQueryCache[location] = data;
				}

				return data;
			}
		}

		/// <summary>
		/// Builds the location filter.
		/// </summary>
		/// <param name="fieldConfigurations">The field configurations.</param>
		/// <param name="indexAnalyzer">The analyzer used during index creation.</param>
		/// <param name="location">The location.</param>
		/// <returns></returns>
		public static Filter BuildLocationFilter(FieldConfigurationDictionary fieldConfigurations, Analyzer indexAnalyzer, Location location)
		{
			Filter locFilter = null;
			string queryText = BuildLocationQueryText(location);

			// The key is the query text, compared ignoring case, so locations whose protocol and
			// path differ only in case share one filter. Entries are never removed.
			lock (m_filterCache)
			{
				if (!m_filterCache.TryGetValue(queryText, out locFilter))
				{
					// CachingWrapperFilter keeps the per-reader bit set, so repeated searches on
					// the same reader avoid re-running the location query.
					locFilter = new CachingWrapperFilter(new QueryWrapperFilter(BuildLocationQuery(fieldConfigurations, indexAnalyzer, location)));
					m_filterCache.Add(queryText, locFilter);
				}
			}

			return locFilter;
		}

		/// <summary>
		/// Builds the query.
		/// </summary>
		/// <param name="parser">The parser.</param>
		/// <param name="query">The query.</param>
		/// <returns></returns>
		private static Query BuildQuery(Lucene.Net.QueryParsers.Classic.QueryParser parser, string query)
		{
			// The parser's settings are changed and then used, so it is locked to keep another
			// thread from parsing with half-applied settings.
			lock (parser)
			{
				// Leading wildcards are enabled so "*term" style matches that BuildMatches does
				// not produce can still parse. Terms are ANDed unless an explicit operator says
				// otherwise.
				parser.AllowLeadingWildcard = true;
				parser.DefaultOperator = Lucene.Net.QueryParsers.Classic.QueryParser.AND_OPERATOR;
				// This rewrite expands wildcard and prefix queries into scored boolean clauses, so
				// those hits keep a relevance score.
				parser.MultiTermRewriteMethod = MultiTermQuery.SCORING_BOOLEAN_QUERY_REWRITE;

				Query result = parser.Parse(query);
				return result;
			}
		}

		/// <summary>
		/// Builds the query.
		/// </summary>
		/// <param name="fieldConfigurations">The field configurations.</param>
		/// <param name="indexAnalyzer">The index analyzer.</param>
		/// <param name="defaultFields">The default fields.</param>
		/// <param name="query">The query.</param>
		/// <returns></returns>
		public static Query BuildQuery(FieldConfigurationDictionary fieldConfigurations, Analyzer indexAnalyzer, IEnumerable<string> defaultFields, string query)
		{
			List<String> d = new List<string>(defaultFields);
			return BuildQuery(new MultiFieldQueryParser(fieldConfigurations, LuceneVersion.LUCENE_48, d.ToArray(), indexAnalyzer), query);
		}
		
		/// <summary>
		/// Executes the query.
		/// </summary>
		/// <param name="searcher">The searcher.</param>
		/// <param name="filter">The filter.</param>
		/// <param name="query">The query.</param>
		/// <returns></returns>
		public static TopDocs ExecuteQuery(IndexSearcher searcher, Filter filter, Query query)
		{
			StoppableCollector collector = CreateStoppableCollector(searcher.IndexReader);
			return ExecuteQuery(searcher, filter, query, collector);
		}

		/// <summary>
		/// Executes the query.
		/// </summary>
		/// <param name="searcher">The searcher.</param>
		/// <param name="filter">The filter.</param>
		/// <param name="query">The query.</param>
		/// <param name="sort">The sort.</param>
		/// <returns></returns>
		public static TopDocs ExecuteQuery(IndexSearcher searcher, Filter filter, Query query, Sort sort)
		{
			// Asks for as many hits as there are live documents, so every match is returned and
			// sorted rather than cut off at a fixed page size.
			int num = searcher.IndexReader.NumDocs;
			// Without the two trues, a search sorted by field leaves scores and the maximum score
			// unset in the returned TopDocs.
			return searcher.Search(query, filter, num, sort, true, true);
		}

		/// <summary>
		/// Executes the query.
		/// </summary>
		/// <param name="searcher">The searcher.</param>
		/// <param name="filter">The filter.</param>
		/// <param name="query">The query.</param>
		/// <param name="collector">The collector.</param>
		/// <returns></returns>
		public static TopDocs ExecuteQuery(IndexSearcher searcher, Filter filter, Query query, ICollector collector)
		{
			// Dispatches on the runtime type, so a stoppable collector also gets its stop
			// exception swallowed when it arrives typed as ICollector.
			StoppableCollector sc = collector as StoppableCollector;
			if (sc != null)
			{
				return ExecuteQuery(searcher, filter, query, sc);
			}

			TopScoreDocCollector tc = collector as TopScoreDocCollector;
			if (tc != null)
			{
				searcher.Search(query, filter, tc);
				return tc.GetTopDocs();
			}

			// Only the two collector types above are supported, because a plain ICollector has no
			// way to return TopDocs.
			throw new ArgumentOutOfRangeException("collector", collector, "Unhandled collector type used.");
		}

		/// <summary>
		/// Executes the query.
		/// </summary>
		/// <param name="searcher">The searcher.</param>
		/// <param name="filter">The filter.</param>
		/// <param name="query">The query.</param>
		/// <param name="collector">The collector.</param>
		/// <returns></returns>
		public static TopDocs ExecuteQuery(IndexSearcher searcher, Filter filter, Query query, TopScoreDocCollector collector)
		{
			searcher.Search(query, filter, collector);
			return collector.GetTopDocs();
		}

		/// <summary>
		/// Executes the query.
		/// </summary>
		/// <param name="searcher">The searcher.</param>
		/// <param name="filter">The filter.</param>
		/// <param name="query">The query.</param>
		/// <param name="collector">The collector.</param>
		/// <returns></returns>
		public static TopDocs ExecuteQuery(IndexSearcher searcher, Filter filter, Query query, StoppableCollector collector)
		{
			// Stopping a collector throws StoppedCollectorException out of Search. It is swallowed
			// so that the hits collected before the stop are still returned.
			try
			{
				searcher.Search(query, filter, collector);
			}
			catch (StoppedCollectorException)
			{

			}

			return collector.TopDocs();
		}

		/// <summary>
		/// Creates the stoppable collector.
		/// </summary>
		/// <param name="searcher">The searcher to use to determine the number of docs.</param>
		/// <returns></returns>
		public static StoppableCollector CreateStoppableCollector(IndexSearcher searcher)
		{
			return CreateStoppableCollector(searcher.IndexReader);
		}

		/// <summary>
		/// Creates the stoppable collector.
		/// </summary>
		/// <param name="reader">The reader to use to determine the number of docs.</param>
		/// <returns></returns>
		public static StoppableCollector CreateStoppableCollector(IndexReader reader)
		{
			int numDocs = reader.NumDocs;
			// Passes at least 1 so an empty index still gets a valid collector size.
			return new StoppableCollector(numDocs <= 0 ? 1 : numDocs);
		}
	}
}
