using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Common.Registry;
using Microsoft.Win32;
using Pellenex.ValvaRo.StoresDb;
using ValvaRo.Authentication;
using ValvaRo.Mmo365;
using Xunit;

namespace ValvaRo.Tests
{
    /// <summary>
    /// The stand-in server, a tenant signed in to SharePoint and Graph in the product's token store, and Graph
    /// and the cloud service's validateuser pointed at the stand-in.
    /// </summary>
    public sealed class Mmo365StandIn : IDisposable
    {
        private static readonly string[] Settings = { "GraphBaseUrl", "CloudLocationsValidationUrl" };

        public Mmo365StandIn()
        {
            Server = new SharePointServer();
            Store = new AuthStoreFolder();
            using (var mirror = Registry.CurrentUser.CreateSubKey(MirroredSettings.MirrorPath))
            {
                mirror.SetValue(Settings[0], Server.Root.Replace("/sharepoint", "/graph") + "/v1.0");
                mirror.SetValue(Settings[1], Server.Root.Replace("/sharepoint", "/cloud") + "/validateuser");
            }

            foreach (string protocol in new[] { "sharepoint", "graph" })
                AuthStoreFolder.SignIn(Tenant, protocol, protocol + "-token", expiresOn: DateTime.UtcNow.AddHours(1));
        }

        public const string Tenant = "contoso.sharepoint.com";

        public SharePointServer Server { get; }

        public AuthStoreFolder Store { get; }

        /// <summary>The signed-in user's OneDrive app folder on the stand-in.</summary>
        public string AppFolder => Path.Combine(Server.Data, "graph", "drives", "me", "Apps", "ValvaRo");

        public void Dispose()
        {
            using (var mirror = Registry.CurrentUser.OpenSubKey(MirroredSettings.MirrorPath, true))
            {
                foreach (string setting in Settings)
                    mirror?.DeleteValue(setting, false);
            }

            Store.Dispose();
            Server.Dispose();
        }
    }

    [Collection("StoresDb")]
    public class Mmo365Tests : IClassFixture<Mmo365StandIn>
    {
        private readonly Mmo365StandIn standIn;

        public Mmo365Tests(Mmo365StandIn standIn)
        {
            this.standIn = standIn;
        }

        private static string SaveCloudLocation(string guid, string description)
        {
            string path = "Json:{\"site\":\"https://" + Mmo365StandIn.Tenant + "/sites/Projects\",\"library_urn\":\"Shared Documents\",\"folder\":\"Tower A\"}";
            StoresDatabase.SaveCollection("Cloud", false, StoresDatabase.Store(guid, description, path));
            // The location manager reloads only when the database file's write time moves on.
            File.SetLastWriteTimeUtc(Stores.DatabasePath, DateTime.UtcNow.AddSeconds(5));
            return path;
        }

        [Fact]
        public async Task PushLocations_UploadsChangedLocationsToOneDriveAndMintsNoLicence()
        {
            string guid = Guid.NewGuid().ToString();
            SaveCloudLocation(guid, "Tower A correspondence");
            var sync = new LocationsSync();
            Assert.True(sync.isValid());

            Assert.True(await sync.PushLocationsAsync());
            string uploaded = File.ReadAllText(Path.Combine(standIn.AppFolder, "valvaro-desktop-locations.json"));
            Assert.Contains("\"description\":\"Tower A correspondence\"", uploaded);
            Assert.Contains("\"site\":\"https://" + Mmo365StandIn.Tenant + "/sites/Projects\"", uploaded);
            Assert.True(File.Exists(Path.Combine(standIn.AppFolder, "desktopsettings.json")));
            // No signing key is installed, so the licence renewal refuses and nothing is uploaded for it.
            Assert.False(File.Exists(Path.Combine(standIn.AppFolder, "license.json")));

            // Unchanged locations are not uploaded again.
            Directory.Delete(standIn.AppFolder, true);
            Assert.True(await sync.PushLocationsAsync());
            Assert.False(Directory.Exists(standIn.AppFolder));

            // A changed location is; the unchanged settings are not.
            SaveCloudLocation(guid, "Tower A letters");
            Assert.True(await sync.PushLocationsAsync());
            Assert.Contains("\"description\":\"Tower A letters\"", File.ReadAllText(Path.Combine(standIn.AppFolder, "valvaro-desktop-locations.json")));
            Assert.False(File.Exists(Path.Combine(standIn.AppFolder, "desktopsettings.json")));
        }
    }

    public class LocationsUploadTests
    {
        private sealed class MemoryStore : IKeyValueStore
        {
            private readonly Dictionary<string, string> values = new Dictionary<string, string>();

            public string Get(string key) => values.TryGetValue(key, out string value) ? value : null;

            public void Set(string key, string value) => values[key] = value;
        }

        private sealed class Uploader : IOneDriveUploader
        {
            public List<string> Files { get; } = new List<string>();

            public bool Fail { get; set; }

            public Task UploadAsync(string fileName, string contentJson)
            {
                if (Fail)
                    throw new IOException("connection reset");
                Files.Add(fileName);
                return Task.CompletedTask;
            }
        }

        private sealed class Quiet : IUploadDiagnosticsWriter, ILocationsSyncLog
        {
            public bool Enabled => false;

            public void Write(string payloadJson) { }

            public void Error(string message, Exception ex = null) { }

            public void Info(string message) { }
        }

        private static string Payload(string usage, string returnFolder = "Inbox") =>
            "{\"comment\":\"written at " + DateTime.UtcNow.Ticks + "\",\"settings\":{\"enablefiledfolders\":true},\"locations\":[" +
            "{\"site\":\"https://contoso.sharepoint.com/sites/A\",\"library_urn\":\"Docs\",\"folder\":\"X\"," + usage + "}," +
            "{\"id\":\"7\",\"folder\":\"" + returnFolder + "\",\"used\":false}]}";

        private static LocationsUploadCoordinator Coordinator(Uploader uploader, MemoryStore store) =>
            new LocationsUploadCoordinator(uploader, new LocationsRevisionStore(store), new Quiet(), new Quiet(), 2);

        [Fact]
        public async Task UsageChanges_WaitForTheThreshold_StructuralChangesUploadOnlyTheirSurface()
        {
            var uploader = new Uploader();
            var coordinator = Coordinator(uploader, new MemoryStore());
            await coordinator.PushAsync(Payload("\"used\":false"));
            Assert.Equal(new[] { "valvaro-desktop-locations.json", "valvaro-desktop-return-locations.json", "desktopsettings.json" }, uploader.Files);

            Assert.Empty((await coordinator.PushAsync(Payload("\"used\":true"))).UploadedFiles);
            // The same usage seen again does not count towards the threshold.
            Assert.Empty((await coordinator.PushAsync(Payload("\"used\":true"))).UploadedFiles);
            string usedToday = "\"used\":true,\"lastusedtime\":\"2026-01-02T10:00:00Z\"";
            Assert.Equal(new[] { "valvaro-desktop-locations.json" }, (await coordinator.PushAsync(Payload(usedToday))).UploadedFiles);

            Assert.Equal(new[] { "valvaro-desktop-return-locations.json" }, (await coordinator.PushAsync(Payload(usedToday, "Sent"))).UploadedFiles);
        }

        [Fact]
        public async Task FailedUpload_IsUploadedAgainOnTheNextPush()
        {
            var uploader = new Uploader { Fail = true };
            var coordinator = Coordinator(uploader, new MemoryStore());
            PushResult failed = await coordinator.PushAsync(Payload("\"used\":false"));
            Assert.False(failed.Success);
            Assert.IsType<IOException>(failed.Failure);

            uploader.Fail = false;
            Assert.Equal(3, (await coordinator.PushAsync(Payload("\"used\":false"))).UploadedFiles.Count);

            // A usage change whose upload fails is uploaded by the next push of the same payload.
            Assert.Empty((await coordinator.PushAsync(Payload("\"used\":true"))).UploadedFiles);
            uploader.Fail = true;
            string usedToday = "\"used\":true,\"lastusedtime\":\"2026-01-02T10:00:00Z\"";
            Assert.False((await coordinator.PushAsync(Payload(usedToday))).Success);
            uploader.Fail = false;
            Assert.Equal(new[] { "valvaro-desktop-locations.json" }, (await coordinator.PushAsync(Payload(usedToday))).UploadedFiles);
        }
    }
}
