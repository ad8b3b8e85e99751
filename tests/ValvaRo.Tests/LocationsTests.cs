using System;
using System.Collections.Generic;
using System.Linq;
using Pellenex.ValvaRo.Locations;
using Xunit;

namespace ValvaRo.Tests
{
    [Collection("StoresDb")]
    public class LocationsTests
    {
        [Fact]
        public void DirectoryLookup_FindsTheDeepestLocationHoldingTheFolder()
        {
            string root = Guid.NewGuid().ToString(), work = Guid.NewGuid().ToString();
            StoresDatabase.SaveCollection("Nested", false,
                StoresDatabase.Store(root, "Clients", @"F:\Clients"),
                StoresDatabase.Store(work, "Work", @"F:\Clients\Work\"));
            var manager = StoresDatabase.LoadManager();

            Assert.Equal(work, manager.GetFilingLocation("File", @"f:\clients\work\2020\Q1").Guid);
            Assert.Equal(work, manager.GetFilingLocation("File", @"F:\Clients\Work").Guid);
            // A folder whose name only starts like a location's is not inside it.
            Assert.Equal(root, manager.GetFilingLocation("File", @"F:\Clients\Workshop\").Guid);
            Assert.False(manager.TryGetFilingLocation("File", @"G:\Elsewhere", out _));
            var unknown = Assert.Throws<ArgumentOutOfRangeException>(() => manager.GetFilingLocation("Outlook", @"\\Mailbox\Inbox"));
            Assert.Equal("protocol", unknown.ParamName);
        }

        [Fact]
        public void DirectoryLookup_AfterARefreshRemovedTheLocation_FindsItNoMore()
        {
            string guid = Guid.NewGuid().ToString();
            int id = StoresDatabase.SaveCollection("Refreshed", false, StoresDatabase.Store(guid, "Gone", @"K:\Gone"));
            var manager = StoresDatabase.LoadManager();
            Assert.Equal(guid, manager.GetFilingLocation("File", @"K:\Gone\2020").Guid);

            using (var stores = new Pellenex.ValvaRo.StoresDb.Stores())
                stores.UpdateAutoDiscoveryLocations(id, false, new Tuple<string, string, string, bool?>[0]);
            StoresDatabase.Reload(manager);

            Assert.False(manager.TryGetFilingLocation("File", @"K:\Gone\2020", out _));
        }

        [Fact]
        public void PinAndUnpin_MarkLocationsUsedAndUnusedInTheDatabase()
        {
            string first = Guid.NewGuid().ToString(), second = Guid.NewGuid().ToString();
            StoresDatabase.SaveCollection("Pinned", false,
                StoresDatabase.Store(first, "First", @"H:\First"),
                StoresDatabase.Store(second, "Second", @"H:\Second"));
            var manager = StoresDatabase.LoadManager();
            var updated = new List<string>();
            manager.LocationUpdated += (sender, e) => updated.Add(e.Item.Guid);

            manager.PinUnused(new[] { manager.GetFilingLocation(first) });
            StoresDatabase.Reload(manager);
            FilingLocation pinned = manager.GetFilingLocation(first);
            Assert.True(pinned.Used);
            Assert.Equal(DateTimeKind.Utc, pinned.LastUsedTime.Value.Kind);
            Assert.True(manager.GetFilingLocation(second).Unused);
            Assert.Contains(first, updated);
            Assert.Contains(pinned, manager.UsedLocations);

            manager.UnpinUsed(manager.AllLocations.Where(location => location.Guid == first || location.Guid == second));
            StoresDatabase.Reload(manager);
            Assert.True(manager.GetFilingLocation(first).Unused);
        }
    }
}
