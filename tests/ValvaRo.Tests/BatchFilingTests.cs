using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Microsoft.Office.Interop.Outlook;
using Pellenex.ValvaRo.Filing;
using Pellenex.ValvaRo.Workflow;
using Xunit;

namespace ValvaRo.Tests
{
    /// <summary>
    /// The folder filer's engine on an Outlook folder of the stand-in: its view model as the window starts it
    /// (the walk on a worker thread, Outlook reached through the window's dispatcher), and its scans and the
    /// processor it creates for each message run directly.
    /// </summary>
    [Collection("StoresDb")]
    public class BatchFilingTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "batch-" + Guid.NewGuid().ToString("N"));

        public BatchFilingTests()
        {
            Directory.CreateDirectory(root);
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        /// <summary>An inbox with two mails and a subfolder "Projects" with one.</summary>
        private Folder Inbox()
        {
            string pst = Path.Combine(root, "mail.pst");
            var session = new Application().Session;
            session.AddStore(pst);
            var inbox = (Folder)session.Stores.Cast<Store>().Single(s => s.FilePath == pst).GetDefaultFolder(OlDefaultFolders.olFolderInbox);
            var projects = inbox.Folders.Add("Projects", OlItemType.olMailItem);
            foreach (var (folder, subject) in new[] { (inbox, "Budget"), (inbox, "Minutes"), ((MAPIFolder)projects, "Tender") })
            {
                var mail = (MailItem)folder.Items.Add(OlItemType.olMailItem);
                mail.Subject = subject;
                mail.Save();
            }
            return inbox;
        }

        private static Dictionary<string, List<string>> Messages(MAPIFolder folder) =>
            new[] { folder }.Concat(folder.Folders.Cast<MAPIFolder>()).ToDictionary(f => f.EntryID, f => f.Items.OfType<MailItem>().Select(m => m.EntryID).ToList());

        [Fact]
        public void ARun_FilesTheFolderAndItsSubfoldersUnderTheirNames()
        {
            Folder inbox = Inbox();
            Dispatcher outlookThread = null;
            using (var ready = new ManualResetEvent(false))
            {
                new Thread(() => { outlookThread = Dispatcher.CurrentDispatcher; ready.Set(); Dispatcher.Run(); }) { IsBackground = true }.Start();
                ready.WaitOne();
            }
            var filer = new FolderFilerViewModel(outlookThread, inbox) { RootDirectory = root, InputDescentType = FolderDescentType.Deep, OutputDescentType = FolderDescentType.Deep };
            try
            {
                Assert.True(filer.Start().Wait(60000));
            }
            finally
            {
                outlookThread.BeginInvoke(DispatcherPriority.Send, new System.Action(Dispatcher.ExitAllFrames));
            }

            Assert.Equal(3, filer.NumberOfItemsFiled);
            Assert.Equal(new[] { "Budget.msg", "Minutes.msg" }, Directory.GetFiles(Path.Combine(root, "Inbox"), "*.msg").Select(f => f.Substring(f.LastIndexOf("__") + 2)).OrderBy(n => n));
            Assert.EndsWith("__Tender.msg", Directory.GetFiles(Path.Combine(root, "Inbox", "Projects"), "*.msg").Single());
        }

        [Fact]
        public void DryRun_CountsTheMessagesOfTheFolderAndItsSubfoldersAndFilesNothing()
        {
            Folder inbox = Inbox();
            var request = new FolderFilingRequest(inbox.Name) { InputDescentType = FolderDescentType.FileCurrentAndSubFolder, RootDirectory = root };
            var listed = new List<string>();
            var rows = new List<string>();

            var scanner = new FolderScanner(Dispatcher.CurrentDispatcher, inbox, request);
            scanner.OnBeginProcessingMessage += (sender, e) => listed.Add(e.EntryId);
            scanner.OnBeginProcessingRow += (sender, e) => rows.Add(e.Row["Subject"]);
            scanner.NewProcess("File", Messages(inbox), false);
            scanner.Process();

            Assert.Equal(3, listed.Count);
            Assert.Equal(new[] { "Budget", "Minutes", "Tender" }, rows.OrderBy(s => s));
            Assert.Empty(Directory.GetFiles(root, "*.msg", SearchOption.AllDirectories));
            Assert.Equal(2, inbox.Items.Count);
        }

        [Fact]
        public void MovingAMessage_FilesItAsMsgToTheRootAndMovesTheOriginalToDeletedItems()
        {
            Folder inbox = Inbox();
            var mail = inbox.Items.OfType<MailItem>().Single(m => m.Subject == "Budget");
            var request = new FolderFilingRequest(inbox.Name) { FilingType = FolderFilingType.Move, RowDeleteType = RowDeleteType.MoveToDeletedItems, RootDirectory = root };
            var errors = new List<string>();

            var filer = new MapiMessageFiler(Dispatcher.CurrentDispatcher, inbox.StoreID, inbox.EntryID, inbox.Name, mail.EntryID, 0, "File", request, string.Empty, false, true);
            filer.OnMessageError += (sender, e) => errors.Add(e.Message);
            filer.Process();

            Assert.Empty(errors);
            string filed = Directory.GetFiles(root, "*.msg").Single();
            Assert.EndsWith("Budget.msg", filed);
            Assert.Equal("Budget", new MsgReader.Outlook.Storage.Message(filed).Subject);
            Assert.DoesNotContain(inbox.Items.OfType<MailItem>(), m => m.Subject == "Budget");
            var deleted = inbox.Store.GetDefaultFolder(OlDefaultFolders.olFolderDeletedItems).Items.OfType<MailItem>().Single(m => m.Subject == "Budget");
            Assert.Equal("Filed", deleted.Categories);
        }

        [Fact]
        public void AMessageAlreadyFiledThere_IsSkippedButStillMoved()
        {
            Folder inbox = Inbox();
            var request = new FolderFilingRequest(inbox.Name) { RootDirectory = root };
            var copy = inbox.Items.OfType<MailItem>().Single(m => m.Subject == "Minutes");
            new MapiMessageFiler(Dispatcher.CurrentDispatcher, inbox.StoreID, inbox.EntryID, inbox.Name, copy.EntryID, 0, "File", request, string.Empty, false, false).Process();
            request.FilingType = FolderFilingType.Move;
            var skipped = new List<string>();

            var filer = new MapiMessageFiler(Dispatcher.CurrentDispatcher, inbox.StoreID, inbox.EntryID, inbox.Name, copy.EntryID, 0, "File", request, string.Empty, false, false);
            filer.OnSkipMessage += (sender, e) => skipped.Add(e.FileName);
            filer.Process();

            Assert.Single(skipped);
            Assert.Single(Directory.GetFiles(root, "*.msg"));
            Assert.DoesNotContain(inbox.Items.OfType<MailItem>(), m => m.Subject == "Minutes");
        }
    }
}
