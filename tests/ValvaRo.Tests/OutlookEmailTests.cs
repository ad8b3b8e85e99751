using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;
using Pellenex.SnapnSendLib.Services;
using Xunit;

namespace ValvaRo.Tests
{
    public class OutlookEmailTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "mail-" + Guid.NewGuid().ToString("N"));

        public OutlookEmailTests()
        {
            Directory.CreateDirectory(folder);
            ((NameSpaceClass)new Application().Session).AddStore(Path.Combine(folder, "mail.pst"));
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private string File(string name, string text)
        {
            string path = Path.Combine(folder, name);
            System.IO.File.WriteAllText(path, text);
            return path;
        }

        /// <summary>Loaded by name as SnapnSend loads it, then used as the editor uses it to mail markups embedded.</summary>
        [Fact]
        public void HtmlMail_OpensInOutlookWithTheFilesAttachedAndEmbedded()
        {
            var service = (IOutlookMailMessageService)Activator.CreateInstance(
                Assembly.Load("OutlookEmailLib").GetType("Pellenex.OutlookEmailLib.OutlookMailMessageService"));
            string subject = "Markup " + Guid.NewGuid();

            service.ShowHTMLMailMessageDialog(subject, "See below", new List<string> { File("a.png", "first"), File("b.png", "second") },
                new List<string>(), new List<string>(), new List<string>(), true);

            MailItem mail = new Application().Inspectors.Cast<Inspector>().Select(i => i.CurrentItem).OfType<MailItem>().Single(m => m.Subject == subject);
            Assert.Equal(new[] { "a.png", "b.png" }, mail.Attachments.Cast<Attachment>().Select(a => a.FileName));
            var ids = mail.Attachments.Cast<Attachment>().Select(a => (string)a.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x3712001F")).ToList();
            Assert.Equal("<html><body>See below<br/><img src=\"cid:" + ids[0] + "\"/><br/><img src=\"cid:" + ids[1] + "\"/></body></html>", mail.HTMLBody);
            Assert.NotEqual(ids[0], ids[1]);
            Assert.NotEmpty(mail.EntryID);
        }

        [Fact]
        public void PlainMail_JoinsEachRecipientListAndAttachesWithoutEmbedding()
        {
            string subject = "Plain " + Guid.NewGuid();

            ((IMailMessageService)new Pellenex.OutlookEmailLib.OutlookMailMessageService()).ShowMailMessageDialog(subject, "Body text",
                new List<string> { File("c.txt", "third") }, new List<string> { "ann@example.com", "bob@example.com" },
                new List<string> { "cat@example.com" }, new List<string>());

            MailItem mail = new Application().Inspectors.Cast<Inspector>().Select(i => i.CurrentItem).OfType<MailItem>().Single(m => m.Subject == subject);
            Assert.Equal(OlBodyFormat.olFormatPlain, mail.BodyFormat);
            Assert.Equal("Body text", mail.Body);
            Assert.Equal(new[] { "ann@example.com", "bob@example.com", "cat@example.com" }, mail.Recipients.Cast<Recipient>().Select(r => r.Address));
            Assert.Equal(new[] { "c.txt" }, mail.Attachments.Cast<Attachment>().Select(a => a.FileName));
            Assert.Throws<COMException>(() => mail.Attachments[1].PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x3712001F"));
        }
    }
}
