/*
 * Hosts the background indexer. The constructor builds a logger, hooks the static MAPI lifecycle
 * events for logging, starts MAPI, and creates the combined indexer and the data communicator. It
 * then starts two repeating timers and an optional index-server notifier. Change events from the
 * indexer only set a pending flag, which the ten-second timer turns into a Send: Send serializes
 * the statistics through the communicator and pushes SharePoint location figures to a shared
 * manager. The three-second timer stops the indexer once the licence check fails. Handlers attach
 * to and detach from sub-components as these report becoming available or unavailable.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Timers;
using Cyredor.Search;
using Cyredor.Search.Mm;
using ValvaRo.Search.Utilities;
using ValvaRo.SharePoint.SearchUtilities;
using Pellenex.Diagnostics;
using Pellenex.ValvaRo.Indexer.Communication;
using Pellenex.ValvaRo.Indexer.Components;

namespace Pellenex.ValvaRo.BackgroundIndexer
{
	using System.Data.SQLite;
	using System.Diagnostics;
    using Common.Registry;
    using Timer = System.Timers.Timer;
    using IndexLocation = global::ValvaRo.Search.Utilities.IndexLocation;

    public class Indexer : IDisposable
	{
        /// <summary>
        /// Held by the interface timer around clearing the pending flag and sending, so overlapping
        /// timer callbacks on pool threads do not publish at the same time; it is separate from the
        /// lock the worker thread holds while raising change events.
        /// </summary>
        private readonly object indexerInterfaceLock = new object();
		private readonly CombinedIndexer combinedIndexer;
		private readonly DataCommunicator dataCommunicator;
		private readonly Timer updateInterfaceTimer;
		private readonly Timer licenceCheckTimer;
        private readonly Pellenex.Diagnostics.DatabaseLogger logger;
        /// <summary>
        /// Null when the index server host, port or scheme is not configured; each use checks for
        /// null first.
        /// </summary>
        private IndexServerNotification serverNotification;
		/// <summary>
		/// Starts true, so the first interface tick publishes statistics even before any change has
		/// been reported.
		/// </summary>
		private bool changePending = true;
		/// <summary>
		/// Set only at the very end of Dispose, so announcements made during disposal still pass
		/// CheckDisposed and reach the logger.
		/// </summary>
		private bool disposed;

		public Indexer()
		{
            // The logger is created first because every later step reports through OnAnnounce,
            // which writes to it.
            logger = Pellenex.ValvaRo.Indexer.Components.DatabaseLogger.Create("brineLix", "ValvaRo");
            logger.MessageLogged += Logger_MessageLogged;
            logger.Debugging = Program.Debugging;

            OnAnnounce(new Report(this, "Attaching MAPI event handlers"));
			// Handlers are attached before MAPI is initialised, so the events raised by that
			// initialisation are logged.
			Cyredor.Search.Mm.StartupController.InitialisingMapi += MapInitialising;
            Cyredor.Search.Mm.StartupController.InitialisedMapi += MapInitialised;
            Cyredor.Search.Mm.StartupController.DuplicateMapiInitialisation += DuplicateMapiInitialisationDetected;
            Cyredor.Search.Mm.StartupController.TerminatingMapi += MapTerminating;
            Cyredor.Search.Mm.StartupController.TerminatedMapi += MapTerminated;
            Cyredor.Search.Mm.StartupController.UnnecessaryMapiTermination += UnnecessaryMapiTerminationDetected;
            Cyredor.Search.Mm.StartupController.MapiInitialisationLeak += MapiInitialisationLeakDetected;
            Cyredor.Search.Mm.StartupController.MapiUninitialisationCrash += MapiUninitialisationCrashDetected;
            Cyredor.Search.Mm.StartupController.InitialisingSession += InitialisingSession;
			Cyredor.Search.Mm.StartupController.InitialisedSession += InitialisedSession;
			Cyredor.Search.Mm.StartupController.TerminatingSession += TerminatingSession;
			Cyredor.Search.Mm.StartupController.TerminatedSession += TerminatedSession;

			CombinedIndexer.InitialiseMapi();
			combinedIndexer = new CombinedIndexer();
            combinedIndexer.Announce += CombinedIndexer_Announce;
            combinedIndexer.ChangeOccurred += CombinedIndexer_ChangeOccurred;
            combinedIndexer.IndexerBecameAvailable += CombinedIndexer_IndexerBecameAvailable;
            combinedIndexer.IndexerBecomingUnavailable += CombinedIndexer_IndexerBecomingUnavailable;
            combinedIndexer.CommunicatorBecameAvailable += CombinedIndexer_CommunicatorBecameAvailable;
            combinedIndexer.CommunicatorBecomingUnavailable += CombinedIndexer_CommunicatorBecomingUnavailable;
            combinedIndexer.MigratorBeginWork += CombinedIndexer_MigratorBeginWork;
            combinedIndexer.MigratorEndWork += CombinedIndexer_MigratorEndWork;
            // The communication directory is taken from the combined indexer's index location,
            // cast to IndexLocation; a location of another type makes the cast throw and
            // construction fail.
            IndexLocation communicationElement = (IndexLocation) combinedIndexer.IndexerDelivery.IndexData.Location;
            dataCommunicator = new DataCommunicator(communicationElement.CommunicationDirectory);

            // If creating the SQLite store throws a SQLiteException, the store is rebuilt with
            // Recreate instead; an exception from Recreate itself is not caught and ends
            // construction.
            try
            {
                dataCommunicator.Create();
            }
			catch (SQLiteException)
            {
                dataCommunicator.Recreate();
            }

            // System.Timers.Timer raises Elapsed on a thread-pool thread and repeats by default,
            // so this handler runs every 10 000 ms (10 s) and can overlap with itself.
            updateInterfaceTimer = new Timer();
            updateInterfaceTimer.Elapsed += UpdateInterfaceTimer_Tick;
			updateInterfaceTimer.Interval = 10000;
            updateInterfaceTimer.Start();

            licenceCheckTimer = new Timer();
            licenceCheckTimer.Elapsed += LicenceCheckTimer_Elapsed;
            // The licence is polled every 3 000 ms (3 s) until CheckLicensing disables this timer.
            licenceCheckTimer.Interval = 3000;
            licenceCheckTimer.Start();

            // Done last, after both timers are running; without the settings no notifier exists,
            // and items reported by ItemAdded are then not forwarded.
            ConstructIndexServerNotification();
		}

        /// <summary>
        /// Runs the combined indexer on the calling thread; Main disposes this object as soon as
        /// the call returns.
        /// </summary>
        public void Execute()
		{
            CheckDisposed();
			combinedIndexer.Execute();
		}

		public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

		/// <summary>
		/// Tears down in dependency order: the notifier and both timers go before the combined
		/// indexer and communicator they read. MAPI is terminated while its handlers are still
		/// attached, so those events are logged, and the logger is disposed last. A call with false
		/// does nothing, and repeated calls do nothing once disposed is set.
		/// </summary>
		protected virtual void Dispose(bool disposing)
        {
            if (disposing && !disposed)
            {
                if (serverNotification != null)
                    serverNotification.Dispose();
                licenceCheckTimer?.Dispose();
                updateInterfaceTimer?.Dispose();
                combinedIndexer?.Dispose();
                dataCommunicator?.Destroy();                
                CombinedIndexer.TerminateMapi();

                OnAnnounce(new Report(this, "Detaching MAPI event handlers"));

                Cyredor.Search.Mm.StartupController.InitialisingSession -= InitialisingSession;
                Cyredor.Search.Mm.StartupController.InitialisedSession -= InitialisedSession;
                Cyredor.Search.Mm.StartupController.TerminatingSession -= TerminatingSession;
                Cyredor.Search.Mm.StartupController.TerminatedSession -= TerminatedSession;

                Cyredor.Search.Mm.StartupController.InitialisingMapi -= MapInitialising;
                Cyredor.Search.Mm.StartupController.InitialisedMapi -= MapInitialised;
                Cyredor.Search.Mm.StartupController.DuplicateMapiInitialisation -= DuplicateMapiInitialisationDetected;
                Cyredor.Search.Mm.StartupController.TerminatingMapi -= MapTerminating;
                Cyredor.Search.Mm.StartupController.TerminatedMapi -= MapTerminated;
                Cyredor.Search.Mm.StartupController.UnnecessaryMapiTermination -= UnnecessaryMapiTerminationDetected;
                Cyredor.Search.Mm.StartupController.MapiInitialisationLeak -= MapiInitialisationLeakDetected;
                Cyredor.Search.Mm.StartupController.MapiUninitialisationCrash -= MapiUninitialisationCrashDetected;

                if (logger != null)
                    logger.Dispose();
                disposed = true;
            }
        }

        /// <summary>
        /// When debugging is on, this flushes the logger and echoes each logged message to the
        /// trace listeners; otherwise nothing is written. The format reorders the arguments into
        /// time, level, privacy, thread, context and text, with data in parentheses when present,
        /// e.g. "14:05:09: Debug: Restricted: Worker: Indexer: Scanning (inbox)".
        /// </summary>
        private void Logger_MessageLogged(object sender, TimedReportEventArgs e)
        {
            if(logger.Debugging)
            {
                logger.Flush();              
                DateTime time = e.Time;
                Report message = e.Message;
                ReportLevelType type = message.ReportLevel;
                string context = message.Context;
                PrivacyLevelType privacy = message.PrivacyLevel;
                string text = message.Message;
                string data = message.Data;
                string thread = message.ThreadName;
                CultureInfo culture = CultureInfo.CurrentCulture;
                string result = data != null 
                    ? string.Format(culture, "{0}: {2}: {4}: {5}: {1}: {3} ({6})", time.ToString("T", culture), context, type.ToString("G"), text, privacy.ToString("G"), thread, data) 
                    : string.Format(culture, "{0}: {2}: {4}: {5}: {1}: {3}", time.ToString("T", culture), context, type.ToString("G"), text, privacy.ToString("G"), thread);
                System.Diagnostics.Trace.WriteLine(result);
            }
        }
        /// <summary>
        /// Only records that something changed; the interface timer does the sending, so the worker
        /// thread raising this event is not held up by serialization.
        /// </summary>
        private void CombinedIndexer_ChangeOccurred(object sender, EventArgs e)
        {
            CheckDisposed();
            changePending = true;
        }

		private void LicenceCheckTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            CheckDisposed();
            CheckLicensing();
        }

		private void UpdateInterfaceTimer_Tick(object sender, EventArgs e)
        {
            CheckDisposed();
			// Re-reads the debug setting on every tick, so a change to it takes effect within
			// about ten seconds without a restart.
			logger.Debugging = Program.Debugging;
			// A pending change waits while the statistics report that the index is being read; the
			// flag stays set and a later tick sends it.
			if (changePending && !combinedIndexer.Statistics.ReadingIndex)
            {
                lock (indexerInterfaceLock)
                {
                    // preferred to locking when the change is set because this does
                    // not lengthen the time that the indexer has to lock up before
                    // throwing an error
                    // also, has to lock on a different object because is already
                    // locked by the worker thread that is calling the change occurred
                    // event
                    // Cleared before the send, so a change reported during the send is published
                    // on a later tick.
                    changePending = false;
                    Send();
                }
            }
		}

        private void CombinedIndexer_Announce(object sender, ReportEventArgs e)
        {
            CheckDisposed();
            OnAnnounce(e.Message);
        }

        private void OnAnnounce(Report message)
        {
            CheckDisposed();
            logger.Log(message);
        }

        /// <summary>
        /// Flushes buffered log messages, then reports completion under the request's identifier so
        /// the server communicator can match the reply to its request.
        /// </summary>
        private void ServerCommunicator_FlushServerLogs(object sender, IdentifiedEventArgs e)
        {
            CheckDisposed();
            logger.Flush();
            combinedIndexer.ServerCommunicator.NotifyFlushCompleted(e.Identifier);
        }

        /// <summary>
        /// The subscription made here is removed in the matching becoming-unavailable handler, so
        /// this handler does not stay attached to a communicator that is going away.
        /// </summary>
        private void CombinedIndexer_CommunicatorBecameAvailable(object sender, EventArgs e)
        {
            CheckDisposed();
            combinedIndexer.ServerCommunicator.FlushServerLogs += ServerCommunicator_FlushServerLogs;
        }

        private void CombinedIndexer_CommunicatorBecomingUnavailable(object sender, EventArgs e)
        {
            CheckDisposed();
            combinedIndexer.ServerCommunicator.FlushServerLogs -= ServerCommunicator_FlushServerLogs;
        }

		/// <summary>
		/// Same pairing as for the communicator: ItemAdded is attached here and detached when the
		/// indexer reports it is becoming unavailable.
		/// </summary>
		private void CombinedIndexer_IndexerBecameAvailable(object sender, EventArgs e)
        {
            CheckDisposed();
            combinedIndexer.Indexer.ItemAdded += Indexer_ItemAdded;
        }

        private void CombinedIndexer_IndexerBecomingUnavailable(object sender, EventArgs e)
        {
            CheckDisposed();
            combinedIndexer.Indexer.ItemAdded -= Indexer_ItemAdded;
        }

		/// <summary>
		/// Migration start and end are published at once, bypassing both the pending flag and the
		/// interface lock; Send's own lock on the communicator still keeps serializations apart.
		/// </summary>
		private void CombinedIndexer_MigratorBeginWork(object sender, EventArgs e)
        {
            CheckDisposed();
			Send();
		}

        private void CombinedIndexer_MigratorEndWork(object sender, EventArgs e)
        {
            CheckDisposed();
			Send();
		}

		/// <summary>
		/// Maps the scanned item's protocol and folder name to a filing location and queues that
		/// location for the index server, if a notifier is configured.
		/// </summary>
		private void Indexer_ItemAdded(object sender, ScannedLocationEventArgs e)
		{
            CheckDisposed();
			IndexerFilingLocation location = combinedIndexer.LocationsManager.GetFilingLocation(e.Item.Protocol, e.Item.FolderName);
			AddIndexServerNotification(location);
		}
        private void AddIndexServerNotification(IndexerFilingLocation location)
        {
            CheckDisposed();
            if(serverNotification != null)
                serverNotification.AddNotification(location);
        }

        private void ConstructIndexServerNotification()
        {
            string host = UserSettings.IndexServerHostName;
            int? port = UserSettings.IndexServerPort;
            string scheme = UserSettings.IndexServerProtocol;

            if(string.IsNullOrWhiteSpace(host) == false && port.HasValue == true && string.IsNullOrWhiteSpace(scheme) == false)
            {
                serverNotification = new IndexServerNotification(new TimeSpan(0, 10, 0), scheme, host, port.Value);
                serverNotification.Announce += CombinedIndexer_Announce;
                serverNotification.Start();
                string uri = string.Format(CultureInfo.CurrentCulture, "{0}://{1}:{2}", scheme, host, port);
                OnAnnounce(new Report(this, PrivacyLevelType.Restricted, "Configured notification connection to index server", uri));
            }
            else
                OnAnnounce(new Report(this, "No index server notification configured"));
        }

        private void Send()
        {
            CheckDisposed();

            // Locks the communicator itself because Send is reached both from the timer and from
            // migrator events on other threads. Any serialization failure rebuilds the store, and
            // the statistics are written again on the next Send.
            lock (dataCommunicator)
            {
                try
                {
                    dataCommunicator.Serialize(combinedIndexer.Statistics);
                }
                catch (Exception)
                {
                    dataCommunicator.Recreate();
                }
            }

            // The protocol match ignores case, so "SharePoint" and "sharepoint" both qualify;
            // locations are visited most recently used first.
            var sharepointLocations =
                from location in combinedIndexer.Statistics.FilingLocations
                where location.Protocol.ToLower() == "sharepoint"
                orderby location.LastUsedTime descending
                select location;
            
            if(sharepointLocations != null)
            {
                foreach (IndexerFilingLocation location in sharepointLocations)
                {
                    SharePointLocationStatistics locationStats = new SharePointLocationStatistics(); // We are only sending sharepoint location stats
                    locationStats.Location = location.Path;
                    locationStats.ErrorCount = location.BuildingErrorCount;
                    locationStats.LastScannedTime = location.LastScannedTime;

                    // Adds statistics for a path seen for the first time and updates them
                    // otherwise, keyed by the location path.
                    if(SharePointLocationsManager.HasLocationStatistics(location.Path) == false)
                        SharePointLocationsManager.AddLocationStatsToDictionary(locationStats);
                    else
                        SharePointLocationsManager.UpdateLocationStatistics(locationStats);

                }
            }
        }

        /// <summary>
        /// Reads SharePointLocationManager.Instance on every access rather than holding a
        /// reference.
        /// </summary>
        public SharePointLocationManager SharePointLocationsManager => SharePointLocationManager.Instance;

        /// <summary>
        /// Once the licence is found invalid, the timer is disabled first so no further checks are
        /// scheduled; the combined indexer is then stopped.
        /// </summary>
        private void CheckLicensing()
        {
            CheckDisposed();
            if (StartupController.Licensed == false)
            {
                licenceCheckTimer.Enabled = false;
                OnAnnounce(new Report(this, "Licence has become unavailable, shutting down."));
                combinedIndexer.Stop();
            }
        }

        /// <summary>
        /// The MAPI lifecycle handlers from here on receive static events that must carry a null
        /// sender; any other sender throws InvalidOperationException. Otherwise each handler only
        /// logs a message, at Debug or Error level for the anomaly cases.
        /// </summary>
        private void MapInitialising(object sender, EventArgs e)
        {
            CheckDisposed();
            if (sender != null)
                throw new InvalidOperationException("Sender should be null for MAPI control events");
            OnAnnounce(new Report(this, "MAPI initialising"));
        }

        private void MapInitialised(object sender, EventArgs e)
        {
            CheckDisposed();
            if (sender != null)
                throw new InvalidOperationException("Sender should be null for MAPI control events");
            OnAnnounce(new Report(this, "MAPI initialised"));
        }

        private void DuplicateMapiInitialisationDetected(object sender, EventArgs e)
        {
            CheckDisposed();
            if (sender != null)
                throw new InvalidOperationException("Sender should be null for MAPI control events");
            OnAnnounce(new Report(ReportLevelType.Debug, this, "Duplicate MAPI termination detected"));
        }

        private void MapTerminating(object sender, EventArgs e)
        {
            CheckDisposed();
            if (sender != null)
                throw new InvalidOperationException("Sender should be null for MAPI control events");
            OnAnnounce(new Report(this, "MAPI terminating"));
        }

        private void MapTerminated(object sender, EventArgs e)
        {
            CheckDisposed();
            if (sender != null)
                throw new InvalidOperationException("Sender should be null for MAPI control events");
            OnAnnounce(new Report(this, "MAPI terminated"));
        }

        private void UnnecessaryMapiTerminationDetected(object sender, EventArgs e)
        {
            CheckDisposed();
            if (sender != null)
                throw new InvalidOperationException("Sender should be null for MAPI control events");
            OnAnnounce(new Report(ReportLevelType.Debug, this, "Unnecessary MAPI termination detected"));
        }

        private void MapiInitialisationLeakDetected(object sender, EventArgs e)
        {
            CheckDisposed();
            if (sender != null)
                throw new InvalidOperationException("Sender should be null for MAPI control events");
            OnAnnounce(new Report(ReportLevelType.Debug, this, "Unterminated MAPI threads remaining"));

        }

        private void MapiUninitialisationCrashDetected(object sender, EventArgs e)
        {
            CheckDisposed();
            if (sender != null)
                throw new InvalidOperationException("Sender should be null for MAPI control events");
            OnAnnounce(new Report(ReportLevelType.Error, this, "Crash in MAPIUnitialize"));
        }

        private void InitialisingSession(object sender, EventArgs e)
		{
            CheckDisposed();
            if (sender != null)
                throw new InvalidOperationException("Sender should be null for MAPI control events");
            OnAnnounce(new Report(this, "MAPI session initialising"));
		}

        private void InitialisedSession(object sender, EventArgs e)
		{
            CheckDisposed();
            if (sender != null)
                throw new InvalidOperationException("Sender should be null for MAPI control events");
            OnAnnounce(new Report(this, "MAPI session initialised"));
		}

        private void TerminatingSession(object sender, EventArgs e)
		{
            CheckDisposed();
            if (sender != null)
                throw new InvalidOperationException("Sender should be null for MAPI control events");
            OnAnnounce(new Report(this, "MAPI session terminating"));
		}

        private void TerminatedSession(object sender, EventArgs e)
		{
            CheckDisposed();
            if (sender != null)
                throw new InvalidOperationException("Sender should be null for MAPI control events");
            OnAnnounce(new Report(this, "MAPI session terminated"));
		}

        /// <summary>
        /// Called at the top of nearly every member, including the event handlers, so anything
        /// arriving after disposal throws ObjectDisposedException naming this type.
        /// </summary>
        private void CheckDisposed()
        {
            if (disposed)
                throw new ObjectDisposedException(GetType().FullName);
        }
	}
}
