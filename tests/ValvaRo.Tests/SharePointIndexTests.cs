using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Common.Registry;
using Cyredor.Search;
using Microsoft.Win32;
using MimeKit;
using Pellenex.Diagnostics;
using ValvaRo.SharePoint.SearchUtilities;
using Xunit;
using Field = Lucene.Net.Documents.Field;
using Index = Cyredor.Search.Index;
using Location = ValvaRo.Search.Location;
using Outlook = Microsoft.Office.Interop.Outlook;
using RestUploader = ValvaRo.SharePoint.REST.Uploader;
using StartupController = Cyredor.Search.Mm.StartupController;

namespace ValvaRo.Tests
{
    [Collection("Startup chain")]
    public class SharePointIndexTests : IClassFixture<SharePointServer>, IDisposable
    {
        readonly SharePointServer server;
        readonly string root = Path.Combine(Path.GetTempPath(), "spindex-" + Guid.NewGuid().ToString("N"));
        readonly StartupController controller = new StartupController();
        readonly Index index;

        public SharePointIndexTests(SharePointServer server)
        {
            this.server = server;
            Directory.CreateDirectory(root);
            ((Outlook.NameSpaceClass)new Outlook.Application().Session).AddStore(Path.Combine(root, "mail.pst"));
            StartupController.InitialiseMapi();
            StartupController.InitialiseSession();
            index = new MailIndexTests.MailIndex(Path.Combine(root, "index"));
        }

        public void Dispose()
        {
            StartupController.TerminateSession();
            StartupController.TerminateMapi();
            controller.Dispose();
            index.Dispose();
            Directory.Delete(root, true);
        }

        /// <summary>The SharePoint scanner and builder joined as the background indexer joins them.</summary>
        sealed class SharePointIndexer : Indexer
        {
            public SharePointIndexer(Index index, string folder) : base(index, new[] { new Location("Sharepoint", folder + "*", "*") }) { }

            protected override void AttachScannerDelegates()
            {
                QueueScanner.Add(new SharePointProtocolScanner(new Dictionary<string, DateTime>(), TimeSpan.FromHours(1)));
                base.AttachScannerDelegates();
            }

            protected override void AttachBuilderDelegates()
            {
                QueueBuilder.Add("Sharepoint", new SharePointProtocolBuilder(IndexData));
                base.AttachBuilderDelegates();
            }
        }

        /// <summary>The folder the stand-in keeps the site's library in.</summary>
        string Library(string site) => Path.Combine(server.Data, "sharepoint", new Uri(site).Segments[2].TrimEnd('/'), "Shared Documents");

        /// <summary>Uploads a mail file into a folder of the library.</summary>
        void Upload(string folder, string name, Action<string> write)
        {
            string file = Path.Combine(root, name);
            write(file);
            Assert.True(RestUploader.Upload(folder, file, name, new Dictionary<string, string> { { "Subject", name } }));
        }

        static void Eml(string path, string subject, string body)
        {
            var message = new MimeMessage();
            message.From.Add(MailboxAddress.Parse("Ann Lee <ann.lee@example.com>"));
            message.To.Add(MailboxAddress.Parse("Bob Kerr <bob.kerr@example.com>"));
            message.Subject = subject;
            message.Body = new TextPart("plain") { Text = body };
            message.WriteTo(path);
        }

        static void Msg(string path, string subject, string body)
        {
            var mail = (Outlook.OutlookItem)new Outlook.Application().CreateItem(Outlook.OlItemType.olMailItem);
            mail.SenderName = "Carl Diaz";
            mail.SenderEmailAddress = "carl.diaz@example.com";
            mail.Subject = subject;
            mail.Body = body;
            mail.Sent = true;
            mail.SentOn = new DateTime(2024, 5, 1, 9, 0, 0);
            mail.SaveAs(path, Outlook.OlSaveAsType.olMSG);
        }

        List<string> Search(Location location, string field, string words)
        {
            using (var runner = new QueryRunner(index, new Cyredor.Search.Mm.QueryBuilder(new[] { location }, "", new Dictionary<string, string> { { field, words } })))
            {
                var processor = new SynchronousQueryProcessor(runner);
                processor.Execute();
                return processor.Results.Select(d => d.ItemName).OrderBy(n => n).ToList();
            }
        }

        [Fact]
        public void ALibraryFolderIsScannedBuiltIntoTheIndexAndSearched()
        {
            string site = server.CreateSite("Mail", "Subject");
            string folder = site + "/Shared Documents/Mail";
            Upload(folder, "quay.eml", f => Eml(f, "Quay wall", "The quay wall survey is done."));
            Directory.CreateDirectory(Path.Combine(Library(site), "Mail", "2024"));
            Upload(folder + "/2024", "crane.msg", f => Msg(f, "Crane", "The crane survey is late."));
            Upload(folder, "notes.txt", f => File.WriteAllText(f, "survey notes"));

            var reports = new List<string>();
            using (var indexer = new SharePointIndexer(index, folder))
            {
                indexer.Announce += (s, e) => { if (e.Message.ReportLevel >= ReportLevelType.Warning) reports.Add(e.Message.Message + " " + e.Message.Data); };
                indexer.Execute();
                Assert.False(indexer.Failed, string.Join("\n", reports));
            }
            index.RefreshSearcher();

            string library = new Uri(site).AbsolutePath + "/Shared Documents/Mail";
            var location = new Location("Sharepoint", folder + "*", "*");
            Assert.Equal(new[] { library + "/2024/crane.msg", library + "/quay.eml" }, Search(location, "Body", "survey"));
            Assert.Equal(new[] { library + "/2024/crane.msg" }, Search(location, "From", "carl"));
        }

        [Fact]
        public void TheTimerRescanReportsOnlyTheMailChangedSinceTheLastScan()
        {
            string site = server.CreateSite("Mail");
            string folder = site + "/Shared Documents/Mail";
            Upload(folder, "old.eml", f => Eml(f, "Old", "old"));
            // As the background indexer hands the scanner the statistics of its SharePoint locations.
            SharePointLocationManager.Instance.AddLocationStatsToDictionary(new SharePointLocationStatistics { Location = folder + "*" });

            var scanned = new BlockingCollection<string>();
            using (var scanner = new SharePointProtocolScanner(new Dictionary<string, DateTime>(), TimeSpan.FromSeconds(1)))
            {
                scanner.ItemScan += (s, e) => scanned.Add(Path.GetFileName(e.Item.ItemName));
                scanner.ScanFolder(new Location("Sharepoint", folder + "*", "*"));
                // A folder scan that fails stops no later rescan.
                scanner.ScanFolder(new Location("Sharepoint", site + "/Shared Documents/Missing*", "*"));
                Assert.Equal(new[] { "old.eml" }, scanned.ToArray());
                Assert.True(scanned.TryTake(out _));

                Upload(folder, "new.eml", f => Eml(f, "New", "new"));
                Assert.True(scanned.TryTake(out string rescanned, TimeSpan.FromSeconds(30)));
                Assert.Equal("new.eml", rescanned);
                Assert.False(scanned.TryTake(out _, TimeSpan.FromSeconds(3)));
            }
        }

        [Fact]
        public void ListItemsOfALargeLibraryAreReadPageByPage_KeepingTheMailOfTheFolderOnly()
        {
            string site = server.CreateSite("Mail");
            string mail = Path.Combine(Library(site), "Mail");
            for (int i = 0; i < 100; i++)
                File.WriteAllText(Path.Combine(mail, "m" + i + ".msg"), "x");
            Directory.CreateDirectory(Path.Combine(mail, "2024"));
            File.WriteAllText(Path.Combine(mail, "2024", "deep.eml"), "xy");
            File.WriteAllText(Path.Combine(mail, "notes.txt"), "x");
            Directory.CreateDirectory(Path.Combine(Library(site), "Mail2"));
            File.WriteAllText(Path.Combine(Library(site), "Mail2", "other.msg"), "x");

            const string Mirror = @"Software\brineLix\ValvaRo\EmailSettingsCfg Mirror";
            RegistryData.CreateUserWriter(Mirror).Write("SharePointScannerItemsChunk", 100);
            IList<Pellenex.ValvaRo.SharePoint.Base.SharepointListItem> items;
            try
            {
                var credentials = new SharePointUserCredentials { AuthTokenAsString = string.Empty };
                items = new SharePointManager().GetSharePointListItems(site, new Uri(site).AbsolutePath + "/Shared Documents/Mail", string.Empty, credentials);
            }
            finally
            {
                using (var key = Registry.CurrentUser.CreateSubKey(Mirror))
                    key.DeleteValue("SharePointScannerItemsChunk", false);
            }

            Assert.Equal(101, items.Count);
            Assert.Equal(101, items.Select(i => i.RelativeUri).Distinct().Count());
            var deep = items.Single(i => i.MessageSubject == "deep.eml");
            Assert.Equal(new Uri(site).AbsolutePath + "/Shared Documents/Mail/2024/deep.eml", deep.RelativeUri);
            Assert.Equal(2, deep.Length);
        }

        [Fact]
        public void AnOnlineFolderIsSynchronisedWithTheStoredSignIn()
        {
            // A folder whose address names sharepoint.com is an online one.
            string site = server.CreateSite("Mail.sharepoint.com");
            string folder = site + "/Shared Documents/Mail.sharepoint.com";
            File.WriteAllText(Path.Combine(Library(site), "Mail.sharepoint.com", "quay.eml"), "quay");
            string target = Path.Combine(root, "synced");
            Directory.CreateDirectory(target);

            using (new AuthStoreFolder())
            {
                AuthStoreFolder.SignIn(new Uri(site).Host, "sharepoint", SharePointTests.SignIn(site));
                Assert.True(new SharePointManager().SynchronizeFolder(folder, new Uri(site).AbsolutePath + "/Shared Documents/Mail.sharepoint.com", target));
            }
            Assert.Equal("quay", File.ReadAllText(Path.Combine(target, "quay.eml")));
        }

        [Fact]
        public void AFolderTheSiteLacksIsReportedAndNotEndedAsScanned()
        {
            string site = server.CreateSite("Mail");
            var errors = new List<Exception>();
            var ended = new List<string>();
            using (var scanner = new SharePointProtocolScanner(new Dictionary<string, DateTime>(), TimeSpan.FromHours(1)))
            {
                scanner.Error += (s, e) => errors.Add(e.Exception);
                scanner.EndScanningFolder += (s, e) => ended.Add(e.ToString());
                scanner.ScanFolder(new Location("Sharepoint", site + "/Shared Documents/Missing*", "*"));
            }

            Assert.Equal("Credential returned null", Assert.Single(errors).Message);
            Assert.Empty(ended);
        }

        [Fact]
        public void IndexedItemsMapToTheAddressesOfTheirFiles()
        {
            // Online: the web path is not repeated, an escaped name is decoded.
            Assert.Equal("https://contoso.sharepoint.com/sites/team/_api/Web/GetFileByServerRelativePath(decodedurl='/sites/team/Shared Documents/Mail/Re offer.msg')",
                new SharePointUrlBuilder("https://contoso.sharepoint.com/sites/team").GetFileDetailsUrl("/sites/team", "/sites/team/Shared Documents/Mail", "Re%20offer.msg"));
            // On premises: the web path is put before a library-relative folder, a '+' stays and a quote is doubled.
            Assert.Equal("http://intranet/sites/team/_api/Web/GetFileByServerRelativeUrl('/sites/team/Shared Documents/Mail/O''Neil+Co.msg')",
                new SharePointUrlBuilder("http://intranet/sites/team").GetFileDetailsUrl("/sites/team", "Shared Documents/Mail", "O'Neil+Co.msg", true));

            // An item name that holds the web path is downloaded as it is; one relative to the web gets the web path.
            Assert.Equal(string.Empty, ScannerSitePath.GetDownloadSiteRelativePath("https://contoso.sharepoint.com/sites/team", "https://contoso.sharepoint.com", "/sites/team/Shared Documents/a.msg"));
            Assert.Equal("/sites/team", ScannerSitePath.GetDownloadSiteRelativePath("https://contoso.sharepoint.com/sites/team", "https://contoso.sharepoint.com", "Shared Documents/a.msg"));
            Assert.Equal("https://contoso.sharepoint.com/sites/team/_api/Web/GetFileByServerRelativePath(decodedurl='/sites/team/Shared Documents/a.msg')/$value",
                new SharePointUrlBuilder("https://contoso.sharepoint.com/sites/team").GetListItemDownloadUrl("/sites/team", "Shared Documents/a.msg"));

            Assert.Equal("/sites/team/Shared Documents/Mail", ScannerSitePath.ComposeLargeListFolderPath("/sites/team", "/sites/team/Shared%20Documents/Mail"));
            Assert.Equal("/sites/team/Shared Documents", ScannerSitePath.ComposeLargeListFolderPath("/sites/team", "Shared Documents"));
        }
    }
}
