using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using Cyredor.Search;
using Lucene.Net.Index;
using Pellenex.Diagnostics;
using ValvaRo.Search;
using Xunit;
using Index = Cyredor.Search.Index;

namespace ValvaRo.Tests
{
    public class SearchEngineTests : IDisposable
    {
        static readonly string Sep = Path.DirectorySeparatorChar.ToString();
        readonly string root = Path.Combine(Path.GetTempPath(), "search-" + Guid.NewGuid().ToString("N"));
        readonly List<IDisposable> owned = new List<IDisposable>();
        readonly List<string> errors = new List<string>();

        public void Dispose()
        {
            owned.Reverse();
            owned.ForEach(d => d.Dispose());
            if (Directory.Exists(root)) Directory.Delete(root, true);
        }

        sealed class TempIndexLocation : IndexLocation
        {
            readonly string indexDirectory, backupDirectory;
            public TempIndexLocation(string indexDirectory, string backupDirectory) { this.indexDirectory = indexDirectory; this.backupDirectory = backupDirectory; }
            protected override string BuildCompanyName() { return "Test"; }
            protected override string BuildProductName() { return "Search"; }
            protected override string BuildIndexDirectory() { return indexDirectory; }
            protected override string BuildRootDirectory() { return Path.GetDirectoryName(indexDirectory); }
            protected override string BuildBackupDirectory() { return backupDirectory; }
        }

        /// <summary>Builds text files the way 002's FileProtocolBuilder builds mail files.</summary>
        sealed class TextBuilder : AbstractBuilder, IBuilder
        {
            readonly Index index;
            public TextBuilder(Index index) { this.index = index; }
            public event EventHandler<ReportEventArgs> Announce { add { } remove { } }
            public void Initialise() { }
            public void Terminate() { }
            public bool Acceptable(ScannedLocation item) { return item.Path.EndsWith(".txt", StringComparison.Ordinal); }
            public Metadata Build(ScannedLocation item)
            {
                var document = new Metadata(index);
                AddScannedInformation(document, item);
                document["Body"] = File.ReadAllText(item.Path);
                return document;
            }
        }

        /// <summary>Scans and builds the "File" protocol, as 002's FileProtocolIndexer does.</summary>
        sealed class TextIndexer : Indexer
        {
            public TextIndexer(Index index, IEnumerable<Location> folders) : base(index, folders) { }
            protected override void AttachScannerDelegates()
            {
                if (!Finish) QueueScanner.Add(new FileProtocolScanner(IndexData["File"]));
                base.AttachScannerDelegates();
            }
            protected override void AttachBuilderDelegates()
            {
                if (!Finish) QueueBuilder.Add("File", new TextBuilder(IndexData));
                base.AttachBuilderDelegates();
            }
        }

        /// <summary>Body words (each a prefix or exact match, all required) or raw query text, as 002's QueryBuilder gives.</summary>
        sealed class TextQuery : QueryBuilder
        {
            readonly string text; readonly bool raw; readonly string newestFirst;
            public TextQuery(IEnumerable<Location> locations, string itemName, string text, bool raw = false, string newestFirst = null)
                : base(locations, itemName) { this.text = text; this.raw = raw; this.newestFirst = newestFirst; }
            protected override string BuildQueryContents() { return raw ? text : BuildMatches("Body", text); }
            protected override ReadOnlyCollection<Tuple<string, bool>> BuildSortContents()
            {
                var sort = new List<Tuple<string, bool>>(base.BuildSortContents());
                if (newestFirst != null) sort.Add(Tuple.Create(newestFirst, true));
                return sort.AsReadOnly();
            }
        }

        string Folder(string name) { return Path.Combine(root, name) + Sep; }

        Location FolderLocation(string path) { return new Location("File", path, Sep); }

        Index NewIndex(string indexName, string backupName = "backup")
        {
            var index = new Index(new TempIndexLocation(Path.Combine(root, indexName), Folder(backupName)), null, FieldConfigurationDictionary.Create());
            owned.Add(index);
            return index;
        }

        static void Write(string path, string text, DateTime? lastWriteUtc = null)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            if (lastWriteUtc.HasValue) File.SetLastWriteTimeUtc(path, lastWriteUtc.Value);
        }

        void RunIndexer(Index index, string folder)
        {
            using (var indexer = new TextIndexer(index, new[] { FolderLocation(folder) }))
            {
                indexer.Announce += (s, e) => { if (e.Message.ReportLevel >= ReportLevelType.Error) errors.Add(e.Message.Message + " " + e.Message.Data); };
                indexer.Execute();
                Assert.False(indexer.Failed, string.Join("\n", errors));
            }
            index.RefreshSearcher();
        }

        static ReadOnlyCollection<Metadata> Run(QueryProcessor runner)
        {
            var processor = new SynchronousQueryProcessor(runner);
            processor.Execute();
            return processor.Results;
        }

        List<string> Search(Index index, QueryBuilder query, bool inResultOrder = false)
        {
            using (var runner = new QueryRunner(index, query))
            {
                var names = Run(runner).Select(d => d.ItemName);
                return (inResultOrder ? names : names.OrderBy(n => n)).ToList();
            }
        }

        string IndexMail()
        {
            string docs = Folder("docs");
            Write(docs + "alpha.txt", "The harbour crane lifted the container.");
            Write(docs + "beta.txt", "Invoice for the crane rental.");
            Write(docs + "skip.dat", "crane crane");
            Write(docs + "sub" + Sep + "gamma.txt", "Minutes of the harbour meeting.");
            RunIndexer(NewIndex("index"), docs);
            return docs;
        }

        [Fact]
        public void Indexer_ScansFolderTree_AndQueryRunnerFindsItemsByWordsAndLocation()
        {
            string docs = IndexMail();
            Index index = owned.OfType<Index>().Single();
            var all = new[] { FolderLocation(docs) };

            Assert.Equal(new[] { "alpha.txt", "beta.txt" }, Search(index, new TextQuery(all, "", "crane")));
            Assert.Equal(new[] { "alpha.txt" }, Search(index, new TextQuery(all, "", "harb crane")));
            Assert.Equal(new[] { "gamma.txt" }, Search(index, new TextQuery(new[] { FolderLocation(docs + "sub" + Sep) }, "", "harbour")));
            Assert.Equal(new[] { "beta.txt" }, Search(index, new TextQuery(all, "BET", "")));

            using (var runner = new QueryRunner(index, new TextQuery(all, "", "rental")))
            {
                Metadata hit = Run(runner).Single();
                hit.LoadDocument(new List<string> { "Protocol", "Location", "LastWriteTime", "Size", "Body" });
                var file = new FileInfo(docs + "beta.txt");
                Assert.Equal("Invoice for the crane rental.", hit["Body"]);
                Assert.Equal(file.Length, hit.Size);
                Assert.Equal(file.LastWriteTimeUtc.Ticks / TimeSpan.TicksPerSecond, hit.LastUpdated.Ticks / TimeSpan.TicksPerSecond);
                Assert.Equal("Invoice for the crane [rental].", new Highlighter(index, "[", "]").Highlight(runner, hit, "Body"));
            }
        }

        [Fact]
        public void Indexer_SecondRun_DropsDeletedFilesAndRebuildsChangedOnes()
        {
            string docs = IndexMail();
            Index index = owned.OfType<Index>().Single();
            File.Delete(docs + "alpha.txt");
            Write(docs + "beta.txt", "Invoice for the forklift.", DateTime.UtcNow.AddHours(1));

            RunIndexer(index, docs);

            var all = new[] { FolderLocation(docs) };
            Assert.Empty(Search(index, new TextQuery(all, "", "crane")));
            Assert.Equal(new[] { "beta.txt" }, Search(index, new TextQuery(all, "", "forklift")));
            using (var runner = new QueryAllDocumentsRunner(index))
                Assert.Equal(2, Run(runner).Count);
        }

        [Fact]
        public void Metadata_ReadsAFieldsNewValueAfterItIsChanged()
        {
            string docs = IndexMail();
            Index index = owned.OfType<Index>().Single();
            using (var runner = new QueryRunner(index, new TextQuery(new[] { FolderLocation(docs) }, "", "rental")))
            {
                Metadata hit = Run(runner).Single();
                hit.LoadDocument(new List<string> { "Protocol", "Location", "Body" });
                Assert.Equal("Invoice for the crane rental.", hit["Body"]);
                hit.ChangeFields("Body", "Invoice for the forklift.");
                Assert.Equal("Invoice for the forklift.", hit["Body"]);
            }
        }

        [Fact]
        public void QuerySimilarityRunner_RanksItemsSharingTermsWithAnItemOrAText()
        {
            string docs = Folder("docs");
            for (int i = 0; i < 6; i++)
                Write(docs + "harbour" + i + ".txt", "harbour crane harbour crane quay report " + i);
            Write(docs + "other.txt", "lunch menu lunch menu");
            Index index = NewIndex("index");
            RunIndexer(index, docs);

            List<string> Similar(QuerySimilarityRunner runner)
            {
                using (runner) return Run(runner).Select(d => d.ItemName).ToList();
            }

            List<string> byItem = Similar(new QuerySimilarityRunner(index, new Location("File", docs + "harbour0.txt", Sep), 10));
            Assert.Equal(6, byItem.Count);
            Assert.DoesNotContain("other.txt", byItem);
            List<string> byText = Similar(new QuerySimilarityRunner(index, "crane crane harbour harbour", 10));
            Assert.Equal(6, byText.Count);
        }

        [Fact]
        public void IndexBackup_WritesCsvPerItem_AndIndexRestoreRebuildsAFreshIndex()
        {
            string docs = IndexMail();
            Index index = owned.OfType<Index>().Single();
            using (var backup = new IndexBackup(index)) backup.Execute();
            Assert.Equal(3, Directory.GetFiles(Folder("backup"), "*.csv", SearchOption.AllDirectories).Length);

            Index restored = NewIndex("restored");
            var maintenance = new IndexMaintenance(restored);
            maintenance.VerifyIndex();
            using (var restore = new IndexRestore(restored)) restore.Execute();
            restored.RefreshSearcher();
            Assert.True(maintenance.CheckIndexHealth());
            Assert.InRange(maintenance.RetrieveIndexLastUpdatedTime(), DateTime.UtcNow.AddMinutes(-5), DateTime.UtcNow.AddMinutes(1));

            var all = new[] { FolderLocation(docs) };
            Assert.Equal(new[] { "alpha.txt", "beta.txt" }, Search(restored, new TextQuery(all, "", "crane")));
            using (var runner = new QueryRunner(restored, new TextQuery(all, "", "rental")))
            {
                Metadata hit = Run(runner).Single();
                Assert.Equal(docs + "beta.txt", hit.DocumentLocation.Path);
                Assert.Equal(new FileInfo(docs + "beta.txt").Length, hit.Size);
            }
        }

        [Fact]
        public void IndexMutex_HoldsOtherHoldersOfTheSameIndexUntilReleased()
        {
            var location = new TempIndexLocation(Path.Combine(root, "index"), Folder("backup"));
            var first = new IndexMutex(location);
            first.Obtain();
            var obtained = new ManualResetEvent(false);
            var other = new Thread(() => { using (var second = new IndexMutex(location)) { second.Obtain(); obtained.Set(); second.Release(); } }) { IsBackground = true };
            other.Start();

            Assert.False(obtained.WaitOne(300));
            first.Release();
            Assert.True(obtained.WaitOne(5000));
            other.Join();
        }

        [Fact]
        public void RangeClauses_MatchNumbersAndDatesByValueNotText()
        {
            string docs = Folder("docs");
            Write(docs + "nine.txt", new string('a', 9), new DateTime(2020, 1, 10, 0, 0, 0, DateTimeKind.Utc));
            Write(docs + "hundred.txt", new string('b', 100), new DateTime(2020, 2, 10, 0, 0, 0, DateTimeKind.Utc));
            Write(docs + "thousand.txt", new string('c', 1000), DateTime.UtcNow);
            Index index = NewIndex("index");
            RunIndexer(index, docs);
            var all = new[] { FolderLocation(docs) };
            List<string> Raw(string query) { return Search(index, new TextQuery(all, "", query, raw: true)); }

            Assert.Equal(new[] { "hundred.txt", "nine.txt" }, Raw("Size:[0000000009 TO 0000000100]"));
            Assert.Equal(new[] { "hundred.txt" }, Raw("Size:{9 TO 1000}"));
            Assert.Equal(new[] { "hundred.txt" }, Raw("Size:100"));
            Assert.Equal(new[] { "hundred.txt", "nine.txt" }, Raw("LastWriteTime:[202001 TO 20200301]"));
            Assert.Equal(new[] { "thousand.txt" }, Raw("LastWriteTime:[-1d TO tomorrow]"));
            Assert.Equal(new[] { "thousand.txt", "hundred.txt", "nine.txt" },
                Search(index, new TextQuery(all, "", "Size:[1 TO 5000]", raw: true, newestFirst: "LastWriteTime"), inResultOrder: true));
        }

        [Fact]
        public void NumericQueryFactory_LeavesUnparsableOrTextFieldsToTheTextParser()
        {
            FieldConfigurationDictionary fields = FieldConfigurationDictionary.Create();

            Assert.Null(NumericQueryFactory.Create(fields, new Term("Size", "big")));
            Assert.Null(NumericQueryFactory.Create(fields, new Term("Body", "12")));
            Assert.Null(NumericQueryFactory.Create(fields, "Size", "1", "*", true));
            Assert.NotNull(NumericQueryFactory.Create(fields, "LastWriteTime", "minimum", "today", true));
            Assert.Throws<ArgumentNullException>(() => NumericQueryFactory.Create(fields, "Size", "", "5", true));
        }

        [Fact]
        public void FolderAnalyzer_SplitsMailAndFilePathsIntoLowerCaseFolders()
        {
            var terms = new List<string>();
            using (var stream = new FolderAnalyzer().GetTokenStream("Location", new StringReader(@"\Mailbox\Inbox/Q1 Report.msg")))
            {
                var term = stream.AddAttribute<Lucene.Net.Analysis.TokenAttributes.ICharTermAttribute>();
                stream.Reset();
                while (stream.IncrementToken()) terms.Add(term.ToString());
                stream.End();
            }

            Assert.Equal(new[] { "mailbox", "inbox", "q1 report.msg" }, terms);
        }

        [Fact]
        public void LocationsQueryText_GroupsPathsUnderTheirProtocol()
        {
            var locations = new List<Location>
            {
                new Location("File", "/a/", "/"), new Location("Outlook", @"\Inbox\", @"\"), new Location("File", "/b/", "/")
            };

            Assert.Equal(@"(Protocol:""File"" AND (Location:""\/a\/"" OR Location:""\/b\/"")) OR (Protocol:""Outlook"" AND (Location:""\\Inbox\\""))",
                Searcher.BuildLocationsQueryText(locations.AsReadOnly()));
        }
    }
}
