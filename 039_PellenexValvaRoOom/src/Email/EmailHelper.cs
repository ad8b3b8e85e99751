using Microsoft.Office.Interop.Outlook;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Pellenex.ValvaRo.Oom.Email
{
        /// <summary>
        /// Builds a mail item in the desktop Outlook instance, saves it and shows it to the user.
        /// </summary>
        public static class EmailHelper
        {
            #region MAPI constants
            /// <summary>
            /// The MAPI content-ID property links an attachment to a "cid:" reference in the HTML
            /// body.
            /// </summary>
            private const string SchemaPR_ATTACH_CONTENT_ID
                = "http://schemas.microsoft.com/mapi/proptag/0x3712001F";
            #endregion

            #region Public Methods

            /// <summary>
            /// Creates an HTML formatted outlook item.
            /// </summary>
            /// <param name="subject">Item subject.</param>
            /// <param name="body">Item body.</param>
            /// <param name="fileAttachmentPaths">List of attachments.</param>
            /// <param name="toRecepients">Recepients that go in the To: field.</param>
            /// <param name="ccRecipients">Recepients that go in the CC: field.</param>
            /// <param name="bccRecipients">Recepients that go in the BCC: field.</param>
            /// <param name="embedAttachments">Indicates that the attachments should be embeded to the HTML body.</param>
            public static void CreateHTMLEmail(
                string subject,
                string body,
                IList<string> fileAttachmentPaths,
                IEnumerable<string> toRecepients,
                IEnumerable<string> ccRecipients,
                IEnumerable<string> bccRecipients,
                                bool embedAttachments)
            {
                CreateEmail(subject, body, fileAttachmentPaths, toRecepients, ccRecipients, bccRecipients, Format.HTML, embedAttachments);
            }


            /// <summary>
            /// Creates a plain text outlook item.
            /// </summary>
            /// <param name="subject">Item subject.</param>
            /// <param name="body">Item body.</param>
            /// <param name="fileAttachmentPaths">List of attachments.</param>
            /// <param name="toRecepients">Recepients that go in the To: field.</param>
            /// <param name="ccRecipients">Recepients that go in the CC: field.</param>
            /// <param name="bccRecipients">Recepients that go in the BCC: field.</param>
            public static void CreatePlainTextEmail(
                string subject,
                string body,
                IList<string> fileAttachmentPaths,
                IEnumerable<string> toRecepients,
                IEnumerable<string> ccRecipients,
                IEnumerable<string> bccRecipients)
            {
                CreateEmail(subject, body, fileAttachmentPaths, toRecepients, ccRecipients, bccRecipients, Format.PlainText, false);
            }

            #endregion

            #region Private Methods

            private static void CreateEmail(
                string subject,
                string body,
                IList<string> fileAttachmentPaths,
                IEnumerable<string> toRecepients,
                IEnumerable<string> ccRecipients,
                IEnumerable<string> bccRecipients,
                                Format emailFormat,
                                bool embedAttachments)
            {
                MailItem mailItem = null;

                try
                {
                    mailItem = CreateNewMailItem(GetApplicationObject());
                    mailItem.Subject = subject;
                    // Empty recipient lists give an empty string, so that field stays blank. A
                    // null list throws.
                    mailItem.To = GetRecipientsString(toRecepients);
                    mailItem.CC = GetRecipientsString(ccRecipients);
                    mailItem.BCC = GetRecipientsString(bccRecipients);

                    switch (emailFormat)
                    {
                        case Format.HTML:
                            {

                                CreateHTMLBodyAndAttachments(mailItem, body, fileAttachmentPaths, embedAttachments);

                                break;
                            }
                        case Format.PlainText:
                            {
                                CreatePlainTextBodyAndAttachments(mailItem, body, fileAttachmentPaths);

                                break;
                            }
                        default:
                            {
                                // Reached only for enum values other than HTML and PlainText.
                                throw new NotSupportedException();
                            }
                    }

                    // Display(false) opens the window without blocking, so this call returns while
                    // the item is still open.
                    mailItem.Save();
                    ((_MailItem)mailItem).Display(false);
                }
                finally
                {
                    mailItem = null;
                }
            }

            private static void CreateHTMLBodyAndAttachments(
                MailItem mailItem,
                string body,
                IList<string> files,
                bool embedAttachments)
            {
                mailItem.BodyFormat = OlBodyFormat.olFormatHTML;

                // The body goes in unescaped, so it must already be HTML markup. For example, "Hi"
                // becomes "<html><body>Hi</body></html>".
                string finalHtmlBody = string.Format("<html><body>{0}</body></html>", body);

                for (int i = 0; i < files.Count; i++)
                {
                    mailItem.Attachments.Add(files[i], OlAttachmentType.olByValue, Type.Missing, Type.Missing);
                    mailItem.Save();
                    if (embedAttachments)
                    {
                        var guid = Guid.NewGuid().ToString();
                        // Outlook attachment indexes start at 1, so i + 1 is the attachment just
                        // added, as long as the item started with no attachments.
                        mailItem.Attachments[i + 1].PropertyAccessor.SetProperty(SchemaPR_ATTACH_CONTENT_ID, guid);

                        // Each embedded attachment adds one image reference before the closing
                        // tag. With two attachments, the images appear in the order the files were
                        // added.
                        finalHtmlBody = finalHtmlBody.Replace(
                            "</body>",
                            string.Format("<br/><img src=\"cid:{0}\"/></body>", guid));
                    }
                }

                // The body is set once, after all the image references have been added.
                mailItem.HTMLBody = finalHtmlBody;
            }

            private static MailItem CreateNewMailItem(Application oApp)
            {
                return (MailItem)oApp.CreateItem(OlItemType.olMailItem);
            }

            private static void CreatePlainTextBodyAndAttachments(
                MailItem mailItem,
                string body,
                IEnumerable<string> files)
            {
                mailItem.BodyFormat = OlBodyFormat.olFormatPlain;

                foreach (string file in files)
                {
                    mailItem.Attachments.Add(file, OlAttachmentType.olByValue, Type.Missing, Type.Missing);

                    mailItem.Save();
                }

                // The body is set only after every attachment has been added and saved.
                mailItem.Body = body;
            }

            /// <summary>
            /// If the Outlook object exists, it will be returned. Otherwise, a new object is created
            /// and initialized. A new object will be created when this method is called from within a
            /// custom add-in. A custom add-in is started independently from the Outlook session
            /// processes. Therefore, a custom add-in doesn't have access to 
            /// the running Outlook session.
            /// </summary>
            private static Application GetApplicationObject()
            {
                Application app = null;

                // Check whether there is an Outlook process running.
                try
                {
                    // GetActiveObject throws when no Outlook instance is registered. The exception
                    // is swallowed so the code falls back to starting one.
                    app = Marshal.GetActiveObject("Outlook.Application") as Application;
                }

                catch { }

                // Failures while starting Outlook or logging on are not caught here and reach the
                // caller.
                if (app == null)
                {
                    // If the Outlook process is not running, start it and the Explorer.
                    try
                    {
                        //Changed to work around the API not finding the Application when it's running.
                        // The instance is created from the COM class id (0006F03A-0000-0000-C000-000000000046,
                        // Application's coclass) rather than the ProgID.
                        app = new Application();
                        ((_NameSpace)app.GetNamespace("MAPI")).Logon(String.Empty, String.Empty, Missing.Value, Missing.Value);
                    }
                    finally { }
                }
                return app;
            }

            /// <summary>
            /// Converts a list of recepients to a string which contains the recepients
            /// seperated by a semicolon.
            /// </summary>
            /// <param name="recepients">List of recepients</param>
            private static string GetRecipientsString(IEnumerable<string> recepients)
            {
                // Each recipient is followed by a semicolon. For example, ["a", "b"] gives "a;b;".
                return recepients.Aggregate(string.Empty, (current, recepient) => current + (recepient + ";"));
            }
            #endregion

            #region Types

            private enum Format
            {
                HTML,
                PlainText
            }

            #endregion
        }
    }
