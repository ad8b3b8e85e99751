using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Windows.Forms;
using Common.Registry;
using Microsoft.Win32;
using ValvaRo.Authentication;
using ValvaRo.Procore;
using Xunit;

namespace ValvaRo.Tests
{
    /// <summary>
    /// The stand-in server with a company "Acme" whose project "Tower A" has Emails/Inbound and Drawings
    /// folders, the API URL setting pointed at it and a Procore token in the product's token store.
    /// </summary>
    public sealed class ProcoreStandIn : IDisposable
    {
        private const string Mirror = @"Software\brineLix\ValvaRo\EmailSettingsCfg Mirror";

        public ProcoreStandIn()
        {
            Server = new SharePointServer();
            Store = new AuthStoreFolder();
            string project = Path.Combine(Server.Data, "procore", "Acme", "Tower A");
            Directory.CreateDirectory(Path.Combine(project, "Emails", "Inbound"));
            Directory.CreateDirectory(Path.Combine(project, "Drawings"));
            File.WriteAllText(Path.Combine(project, "Emails", "Inbound", "site visit.msg"), "visit");
            File.WriteAllText(Path.Combine(project, "Emails", "Inbound", "plan.pdf"), "plan");
            RegistryData.CreateUserWriter(Mirror).Write("ProcoreAPIUrl", Server.Root.Replace("/sharepoint", "/procore"));
            SignIn();
        }

        public SharePointServer Server { get; }

        public AuthStoreFolder Store { get; }

        /// <summary>Leaves the row a finished Procore sign-in leaves.</summary>
        public void SignIn()
        {
            AuthStoreFolder.SignIn("Procore", "procore", "procore-token", expiresOn: DateTime.UtcNow.AddHours(1));
        }

        public void Dispose()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(Mirror))
                key.DeleteValue("ProcoreAPIUrl", false);
            Store.Dispose();
            Server.Dispose();
        }
    }

    [Collection("StoresDb")]
    public class ProcoreTests : IClassFixture<ProcoreStandIn>
    {
        private readonly ProcoreStandIn standIn;

        public ProcoreTests(ProcoreStandIn standIn)
        {
            this.standIn = standIn;
        }

        private static string EmailsFolder() => Utilities.GetFolders("Emails").Result.Single().Item3;

        private static string MailFile(string text)
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".msg");
            File.WriteAllText(file, text);
            return file;
        }

        [Fact]
        public void EmailsFoldersAreDiscoveredAcrossCompaniesAndProjects()
        {
            var found = Utilities.GetFolders("Emails").Result.Single();

            Assert.Equal("Tower A - Emails", found.Item2);
            Assert.StartsWith("Acme/Tower A/Emails&companyId=", found.Item3);
            Utilities.GetFolderDetails(found.Item3, out string companyId, out string projectId, out string folderId);
            Assert.Equal("b9a66aa0-cc2c-1091-b000-" + folderId, found.Item1);
        }

        [Fact]
        public void FolderTreeIsIndexedForMailOnly()
        {
            var items = new ProcoreManager(EmailsFolder()).GetAllEmails(DateTime.MinValue);

            // The other tests file into Emails itself; the subfolder's mail is found beside them.
            var item = Assert.Single(items, i => i.ItemName == "site visit.msg");
            Assert.Equal(5, item.ItemSize);
            Assert.DoesNotContain(items, i => i.ItemName == "plan.pdf");
        }

        [Fact]
        public void FiledMailIsUploadedAndDownloadedBack()
        {
            string folder = EmailsFolder();
            string mail = MailFile("offer body");
            try
            {
                Assert.True(Uploader.Upload("Procore:" + folder, mail, "offer.msg"));

                var manager = new ProcoreManager(folder);
                ProcoreItem item = manager.GetFileByName("OFFER.msg");
                string copy = manager.GetEmail(item.Downloadurl, item.DocumentId, item.ItemName);
                Assert.Equal("offer body", File.ReadAllText(copy));
                File.Delete(copy);
            }
            finally
            {
                File.Delete(mail);
            }
        }

        [Fact]
        public void AFiledFileIsReplacedInPlace()
        {
            string folder = EmailsFolder();
            string first = MailFile("draft"), second = MailFile("final");
            try
            {
                Assert.True(Uploader.Upload(folder, first, "minutes.msg"));
                var manager = new ProcoreManager(folder);
                string fileId = manager.GetFileByName("minutes.msg").DocumentId;

                Assert.True(Uploader.UpdateFile("Procore:" + folder, second, "minutes.msg", fileId));

                ProcoreItem item = manager.GetFileByName("minutes.msg");
                Assert.Equal(fileId, item.DocumentId);
                string copy = Path.GetTempFileName();
                manager.DownloadToFile(item.Downloadurl, copy);
                Assert.Equal("final", File.ReadAllText(copy));
                File.Delete(copy);
            }
            finally
            {
                File.Delete(first);
                File.Delete(second);
            }
        }

        [Fact]
        public void RefilingAnExistingNameCountsAsFiledAndKeepsTheFirstCopy()
        {
            string folder = EmailsFolder();
            string first = MailFile("first"), second = MailFile("second");
            try
            {
                Assert.True(Uploader.Upload(folder, first, "again.msg"));
                Assert.True(Uploader.Upload(folder, second, "again.msg"));

                var manager = new ProcoreManager(folder);
                ProcoreItem item = manager.GetFileByName("again.msg");
                string copy = Path.GetTempFileName();
                manager.DownloadToFile(item.Downloadurl, copy);
                Assert.Equal("first", File.ReadAllText(copy));
                File.Delete(copy);
            }
            finally
            {
                File.Delete(first);
                File.Delete(second);
            }
        }

        [Fact]
        public void SelectedMailIsCopiedFoundAndDeletedAllTogether()
        {
            string folder = EmailsFolder();
            var manager = new ProcoreManager(folder);
            var items = new[] { "memo-a.msg", "memo-b.msg" }.Select(name =>
            {
                string mail = MailFile(name);
                Assert.True(Uploader.Upload(folder, mail, name));
                File.Delete(mail);
                // As the index names a Procore item: file id, '&', file name.
                return new ValvaRo.Search.Location("Procore", folder + "\\", manager.GetFileByName(name).DocumentId + "&" + name, "\\");
            }).ToList();
            var actions = Protocols.ProtocolHandlers.ProtocolActions["Procore"];

            actions.Copy(items);
            Assert.Equal(new[] { "memo-a.msg", "memo-b.msg" }, Clipboard.GetFileDropList().Cast<string>().Select(File.ReadAllText));
            Assert.True(items.All(Protocols.ProtocolHandlers.ItemExists));
            Assert.True(actions.ItemExists(new ValvaRo.Search.PathInformation(folder + "\\", "memo-b.msg", "\\")));

            actions.Delete(items);

            Assert.Null(manager.GetFileByName("memo-a.msg"));
            Assert.Null(manager.GetFileByName("memo-b.msg"));
            Assert.DoesNotContain(items, Protocols.ProtocolHandlers.ItemExists);
        }

        [Fact]
        public void AnUploadLetsGoOfTheFile_AndARefusalThatIsNotJsonGivesFalse()
        {
            string folder = EmailsFolder();
            string mail = MailFile("memo");
            try
            {
                Assert.True(Uploader.Upload(folder, mail, "kept-1.msg"));
                File.WriteAllText(mail, "edited");
                OneStepUploads(true);
                Assert.True(Uploader.Upload(folder, mail, "kept-2.msg"));
                File.WriteAllText(mail, "edited again");

                // The service cannot store a name holding a folder and answers 500 with no body.
                Assert.False(Uploader.Upload(folder, mail, "sub/refused.msg"));
            }
            finally
            {
                OneStepUploads(false);
                File.Delete(mail);
            }
        }

        [Fact]
        public void CopyingToAFolderProcoreNoLongerHasIsReported()
        {
            Utilities.GetFolderDetails(EmailsFolder(), out string companyId, out string projectId, out string folderId);
            var gone = new ValvaRo.Search.Location("Procore", "Acme/Tower A/Old&companyId=" + companyId + "&projectId=" + projectId + "&folderId=999999\\", "\\");
            string mail = MailFile("copy");
            OneStepUploads(true);
            try
            {
                Assert.ThrowsAny<Exception>(() => Protocols.ProtocolHandlers.ProtocolActions[gone.Protocol].CopyTo(new[] { new ValvaRo.Search.Location("File", mail, Path.DirectorySeparatorChar.ToString()) }, gone));
            }
            finally
            {
                OneStepUploads(false);
                File.Delete(mail);
            }
        }

        /// <summary>Switches the upload in one request on or off, as its registry value does.</summary>
        private static void OneStepUploads(bool on)
        {
            using (var key = Registry.CurrentUser.CreateSubKey("Software\\\\ValvaRo\\\\RCS\\\\general"))
                key.SetValue("procore: use one step uploads", on ? 1 : 0, RegistryValueKind.DWord);
        }

        [Fact]
        public void BothLinkFormsMapToProjectAndFolder()
        {
            Utilities.GetFolderDetails(UserSettings.ProcoreBrowserUrl + "/562/project/documents?folder_id=7781", out string companyId, out string projectId, out string folderId);
            Assert.Equal(("", "562", "7781"), (companyId, projectId, folderId));

            Utilities.GetFolderDetails("Acme/Tower A/Emails&companyId=12&projectId=562&folderId=7781", out companyId, out projectId, out folderId);
            Assert.Equal(("12", "562", "7781"), (companyId, projectId, folderId));

            Assert.Throws<Exception>(() => Utilities.GetFolderDetails("Acme/Tower A&companyId=12&projectId=562", out companyId, out projectId, out folderId));
        }

        [Fact]
        public void WithoutASignInTheServerRefusalSurfacesFromTheScan()
        {
            string folder = EmailsFolder();
            AuthenticationInfoProvider.Instance.ForceResetAuthenticationInfo("Procore", "procore");
            try
            {
                var error = Assert.Throws<AggregateException>(() => new ProcoreManager(folder).GetAllEmails(DateTime.MinValue));
                Assert.Contains("401", Assert.IsType<HttpRequestException>(error.InnerException).Message);
            }
            finally
            {
                standIn.SignIn();
            }
        }
    }
}
