using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.Registry;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ValvaRo.Authentication;
using ValvaRo.CentralMetadataStore.Models;
using ValvaRo.CentralMetadataStore.SearchUtilities;
using ValvaRo.Search.Utilities;
using Utils = ValvaRo.CentralMetadataStore.SearchUtilities.Utils;
using Xunit;

namespace ValvaRo.Tests
{
    /// <summary>
    /// The central metadata store's session search and the central index upload against the stand-in server's /cms
    /// service, with the graph token already in the token store and the validation address pointed at the server.
    /// </summary>
    public class CentralMetadataStoreTests : IClassFixture<SharePointServer>, IClassFixture<AuthStoreFolder>, IDisposable
    {
        private const string Tenant = "https://cms.example/sites/mail";
        private readonly string data;

        public CentralMetadataStoreTests(SharePointServer server, AuthStoreFolder authStore)
        {
            data = Path.Combine(server.Data, "cms");
            using (var mirror = Registry.CurrentUser.CreateSubKey(MirroredSettings.MirrorPath))
            {
                mirror.SetValue("CentralMetadataStoreTenantSite", Tenant);
                mirror.SetValue("CentralMetadataStoreValidationUrl", server.Root.Replace("/sharepoint", "/cms") + "/validateuser");
            }

            AuthStoreFolder.SignIn("cms.example", "graph", "graph-token");
        }

        public void Dispose()
        {
            using (var mirror = Registry.CurrentUser.OpenSubKey(MirroredSettings.MirrorPath, true))
            {
                mirror?.DeleteValue("CentralMetadataStoreTenantSite", false);
                mirror?.DeleteValue("CentralMetadataStoreValidationUrl", false);
            }
        }

        private void Authorise(bool authorised)
        {
            File.WriteAllText(Path.Combine(data, ".users"), authorised ? "graph-token\n" : string.Empty);
        }

        private static IndexDocument Mail(string id, string folder, DateTime lastWriteTime)
        {
            return new IndexDocument { Id = id, Subject = "Subject " + id, Protocol = "File", Location = @"C:\Mail\" + id + ".msg", LocationFolderName = folder, LastWriteTime = lastWriteTime };
        }

        [Fact]
        public void SessionQueryPagesThroughChangedDocumentsOfTheLocationsOldestFirst()
        {
            Authorise(true);
            var manager = new DocumentsManager();
            manager.SessionInitialize(out string session);
            var since = new DateTime(2026, 3, 1, 0, 0, 0, DateTimeKind.Utc);
            manager.AddOrUpdate(session, new List<IndexDocument>
            {
                Mail("late", @"File:C:\Mail", since.AddDays(2)),
                Mail("early", @"File:C:\Mail", since.AddDays(1)),
                Mail("before", @"File:C:\Mail", since.AddDays(-1)),
                Mail("elsewhere", @"File:C:\Other", since.AddDays(1)),
            });

            manager.Query(session, since, new[] { @"File:C:\Mail" }, out int count, out string handle);
            manager.Results(session, handle, 0, 1, out IEnumerable<IndexDocument> first);
            manager.Results(session, handle, 1, 1, out IEnumerable<IndexDocument> second);
            manager.SessionTerminate(session);

            Assert.Equal(2, count);
            Assert.Equal(new[] { "early", "late" }, first.Concat(second).Select(d => d.Id));
            Assert.Equal("Subject late", second.Single().Subject);
        }

        [Fact]
        public void CentralIndexUploadStoresTheDocuments()
        {
            Authorise(true);
            new CentralIndexDocumentsManager(Tenant).AddOrUpdate(new List<IndexDocument> { Mail("uploaded", @"File:C:\Mail", DateTime.UtcNow) });

            var stored = Directory.GetFiles(Path.Combine(data, "ci")).Select(f => JObject.Parse(File.ReadAllText(f))).ToList();
            Assert.Equal(@"C:\Mail\uploaded.msg", (string)stored.Single(d => (string)d["Id"] == "uploaded")["Location"]);
        }

        [Fact]
        public void UserTheValidationServiceRejectsIsRefused()
        {
            Authorise(false);
            Assert.Throws<UnauthorizedAccessException>(() => new DocumentsManager());
        }

        [Fact]
        public void StoreDocumentBecomesIndexItemAndBackWithItsFolderName()
        {
            string folder = Path.Combine(Path.GetTempPath(), "cmsindex-" + Guid.NewGuid().ToString("N"));
            using (var index = CustomIndex.Create(new CustomIndexLocation(folder)))
            {
                var document = Mail("a", null, new DateTime(2026, 3, 1, 12, 0, 0, DateTimeKind.Utc));
                document.Protocol = "Outlook";
                document.Location = @"\Mailbox\Inbox\\a";
                document.SentDate = document.LastWriteTime;
                document.EmbeddedAttachments = 2;
                // The store sends every text field; an absent one is empty text.
                foreach (var property in typeof(IndexDocument).GetProperties().Where(p => p.PropertyType == typeof(string) && p.GetValue(document) == null))
                    property.SetValue(document, string.Empty);

                var item = Utils.GetIndexDocument(Utils.GetMetadata(index, document));

                Assert.Equal(@"Outlook:\Mailbox\Inbox", item.LocationFolderName);
                Assert.Equal("Subject a", item.Subject);
                Assert.Equal(2, item.EmbeddedAttachments);
                Assert.Equal(document.LastWriteTime, item.LastWriteTime.ToUniversalTime());
            }

            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        [Fact]
        public void BlankQueryTimesAreSentAsOpenBounds()
        {
            var request = new DocumentsQueryRequest();
            request.Fields.StartLastWriteTime = string.Empty;

            var sent = JObject.Parse(JsonConvert.SerializeObject(request));
            Assert.Equal("DocumentsQueryRequest", (string)sent["Type"]);
            Assert.Equal("minimum", (string)sent["Fields"]["StartLastWriteTime"]);
            Assert.Equal("maximum", (string)sent["Fields"]["EndLastWriteTime"]);
        }
    }
}
