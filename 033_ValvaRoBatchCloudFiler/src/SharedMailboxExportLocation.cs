/*
 * Describes a shared mailbox chosen as a batch's source: its address, a display path and the
 * folders to export, converted to and from the ExportInfo JSON that Batch and MigrationStore
 * carry. Because the constructor is private, instances come only from FromSmtp, which starts with
 * an empty folder list, or from FromJson.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace ValvaRo.BatchCloudFiler
{
    internal class SharedMailboxExportLocation : ExportLocation
    {
        public List<MailboxFolder> MailboxFolders { get; set; }

        public void BuildPath()
        {
            // Mailbox "box" with Inbox exported and Sent not exported gives "box - Inbox"; with no
            // folder selected the path stays "box -".
            var path = $"{MailboxSmtp} -";
            foreach (var mailboxFolder in MailboxFolders)
            {
                if (mailboxFolder.Export)
                {
                    path += $" {mailboxFolder.Name}";
                }
            }
            Path = path;
        }

        SharedMailboxExportLocation() { }

        public static SharedMailboxExportLocation FromSmtp(string mailboxSMTP)
        {
            return new SharedMailboxExportLocation
            {
                MailboxSmtp = mailboxSMTP,
                MailboxFolders = new List<MailboxFolder>()
            };
        }

        public static SharedMailboxExportLocation FromJson(string exportLocationJson)
        {
            var sharedMailboxExportLocation = new SharedMailboxExportLocation();
            var json = JObject.Parse(exportLocationJson);
            sharedMailboxExportLocation.MailboxSmtp = json["mailboxSmtp"].Value<string>();
            sharedMailboxExportLocation.Path = json["path"].Value<string>();
            sharedMailboxExportLocation.MailboxFolders = JsonConvert.DeserializeObject<List<MailboxFolder>>(json["mailboxFolders"].ToString());
            return sharedMailboxExportLocation;
        }


        /// <summary>
        /// mailboxFolders is stored as a JSON string inside the object, not as a nested array;
        /// FromJson reads that string back through ToString before deserializing it, so both sides
        /// must change together.
        /// </summary>
        public override string GetJsonData()
        {
            var jsonData = new JObject(
                new JProperty("mailboxSmtp", MailboxSmtp),
                new JProperty("path", Path),
                new JProperty("mailboxFolders", JsonConvert.SerializeObject(MailboxFolders)));
            return jsonData.ToString(Formatting.None);
        }
    }
}
