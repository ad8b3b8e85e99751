using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text;
using Lucene.Net.QueryParsers.Classic;
using ValvaRo.Search;

namespace Cyredor.Search
{
	/// <summary>
	/// A class to build the query and filter contents.
	/// </summary>
	public class QueryBuilder
	{
		/// <summary>
		/// The locations
		/// </summary>
		private List<Location> m_locations = null;

		/// <summary>
		/// The item name
		/// </summary>
		private string m_itemName = null;

		/// <summary>
		/// The query contents
		/// </summary>
		private string m_queryContents = null;

		/// <summary>
		/// The filter contents
		/// </summary>
		private ReadOnlyCollection<Tuple<string, bool>> m_filterContents = null;

		/// <summary>
		/// The sort contents
		/// </summary>
		private ReadOnlyCollection<Tuple<string, bool>> m_sortContents = null;

		/// <summary>
		/// Whether to cache user filters or not
		/// </summary>
		private bool m_cachableFilters = true;

		/// <summary>
		/// Initializes a new instance of the <see cref="QueryBuilder"/> class.
		/// </summary>
		/// <param name="locations">The locations.</param>
		/// <param name="itemName">Name of the item.</param>
		public QueryBuilder(IEnumerable<Location> locations, string itemName)
		{
			// The item name is lower-cased once here, and each hit's name is lower-cased with the
			// same culture before the Contains test in QueryRunner. A null itemName throws.
			m_locations = new List<Location>(locations);
			m_itemName = itemName.ToLower(System.Globalization.CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="QueryBuilder"/> class.
		/// </summary>
		/// <param name="location">The location.</param>
		/// <param name="itemName">Name of the item.</param>
		public QueryBuilder(Location location, string itemName)
		{
			m_locations = new List<Location>();
			m_locations.Add(location);
			m_itemName = itemName.ToLower(System.Globalization.CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="QueryBuilder"/> class.
		/// </summary>
		public QueryBuilder()
		{
			m_locations = new List<Location>();
			// An empty item name turns off item-name filtering in QueryRunner.AllowProcessing.
			m_itemName = String.Empty;
		}

		/// <summary>
		/// Gets the name of the item.
		/// </summary>
		/// <value>The name of the item.</value>
		public string ItemName
		{
			get
			{
				return m_itemName;
			}
		}

		/// <summary>
		/// Gets the query contents.
		/// </summary>
		/// <value>The query contents.</value>
		public string QueryContents
		{
			get
			{
				// The built value is kept, so the build method runs at most once per instance even
				// if its inputs change later.
				if (m_queryContents == null)
				{
					m_queryContents = BuildQueryContents();
				}

				return m_queryContents;
			}
		}

		/// <summary>
		/// Gets a value indicating whether [cachable filters].
		/// </summary>
		/// <value><c>true</c> if [cachable filters]; otherwise, <c>false</c>.</value>
		public bool CachableFilters
		{
			get
			{
				return m_cachableFilters;
			}

			set
			{
				m_cachableFilters = value;
			}
		}

		/// <summary>
		/// Gets the filter contents.
		/// </summary>
		/// <value>The filter contents.</value>
		public ReadOnlyCollection<Tuple<string, bool>> FilterContents
		{
			get
			{
				// Building this also empties m_locations, so it must be cached; a second build
				// would find no locations.
				if (m_filterContents == null)
				{
					m_filterContents = BuildFilterContents();
				}

				return m_filterContents;
			}
		}

		/// <summary>
		/// Gets the sort contents.
		/// </summary>
		/// <value>The sort contents.</value>
		public ReadOnlyCollection<Tuple<string, bool>> SortContents
		{
			get
			{
				if (m_sortContents == null)
				{
					m_sortContents = BuildSortContents();
				}

				return m_sortContents;
			}
		}

		/// <summary>
		/// Gets the criteria delimiters.
		/// </summary>
		/// <value>The criteria delimiters.</value>
		public static char[] CriteriaDelimiters
		{
			get
			{
				// A new array is returned on every call, so a caller that changes it cannot affect
				// other callers.
				return new char[] { ' ', '\t' };
			}
		}

		/// <summary>
		/// Splits the criteria.
		/// </summary>
		/// <param name="criteria">The criteria.</param>
		/// <returns></returns>
		public static string[] SplitCriteria(string criteria)
		{
			string[] criteria_values = criteria.Split(CriteriaDelimiters, StringSplitOptions.RemoveEmptyEntries);
			return criteria_values;
		}

		/// <summary>
		/// Builds the filter contents.
		/// </summary>
		/// <returns></returns>
		protected virtual ReadOnlyCollection<Tuple<string, bool>> BuildFilterContents()
		{
			List<Tuple<string, bool>> data = new List<Tuple<string, bool>>();

			string query = BuildLocationQueryText();

			// No locations give empty text, and then no filter is added at all rather than one
			// that matches nothing.
			if (query.Length > 0)
			{
				bool cachable = m_cachableFilters;
				data.Add(new Tuple<string, bool>(query, cachable));
			}

			ReadOnlyCollection<Tuple<string, bool>> result = data.AsReadOnly();

			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// Builds the sort contents.
		/// </summary>
		protected virtual ReadOnlyCollection<Tuple<string, bool>> BuildSortContents()
		{
			ReadOnlyCollection<Tuple<string, bool>> data = (new List<Tuple<string, bool>>()).AsReadOnly();

			GC.KeepAlive(this);
			return data;
		}

		/// <summary>
		/// Builds the query contents.
		/// </summary>
		/// <returns></returns>
		protected virtual string BuildQueryContents()
		{
			return String.Empty;
		}

		/// <summary>
		/// Builds the location query text.
		/// </summary>
		/// <param name="location">The location.</param>
		/// <returns></returns>
		protected static string BuildLocationQueryText(Location location)
		{
			return Searcher.BuildLocationQueryText(location);
		}

		/// <summary>
		/// Builds the location query text.
		/// </summary>
		/// <returns></returns>
		protected virtual string BuildLocationQueryText()
		{
			// The list is emptied after use, so the location text can only be built once. Callers
			// must go through the cached FilterContents.
			string data = Searcher.BuildLocationsQueryText(m_locations.AsReadOnly());
			m_locations.Clear();
			GC.KeepAlive(this);
			return data;
		}

		/// <summary>
		/// Builds the matches for a given search term.
		/// </summary>
		/// <param name="field">The field.</param>
		/// <param name="matches">The matches.</param>
		/// <returns></returns>
		protected static string BuildMatches(string field, string matches)
		{
			if (String.IsNullOrEmpty(field))
			{
				throw new ArgumentNullException("field");
			}

			// Doubled braces survive the first format, so field "Subject" gives "(Subject:{0}* OR
			// Subject:{0})", the per-term template. Each term matches as a prefix or as an exact
			// term.
			string formatter = "({0}:{{0}}* OR {0}:{{0}})";
			string queryFormat = String.Format(CultureInfo.InvariantCulture, formatter, field);

			return BuildAndClauseFormattedQuery(matches, queryFormat);
		}

		/// <summary>
		/// Builds the range clause.
		/// </summary>
		/// <param name="from">From.</param>
		/// <param name="to">To.</param>
		/// <returns></returns>
		protected static string BuildRangeClause(string from, string to)
		{
			string midClause = " TO ";
			// The square brackets make the range inclusive at both ends; from and to are inserted
			// as given, without escaping.
			return '[' + from + midClause + to + ']';
		}

		/// <summary>
		/// Builds the range clause.
		/// </summary>
		/// <param name="field">The field.</param>
		/// <param name="from">From.</param>
		/// <param name="to">To.</param>
		/// <returns></returns>
		protected static string BuildRangeClause(string field, string from, string to)
		{
			return field + ':' + BuildRangeClause(from, to);
		}

		/// <summary>
		/// Appends the clause.
		/// </summary>
		/// <param name="existing">The existing.</param>
		/// <param name="extra">The extra.</param>
		/// <param name="clause">The clause.</param>
		protected static void AppendClause(StringBuilder existing, string extra, string clause)
		{
			// No operator is written when the builder is empty or starts with '('. In
			// BuildAndClauseFormattedQuery the builder always starts with '(', so terms there are
			// joined by the parser's default operator, not an explicit AND.
			if (existing.Length > 0 && (existing[0] != '('))
			{
				// Add the clause to the query string
				existing.AppendFormat(" {0} ", clause);
			}

			existing.Append(extra);
		}

		/// <summary>
		/// Appends the and clause.
		/// </summary>
		/// <param name="existing">The existing.</param>
		/// <param name="extra">The extra.</param>
		protected static void AppendAndClause(StringBuilder existing, string extra)
		{
			AppendClause(existing, extra, "AND");
		}

		/// <summary>
		/// Appends the or clause.
		/// </summary>
		/// <param name="existing">The existing.</param>
		/// <param name="extra">The extra.</param>
		protected static void AppendOrClause(StringBuilder existing, string extra)
		{
			AppendClause(existing, extra, "OR");
		}

		/// <summary>
		/// Builds the and clause formatted query.
		/// </summary>
		/// <param name="matches">The matches.</param>
		/// <param name="queryFormat">The query format.</param>
		/// <returns></returns>
		protected static string BuildAndClauseFormattedQuery(string matches, string queryFormat)
		{
			if (matches == null)
			{
				throw new ArgumentNullException("matches");
			}
			if (queryFormat == null)
			{
				throw new ArgumentNullException("queryFormat");
			}

			StringBuilder query = new StringBuilder(String.Empty);

			// Empty matches give an empty string, not "()", which the parser would reject.
			if (matches.Length > 0)
			{
				query.Append("(");

				// Break into individual clause

				string[] matchTerms = matches.Split(QueryBuilder.CriteriaDelimiters, StringSplitOptions.RemoveEmptyEntries);

				for (int i = 0; i < matchTerms.Length; ++i)
				{
					// Each term is escaped before it is put into the template, so user text cannot
					// add operators or fields.
					string escapedTerm = Lucene.Net.QueryParsers.Classic.QueryParser.Escape(matchTerms[i]);
					string term = String.Format(CultureInfo.InvariantCulture, queryFormat, escapedTerm);

					// Add an "AND" to the query string
					AppendClause(query, term, "AND");
				}

				query.Append(")");
			}

			return query.ToString();
		}
	}
}
