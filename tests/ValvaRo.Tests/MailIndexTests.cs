using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using Cyredor.Search;
using Cyredor.Search.Mm;
using Field = Lucene.Net.Documents.Field;
using MimeKit;
using Pellenex.Diagnostics;
using ValvaRo.Search;
using Xunit;
using Index = Cyredor.Search.Index;
using Outlook = Microsoft.Office.Interop.Outlook;
using QueryBuilder = Cyredor.Search.Mm.QueryBuilder;
using QueryRunner = Cyredor.Search.QueryRunner;
using QuerySimilarityRunner = Cyredor.Search.Mm.QuerySimilarityRunner;
using StartupController = Cyredor.Search.Mm.StartupController;

namespace ValvaRo.Tests
{
    [Collection("Startup chain")]
    public class MailIndexTests : IDisposable
    {
        static readonly string Sep = Path.DirectorySeparatorChar.ToString();
        readonly string root = Path.Combine(Path.GetTempPath(), "mail-" + Guid.NewGuid().ToString("N")) + Sep;
        readonly StartupController controller = new StartupController();
        readonly List<string> reports = new List<string>();
        readonly Index index;
        string StoreFile => root + Path.GetFileName(root.TrimEnd(Sep[0])) + ".pst";

        public MailIndexTests()
        {
            // As the background indexer starts: MAPI, then the session, on a profile with a store.
            ((Outlook.NameSpaceClass)new Outlook.Application().Session).AddStore(StoreFile);
            StartupController.InitialiseMapi();
            StartupController.InitialiseSession();
            index = new MailIndex(root + "index");
        }

        public void Dispose()
        {
            StartupController.TerminateSession();
            StartupController.TerminateMapi();
            controller.Dispose();
            index.Dispose();
            if (Directory.Exists(root)) Directory.Delete(root, true);
        }

        /// <summary>A mail index in a folder of its own, for the Outlook and SharePoint builders.</summary>
        internal sealed class MailIndex : Index
        {
            public MailIndex(string directory) : base(new Location(directory), null, Fields()) { this["Outlook"] = @"\"; this["Sharepoint"] = "*"; }
        }

        sealed class Location : IndexLocation
        {
            readonly string directory;
            public Location(string directory) { this.directory = directory; }
            protected override string BuildCompanyName() { return "Test"; }
            protected override string BuildProductName() { return "Mail"; }
            protected override string BuildIndexDirectory() { return directory; }
            protected override string BuildRootDirectory() { return Path.GetDirectoryName(directory); }
            protected override string BuildBackupDirectory() { return directory + "-backup"; }
        }

        /// <summary>The mail fields the builders write, next to the engine's own.</summary>
        static FieldConfigurationDictionary Fields()
        {
            var fields = FieldConfigurationDictionary.Create();
            foreach (string name in "From To Cc Bcc Subject Normalised_Subject SenderEmailAddress ToEmailAddresses CcEmailAddresses BccEmailAddresses Comment Attachments Categories MessageClass AppointmentLocation RecurrencePattern ConversationID FiledBy".Split(' '))
                fields[name] = new FieldConfiguration(Field.Store.YES, Field.Index.ANALYZED, Field.TermVector.NO, FieldType.Text, CompressionType.Uncompressed, LoadType.Lazy, QueryFieldType.NonDefault, SimilarityFieldType.Yes, fields["Body"].Analyzer);
            foreach (var (name, type) in new[] { ("SentDate", FieldType.DateTime), ("AppointmentStartTime", FieldType.DateTime), ("AppointmentEndTime", FieldType.DateTime), ("EmbeddedAttachments", FieldType.Long), ("NonEmbeddedAttachments", FieldType.Long), ("Recurring", FieldType.Int), ("AllDayEvent", FieldType.Int), ("Encrypted", FieldType.Int) })
                fields[name] = new FieldConfiguration(Field.Store.YES, Field.Index.ANALYZED, Field.TermVector.NO, type, CompressionType.Uncompressed, LoadType.Lazy, QueryFieldType.NonDefault, SimilarityFieldType.No, fields["LastWriteTime"].Analyzer);
            return fields;
        }

        static void Eml(string path, string subject, string body, DateTime date, string attachment = null)
        {
            var message = new MimeMessage();
            message.From.Add(MailboxAddress.Parse("Ann Lee <ann.lee@example.com>"));
            message.To.Add(MailboxAddress.Parse("Bob Kerr <bob.kerr@example.com>"));
            message.Subject = subject;
            message.Date = date;
            var builder = new BodyBuilder { TextBody = body };
            if (attachment != null) builder.Attachments.Add(attachment, Encoding.ASCII.GetBytes("%PDF-1.4"));
            message.Body = builder.ToMessageBody();
            message.WriteTo(path);
        }

        static Outlook.OutlookItem Mail(string subject, string body, DateTime sentOn)
        {
            var mail = (Outlook.OutlookItem)new Outlook.Application().CreateItem(Outlook.OlItemType.olMailItem);
            mail.SenderName = "Carl Diaz";
            mail.SenderEmailAddress = "carl.diaz@example.com";
            mail.To = "dana.reyes@example.com";
            mail.Subject = subject;
            mail.Body = body;
            mail.Sent = true;
            mail.SentOn = sentOn;
            return mail;
        }

        /// <summary>A folder with a MIME mail, an Outlook mail and a file that is no mail.</summary>
        string MailFolder()
        {
            string folder = root + "mail" + Sep;
            Directory.CreateDirectory(folder);
            Eml(folder + "inspection.eml", "Crane inspection", "The harbour crane passed its inspection.", new DateTime(2020, 1, 10, 9, 0, 0, DateTimeKind.Utc), "report.pdf");
            Mail("RE: Invoice", "Invoice for the harbour works.", new DateTime(2021, 3, 5, 9, 0, 0)).SaveAs(folder + "invoice.msg", Outlook.OlSaveAsType.olMSG);
            File.WriteAllText(folder + "notes.txt", "harbour notes");
            IndexFolder(folder);
            return folder;
        }

        void IndexFolder(string folder)
        {
            using (var indexer = new FileProtocolIndexer(index, new[] { new ValvaRo.Search.Location("File", folder, Sep) }))
                Run(indexer);
        }

        void Run(Indexer indexer)
        {
            indexer.Announce += (s, e) => { if (e.Message.ReportLevel >= ReportLevelType.Warning) reports.Add(e.Message.Message + " " + e.Message.Data); };
            indexer.Execute();
            Assert.False(indexer.Failed, string.Join("\n", reports));
            index.RefreshSearcher();
        }

        static ReadOnlyCollection<Metadata> Run(QueryProcessor runner)
        {
            var processor = new SynchronousQueryProcessor(runner);
            processor.Execute();
            return processor.Results;
        }

        List<string> Search(Cyredor.Search.QueryBuilder query)
        {
            using (var runner = new QueryRunner(index, query))
                return Run(runner).Select(d => d.ItemName).OrderBy(n => n).ToList();
        }

        static Metadata Load(Metadata hit, params string[] fields)
        {
            hit.LoadDocument(fields.Concat(new[] { "Protocol", "Location" }).ToList());
            return hit;
        }

        [Fact]
        public void FileProtocolIndexer_BuildsTheEmlAndMsgMailOfAFolder()
        {
            MailFolder();
            List<Metadata> hits;
            using (var runner = new QueryAllDocumentsRunner(index))
                hits = Run(runner).OrderBy(h => h.ItemName).ToList();

            Assert.Equal(new[] { "inspection.eml", "invoice.msg" }, hits.Select(h => h.ItemName));
            Metadata eml = Load(hits[0], "From", "SenderEmailAddress", "To", "Subject", "Attachments", "NonEmbeddedAttachments");
            Assert.Equal(new object[] { "Ann Lee", "ann.lee@example.com", "Bob Kerr", "Crane inspection", "\"report.pdf\" ", 1L },
                new[] { eml["From"], eml["SenderEmailAddress"], eml["To"], eml["Subject"], eml["Attachments"], eml["NonEmbeddedAttachments"] });
            Metadata msg = Load(hits[1], "From", "SenderEmailAddress", "ToEmailAddresses", "Subject", "Normalised_Subject", "MessageClass", "Encrypted");
            Assert.Equal(new object[] { "Carl Diaz", "carl.diaz@example.com", "dana.reyes@example.com ", "RE: Invoice", "Invoice", "IPM.Note", 0 },
                new[] { msg["From"], msg["SenderEmailAddress"], msg["ToEmailAddresses"], msg["Subject"], msg["Normalised_Subject"], msg["MessageClass"], msg["Encrypted"] });
        }

        [Fact]
        public void QueryBuilder_FindsMailByTextSenderRecipientSubjectDateAndSize_WithHighlighting()
        {
            string folder = MailFolder();
            var all = new[] { new ValvaRo.Search.Location("File", folder, Sep) };
            long emlSize = new FileInfo(folder + "inspection.eml").Length;
            List<string> Find(string field, string words, string after = "minimum", string before = "maximum", long low = 0, long high = long.MaxValue)
            {
                return Search(new QueryBuilder(all, "", new Dictionary<string, string> { { field, words } }, before, after, low, high));
            }

            Assert.Equal(new[] { "inspection.eml", "invoice.msg" }, Find("Body", "harb"));
            Assert.Equal(new[] { "invoice.msg" }, Find("From", "carl"));
            Assert.Equal(new[] { "inspection.eml" }, Find("To", "bob"));
            Assert.Equal(new[] { "invoice.msg" }, Find("ToEmailAddresses", "dana.reyes"));
            Assert.Equal(new[] { "invoice.msg" }, Find("Subject", "invoice"));
            Assert.Equal(new[] { "inspection.eml" }, Find("Body", "harbour", after: "20200101", before: "20200201"));
            Assert.Equal(new[] { "invoice.msg" }, Find("Body", "harbour", after: "20210101"));
            Assert.Equal(new[] { "inspection.eml" }, Find("Body", "harbour", low: 1, high: emlSize));
            Assert.Equal(new[] { "invoice.msg" }, Find("Body", "harbour", low: emlSize + 1));
            Assert.Equal(new[] { "inspection.eml", "invoice.msg" }, Search(new QueryBuilder(all, "", "Subject:crane OR From:carl")));

            using (var runner = new QueryRunner(index, new QueryBuilder(all, "insp", new Dictionary<string, string> { { "Body", "crane" } })))
                Assert.Equal("The harbour [crane] passed its inspection.", new Highlighter(index, "[", "]").Highlight(runner, Run(runner).Single(), "Body"));
        }

        [Fact]
        public void QuerySimilarityRunner_FindsMailLikeAMailOrAText_LeavingOutTheNamesOfPeople()
        {
            string folder = root + "similar" + Sep;
            Directory.CreateDirectory(folder);
            for (int i = 0; i < 5; i++)
                Eml(folder + "quay" + i + ".eml", "Quay " + i, "harbour crane harbour crane quay report " + i, DateTime.UtcNow);
            Eml(folder + "lunch.eml", "Lunch", "lunch menu lunch menu", DateTime.UtcNow);
            IndexFolder(folder);
            QuerySimilarityRunner.Initialise(index);

            // The five most alike, in name order.
            List<string> Similar(QuerySimilarityRunner runner)
            {
                using (runner) return Run(runner).Take(5).Select(d => d.ItemName).OrderBy(n => n).ToList();
            }

            var quays = Enumerable.Range(0, 5).Select(i => "quay" + i + ".eml").ToList();
            Assert.Equal(quays, Similar(new QuerySimilarityRunner(index, new ValvaRo.Search.Location("File", folder + "quay0.eml", Sep), 10)));
            Assert.Equal(quays, Similar(new QuerySimilarityRunner(index, "crane crane harbour harbour", 10)));
            // Every mail is from Ann Lee to Bob Kerr, but names are no likeness.
            Assert.Empty(Similar(new QuerySimilarityRunner(index, "ann lee ann lee bob kerr bob kerr", 10)));
        }

        [Fact]
        public void Builders_AcceptOnlyTheMailTheirProtocolHolds()
        {
            var item = new Func<string, ScannedLocation>(path => new ScannedLocation(new ValvaRo.Search.Location("File", path, Sep), DateTime.UtcNow, 1));
            string[] paths = { "/a/b.MSG", "/a/b.eml", "/a/b.msg.bak", "/a/msg", "/a/b.txt" };

            Assert.Equal(new[] { true, true, false, false, false }, paths.Select(p => new FileProtocolBuilder(index).Acceptable(item(p))));
            Assert.Equal(new[] { true, true, false, false, false }, paths.Select(p => new SharePointProtocolBuilder(index).Acceptable(item(p))));
            Assert.All(paths, p => Assert.True(new OutlookProtocolBuilder(index).Acceptable(item(p))));
        }

        [Fact]
        public void OutlookProtocolIndexer_BuildsTheMailOfAnOutlookFolderByEntryId()
        {
            var session = new Outlook.Application().Session;
            Outlook.Store store = session.Stores.Cast<Outlook.Store>().Single(s => s.FilePath == StoreFile);
            var folder = store.GetRootFolder().Folders.Add("Site " + Guid.NewGuid().ToString("N"), Outlook.OlItemType.olMailItem);
            var mail = Mail("Drawing revision C", "Revision C is on the portal.", DateTime.Now);
            mail.Move(folder);
            Mail("Lunch", "Menu.", DateTime.Now).Move(folder.Folders.Add("Old", Outlook.OlItemType.olMailItem));

            string location = folder.FolderPath + @"\";
            using (var indexer = new OutlookProtocolIndexer(index, new[] { new ValvaRo.Search.Location("Outlook", location, @"\") }))
                Run(indexer);

            var all = new[] { new ValvaRo.Search.Location("Outlook", location, @"\") };
            Assert.Equal(new[] { mail.EntryID }, Search(new QueryBuilder(all, "", new Dictionary<string, string> { { "SenderEmailAddress", "carl.diaz" }, { "Subject", "revision" } })));
            Assert.Single(Search(new QueryBuilder(all, "", new Dictionary<string, string> { { "Body", "menu" } })));
        }
    }
}
