using Pellenex.Diagnostics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ValvaRo.LocationsStatus.Utilities
{
    /// <summary>
    /// UpdateStatus class used to retrieve status of locations in a list
    /// </summary>
    public class UpdateStatus
    {
        /// <summary>
        /// Task for the update database
        /// </summary>
        Task updateDatabaseTask;

        /// <summary>
        /// List of locations to update
        /// </summary>
        private List<Location> locations;

        /// <summary>
        /// Contructor which takes in a list of locations
        /// </summary>
        /// <param name="locations"></param>
        public UpdateStatus(List<Location> locations)
        {
            this.locations = locations;
        }

        /// <summary>
        /// Fetching status of the location
        /// </summary>
        /// <param name="location"></param>
        public void FetchStatus(Location location)
        {
            // FileSystem-status locations keep their status and are only stamped as scanned.
            if (location.Status != LocationStatus.FileSystem)
            {
                location.Status = LocationStatusManager.CheckDirectoryAvailable(location.LocationPath);
            }
            // Timestamp is UTC so stored scan times compare consistently across time zones.
            location.LastScannedTime = DateTime.UtcNow;
            location.IsStatusFetched = true;
        }

        /// <summary>
        /// Update Database for the locations table
        /// </summary>
        private void UpdateLocationsDB()
        {
            this.updateDatabaseTask = new Task(() =>
            {
                this.UpdateDB();
            });
            this.updateDatabaseTask.Start();
        }


        /// <summary>
        /// Update Table values in the database
        /// </summary>
        public void UpdateDB()
        {
            // Where never returns null, so this condition always holds and SaveTable is always
            // reached.
            if (this.locations.Where(item => item.IsStatusFetched) != null)
            {
                LocationsStatusDB locationsStatusDatabase = new LocationsStatusDB();
                locationsStatusDatabase.SaveTable(this.locations.Where(item => item.IsStatusFetched));
            }
        }


        /// <summary>
        /// Entry point for retrieving the status of the location
        /// </summary>
        /// <returns></returns>
        public List<Location> RetrieveStatus()
        {
            try
            {
                // FetchStatus runs concurrently per item, so it touches only the item it is given.
                Parallel.ForEach(this.locations, (item, state) =>
                {
                    this.FetchStatus(item);
                });
            }
            catch (AggregateException aggregateException)
            {
                // Failures are logged and swallowed; items that finished before the failure are
                // still returned.
                foreach (var innerException in aggregateException.Flatten().InnerExceptions)
                {
                    LocationStatusLogger.Instance.Log("AggreegateException occurred while updating locations' update status.", innerException, ReportLevelType.Error);
                }
            }
            // Only items actually checked are returned, so a failed run can yield a shorter list.
            return this.locations.Where(item => item.IsStatusFetched).ToList();
        }
    }
}
