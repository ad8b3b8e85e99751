/*
 * Keeps at most maxSize DisplayDocument items in a Lucene heap ordered by Score, lowest score on
 * top.
 */
using Lucene.Net.Util;
using MmSearch;

namespace ValvaRo.ElectronSearch.Core.Collections
{
  class DisplayDocumentPriorityQueue : PriorityQueue<DisplayDocument>
  {
    public DisplayDocumentPriorityQueue(int maxSize) : base(maxSize)
    {
    }

    protected override bool LessThan(DisplayDocument a, DisplayDocument b)
    {
      // Equal scores also count as less.
      return a.Score <= b.Score;
    }
  }
}
