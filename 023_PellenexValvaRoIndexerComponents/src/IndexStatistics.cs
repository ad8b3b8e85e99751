/*
 * Keeps a list of filing locations plus indexer status flags, and derives totals, rates and time
 * estimates from them. Counts and totals aggregate the list again on every read. Rates divide
 * those counts by the time since ResetScanningStartTime or ResetBuildingStartTime, and
 * remaining-time estimates divide the work left by those rates. ReplaceFilingLocations swaps in a
 * new list. MergeInto reconciles an ObservableCollection with it in place, keeping existing item
 * objects and their order. The tuning object is shared, so ReduceRateFactor writes straight into
 * it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;

using ValvaRo.Search;

namespace Pellenex.ValvaRo.Indexer.Components
{
  [Serializable]
  public class IndexStatistics
  {
    public IndexStatistics(IndexerTuning tuning)
    {
      if (tuning == null)
        throw new ArgumentNullException("tuning");
      this.tuning = tuning;
      filingLocations = new List<IndexerFilingLocation>();
    }

    public int LocationCount
    {
      get { return filingLocations.Count; }
    }

    public int ScanningLocationsRemainingCount
    {
      // Vetoed locations are not subtracted here, unlike in the scanning time estimate.
      get { return LocationCount - FinishedScanningLocationsCount;  }
    }

    public IEnumerable<IndexerFilingLocation> FilingLocations
    {
      get { return filingLocations; }
    }

    public int WatchingCount
    {
      get { return FilingLocations.Count(item => item.Watching); }
    }

    public int IndexedItemsTotal
    {
      get { return FilingLocations.Sum(item => item.IndexedItemCount); }
    }

    public int DeletedItemsTotal
    {
      get { return FilingLocations.Sum(item => item.DeletedItemCount); }
    }

    public int CommitPendingItemsTotal
    {
      get { return FilingLocations.Sum(item => item.CommitPendingItemCount); }
    }

    public int BuilderQueueTotal
    {
      get { return FilingLocations.Sum(item => item.BuilderQueueCount); }
    }

    public int BuiltItemsTotal
    {
      get { return FilingLocations.Sum(item => item.BuiltItemCount); }
    }

    public int BuildingErrorsTotal
    {
      get { return FilingLocations.Sum(item => item.BuildingErrorCount); }
    }

    public int ScannedItemsTotal
    {
      get { return FilingLocations.Sum(item => item.ScannedItemCount); }
    }

    public int SkippedItemsTotal
    {
      get { return FilingLocations.Sum(item => item.SkippedItemCount); }
    }

    public int RejectedItemsTotal
    {
      get { return FilingLocations.Sum(item => item.RejectedItemCount); }
    }

    public TimeSpan AveragePauseTime
    {
      // The Count check guards Average, which throws on an empty sequence. A location with no
      // pause time counts as zero, so pauses of 2 s and none average to 1 s.
      get { return FilingLocations.Count() > 0
                 ? new TimeSpan((long)FilingLocations.Average(item => (item.AverageItemPauseTime ?? TimeSpan.Zero).Ticks))
                 : TimeSpan.Zero;
          }
    }

    public double ReduceRateFactor
    {
      get { return tuning.BuilderTuning.ReduceRateFactor; }
      set { tuning.BuilderTuning.ReduceRateFactor = value; }
    }

    public IEnumerable<IndexerFilingLocation> VetoedScanningLocations
    {
      // A location is vetoed when it was last scanned before the current scan started and its
      // Scanning flag is explicitly false. A null flag defaults to true, so such a location is not
      // vetoed.
      get { return FilingLocations.Where(location => location.LastScannedTime < ScanningStartTime && false == location.Scanning.GetValueOrDefault(true)); }
    }

    public int VetoedScanningLocationsCount
    {
      get { return VetoedScanningLocations.Count(); }
    }

    public int CurrentlyScanningLocationsCount
    {
      get { return FilingLocations.Count(item => item.CurrentlyScanning); }
    }

    public int FinishedScanningLocationsCount
    {
      get { return FilingLocations.Count(item => item.FinishedScanning); }
    }

    public int QueuedForScanningLocationsCount
    {
      get { return FilingLocations.Count(item => item.QueuedForScanning); }
    }

    public Location CurrentScanningLocation
    {
      get { return currentScanningLocation; }
      set { currentScanningLocation = value; }
    }

    public double ItemsScannedPerSecond
    {
      get { return PerSecond(ScannedItemsTotal, ScanningElapsedTime); }
    }

    public TimeSpan LocationScanningTimeRemaining
    {
      get { return TimeSpanFromSeconds(LocationScanningSecondsRemaining); }
    }

    public int BuilderItemsTotal
    {
      get { return FilingLocations.Sum(item => item.BuilderItemCount); }
    }

    public int ActiveItemsTotal
    {
      get { return FilingLocations.Sum(item => item.ActiveItemCount); }
    }

    public int TargetItemsTotal
    {
      get { return FilingLocations.Sum(item => item.TargetItemCount); }
    }

    public double ItemsBuiltPerSecond
    {
      get { return PerSecond(BuiltItemsTotal, BuildingElapsedTime); }
    }

    public TimeSpan ItemBuildingTimeRemaining
    {
      get { return TimeSpanFromSeconds(ItemBuildingSecondsRemaining); }
    }

    public long IndexSize
    {
      get { return indexSize; }
      set { indexSize = value; }
    }

    public DateTime? IndexLastUpdated
    {
      get { return indexLastUpdated; }
      set { indexLastUpdated = value; }
    }

    public TimeSpan CommitInterval
    {
      get { return tuning.PeriodicCommitInterval; }
    }

    public bool MigratorRunning
    {
      get { return migratorRunning; }
      set { migratorRunning = value; }
    }

    public bool MigratorImportRunning
    {
      get { return migratorImportRunning; }
      set { migratorImportRunning = value; }
    }

    public bool MigratorReplaceDirectoryRunning
    {
      get { return migratorReplaceDirectoryRunning; }
      set { migratorReplaceDirectoryRunning = value; }
    }

    public int MigratingIndexDocumentCount
    {
      get { return migratingIndexDocumentCount; }
      set { migratingIndexDocumentCount = value; }
    }

    public int MigratingIndexDocumentCounter
    {
      get { return migratingIndexDocumentCounter; }
    }

    public bool ReadingIndex
    {
      get { return readingIndex; }
      set { readingIndex = value; }
    }

    public void IncrementMigratingIndexDocumentCounter()
    {
      // Interlocked makes concurrent increments from several migrating threads count exactly,
      // whereas the other setters here are plain assignments.
      Interlocked.Increment(ref migratingIndexDocumentCounter);
    }

    public bool IndexerPaused
    {
      get { return indexerPaused; }
      set { indexerPaused = value; }
    }

    public DateTime? FinitePauseStartTime
    {
      get { return finitePauseStartTime; }
      set {
        // Only UTC is accepted because PauseTimeRemaining subtracts this value from
        // DateTime.UtcNow. A local time would shift the result by the UTC offset.
        if (value.HasValue)
          if (value.Value.Kind != DateTimeKind.Utc)
            throw new ArgumentOutOfRangeException("value", value.Value, "Non-UTC date/time passed");

        finitePauseStartTime = value; }
    }

    public TimeSpan? PauseTimeRemaining
    {
      get
      {
        if (!finitePauseStartTime.HasValue)
          return null;

        var totalPauseTime = tuning.FinitePauseLength;
        // This subtraction is lifted over DateTime?, so both pauseTime and the result are
        // nullable. For a 10-minute FinitePauseLength started 4 minutes ago, the result is 6
        // minutes; once the length has passed, it goes negative.
        var pauseTime = DateTime.UtcNow - FinitePauseStartTime;
        var pauseTimeRemaining = totalPauseTime - pauseTime;

        return pauseTimeRemaining;
      }
    }

    public void ReplaceFilingLocations(IEnumerable<IndexerFilingLocation> filingLocations)
    {
      if (filingLocations == null)
        throw new ArgumentNullException("filingLocations");
      // The list is cleared and refilled rather than replaced, so FilingLocations keeps returning
      // the same list object.
      this.filingLocations.Clear();
      this.filingLocations.AddRange(filingLocations);
    }

    public void MergeInto(ObservableCollection<IndexerFilingLocation> locations, HashSet<string> only)
    {
      if (locations == null)
        throw new ArgumentNullException("locations");
      // AsReadOnly passes a wrapper over the current list to Merge. Only GUIDs listed in only are
      // kept in or added to the target collection.
      Merge(locations, filingLocations.AsReadOnly(), only);
    }

    public void ResetScanningStartTime()
    {
      scanningStartTime = DateTime.UtcNow;
    }

    public void ResetBuildingStartTime()
    {
      buildingStartTime = DateTime.UtcNow;
    }

    private static TimeSpan TimeSpanFromSeconds(int seconds)
    {
      // The int becomes whole seconds through the hours, minutes, seconds constructor.
      return new TimeSpan(0, 0, seconds);
    }

    private static TimeSpan TimeSpanFromSeconds(double seconds)
    {
      // The cast drops the fractional part. A rate of zero gives an infinite or NaN remaining
      // time, which has no estimate and is reported as zero instead of being cast to int.
      if (double.IsNaN(seconds) || double.IsInfinity(seconds))
        return TimeSpan.Zero;
      return TimeSpanFromSeconds((int)seconds);
    }

    private double LocationScanningSecondsRemaining
    {
      // Vetoed locations are removed from both the total and the finished count, so they neither
      // inflate the remaining work nor the rate. With 10 locations, 2 vetoed, 5 finished and 0.1
      // locations/s, the estimate is (8 - 3) / 0.1 = 50 s.
      get { return SecondsRemaining(LocationCount - VetoedScanningLocationsCount, FinishedScanningLocationsCount - VetoedScanningLocationsCount, LocationsScannedPerSecond); }
    }

    private double ItemBuildingSecondsRemaining
    {
      get
      {
        var itemSeconds = SecondsRemaining(BuilderItemsTotal, BuiltItemsTotal, ItemsBuiltPerSecond);
        // The pause term uses one item per average pause as a rate, so each unbuilt item adds one
        // average pause. For 60 items left and a 0.5 s average pause, that is 60 / 2 = 30 s on top
        // of the build estimate.
        var pauseSeconds = AveragePauseTime.Ticks > 0
          ? SecondsRemaining(BuilderItemsTotal, BuiltItemsTotal, 1.0 / AveragePauseTime.TotalSeconds)
          : 0.0;
        return itemSeconds + pauseSeconds;
      }
    }

    private static double SecondsRemaining(int total, int completed, double perSecond)
    {
      // A zero rate gives Infinity, or NaN when nothing remains. TimeSpanFromSeconds(double) maps
      // both to zero. With 100 total, 40 completed and 2 per second, the result is 30 s.
      return (total - completed) / perSecond;
    }

    private double LocationsScannedPerSecond
    {
      get { return PerSecond(FinishedScanningLocationsCount - VetoedScanningLocationsCount, ScanningElapsedTime); }
    }

    private static double PerSecond(int items, double seconds)
    {
      // Zero items give a rate of zero even when no time has elapsed, which avoids 0 / 0.
      // Otherwise, for example, 120 items over 60 s gives 2.0.
      return items != 0 ? (Convert.ToDouble(items) / seconds) : 0.0;
    }

    private static double PerSecond(int items, TimeSpan elapsed)
    {
      return PerSecond(items, elapsed.TotalSeconds);
    }

    private DateTime ScanningStartTime
    {
      get { return scanningStartTime; }
    }

    private DateTime BuildingStartTime
    {
      get { return buildingStartTime; }
    }

    private TimeSpan ScanningElapsedTime
    {
      get { return Elapsed(ScanningStartTime); }
    }

    private TimeSpan BuildingElapsedTime
    {
      get { return Elapsed(BuildingStartTime); }
    }

    /// <summary>
    /// Before the matching Reset call the start time is DateTime.MinValue, so elapsed time is huge
    /// and rates come out near zero.
    /// </summary>
    private static TimeSpan Elapsed(DateTime from)
    {
      return DateTime.UtcNow - from;
    }

    private static void Merge(ObservableCollection<IndexerFilingLocation> oldLocations, ReadOnlyCollection<IndexerFilingLocation> newLocations, HashSet<string> only)
    {
      if (oldLocations == null)
        throw new ArgumentNullException("oldLocations");
      if (newLocations == null)
        throw new ArgumentNullException("newLocations");

      // Partition old and new locations into Id indexed tables for fast lookups
      var oldIndex = oldLocations.ToDictionary(location => location.Guid);
      // ToDictionary throws ArgumentException if two locations share a GUID, in either collection.
      var newIndex = newLocations.ToDictionary(location => location.Guid);

      // Find old locations that no longer exist and
      // then remove them from the old location collection
      foreach (var guid in oldIndex.Keys)
      {
        // A location is dropped when the new data lacks it or it is outside the only filter.
        // Removal works on the collection while the loop walks the separate dictionary.
        var removeCandidate = !newIndex.ContainsKey(guid) || !only.Contains(guid);
        if (removeCandidate)
        {
          var location = oldIndex[guid];
          oldLocations.Remove(location);
        }
      }

      // Update all the old locations statistics and
      // partition them into a table for subsequent reordering
      var oldGuidPositions = new Dictionary<string, int>(oldLocations.Count, StringComparer.OrdinalIgnoreCase);
      for (var oldPosition = 0; oldPosition < oldLocations.Count; ++oldPosition)
      {
        var oldLocation = oldLocations[oldPosition];
        var locationGuid = oldLocation.Guid;
        // Every location still present passed the removal test, so its GUID is in newIndex.
        // Updating in place keeps the object that observers of the collection already hold.
        oldLocation.UpdateFrom(newIndex[locationGuid]);
        oldGuidPositions[locationGuid] = oldPosition;
      }

      // Insert new locations at their proper location:
      //   1. Begining
      //   2. After the last known previous location
      //   3. After all the previously inserted new locations
      var headInsertOffset = -1;
      // headInsertOffset is the index of the last existing location met in newLocations order, or
      // -1 before any. headInsertLimit counts new locations inserted since then. Old [A, C] with
      // new [B, A, D, E, C] gives [B, A, D, E, C]: B goes to 0, A becomes the anchor at 1, then D
      // and E go to 2 and 3.
      var headInsertLimit = 0;
      foreach (var location in newLocations)
      {
        var locationGuid = location.Guid;

        if (only.Contains(locationGuid))
        {
          int guidPosition;
          // IndexOf is used instead of the stored position because insertions before this item
          // have shifted it.
          if (oldGuidPositions.TryGetValue(location.Guid, out guidPosition))
          {
            headInsertOffset = oldLocations.IndexOf(oldIndex[location.Guid]);
            headInsertLimit = 0;
          }
          else if (headInsertOffset == -1)
            oldLocations.Insert(headInsertLimit++, location);
          else
            oldLocations.Insert(headInsertOffset + 1 + headInsertLimit++, location);
        }
      }
    }

    private readonly IndexerTuning tuning;
    private readonly List<IndexerFilingLocation> filingLocations;
    private bool migratorRunning;
    private bool migratorImportRunning;
    private bool migratorReplaceDirectoryRunning;
    private int migratingIndexDocumentCount;
    private int migratingIndexDocumentCounter;
    private bool readingIndex;
    private Location currentScanningLocation;
    private DateTime scanningStartTime;
    private DateTime buildingStartTime;
    private long indexSize;
    private DateTime? indexLastUpdated;
    private bool indexerPaused;
    private DateTime? finitePauseStartTime;
  }
}
