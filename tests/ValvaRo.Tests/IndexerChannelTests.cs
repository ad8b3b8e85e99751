using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Pellenex.ValvaRo.Indexer.Communication;
using ValvaRo.Search;
using Xunit;

namespace ValvaRo.Tests
{
    /// <summary>
    /// The indexer's command channel: SQLite queue files under a temporary communication folder.
    /// </summary>
    public class IndexerChannelTests : IDisposable
    {
        static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);
        readonly string root = Path.Combine(Path.GetTempPath(), "channel-" + Guid.NewGuid().ToString("N"));
        readonly List<Action> owned = new List<Action>();

        public IndexerChannelTests() { Directory.CreateDirectory(root); }

        public void Dispose()
        {
            owned.Reverse();
            owned.ForEach(dispose => dispose());
            if (Directory.Exists(root)) Directory.Delete(root, true);
        }

        T Own<T>(T item) where T : IDisposable { owned.Add(item.Dispose); return item; }

        SqlClient Own(SqlClient client) { owned.Add(client.Dispose); return client; }

        [Fact]
        public void ClientPingIsAnsweredByTheIndexer()
        {
            var server = Own(new SqlServer(root));
            var subscribed = new ManualResetEventSlim();
            ClientType type = ClientType.Other;
            bool oneSearching = false;
            int pinged = 0;
            server.Subscription += (s, e) => { type = e.Type; oneSearching = server.OneSearchingClient; subscribed.Set(); };
            server.PingRequest += (s, e) => pinged = e.Identifier;
            server.Go();

            var client = Own(new SqlClient(ClientType.MmSearch, root));
            var answered = new ManualResetEventSlim();
            client.PingResponse += (s, e) => answered.Set();
            client.Go();
            Assert.True(subscribed.Wait(Wait));
            client.RequestPing();

            Assert.True(answered.Wait(Wait));
            Assert.Equal(Process.GetCurrentProcess().Id, pinged);
            // The indexer's IndexOnlyWhenSearching wake-up tests for this type.
            Assert.Equal(ClientType.SearchingClient, type);
            Assert.True(oneSearching);
        }

        [Fact]
        public void MessagesSentWhileTheQueueIsReadArriveOnceInOrder()
        {
            var owner = Own(SqlCommunicator.Create(root, "Queue"));
            var received = new List<string>();
            owner.MessageReceived += (s, e) => { lock (received) received.Add(e.Message); };
            owner.Listen();
            var sender = Own(SqlCommunicator.Attach(root, "Queue"));
            var sent = new List<string>();
            var clock = Stopwatch.StartNew();

            // Sending goes on until the reader has taken 300, so sends and reads overlap many times.
            while (clock.Elapsed < Wait && received.Count < 300)
            {
                sent.Add(sent.Count.ToString());
                sender.SendMessage(sent.Last());
            }

            while (clock.Elapsed < Wait + Wait && received.Count < sent.Count) Thread.Sleep(100);
            Thread.Sleep(1500);
            lock (received) Assert.Equal(sent, received);
        }

        [Fact]
        public void AListeningQueueWhoseDatabaseFileIsGoneStillStops()
        {
            var owner = SqlCommunicator.Create(root, "Queue");
            owner.Listen();
            File.Delete(Path.Combine(root, "Queue", "queue.s3db"));
            Assert.ThrowsAny<Exception>(() => Own(SqlCommunicator.Attach(root, "Queue")).SendMessage("text"));
            Thread.Sleep(1500);

            var stopping = new Thread(owner.Dispose) { IsBackground = true };
            stopping.Start();

            Assert.True(stopping.Join(Wait));
        }

        [Fact]
        public void IndexerStartRemovesOnlyClientFoldersIdleForADay()
        {
            string stale = ClientFolder(1, DateTime.UtcNow.AddDays(-2)), recent = ClientFolder(2, DateTime.UtcNow.AddHours(-1));

            Own(new SqlServer(root)).Go();

            Assert.False(Directory.Exists(stale));
            Assert.True(Directory.Exists(recent));
        }

        string ClientFolder(int identifier, DateTime written)
        {
            var folder = Path.Combine(root, AbstractServer.BuildClientQueueName(identifier));
            Directory.CreateDirectory(folder);
            var database = Path.Combine(folder, "queue.s3db");
            File.WriteAllText(database, "");
            File.SetLastWriteTimeUtc(database, written);
            return folder;
        }

        [Fact]
        public void BroadcastDropsAClientWhoseQueueIsGoneAndStillReachesTheOthers()
        {
            var server = Own(new SqlServer(root));
            var subscribed = new CountdownEvent(2);
            server.Subscription += (s, e) => subscribed.Signal();
            server.Go();
            // A client that subscribed and then vanished with its queue folder.
            Own(SqlCommunicator.Attach(root, AbstractServer.QueueName)).SendMessage(AbstractServer.CreateSubscribeCommand(77, ClientType.Searcher));
            var client = Own(new SqlClient(ClientType.MmSearch, root));
            var committed = new ManualResetEventSlim();
            client.IndexCommitted += (s, e) => committed.Set();
            client.Go();
            Assert.True(subscribed.Wait(Wait));
            Assert.Equal(2, server.NumberOfSearchingClients);

            server.NotifyIndexCommitted();

            Assert.True(committed.Wait(Wait));
            Assert.Equal(1, server.NumberOfSearchingClients);
        }

        [Fact]
        public void MovedDocumentsReachTheIndexerAsOneBatchWithTheirProtocolSeparator()
        {
            var server = Own(new SqlServer(root));
            DocumentsRedirectedEventArgs moved = null;
            server.DocumentsMoved += (s, e) => { moved = e; server.NotifyTaskCompleted(e.Identifier); };
            server.Go();
            var client = Own(new SqlClient(ClientType.Commanding, root));
            var completed = new ManualResetEventSlim();
            client.TaskCompleted += (s, e) => completed.Set();
            client.Go();

            client.RequestDocumentsMoved(
                new[] { new Location("Sharepoint", "site*docs*a:b.msg", "*"), new Location("File", @"C:\mail\c.msg", @"\") },
                new Location("Sharepoint", "site*archive", "*"));

            Assert.True(completed.Wait(Wait));
            Assert.Equal("site*archive", moved.Destination.Path);
            Assert.Equal("*", moved.Destination.FolderSeparator);
            Assert.Equal(new[] { "Sharepoint site*docs*a:b.msg *", @"File C:\mail\c.msg \" },
                moved.Locations.Select(l => l.Protocol + " " + l.Path + " " + l.FolderSeparator));
        }
    }
}
