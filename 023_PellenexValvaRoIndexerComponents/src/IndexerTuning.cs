using System;
using System.Globalization;
using Common.Registry;
using Pellenex.Diagnostics;
using Cyredor.Search;

namespace Pellenex.ValvaRo.Indexer.Components
{
	/// <summary>
	/// Collected user-settable tuning parameters
	/// </summary>
	[Serializable()]
	public sealed class IndexerTuning : IDisposable, IReporter
	{
		/// <summary>
		/// Initialises the object
		/// </summary>
		private IndexerTuning(ScannerQueueTuning scannerTuning, BuilderQueueTuning builderTuning)
		{
			if (scannerTuning == null)
			{
				throw new ArgumentNullException("scannerTuning");
			}
			if (builderTuning == null)
			{
				throw new ArgumentNullException("builderTuning");
			}
			this.scannerTuning = scannerTuning;
			// Scanner and builder announcements are forwarded through this object's Announce
			// event.
			this.scannerTuning.Announce += RelayAnnouncement;
			this.builderTuning = builderTuning;
			this.builderTuning.Announce += RelayAnnouncement;
		}

		/// <summary>
		/// This event fires on each reportable event
		/// </summary>
		[field: NonSerialized]
		public event EventHandler<ReportEventArgs> Announce;

		/// <summary>
		/// Gets or sets the periodic commit interval
		/// </summary>
		public TimeSpan PeriodicCommitInterval
		{
			get
			{
				CheckDisposed();
				CheckInitialised();
				// The lock makes readers wait while Restore is loading a consistent set of values.
				lock (restoreLock)
				{
					return periodicCommitInterval;
				}
			}
			set
			{
				// One tick is the smallest allowed value, so a zero or negative interval throws
				// before the stored value changes.
				if (value.Ticks < 1L)
				{
					throw new ArgumentOutOfRangeException("value", value, "Periodic commit interval must be greater than zero");
				}
				CheckDisposed();
				// The setter does not take the lock, since Restore assigns while already holding
				// it.
				periodicCommitInterval = value;
			}
		}

		/// <summary>
		/// Maximum preferred indexer lifetime before being restarted
		/// </summary>
		public TimeSpan IndexerInterval
		{
			get
			{
				CheckDisposed();
				CheckInitialised();
				lock (restoreLock)
				{
					return indexerInterval;
				}
			}
			set
			{
				if (value.Ticks < 1L)
				{
					throw new ArgumentOutOfRangeException("value", value, "Indexer restart interval must be greater than zero");
				}
				CheckDisposed();
				indexerInterval = value;
			}
		}

		/// <summary>
		/// Gets or sets the restart mudulus for the indexers
		/// </summary>
		public int IndexerRestartModulus
		{
			get
			{
				CheckDisposed();
				CheckInitialised();
				lock (restoreLock)
				{
					return indexerRestartModulus;
				}
			}
			set
			{
				if (value < 1)
				{
					throw new ArgumentOutOfRangeException("value", value, "Indexer restart mudulus must be greater than zero");
				}
				CheckDisposed();
				indexerRestartModulus = value;
			}
		}

		/// <summary>
		/// Maximum possible time lapse between indexer
		/// restarts
		/// </summary>
		public TimeSpan MaximumIndexerRestartInterval
		{
			get
			{
				CheckDisposed();
				CheckInitialised();
				// Worked example: with the defaults of 30 minutes and modulus 2, this gives 60
				// minutes. The product is not checked, so very large values overflow the tick
				// count.
				return new TimeSpan(indexerInterval.Ticks * indexerRestartModulus);
			}
		}

		/// <summary>
		/// Gets or sets the finite pause length
		/// </summary>
		public TimeSpan FinitePauseLength
		{
			get
			{
				CheckDisposed();
				CheckInitialised();
				lock (restoreLock)
				{
					return finitePauseLength;
				}
			}
			set
			{
				if (value.Ticks < 1L)
				{
					throw new ArgumentOutOfRangeException("value", value, "Finite pause length must be greater than zero");
				}
				CheckDisposed();
				finitePauseLength = value;
			}
		}

		/// <summary>
		/// Gets or sets the location refresh delay
		/// </summary>
		public TimeSpan LocationRefreshDelay
		{
			get
			{
				CheckDisposed();
				CheckInitialised();
				lock (restoreLock)
				{
					return locationRefreshDelay;
				}
			}
			set
			{
				if (value.Ticks < 1L)
				{
					throw new ArgumentOutOfRangeException("value", value, "Location refresh delay must be greater than zero");
				}
				CheckDisposed();
				locationRefreshDelay = value;
			}
		}

		/// <summary>
		/// Gets the queue tuning for the scanner
		/// </summary>
		public ScannerQueueTuning ScannerTuning
		{
			get
			{
				CheckDisposed();
				return scannerTuning;
			}
		}

		/// <summary>
		/// Gets the queue tuning for the builder
		/// </summary>
		public BuilderQueueTuning BuilderTuning
		{
			get
			{
				CheckDisposed();
				// The scanner getter does not take the lock, but this one does; both return fields
				// fixed at construction.
				lock (restoreLock)
				{
					return builderTuning;
				}
			}
		}

		/// <summary>
		/// Creates a new indexer tuning set with optional settings restore
		/// </summary>
		public static IndexerTuning Create()
		{
			// If creating the builder throws, the scanner already created is not disposed here.
			ScannerQueueTuning scanner = ScannerQueueTuning.Create();
			BuilderQueueTuning builder = BuilderQueueTuning.Create();
			try
			{
				return new IndexerTuning(scanner, builder);
			}
			catch
			{
				// Only the builder is disposed on failure, matching Dispose, which also releases
				// only the builder.
				builder.Dispose();
				throw;
			}
		}

		/// <summary>
		/// Restores the parameteres from the settings
		/// </summary>
		public void Restore()
		{
			OnAnnounce(new Report(this, "Restoring tuning parameters"));
			try
			{
				lock (restoreLock)
				{
					// Getters throw while this is false, so a Restore that fails partway leaves
					// the object unusable until a later Restore succeeds.
					initialised = false;
					ScannerTuning.Restore();
					BuilderTuning.Restore();
					using (MirroredSettings settings = new MirroredSettings())
					{
						// Defaults used when a setting is absent: commit every 1 minute, indexer
						// interval 30 minutes, pause 10 minutes, modulus 2, refresh delay 3
						// seconds. A stored zero or negative value makes the setter throw.
						PeriodicCommitInterval = settings.ReadTimeSpan("SearchIndexerPeriodicCommitInterval", new TimeSpan(0, 1, 0));
						IndexerInterval = settings.ReadTimeSpan("SearchIndexerInterval", new TimeSpan(0, 30, 0));
						FinitePauseLength = settings.ReadTimeSpan("SearchIndexerFinitePauseLength", new TimeSpan(0, 10, 0));
						IndexerRestartModulus = settings.ReadInt32("SearchIndexerRestartModulus", 2);
						LocationRefreshDelay = settings.ReadTimeSpan("SearchIndexerLocationRefreshDelay", new TimeSpan(0, 0, 3));
					}
					initialised = true;
				}
				// Report runs outside the lock, after initialised is set, because its getters
				// check initialisation.
				Report();
			}
			finally
			{
				// This "restored" message is sent even when the restore threw.
				OnAnnounce(new Report(this, "Restored tuning parameters"));
			}
		}

		/// <summary>
		/// Indicates that an indexer should be restarted now
		/// </summary>
		public bool AllowIndexerRestart(Cyredor.Search.Indexer indexer)
		{
			if (indexer == null)
			{
				throw new ArgumentNullException("indexer");
			}
			CheckDisposed();
			CheckInitialised();
			// The non-short-circuit | makes the counter advance on every call, even when the queue
			// is empty. Worked example: with modulus 2, calls with a busy queue are allowed on
			// every second call overall.
			return indexer.QueueBuilder.Empty | (++indexerRestartCounter % indexerRestartModulus == 0);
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
		/// Reports the indexer tuning
		/// </summary>
		private void Report()
		{
			CheckDisposed();
			OnAnnounce(new Report(this, PrivacyLevelType.LowClassified, "Indexer tuning: periodic commit interval", PeriodicCommitInterval.ToString()));
			OnAnnounce(new Report(this, PrivacyLevelType.LowClassified, "Indexer tuning: indexer interval", IndexerInterval.ToString()));
			OnAnnounce(new Report(this, PrivacyLevelType.LowClassified, "Indexer tuning: finite pause length", FinitePauseLength.ToString()));
			OnAnnounce(new Report(this, PrivacyLevelType.LowClassified, "Indexer tuning: indexer restart modulus", IndexerRestartModulus.ToString(CultureInfo.InvariantCulture)));
			OnAnnounce(new Report(this, PrivacyLevelType.LowClassified, "Indexer tuning: location refresh delay", LocationRefreshDelay.ToString()));
			ScannerTuning.Report();
			BuilderTuning.Report();
		}

		/// <summary>
		/// Pumps send message requests
		/// </summary>
		private void OnAnnounce(Report message)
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
			CheckDisposed();
			EventHandler<ReportEventArgs> announce = Announce;
			if (announce != null)
			{
				announce(sender, e);
			}
		}

		/// <summary>
		/// Disposes the object
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (disposing && !disposed)
			{
				builderTuning.Dispose();
				disposed = true;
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
		/// Checks that the object has been initialised
		/// </summary>
		private void CheckInitialised()
		{
			lock (restoreLock)
			{
				if (!initialised)
				{
					throw new InvalidOperationException("Indexer tuning has not been initialised");
				}
			}
		}

		/// <summary>
		/// Synchronization object for access to parameters
		/// </summary>
		private readonly object restoreLock = new object();

		/// <summary>
		/// Maximum time between commits
		/// </summary>
		private TimeSpan periodicCommitInterval;

		/// <summary>
		/// Maximum reporting interval
		/// </summary>
		private TimeSpan indexerInterval;

		/// <summary>
		/// Time to pause on cancel
		/// </summary>
		private TimeSpan finitePauseLength;

		/// <summary>
		/// Mudulus for the restart counter
		/// </summary>
		private int indexerRestartModulus;

		/// <summary>
		/// Delay before locations are refreshed
		/// </summary>
		private TimeSpan locationRefreshDelay;

		/// <summary>
		/// Counter for restarts
		/// </summary>
		private int indexerRestartCounter;

		/// <summary>
		/// Scanner queue tuning
		/// </summary>
		private readonly ScannerQueueTuning scannerTuning;

		/// <summary>
		/// Builder queue tuning
		/// </summary>
		private readonly BuilderQueueTuning builderTuning;

		/// <summary>
		/// Indicates that the object has been initialised
		/// </summary>
		private bool initialised;

		/// <summary>
		/// Indicates that the object has been disposed
		/// </summary>
		private bool disposed;
	}
}
