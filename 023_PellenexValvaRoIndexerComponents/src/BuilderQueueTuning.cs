namespace Pellenex.ValvaRo.Indexer.Components
{
    using System;
    using System.Globalization;
    using Microsoft.Win32;
    using Cyredor.Search;
    using Common.Registry;
    using Pellenex.Diagnostics ;
    using Pellenex.ValvaRo.Locations;
    using Windows = System.Windows.Forms;

    /// <summary>
    /// Instances of this class encapsulate tuning parameters for the builder queue.  Using this class is threadsafe.
    /// </summary>
    /// <remarks>
    /// Instances of this class are mutable but using this class is threadsafe.  Building work performance is achieved through the
    /// use of this class.
    /// </remarks>
    [Serializable]
    public sealed class BuilderQueueTuning : IDisposable, IReporter
    {
        #region Fields

        /// <summary>
        /// The queueLimit field.
        /// </summary>
        private int queueLimit;

        /// <summary>
        /// The buildThrottlePauseFactor field.
        /// </summary>
        private int buildThrottlePauseFactor;

        /// <summary>
        /// The batteryThrottleMultiplier field.
        /// </summary>
        private int batteryThrottleMultiplier;

        /// <summary>
        /// The averageItemSample field.
        /// </summary>
        private int averageItemSample;

        /// <summary>
        /// The interestCurveWeight field.
        /// </summary>
        private double interestCurveWeight;

        /// <summary>
        /// The reduceRateFactor field.
        /// </summary>
        private double reduceRateFactor = 1;

        /// <summary>
        /// The battery field.
        /// </summary>
        private bool battery;

        /// <summary>
        /// The resuming field.
        /// </summary>
        private bool resuming;

        /// <summary>
        /// The initialised field.
        /// </summary>
        private bool initialised;

        /// <summary>
        /// The disposed field.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// The batteryLock field.
        /// </summary>
        private readonly object batteryLock = new object();

        /// <summary>
        /// The resumingLock field.
        /// </summary>
        private readonly object resumingLock = new object();

        /// <summary>
        /// The restoreLock field.
        /// </summary>
        private readonly object restoreLock = new object();

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the BuilderQueueTuning class.
        /// </summary>
        private BuilderQueueTuning()
        {
            // Register for power mode notifications
            SystemEvents.PowerModeChanged +=
                new PowerModeChangedEventHandler(this.SystemEvents_PowerModeChanged);

            // Monitor battery status
            this.battery = BuildBatteryStatus();
        }

        #endregion Constructors

        #region Events

        /// <summary>
        /// Occurs when the builder queue announces an event.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler<ReportEventArgs> Announce;

        #endregion Events

        #region Properties

        /// <summary>
        /// Gets or sets the limit of items that can be queued for building work.
        /// </summary>
        /// <remarks>
        /// Setting this value to -1 allows an unlimited number of items to be queued.
        /// </remarks>
        /// <value>Item limit, an integer value greater than 0 or -1 to specify unlimited.</value>
        /// <exception cref="ArgumentOutOfRangeException">
        /// Limit is less than -1.
        /// </exception>
        public int QueueLimit
        {
            // Every getter first checks disposal and then that Restore has run, so reading any
            // tuning value before Restore throws InvalidOperationException.
            get
            {
                this.CheckDisposed();
                this.CheckInitialised();

                // The getter takes restoreLock, so a reader waits while Restore is rewriting the
                // whole set and never sees half of a refreshed set of values.
                lock (this.restoreLock)
                {
                    return this.queueLimit;
                }
            }

            // Setters take no lock of their own; Restore calls them while it already holds
            // restoreLock.
            private set
            {
                // -1 means unlimited, so it is the only negative value allowed; 0 passes this
                // check.
                if (value < -1)
                {
                    // Validation runs before the disposal check, so a bad value throws
                    // ArgumentOutOfRangeException even on a disposed instance.
                    throw new ArgumentOutOfRangeException(
                        "value",
                        value,
                        "Queue limit must be greater than or equal to -1");
                }

                this.CheckDisposed();
                this.queueLimit = value;
            }
        }

        /// <summary>
        /// Gets or sets the factor against an item's estimated build time to determine how long to pause between processing items in the builder.
        /// </summary>
        /// <remarks>
        /// Increasing this value will lengthen the pauses and give more time for other tasks running on on the machine.
        /// </remarks>
        /// <value>Factor, an integer value greater than 0.</value>
        /// <exception cref="ArgumentOutOfRangeException">
        /// Factor is a non-positive value.
        /// </exception>
        public int BuildThrottlePauseFactor
        {
            get
            {
                this.CheckDisposed();
                this.CheckInitialised();

                lock (this.restoreLock)
                {
                    return this.buildThrottlePauseFactor;
                }
            }

            private set
            {
                // Zero is rejected as well, so the pause factor cannot silently turn off
                // throttling.
                if (value <= 0)
                {
                    throw new ArgumentOutOfRangeException(
                        "value",
                        value,
                        "Factor must be greater than zero");
                }

                this.CheckDisposed();
                this.buildThrottlePauseFactor = value;
            }
        }

        /// <summary>
        /// Gets or sets the factor to use when a machine is running on battery power.  This further reduces build impact when under battery.
        /// </summary>
        /// <value>Factor, an integer value greater than 0.</value>
        /// <remarks>
        /// Increasing this value will make pauses longer when under battery.  This value is multiplied against
        /// item build time and <see cref="BuildThrottlePauseFactor"/>.
        /// </remarks>
        /// <exception cref="ArgumentOutOfRangeException">
        /// Factor is a non-positive value.
        /// </exception>
        public int BatteryThrottleMultiplier
        {
            get
            {
                this.CheckDisposed();
                this.CheckInitialised();

                lock (this.restoreLock)
                {
                    return this.batteryThrottleMultiplier;
                }
            }

            private set
            {
                // Zero is rejected, so battery mode can never shorten the wait to nothing.
                if (value <= 0)
                {
                    throw new ArgumentOutOfRangeException(
                        "value",
                        value,
                        "Multiplier must be greater than zero");
                }

                this.CheckDisposed();
                this.batteryThrottleMultiplier = value;
            }
        }

        /// <summary>
        /// Gets or sets the number of latest build times on an item that are measured when calculating average item build time.
        /// </summary>
        /// <value>Sample size to take into account when measuring an item's average build time, expressed as an integer value.</value>
        /// <exception cref="ArgumentOutOfRangeException">
        /// Sample size is a negative or zero value.
        /// </exception>
        public int AverageItemSample
        {
            get
            {
                this.CheckDisposed();
                this.CheckInitialised();

                lock (this.restoreLock)
                {
                    return this.averageItemSample;
                }
            }

            private set
            {
                // The sample must hold at least one build time.
                if (value <= 0)
                {
                    throw new ArgumentOutOfRangeException(
                        "value",
                        value,
                        "Sample size must be greater than zero");
                }

                this.CheckDisposed();
                this.averageItemSample = value;
            }
        }

        /// <summary>
        /// Gets or sets the factor used to reduce the build rate.
        /// </summary>
        /// <value>Factor, a double greater than 0.</value>
        /// <exception cref="ArgumentOutOfRangeException">
        /// Factor is a negative value.
        /// </exception>
        /// <remarks>This is a tuning parameter that may change at runtime and is not persisted.</remarks>
        public double ReduceRateFactor
        {
            get
            {
                this.CheckDisposed();
                this.CheckInitialised();

                lock (this.restoreLock)
                {
                    return this.reduceRateFactor;
                }
            }

            // This is the only public setter, so callers can change the rate at runtime; Restore
            // never reads or writes it, and it keeps its initial value of 1 until someone sets it.
            set
            {
                // Zero is accepted and turns every computed wait into zero.
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException(
                        "value",
                        value,
                        "Rate reduction factor must be positive");
                }

                this.CheckDisposed();
                // This write takes no lock, unlike the getter.
                this.reduceRateFactor = value;
            }
        }

        /// <summary>
        /// Gets or sets the weighting assigned to the user's interest curve when a document is indexed/built.
        /// </summary>
        /// <value>Weight, a double greater than 0.0 representing as a percentage the weight to give to an item's interest.</value>
        /// <exception cref="ArgumentOutOfRangeException">
        /// Weight is a negative value.
        /// </exception>
        /// <remarks>
        /// The default value is 8%.
        /// </remarks>
        public double InterestCurveWeight
        {
            get
            {
                this.CheckDisposed();
                this.CheckInitialised();

                lock (this.restoreLock)
                {
                    return this.interestCurveWeight;
                }
            }

            private set
            {
                // Zero is accepted and means interest gets no weight.
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException(
                        "value",
                        value,
                        "The interest curve weight cannot be less than zero");
                }

                this.CheckDisposed();
                this.interestCurveWeight = value;
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Creates an instance of <see cref="BuilderQueueTuning"/>.
        /// </summary>
        /// <returns>Instance of BuilderQueueTuning.</returns>
        public static BuilderQueueTuning Create()
        {
            return new BuilderQueueTuning();
        }

        /// <summary>
        /// Restores all tuning parameters from persisted data.
        /// </summary>
        public void Restore()
        {
            // The settings are read inside the lock so a reader blocks until the whole set is
            // loaded.
            using (MirroredSettings settings = new MirroredSettings())
            {
                lock (this.restoreLock)
                {
                    // initialised is cleared first, so if any setter throws on a bad stored value,
                    // the getters keep throwing until a later Restore succeeds.
                    this.initialised = false;

                    // Defaults used when nothing is stored: limit 100000, pause factor 3, battery
                    // multiplier 5, sample 20, interest weight 0.08.
                    this.QueueLimit = settings.ReadInt32("SearchBuilderQueueLimit", 100000);
                    this.BuildThrottlePauseFactor = settings.ReadInt32("SearchBuilderThrottlePauseFactor", 3);
                    this.BatteryThrottleMultiplier = settings.ReadInt32("SearchBuilderBatteryThrottleMultiplier", 5);
                    this.AverageItemSample = settings.ReadInt32("SearchBuilderAverageItemSample", 20);
                    this.InterestCurveWeight = settings.ReadDouble("SearchBuilderInterestCurveWeight", 0.08);

                    this.initialised = true;
                }
            }
        }

        /// <summary>
        /// Dispose of memory.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Obtains the time that the processor should wait before working on an item.
        /// </summary>
        /// <param name="location">Location that was just indexed.</param>
        /// <param name="item">Indexed item.</param>
        /// <returns>Time that the processor should wait until processing an item.</returns>
        public TimeSpan ObtainItemWaitInterval(IndexerFilingLocation location, ScannedLocation item)
        {
            if (location == null)
            {
                throw new ArgumentNullException("location");
            }

            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            // The method reads the fields directly rather than through the properties, so it does
            // not check that Restore has run.
            this.CheckDisposed();

            bool waitZero;

            // Wait time is based upon time to build an individual item in the builder and an appropriate factor based upon that time.
            lock (this.resumingLock)
            {
                // Appraoching the queue after resuming should not require a throttle.
                waitZero = this.resuming;
                // The resume flag is cleared as it is read, so only the first item after a resume
                // skips the wait.
                this.resuming = false;
            }

            double slowdown = 0;

            // With no build history for the location, the wait stays zero.
            if (!waitZero && location.AverageItemBuildTime != null)
            {
                long buildTime = location.AverageItemBuildTime.Value.Ticks;

                // Apply the interest curve to influence the build rate.
                // We are working with the interest property in the location here because
                // this has to be accessed and passed around in a thread safe manner and this in turn
                // serves as a conduit for passing the value to the processor where it can be persisted
                // at some later stage.
                double interest = location.Interest;
                // CalculateTimeProportion reads InterestCurveWeight through its getter, so this
                // call throws if Restore has not run.
                double timeProportion = this.CalculateTimeProportion(location.InterestPoint, item.LastUpdated);
                double influence = interest * timeProportion;
                // Example: build time 1000 ticks and influence 0.25 give (1000 - 250) * 3 * 1 =
                // 2250 ticks. Higher interest in recently updated items shortens the pause.
                slowdown = (buildTime - (long)(buildTime * influence)) * this.buildThrottlePauseFactor * this.reduceRateFactor;

                bool slowMode;
                lock (this.batteryLock)
                {
                    slowMode = this.battery;
                }

                // Use the battery saving throttle.
                if (slowMode)
                {
                    // Example: 2250 ticks on battery with multiplier 5 give 11250 ticks.
                    slowdown *= this.batteryThrottleMultiplier;
                }
            }

            return TimeSpan.FromTicks((long)slowdown);
        }

        /// <summary>
        /// Calculates the time proportion between now and the given time.  A value of 0.0 indicates the times are equal, a value of 1.0 indicates the check is a long way away.
        /// </summary>
        /// <param name="now">Now.</param>
        /// <param name="check">Time to check.</param>
        /// <returns>Time proportion calculation.</returns>
        public double CalculateTimeProportion(DateTime now, DateTime check)
        {
            this.CheckDisposed();
            // Result ranges from 0.0 when the times are equal to 1.0 when they are far apart.
            return Relevance.CalculateTimeProportion(now, check, this.InterestCurveWeight);
        }

        /// <summary>
        /// Announces self diagnostics to any event handlers.
        /// </summary>
        public void Report()
        {
            this.CheckDisposed();

            // The property getters are used here, so a report before Restore throws.
            this.OnAnnounce(new Report(this, PrivacyLevelType.OperationalData, "Builder tuning: queue limit", this.QueueLimit.ToString(CultureInfo.InvariantCulture)));
            this.OnAnnounce(new Report(this, PrivacyLevelType.OperationalData, "Builder tuning: build throttle pause factor", this.BuildThrottlePauseFactor.ToString(CultureInfo.InvariantCulture)));
            this.OnAnnounce(new Report(this, PrivacyLevelType.OperationalData, "Builder tuning: battery throttle multiplier", this.BatteryThrottleMultiplier.ToString(CultureInfo.InvariantCulture)));
            this.OnAnnounce(new Report(this, PrivacyLevelType.OperationalData, "Builder tuning: average item sample", this.AverageItemSample.ToString(CultureInfo.InvariantCulture)));
            this.OnAnnounce(new Report(this, PrivacyLevelType.OperationalData, "Builder tuning: interest curve weight", this.InterestCurveWeight.ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Obtains the current battery status of the machine.
        /// </summary>
        /// <returns>True if the machine is running on battery.</returns>
        private static bool BuildBatteryStatus()
        {
            // Only Offline counts as battery; Unknown is treated as mains power, and so is a
            // platform that reports no power status (no display, or not implemented).
            try
            {
                return Windows.SystemInformation.PowerStatus.PowerLineStatus
                    == Windows.PowerLineStatus.Offline;
            }
            catch (Exception exception) when (exception is NotImplementedException || exception is TypeInitializationException)
            {
                return false;
            }
        }

        /// <summary>
        /// Announces self diagnostics.
        /// </summary>
        /// <param name="message">Diagnostics.</param>
        private void OnAnnounce(Report message)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            this.CheckDisposed();
            {
                // The handler is copied to a local first so a handler removed on another thread
                // cannot cause a null call.
                EventHandler<ReportEventArgs> announce = Announce;
                announce?.Invoke(this, new ReportEventArgs(message));
            }
        }

        /// <summary>
        /// Dispose of objects.
        /// </summary>
        /// <param name="disposing">True to dispose of objects.</param>
        private void Dispose(bool disposing)
        {
            if (disposing && !this.disposed)
            {
                // Unregister power mode event handler
                SystemEvents.PowerModeChanged -=
                    new PowerModeChangedEventHandler(this.SystemEvents_PowerModeChanged);

                this.disposed = true;
            }
        }

        /// <summary>
        /// Called when the system forwards a power event.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Power event arguments.</param>
        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            // This throws if an event arrives after disposal on the SystemEvents thread.
            this.CheckDisposed();

            switch (e.Mode)
            {
                case PowerModes.Resume:
                    // The flag stays set until the next wait request consumes it.
                    lock (this.resumingLock)
                    {
                        this.resuming = true;
                    }

                    break;

                case PowerModes.StatusChange:
                    // AC/battery hardware status changed
                    lock (this.batteryLock)
                    {
                        // Battery state is read again on every status change instead of being
                        // inferred from the event.
                        this.battery = BuildBatteryStatus();
                    }

                    break;
            }
        }

        /// <summary>
        /// Verifies that the instance has not been disposed.
        /// </summary>
        /// <exception cref="ObjectDisposedException">The instance has been disposed.</exception>
        private void CheckDisposed()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }
        }

        /// <summary>
        /// Ensures that the instance has been initialised with parameter values through invocation of <see cref="Restore"/>.
        /// </summary>
        /// <exception cref="InvalidOperationException">Parameters have not been initialised.</exception>
        private void CheckInitialised()
        {
            lock (this.restoreLock)
            {
                if (!this.initialised)
                {
                    throw new InvalidOperationException("Builder queue tuning has not been initialised");
                }
            }
        }

        #endregion Methods
    }
}
