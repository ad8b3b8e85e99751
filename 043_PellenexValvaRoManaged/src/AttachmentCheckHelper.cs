using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Outlook;

namespace Pellenex.ValvaRo.Managed
{
    /// <summary>
    /// Reminds the sender of an attachment the message mentions but does not carry; Outlook has
    /// its own reminder from version 15 on.
    /// </summary>
    internal static class AttachmentCheckHelper
    {
        private static readonly Regex AttachmentMention = new Regex(@"\battach(ed|ment|ments|ing)?\b", RegexOptions.IgnoreCase);

        /// <summary>
        /// Checks the message as it is sent; the sender may go back to it to attach the file.
        /// </summary>
        internal static void InitialSetup(MailItem mail)
        {
            ((ItemEvents_10_Event)mail).Send += (ref bool cancel) => cancel = IsAttachmentMissing(mail) && !ConfirmSendWithoutAttachment();
        }

        internal static bool IsAttachmentMissing(MailItem mail)
        {
            return mail.Attachments.Count == 0 && AttachmentMention.IsMatch(mail.Subject + "\n" + mail.Body);
        }

        private static bool ConfirmSendWithoutAttachment()
        {
            return System.Windows.Forms.MessageBox.Show("The message mentions an attachment, but nothing is attached. Send it anyway?", "ValvaRo",
                System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.Yes;
        }
    }
}
