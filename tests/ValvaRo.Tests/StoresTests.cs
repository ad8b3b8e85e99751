using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.Registry;
using Microsoft.Win32;
using Pellenex.ValvaRo.Locations;
using Pellenex.ValvaRo.StoresDb;
using Xunit;

namespace ValvaRo.Tests
{
    /// <summary>
    /// Points mmStores.db at a temporary folder through the product's Redirected_RootDirectory setting.
    /// Stores creates the schema once per process, so every test of the database shares this one folder.
    /// </summary>
    public sealed class StoresDatabase : IDisposable
    {
        private const string Setting = "Redirected_RootDirectory";
        private readonly bool mirrorExisted;

        public StoresDatabase()
        {
            Folder = Path.Combine(Path.GetTempPath(), "stores-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            using (var existing = Registry.CurrentUser.OpenSubKey(MirroredSettings.MirrorPath))
                mirrorExisted = existing != null;
            using (var mirror = Registry.CurrentUser.CreateSubKey(MirroredSettings.MirrorPath))
                mirror.SetValue(Setting, Folder);
        }

        public string Folder { get; }

        /// <summary>Saves an auto-discovered collection with its locations (guid, description, path, search only)</summary>
        public static int SaveCollection(string name, bool searchOnly, params Tuple<string, string, string, bool?>[] locations)
        {
            using (var stores = new Stores())
            {
                stores.InsertIntoCollection("autodiscovery", "{\"protocol\":\"FileSystem\",\"name\":\"" + name + "\"}", false, false, out int id);
                stores.UpdateAutoDiscoveryLocations(id, searchOnly, locations);
                return id;
            }
        }

        public static Tuple<string, string, string, bool?> Store(string guid, string description, string path) =>
            Tuple.Create(guid, description, path, (bool?)null);

        public static FilingLocationManager<FilingLocation> LoadManager()
        {
            var manager = new FilingLocationManager<FilingLocation>(new Dictionary<string, string> { { "File", "\\" } }, true);
            manager.Refresh();
            return manager;
        }

        /// <summary>Refreshes the manager from the database</summary>
        public static void Reload(FilingLocationManager<FilingLocation> manager)
        {
            // The manager refreshes only when the file's write time changes, and writes within one tick of the file system clock can leave it unchanged.
            File.SetLastWriteTimeUtc(Stores.DatabasePath, File.GetLastWriteTimeUtc(Stores.DatabasePath).AddSeconds(1));
            manager.Refresh();
        }

        public void Dispose()
        {
            if (mirrorExisted)
            {
                using (var mirror = Registry.CurrentUser.OpenSubKey(MirroredSettings.MirrorPath, true))
                    mirror?.DeleteValue(Setting, false);
            }
            else
            {
                Registry.CurrentUser.DeleteSubKeyTree(MirroredSettings.MirrorPath, false);
            }
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }

    [CollectionDefinition("StoresDb")]
    public class StoresDbCollection : ICollectionFixture<StoresDatabase>
    {
    }

    [Collection("StoresDb")]
    public class StoresTests
    {
        private readonly StoresDatabase database;

        public StoresTests(StoresDatabase database)
        {
            this.database = database;
        }

        [Fact]
        public void SavedCollection_IsListedFromTheDatabaseAndLoadedAsFilingLocations()
        {
            string alpha = Guid.NewGuid().ToString(), beta = Guid.NewGuid().ToString();
            StoresDatabase.SaveCollection("Projects",
                false,
                StoresDatabase.Store(alpha, "Alpha", @"C:\Projects\Alpha"),
                StoresDatabase.Store(beta, "Beta", @"C:\Projects\Beta\"));

            Assert.Equal(Path.Combine(database.Folder, "mmStores.db"), Stores.DatabasePath);
            Assert.True(File.Exists(Stores.DatabasePath));
            List<Dictionary<string, object>> listed;
            using (var stores = new Stores())
                listed = stores.BuildActiveStores("msg", true);
            var row = listed.Single(store => (string)store["store_guid"] == alpha);
            Assert.Equal(@"C:\Projects\Alpha", row["path_location"]);
            Assert.Equal("Projects", row["list"]);
            Assert.Equal("FileSystem", row["collection_protocol"]);

            var manager = StoresDatabase.LoadManager();
            FilingLocation location = manager.GetFilingLocation(alpha);
            Assert.Equal("File", location.Protocol);
            Assert.Equal(@"C:\Projects\Alpha\", location.Path);
            Assert.Equal("Alpha", location.Description);
            Assert.Equal("Projects", location.Collection);
            Assert.Equal("FileSystem", location.CollectionProtocol);
            Assert.True(location.Unused);
            Assert.Equal(@"C:\Projects\Beta\", manager.GetFilingLocation(beta).Path);
        }

        [Fact]
        public void SavingACollectionAgain_DropsTheLocationsNoLongerInIt()
        {
            string kept = Guid.NewGuid().ToString(), dropped = Guid.NewGuid().ToString();
            int id = StoresDatabase.SaveCollection("Archive", false,
                StoresDatabase.Store(kept, "Kept", @"D:\Archive\Kept"),
                StoresDatabase.Store(dropped, "Dropped", @"D:\Archive\Dropped"));
            var manager = StoresDatabase.LoadManager();
            Assert.True(manager.TryGetFilingLocation(dropped, out _));
            var removed = new List<string>();
            manager.LocationRemoved += (sender, e) => removed.Add(e.Item.Guid);

            using (var stores = new Stores())
                stores.UpdateAutoDiscoveryLocations(id, false, new[] { StoresDatabase.Store(kept, "Kept", @"D:\Archive\Kept") });
            StoresDatabase.Reload(manager);

            Assert.Equal(new[] { dropped }, removed);
            Assert.False(manager.TryGetFilingLocation(dropped, out _));
            Assert.True(manager.TryGetFilingLocation(kept, out _));
        }

        [Fact]
        public void SearchOnlyLocations_AreListedForSearchingButNotForFiling()
        {
            string guid = Guid.NewGuid().ToString();
            StoresDatabase.SaveCollection("Search only", true, StoresDatabase.Store(guid, "Old mail", @"E:\Old"));

            using (var stores = new Stores())
            {
                Assert.DoesNotContain(stores.BuildActiveStores("msg", true), store => (string)store["store_guid"] == guid);
                Assert.Contains(stores.BuildActiveStores("msg", false), store => (string)store["store_guid"] == guid);
            }
        }

        [Theory]
        [InlineData(@"C:\Mail\Holidays", "File", @"C:\Mail\Holidays")]
        [InlineData("qEEP:https://qeep.example/site/user/Holidays", "Qeep", "https://qeep.example/site/user/Holidays")]
        [InlineData("outlook:\\\\Mailbox\\Inbox", "Outlook", "\\\\Mailbox\\Inbox")]
        public void SplitPathLocation_TakesTheProtocolBeforeTheFirstColonButNotADriveLetter(string pathLocation, string protocol, string path)
        {
            Assert.Equal(Tuple.Create(protocol, path), Stores.SplitPathLocation(pathLocation));
        }
    }
}
