using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json.Linq;
using Pellenex.ValvaRo.SharePoint;
using Pellenex.ValvaRo.SharePoint.Base;
using Xunit;
using File = System.IO.File;
using RestUploader = ValvaRo.SharePoint.REST.Uploader;
using RestUtilities = ValvaRo.SharePoint.REST.Utilities;

namespace ValvaRo.Tests
{
    /// <summary>
    /// The stand-in server on a free loopback port with a temporary data folder, for the SharePoint tests.
    /// </summary>
    public sealed class SharePointServer : IDisposable
    {
        private readonly Process process;

        public SharePointServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            Data = Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Data);
            var testBin = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            var root = testBin;
            while (!Directory.Exists(Path.Combine(root.FullName, "stubs", "StandInServer")))
                root = root.Parent;
            string exe = Path.Combine(root.FullName, "stubs", "StandInServer", "bin", testBin.Parent.Name, testBin.Name, "StandInServer.exe");

            var start = new ProcessStartInfo("mono", "\"" + exe + "\" " + port + " \"" + Data + "\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            process = Process.Start(start);
            Assert.Equal("listening", process.StandardOutput.ReadLine());
            Root = "http://127.0.0.1:" + port + "/sharepoint";
        }

        public string Root { get; }

        public string Data { get; }

        /// <summary>Makes a web with a "Shared Documents" library holding the given columns and folder; returns the web's URL.</summary>
        public string CreateSite(string folder, params string[] columns)
        {
            string web = "w" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Post(Root, "/_api/web/webs/add", "{\"parameters\":{\"Url\":\"" + web + "\",\"Title\":\"" + web + "\"}}");
            string site = Root + "/" + web;
            Post(site, "/_api/web/lists", "{\"Title\":\"Shared Documents\",\"BaseTemplate\":101}");
            foreach (string column in columns)
                Post(site, "/_api/web/lists/getbytitle('Shared Documents')/fields", "{\"Title\":\"" + column + "\"}");
            Post(site, "/_api/web/folders/add('/sharepoint/" + web + "/Shared Documents/" + folder + "')", string.Empty);
            return site;
        }

        public JObject Get(string url)
        {
            using (var client = new WebClient())
                return JObject.Parse(client.DownloadString(url));
        }

        private JObject Post(string site, string call, string body)
        {
            using (var client = new WebClient())
            {
                string digest = (string)JObject.Parse(client.UploadString(site + "/_api/contextinfo", string.Empty))["d"]["GetContextWebInformation"]["FormDigestValue"];
                client.Headers["X-RequestDigest"] = digest;
                return JObject.Parse(client.UploadString(site + call, body));
            }
        }

        public void Dispose()
        {
            process.StandardInput.Close();
            if (!process.WaitForExit(10000))
                process.Kill();
            process.Dispose();
            Directory.Delete(Data, true);
        }
    }

    public class SharePointTests : IClassFixture<SharePointServer>
    {
        private readonly SharePointServer server;

        public SharePointTests(SharePointServer server)
        {
            this.server = server;
        }

        private static string MailFile(string text)
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".msg");
            File.WriteAllText(file, text);
            return file;
        }

        internal static string SignIn(string site)
        {
            var password = new SecureString();
            foreach (char c in "secret")
                password.AppendChar(c);
            return new SharePointOnlineCredentials("user@example.test", password).GetAuthenticationCookie(new Uri(site));
        }

        [Fact]
        public void SiteLibrariesAndFoldersAreListedAndAFolderLocationIsResolved()
        {
            string site = server.CreateSite("Mail");
            string cookie = SignIn(site);

            string library = new Uri(site).AbsolutePath + "/Shared Documents";
            using (var client = new SharepointHttpClient(new Uri(site), cookie, FormatType.JsonVerbose))
            {
                var lists = client.ExecuteJson(site + "/_api/web/lists?$select=Title,Id,RootFolder/ServerRelativeUrl&$expand=RootFolder/ServerRelativeUrl");
                Assert.Equal("Shared Documents", (string)lists["d"]["results"][0]["Title"]);

                // The same client sends the next request.
                var folder = client.ExecuteJson(site + "/_api/web/getfolderbyserverrelativeurl('" + library + "')/?$expand=Folders&$select=ServerRelativeUrl,Name");
                Assert.Equal("Mail", (string)folder["d"]["Folders"]["results"][0]["Name"]);
            }

            RestUtilities.RetrieveSharePointFolderDetails(site + "/Shared Documents/Mail", out string serverPath, out string documentLibrary, out string subFolder);
            Assert.Equal(site, serverPath);
            Assert.Equal("Shared Documents", documentLibrary);
            Assert.Equal("Mail", subFolder);
        }

        [Fact]
        public void ALibraryLinkResolvesToTheFolderItsRootFolderNames()
        {
            string site = server.CreateSite("Mail");
            string library = new Uri(site).AbsolutePath + "/Shared Documents";

            // RootFolder as the last query parameter.
            RestUtilities.RetrieveSharePointFolderDetails(site + "/Shared Documents/Forms/AllItems.aspx?RootFolder=" + Uri.EscapeDataString(library + "/Mail"), out string serverPath, out string documentLibrary, out string subFolder);
            Assert.Equal(site, serverPath);
            Assert.Equal("Shared Documents", documentLibrary);
            Assert.Equal("Mail", subFolder);

            // A folder of another library whose name begins with this one's is no folder of this library.
            RestUtilities.RetrieveSharePointPathDetails(site + "/Shared Documents/Forms/AllItems.aspx?RootFolder=" + Uri.EscapeDataString(library + "2/Mail") + "&View=x", out serverPath, out string listUrl, out string listTitle, out string folder);
            Assert.Equal(library, listUrl);
            Assert.Equal(string.Empty, folder);
        }

        [Fact]
        public void OnlineSignInThatCannotGetCredentialsGivesNoneAfterItsAttempts()
        {
            Assert.False(RestUploader.RetrieveDataUsingOnlineCredentials("https://contoso.sharepoint.com/sites/Team/Shared Documents", out SharePointOnlineCredentials credentials));
            Assert.Null(credentials);
        }

        [Fact]
        public void MailIsUploadedWithTheColumnsTheLibraryHas()
        {
            string site = server.CreateSite("Mail", "Subject", "Sent Date");
            string mail = MailFile("offer body");
            var fields = new Dictionary<string, string> { { "Subject", "Offer" }, { "Sent Date", "2024-05-01T10:00:00Z" }, { "Attachments Count", "0" } };
            try
            {
                Assert.True(RestUploader.Upload("SharePoint:" + site + "/Shared Documents/Mail", mail, "Offer.msg", fields, out string displayFormUrl));
                Assert.StartsWith(site + "/_layouts/15/listform.aspx?PageType=4", displayFormUrl);
            }
            finally
            {
                File.Delete(mail);
            }

            string fileUrl = new Uri(site).AbsolutePath + "/Shared Documents/Mail/Offer.msg";
            var item = server.Get(site + "/_api/web/GetFileByServerRelativeUrl('" + fileUrl + "')/ListItemAllFields")["d"];
            Assert.Equal("Offer", (string)item["Subject"]);
            Assert.Equal(new DateTime(2024, 5, 1, 10, 0, 0, DateTimeKind.Utc), ((DateTime)item["Sent_x0020_Date"]).ToUniversalTime());
            Assert.Equal("offer body", File.ReadAllText(Path.Combine(server.Data, "sharepoint", new Uri(site).Segments[2], "Shared Documents", "Mail", "Offer.msg")));
        }

        [Fact]
        public void UploadedMailIsDownloadedAndDeleted()
        {
            string site = server.CreateSite("Mail");
            string folder = site + "/Shared Documents/Mail";
            string mail = MailFile("quote body");
            string copy = Path.GetTempFileName();
            try
            {
                Assert.True(RestUploader.Upload(folder, mail, "Quote.msg", new Dictionary<string, string>()));
                string fileUrl = new Uri(site).AbsolutePath + "/Shared Documents/Mail/Quote.msg";

                Downloader.DownloadDocument(site + "/_api/Web/GetFileByServerRelativePath(decodedurl='" + fileUrl + "')/$value", copy, SignIn(site));
                Assert.Equal("quote body", File.ReadAllText(copy));

                Assert.True(RestUploader.DeleteItem(folder, "Quote.msg"));
                Assert.False(RestUploader.CheckFileExistsAndUpdateMetadata(folder, "Quote.msg", new Dictionary<string, string>(), out string displayFormUrl));
            }
            finally
            {
                File.Delete(mail);
                File.Delete(copy);
            }
        }

        [Fact]
        public void LegacyUploadCopiesTheMailAndSetsItsColumnsThroughTheSoapServices()
        {
            string site = server.CreateSite("Mail", "Subject", "From");
            string mail = MailFile("legacy body");
            string target = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(target);
            var fields = new Dictionary<string, string> { { "Comment", "" }, { "Subject", "Legacy" }, { "From", "Ann" }, { "To", "Bob" }, { "Cc", "" } };
            try
            {
                string library = site + "/Shared Documents/Forms/AllItems.aspx";
                string uploaded = Pellenex.ValvaRo.SharePoint.Uploader.UploadDocument(mail, "Legacy.v2.msg", library, fields);
                Assert.EndsWith("/shared documents/Legacy v2.msg", uploaded);

                var item = server.Get(site + "/_api/web/GetFileByServerRelativeUrl('" + new Uri(site).AbsolutePath + "/Shared Documents/Legacy v2.msg')/ListItemAllFields")["d"];
                Assert.Equal("Legacy", (string)item["Title"]);
                Assert.Equal("Ann", (string)item["From"]);

                Downloader.DownloadDocument(new Uri(library), new Uri(uploaded), target);
                Assert.Equal("legacy body", File.ReadAllText(Path.Combine(target, "Legacy v2.msg")));
            }
            finally
            {
                File.Delete(mail);
                Directory.Delete(target, true);
            }
        }

        [Fact]
        public void ServerRefusalsAreWrappedWithTheLibraryAddress()
        {
            string site = server.CreateSite("Mail");
            var library = new Uri(site + "/Shared Documents/Forms/AllItems.aspx");

            var notFound = Assert.Throws<PellenexSharePointException>(() => Downloader.GetItemContent(library, new Uri(site + "/Shared Documents/Missing.msg")));
            Assert.StartsWith("Unknown exception occurred while attempting to connect to SharePoint.\n\nPlease check that the SharePoint Site Name is correct.\n" + library.OriginalString, notFound.Message);

            string mail = MailFile("x");
            try
            {
                var refused = Assert.Throws<PellenexSharePointException>(() => Pellenex.ValvaRo.SharePoint.Uploader.UploadDocument(mail, site + "/Archive/Forms/AllItems.aspx", new Dictionary<string, string>()));
                Assert.StartsWith("Error uploading document to SharePoint\n", refused.Message);
            }
            finally
            {
                File.Delete(mail);
            }

            var unauthorised = Assert.Throws<PellenexSharePointException>(() =>
            {
                try
                {
                    RestUtilities.HttpGetRequest("SPOIDCRL=forged", new Uri(site + "/_api/web/title"), true);
                }
                catch (WebException ex)
                {
                    ExceptionHelper.RethrowException(library, ex);
                }
            });
            Assert.Equal("Not authorized to access SharePoint resource\n" + library.OriginalString, unauthorised.Message);
        }

        [Fact]
        public void PathHelpersSplitALibraryViewAddress()
        {
            var url = new Uri("https://contoso.example/sites/Team/Shared%20Documents/Forms/AllItems.aspx?RootFolder=%2Fsites%2FTeam%2FShared%20Documents%2FMail%2F2024&View=x");

            Assert.Equal("https://contoso.example/sites/team", SharePointPathUtility.GetParentSitePath(url));
            Assert.Equal("https://contoso.example/sites/team/_vti_bin/Lists.asmx", SharePointPathUtility.GetListsWebServiceURL(url));
            Assert.Equal("shared documents", SharePointPathUtility.GetDocumentLibraryUrlSegmentUnescaped(url));
            Assert.Equal("/mail/2024", SharePointPathUtility.GetSubFolderSigment(url));
            Assert.Equal("https://contoso.example/Docs", SharePointPathUtility.TrimProtocol("SharePoint:https://contoso.example/Docs"));
            Assert.Throws<PellenexSharePointException>(() => SharePointPathUtility.ValidateUrl(new Uri("https://contoso.example/sites/Team/Shared%20Documents")));

            // A OneDrive library root is its own base, with no folder.
            RestUtilities.RetrieveSharePointFolderDetails("https://contoso-my.sharepoint.com/personal/ann_contoso_com/Documents", out string baseUrl, out string folders);
            Assert.Equal("https://contoso-my.sharepoint.com/personal/ann_contoso_com/Documents", baseUrl);
            Assert.Equal(string.Empty, folders);
        }

        [Fact]
        public void SignInCookieIsReusedUntilTheCacheIsBypassed()
        {
            string site = server.CreateSite("Mail");
            var uri = new Uri(site + "/Shared Documents");
            var password = new SecureString();
            password.AppendChar('p');
            var credentials = new SharePointOnlineCredentials("user@example.test", password);

            CookieContainer first = SharePointCookieManager.GetCookie(uri, credentials, false);
            Assert.Same(first, SharePointCookieManager.GetCookie(uri, credentials, false));
            CookieContainer fresh = SharePointCookieManager.GetCookie(uri, credentials, true);
            Assert.NotEqual(first.GetCookies(uri)["SPOIDCRL"].Value, fresh.GetCookies(uri)["SPOIDCRL"].Value);
            Assert.Null(SharePointCookieManager.GetCookie(uri, CredentialCache.DefaultCredentials, true));
            Assert.Same(fresh, SharePointCookieManager.GetCookie(uri, credentials, false));
        }

        [Fact]
        public void ASignInCookieIsKeptForItsOwnServerWhenAnotherServerHasTheSamePath()
        {
            var password = new SecureString();
            password.AppendChar('p');
            var credentials = new SharePointOnlineCredentials("user@example.test", password);

            using (var other = new SharePointServer())
            {
                RestUtilities.HttpGetRequest(credentials, new Uri(server.Root + "/_api/web/title"), false);
                Assert.NotEmpty(RestUtilities.HttpGetRequest(credentials, new Uri(other.Root + "/_api/web/title"), false));
            }
        }

        [Fact]
        public void StoredCookieStringBindsRtFaToEveryTenantHost()
        {
            var tenant = new Uri("https://contoso.sharepoint.com/sites/a");
            CookieContainer cookies = SharePointUtility.GetCookieContainer(tenant, "rtFa#r1 FedAuth#f1");
            Assert.Equal("r1", cookies.GetCookies(new Uri("https://contoso-my.sharepoint.com/"))["rtFa"].Value);
            Assert.Null(cookies.GetCookies(new Uri("https://contoso-my.sharepoint.com/"))["FedAuth"]);
            Assert.Equal("f1", cookies.GetCookies(tenant)["FedAuth"].Value);
        }
    }
}
