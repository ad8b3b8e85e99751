using System.Collections.Generic;

namespace Pellenex.SnapnSendLib.Services
{
    /// <summary>
    /// Opens a new mail message with the given content for the user to send.
    /// </summary>
    public interface IMailMessageService
    {
        void ShowMailMessageDialog(string subject, string body, IList<string> files, IList<string> toRecepients, IList<string> ccRecipients, IList<string> bccRecipients);
    }
}
