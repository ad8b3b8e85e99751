using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cyredor.Search;
using Pellenex.ValvaRo.CacheFiler;
using Pellenex.ValvaRo.Locations;
using Pellenex.ValvaRo.StoresDb;
using ValvaRo.Suggestions;
using ValvaRo.Suggestions.Enums;
using Xunit;
using CyIndex = Cyredor.Search.Index;

namespace ValvaRo.Tests
{
    /// <summary>
    /// Filing suggestions as the filing menu (003) asks for them, on the product index that the
    /// filer's refresher (073) hands to MailItemLocationRetriever.Initalise. Locations are Outlook
    /// folders saved in the StoresDb fixture's database; every test uses words and folders of its own.
    /// </summary>
    [Collection("StoresDb")]
    public class SuggestionsTests
    {
        /// <summary>The retriever keeps the first index it is given for the whole process; the indexer creates it on start.</summary>
        static readonly Lazy<CyIndex> ProductIndex = new Lazy<CyIndex>(() =>
        {
            CyIndex index = global::ValvaRo.Search.Utilities.Index.Create();
            new IndexMaintenance(index).VerifyIndex();
            return index;
        });

        readonly string tag = new string(Guid.NewGuid().ToString("N").Select(c => (char)('a' + c % 26)).ToArray());

        public SuggestionsTests(StoresDatabase database) { }

        /// <summary>Saves one Outlook folder location per description under a mailbox folder of this test.</summary>
        string[] Locations(params string[] descriptions)
        {
            var stores = descriptions.Select(d => StoresDatabase.Store(Guid.NewGuid().ToString(), d, @"outlook:\\Mailbox\" + tag + @"\" + d)).ToArray();
            StoresDatabase.SaveCollection(tag, false, stores);
            Touched();
            return stores.Select(s => s.Item1).ToArray();
        }

        /// <summary>The location manager reloads only when the database file's write time changes.</summary>
        static void Touched()
        {
            File.SetLastWriteTimeUtc(Stores.DatabasePath, File.GetLastWriteTimeUtc(Stores.DatabasePath).AddSeconds(1));
        }

        /// <summary>Indexes mail items in the folder of a location, as the indexer files them.</summary>
        void Filed(string description, int count, string body, string conversationId = "")
        {
            CyIndex index = ProductIndex.Value;
            using (Writer writer = index.BuildIndexWriter())
            {
                for (int i = 0; i < count; i++)
                {
                    var mail = new Metadata(index);
                    mail["Protocol"] = "Outlook";
                    mail["Location"] = @"\\Mailbox\" + tag + @"\" + description + @"\mail" + i;
                    mail["Body"] = body;
                    mail["ConversationID"] = conversationId;
                    writer.AddDocument(mail.Document);
                }
                writer.Commit();
            }
        }

        static void Linked(string email, string guid)
        {
            using (var stores = new Stores()) stores.UpdateContactEmailStoresLink(email, null, guid);
            Touched();
        }

        static List<string> Suggest(FilingType filingType, string subject = "", string body = "", string conversationId = "", params string[] recipients)
        {
            MailItemLocationRetriever.Initalise(ProductIndex.Value);
            var information = new MailItemFilingInformation
            {
                EntryID = "entry", ConversationID = conversationId, Subject = subject, Recipients = recipients.ToList(), Body = body,
            };
            return new MailItemLocationRetriever(information).GetLocationGuids(filingType);
        }

        [Fact]
        public void Recipients_SuggestTheLocationsTheirMailWasFiledTo_LatestFirst()
        {
            string[] guids = Locations("Tenders", "Invoices");
            Linked("ann@" + tag + ".example", guids[0]);
            Linked("ann@" + tag + ".example", guids[1]);

            Assert.Equal(new[] { guids[1], guids[0] }, Suggest(FilingType.ManualFiling, recipients: "Ann@" + tag + ".example"));
        }

        [Fact]
        public void Subject_SuggestsTheLocationItNames_AfterReplyPrefixAndStopWords()
        {
            string[] guids = Locations("Harbour " + tag + " Crane", "Harbour " + tag + " Depot");

            Assert.Equal(new[] { guids[0] }, Suggest(FilingType.ManualFiling, "RE: the Harbour " + tag + " crane"));
        }

        [Fact]
        public void Body_SuggestsTheLocationHoldingTheMostSimilarMail()
        {
            string[] guids = Locations("Quay", "Canteen");
            Filed("Quay", 5, "crane" + tag + " inspection of the quay" + tag);
            Filed("Canteen", 5, "lunch" + tag + " menu");

            Assert.Equal(new[] { guids[0] }, Suggest(FilingType.ManualFiling, body: "quay" + tag + " crane" + tag + " quay" + tag + " crane" + tag));
        }

        [Fact]
        public void ConversationId_SuggestsTheFolderTheConversationWasFiledTo()
        {
            string[] guids = Locations("Site", "Office");
            Filed("Site", 1, "first", "C0FFEE" + tag);
            Filed("Office", 1, "other", "BEEF" + tag);

            Assert.Equal(new[] { guids[0] }, Suggest(FilingType.ManualFiling, conversationId: "C0FFEE" + tag));
        }

        [Fact]
        public void ConversationIds_EachIdFindsTheFolderItsConversationWasFiledTo()
        {
            string[] guids = Locations("Wharf", "Jetty");
            Filed("Wharf", 1, "first", "CAFE" + tag);
            Filed("Jetty", 1, "other", "F00D" + tag);
            ProductIndex.Value.RefreshSearcher();

            Dictionary<string, int> scores = Repository().GetLocationGuidFromConversationID("CAFE" + tag + " F00D" + tag, FilingType.ManualFiling);

            Assert.Equal(guids.OrderBy(guid => guid), scores.Keys.OrderBy(guid => guid));
        }

        [Fact]
        public void AutoFiling_NeedsTheMergedScoreToReachTheThreshold()
        {
            string[] guids = Locations("Roads", "Bridges");
            Filed("Roads", 1, "first", "AB12" + tag);
            Linked("bo@" + tag + ".example", guids[0]);

            // Conversation alone scores 8, under the default threshold of 12; with the recipient's 6 it reaches 14.
            Assert.Empty(Suggest(FilingType.AutoFiling, conversationId: "AB12" + tag));
            Assert.Equal(new[] { guids[0] }, Suggest(FilingType.AutoFiling, conversationId: "AB12" + tag, recipients: "bo@" + tag + ".example"));
        }

        [Fact]
        public void ManualFiling_PutsTheMostRecentlyUsedOfTiedLocationsFirst()
        {
            string[] guids = Locations("Pier " + tag, "Yard");
            Linked("di@" + tag + ".example", guids[1]);
            using (var stores = new Stores()) stores.UpdateStoreUsage(guids[1]);
            Touched();

            // The subject's partial match and the recipient's first rank both score 6.
            Assert.Equal(new[] { guids[1], guids[0] }, Suggest(FilingType.ManualFiling, "Agenda pier " + tag + " review", recipients: "di@" + tag + ".example"));
        }

        static LocationGuidRepository Repository()
        {
            var manager = new FilingLocationManager<FilingLocation>(new Dictionary<string, string> { { "Outlook", @"\" } }, true);
            manager.Refresh();
            return new LocationGuidRepository(ProductIndex.Value, manager, false);
        }

        [Fact]
        public void SubjectWords_ProjectCodesWeighMoreThanPlainWords()
        {
            string[] guids = Locations("Tower " + tag + " 4471B", "Depot " + tag);

            Dictionary<string, int> scores = Repository().GetLocationGuidFromSubject("Drawings for " + tag + " 4471b");

            Assert.Equal(new[] { guids[0], guids[1] }, scores.Keys);
            Assert.Equal(new[] { 9, 1 }, scores.Values);
        }

        [Fact]
        public void Recipients_OnlyTheThreeLatestLocationsScore_SixThreeAndOne()
        {
            string[] guids = Locations("A", "B", "C", "D");
            // Linked last is latest; links in the same second fall back to description order, which agrees.
            foreach (string guid in Enumerable.Reverse(guids)) Linked("cy@" + tag + ".example", guid);

            Dictionary<string, int> scores = Repository().GetLocationGuidFromRecipient(new List<string> { "cy@" + tag + ".example" });

            Assert.Equal(new[] { guids[0], guids[1], guids[2] }, scores.Keys);
            Assert.Equal(new[] { 6, 3, 1 }, scores.Values);
        }
    }
}
