using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Common.Registry;
using Cyredor.Search;
using Microsoft.Win32;
using Pellenex.ValvaRo.Indexer.Communication;
using Pellenex.ValvaRo.Indexer.Components;
using Xunit;
using IndexLocation = ValvaRo.Search.Utilities.IndexLocation;
using Outlook = Microsoft.Office.Interop.Outlook;
using SearchIndex = ValvaRo.Search.Utilities.Index;

namespace ValvaRo.Tests
{
    /// <summary>
    /// The background indexer over a used filing location of the stores database: it indexes the folder, answers
    /// clients on its command channel and publishes its statistics. Index, queues and logs live under temp folders.
    /// </summary>
    [Collection("StoresDb")]
    public class BackgroundIndexerTests : IDisposable
    {
        static readonly TimeSpan Wait = TimeSpan.FromSeconds(60);
        readonly string savedDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        readonly string temp = Path.Combine(Path.GetTempPath(), "indexer-" + Guid.NewGuid().ToString("N"));
        readonly string mails;

        public BackgroundIndexerTests()
        {
            // Mono takes LocalApplicationData (the indexer's logs) from XDG_DATA_HOME.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(temp, "data"));
            mails = Path.Combine(temp, "mails") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(mails);
            WriteMail("quay", "Quayside drawings");
            string guid = Guid.NewGuid().ToString();
            StoresDatabase.SaveCollection("Indexed", false, StoresDatabase.Store(guid, "Mails", mails));
            var manager = StoresDatabase.LoadManager();
            // The indexer takes only used locations unless told otherwise.
            manager.PinUnused(new[] { manager.GetFilingLocation(guid) });
            // The mail builders read through the running Outlook's profile, which holds a store.
            ((Outlook.NameSpaceClass)new Outlook.Application().Session).AddStore(Path.Combine(temp, "profile.pst"));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", savedDataHome);
            try { Directory.Delete(temp, true); } catch (IOException) { }
        }

        void WriteMail(string name, string subject)
        {
            File.WriteAllText(mails + name + ".eml",
                "From: Ann <ann@example.com>\r\nTo: Bob <bob@example.com>\r\nSubject: " + subject + "\r\n" +
                "Date: Mon, 02 Mar 2020 10:00:00 +0000\r\nMessage-ID: <" + name + "@example.com>\r\n\r\n" + subject + " attached.\r\n");
        }

        [Fact]
        public void TheIndexerIndexesTheConfiguredFolderAndASearchingClientFindsTheMail()
        {
            Run(indexer =>
            {
                var subscribed = new ManualResetEventSlim();
                indexer.ServerCommunicator.Subscription += (s, e) => subscribed.Set();
                var client = new SqlClient(ClientType.MmSearch, ((IndexLocation)indexer.IndexerDelivery.IndexData.Location).CommunicationDirectory);
                try
                {
                    var committed = new AutoResetEvent(false);
                    client.TaskCompleted += (s, e) => committed.Set();
                    client.Go();
                    Assert.True(subscribed.Wait(Wait));

                    // The client files a mail and tells the indexer, which builds it, commits and answers.
                    WriteMail("wharf", "Wharf drawings");
                    client.RequestDocumentsAdded(new[] { new ValvaRo.Search.Location("File", mails + "wharf.eml", Path.DirectorySeparatorChar.ToString()) });
                    var clock = System.Diagnostics.Stopwatch.StartNew();
                    while (!Search("wharf").Any() && clock.Elapsed < Wait)
                        committed.WaitOne(Wait);

                    Assert.Equal(new[] { mails + "quay.eml", mails + "wharf.eml" }, Search("drawings").OrderBy(path => path));
                }
                finally
                {
                    client.Dispose();
                }
            });
        }

        [Fact]
        public void TheIndexerPublishesItsStatisticsToClientsAndStopsWithoutALicence()
        {
            string queues;
            using (Index index = SearchIndex.Create())
                queues = ((IndexLocation)index.Location).CommunicationDirectory;
            using (new Pellenex.ValvaRo.BackgroundIndexer.StartupController("ValvaRo", typeof(Pellenex.ValvaRo.BackgroundIndexer.Program).Assembly))
            using (var indexer = new Pellenex.ValvaRo.BackgroundIndexer.Indexer())
            {
                var running = new Thread(indexer.Execute);
                running.Start();
                try
                {
                    // A client reads the statistics as the status window and the search program do; the search
                    // program waits for them to show the index migration over.
                    IndexStatistics statistics = null;
                    var clock = System.Diagnostics.Stopwatch.StartNew();
                    while ((statistics == null || statistics.MigratorRunning) && clock.Elapsed < Wait)
                    {
                        statistics = (IndexStatistics)new DataCommunicator(queues).Deserialize();
                        Thread.Sleep(50);
                    }

                    Assert.NotNull(statistics);
                    Assert.False(statistics.MigratorRunning);
                }
                finally
                {
                    // No ValvaRo add-in publishes the protection memory here, so the licence check stops the indexer.
                    Assert.True(running.Join(Wait));
                }
            }
        }

        [Fact]
        public void IndexingOnlyWhenSearchingWaitsForASearchingClient()
        {
            using (var mirror = Registry.CurrentUser.CreateSubKey(MirroredSettings.MirrorPath))
                mirror.SetValue("IndexOnlyWhenSearching", "1");
            try
            {
                Run(indexer =>
                {
                    string queues = ((IndexLocation)indexer.IndexerDelivery.IndexData.Location).CommunicationDirectory;
                    var subscribed = new AutoResetEvent(false);
                    var available = new ManualResetEventSlim();
                    indexer.ServerCommunicator.Subscription += (s, e) => subscribed.Set();
                    indexer.IndexerBecameAvailable += (s, e) => available.Set();
                    // The server knows a client by its process, so the two clients come one after the other.
                    var commanding = new SqlClient(ClientType.Commanding, queues);
                    try
                    {
                        commanding.Go();
                        Assert.True(subscribed.WaitOne(Wait));
                        Assert.False(available.Wait(TimeSpan.FromSeconds(2)));
                    }
                    finally
                    {
                        commanding.Dispose();
                    }

                    var searching = new SqlClient(ClientType.MmSearch, queues);
                    try
                    {
                        searching.Go();
                        Assert.True(available.Wait(Wait));
                    }
                    finally
                    {
                        searching.Dispose();
                    }
                });
            }
            finally
            {
                using (var mirror = Registry.CurrentUser.CreateSubKey(MirroredSettings.MirrorPath))
                    mirror.DeleteValue("IndexOnlyWhenSearching", false);
            }
        }

        [Fact]
        public void ASecondBackgroundIndexerDoesNotStartWhileOneRuns()
        {
            var program = typeof(Pellenex.ValvaRo.BackgroundIndexer.Program);
            using (var first = new Pellenex.ValvaRo.BackgroundIndexer.StartupController("ValvaRo", program.Assembly))
            {
                Assert.False(first.Blocked);
                var second = new Thread(() => Pellenex.ValvaRo.BackgroundIndexer.Program.Main(new string[0]));
                second.Start();

                Assert.True(second.Join(Wait));
                // The indexer opens its log as it starts; the blocked one never did.
                Assert.False(Directory.Exists(Path.Combine(temp, "data", "brineLix", "ValvaRo", "Logs")));
            }
        }

        [Fact]
        public void AFinitePauseOfAPausedIndexerSendsTheClientsNoSecondPausedNotice()
        {
            Run(indexer =>
            {
                var subscribed = new ManualResetEventSlim();
                var pinged = new ManualResetEventSlim();
                var pausedOnce = new ManualResetEventSlim();
                int paused = 0;
                indexer.ServerCommunicator.Subscription += (s, e) => subscribed.Set();
                indexer.ServerCommunicator.PingRequest += (s, e) => pinged.Set();
                // The server reports each paused notice it broadcasts to its clients.
                indexer.Announce += (s, e) => { if (e.Message.Message == "Indexer paused (broadcast)") { Interlocked.Increment(ref paused); pausedOnce.Set(); } };
                var client = new SqlClient(ClientType.Commanding, ((IndexLocation)indexer.IndexerDelivery.IndexData.Location).CommunicationDirectory);
                try
                {
                    client.Go();
                    Assert.True(subscribed.Wait(Wait));

                    // The pause waits for the indexer's current work; the finite pause follows it, and the ping
                    // comes after both.
                    client.RequestPauseServer();
                    Assert.True(pausedOnce.Wait(Wait));
                    client.RequestPauseServerFinite();
                    client.RequestPing();

                    Assert.True(pinged.Wait(Wait));
                    Assert.Equal(1, paused);
                }
                finally
                {
                    client.Dispose();
                }
            });
        }

        [Fact]
        public void IndexServerNotificationsGoOutForEveryLocationOfATickWhenOneFails()
        {
            // A port with nothing listening: every notification fails at once.
            var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var notified = new List<string>();
            using (var tuning = IndexerTuning.Create())
            using (var notification = new IndexServerNotification(TimeSpan.FromMilliseconds(100), "http", "127.0.0.1", port))
            {
                notification.Announce += (s, e) => { lock (notified) if (e.Message.Message == "Notifying index server") notified.Add(e.Message.Data); };
                foreach (string name in new[] { "Tenders", "Minutes" })
                {
                    var location = Location(tuning, name);
                    location.UpdateMostRecentIndexItemTime(DateTime.UtcNow);
                    notification.AddNotification(location);
                }

                notification.Start();
                var clock = System.Diagnostics.Stopwatch.StartNew();
                while (notified.Count < 2 && clock.Elapsed < TimeSpan.FromSeconds(10))
                    Thread.Sleep(100);
            }

            lock (notified) Assert.Equal(new[] { "Minutes", "Tenders" }, notified.OrderBy(name => name));
        }

        [Fact]
        public void EachLocationTimesItsOwnItemBuilds()
        {
            using (var tuning = IndexerTuning.Create())
            {
                IndexerFilingLocation first = Location(tuning, "Tenders"), second = Location(tuning, "Minutes");

                // The builder times items of two locations that overlap.
                first.StartBuildItemTimer();
                Thread.Sleep(300);
                second.StartBuildItemTimer();
                first.StopBuildItemTimer();
                second.StopBuildItemTimer();

                Assert.True(first.LastItemBuildTime >= TimeSpan.FromMilliseconds(250), first.LastItemBuildTime.ToString());
                Assert.True(second.LastItemBuildTime < first.LastItemBuildTime);
            }
        }

        [Fact]
        public void TheStatisticsQueueReadsBackTheIndexersStatisticsAndNoOtherType()
        {
            var communicator = new DataCommunicator(Path.Combine(temp, "queues"));
            communicator.Create();
            using (var tuning = IndexerTuning.Create())
            {
                var statistics = new IndexStatistics(tuning);
                var location = Location(tuning, "Tenders");
                location.StartBuildItemTimer();
                location.StopBuildItemTimer();
                location.LastBuilt = new ScannedLocation(new ValvaRo.Search.Location("File", @"C:\Tenders\a.eml", @"\"), DateTime.UtcNow, 5);
                statistics.ReplaceFilingLocations(new[] { location });
                communicator.Serialize(statistics);

                Assert.Equal("Tenders", ((IndexStatistics)communicator.Deserialize()).FilingLocations.Single().Description);
            }

            // Any process may write the queue file; a record of another type is not read.
            communicator.Serialize(new System.Collections.ArrayList { "Tenders" });
            Assert.Throws<System.Runtime.Serialization.SerializationException>(() => communicator.Deserialize());
        }

        [Fact]
        public void ACopiedLocationKeepsItsOwnBuildTimesAndIsRefreshedFromItsSource()
        {
            using (var tuning = IndexerTuning.Create())
            {
                var source = Location(tuning, "Tenders");
                source.StartBuildItemTimer();
                source.StopBuildItemTimer();
                var copy = new IndexerFilingLocation(source);

                // Refreshing the copy from its source keeps the source's history in both.
                copy.UpdateFrom(source);
                Assert.Equal(source.ItemBuildTimes, copy.ItemBuildTimes);
                Assert.Single(source.ItemBuildTimes);

                copy.ResetCounters();
                Assert.Single(source.ItemBuildTimes);
            }
        }

        [Fact]
        public void OnlyActiveLocationsNotInsideAnotherAreShownActive()
        {
            using (var tuning = IndexerTuning.Create())
            {
                IndexerFilingLocation tenders = Location(tuning, "Tenders"), old = Location(tuning, @"Tenders\Old"), minutes = Location(tuning, "Minutes");

                // The scanner marks its active locations as it starts; one inside another is scanned with its parent.
                IndexerFilingLocationManager.RunLocationSubordinateStartAdjustments(new[] { tenders, old, minutes }, new[] { tenders, old });

                Assert.Equal(new[] { true, false, false }, new[] { tenders.Active, old.Active, minutes.Active });
            }
        }

        static IndexerFilingLocation Location(IndexerTuning tuning, string name) =>
            new IndexerFilingLocation(tuning, new Pellenex.ValvaRo.Locations.FilingLocation(Guid.NewGuid().ToString(), 0L, "Indexed", name, "File", @"C:\" + name + @"\", @"\", DateTime.UtcNow));

        /// <summary>Runs the indexer as the background indexer does, from MAPI start to stop, around the action.</summary>
        static void Run(Action<CombinedIndexer> action)
        {
            using (new StartupController())
            {
                CombinedIndexer.InitialiseMapi();
                try
                {
                    using (var indexer = new CombinedIndexer())
                    {
                        var listening = new ManualResetEventSlim();
                        indexer.CommunicatorBecameAvailable += (s, e) => listening.Set();
                        var running = new Thread(indexer.Execute);
                        running.Start();
                        try
                        {
                            // The indexer clears its queue as it starts to listen, so clients come after.
                            Assert.True(listening.Wait(Wait));
                            action(indexer);
                        }
                        finally
                        {
                            indexer.Stop();
                            Assert.True(running.Join(Wait));
                        }
                    }
                }
                finally
                {
                    CombinedIndexer.TerminateMapi();
                }
            }
        }

        /// <summary>Searches the product index as a searching client does, for mails in the location.</summary>
        List<string> Search(string terms)
        {
            var found = new List<string>();
            using (Index index = SearchIndex.Create())
            {
                var location = new ValvaRo.Search.Location("File", mails, Path.DirectorySeparatorChar.ToString());
                var runner = new QueryRunner(index, new Cyredor.Search.Mm.QueryBuilder(new[] { location }, string.Empty, terms));
                runner.ProcessHit += (s, e) => found.Add(e.Item.DocumentLocation.Path);
                runner.Execute();
            }
            return found;
        }
    }
}
