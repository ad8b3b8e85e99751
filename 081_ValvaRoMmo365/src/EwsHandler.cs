/*
 * Wraps an Exchange Web Services connection for reading and sending mail. Each constructor gathers
 * credentials from the registry, from its arguments, or as a bearer token, and then calls Connect.
 * Connect prefers token authentication over user name and password and points the service at the
 * URL from user settings. The public methods then share that one service to convert an EWS id to a
 * hex entry id, read a message's subject, display-to and sender name, fetch its MIME content, or
 * send a message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Win32;
using Pellenex.ValvaRo.CacheFiler;
using Pellenex.Diagnostics;
using Logger = Pellenex.Diagnostics.Logger;

namespace ValvaRo.Mmo365
{
    class EwsHandler
    {
        readonly Logger logger = new Logger("Mmo365.EwsHandler");

        private RegistryKey registry;

        private string password;
        private string account;
        private string ewsToken;

        private ExchangeService service;

        public EwsHandler()
        {
            registry = Registry.CurrentUser.OpenSubKey(@"Software\brineLix\ValvaRo\Mmo365");

            // The Reference value serves as the account name; if the key is missing, both account
            // and password stay null before Connect runs.
            object o = registry?.GetValue("Reference");
            if (o != null)
            {
                account = o.ToString();
            }
            logger.Log("EwsHandler connecting", account, ReportLevelType.Verbose);

            o = registry?.GetValue("Password");
            if (o != null)
            {
                password = o.ToString();
            }

            Connect();
        }

        public EwsHandler(string account, string password)
        {
            this.account = account;
            this.password = password;

            Connect();
        }

        public EwsHandler(string ewsToken)
        {
            this.ewsToken = ewsToken;

            Connect();
        }

        private void Connect()
        {
            service = new ExchangeService(ExchangeVersion.Exchange2013);

            // A non-empty token takes precedence and the credentials are not set; in the token
            // constructor account stays null, and ConvertEwsIdtoEntryId passes it as the mailbox.
            if (!string.IsNullOrEmpty(ewsToken))
            {
                service.HttpHeaders.Add("Authorization", "bearer " + ewsToken);
                Console.WriteLine("EwsHandler using bearer token");
            }
            else
            {
                service.Credentials = new WebCredentials(account, password);
            }

            service.TraceEnabled = false;
            service.TraceFlags = (TraceFlags)Int64.MaxValue;

            // The URL is read on every Connect; a null or relative setting makes the Uri
            // constructor throw, so the EwsHandler constructor fails.
            service.Url = new Uri(global::Common.Registry.UserSettings.ExchangeWebServicesUrl);
            Console.WriteLine("EwsHandler connected");
            logger.Log("EwsHandler", "connected", ReportLevelType.Verbose);
        }

        public string ConvertEwsIdtoEntryId(string ewsId)
        {
            AlternateId q = new AlternateId();
            q.Format = IdFormat.EwsId;
            q.Mailbox = account;
            q.UniqueId = ewsId;
            // Asks the server to translate the id from EwsId to HexEntryId format for the mailbox
            // in account; the result is cast to AlternateId to read its UniqueId.
            var res = service.ConvertId(q, IdFormat.HexEntryId);
            return ((AlternateId)res).UniqueId;
        }

        public Dictionary<string, string> GetEmailItemProperties(string ewsId)
        {
            Console.WriteLine("getting email properties from ews");
            logger.Log("GetItemProperties", "start", ReportLevelType.Verbose);

            // Binds with the default property set; a message without a sender makes Sender null,
            // and reading its Name then throws.
            EmailMessage message = EmailMessage.Bind(service, ewsId);

            Dictionary<string, string> properties = new Dictionary<string, string>();
            properties.Add("subject", message.Subject);
            // DisplayTo is the recipients' display text as one string, not a list of addresses.
            properties.Add("to", message.DisplayTo);
            properties.Add("from", message.Sender.Name);

            logger.Log("GetEmailItemProperties", "done", ReportLevelType.Verbose);
            Console.WriteLine("got email properties from ews");

            return properties;
        }

        public Byte[] GetItemMimeContent(string ewsId)
        {
            logger.Log("GetItemMimeContent", "start", ReportLevelType.Verbose);

            // MimeContent is not among the default properties, so it is requested explicitly;
            // DateTimeSent and Subject are loaded as well, but only the MIME bytes are returned.
            PropertySet propertySet = new PropertySet(ItemSchema.MimeContent);
            propertySet.Add(ItemSchema.DateTimeSent);
            propertySet.Add(ItemSchema.Subject);
            Item emailItem = Microsoft.Exchange.WebServices.Data.Item.Bind(service, ewsId, propertySet);
            
            logger.Log("GetItemMimeContent", "done", ReportLevelType.Verbose);
            Console.WriteLine("got email mime content from ews");

            return emailItem.MimeContent.Content;
        }

        public void SendEmail(String recipient, String subject, String body)
        {
            EmailMessage message = new EmailMessage(service);
            message.ToRecipients.Add(recipient);
            message.Subject = subject;
            message.Body = new MessageBody(body);
            // Send transmits the message without saving a copy to Sent Items.
            message.Send();
        }

        private Item retrieveEmailOAuth(string ewsUrl, string token, string itemEwsId, string itemId)
        {
            Guid g = Guid.NewGuid();
            // Uses its own token-authenticated service built from the given URL, separate from the
            // instance service that Connect set up.
            ExchangeService service = new ExchangeService(ExchangeVersion.Exchange2013) { Url = new Uri(ewsUrl) };            
            service.HttpHeaders.Add("Authorization", "bearer " + token);
            PropertySet propertySet = new PropertySet(ItemSchema.MimeContent);
            propertySet.Add(ItemSchema.DateTimeSent);
            propertySet.Add(ItemSchema.Subject);
            return Microsoft.Exchange.WebServices.Data.Item.Bind(service, itemEwsId, propertySet);
        }

        private void CacheEmailOAuth(string ewsUrl, string token, string itemEwsId, string itemId, string cacheFolder)
        {
            string guidOut = Guid.NewGuid().ToString();
            Item email = retrieveEmailOAuth(ewsUrl, token, itemEwsId, itemId);

            string emailItemId = string.Empty;
            using (FileStream fs = new FileStream(cacheFolder + "\\" + guidOut + ".eml", FileMode.Create, FileAccess.Write))
            {
                fs.Write(email.MimeContent.Content, 0, email.MimeContent.Content.Length);
            }
        }
    }
}
