/*
 * Adds a watching phase to a folder scanner: when a scan pass ends without Finish set, a repeating
 * rescan timer starts and FileSystemWatchers are attached to qualifying locations, and both are
 * torn down when the phase ends. Deletes and renames seen by a watcher are applied to the index at
 * once. Changes and creations only record the path and its time in rescanRequired. Each timer tick
 * rescans paths that have stayed quiet for a full timer interval, so a burst of events on one path
 * leads to a single rescan.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Timers;
using Cyredor.Search;
using ValvaRo.Search;
using Pellenex.Diagnostics;
using Pellenex.ValvaRo.Locations;

namespace Pellenex.ValvaRo.Indexer.Components
{
    /// <summary>
    /// An imporved <see cref="FileProtocolScanner" /> that reactively watches folders for changes.
    /// </summary>
    internal class ReactiveFileProtocolScanner : FileProtocolScanner, IWatchable, IDisposable
    {
        #region Private Fields

        /// <summary>
        /// A repeating timer whose ticks drain rescanRequired. Its handler is attached in
        /// StartRescanTimer and detached in StopRescanTimer.
        /// </summary>
        private readonly Timer rescanTimer = new Timer();

        /// <summary>
        /// Holds one watcher per location. The key check in AddWatcher keeps a location from being
        /// watched twice, and the count here is what MaximumWatchers caps. It is read and changed
        /// only under its own lock.
        /// </summary>
        private readonly Dictionary<IndexerFilingLocation, FileSystemWatcher> watchers = new Dictionary<IndexerFilingLocation, FileSystemWatcher>();

        /// <summary>
        /// Maps a full path to the UTC time of its latest change or create event. A repeat event
        /// overwrites the time, which pushes that path's rescan later.
        /// </summary>
        private readonly Dictionary<string, DateTime> rescanRequired = new Dictionary<string, DateTime>();

        private readonly IndexerTuning tuningParameters;

        /// <summary>
        /// Copied from the tuning when the timer starts. ProcessRescanQueue reuses it as the quiet
        /// period a path must pass before it is rescanned.
        /// </summary>
        private TimeSpan rescanTimerInterval;

        /// <summary>
        /// Set while a tick is draining the queue. A tick that fires during a long drain then
        /// returns without starting a second pass.
        /// </summary>
        private bool processing;

        /// <summary>
        /// Set once by Dispose(true). After that, CheckDisposed makes the guarded members throw
        /// ObjectDisposedException.
        /// </summary>
        private bool disposed;

        #endregion

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ReactiveFileProtocolScanner" /> class.
        /// </summary>
        /// <param name="folderSeparator">The folder separator used in the protocol.</param>
        /// <param name="tuningParameters">The indexer tuning parameters.</param>
        public ReactiveFileProtocolScanner(string folderSeparator, IndexerTuning tuningParameters)
            : base(folderSeparator)
        {
            // The tuning supplies the watcher cap, the watch thresholds and the rescan interval
            // later on, so a null is rejected here rather than at first use.
            if (tuningParameters == null)
            {
                throw new ArgumentNullException(nameof(tuningParameters));
            }

            this.tuningParameters = tuningParameters;
        }

        #endregion

        #region Public Events

        /// <summary>
        /// Occurs when a watcher has been added.
        /// </summary>
        public event EventHandler<LocationEventArgs> WatcherAdded;

        /// <summary>
        /// Occurs when beginning a watching phase.
        /// </summary>
        public virtual event EventHandler<EventArgs> BeginWatching;

        /// <summary>
        /// Occurs when ending a watching phase.
        /// </summary>
        public virtual event EventHandler<EventArgs> EndWatching;

        #endregion

        #region Private Properties

        /// <summary>
        /// True while fewer watchers are held than ScannerTuning.MaximumWatchers allows. For
        /// example, with a maximum of 8 and 8 watchers held it returns false, and no further
        /// watcher is added.
        /// </summary>
        private bool AllowAdditionalWatchers
        {
            get
            {
                this.CheckDisposed();
                ScannerQueueTuning scannerTuning = this.tuningParameters.ScannerTuning;
                lock (this.watchers)
                {
                    return this.watchers.Count < scannerTuning.MaximumWatchers;
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Stops scanning as soon as possible.
        /// </summary>
        public override void Terminate()
        {
            this.CheckDisposed();
            base.Terminate();

            // After the base stop, the scanner enters the watching phase unless Finish is already
            // set, in which case it returns without watching.
            if (!this.Finish)
            {
                this.Watch();
            }
        }

        /// <summary>
        /// Adds a possible watcher for the location.
        /// </summary>
        /// <param name="location">The location.</param>
        public void AddPossibleWatcher(Location location)
        {
            if (location == null)
            {
                throw new ArgumentNullException(nameof(location));
            }

            this.CheckDisposed();

            // The cap is tested before the cast. A location that is not an IndexerFilingLocation
            // makes the cast throw InvalidCastException.
            if (this.AllowAdditionalWatchers)
            {
                var filingLocation = (IndexerFilingLocation)location;
                if (this.IsWatcherAllowed(filingLocation))
                {
                    this.AddWatcher(filingLocation);
                }
            }
        }

        /// <summary>
        /// Releases all unmanaged and managed resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // A call with false releases nothing. With true, the disposed flag makes repeat calls
            // do nothing. The flag is set last because DisposeWatchers itself calls CheckDisposed
            // and would throw if the flag were already set.
            if (disposing)
            {
                if (!this.disposed)
                {
                    if (this.rescanTimer != null)
                    {
                        this.rescanTimer.Dispose();
                    }

                    this.DisposeWatchers();

                    this.disposed = true;
                }
            }
        }

        /// <summary>
        /// Starts watching for locations.
        /// </summary>
        protected virtual void Watch()
        {
            this.CheckDisposed();

            // The finally makes sure the end step stops the timer handler and drops all watchers
            // even if Wait throws.
            this.OnBeginWatching();
            try
            {
                this.Wait();
            }
            finally
            {
                this.OnEndWatching();
            }
        }

        /// <summary>
        /// Called when beginning the watching phase.
        /// </summary>
        protected virtual void OnBeginWatching()
        {
            this.OnAnnounce(new Report(this, "Entering watching state"));
            this.CheckDisposed();

            // The timer starts before BeginWatching subscribers run, so queued paths are drained
            // from the start of the phase.
            this.StartRescanTimer();

            var handler = this.BeginWatching;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Called when ending the watching phase.
        /// </summary>
        protected virtual void OnEndWatching()
        {
            this.OnAnnounce(new Report(this, "Leaving watching state"));
            this.CheckDisposed();

            // The timer handler is detached first, so no tick drains the queue while the watchers
            // are being removed. Clearing the watchers lets the next phase add them again from a
            // count of zero.
            this.StopRescanTimer();
            this.DisposeWatchers();

            var handler = this.EndWatching;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Called when a watcher is added.
        /// </summary>
        /// <param name="location">The location.</param>
        protected virtual void OnWatcherAdded(Location location)
        {
            if (location == null)
            {
                throw new ArgumentNullException(nameof(location));
            }
            this.CheckDisposed();

            var handler = this.WatcherAdded;
            if (handler != null)
            {
                handler(this, new LocationEventArgs(location));
            }
        }

        #endregion

        #region Private Methods

        private bool IsWatcherAllowed(IndexerFilingLocation location)
        {
            if (location == null)
            {
                throw new ArgumentNullException(nameof(location));
            }
            this.CheckDisposed();

            ScannerQueueTuning scannerTuning = this.tuningParameters.ScannerTuning;

            // A location qualifies only when it has been scanned at least once and both its
            // Interest and Activity are strictly above the minimums. A value equal to a minimum
            // does not qualify.
            return location.LastScannedTime.HasValue &&
                   location.Interest > scannerTuning.MinimumWatchInterest &&
                   location.Activity > scannerTuning.MinimumWatchActivity;
        }

        private void AddWatcher(IndexerFilingLocation location)
        {
            if (location == null)
            {
                throw new ArgumentNullException(nameof(location));
            }
            this.CheckDisposed();

            FileSystemWatcher watcher = null;
            // The lock keeps the ContainsKey check and the Add together, so two callers cannot
            // both add a watcher for the same location.
            lock (this.watchers)
            {
                if (!this.watchers.ContainsKey(location))
                {
                    this.OnAnnounce(new Report(this, "Adding folder watch", location.Description));
                    try
                    {
                        // The FileSystemWatcher constructor throws ArgumentException for an empty
                        // or missing folder. That case is reported as an error and leaves watcher
                        // null, so nothing further happens. If Add throws, the new watcher is
                        // disposed before the exception leaves.
                        watcher = new FileSystemWatcher(location.FolderName);
                        try
                        {
                            this.watchers.Add(location, watcher);
                        }
                        catch
                        {
                            watcher.Dispose();
                            throw;
                        }
                    }
                    catch (ArgumentException)
                    {
                        this.OnAnnounce(new Report(ReportLevelType.Error, this, "Invalid folder watch", location.FolderName));
                        watcher = null;
                    }
                }
            }

            // Handlers are hooked outside the lock. An IOException while enabling events goes to
            // OnError, wrapped in an ArgumentException. WatcherAdded is raised only when hooking
            // succeeded.
            if (watcher != null)
            {
                var succeeded = false;
                try
                {
                    this.AddWatchHandlers(watcher);
                    succeeded = true;
                }
                catch (IOException fault)
                {
                    this.OnError(location, new ArgumentException("Unable to add folder watch", fault));
                }

                if (succeeded)
                {
                    this.OnWatcherAdded(location);
                }
            }
        }

        private void StartRescanTimer()
        {
            this.CheckDisposed();
            this.OnAnnounce(new Report(this, "Starting rescan timer"));

            this.rescanTimerInterval = this.tuningParameters.ScannerTuning.RescanTimerInterval;
            this.rescanTimer.Interval = this.rescanTimerInterval.TotalMilliseconds;
            // Each start adds one handler and StopRescanTimer removes it, so starts and stops must
            // be paired. Otherwise a single tick would drain the queue once per extra handler.
            this.rescanTimer.Elapsed += this.RescanTimer_Elapsed;
            this.rescanTimer.Start();
        }

        private void StopRescanTimer()
        {
            this.CheckDisposed();
            this.OnAnnounce(new Report(this, "Stopping rescan timer"));

            // The timer itself is not stopped here. Removing the handler is what keeps later ticks
            // from reaching ProcessRescanQueue.
            this.rescanTimer.Elapsed -= this.RescanTimer_Elapsed;
        }

        private void AddWatchHandlers(FileSystemWatcher watcher)
        {
            if (watcher == null)
            {
                throw new ArgumentNullException(nameof(watcher));
            }
            this.CheckDisposed();

            watcher.Changed += this.Watcher_Changed;
            watcher.Created += this.Watcher_Created;
            watcher.Deleted += this.Watcher_Deleted;
            watcher.Renamed += this.Watcher_Renamed;
            // Events flow only after EnableRaisingEvents is set, so all four handlers are attached
            // first.
            watcher.EnableRaisingEvents = true;
        }

        private void RemoveWatchHandlers(FileSystemWatcher watcher)
        {
            if (watcher == null)
            {
                throw new ArgumentNullException(nameof(watcher));
            }
            this.CheckDisposed();

            watcher.Changed -= this.Watcher_Changed;
            watcher.Created -= this.Watcher_Created;
            watcher.Deleted -= this.Watcher_Deleted;
            watcher.Renamed -= this.Watcher_Renamed;
            // Turning off events before DisposeWatchers disposes the watcher stops further
            // callbacks into this scanner.
            watcher.EnableRaisingEvents = false;
        }

        /// <summary>
        /// Runs on a watcher thread and only queues the path, so repeated writes to one file are
        /// batched into one later rescan. Failures inside the try are reported as warnings instead
        /// of escaping.
        /// </summary>
        private void Watcher_Changed(object sender, FileSystemEventArgs e)
        {
            this.CheckDisposed();

            var path = e.FullPath;
            this.OnAnnounce(new Report(this, "Watcher changed file", path));
            try
            {
                this.QueueScanRequest(path);
            }
            catch (Exception fault)
            {
                this.OnAnnounce(new Report(ReportLevelType.Warning, this, string.Format(CultureInfo.InvariantCulture, "Watcher changed failure: {0}", fault.Message), path));
            }
        }

        private void Watcher_Created(object sender, FileSystemEventArgs e)
        {
            this.CheckDisposed();

            var path = e.FullPath;
            this.OnAnnounce(new Report(this, "Watcher created file", path));
            try
            {
                this.QueueScanRequest(path);
            }
            catch (Exception fault)
            {
                this.OnAnnounce(new Report(ReportLevelType.Warning, this, string.Format(CultureInfo.InvariantCulture, "Watcher created failure: {0}", fault.Message), path));
            }
        }

        /// <summary>
        /// A delete is applied at once rather than queued, because there is nothing left on disk to
        /// rescan.
        /// </summary>
        private void Watcher_Deleted(object sender, FileSystemEventArgs e)
        {
            this.CheckDisposed();

            var path = e.FullPath;
            this.OnAnnounce(new Report(this, "Watcher deleted file", path));
            try
            {
                this.DeletePath(this.CreatePathInformation(path));
            }
            catch (Exception fault)
            {
                this.OnAnnounce(new Report(ReportLevelType.Warning, this, string.Format(CultureInfo.InvariantCulture, "Watcher deleted failure: {0}", fault.Message), path));
            }
        }

        private void Watcher_Renamed(object sender, RenamedEventArgs e)
        {
            this.CheckDisposed();

            var oldPath = e.OldFullPath;
            var path = e.FullPath;
            this.OnAnnounce(new Report(this, "Watcher renamed file", path));
            try
            {
                // Both the old and the new path information go to the base class in one call. A
                // failure is reported against the old path.
                this.RenamePath(this.CreatePathInformation(oldPath), this.CreatePathInformation(path));
            }
            catch (Exception fault)
            {
                this.OnAnnounce(new Report(ReportLevelType.Warning, this, string.Format(CultureInfo.InvariantCulture, "Watcher renamed failure: {0}", fault.Message), oldPath));
            }
        }

        private void QueueScanRequest(string path)
        {
            // A null, empty or whitespace path is rejected. The indexer assignment below adds a
            // new path or refreshes the time of one already queued.
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentNullException(nameof(path));
            }
            this.CheckDisposed();

            lock (this.rescanRequired)
            {
                this.rescanRequired[path] = DateTime.UtcNow;
            }
        }

        private void RescanTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            this.CheckDisposed();

            // The flag is checked and set on the timer thread, so a tick that arrives while a
            // drain is running skips its work and the next tick tries again.
            if (!this.processing)
            {
                this.processing = true;
                try
                {
                    this.ProcessRescanQueue();
                }
                finally
                {
                    this.processing = false;
                }
            }
        }

        private void ProcessRescanQueue()
        {
            this.CheckDisposed();

            var now = DateTime.UtcNow;
            List<string> paths;
            lock (this.rescanRequired)
            {
                // Selects paths whose last event is older than one interval, oldest first. For
                // example, with a 30 s interval and events at 10:00:00 and 10:00:20, a tick at
                // 10:00:40 skips the path because 10:00:50 is later, while a tick at 10:01:10
                // rescans it once.
                paths = this.rescanRequired
                    .Where(pair => pair.Value + this.rescanTimerInterval < now)
                    .OrderBy(pair => pair.Value)
                    .Select(pair => pair.Key)
                    .ToList();
                // Selected paths are removed while the lock is still held, so an event arriving
                // after this point queues the path afresh rather than being lost.
                foreach (var path in paths)
                {
                    this.rescanRequired.Remove(path);
                }
            }

            // Rescans run after the lock is released, so watcher threads can keep queueing paths
            // during a long drain.
            var count = paths.Count;
            if (count > 0)
            {
                this.OnAnnounce(new Report(this, PrivacyLevelType.User, "Processing rescan queue", count.ToString(CultureInfo.InvariantCulture)));
                try
                {
                    foreach (var path in paths)
                    {
                        this.RescanPathSafely(path);
                    }
                }
                finally
                {
                    this.OnAnnounce(new Report(this, "Processed rescan queue"));
                }
            }
        }

        private void RescanPathSafely(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentNullException(nameof(path));
            }
            this.CheckDisposed();

            // An IOException is reported as an error and any other exception as a warning. Nothing
            // is rethrown, so one failing path does not stop the rest of the batch.
            try
            {
                this.RescanPath(this.CreatePathInformation(path));
            }
            catch (IOException fault)
            {
                this.OnAnnounce(new Report(ReportLevelType.Error, this, string.Format(CultureInfo.InvariantCulture, "Watcher scan failure: {0}", fault.Message), path));
            }
            catch (Exception fault)
            {
                this.OnAnnounce(new Report(ReportLevelType.Warning, this, string.Format(CultureInfo.InvariantCulture, "Watcher scan failure: {0}", fault.Message), path));
            }
        }

        private void CheckDisposed()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }
        }

        private void DisposeWatchers()
        {
            this.CheckDisposed();
            // Handlers are removed before each watcher is disposed. Clearing the dictionary resets
            // the count that AllowAdditionalWatchers compares against the maximum.
            lock (this.watchers)
            {
                foreach (var watcher in this.watchers.Values)
                {
                    this.RemoveWatchHandlers(watcher);
                    watcher.Dispose();
                }
                this.watchers.Clear();
            }
        }

        #endregion
    }
}
