using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Net;
using Common.Registry;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Pellenex.ValvaRo.StoresDb;
using ValvaRo.Authentication;
using ValvaRo.AutoDiscoveryLocations;
using Xunit;

namespace ValvaRo.Tests
{
    /// <summary>
    /// Discovery passes of the auto-discovery program, each protocol's part run as the program runs
    /// it once its switch (a licensed feature) lets it: discover, then write each collection into
    /// mmStores.db.
    /// </summary>
    [Collection("StoresDb")]
    public class AutoDiscoveryTests : IClassFixture<SharePointServer>, IClassFixture<AuthStoreFolder>, IDisposable
    {
        private const string Tenant = "https://contoso.sharepoint.com";
        private const string SharedConfigKey = @"Software\Pellenex\ValvaRo";
        private readonly SharePointServer server;
        private readonly string graph;
        private readonly string folder = Path.Combine(Path.GetTempPath(), "discovery-" + Guid.NewGuid().ToString("N"));

        public AutoDiscoveryTests(StoresDatabase database, SharePointServer server, AuthStoreFolder store)
        {
            this.server = server;
            graph = server.Root.Replace("/sharepoint", "/graph");
            Directory.CreateDirectory(folder);
            using (var mirror = Registry.CurrentUser.CreateSubKey(MirroredSettings.MirrorPath))
            {
                mirror.SetValue("GraphBaseUrl", graph);
                mirror.SetValue("TenantSiteForSharePointBrowser", Tenant);
            }
            using (var key = Registry.CurrentUser.CreateSubKey(SharedConfigKey))
                key.SetValue("Master Config Folder", folder);
        }

        public void Dispose()
        {
            using (var mirror = Registry.CurrentUser.CreateSubKey(MirroredSettings.MirrorPath))
            {
                mirror.DeleteValue("GraphBaseUrl", false);
                mirror.DeleteValue("TenantSiteForSharePointBrowser", false);
            }
            using (var key = Registry.CurrentUser.CreateSubKey(SharedConfigKey))
                key.DeleteValue("Master Config Folder", false);
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }

        /// <summary>What one protocol's turn in a discovery pass does once the protocol is switched on.</summary>
        private static List<int> Pass(IAutoDiscovery discovery)
        {
            return discovery.GetCollections().Select(discovery.UpdateCollectionInStoresDb).ToList();
        }

        private static IAutoDiscovery FileSystemDiscovery()
        {
            return (IAutoDiscovery)Activator.CreateInstance(typeof(IAutoDiscovery).Assembly.GetType("ValvaRo.AutoDiscoveryLocations.FileSystemAutoDiscovery"), true);
        }

        /// <summary>The (description, location) pairs stored for the collection, and whether it is unloaded.</summary>
        private static List<string> Stored(int collectionId, out bool unloaded)
        {
            using (var connection = new SQLiteConnection("Data Source=" + Stores.DatabasePath))
            {
                connection.Open();
                using (var command = new SQLiteCommand("SELECT unloaded FROM Collections WHERE collectionId=@id", connection))
                {
                    command.Parameters.AddWithValue("@id", collectionId);
                    unloaded = Convert.ToBoolean(command.ExecuteScalar());
                }
                using (var command = new SQLiteCommand("SELECT description, location FROM Stores WHERE collectionId=@id ORDER BY description", connection))
                {
                    command.Parameters.AddWithValue("@id", collectionId);
                    var rows = new List<string>();
                    using (var reader = command.ExecuteReader())
                        while (reader.Read())
                            rows.Add(reader.GetString(0) + "|" + reader.GetString(1));
                    return rows;
                }
            }
        }

        /// <summary>A client folder whose job folders each hold an Email folder, and the setup that discovers them.</summary>
        private string FileSystemRoot(params string[] jobs)
        {
            string root = Path.Combine(folder, "Projects" + Guid.NewGuid().ToString("N").Substring(0, 6));
            foreach (string job in jobs.Concat(new[] { "Archive" }))
                Directory.CreateDirectory(Path.Combine(root, "Client", job, "Email"));
            // Levels are split at "/", so the root is written with backslashes, as on a share.
            string rootName = root.Replace('/', '\\') + "\\";
            File.WriteAllText(Path.Combine(folder, "AutoDiscoveryFileSystem.txt"), "directory|" + rootName + "/folder|[c]/folder|[d]|[p]|Job/folder|Email" + Environment.NewLine);
            return root;
        }

        [Fact]
        public void FileSystemPass_WritesTheDiscoveredFoldersIntoTheStores()
        {
            FileSystemRoot("Job 1", "Job 2");
            var discovery = FileSystemDiscovery();

            int id = Pass(discovery).Single();

            // The client folder is the collection; its job folders' Email folders are the locations, "Archive" is no job.
            var stored = Stored(id, out bool unloaded);
            Assert.Equal(new[] { "Job 1", "Job 2" }, stored.Select(s => s.Split('|')[0]));
            Assert.All(stored, s => Assert.EndsWith(s.Split('|')[0] + "/Email", s.Split('|')[1].Replace('\\', '/')));
            Assert.False(unloaded);
        }

        [Fact]
        public void FileSystemPass_LoadsAgainACollectionItDisabledBefore()
        {
            FileSystemRoot("Job 9");
            var discovery = FileSystemDiscovery();
            int id = Pass(discovery).Single();

            // A pass with the protocol switched off disables its collections ...
            discovery.DisableLocations();
            Stored(id, out bool disabled);
            Assert.True(disabled);

            // ... and the next pass that finds the collection again brings it back.
            Assert.Equal(id, Pass(discovery).Single());
            Assert.Single(Stored(id, out bool unloaded));
            Assert.False(unloaded);
        }

        [Fact]
        public void FileSystemPass_WithAnInvalidSetup_FailsWithoutWriting()
        {
            File.WriteAllText(Path.Combine(folder, "AutoDiscoveryFileSystem.txt"), "directory|C:/folder|[c]/folder|[d][t]" + Environment.NewLine);
            var discovery = FileSystemDiscovery();
            int before = discovery.GetCollectionCount();

            Assert.Throws<Exception>(() => Pass(discovery));
            Assert.Equal(before, discovery.GetCollectionCount());
        }

        [Fact]
        public void SharePointPass_WithAnInvalidSetup_FailsWithoutWriting()
        {
            SignIn("graph", "graph-token");
            File.WriteAllText(Path.Combine(folder, "AutoDiscoverySharePoint.txt"), "site|[c][d]" + Environment.NewLine);
            var discovery = new SharePointAutoDiscovery();
            int before = discovery.GetCollectionCount();

            Assert.StartsWith("One or more discovery setups failed validation", Assert.ThrowsAny<Exception>(() => Pass(discovery)).GetBaseException().Message);
            Assert.Equal(before, discovery.GetCollectionCount());
        }

        private JObject GraphPost(string call, JObject body)
        {
            using (var client = new WebClient())
            {
                client.Headers["Authorization"] = "Bearer setup";
                client.Headers["Content-Type"] = "application/json";
                return JObject.Parse(client.UploadString(graph + call, body.ToString()));
            }
        }

        /// <summary>Leaves the token a finished sign-in to the tenant (Teams, or Graph for SharePoint) leaves in the product's store.</summary>
        private static void SignIn(string protocol, string token)
        {
            AuthStoreFolder.SignIn(new Uri(Tenant).Host, protocol, token, expiresOn: DateTime.UtcNow.AddHours(1));
        }

        [Fact]
        public void TeamsPass_WritesEachChannelsEmailsFolderIntoTheStores()
        {
            SignIn("Teams", "teams-token");
            // Two teams whose Design channels have an emails folder of the same path in each team's drive.
            var emails = new List<string>();
            foreach (string team in new[] { "Team A ", "Team B " }.Select(name => name + Guid.NewGuid().ToString("N").Substring(0, 6)))
            {
                var created = GraphPost("/teams", new JObject { ["displayName"] = team });
                GraphPost("/teams/" + created["id"] + "/channels", new JObject { ["displayName"] = "Design", ["membershipType"] = "standard" });
                JToken designFolder;
                using (var client = new WebClient())
                {
                    client.Headers["Authorization"] = "Bearer setup";
                    designFolder = JObject.Parse(client.DownloadString(graph + "/drives/" + created["id"] + "/root/children"))["value"].First(i => (string)i["name"] == "Design");
                }
                emails.Add("Design|SharePoint:" + (string)GraphPost("/drives/" + created["id"] + "/items/" + designFolder["id"] + "/children", new JObject { ["name"] = "Email Messages", ["folder"] = new JObject() })["webUrl"]);
            }

            List<int> ids = Pass(new TeamsAutoDiscovery());

            // One collection a team. The General channels have no emails folder and creating one is off, so only each
            // Design is a location.
            Assert.Equal(2, ids.Count);
            bool unloaded = false;
            Assert.Equal(emails.OrderBy(e => e), ids.SelectMany(id => Stored(id, out unloaded)).OrderBy(e => e));
            Assert.False(unloaded);
        }
    }
}
