using System;
using System.Globalization;
using Lucene.Net.Analysis;
using Lucene.Net.Index;
using Lucene.Net.QueryParsers.Classic;
using Lucene.Net.Util;


namespace Cyredor.Search
{
	/// <summary>
	/// Single-field parser that makes numeric and date fields into numeric term and range queries,
	/// like the multi-field parser.
	/// </summary>
	public class QueryParser : global::Lucene.Net.QueryParsers.Classic.QueryParser
	{
		private FieldConfigurationDictionary m_fieldConfigurations;

		public QueryParser(FieldConfigurationDictionary fieldConfigurations, LuceneVersion matchVersion, String field, Analyzer analyser)
		: base(matchVersion, field, analyser)
		{
			m_fieldConfigurations = fieldConfigurations;
			// As under Lucene 2.9 rules: text that analyzes into several tokens becomes a phrase.
			AutoGeneratePhraseQueries = true;
		}

		/// <summary>
		/// Rejects unconfigured fields with a ParseException. When the bounds do not parse as the
		/// field's numeric type, the base text range query is used.
		/// </summary>
		protected override Lucene.Net.Search.Query NewRangeQuery(String field, String part1, String part2, Boolean startInclusive, Boolean endInclusive)
		{
			String format;
			Lucene.Net.Search.Query query;
			if (m_fieldConfigurations[field] == null)
			{
				format = "Unknown field: \"{0}\"";
				throw new ParseException(String.Format(CultureInfo.CurrentCulture, format, field));
			}
			// A numeric range has one inclusive flag for both ends; the classic syntax gives [a TO b]
			// or {a TO b}, so the start flag stands for both. An open end ("*") arrives as null and
			// is passed on as the "*" it was written as.
			query = NumericQueryFactory.Create(m_fieldConfigurations, field, part1 ?? "*", part2 ?? "*", startInclusive);
			if (query == null)
			{
				query = base.NewRangeQuery(field, part1, part2, startInclusive, endInclusive);
			}
			return query;
		}

		/// <summary>
		/// Unknown fields throw. A non-numeric field, or text that fails to parse, becomes the base
		/// text term query.
		/// </summary>
		protected override Lucene.Net.Search.Query NewTermQuery(Lucene.Net.Index.Term term)
		{
			String format;
			Lucene.Net.Search.Query query;
			if (m_fieldConfigurations[term.Field] == null)
			{
				format = "Unknown field: \"{0}\"";
				throw new ParseException(String.Format(CultureInfo.CurrentCulture, format, term.Field));
			}
			query = NumericQueryFactory.Create(m_fieldConfigurations, term);
			if (query == null)
			{
				query = base.NewTermQuery(term);
			}
			return query;
		}
	}
}
