/*
 * Keeps scan statistics for each location in one dictionary keyed by the entry's Location, reached
 * through a single instance created the first time Instance is read. A location is registered once
 * with AddLocationStatsToDictionary and later replaced through UpdateLocationStatistics. It is
 * read back by key, by a case-insensitive search, or by queries over LastScannedTime that pick
 * locations to rescan.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValvaRo.SharePoint.SearchUtilities
{
    public class SharePointLocationStatistics
    {
        public string Location { get; set; }
        public DateTime? LastScannedTime { get; set; }
        public int TotalScannedItems { get; set; } = 0;
        public int ErrorCount { get; set; } = 0;
    }
    public class SharePointLocationManager
    {
        private static SharePointLocationManager sharepointLocationManager;
        /// <summary>
        /// The default string comparer makes keys case-sensitive, so "/Sites/A" and "/sites/a" are
        /// stored as separate entries.
        /// </summary>
        private readonly Dictionary<string, SharePointLocationStatistics> scanDictionary = new Dictionary<string, SharePointLocationStatistics>();
        private SharePointLocationManager()
        {
            // Ensure that single instance of SharepointLocationManager is created.
        }
        public static SharePointLocationManager Instance
        {
            get
            {
                if (sharepointLocationManager == null)
                {
                    sharepointLocationManager = new SharePointLocationManager();
                }
                return sharepointLocationManager;
            }
        }
        /// <summary>
        /// A Location that is already a key throws instead of overwriting, so later changes must go
        /// through UpdateLocationStatistics.
        /// </summary>
        public void AddLocationStatsToDictionary(SharePointLocationStatistics newLocationStatistics)
        {
            if (!this.scanDictionary.ContainsKey(newLocationStatistics.Location))
            {
                this.scanDictionary.Add(newLocationStatistics.Location, newLocationStatistics);
            }
            else
            {
                // It is an error to add a location stats to dictionary that already exists. 
                throw new Exception("Location already exists in Dictionary: " + newLocationStatistics.Location);
            }
        }
        /// <summary>
        /// Replaces an entry only when its Location is already a key; a null argument or an
        /// unregistered Location is ignored and nothing is added.
        /// </summary>
        public void UpdateLocationStatistics(SharePointLocationStatistics newLocationStatistics)
        {
            if(newLocationStatistics == null)
            {
                return; // Nothing to do.
            }
            if (this.scanDictionary != null && this.scanDictionary.ContainsKey(newLocationStatistics.Location) && this.scanDictionary[newLocationStatistics.Location] != null)
            {
                this.scanDictionary[newLocationStatistics.Location] = newLocationStatistics;
            }
        }
        public bool HasLocationStatistics(string location)
        {
            if (this.scanDictionary != null)
            {
                return this.scanDictionary.ContainsKey(location);
            }
            return false;
        }
        /// <summary>
        /// Unlike key lookups, this scans every value and compares Location ignoring case; with no
        /// match, FirstOrDefault yields the default pair and null is returned.
        /// </summary>
        public SharePointLocationStatistics GetStatisticsForLocation(string locationPath)
        {
            SharePointLocationStatistics obj = null; // This may not be an ideal object to return but it helps avoid a TryGet type function
            var result = this.scanDictionary.FirstOrDefault(o => o.Value.Location.Equals(locationPath, StringComparison.OrdinalIgnoreCase));
            if (!result.Equals(default(KeyValuePair<string, SharePointLocationStatistics>)))
            {
                obj = result.Value;
            }
            return obj;
        }
        /// <summary>
        /// An entry with no LastScannedTime gives a null sum, so the comparison is false and the
        /// entry is left out. For example, with a one-hour interval, a scan two hours ago
        /// qualifies. Results run from the most recently scanned location to the oldest.
        /// </summary>
        public List<string> GetEligibleLocationsForRescan(TimeSpan rescanTimerInterval)
        {
            var locations = new List<string>();
            lock (this.scanDictionary)
            {
                locations = this.scanDictionary
                    .Where(pair => pair.Value.LastScannedTime + rescanTimerInterval < DateTime.UtcNow)
                    .OrderByDescending(pair => pair.Value.LastScannedTime)
                    .Select(pair => pair.Key)
                    .ToList();
            }
            return locations;
        }
        /// <summary>
        /// OrderBy puts a null LastScannedTime first, so a never-scanned entry is chosen over any
        /// dated one; an empty dictionary returns null.
        /// </summary>
        public SharePointLocationStatistics GetStatisticsForLocationWithMinLastScanTime()
        {
            var result = this.scanDictionary.OrderBy(s => s.Value.LastScannedTime).FirstOrDefault();
            if (!result.Equals(default(KeyValuePair<string, SharePointLocationStatistics>)))
            {
                return result.Value;
            }
            return null;
        }
    }
}
