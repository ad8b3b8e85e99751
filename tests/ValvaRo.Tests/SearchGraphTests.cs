using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cyredor.Search;
using Pellenex.ValvaRo.Search.Graph;
using ValvaRo.Search;
using ValvaRo.Search.Utilities;
using Xunit;
using CyIndex = Cyredor.Search.Index;
using QueryBuilder = ValvaRo.Search.Utilities.QueryBuilder;
using QueryRunner = Cyredor.Search.QueryRunner;

namespace ValvaRo.Tests
{
    /// <summary>The social map's who-mails-whom graph (077), built from the hits of a search over a temp index.</summary>
    public class SearchGraphTests : IDisposable
    {
        readonly Location Inbox = new Location("Outlook", @"\Mailbox\Inbox\", @"\");
        readonly string root = Path.Combine(Path.GetTempPath(), "graph-" + Guid.NewGuid().ToString("N"));
        readonly CyIndex index;

        public SearchGraphTests() { index = CustomIndex.Create(new CustomIndexLocation(root)); }

        public void Dispose()
        {
            index.Dispose();
            if (Directory.Exists(root)) Directory.Delete(root, true);
        }

        /// <summary>Indexes mails (sender name, sender address, recipient names, recipient addresses) and returns the hits of a search for all of them.</summary>
        List<Metadata> Hits(params string[][] mails)
        {
            using (Writer writer = index.BuildIndexWriter())
            {
                for (int i = 0; i < mails.Length; i++)
                {
                    var mail = new Metadata(index);
                    mail["Protocol"] = "Outlook";
                    mail["Location"] = Inbox.Path + "m" + i;
                    mail["LastWriteTime"] = new DateTime(2021, 1, 1 + i, 9, 0, 0, DateTimeKind.Utc);
                    mail["From"] = mails[i][0];
                    mail["SenderEmailAddress"] = mails[i][1];
                    mail["To"] = mails[i][2];
                    mail["ToEmailAddresses"] = mails[i][3];
                    writer.AddDocument(mail.Document);
                }
                writer.Commit();
            }
            index.RefreshSearcher();
            using (var runner = new QueryRunner(index, new QueryBuilder(new[] { Inbox }, new QueryEventArgs(), "minimum", "maximum")))
            {
                var processor = new SynchronousQueryProcessor(runner);
                processor.Execute();
                return processor.Results.ToList();
            }
        }

        [Fact]
        public void Graph_FromHits_HasOnePersonPerAddressAndOneEdgePerSenderRecipientPair()
        {
            var hits = Hits(
                new[] { "Ann Lee (Sales)", "ann@x.com", "Ben Ray; 'Cy Orr'", "ben@y.com cy@z.com" },
                new[] { "Ben Ray", "ben@y.com", "Ann Lee", "ANN@x.com" },
                new[] { "Ann Lee", "ann@x.com", "Ben Ray", "ben@y.com" });
            Assert.Equal(3, hits.Count);

            var graph = new RelationshipGraph<Person>(1000);
            graph.LoadDocuments(hits);

            Assert.Equal(new[] { "Ann Lee", "Ben Ray", "Cy Orr" }, graph.Vertices.Select(p => p.Name).OrderBy(n => n));
            Assert.Equal(new[] { "Ann Lee -> Ben Ray", "Ann Lee -> Cy Orr", "Ben Ray -> Ann Lee" }, graph.Edges.Select(e => e.Connection).OrderBy(c => c));
            Assert.True(graph.ContainsConnection("ben@y.com", "ann@x.com"));
            Assert.False(graph.ContainsConnection("cy@z.com", "ann@x.com"));
            Assert.Equal(2, graph.GetPerson("ANN@X.COM").SentMessageReferences);
            Assert.Same(graph.GetPerson("ann@x.com"), graph.Edges.Single(e => e.Connection == "Ben Ray -> Ann Lee").Target);
        }

        [Fact]
        public void Loading_StopsAtTheFirstHitOnceThePeopleReachTheLimit()
        {
            var hits = Hits(
                new[] { "Ann Lee", "ann@x.com", "Ben Ray", "ben@y.com" },
                new[] { "Cy Orr", "cy@z.com", "Dee Fox", "dee@w.com" });

            var graph = new RelationshipGraph<Person>(2);
            graph.LoadDocuments(hits.OrderBy(hit => hit.ItemName));

            Assert.Equal(new[] { "Ann Lee -> Ben Ray" }, graph.Edges.Select(e => e.Connection));
            Assert.False(graph.ContainsPerson("cy@z.com"));
        }
    }
}
