/*
 * A Lucene priority queue of term data ordered by DocFreq, so the least frequent term sits on top
 * and leaves first.
 */
using System;
using Lucene.Net.Util;


namespace Cyredor.Search
{
	internal sealed class FieldTermDataQueue : PriorityQueue<FieldTermDatum>
	{
		public FieldTermDataQueue(Int32 size)
			: base(size)
		{
		}

		protected sealed override Boolean LessThan(FieldTermDatum a, FieldTermDatum b)
		{
			Boolean lessThan = a.DocFreq < b.DocFreq;
			GC.KeepAlive(this);
			return lessThan;
		}
	}
}
