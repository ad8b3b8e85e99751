using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Timers;
using Common.Registry;
using ValvaRo.CentralMetadataStore.Models;
using ValvaRo.CentralMetadataStore.SearchUtilities;
using Pellenex.Diagnostics;
using Pellenex.ValvaRo.Indexer.Communication;
using Pellenex.ValvaRo.Indexer.Components;
using Pellenex.ValvaRo.Locations;

namespace Pellenex.ValvaRo.Indexer.Components
{
    using Cyredor.Search;
    using Cyredor.Search.Mm;
    using global::ValvaRo.Search;
    using global::ValvaRo.Search.Utilities;
    using IndexLocation = global::ValvaRo.Search.Utilities.IndexLocation;
    using ThreadState = System.Threading.ThreadState;
    using Timer = System.Timers.Timer;

    /// <summary>
    /// Represents an indexer which either processes individual messages it receives messages for, or is in a paused state.
    /// </summary>
    public class CombinedIndexer : AbstractRunnable, IDisposable
    {
        private readonly IndexerTuning tuningParameters;
        private readonly IndexerManager indexerDelivery;
        private readonly IndexMigrator indexMigrator;
        private readonly IndexImporter indexImporter;
        private readonly IndexStatistics statistics;
        private readonly ManualResetEvent resumed;
        private readonly ManualResetEvent locationsAvailable;
        private readonly Timer indexerTimer;
        private readonly Timer finitePauseTimer;
        /// <summary>
        /// The set is its own lock. It holds the ids of clients waiting for the next commit notice.
        /// </summary>
        private readonly HashSet<int> clientsAwaiting = new HashSet<int>();
        private readonly object serverCommunicatorAvailableLock = new object();

        /// <summary>
        /// This lock guards the indexer field for ResetIndexer, DisposeIndexer and
        /// ExecuteIndexerLocked.
        /// </summary>
        private object indexerLock = new object();

        /// <summary>
        /// This is true only while a finite pause that this class started is in force.
        /// </summary>
        private bool finiteResumption;
        /// <summary>
        /// This is true when the current major locations update did the pausing and must resume
        /// afterwards.
        /// </summary>
        private bool locationsResumption;
        private bool locationsUpdatePending;
        private SqlServer serverCommunicator;
        private bool serverCommunicatorAvailable;
        private Indexer indexer;
        private bool disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="CombinedIndexer"/> class.
        /// </summary>
        public CombinedIndexer()
        {
            tuningParameters = IndexerTuning.Create();
            tuningParameters.Announce += RelayAnnouncement;

            indexerDelivery = new IndexerManager(tuningParameters);
            indexerDelivery.Announce += RelayAnnouncement;
            indexerDelivery.LocationsManager.BeginMajorLocationsUpdate += IndexerDelivery_BeginMajorLocationsUpdate;
            indexerDelivery.LocationsManager.FinishMajorLocationsUpdate += IndexerDelivery_FinishMajorLocationsUpdate;
            indexerDelivery.LocationsManager.BeginMinorLocationsUpdate += IndexerDelivery_BeginMinorLocationsUpdate;
            indexerDelivery.LocationsManager.FinishMinorLocationsUpdate += IndexerDelivery_FinishMinorLocationsUpdate;
            indexerDelivery.LocationsManager.UsedLocationsOnlyChanged += IndexerDelivery_UsedLocationsOnlyChanged;
            indexerDelivery.LocationsManager.RefreshStarting += LocationsManager_RefreshStarting;
            indexerDelivery.LocationsManager.IndexedLocationsCountChanged += LocationsManager_IndexedLocationsCountChanged;
            indexerDelivery.IndexData.ReaderCreated += IndexData_ReaderCreated;

            statistics = new IndexStatistics(tuningParameters);

            // This reads the IndexerDelivery property, so indexerDelivery must already be assigned
            // above. CheckDisposed cannot throw here because disposed is still false.
            indexMigrator = new IndexMigrator(IndexerDelivery.IndexData);
            indexMigrator.Announce += RelayAnnouncement;
            indexMigrator.BeginWork += IndexMigrator_BeginWork;
            indexMigrator.EndWork += IndexMigrator_EndWork;
            indexMigrator.BeginImportingIndex += Migrator_BeginImportingIndex;
            indexMigrator.EndImportingIndex += Migrator_EndImportingIndex;
            indexMigrator.ImportingDocument += Migrator_ImportingDocument;
            indexMigrator.BeginReplacingDirectory += IndexMigrator_BeginReplacingDirectory;
            indexMigrator.EndReplacingDirectory += IndexMigrator_EndReplacingDirectory;
            indexMigrator.IndexCommitted += Migrator_IndexCommitted;

            // Locations must be refreshed before the importer is built, because the importer is
            // handed LocationsManager.AllLocations at construction.
            indexerDelivery.LocationsManager.Refresh();

            indexImporter = new IndexImporter(indexerDelivery.IndexData.Location, indexerDelivery.LocationsManager.AllLocations);
            indexImporter.Announce += RelayAnnouncement;

            indexerTimer = new Timer();
            indexerTimer.Elapsed += IndexerTimer_Elapsed;

            finitePauseTimer = new Timer();
            finitePauseTimer.Elapsed += FinitePauseTimer_Elapsed;

            // The resumed event starts reset when the IndexOnlyWhenSearching preference is on, so
            // Work blocks at WaitForResumed until the first searching client subscribes and
            // ServerCommunicator_Subscription calls ResumeServer. With the preference off,
            // indexing may start as soon as locations are available.
            resumed = new ManualResetEvent(!IndexOnlyWhenSearching);
            IndexerBecameAvailable += CombinedIndexer_IndexerBecameAvailable;
            IndexerBecomingUnavailable += CombinedIndexer_IndexerBecomingUnavailable;
            locationsAvailable = new ManualResetEvent(false);
        }

        /// <summary>
        /// An event that is raised when the underlying indexer becomes available.
        /// </summary>
        public event EventHandler<EventArgs> IndexerBecameAvailable;

        /// <summary>
        /// An event that is raised when the underlying indexer becomes un-available.
        /// </summary>
        public event EventHandler<EventArgs> IndexerBecomingUnavailable;

        /// <summary>
        /// An event that is raised when the SQL server communicator becomes available.
        /// </summary>
        public event EventHandler<EventArgs> CommunicatorBecameAvailable;

        /// <summary>
        /// An event that is raised when the SQL server communicator becomes un-available.
        /// </summary>
        public event EventHandler<EventArgs> CommunicatorBecomingUnavailable;

        /// <summary>
        /// An event that is raised when a change occurs e.g. the indexer starts work and the state changes.
        /// </summary>
        public event EventHandler<EventArgs> ChangeOccurred;

        /// <summary>
        /// An event that is raised when the indexed locations change.
        /// </summary>
        public event EventHandler<EventArgs> IndexedLocationsChanged;

        /// <summary>
        /// An event that is raised when migrator have started working.
        /// </summary>
        public event EventHandler<EventArgs> MigratorBeginWork;

        /// <summary>
        /// An event that is raised when migrator have stopped working.
        /// </summary>
        public event EventHandler<EventArgs> MigratorEndWork;

        /// <summary>
        /// Gets the indexer that does the processing work.
        /// </summary>
        public Indexer Indexer
        {
            get
            {
                CheckDisposed();
                return indexer;
            }
        }

        /// <summary>
        /// Gets the indexer delivery object.
        /// </summary>
        public IndexerManager IndexerDelivery
        {
            get
            {
                CheckDisposed();
                return indexerDelivery;
            }
        }

        /// <summary>
        /// Gets current statistics associated with the indexer.
        /// </summary>
        public IndexStatistics Statistics
        {
            get
            {
                CheckDisposed();
                return statistics;
            }
        }

        /// <summary>
        /// Gets the server communicator used for receiving indexing hints.
        /// </summary>
        public global::Pellenex.ValvaRo.Indexer.Communication.IServer ServerCommunicator
        {
            get
            {
                CheckDisposed();
                return serverCommunicator;
            }
        }

        /// <summary>
        /// Gets the locations manager.
        /// </summary>
        public IndexerFilingLocationManager LocationsManager
        {
            get
            {
                CheckDisposed();
                return IndexerDelivery.LocationsManager;
            }
        }

        /// <summary>
        /// Gets the migrator that migrates the index data.
        /// </summary>
        protected IndexMigrator Migrator
        {
            get
            {
                CheckDisposed();
                return indexMigrator;
            }
        }

        /// <summary>
        /// Gets the index importer that imports additional index data.
        /// </summary>
        protected IndexImporter Importer
        {
            get
            {
                CheckDisposed();
                return indexImporter;
            }
        }

        /// <summary>
        /// Gets the name of the thread.
        /// </summary>
        protected override string ThreadName
        {
            get
            {
                CheckDisposed();
                return "CombinedIndexerThread";
            }
        }

        /// <summary>
        /// The preference is read from settings on every access rather than cached, so a changed
        /// setting takes effect at the next check.
        /// </summary>
        private static bool IndexOnlyWhenSearching => RebuildIndexOnlyWhenSearchingPreference();

        /// <summary>
        ///     Initialises the MAPI system.
        /// </summary>
        public static void InitialiseMapi()
        {
            Cyredor.Search.Mm.StartupController.InitialiseMapi();
            Cyredor.Search.Mm.StartupController.InitialiseSession();
        }

        /// <summary>
        ///     Terminates the MAPI system.
        /// </summary>
        public static void TerminateMapi()
        {
            Cyredor.Search.Mm.StartupController.TerminateSession();
            Cyredor.Search.Mm.StartupController.TerminateMapi();
        }

        /// <inheritdoc />
        public override void Stop()
        {
            CheckDisposed();

            // The shutdown steps run after base.Stop. Both timers are stopped so neither an
            // indexer restart nor a finite-pause resumption fires during shutdown. Both wait
            // events are then set so every WaitForEvent loop wakes and sees Finish.
            base.Stop();

            // Cancel the finite pause timer events.
            StopFinitePauseTimer();

            // Cancel the indexer timer events.
            StopIndexerTimer();

            // Request that the migrator, and the search thread stops.
            Migrator.Stop();

            if (Indexer != null)
            {
                Indexer.Stop();
            }

            // In case a major location update was being performed, signal that it be terminated.
            locationsAvailable.Set();

            // Resume so that the main thread will also act on the stop request.
            Resume();
        }

        /// <inheritdoc />
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <inheritdoc />
        protected override void OnBeginWork()
        {
            CheckDisposed();

            base.OnBeginWork();

            // Create the server communicator.
            StartCommunicator();

            // Clear any tuning parameter caching.
            tuningParameters.Restore();

            // Start the indexer delivery object.
            IndexerDelivery.Start();

            // Ensure that the locations available event is set correctly.
            ResetLocationsAvailableEvent();
        }

        /// <inheritdoc />
        protected override void Work()
        {
            CheckDisposed();

            OnAnnounce(new Report(this, "Work"));

            // Migrate index information as per requirements.
            Migrator.Execute();

            // Each start-up stage is guarded separately so that a stop request during a long
            // stage, such as migration or import, skips all the stages after it.
            if (!Finish)
            {
                // Tidy old pellenex index directory if required.
                TidyIndexDirectories();
            }

            if (!Finish)
            {
                // Import any remaining index directories as per requirements.
                Importer.Execute();
            }

            if (!Finish)
            {
                // Ensure the index has no missing directories.
                IndexerDelivery.IndexMaintenance.VerifyIndex();
            }

            if (!Finish)
            {
                // Obtain an initial index size.
                RecalculateIndexSize();
            }

            // No indexer is created until indexing is resumed. In IndexOnlyWhenSearching mode this
            // is where the service sleeps until a searching client arrives.
            if (!Finish)
            {
                // Wait for resumption before proceeding at all.
                WaitForResumed();
            }

            if (!Finish)
            {
                // ObtainIndexer is a lazy, unending iterator that stops only when Finish is set.
                // Each pass waits for locations, so an empty location set holds the loop here
                // rather than ending it.
                foreach (Indexer indexer in ObtainIndexer())
                {
                    // Clear any tuning parameter caching.
                    tuningParameters.Restore();

                    // Reset the index timer's interval.
                    AdjustIndexTimerInterval();

                    // Plug in the new indexer.
                    ResetIndexer(indexer);

                    // Finish is checked again because a stop can arrive while the new indexer is
                    // being plugged in.
                    if (!Finish)
                    {
                        indexer.Execute();

                        // If the indexer failed and the index is corrupt then restore the index and start indexing again.
                        if (Indexer.Failed && !IndexerDelivery.IndexMaintenance.CheckIndexHealth())
                        {
                            OnAnnounce(new Report(this, "Indexer failed and index health is false"));
                            RestartCorruptIndex();
                        }
                    }

                    // Wait for resumption whilst scanning MAPI locations.
                    WaitForResumed();
                }
            }
        }

        /// <inheritdoc />
        protected override void OnEndWork()
        {
            CheckDisposed();

            // base.OnEndWork runs even if disposing the communicator throws.
            try
            {
                // Dispose of the communicator, to terminate any dangling calls.
                DisposeCommunicator();
            }
            finally
            {
                base.OnEndWork();
            }
        }

        /// <summary>
        /// Called when the indexer becomes available.
        /// </summary>
        protected void OnIndexerBecameAvailable()
        {
            CheckDisposed();

            IndexerBecameAvailable?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Called when the indexer becomes un-available.
        /// </summary>
        protected void OnIndexerBecomingUnavailable()
        {
            CheckDisposed();

            IndexerBecomingUnavailable?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Called when the SQL server communicator becomes available.
        /// </summary>
        protected void OnCommunicatorBecameAvailable()
        {
            CheckDisposed();

            // The flag is set under the lock before subscribers are told. A second call without an
            // intervening OnCommunicatorBecomingUnavailable throws rather than announcing the
            // communicator twice.
            lock (serverCommunicatorAvailableLock)
            {
                if (serverCommunicatorAvailable)
                {
                    throw new InvalidOperationException("Server communicator is already available");
                }

                serverCommunicatorAvailable = true;
            }

            CommunicatorBecameAvailable?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Called when the SQL server communicator becomes un-available.
        /// </summary>
        protected void OnCommunicatorBecomingUnavailable()
        {
            CheckDisposed();

            // Subscribers are told before the flag is cleared, so they can still reach the
            // communicator through ExecuteCommunicatorLocked while handling the event. Calling
            // this when the flag is already false throws after the event has fired.
            CommunicatorBecomingUnavailable?.Invoke(this, EventArgs.Empty);

            lock (serverCommunicatorAvailableLock)
            {
                if (!serverCommunicatorAvailable)
                {
                    throw new InvalidOperationException("Server communicator is not available");
                }

                serverCommunicatorAvailable = false;
            }
        }

        /// <summary>
        /// Called when a change occurs e.g. the indexer starts work and the state changes.
        /// </summary>
        protected void OnChangeOccurred()
        {
            CheckDisposed();

            ChangeOccurred?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises the <see cref="E:IndexedLocationsChanged"/> event.
        /// </summary>
        protected virtual void OnIndexedLocationsChanged()
        {
            CheckDisposed();

            OnAnnounce(new Report(this, @"The set of indexed locations has changed."));

            IndexedLocationsChanged?.Invoke(this, EventArgs.Empty);

            // The running indexer is halted so its queue does not carry on with a stale location
            // set. Clients are told about the change afterwards.
            ExecuteIndexerLocked(() => Indexer.Halt());
            NotifyLocationsUpdated();
        }

        /// <summary>
        /// Raises the <see cref="E:MigratorBeginWork"/> event.
        /// </summary>
        protected virtual void OnMigratorBeginWork()
        {
            CheckDisposed();

            MigratorBeginWork?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises the <see cref="E:MigratorEndWork"/> event.
        /// </summary>
        protected virtual void OnMigratorEndWork()
        {
            CheckDisposed();

            MigratorEndWork?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="CombinedIndexer"/> and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // The disposed flag is set last on purpose. DisposeCommunicator and DisposeIndexer
            // both call CheckDisposed and would throw ObjectDisposedException if the flag were set
            // first. A second Dispose call does nothing.
            if (disposing && !disposed)
            {
                DisposeCommunicator();

                indexerTimer.Dispose();
                finitePauseTimer.Dispose();

                DisposeIndexer();

                indexerDelivery.Dispose();

                locationsAvailable.Dispose();
                resumed.Dispose();
                tuningParameters.Dispose();

                disposed = true;
            }
        }

        /// <summary>
        /// Provides the preference value determining if the indexer should only index when the service is perceived to be in use.
        /// </summary>
        /// <returns>Whether to only index when the service is in use.</returns>
        private static bool RebuildIndexOnlyWhenSearchingPreference()
        {
            using (MirroredSettings settings = new MirroredSettings())
            {
                // A missing setting defaults to false, so indexing does not wait for searching
                // clients.
                return settings.ReadBoolean("IndexOnlyWhenSearching", false);
            }
        }

        /// <summary>
        /// Provides a pair of locations for each source folder location, including how to find it after it has been moved.
        /// </summary>
        /// <param name="sources">
        /// The source locations.
        /// </param>
        /// <param name="output">
        /// The destination location.
        /// </param>
        /// <returns>
        /// The pairs of locations for the source documents and where those documents will finish up.
        /// </returns>
        private static IEnumerable<Tuple<Location, Location>> GenerateRedirectionPairs(IEnumerable<Location> sources, Location output)
        {
            if (sources == null)
            {
                throw new ArgumentNullException(nameof(sources));
            }

            if (output == null)
            {
                throw new ArgumentNullException(nameof(output));
            }

            foreach (Location source in sources)
            {
                // The protocol comparison is case-insensitive. For Sharepoint sources the source
                // item becomes the "*" wildcard in the same path, and the destination item name
                // keeps only the last segment. For example, an item name of "Docs\report.docx"
                // gives "report.docx" at the destination.
                if (source.Protocol.ToLower() == "sharepoint")
                {
                    var adjustedSource = new Location("Sharepoint", source.Path, "*");
                    var itemName = Path.GetFileName(source.ItemName);
                    var adjustedOutput = new Location(output.Protocol, output.Path, itemName, output.FolderSeparator);
                    yield return new Tuple<Location, Location>(adjustedSource, adjustedOutput);
                }
                else
                {
                    // For other protocols the source is kept as given, and its item name is moved
                    // into the destination path with the destination's folder separator.
                    Location adjustedOutput = new Location(output.Protocol, output.Path, source.ItemName, output.FolderSeparator);
                    yield return new Tuple<Location, Location>(source, adjustedOutput);
                }
            }
        }

        /// <summary>
        /// Creates a new instance of the server communicator.
        /// </summary>
        private void StartCommunicator()
        {
            CheckDisposed();

            OnAnnounce(new Report(this, "Start communicator"));

            IndexLocation indexLocation = (IndexLocation)IndexerDelivery.IndexData.Location;
            // Any queue left in the communication directory is destroyed before a new SqlServer is
            // created there, so hints from an earlier run are not replayed. ResumeCommunicator
            // does not do this and reuses the existing queue.
            SqlServer.DestroyQueue(indexLocation.CommunicationDirectory);

            serverCommunicator = new SqlServer(indexLocation.CommunicationDirectory);
            serverCommunicator.DocumentsAdded += ServerCommunicator_DocumentsAdded;
            serverCommunicator.DocumentsMoved += ServerCommunicator_DocumentsMoved;
            serverCommunicator.DocumentsCopied += ServerCommunicator_DocumentsCopied;
            serverCommunicator.DocumentsModified += ServerCommunicator_DocumentsModified;
            serverCommunicator.DocumentsDeleted += ServerCommunicator_DocumentsDeleted;
            serverCommunicator.PauseServer += ServerCommunicator_PauseServer;
            serverCommunicator.ResumeServer += ServerCommunicator_ResumeServer;
            serverCommunicator.StopServer += ServerCommunicator_StopServer;
            serverCommunicator.PauseServerFinite += ServerCommunicator_PauseServerFinite;
            serverCommunicator.ReduceRateServer += ServerCommunicator_ReduceRateServer;
            serverCommunicator.Subscription += ServerCommunicator_Subscription;
            serverCommunicator.Unsubscription += ServerCommunicator_Unsubscription;
            serverCommunicator.ConfigurationUpdated += ServerCommunicator_ConfigurationUpdated;
            serverCommunicator.Announce += RelayAnnouncement;
            serverCommunicator.Go();

            OnCommunicatorBecameAvailable();
        }

        /// <summary>
        /// Pauses the server communicator.
        /// </summary>
        private void PauseCommunicator()
        {
            CheckDisposed();
            OnAnnounce(new Report(this, "Pause communicator"));

            DisposeCommunicator();
        }

        /// <summary>
        /// Resumes the server communicator.
        /// </summary>
        private void ResumeCommunicator()
        {
            CheckDisposed();
            OnAnnounce(new Report(this, "Resume communicator"));

            IndexLocation indexLocation = (IndexLocation)IndexerDelivery.IndexData.Location;

            // This is the same subscription list as StartCommunicator. Any handler added to one
            // must also be added to the other, or a resumed communicator will miss that event.
            serverCommunicator = new SqlServer(indexLocation.CommunicationDirectory);
            serverCommunicator.DocumentsAdded += ServerCommunicator_DocumentsAdded;
            serverCommunicator.DocumentsMoved += ServerCommunicator_DocumentsMoved;
            serverCommunicator.DocumentsCopied += ServerCommunicator_DocumentsCopied;
            serverCommunicator.DocumentsModified += ServerCommunicator_DocumentsModified;
            serverCommunicator.DocumentsDeleted += ServerCommunicator_DocumentsDeleted;
            serverCommunicator.PauseServer += ServerCommunicator_PauseServer;
            serverCommunicator.ResumeServer += ServerCommunicator_ResumeServer;
            serverCommunicator.StopServer += ServerCommunicator_StopServer;
            serverCommunicator.PauseServerFinite += ServerCommunicator_PauseServerFinite;
            serverCommunicator.ReduceRateServer += ServerCommunicator_ReduceRateServer;
            serverCommunicator.Subscription += ServerCommunicator_Subscription;
            serverCommunicator.Unsubscription += ServerCommunicator_Unsubscription;
            serverCommunicator.ConfigurationUpdated += ServerCommunicator_ConfigurationUpdated;
            serverCommunicator.Announce += RelayAnnouncement;
            serverCommunicator.Go();

            OnCommunicatorBecameAvailable();
        }

        /// <summary>
        /// Starts the indexer timer causing the end-work method to be invoked at each specified interval.
        /// </summary>
        private void StartIndexerTimer()
        {
            CheckDisposed();

            AdjustIndexTimerInterval();
            OnAnnounce(new Report(this, "Starting indexer timer"));

            indexerTimer.Start();
        }

        /// <summary>
        /// Stops the indexer timer from ending the indexer's work.
        /// </summary>
        private void StopIndexerTimer()
        {
            CheckDisposed();

            OnAnnounce(new Report(this, "Stopped indexer timer"));
            indexerTimer.Stop();
        }

        /// <summary>
        /// Adjusts the indexer timer interval.
        /// </summary>
        private void AdjustIndexTimerInterval()
        {
            CheckDisposed();

            TimeSpan interval = tuningParameters.IndexerInterval;
            OnAnnounce(new Report(this, PrivacyLevelType.Private, @"Setting index timer interval", interval.ToString()));
            // The timer interval is set from the tuning value in milliseconds. For example, an
            // interval of 00:30:00 gives 1 800 000.
            indexerTimer.Interval = interval.TotalMilliseconds;
        }

        /// <summary>
        /// Starts the finite pause timer, such that after a set time the resumes the indexer.
        /// </summary>
        private void StartFinitePauseTimer()
        {
            CheckDisposed();

            OnAnnounce(new Report(this, "Start finite pause timer"));

            // The interval is set on each start, so a changed FinitePauseLength applies from the
            // next finite pause.
            finitePauseTimer.Interval = tuningParameters.FinitePauseLength.TotalMilliseconds;
            finitePauseTimer.Start();
            // The start time is recorded in UTC. StopFinitePauseTimer sets it back to null, and
            // null means no finite pause is in progress.
            statistics.FinitePauseStartTime = DateTime.UtcNow;
        }

        /// <summary>
        /// Stops the finite pause timer.
        /// </summary>
        private void StopFinitePauseTimer()
        {
            CheckDisposed();

            OnAnnounce(new Report(this, "Stop finite pause timer"));

            statistics.FinitePauseStartTime = null;
            finitePauseTimer.Stop();
        }

        /// <summary>
        /// Called when the index timer elapses.
        /// </summary>
        /// <param name="sender">
        /// The object that raised the event.
        /// </param>
        /// <param name="e">
        /// Event data associated with the event.
        /// </param>
        private void IndexerTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            CheckDisposed();

            // Here we are indirectly signalling the indexer to temporarily exit processing messages.
            // If the new indexer was recreated at this point, the backlog of work would be removed.
            // Therefore, we perform a clean shutdown of work, and recreate the indexer later.
            // The thread loop is responsible for recreating the indexer accordingly.
            if (!(Indexer is CMSProtocolIndexer) && tuningParameters.AllowIndexerRestart(Indexer))
            {
                OnAnnounce(new Report(sender, "Indexer timer elapsed, requesting new indexer"));
                // Stop ends only the current indexer's run. Work then loops and asks ObtainIndexer
                // for a fresh one, keeping the queued backlog rather than discarding it.
                Indexer.Stop();
            }
        }

        /// <summary>
        /// Creates a new indexer just before it is executed.
        /// </summary>
        /// <returns>A newly created indexer.</returns>
        private IEnumerable<Indexer> ObtainIndexer()
        {
            CheckDisposed();

            // Here we are blocking until locations are available for work.
            // If we can't scan for locations, we can't receive items to process
            // at any time, requiring resources to process them, and could cause
            // mass re-indexing to occur.
            while (!Finish)
            {
                WaitForLocationsAvailable();

                if (!Finish)
                {
                    // When central metadata store indexing is allowed, each pass yields a CMS
                    // indexer and then a regular indexer. Each one runs to completion in Work
                    // before the next is requested.
                    if (UserSettings.AllowCentralMetadataStoreIndexing)
                    {
                        yield return indexerDelivery.CreateCMSProtocolIndexer();
                    }

                    // This yield happens on every pass, so the regular indexer is always recreated
                    // after each run. The IndexerTimer_Elapsed restart relies on this.
                    yield return indexerDelivery.CreateIndexer();
                }
            }
        }

        /// <summary>
        /// Instructs the indexer to be reset to the newly supplied one.
        /// </summary>
        /// <param name="newIndexer">
        /// The new indexer to plug in.
        /// </param>
        private void ResetIndexer(Indexer newIndexer)
        {
            if (newIndexer == null)
            {
                throw new ArgumentNullException(nameof(newIndexer));
            }

            CheckDisposed();

            OnAnnounce(new Report(this, "Reset indexer"));

            // Clearing the old indexer and assigning the new one happen under one lock, so
            // ExecuteIndexerLocked never sees a disposed indexer between the two steps.
            // ClearIndexer takes the same lock again, which Monitor allows on the same thread.
            lock (indexerLock)
            {
                ClearIndexer();
                indexer = newIndexer;
            }

            // This is raised outside the lock. The handler at
            // CombinedIndexer_IndexerBecameAvailable subscribes to the new indexer's events and
            // may recreate the communicator.
            OnIndexerBecameAvailable();
        }

        /// <summary>
        /// Called when the indexer has committed the index.
        /// </summary>
        /// <param name="sender">
        /// The object that raised the event.
        /// </param>
        /// <param name="e">
        /// Event data associated with the event.
        /// </param>
        private void Indexer_IndexCommitted(object sender, EventArgs e)
        {
            CheckDisposed();

            OnAnnounce(new Report(sender, "Indexer: index committed"));

            // Flag any committed locations e.g. for setting watch flags at the appropriate time.
            IndexerFilingLocationManager.RunLocationCommitAdjustments(Indexer.QueueScanner.ActiveLocations);

            // Recalculate new index size.
            RecalculateIndexSize();

            // Retrieve the index last updated time.
            RetrieveIndexLastUpdated();

            // Announce the completion of work to any server communicator's clients.
            ExecuteCommunicatorLocked(() => serverCommunicator.NotifyIndexCommitted());

            // Notify any awaiting clients that they indexing has completed based on their unique identifiers.
            NotifyAwaitingClients();

            OnChangeOccurred();
        }

        /// <summary>
        /// Called when the migrator has begun importing an index.
        /// </summary>
        /// <param name="sender">
        /// The object that raised the event.
        /// </param>
        /// <param name="e">
        /// Event data associated with the event.
        /// </param>
        private void Migrator_BeginImportingIndex(object sender, ProcessResultsEventArgs e)
        {
            CheckDisposed();

            statistics.MigratingIndexDocumentCount = e.TotalHits;
            statistics.MigratorImportRunning = true;
            OnChangeOccurred();
        }

        /// <summary>
        /// Called when the migrator has finished importing an index.
        /// </summary>
        /// <param name="sender">
        /// The object that raised the event.
        /// </param>
        /// <param name="e">
        /// Event data associated with the event.
        /// </param>
        private void Migrator_EndImportingIndex(object sender, ProcessResultsEventArgs e)
        {
            CheckDisposed();

            statistics.MigratorImportRunning = false;
            OnChangeOccurred();
        }

        /// <summary>
        /// Called when the migrator has begun importing a document.
        /// </summary>
        /// <param name="sender">
        /// The object that raised the event.
        /// </param>
        /// <param name="e">
        /// Event data associated with the event.
        /// </param>
        private void Migrator_ImportingDocument(object sender, DocumentEventArgs e)
        {
            CheckDisposed();

            statistics.IncrementMigratingIndexDocumentCounter();
            OnChangeOccurred();
        }

        /// <summary>
        /// Called when the migrator index has been committed.
        /// </summary>
        /// <param name="sender">
        /// The object that raised the event.
        /// </param>
        /// <param name="e">
        /// Event data associated with the event.
        /// </param>
        private void Migrator_IndexCommitted(object sender, EventArgs e)
        {
            CheckDisposed();

            OnAnnounce(new Report(sender, "Migrator: index committed"));

            // Announce the completion of work to any server communicator's clients.
            ExecuteCommunicatorLocked(() => serverCommunicator.NotifyIndexCommitted());

            // Recalculate new index size.
            RecalculateIndexSize();

            // Retrieve the index last updated time.
            RetrieveIndexLastUpdated();

            OnChangeOccurred();
        }

        /// <summary>
        /// Called when the migrator has begun work.
        /// </summary>
        /// <param name="sender">
        /// The object that raised the event.
        /// </param>
        /// <param name="e">
        /// Event data associated with the event.
        /// </param>
        private void IndexMigrator_BeginWork(object sender, EventArgs e)
        {
            CheckDisposed();

            statistics.MigratorRunning = true;
            OnChangeOccurred();
            OnMigratorBeginWork();
        }

        /// <summary>
        /// Called when the migrator has ended work.
        /// </summary>
        /// <param name="sender">
        /// The object that raised the event.
        /// </param>
        /// <param name="e">
        /// Event data associated with the event.
        /// </param>
        private void IndexMigrator_EndWork(object sender, EventArgs e)
        {
            CheckDisposed();

            statistics.MigratorRunning = false;
            OnChangeOccurred();
            OnMigratorEndWork();
        }

        /// <summary>
        /// Called when the migration of an index directory begins.
        /// </summary>
        /// <param name="sender">
        /// The object that raised the event.
        /// </param>
        /// <param name="e">
        /// Event data associated with the event.
        /// </param>
        private void IndexMigrator_BeginReplacingDirectory(object sender, ReplaceDirectoryEventArgs e)
        {
            CheckDisposed();

            statistics.MigratorReplaceDirectoryRunning = true;
            OnChangeOccurred();
        }

        /// <summary>
        /// Called when the migration of an index directory ends.
        /// </summary>
        /// <param name="sender">
        /// The object that raised the event.
        /// </param>
        /// <param name="e">
        /// Event data associated with the event.
        /// </param>
        private void IndexMigrator_EndReplacingDirectory(object sender, ReplaceDirectoryEventArgs e)
        {
            CheckDisposed();

            statistics.MigratorReplaceDirectoryRunning = false;
            OnChangeOccurred();
        }

        /// <summary>
        /// Called when a server communicator receives an indication that documents need to be added (partial- or re-index).
        /// </summary>
        /// <param name="sender">
        /// The object that raised the event.
        /// </param>
        /// <param name="e">
        /// The event data detailing which files are to be re-examined, and for which client.
        /// </param>
        private void ServerCommunicator_DocumentsAdded(object sender, LocationCollectionEventArgs e)
        {
            CheckDisposed();
            OnAnnounce(new Report(sender, PrivacyLevelType.Private, @"Server Communicator: documents added", e.Identifier.ToString(CultureInfo.InvariantCulture)));

            // Here we are blocking indefinitely until updating events from the server communicator are acceptable.
            // Due to <see cref="PauseServerFinite" /> no explicit time restriction is imposed. The thread loop takes
            // ownership of sending notifications that pausing has finished.
            WaitForResumed();

            if (!Finish)
            {
                foreach (Location document in e.Locations)
                {
                    // Request that the indexer examines each location for new / in-use documents.
                    OnAnnounce(new Report(sender, "Server Communicator: document added", document.ToString()));
                    // Each rescan is queued under the indexer lock. If no indexer is plugged in at
                    // that moment, the location is skipped without notice.
                    ExecuteIndexerLocked(() => Indexer.QueueScanner.RescanItem(document));
                }

                // The client id is remembered only after its items are queued. The client is told
                // the task is complete on the indexer's next commit, not when these items have
                // been processed.
                AddAwaitingClient(e.Identifier);
            }
        }

        /// <summary>
        /// Called when a server communicator receives an indication that documents have been moved elsewhere.
        /// </summary>
        /// <param name="sender">
        /// The object that raised the event.
        /// </param>
        /// <param name="e">
        /// The event data detailing which files are to be re-examined, and for which client.
        /// </param>
        private void ServerCommunicator_DocumentsMoved(object sender, DocumentsRedirectedEventArgs e)
        {
            CheckDisposed();
            
            OnAnnounce(new Report(sender, PrivacyLevelType.Private, @"Server Communicator: documents moved", e.Identifier.ToString(CultureInfo.InvariantCulture)));

            // Here we are blocking indefinitely until updating events from the server communicator are acceptable.
            // Due to <see cref="PauseServerFinite" /> no explicit time restriction is imposed. The thread loop takes
            // ownership of sending notifications that pausing has finished.
            WaitForResumed();

            if (!Finish)
            {
                // build Source and destination locations pair with destination updated
                foreach (Tuple<Location, Location> pair in GenerateRedirectionPairs(e.Locations, e.Destination))
                {
                    // Request that the indexer redirects one location to another location.
                    OnAnnounce(new Report(sender, "Server Communicator: document moved (destination)", pair.Item2.ToString()));
                    ExecuteIndexerLocked(() => Indexer.QueueScanner.RenameItem(pair.Item1, pair.Item2));
                }

                AddAwaitingClient(e.Identifier);

                // Force a commit to occur since we've issued what may be our last commit for a little bit.
                ExecuteIndexerLocked(() => Indexer.Commit());
            }
        }

        /// <summary>
        /// Called when a server communicator receives an indication that documents have been copied elsewhere.
        /// </summary>
        /// <param name="sender">
        /// The object that raised the event.
        /// </param>
        /// <param name="e">
        /// The event data detailing which files are to be re-examined, and for which client.
        /// </param>
        private void ServerCommunicator_DocumentsCopied(object sender, DocumentsRedirectedEventArgs e)
        {
            CheckDisposed();
           
            OnAnnounce(new Report(sender, PrivacyLevelType.Private, @"Server Communicator: documents copied", e.Identifier.ToString(CultureInfo.InvariantCulture)));

            // Here we are blocking indefinitely until updating events from the server communicator are acceptable.
            // Due to <see cref="PauseServerFinite" /> no explicit time restriction is imposed. The thread loop takes
            // ownership of sending notifications that pausing has finished.
            WaitForResumed();

            if (!Finish)
            {
                // build Source and destination locations pair with destination updated
                foreach (Tuple<Location, Location> pair in GenerateRedirectionPairs(e.Locations, e.Destination))
                {
                    // Request that the indexer redirects one location to another location.
                    OnAnnounce(new Report(sender, "Server Communicator: document copied (destination)", pair.Item2.ToString()));
                    // A copy queues a new item at the destination while leaving the source entry
                    // in place.
                    ExecuteIndexerLocked(() => Indexer.QueueScanner.CopyItem(pair.Item1, pair.Item2));
                }

                AddAwaitingClient(e.Identifier);

                // Force a commit to occur since we've issued what may be our last commit for a little bit.
                ExecuteIndexerLocked(() => Indexer.Commit());
            }
        }

        /// <summary>
        /// Called when a server communicator receives an indication that documents have been modified.
        /// </summary>
        /// <param name="sender">
        /// The object that raised the event.
        /// </param>
        /// <param name="e">
        /// The event data detailing which files are to be re-examined, and for which client.
        /// </param>
        private void ServerCommunicator_DocumentsModified(object sender, LocationCollectionEventArgs e)
        {
            CheckDisposed();

            OnAnnounce(new Report(sender, PrivacyLevelType.Private, @"Server Communicator: documents modified", e.Identifier.ToString(CultureInfo.InvariantCulture)));
            
            // Here we are blocking indefinitely until updating events from the server communicator are acceptable.
            // Due to <see cref="PauseServerFinite" /> no explicit time restriction is imposed. The thread loop takes
            // ownership of sending notifications that pausing has finished.
            WaitForResumed();

            if (!Finish)
            {
                foreach (Location document in e.Locations)
                {
                    // Request that the indexer examines each location for new / in-use documents.
                    OnAnnounce(new Report(sender, "Server Communicator: document modified", document.ToString()));
                    ExecuteIndexerLocked(() => Indexer.QueueScanner.RescanItem(document));
                }

                AddAwaitingClient(e.Identifier);
            }
        }

        /// <summary>
        /// Called when a server communicator receives an indication that documents have been deleted.
        /// </summary>
        /// <param name="sender">
        /// The object that raised the event.
        /// </param>
        /// <param name="e">
        /// The event data detailing which files are to be re-examined, and for which client.
        /// </param>
        private void ServerCommunicator_DocumentsDeleted(object sender, LocationCollectionEventArgs e)
        {
            CheckDisposed();

            OnAnnounce(new Report(sender, PrivacyLevelType.Private, @"Server Communicator: documents deleted", e.Identifier.ToString(CultureInfo.InvariantCulture)));

            // Here we are blocking indefinitely until updating events from the server communicator are acceptable.
            // Due to <see cref="PauseServerFinite" /> no explicit time restriction is imposed. The thread loop takes
            // ownership of sending notifications that pausing has finished.
            WaitForResumed();

            if (!Finish)
            {
                foreach (Location document in e.Locations)
                {
                    // Request that the indexer removes any link to these documents in the index.
                    OnAnnounce(new Report(sender, "Server Communicator: document deleted", document.ToString()));
                    // Deleting removes the entries from the index only. The files themselves are
                    // not touched here.
                    ExecuteIndexerLocked(() => Indexer.QueueScanner.DeleteItem(document));
                }

                AddAwaitingClient(e.Identifier);

                // Force a commit to occur since we've issued what may be our last commit for a little bit.
                ExecuteIndexerLocked(() => Indexer.Commit());
            }
        }

        /// <summary>
        /// Indexer will start processing optionally a period of time after the indexer receives a start notification by the server.
        /// </summary>
        private void Resume()
        {
            CheckDisposed();

            OnAnnounce(new Report(this, "Resume"));
            resumed.Set();
            statistics.IndexerPaused = false;
        }

        /// <summary>
        /// Causes the indexer to wait indefinitely to resume processing until a resumption, due to outcoming start notification from the server.
        /// </summary>
        private void Pause()
        {
            // A wait of -1 is infinite. If the indexer is already paused this blocks until some
            // other path resumes it, which is why PauseServer checks IndexerPaused first.
            TryPause(-1);
        }

        /// <summary>
        /// Pause, if the indexer can lock, otherwise continue processing.
        /// </summary>
        /// <returns> Returns true if able to pause. </returns>
        private bool TryPause()
        {
            // A wait of 0 returns at once. The result is false when the indexer is already paused.
            return TryPause(0);
        }

        /// <summary>
        /// Pause, if the indexer can lock within the specified time otherwise continue processing.
        /// </summary>
        /// <returns> Returns true if able to pause. </returns>
        private bool TryPause(int wait)
        {
            CheckDisposed();

            // If the indexer is processing, this will block until the workload of the current
            // update has completed, until we can signal a pause.
            if (resumed.WaitOne(wait))
            {
                OnAnnounce(new Report(this, "Pause"));
                resumed.Reset();
                // Halt runs under the indexer lock and only if an indexer exists. The resumed
                // event is reset first so new client handlers block at WaitForResumed.
                ExecuteIndexerLocked(() => Indexer.Halt());
                statistics.IndexerPaused = true;
                return true;
            }
            else
            {
                OnAnnounce(new Report(this, "Pause request ignored"));
                return false;
            }
        }

        // "Finite" allows the indexer to resume processing either on if finite elapse time is reached first, or if server sends a start notification.
        // while "infinite" On the other hand, the indexer will only resume on an outcoming start notification.
        private void PauseFinite()
        {
            CheckDisposed();

            OnAnnounce(new Report(this, "Finite Pause"));

            // Pause the indexer until further notice.
            finiteResumption = TryPause();

            if (finiteResumption)
            {
                // Setup the timer to resume indexing after a period of time.
                StartFinitePauseTimer();

                OnChangeOccurred();
            }
        }

        /// <summary>
        /// Called when the finite pause timer elapses.
        /// </summary>
        /// <param name="sender">
        /// The object that raised the event.
        /// </param>
        /// <param name="e">
        /// Event data associated with the event.
        /// </param>
        private void FinitePauseTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            CheckDisposed();

            // The guard stops a timer tick from resuming when the finite pause never took effect.
            // PauseServer and ResumeServer also stop the timer for the same reason.
            if (finiteResumption)
            {
                StopFinitePauseTimer();
                Resume();
                ExecuteCommunicatorLocked(() => serverCommunicator.NotifyIndexerResumed());
                OnChangeOccurred();
            }
        }

        /// <summary>
        /// Pauses the indexer indefinitely. This can be called by a remote server communicator.
        /// </summary>
        private void PauseServer()
        {
            CheckDisposed();

            OnAnnounce(new Report(this, "Server Communicator: pause server"));

            // IndexerPaused is checked first because Pause would otherwise wait forever on an
            // already-reset resumed event.
            if (!statistics.IndexerPaused)
            {
                // To prevent finite pausing undoing infinite pausing, cancel any timer based resumption.
                StopFinitePauseTimer();

                // Pause indexing forever until we've been requested to resume.
                Pause();

                // Announce the pausing of the indexer to any server communicator's clients.
                ExecuteCommunicatorLocked(() => serverCommunicator.NotifyIndexerPaused());

                OnChangeOccurred();
            }
            else
            {
                OnAnnounce(new Report(this, "Indexer is already paused, pause request ignored"));
            }
        }

        /// <summary>
        /// Resumes the indexer. This can be called by a remote server communicator.
        /// </summary>
        private void ResumeServer()
        {
            CheckDisposed();

            OnAnnounce(new Report(this, "Server Communicator: resume server"));

            // Cancel any timer based resumptions.
            StopFinitePauseTimer();

            // Resume indexing now, if the indexer was previously paused indefinitely or for a limited time period.
            Resume();

            // Announce the resumption of the indexer to any server communicator's clients.
            ExecuteCommunicatorLocked(() => serverCommunicator.NotifyIndexerResumed());

            // Inform anyone that the indexer has resume operation.
            OnChangeOccurred();
        }

        private void ReduceRate(double factor)
        {
            CheckDisposed();

            OnAnnounce(new Report(this, PrivacyLevelType.Private, @"Reduce rate", factor.ToString(CultureInfo.InvariantCulture)));
            // The factor is only stored in the statistics here, and Nudge prompts the builder to
            // act on the change. The cast throws InvalidCastException if the current builder is
            // not a PriorityProtocolBuilder, and Indexer is assumed to be non-null.
            statistics.ReduceRateFactor = factor;

            ((PriorityProtocolBuilder)Indexer.QueueBuilder).Nudge();

            // Inform anyone that the indexing rate has changed.
            OnChangeOccurred();
        }

        private void ServerCommunicator_ResumeServer(object sender, EventArgs e)
        {
            CheckDisposed();
            ResumeServer();
        }

        private void ServerCommunicator_PauseServer(object sender, EventArgs e)
        {
            CheckDisposed();
            PauseServer();
        }

        private void ServerCommunicator_StopServer(object sender, EventArgs e)
        {
            CheckDisposed();

            OnAnnounce(new Report(sender, "Server Communicator: stop server"));
            Stop();
        }

        private void ServerCommunicator_PauseServerFinite(object sender, EventArgs e)
        {
            CheckDisposed();

            OnAnnounce(new Report(sender, "Server Communicator: pause server finite"));

            PauseFinite();

            // Announce the pausing of the indexer to any server communicator's clients, only when
            // PauseFinite took effect.
            if (finiteResumption)
            {
                ExecuteCommunicatorLocked(() => serverCommunicator.NotifyIndexerPaused());
            }
        }

        private void ServerCommunicator_ReduceRateServer(object sender, ReduceRateEventArgs e)
        {
            CheckDisposed();

            OnAnnounce(new Report(sender, "Server Communicator: reduce rate server"));
            ReduceRate(e.ReduceRateFactor);
        }

        private void ServerCommunicator_Subscription(object sender, SubscriptionEventArgs e)
        {
            CheckDisposed();

            OnAnnounce(new Report(sender, "Subscription request received", e.Identifier.ToString()));

            // In IndexOnlyWhenSearching mode indexing wakes only when the first searching client
            // subscribes, as reported by OneSearchingClient. Later searching clients do not resume
            // it again.
            if (CombinedIndexer.IndexOnlyWhenSearching &&
                e.Type == ClientType.SearchingClient &&
                serverCommunicator.OneSearchingClient)
            {
                OnAnnounce(new Report(sender, "Index only when searching. Wake up."));
                ResumeServer();
            }
        }

        private void ServerCommunicator_Unsubscription(object sender, SubscriptionEventArgs e)
        {
            CheckDisposed();

            OnAnnounce(new Report(sender, "Unsubscription request received", e.Identifier.ToString()));

            // Indexing is put to sleep only once the last searching client has gone. Non-searching
            // clients neither wake nor sleep it.
            if (CombinedIndexer.IndexOnlyWhenSearching &&
                e.Type == ClientType.SearchingClient &&
                !serverCommunicator.HasSearchingClients)
            {
                OnAnnounce(new Report(sender, "Index only when searching. Sleep."));
                PauseServer();
            }
        }

        private void ServerCommunicator_ConfigurationUpdated(object sender, IdentifiedEventArgs e)
        {
            CheckDisposed();

            OnAnnounce(new Report(sender, "Configuration updated request received", e.Identifier.ToString()));
            tuningParameters.Restore();
        }

        private void CombinedIndexer_IndexerBecameAvailable(object sender, EventArgs e)
        {
            CheckDisposed();

            // From here on the local indexerObj is used. The null check in the property is not
            // repeated, so this handler assumes ResetIndexer has just assigned a non-null indexer.
            var indexerObj = Indexer; // Idea is to use as few calls to Indexer as possible, because it can return null;

            indexerObj.Announce += RelayAnnouncement;
            indexerObj.BeginWork += Indexer_BeginWork;
            indexerObj.EndWork += Indexer_EndWork;
            indexerObj.BeginReadingExistingItems += BeginReadingExistingItems;
            indexerObj.EndReadingExistingItems += EndReadingExistingItems;
            indexerObj.FatalErrorOccurred += FatalErrorOccurred;
            indexerObj.ScannerConstructed += ScannerConstructed;
            indexerObj.BuilderConstructed += BuilderConstructed;

            var reactiveProtocolIndexer = indexerObj as ReactiveProtocolIndexer;
            if (reactiveProtocolIndexer != null)
            {
                reactiveProtocolIndexer.WatcherAdded += OnWatcherAdded;
            }

            indexerObj.ExistingItemRead += OnExistingItemRead;
            indexerObj.IndexCommitted += Indexer_IndexCommitted;
            indexerObj.ItemRejected += OnItemRejected;
            indexerObj.ItemSkipped += OnItemSkipped;
            indexerObj.ItemDeleted += OnItemDeleted;
            indexerObj.ItemAdded += OnItemAdded;

            // With CMS indexing on, the communicator is torn down while the CMS indexer runs and
            // rebuilt for the regular indexer. Client hints are therefore only received while a
            // regular indexer is plugged in.
            if (UserSettings.AllowCentralMetadataStoreIndexing)
            {
                if (this.indexer is CMSProtocolIndexer)
                {
                    this.PauseCommunicator();
                }
                else
                {
                    this.ResumeCommunicator();
                }
            }
        }

        private void CombinedIndexer_IndexerBecomingUnavailable(object sender, EventArgs e)
        {
        }

        private void Indexer_BeginWork(object sender, EventArgs e)
        {
            CheckDisposed();

            OnAnnounce(new Report(sender, "Indexer: starting work"));
            StartIndexerTimer();

            // Launch collection of statistics to act on.
            statistics.ReplaceFilingLocations(LocationsManager.IndexedLocations);
            OnChangeOccurred();
        }

        private void Indexer_EndWork(object sender, EventArgs e)
        {
            CheckDisposed();

            OnAnnounce(new Report(sender, "Indexer: ending work"));
            StopIndexerTimer();
            OnChangeOccurred();
        }

        private void BeginReadingExistingItems(object sender, ProcessResultsEventArgs e)
        {
            CheckDisposed();
            statistics.ReadingIndex = true;
            OnChangeOccurred();
        }

        private void FatalErrorOccurred(object sender, EventArgs e)
        {
            string errorevent = "FatalError occurred";
            // This cast throws InvalidCastException if the event data is not an
            // ExceptionEventArgs, in which case the log entry and Stop are both skipped.
            ExceptionEventArgs e1 = (ExceptionEventArgs)e;

            try
            {
                // Writing to the event log can fail. The failure is swallowed so that Stop below
                // still runs; 201 is the event id passed to the log.
                WinEventLog.WriteEvent(errorevent + " Exception : " + e1.Exception?.ToString() + "Stack trace " + e1.Exception.StackTrace, 201);
            }
            catch (Exception)
            {
            }

            OnAnnounce(new Report(this, "Outofmemory error occured. Stopping CombinedIndexer"));
            // The disposed check comes after logging, so a fatal error is logged even after
            // disposal.
            CheckDisposed();
            Stop(); 
        }

        private void EndReadingExistingItems(object sender, ProcessResultsEventArgs e)
        {
            CheckDisposed();
            statistics.ReadingIndex = false;
            // The searcher and reader are closed once existing items have been read, so the index
            // files are not held open during building.
            IndexerDelivery.IndexData.CloseSearcher();
            IndexerDelivery.IndexData.CloseReader();
            OnChangeOccurred();
        }

        private void OnWatcherAdded(object sender, LocationEventArgs e)
        {
            CheckDisposed();
            ((IndexerFilingLocation)e.Item).Watching = true;
            OnChangeOccurred();
        }

        private void OnExistingItemRead(object sender, ScannedLocationEventArgs e)
        {
            CheckDisposed();
            ScannedLocation scannedLocation = e.Item;
            IndexerFilingLocation filingLocation = LocationsManager.GetFilingLocation(scannedLocation.Protocol, scannedLocation.FolderName);
            filingLocation.UpdateMostRecentIndexItemTime(scannedLocation.LastUpdated);
            filingLocation.IncrementIndexedItemCount();
            OnChangeOccurred();
        }

        private void OnItemSkipped(object sender, ScannedLocationEventArgs e)
        {
            CheckDisposed();
            LocationsManager.GetFilingLocation(e.Item.Protocol, e.Item.FolderName).IncrementSkippedItemCount();
            OnChangeOccurred();
        }

        private void OnItemRejected(object sender, ScannedLocationEventArgs e)
        {
            CheckDisposed();
            LocationsManager.GetFilingLocation(e.Item.Protocol, e.Item.FolderName).IncrementRejectedItemCount();
            OnChangeOccurred();
        }

        private void OnItemDeleted(object sender, LocationEventArgs e)
        {
            CheckDisposed();
            LocationsManager.GetFilingLocation(e.Item.Protocol, e.Item.FolderName).IncrementDeletedItemCount();
            OnChangeOccurred();
        }

        private void OnItemAdded(object sender, ScannedLocationEventArgs e)
        {
            CheckDisposed();
            IndexerFilingLocation filingLocation = LocationsManager.GetFilingLocation(e.Item.Protocol, e.Item.FolderName);
            filingLocation.UpdateMostRecentIndexItemTime(e.Item.LastUpdated);
            filingLocation.IncrementCommitPendingItemCount();
            OnChangeOccurred();
        }

        /// <summary>
        /// Add dirty document to Central Metadate Store (<see cref="IndexDocument"/>)
        /// </summary>
        /// <param name="sender">
        /// The object that raised the event.
        /// </param>
        /// <param name="e">
        /// Event data associated with the event.
        /// </param>
        private void QueueBuilder_ItemBuilt(object sender, DocumentEventArgs e)
        {
            try
            {
                // Items produced by the CMS builder are skipped, so the central metadata store is
                // not updated twice for the same item.
                if (sender is CMSBuilder)
                {
                    global::ValvaRo.CentralMetadataStore.SearchUtilities.Logger.Instance.Log("QueueBuilder_ItemBuilt sender is CMSBuilder, skipping", string.Format("{0}:{1}", e.Item.Protocol, e.Item.DocumentLocation.Path), ReportLevelType.Debug);
                    return;
                }

                // SPI-3733: Only process changes on network drives in CMS, and skip
                // $<Sharepoint_User_ID>/My.OneDrive.com folders (as these are specific to user profiles)
                if(!global::ValvaRo.CentralMetadataStore.SearchUtilities.Utils.IsNetworkPath(e.Item.Protocol, e.Item.FolderName))
                {
                    global::ValvaRo.CentralMetadataStore.SearchUtilities.Logger.Instance.Log("QueueBuilder_ItemBuilt is not network drive, skipping", string.Format("{0}:{1}", e.Item.Protocol, e.Item.DocumentLocation.Path), ReportLevelType.Debug);
                    return;
                }
                else if(global::ValvaRo.CentralMetadataStore.SearchUtilities.Utils.IsMyOneDrive(e.Item.Protocol, e.Item.DocumentLocation.Path))
                {
                    global::ValvaRo.CentralMetadataStore.SearchUtilities.Logger.Instance.Log("QueueBuilder_ItemBuilt is -my sharepoint, skipping", string.Format("{0}:{1}", e.Item.Protocol, e.Item.DocumentLocation.Path), ReportLevelType.Debug);
                    return;
                }


                global::ValvaRo.CentralMetadataStore.SearchUtilities.Logger.Instance.Log("QueueBuilder_ItemBuilt about to addorupdate", string.Format("{0}:{1}", e.Item.Protocol, e.Item.DocumentLocation.Path), ReportLevelType.Debug);
                IndexDocument document = global::ValvaRo.CentralMetadataStore.SearchUtilities.Utils.GetIndexDocument(e.Item);
                DocumentsManager documentsManager = new DocumentsManager();
                // Failures are caught and only announced, so one bad item does not stop the
                // builder's event chain.
                documentsManager.AddOrUpdate(string.Empty, new List<IndexDocument> { document });

            }
            catch (Exception ex)
            {
                OnAnnounce(new Report(ReportLevelType.Error, this, ex.Message));
            }
        }
        private void QueueBuilder_ItemBuilt_CentralIndexUpload(object sender, DocumentEventArgs e)
        {
            try
            {
                // Only items with the protocol "PW", in any letter case, are uploaded to the
                // central index.
                if (!string.Equals(e.Item.Protocol, "PW", StringComparison.InvariantCultureIgnoreCase))
                {
                    CentralIndexLogger.Instance.Log("QueueBuilder_ItemBuilt_CentralIndexUpload is not Projectwise item, skipping", string.Format("{0}:{1}", e.Item.Protocol, e.Item.DocumentLocation.Path), ReportLevelType.Debug);
                    return;
                }
                CentralIndexLogger.Instance.Log("QueueBuilder_ItemBuilt_CentralIndexUpload about to addorupdate", string.Format("{0}:{1}", e.Item.Protocol, e.Item.DocumentLocation.Path), ReportLevelType.Debug);
                IndexDocument document = global::ValvaRo.CentralMetadataStore.SearchUtilities.Utils.GetIndexDocument(e.Item);
                CentralIndexDocumentsManager documentsManager = new CentralIndexDocumentsManager();
                documentsManager.AddOrUpdate(new List<IndexDocument> { document });

            }
            catch (Exception ex)
            {
                OnAnnounce(new Report(ReportLevelType.Error, this, ex.Message));
            }
        }
        /// <summary>
        /// The separator matches GenerateRedirectionPairs: "*" for Sharepoint in any letter case,
        /// and a backslash for every other protocol.
        /// </summary>
        private string GetFolderSeparator(string protocol)
        {
            if (protocol.ToLower() == "sharepoint")
                return "*";

            return @"\";
        }

        private void ScannerConstructed(object sender, EventArgs e)
        {
            CheckDisposed();

            var indexer = (Indexer)sender;

            // Handlers are not attached to an indexer that is already finishing. Its scanner
            // events would only update statistics for work that will not complete.
            if (!indexer.Finish)
            {
                indexer.QueueScanner.Error += OnScanningError;
                indexer.QueueScanner.BeginWork += OnScanningBeginWork;
                indexer.QueueScanner.EndWork += OnScanningEndWork;
                indexer.QueueScanner.BeginVetoingLocations += QueueScanner_BeginVetoingLocations;
                indexer.QueueScanner.LocationVetoed += OnScanningLocationVetoed;
                indexer.QueueScanner.EndVetoingLocations += OnScanningEndVetoingLocations;
                indexer.QueueScanner.BeginScanningLocation += OnBeginScanningLocation;
                indexer.QueueScanner.EndScanningLocation += OnEndScanningLocation;
                indexer.QueueScanner.EndScanningItem += OnEndScanningItem;
            }
        }

        private void OnScanningError(object sender, LocationExceptionEventArgs e)
        {
            CheckDisposed();

            var filingLocation = e.Item as IndexerFilingLocation;

            if (filingLocation != null)
            {
                filingLocation.ScanFailure = true;
                OnChangeOccurred();
            }
        }

        private void OnScanningBeginWork(object sender, EventArgs e)
        {
            CheckDisposed();

            statistics.ResetScanningStartTime();
            // Inactive locations are marked as completed when scanning begins, so they do not show
            // as still in progress in the statistics.
            IndexerFilingLocationManager.EnsureLocationScanningCompleted(this.Indexer.QueueScanner.InactiveLocations);
            OnChangeOccurred();
        }

        private void OnScanningEndWork(object sender, EventArgs e)
        {
            CheckDisposed();

            // Obtain a local list of all interesting locations in the system.
            IEnumerable<Location> interestingLocations = Indexer.QueueScanner.ActiveLocations;

            // Establish which locations have caught up and set a hold start time.
            IndexerFilingLocationManager.RunLocationHoldStartAdjustments(interestingLocations);

            // Reset all location counters.
            IndexerFilingLocationManager.ResetLocationCounters(interestingLocations);

            // Ensure any locations scanned to the end of their cycle have a completed time; this time is used for statistics only.
            IndexerFilingLocationManager.EnsureLocationScanningCompleted(this.Indexer.QueueScanner.Locations);
            OnChangeOccurred();
        }

        private void QueueScanner_BeginVetoingLocations(object sender, EventArgs e)
        {
            CheckDisposed();

            // Ensure that no locations are flagged as scanned at all.
            IndexerFilingLocationManager.ResetInterestPoints(IndexerDelivery.LocationsManager.AllLocations);
            OnChangeOccurred();
        }

        private void OnScanningLocationVetoed(object sender, LocationEventArgs e)
        {
            CheckDisposed();

            IndexerFilingLocation filingLocation = (IndexerFilingLocation)e.Item;
            OnAnnounce(new Report(ReportLevelType.Trace, sender, "Scanning location vetoed", filingLocation.ToString()));
            filingLocation.Scanning = false;
            OnChangeOccurred();
        }

        private void OnScanningEndVetoingLocations(object sender, EventArgs e)
        {
            CheckDisposed();

            // Establish which locations have caught up.
            IndexerFilingLocationManager.ResetLocationCounters(this.Indexer.QueueScanner.Locations);
            OnChangeOccurred();
        }

        private void OnBeginScanningLocation(object sender, LocationEventArgs e)
        {
            CheckDisposed();

            IndexerFilingLocation filingLocation = (IndexerFilingLocation)e.Item;
            OnAnnounce(new Report(sender, "Scanning location", filingLocation.ToString()));
            filingLocation.Scanning = true;
            statistics.CurrentScanningLocation = e.Item;
            OnChangeOccurred();
        }

        private void OnEndScanningLocation(object sender, LocationEventArgs e)
        {
            CheckDisposed();

            IndexerFilingLocation filingLocation = (IndexerFilingLocation)e.Item;

            // The last scanned time is recorded only when the scanner was not stopped part-way, so
            // an interrupted scan does not count as a completed pass.
            if (!((ProtocolScanner)sender).Finish)
            {
                filingLocation.LastScannedTime = DateTime.UtcNow;
            }

            filingLocation.Scanning = false;
            statistics.CurrentScanningLocation = null;
            OnChangeOccurred();
        }

        private void OnEndScanningItem(object sender, ScannedLocationEventArgs e)
        {
            CheckDisposed();
            LocationsManager.GetFilingLocation(e.Item.Protocol, e.Item.FolderName).IncrementScannedItemCount();
            OnChangeOccurred();
        }

        private void BuilderConstructed(object sender, EventArgs e)
        {
            CheckDisposed();

            var indexer = (Indexer)sender;

            if (!indexer.Finish)
            {
                // Handlers are attached only while the indexer is not finishing, as with
                // ScannerConstructed. The central upload handlers depend on user settings read
                // once, at builder construction.
                indexer.QueueBuilder.BeginWork += OnBeginBuildingMetadata;
                indexer.QueueBuilder.WorkItemQueued += OnBuilderWorkItemQueued;
                indexer.QueueBuilder.WorkItemDequeued += OnBuilderWorkItemDequeued;
                indexer.QueueBuilder.WorkItemDiscarded += OnBuilderWorkItemDiscarded;
                indexer.QueueBuilder.Error += OnBuildingMetadataError;
                indexer.QueueBuilder.BeginWorkItem += OnBeginBuildingMetadataItem;
                indexer.QueueBuilder.EndWorkItem += OnEndBuildingMetadataItem;

                if (UserSettings.AllowCentralMetadataStoreIndexing)
                {
                    indexer.QueueBuilder.ItemBuilt += QueueBuilder_ItemBuilt;
                }

                if(UserSettings.CentralIndexUploadEnabled)
                {
                    indexer.QueueBuilder.ItemBuilt += QueueBuilder_ItemBuilt_CentralIndexUpload;
                }
            }
        }

        private void OnBeginBuildingMetadata(object sender, EventArgs e)
        {
            CheckDisposed();
            statistics.ResetBuildingStartTime();
            OnChangeOccurred();
        }

        private void OnBuilderWorkItemQueued(object sender, ItemEventArgs<ScannedLocation> e)
        {
            CheckDisposed();
            LocationsManager.GetFilingLocation(e.Item.Protocol, e.Item.FolderName).IncrementBuilderQueueCount();
            OnChangeOccurred();
        }

        private void OnBuilderWorkItemDequeued(object sender, ItemEventArgs<ScannedLocation> e)
        {
            CheckDisposed();
            LocationsManager.GetFilingLocation(e.Item.Protocol, e.Item.FolderName).DecrementBuilderQueueCount();
            OnChangeOccurred();
        }

        private void OnBuilderWorkItemDiscarded(object sender, ItemEventArgs<ScannedLocation> e)
        {
            CheckDisposed();
            IndexerFilingLocation filingLocation = LocationsManager.GetFilingLocation(e.Item.Protocol, e.Item.FolderName);
            // A discarded item also leaves the builder queue, so the queue count is decremented
            // just as for a dequeue, and the discard is counted separately.
            filingLocation.DecrementBuilderQueueCount();
            filingLocation.IncrementDiscardedItemCount();
            OnChangeOccurred();
        }

        private void OnBuildingMetadataError(object sender, ItemExceptionEventArgs<ScannedLocation> e)
        {
            CheckDisposed();
            LocationsManager.GetFilingLocation(e.Item.Protocol, e.Item.FolderName).IncrementBuildingErrorCount();
            OnChangeOccurred();
        }

        private void OnBeginBuildingMetadataItem(object sender, ItemEventArgs<ScannedLocation> e)
        {
            CheckDisposed();
            LocationsManager.GetFilingLocation(e.Item.Protocol, e.Item.FolderName).StartBuildItemTimer();
            OnChangeOccurred();
        }

        private void OnEndBuildingMetadataItem(object sender, ItemEventArgs<ScannedLocation> e)
        {
            CheckDisposed();
            IndexerFilingLocation filingLocation = LocationsManager.GetFilingLocation(e.Item.Protocol, e.Item.FolderName);
            filingLocation.IncrementBuiltItemCount();
            filingLocation.LastBuilt = e.Item;
            filingLocation.StopBuildItemTimer();
            OnChangeOccurred();
        }

        private void AddAwaitingClient(int identifier)
        {
            CheckDisposed();

            OnAnnounce(new Report(this, PrivacyLevelType.Private, @"Adding awaiting client", identifier.ToString(CultureInfo.InvariantCulture)));

            lock (clientsAwaiting)
            {
                clientsAwaiting.Add(identifier);
            }
        }

        private void NotifyAwaitingClients()
        {
            CheckDisposed();

            OnAnnounce(new Report(this, "Notifying clients of task completion"));

            // Notifications are sent while the set is locked, so identifiers added in the meantime
            // wait for the next commit. The set is cleared in finally, so a failed notification is
            // not retried; the HashSet also collapses repeated requests from one client into a
            // single notice.
            lock (clientsAwaiting)
            {
                try
                {
                    // Notify all awaiting clients of progress
                    foreach (int identifier in clientsAwaiting)
                    {
                        ExecuteCommunicatorLocked(() => serverCommunicator.NotifyTaskCompleted(identifier));
                    }
                }
                finally
                {
                    clientsAwaiting.Clear();
                }
            }
        }

        private void IndexerDelivery_BeginMajorLocationsUpdate(object sender, EventArgs e)
        {
            CheckDisposed();
            // The flag remembers whether this update did the pausing. TryPause does not wait, so
            // an update that starts while indexing is already paused leaves the indexer paused
            // afterwards.
            locationsResumption = TryPause();
        }

        private void IndexerDelivery_FinishMajorLocationsUpdate(object sender, EventArgs e)
        {
            CheckDisposed();
            // The locations-available event is re-evaluated before resuming, so that an update
            // leaving zero locations holds indexer creation.
            ResetLocationsAvailableEvent();

            if (locationsResumption)
            {
                // Setting the pending flag stops IndexedLocationsCountChanged from raising
                // OnIndexedLocationsChanged and halting the indexer again. The flag is cleared
                // when the next refresh starts.
                locationsUpdatePending = true;
                Resume();
            }

            NotifyLocationsUpdated();
        }

        /// <summary>
        /// Starts changing priority. This can be called by a remote locations manager.
        /// </summary>
        /// <param name="sender">
        /// Parameter not used.
        /// </param>
        /// <param name="e">
        /// Parameter not used.
        /// </param>
        private void IndexerDelivery_BeginMinorLocationsUpdate(object sender, EventArgs e)
        {
            CheckDisposed();
            OnAnnounce(new Report(sender, "Location interest levels changing"));

            if (Indexer != null)
            {
                // Hold must be paired with Release in FinishMinorLocationsUpdate. If the indexer
                // is replaced between the two calls, the hold is never released on the old
                // builder.
                Indexer.QueueBuilder.Hold();
            }
        }

        /// <summary>
        /// Finished changing priority - recalculate the priorities and then reorder the queue. This can be called by a remote locations manager.
        /// </summary>
        /// <param name="sender">
        /// Parameter not used.
        /// </param>
        /// <param name="e">
        /// Parameter not used.
        /// </param>
        private void IndexerDelivery_FinishMinorLocationsUpdate(object sender, EventArgs e)
        {
            CheckDisposed();
            OnAnnounce(new Report(sender, "Location interest levels changed, reordering queue"));

            if (Indexer != null)
            {
                try
                {
                    // Release is in finally so that a failed Reorder does not leave the builder
                    // held.
                    Indexer.QueueBuilder.Reorder();
                }
                finally
                {
                    Indexer.QueueBuilder.Release();
                }
            }
        }

        /// <summary>
        /// Recreates the indexer if the used locations flag is changed to cause the same effect as a gross locations change.
        /// </summary>
        /// <param name="sender">
        /// Parameter not used.
        /// </param>
        /// <param name="e">
        /// Parameter not used.
        /// </param>
        private void IndexerDelivery_UsedLocationsOnlyChanged(object sender, EventArgs e)
        {
            CheckDisposed();
            OnAnnounce(new Report(sender, "The used locations only flag has changed."));
            OnIndexedLocationsChanged();
        }

        /// <summary>
        /// Called when a locations manager is starting to refresh locations.
        /// </summary>
        /// <param name="sender">
        /// The object that raised the event.
        /// </param>
        /// <param name="e">
        /// Event data associated with the event.
        /// </param>
        private void LocationsManager_RefreshStarting(object sender, EventArgs e)
        {
            CheckDisposed();
            locationsUpdatePending = false;
        }

        /// <summary>
        /// Called when the number of indexed locations has changed.
        /// </summary>
        /// <param name="sender">
        /// The object that raised the event.
        /// </param>
        /// <param name="e">
        /// Event data associated with the event.
        /// </param>
        private void LocationsManager_IndexedLocationsCountChanged(object sender, EventArgs e)
        {
            CheckDisposed();
            OnAnnounce(new Report(sender, "The count of indexed locations has changed."));

            if (!locationsUpdatePending)
            {
                OnIndexedLocationsChanged();
            }
        }

        /// <summary>
        /// Requests that the server communicator notifies clients of locations changes, if one exists currently.
        /// </summary>
        private void NotifyLocationsUpdated()
        {
            CheckDisposed();
            ExecuteCommunicatorLocked(() => serverCommunicator.NotifyLocationsUpdated());
        }

        /// <summary>
        /// Resets the locations available event depending on whether the location manager has any locations actually available.
        /// </summary>
        private void ResetLocationsAvailableEvent()
        {
            CheckDisposed();

            // Zero indexed locations resets the event, which blocks ObtainIndexer in
            // WaitForLocationsAvailable. Any count above zero releases it.
            if (LocationsManager.IndexedLocations.Count == 0)
            {
                OnAnnounce(new Report(this, "No locations available, holding indexer creation"));
                locationsAvailable.Reset();
            }
            else
            {
                OnAnnounce(new Report(this, "Locations are available, releasing indexer creation"));
                locationsAvailable.Set();
            }
        }

        /// <summary>
        /// Called when the index is re-created.
        /// </summary>
        /// <param name="sender">
        /// The object that raised the event.
        /// </param>
        /// <param name="e">
        /// Event data associated with the event.
        /// </param>
        private void IndexData_ReaderCreated(object sender, EventArgs e)
        {
            CheckDisposed();

            // Retrieve the index last updated time.
            RetrieveIndexLastUpdated();
        }

        /// <summary>
        /// Recalculates the index size in the statistics.
        /// </summary>
        private void RecalculateIndexSize()
        {
            CheckDisposed();

            statistics.IndexSize = indexerDelivery.IndexMaintenance.CalculateIndexSize();
        }

        /// <summary>
        /// Retrieves the most recent index updated time.
        /// </summary>
        private void RetrieveIndexLastUpdated()
        {
            CheckDisposed();

            statistics.IndexLastUpdated = indexerDelivery.IndexMaintenance.RetrieveIndexLastUpdatedTime();
        }

        /// <summary>
        /// Relays an announcement from a lower-level class.
        /// </summary>
        /// <param name="sender">
        /// The originator of the eport.
        /// </param>
        /// <param name="e">
        /// Event data associated with the report.
        /// </param>
        private void RelayAnnouncement(object sender, ReportEventArgs e)
        {
            CheckDisposed();
            OnAnnounce(sender, e);
        }

        /// <summary>
        /// Tidy the index and remove the pellenex directory.
        /// </summary>
        private void TidyIndexDirectories()
        {
            CheckDisposed();

            if (IndexerDelivery.IndexMaintenance.TidyIndexDirectory())
            {
                // Obtain the path to the Pellenex index directory.
                string indexDirectory = ((IndexLocation)IndexerDelivery.IndexData.Location).BuildLocalProductDirectory("Pellenex") + @"Index\";

                // Only bother removing if it exists.
                if (Directory.Exists(indexDirectory))
                {
                    OnAnnounce(new Report(this, "Pellenex index directory will be removed"));
                    Directory.Delete(indexDirectory, true);
                }
            }
        }

        private void RestartCorruptIndex()
        {
            CheckDisposed();
            OnAnnounce(new Report(this, "Index is corrupt and will be recreated"));

            // Clear indexer before taking index locks.
            ClearIndexer();

            IndexerDelivery.IndexData.CloseSearcher();
            IndexerDelivery.IndexData.CloseReader();

            var index = IndexerDelivery.IndexData;
            var processor = new IndexProcessor(index);
            var originalDirectory = index.Location.IndexDirectory;
            var backupDirectory = index.Location.BackupDirectory;

            var successful = false;

            try
            {
                OnAnnounce(new Report(this, "About to replace original with back up directory"));
                // Move back up index to original index directory
                processor.ReplaceDirectory(originalDirectory, backupDirectory, false);

                try
                {
                    try
                    {
                        // Remove the original pellenex index directory after restoring the backup index.
                        IndexerDelivery.IndexMaintenance.RemoveIndexDirectory();
                        OnAnnounce(new Report(this, "Removed the original index directory"));

                        try
                        {
                            //SPI-3872 
                            processor.Import(backupDirectory);

                            indexerDelivery.IndexMaintenance.RemoveBackupDirectory();

                            OnAnnounce(new Report(this, "Removed the backup index directory"));
                            successful = true;
                        }
                        catch
                        {
                            // Try to reset the original pellenex index directory to a clean state
                            IndexerDelivery.IndexMaintenance.RemoveIndexDirectory();
                            throw;
                        }
                    }
                    catch (Exception expall)
                    {
                        OnAnnounce(new Report(this, "Exception occured while removing index directory", expall.Message + " stack trace " + expall.StackTrace + (expall.InnerException != null ? expall.InnerException.Message : String.Empty)));
                    }
                }
                finally
                {
                    // If we didn't manage to restore the backup
                    // index, it would be best to try to remove it
                    // since we obviously don't want it.
                    if (!successful)
                    {
                        OnAnnounce(new Report(this, "Restoration of index failed"));
                    }

                    // The backup directory is removed whether or not restoration succeeded. A
                    // failed restore therefore leaves no backup for a later attempt.
                    IndexerDelivery.IndexMaintenance.RemoveBackupDirectory();
                }
            }
            catch (Exception ex)
            {
                // Any failure is only announced. Work carries on with the next indexer from
                // ObtainIndexer.
                OnAnnounce(new Report(this, PrivacyLevelType.Private, @"Unable to restore corrupt index", ex.Message));
            }
        }

        /// <summary>
        /// Waits on locationsAvailable ManualResetEvent until event is set or until the Finish event is set.
        /// </summary>
        private void WaitForLocationsAvailable()
        {
            CheckDisposed();
            WaitForEvent(locationsAvailable, @"Locations are available");
        }

        /// <summary>
        /// Waits on resumed ManualResetEvent until event is set or until the Finish event is set.
        /// </summary>
        private void WaitForResumed()
        {
            CheckDisposed();
            WaitForEvent(resumed, @"Indexer is resumed");
        }

        /// <summary>
        /// Waits on supplied ManualResetEvent until event is set or until the Finish event is set.
        /// </summary>
        private void WaitForEvent(WaitHandle handle, string description)
        {
            CheckDisposed();

            OnAnnounce(new Report(this, PrivacyLevelType.Private, @"Waiting for event", description));

            bool finish = Finish;
            bool set = false;

            do
            {
                // The 500 ms timeout makes the loop poll Finish, so a stop is noticed within about
                // half a second even if the handle is never set.
                set = handle.WaitOne(500);

                if (set)
                {
                    OnAnnounce(new Report(this, PrivacyLevelType.Private, @"Event set", description));
                }

                // Finish is read again after each wait, so the loop ends on either condition and
                // returns without saying which one ended it.
                finish = Finish;

                if (finish)
                {
                    OnAnnounce(new Report(this, "Finish request received"));
                }
            }
            while (!set && !finish);
        }

        /// <summary>
        /// Clears the current indexer, if one exists.
        /// </summary>
        private void ClearIndexer()
        {
            CheckDisposed();

            ExecuteIndexerLocked(
                () =>
                    {
                        OnAnnounce(new Report(this, "Clearing indexer"));
                        OnIndexerBecomingUnavailable();
                        DisposeIndexer();
                    });
        }

        private void ExecuteIndexerLocked(Action action)
        {
            CheckDisposed();

            lock (indexerLock)
            {
                // The action runs only when an indexer exists, so callers may use Indexer inside
                // it without a null check. The lock also keeps ResetIndexer and DisposeIndexer
                // from swapping the indexer mid-action.
                if (Indexer != null)
                {
                    action.Invoke();
                }
            }
        }

        private void ExecuteCommunicatorLocked(Action action)
        {
            CheckDisposed();

            // Lock for communicator availability.
            lock (serverCommunicatorAvailableLock)
            {
                // Communicator actions are silently dropped while the flag is false. Notifications
                // raised during that window are never sent.
                if (serverCommunicatorAvailable)
                {
                    action.Invoke();
                }
            }
        }

        /// <summary>
        /// Disposes of the current indexer, if present.
        /// </summary>
        private void DisposeIndexer()
        {
            CheckDisposed();

            lock (indexerLock)
            {
                // The field is used rather than the property, and it is set to null so
                // ExecuteIndexerLocked skips later actions.
                if (indexer != null)
                {
                    OnAnnounce(new Report(this, "Disposing indexer"));
                    indexer.Dispose();
                    indexer = null;
                }
            }
        }

        private void DisposeCommunicator()
        {
            CheckDisposed();

            // The communicator is announced as unavailable before it is disposed, so no locked
            // action runs against a disposed instance.
            if (serverCommunicator != null)
            {
                OnAnnounce(new Report(this, "Disposing communicator"));
                OnCommunicatorBecomingUnavailable();
                serverCommunicator.Dispose();
                serverCommunicator = null;
            }
        }

        /// <summary>
        /// Nearly every member calls this first. That is why Dispose(bool) sets disposed only after
        /// its helper calls, which call it too.
        /// </summary>
        private void CheckDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
        }
    }
}
