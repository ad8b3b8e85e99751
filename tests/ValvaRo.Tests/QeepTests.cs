using System;
using System.IO;
using System.Net;
using Common.Registry;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using ValvaRo.Authentication;
using ValvaRo.Qeep;
using Xunit;

namespace ValvaRo.Tests
{
    public class QeepTests : IClassFixture<SharePointServer>, IClassFixture<AuthStoreFolder>, IDisposable
    {
        private readonly string api;

        public QeepTests(SharePointServer server, AuthStoreFolder store)
        {
            api = server.Root.Replace("/sharepoint", "/qeep");
            RegistryData.CreateUserWriter(MirroredSettings.MirrorPath).Write("QeepUrl", api);
        }

        public void Dispose()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(MirroredSettings.MirrorPath))
                key.DeleteValue("QeepUrl", false);
        }

        /// <summary>Signs in at {QeepUrl}/token, as QeepCredentialManager does, and stores the row as a finished sign-in leaves it.</summary>
        private string SignIn(AuthenticationInfoStatus status = AuthenticationInfoStatus.Available)
        {
            string token;
            using (var client = new WebClient())
                token = (string)JObject.Parse(client.UploadString(api + "/token", "username=ann&password=secret&grant_type=password"))["access_token"];
            AuthStoreFolder.SignIn("Qeep", "qeep", token, status: status);

            return token;
        }

        private long NewProject(string token, string code)
        {
            using (var client = new WebClient())
            {
                client.Headers["Authorization"] = "Bearer " + token;
                client.Headers["Content-Type"] = "application/x-www-form-urlencoded";
                return (long)JObject.Parse(client.UploadString(api + "/projects", "code=" + code + "&name=Harbour+Bridge"))["id"];
            }
        }

        private static string MailFile(string text)
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".msg");
            File.WriteAllText(file, text);
            return file;
        }

        [Fact]
        public void MailIsUploadedToAProjectListedAndDownloadedBack()
        {
            string token = SignIn();
            long project = NewProject(token, "HB" + Guid.NewGuid().ToString("N").Substring(0, 4));

            Assert.Contains(Utilities.GetLocations(token).Result, l => l.Item1 == project && l.Item2.EndsWith(" - Harbour Bridge"));

            string mail = MailFile("offer body ü");
            try
            {
                Assert.True(Uploader.Upload(mail, project, "Offer.msg"));
            }
            finally
            {
                File.Delete(mail);
            }

            var manager = new QeepManager(project.ToString());
            var item = Assert.Single(manager.GetAllEmails(DateTime.MinValue));
            Assert.Equal("Offer.msg", item.ItemName);
            Assert.Empty(manager.GetAllEmails(DateTime.UtcNow.AddMinutes(1)));

            string copy = manager.DownloadDocumentFromId(item.DocumentId);
            Assert.Equal("offer body ü", File.ReadAllText(copy));
            File.Delete(copy);
        }

        [Fact]
        public void UploadIsRefusedWithoutAValidTokenAndNothingIsSent()
        {
            string token = SignIn(AuthenticationInfoStatus.Unavailable);
            long project = NewProject(token, "X");
            string mail = MailFile("x");
            try
            {
                Assert.Equal("Authentication not successful", Assert.Throws<Exception>(() => Uploader.Upload(mail, project, "Offer.msg")).Message);
            }
            finally
            {
                File.Delete(mail);
            }

            SignIn();
            Assert.Empty(new QeepManager(project.ToString()).GetAllEmails(DateTime.MinValue));
        }
    }
}
