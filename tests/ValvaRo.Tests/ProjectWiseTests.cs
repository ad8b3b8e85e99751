using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.Registry;
using Cyredor.Search;
using Microsoft.Win32;
using MimeKit;
using Pellenex.Diagnostics;
using Pellenex.ValvaRo.ProjectWise;
using ValvaRo.ProjectWise.SearchUtilities;
using ValvaRo.Search.Utilities;
using Xunit;
using Index = Cyredor.Search.Index;
using Location = ValvaRo.Search.Location;
using Outlook = Microsoft.Office.Interop.Outlook;
using StartupController = Cyredor.Search.Mm.StartupController;

namespace ValvaRo.Tests
{
    /// <summary>
    /// ProjectWise folders listed, filed to, fetched from and indexed through the stand-in client, whose
    /// datasource "srv:mail" is a temp folder signed into with this machine's user.
    /// </summary>
    [Collection("Startup chain")]
    public class ProjectWiseTests : IDisposable
    {
        const string Folder = @"\\srv:mail\Documents\Jobs\Emails";
        readonly string root = Path.Combine(Path.GetTempPath(), "pw-" + Guid.NewGuid().ToString("N"));
        string Datasource => Path.Combine(root, "srv", "mail");
        string Emails => Path.Combine(Datasource, "Jobs", "Emails");

        public ProjectWiseTests()
        {
            Environment.SetEnvironmentVariable("PwDataFolder", root);
            Directory.CreateDirectory(Emails);
            File.WriteAllText(Path.Combine(Datasource, ".users"), Environment.UserName + "\n");
            File.WriteAllText(Path.Combine(Datasource, ".applications"), "1 Outlook .msg\n2 Mail .eml\n3 Default *\n");
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("PwDataFolder", null);
            Directory.Delete(root, true);
        }

        string Write(string folder, string name, string text)
        {
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void AFolderListsItsMailWithSizesTimesAndIds()
        {
            Write(Emails, "b.eml", "12345");
            Write(Emails, "a.msg", "123");
            Write(Emails, "notes.txt", "x");
            Write(Path.Combine(Emails, "2024"), "deep.msg", "x");
            File.SetLastWriteTimeUtc(Path.Combine(Emails, "a.msg"), new DateTime(2024, 5, 1, 9, 30, 0, DateTimeKind.Utc));

            IList<ProjectWiseItem> items;
            using (var adapter = new ProjectWiseAdapter())
                items = adapter.GetAllEmails(Folder);

            Assert.Equal(new[] { "a.msg", "b.eml" }, items.Select(i => i.ProjectWiseItemName));
            Assert.Equal(new[] { Folder + @"\a.msg", Folder + @"\b.eml" }, items.Select(i => i.ProjectWiseItemFullPath));
            Assert.Equal(new[] { 3, 5 }, items.Select(i => i.ItemSize));
            Assert.Equal(new DateTime(2024, 5, 1, 9, 30, 0, DateTimeKind.Utc), items[0].LastModifiedTime);
            Assert.Equal(DateTimeKind.Utc, items[0].LastModifiedTime.Kind);
            Assert.Single(items.Select(i => i.ProjectWiseFolderId).Distinct());
            Assert.Equal(2, items.Select(i => i.ProjectWiseId).Distinct().Count(id => id > 0));
        }

        [Fact]
        public void AnUploadedMailIsDownloadedBackByNameAndByIds()
        {
            string source = Write(root, "offer.msg", "offer body");
            ProjectWiseItem uploaded;
            using (var uploader = new Uploader())
            {
                uploaded = uploader.UploadDocument(source, "offer.msg", "Pw:" + Folder);
                Assert.True(uploader.DoesDocumentExists("Pw:" + Folder + @"\offer.msg"));
            }

            using (var adapter = new ProjectWiseAdapter())
            {
                string byName = adapter.DownloadDocument("Pw:" + Folder, "offer.msg");
                Assert.Equal("offer body", File.ReadAllText(byName));
                File.Delete(byName);
                string byIds = adapter.DownloadDocument(Folder, uploaded.ProjectWiseFolderId, uploaded.ProjectWiseId);
                Assert.Equal("offer body", File.ReadAllText(byIds));
                File.Delete(byIds);
            }
        }

        static void Setting(string name, object value)
        {
            using (var mirror = Registry.CurrentUser.CreateSubKey(MirroredSettings.MirrorPath))
                if (value == null)
                    mirror.DeleteValue(name, false);
                else
                    mirror.SetValue(name, value);
        }

        [Fact]
        public void WithoutScanAllOnlyDocumentsOfTheMsgApplicationAreListed()
        {
            Write(Emails, "a.msg", "x");
            Write(Emails, "b.eml", "x");
            Setting("EnableScanAllProjectwiseFiles", "false");
            try
            {
                using (var adapter = new ProjectWiseAdapter())
                    Assert.Equal(new[] { "a.msg" }, adapter.GetAllEmails(Folder).Select(i => i.ProjectWiseItemName));
            }
            finally
            {
                Setting("EnableScanAllProjectwiseFiles", null);
            }
        }

        [Fact]
        public void FilingToAMissingFolderReportsTheNotFoundErrorTheFilerLooksFor()
        {
            string source = Write(root, "offer.msg", "x");
            using (var uploader = new Uploader())
            {
                var error = Assert.Throws<ArgumentNullException>(() => uploader.UploadDocument(source, "offer.msg", @"Pw:\\srv:mail\Documents\Jobs\Missing"));
                Assert.Contains("Not found", error.Message);
                Assert.Contains("Error code:50000", error.Message);
            }
        }

        [Fact]
        public void AUserTheDatasourceDoesNotKnowIsRefusedWhenNoOtherSignInIsAllowed()
        {
            Directory.CreateDirectory(Path.Combine(root, "srv", "closed"));
            File.WriteAllText(Path.Combine(root, "srv", "closed", ".users"), "someone-else\n");
            Setting("AllowBentleyIMSAuthentication", "false");
            try
            {
                using (var uploader = new Uploader())
                {
                    var error = Assert.Throws<InvalidOperationException>(() => uploader.LoginToProjectWise(@"Pw:\\srv:closed\Documents\Jobs\a.msg"));
                    Assert.Contains("Invalid user name or password", error.Message);
                }
            }
            finally
            {
                Setting("AllowBentleyIMSAuthentication", null);
            }
        }

        [Fact]
        public void AFiledMailIsDeletedByThePathItIsIndexedUnder()
        {
            string source = Write(root, "offer.msg", "x");
            using (var uploader = new Uploader())
                uploader.UploadDocument(source, "offer.msg", "Pw:" + Folder);

            // As the protocol actions address it: protocol, separator, normalised path.
            string item = new Location("Pw", Folder + @"\offer.msg", @"\").NormalisedPath;
            ProjectWiseManager.DeleteItem(@"Pw:\" + item, "Pw:" + Folder);
            using (var uploader = new Uploader())
                Assert.False(uploader.DoesDocumentExists("Pw:" + Folder + @"\offer.msg"));
            var error = Assert.Throws<ArgumentNullException>(() => ProjectWiseManager.DeleteItem(@"Pw:\" + item, "Pw:" + Folder));
            Assert.Contains("Document Id cannot be found", error.Message);
        }

        [Fact]
        public void DeletingAMailLeavesTheDocumentWhoseNameItsNameBeginsWith()
        {
            Write(Emails, "Minutes", "notes");
            Write(Emails, "Minutes.msg", "mail");

            string item = new Location("Pw", Folder + @"\Minutes.msg", @"\").NormalisedPath;
            ProjectWiseManager.DeleteItem(@"Pw:\" + item, "Pw:" + Folder);

            Assert.True(File.Exists(Path.Combine(Emails, "Minutes")));
            Assert.False(File.Exists(Path.Combine(Emails, "Minutes.msg")));
        }

        [Fact]
        public void ADeleteSignsInToTheDatasourceOfItsFolder()
        {
            Directory.CreateDirectory(Path.Combine(root, "srv", "locked", "Jobs"));
            File.WriteAllText(Path.Combine(root, "srv", "locked", ".users"), "someone-else\n");
            Setting("EnableProjectWiseCredentialsPrompt", "true");
            try
            {
                using (var uploader = new Uploader())
                    Assert.Throws<InvalidOperationException>(() => uploader.LoginToProjectWise(@"Pw:\\srv:locked\Documents\Jobs\a.msg"));

                // The attempts refused for the datasource count for the delete too.
                var error = Assert.ThrowsAny<Exception>(() => ProjectWiseManager.DeleteItem(@"Pw:\srv:locked\Documents\Jobs\a.msg", @"Pw:\\srv:locked\Documents\Jobs"));
                Assert.Contains("Login attempts", error.Message);
            }
            finally
            {
                Setting("EnableProjectWiseCredentialsPrompt", null);
            }
        }

        [Fact]
        public void ALinkToAFiledMailIsRescannedWithItsFolderAndDocumentIds()
        {
            // The link the filer sends for indexing: folder, name, then the folder id and the document id.
            var link = new Location("Pw", Folder + @"\offer.msg?projectId=12&projectWiseDocumentId=34", @"\");
            var scanned = new List<ScannedLocation>();
            using (var scanner = new ProjectWiseProtocolScanner())
            {
                scanner.ItemScan += (s, e) => scanned.Add(e.Item);
                scanner.RescanPath(link);
            }

            var item = Assert.Single(scanned);
            Assert.Equal(34, item.DocumentId);
            Assert.Equal(12, item.ParentFolderId);
            Assert.Equal("offer.msg", item.ItemName);
        }

        /// <summary>The ProjectWise scanner and builder joined as the background indexer joins them.</summary>
        sealed class ProjectWiseIndexer : Indexer
        {
            readonly bool legacy;

            public ProjectWiseIndexer(Index index, bool legacy) : base(index, new[] { new Location("Pw", Folder + @"\", @"\") }) { this.legacy = legacy; }

            protected override void AttachScannerDelegates()
            {
                QueueScanner.Add(legacy ? (AbstractScanner)new ProjectWiseProtocolScanner() : new ProjectWiseProtocolScannerEx());
                base.AttachScannerDelegates();
            }

            protected override void AttachBuilderDelegates()
            {
                QueueBuilder.Add("Pw", legacy ? (IBuilder)new ProjectWiseProtocolBuilder(IndexData) : new ProjectWiseProtocolBuilderEx(IndexData));
                base.AttachBuilderDelegates();
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AFolderIsScannedBuiltIntoTheIndexAndSearched(bool legacy)
        {
            var message = new MimeMessage();
            message.From.Add(MailboxAddress.Parse("Ann Lee <ann.lee@example.com>"));
            message.To.Add(MailboxAddress.Parse("Bob Kerr <bob.kerr@example.com>"));
            message.Subject = "Quay wall";
            message.Body = new TextPart("plain") { Text = "The quay wall survey is done." };
            message.WriteTo(Path.Combine(Emails, "quay.eml"));
            var mail = (Outlook.OutlookItem)new Outlook.Application().CreateItem(Outlook.OlItemType.olMailItem);
            mail.SenderName = "Carl Diaz";
            mail.SenderEmailAddress = "carl.diaz@example.com";
            mail.Subject = "Crane";
            mail.Body = "The crane survey is late.";
            mail.Sent = true;
            mail.SaveAs(Path.Combine(Emails, "crane.msg"), Outlook.OlSaveAsType.olMSG);
            Write(Emails, "notes.txt", "survey notes");

            string work = Path.Combine(root, "work");
            Directory.CreateDirectory(work);
            ((Outlook.NameSpaceClass)new Outlook.Application().Session).AddStore(Path.Combine(work, "mail.pst"));
            var controller = new StartupController();
            StartupController.InitialiseMapi();
            StartupController.InitialiseSession();
            var index = CustomIndex.Create(new CustomIndexLocation(Path.Combine(work, "index")));
            try
            {
                var reports = new List<string>();
                using (var indexer = new ProjectWiseIndexer(index, legacy))
                {
                    indexer.Announce += (s, e) => { if (e.Message.ReportLevel >= ReportLevelType.Warning) reports.Add(e.Message.Message + " " + e.Message.Data); };
                    indexer.Execute();
                    Assert.False(indexer.Failed, string.Join("\n", reports));
                }
                index.RefreshSearcher();

                var location = new Location("Pw", Folder + @"\", @"\");
                Assert.Equal(new[] { "crane.msg", "quay.eml" }, Search(index, location, "Body", "survey"));
                Assert.Equal(new[] { "crane.msg" }, Search(index, location, "From", "carl"));
            }
            finally
            {
                StartupController.TerminateSession();
                StartupController.TerminateMapi();
                controller.Dispose();
                index.Dispose();
            }
            // The builder leaves no fetched copy behind.
            Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), "crane.msg")));
        }

        static List<string> Search(Index index, Location location, string field, string words)
        {
            using (var runner = new QueryRunner(index, new Cyredor.Search.Mm.QueryBuilder(new[] { location }, "", new Dictionary<string, string> { { field, words } })))
            {
                var processor = new SynchronousQueryProcessor(runner);
                processor.Execute();
                return processor.Results.Select(d => d.ItemName).OrderBy(n => n).ToList();
            }
        }
    }

    /// <summary>Discovery of named ProjectWise folders, which reads the locations already known from the stores database.</summary>
    [Collection("StoresDb")]
    public class ProjectWiseDiscoveryTests : IDisposable
    {
        readonly string root = Path.Combine(Path.GetTempPath(), "pwd-" + Guid.NewGuid().ToString("N"));
        string Datasource => Path.Combine(root, "srv", "mail");

        public ProjectWiseDiscoveryTests(StoresDatabase stores)
        {
            Environment.SetEnvironmentVariable("PwDataFolder", root);
            Directory.CreateDirectory(Datasource);
            File.WriteAllText(Path.Combine(Datasource, ".users"), Environment.UserName + "\n");
            using (var mirror = Registry.CurrentUser.CreateSubKey(MirroredSettings.MirrorPath))
                mirror.SetValue("ProjectWiseDataSource", " srv:mail, ,srv:mail ");
        }

        public void Dispose()
        {
            using (var mirror = Registry.CurrentUser.CreateSubKey(MirroredSettings.MirrorPath))
                mirror.DeleteValue("ProjectWiseDataSource", false);
            using (var discovery = Registry.CurrentUser.CreateSubKey(@"Software\ValvaRo\PWDiscovery"))
                discovery.DeleteValue(@"Pw:\\srv:mail", false);
            Environment.SetEnvironmentVariable("PwDataFolder", null);
            File.SetAttributes(Path.Combine(Datasource, "Bids", "Emails"), FileAttributes.Directory);
            Directory.Delete(root, true);
        }

        [Fact]
        public void FoldersOfTheNameAreFoundWithTheirPathsAndThoseWithoutWriteAccessAreReadOnly()
        {
            Directory.CreateDirectory(Path.Combine(Datasource, "Jobs", "Emails"));
            Directory.CreateDirectory(Path.Combine(Datasource, "Jobs", "Drawings"));
            Directory.CreateDirectory(Path.Combine(Datasource, "Bids", "Emails"));
            File.SetAttributes(Path.Combine(Datasource, "Bids", "Emails"), FileAttributes.Directory | FileAttributes.ReadOnly);

            IList<ProjectWiseItem> folders;
            using (var adapter = new ProjectWiseAdapter())
                folders = adapter.GetNamedFolders("Emails");

            Assert.Equal(new[] { @"pw:\\srv:mail\Documents\Bids\Emails", @"pw:\\srv:mail\Documents\Jobs\Emails" },
                folders.Select(f => f.ProjectWiseItemFullPath).OrderBy(p => p));
            Assert.Equal(new bool?[] { true, false }, folders.OrderBy(f => f.ProjectWiseItemFullPath).Select(f => f.ReadOnly));
        }

        [Fact]
        public void ALaterDiscoveryChecksTheWriteAccessOfFoldersNotYetInTheStores()
        {
            Directory.CreateDirectory(Path.Combine(Datasource, "Jobs", "Emails"));
            Directory.CreateDirectory(Path.Combine(Datasource, "Bids", "Emails"));
            File.SetAttributes(Path.Combine(Datasource, "Bids", "Emails"), FileAttributes.Directory | FileAttributes.ReadOnly);
            using (var adapter = new ProjectWiseAdapter())
                adapter.GetNamedFolders("Emails");

            // The data source is now marked discovered, but neither folder is a stored location.
            IList<ProjectWiseItem> folders;
            using (var adapter = new ProjectWiseAdapter())
                folders = adapter.GetNamedFolders("Emails");

            Assert.Equal(new bool?[] { true, false }, folders.OrderBy(f => f.ProjectWiseItemFullPath).Select(f => f.ReadOnly));
        }
    }
}
