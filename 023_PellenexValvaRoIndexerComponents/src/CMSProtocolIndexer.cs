using System;
using System.Collections.Generic;
using Cyredor.Search;
using ValvaRo.CentralMetadataStore.Models;
using ValvaRo.Search;
using Pellenex.Diagnostics;
using Pellenex.ValvaRo.Locations;
using System.Timers;

namespace Pellenex.ValvaRo.Indexer.Components
{
    /// <summary>
    /// Indexes documents from the central metadata store, using one builder for every
    /// document-system type and committing the index periodically while a build runs.
    /// </summary>
    public class CMSProtocolIndexer : Cyredor.Search.Indexer
    {
        /// <summary>
        /// The central metadata store scanner.
        /// </summary>
        private CMSProtocolScanner centralMetadataStoreScanner;

        /// <summary>
        /// The central metadatastore builder.
        /// </summary>
        private CMSProtocolBuilder centralMetadataStoreBuilder;

        /// <summary>
        /// The locations manager.
        /// </summary>
        private readonly IndexerFilingLocationManager locationsManager;

        /// <summary>
        /// The indexer tuning parameters.
        /// </summary>
        private readonly IndexerTuning tuningParameters;

        /// <summary>
        /// The disposed flag.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Timer used to perform periodic commits to the index.
        /// </summary>
        private readonly Timer commitTimer = new Timer();

        /// <summary>
        /// Initializes a new instance of the <see cref="CMSProtocolIndexer" /> class.
        /// </summary>
        /// <param name="indexData">The index data.</param>
        /// <param name="locationsManager">The locations manager.</param>
        /// <param name="filingLocations">The filing locations.</param>
        /// <param name="tuningParameters">The tuning parameters.</param>
        /// <exception cref="ArgumentNullException">
        /// Thrown if a:
        /// locationsManager is null.
        /// tuningParameters is null.
        /// </exception>
        public CMSProtocolIndexer(Cyredor.Search.Index indexData, IndexerFilingLocationManager locationsManager, IEnumerable<FilingLocation> filingLocations, IndexerTuning tuningParameters) : base(indexData, filingLocations)
        {
            if (locationsManager == null)
            {
                throw new ArgumentNullException(nameof(locationsManager));
            }

            if (tuningParameters == null)
            {
                throw new ArgumentNullException(nameof(tuningParameters));
            }

            this.locationsManager = locationsManager;
            this.tuningParameters = tuningParameters;

            // Subscribed once for the object's lifetime. Start and stop only toggle the timer, so
            // no handler is ever added twice.
            this.commitTimer.Elapsed += this.CommitTimer_Elapsed;
        }

        /// <summary>
        /// Occurs when a watcher has been added.
        /// </summary>
        public event EventHandler<LocationEventArgs> WatcherAdded;

        protected override void OnEndWork()
        {
            base.OnEndWork();
        }

        public void WriteDiagnosticMessage(string message)
        {
            this.OnAnnounce(new Report(this, message));
        }

        /// <summary>
        /// Attach scanner delegates.
        /// </summary>
        protected override void AttachScannerDelegates()
        {
            this.CheckDisposed();
            base.AttachScannerDelegates();

            if (!this.Finish)
            {
                this.WriteDiagnosticMessage("Inside attach scanner delegate");
                // A new CMSProtocolScanner is created and added on every call, and the field keeps
                // only the latest one for disposal.
                this.AttachCentralMetadataStoreScanner();
            }
        }

        private void AttachCentralMetadataStoreScanner()
        {
            this.centralMetadataStoreScanner = new CMSProtocolScanner(this.locationsManager);
            this.QueueScanner.Add(this.centralMetadataStoreScanner);

        }

        private void AttachCentralMetadataStoreBuilder()
        {
            this.centralMetadataStoreBuilder = new CMSProtocolBuilder(this.IndexData, this.locationsManager);
            // The same builder instance is registered under each type key. Adding a key that
            // already exists may throw, depending on QueueBuilder.
            this.QueueBuilder.Add("Sharepoint", this.centralMetadataStoreBuilder);
            this.QueueBuilder.Add("Viewpoint", this.centralMetadataStoreBuilder);
            this.QueueBuilder.Add("Pw", this.centralMetadataStoreBuilder);
            this.QueueBuilder.Add("Synergy", this.centralMetadataStoreBuilder);
            this.QueueBuilder.Add("Quatator", this.centralMetadataStoreBuilder);
            this.QueueBuilder.Add("Procore", this.centralMetadataStoreBuilder);
            this.QueueBuilder.Add("Huddle", this.centralMetadataStoreBuilder);
            this.QueueBuilder.Add("Json", this.centralMetadataStoreBuilder);
        }

        private void ScannerAnnounce(object sender , EventArgs e)
        {
            this.WriteDiagnosticMessage("Announce event called" + e.ToString());
        }

        private void EndScanningFolder_Event(object sender, EventArgs e)
        {
            this.WriteDiagnosticMessage("End scanning folder event called" + e.ToString());
        }

        /// <summary>
        /// Attach builder delegates.
        /// </summary>
        protected override void AttachBuilderDelegates()
        {
            this.CheckDisposed();
            base.AttachBuilderDelegates();

            if (!this.Finish)
            {
                // The commit timer is tied to the builder's work phase, so periodic commits happen
                // only while a build is in progress.
                this.QueueBuilder.BeginWork += this.CMSIndexer_OnBeginBuildingMetadata;
                this.QueueBuilder.EndWork += this.CMSIndexer_OnEndBuildingMetadata;
                this.QueueBuilder.EndWorkItem += this.CMSIndexer_OnEndBuildingItem;
                this.AttachCentralMetadataStoreBuilder();
            }
        }

        /// <summary>
        /// Constructs the queue scanner.
        /// </summary>
        protected override void ConstructQueueScanner()
        {
            this.WriteDiagnosticMessage("Inside ConstructQueueScanner");
            this.CheckDisposed();
            if (!this.Finish)
            {
                this.QueueScanner = new CMSScanner(this.locationsManager, this.tuningParameters);
            }
        }

        protected override void ConstructQueueBuilder()
        {
            this.WriteDiagnosticMessage("Inside ConstructQueueBuilder");
            this.CheckDisposed();
            if (!this.Finish)
            {
                this.QueueBuilder = new CMSBuilder(this.locationsManager, this.tuningParameters);
            }
        }
        /// <summary>
        /// Disposes of the content based indexer by cleaning up any resources being used.
        /// </summary>
        /// <param name="disposing">If true, disposes any disposable objects.
        /// If false, does not dispose disposable objects.</param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && !this.disposed)
                {
                    // Halt comes before the timer is disposed, so no commit fires during shutdown.
                    // The base Dispose always runs, even if this part throws.
                    this.Halt();
                    if (this.commitTimer != null)
                    {
                        this.commitTimer.Dispose();
                    }

                    if (this.centralMetadataStoreScanner != null)
                    {
                        this.centralMetadataStoreScanner.Dispose();
                        this.centralMetadataStoreScanner = null;
                    }

                    this.disposed = true;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Checks to make sure the object hasn't been disposed.
        /// </summary>
        /// <exception cref="ObjectDisposedException">Thrown if the object has already been disposed.</exception>
        private void CheckDisposed()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }
        }

        /// <summary>
        /// Relays the watcher added event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="LocationEventArgs"/> instance containing the event data.</param>
        private void RelayWatcherAdded(object sender, LocationEventArgs e)
        {
            this.CheckDisposed();

            var handler = this.WatcherAdded;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        /// <summary>
        /// Starts the commit timer at the start of each build
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void CMSIndexer_OnBeginBuildingMetadata(object sender, EventArgs e)
        {
            this.CheckDisposed();
            this.StartCommitTimer();
        }

        /// <summary>
        /// Stops the commit timer at the end of each build
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void CMSIndexer_OnEndBuildingMetadata(object sender, EventArgs e)
        {
            this.CheckDisposed();
            this.StopCommitTimer();
        }

        /// <summary>
        /// Event handler at after the builder has build  an archive file for the <see cref="ScannedLocation" />.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ItemEventArgs{ScannedLocation}" /> instance containing the event data.</param>
        private void CMSIndexer_OnEndBuildingItem(object sender, ItemEventArgs<ScannedLocation> e)
        {
            this.CheckDisposed();
        }

        /// <summary>
        /// Helper to stop the commit timer
        /// </summary>
        private void StopCommitTimer()
        {
            this.CheckDisposed();
            this.commitTimer.Stop();
        }

        /// <summary>
        /// Helper method to start the commit timer.
        /// </summary>
        private void StartCommitTimer()
        {
            this.CheckDisposed();
            // The interval is reread on each build start, so tuning changes apply to the next
            // build.
            this.commitTimer.Interval = this.tuningParameters.PeriodicCommitInterval.TotalMilliseconds;
            this.commitTimer.Start();
        }

        /// <summary>
        /// Commits the timer elapsed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ElapsedEventArgs"/> instance containing the event data.</param>
        private void CommitTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            this.CheckDisposed();
            // This runs on a timer thread, concurrently with the builder. If the object is
            // disposed, CheckDisposed throws here instead of committing.
            this.Commit();
        }
    }
}
