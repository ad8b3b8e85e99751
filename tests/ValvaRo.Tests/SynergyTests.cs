using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using Common.Registry;
using Microsoft.Win32;
using ValvaRo.Authentication;
using ValvaRo.Synergy;
using Xunit;

namespace ValvaRo.Tests
{
    /// <summary>
    /// The stand-in server with an organisation "Acme" whose project "Tower A" has an Emails folder
    /// (holding Inbound) and a Drawings folder, the API setting pointed at it and a Synergy sign-in in
    /// the product's token store.
    /// </summary>
    public sealed class SynergyStandIn : IDisposable
    {
        private const string Mirror = @"Software\brineLix\ValvaRo\EmailSettingsCfg Mirror";

        public SynergyStandIn()
        {
            Server = new SharePointServer();
            Store = new AuthStoreFolder();
            string project = Path.Combine(Server.Data, "synergy", "Acme", "Tower A");
            Directory.CreateDirectory(Path.Combine(project, "Emails", "Inbound"));
            Directory.CreateDirectory(Path.Combine(project, "Drawings"));
            File.WriteAllText(Path.Combine(project, "Emails", "Inbound", "site visit.msg"), "visit");
            File.WriteAllText(Path.Combine(project, "Emails", "Inbound", "minutes.eml"), "minutes");
            File.WriteAllText(Path.Combine(project, "Emails", "Inbound", "plan.pdf"), "plan");
            RegistryData.CreateUserWriter(Mirror).Write("SynergyAPIBaseUrl", Server.Root.Replace("/sharepoint", "/synergy"));
            SignIn();
        }

        public SharePointServer Server { get; }

        public AuthStoreFolder Store { get; }

        /// <summary>Leaves the row a finished Synergy sign-in leaves: the token service's JSON, with its expiry.</summary>
        public void SignIn()
        {
            AuthStoreFolder.SignIn("Synergy", "synergy", "{\"accessToken\":\"synergy-token\",\"refreshToken\":\"refresh\",\"expires\":\"1/01/2099 1:00:00 PM\"}", expiresOn: DateTime.UtcNow.AddHours(1));
        }

        public static void Set(string name, string value)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(Mirror))
            {
                if (value == null)
                    key.DeleteValue(name, false);
                else
                    key.SetValue(name, value);
            }
        }

        public void Dispose()
        {
            Set("SynergyAPIBaseUrl", null);
            Store.Dispose();
            Server.Dispose();
        }
    }

    public class SynergyTests : IClassFixture<SynergyStandIn>
    {
        /// <summary>Paths as the locations browser writes them: names joined by quote, backslash, quote.</summary>
        private const string Inbound = "Acme\"\\\"Tower A\"\\\"Emails\"\\\"Inbound";

        private readonly SynergyStandIn standIn;

        public SynergyTests(SynergyStandIn standIn)
        {
            this.standIn = standIn;
        }

        [Fact]
        public void AFolderIsListedForItsMail()
        {
            SynergyScan scan = new SynergyManager(Inbound).ScanSynergyFolder();

            Assert.True(scan.fullScanDone);
            Assert.Equal(new[] { "minutes.eml", "site visit.msg" }, scan.ScannedItems.Select(i => i.SynergyItemName).OrderBy(n => n));
            Assert.Equal(5, scan.ScannedItems.Single(i => i.SynergyItemName == "site visit.msg").ItemSize);
        }

        [Fact]
        public void AnItemIsFoundByItsNameInItsFolder()
        {
            var actions = Protocols.ProtocolHandlers.ProtocolActions["Synergy"];

            Assert.True(actions.ItemExists(new ValvaRo.Search.Location("Synergy", Inbound + "\\", "site visit.msg", "\\")));
            Assert.False(actions.ItemExists(new ValvaRo.Search.Location("Synergy", Inbound + "\\", "gone.msg", "\\")));
        }

        [Fact]
        public void CopyingSeveralItemsPutsThemAllOnTheClipboard()
        {
            var items = new[] { "minutes.eml", "site visit.msg" }.Select(name => new ValvaRo.Search.Location("Synergy", Inbound + "\\", name, "\\")).ToList();

            Protocols.ProtocolHandlers.ProtocolActions["Synergy"].Copy(items);

            Assert.Equal(new[] { "minutes", "visit" }, System.Windows.Forms.Clipboard.GetFileDropList().Cast<string>().Select(File.ReadAllText));
        }

        [Fact]
        public void AFiledMailIsUploadedAndDownloadedBack()
        {
            string folder = "Acme\"\\\"Tower A\"\\\"Emails";
            string mail = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".msg");
            File.WriteAllText(mail, "offer body");
            try
            {
                Assert.True(Uploader.Upload("Synergy:" + folder, mail, "offer.msg"));

                string copy = new SynergyManager(folder).GetItemFromFileName("OFFER.msg");
                Assert.Equal("offer.msg", Path.GetFileName(copy));
                Assert.Equal("offer body", File.ReadAllText(copy));
                Directory.Delete(Path.GetDirectoryName(copy), true);
            }
            finally
            {
                File.Delete(mail);
            }
        }

        [Fact]
        public void AScanReadsEveryPage()
        {
            SynergyStandIn.Set("SynergyDocumentsPageSize", "1");
            try
            {
                SynergyScan scan = new SynergyManager(Inbound).ScanSynergyFolder();

                Assert.True(scan.fullScanDone);
                Assert.Equal(2, scan.ScannedItems.Count);
            }
            finally
            {
                SynergyStandIn.Set("SynergyDocumentsPageSize", null);
            }
        }

        [Fact]
        public void APathNamesOrganisationProjectAndAnExistingFolder()
        {
            Assert.Throws<ArgumentException>(() => Utilities.GetFolderDetails("Synergy:Acme\"\\\"Tower A"));
            Assert.Throws<DirectoryNotFoundException>(() => Uploader.Upload("Acme\"\\\"Tower A\"\\\"Inbound", "unused.msg", "unused.msg"));
        }

        [Fact]
        public void DiscoveredEmailsFoldersResolveBackToTheirFolder()
        {
            SynergyStandIn.Set("SynergyEmailsFolderName", "emails");
            try
            {
                var found = Utilities.GetSynergyEmailFolders().Result.Single();

                Assert.Equal("Tower A", found.Item2);
                Assert.Equal("Acme\"\\\"Tower A\"\\\"Emails", found.Item3);
                long folderId = long.Parse(Utilities.GetFolderDetails(found.Item3).FolderId);
                Assert.EndsWith(folderId.ToString("x12"), found.Item1);
            }
            finally
            {
                SynergyStandIn.Set("SynergyEmailsFolderName", null);
            }
        }

        [Fact]
        public void WithoutASignInTheServerRefusalSurfacesFromTheScan()
        {
            AuthenticationInfoProvider.Instance.ForceResetAuthenticationInfo("Synergy", "synergy");
            try
            {
                var error = Assert.Throws<AggregateException>(() => new SynergyManager(Inbound).ScanSynergyFolder());
                Assert.Contains("401", Assert.IsType<HttpRequestException>(error.InnerException).Message);
            }
            finally
            {
                standIn.SignIn();
            }
        }
    }
}
