#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using System.Reflection;
using System.Runtime.InteropServices;

#endregion

namespace Pellenex.OutlookEmailLib
{
    /// <summary>
    /// Manages everything needed to create email using Outlook.
    /// </summary>
    public static class EmailHelper
    {
        /// <summary>
        ///Schema for setting content ID for embedded attachments.
        /// </summary>
        private const string SchemaPR_ATTACH_CONTENT_ID = @"http://schemas.microsoft.com/mapi/proptag/0x3712001F";

        /// <summary>
        /// Creates email using HTML format and displays it to user.
        /// </summary>
        /// <param name="subject">Email subject.</param>
        /// <param name="body">Email body.</param>
        /// <param name="fileAttachmentPaths">List of files to attach.</param>
        /// <param name="toRecepients">List of recepients in TO.</param>
        /// <param name="ccRecipients">List of recepients in CC.</param>
        /// <param name="bccRecipients">List of recepients in BCC.</param>
        /// <param name="embedAttachments">Whether to embed attachments in email or not.</param>
        public static void CreateHTMLEmail(string subject, string body, IList<string> fileAttachmentPaths, IEnumerable<string> toRecepients, IEnumerable<string> ccRecipients, IEnumerable<string> bccRecipients, bool embedAttachments)
        {
            // The format is fixed to HTML here, so only this entry point can embed attachments
            // inline.
            EmailHelper.CreateEmail(subject, body, fileAttachmentPaths, toRecepients, ccRecipients, bccRecipients, Format.HTML, embedAttachments);
        }

        /// <summary>
        /// Creates email using plain text format and displays it to user.
        /// </summary>
        /// <param name="subject">Email subject.</param>
        /// <param name="body">Email body.</param>
        /// <param name="fileAttachmentPaths">List of files to attach.</param>
        /// <param name="toRecepients">List of recepients in TO.</param>
        /// <param name="ccRecipients">List of recepients in CC.</param>
        /// <param name="bccRecipients">List of recepients in BCC.</param>
        public static void CreatePlainTextEmail(string subject, string body, IList<string> fileAttachmentPaths, IEnumerable<string> toRecepients, IEnumerable<string> ccRecipients, IEnumerable<string> bccRecipients)
        {
            // Plain text cannot reference an inline image, so embedding is always turned off on
            // this path.
            EmailHelper.CreateEmail(subject, body, fileAttachmentPaths, toRecepients, ccRecipients, bccRecipients, Format.PlainText, embedAttachments: false);
        }

        /// <summary>
        /// Creates email from different parameters using <paramref name="emailFormat"/>.
        /// </summary>
        /// <param name="subject">Email subject.</param>
        /// <param name="body">Email body.</param>
        /// <param name="fileAttachmentPaths">List of file full paths to attach.</param>
        /// <param name="toRecepients">List of recepients in TO.</param>
        /// <param name="ccRecipients">List of recepients in CC.</param>
        /// <param name="bccRecipients">List of recepients in BCC.</param>
        /// <param name="emailFormat">Email format type.</param>
        /// <param name="embedAttachments">Whether to embed file attachments in email message in HTML format or not.</param>
        private static void CreateEmail(string subject, string body, IList<string> fileAttachmentPaths, IEnumerable<string> toRecepients,
            IEnumerable<string> ccRecipients, IEnumerable<string> bccRecipients, Format emailFormat, bool embedAttachments)
        {
            // Declared outside the try so the finally block can reach it; the finally only clears
            // this local reference and releases nothing else.
            MailItem mailItem = null;
            try
            {
                // Reuses a running Outlook instance when there is one, otherwise starts one and
                // logs on before creating the item.
                mailItem = EmailHelper.CreateNewMailItem(GetApplicationObject());
                
                //Set the subject
                mailItem.Subject = subject;

                //Set the recepients
                mailItem.To = GetRecipientsString(toRecepients);
                // Each recipient list must be non-null, since GetRecipientsString enumerates it;
                // an empty list yields an empty string and leaves the field blank.
                mailItem.CC = GetRecipientsString(ccRecipients);
                mailItem.BCC = GetRecipientsString(bccRecipients);

                //Set the body and add the attachments
                switch (emailFormat)
                {
                    case Format.HTML:
                        // The HTML path saves after every attachment so that Attachments can be
                        // indexed by position straight after Add.
                        EmailHelper.CreateHTMLBodyAndAttachments(mailItem: mailItem, body: body, files: fileAttachmentPaths, embedAttachments: embedAttachments);
                        break;
                    case Format.PlainText:
                        EmailHelper.CreatePlainTextBodyAndAttachments(mailItem: mailItem, body: body, files: fileAttachmentPaths);
                        break;
                    default:
                        // Unreachable for the two defined Format values; only an unlisted value
                        // cast into Format gets here.
                        throw new NotSupportedException();
                }
                //Display the message
                mailItem.Save();
                ((_MailItem)mailItem).Display(Type.Missing);
            }
            finally
            {
                // Dropping the reference does not release the COM object; the draft stays open in
                // Outlook for the user to review and send.
                mailItem = null;
            }
        }

        /// <summary>
        /// Creates email body in HTML and attach the files.
        /// </summary>
        /// <param name="mailItem">Mail item to modify.</param>
        /// <param name="body">Email body.</param>
        /// <param name="files">List of files to attach to email.</param>
        /// <param name="embedAttachments">Whether to embed file attachments in email message in HTML format or not.</param>
        private static void CreateHTMLBodyAndAttachments(MailItem mailItem, string body, IList<string> files, bool embedAttachments)
        {
            //Set the message body format to HTML
            mailItem.BodyFormat = OlBodyFormat.olFormatHTML;
            
            //Format the email body
            string emailBody = String.Format("<html><body>{0}</body></html>", body);

            // files must be non-null; with zero files the loop is skipped and the body is only
            // wrapped in html and body tags.
            for (int file = 0; file < files.Count; file++)
            {
                // Attachments are added in list order, so Attachments[file + 1] is the one just
                // added because the COM collection is 1-based: file 0 maps to index 1.
                mailItem.Attachments.Add(files[file], OlAttachmentType.olByValue, Type.Missing, Type.Missing);

                //Save the email so we can grab the attachments for use below
                mailItem.Save();

                //If the email needs to have attachments embedded in it then we would need to set the PR_ATTACH_CONTENT_ID
                //property of the attachment to a guid value.
                if (embedAttachments)
                {
                    //Create a new guid for this attachment
                    string guid = Guid.NewGuid().ToString();

                    //Set the guid as the value for SchemaPR_ATTACH_CONTENT_ID for this attachment                    
                    mailItem.Attachments[file + 1].PropertyAccessor.SetProperty(EmailHelper.SchemaPR_ATTACH_CONTENT_ID, guid);

                    //Create html to include the inline image. Since we don't know the type of image then we can not include that in the src attribute, its valid to leave it out.
                    emailBody = emailBody.Replace("</body>", String.Format("<br/><img src=\"cid:{0}\"/></body>", guid));
                }
            }

            //Set the HTML body
            mailItem.HTMLBody = emailBody;
        }

        /// <summary>
        /// Creates new mail item.
        /// </summary>
        /// <param name="oApp">Application object to use which created the new item.</param>        
        private static MailItem CreateNewMailItem(Application oApp)
        {
            // The cast holds because olMailItem always yields a mail item from CreateItem.
            return (MailItem)oApp.CreateItem(OlItemType.olMailItem);
        }

        /// <summary>
        /// Creates email body in plain and attach the files.
        /// </summary>
        /// <param name="mailItem">Mail item to modify.</param>
        /// <param name="body">Email body.</param>
        /// <param name="files">List of files to attach to email.</param>
        private static void CreatePlainTextBodyAndAttachments(MailItem mailItem, string body, IEnumerable<string> files)
        {
            //Set the message body format to plain text
            mailItem.BodyFormat = OlBodyFormat.olFormatPlain;
            
            // Each file is a full path, and Add throws if the file cannot be read, which leaves a
            // partly built draft behind.
            foreach (var file in files)
            {
                mailItem.Attachments.Add(file, OlAttachmentType.olByValue, Type.Missing, Type.Missing);
                mailItem.Save();
            }

            // The body is set after the attachments, matching the HTML path, where the body is
            // written last.
            mailItem.Body = body;
        }

        /// <summary>
        /// Gets Outlook application object.
        /// </summary>
        /// <returns></returns>
        private static Application GetApplicationObject()
        {
            // Get the existing object
            Application oApp = null;

            // GetActiveObject throws when Outlook is not running, so the failure is swallowed and
            // a new instance is started below.
            try
            {
                //Get the running instance if any
                oApp = Marshal.GetActiveObject("Outlook.Application") as Application;
            }
            catch
            {
                // Ignore the exception
            }

            // Both a failed lookup and a running object that does not cast to Application land
            // here.
            if (oApp == null)
            {
                // The finally block is empty, so any failure to start Outlook or to log on reaches
                // the caller.
                try
                {
                    // The Outlook application is created from its coclass (CLSID
                    // 0006F03A-0000-0000-C000-000000000046). Logon
                    // with empty profile and password uses the default profile, and Missing.Value
                    // leaves ShowDialog and NewSession at their defaults.
                    oApp = new Microsoft.Office.Interop.Outlook.Application();
                    ((_NameSpace)oApp.GetNamespace("MAPI")).Logon(String.Empty, String.Empty, Missing.Value, Missing.Value);
                }
                finally
                {

                }
            }

            // Never null on return: the creation path either succeeds or throws.
            return oApp;
        }

        /// <summary>
        /// Get the string of recepients with a delimiter of <c>;</c>.
        /// </summary>
        /// <param name="recepients"></param>
        /// <returns></returns>
        private static string GetRecipientsString(IEnumerable<string> recepients)
        {
            // Every entry is followed by a semicolon, including the last, e.g. {"a@x", "b@y"}
            // gives "a@x;b@y;". Entries are not trimmed or de-duplicated.
            return recepients.Aggregate(String.Empty, (current, recepient) => current + recepient + ";");
        }

        /// <summary>
        /// Email format types.
        /// </summary>
        private enum Format
        {
            /// <summary>
            /// Used only to choose the branch in CreateEmail; the values are not passed to Outlook.
            /// </summary>
            HTML = 0,
            PlainText = 1
        }
    }
}
