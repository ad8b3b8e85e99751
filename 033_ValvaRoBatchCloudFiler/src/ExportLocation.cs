/*
 * Models where a batch exports mail from: a base holding a path and mailbox address, and a public
 * folder variant that pairs an EWS Folder with its id. Only the variant can be stored, by turning
 * its id and path into compact JSON and parsing them back.
 */
using Microsoft.Exchange.WebServices.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ValvaRo.BatchCloudFiler
{
    public class ExportLocation
    {
        public string Path { get; set; }
        public string MailboxSmtp { get; set; }

        /// <summary>
        /// The base has no stored form, so callers get a JSON string only from subclasses that
        /// override this.
        /// </summary>
        public virtual string GetJsonData()
        {
            throw new System.NotSupportedException();
        }
    }

    internal class PublicFolderExportLocation : ExportLocation
    {
        public string FolderId { get; set; }

        public Folder Folder { get; set; }

        public PublicFolderExportLocation(Folder folder, string path)
        {
            Folder = folder;
            FolderId = folder.Id.ToString();
            Path = path;
        }

        /// <summary>
        /// Rebuilds a location from GetJsonData output. Only folderId and path come back, so Folder
        /// stays null and MailboxSmtp stays unset.
        /// </summary>
        public PublicFolderExportLocation(string exportLocationJson)
        {
            JObject jObject = JObject.Parse(exportLocationJson);
            FolderId = jObject["folderId"].Value<string>();
            Path = jObject["path"].Value<string>();
        }

        public override string GetJsonData()
        {
            JObject jObject = new JObject
            {
                { "folderId", FolderId },
                { "path", Path }
            };

            return jObject.ToString(Formatting.None, null);
        }
    }
}
