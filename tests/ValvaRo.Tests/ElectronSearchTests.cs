using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using Cyredor.Search;
using Newtonsoft.Json.Linq;
using ValvaRo.ElectronSearch.Core;
using Xunit;
using Index = ValvaRo.Search.Utilities.Index;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace ValvaRo.Tests
{
    /// <summary>
    /// The ElectronSearch API (014): JSON requests in, JSON replies out, over mail filed to a location of the
    /// Stores database and indexed into the product index, both under the StoresDb fixture's temp folder.
    /// </summary>
    [Collection("StoresDb")]
    public class ElectronSearchTests : IDisposable
    {
        /// <summary>
        /// Ends the session each test starts, stopping the controllers and the indexer client its Initialize opened,
        /// so that no client of an ended session pings on and recreates its queue under a later indexer test.
        /// </summary>
        public void Dispose()
        {
            ((IDisposable)Session("startupController"))?.Dispose();
            ((Pellenex.ValvaRo.Indexer.Communication.SqlClient)Session("clientCommunicator"))?.Dispose();
        }

        static object Session(string field) => typeof(SearchManager).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        static JObject Call(Func<string, string> api, string type, object fields)
        {
            var request = JObject.FromObject(fields);
            request["Format"] = 1;
            request["Type"] = type;
            request["ApiKey"] = "key";
            return JObject.Parse(api(request.ToString()));
        }

        static string[] Subjects(JObject page) => page["Results"].Select(d => (string)d["Subject"]).ToArray();

        /// <summary>Starts the API over a new used location holding the mails (subject, day of May 2021); returns its id.</summary>
        static string Start(params (string subject, int day)[] mails)
        {
            string folder = "/search-" + Guid.NewGuid().ToString("N") + "/", guid = Guid.NewGuid().ToString();
            StoresDatabase.SaveCollection("Search", false, StoresDatabase.Store(guid, "Projects", folder));
            StoresDatabase.LoadManager().AllLocations.Single(l => l.Guid == guid).Touch();
            Assert.Equal("InitializeResponse", (string)Call(SearchManager.Initialize, "InitializeRequest", new { })["Type"]);
            using (Cyredor.Search.Index index = Index.Create())
            using (Writer writer = index.BuildIndexWriter())
            {
                foreach (var (subject, day) in mails)
                {
                    var mail = new Metadata(index);
                    mail["Protocol"] = "File";
                    mail["Location"] = folder + Guid.NewGuid().ToString("N") + ".msg";
                    mail["Subject"] = subject;
                    mail["SentDate"] = new DateTime(2021, 5, day, 9, 0, 0, DateTimeKind.Utc);
                    mail["LastWriteTime"] = new DateTime(2021, 6, day, 8, 0, 0, DateTimeKind.Utc);
                    writer.AddDocument(mail.Document);
                }
                writer.Commit();
            }
            return guid;
        }

        [Fact]
        public void DocumentsQuery_FindsIndexedMail_AndPagesAndSortsItByHandle()
        {
            string location = Start(("Crane report", 3), ("Anchor crane", 1), ("Bolts for the crane", 2), ("Lunch", 4));

            JObject query = Call(SearchManager.DocumentsQuery, "DocumentsQueryRequest",
                new { Fields = new { Subject = "crane" }, LocationIds = new[] { location }, Sort = new { Column = "SentDateUtc", Order = "Descending" } });
            Assert.Equal(3, (int)query["Count"]);
            string handle = (string)query["Handle"];
            JObject page = Call(SearchManager.DocumentsResults, "DocumentsResultsRequest", new { Handle = handle, StartIndex = 0, MaxCount = 20 });
            Assert.Equal(new[] { "Crane report", "Bolts for the crane", "Anchor crane" }, Subjects(page));

            string sorted = (string)Call(SearchManager.DocumentsSort, "DocumentsSortRequest", new { Handle = handle, Sort = new { Column = "Subject", Order = "Ascending" } })["Handle"];
            Assert.NotEqual(handle, sorted);
            Assert.Equal("ErrorResponse", (string)Call(SearchManager.DocumentsResults, "DocumentsResultsRequest", new { Handle = handle, StartIndex = 0, MaxCount = 20 })["Type"]);
            page = Call(SearchManager.DocumentsResults, "DocumentsResultsRequest", new { Handle = sorted, StartIndex = 1, MaxCount = 20 });
            Assert.Equal(1, (int)page["StartIndex"]);
            Assert.Equal(new[] { "Bolts for the crane", "Crane report" }, Subjects(page));
        }

        [Fact]
        public void DocumentsResultsAndPreview_CarryTheMailsSentDates()
        {
            string location = Start(("Crane report", 3), ("Anchor crane", 1));
            string handle = (string)Call(SearchManager.DocumentsQuery, "DocumentsQueryRequest",
                new { LocationIds = new[] { location }, Sort = new { Column = "SentDateUtc", Order = "Descending" } })["Handle"];

            JObject page = Call(SearchManager.DocumentsResults, "DocumentsResultsRequest", new { Handle = handle, StartIndex = 0, MaxCount = 20 });
            Assert.Equal(new[] { new DateTime(2021, 5, 3, 9, 0, 0), new DateTime(2021, 5, 1, 9, 0, 0) }, page["Results"].Select(d => (DateTime)d["SentDateUtc"]));
            DateTime sent = Metadata.UtcToLocalTime(new DateTime(2021, 5, 1, 9, 0, 0, DateTimeKind.Utc));
            string preview = WebUtility.HtmlDecode((string)Call(SearchManager.DocumentsPreview, "DocumentsPreviewRequest", new { Handle = handle, Index = 1 })["Html"]);
            Assert.Contains(sent.ToShortDateString() + " " + sent.ToLongTimeString(), preview);
        }

        [Fact]
        public void DocumentsPreview_IsSentAsHtml()
        {
            string location = Start(("Crane report", 3));
            string handle = (string)Call(SearchManager.DocumentsQuery, "DocumentsQueryRequest", new { LocationIds = new[] { location } })["Handle"];

            string preview = (string)Call(SearchManager.DocumentsPreview, "DocumentsPreviewRequest", new { Handle = handle, Index = 0 })["Html"];
            Assert.Contains("<h1 class=\"mm-preview__title\">Crane report</h1>", preview);
        }

        [Fact]
        public void DocumentsResults_RefusesAPageOutsideTheResults_AndCutsTheLastPageShort()
        {
            string location = Start(Enumerable.Range(1, 25).Select(day => ("Item " + day, day)).ToArray());
            string handle = (string)Call(SearchManager.DocumentsQuery, "DocumentsQueryRequest", new { LocationIds = new[] { location } })["Handle"];
            JObject Page(int start, int max) => Call(SearchManager.DocumentsResults, "DocumentsResultsRequest", new { Handle = handle, StartIndex = start, MaxCount = max });

            Assert.Equal(5, Page(20, 200)["Results"].Count());
            Assert.Equal(20, Page(0, 20)["Results"].Count());
            foreach (var (start, max) in new[] { (25, 20), (-1, 20), (0, 19), (0, 201) })
                Assert.Equal("ErrorResponse", (string)Page(start, max)["Type"]);
        }

        [Fact]
        public void Requests_MissingARequiredField_NotJson_OrSortingByAnUnknownColumn_AreAnsweredWithAnError()
        {
            string location = Start(("Crane report", 3));
            JObject missing = JObject.Parse(SearchManager.DocumentsQuery("{\"Format\":1,\"Type\":\"DocumentsQueryRequest\"}"));
            Assert.Equal("ErrorResponse", (string)missing["Type"]);
            Assert.Contains("ApiKey", (string)missing["Error"]);
            Assert.Equal("ErrorResponse", (string)JObject.Parse(SearchManager.DocumentsQuery("not json"))["Type"]);

            string handle = (string)Call(SearchManager.DocumentsQuery, "DocumentsQueryRequest", new { LocationIds = new[] { location } })["Handle"];
            Assert.Equal("ErrorResponse", (string)Call(SearchManager.DocumentsSort, "DocumentsSortRequest", new { Handle = handle, Sort = new { Column = "NoSuchColumn", Order = "Ascending" } })["Type"]);
            // A sort that fails keeps the handle, so the pages already shown stay valid.
            Assert.Equal(new[] { "Crane report" }, Subjects(Call(SearchManager.DocumentsResults, "DocumentsResultsRequest", new { Handle = handle, StartIndex = 0, MaxCount = 20 })));
        }

        [Fact]
        public void ExportResults_WritesTheSelectedResultsToTheGivenCsv_OrAllOfThemWhenNoneIsSelected()
        {
            string location = Start(("Crane report", 3), ("Anchor crane", 1));
            string handle = (string)Call(SearchManager.DocumentsQuery, "DocumentsQueryRequest",
                new { LocationIds = new[] { location }, Sort = new { Column = "SentDateUtc", Order = "Descending" } })["Handle"];
            string csv = Path.Combine(Path.GetTempPath(), "export-" + Guid.NewGuid().ToString("N") + ".csv");
            string[] Export(int[] indices)
            {
                Assert.Equal("DocumentsCommandsExecuteResponse", (string)Call(SearchManager.DocumentsCommandsExecute, "DocumentsCommandsExecuteRequest",
                    new { Handle = handle, DocumentIndices = indices, Command = new { Code = "ExportResults", Parameter = csv } })["Type"]);
                string[] lines = File.ReadAllLines(csv);
                File.Delete(csv);
                return lines;
            }

            string[] selected = Export(new[] { 1 });
            Assert.Equal(2, selected.Length);
            Assert.Contains("Subject", selected[0]);
            Assert.Contains("Anchor crane", selected[1]);
            string[] columns = selected[0].Split(','), cells = selected[1].Split(',');
            Assert.Equal("\"2021-05-01T09:00:00Z\"", cells[Array.IndexOf(columns, "\"SentDate\"")]);
            Assert.Equal("\"2021-06-01T08:00:00Z\"", cells[Array.IndexOf(columns, "\"LastWriteTime\"")]);
            string[] all = Export(new int[0]);
            Assert.Equal(3, all.Length);
            Assert.Contains("Crane report", all[1]);
        }

        [Fact]
        public void ExportResultsToZip_PacksEveryResultItCanRead_PastOneItCannot()
        {
            string folder = Path.Combine(Path.GetTempPath(), "zip-" + Guid.NewGuid().ToString("N")) + "/", guid = Guid.NewGuid().ToString();
            Directory.CreateDirectory(folder);
            File.WriteAllText(folder + "a.msg", "a");
            File.WriteAllText(folder + "c.msg", "c");
            StoresDatabase.SaveCollection("Zip", false, StoresDatabase.Store(guid, "Zip", folder));
            StoresDatabase.LoadManager().AllLocations.Single(l => l.Guid == guid).Touch();
            Call(SearchManager.Initialize, "InitializeRequest", new { });
            using (Cyredor.Search.Index index = Index.Create())
            using (Writer writer = index.BuildIndexWriter())
            {
                // b.msg is in the index but its file is gone.
                foreach (string name in new[] { "a.msg", "b.msg", "c.msg" })
                {
                    var mail = new Metadata(index);
                    mail["Protocol"] = "File";
                    mail["Location"] = folder + name;
                    mail["Subject"] = name;
                    writer.AddDocument(mail.Document);
                }
                writer.Commit();
            }
            string handle = (string)Call(SearchManager.DocumentsQuery, "DocumentsQueryRequest",
                new { LocationIds = new[] { guid }, Sort = new { Column = "Subject", Order = "Ascending" } })["Handle"];

            Assert.Equal("DocumentsCommandsExecuteResponse", (string)Call(SearchManager.DocumentsCommandsExecute, "DocumentsCommandsExecuteRequest",
                new { Handle = handle, DocumentIndices = new[] { 0, 1, 2 }, Command = new { Code = "ExportResultsToZip", Parameter = folder } })["Type"]);
            using (var zip = Ionic.Zip.ZipFile.Read(Directory.GetFiles(folder, "*.zip").Single()))
                Assert.Equal(new[] { "a", "c" }, zip.Entries.Select(e => { using (var reader = new StreamReader(e.OpenReader())) return reader.ReadToEnd(); }));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void AddEditComment_WritesTheCommentIntoTheFiledMessage_WhereTheNextEditReadsIt()
        {
            string folder = Path.Combine(Path.GetTempPath(), "comment-" + Guid.NewGuid().ToString("N")) + "/", guid = Guid.NewGuid().ToString();
            Directory.CreateDirectory(folder);
            var filed = (Outlook.MailItem)new Outlook.Application().CreateItem(Outlook.OlItemType.olMailItem);
            filed.Subject = "Crane report";
            filed.SaveAs(folder + "a.msg", Outlook.OlSaveAsType.olMSG);
            StoresDatabase.SaveCollection("Comments", false, StoresDatabase.Store(guid, "Comments", folder));
            StoresDatabase.LoadManager().AllLocations.Single(l => l.Guid == guid).Touch();
            Call(SearchManager.Initialize, "InitializeRequest", new { });
            using (Cyredor.Search.Index index = Index.Create())
            using (Writer writer = index.BuildIndexWriter())
            {
                var mail = new Metadata(index);
                mail["Protocol"] = "File";
                mail["Location"] = folder + "a.msg";
                writer.AddDocument(mail.Document);
                writer.Commit();
            }
            string handle = (string)Call(SearchManager.DocumentsQuery, "DocumentsQueryRequest", new { LocationIds = new[] { guid } })["Handle"];

            Assert.Equal("DocumentsCommandsExecuteResponse", (string)Call(SearchManager.DocumentsCommandsExecute, "DocumentsCommandsExecuteRequest",
                new { Handle = handle, DocumentIndices = new[] { 0 }, Command = new { Code = "AddEditComment", Parameter = "Checked on site" } })["Type"]);
            Assert.Equal("Checked on site", (string)Call(SearchManager.DocumentsCommandsParameter, "DocumentsCommandsParameterRequest",
                new { Handle = handle, DocumentIndices = new[] { 0 }, Command = new { Code = "AddEditComment" } })["Parameter"]);
            Directory.Delete(folder, true);
        }
    }
}
