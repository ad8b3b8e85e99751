using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using LocationStatusScanner;
using Pellenex.ValvaRo.StoresDb;
using ValvaRo.LocationsStatus.Utilities;
using Xunit;
using UpdateStatus = ValvaRo.LocationsStatus.Utilities.UpdateStatus;

namespace ValvaRo.Tests
{
    /// <summary>
    /// LocationsStatus.db sits beside mmStores.db in the fixture's temporary folder.
    /// </summary>
    [Collection("StoresDb")]
    public class LocationStatusTests : IDisposable
    {
        private readonly StoresDatabase database;

        private readonly List<string> folders = new List<string>();

        public LocationStatusTests(StoresDatabase database)
        {
            this.database = database;
        }

        [Fact]
        public void CheckedStatuses_AreRecordedInLocationsStatusDbAndFetchedByLocationGuid()
        {
            string present = Folder(true), missing = Folder(false);
            string presentGuid = Guid.NewGuid().ToString(), missingGuid = Guid.NewGuid().ToString();
            StoresDatabase.SaveCollection("Checked", false, StoresDatabase.Store(presentGuid, "Present", present), StoresDatabase.Store(missingGuid, "Missing", missing));

            var items = LocationUtility.DataTableToLocationItems(new LocationsStatusDB().StatusTable).ToList();
            var update = new UpdateStatus(items);
            update.RetrieveStatus();
            update.UpdateDB();
            Status.Refresh();

            Assert.True(File.Exists(Path.Combine(database.Folder, "LocationsStatus.db")));
            Assert.Equal(LocationStatus.ReadWrite, LocationStatusManager.FetchStatusforLoadedCollections(presentGuid));
            Assert.Equal(LocationStatus.Missing, LocationStatusManager.FetchStatusforLoadedCollections(missingGuid));
        }

        [Fact]
        public void Scanner_RecordsTheStatusOfEachLoadedLocation()
        {
            string present = Folder(true), missing = Folder(false);
            string presentGuid = Guid.NewGuid().ToString(), missingGuid = Guid.NewGuid().ToString();
            StoresDatabase.SaveCollection("Scanned", false, StoresDatabase.Store(presentGuid, "Present", present), StoresDatabase.Store(missingGuid, "Missing", missing));

            var rows = Scan(presentGuid, missingGuid);

            Assert.Equal(LocationStatus.ReadWrite, StatusOf(rows[presentGuid]));
            Assert.Equal(LocationStatus.Missing, StatusOf(rows[missingGuid]));
        }

        [Fact]
        public void Scanner_LeavesLocationsScannedInTheLastThreeMinutes()
        {
            string recent = Folder(true), old = Folder(true);
            string recentGuid = Guid.NewGuid().ToString(), oldGuid = Guid.NewGuid().ToString();
            StoresDatabase.SaveCollection("Rescanned", false, StoresDatabase.Store(recentGuid, "Recent", recent), StoresDatabase.Store(oldGuid, "Old", old));
            var statusDb = new LocationsStatusDB();
            var items = LocationUtility.DataTableToLocationItems(statusDb.StatusTable).ToList();
            var recentItem = items.Single(item => item.LocationPath == recent);
            var oldItem = items.Single(item => item.LocationPath == old);
            recentItem.Status = oldItem.Status = LocationStatus.Missing;
            recentItem.LastScannedTime = DateTime.UtcNow.AddMinutes(-1);
            oldItem.LastScannedTime = DateTime.UtcNow.AddMinutes(-4);
            statusDb.SaveTable(new[] { recentItem, oldItem });

            var rows = Scan(oldGuid);

            Assert.Equal(LocationStatus.ReadWrite, StatusOf(rows[oldGuid]));
            Assert.Equal(LocationStatus.Missing, StatusOf(rows[recentGuid]));
        }

        [Fact]
        public void CheckDirectoryAvailable_TellsPresentFromMissingUncheckableAndRelative()
        {
            Assert.Equal(LocationStatus.ReadWrite, LocationStatusManager.CheckDirectoryAvailable(Folder(true)));
            Assert.Equal(LocationStatus.Missing, LocationStatusManager.CheckDirectoryAvailable(Folder(false)));
            Assert.Equal(LocationStatus.NotSupported, LocationStatusManager.CheckDirectoryAvailable("SharePoint:" + Folder(false)));
            Assert.Equal(LocationStatus.Unknown, LocationStatusManager.CheckDirectoryAvailable(Path.Combine("Projects", Guid.NewGuid().ToString("N"))));
        }

        [Fact]
        public void FileSystemCollectionLocations_KeepTheirStatusWhenFetched()
        {
            var location = new Location(Folder(false)) { Status = LocationStatus.Accessible };

            var fetched = new UpdateStatus(new List<Location> { location }).RetrieveStatus();

            Assert.Same(location, fetched.Single());
            Assert.Equal(LocationStatus.FileSystem, location.Status);
            Assert.NotNull(location.LastScannedTime);
        }

        [Fact]
        public void ResyncWithStores_KeepsRecordedStatusesAndDropsRemovedStores()
        {
            string kept = Folder(true), dropped = Folder(true);
            string keptGuid = Guid.NewGuid().ToString(), droppedGuid = Guid.NewGuid().ToString();
            int id = StoresDatabase.SaveCollection("Resync", false, StoresDatabase.Store(keptGuid, "Kept", kept), StoresDatabase.Store(droppedGuid, "Dropped", dropped));
            var statusDb = new LocationsStatusDB();
            var items = LocationUtility.DataTableToLocationItems(statusDb.StatusTable).Where(item => item.LocationPath == kept).ToList();
            new UpdateStatus(items).RetrieveStatus();
            statusDb.SaveTable(items);

            using (var stores = new Stores())
                stores.UpdateAutoDiscoveryLocations(id, false, new[] { StoresDatabase.Store(keptGuid, "Kept", kept) });
            var rows = statusDb.StatusTable.AsEnumerable().ToDictionary(row => (string)row["LocationGUID"]);

            Assert.False(rows.ContainsKey(droppedGuid));
            Assert.Equal(LocationStatus.ReadWrite, StatusOf(rows[keptGuid]));
            Assert.NotEqual(DBNull.Value, rows[keptGuid]["LastScannedTime"]);
        }

        [Fact]
        public void SaveTable_WritesBackScannedAndNeverScannedLocationsTogether()
        {
            string scanned = Folder(true), unscanned = Folder(true);
            string scannedGuid = Guid.NewGuid().ToString(), unscannedGuid = Guid.NewGuid().ToString();
            StoresDatabase.SaveCollection("Unscanned", false, StoresDatabase.Store(scannedGuid, "Scanned", scanned), StoresDatabase.Store(unscannedGuid, "Unscanned", unscanned));
            var statusDb = new LocationsStatusDB();
            var items = LocationUtility.DataTableToLocationItems(statusDb.StatusTable).Where(item => item.LocationPath == scanned || item.LocationPath == unscanned).ToList();
            new UpdateStatus(items.Where(item => item.LocationPath == scanned).ToList()).RetrieveStatus();

            statusDb.SaveTable(items);
            var rows = statusDb.StatusTable.AsEnumerable().ToDictionary(row => (string)row["LocationGUID"]);

            Assert.Equal(LocationStatus.ReadWrite, StatusOf(rows[scannedGuid]));
            Assert.Equal(DBNull.Value, rows[unscannedGuid]["LastScannedTime"]);
        }

        [Fact]
        public void LoadedCollectionChecks_SeeACollectionAddedThenUnloaded()
        {
            StoresDatabase.SaveCollection("Loaded", false, StoresDatabase.Store(Guid.NewGuid().ToString(), "Loaded", Folder(true)));
            var statusDb = new LocationsStatusDB();
            int id = StoresDatabase.SaveCollection("Added", false, StoresDatabase.Store(Guid.NewGuid().ToString(), "Added", Folder(true)));

            var added = statusDb.FetchLoadedCollectionIds();
            Assert.False(statusDb.IsCollectionRemoved(added));
            Assert.True(statusDb.IsCollectionAdded(added));
            Assert.False(statusDb.IsCollectionAdded(added));

            using (var stores = new Stores())
                stores.UpdateCollection(id, true);
            var unloaded = statusDb.FetchLoadedCollectionIds();
            Assert.False(statusDb.IsCollectionAdded(unloaded));
            Assert.True(statusDb.IsCollectionRemoved(unloaded));
        }

        /// <summary>The status as the code reads it back; a status has an earlier name too, and either may be stored.</summary>
        [Fact]
        public void ScannerWindow_ListsTheLocationsBeingScanned()
        {
            string present = Folder(true), missing = Folder(false);
            StoresDatabase.SaveCollection("Listed", false, StoresDatabase.Store(Guid.NewGuid().ToString(), "Present", present), StoresDatabase.Store(Guid.NewGuid().ToString(), "Missing", missing));
            var model = new StatusScannerModel();
            var changed = new List<string>();
            // The window binds the two lists before the scan has read them, so it relies on the change notices.
            model.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            model.Initialize();
            try
            {
                for (int i = 0; i < 300 && changed.Count < 2; i++)
                    Thread.Sleep(100);
            }
            finally
            {
                model.WindowClosingCommand.Execute(null);
            }

            Assert.Equal(new[] { "FileLocations", "NetworkLocations" }, changed);
            Assert.Contains(present, model.FileLocations.Select(location => location.LocationPath));
            Assert.Contains(missing, model.FileLocations.Select(location => location.LocationPath));
            Assert.DoesNotContain(model.NetworkLocations, location => location.LocationPath == present);
        }

        private static LocationStatus StatusOf(DataRow row) => (LocationStatus)Enum.Parse(typeof(LocationStatus), (string)row["Status"], true);

        public void Dispose()
        {
            folders.ForEach(folder => Directory.Delete(folder));
        }

        private string Folder(bool create)
        {
            string folder = Path.Combine(Path.GetTempPath(), "location-" + Guid.NewGuid().ToString("N"));
            if (create)
            {
                Directory.CreateDirectory(folder);
                folders.Add(folder);
            }
            return folder;
        }

        /// <summary>Runs the scanner until the locations' new scans are saved (its save timer runs every 30 s), then closes it.</summary>
        private static Dictionary<string, DataRow> Scan(params string[] scannedGuids)
        {
            // Scan times are kept to the second.
            DateTime start = DateTime.UtcNow.AddSeconds(-1);
            var model = new StatusScannerModel();
            model.Initialize();
            try
            {
                var watch = Stopwatch.StartNew();
                while (true)
                {
                    var rows = new LocationsStatusDB().FetchLocationsStatusTable().AsEnumerable().ToDictionary(row => (string)row["LocationGUID"]);
                    if (scannedGuids.All(guid => rows.ContainsKey(guid) && rows[guid]["LastScannedTime"] is DateTime scanned && scanned >= start) || watch.Elapsed > TimeSpan.FromSeconds(90))
                    {
                        return rows;
                    }
                    Thread.Sleep(1000);
                }
            }
            finally
            {
                model.WindowClosingCommand.Execute(null);
            }
        }
    }
}
