using System;
using System.Collections.Generic;
using System.Globalization;

using ValvaRo.Search;
using Pellenex.Diagnostics;

namespace Cyredor.Search {
  /// <summary>
  /// <see cref="ProtocolBuilder"/> creates <see cref="Metadata"/> objects. Metadata
  /// objects wrap the <see cref="Lucene.Net.Documents.Document"/> object 
  /// that the Lucene indexer uses to index documents.
  /// </summary>
  public class ProtocolBuilder : WorkerQueue<ScannedLocation> {

    //
    //***************************************************************************
    //

    #region Public Members

    /// <summary>
    /// Constructor... the members of this class are the appropriate
    /// types of document builders, i.e., protocol builders derived from
    /// the generic protocol builder objects.
    /// </summary>
    /// <param name="comparer">The comparer...</param>
    /// <param name="limit">Maximum queue item count...</param>
    public ProtocolBuilder(IComparer<ScannedLocation> comparer, int limit)
      : base(comparer, limit) {
    }

    /// <summary>
    /// Constructor... the members of this class are the appropriate
    /// types of document builders, i.e., protocol builders derived from
    /// the generic protocol builder objects.
    /// </summary>
    /// <param name="limit">Maximum queue item count...</param>
    public ProtocolBuilder(int limit)
      : base(limit) {
    }

    /// <summary>
    /// Registers the builder that creates the <see cref="Metadata"/>
    /// wrapper around the concrete <see cref="Lucene.Net.Documents.Document"/> object to be
    /// indexed for the given protocol.
    /// </summary>
    /// <param name="protocol">The protcol of the scanned location.</param>
    /// <param name="builder">Protocol builder used to build the lucene document.</param>
    public virtual void Add(string protocol, IBuilder builder) {
      // Dictionary.Add throws on a duplicate protocol, so each protocol can have only one builder.
      // The Announce subscription is attached only after the add succeeds.
      m_builders.Add(protocol, builder);
      builder.Announce += new EventHandler<ReportEventArgs>(RelayAnnounce);
      GC.KeepAlive(this);
    }

    /// <summary>
    /// Asks the builder registered for the protocol of the item whether
    /// the item is acceptable.
    /// </summary>
    /// <returns>
    /// Returns the result of <see cref="IBuilder.Acceptable"/> for the builder
    /// registered against the protocol of <paramref name="item"/>.
    /// </returns>
    /// <see cref="IBuilder.Acceptable"/>
    public bool Acceptable(ScannedLocation item) {
      // An unregistered protocol throws KeyNotFoundException from the indexer. No default builder
      // is used.
      bool ret = m_builders[item.Protocol].Acceptable(item);
      GC.KeepAlive(this);
      return ret;
    }

    /// <summary>
    /// <para>
    /// Raised when a protocol has been built and ready to be added to
    /// the <see cref="Search.Corpus"/> object, which in turn is
    /// hitched to the underlying <see cref="Lucene.Net.Index.IndexWriter"/>.
    /// </para>
    /// <para>
    /// Subscribers to this event must try and handle very quickly,
    /// with minimal response time (the closing bracket keyword).
    /// </para>
    /// </summary>
    [method : System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    public virtual event EventHandler<DocumentEventArgs> ItemBuilt;

    #endregion
    //
    //***************************************************************************
    //

    #region Protected Methods

    /// <summary>
    /// Derived classes may override this method in order to perform
    /// any <see langword="virtual"/> construction necessary in the body
    /// of this method. When this method is invoke, the calling thread
    /// context becomes the wora thread context...
    /// </summary>
    protected override void OnBeginWork() {
      base.OnBeginWork();
      OnAnnounce(new Report(this, "Starting work"));
      // The subscription is made on every begin and never removed here, so restarting the worker
      // would log each error once more per restart.
      Error += Error_Delegate;
    }

    /// <summary>
    /// Derived classes may override this method in order to perform
    /// any <see langword="virtual"/> destruction necessary in the body
    /// of this method. When this method is invoke, the calling thread
    /// context becomes the wora thread context...
    /// </summary>
    protected override void OnEndWork() {
      try {
        OnAnnounce(new Report(this, "Ending work"));
        // Finish the work the builders may be doing...
        foreach (var entry in m_builders) {
          // Only builders that actually received an item, and so were initialised, get terminated.
          // A builder that was registered but never used gets neither call.
          if (m_initialisedBuilders.Contains(entry.Key)) entry.Value.Terminate();
        }
        m_initialisedBuilders.Clear();
      } finally {
        base.OnEndWork();
      }
    }

    /// <summary>
    /// Worker process thread method: this is executed within the process thread context until finished.
    /// </summary>
    /// <exception cref="Exception">Base exception thrown by this member variable method.</exception>
    protected override void Work() {
      try {
        base.Work();
      } catch (InvalidOperationException) {
        // The queue may be damaged, so reorder it and try once more...
        OnAnnounce(new Report(ReportLevelType.Error, this, "Queue error, attempting reorder and restart"));
        // The queue is reordered and the work loop restarted once only. A second
        // InvalidOperationException escapes Work.
        if (!Finish) Reorder();
        if (!Finish) base.Work();
      }
    }

    /// <summary>
    /// Processes the next queued item; should the queue fail, the topmost
    /// item is announced before the exception is rethrown.
    /// </summary>
    protected override void ProcessNextItem() {
      ScannedLocation topmost = null;
      try {
        base.ProcessNextItem();
      } catch (InvalidOperationException) {
        // Wobbles all around...
        topmost = null;
        // TryPeek is used here because Peek could throw again on the same broken queue. The
        // topmost item is logged only when it can still be read.
        if (TryPeek(ref topmost)) {
          string message = "Queue error, unable to remove topmost item";
          OnAnnounce(
            new Report(ReportLevelType.Error, this, message, topmost.ToString())
            );
        }
        // The exception is rethrown so that the retry in Work can reorder the queue.
        throw;
      }
      GC.KeepAlive(this);
    }

    /// <summary>
    /// Builds a <see cref="Metadata"/> object from a <see cref="ScannedLocation"/> object.
    /// </summary>
    /// <param name="item">Location to be built into a protocol.</param>
    protected override void ProcessItem(ScannedLocation item) {
      const string message = "Processing";
      OnAnnounce(new Report(ReportLevelType.Summary, this, message, item.ToString()));

      // Build the document based upon the protocol of the location...
      // Return an initialized document metadata object, initialised for indexing...
      string protocol = item.Protocol;
      // An unknown protocol throws KeyNotFoundException. The base Work catches it and reports it
      // through Error for this item.
      IBuilder builder = m_builders[protocol];
      // Initialisation is lazy and runs once per protocol, on the worker thread, before that
      // protocol's first Build call.
      if (!m_initialisedBuilders.Contains(protocol)) {
        builder.Initialise();
        // The protocol is marked as initialised only after Initialise returns. If Initialise
        // throws, it will be tried again for the next item.
        m_initialisedBuilders.Add(protocol);
      }
      Metadata metadata = builder.Build(item);
      OnItemBuilt(metadata);
    }
    #endregion
    //
    //***************************************************************************
    //

    #region Protected Properties

    /// <summary>
    /// Name of the worker thread.
    /// </summary>
    protected override string ThreadName => "ProtocolBuilderThread";
    #endregion
    //
    //***************************************************************************
    //

    #region Protected Events

    /// <summary>
    /// Base <see langword="virtual"/> OnItemBuilt variable method: a <see cref="Metadata"/>
    /// object has been built and is ready to be added to the <see cref="Corpus"/>.
    /// </summary>
    /// <param name="item">The item to be added to the corpus.</param>
    protected virtual void OnItemBuilt(Metadata item) {
      ItemBuilt?.Invoke(this, new DocumentEventArgs(item));
    }
    #endregion
    //
    //***************************************************************************
    //

    #region Private Methods

    private Dictionary<string, IBuilder> m_builders = new Dictionary<string, IBuilder>();
    private HashSet<string> m_initialisedBuilders = new HashSet<string>();

    /// <summary>
    /// Handle for the event Error which signals an exception has occured which may
    /// not result in the application failing, i.e., the application may try and continue.
    /// </summary>
    /// <param name="sender">Generic object sending this event request.</param>
    /// <param name="e">Event arguments that can be used to moderate the response to the request.</param>
    private void Error_Delegate(object sender, ItemExceptionEventArgs<ScannedLocation> e) {
      ScannedLocation location = e.Item;
      Exception exception = e.Exception;
      string success = "Exception: Error={0}";
      // Location is dereferenced without a null check, so a null item raised with an error would
      // throw inside this handler.
      OnAnnounce(new Report(ReportLevelType.Warning, sender, string.Format(CultureInfo.InvariantCulture, success, exception.Message), location.ToString()));
      GC.KeepAlive(this);
    }

    /// <summary>
    /// Handle for the event Announce, which is fired when this object has
    /// something important to say!!!
    /// </summary>
    /// <param name="object">Generic object sending this event request.</param>
    /// <param name="e">Event arguments that describe the event.</param>
    private void RelayAnnounce(Object @object, ReportEventArgs e){
      // Relay
      OnAnnounce(@object, e);
    }
    #endregion
    //
    //***************************************************************************
    //
  }

}
