/*
 * Extends the base protocol indexer so that its scanner and builder queues are priority queues
 * built from the locations manager and tuning parameters. These queues hold a file scanner plus
 * one scanner and one builder for each remote protocol that user settings enable. The constructor
 * only validates and stores its dependencies and hooks up the commit timer. The overrides of the
 * base class's construct and attach hooks create the queues and register the protocol handlers,
 * and each does nothing once Finish is set. While the builder queue is working, a timer commits
 * the index periodically. After each built item, that item's filing location is squashed once its
 * builder queue is empty, and watcher additions from the file scanner are relayed to subscribers.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Security;
using System.Threading;
using System.Timers;
using Cyredor.Search;
using Cyredor.Search.Mm;
using Common.Registry;
using ValvaRo.ProjectWise.SearchUtilities;
using ValvaRo.Procore;
using ValvaRo.Synergy;
using ValvaRo.Search;
using ValvaRo.SharePoint.SearchUtilities;
using ValvaRo.Viewpoint.SearchUtilities;
using Pellenex.Diagnostics;
using ValvaRo.Huddle;
using Pellenex.ValvaRo.Locations;

namespace Pellenex.ValvaRo.Indexer.Components
{
    /// <summary>
    /// Tuned index builder.
    /// </summary>
    public class ReactiveProtocolIndexer : ProtocolIndexer
    {
        #region Fields

        /// <summary>
        /// Its Elapsed handler commits the index. The timer runs only between the builder queue's
        /// BeginWork and EndWork events, and its interval is reloaded from the tuning parameters
        /// each time it starts.
        /// </summary>
        private readonly System.Timers.Timer commitTimer = new System.Timers.Timer();
        private readonly IndexerFilingLocationManager locationsManager;
        private readonly IndexerTuning tuningParameters;

        /// <summary>
        /// Each of these stays null until its Attach method runs. SharePoint and ProjectWise get
        /// either their legacy or their Ex scanner, depending on user settings, never both in one
        /// attach pass.
        /// </summary>
        private ReactiveFileProtocolScanner fileScanner;
        private SharePointProtocolScanner sharePointScanner;
        private SharePointProtocolScannerEx sharePointScannerEx;
        private global::ValvaRo.SharePoint.SearchUtilities.SharePointProtocolBuilder sharePointBuilder;
        private ViewpointProtocolScanner viewPointScanner;
        private ViewpointProtocolBuilder viewPointBuilder;
        private ProjectWiseProtocolScanner projectWiseScanner;
        private global::ValvaRo.ProjectWise.SearchUtilities.ProjectWiseProtocolBuilder projectWiseBuilder;
        private ProjectWiseProtocolScannerEx projectWiseScannerEx;
        private ProjectWiseProtocolBuilderEx projectWiseBuilderEx;
        private SynergyProtocolScanner synergyProtocolScanner;
        private SynergyProtocolBuilder synergyProtocolBuilder;
        private QuatatorProtocolScanner quatatorProtocolScanner;
        private QuatatorProtocolBuilder quatatorProtocolBuilder;
        private ProcoreProtocolBuilder procoreProtocolBuilder;
        private ProcoreProtocolScanner procoreProtocolScanner; 
        private HuddleProtocolBuilder huddleProtocolBuilder;
        private HuddleProtocolScanner huddleProtocolScanner;
        private JsonLocationProtocolScanner jsonProtocolScanner;
        private JsonLocationProtocolBuilder jsonProtocolBuilder;

        /// <summary>
        /// Static, so last-scanned times are shared by every indexer instance in the process. It is
        /// created in the constructor only if it is still null and SharePoint indexing is enabled
        /// at that moment. The legacy SharePoint scanner receives this same dictionary instance
        /// each time it is attached.
        /// </summary>
        private static Dictionary<string, DateTime> _sharePointLastScannedTime;

        /// <summary>
        /// Set only by Dispose(true). CheckDisposed tests it in the overrides and event handlers,
        /// which then throw ObjectDisposedException.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReactiveProtocolIndexer" /> class.
        /// </summary>
        /// <param name="indexData">The index data structure.</param>
        /// <param name="locationsManager">The filing locations manager.</param>
        /// <param name="filingLocations">The initial filing locations.</param>
        /// <param name="tuningParameters">The indexer tuning parameters.</param>
        public ReactiveProtocolIndexer(
            Index indexData,
            IndexerFilingLocationManager locationsManager,
            IEnumerable<FilingLocation> filingLocations,
            IndexerTuning tuningParameters)
            : base(indexData, filingLocations)
        {
            // These checks run after the base constructor has already been called with indexData
            // and filingLocations.
            if (locationsManager == null)
            {
                throw new ArgumentNullException("locationsManager");
            }

            if (tuningParameters == null)
            {
                throw new ArgumentNullException("tuningParameters");
            }

            this.locationsManager = locationsManager;
            this.tuningParameters = tuningParameters;

            // Subscribed once here but not started. StartCommitTimer starts it when the builder
            // queue begins work.
            this.commitTimer.Elapsed += this.CommitTimer_Elapsed;

            // Reading this property also announces a diagnostic report. Because the dictionary is
            // created only when missing, a later instance reuses the scan times recorded by an
            // earlier one.
            if (this.SharePointIndexerEnabled)
            {
                if (_sharePointLastScannedTime == null)
                {
                    _sharePointLastScannedTime = new Dictionary<string, DateTime>();
                }
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Occurs when the file scanner adds a watcher.
        /// </summary>
        public event EventHandler<LocationEventArgs> WatcherAdded;

        #endregion

        /// <summary>
        /// Announces, then blocks in Wait. The finally makes sure base.OnEndWork still runs if Wait
        /// throws.
        /// </summary>
        protected override void OnEndWork()
        {
            try
            {
                this.OnAnnounce(new Report(this, "Waiting for final indexer stop request"));
                this.Wait();
            }
            finally
            {
                base.OnEndWork();
            }
        }

        /// <summary>
        /// Each of these enabled properties rereads its user setting on every access and announces
        /// the result, so every check in the attach methods produces one diagnostic report. Scanner
        /// attachment and builder attachment each read the setting separately, at the moment they
        /// run.
        /// </summary>
        public bool SharePointIndexerEnabled
        {
            get
            {
                var result = UserSettings.AllowSharePointIndexing;
                WriteDiagnosticMessage("SharePointIndexing is " + (result ? "Enabled" : "NOT Enabled"));
                return result;
            }
        }

        public bool ViewPointIndexerEnabled
        {
            get
            {
                var result = UserSettings.AllowViewPointIndexing;
                WriteDiagnosticMessage("ViewPointIndexing is " + (result ? "Enabled" : "NOT Enabled"));
                return result;
            }
        }

        public bool ProjectWiseIndexerEnabled
        {
            get
            {
                var result = UserSettings.AllowProjectWiseIndexing;
                WriteDiagnosticMessage("ProjectWiseIndexing is " + (result ? "Enabled" : "NOT Enabled"));
                return result;
            }
        }
        public bool SynergyIndexerEnabled
        {
            get
            {
                var result = UserSettings.AllowSynergyIndexing;
                WriteDiagnosticMessage("SynergyIndexing is " + (result ? "Enabled" : "NOT Enabled"));
                return result;
            }
        }

        public bool QuatatorIndexerEnabled
        {
            get
            {
                var result = UserSettings.AllowQuatatorIndexing;
                WriteDiagnosticMessage("QuatatorIndexing is " + (result ? "Enabled" : "NOT Enabled"));
                return result;
            }
        }

        public bool ProcoreIndexerEnabled
        {
            get
            {
                var result = UserSettings.AllowProcoreIndexing;
                WriteDiagnosticMessage("ProcoreIndexing is " + (result ? "Enabled" : "NOT Enabled"));
                return result;
            }
        }

        public bool JsonLocationsIndexerEnabled
        {
            get
            {
                var result = UserSettings.AllowJsonLocationsIndexing;
                WriteDiagnosticMessage("JsonLocationsIndexing is " + (result ? "Enabled" : "NOT Enabled"));
                return result;
            }
        }

        /// <summary>
        /// Parses the setting as a TimeSpan and falls back to 15 minutes when parsing fails. For
        /// example, "00:30:00" gives 30 minutes and "abc" gives 15 minutes. The diagnostic shows
        /// the raw setting string, not the value returned.
        /// </summary>
        public TimeSpan SharePointIndexingInterval
        {
            get
            {
                TimeSpan result;
                if (!TimeSpan.TryParse(UserSettings.SharePointIndexingInterval, out result))
                {
                    result = TimeSpan.FromMinutes(15);
                }
                WriteDiagnosticMessage("SharePointIndexingInterval is " + UserSettings.SharePointIndexingInterval);
                return result;
            }
        }
        
        /// <summary>
        /// Wraps the message in a plain Report and raises it through the base OnAnnounce.
        /// </summary>
        public void WriteDiagnosticMessage(string message)
        {
            this.OnAnnounce(new Report(this, message));
        }

        /// <summary>
        /// Attaches delegates for <see cref="ScannerQueue" /> events.
        /// </summary>
        /// <exception cref="ObjectDisposedException"><see cref="ReactiveProtocolIndexer" /> has been disposed.</exception>
        /// <exception cref="WorkerAlreadyStartedException">Work is already underway.</exception>
        /// <exception cref="WorkerHasFinishedException">Indexer is permanently stopped.</exception>
        protected override void AttachScannerDelegates()
        {
            this.CheckDisposed();

            // The base attach runs first. The scanners below are put into QueueScanner, which
            // ConstructQueueScanner sets to a PriorityProtocolScanner.
            base.AttachScannerDelegates();

            // Once Finish is set, no scanner is created or added and no diagnostic is announced.
            if (false == this.Finish)
            {
                WriteDiagnosticMessage("Inside attach scanner delegate");
                // The file scanner is bound to the file-protocol part of the index and shares the
                // tuning parameters. Its two events relay watcher additions and squash the
                // locations manager when watching begins.
                this.fileScanner = new ReactiveFileProtocolScanner(this.IndexData[FileProtocol.Name], this.tuningParameters);
                this.fileScanner.WatcherAdded += this.RelayWatcherAdded;
                this.fileScanner.BeginWatching += this.FileScanner_BeginWatching;

                // The file scanner goes in through Replace, while every other scanner below is
                // added with Add.
                this.QueueScanner.Replace(this.fileScanner);

                if (this.SharePointIndexerEnabled)
                {
                    // The legacy scanner takes the shared last-scanned dictionary and the indexing
                    // interval, and the Ex scanner takes neither. AttachBuilderDelegates pairs
                    // both variants with the same SharePoint builder.
                    if (UserSettings.UseLegacySharepointScanner)
                    {
                        this.AttachSharePointScanner();
                    }
                    else
                    {
                        this.AttachSharePointScannerEx();
                    }
                }

                if (this.ViewPointIndexerEnabled)
                {
                    this.AttachViewPointScanner();
                }

                if (this.ProjectWiseIndexerEnabled)
                {
                    // This choice must agree with the legacy check in AttachBuilderDelegates,
                    // which registers the matching ProjectWise builder under "Pw".
                    if (UserSettings.UseLegacyProjectWiseIndexing)
                    {
                        this.AttachProjectWiseScanner();
                    }
                    else
                    {
                        this.AttachProjectWiseScannerEx();
                    }
                }

                if (this.SynergyIndexerEnabled)
                {
                    this.AttachSynergyScanner();
                }

                if (this.QuatatorIndexerEnabled)
                {
                    this.AttachQuatatorScanner();
                }

                if (this.ProcoreIndexerEnabled)
                {
                    this.AttachProcoreScanner();
                }

                // Huddle reads its user setting directly, so unlike the other protocols it
                // announces no enabled or not-enabled diagnostic.
                if (UserSettings.AllowHuddleIndexing)
                {
                    this.AttachHuddleScanner();
                }

                if (this.JsonLocationsIndexerEnabled)
                {
                    this.AttachJsonFormatScanner();
                }

            }
        }
        /// <summary>
        /// Each scanner attach method follows the same pattern: create a scanner with no arguments,
        /// store it in its field, add it to QueueScanner, and announce the addition.
        /// </summary>
        private void AttachViewPointScanner()
        {
            this.viewPointScanner = new ViewpointProtocolScanner();

            this.QueueScanner.Add(this.viewPointScanner);
            WriteDiagnosticMessage("Viewpoint scanner added to queue scanner");
        }

        private void AttachProjectWiseScanner()
        {
            projectWiseScanner = new ProjectWiseProtocolScanner();

            QueueScanner.Add(projectWiseScanner);

            WriteDiagnosticMessage("projectwise scanner added to queue scanner");
        }
        private void AttachProjectWiseScannerEx()
        {
            projectWiseScannerEx = new ProjectWiseProtocolScannerEx();

            QueueScanner.Add(projectWiseScannerEx);

            WriteDiagnosticMessage("projectwisescannerex added to queue scanner");
        }

        private void AttachSynergyScanner()
        {
            this.synergyProtocolScanner = new SynergyProtocolScanner();

            this.QueueScanner.Add(this.synergyProtocolScanner);

            WriteDiagnosticMessage("Synergy scanner added to queue scanner");
        }

        private void AttachQuatatorScanner()
        {
            this.quatatorProtocolScanner = new QuatatorProtocolScanner();

            this.QueueScanner.Add(this.quatatorProtocolScanner);

            WriteDiagnosticMessage("Quatator scanner added to queue scanner");
        }

        private void AttachProcoreScanner()
        {
            this.procoreProtocolScanner = new ProcoreProtocolScanner();

            this.QueueScanner.Add(this.procoreProtocolScanner);

            WriteDiagnosticMessage("Procore scanner added to queue scanner");
        }

        private void AttachHuddleScanner()
        {
            this.huddleProtocolScanner = new HuddleProtocolScanner();

            this.QueueScanner.Add(this.huddleProtocolScanner);

            WriteDiagnosticMessage("Huddle scanner added to queue scanner");
        }

        private void AttachSharePointScanner()
        {
            // Reading SharePointIndexingInterval here announces another diagnostic, and the
            // scanner receives the interval as it stood at attach time.
            this.sharePointScanner = new SharePointProtocolScanner(_sharePointLastScannedTime, SharePointIndexingInterval);

            this.QueueScanner.Add(this.sharePointScanner);

            WriteDiagnosticMessage("Sharepoint scanner added to queue scanner");
        }

        private void AttachSharePointScannerEx()
        {
            this.sharePointScannerEx = new SharePointProtocolScannerEx();

            this.QueueScanner.Add(this.sharePointScannerEx);

            WriteDiagnosticMessage("Sharepoint scanner added to queue scanner");
        }
        /// <summary>
        /// Each builder is created over the whole index data and registered in QueueBuilder under a
        /// name key. SharePoint uses this one builder for both scanner variants.
        /// </summary>
        private void AttachSharePointBuilder()
        {
            this.sharePointBuilder = new global::ValvaRo.SharePoint.SearchUtilities.SharePointProtocolBuilder(this.IndexData);

            this.QueueBuilder.Add("Sharepoint", this.sharePointBuilder);
        }
        private void AttachViewPointBuilder()
        {
            this.viewPointBuilder = new ViewpointProtocolBuilder(this.IndexData);

            this.QueueBuilder.Add("Viewpoint", this.viewPointBuilder);
        }

        private void AttachProjectWiseBuilder()
        {
            projectWiseBuilder = new global::ValvaRo.ProjectWise.SearchUtilities.ProjectWiseProtocolBuilder(IndexData);

            QueueBuilder.Add("Pw", projectWiseBuilder);
        }
        /// <summary>
        /// Uses the same "Pw" key as the legacy ProjectWise builder, and only one of the two is
        /// attached per call to AttachBuilderDelegates.
        /// </summary>
        private void AttachProjectWiseBuilderEx()
        {
            projectWiseBuilderEx = new ProjectWiseProtocolBuilderEx(IndexData);

            QueueBuilder.Add("Pw", projectWiseBuilderEx);
        }

        private void AttachSynergyBuilder()
        {
            this.synergyProtocolBuilder = new SynergyProtocolBuilder(this.IndexData);

            this.QueueBuilder.Add("Synergy", this.synergyProtocolBuilder);
        }

        private void AttachQuatatorBuilder()
        {
            this.quatatorProtocolBuilder = new QuatatorProtocolBuilder(this.IndexData);

            this.QueueBuilder.Add("Quatator", this.quatatorProtocolBuilder);
        }

        private void AttachProcoreBuilder()
        {
            this.procoreProtocolBuilder = new ProcoreProtocolBuilder(this.IndexData);

            this.QueueBuilder.Add("Procore", this.procoreProtocolBuilder);
        }

        private void AttachHuddleBuilder()
        {
            this.huddleProtocolBuilder = new HuddleProtocolBuilder(this.IndexData);

            this.QueueBuilder.Add("Huddle", this.huddleProtocolBuilder);
        }

        /// <summary>
        /// Unlike the other scanner attach methods, this one announces nothing.
        /// </summary>
        private void AttachJsonFormatScanner()
        {
            this.jsonProtocolScanner = new JsonLocationProtocolScanner();
            this.QueueScanner.Add(this.jsonProtocolScanner);
        }

        private void AttachJsonFormatBuilder()
        {
            this.jsonProtocolBuilder = new JsonLocationProtocolBuilder(this.IndexData);
            this.QueueBuilder.Add("Json", this.jsonProtocolBuilder);
        }

        private void ScannerAnnounce(object sender, EventArgs e)
        {
        }

        private void EndScanningFolder_Event(object sender, EventArgs e)
        {
            WriteDiagnosticMessage("End scanning folder event called" +  e.ToString());
        }
        /// <summary>
        /// Attaches delegates for <see cref="BuilderQueue" /> events.
        /// </summary>
        /// <exception cref="ObjectDisposedException"><see cref="ReactiveProtocolIndexer" /> has been disposed.</exception>
        /// <exception cref="WorkerAlreadyStartedException">Work is already underway.</exception>
        /// <exception cref="WorkerHasFinishedException">Indexer is permanently stopped.</exception>
        protected override void AttachBuilderDelegates()
        {
            this.CheckDisposed();

            // The base attach runs first. The three builder-queue events are subscribed before any
            // builder is added, and they drive the commit timer and folder squashing.
            base.AttachBuilderDelegates();

            if (false == this.Finish)
            {
                this.QueueBuilder.BeginWork += this.ReactiveProtocolIndexer_OnBeginBuildingMetadata;
                this.QueueBuilder.EndWork += this.ReactiveProtocolIndexer_OnEndBuildingMetadata;
                this.QueueBuilder.EndWorkItem += this.ReactiveProtocolIndexer_OnEndBuildingItem;

                // The SharePoint builder is attached whichever SharePoint scanner variant was
                // chosen during scanner attachment.
                if (this.SharePointIndexerEnabled)
                {
                    this.AttachSharePointBuilder();
                }

                if (this.ViewPointIndexerEnabled)
                {
                    this.AttachViewPointBuilder();
                }

                if (this.ProjectWiseIndexerEnabled)
                {
                    if (UserSettings.UseLegacyProjectWiseIndexing)
                    {
                        this.AttachProjectWiseBuilder();
                    }
                    else
                    {
                        this.AttachProjectWiseBuilderEx();
                    }
                }

                if (this.SynergyIndexerEnabled)
                {
                    this.AttachSynergyBuilder();
                }

                if (this.QuatatorIndexerEnabled)
                {
                    this.AttachQuatatorBuilder();
                }

                if (this.ProcoreIndexerEnabled)
                {
                    this.AttachProcoreBuilder();
                }

                if (UserSettings.AllowHuddleIndexing)
                {
                    this.AttachHuddleBuilder();
                }

                if (this.JsonLocationsIndexerEnabled)
                {
                    this.AttachJsonFormatBuilder();
                }
            }
        }

        protected override void ConstructQueueScanner()
        {
            // The announcement comes before CheckDisposed, so a disposed instance still emits this
            // message before throwing. When Finish is true, QueueScanner is left unchanged.
            WriteDiagnosticMessage("Inside ConstructQueueScanner");
            this.CheckDisposed();

            if (false == this.Finish)
            {
                // Both queues are built from the locations manager and tuning parameters given to
                // the constructor.
                this.QueueScanner = new PriorityProtocolScanner(this.locationsManager, this.tuningParameters);
            }
        }

        protected override void ConstructQueueBuilder()
        {
            WriteDiagnosticMessage("Inside ConstructQueueBuilder");
            this.CheckDisposed();

            if (false == this.Finish)
            {
                this.QueueBuilder = new PriorityProtocolBuilder(this.locationsManager, this.tuningParameters);
            }
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="ReactiveProtocolIndexer" />
        /// and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">A value indicating whether the managed resources held by this instance
        /// should be disposed as well as the unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // Only the first Dispose(true) does this work, and a call with disposing false
                // skips straight to base.Dispose.
                if (disposing && !this.disposed)
                {
                    // Halt runs before the timer or any scanner is disposed.
                    this.Halt();

                    if (this.commitTimer != null)
                    {
                        this.commitTimer.Dispose();
                    }

                    // This method disposes the file, legacy SharePoint, Viewpoint and legacy
                    // ProjectWise scanners, setting each field to null afterwards.
                    if (this.fileScanner != null)
                    {
                        this.fileScanner.Dispose();
                        this.fileScanner = null;
                    }

                    if (this.sharePointScanner != null)
                    {
                        this.sharePointScanner.Dispose();
                        this.sharePointScanner = null;
                    }

                    if (this.viewPointScanner != null)
                    {
                        this.viewPointScanner.Dispose();
                        this.viewPointScanner = null;
                    }

                    if (this.projectWiseScanner != null)
                    {
                        this.projectWiseScanner.Dispose();
                        this.projectWiseScanner = null;
                    }

                    // Reached only if every step above succeeded. If one of them throws, the flag
                    // stays false, but base.Dispose still runs through the finally.
                    this.disposed = true;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        private void CheckDisposed()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }
        }

        private void RelayWatcherAdded(object sender, LocationEventArgs e)
        {
            // Throws once disposed, so watcher additions arriving after Dispose do not reach
            // subscribers.
            this.CheckDisposed();

            // The delegate is copied to a local so that a handler removed on another thread
            // between the null check and the call cannot cause a null invocation. The original
            // sender is passed on, so subscribers see the file scanner rather than this indexer as
            // the sender.
            var watcherAdded = this.WatcherAdded;
            if (watcherAdded != null)
            {
                watcherAdded(sender, e);
            }
        }

        private void FileScanner_BeginWatching(object sender, EventArgs e)
        {
            this.CheckDisposed();

            // Each time the file scanner begins watching, the whole locations manager is squashed.
            this.locationsManager.Squash();
        }

        private void ReactiveProtocolIndexer_OnBeginBuildingMetadata(object sender, EventArgs e)
        {
            this.CheckDisposed();

            this.StartCommitTimer();
        }

        private void ReactiveProtocolIndexer_OnEndBuildingMetadata(object sender, EventArgs e)
        {
            this.CheckDisposed();

            this.StopCommitTimer();
        }

        private void ReactiveProtocolIndexer_OnEndBuildingItem(object sender, ItemEventArgs<ScannedLocation> e)
        {
            this.CheckDisposed();

            // Looks up the filing location by the built item's protocol and folder name. A null
            // Scanning value counts as true. For example, Scanning null with BuilderQueueCount 0
            // squashes the folder, while Scanning false, or a count of 1 or more, leaves it alone.
            var location = this.locationsManager.GetFilingLocation(e.Item.Protocol, e.Item.FolderName);
            if (location.Scanning.GetValueOrDefault(true) && 0 == location.BuilderQueueCount)
            {
                this.SquashFolder(location);
            }
        }

        private void StopCommitTimer()
        {
            this.CheckDisposed();

            this.commitTimer.Stop();
        }

        private void StartCommitTimer()
        {
            this.CheckDisposed();

            // The interval is reread from tuning at each start; for example, a
            // PeriodicCommitInterval of 5 minutes gives 300000 ms. Timer.Interval rejects zero or
            // negative values with an ArgumentException.
            this.commitTimer.Interval = this.tuningParameters.PeriodicCommitInterval.TotalMilliseconds;
            this.commitTimer.Start();
        }

        /// <summary>
        /// With AutoReset left at its default of true, this runs on a thread-pool thread every
        /// interval until StopCommitTimer. After disposal, CheckDisposed throws instead of
        /// committing.
        /// </summary>
        private void CommitTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            this.CheckDisposed();

            this.Commit();
        }
    }
}
