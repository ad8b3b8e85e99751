using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Common.Registry;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using ValvaRo.Authentication;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace ValvaRo.Tests
{
    /// <summary>
    /// The SharePoint metadata populator run as its program against the stand-in server: Graph at /graph, the user
    /// validation at /cms, the column call at the service API it names (/cloud), the graph token already in the token store.
    /// </summary>
    public class MetadataPopulatorTests : IClassFixture<SharePointServer>, IClassFixture<AuthStoreFolder>, IDisposable
    {
        private const string Token = "populator-token";
        private readonly SharePointServer server;
        private readonly string graph;
        private readonly string work = Path.Combine(Path.GetTempPath(), "populator-" + Guid.NewGuid().ToString("N"));

        public MetadataPopulatorTests(SharePointServer server, AuthStoreFolder authStore)
        {
            this.server = server;
            graph = server.Root.Replace("/sharepoint", "/graph/v1.0");
            using (var mirror = Registry.CurrentUser.CreateSubKey(MirroredSettings.MirrorPath))
            {
                mirror.SetValue("SharepointMetadataPopulatorEnabled", "1");
                mirror.SetValue("SharepointMetadataPopulatorTenantSite", "https://contoso.sharepoint.com");
                mirror.SetValue("SharepointMetadataPopulatorValidationUrl", server.Root.Replace("/sharepoint", "/cms") + "/validateuser");
                mirror.SetValue("GraphBaseUrl", graph);
                mirror.Flush();
            }

            AuthStoreFolder.SignIn("contoso.sharepoint.com", "graph", Token);

            File.WriteAllText(Path.Combine(server.Data, "cms", ".users"), Token + "\n");
        }

        public void Dispose()
        {
            using (var mirror = Registry.CurrentUser.OpenSubKey(MirroredSettings.MirrorPath, true))
            {
                foreach (string name in new[] { "SharepointMetadataPopulatorEnabled", "SharepointMetadataPopulatorTenantSite", "SharepointMetadataPopulatorValidationUrl", "GraphBaseUrl" })
                    mirror?.DeleteValue(name, false);
                mirror?.Flush();
            }

            if (Directory.Exists(work))
                Directory.Delete(work, true);
        }

        private JObject Graph(string method, string call, byte[] body = null)
        {
            using (var client = new WebClient())
            {
                client.Headers["Authorization"] = "Bearer " + Token;
                return JObject.Parse(method == "GET" ? client.DownloadString(graph + call) : Encoding.UTF8.GetString(client.UploadData(graph + call, method, body)));
            }
        }

        /// <summary>
        /// Runs the program unattended (input redirected, no key given) with its settings and temp folders below the work
        /// folder; returns its output. Given crashAt, the program is killed at its first output line that begins so.
        /// </summary>
        private string Run(string crashAt = null)
        {
            string exe = Path.Combine(Path.GetDirectoryName(new Uri(typeof(MetadataPopulatorTests).Assembly.CodeBase).LocalPath), "ValvaRo.Sharepoint.MetadataPopulator.exe");
            var start = new ProcessStartInfo("mono", "\"" + exe + "\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.EnvironmentVariables["localappdata"] = Path.Combine(work, "local");
            start.EnvironmentVariables["temp"] = Path.Combine(work, "temp");
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var program = Process.Start(start))
            {
                var errors = program.StandardError.ReadToEndAsync();
                string output = string.Empty;
                for (string line = program.StandardOutput.ReadLine(); line != null; line = program.StandardOutput.ReadLine())
                {
                    output += line + "\n";
                    if (crashAt != null && line.StartsWith(crashAt))
                    {
                        program.Kill();
                        crashAt = null;
                    }
                }

                Assert.True(program.WaitForExit(120000), output);
                // An unattended run ends without asking for a key.
                Assert.DoesNotContain("Press any key", output);
                return output + errors.Result;
            }
        }

        /// <summary>The stand-in Graph's record of the site's "Documents" library.</summary>
        private JObject Documents(string site)
        {
            return Directory.GetDirectories(Path.Combine(server.Data, "graph", "sites", site)).Select(list => JObject.Parse(File.ReadAllText(Path.Combine(list, "list.json"))))
                .Single(list => (string)list["name"] == "Documents");
        }

        /// <summary>Saves a sent mail as .msg and uploads it to the site's drive; returns the site's id.</summary>
        private string Upload(string site, string name, string subject, bool onePlace = false)
        {
            string id = (string)Graph("GET", "/sites/contoso.sharepoint.com:/sites/" + site)["id"];
            var mail = (Outlook.OutlookItem)new Outlook.Application().CreateItem(Outlook.OlItemType.olMailItem);
            mail.SenderName = "Ann Archer";
            mail.SenderEmailAddress = "ann@contoso.com";
            mail.To = "bob@contoso.com";
            mail.Subject = subject;
            mail.Sent = true;
            mail.SentOn = new DateTime(2026, 3, 2, 10, 0, 0);
            Directory.CreateDirectory(work);
            mail.SaveAs(Path.Combine(work, name), Outlook.OlSaveAsType.olMSG);
            Graph("PUT", "/sites/" + id + "/drive/root:/" + name + ":/content", File.ReadAllBytes(Path.Combine(work, name)));
            string settings = Path.Combine(work, "local", "ValvaRo", "Data", "SharepointMetadataPopulator");
            Directory.CreateDirectory(settings);
            File.WriteAllText(Path.Combine(settings, "settings.json"), "{\"SiteUrls\":[\"https://contoso.sharepoint.com/sites/" + site + "\"],\"DocumentLibraries\":[],\"BatchSize\":10,\"OnePlaceMode\":" + (onePlace ? "true" : "false") + "}");
            return id;
        }

        [Fact]
        public void TheColumnsOfUploadedMailFilesAreSetFromTheMail()
        {
            string site = Upload("mail", "report.msg", "RE: Quarterly report");

            string output = Run();

            Assert.True(output.Contains("Successfully processed: report.msg"), output);
            JObject fields = Graph("GET", "/sites/" + site + "/lists/Documents/items/1/fields");
            Assert.Equal("RE: Quarterly report", (string)fields["EmSubject"]);
            Assert.Equal("Quarterly report", (string)fields["EmCanonicalSubject"]);
            Assert.Contains("ann@contoso.com", (string)fields["EmFromSMTPAddress"]);
            // The service API made the mail columns on the library.
            Assert.Contains(Documents(site)["columns"], column => (string)column["name"] == "EmSubject" && column["text"] != null);
        }

        [Fact]
        public void TheNextRunTakesTheFilesChangedSinceTheLastRunBegan()
        {
            Upload("archive", "first.msg", "First");
            string first = Run();
            Assert.True(first.Contains("Successfully processed: first.msg"), first);
            // SharePoint keeps times to the second: the next change comes in a later second than the run's start.
            System.Threading.Thread.Sleep(1100);
            Upload("archive", "second.msg", "Second");

            string second = Run();

            Assert.True(second.Contains("Successfully processed: second.msg") && !second.Contains("Successfully processed: first.msg"), second);
        }

        [Fact]
        public void AfterACrashInALaterLibraryTheNextRunStillTakesAllOfItsFiles()
        {
            Upload("crash-earlier", "old.msg", "Old");
            // SharePoint keeps times to the second: the later library's mail is newer than the earlier library's.
            System.Threading.Thread.Sleep(1100);
            var names = Enumerable.Range(1, 10).Select(i => "new" + i + ".msg").ToList();
            string later = null;
            foreach (string name in names)
                later = Upload("crash-later", name, "New");
            File.WriteAllText(Path.Combine(work, "local", "ValvaRo", "Data", "SharepointMetadataPopulator", "settings.json"),
                "{\"SiteUrls\":[],\"DocumentLibraries\":[\"https://contoso.sharepoint.com/sites/crash-earlier/Documents\",\"https://contoso.sharepoint.com/sites/crash-later/Documents\"],\"BatchSize\":100}");

            // The run ends abruptly once the earlier library is done, while the later one's mail is being processed.
            Run("Processed items");
            string output = Run();

            Assert.True(Enumerable.Range(1, names.Count).All(id => "New" == (string)Graph("GET", "/sites/" + later + "/lists/Documents/items/" + id + "/fields")["EmSubject"]), output);
        }

        [Fact]
        public void InOnePlaceModeTheColumnsAreNamedByTheCustomSettingsAndNoneIsCreated()
        {
            string site = Upload("oneplace", "memo.msg", "Memo", true);
            File.WriteAllText(Path.Combine(work, "local", "ValvaRo", "Data", "SharepointMetadataPopulator", "CustomColumnSettings.json"), "{\"EmSubject\":\"OPSubject\",\"EmFromSMTPAddress\":\"OPFrom\",\"EmAttachCount\":\"OPCount\",\"EmHasAttachments\":\"OPHasAttachments\"}");

            string output = Run();

            Assert.True(output.Contains("Successfully processed: memo.msg"), output);
            JObject fields = Graph("GET", "/sites/" + site + "/lists/Documents/items/1/fields");
            Assert.Equal("Memo", (string)fields["OPSubject"]);
            Assert.Contains("ann@contoso.com", (string)fields["OPFrom"]);
            // A mail without attachments has no count, so the has-attachments column says false.
            Assert.Null(fields["OPCount"]);
            Assert.False((bool)fields["OPHasAttachments"]);
            Assert.Null(fields["EmSubject"]);
            Assert.Null(Documents(site)["columns"]);
        }
    }
}
