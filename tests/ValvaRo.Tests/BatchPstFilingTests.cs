using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Microsoft.Office.Interop.Outlook;
using ValvaRo.BatchPstFiling;
using Xunit;

namespace ValvaRo.Tests
{
    /// <summary>
    /// The PST filer's model as its window drives it (the window itself is WPF). Archives are the Outlook
    /// stand-in's stores, opened by the path of their file.
    /// </summary>
    public class BatchPstFilingTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "pst-" + Guid.NewGuid().ToString("N"));

        public BatchPstFilingTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>An archive file that Outlook opens with the given mail folders and subjects.</summary>
        private string Archive(string name, params (string folder, string subject)[] mails)
        {
            string pst = Path.Combine(folder, name);
            File.WriteAllText(pst, string.Empty);
            var session = new Application().Session;
            session.AddStore(pst);
            MAPIFolder inbox = session.Stores.Cast<Store>().Single(s => s.FilePath == pst).GetDefaultFolder(OlDefaultFolders.olFolderInbox);
            foreach (var mail in mails)
            {
                MAPIFolder target = mail.folder == null ? inbox : inbox.Folders.Cast<MAPIFolder>().FirstOrDefault(f => f.Name == mail.folder) ?? inbox.Folders.Add(mail.folder, OlItemType.olMailItem);
                var item = (MailItem)target.Items.Add(OlItemType.olMailItem);
                item.Subject = mail.subject;
                item.Save();
            }
            return pst;
        }

        private string Folder(string name) => Directory.CreateDirectory(Path.Combine(folder, name)).FullName;

        private static string Run(BatchPstFilingViewModel filer)
        {
            filer.Start();
            for (int wait = 0; wait < 200 && !filer.Log.Contents.Contains("Batch PST filing finished"); wait++)
            {
                Thread.Sleep(50);
            }
            return filer.Log.Contents;
        }

        [Fact]
        public void SinglePst_IsFiledAsMessageFilesUnderItsNameAndFolderTree()
        {
            string pst = Archive("Archive2019.pst", (null, "Budget"), (null, "Budget"), ("Projects", "Q1/Q2 plan"));
            string destination = Folder("Filed");
            var filer = new BatchPstFilingViewModel(Dispatcher.CurrentDispatcher) { PstFilePathText = pst, FullDestinationFolderPath = destination };

            Assert.True(filer.IsDestinationProtocolValid());
            Assert.True(filer.IsDestinationFolderPathValid());
            string log = Run(filer);

            string inbox = Path.Combine(destination, "Archive2019", "Inbox");
            Assert.True(File.Exists(Path.Combine(inbox, "Budget.msg")), log);
            Assert.True(File.Exists(Path.Combine(inbox, "Budget (2).msg")), log);
            Assert.True(File.Exists(Path.Combine(inbox, "Projects", "Q1_Q2 plan.msg")), log);
            Assert.Contains("Filed           : 3", log);
        }

        [Fact]
        public void CsvRows_NameArchivesOrTheirFoldersAndEachDestination()
        {
            string single = Archive("Single.pst", (null, "Invoice"));
            string archives = Folder("Archives");
            string inFolder = Archive(Path.Combine("Archives", "Old.pst"), (null, "Minutes"));
            string destination = Folder("Out");
            string csv = Path.Combine(folder, "map.csv");
            File.WriteAllLines(csv, new[]
            {
                "PST files,Destination",
                "\"" + single + "," + Path.Combine(folder, "Missing.pst") + "\"," + destination,
                archives + ",Sharepoint:Sites/Projects",
            });
            var filer = new BatchPstFilingViewModel(Dispatcher.CurrentDispatcher) { SelectedTypeIndex = 2, CsvFilePathText = csv };

            string log = Run(filer);

            Assert.True(File.Exists(Path.Combine(destination, "Single", "Inbox", "Invoice.msg")), log);
            Assert.Contains("Row 2: " + Path.Combine(folder, "Missing.pst") + " not found", log);
            Assert.Contains("\"Minutes\" (Sharepoint locations are not filed from archives)", log);
            Assert.Contains("Filed           : 1", log);
            Assert.Contains("Skipped         : 1", log);
            Assert.False(Directory.Exists(Path.Combine(folder, "Sites")));
        }
    }
}
