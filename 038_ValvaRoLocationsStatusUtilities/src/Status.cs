using Pellenex.Diagnostics;
using System;
using System.Data;
using System.Threading;
using System.Globalization;

namespace ValvaRo.LocationsStatus.Utilities
{
    /// <summary>
    /// Status class containing the methods to fetch, update the status of the locations
    /// </summary>
    public static class Status
    {
        /// <summary>
        /// Aggregating locations status database fetch requests from the calling threads
        /// and serializing them.
        /// </summary>
        private static Object fetchLockObject;

        /// <summary>
        /// Timer for refreshing list of Locations status with an 5 min interval
        /// </summary>
        private static System.Timers.Timer refreshTimer;

        /// <summary>
        /// Locations status data table object. Stores a copy of the database to speed up fetch.
        /// </summary>
        private static DataTable locationsStatusTable;

        /// <summary>
        /// Static constructor.
        /// </summary>
        static Status()
        {
            fetchLockObject = new Object();

            // Interval is in milliseconds: 300000 ms is five minutes.
            refreshTimer = new System.Timers.Timer(300000);
            refreshTimer.Elapsed += new System.Timers.ElapsedEventHandler(RefreshTimerElapsed);
            // Loads the table synchronously before the timer starts, so the first Fetch after type
            // initialisation already sees data.
            Refresh();
            refreshTimer.Enabled = true;
        }

        /// <summary>
        /// Fetches the status of a location from the local locations status table.
        /// </summary>
        /// <param name="id">Location unique id.</param>
        /// <returns>Locations status</returns>
        public static string Fetch(string id)
        {
            // Shares the lock with Refresh, so a lookup never reads the table while it is being
            // replaced.
            lock (fetchLockObject)
            {
                string value = string.Empty;

                if (locationsStatusTable != null && locationsStatusTable.Rows.Count > 0)
                {
                    // Single quotes are doubled so an id containing a quote stays a valid
                    // DataTable filter; a null id becomes an empty match.
                    DataRow[] rows = locationsStatusTable.Select(string.Format(CultureInfo.InvariantCulture, "LocationGUID = '{0}'", (id ?? string.Empty).Replace("'", "''")));

                    if (rows.Length != 0)
                    {
                        // Only the first matching row is used if duplicates exist.
                        value = rows[0]["Status"].ToString();
                    }
                }
                else
                {
                    LocationStatusLogger.Instance.Log("Locations status database object is either null or empty.", string.Empty, ReportLevelType.Error);
                }

                // An unknown id or an empty table yields an empty string, not null.
                return value;
            }
        }

        /// <summary>
        /// Refreshes local location status table database object.
        /// </summary>
        public static void Refresh()
        {
            lock (fetchLockObject)
            {
                GetLocationsStatusTable();
            }
        }

        /// <summary>
        /// Fetches latest locations status database into local locations status table
        /// database object.
        /// </summary>
        private static void GetLocationsStatusTable()
        {
            LocationStatusLogger.Instance.Log("Fetching data from locations status database", string.Empty, ReportLevelType.All);

            LocationsStatusDB locationsStatusDatabase = new LocationsStatusDB();
            // The whole table reference is swapped; callers holding the lock see either the old or
            // the new table.
            locationsStatusTable = locationsStatusDatabase.FetchLocationsStatusTable();
        }

        /// <summary>
        /// Reloading status database according to the interval
        /// </summary>
        /// <param name="sender">Timer object</param>
        /// <param name="e">Elapsed event argument </param>
        static void RefreshTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Runs on a thread-pool thread; the lock in Refresh serialises it with Fetch.
            Refresh();
        }
    }
}
