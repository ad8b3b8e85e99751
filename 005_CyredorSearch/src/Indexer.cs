  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.Globalization;
  using System.Runtime.ExceptionServices;
  using System.Runtime.InteropServices;
  using System.Threading;

  using Lucene.Net.Documents;
  using Lucene.Net.Search;

  using ValvaRo.Search;

  using Pellenex.Diagnostics;

  namespace Cyredor.Search {
    /// <summary>
    /// Extends <see cref="AbstractRunnable"/> class defining a message queue indexing worker containing scanner and builder.
    /// </summary>
    public abstract class Indexer : AbstractRunnable, IDisposable {
      private ProtocolScanner m_scanner;
      private ProtocolBuilder m_builder;
      private Index m_indexData;
      private Writer m_writer;
      private IndexMutex m_indexMutex;
      private List<Location> m_locations;
      private ISet<string> m_selector;
      private ProtocolDictionary m_indexedItemsOld;
      private Dictionary<Location, int> m_deletedDuplicateItems;
      private ManualResetEvent m_startupCompleted;
      private bool m_searcherDirty;
      private object m_searcherDirtyLock;
      private bool m_failed;
      private bool m_disposed;

      /// <summary>
      /// Initialises an instance of this class with the specified parameters.
      /// </summary>
      /// <param name="indexData">An <see cref="Index"/> defining the index in use.</param>
      /// <param name="locations">A sequence of <see cref="Location"/> to be indexed.</param>
      /// <exception cref="ArgumentNullException"><paramref name="locations"/> is null.</exception>
      protected Indexer(Index indexData, IEnumerable<Location> locations) {
        this.m_indexData = indexData;
        this.m_locations = new List<Location>(locations);
        this.m_indexedItemsOld = new ProtocolDictionary();
        this.m_deletedDuplicateItems = new Dictionary<Location, int>();
        this.m_searcherDirty = true;
        this.m_searcherDirtyLock = new object();
        List<string> list = new List<string>();
        list.Add("Protocol");
        list.Add("Location");
        list.Add("LastWriteTime");
        list.Add("Size");
        // Only these four stored fields are loaded when existing hits are read back; any field the
        // read path needs must be added here.
        this.m_selector = new HashSet<string>(list);
      }

      /// <summary>
      /// Events that occur when the <see cref="Indexer"/> begins reading existing indexed items.  
      /// </summary>
      public event EventHandler<ProcessResultsEventArgs> BeginReadingExistingItems;
      /// <summary>
      /// Events that occur when the <see cref="Indexer"/> has finished reading existing indexed items.
      /// </summary>
      public event EventHandler<ProcessResultsEventArgs> EndReadingExistingItems;
      /// <summary>
      /// Events that occur when the <see cref="Indexer"/> reads an existing indexed item.
      /// </summary>
      public event EventHandler<ScannedLocationEventArgs> ExistingItemRead;
      /// <summary>
      /// Events that occur when the <see cref="Indexer"/> rejects an item to be processed.
      /// </summary>
      public event EventHandler<ScannedLocationEventArgs> ItemRejected;
      /// <summary>
      /// Events that occur when the <see cref="Indexer"/> skips an item to be processed.
      /// </summary>
      public event EventHandler<ScannedLocationEventArgs> ItemSkipped;
      /// <summary>
      /// Events that occur when the <see cref="Indexer"/> deletes an item removed/not seen.
      /// </summary>
      public event EventHandler<LocationEventArgs> ItemDeleted;
      /// <summary>
      /// Events that occur when the <see cref="Indexer"/> deletes an item removed/not seen.
      /// </summary>
      public event EventHandler<LocationEventArgs> FolderDeleted;
      /// <summary>
      /// Events that occur when the <see cref="Indexer"/> updates an item that has changed.
      /// </summary>
      public event EventHandler<ScannedLocationEventArgs> ItemUpdated;
      /// <summary>
      /// Events that occur when the <see cref="Indexer"/> adds a new item.
      /// </summary>
      public event EventHandler<ScannedLocationEventArgs> ItemAdded;
      /// <summary>
      /// Events that occur when the <see cref="Indexer"/> queues an item.
      /// </summary>
      public event EventHandler<ScannedLocationEventArgs> ItemQueued;
      /// <summary>
      /// Events that occur when the <see cref="Indexer"/> commits an index update.
      /// </summary>
      public event EventHandler<EventArgs> IndexCommitted;
      /// <summary>
      /// Events that occur when the <see cref="IndexUpdater"/> constructs its queue scanner.
      /// </summary>
      public event EventHandler<EventArgs> ScannerConstructed;
      /// <summary>
      /// Events that occur when the <see cref="IndexUpdater"/> constructs its queue builder.
      /// </summary>
      public event EventHandler<EventArgs> BuilderConstructed;
      /// <summary>
      /// Events that occur when the <see cref="Indexer"/> occurs a fatal exception.
      /// </summary>
      public event EventHandler<ExceptionEventArgs> FatalErrorOccurred;

      /// <summary>
      /// Stops commands execution, if any are running.
      /// </summary>
      public override void Stop() {
        CheckDisposed();
        base.Stop();
        // m_startupCompleted is created in OnBeginWork, so if it is null the workers may not exist
        // yet.
        if (this.m_startupCompleted != null) {
          // Only stop the workers once startup has begun; otherwise there is nothing to stop
          this.StopScanner();
          this.AbortBuilder();
        }
      }

      /// <summary>
      /// Joins with the command execution thread, if any, blocking the calling thread
      /// until it terminates.
      /// </summary>
      public override void Join() {
        CheckDisposed();
        try {
          // Join waits for the startup signal first, so the scanner and builder threads it joins
          // have really started.
          if (this.m_startupCompleted != null) {
            // Only join the workers once startup has begun; otherwise there is nothing to wait for
            this.WaitForStartup();
            this.JoinScanner();
            this.JoinBuilder();
          }
        }
        finally {
          base.Join();
        }
      }

      /// <summary>
      /// Gets or sets a value indicating whether the update has failed.
      /// </summary>
      /// <exception cref="ObjectDisposedException">The current instance has been disposed.</exception>
      public virtual bool Failed {
        [return: MarshalAs(UnmanagedType.U1)] get { CheckDisposed(); return this.m_failed; }
        [param: MarshalAs(UnmanagedType.U1)] set { CheckDisposed(); this.m_failed = value; }
      }

      /// <summary>
      /// Fails the update (setting the failed flag then stopping all activity, which will be harmed).
      /// </summary>
      /// <exception cref="ObjectDisposedException">The current instance has been disposed.</exception>
      public virtual void Fail() {
        CheckDisposed();
        this.Failed = true;
        this.Stop();
      }

      /// <summary>
      /// Gets the indexer indexing configuration.
      /// </summary>
      /// <exception cref="ObjectDisposedException">The current instance has been disposed.</exception>
      public ReadOnlyCollection<Location> Locations {
        get { CheckDisposed(); ReadOnlyCollection<Location> value = this.m_locations.AsReadOnly(); GC.KeepAlive(this); return value; }
      }
      /// <summary>
      /// Gets or sets the protocol queue scanner.
      /// </summary>
      /// <exception cref="ObjectDisposedException">The current instance has been disposed.</exception>
      public ProtocolScanner QueueScanner {
        get { CheckDisposed(); return this.m_scanner; }
        set { CheckDisposed(); this.m_scanner = value; }
      }
      /// <summary>
      /// Gets or sets the protocol queue builder.
      /// </summary>
      /// <exception cref="ObjectDisposedException">The current instance has been disposed.</exception>
      public ProtocolBuilder QueueBuilder {
        get { CheckDisposed(); return this.m_builder; }
        set { CheckDisposed(); this.m_builder = value; }
      }

      /// <summary>
      /// Commits the documents written so far to the index.
      /// </summary>
      /// <exception cref="ObjectDisposedException">The current instance has been disposed.</exception>
      public virtual void Commit() {
        CheckDisposed();
        bool committed = false;
        try {
          CheckDisposed();
          committed = this.m_writer.Commit();
        }
        catch (OutOfMemoryException ex) {
          // Report the failure and pass it on as fatal
          string separator = "";
          string message = "Out of memory error occured on commit";
          this.OnAnnounce(new Report(ReportLevelType.Information, this, message, string.Concat(string.Concat(ex.Message, separator), ex.StackTrace)));
          this.OnFatalErrorOccured(ex);
          throw;
        }
        catch (Exception) {
          // Any other commit failure marks the run failed and stops all workers before the
          // exception goes on.
          this.Fail();
          throw;
        }
        if (committed) {
          this.OnIndexCommitted();
          // After a commit the searcher is marked stale, so the next read through VerifySearcher
          // reopens it and sees the new documents.
          this.MarkSearcherDirty();
        }
      }

      /// <summary>
      /// Disposes of an instance of this class.
      /// </summary>
      private void DisposeResources() {
        if (!this.m_disposed) {
          // Stop everything and set the inner state.  Note work we start and stop within this
          // function may dispose of variables that it uses e.g. if the scanner dies upon stop
          // the join may cause finalisation and disposal; as a result almost every variable
          // that is used may be null!
          this.Halt();
          this.CheckDisposed();

          {
            IDisposable r = ((object)this.m_builder) as IDisposable; if (r != null) r.Dispose();
          }
          this.CheckDisposed();
          {
            IDisposable r = ((object)this.m_scanner) as IDisposable; if (r != null) r.Dispose();
          }
          this.CheckDisposed();
          {
            Writer t = this.m_writer; if (t != null) ((IDisposable)t).Dispose();
          }
          {
            ManualResetEvent t = this.m_startupCompleted; if (t != null) ((IDisposable)t).Dispose();
          }

          // Now, flag we are done
          this.m_disposed = true;
        }
      }

      /// <summary>
      /// Gets the index.
      /// </summary>
      /// <exception cref="ObjectDisposedException">The current instance has been disposed.</exception>
      protected Index IndexData {
        get { CheckDisposed(); return this.m_indexData; }
      }
      /// <summary>
      /// Gets the index items indexed.
      /// </summary>
      /// <exception cref="ObjectDisposedException">The current instance has been disposed.</exception>
      protected virtual ProtocolDictionary IndexedItems {
        get { CheckDisposed(); return this.m_indexedItemsOld; }
      }

      /// <summary>
      /// Gets a friendly name for the worker thread.  This must be constant throughout the lifetime of the instance.
      /// </summary>
      protected override string ThreadName {
        get { CheckDisposed(); return "IndexerThread"; }
      }

      /// <summary>
      /// Gets or sets the writer used for indexing.
      /// </summary>
      /// <exception cref="ObjectDisposedException">The current instance has been disposed.</exception>
      protected Writer Writer {
        get { CheckDisposed(); return this.m_writer; }
        set { CheckDisposed(); this.m_writer = value; }
      }

      /// <summary>
      /// Work method of class.  Executes the command.
      /// </summary>
      /// <exception cref="ObjectDisposedException">The current instance has been disposed.</exception>
      protected override void Work() {
        CheckDisposed();

        // Start the builder
        this.StartBuilder();
        try {
          try {
            // Start the scanner - this is intended to block the current thread while scanning items
            // Once this has finished (or been killed) we should proceed to shut down the builder
            this.StartScanner();

            // Indicate that we have started, i.e. construction is complete and the producer has finished startup
            this.m_startupCompleted.Set();
          }
          finally {
            // Wait for the scanner: if we don't pull the worker out asap then indexing will leave thread handles open after abort
            this.JoinScanner();
          }
        }
        finally {
          // Wait for the builder: we need to finish indexing properly, or the indexing will be partial
          this.JoinBuilder();
        }
      }

      /// <summary>
      /// Constructs queue worker instance variables.
      /// </summary>
      /// <remarks>Call from construction/start - before threads or else published before constructed!</remarks>
      /// <exception cref="ObjectDisposedException">The current instance has been disposed.</exception>
      protected virtual void ConstructWorkers() {
        CheckDisposed();
        this.ConstructQueueScanner();
        this.OnScannerConstructed();
        this.ConstructQueueBuilder();
        this.OnBuilderConstructed();
      }
      /// <summary>
      /// Constructs the queue scanner.
      /// </summary>
      /// <exception cref="ObjectDisposedException">The current instance has been disposed.</exception>
      protected virtual void ConstructQueueScanner() {
        CheckDisposed();
        if (!this.Finish) {
          // While finishing no scanner is built, so later members meet a null and skip it.
          ProtocolScanner v = new ProtocolScanner(); CheckDisposed(); this.m_scanner = v;
        }
      }
      /// <summary>
      /// Constructs the queue builder.
      /// </summary>
      /// <exception cref="ObjectDisposedException">The current instance has been disposed.</exception>
      protected virtual void ConstructQueueBuilder() {
        CheckDisposed();
        if (!this.Finish) {
          // The builder is created with -1, and this value has no meaning shown here.
          ProtocolBuilder v = new ProtocolBuilder(-1); CheckDisposed(); this.m_builder = v;
        }
      }

      /// <summary>
      /// Attaches worker delegates to the instance variables.
      /// </summary>
      /// <remarks>Call from construction/start - before threads or else published before constructed!</remarks>
      /// <exception cref="ObjectDisposedException">The current instance has been disposed.</exception>
      protected virtual void AttachDelegates() {
        CheckDisposed();
        this.AttachLocalDelegates();
        this.AttachScannerDelegates();
        this.AttachBuilderDelegates();
      }
      /// <summary>
      /// Attaches worker delegates to the local instance.
      /// </summary>
      /// <remarks>Call from construction/start - before threads or else published before constructed!</remarks>
      /// <exception cref="ObjectDisposedException">The current instance has been disposed.</exception>
      protected virtual void AttachLocalDelegates() {
        CheckDisposed();
        if (!this.Finish) {
          this.BeginWork += new EventHandler<EventArgs>(this.BeginWork_Delegate);
          this.EndWork   += new EventHandler<EventArgs>(this.EndWork_Delegate);
          this.StartupError += new EventHandler<ExceptionEventArgs>(this.StartupError_Delegate);
        }
      }
      /// <summary>
      /// Attaches worker delegates to the queue scanner instance.
      /// </summary>
      /// <remarks>Call from construction/start - before threads or else published before constructed!</remarks>
      /// <exception cref="ObjectDisposedException">The current instance has been disposed.</exception>
      protected virtual void AttachScannerDelegates() {
        CheckDisposed();
        if (!this.Finish) {
          { CheckDisposed(); this.m_scanner.Announce += new EventHandler<ReportEventArgs>(this.RelayAnnounce); };
          { CheckDisposed(); this.m_scanner.ItemScan += new EventHandler<ScannedLocationEventArgs>(this.OnItemScan_Delegate); };
          { CheckDisposed(); this.m_scanner.BeginScanningLocations += new EventHandler<EventArgs>(this.OnBeginScanningLocations_Delegate); };
          { CheckDisposed(); this.m_scanner.EndScanningLocations += new EventHandler<EventArgs>(this.OnEndScanningLocations_Delegate); };
          { CheckDisposed(); this.m_scanner.EndScanningLocation += new EventHandler<LocationEventArgs>(this.OnEndScanningLocation_Delegate); };
          { CheckDisposed(); this.m_scanner.EndScanningFolder += new EventHandler<FolderEventArgs>(this.OnEndScanningFolder_Delegate); };
          { CheckDisposed(); this.m_scanner.ItemDeleted += new EventHandler<LocationEventArgs>(this.Scanner_OnItemDeleted_Delegate); };
          { CheckDisposed(); this.m_scanner.ItemChanged += new EventHandler<ScannedLocationEventArgs>(this.Scanner_OnItemChanged_Delegate); };
          { CheckDisposed(); this.m_scanner.ItemRenamed += new EventHandler<LocationRedirectedEventArgs>(this.Scanner_OnItemRenamed_Delegate); };
          { CheckDisposed(); this.m_scanner.ItemCopied += new EventHandler<LocationRedirectedEventArgs>(this.Scanner_OnItemCopied_Delegate); };
        }
        GC.KeepAlive(this); }
      /// <summary>
      /// Attaches worker delegates to the builder instance.
      /// </summary>
      /// <remarks>Call from construction/start - before threads or else published before constructed!</remarks>
      /// <exception cref="ObjectDisposedException">The current instance has been disposed.</exception>
      protected virtual void AttachBuilderDelegates() {
        CheckDisposed();
        if (!this.Finish) {
          { CheckDisposed(); this.m_builder.Announce += new EventHandler<ReportEventArgs>(this.RelayAnnounce); };
          { CheckDisposed(); this.m_builder.ItemBuilt += new EventHandler<DocumentEventArgs>(this.OnItemBuilt_Delegate); };
          { CheckDisposed(); this.m_builder.EndWork += new EventHandler<EventArgs>(this.OnEndBuildingMetadata_Delegate); };
        }
        GC.KeepAlive(this); }

      /// <summary>
      /// Updates the items already indexed.  This does scanning and atomic update (calling
      /// <see cref="UpdateItem"/>) on indexed items, except duplicates, which are deleted.
      /// </summary>
      /// <exception cref="ObjectDisposedException">The current instance has been disposed.</exception>
      protected virtual void UpdateItemsIndexed() {
        QueryRunner q = null; CheckDisposed();
        if (this.Locations.Count > 0) {
          // Temporarily disable cachable filters
          QueryBuilder m = new QueryBuilder(this.Locations, string.Empty);

          // Disable cachable filter
          m.CachableFilters = false;

          // Make sure the searcher is up-to-date
          this.VerifySearcher();

          CheckDisposed();
          using (QueryRunner r = new QueryRunner(this.m_indexData, m)) {
            q = r;
            q.FatalErrorOccured += new EventHandler<ExceptionEventArgs>(this.Indexer_FatalErrorOccured_Delegate);
            q.BeginWork += new EventHandler<EventArgs>(this.UpdateItemsIndexed_BeginWork_Delegate);
            q.EndWork   += new EventHandler<EventArgs>(this.UpdateItemsIndexed_EndWork_Delegate);
            q.BeginProcessingResults += new EventHandler<ProcessResultsEventArgs>(this.UpdateItemsIndexed_Begin_Delegate);
            q.EndProcessingResults += new EventHandler<ProcessResultsEventArgs>(this.UpdateItemsIndexed_End_Delegate);
            q.ProcessHit += new EventHandler<DocumentEventArgs>(this.UpdateItemsIndexed_Item_Delegate);
            q.Error += new EventHandler<ExceptionEventArgs>(this.UpdateItemsIndexed_Error_Delegate);
            q.Announce += new EventHandler<ReportEventArgs>(this.RelayAnnounce);
            q.Execute();
          }
        }

        GC.KeepAlive(this);
      }

      /// <summary>
      /// Deletes extra items.
      /// </summary>
      /// <param name="folder">The folder.</param>
      /// <param name="subfolders">The subfolders.</param>
      /// <param name="items">The items.</param>
      /// <exception cref="ObjectDisposedException">The current instance has been disposed.</exception>
      protected virtual void UpdateExtraIndexed(Location folder, IEnumerable<string> subfolders, ItemDictionary items) {
        CheckDisposed();
        if (subfolders != null)
          this.UpdateExtraFoldersIndexed(folder, subfolders);
        if (items != null)
          this.UpdateExtraItemsIndexed(folder, items);
      }
      /// <summary>
      /// Deletes extra items in indexes when the folder to reduce the indexed folder structure
      /// sufficiently.
      /// </summary>
      /// <param name="folderLocation">The parent.</param>
      /// <param name="subfolders">The subfolders of the parent.</param>
      /// <exception cref="ObjectDisposedException">The current instance has been disposed.</exception>
      protected virtual void UpdateExtraFoldersIndexed(Location folderLocation, IEnumerable<string> subfolders) {
        string id;
        ValvaRo.Search.Location fo;
        List<string> sorted;
        string fs;
        FolderDictionary folder = null;
        this.CheckDisposed();

        // Announce what we are doing
        { string message = "Checking folder for extra sub-folders"; this.OnAnnounce(new Report(ReportLevelType.Information, this, message, folderLocation.ToString())); };

        // Verify that the given parent location exists in the indexed folders
        folder = null;
        // A parent folder that is not tracked has no extra sub-folders to remove.
        List<string> keys = null;
        lock (this.IndexedItems) {
          if (this.IndexedItems.TryGetFolder(folderLocation, ref folder))
            keys = new List<string>(folder.Keys);
        }
        if (keys != null) {
          // Get information
          string protocol = folderLocation.Protocol;
          string parent = folderLocation.Path;
          fs = folderLocation.FolderSeparator;
          sorted = new List<string>(subfolders);
          // The list is sorted with the same case-insensitive comparer the binary search uses; any
          // other comparer would give wrong matches.
          sorted.Sort(StringComparer.OrdinalIgnoreCase);
          // The keys are copied first because DeleteFolder removes entries from this dictionary
          // during the loop.
          foreach (string item in keys) {
            id = item;
            if (this.Finish)
              break;
            // Empty keys mean the tracker tree was built from paths that were never normalised;
            // the walk stops instead of building a wrong child location.
            if (id.Length == 0)
              throw new InvalidOperationException("Un-normalised folders in indexed items tree.");
            // A tracked sub-folder missing from the scanned list has been removed at the source.
            if (sorted.BinarySearch(id, StringComparer.OrdinalIgnoreCase) < 0) {
              // Log locations that are deleted.
              {
                string @path = ValvaRo.Search.PathInformation.CombineFolder(parent, id, fs);
                fo = new Location(protocol, @path, fs);
                string message = "Extra sub-folder found"; this.OnAnnounce(new Report(this, message, fo.ToString()));
              }

              // Attempt to remove it
              this.DeleteFolder(fo);
            }
          }
        }
      }
      /// <summary>
      /// Deletes extra indexed items.
      /// </summary>
      /// <param name="folderLocation">The location of the folder to check.</param>
      /// <param name="items">The items belonging to the folder.</param>
      /// <exception cref="ObjectDisposedException">The current instance has been disposed.</exception>
      protected virtual void UpdateExtraItemsIndexed(Location folderLocation, ItemDictionary items) {
        CheckDisposed();

        // Announce what we are doing
        { string message = "Checking folder for extra items"; this.OnAnnounce(new Report(ReportLevelType.Information, this, message, folderLocation.ToString())); };

        // Go over all items that belong to the folder and work out which
        // need deletion.
        string text;
        // The extra items are computed under the tracker lock, but the deletions run after it is
        // released; each DeleteItem takes the lock again.
        foreach (string item in this.CalculateExtraItems(folderLocation, items.Keys)) {
          // Break out of the loop if we are told to stop processing
          if (this.Finish)
            break;

          // Create an actual location instance over the same protocol and folder path, and then toss in the id, then log
          // this item as being deleted.
          Location dudoc = new Location(folderLocation.Protocol, ValvaRo.Search.PathInformation.CombineLocation(folderLocation.Path, item, folderLocation.FolderSeparator), folderLocation.FolderSeparator);
          { text = "Extra item found in folder"; this.OnAnnounce(new Report(this, text, dudoc.ToString())); };

          // Queue the document for deletion.
          this.DeleteItem(dudoc);
        }

        GC.KeepAlive(this);
      }

      /// <summary>
      /// Checks whether the indexed date is over a second lower than the specified item
      /// and tries to update the index.
      /// </summary>
      /// <param name="location">The scanned document item to check.</param>
      /// <exception cref="ObjectDisposedException">The current instance has been disposed.</exception>
      protected virtual void QueuePossibleUpdate(ScannedLocation location) {
        CheckDisposed();

        // If the difference is over specific limit, treat item as changed
        System.DateTime lastUpdated = location.LastUpdated;
        // The indexer assumes the location is already tracked; callers check WasIndexedDocument
        // first.
        System.DateTime indexed = this.ObtainIndexTimestamp(location);
        System.TimeSpan ts = lastUpdated - indexed;
        // Differences under one second count as unchanged. For example, 10:00:00.4 scanned against
        // 10:00:00.0 indexed gives 0.4 s and no update, while 10:00:01.0 gives exactly 1.0 and
        // triggers one. A scanned time earlier than the indexed one gives a negative span and
        // never triggers an update.
        if (ts.TotalSeconds >= 1.0)
          this.UpdateItem(location);
      }
      /// <summary>
      /// Determines whether an document was indexed in the index.
      /// </summary>
      /// <param name="location">The location to check.</param>
      /// <returns>True if the document is in the <see cref="IndexedItems"/>, otherwise false.</returns>
      /// <exception cref="ObjectDisposedException">The current instance has been disposed.</exception>
      [return: MarshalAs(UnmanagedType.U1)]
      protected virtual bool WasIndexedDocument(Location location) {
        CheckDisposed();

        // Send location through to protocol tracker to determine whether it is indexed
        bool indexed;
        // The tracker is reached from the scanner, the builder and query callbacks, so each access
        // holds the dictionary's own lock.
        lock (this.IndexedItems) {
          indexed = this.IndexedItems.ContainsItem(location);
        }

        GC.KeepAlive(this);
        return indexed;
      }
      /// <summary>
      /// Obtains the index timestamp a specified document.
      /// </summary>
      /// <param name="location">The location of the document to check.</param>
      /// <returns>The date and time stored for the specified location.</returns>
      protected virtual DateTime ObtainIndexTimestamp(Location location) {
        CheckDisposed();

        // Send location through to protocol tracker to extract its last updated time
        DateTime timestamp;
        lock (this.IndexedItems) {
          timestamp = this.IndexedItems[location];
        }

        DateTime result = timestamp;
        GC.KeepAlive(this);
        return result;
      }
      /// <summary>
      /// Removes the specified item from the indexed item tracking.
      /// </summary>
      /// <param name="location">The location to remove.</param>
      /// <returns>True if the item was removed, false if it does not need to be removed.</returns>
      [return: MarshalAs(UnmanagedType.U1)]
      protected virtual bool RemoveIndexTimestamp(Location location) {
        CheckDisposed();

        // Send location through to protocol tracker to remove it
        bool removed;
        lock (this.IndexedItems) {
          removed = this.IndexedItems.RemoveItem(location);
        }

        GC.KeepAlive(this);
        return removed;
      }
      /// <summary>
      /// Removes the specified folder from the indexed item tracking.
      /// </summary>
      /// <param name="location">The location of the folder to remove from the indexed item tracking.</param>
      /// <returns>True if the folder was removed, false if it does not need to be removed.</returns>
      [return: MarshalAs(UnmanagedType.U1)]
      protected virtual bool RemoveIndexFolder(Location location) {
        CheckDisposed();

        // Send location through to protocol tracker to remove it
        bool removed;
        lock (this.IndexedItems) {
          removed = this.IndexedItems.RemoveFolder(location);
        }

        GC.KeepAlive(this);
        return removed;
      }
      /// <summary>
      /// Stores a date and time to associate with a specified document
      /// item in the protocol tracker.
      /// </summary>
      /// <param name="location">A location to index.</param>
      /// <param name="lastUpdated">A date and time of a document item in the index.</param>
      protected virtual void UpdateIndexTimestamp(Location location, DateTime lastUpdated) {
        CheckDisposed();

        // Send location and last updated through to protocol tracker to store last updated
        lock (this.IndexedItems) {
          this.IndexedItems[location] = lastUpdated;
        }

        GC.KeepAlive(this);
      }

      /// <summary>
      /// Calculates the extra items that have not been seen, i.e. removed on server.
      /// </summary>
      /// <param name="folder">The location of the  folder.</param>
      /// <param name="comparison">The items to be checked.</param>
      /// <returns>The items that are not present in the protocol tracking collection.</returns>
      protected virtual IEnumerable<string> CalculateExtraItems(Location folder, IEnumerable<string> comparison) {
        CheckDisposed();

        // Do the set calculation now
        IEnumerable<string> diff;
        lock (this.IndexedItems) {
          diff = this.IndexedItems.CalculateExtraItems(folder, comparison);
        }

        GC.KeepAlive(this);
        return diff;
      }
      /// <summary>
      /// Squashes a folder after scanning.
      /// </summary>
      /// <param name="location">The location of the folder to squash.</param>
      protected virtual void SquashFolder(Location location) {
        CheckDisposed();

        // Instruct squashing of the folder
        lock (this.IndexedItems) {
          this.IndexedItems.SquashFolder(location);
        }

        GC.KeepAlive(this);
      }
      /// <summary>
      /// Deletes the document at the specified location from the index.
      /// </summary>
      /// <param name="location">The location to delete.</param>
      /// <exception cref="ArgumentNullException"><paramref name="location"/> is null.</exception>
      /// <exception cref="ObjectDisposedException">The current instance has been disposed.</exception>
      protected virtual void DeleteLocation(Location location) {
        if (location == null)
          throw new ArgumentNullException("location");
        CheckDisposed();

        // Build a query matching the location
        Query query = Searcher.BuildLocationQuery(m_indexData.FieldConfigurations, this.m_indexData.Analyzer, location);

        // Send the query to the writer
        CheckDisposed();
        this.m_writer.DeleteDocuments(query);

        GC.KeepAlive(this);
      }
      /// <summary>
      /// Deletes all documents from the index that match the specified folder location.
      /// </summary>
      /// <param name="location">The document location referring to a folder.</param>
      /// <returns>A value indicating whether the deletion succeeded.</returns>
      /// <exception cref="ObjectDisposedException">The current instance has been disposed.</exception>
      [return: MarshalAs(UnmanagedType.U1)]
      protected virtual bool DeleteFolder(Location location) {
        CheckDisposed();

        // Attempt to mark the document as deleted in the index
        bool removed = this.RemoveIndexFolder(location);

        // If we did delete from the index attempt to delete it from the index file
        if (removed) {
          this.DeleteLocation(location);
          this.OnFolderDeleted(location);
        }
        return removed;
      }
      /// <summary>
      /// Deletes the specified item from the index.  If the item does not exist in the index,
      /// no action is taken.
      /// </summary>
      /// <param name="location">The location to remove.</param>
      /// <returns>A value indicating whether the deletion succeeded.</returns>
      /// <exception cref="ObjectDisposedException">The current instance has been disposed.</exception>
      [return: MarshalAs(UnmanagedType.U1)]
      protected virtual bool DeleteItem(Location location) {
        CheckDisposed();

        // Attempt to mark the document as deleted in the index
        bool removed = this.RemoveIndexTimestamp(location);

        // If we did delete from the index attempt to delete it from the index file
        if (removed) {
          this.DeleteLocation(location);
          this.OnItemDeleted(location);
        }
        return removed;
      }
      /// <summary>
      /// Queues the specified item to the metadata builder.
      /// </summary>
      /// <param name="location">A location to queue.</param>
      /// <exception cref="ObjectDisposedException">The current instance has been disposed.</exception>
      protected virtual void QueueItem(ScannedLocation location) {
        CheckDisposed();

        // Send the item to the queue builder and raise events
        CheckDisposed(); if (this.m_builder.Acceptable(location)) { CheckDisposed(); if (this.m_builder.Enqueue(location))
          this.OnItemQueued(location); } else this.OnItemRejected(location);
      }
      /// <summary>
      /// Updates the item in the index with any changes made to it since the date and
      /// time internally recorded.
      /// </summary>
      /// <param name="location">A location to update in the index.</param>
      /// <exception cref="ObjectDisposedException">The current instance has been disposed.</exception>
      [return: MarshalAs(UnmanagedType.U1)]
      protected virtual bool UpdateItem(ScannedLocation location) {
        CheckDisposed();

        // Step 1: Delete the item
        bool deleted = this.DeleteItem(location);

        // Step 2: If we did delete, Enqueue the item
        if (deleted) {
          this.QueueItem(location);
          this.OnItemUpdated(location);
        }
        return deleted;
      }
      /// <summary>
      /// Adds the specified document to the index.  If the specified document is already
      /// indexed nothing is added - perform a delete instead to remove a document
      /// prior to calling this method.
      /// </summary>
      /// <param name="document">A document to add to the index.  This must not be indexed already.</param>
      /// <returns>True if the document was added, otherwise false.</returns>
      /// <exception cref="ObjectDisposedException">The current instance has been disposed.</exception>
      [return: MarshalAs(UnmanagedType.U1)]
      protected virtual bool AddDocument(Metadata document) {
        CheckDisposed();

        // Add the document to the index and raise an event to say item added
        Location location = document.DocumentLocation;
        // A location already in the tracker is never written twice; to replace it, DeleteItem must
        // run first.
        bool added = !this.WasIndexedDocument(location);
        if (added) {
          CheckDisposed();
          this.m_writer.AddDocument(document.Document);
          ScannedLocation scanned = document.DocumentScannedLocation;
          System.DateTime lastUpdated = scanned.LastUpdated;
          // The scan time, not the time of writing, is recorded, so the next scan compares like
          // with like.
          this.UpdateIndexTimestamp(location, lastUpdated);
          this.OnItemAdded(scanned);
        }
        return added;
      }

      /// <summary>
      /// Copies the specified document to a new location in the index.
      /// </summary>
      /// <param name="oldDocument">The old location of the document.</param>
      /// <param name="newDocument">The new location of the document.</param>
      /// <returns>True on success, false on failure.</returns>
      [return: MarshalAs(UnmanagedType.U1)]
      protected virtual bool CopyDocument(Location oldDocument, Location newDocument) {
        if (oldDocument == null)
          throw new ArgumentNullException("oldDocument");
        if (newDocument == null)
          throw new ArgumentNullException("newDocument");
        CheckDisposed();

        bool s;
        if (oldDocument.Protocol != newDocument.Protocol) {
          // We are dealing with two different protocols here, so first delete the
          // new document location, which may be present
          this.DeleteItem(newDocument);

          // Get the old document
          Metadata oldMeta = this.ReadDocument(oldDocument);

          // Check whether we have a document
          s = (oldMeta != null);
          if (s) {
            // Remove the outdated fields
            oldMeta.Remove("Location");
            oldMeta.Remove("Protocol");

            // Create a new document
            Metadata newMeta = oldMeta.Clone();

            // Add the new protocol, path and timestamp
            newMeta.ChangeFields("Location", newDocument.Path);
            newMeta.ChangeFields("Protocol", newDocument.Protocol);

            // Set the timestamp to now - no better guess...
            System.DateTime u = System.DateTime.UtcNow;
            newMeta.ChangeFields("LastWriteTime", (ValueType)u);

            // Add
            s = this.AddDocument(newMeta);
          }
        }
        else {
          // We are dealing with the same protocol, but possibly different content.
          // First we delete the new document location
          this.DeleteItem(newDocument);

          // Get the old document contents
          Metadata oldMeta = this.ReadDocument(oldDocument);

          // Check whether we have a document
          s = (oldMeta != null);
          if (s) {
            // Remove the path, as it is not updated, and then clone it to a new instance
            // then re-add again
            oldMeta.Remove("Location");
            Metadata newMeta = oldMeta.Clone();

            // Add the new path
            string s1 = "Location";
            newMeta.ChangeFields(s1, newDocument.Path);

            // Add
            s = this.AddDocument(newMeta);
          }
        }

        // Return the success state
        return s;
      }

      /// <summary>
      /// Renames the specified document within the index.
      /// </summary>
      /// <param name="oldDocument">The old location of the document.</param>
      /// <param name="newDocument">The new location of the document.</param>
      /// <returns>True on success, false on failure.</returns>
      /// <exception cref="ObjectDisposedException">The current instance has been disposed.</exception>
      [return: MarshalAs(UnmanagedType.U1)]
      protected virtual bool RenameDocument(Location oldDocument, Location newDocument) {
        CheckDisposed();

        // This is implemented via a copy + delete of the old document
        return this.CopyDocument(oldDocument, newDocument) && this.DeleteItem(oldDocument);
      }

      /// <summary>
      /// Event raised at the start of the worker thread, after thread initialisation.
      /// </summary>
      protected override void OnBeginWork() {
        CheckDisposed();
        try {
          // Build tools
          this.ConstructWorkers();

          // Link workers
          this.AttachDelegates();

          // Make the signal initially non-set
          this.m_startupCompleted = new ManualResetEvent(false);
        }
        finally {
          // The base call runs even if construction throws, so startup errors still reach
          // StartupError_Delegate.
          base.OnBeginWork();
        }
      }

      /// <summary>
      /// Raises the <see cref="BeginReadingExistingItems"/> event.
      /// </summary>
      /// <param name="totalHits">The number of hits retrieved.</param>
      protected virtual void OnBeginReadingExistingItems(int totalHits) {
        CheckDisposed();

        // Raise this event
        { string message = "Starting to read index items"; this.OnAnnounce(new Report(this, message, totalHits.ToString(CultureInfo.InvariantCulture))); };

        ProcessResultsEventArgs e = new ProcessResultsEventArgs(totalHits);
        EventHandler<ProcessResultsEventArgs> t = this.BeginReadingExistingItems;
        if (t != null)
          t(this, e);
      }
      /// <summary>
      /// Raises the <see cref="EndReadingExistingItems"/> event.
      /// </summary>
      /// <param name="totalHits">The number of hits retrieved.</param>
      protected virtual void OnEndReadingExistingItems(int totalHits) {
        CheckDisposed();

        // Raise this event
        { string message = "Finished reading index items"; this.OnAnnounce(new Report(this, message, totalHits.ToString(CultureInfo.InvariantCulture))); };

        ProcessResultsEventArgs e = new ProcessResultsEventArgs(totalHits);
        EventHandler<ProcessResultsEventArgs> t = this.EndReadingExistingItems;
        if (t != null)
          t(this, e);
      }
      /// <summary>
      /// Raises the <see cref="ExistingItemRead"/> event.
      /// </summary>
      /// <param name="item">An item that has been read.</param>
      protected virtual void OnExistingItemRead(ScannedLocation item) {
        CheckDisposed();

        // Raise this event
        ScannedLocationEventArgs e = new ScannedLocationEventArgs(item);
        EventHandler<ScannedLocationEventArgs> t = this.ExistingItemRead;
        if (t != null)
          t(this, e);
      }
      /// <summary>
      /// Raises the <see cref="ItemRejected"/> event.
      /// </summary>
      /// <param name="item">The item that was rejected.</param>
      protected virtual void OnItemRejected(ScannedLocation item) {
        CheckDisposed();

        // Announce the rejection
        { string message = "Item rejected"; this.OnAnnounce(new Report(ReportLevelType.Information, this, message, item.ToString())); };

        // Raise this event
        ScannedLocationEventArgs e = new ScannedLocationEventArgs(item);
        EventHandler<ScannedLocationEventArgs> t = this.ItemRejected;
        if (t != null)
          t(this, e);
      }
      /// <summary>
      /// Raises the <see cref="ItemSkipped"/> event.
      /// </summary>
      /// <param name="location">The location that was skipped.</param>
      /// <exception cref="ObjectDisposedException">The current instance has been disposed.</exception>
      protected virtual void OnItemSkipped(ScannedLocation location) {
        CheckDisposed();

        // Raise the event
        ScannedLocationEventArgs e = new ScannedLocationEventArgs(location);
        EventHandler<ScannedLocationEventArgs> t = this.ItemSkipped;
        if (t != null)
          t(this, e);
      }
      /// <summary>
      /// Raises the <see cref="ItemDeleted"/> event.
      /// </summary>
      /// <param name="location">A location that was not seen, i.e. removed.</param>
      protected virtual void OnItemDeleted(Location location) {
        CheckDisposed();

        // Announce that we decided to delete the item
        { string message = "Item deleted"; this.OnAnnounce(new Report(ReportLevelType.Information, this, message, location.ToString())); };

        // Raise the event
        LocationEventArgs e = new LocationEventArgs(location);
        EventHandler<LocationEventArgs> t = this.ItemDeleted;
        if (t != null)
          t(this, e);
      }
      /// <summary>
      /// Raises the <see cref="FolderDeleted"/> event.
      /// </summary>
      /// <param name="location">A location that was not seen, i.e. removed.</param>
      protected virtual void OnFolderDeleted(Location location) {
        CheckDisposed();

        // Announce that we decided to delete the folder
        { string message = "Folder deleted"; this.OnAnnounce(new Report(ReportLevelType.Information, this, message, location.ToString())); };

        // Raise the event
        LocationEventArgs e = new LocationEventArgs(location);
        EventHandler<LocationEventArgs> t = this.FolderDeleted;
        if (t != null)
          t(this, e);
      }
      /// <summary>
      /// Raises the <see cref="ItemUpdated"/> event.
      /// </summary>
      /// <param name="location">A location that was updated.</param>
      /// <exception cref="ObjectDisposedException">The current instance has been disposed.</exception>
      protected virtual void OnItemUpdated(ScannedLocation location) {
        CheckDisposed();

        // Announce that we decided to update the item
        { string message = "Item updated"; this.OnAnnounce(new Report(this, message, location.ToString())); };

        // Raise the event
        ScannedLocationEventArgs e = new ScannedLocationEventArgs(location);
        EventHandler<ScannedLocationEventArgs> t = this.ItemUpdated;
        if (t != null)
          t(this, e);
      }
      /// <summary>
      /// Raises the <see cref="ItemQueued"/> event.
      /// </summary>
      /// <param name="location">A location that was queued.</param>
      /// <exception cref="ObjectDisposedException">The current instance has been disposed.</exception>
      protected virtual void OnItemQueued(ScannedLocation location) {
        CheckDisposed();

        // Announce that we decided to queue the item
        { string message = "Item queued"; this.OnAnnounce(new Report(ReportLevelType.Information, this, message, location.ToString())); };

        // Raise the event
        ScannedLocationEventArgs e = new ScannedLocationEventArgs(location);
        EventHandler<ScannedLocationEventArgs> t = this.ItemQueued;
        if (t != null)
          t(this, e);
      }
      /// <summary>
      /// Raises the <see cref="ItemAdded"/> event.
      /// </summary>
      /// <param name="location">A location that was added.</param>
      /// <exception cref="ObjectDisposedException">The current instance has been disposed.</exception>
      protected virtual void OnItemAdded(ScannedLocation location) {
        CheckDisposed();

        // Announce that we decided to add the item
        { string message = "Item added"; this.OnAnnounce(new Report(ReportLevelType.Information, this, message, location.ToString())); };

        // Raise the event
        ScannedLocationEventArgs e = new ScannedLocationEventArgs(location);
        EventHandler<ScannedLocationEventArgs> t = this.ItemAdded;
        if (t != null)
          t(this, e);
      }
      /// <summary>
      /// Raises the <see cref="IndexCommitted"/> event.
      /// </summary>
      /// <exception cref="ObjectDisposedException">The current instance has been disposed.</exception>
      protected virtual void OnIndexCommitted() {
        CheckDisposed();

        // Announce this
        this.OnAnnounce(new Report(this, "Index committed"));

        EventArgs e = EventArgs.Empty;
        EventHandler<EventArgs> t = this.IndexCommitted;
        if (t != null)
          t(this, e);
      }
      /// <summary>
      /// Raises the <see cref="ScannerConstructed"/> event.
      /// </summary>
      /// <exception cref="ObjectDisposedException">The current instance has been disposed.</exception>
      protected virtual void OnScannerConstructed() {
        CheckDisposed();
        EventArgs e = EventArgs.Empty;
        EventHandler<EventArgs> t = this.ScannerConstructed;
        if (t != null)
          t(this, e);
      }
      /// <summary>
      /// Raises the <see cref="BuilderConstructed"/> event.
      /// </summary>
      /// <exception cref="ObjectDisposedException">The current instance has been disposed.</exception>
      protected virtual void OnBuilderConstructed() {
        CheckDisposed();
        EventArgs e = EventArgs.Empty;
        EventHandler<EventArgs> t = this.BuilderConstructed;
        if (t != null)
          t(this, e);
      }

      /// <summary>
      /// Waits for the remote indexing and scanning systems to start.
      /// </summary>
      /// <exception cref="ObjectDisposedException">The current instance has been disposed.</exception>
      protected virtual void WaitForStartup() {
        CheckDisposed();
        // The wait polls every 500 ms so a Finish request set elsewhere also ends it, even if the
        // event is never set.
        while (!this.m_startupCompleted.WaitOne(500) && !this.Finish) { }
      }

      /// <summary>
      /// Marks the searcher as dirty
      /// </summary>
      protected void MarkSearcherDirty() {
        CheckDisposed();
        lock (this.m_searcherDirtyLock) {
          this.m_searcherDirty = true;
        }
      }
      /// <summary>
      /// Marks the searcher as clean
      /// </summary>
      protected void MarkSearcherClean() {
        CheckDisposed();
        lock (this.m_searcherDirtyLock) {
          this.m_searcherDirty = false;
        }
      }
      /// <summary>
      /// Refreshes the index reader/searcher
      /// </summary>
      protected void RefreshSearcher() {
        CheckDisposed();
        // The lock can be taken again from VerifySearcher on the same thread because Monitor locks
        // allow re-entry.
        lock (this.m_searcherDirtyLock) {
          { string message = "Refreshing index reader/searcher"; this.OnAnnounce(new Report(this, message)); };
          CheckDisposed();
          this.m_indexData.RefreshSearcher();
          this.MarkSearcherClean();
        }
      }
      /// <summary>
      /// Determines whether the searcher is dirty, and refreshes it if so
      /// </summary>
      protected void VerifySearcher() {
        CheckDisposed();
        // The check and the refresh happen under one lock so two threads cannot both refresh.
        lock (this.m_searcherDirtyLock) {
          if (this.m_searcherDirty)
            this.RefreshSearcher();
        }
      }

      private void OnFatalErrorOccured(Exception exception) {
        CheckDisposed();
        ExceptionEventArgs e = new ExceptionEventArgs(exception);
        EventHandler<ExceptionEventArgs> t = this.FatalErrorOccurred;
        if (t != null)
          t(this, e);
      }

      /// <summary>
      /// Handles the <see cref="CommandWorker.BeginWork"/> event of the 
      /// <see cref="Indexer"/> class.
      /// </summary>
      /// <param name="object">The object.</param>
      /// <param name="e">An <see cref="System.EventArgs"/> that contains the event data.</param>
      private void BeginWork_Delegate(object @object, EventArgs e) {
        CheckDisposed();

        // Take the indexing mutex
        if (!this.Finish)
          this.ObtainIndexWritingMutex();

        try {
          // Construct the index writer before building the queue builder, as it needs it
          if (!this.Finish)
          { Writer v = this.m_indexData.BuildIndexWriter(); CheckDisposed(); this.m_writer = v; }

          // Give queue scanner the locations to scan
          if (!this.Finish)
          { CheckDisposed(); this.m_scanner.Locations = Locations; }

          // Refresh the reader/searcher if currently out-of-sync
          if (!this.Finish)
            this.VerifySearcher();
        }
        catch (Exception) {
          // Release the indexing mutex if we are exiting through error
          this.ReleaseIndexWritingMutex();
          throw;
        }
      }
      /// <summary>
      /// Handles the <see cref="IStoppable.EndWork"/> event of the
      /// <see cref="Indexer"/> class.
      /// </summary>
      /// <param name="object">The object.</param>
      /// <param name="e">An <see cref="EventArgs"/> that contains the event data.</param>
      private void EndWork_Delegate(object @object, EventArgs e) {
        CheckDisposed();

        // Release the index writing mutex
        this.ReleaseIndexWritingMutex();
      }
      /// <summary>
      /// Handles the startup error event in the <see cref="Indexer"/> class.
      /// </summary>
      /// <param name="object">The object.</param>
      /// <param name="e">An <see cref="Pellenex.Generic.ExceptionEventArgs"/> that contains the event data.</param>
      private void StartupError_Delegate(object @object, ExceptionEventArgs e) {
        // This should only occur in the case of a fatal exception, so set the fail flag, make sure we stop and raise the signal
        CheckDisposed();
        this.Finish = true;
        this.Failed = true;
        // The event is set even on failure so WaitForStartup in Join does not wait forever.
        this.m_startupCompleted.Set();

        GC.KeepAlive(this);
      }

      /// <summary>
      /// Obtains the mutex allowing the opening of index writers.
      /// </summary>
      /// <exception cref="ObjectDisposedException">The current instance has been disposed.</exception>
      private void ObtainIndexWritingMutex() {
        CheckDisposed();
        CheckDisposed(); IndexMutex m = new IndexMutex(this.m_indexData.Location); this.m_indexMutex = m;
        m.Obtain();

        GC.KeepAlive(this);
      }

      /// <summary>
      /// Releases the mutex allowing the opening of index writers.
      /// </summary>
      /// <exception cref="ObjectDisposedException">The current instance has been disposed.</exception>
      private void ReleaseIndexWritingMutex() {
        CheckDisposed();
        { IndexMutex v = this.m_indexMutex; if (v != null) { v.Release(); { IndexMutex t = this.m_indexMutex; if (t != null) ((IDisposable)t).Dispose(); }; this.m_indexMutex = null; } }
      }

      /// <summary>
      /// Handles the <see cref="ProtocolScanner.ItemScan"/> event of the
      /// <see cref="Indexer"/> class.
      /// </summary>
      /// <param name="object">The object.</param>
      /// <param name="e">An <see cref="ScannedLocationEventArgs"/> that contains the event data.</param>
      private void OnItemScan_Delegate(object @object, ScannedLocationEventArgs e) {
        CheckDisposed();

        // Get the item and location
        ScannedLocation item = e.Item;
        // Check the tracker to see if the item has been indexed before
        if (this.WasIndexedDocument(item)) {
          // Check its last date and time updated and queue for updating if necessary
          this.QueuePossibleUpdate(item);

          // Report that the item was skipped
          this.OnItemSkipped(item);
        }
        else
          this.QueueItem(item);
      }

      /// <summary>
      /// Handles the ProtocolScanner.BeginScanningLocations event of the Indexer.
      /// </summary>
      /// <param name="object">The object.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void OnBeginScanningLocations_Delegate(object @object, EventArgs e) {
        CheckDisposed();

        // First pass, find indexed items - do this before anything else, as scanner populates them
        // into the IndexedItems data structure on completion.
        this.UpdateItemsIndexed();
      }

      /// <summary>
      /// Handles the ProtocolScanner.EndScanningLocations event of the Indexer.
      /// </summary>
      /// <param name="object">The object.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void OnEndScanningLocations_Delegate(object @object, EventArgs e) {
        CheckDisposed();

        // End the building process and wait for the last builder to finish
        this.CheckDisposed();
        // Stop lets the builder drain what is queued; Abort in the public Stop discards it.
        this.m_builder.Stop();

        GC.KeepAlive(this);
      }

      /// <summary>
      /// Handles the <see cref="ProtocolScanner.EndScanningLocation"/> event in the
      /// <see cref="Indexer"/> class.
      /// </summary>
      /// <param name="object">The object.</param>
      /// <param name="e">An <see cref="LocationEventArgs"/> that contains the event data.</param>
      private void OnEndScanningLocation_Delegate(object @object, LocationEventArgs e) {
        CheckDisposed();

        // Squash the indexing folder
        this.SquashFolder(e.Item);

        GC.KeepAlive(this);
      }

      /// <summary>
      /// Handles the <see cref="ProtocolScanner.EndScanningFolder"/> event delegate.
      /// </summary>
      /// <param name="object">The sender.</param>
      /// <param name="e">A <see cref="FolderEventArgs"/> that contains the event data.</param>
      private void OnEndScanningFolder_Delegate(object @object, FolderEventArgs e) {
        CheckDisposed();

        // If we aren't stopping, delete extra indexed items within folder - note we are on the producer thread here, so can be a bit more
        // lenient on ManualResetEvent states
        if (!this.Finish)
          this.UpdateExtraIndexed(e.Folder, e.Subfolders, e.Items);

        GC.KeepAlive(this);
      }

      /// <summary>
      /// Handles the ProtocolScanner.ItemDeleted event of the Indexer.
      /// </summary>
      /// <param name="object">The object.</param>
      /// <param name="e">The <see cref="LocationEventArgs"/> instance containing the event data.</param>
      private void Scanner_OnItemDeleted_Delegate(object @object, LocationEventArgs e) {
        CheckDisposed();

        // Attempt to delete the item
        if (this.DeleteItem(e.Item)) {
          // Announce the change
          { string message = "Item deleted"; this.OnAnnounce(new Report(@object, message, e.Item.ToString())); };
        }
        GC.KeepAlive(this);
      }

      /// <summary>
      /// Handles the ProtocolScanner.ItemChanged event of the Indexer.
      /// </summary>
      /// <param name="object">The <see cref="System.Object"/> instance containing the event data.</param>
      /// <param name="e">The <see cref="ScannedLocationEventArgs"/> instance containing the event data.</param>
      private void Scanner_OnItemChanged_Delegate(object @object, ScannedLocationEventArgs e) {
        CheckDisposed();

        // Attempt to process the signal (already checked by this point for the exclusion list)
        if (this.UpdateItem(e.Item)) {
          // Announce the change
          { string message = "Item changed"; this.OnAnnounce(new Report(@object, message, e.Item.ToString())); };
        }
        GC.KeepAlive(this);
      }

      /// <summary>
      /// Handles the ProtocolScanner.ItemRenamed event of the Indexer.
      /// </summary>
      /// <param name="object">The <see cref="System.Object"/> instance containing the event data.</param>
      /// <param name="e">The <see cref="LocationRedirectedEventArgs"/> instance containing the event data.</param>
      /// <exception cref="ObjectDisposedException">The current instance has been disposed.</exception>
      private void Scanner_OnItemRenamed_Delegate(object @object, LocationRedirectedEventArgs e) {
        CheckDisposed();

        // Attempt to process the signal (already checked by this point for the exclusion list)
        Location oldItem = e.OldItem; Location newItem = e.Item; if (this.RenameDocument(oldItem, newItem)) {
          // Announce the change
          { string message = "Item renamed"; this.OnAnnounce(new Report(@object, message, oldItem.ToString())); };
        }
        GC.KeepAlive(this);
      }

      /// <summary>
      /// Handles the ProtocolScanner.ItemCopied event of the Indexer.
      /// </summary>
      /// <param name="object">The <see cref="System.Object"/> instance containing the event data.</param>
      /// <param name="e">The <see cref="LocationRedirectedEventArgs"/> instance containing the event data.</param>
      /// <exception cref="ObjectDisposedException">The current instance has been disposed.</exception>
      private void Scanner_OnItemCopied_Delegate(object @object, LocationRedirectedEventArgs e) {
        CheckDisposed();

        // Attempt to process the signal (already checked by this point for the exclusion list)
        Location oldItem = e.OldItem; Location newItem = e.Item; if (this.CopyDocument(oldItem, newItem)) {
          // Announce the change
          { string message = "Item copied"; this.OnAnnounce(new Report(@object, message, oldItem.ToString())); };
        }
        GC.KeepAlive(this);
      }

      /// <summary>
      /// Handles the ProtocolBuilder.ItemBuilt event of the Indexer.
      /// </summary>
      /// <param name="object">The <see cref="System.Object"/> instance containing the event data.</param>
      /// <param name="e">The <see cref="DocumentEventArgs"/> instance containing the event data.</param>
      private void OnItemBuilt_Delegate(object @object, DocumentEventArgs e) {
        CheckDisposed();
        // Index the document
        if (this.AddDocument(e.Item)) {
          // If empty, flush the listing
          CheckDisposed(); if (this.m_builder.Empty)
            this.Commit();
        }
      }

      /// <summary>
      /// Handles the ProtocolBuilder.EndWork event of the Indexer.
      /// </summary>
      /// <param name="object">The <see cref="System.Object"/> instance containing the event data.</param>
      private void OnEndBuildingMetadata_Delegate(object @object, EventArgs e) {
        CheckDisposed();
        // Commit any documents remaining to the index writer
        this.Commit();
      }

      /// <summary>
      /// Handles the BeginWork event of the UpdateIndexedItems object.
      /// </summary>
      /// <param name="sender">The <see cref="System.Object"/> instance containing the event data.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void UpdateItemsIndexed_BeginWork_Delegate(object sender, EventArgs e) {
        CheckDisposed();
        // Clear the record of removed duplicates
        this.m_deletedDuplicateItems.Clear();

        // Announce the change
        { string message = "Starting to read existing index"; this.OnAnnounce(new Report(sender, message)); };
      }

      /// <summary>
      /// Handles the EndWork event of the UpdateIndexedItems object.
      /// </summary>
      /// <param name="sender">The <see cref="System.Object"/> instance containing the event data.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void UpdateItemsIndexed_EndWork_Delegate(object sender, EventArgs e) {
        CheckDisposed(); if (this.m_deletedDuplicateItems.Count > 0) {
          // Force a commit so the deletions match
          this.Commit();

          // Report the delete items
          foreach (KeyValuePair<Location, int> kvp in this.m_deletedDuplicateItems) {
            { string message1 = "(Delete) Duplicate item ({0} occurences)"; this.OnAnnounce(new Report(ReportLevelType.Fatal, sender, string.Format(CultureInfo.InvariantCulture, message1, kvp.Value), kvp.Key.ToString())); };
          }

          // Clear the record
          this.m_deletedDuplicateItems.Clear();
        }

        // Announce the change
        { string message = "Finished reading existing index"; this.OnAnnounce(new Report(sender, message)); };
      }

      /// <summary>
      /// Handles the BeginProcessingResults event of the UpdateIndexedItems object.
      /// </summary>
      /// <param name="sender">The <see cref="System.Object"/> instance containing the event data.</param>
      /// <param name="e">The <see cref="ProcessResultsEventArgs"/> instance containing the event data.</param>
      /// <exception cref="ObjectDisposedException">The current instance has been disposed.</exception>
      private void UpdateItemsIndexed_Begin_Delegate(object sender, ProcessResultsEventArgs e) {
        CheckDisposed();

        // Let the outside world know we are reading stuff
        this.OnBeginReadingExistingItems(e.TotalHits);

        GC.KeepAlive(this);
      }
      /// <summary>
      /// Handles the EndProcessingResults event of the UpdateIndexedItems object.
      /// </summary>
      /// <param name="sender">The <see cref="System.Object"/> instance containing the event data.</param>
      /// <param name="e">The <see cref="ProcessResultsEventArgs"/> instance containing the event data.</param>
      /// <exception cref="ObjectDisposedException">The current instance has been disposed.</exception>
      private void UpdateItemsIndexed_End_Delegate(object sender, ProcessResultsEventArgs e) {
        CheckDisposed();

        // Let the outside world know we are reading stuff
        this.OnEndReadingExistingItems(e.TotalHits);

        GC.KeepAlive(this);
      }
      /// <summary>
      /// Handles the ItemProcessed event of the UpdateIndexedItems object.
      /// </summary>
      /// <param name="sender">The <see cref="System.Object"/> instance containing the event data.</param>
      /// <param name="e">The <see cref="DocumentEventArgs"/> instance containing the event data.</param>
      /// <exception cref="ObjectDisposedException">The current instance has been disposed.</exception>
      private void UpdateItemsIndexed_Item_Delegate(object sender, DocumentEventArgs e) {
        CheckDisposed();
        // Stopping the query runner here does not end this call; the current hit is still
        // processed below.
        if (this.Finish) {
          ((IStoppable)sender).Stop();
        }
        int count;
        Metadata item = e.Item;
        item.LoadDocument(this.m_selector);
        ScannedLocation location = item.DocumentScannedLocation;
        if (!this.WasIndexedDocument(location) && !this.m_deletedDuplicateItems.ContainsKey(location)) {
          // We have an up-to-date item: either it is a duplicate, or its true.  The true one is not in the hash table, so the
          // easiest method is to delete the item and record it as deleted.
          // If there are zero size document locations, these should be deleted from the index immediately, as this indicates incorrect scanning.
          if (location.Size == 0) {
            { string message = "(Delete) Found incorrectly scanned item"; this.OnAnnounce(new Report(ReportLevelType.Warning, sender, message, location.ToString())); };
            this.DeleteLocation(location);
          }
          else {
            // The stored timestamp seeds the tracker, and QueuePossibleUpdate later compares the
            // scanned time against it.
            System.DateTime t = location.LastUpdated;
            this.UpdateIndexTimestamp(location, t);
            this.OnExistingItemRead(location);
          }
        }
        else if (this.m_deletedDuplicateItems.TryGetValue(location, out count)) {
          // Items already in the indexed item timestamp tracking that have been deleted before are counted again.
          count = count + 1;
          this.m_deletedDuplicateItems[location] = count;
        }
        else {
          // A location already tracked when a further hit arrives is a duplicate; every document
          // at that location is deleted by query, including the first copy, and the scanner will
          // queue it again as new.
          this.DeleteLocation(location);
          this.RemoveIndexTimestamp(location);

          // Items already in the indexed item timestamp tracking that have not been deleted before are deleted and recorded.
          this.m_deletedDuplicateItems[location] = 1;
        }
        GC.KeepAlive(this);
      }
      /// <summary>
      /// Handles the Error event of the UpdateIndexedItems object.
      /// </summary>
      /// <param name="sender">The <see cref="System.Object"/> instance containing the event data.</param>
      /// <param name="e">The <see cref="ExceptionEventArgs"/> instance containing the event data.</param>
      private void UpdateItemsIndexed_Error_Delegate(object sender, ExceptionEventArgs e) {
        CheckDisposed();

        // Get the error string
        Exception v = e.Exception;
        string s;
        { string message = "Startup exception raised: {0}"; s = string.Format(CultureInfo.InvariantCulture, message, v.Message); };

        // Announce it to any listeners
        { string message = s; this.OnAnnounce(new Report(ReportLevelType.Fatal, this, PrivacyLevelType.Medium, message, v.StackTrace)); };

        // Announce that we will terminate operation
        { string message = "All errors encountered while reading index are considered fatal.  Stopping indexer."; this.OnAnnounce(new Report(ReportLevelType.Fatal, sender, message)); };

        // Shutdown everything
        this.Fail();
      }

      /// <summary>
      /// Handles the FatalErrorOccured event of the UpdateIndexedItems class.
      /// </summary>
      /// <param name="object">The object.</param>
      /// <param name="e">An <see cref="Pellenex.Generic.ExceptionEventArgs"/> that contains the event data.</param>
      private void Indexer_FatalErrorOccured_Delegate(object @object, ExceptionEventArgs e) {
        // Pass on to other events
        this.OnFatalErrorOccured(e.Exception);

        GC.KeepAlive(this);
      }

      /// <summary>
      /// Reads the metadata exactly matching the specified item.
      /// </summary>
      /// <param name="item">The item to read.</param>
      /// <returns>The matching metadata.</returns>
      /// <exception cref="ArgumentNullException"><paramref name="item"/> is null.</exception>
      /// <exception cref="ArgumentOutOfRangeException"><paramref name="item"/> matches multiple items in the index.</exception>
      /// <exception cref="ObjectDisposedException">The current instance has been disposed.</exception>
      private Metadata ReadDocument(Location item) {
        QueryRunner q = null;
        if (item == null)
          throw new ArgumentNullException("item");
        CheckDisposed();
        Metadata output; SynchronousQueryProcessor p; { QueryBuilder m = new QueryBuilder(item, string.Empty); m.CachableFilters = false; this.VerifySearcher();

          CheckDisposed();
          using (QueryRunner r = new QueryRunner(this.m_indexData, m)) {
            q = r; p = new SynchronousQueryProcessor(q); p.Execute();

            // More than one hit means the index holds duplicates at this location; the caller gets
            // an exception, not a guess.
            if (p.Results.Count > 1)
              throw new ArgumentOutOfRangeException("item", item, "Location produced duplicates from index");

            // Null means nothing is indexed at the location, and the copy then reports failure.
            output = (p.Results.Count == 0) ? null : p.Results[0];
            GC.KeepAlive(this);
          }
        }
        return output;
      }

      /// <summary>
      /// Raises an <see cref="ReportEventArgs"/> object appropriately and transfers ownership if required.
      /// </summary>
      /// <param name="sender">The object making the announcement.</param>
      /// <param name="e">A <see cref="ReportEventArgs"/> instance containing details of this event.</param>
      private void RelayAnnounce(object sender, ReportEventArgs e) {
        CheckDisposed();
        this.OnAnnounce(sender, e);
      }

      /// <summary>
      /// Starts the action of the queue scanner.
      /// </summary>
      /// <exception cref="ObjectDisposedException">The current instance has been disposed.</exception>
      private void StartScanner() {
        CheckDisposed();
        if (!this.Finish) {
          CheckDisposed(); this.m_scanner.Go();
        }
        GC.KeepAlive(this);
      }

      /// <summary>
      /// Stops the action of the queue scanner.
      /// </summary>
      /// <exception cref="ObjectDisposedException">The current instance has been disposed.</exception>
      private void StopScanner() {
        CheckDisposed();
        CheckDisposed(); if (this.m_scanner != null) {
          CheckDisposed(); this.m_scanner.Stop();
        }
        GC.KeepAlive(this);
      }

      /// <summary>
      /// Joins with the queue scanner.
      /// </summary>
      /// <exception cref="ObjectDisposedException">The current instance has been disposed.</exception>
      private void JoinScanner() {
        CheckDisposed();
        CheckDisposed(); if (this.m_scanner != null) {
          CheckDisposed(); this.m_scanner.Join();
        }
        GC.KeepAlive(this);
      }

      /// <summary>
      /// Starts the action of the queue builder.
      /// </summary>
      /// <exception cref="ObjectDisposedException">The current instance has been disposed.</exception>
      private void StartBuilder() {
        CheckDisposed();
        if (!this.Finish) {
          CheckDisposed(); this.m_builder.Go();
        }
        GC.KeepAlive(this);
      }

      /// <summary>
      /// Stops the action of the queue builder.
      /// </summary>
      /// <exception cref="ObjectDisposedException">The current instance has been disposed.</exception>
      private void StopBuilder() {
        CheckDisposed();
        CheckDisposed(); if (this.m_builder != null) {
          CheckDisposed(); this.m_builder.Stop();
        }
        GC.KeepAlive(this);
      }

      /// <summary>
      /// Aborts the action of the queue builder.
      /// </summary>
      /// <exception cref="ObjectDisposedException">The current instance has been disposed.</exception>
      private void AbortBuilder() {
        CheckDisposed();
        CheckDisposed(); if (this.m_builder != null) {
          CheckDisposed(); this.m_builder.Abort();
        }
        GC.KeepAlive(this);
      }

      /// <summary>
      /// Joins with the queue builder.
      /// </summary>
      /// <exception cref="ObjectDisposedException">The current instance has been disposed.</exception>
      private void JoinBuilder() {
        CheckDisposed();
        CheckDisposed(); if (this.m_builder != null) {
          CheckDisposed(); this.m_builder.Join();
        }
        GC.KeepAlive(this);
      }

      /// <summary>
      /// Checks whether the current instance has been disposed and throws.
      /// </summary>
      /// <exception cref="ObjectDisposedException">The current instance has been disposed.</exception>
      private void CheckDisposed() {
        // The KeepAlive below holds the instance alive until the check ends, so a finaliser cannot
        // run mid-call.
        if (this.m_disposed) throw new ObjectDisposedException(this.GetType().FullName);
        GC.KeepAlive(this);
      }

      /// <summary>
      /// Disposes of an instance of this class, if the flag specified indicates that the
      /// managed heap is being Disposed.
      /// </summary>
      /// <param name="disposing">True if the managed heap is being Disposed.</param>
      [HandleProcessCorruptedStateExceptions]
      protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
        // Release everything, whether disposing or finalising
        this.DisposeResources();
      }

      /// <summary>
      /// Disposes of an instance of this class.
      /// </summary>
      /// <remarks>Call this method to explicitly dispose of this instance.</remarks>
      public void Dispose() {
        this.Dispose(true);
        GC.SuppressFinalize(this);
        GC.KeepAlive(this);
      }
    }
  }
