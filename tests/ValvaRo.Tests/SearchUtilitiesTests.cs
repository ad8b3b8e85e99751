using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cyredor.Search;
using Pellenex.ValvaRo.Locations;
using Pellenex.ValvaRo.Query.Components;
using ValvaRo.Search;
using ValvaRo.Search.Utilities;
using Xunit;
using CyIndex = Cyredor.Search.Index;
using FieldConfigurationDictionary = ValvaRo.Search.Utilities.FieldConfigurationDictionary;
using Index = ValvaRo.Search.Utilities.Index;
using IndexLocation = ValvaRo.Search.Utilities.IndexLocation;
using QueryBuilder = ValvaRo.Search.Utilities.QueryBuilder;
using QueryRunner = Cyredor.Search.QueryRunner;

namespace ValvaRo.Tests
{
    /// <summary>
    /// The mail index under the product's field configuration (051) and the suggestions ranked from its hits (070).
    /// The StoresDb fixture points Redirected_RootDirectory, where the product index lives, at a temp folder.
    /// </summary>
    [Collection("StoresDb")]
    public class SearchUtilitiesTests : IDisposable
    {
        /// <summary>A folder of its own, so items other tests put in the product index are not in the results.</summary>
        readonly Location Inbox = new Location("Outlook", @"\Mailbox\Inbox " + Guid.NewGuid().ToString("N") + @"\", @"\");
        readonly StoresDatabase database;
        readonly string root = Path.Combine(Path.GetTempPath(), "mailindex-" + Guid.NewGuid().ToString("N"));
        readonly List<CyIndex> owned = new List<CyIndex>();

        public SearchUtilitiesTests(StoresDatabase database) { this.database = database; }

        public void Dispose()
        {
            owned.ForEach(index => index.Dispose());
            if (Directory.Exists(root)) Directory.Delete(root, true);
        }

        CyIndex Custom(string name)
        {
            CyIndex index = CustomIndex.Create(new CustomIndexLocation(Path.Combine(root, name)));
            owned.Add(index);
            return index;
        }

        /// <summary>A mail item with the fields 002's mail builders set.</summary>
        Metadata Mail(CyIndex index, string name, string from, string to, string subject, DateTime sent, long size,
            string messageClass = "IPM.Note", string attachments = "", string body = "", string folder = null, string protocol = "Outlook")
        {
            var mail = new Metadata(index);
            mail["Protocol"] = protocol;
            mail["Location"] = (folder ?? Inbox.Path) + name;
            mail["LastWriteTime"] = sent;
            mail["Size"] = size;
            mail["From"] = from.Split('<')[0].Trim();
            mail["SenderEmailAddress"] = from.Split('<', '>')[1];
            mail["To"] = to.Split('<')[0].Trim();
            mail["ToEmailAddresses"] = to.Split('<', '>')[1];
            mail["Subject"] = subject;
            mail["Normalised_Subject"] = subject.Replace("RE: ", "");
            mail["Body"] = body;
            mail["SentDate"] = sent;
            mail["MessageClass"] = messageClass;
            mail["Attachments"] = attachments;
            mail["NonEmbeddedAttachments"] = (long)attachments.Count(c => c == '"') / 2;
            mail["Encrypted"] = 0;
            return mail;
        }

        static void Write(CyIndex index, params Metadata[] mails)
        {
            using (Writer writer = index.BuildIndexWriter())
            {
                foreach (Metadata mail in mails) writer.AddDocument(mail.Document);
                writer.Commit();
            }
            index.RefreshSearcher();
        }

        static List<Metadata> Hits(CyIndex index, QueryProcessor runner)
        {
            var errors = new List<Exception>();
            runner.Error += (s, e) => errors.Add(e.Exception);
            var processor = new SynchronousQueryProcessor(runner);
            processor.Execute();
            Assert.Empty(errors);
            return processor.Results.ToList();
        }

        /// <summary>Runs the query as 051's QueryRunner does: a QueryBuilder over the locations, run by Cyredor's QueryRunner.</summary>
        List<string> Find(CyIndex index, QueryEventArgs fields, string start = "minimum", string end = "maximum", SortEventArgs sort = null, IEnumerable<Location> locations = null)
        {
            using (var runner = new QueryRunner(index, new QueryBuilder(locations ?? new[] { Inbox }, fields, sort, start, end)))
            {
                IEnumerable<string> names = Hits(index, runner).Select(hit => hit.ItemName);
                return (sort == null ? names.OrderBy(name => name) : names).ToList();
            }
        }

        static DateTime Utc(int year, int month, int day) { return new DateTime(year, month, day, 9, 30, 0, DateTimeKind.Utc); }

        [Fact]
        public void ProductIndex_OpensUnderTheRedirectedRoot_AndFindsMailByTextPeopleSubjectDatesAndSize()
        {
            CyIndex index = Index.Create();
            owned.Add(index);
            var location = (IndexLocation)index.Location;
            Assert.Equal(Path.Combine(database.Folder, "Index\\", (2.6).ToString()), location.IndexDirectory);
            Assert.Equal(Path.Combine(database.Folder, "Search", "Communication", "Queues\\"), location.CommunicationDirectory);
            Assert.Equal(@"\", index["Outlook"]);

            Write(index,
                Mail(index, "m1", "Alice Smith <alice@harbour.com>", "Bob Jones <bob@crane.com>", "Quarterly crane report", Utc(2020, 1, 10), 100, body: "The crane passed inspection."),
                Mail(index, "m2", "Bob Jones <bob@crane.com>", "Alice Smith <alice@harbour.com>", "Lunch", Utc(2021, 6, 1), 5000, body: "Sandwiches at noon."),
                Mail(index, "m3", "Carol White <carol@quay.com>", "Alice Smith <alice@harbour.com>", "RE: Quarterly crane report", Utc(2022, 3, 3), 300, body: "Thanks."));

            Assert.Equal(new[] { "m1", "m3" }, Find(index, new QueryEventArgs { RawQuery = "quarterly" }));
            Assert.Equal(new[] { "m1" }, Find(index, new QueryEventArgs { RawQuery = "inspection" }));
            Assert.Equal(new[] { "m1" }, Find(index, new QueryEventArgs { From = "ali" }));
            Assert.Equal(new[] { "m1" }, Find(index, new QueryEventArgs { From = "harbour.com" }));
            Assert.Equal(new[] { "m2", "m3" }, Find(index, new QueryEventArgs { To = "Alice" }));
            Assert.Equal(new[] { "m1", "m3" }, Find(index, new QueryEventArgs { Subject = "crane rep" }));
            Assert.Equal(new[] { "m2", "m3" }, Find(index, new QueryEventArgs(), "20210101", "maximum"));
            Assert.Equal(new[] { "m1", "m2" }, Find(index, new QueryEventArgs(), "minimum", "20211231"));
            Assert.Equal(new[] { "m1", "m3" }, Find(index, new QueryEventArgs { MinSize = 50, MaxSize = 1000 }));
            Assert.Equal(new[] { "m3", "m2", "m1" }, Find(index, new QueryEventArgs(), sort: new SortEventArgs("SentDate", true)));

            using (var runner = new QueryRunner(index, new QueryBuilder(new[] { Inbox }, new QueryEventArgs { From = "carol" }, "minimum", "maximum")))
            {
                Metadata hit = Hits(index, runner).Single();
                hit.LoadDocument(new List<string> { "Protocol", "Location", "From", "SentDate", "NonEmbeddedAttachments" });
                Assert.Equal("Carol White", hit["From"]);
                Assert.Equal(Utc(2022, 3, 3), hit["SentDate"]);
                Assert.Equal(0L, hit["NonEmbeddedAttachments"]);
            }
        }

        [Fact]
        public void IndexBackupThenRestore_UnderTheProductBackupFolder_GivesTheMailsBackWithTheirDates()
        {
            CyIndex index = Custom("backedup"), restored = Custom("restored");
            Assert.EndsWith("BackupIndex\\", index.Location.BackupDirectory);
            Write(index,
                Mail(index, "r1", "Alice Smith <alice@harbour.com>", "Bob Jones <bob@crane.com>", "Crane report", Utc(2020, 1, 10), 100, body: "The crane passed inspection."),
                Mail(index, "r2", "Bob Jones <bob@crane.com>", "Alice Smith <alice@harbour.com>", "Lunch", Utc(2021, 6, 1), 5000));

            using (var backup = new IndexBackup(index)) backup.Execute();
            using (var restore = new IndexRestore(restored)) restore.Execute();
            restored.RefreshSearcher();

            Assert.Equal(new[] { "r1", "r2" }, Find(restored, new QueryEventArgs()));
            Assert.Equal(new[] { "r1" }, Find(restored, new QueryEventArgs { RawQuery = "inspection" }));
            Assert.Equal(new[] { "r2" }, Find(restored, new QueryEventArgs(), "20210101", "maximum"));
            using (var runner = new QueryRunner(restored, new QueryBuilder(new[] { Inbox }, new QueryEventArgs { From = "bob" }, "minimum", "maximum")))
                Assert.Equal(Utc(2021, 6, 1), Hits(restored, runner).Single().LastUpdated);
        }

        [Fact]
        public void Suggestions_RankTheLocationSubjectAndRecipientOfTheBestHits()
        {
            string folder = "/suggest-" + Guid.NewGuid().ToString("N") + "/";
            string alpha = Guid.NewGuid().ToString(), beta = Guid.NewGuid().ToString();
            StoresDatabase.SaveCollection("Suggest", false,
                StoresDatabase.Store(alpha, "Alpha", folder + "alpha/"), StoresDatabase.Store(beta, "Beta", folder + "beta/"));
            CyIndex index = Custom("suggest");
            Assert.Equal(Path.Combine(root, "suggest", (2.6).ToString()), index.Location.IndexDirectory);
            string filler = string.Join(" ", Enumerable.Range(0, 20).Select(i => "word" + i));
            Metadata Filed(string name, string to, string subject, string body, string where) =>
                Mail(index, name, "Ann Lee <ann@harbour.com>", to, subject, Utc(2021, 1, 1), 10, body: body, folder: folder + where, protocol: "File");
            Write(index,
                Filed("a1.msg", "Bob Jones <bob@harbour.com>", "Crane inspection", "crane crane crane crane", "alpha/"),
                Filed("a2.msg", "Bob Jones <bob@harbour.com>", "crane INSPECTION", "crane crane crane quay", "alpha/"),
                Filed("b1.msg", "Dan Fox <dan@quay.com>", "Hire", "crane " + filler, "beta/"),
                Filed("b2.msg", "Dan Fox <dan@quay.com>", "Hire", "crane quay " + filler + " " + filler, "beta/"));
            var manager = new FilingLocationManager<FilingLocation>(index.FolderSeparators, true);
            manager.Refresh();

            var locations = new[] { new Location("File", folder, index["File"]) };
            using (var runner = new QueryRunner(index, new QueryBuilder(locations, new QueryEventArgs { RawQuery = "crane" }, "minimum", "maximum")))
            {
                List<Metadata> hits = Hits(index, runner);
                Assert.Equal(4, hits.Count);
                var suggested = new SuggestedLocations<FilingLocation>(manager);
                suggested.StartLoading();
                hits.ForEach(suggested.LoadDocument);
                suggested.FinishLoading();

                Assert.Equal(new[] { alpha, beta }, suggested.GetBestFilingLocations(5).Select(best => best.Item1.Guid));
                Assert.Equal("Crane inspection", SuggestedSubjects.GetBestSubjects(hits, 1).Single().Item1);
                Assert.Equal("bob@harbour.com", SuggestedRecipients.GetBestRecipients(hits, 1).Single().Item1);
            }
        }

        [Fact]
        public void SizeFilter_WithOneBound_LeavesTheOtherEndOpen()
        {
            CyIndex index = Custom("sizes");
            Write(index,
                Mail(index, "small", "A <a@x.com>", "B <b@x.com>", "s", Utc(2020, 1, 1), 100),
                Mail(index, "large", "A <a@x.com>", "B <b@x.com>", "l", Utc(2020, 1, 1), 90000));

            Assert.Equal(new[] { "large" }, Find(index, new QueryEventArgs { MinSize = 1000 }));
            Assert.Equal(new[] { "small" }, Find(index, new QueryEventArgs { MaxSize = 1000 }));
        }

        [Fact]
        public void AttachmentsField_KeepsQuotedFileNamesWhole_AndCountsFilterItemsWithAndWithout()
        {
            var terms = new List<string>();
            using (var stream = FieldConfigurationDictionary.Create()["Attachments"].Analyzer.GetTokenStream("Attachments", new StringReader(@"""C:\Temp\Site Plan.PDF"" ""Front View.dwg"" ")))
            {
                var term = stream.AddAttribute<Lucene.Net.Analysis.TokenAttributes.ICharTermAttribute>();
                stream.Reset();
                while (stream.IncrementToken()) terms.Add(term.ToString());
                stream.End();
            }
            Assert.Equal(new[] { @"c:\temp\site plan.pdf", "front view.dwg" }, terms);

            CyIndex index = Custom("attachments");
            Write(index,
                Mail(index, "plans", "A <a@x.com>", "B <b@x.com>", "p", Utc(2020, 1, 1), 10, attachments: @"""C:\Temp\Site Plan.PDF"" ""Front View.dwg"" "),
                Mail(index, "none", "A <a@x.com>", "B <b@x.com>", "n", Utc(2020, 1, 1), 10));

            Assert.Equal(new[] { "plans" }, Find(index, new QueryEventArgs { Attachments = "site plan.pdf" }));
            Assert.Empty(Find(index, new QueryEventArgs { Attachments = "elevation" }));
            Assert.Equal(new[] { "plans" }, Find(index, new QueryEventArgs { AttachmentsContains = AttachmentsType.Yes }));
            Assert.Equal(new[] { "none" }, Find(index, new QueryEventArgs { AttachmentsContains = AttachmentsType.No }));
        }

        [Fact]
        public void Between_FindsMailExchangedEitherWay_AndOnePersonAsSenderOrRecipient()
        {
            CyIndex index = Custom("between");
            Write(index,
                Mail(index, "ab", "Ann Lee <ann@x.com>", "Ben Ray <ben@y.com>", "1", Utc(2020, 1, 1), 10),
                Mail(index, "ba", "Ben Ray <ben@y.com>", "Ann Lee <ann@x.com>", "2", Utc(2020, 1, 2), 10),
                Mail(index, "ac", "Ann Lee <ann@x.com>", "Cy Orr <cy@z.com>", "3", Utc(2020, 1, 3), 10),
                Mail(index, "cb", "Cy Orr <cy@z.com>", "Ben Ray <ben@y.com>", "4", Utc(2020, 1, 4), 10));

            Assert.Equal(new[] { "ab", "ba" }, Find(index, new QueryEventArgs { BetweenFirst = "ann", BetweenSecond = "ben" }));
            Assert.Equal(new[] { "ab", "ba", "cb" }, Find(index, new QueryEventArgs { BetweenSecond = "ben" }));
        }

        [Fact]
        public void MessageTypeFilter_MatchesTheMessageClassesOfEachType()
        {
            CyIndex index = Custom("types");
            Write(index,
                Mail(index, "note", "A <a@x.com>", "B <b@x.com>", "n", Utc(2020, 1, 1), 10),
                Mail(index, "appointment", "A <a@x.com>", "B <b@x.com>", "a", Utc(2020, 1, 1), 10, "IPM.Appointment"),
                Mail(index, "request", "A <a@x.com>", "B <b@x.com>", "r", Utc(2020, 1, 1), 10, "IPM.Schedule.Meeting.Request"),
                Mail(index, "accepted", "A <a@x.com>", "B <b@x.com>", "y", Utc(2020, 1, 1), 10, "IPM.Schedule.Meeting.Resp.Pos"));

            Assert.Equal(new[] { "note" }, Find(index, new QueryEventArgs { MessageType = MessageType.Message }));
            Assert.Equal(new[] { "appointment" }, Find(index, new QueryEventArgs { MessageType = MessageType.Appointment }));
            Assert.Equal(new[] { "accepted" }, Find(index, new QueryEventArgs { MessageType = MessageType.MeetingResponse }));
            Assert.Equal(new[] { "accepted", "appointment", "request" }, Find(index, new QueryEventArgs { MessageType = MessageType.CalendarItemsAll }));
        }

        [Fact]
        public void AutoCompletion_OffersIndexTermsForTheLastWordTyped()
        {
            CyIndex index = Custom("terms");
            Write(index,
                Mail(index, "m1", "Carol White <carol@x.com>", "B <b@x.com>", "1", Utc(2020, 1, 1), 10),
                Mail(index, "m2", "Carl Whitby <carl@x.com>", "B <b@x.com>", "2", Utc(2020, 1, 1), 10));
            var terms = new ValvaRo.Search.Utilities.IndexTerms(index);

            Assert.Equal(new[] { "carol white", "carol whitby" }, terms.BuildAutoCompletionList("From", "carol whi").OrderByDescending(t => t));
            Assert.Empty(terms.BuildAutoCompletionList("From", "carol "));
        }
    }
}
