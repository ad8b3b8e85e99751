using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Lucene.Net.Util;


namespace Cyredor.Search
{
	public abstract partial class IndexTerms
	{
		private Index m_indexData;
		private Int32 m_numberOfTerms;
		private Dictionary<String, List<String>> m_commonFieldTerms;

		/// <summary>
		/// Returns the stored common terms of a field that begin with startsWith, compared
		/// case-insensitively in the current culture, in stored order. An unknown field name throws
		/// KeyNotFoundException.
		/// </summary>
		public ReadOnlyCollection<String> MostCommonTerms(String fieldName, String startsWith)
		{
			String term;
			List<String> matches = new List<String>();
			List<String>.Enumerator enumerator = m_commonFieldTerms[fieldName].GetEnumerator();
			if (enumerator.MoveNext())
			{
				do
				{
					term = enumerator.Current;
					if (term.StartsWith(startsWith, true, System.Globalization.CultureInfo.CurrentCulture))
					{
						matches.Add(term);
					}
				}
				while (enumerator.MoveNext());
			}
			ReadOnlyCollection<String> result = matches.AsReadOnly();
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// At most 10000 terms per field are kept. The list is built in the constructor, so the
		/// cost falls on construction.
		/// </summary>
		protected IndexTerms(Index indexData)
		{
			m_indexData = indexData;
			m_numberOfTerms = 10000;
			m_commonFieldTerms = new Dictionary<String, List<String>>();
			BuildMostCommonTerms();
		}

		/// <summary>
		/// Ranks the terms of every configured field by document frequency and keeps the
		/// m_numberOfTerms most common ones, most common first.
		/// </summary>
		private void BuildMostCommonTerms()
		{
			IndexReader reader = m_indexData.LockReader();
			try
			{
				foreach (String fieldName in m_indexData.FieldConfigurations.Keys)
				{
					// The queue drops the least frequent term once it holds m_numberOfTerms.
					FieldTermDataQueue queue = new FieldTermDataQueue(m_numberOfTerms);
					Terms terms = MultiFields.GetTerms(reader, fieldName);
					if (terms != null)
					{
						TermsEnum termsEnum = terms.GetEnumerator();
						while (termsEnum.MoveNext())
						{
							queue.InsertWithOverflow(new FieldTermDatum(new Term(fieldName, BytesRef.DeepCopyOf(termsEnum.Term)), termsEnum.DocFreq));
						}
					}
					// Pop gives the least frequent first, so each term goes in at the front.
					List<String> fieldTerms = new List<String>(queue.Count);
					while (queue.Count > 0)
					{
						fieldTerms.Insert(0, queue.Pop().FieldTerm.Text);
					}
					m_commonFieldTerms[fieldName] = fieldTerms;
				}
			}
			finally
			{
				Index.ReleaseReader(reader);
			}
		}
	}
}
