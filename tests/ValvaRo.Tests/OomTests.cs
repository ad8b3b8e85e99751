using System;
using System.IO;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using Pellenex.ValvaRo.Oom.Email;
using Xunit;

namespace ValvaRo.Tests
{
    public class OomTests
    {
        /// <summary>
        /// The mail Oom opens for each Notify item.
        /// </summary>
        [Fact]
        public void NotificationMail_IsSavedAsHtmlAndShownInOutlook()
        {
            string subject = "Filing Notification: Budget " + Guid.NewGuid();
            ((NameSpaceClass)new Application().Session).AddStore(Path.Combine(Path.GetTempPath(), "oom.pst"));

            EmailHelper.CreateHTMLEmail(subject, "Filed to <b>Projects</b>", new string[0], Enumerable.Empty<string>(),
                Enumerable.Empty<string>(), Enumerable.Empty<string>(), false);

            var outlook = new Application();
            MailItem mail = outlook.Session.GetDefaultFolder(OlDefaultFolders.olFolderDrafts).Items.OfType<MailItem>()
                .Single(m => m.Subject == subject);
            Assert.Equal("<html><body>Filed to <b>Projects</b></body></html>", mail.HTMLBody);
            Assert.Equal(OlBodyFormat.olFormatHTML, mail.BodyFormat);
            Assert.Contains(outlook.Inspectors.Cast<Inspector>(), inspector => inspector.CurrentItem == mail);
        }
    }
}
