/*
 * Pairs one index term with its document frequency; both are set only in the constructor and then
 * read through the two properties.
 */
using System;
using Lucene.Net.Index;


namespace Cyredor.Search
{
	public sealed class FieldTermDatum
	{
		private Int32 m_docFreq;
		private Term m_fieldTerm;

		public FieldTermDatum(Term term, Int32 docFreq)
		{
			m_docFreq = docFreq;
			m_fieldTerm = term;
		}

		public Int32 DocFreq
		{
			get
			{
				return m_docFreq;
			}
		}

		public Term FieldTerm
		{
			get
			{
				return m_fieldTerm;
			}
		}
	}
}
