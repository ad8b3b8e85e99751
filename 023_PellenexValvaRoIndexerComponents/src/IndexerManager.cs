using System;
using System.Collections.Generic;
using System.IO;
using System.Timers;
using Pellenex.Diagnostics;
using Pellenex.ValvaRo.Locations;
using Cyredor.Search;
using IndexFactory = ValvaRo.Search.Utilities.Index;

namespace Pellenex.ValvaRo.Indexer.Components
{
	/// <summary>
	/// Manages the index, its maintenance and the indexed locations for the indexers
	/// </summary>
	public class IndexerManager : IDisposable, IReporter
	{
		/// <summary>
		/// Initialises the object
		/// </summary>
		public IndexerManager(IndexerTuning tuningParameters)
		{
			if (tuningParameters == null)
			{
				throw new ArgumentNullException("tuningParameters");
			}
			this.tuningParameters = tuningParameters;
			indexData = IndexFactory.Create();
			indexData.Announce += RelayAnnouncement;
			indexMaintenance = new IndexMaintenance(indexData);
			indexMaintenance.Announce += RelayAnnouncement;
			// The manager shares the index's folder separators, so paths are split the same way
			// the index stores them.
			locationsManager = new IndexerFilingLocationManager(this.tuningParameters, indexData.FolderSeparators);
			locationsManager.Announce += RelayAnnouncement;
			string databasePath = FilingLocationManager<IndexerFilingLocation>.DatabasePath;
			// Only the single locations database file is watched, in its own directory.
			locationsWatcher = new FileSystemWatcher(Path.GetDirectoryName(databasePath), Path.GetFileName(databasePath));
			locationsWatcher.Changed += LocationsWatcher_Changed;
		}

		/// <summary>
		/// This event fires on each reportable event
		/// </summary>
		public event EventHandler<ReportEventArgs> Announce;

		/// <summary>
		/// Gets the index
		/// </summary>
		public Index IndexData
		{
			get
			{
				CheckDisposed();
				return indexData;
			}
		}

		/// <summary>
		/// Gets the index maintenance
		/// </summary>
		public IndexMaintenance IndexMaintenance
		{
			get
			{
				CheckDisposed();
				return indexMaintenance;
			}
		}

		/// <summary>
		/// Gets the locations manager
		/// </summary>
		public IndexerFilingLocationManager LocationsManager
		{
			get
			{
				CheckDisposed();
				return locationsManager;
			}
		}

		/// <summary>
		/// Loads the locations and starts watching the locations database
		/// </summary>
		public void Start()
		{
			CheckDisposed();
			if (started)
			{
				throw new InvalidOperationException("Indexer manager has already been started");
			}
			// The handler is attached here rather than in the constructor, so that a second call
			// to Start (which throws above) cannot add it twice.
			rescanTimer.Elapsed += RescanTimer_Elapsed;
			// AutoReset is false, so each burst of file changes triggers a single rescan after the
			// delay, not a repeating one.
			rescanTimer.AutoReset = false;
			// The locations are loaded before file events are enabled, so a change cannot start a
			// refresh before the first load has run.
			LocationsManager.Refresh();
			locationsWatcher.EnableRaisingEvents = true;
			started = true;
		}

		/// <summary>
		/// Creates the general indexer
		/// </summary>
		public Cyredor.Search.Indexer CreateIndexer()
		{
			CheckDisposed();
			if (!started)
			{
				throw new InvalidOperationException("Indexer manager has not been started");
			}
			OnAnnounce(new Report(this, "Creating general indexer"));
			return new ReactiveProtocolIndexer(IndexData, LocationsManager, LocationsManager.IndexedLocations, tuningParameters);
		}

		/// <summary>
		/// Creates the CMS indexer
		/// </summary>
		public Cyredor.Search.Indexer CreateCMSProtocolIndexer()
		{
			CheckDisposed();
			if (!started)
			{
				throw new InvalidOperationException("Indexer manager has not been started");
			}
			OnAnnounce(new Report(this, "Creating CMS indexer"));
			// This synthetic location is built in memory rather than read from the database, and
			// it is recreated on each call with the current UTC time.
			IndexerFilingLocation cmsLocation = new IndexerFilingLocation(tuningParameters, new FilingLocation("CMS", 0L, "CMS", "CMS", "CMS", "CMS*", "*", DateTime.UtcNow, ""));
			List<IndexerFilingLocation> locations = new List<IndexerFilingLocation>(LocationsManager.IndexedLocations);
			// The CMS location is placed at the front of the indexed locations; the list is a
			// copy, so the manager's own set is left unchanged.
			locations.Insert(0, cmsLocation);
			return new CMSProtocolIndexer(IndexData, LocationsManager, locations, tuningParameters);
		}

		/// <summary>
		/// Disposes the object
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Disposes the object
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			// Only the watcher, the timer and the index are disposed here. The maintenance object
			// and the locations manager are left as they are.
			if (disposing && !disposed)
			{
				locationsWatcher.Dispose();
				rescanTimer.Dispose();
				indexData.Dispose();
				disposed = true;
			}
		}

		/// <summary>
		/// Pumps send message requests
		/// </summary>
		protected void OnAnnounce(Report message)
		{
			if (message == null)
			{
				throw new ArgumentNullException("message");
			}
			CheckDisposed();
			RelayAnnouncement(this, new ReportEventArgs(message));
		}

		/// <summary>
		/// Raises events generated by the class
		/// </summary>
		private void RelayAnnouncement(object sender, ReportEventArgs e)
		{
			// Once the object is disposed, relayed events from the child objects throw
			// ObjectDisposedException instead of being forwarded.
			CheckDisposed();
			EventHandler<ReportEventArgs> announce = Announce;
			if (announce != null)
			{
				announce(sender, e);
			}
		}

		/// <summary>
		/// Checks that the object has not been disposed
		/// </summary>
		private void CheckDisposed()
		{
			if (disposed)
			{
				throw new ObjectDisposedException(this.GetType().FullName);
			}
		}

		/// <summary>
		/// Restarts the rescan delay when the locations database changes
		/// </summary>
		private void LocationsWatcher_Changed(object sender, FileSystemEventArgs e)
		{
			CheckDisposed();
			OnAnnounce(new Report(this, "Locations database has been modified"));
			// Stopping and restarting the timer pushes the refresh back on each change. With the
			// default delay of 3 seconds, writes 1 second apart lead to one refresh, 3 seconds
			// after the last write.
			rescanTimer.Stop();
			// The delay is read again on every change, so a restored tuning value applies to the
			// next event.
			rescanTimer.Interval = tuningParameters.LocationRefreshDelay.TotalMilliseconds;
			rescanTimer.Start();
		}

		/// <summary>
		/// Refreshes the locations once the rescan delay has passed
		/// </summary>
		private void RescanTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			CheckDisposed();
			OnAnnounce(new Report(this, "Location rescan trigger fired"));
			// The timer fires on a thread-pool thread, so it can overlap a refresh that is already
			// running; the locked method below guards against that.
			RefreshLocationsLocked();
		}

		/// <summary>
		/// Refreshes the locations unless a refresh is already running
		/// </summary>
		private void RefreshLocationsLocked()
		{
			CheckDisposed();
			// Locking the manager object also serialises with any other code that locks the same
			// instance.
			lock (locationsManager)
			{
				// The lock is reentrant, so this flag is what stops a nested call on the same
				// thread from starting a second refresh.
				if (!reloadingLocations)
				{
					reloadingLocations = true;
					try
					{
						RefreshLocations();
					}
					finally
					{
						reloadingLocations = false;
					}
				}
			}
		}

		/// <summary>
		/// Reloads the locations from the database into the current manager
		/// </summary>
		private void RefreshLocations()
		{
			CheckDisposed();
			// The reload goes into a separate manager and is copied over in one call, so the live
			// manager is never half-loaded while the database is read.
			IndexerFilingLocationManager refreshed = new IndexerFilingLocationManager(tuningParameters, IndexData.FolderSeparators);
			refreshed.Refresh();
			LocationsManager.RefreshFrom(refreshed.AllLocations);
		}

		/// <summary>
		/// Index
		/// </summary>
		private readonly Index indexData;

		/// <summary>
		/// Index maintenance
		/// </summary>
		private readonly IndexMaintenance indexMaintenance;

		/// <summary>
		/// Indexer tuning
		/// </summary>
		private readonly IndexerTuning tuningParameters;

		/// <summary>
		/// Manager for the indexed locations
		/// </summary>
		private readonly IndexerFilingLocationManager locationsManager;

		/// <summary>
		/// Watcher for the locations database
		/// </summary>
		private readonly FileSystemWatcher locationsWatcher;

		/// <summary>
		/// Indicates that the locations are being reloaded
		/// </summary>
		private bool reloadingLocations;

		/// <summary>
		/// Indicates that the manager has been started
		/// </summary>
		private bool started;

		/// <summary>
		/// Indicates that the object has been disposed
		/// </summary>
		private bool disposed;

		/// <summary>
		/// Timer delaying location rescans
		/// </summary>
		private readonly Timer rescanTimer = new Timer();
	}
}
