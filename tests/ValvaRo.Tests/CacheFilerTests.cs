using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using Pellenex.ValvaRo.CacheFiler;
using Xunit;

namespace ValvaRo.Tests
{
    [Collection("StoresDb")]
    public class CacheFilerTests : IDisposable
    {
        private const string LogSetting = "logfiling-csvfile";
        private const string Counters = @"Software\brineLix\ValvaRo\feature";
        private readonly string root = Path.Combine(Path.GetTempPath(), "filer-" + Guid.NewGuid().ToString("N"));
        private readonly bool countersExisted;

        public CacheFilerTests()
        {
            using (var counters = Registry.CurrentUser.OpenSubKey(Counters))
                countersExisted = counters != null;
            Directory.CreateDirectory(root);
            Directory.CreateDirectory(FilerDb.CacheDirectory);
        }

        public void Dispose()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(@"Software\brineLix\ValvaRo", true))
                key?.DeleteValue(LogSetting, false);
            if (!countersExisted)
                Registry.CurrentUser.DeleteSubKeyTree(Counters, false);
            Directory.Delete(root, true);
        }

        private static MailItemFilingInformation Mail(string subject) =>
            new MailItemFilingInformation { EntryID = Guid.NewGuid().ToString("N"), StoreEntryID = "store", Subject = subject, From = "Ann", To = "Bob", Source = "Inbox" };

        /// <summary>What the add-in's module does with a marked item: saves the message into the filing cache under the item's guid and names it.</summary>
        private static void Cache(string itemGuid, string key, string attachment = null)
        {
            var mail = (MailItem)new Application().CreateItem(OlItemType.olMailItem);
            mail.Subject = key;
            if (attachment != null)
                mail.Attachments.Add(attachment, Type.Missing, Type.Missing, Type.Missing);
            mail.SaveAs(Path.Combine(FilerDb.CacheDirectory, itemGuid + ".msg"), OlSaveAsType.olMSG);
            using (var db = new FilerDb())
            {
                db.SetItemKey(itemGuid, key);
                db.UpdateStatus(itemGuid, "Cached");
            }
        }

        private static string Status(string itemGuid)
        {
            var statuses = new List<string>();
            using (var db = new FilerDb())
                db.RetrieveItemIdsAndStatuses(itemGuid, statuses, new List<string>());
            return statuses.Single();
        }

        private static int Counter(string name) =>
            (int)(Registry.CurrentUser.OpenSubKey(Counters)?.GetValue(name + "_c") ?? 0);

        private string Locations(out string missing)
        {
            string folder = Path.Combine(root, "Projects");
            Directory.CreateDirectory(folder);
            string found = Guid.NewGuid().ToString();
            missing = Guid.NewGuid().ToString();
            StoresDatabase.SaveCollection("Filer " + found, false, StoresDatabase.Store(found, "Projects", folder), StoresDatabase.Store(missing, "Gone", Path.Combine(root, "Gone")));
            return found;
        }

        [Fact]
        public void QueuedItemsAreFiledToTheirFolder_AnItemForAMissingFolderStaysPendingWithItsError()
        {
            string found = Locations(out string missing);
            string csv = Path.Combine(root, "filed.csv");
            using (var key = Registry.CurrentUser.CreateSubKey(@"Software\brineLix\ValvaRo"))
                key.SetValue(LogSetting, csv);
            int filed = Counter("fi"), filedToFolders = Counter("fi.fs");
            string[] guids = { Guid.NewGuid().ToString(), Guid.NewGuid().ToString(), Guid.NewGuid().ToString() };
            var announced = new List<string>();

            using (var processor = new Processor())
            {
                processor.QueueForFiling(new List<MailItemFilingInformation> { Mail("[pending]Budget"), Mail("Minutes") }, guids.Take(2).ToList(), found, AfterFilingOptions.AF_MoveAfterFiling, FilingMethod.Default);
                processor.QueueForFiling(Mail("Plans"), guids[2], missing, AfterFilingOptions.AF_MoveAfterFiling, FilingMethod.Default);
                Assert.Equal("Marked", Status(guids[0]));
                Cache(guids[0], "Budget");
                Cache(guids[1], "Minutes");
                Cache(guids[2], "Plans");
                processor.Announce += (sender, e) => announced.Add(e.Message.Message);

                processor.FileItems(false, false);
            }

            Assert.Equal(new[] { "Budget.msg", "Minutes.msg" }, Directory.GetFiles(Path.Combine(root, "Projects")).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal("Budget", new MsgReader.Outlook.Storage.Message(Path.Combine(root, "Projects", "Budget.msg")).Subject);
            Assert.Equal("Uploaded", Status(guids[0]));
            Assert.Equal("Uploaded", Status(guids[1]));
            Assert.Equal("Cached", Status(guids[2]));
            Assert.Equal(2, announced.Count(a => a.Contains("Filed")));
            FilingItem failed;
            using (var processor = new Processor())
                failed = processor.RetrieveFilingDetails("-1 days").Single(i => i.ItemGuid == guids[2]);
            Assert.Equal("Pending", failed.Progress);
            Assert.False(string.IsNullOrEmpty(failed.LastError));

            string[] log = File.ReadAllLines(csv);
            Assert.Equal(3, log.Length);
            Assert.StartsWith("FilingTime,From,To,Subject,Location,Filename", log[0]);
            Assert.Contains(log, line => line.EndsWith(",Ann,Bob,Budget,Projects,Budget.msg"));
            Assert.Equal(filed + 2, Counter("fi"));
            Assert.Equal(filedToFolders + 2, Counter("fi.fs"));
        }

        [Fact]
        public void Oom_OpensANotificationMailForANotifyItemAndCompletesIt()
        {
            // Oom starts its own Outlook, which opens the profile's data file.
            new ApplicationClass().Quit();
            string itemGuid = Guid.NewGuid().ToString(), subject = "Tender " + itemGuid;
            using (var processor = new Processor())
                processor.QueueForFiling(Mail(subject), itemGuid, Guid.NewGuid().ToString(), AfterFilingOptions.AF_DeleteAfterFiling, FilingMethod.Default);
            Cache(itemGuid, "Tender");
            using (var db = new FilerDb())
            {
                db.UpdateInformation(itemGuid, "Filed to <b>Projects</b>");
                db.UpdateStatus(itemGuid, "Notify");
            }
            KeepingTheUICulture(() => typeof(Pellenex.ValvaRo.Oom.StartupController).Assembly.EntryPoint.Invoke(null, null));

            MailItem mail = new Application().Session.GetDefaultFolder(OlDefaultFolders.olFolderDrafts).Items.OfType<MailItem>()
                .Single(m => m.Subject.EndsWith(" " + subject));
            Assert.Contains("Filed to <b>Projects</b>", mail.HTMLBody);
            Assert.Equal("Completed", Status(itemGuid));
        }

        [Fact]
        public void AnItemQueuedForAnOutlookFolder_IsFiledIntoThatFolderUnderItsEntryId()
        {
            var session = new Application().Session;
            ((NameSpaceClass)session).AddStore(Path.Combine(root, "Filed.pst"));
            MAPIFolder projects = session.Folders["Filed"].Folders["Inbox"].Folders.Add("Projects", Type.Missing);
            string location = Guid.NewGuid().ToString(), itemGuid = Guid.NewGuid().ToString();
            StoresDatabase.SaveCollection("Outlook " + location, false, StoresDatabase.Store(location, "Projects mail", "Outlook:" + projects.FolderPath));
            using (var processor = new Processor())
            {
                processor.QueueForFiling(Mail("Handover"), itemGuid, location, AfterFilingOptions.AF_MoveAfterFiling, FilingMethod.Default);
                Cache(itemGuid, "Handover");

                processor.FileItems(false, false);
            }

            MailItem filed = projects.Items.OfType<MailItem>().Single();
            Assert.Equal("Handover", filed.Subject);
            using (var db = new FilerDb())
                Assert.Equal(filed.EntryID, db.GetItemFilename(itemGuid));
            Assert.Equal("Uploaded", Status(itemGuid));
        }

        [Fact]
        public void CachingAMarkedItemOutlookNoLongerHas_LeavesItMarkedWithItsError()
        {
            string itemGuid = Guid.NewGuid().ToString();
            FilingItem gone;
            using (var processor = new Processor())
            {
                processor.QueueForFiling(Mail("Gone"), itemGuid, Guid.NewGuid().ToString(), AfterFilingOptions.AF_MoveAfterFiling, FilingMethod.Default);
                processor.CacheItems();
                gone = processor.RetrieveFilingDetails("-1 days").Single(i => i.ItemGuid == itemGuid);
            }

            Assert.Equal("Marked", Status(itemGuid));
            Assert.False(string.IsNullOrEmpty(gone.LastError));
            Assert.False(File.Exists(Path.Combine(FilerDb.CacheDirectory, itemGuid + ".msg")));
        }

        [Fact]
        public void MarkingAMessageAgain_CancelsItsEarlierQueuedItem()
        {
            var mail = Mail("Budget");
            string first = Guid.NewGuid().ToString(), second = Guid.NewGuid().ToString();
            using (var processor = new Processor())
            {
                processor.QueueForFiling(mail, first, Guid.NewGuid().ToString(), AfterFilingOptions.AF_MoveAfterFiling, FilingMethod.Default);
                processor.QueueForFiling(mail, second, Guid.NewGuid().ToString(), AfterFilingOptions.AF_MoveAfterFiling, FilingMethod.Default);
            }

            Assert.Equal("Cancelled", Status(first));
            Assert.Equal("Marked", Status(second));
        }

        [Fact]
        public void FilingWithoutAttachments_FilesTheAttachmentBesideTheMessageAndLinksIt()
        {
            string found = Locations(out _);
            string attachment = Path.Combine(root, "plan.txt");
            File.WriteAllText(attachment, "floor plan");
            string itemGuid = Guid.NewGuid().ToString();
            using (var processor = new Processor())
            {
                var options = new FilingOptions(false, false, AfterFilingOptions.AF_MoveAfterFiling, FileAttachmentOptions.FA_MessageWithoutAttachments) { ExtraOptionsFlags = ExtraOptions.RemoveAttachments };
                processor.QueueForFiling(Mail("Drawings"), itemGuid, found, new ReadOnlyCollection<AttachmentFilingInformation>(new[] { new AttachmentFilingInformation(1, string.Empty, "plan.txt", null) }), options, FilingMethod.Default);
                Cache(itemGuid, "Drawings", attachment);

                processor.FileItems(false, false);
            }

            Assert.Equal("floor plan", File.ReadAllText(Path.Combine(root, "Projects", "plan.txt")));
            using (var filed = new MsgReader.Outlook.Storage.Message(Path.Combine(root, "Projects", "Drawings.msg")))
            {
                var links = filed.Attachments.Cast<MsgReader.Outlook.Storage.Attachment>().Single();
                Assert.Equal("ValvaRo Filed Attachments.htm", links.FileName);
                Assert.Contains("plan.txt</a>", System.Text.Encoding.UTF8.GetString(links.Data));
            }
            Assert.Equal("Uploaded", Status(itemGuid));
        }

        [Fact]
        public void CopyingAQueuedItemToAnotherLocation_QueuesItsAttachmentsForTheCopy()
        {
            string itemGuid = Guid.NewGuid().ToString(), copy = Guid.NewGuid().ToString();
            using (var processor = new Processor())
                processor.QueueForFiling(Mail("Drawings"), itemGuid, Guid.NewGuid().ToString(), new ReadOnlyCollection<AttachmentFilingInformation>(new[] { new AttachmentFilingInformation(1, string.Empty, "plan.txt", null) }), new FilingOptions(false, false, AfterFilingOptions.AF_MoveAfterFiling, FileAttachmentOptions.SelectedAttachments), FilingMethod.Default);

            // As the dashboard's Copy queues the item under a new guid.
            using (var db = new FilerDb())
            using (var transaction = db.BeginTransaction())
            {
                FilerDb.InsertItem(transaction, copy, Guid.NewGuid().ToString(), "Cached", "entry", string.Empty, string.Empty, ExtraOptions.None, string.Empty);
                FilerDb.QueueAttachmentsInformation(transaction, FilerDb.GetAttachmentsInformation(transaction, itemGuid), copy);

                Assert.Equal("plan.txt", FilerDb.RetrieveAttachments(transaction, copy).Single().Item1);
            }
        }

        [Fact]
        public void SequentialFiling_NumbersAnItemOnItsRetryAfterACopyFailed()
        {
            string found = Locations(out _);
            string numbered = Path.Combine(root, "Projects", "Report0001.msg");
            string itemGuid = Guid.NewGuid().ToString();
            using (var processor = new Processor())
            {
                processor.QueueForFiling(Mail("Report"), itemGuid, found, AfterFilingOptions.AF_MoveAfterFiling, FilingMethod.Default);
                Cache(itemGuid, "Report__SEQUENTIAL_NUMBER__");
                using (new FileStream(numbered, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
                    processor.FileItems(false, false);
                Assert.Equal("Cached", Status(itemGuid));

                processor.FileItems(false, true);
            }

            Assert.Equal("Uploaded", Status(itemGuid));
            Assert.Equal("Report__SEQUENTIAL_NUMBER__", new MsgReader.Outlook.Storage.Message(numbered).Subject);
        }

        [Fact]
        public void PurgingTheCache_DeletesOnlyFilesNoItemRefersTo()
        {
            string itemGuid = Guid.NewGuid().ToString();
            using (var processor = new Processor())
                processor.QueueForFiling(Mail("Kept"), itemGuid, Guid.NewGuid().ToString(), AfterFilingOptions.AF_MoveAfterFiling, FilingMethod.Default);
            Cache(itemGuid, "Kept");
            string kept = Path.Combine(FilerDb.CacheDirectory, itemGuid + ".msg");
            string stray = Path.Combine(FilerDb.CacheDirectory, Guid.NewGuid() + ".msg");
            File.Copy(kept, stray);
            File.SetAttributes(stray, FileAttributes.ReadOnly);

            using (var sanitiser = new Sanitiser())
                sanitiser.PurgeUnreferencedCacheCommand();

            Assert.True(File.Exists(kept));
            Assert.False(File.Exists(stray));
        }

        [Fact]
        public void TrimmingTheCacheInATransactionThatIsRolledBack_KeepsTheFilesOfTheItemsItKeeps()
        {
            string itemGuid = Guid.NewGuid().ToString();
            using (var processor = new Processor())
                processor.QueueForFiling(Mail("Filed"), itemGuid, Guid.NewGuid().ToString(), AfterFilingOptions.AF_MoveAfterFiling, FilingMethod.Default);
            Cache(itemGuid, "Filed");
            using (var db = new FilerDb())
                db.UpdateStatus(itemGuid, "Completed");

            using (var sanitiser = new Sanitiser())
            using (var transaction = sanitiser.BeginTransaction())
                sanitiser.ManageCache(transaction, 0);

            Assert.Equal("Completed", Status(itemGuid));
            Assert.True(File.Exists(Path.Combine(FilerDb.CacheDirectory, itemGuid + ".msg")));
        }

        [Fact]
        public void StatusWindow_CancelsAnItemAndListsOnlyUnfinishedItemsAtTheNowRange()
        {
            string cancelled = Guid.NewGuid().ToString(), queued = Guid.NewGuid().ToString();
            using (var processor = new Processor())
            {
                processor.QueueForFiling(Mail("Old"), cancelled, Guid.NewGuid().ToString(), AfterFilingOptions.AF_MoveAfterFiling, FilingMethod.Default);
                processor.QueueForFiling(Mail("New"), queued, Guid.NewGuid().ToString(), AfterFilingOptions.AF_MoveAfterFiling, FilingMethod.Default);
            }
            using (var db = new FilerDb())
                db.UpdateStatus(cancelled, "Cancelled");
            const string key = @"Software\brineLix\ValvaRo\Filer Status";
            object position = Registry.CurrentUser.OpenSubKey(key)?.GetValue("ActivityDisplayRangePosition");
            try
            {
                var model = new Pellenex.ValvaRo.Filer.Status.FilerStatusViewModel();
                model.ActivityDisplayRangePosition = "8";
                Assert.Contains(model.Items, i => i.ItemGuid == cancelled);
                model.CancelFilingCommand.Execute(model.Items.Single(i => i.ItemGuid == queued));
                model.ActivityDisplayRangePosition = "0";

                Assert.DoesNotContain(model.Items, i => i.ItemGuid == cancelled);
                Assert.Equal("Cancel", model.Items.Single(i => i.ItemGuid == queued).Status);
            }
            finally
            {
                using (var status = Registry.CurrentUser.CreateSubKey(key))
                {
                    if (position == null) status.DeleteValue("ActivityDisplayRangePosition", false);
                    else status.SetValue("ActivityDisplayRangePosition", position);
                }
            }
        }

        private static void KeepingTheUICulture(System.Action run)
        {
            var culture = Thread.CurrentThread.CurrentUICulture;
            try { run(); } finally { Thread.CurrentThread.CurrentUICulture = culture; }
        }
    }
}
