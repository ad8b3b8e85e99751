/*
 * Polls a filing queue over HTTP and handles each entry in turn. The constructor reads the server
 * address and a reference value from the current user's registry and creates one GraphRest
 * instance, so it must run before GetFilingRequests. GetFilingRequests downloads a JSON array from
 * a path built from those values and passes each object to FileItemGraph. It then calls a delete
 * path for that entry's filingrequestid. An error inside one entry is logged and written to the
 * console, and the loop continues with the next entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Pellenex.ValvaRo.CacheFiler;
using Pellenex.ValvaRo.Locations;
using Pellenex.Diagnostics;
using Logger = Pellenex.Diagnostics.Logger;

namespace ValvaRo.Mmo365
{
    /// <summary>
    /// Implements IReporter; Announce is the reporting event and is raised through OnAnnounce.
    /// </summary>
    public class AgentFilingRequests : IReporter
    {
        readonly Logger logger = new Logger("Mmo365.AgentFilingRequests");

        private bool disposed;

        /// <summary>
        /// Base settings key; it is null when the key does not exist, which is why every read uses
        /// ?. and keeps its default.
        /// </summary>
        private RegistryKey registry;

        /// <summary>
        /// The out subkey, read again for each item to get StoreEntryID; it can also be null.
        /// </summary>
        private RegistryKey registryout;

        private string server;

        /// <summary>
        /// Used as the last path segment of both URLs; if the registry has no Reference value it
        /// stays null, and concatenation turns it into an empty segment ending in "/".
        /// </summary>
        private string reference;

        /// <summary>
        /// Shared by every FileItemGraph call on this instance.
        /// </summary>
        private GraphRest gr;

        public event EventHandler<ReportEventArgs> Announce;

        public AgentFilingRequests()
        {
            registry = Registry.CurrentUser.OpenSubKey(@"Software\brineLix\ValvaRo\Mmo365");
            registryout = Registry.CurrentUser.OpenSubKey(@"Software\brineLix\ValvaRo\Mmo365\out");

            // Default used when the Server value is absent or the key is missing.
            server = "https://valvaro.example";
            object o = registry?.GetValue("Server");
            if (o != null)
            {
                server = o.ToString();
            }
            o = registry?.GetValue("Reference");
            if (o != null)
            {
                reference = o.ToString();
            }

            bool ignoreValidationFailure = false;
            o = registry?.GetValue("Ignore Server Validation Failure");
            if (o != null)
            {
                // A REG_DWORD value comes back as an int, so any nonzero number gives true; a
                // string value must read "True" or "False", or Convert.ToBoolean throws and the
                // constructor fails.
                ignoreValidationFailure = Convert.ToBoolean(o);
            }
            if (ignoreValidationFailure)
            {
                ServicePointManager.ServerCertificateValidationCallback = AcceptAllCertifications;
            }

            gr = new GraphRest();
        }

        private bool AcceptAllCertifications(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certification, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
            {
                return true;
            }
            HttpWebRequest request = sender as HttpWebRequest;
            Uri serverUri;
            return request != null && Uri.TryCreate(server, UriKind.Absolute, out serverUri) && string.Equals(request.RequestUri.Host, serverUri.Host, StringComparison.OrdinalIgnoreCase);
        }

        public void GetFilingRequests()
        {
            string queuePath = "/mmo365/api/fileitem/r9822";
            string deleteRequestPath = "/mmo365/api/fileitem/d951992id";
            
            logger.Log("GetFilingRequests", server + queuePath + "/" + reference, ReportLevelType.Verbose);

            // One WebClient serves both the queue download and every delete call, and the deletes
            // run while the queue stream is still open.
            using (WebClient wc = new WebClient())
            {
                using (Stream stream = wc.OpenRead(server + queuePath + "/" + reference))
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        logger.Log("GetFilingRequests", "stream opened", ReportLevelType.Verbose);

                        // Only the first line is read, so the whole array has to arrive on one
                        // line; any later lines are ignored.
                        String json = reader.ReadLine();

                        logger.Log("GetFilingRequests obtained", (json == null ? 0 : json.Length) + " characters", ReportLevelType.Verbose);

                        JArray jsQueue = JArray.Parse(json);
                        // The foreach casts each element to JObject outside the try block, so a
                        // non-object element throws out of the whole loop instead of being logged
                        // per entry.
                        foreach (JObject jsQueueItem in jsQueue)
                        {
                            try
                            {
                                // A missing filingrequestid makes the indexer return null, and
                                // ToString then throws; the catch below handles it and the entry
                                // is skipped.
                                Console.WriteLine("QueueItem: " + ((object)jsQueueItem["filingrequestid"]).ToString());
                                logger.Log("QueueItem", ((object)jsQueueItem["filingrequestid"]).ToString(), ReportLevelType.Verbose);
                                FileItemGraph(jsQueueItem);

                                // Reached only when FileItemGraph returned normally, so a failed
                                // entry is not deleted. OpenRead issues a GET, and Close discards
                                // the response.
                                wc.OpenRead(server + deleteRequestPath + "/" + reference + "/" + ((object)jsQueueItem["filingrequestid"])?.ToString()).Close();
                            }
                            catch (Exception ex)
                            {
                                logger.Log("QueueItem", ex, ReportLevelType.Error);
                                Console.WriteLine("QueueItem exception: " + ex.Message);
                            }
                        }
                    }
                }
            }
        }

        private void CheckDisposed()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }
        }

        protected void OnAnnounce(Report message)
        {
            // Copying the delegate to a local first means a handler removed on another thread
            // between the check and the call cannot leave a null invocation.
            EventHandler<ReportEventArgs> announce = this.Announce;
            if (announce != null)
            {
                announce(this, new ReportEventArgs(message));
            }
        }

        private void FileItemEws(JObject item)
        {
            MailItemFilingInformation mifi = new MailItemFilingInformation();

            object o = registryout?.GetValue("StoreEntryID");
            if (o != null)
            {
                mifi.StoreEntryID = o.ToString();
            }

            EwsHandler eh = new EwsHandler((string)item["data"]["ewsToken"]);

            mifi.FilingOnSend = false;

            string locGuid = (string)item["data"]["locationGuid"];
            
            Guid g = Guid.NewGuid();

            string afterFiling = (string)item["data"]["afterFiling"];
            string itemId = (string)item["data"]["itemId"];

            Dictionary<string, string> ewsProperties = eh.GetEmailItemProperties(itemId);
            mifi.Subject = ewsProperties["subject"];
            mifi.To = ewsProperties["to"];
            mifi.From = ewsProperties["from"];

            if (afterFiling == "subjectappend") { }
            else if (afterFiling == "deleteitem") { }
            else if (afterFiling == "movefiled") { }

            Byte[] mimeContent = eh.GetItemMimeContent(itemId);

            string sourcePath = "e:\\temp" + "\\cmm\\" + g.ToString() + ".eml";
            using (FileStream fs = new FileStream(sourcePath, FileMode.Create, FileAccess.Write))
            {
                fs.Write(mimeContent, 0, mimeContent.Length);
            }
            Console.WriteLine("caching: " + sourcePath);
        }

        /// <summary>
        /// Collects filing details for one queue entry. A missing "data" object makes the nested
        /// indexers throw, which the caller logs before skipping the delete.
        /// </summary>
        private void FileItemGraph(JObject item)
        {
            MailItemFilingInformation mifi = new MailItemFilingInformation();

            // Read from the registry on every call, so a changed StoreEntryID applies to the next
            // item without a new instance.
            object o = registryout?.GetValue("StoreEntryID");
            if (o != null)
            {
                mifi.StoreEntryID = o.ToString();
            }

            string apiToken = (string)item["data"]["apiToken"];

            mifi.FilingOnSend = false;

            string locGuid = (string)item["data"]["locationGuid"];
            
            Guid g = Guid.NewGuid();

            string afterFiling = (string)item["data"]["afterFiling"];
            string itemId = (string)item["data"]["itemId"];

            // The three indexers below throw KeyNotFoundException if the returned dictionary lacks
            // subject, to or from.
            Dictionary<string, string> ewsProperties = gr.GetEmailItemProperties(itemId);
            mifi.Subject = ewsProperties["subject"];
            mifi.To = ewsProperties["to"];
            mifi.From = ewsProperties["from"];

            if (afterFiling == "subjectappend") { }
            else if (afterFiling == "deleteitem") { }
            else if (afterFiling == "movefiled") { }

            gr.ConvertGraphIdtoEntryId(itemId, null);
        }


        private void UploadItem(JObject item)
        {

            MailItemFilingInformation mifi = new MailItemFilingInformation();

            object o = registryout?.GetValue("StoreEntryID");
            if (o != null)
            {
                mifi.StoreEntryID = o.ToString();
            }

            GraphApiHandler eh = new GraphApiHandler((string)item["data"]["apiToken"]);

            mifi.FilingOnSend = false;

            string locGuid = (string)item["data"]["locationGuid"];
            
            Guid g = Guid.NewGuid();

            string afterFiling = (string)item["data"]["afterFiling"];
            string itemId = (string)item["data"]["itemId"];

            Dictionary<string, string> ewsProperties = eh.GetEmailItemProperties(itemId);
            mifi.Subject = ewsProperties["subject"];
            mifi.To = ewsProperties["to"];
            mifi.From = ewsProperties["from"];

            if (afterFiling == "subjectappend") { }
            else if (afterFiling == "deleteitem") { }
            else if (afterFiling == "movefiled") { }

            Byte[] mimeContent = eh.GetItemMimeContent(itemId);

            string sourcePath = "e:\\temp" + "\\cmm\\" + g.ToString() + ".eml";
            using (FileStream fs = new FileStream(sourcePath, FileMode.Create, FileAccess.Write))
            {
                fs.Write(mimeContent, 0, mimeContent.Length);
            }
            Console.WriteLine("caching: " + sourcePath);
        }

        public string ItemFilename()
        {
            return "testfilename";
        } 
    }

}
