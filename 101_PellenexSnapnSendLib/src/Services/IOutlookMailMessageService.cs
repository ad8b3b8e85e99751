using System.Collections.Generic;

namespace Pellenex.SnapnSendLib.Services
{
    /// <summary>
    /// A mail message service that opens Outlook's own message window, which can show an HTML body
    /// with the attachments embedded in it.
    /// </summary>
    public interface IOutlookMailMessageService
    {
        void ShowHTMLMailMessageDialog(string subject, string body, IList<string> files, IList<string> toRecepients, IList<string> ccRecipients, IList<string> bccRecipients, bool embedAttachments);
    }
}
