using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MimeKit;
using ValvaRo.Protocols;
using ValvaRo.Search;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;
using RestUploader = ValvaRo.SharePoint.REST.Uploader;

namespace ValvaRo.Tests
{
    /// <summary>
    /// Items opened, copied, moved, deleted and looked for through the protocol router, between
    /// folders, Outlook and SharePoint on the stand-in server.
    /// </summary>
    public class ProtocolsTests : IClassFixture<SharePointServer>, IDisposable
    {
        private static readonly string Separator = Path.DirectorySeparatorChar.ToString();

        private readonly SharePointServer server;

        private readonly string folder = Path.Combine(Path.GetTempPath(), "protocols-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;

        public ProtocolsTests(SharePointServer server)
        {
            this.server = server;
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private string Eml(string name, string subject)
        {
            var message = new MimeMessage { Subject = subject, Body = new TextPart("plain") { Text = subject + " body" } };
            message.From.Add(new MailboxAddress("Ann Lee", "ann@example.test"));
            string path = folder + name;
            message.WriteTo(path);
            return path;
        }

        private static Location FileLocation(string path) => new Location("File", path, Separator);

        private static Location SharePointFolder(string site) => new Location("Sharepoint", site + "/Shared Documents/Mail*", "*");

        private static Location SharePointItem(string site, string name) =>
            new Location("Sharepoint", site + "/Shared Documents/Mail*", new Uri(site).AbsolutePath + "/Shared Documents/Mail/" + name, "*");

        private string Stored(string site, string name) =>
            Path.Combine(server.Data, "sharepoint", new Uri(site).Segments[2], "Shared Documents", "Mail", name);

        /// <summary>A saved draft and its location under the Outlook protocol.</summary>
        private static Location OutlookDraft(string subject, out Outlook.MailItem mail)
        {
            var outlook = new Outlook.Application();
            ((Outlook.NameSpaceClass)outlook.Session).AddStore(Path.Combine(Path.GetTempPath(), "protocols.pst"));
            mail = (Outlook.MailItem)outlook.CreateItem(Outlook.OlItemType.olMailItem);
            mail.Subject = subject;
            mail.Save();
            return new Location("Outlook", Drafts().FolderPath + "\\" + mail.EntryID, "\\");
        }

        private static Outlook.MAPIFolder Drafts() => new Outlook.Application().Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderDrafts);

        [Fact]
        public void OpeningAnOutlookItemShowsItInAnInspector()
        {
            Location location = OutlookDraft("Site visit", out Outlook.MailItem mail);

            Assert.True(ProtocolHandlers.OpenItem(location));

            Assert.Contains(new Outlook.Application().Inspectors.Cast<Outlook.Inspector>(), inspector => inspector.CurrentItem == mail);
        }

        [Fact]
        public void CopyingMailToSharePointUploadsItWithTheColumnsReadFromIt()
        {
            string site = server.CreateSite("Mail", "Subject", "From");
            string mail = Eml("offer.eml", "Offer");
            var destination = SharePointFolder(site);

            ProtocolHandlers.ProtocolActions[destination.Protocol].CopyTo(new[] { FileLocation(mail) }, destination);

            Assert.Equal(File.ReadAllBytes(mail), File.ReadAllBytes(Stored(site, "offer.eml")));
            var item = server.Get(site + "/_api/web/GetFileByServerRelativeUrl('" + new Uri(site).AbsolutePath + "/Shared Documents/Mail/offer.eml')/ListItemAllFields")["d"];
            Assert.Equal("Offer", (string)item["Subject"]);
            Assert.Equal("Ann Lee", (string)item["From"]);
            Assert.True(File.Exists(mail));
        }

        [Fact]
        public void MovingSharePointMailToAFolderReplacesTheCopyThereAndDeletesTheOriginal()
        {
            string site = server.CreateSite("Mail");
            string mail = Eml("quote.eml", "Quote");
            Assert.True(RestUploader.Upload(site + "/Shared Documents/Mail", mail, "quote.eml", new Dictionary<string, string>()));
            Assert.True(File.Exists(Stored(site, "quote.eml")));
            byte[] uploaded = File.ReadAllBytes(mail);
            File.WriteAllText(mail, "older copy");
            var destination = FileLocation(folder);

            ProtocolHandlers.ProtocolActions[destination.Protocol].MoveTo(new[] { SharePointItem(site, "quote.eml") }, destination);

            Assert.Equal(uploaded, File.ReadAllBytes(mail));
            Assert.False(File.Exists(Stored(site, "quote.eml")));
        }

        [Fact]
        public void MovingBetweenFoldersReplacesAFileOfTheSameName()
        {
            string mail = Eml("minutes.eml", "Minutes");
            string target = folder + "Filed" + Separator;
            Directory.CreateDirectory(target);
            File.WriteAllText(target + "minutes.eml", "older copy");
            byte[] moved = File.ReadAllBytes(mail);

            ProtocolHandlers.ProtocolActions["File"].MoveTo(new[] { FileLocation(mail) }, FileLocation(target));

            Assert.Equal(moved, File.ReadAllBytes(target + "minutes.eml"));
            Assert.False(File.Exists(mail));
        }

        [Fact]
        public void CopyingAndMovingProjectWiseMailToAFolderKeepsItsName()
        {
            // The ProjectWise stand-in's datasource "srv:mail", signed into with this machine's user.
            string datasource = Path.Combine(folder, "pw", "srv", "mail");
            Directory.CreateDirectory(Path.Combine(datasource, "Jobs", "Emails"));
            File.WriteAllText(Path.Combine(datasource, ".users"), Environment.UserName + "\n");
            File.WriteAllText(Path.Combine(datasource, "Jobs", "Emails", "offer.msg"), "offer");
            File.WriteAllText(Path.Combine(datasource, "Jobs", "Emails", "memo.msg"), "memo");
            string target = folder + "Filed" + Separator;
            Directory.CreateDirectory(target);
            Environment.SetEnvironmentVariable("PwDataFolder", Path.Combine(folder, "pw"));
            try
            {
                Location Pw(string name) => new Location("Pw", @"\\srv:mail\Documents\Jobs\Emails\" + name, @"\");

                ProtocolHandlers.ProtocolActions["File"].CopyTo(new[] { Pw("offer.msg") }, FileLocation(target));
                ProtocolHandlers.ProtocolActions["File"].MoveTo(new[] { Pw("memo.msg") }, FileLocation(target));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PwDataFolder", null);
            }

            Assert.Equal("offer", File.ReadAllText(target + "offer.msg"));
            Assert.Equal("memo", File.ReadAllText(target + "memo.msg"));
            Assert.True(File.Exists(Path.Combine(datasource, "Jobs", "Emails", "offer.msg")));
            Assert.False(File.Exists(Path.Combine(datasource, "Jobs", "Emails", "memo.msg")));
        }

        [Fact]
        public void DeletingItemsRemovesTheFileAndTheOutlookMail()
        {
            string file = Eml("old.eml", "Old");
            Location draft = OutlookDraft("Old draft", out Outlook.MailItem mail);

            ProtocolHandlers.ProtocolActions["File"].Delete(new[] { FileLocation(file) });
            ProtocolHandlers.ProtocolActions["Outlook"].Delete(new[] { draft });

            Assert.False(File.Exists(file));
            Assert.DoesNotContain(mail, Drafts().Items.Cast<object>());
        }

        [Fact]
        public void AnItemExistsWhileItsFileDoes()
        {
            string mail = Eml("memo.eml", "Memo");

            Assert.True(ProtocolHandlers.ItemExists(FileLocation(mail)));
            Assert.False(ProtocolHandlers.ItemExists(FileLocation(folder + "missing.eml")));
        }

        [Fact]
        public void ASharePointItemIsFoundUntilItIsDeleted()
        {
            string site = server.CreateSite("Mail");
            string mail = Eml("notice.eml", "Notice");
            Assert.True(RestUploader.Upload(site + "/Shared Documents/Mail", mail, "notice.eml", new Dictionary<string, string>()));
            Location item = SharePointItem(site, "notice.eml");
            // As the copy and move commands look for a copied file: by its name in the destination folder.
            var copied = new PathInformation(SharePointFolder(site).FolderName, "notice.eml", "*");
            // The same library as a location described in JSON.
            var json = new Location("Json", "{\"site\":\"" + site + "\",\"library_urn\":\"Shared Documents\",\"folder\":\"Mail\"}\\", "notice.eml", "\\");
            Assert.True(ProtocolHandlers.ItemExists(item));
            Assert.True(ProtocolHandlers.ProtocolActions[item.Protocol].ItemExists(copied));
            Assert.True(ProtocolHandlers.ItemExists(json));

            ProtocolHandlers.ProtocolActions[item.Protocol].Delete(new[] { item });

            Assert.False(File.Exists(Stored(site, "notice.eml")));
            Assert.False(ProtocolHandlers.ItemExists(item));
            Assert.False(ProtocolHandlers.ProtocolActions[item.Protocol].ItemExists(copied));
            Assert.False(ProtocolHandlers.ItemExists(json));
        }

        [Fact]
        public void ASharePointItemNamedInItsFolderIsDeletedOnAnyHost()
        {
            string site = server.CreateSite("Mail");
            string mail = Eml("agenda.eml", "Agenda");
            Assert.True(RestUploader.Upload(site + "/Shared Documents/Mail", mail, "agenda.eml", new Dictionary<string, string>()));
            var item = new Location("Sharepoint", site + "/Shared Documents/Mail*", "/agenda.eml", "*");

            ProtocolHandlers.ProtocolActions[item.Protocol].Delete(new[] { item });

            Assert.False(File.Exists(Stored(site, "agenda.eml")));
        }

        [Fact]
        public void CopyingFilesPutsThemOnTheClipboardToBePasted()
        {
            string first = Eml("a.eml", "A");
            string second = Eml("b.eml", "B");

            ProtocolHandlers.ProtocolActions["File"].Copy(new[] { FileLocation(first), FileLocation(second) });

            Assert.Equal(new[] { first, second }, Clipboard.GetFileDropList().Cast<string>());
            var effect = (MemoryStream)Clipboard.GetData("Preferred DropEffect");
            Assert.Equal((int)DragDropEffects.Copy, BitConverter.ToInt32(effect.ToArray(), 0));
        }

        [Fact]
        public void LinkingFilesOpensAMessageLinkingToThem()
        {
            string mail = Eml("plan.eml", "Plan");
            var outlook = new Outlook.Application();

            ProtocolHandlers.ProtocolActions["File"].LinkItems(new[] { FileLocation(mail) });

            var message = (Outlook.MailItem)outlook.ActiveInspector().CurrentItem;
            Assert.Contains("<a href=\"" + new Uri(mail).AbsoluteUri + "\">" + mail + "</a>", message.HTMLBody);
        }

        [Fact]
        public void MovingIntoTheSourceFolderIsRefusedAndLeavesTheFiles()
        {
            string inbox = folder + "Inbox" + Separator;
            Directory.CreateDirectory(inbox);
            string other = inbox + "other.eml";
            File.WriteAllText(other, "other");
            string mail = Eml("same.eml", "Same");

            Assert.Throws<Exception>(() => ProtocolHandlers.ProtocolActions["File"].MoveTo(new[] { FileLocation(other), FileLocation(mail) }, FileLocation(folder)));

            Assert.True(File.Exists(other));
            Assert.True(File.Exists(mail));
        }

        [Fact]
        public void AMoveWhoseUploadFailsKeepsTheSource()
        {
            string site = server.CreateSite("Other");
            string mail = Eml("kept.eml", "Kept");
            var destination = SharePointFolder(site);

            Assert.ThrowsAny<Exception>(() => ProtocolHandlers.ProtocolActions[destination.Protocol].MoveTo(new[] { FileLocation(mail) }, destination));

            Assert.True(File.Exists(mail));
        }
    }
}
