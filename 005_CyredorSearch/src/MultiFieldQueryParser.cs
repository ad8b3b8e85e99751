using System;
using System.Globalization;
using Lucene.Net.Analysis;
using Lucene.Net.Index;
using Lucene.Net.QueryParsers.Classic;
using Lucene.Net.Search;
using Lucene.Net.Util;


namespace Cyredor.Search
{
	/// <summary>
	/// Query parser over several fields that turns numeric and date fields into numeric term and
	/// range queries.
	/// </summary>
	public class MultiFieldQueryParser : global::Lucene.Net.QueryParsers.Classic.MultiFieldQueryParser
	{
		private FieldConfigurationDictionary m_fieldConfigurations;

		public MultiFieldQueryParser(FieldConfigurationDictionary fieldConfigurations, LuceneVersion matchVersion, String[] fields, Analyzer analyser)
		: base(matchVersion, fields, analyser)
		{
			m_fieldConfigurations = fieldConfigurations;
			// As under Lucene 2.9 rules: text that analyzes into several tokens becomes a phrase.
			AutoGeneratePhraseQueries = true;
		}

		/// <summary>
		/// Fields missing from the configuration are rejected with a ParseException. A range whose
		/// type is not numeric, or whose bounds fail to parse, falls back to the base text range.
		/// </summary>
		protected override Query NewRangeQuery(String field, String part1, String part2, Boolean startInclusive, Boolean endInclusive)
		{
			String format;
			Query query;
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
		/// Unknown fields throw. A term whose field type is not numeric, or whose text fails to
		/// parse, becomes an ordinary text term query.
		/// </summary>
		protected override Query NewTermQuery(Term term)
		{
			String format;
			Query query;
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
