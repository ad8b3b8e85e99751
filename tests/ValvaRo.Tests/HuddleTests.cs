using System;
using System.IO;
using System.Linq;
using Common.Registry;
using Microsoft.Win32;
using ValvaRo.Authentication;
using ValvaRo.Huddle;
using Xunit;

namespace ValvaRo.Tests
{
    /// <summary>
    /// Huddle folders, scans and filing against the stand-in server's /huddle service, with the
    /// sign-in token already in the token store and the locations saved in the stores database.
    /// </summary>
    [Collection("StoresDb")]
    public class HuddleTests : IClassFixture<SharePointServer>, IClassFixture<AuthStoreFolder>, IDisposable
    {
        private readonly string data;

        public HuddleTests(SharePointServer server, AuthStoreFolder authStore, StoresDatabase stores)
        {
            data = Path.Combine(server.Data, "huddle");
            using (var mirror = Registry.CurrentUser.CreateSubKey(MirroredSettings.MirrorPath))
                mirror.SetValue("HuddleApiEndPoint", server.Root.Replace("/sharepoint", "/huddle"));
            SignIn(null);
        }

        public void Dispose()
        {
            using (var mirror = Registry.CurrentUser.OpenSubKey(MirroredSettings.MirrorPath, true))
                mirror?.DeleteValue("HuddleApiEndPoint", false);
        }

        /// <summary>Writes the Huddle row through the product's store, as a finished sign-in leaves it.</summary>
        private static void SignIn(DateTime? expiresOn)
        {
            AuthStoreFolder.SignIn("Huddle", "huddle", "huddle-token", expiresOn: expiresOn);
        }

        private string Folder(string workspace, string folder, params string[] files)
        {
            string path = Path.Combine(data, workspace, folder);
            Directory.CreateDirectory(path);
            foreach (string file in files)
                File.WriteAllText(Path.Combine(path, file), "mail " + file);
            return path;
        }

        /// <summary>Discovers the "Emails" folders and saves them as the auto-discovery pass does; returns the saved location for the workspace.</summary>
        private static Tuple<string, string, string> Discover(string workspace)
        {
            var found = Utilities.GetLocations().Result.Single(l => l.Item2 == workspace + " - Emails");
            StoresDatabase.SaveCollection("Huddle " + workspace, false, StoresDatabase.Store(found.Item1, found.Item2, "Huddle:" + found.Item2));
            return found;
        }

        [Fact]
        public void EmailsFolderIsDiscoveredAndListsItsMailOnly()
        {
            Folder("Listing", "Emails", "first.msg", "second.eml", "notes.txt");

            var location = Discover("Listing");
            var items = new HuddleManager(location.Item2).GetAllEmails(DateTime.MinValue);

            Assert.Equal(new[] { "first.msg", "second.eml" }, items.Select(i => i.ItemName).OrderBy(n => n));
            Assert.All(items, i => Assert.Equal(location.Item1.Split('/').Last(), i.FolderId));
        }

        [Fact]
        public void ARescanListsTheFolderAsItIsNow()
        {
            string folder = Folder("Rescan", "Emails", "kept.msg", "removed.msg");
            var location = Discover("Rescan");
            Assert.Equal(2, new HuddleManager(location.Item2).GetAllEmails(DateTime.MinValue).Count);

            File.Delete(Path.Combine(folder, "removed.msg"));
            File.WriteAllText(Path.Combine(folder, "added.eml"), "mail added.eml");

            Assert.Equal(new[] { "added.eml", "kept.msg" }, new HuddleManager(location.Item2).GetAllEmails(DateTime.MinValue).Select(i => i.ItemName).OrderBy(n => n));
        }

        [Fact]
        public void FiledMailIsStoredAndDownloadedBackById()
        {
            string folder = Folder("Filing", "Emails");
            var location = Discover("Filing");
            string source = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".msg");
            File.WriteAllBytes(source, new byte[] { 0xD0, 0xCF, 0x11, 0xE0, 0x0D, 0x0A, 0x2D, 0x2D, 0xFF });

            Assert.Equal(Uploader.HuddleUploadResponse.Success, Uploader.Upload(location.Item1, "Huddle:" + location.Item2, source, "Filed mail.msg"));
            Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(Path.Combine(folder, "Filed mail.msg")));

            var item = new HuddleManager(location.Item2).GetAllEmails(DateTime.MinValue).Single();
            Assert.Equal("Filed mail.msg", item.ItemName);
            string downloaded = new HuddleManager(location.Item2).DownloadDocumentFromId(item.DocumentId);
            Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(downloaded));
            File.Delete(source);
            File.Delete(downloaded);
        }

        [Fact]
        public void WorkspaceWithSeveralEmailsFoldersKeepsOnlyTheTopLevelOne()
        {
            Folder("Nested", "Emails", "top.msg");
            Folder("Nested", Path.Combine("Archive", "Emails"), "old.msg");

            var location = Discover("Nested");

            Assert.Equal("top.msg", new HuddleManager(location.Item2).GetAllEmails(DateTime.MinValue).Single().ItemName);
        }

        [Fact]
        public void ExpiredTokenIsNotSentAndFilingIsRefused()
        {
            string folder = Folder("Expired", "Emails");
            var location = Discover("Expired");
            string source = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".msg");
            File.WriteAllText(source, "mail");
            SignIn(DateTime.UtcNow.AddMinutes(-1));

            var refused = Assert.Throws<Exception>(() => Uploader.Upload(location.Item1, "Huddle:" + location.Item2, source, "late.msg"));

            Assert.Equal("Authentication not successful", refused.Message);
            Assert.Empty(Directory.GetFiles(folder));
            File.Delete(source);
        }
    }
}
