using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Common.Registry;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using ValvaRo.Authentication;
using ValvaRo.Quatator;
using Xunit;

namespace ValvaRo.Tests
{
    public class QuatatorTests : IClassFixture<SharePointServer>, IClassFixture<AuthStoreFolder>, IDisposable
    {
        private readonly string api;

        public QuatatorTests(SharePointServer server, AuthStoreFolder store)
        {
            api = server.Root.Replace("/sharepoint", "/quatator");
            RegistryData.CreateUserWriter(MirroredSettings.MirrorPath).Write("QuatatorAPIUrl", api);
            SignIn();
        }

        public void Dispose()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(MirroredSettings.MirrorPath))
            {
                key.DeleteValue("QuatatorAPIUrl", false);
                key.DeleteValue("UseQuatatorDefaultNamingPattern", false);
            }
        }

        /// <summary>Signs in at the cabinet and leaves the token in the product's store, as a finished sign-in does.</summary>
        private void SignIn()
        {
            string token;
            using (var client = new WebClient())
                token = (string)JObject.Parse(client.UploadString(api + "/token", "username=ann&password=secret"))["access_token"];
            AuthStoreFolder.SignIn("Quatator", "quatator", token);
        }

        private JToken Call(string method, string call, string form)
        {
            UserProfile.AuthenticateFromStore(out string token);
            using (var client = new WebClient())
            {
                client.Headers["Authorization"] = "Bearer " + token;
                client.Headers["Content-Type"] = "application/x-www-form-urlencoded";
                string url = api + "/cabinet.public/instances/1/" + call;
                return JToken.Parse(method == "GET" ? client.DownloadString(url) : client.UploadString(url, method, form));
            }
        }

        /// <summary>A new project folder with the filing intent named as the settings ask; returns its path.</summary>
        private string NewFolder(string name = "Email", string intent = "Email")
        {
            string path = @"Projects\P" + Guid.NewGuid().ToString("N").Substring(0, 6) + @"\" + name;
            Call("POST", "folders", "Path=" + Uri.EscapeDataString(path) + "&Intent=" + intent);
            return path;
        }

        private static Dictionary<string, string> Fields(string from, string fromSmtp) => new Dictionary<string, string>
        {
            { "EmFromSMTPAddress", fromSmtp }, { "EmFrom", from }, { "EmToSMTPAddress", "bob@example.test  carl@example.test" },
            { "EmCCSMTPAddress", "" }, { "EmBCCSMTPAddress", "" }, { "EmDateSent", "not a date" },
            { "EmCanonicalSubject", "Offer" }, { "EmImportance", "Normal" }, { "EmAttachmentNames", "\"a.pdf\"\"b.pdf\"" },
        };

        private static string MailFile(string text)
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".msg");
            File.WriteAllText(file, text);
            return file;
        }

        [Fact]
        public void MailIsFiledListedAndDownloadedBack()
        {
            string folder = "Quatator:" + NewFolder();
            string mail = MailFile("offer body");
            try
            {
                Assert.True(Uploader.Upload(folder, mail, "Offer.msg"));
            }
            finally
            {
                File.Delete(mail);
            }

            var manager = new QuatatorManager(folder);
            var item = Assert.Single(manager.GetAllEmails(DateTime.MinValue));
            Assert.Equal("Offer.msg", item.QuatatorItemName);
            Assert.Equal(10, item.ItemSize);
            Assert.Empty(manager.GetAllEmails(DateTime.UtcNow.AddMinutes(1)));

            string copy = manager.GetEmail(folder, item.DocumentId + "&Offer.msg", item.DocumentId);
            Assert.Equal("Offer.msg", Path.GetFileName(copy));
            Assert.Equal("offer body", File.ReadAllText(copy));
            File.Delete(copy);
        }

        [Fact]
        public void EmailFoldersAreDiscoveredByTheirName()
        {
            string email = NewFolder();
            NewFolder("Drawings");

            var location = Assert.Single(Utilities.GetEmailFolders().Result.Where(l => l.Description == email));
            Assert.Equal("Quatator:" + email, location.FolderPath);
            Assert.DoesNotContain(Utilities.GetEmailFolders().Result, l => l.Name == "Drawings");
        }

        [Fact]
        public void AutoDiscoveredEmailFolderIdIsAGuidEndingInTheFolderIdInHex()
        {
            string email = NewFolder();
            var folder = Utilities.GetEmailFolders().Result.Single(l => l.Description == email);

            var location = new ValvaRo.AutoDiscoveryLocations.QuatatorAutoDiscovery().GetCollections().Single().Locations.Single(l => l.Description == email);
            Assert.Equal(new Guid("006c2971-5fff-10eb-b000-" + long.Parse(folder.FolderId).ToString("x12")), Guid.Parse(location.ID));
        }

        [Fact]
        public void KeywordsTakeTheSmtpSenderOrElseTheDisplayNameCutToFiftyCharacters()
        {
            string folder = NewFolder();
            string mail = MailFile("x");
            string longName = new string('n', 70);
            try
            {
                Assert.True(Uploader.Upload(folder, mail, "A.msg", Fields(longName, "ann@example.test")));
                Assert.True(Uploader.Upload(folder, mail, "B.msg", Fields(longName, "")));
            }
            finally
            {
                File.Delete(mail);
            }

            var documents = new QuatatorManager(folder).GetAllEmails(DateTime.MinValue).OrderBy(i => i.QuatatorItemName)
                .Select(i => (JObject)Call("GET", "documents/" + i.DocumentId, null)["Keywords"]).ToList();
            Assert.Equal(new[] { "ann@example.test" }, documents[0]["1"].ToObject<string[]>());
            Assert.Equal(new[] { longName.Substring(0, 50) }, documents[1]["1"].ToObject<string[]>());
            Assert.Equal(new[] { "bob@example.test", "carl@example.test" }, documents[0]["2"].ToObject<string[]>());
            Assert.Equal(new[] { "a.pdf", "b.pdf" }, documents[0]["8"].ToObject<string[]>());
            Assert.Null(documents[0]["3"]);
            Assert.Null(documents[0]["5"]);
        }

        [Fact]
        public void DefaultNamingPatternKeepsTheCabinetsNameButRecordsTheSourceName()
        {
            RegistryData.CreateUserWriter(MirroredSettings.MirrorPath).Write("UseQuatatorDefaultNamingPattern", 1);
            string folder = NewFolder();
            string mail = MailFile("x");
            try
            {
                Assert.True(Uploader.Upload(folder, mail, "Offer.msg"));
            }
            finally
            {
                File.Delete(mail);
            }

            var item = Assert.Single(new QuatatorManager(folder).GetAllEmails(DateTime.MinValue));
            Assert.StartsWith("Email-", item.QuatatorItemName);
            Assert.Equal("Offer.msg", (string)Call("GET", "documents/" + item.DocumentId, null)["SourceFilename"]);
        }

        [Fact]
        public void FolderWithoutTheEmailIntentRefusesFilingAndNothingIsCreated()
        {
            string folder = NewFolder(intent: "Drawing");
            string mail = MailFile("x");
            try
            {
                var error = Assert.Throws<Exception>(() => Uploader.Upload(folder, mail, "Offer.msg"));
                Assert.Equal("Could not retrieve intentid and templateId of the folder", error.Message);
            }
            finally
            {
                File.Delete(mail);
            }

            Assert.Empty(new QuatatorManager(folder).GetAllEmails(DateTime.MinValue));
        }

        [Fact]
        public void RejectedTokenResetsTheStoredSignIn()
        {
            AuthStoreFolder.SignIn("Quatator", "quatator", "forged");

            Assert.ThrowsAny<Exception>(() => Utilities.GetEmailFolders().Result);
            Assert.False(UserProfile.AuthenticateFromStore(out string token));
        }

        [Fact]
        public void SelectedDocumentsAreCopiedFoundAndDeletedAllTogether()
        {
            string folder = NewFolder();
            foreach (string name in new[] { "memo-a.msg", "memo-b.msg" })
            {
                string mail = MailFile(name);
                Assert.True(Uploader.Upload(folder, mail, name));
                File.Delete(mail);
            }
            // As the index names a Quatator item: document id, '&', file name.
            var items = new QuatatorManager(folder).GetAllEmails(DateTime.MinValue).OrderBy(i => i.QuatatorItemName)
                .Select(i => new ValvaRo.Search.Location("Quatator", folder + "\\", i.DocumentId + "&" + i.QuatatorItemName, "\\")).ToList();
            var actions = Protocols.ProtocolHandlers.ProtocolActions["Quatator"];

            actions.Copy(items);
            Assert.Equal(new[] { "memo-a.msg", "memo-b.msg" }, Clipboard.GetFileDropList().Cast<string>().Select(File.ReadAllText));
            Assert.True(items.All(Protocols.ProtocolHandlers.ItemExists));
            Assert.True(actions.ItemExists(new ValvaRo.Search.PathInformation(folder + "\\", "memo-b.msg", "\\")));

            actions.Delete(items);

            Assert.Empty(new QuatatorManager(folder).GetAllEmails(DateTime.MinValue));
            Assert.DoesNotContain(items, Protocols.ProtocolHandlers.ItemExists);
        }

        [Fact]
        public void DeletedDocumentLeavesTheFolder()
        {
            string folder = NewFolder();
            string mail = MailFile("x");
            try
            {
                Assert.True(Uploader.Upload(folder, mail, "Offer.msg"));
            }
            finally
            {
                File.Delete(mail);
            }

            var manager = new QuatatorManager(folder);
            Assert.True(manager.DeleteItem(Assert.Single(manager.GetAllEmails(DateTime.MinValue)).DocumentId));
            Assert.Empty(manager.GetAllEmails(DateTime.MinValue));
        }
    }
}
