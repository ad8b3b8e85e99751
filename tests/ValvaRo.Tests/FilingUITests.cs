using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using Pellenex.ValvaRo.CacheFiler;
using Pellenex.ValvaRo.FilingUI.Model;
using Stores = Pellenex.ValvaRo.StoresDb.Stores;
using Xunit;

namespace ValvaRo.Tests
{
    /// <summary>
    /// Quick filing and the quick-file menu as the add-in calls them, on mails of the Outlook stand-in.
    /// </summary>
    [Collection("StoresDb")]
    public class FilingUITests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "filingui-" + Guid.NewGuid().ToString("N"));

        public FilingUITests()
        {
            Directory.CreateDirectory(root);
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        /// <summary>A received mail in the inbox of a new data file.</summary>
        private MailItem Mail(string subject)
        {
            string pst = Path.Combine(root, Guid.NewGuid().ToString("N") + ".pst");
            var session = new Application().Session;
            ((NameSpaceClass)session).SetCurrentUser("Jo Bloggs", "jo@example.com");
            session.AddStore(pst);
            MAPIFolder inbox = session.Stores.Cast<Store>().Single(s => s.FilePath == pst).GetDefaultFolder(OlDefaultFolders.olFolderInbox);
            var mail = (MailItem)inbox.Items.Add(OlItemType.olMailItem);
            mail.Subject = subject;
            ((OutlookItem)mail).SenderEmailAddress = "ann@example.com";
            mail.Save();
            return mail;
        }

        /// <summary>A file location in a collection of its own.</summary>
        private string Location(string name, out string folder)
        {
            folder = Directory.CreateDirectory(Path.Combine(root, name)).FullName;
            string guid = Guid.NewGuid().ToString();
            StoresDatabase.SaveCollection("Quick " + guid, false, StoresDatabase.Store(guid, name, folder));
            return guid;
        }

        [Fact]
        public void QuickFilingASelectedMail_QueuesItAndTheFilerPutsItInTheLocation()
        {
            string guid = Location("Projects", out string folder);
            MailItem mail = Mail("Budget " + guid);

            new FilingProcessor().FileMessagesWithDefaultSettings(new ObservableCollection<object> { mail }, guid, FilingMode.ExplorerFiling);

            using (var processor = new Processor())
            {
                processor.CacheItems();
                processor.FileItems(false, false);
            }
            Assert.Equal("Budget " + guid + ".msg", Path.GetFileName(Directory.GetFiles(folder).Single()));
        }

        [Fact]
        public void FiledLocationMenu_OfAMailQueuedButNotYetCached_OffersItsLocation()
        {
            string guid = Location("Contracts", out _);
            MailItem mail = Mail("Lease " + guid);
            new FilingProcessor().FileMessagesWithDefaultSettings(new ObservableCollection<object> { mail }, guid, FilingMode.ExplorerFiling);

            string xml = QuickFileHelper.GetFiledLocationDynamicMenuXml(new ObservableCollection<object> { mail }, RibbonMode.Explorer);

            Assert.Contains(System.Xml.Linq.XElement.Parse(xml).Elements(), e => ((string)e.Attribute("id")).EndsWith(guid));
        }

        [Fact]
        public void FilingWithTags_WritesATagRepeatedInTheTagsOnce()
        {
            MailItem mail = Mail("Tower survey");
            var messages = new MessagesProcessor(new ObservableCollection<object> { mail }, new Pellenex.ValvaRo.FilingUI.WPFNativeMethods.Communicator(), true, false);
            messages.CategoryTags = "Survey,survey,Tower";
            var options = new FilingOptions(false, false, AfterFilingOptions.None, FileAttachmentOptions.None);

            // As the filing window queues the items on OK.
            using (var processor = new Processor())
            using (var filerDb = new FilerDb())
            using (var filerTransaction = filerDb.BeginTransaction())
            using (var itemData = new ItemDataDb())
            using (var itemTransaction = itemData.BeginTransaction())
            {
                new FilingProcessor(messages).FileMailItems(filerTransaction, itemTransaction, messages.FilingMailItems, new System.Collections.Generic.List<string> { Location("Surveys", out _) }, options, processor, false, false);
                itemTransaction.Commit();
                filerTransaction.Commit();
            }

            Assert.Equal("Survey,Tower", Pellenex.ValvaRo.FilingUI.OutlookMethods.Message.GetCategories(mail.PropertyAccessor));
        }

        /// <summary>Runs the action with a mirrored setting of the preferences set, then removes it.</summary>
        private static void WithSetting(string name, object value, Action action)
        {
            using (var mirror = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(global::Common.Registry.MirroredSettings.MirrorPath))
                mirror.SetValue(name, value);
            try
            {
                action();
            }
            finally
            {
                using (var mirror = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(global::Common.Registry.MirroredSettings.MirrorPath, true))
                    mirror?.DeleteValue(name, false);
            }
        }

        [Fact]
        public void QuickFileMenu_OffersTheLocationFiledToLastUnderRecentlyUsed()
        {
            string used = Location("Tenders", out _);
            Location("Archive", out _);
            using (var stores = new Stores())
                stores.PinStore(used);
            File.SetLastWriteTimeUtc(Stores.DatabasePath, DateTime.UtcNow.AddSeconds(1));
            string xml = null;

            // Suggestions by the contacts of the mail (the index-based ones read the registry from parallel tasks,
            // which Mono's registry does not stand).
            WithSetting("EnableNewSuggestions", "0", () => xml = QuickFileHelper.GetDynamicMenuXml(new ObservableCollection<object> { Mail("Minutes") }, RibbonMode.Explorer, true));

            var menu = System.Xml.Linq.XElement.Parse(xml);
            var recent = menu.Elements().SkipWhile(e => (string)e.Attribute("id") != "MenuSeparatorDynamicLastUsed").Skip(1).TakeWhile(e => e.Name.LocalName == "button").ToList();
            Assert.Contains(recent, button => ((string)button.Attribute("id")).EndsWith(used));
            Assert.Contains(menu.Elements(), e => (string)e.Attribute("label") == "More locations and options...");
        }

        [Fact]
        public void QuickFileMenu_ForAMailOfAnotherMailboxThanTheAllowedOne_OnlySaysItCannotBeFiled()
        {
            MailItem mail = Mail("Invoice");
            string xml = null;

            WithSetting("AllowedMailBoxDisplayName", "Shared Projects", () => xml = QuickFileHelper.GetDynamicMenuXml(new ObservableCollection<object> { mail }, RibbonMode.Explorer, true));

            var button = System.Xml.Linq.XElement.Parse(xml).Elements().Single();
            Assert.Equal("false", (string)button.Attribute("enabled"));
            Assert.Equal(Pellenex.ValvaRo.FilingUI.Properties.Resources.WarningNotAllowedMailBoxItem, (string)button.Attribute("label"));
        }
    }
}
