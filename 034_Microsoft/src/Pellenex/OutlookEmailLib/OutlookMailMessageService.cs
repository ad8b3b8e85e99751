using System.Collections.Generic;
using Pellenex.SnapnSendLib.Services;

namespace Pellenex.OutlookEmailLib
{
    /// <summary>
    /// Provides methods to show mails using Outlook email application.
    /// </summary>
    public class OutlookMailMessageService : IOutlookMailMessageService, IMailMessageService
    {
        /// <summary>
        /// Loads the <c>Outlook</c> with existing data into a plain text mail message.
        /// </summary>
        /// <param name="subject">Mail message subject.</param>
        /// <param name="body">Plain text mail message body.</param>
        /// <param name="files">File(s) to be attached.</param>
        /// <param name="toRecepients">List of <c>Recipident</c> in <c>To</c>.</param>
        /// <param name="ccRecipients">List of <c>Recipident</c> in <c>CC</c>.</param>
        /// <param name="bccRecipients">List of <c>Recipident</c> in <c>BCC</c>.</param>
        public void ShowMailMessageDialog(string subject, string body, IList<string> files, IList<string> toRecepients, IList<string> ccRecipients, IList<string> bccRecipients)
        {
            // The IList arguments are passed on as IEnumerable recipients; none of them may be
            // null.
            EmailHelper.CreatePlainTextEmail(subject, body, files, toRecepients, ccRecipients, bccRecipients);
        }

        /// <summary>
        /// Loads the <c>Outlook</c> with existing data into a HTML mail message.
        /// </summary>
        /// <param name="subject">Mail message subject.</param>
        /// <param name="body">HTML mail message body.</param>
        /// <param name="files">File(s) to be attached.</param>
        /// <param name="toRecepients">List of <c>Recipident</c> in <c>To</c>.</param>
        /// <param name="ccRecipients">List of <c>Recipident</c> in <c>CC</c>.</param>
        /// <param name="bccRecipients">List of <c>Recipient</c> in <c>BCC</c>.</param>
        /// <param name="embedAttachments">Whether the attachments will be embedded in email message or not.</param>
        public void ShowHTMLMailMessageDialog(string subject, string body, IList<string> files, IList<string> toRecepients, IList<string> ccRecipients, IList<string> bccRecipients, bool embedAttachments)
        {
            // Any exception from starting Outlook or attaching a file reaches the caller of this
            // method.
            EmailHelper.CreateHTMLEmail(subject, body, files, toRecepients, ccRecipients, bccRecipients, embedAttachments);
        }
    }
}
