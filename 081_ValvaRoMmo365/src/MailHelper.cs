using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Graph.Me.SendMail;
using Microsoft.Graph.Models;

namespace ValvaRo.Mmo365
{
    /// <summary>
    /// Sends mail as the signed-in user through Graph.
    /// </summary>
    internal static class MailHelper
    {
        /// <summary>
        /// <paramref name="recipients"/> holds one address or several separated by ";".
        /// </summary>
        public static async Task ComposeAndSendMailAsync(string subject, string bodyContent, string recipients)
        {
            var message = new Message
            {
                Subject = subject,
                Body = new ItemBody { ContentType = BodyType.Html, Content = bodyContent },
                ToRecipients = recipients.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(address => new Recipient { EmailAddress = new EmailAddress { Address = address.Trim() } })
                    .ToList(),
            };

            await AuthenticationHelper.GetAuthenticatedClient().Me.SendMail.PostAsync(new SendMailPostRequestBody { Message = message, SaveToSentItems = true });
        }
    }
}
