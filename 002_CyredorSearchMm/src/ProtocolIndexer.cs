using System;
using System.Collections.Generic;
using System.Diagnostics;


using ValvaRo.Search;

using Pellenex.Diagnostics;

namespace Cyredor.Search.Mm
{
/// <summary>
///   Provides indexing services to all protocols.
/// </summary>
public class ProtocolIndexer: Indexer
{
  /// <summary>
  ///   Initialises a new <c>ProtocolIndexer</c> instance.
  /// </summary>
  /// <param name="indexData"> The index data instance that provides storage for the extracted data. </param>
  /// <param name="folders"> A collection of locations that should be indexed. </param>
  public ProtocolIndexer(Index indexData,IEnumerable<Location> folders) : base(indexData,folders)
  {
  }
  
  /// <summary>
  ///   Attaches scanner delegates to the queue of scanners.
  /// </summary>
  protected override void AttachScannerDelegates()
  {
    try
    {
      if (!Finish)
      {
        Trace.WriteLine("Before attaching scanner delegates");
        const string outlook = "Outlook";
        // Creating this scanner builds the static query columns, so only one indexer of this kind
        // should run per process.
        QueueScanner.Add(new OutlookProtocolScanner(IndexData[outlook]));
        const string file = "File";
        QueueScanner.Add(new FileProtocolScanner(IndexData[file]));
      }
    }
    finally
    {
      base.AttachScannerDelegates();
    }
  }
  
  /// <summary>
  ///   Attaches builder delegates to the queue of builders.
  /// </summary>
  protected override void AttachBuilderDelegates()
  {
    try
    {
      if (!Finish)
      {
        Trace.WriteLine("Before attaching builder delegates");
        const string outlook = "Outlook";
        // Builders are keyed by protocol name; the keys must match the scanner names "Outlook" and
        // "File".
        QueueBuilder.Add(outlook,new OutlookProtocolBuilder(IndexData));
        const string file = "File";
        QueueBuilder.Add(file,new FileProtocolBuilder(IndexData));
      }
    }
    finally
    {
      base.AttachBuilderDelegates();
    }
  }
}
}
