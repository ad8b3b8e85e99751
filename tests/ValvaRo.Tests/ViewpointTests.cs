using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.Registry;
using Microsoft.Win32;
using Cyredor.Search;
using ValvaRo.Authentication;
using ValvaRo.Search;
using ValvaRo.Viewpoint.SearchUtilities;
using Xunit;
using Uploader = ValvaRo.Viewpoint.Uploader;

namespace ValvaRo.Tests
{
    /// <summary>
    /// The stand-in server with enterprise "Acme" holding "Tower A\Emails" (a mail and a drawing), a user whose
    /// token is in the product's token store, the statuses "Draft" and "Issued", and the API URL setting pointed at it.
    /// </summary>
    public sealed class ViewpointStandIn : IDisposable
    {
        private const string Mirror = @"Software\brineLix\ValvaRo\EmailSettingsCfg Mirror";

        public ViewpointStandIn()
        {
            Server = new SharePointServer();
            Store = new AuthStoreFolder();
            Data = Path.Combine(Server.Data, "viewpoint");
            Directory.CreateDirectory(Path.Combine(Data, "Acme", "Tower A", "Emails"));
            File.WriteAllText(Path.Combine(Data, "Acme", "Tower A", "Emails", "site visit.msg"), "visit");
            File.WriteAllText(Path.Combine(Data, "Acme", "Tower A", "Emails", "plan.pdf"), "plan");
            File.WriteAllText(Path.Combine(Data, ".users"), "vp-token\tAnn Lee\tAcme\tEngineer\n");
            File.WriteAllText(Path.Combine(Data, ".statuses"), "Draft\nIssued\n");
            RegistryData.CreateUserWriter(Mirror).Write("ViewPointApiUrl", Server.Root.Replace("/sharepoint", "/viewpoint"));
            SignIn("vp-token");
        }

        public SharePointServer Server { get; }

        public AuthStoreFolder Store { get; }

        public string Data { get; }

        /// <summary>Leaves the row a finished ViewPoint sign-in leaves.</summary>
        public void SignIn(string token)
        {
            AuthStoreFolder.SignIn("ViewPoint", "viewpoint", token, expiresOn: DateTime.UtcNow.AddHours(1));
        }

        public void Dispose()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(Mirror))
                key.DeleteValue("ViewPointApiUrl", false);
            Store.Dispose();
            Server.Dispose();
        }
    }

    [Collection("StoresDb")]
    public class ViewpointTests : IClassFixture<ViewpointStandIn>
    {
        private const string Folder = @"Viewpoint:Acme\Tower A\Emails";
        private readonly ViewpointStandIn standIn;

        public ViewpointTests(ViewpointStandIn standIn)
        {
            this.standIn = standIn;
            standIn.SignIn("vp-token");
        }

        private static string MailFile(string text)
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".msg");
            File.WriteAllText(file, text);
            return file;
        }

        private static string Download(Guid id)
        {
            var manager = new ViewpointManager(new ViewpointAdapter(Folder));
            string path = manager.GetTempDownloadPath();
            Assert.True(manager.GetDocumentById(Folder, id, path));
            return File.ReadAllText(path);
        }

        [Fact]
        public void FolderIsListedForMailOnly()
        {
            var items = new ViewpointManager(new ViewpointAdapter(Folder)).GetAllEmails(new DateTime(1950, 1, 1));

            var item = items.Single(i => i.ViewPointItemFullPath.EndsWith("site visit.msg"));
            Assert.Equal("Acme/Tower A/Emails/site visit.msg", item.ViewPointItemFullPath);
            Assert.Equal(5, item.ItemSize);
            Assert.DoesNotContain(items, i => i.ViewPointItemFullPath.EndsWith(".pdf"));
        }

        [Fact]
        public void FiledMailIsUploadedAndDownloadedBack()
        {
            string mail = MailFile("offer body");
            Uploader.Upload(Folder, mail, "offer.msg", out Guid id);

            var manager = new ViewpointManager(new ViewpointAdapter(Folder));
            var item = manager.GetViewPointItem(Folder, "OFFER.msg");
            Assert.Equal(id, item.ScannedDocumentId);
            Assert.Equal("offer body", Download(id));
            Assert.Equal("offer body", File.ReadAllText(manager.GetEmail(Folder, "offer.msg")));
            File.Delete(mail);
        }

        [Fact]
        public void FiledEmlMailIsDownloadedBackByName()
        {
            string mail = MailFile("quote body");
            Uploader.Upload(Folder, mail, "quote.eml");

            Assert.Equal("quote body", File.ReadAllText(new ViewpointManager(new ViewpointAdapter(Folder)).GetEmail(Folder, "quote.eml")));
            File.Delete(mail);
        }

        [Fact]
        public void SameNameIsSkippedUnlessOverwriteIsAsked()
        {
            string first = MailFile("first"), second = MailFile("second");
            Uploader.Upload(Folder, first, "minutes.msg", out Guid id);

            Uploader.Upload(Folder, second, "minutes.msg", out Guid skipped);
            Assert.Equal(id, skipped);
            Assert.Equal("first", Download(id));

            Uploader.Upload(Folder, second, "minutes.msg", out Guid replaced, true);
            Assert.Equal(id, replaced);
            Assert.Equal("second", Download(id));
        }

        [Fact]
        public void ContainerPathIsRefusedOnceTheStoredSignInIsReset()
        {
            Guid container = new Guid("FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF");
            foreach (string name in new[] { "Acme", "Tower A", "Emails" })
            {
                var tree = (FourProjectsAPI.QueryListService.QueryListResponseInfo)FourProjectsAPI.SdkQueryList.RetrieveTree(container, "vp-token").ResultObject;
                container = new Guid(FourProjectsAPI.SdkQueryList.ResponseToDictionary(tree).Single(row => row["Name"] == name)["ID"]);
            }
            AuthenticationInfoProvider.Instance.ForceResetAuthenticationInfo("ViewPoint", "viewpoint");

            var refused = Assert.ThrowsAny<Exception>(() => Uploader.Upload("containerguid=" + container, MailFile("late"), "late.msg"));
            Assert.Equal("Unable to authenticate with the ViewPoint credentials", refused.Message);
            standIn.SignIn("vp-token");
            Assert.Null(new ViewpointManager(new ViewpointAdapter(Folder)).GetViewPointItem(Folder, "late.msg"));
        }

        [Fact]
        public void ConfiguredStatusIsSetOnTheFiledDocument_MatchedIgnoringCase()
        {
            const string Mirror = @"Software\brineLix\ValvaRo\EmailSettingsCfg Mirror";
            RegistryData.CreateUserWriter(Mirror).Write("StatusForViewPoint", "issued");
            try
            {
                Uploader.Upload(Folder, MailFile("report"), "report.msg", out Guid id);

                Assert.Equal("Issued", new FourProjectsAPI.SdkDocument(id, "vp-token").Revisions[0].Status.Name);
            }
            finally
            {
                using (var key = Registry.CurrentUser.CreateSubKey(Mirror))
                    key.DeleteValue("StatusForViewPoint", false);
            }
        }

        [Fact]
        public void DatedNameLongerThanAHundredButUnderTheConfiguredMaximumIsKept()
        {
            const string Mirror = @"Software\brineLix\ValvaRo\EmailSettingsCfg Mirror";
            RegistryData.CreateUserWriter(Mirror).Write("ReceivedFilenamePattern", "%Sent_Y%-%Sent_m%-%Sent_d%_%Sent_H%%Sent_M%%Sent_S%_%Subject%");
            RegistryData.CreateUserWriter(Mirror).Write("ViewPointFileNameMaximumLength", "200");
            try
            {
                string name = "2024-05-01_093000_" + new string('x', 100) + ".msg";
                Uploader.Upload(Folder, MailFile("long"), name, out Guid id);

                Assert.Equal(id, new ViewpointManager(new ViewpointAdapter(Folder)).GetViewPointItem(Folder, name).ScannedDocumentId);
            }
            finally
            {
                using (var key = Registry.CurrentUser.CreateSubKey(Mirror))
                {
                    key.DeleteValue("ReceivedFilenamePattern", false);
                    key.DeleteValue("ViewPointFileNameMaximumLength", false);
                }
            }
        }

        [Fact]
        public void LongNameIsCutToTheMaximumWhenNoNamePatternIsSet()
        {
            string name = "2024-05-01_093000_" + new string('y', 100) + ".msg";
            Uploader.Upload(Folder, MailFile("long"), name, out Guid id);

            Assert.Equal(id, new ViewpointManager(new ViewpointAdapter(Folder)).GetViewPointItem(Folder, name.Substring(0, 95) + ".msg").ScannedDocumentId);
        }

        [Fact]
        public void ScannerAnnouncesEachMailOfTheFolderWithItsDocumentId()
        {
            var scanned = new List<ScannedLocation>();
            using (var scanner = new ViewpointProtocolScanner())
            {
                scanner.ItemScan += (s, e) => scanned.Add(e.Item);
                scanner.ScanFolder(new Location("Viewpoint", @"Acme\Tower A\Emails\", "\\"));
            }

            var visit = scanned.Single(i => i.Path.EndsWith("site visit.msg"));
            var listed = new ViewpointManager(new ViewpointAdapter(Folder)).GetViewPointItem(Folder, "site visit.msg");
            Assert.Equal(listed.ScannedDocumentId.ToString(), visit.ScanItemId.ToString());
        }

        [Fact]
        public void FiledMailIsFoundAndDeletedAllTogether()
        {
            foreach (string name in new[] { "memo-a.msg", "memo-b.msg" })
            {
                string mail = MailFile(name);
                Uploader.Upload(Folder, mail, name);
                File.Delete(mail);
            }
            // As the scanner names the folder's mail.
            var items = new[] { "memo-a.msg", "memo-b.msg" }.Select(name => new Location("Viewpoint", @"Acme\Tower A\Emails\", name, "\\")).ToList();
            Assert.True(items.All(Protocols.ProtocolHandlers.ItemExists));

            Protocols.ProtocolHandlers.ProtocolActions["Viewpoint"].Delete(items);

            Assert.DoesNotContain(items, Protocols.ProtocolHandlers.ItemExists);
            var manager = new ViewpointManager(new ViewpointAdapter(Folder));
            Assert.Null(manager.GetViewPointItem(Folder, "memo-a.msg"));
            Assert.Null(manager.GetViewPointItem(Folder, "memo-b.msg"));
        }

        [Fact]
        public void RejectedTokenResetsTheStoredSignIn()
        {
            standIn.SignIn("expired-token");
            using (var scanner = new ViewpointProtocolScanner())
            {
                try
                {
                    scanner.ScanFolder(new Location("Viewpoint", @"Acme\Unknown\", "\\"));
                }
                catch (Exception)
                {
                }
            }

            using (var authStore = new AuthenticationInfoStore())
                Assert.Equal(AuthenticationInfoStatus.Unavailable, authStore.GetAuthenticationInfo("ViewPoint", "viewpoint").Status);
        }
    }
}
