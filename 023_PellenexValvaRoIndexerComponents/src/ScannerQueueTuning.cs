/*
 * Holds the scanner queue's tuning values, loading each one from mirrored registry settings with a
 * built-in default and validating it through a private setter. Instances come only from Create and
 * start uninitialised. Until Restore has completed once without error, every getter throws
 * InvalidOperationException, and therefore so does Report. Restore and all reads take the same
 * lock, so a read waits for any restore in progress. Report raises each current value as a
 * basic-privacy report through Announce.
 */
using System;
using System.Globalization;
using Common.Registry;
using Pellenex.Diagnostics;

namespace Pellenex.ValvaRo.Indexer.Components
{
    /// <summary>
    /// Holds scanner queue tuning parameters.
    /// </summary>
    [Serializable]
    public sealed class ScannerQueueTuning : IReporter
    {
         #region Fields

        /// <summary>
        /// Occurs when an event is being reported.
        /// </summary>
        public event EventHandler<ReportEventArgs> Announce;

        /// <summary>
        /// Contains the activity expiration time.
        /// </summary>
        private TimeSpan expiredActivityInterval;

        /// <summary>
        /// Contains the file system rescan timer interval.
        /// </summary>
        private TimeSpan rescanTimerInterval;

        /// <summary>
        /// Contains the ignore throttle threshold attribute.
        /// </summary>
        private TimeSpan ignoreThrottleThreshold;

        /// <summary>
        /// Contains the scan resolution.
        /// </summary>
        private Int32 activityResolution;

        /// <summary>
        /// Contains the interest equivalency difference.
        /// </summary>
        private Double interestEquivalencyDifference;

        /// <summary>
        /// Contains the location pause multiplier.
        /// </summary>
        private Double locationPauseMultiplier;

        /// <summary>
        /// Contains the folder pause multiplier.
        /// </summary>
        private Double folderPauseMultiplier;

        /// <summary>
        /// Contains the minumim watch interest.
        /// </summary>
        private Double minimumWatchInterest;

        /// <summary>
        /// Contains the minimum watch activity.
        /// </summary>
        private Double minimumWatchActivity;

        /// <summary>
        /// Contains the maximum number of folder watchers.
        /// </summary>
        private Int32 maximumWatchers;

        /// <summary>
        /// Contains the service status timeout attribute.
        /// </summary>
        private TimeSpan serviceStatusTimeout;

        /// <summary>
        /// Indicates whether the instance has been initialised.
        /// </summary>
        private Boolean initialised;
        #endregion
        /// <summary>
        /// Object to lock object creation/restore for thread safety.
        /// </summary>
        private readonly object restoreLock = new object();
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ScannerQueueTuning" /> class.
        /// </summary>
        private ScannerQueueTuning()
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the expired activity duration.
        /// </summary>
        public TimeSpan ExpiredActivityInterval
        {
            // Every getter follows this pattern: CheckInitialised tests the flag under
            // restoreLock, then the field is read under the lock again. A read that overlaps a
            // Restore therefore waits for that Restore to release the lock.
            get
            {
                this.CheckInitialised();

                lock (this.restoreLock)
                {
                    return this.expiredActivityInterval;
                }
            }

            // The setters are private and called only from Restore, which already holds the lock,
            // so they do not lock themselves. A zero or negative TimeSpan throws, which stops
            // Restore and leaves the instance uninitialised.
            private set
            {
                if (value.Ticks <= 0)
                {
                    throw new ArgumentOutOfRangeException("value", value, "Expired activity interval must be greater than zero");
                }

                this.expiredActivityInterval = value;
            }
        }
        /// <summary>
        /// Gets the corpus rescan timer interval.
        /// </summary>
        public TimeSpan RescanTimerInterval
        {
            get
            {
                this.CheckInitialised();

                lock (this.restoreLock)
                {
                    return this.rescanTimerInterval;
                }
            }

            // Must be strictly positive, and Restore's default is ten seconds.
            private set
            {
                if (value.Ticks <= 0)
                {
                    throw new ArgumentOutOfRangeException("value", value, "Rescan timer interval must be greater than zero");
                }

                this.rescanTimerInterval = value;
            }
        }

        /// <summary>
        /// Gets the ignore throttle threshold duration.
        /// </summary>
        public TimeSpan IgnoreThrottleThreshold
        {
            get
            {
                this.CheckInitialised();

                lock (this.restoreLock)
                {
                    return this.ignoreThrottleThreshold;
                }
            }

            // Must be strictly positive, and Restore's default is one hour.
            private set
            {
                if (value.Ticks <= 0)
                {
                    throw new ArgumentOutOfRangeException("value", value, "Ignore throttle threshold interval must be greater than zero");
                }

                this.ignoreThrottleThreshold = value;
            }
        }

        /// <summary>
        /// Gets the scan activity resolution.
        /// </summary>
        public Int32 ActivityResolution
        {
            get
            {
                this.CheckInitialised();

                lock (this.restoreLock)
                {
                    return this.activityResolution;
                }
            }

            // Zero is rejected as well as negatives, and Restore's default is 4.
            private set
            {
                if (value <= 0)
                {
                    throw new ArgumentOutOfRangeException("value", value, "Scan activity resolution must be greater than zero");
                }

                this.activityResolution = value;
            }
        }

        /// <summary>
        /// Gets the interest equivalence threshold.
        /// </summary>
        public Double InterestEquivalencyDifference
        {
            get
            {
                this.CheckInitialised();

                lock (this.restoreLock)
                {
                    return this.interestEquivalencyDifference;
                }
            }

            // Must be positive. ScannedLocationComparer orders two distinct locations by interest
            // only when their interests differ by at least this much. With the default 0.2,
            // interests 0.7 and 0.4 (difference 0.3) are ordered by interest, while 0.5 and 0.4
            // (difference 0.1) fall back to the scanned locations' own CompareTo.
            private set
            {
                if (value <= 0)
                {
                    throw new ArgumentOutOfRangeException("value", value, "Interest equivalence must be greater than zero");
                }

                this.interestEquivalencyDifference = value;
            }
        }

        /// <summary>
        /// Gets the location pause multiplier.
        /// </summary>
        public Double LocationPauseMultiplier
        {
            get
            {
                this.CheckInitialised();

                lock (this.restoreLock)
                {
                    return this.locationPauseMultiplier;
                }
            }

            // Must be positive, and Restore's default is 0.5.
            private set
            {
                if (value <= 0)
                {
                    throw new ArgumentOutOfRangeException("value", value, "Interest equivalence must be greater than zero");
                }

                this.locationPauseMultiplier = value;
            }
        }

        /// <summary>
        /// Gets the folder pause multiplier.
        /// </summary>
        public Double FolderPauseMultiplier
        {
            get
            {
                this.CheckInitialised();

                lock (this.restoreLock)
                {
                    return this.folderPauseMultiplier;
                }
            }

            // Must be positive, and Restore's default is 0.25.
            private set
            {
                if (value <= 0)
                {
                    throw new ArgumentOutOfRangeException("value", value, "Folder pause multipler must be greater than zero");
                }

                this.folderPauseMultiplier = value;
            }
        }

        /// <summary>
        /// Gets the minimum watch interest.
        /// </summary>
        public Double MinimumWatchInterest
        {
            get
            {
                this.CheckInitialised();

                lock (this.restoreLock)
                {
                    return this.minimumWatchInterest;
                }
            }

            // Must be positive, and Restore's default is 0.2.
            private set
            {
                if (value <= 0)
                {
                    throw new ArgumentOutOfRangeException("value", value, "Minimum watch interest must be greater than zero");
                }

                this.minimumWatchInterest = value;
            }
        }

        /// <summary>
        /// Gets the minimum watch activity.
        /// </summary>
        public Double MinimumWatchActivity
        {
            get
            {
                this.CheckInitialised();

                lock (this.restoreLock)
                {
                    return this.minimumWatchActivity;
                }
            }

            // Must be positive, and Restore's default is 0.5.
            private set
            {
                if (value <= 0)
                {
                    throw new ArgumentOutOfRangeException("value", value, "Minimum watch activity must be greater than zero");
                }

                this.minimumWatchActivity = value;
            }
        }

        /// <summary>
        /// Gets the list of maximum watchers.
        /// </summary>
        public Int32 MaximumWatchers
        {
            get
            {
                this.CheckInitialised();

                lock (this.restoreLock)
                {
                    return this.maximumWatchers;
                }
            }

            private set
            {
                // Unlike every other setting, zero is accepted here and only negative counts
                // throw. Restore's default is 10.
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("value", value, "Maximum watchers cannot be less than zero");
                }

                this.maximumWatchers = value;
            }
        }

        /// <summary>
        /// Gets the service status timeout.
        /// </summary>
        public TimeSpan ServiceStatusTimeout
        {
            get
            {
                this.CheckInitialised();

                lock (this.restoreLock)
                {
                    return this.serviceStatusTimeout;
                }
            }

            private set
            {
                // Must be strictly positive, and Restore's default is one minute.
                if (value.Ticks <= 0)
                {
                    throw new ArgumentOutOfRangeException("value", value, "Service status timeout interval must be greater than zero");
                }

                this.serviceStatusTimeout = value;
            }
        }
        #endregion
        #region Methods
        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public static ScannerQueueTuning Create()
        {
            // Returns an instance with every field at its type default and the initialised flag
            // false. Callers must call Restore before reading any property.
            return new ScannerQueueTuning();
        }

        /// <summary>
        /// Restores the configuration data.
        /// </summary>
        public void Restore()
        {
            // The settings object is disposed when the using block ends, after every value has
            // been read or a read or setter has thrown.
            using (RegistryData data = new MirroredSettings())
            {
                // Holding the lock for the whole load makes getters and CheckInitialised on other
                // threads wait until the load finishes.
                lock (this.restoreLock)
                {
                    // Cleared first so that if any setter below throws on an out-of-range stored
                    // value, the instance is left uninitialised and every getter throws. Settings
                    // assigned before the failing one keep their new values.
                    this.initialised = false;

                    // The second argument of each read is its default, for example one day here
                    // and ten seconds for the rescan interval. A failure at any line skips all the
                    // reads after it.
                    this.ExpiredActivityInterval = data.ReadTimeSpan("SearchScannerExpiredActivityInterval", TimeSpan.FromDays(1));
                    this.RescanTimerInterval = data.ReadTimeSpan("SearchScannerRescanTimerInterval", TimeSpan.FromSeconds(10));
                    this.IgnoreThrottleThreshold = data.ReadTimeSpan("SearchScannerIgnoreThrottleThreshold", TimeSpan.FromHours(1));
                    this.ActivityResolution = data.ReadInt32("SearchScannerActivityResolution", 4);
                    this.InterestEquivalencyDifference = data.ReadDouble("SearchScannerInterestEquivalencyDifference", 0.2);
                    this.LocationPauseMultiplier = data.ReadDouble("SearchScannerLocationPauseMultiplier", 0.5);
                    this.FolderPauseMultiplier = data.ReadDouble("SearchScannerFolderPauseMultiplier", 0.25);
                    this.MinimumWatchInterest = data.ReadDouble("SearchScannerMinimumWatchInterest", 0.2);
                    this.MinimumWatchActivity = data.ReadDouble("SearchScannerMinimumWatchActivity", 0.5);
                    this.MaximumWatchers = data.ReadInt32("SearchScannerMaximumWatchers", 10);
                    this.ServiceStatusTimeout = data.ReadTimeSpan("SearchScannerServiceStatusTimeout", TimeSpan.FromMinutes(1));

                    // Reached only after all eleven values have passed their setters' checks.
                    this.initialised = true;
                }
            }
        }

        /// <summary>
        /// Reports the current settings.
        /// </summary>
        /// <exception cref="InvalidOperationException"><see cref="ScannerQueueTuning" /> is not initialised.</exception>
        public void Report()
        {
            // Each getter checks initialisation, so on an uninitialised instance this first line
            // throws before anything is announced. Numbers use the invariant culture, so 0.25
            // always prints with a dot. TimeSpans use their culture-independent default format.
            this.OnAnnounce(new Report(this, PrivacyLevelType.Basic, "Scanner tuning: expired activity interval", this.ExpiredActivityInterval.ToString()));
            this.OnAnnounce(new Report(this, PrivacyLevelType.Basic, "Scanner tuning: rescan timer interval", this.RescanTimerInterval.ToString()));
            this.OnAnnounce(new Report(this, PrivacyLevelType.Basic, "Scanner tuning: ignore throttle threshold", this.IgnoreThrottleThreshold.ToString()));
            this.OnAnnounce(new Report(this, PrivacyLevelType.Basic, "Scanner tuning: activity resolution", this.ActivityResolution.ToString(CultureInfo.InvariantCulture)));
            this.OnAnnounce(new Report(this, PrivacyLevelType.Basic, "Scanner tuning: interest equivalency difference", this.InterestEquivalencyDifference.ToString(CultureInfo.InvariantCulture)));
            this.OnAnnounce(new Report(this, PrivacyLevelType.Basic, "Scanner tuning: location pause multiplier", this.LocationPauseMultiplier.ToString(CultureInfo.InvariantCulture)));
            this.OnAnnounce(new Report(this, PrivacyLevelType.Basic, "Scanner tuning: folder pause multiplier", this.FolderPauseMultiplier.ToString(CultureInfo.InvariantCulture)));
            this.OnAnnounce(new Report(this, PrivacyLevelType.Basic, "Scanner tuning: minimum watch interest", this.MinimumWatchInterest.ToString(CultureInfo.InvariantCulture)));
            this.OnAnnounce(new Report(this, PrivacyLevelType.Basic, "Scanner tuning: minimum watch activity", this.MinimumWatchActivity.ToString(CultureInfo.InvariantCulture)));
            this.OnAnnounce(new Report(this, PrivacyLevelType.Basic, "Scanner tuning: maximum watchers", this.MaximumWatchers.ToString(CultureInfo.InvariantCulture)));
            this.OnAnnounce(new Report(this, PrivacyLevelType.Basic, "Scanner tuning: service status timeout", this.ServiceStatusTimeout.ToString()));
        }

        /// <summary>
        /// Raises the <see cref="Announce"/> event.
        /// </summary>
        /// <param name="message">The event data.</param>
        /// <exception cref="ArgumentNullException"><paramref name="message"/> is null.</exception>
        private void OnAnnounce(Report message)
        {
            // A null report throws rather than being silently dropped, even when there are no
            // subscribers.
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            // Copied to a local so that a handler removed on another thread between the check and
            // the call cannot cause a null invocation. With no subscribers, the report is
            // discarded.
            var announce = this.Announce;
            if (announce != null)
            {
                announce(this, new ReportEventArgs(message));
            }
        }

        /// <summary>
        /// Checks if this is initialised - throws an Exception otherwise.
        /// </summary>
        private void CheckInitialised()
        {
            // Reads the flag under the same lock Restore holds, so the check waits for a restore
            // in progress rather than seeing it half done.
            lock (this.restoreLock)
            {
                if (!this.initialised)
                {
                    throw new InvalidOperationException("Scanner queue tuning has not been initialised");
                }
            }
        }
        #endregion

    }
}
