using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Cyredor.Search;
using Pellenex.ValvaRo.Locations;
using ValvaRo.Search;

namespace Pellenex.ValvaRo.Indexer.Components
{
    /// <summary>Information about a filing location being processed by the indexer</summary>
    [Serializable]
    public sealed class IndexerFilingLocation : SearchFilingLocation, INotifyPropertyChanged
    {
        /// <summary>Temporary state, not persisted</summary>
        [NonSerialized]
        private readonly Stopwatch LastBuildItemTimer = new Stopwatch();

        /// <summary>Temporary state, not persisted</summary>
        [NonSerialized]
        private static readonly DateTime Minimum = DateTime
            .SpecifyKind(DateTime.MinValue, DateTimeKind.Utc);

        /// <summary>Item build times</summary>
        private readonly List<TimeSpan> itemBuildTimes;

        /// <summary>Item build pause times</summary>
        private readonly List<TimeSpan> itemPauseTimes;

        /// <summary>The indexer tuning parameters</summary>
        private IndexerTuning tuning;

        /// <summary>Whether the filing location is being watched for changes</summary>
        private bool watching;

        /// <summary>The time when the location was last scanned</summary>
        private DateTime? lastScannedTime;

        /// <summary>The time of the most recent item indexed at this location</summary>
        private DateTime? mostRecentIndexItemTime;

        /// <summary>Whether the location is being scanned</summary>
        private bool? scanning;

        /// <summary>Whether the location failed scanning with an error</summary>
        private bool? scanFailure;

        /// <summary>The number of items indexed at this location</summary>
        private int indexedItemCount;

        /// <summary>The number of items indexed and then marked as deleted</summary>
        private int deletedItemCount;

        /// <summary>The number of item search index updates pending a document commit</summary>
        private int commitPendingItemCount;

        /// <summary>The estimated queue size for the metadata builder for this location</summary>
        private int builderQueueCount;

        /// <summary>The number of items built at this location</summary>
        private int builtItemCount;

        /// <summary>The number of items whose queue builder entries were discarded for this
        /// location</summary>
        private int discardedItemCount;

        /// <summary>The number of item builds resulting in error at this location</summary>
        private int buildingErrorCount;

        /// <summary>The number of items scanned and found to be new or updated</summary>
        private int scannedItemCount;

        /// <summary>The number of items scanned and found to be already indexed</summary>
        private int skippedItemCount;

        /// <summary>The number of items scanned and rejected from the index due to being too old</summary>
        private int rejectedItemCount;

        /// <summary>The most recently built location</summary>
        private ScannedLocation lastBuilt;

        /// <summary>Whether there are builder queue items for this location</summary>
        private bool? hadBuilderQueueItems = false;

        /// <summary>Whether items were discarded</summary>
        private bool? hadDiscardedItems = false;

        /// <summary>Temporary error count used to check for success in builds</summary>
        private int checkErrorCount;

        /// <summary>The interest point</summary>
        private DateTime interestPoint;

        /// <summary>Whether the filing location is temporarily inactive due to being in a
        /// parent location</summary>
        private bool? subordinate;

        /// <summary>Initializes a new instance of the IndexerFilingLocation class</summary>
        /// <param name="tuning">The indexer tuning parameters</param>
        /// <param name="location">The original location information</param>
        public IndexerFilingLocation(IndexerTuning tuning, FilingLocation location)
            : base(location)
        {
            // Tuning is required because the averages, Interest, Activity and ResetInterestPoint
            // all read it without a null check.
            if (tuning == null)
                throw new ArgumentNullException("tuning");

            this.tuning = tuning;
            this.itemBuildTimes = new List<TimeSpan>();
            this.itemPauseTimes = new List<TimeSpan>();
        }

        /// <summary>Initializes a new instance of the IndexerFilingLocation class</summary>
        /// <param name="location">The original location information to cast</param>
        public IndexerFilingLocation(IndexerFilingLocation location)
            : base(location)
        {
            // This check runs after the base constructor has already received the argument.
            if (location == null)
                throw new ArgumentNullException("location");

            // The time lists are copied, so each instance keeps its own history.
            this.itemBuildTimes = new List<TimeSpan>(location.itemBuildTimes);
            this.itemPauseTimes = new List<TimeSpan>(location.itemPauseTimes);
            this.tuning = location.tuning;
            this.watching = location.watching;
            this.lastScannedTime = location.lastScannedTime;
            this.mostRecentIndexItemTime = location.mostRecentIndexItemTime;
            this.scanning = location.scanning;
            this.scanFailure = location.scanFailure;
            this.indexedItemCount = location.indexedItemCount;
            this.deletedItemCount = location.deletedItemCount;
            this.commitPendingItemCount = location.commitPendingItemCount;
            // These three assignments repeat the ones just above and have no further effect.
            this.indexedItemCount = location.indexedItemCount;
            this.deletedItemCount = location.deletedItemCount;
            this.commitPendingItemCount = location.commitPendingItemCount;
            this.builderQueueCount = location.builderQueueCount;
            this.builtItemCount = location.builtItemCount;
            this.discardedItemCount = location.discardedItemCount;
            this.buildingErrorCount = location.buildingErrorCount;
            this.scannedItemCount = location.scannedItemCount;
            this.skippedItemCount = location.skippedItemCount;
            this.rejectedItemCount = location.rejectedItemCount;
            this.lastBuilt = location.lastBuilt;
            this.hadDiscardedItems = location.hadDiscardedItems;
            this.hadBuilderQueueItems = location.hadBuilderQueueItems;
            this.interestPoint = location.interestPoint;
            this.subordinate = location.subordinate;
        }

        #region Properties

        /// <summary>Gets or sets a value indicating whether the filing location is being watched
        /// for changes</summary>
        public bool Watching
        {
            get
            {
                return this.watching;
            }

            set
            {
                // A change notice is raised only when the value actually changes, so setting the
                // same value again notifies nobody.
                if (this.watching != value)
                {
                    this.watching = value;
                    OnPropertyChanged("Watching");
                }
            }
        }

        /// <summary>Gets or sets the time when the location was last scanned (UTC)</summary>
        public DateTime? LastScannedTime
        {
            get
            {
                return this.lastScannedTime;
            }

            set
            {
                if (this.lastScannedTime != value)
                {
                    // Only UTC values or null are accepted. A Local or Unspecified kind throws,
                    // but only when the value differs from the current one.
                    if (value != null && value.Value.Kind != DateTimeKind.Utc)
                    {
                        throw new ArgumentOutOfRangeException(
                            "value", value.Value, "Non-UTC date/time passed");
                    }

                    this.lastScannedTime = value;
                    OnPropertyChanged("LastScannedTime");
                }
            }
        }

        /// <summary>Gets or sets the time of the most recent item indexed at this location
        /// (UTC)</summary>
        public DateTime? MostRecentIndexItemTime
        {
            get
            {
                return this.mostRecentIndexItemTime;
            }

            set
            {
                if (this.mostRecentIndexItemTime != value)
                {
                    if (value != null && value.Value.Kind != DateTimeKind.Utc)
                    {
                        throw new ArgumentOutOfRangeException(
                            "value", value.Value, "Non-UTC date/time passed");
                    }

                    this.mostRecentIndexItemTime = value;
                    OnPropertyChanged("MostRecentIndexItemTime");
                }
            }
        }

        /// <summary>Gets or sets a value indicating whether the location is being
        /// scanned</summary>
        public bool? Scanning
        {
            get
            {
                return this.scanning;
            }

            set
            {
                if (this.scanning != value)
                {
                    this.scanning = value;
                    OnPropertyChanged("Scanning");
                }
            }
        }

        /// <summary>Gets or sets a value indicating whether the location failed scanning with
        /// an error</summary>
        public bool? ScanFailure
        {
            get
            {
                return this.scanFailure;
            }

            set
            {
                if (this.scanFailure != value)
                {
                    this.scanFailure = value;
                    OnPropertyChanged("ScanFailure");
                }
            }
        }

        /// <summary>Gets a value indicating whether the location is being scanned</summary>
        /// <remarks>Backward compatibility property</remarks>
        public bool CurrentlyScanning
        {
            get
            {
                var result = false;
                // Null, meaning queued, counts as not currently scanning.
                if (this.Scanning is bool)
                    result = (bool)this.Scanning;

                return result;
            }
        }

        /// <summary>Gets a value indicating whether the location was scanned</summary>
        /// <remarks>Backward compatibility property</remarks>
        public bool FinishedScanning
        {
            get
            {
                var result = false;
                // Null, meaning queued, also counts as not finished.
                if (this.Scanning is bool)
                    result = !(bool)this.Scanning;

                return result;
            }
        }

        /// <summary>Gets a value indicating whether the location still needs scanning
        /// (queued)</summary>
        /// <remarks>Backward compatibility property</remarks>
        public bool QueuedForScanning
        {
            get
            {
                return this.Scanning == null;
            }
        }

        /// <summary>Gets or sets the number of items indexed at this location</summary>
        public int IndexedItemCount
        {
            get
            {
                return this.indexedItemCount;
            }

            set
            {
                if (this.indexedItemCount != value)
                {
                    this.indexedItemCount = value;
                    OnPropertyChanged("IndexedItemCount");
                }
            }
        }

        /// <summary>Gets or sets the number of items indexed and then marked as deleted</summary>
        public int DeletedItemCount
        {
            get
            {
                return this.deletedItemCount;
            }

            set
            {
                if (this.deletedItemCount != value)
                {
                    this.deletedItemCount = value;
                    OnPropertyChanged("DeletedItemCount");
                }
            }
        }

        /// <summary>Gets or sets the number of item search index updates pending a document
        /// commit</summary>
        public int CommitPendingItemCount
        {
            get
            {
                return this.commitPendingItemCount;
            }

            set
            {
                if (this.commitPendingItemCount != value)
                {
                    this.commitPendingItemCount = value;
                    OnPropertyChanged("CommitPendingItemCount");
                }
            }
        }

        /// <summary>Gets or sets the estimated queue size for the metadata builder for this
        /// location</summary>
        public int BuilderQueueCount
        {
            get
            {
                return this.builderQueueCount;
            }

            set
            {
                if (this.builderQueueCount != value)
                {
                    this.builderQueueCount = value;
                    OnPropertyChanged("BuilderQueueCount");
                }
            }
        }

        /// <summary>Gets or sets the number of items built at this location</summary>
        public int BuiltItemCount
        {
            get
            {
                return this.builtItemCount;
            }

            set
            {
                if (this.builtItemCount != value)
                {
                    this.builtItemCount = value;
                    OnPropertyChanged("BuiltItemCount");
                }
            }
        }

        /// <summary>Gets or sets the number of items whose queue builder entries were discarded
        /// for this location</summary>
        public int DiscardedItemCount
        {
            get
            {
                return this.discardedItemCount;
            }

            set
            {
                if (this.discardedItemCount != value)
                {
                    this.discardedItemCount = value;
                    OnPropertyChanged("DiscardedItemCount");
                }
            }
        }

        /// <summary>Gets or sets the number of item builds resulting in error at this
        /// location</summary>
        public int BuildingErrorCount
        {
            get
            {
                return this.buildingErrorCount;
            }

            set
            {
                if (this.buildingErrorCount != value)
                {
                    this.buildingErrorCount = value;
                    OnPropertyChanged("BuildingErrorCount");
                }
            }
        }

        /// <summary>Gets or sets the number of items scanned and found to be new or updated</summary>
        public int ScannedItemCount
        {
            get
            {
                return this.scannedItemCount;
            }

            set
            {
                if (this.scannedItemCount != value)
                {
                    this.scannedItemCount = value;
                    OnPropertyChanged("ScannedItemCount");
                }
            }
        }

        /// <summary>Gets or sets the number of items scanned and found to be already
        /// indexed</summary>
        public int SkippedItemCount
        {
            get
            {
                return this.skippedItemCount;
            }

            set
            {
                if (this.skippedItemCount != value)
                {
                    this.skippedItemCount = value;
                    OnPropertyChanged("SkippedItemCount");
                }
            }
        }

        /// <summary>Gets or sets the number of items scanned and rejected from the index due to
        /// being too old</summary>
        public int RejectedItemCount
        {
            get
            {
                return this.rejectedItemCount;
            }

            set
            {
                if (this.rejectedItemCount != value)
                {
                    this.rejectedItemCount = value;
                    OnPropertyChanged("RejectedItemCount");
                }
            }
        }

        /// <summary>Gets or sets the most recently built location</summary>
        public ScannedLocation LastBuilt
        {
            get
            {
                return this.lastBuilt;
            }

            set
            {
                if (this.lastBuilt != value)
                {
                    this.lastBuilt = value;
                    OnPropertyChanged("LastBuilt");
                }
            }
        }

        /// <summary>Gets or sets the item build times</summary>
        public IEnumerable<TimeSpan> ItemBuildTimes
        {
            get
            {
                return this.itemBuildTimes;
            }

            set
            {
                // A null value is rejected before the clear, so the existing history is left
                // intact.
                if (value == null)
                    throw new ArgumentNullException("value");

                // The list is refilled in place rather than replaced, because the field is
                // readonly.
                this.itemBuildTimes.Clear();
                this.itemBuildTimes.AddRange(value);

                OnPropertyChanged("ItemBuildTimes");
            }
        }

        /// <summary>Gets or sets the item build pause times</summary>
        public IEnumerable<TimeSpan> ItemPauseTimes
        {
            get
            {
                return this.itemPauseTimes;
            }

            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");

                this.itemPauseTimes.Clear();
                this.itemPauseTimes.AddRange(value);

                OnPropertyChanged("ItemPauseTimes");
            }
        }

        /// <summary>Gets the most recent item build time</summary>
        public TimeSpan? LastItemBuildTime
        {
            get
            {
                // Null means no build has been recorded yet, or the history was cleared by
                // ResetCounters.
                return this.itemBuildTimes.Count > 0
                    ? this.itemBuildTimes.Last() : (TimeSpan?)null;
            }
        }

        /// <summary>Gets the average item build time over recent builds</summary>
        public TimeSpan? AverageItemBuildTime
        {
            get
            {
                // Average would throw on an empty sequence, so an empty list returns null first.
                if (this.itemBuildTimes.Count == 0)
                    return default(TimeSpan?);

                // This averages the most recent AverageItemSample build times, taking them newest
                // first. Example: with times of 2, 4 and 6 seconds and a sample size of 2, the
                // result is 5 seconds. The ticks are averaged as a double and truncated back to a
                // long.
                return new TimeSpan((long)this.ItemBuildTimes
                    .Reverse()
                    .Take(this.tuning.BuilderTuning.AverageItemSample)
                    .Average(item => item.Ticks));
            }
        }

        /// <summary>Gets the most recent pause build time</summary>
        public TimeSpan? LastPauseTime
        {
            get
            {
                return this.itemPauseTimes.Count > 0
                    ? this.itemPauseTimes.Last() : (TimeSpan?)null;
            }
        }

        /// <summary>Gets the average pause build time over recent idle periods</summary>
        public TimeSpan? AverageItemPauseTime
        {
            get
            {
                if (this.itemPauseTimes.Count == 0)
                    return default(TimeSpan?);

                // The same averaging as for build times, applied to the most recent pause times.
                return new TimeSpan((long)this.ItemPauseTimes
                    .Reverse()
                    .Take(this.tuning.BuilderTuning.AverageItemSample)
                    .Average(item => item.Ticks));
            }
        }

        /// <summary>Gets or sets a value indicating whether there are builder queue items for
        /// this location</summary>
        public bool? HadBuilderQueueItems
        {
            get
            {
                return this.hadBuilderQueueItems;
            }

            set
            {
                if (this.hadBuilderQueueItems != value)
                {
                    this.hadBuilderQueueItems = value;
                    OnPropertyChanged("HadBuilderQueueItems");
                }
            }
        }

        /// <summary>Gets or sets a value indicating whether items were discarded</summary>
        public bool? HadDiscardedItems
        {
            get
            {
                return this.hadDiscardedItems;
            }

            set
            {
                if (this.hadDiscardedItems != value)
                {
                    this.hadDiscardedItems = value;
                    OnPropertyChanged("HadDiscardedItems");
                }
            }
        }

        /// <summary>Gets or sets the interest point</summary>
        public DateTime InterestPoint
        {
            get
            {
                return this.interestPoint;
            }

            set
            {
                if (this.interestPoint != value)
                {
                    this.interestPoint = value;
                    OnPropertyChanged("InterestPoint");
                }
            }
        }

        /// <summary>Gets the number of items present in the index</summary>
        public int ActiveItemCount
        {
            get
            {
                return this.IndexedItemCount - this.DeletedItemCount;
            }
        }

        /// <summary>Gets the number of items expected in the index</summary>
        public int TargetItemCount
        {
            get
            {
                return this.ActiveItemCount + this.BuilderQueueCount
                    + this.CommitPendingItemCount;
            }
        }

        /// <summary>Gets the number of items processed by the builder for this location</summary>
        public int BuilderItemCount
        {
            get
            {
                return this.BuilderQueueCount + this.BuiltItemCount;
            }
        }

        /// <summary>Gets the number of successfully built items</summary>
        public int SuccessfullyBuiltItemCount
        {
            get
            {
                return this.BuiltItemCount - this.BuildingErrorCount;
            }
        }

        /// <summary>Gets a value indicating whether ther are queued items needing metadata
        /// updates</summary>
        public bool BuildingMetadata
        {
            get
            {
                return this.BuilderQueueCount > 0;
            }
        }

        /// <summary>Gets the estimated completion of metadata gathering for this location, or
        /// null if that value is not relevant due to a scanning error</summary>
        /// <remarks>Ranges from 0 to 1 for not done to done</remarks>
        public double? Completed
        {
            get
            {
                // Only a true ScanFailure hides the value; a null ScanFailure still returns a
                // ratio.
                if (this.ScanFailure == true)
                    return null;

                // A location with nothing expected counts as fully done. Example: 90 active items
                // with 10 still queued gives 90 / 100, which is 0.9. If deleted items outnumber
                // indexed ones, the value can fall below 0.
                return this.TargetItemCount > 0
                    ? (double)this.ActiveItemCount / this.TargetItemCount : 1.0;
            }
        }

        /// <summary>Gets a value indicating whether the filing location is active</summary>
        public bool Active
        {
            get
            {
                // Only a location among the active ones (false) is active; a subordinate location
                // (true) is scanned with its parent, and one outside the active set (null) is not.
                return this.Subordinate == false;
            }
        }

        /// <summary>Gets a value indicating whether the filing location is temporarily
        /// inactive due to being in a parent location</summary>
        public bool? Subordinate
        {
            get
            {
                return this.subordinate;
            }

            set
            {
                if (this.subordinate != value)
                {
                    this.subordinate = value;
                    OnPropertyChanged("Subordinate");
                }
            }
        }

        /// <summary>Gets the interest in this location, where zero is a location we've
        /// finished with and one is in need of attention</summary>
        public double Interest
        {
            get
            {
                // A location with no LastUsedTime is measured from DateTime.MinValue in UTC, which
                // should give it the largest time proportion.
                return this.Unused ? 0.0
                    : this.tuning.BuilderTuning.CalculateTimeProportion(
                        this.InterestPoint,
                        this.LastUsedTime ?? Minimum);
            }
        }

        /// <summary>Gets the predicted activity level, where zero is no activity and one or
        /// more is activity in need of attention</summary>
        /// <remarks>Zero can occur on a location that is too old to have new or
        /// updated items</remarks>
        public double Activity
        {
            get
            {
                // Indexer location never explored, therefore active
                if (this.LastScannedTime == null)
                    return 1.0;

                // Too late to be useful
                if (this.InterestPoint - this.LastScannedTime.Value
                    > this.tuning.ScannerTuning.ExpiredActivityInterval)
                {
                    return 1.0;
                }

                // Had items to build, need some more
                if (this.HadBuilderQueueItems == true)
                    return 1.0;

                // Had items to discard, need some more
                if (this.HadDiscardedItems == true)
                    return 1.0;

                // After the earlier checks pass, a location that has been scanned but has never
                // indexed an item reports no activity.
                if (this.MostRecentIndexItemTime == null)
                    return 0.0;

                // The remaining activity depends on how close the newest indexed item is to the
                // interest point, as worked out by the tuning.
                return this.tuning.BuilderTuning.CalculateTimeProportion(
                    this.InterestPoint,
                    this.MostRecentIndexItemTime.Value);
            }
        }

        #endregion

        #region Methods

        /// <summary>Increments the number of items indexed at this location</summary>
        public void IncrementIndexedItemCount()
        {
            // The Interlocked operations keep concurrent updates from losing counts. Observers are
            // still notified after the update and may read a value that has moved on since then.
            Interlocked.Increment(ref indexedItemCount);
            OnPropertyChanged("IndexedItemCount");
        }

        /// <summary>Decrements the number of items indexed at this location</summary>
        public void DecrementIndexedItemCount()
        {
            Interlocked.Decrement(ref indexedItemCount);
            OnPropertyChanged("IndexedItemCount");
        }

        /// <summary>Increments the number of items indexed and then marked as
        /// deleted</summary>
        public void IncrementDeletedItemCount()
        {
            Interlocked.Increment(ref deletedItemCount);
            OnPropertyChanged("DeletedItemCount");
        }

        /// <summary>Decrements the number of items indexed and then marked as deleted</summary>
        public void DecrementDeletedItemCount()
        {
            Interlocked.Decrement(ref deletedItemCount);
            OnPropertyChanged("DeletedItemCount");
        }

        /// <summary>Increments the number of item search index updates pending a document
        /// commit</summary>
        public void IncrementCommitPendingItemCount()
        {
            Interlocked.Increment(ref commitPendingItemCount);
            OnPropertyChanged("CommitPendingItemCount");
        }

        /// <summary>Decrements the number of item search index updates pending a document
        /// commit</summary>
        public void DecrementCommitPendingItemCount()
        {
            Interlocked.Decrement(ref commitPendingItemCount);
            OnPropertyChanged("CommitPendingItemCount");
        }

        /// <summary>Increments the number of built items at this location</summary>
        public void IncrementBuiltItemCount()
        {
            Interlocked.Increment(ref builtItemCount);
            OnPropertyChanged("BuiltItemCount");
        }

        /// <summary>Decrements the number of built items at this location</summary>
        public void DecrementBuiltItemCount()
        {
            Interlocked.Decrement(ref builtItemCount);
            OnPropertyChanged("BuiltItemCount");
        }

        /// <summary>Increments the number of discarded items at this location</summary>
        public void IncrementDiscardedItemCount()
        {
            Interlocked.Increment(ref discardedItemCount);
            OnPropertyChanged("DiscardedItemCount");
        }

        /// <summary>Decrements the number of discarded items at this location</summary>
        public void DecrementDiscardedItemCount()
        {
            Interlocked.Decrement(ref discardedItemCount);
            OnPropertyChanged("DiscardedItemCount");
        }

        /// <summary>Increments the number of item metadata building errors</summary>
        public void IncrementBuildingErrorCount()
        {
            Interlocked.Increment(ref buildingErrorCount);
            OnPropertyChanged("BuildingErrorCount");
        }

        /// <summary>Decrements the number of item metadata building errors</summary>
        public void DecrementBuildingErrorCount()
        {
            Interlocked.Decrement(ref buildingErrorCount);
            OnPropertyChanged("BuildingErrorCount");
        }

        /// <summary>Increments the number of items scanned and found to be new or
        /// updated</summary>
        public void IncrementScannedItemCount()
        {
            Interlocked.Increment(ref scannedItemCount);
            OnPropertyChanged("ScannedItemCount");
        }

        /// <summary>Decrements the number of items scanned and found to be new or
        /// updated</summary>
        public void DecrementScannedItemCount()
        {
            Interlocked.Decrement(ref scannedItemCount);
            OnPropertyChanged("ScannedItemCount");
        }

        /// <summary>Increments the number of items scanned and skipped as already
        /// indexed</summary>
        public void IncrementSkippedItemCount()
        {
            Interlocked.Increment(ref skippedItemCount);
            OnPropertyChanged("SkippedItemCount");
        }

        /// <summary>Decrements the number of items scanned and skipped as already
        /// indexed</summary>
        public void DecrementSkippedItemCount()
        {
            Interlocked.Decrement(ref skippedItemCount);
            OnPropertyChanged("SkippedItemCount");
        }

        /// <summary>Increments the number of items scanned and rejected by date</summary>
        public void IncrementRejectedItemCount()
        {
            Interlocked.Increment(ref rejectedItemCount);
            OnPropertyChanged("RejectedItemCount");
        }

        /// <summary>Decrements the number of items scanned and rejected by date</summary>
        public void DecrementRejectedItemCount()
        {
            Interlocked.Decrement(ref rejectedItemCount);
            OnPropertyChanged("RejectedItemCount");
        }

        /// <summary>Increments the estimated queue size for the metadata builder for this
        /// location</summary>
        public void IncrementBuilderQueueCount()
        {
            Interlocked.Increment(ref builderQueueCount);
            OnPropertyChanged("BuilderQueueCount");
        }

        /// <summary>Decrements the estimated queue size for the metadata builder for this
        /// location</summary>
        public void DecrementBuilderQueueCount()
        {
            Interlocked.Decrement(ref builderQueueCount);
            OnPropertyChanged("BuilderQueueCount");
        }

        /// <summary>Updates the IndexedItemCount and CommitPendingItemCount statistics after a
        /// commit</summary>
        public void RunCommitAdjustment()
        {
            // The pending updates are folded into the indexed total and then cleared. For example,
            // 100 indexed and 5 pending becomes 105 indexed and 0 pending. Both steps use the
            // Interlocked counters, so an increment made in between is kept.
            Interlocked.Add(ref indexedItemCount, Interlocked.Exchange(ref commitPendingItemCount, 0));
            OnPropertyChanged("IndexedItemCount");
            OnPropertyChanged("CommitPendingItemCount");
        }

        /// <summary>Updates the statistics at the start of a location hold</summary>
        /// <remarks>We need to do this because some of these values we would normally be
        /// tracking may not be subject to near real time changes, while some operations
        /// such as reindexing may result in those numbers going negative</remarks>
        public void RunHoldStartAdjustment()
        {
            // These flags take a snapshot at the start of the hold, so Activity does not depend on
            // live counts that may go negative during operations such as reindexing.
            this.HadBuilderQueueItems = this.BuilderQueueCount > 0;
            this.HadDiscardedItems = this.DiscardedItemCount > 0;
        }

        /// <summary>Updates the statistics at the finish of a location hold</summary>
        public void RunHoldFinishAdjustment()
        {
            // Null here means no hold is active. Activity treats null the same as false.
            this.HadBuilderQueueItems = null;
            this.HadDiscardedItems = null;
        }

        /// <summary>Resets the counters</summary>
        public void ResetCounters()
        {
            // BuiltItemCount, BuildingErrorCount, Watching and Subordinate are not reset here, so
            // they carry over across a reset.
            this.IndexedItemCount = 0;
            this.CommitPendingItemCount = 0;
            this.BuilderQueueCount = 0;
            // Setting Scanning to null puts the location back into the QueuedForScanning state.
            this.Scanning = null;
            this.ScanFailure = null;
            this.ScannedItemCount = 0;
            this.SkippedItemCount = 0;
            this.RejectedItemCount = 0;
            this.DeletedItemCount = 0;
            this.DiscardedItemCount = 0;
            this.LastBuilt = null;
            // These lists are cleared directly, so no ItemBuildTimes or ItemPauseTimes change is
            // announced and the averages are not re-announced to observers.
            this.itemBuildTimes.Clear();
            this.itemPauseTimes.Clear();
        }

        /// <summary>Resets the interest point for a location</summary>
        public void ResetInterestPoint()
        {
            var maximum = this.tuning.MaximumIndexerRestartInterval;
            // The maximum interval is doubled. For example, a restart interval of 30 minutes puts
            // the interest point 60 minutes after the current time.
            var double_maximum = new TimeSpan(maximum.Ticks * 2);

            // We add the double maximum because the code for updates is necessarily
            // lossy, so we need to make sure to get a good sampling to allow our
            // updates to move interest in locations and avoid spinning
            this.InterestPoint = DateTime.UtcNow + double_maximum;
        }

        /// <summary>Updates the MostRecentIndexItemTime, using the later of the existing time
        /// and the new candidate</summary>
        public void UpdateMostRecentIndexItemTime(DateTime candidate)
        {
            // The time only ever moves forward: an earlier candidate is ignored. A candidate that
            // is not UTC throws from the setter.
            if (this.MostRecentIndexItemTime == null
                || candidate > this.MostRecentIndexItemTime.Value)
            {
                this.MostRecentIndexItemTime = candidate;
            }
        }

        /// <summary>Starts the build item timer</summary>
        public void StartBuildItemTimer()
        {
            // Restart both zeroes and starts this location's timer, so any earlier unfinished timing
            // here is lost.
            LastBuildItemTimer.Restart();

            // This snapshot is what StopBuildItemTimer compares against to decide whether the
            // build failed, so it must be taken before the build starts.
            this.checkErrorCount = this.BuildingErrorCount;
        }

        /// <summary>Stops the build item timer and records the time</summary>
        /// <remarks>If the build fails, the build time is discarded</remarks>
        public void StopBuildItemTimer()
        {
            LastBuildItemTimer.Stop();

            // A build counts as successful only if BuildingErrorCount did not change since
            // StartBuildItemTimer took its snapshot; any error raised on this location in between,
            // from any caller, makes the build count as failed.
            if (this.checkErrorCount == this.BuildingErrorCount)
            {
                this.itemBuildTimes.Add(LastBuildItemTimer.Elapsed);
            }
            else if (this.itemBuildTimes.Count + 1 != this.itemPauseTimes.Count)
            {
                throw new InvalidOperationException(
                    "Build item pauses and timings data don't match");
            }
            else
            {
                // Remove this pause to ensure data matches
                this.itemPauseTimes.RemoveAt(this.itemPauseTimes.Count - 1);
            }
        }

        /// <summary>Adds an item pause time</summary>
        public void AddBuildItemPauseTime(TimeSpan pause)
        {
            // Pauses are expected to be added one per build before it stops; StopBuildItemTimer
            // depends on this ordering to keep the lists paired.
            this.itemPauseTimes.Add(pause);
        }

        /// <summary>Copies values from another filing location to this one</summary>
        public void UpdateFrom(IndexerFilingLocation source)
        {
            if (source == null)
                throw new ArgumentNullException("source");

            // The base copy runs first, so any base property change notices are raised before the
            // notices for this class's own values.
            base.UpdateFrom(source);

            // The tuning object is shared by reference with the source.
            this.tuning = source.tuning;

            this.Watching = source.Watching;

            this.LastScannedTime = source.LastScannedTime;
            this.MostRecentIndexItemTime = source.MostRecentIndexItemTime;

            this.Scanning = source.Scanning;
            this.ScanFailure = source.ScanFailure;

            this.IndexedItemCount = source.IndexedItemCount;
            this.DeletedItemCount = source.DeletedItemCount;
            this.CommitPendingItemCount = source.CommitPendingItemCount;

            this.BuilderQueueCount = source.BuilderQueueCount;
            this.BuiltItemCount = source.BuiltItemCount;
            this.DiscardedItemCount = source.DiscardedItemCount;
            this.BuildingErrorCount = source.BuildingErrorCount;

            this.ScannedItemCount = source.ScannedItemCount;
            this.SkippedItemCount = source.SkippedItemCount;
            this.RejectedItemCount = source.RejectedItemCount;

            this.LastBuilt = source.LastBuilt;

            // The setter clears this list and then adds from the source.
            this.ItemBuildTimes = source.ItemBuildTimes;
            this.ItemPauseTimes = source.ItemPauseTimes;

            this.HadBuilderQueueItems = source.HadBuilderQueueItems;
            this.HadDiscardedItems = source.HadDiscardedItems;

            // Subordinate is not copied here, so Active keeps this instance's own value.
            this.InterestPoint = source.InterestPoint;
        }

        /// <summary>Raises the property changed event for the named property</summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            // Observers hear about the changed property first and then about each property derived
            // from it. The recursion ends because every derived name either has no case below or
            // reaches only names with no case.
            base.OnPropertyChanged(propertyName);

            switch (propertyName)
            {
                case "ItemBuildTimes":
                    OnPropertyChanged("AverageItemBuildTime");
                    OnPropertyChanged("LastItemBuildTime");
                    break;

                case "ItemPauseTimes":
                    OnPropertyChanged("AverageItemPauseTime");
                    OnPropertyChanged("LastPauseTime");
                    break;

                case "InterestPoint":
                    OnPropertyChanged("Activity");
                    OnPropertyChanged("Interest");
                    break;

                // LastUsedTime comes from the base class; this case only works if the base raises
                // its change under exactly this name.
                case "LastUsedTime":
                    OnPropertyChanged("Interest");
                    break;

                // HadDiscardedItems and ScanFailure also feed Activity, but only the names listed
                // here announce it.
                case "MostRecentIndexItemTime":
                case "HadBuilderQueueItems":
                case "LastScannedTime":
                    OnPropertyChanged("Activity");
                    break;

                case "Scanning":
                    OnPropertyChanged("CurrentlyScanning");
                    OnPropertyChanged("FinishedScanning");
                    OnPropertyChanged("QueuedForScanning");
                    break;

                case "IndexedItemCount":
                    OnPropertyChanged("ActiveItemCount");
                    break;

                case "DeletedItemCount":
                    OnPropertyChanged("ActiveItemCount");
                    break;

                // ActiveItemCount changes only through this chain, since it has no setter.
                // IndexedItemCount leads to ActiveItemCount, which leads to TargetItemCount, which
                // leads to Completed, so Completed may be announced more than once for a single
                // change.
                case "ActiveItemCount":
                    OnPropertyChanged("TargetItemCount");
                    OnPropertyChanged("Completed");
                    break;

                case "BuilderQueueCount":
                    OnPropertyChanged("BuilderItemCount");
                    OnPropertyChanged("TargetItemCount");
                    OnPropertyChanged("BuildingMetadata");
                    break;

                // BuilderQueueCount feeds TargetItemCount, and that case announces Completed.
                // CommitPendingItemCount also feeds TargetItemCount but has no case, so its
                // changes do not announce TargetItemCount.
                case "BuildingErrorCount":
                    OnPropertyChanged("SuccessfullyBuiltItemCount");
                    break;

                case "BuiltItemCount":
                    OnPropertyChanged("BuilderItemCount");
                    OnPropertyChanged("SuccessfullyBuiltItemCount");
                    break;

                case "TargetItemCount":
                    OnPropertyChanged("Completed");
                    break;

                case "ScanFailure":
                    OnPropertyChanged("Completed");
                    break;

                case "Subordinate":
                    OnPropertyChanged("Active");
                    break;
            }
        }
        #endregion
    }
}
