/*
 * Pulls pending mobile filing requests for one account from a remote HTTP service and queues each
 * one into the local filing cache. The constructor reads the server, the account reference and a
 * certificate-override flag from the account's registry keys, and marks the instance valid only if
 * all of those reads succeed. GetFilingRequests downloads a JSON array and hands each entry to
 * QueueItem. After an entry is queued, it asks the server to delete that request. QueueItem maps
 * the entry's data fields and after-filing choice onto MailItemFilingInformation and
 * FilingOptions, taking the store entry id from the account's out key.
 */
using System;
using System.Net;
using Microsoft.Win32;
using System.IO;
using Pellenex.Diagnostics;
using Logger = Pellenex.Diagnostics.Logger;
using System.Runtime.Remoting.Channels;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using Pellenex.ValvaRo.CacheFiler;
using Newtonsoft.Json.Linq;

namespace ValvaRo.Mmo365
{
    /// <summary>
    /// Summary description for FilingRequests.
    /// </summary>
    public class FilingRequests : IReporter
    {

        #region Private variables

        /// <summary>
        /// Tracing
        /// </summary>
        ///         
        Logger logger = new Logger("Mmo365.FilingRequests");

        /// <summary>
        /// indicates if this instance has been disposed
        /// </summary>
        private bool disposed = false;
        /// <summary>
        /// Raised only through OnAnnounce.
        /// </summary>
        public event EventHandler<ReportEventArgs> Announce;

        Processor cacheprocessor = new Processor();
        /// <summary>
        /// The three keys are opened read-only in the constructor and stay open; registryaccountout
        /// is read again by QueueItem for every item.
        /// </summary>
        private RegistryKey registrycommon;
        private RegistryKey registryaccount;
        private RegistryKey registryaccountout;

        private string server;
        private string reference;
        private int accountnumber;
        /// <summary>
        /// Set only at the end of the constructor's try block. A missing key makes OpenSubKey
        /// return null, and the following GetValue throws a NullReferenceException, a
        /// SystemException, which leaves this false.
        /// </summary>
        private bool valid = false;
        #endregion

        #region public

        public bool isValid()
        {
            return valid;
        }
        #endregion Public

        /// <summary>
        /// Exceptions of type SystemException are swallowed, so callers must check isValid before
        /// relying on the instance.
        /// </summary>
        public FilingRequests(int accountnumber)
        {
            try
            {
                this.accountnumber = accountnumber;
                registrycommon = Registry.CurrentUser.OpenSubKey("Software\\brineLix\\ValvaRo\\Mmo365");
                registryaccount = Registry.CurrentUser.OpenSubKey(String.Format("Software\\brineLix\\ValvaRo\\Mmo365\\#{0}", this.accountnumber));
                registryaccountout = Registry.CurrentUser.OpenSubKey(String.Format("Software\\brineLix\\ValvaRo\\Mmo365\\#{0}\\out", this.accountnumber));

                // by default the server is the central server, this can then be overridden locally if required
                server = "https://filingserver.example";
                // A "Server" value in the common key replaces the default server.
                Object objvalue = registrycommon.GetValue("Server");
                if (objvalue != null)
                    server = objvalue.ToString();

                //getting client account reference in the account settings Registry

                objvalue = registryaccount.GetValue("Reference");
                if (objvalue != null)
                    reference = objvalue.ToString();

                bool ignore = false;
                objvalue = registrycommon.GetValue("Ignore Server Validation Failure");
                if (objvalue != null)
                    ignore = Convert.ToBoolean(objvalue);

                // The callback is installed on ServicePointManager, which is process-wide, so it
                // applies to every HttpWebRequest in the process, not just this instance.
                if (ignore)
                    ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(AcceptAllCertifications);
                valid = true;
            }
            catch (SystemException)
            {

            }
        }
        /// <summary>
        /// Returns true when there are no policy errors. Otherwise it returns true only when the
        /// sender is an HttpWebRequest whose host matches, ignoring case, the host of the
        /// configured server.
        /// </summary>
        private bool AcceptAllCertifications(object sender, X509Certificate certification, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == SslPolicyErrors.None)
                return true;

            // only ignore validation failures for the configured server
            HttpWebRequest request = sender as HttpWebRequest;
            Uri serverUri;
            return request != null
                && Uri.TryCreate(server, UriKind.Absolute, out serverUri)
                && string.Equals(request.RequestUri.Host, serverUri.Host, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Returns "" when the instance is invalid or has no reference. Otherwise it returns one
        /// text line per step for each request. Errors on a single entry are logged and added to
        /// the result, and the loop goes on; a failure fetching or parsing the list itself
        /// propagates.
        /// </summary>
        public string GetFilingRequests()
        {
            if (!valid || reference == null)
            {
                return "";
            }

            string getpath = "/mmo365/api/fileitem/r9822";
            string getdelpath = "/mmo365/api/fileitem/d951992id";

            string result = "";

            logger.Log("GetFilingRequests", server + getpath + "/" + reference, ReportLevelType.info);
            using (WebClient getclient = new WebClient())
            {
                using (Stream stream = getclient.OpenRead(server + getpath + "/" + reference))
                {
                    using (StreamReader streamreader = new StreamReader(stream))
                    {
                        logger.Log("GetFilingRequests", "stream opened", ReportLevelType.info);
                        String requestresult = streamreader.ReadToEnd();
                        logger.Log("GetFilingRequests obtained", requestresult, ReportLevelType.info);
                        JArray jarray = JArray.Parse(requestresult);

                        foreach (JObject item in jarray)
                        {
                            try
                            {
                                logger.Log("QueueItem", item["filingrequestid"].ToString(), ReportLevelType.info);

                                // The delete is sent only after QueueItem returns without an
                                // exception. If the delete then fails, the item is already queued
                                // locally but the request stays on the server.
                                QueueItem(item);

                                result = result + "\nmmo365 queued: " + item["filingrequestid"].ToString();
                                result = result + "\nmmo365 deleting request: " + item["filingrequestid"].ToString();

                                // call delete on the remote api for the queued request
                                WebClient getclientdel_p = new WebClient();
                                // The delete is a plain GET to the delete path with the reference
                                // and request id appended; the response body is never read.
                                using (Stream stream_p = getclientdel_p.OpenRead(server + getdelpath + "/" + reference + "/" + item["filingrequestid"]?.ToString())) 
                                {
                                }
                                result = result + "\nmmo365 deleted request: " + item["filingrequestid"].ToString();
                            }
                            catch (Exception deleterror)
                            {
                                logger.Log("QueueItem", deleterror, ReportLevelType.err);

                                result = result + "\nmmo365 error: " + item["filingrequestid"].ToString() + " :" + deleterror;
                            }


                        }
                    }
                }


            }

            return result;
        }

        /// <summary>
        /// verify whether the object has been disposed
        /// </summary>
        private void CheckDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }
        }
        protected void OnAnnounce(Report message)
        {
            // The delegate is copied to a local variable so that an unsubscribe between the null
            // check and the call cannot leave it null.
            EventHandler<ReportEventArgs> handler = Announce;
            if (handler != null)
            {
                handler(this, new ReportEventArgs(message));
            }
        }
        /// <summary>
        /// The result is always false. StoreEntryID stays unset when the out key has no value. A
        /// missing data field casts to null, and a null mapiId makes FromBase64String throw;
        /// GetFilingRequests catches that and records it against the request.
        /// </summary>
        private bool QueueItem(JObject item)
        {
            bool result = false;
            MailItemFilingInformation itemInfo = new MailItemFilingInformation();
            Object objvalue = registryaccountout.GetValue("StoreEntryID");
            if (objvalue != null)
            {
                itemInfo.StoreEntryID = objvalue.ToString();
            }
            itemInfo.FilingOnSend = false;

            string storelocation = (string)item["data"]["locationGuid"];
            string queueid = Guid.NewGuid().ToString();
            string afterFiling = (string)item["data"]["afterFiling"];

            string entryid= System.BitConverter.ToString(Convert.FromBase64String((string)item["data"]["mapiId"])).Replace("-", string.Empty);
            itemInfo.EntryID = entryid; 
            itemInfo.From = (string)item["data"]["from"];
            itemInfo.To = (string)item["data"]["to"];
            itemInfo.Subject = (string)item["data"]["subject"];
            //AfterFilingOptions 
            //SubjectAppend = 0,
            //DeleteItem = 1,
            //MoveItem = 2
            AfterFilingOptions afterFilingOption = AfterFilingOptions.MoveItem;
            // Matching is case-sensitive, so "SubjectAppend", an unknown value or null all fall
            // through to MoveItem.
            switch (afterFiling)
            {
                case "subjectappend":
                    afterFilingOption = AfterFilingOptions.SubjectAppend;
                    break;
                case "deleteitem":
                    afterFilingOption = AfterFilingOptions.DeleteItem;
                    break;
                case "movefiled":
                    afterFilingOption = AfterFilingOptions.MoveItem;
                    break;
                default :
                    afterFilingOption = AfterFilingOptions.MoveItem;
                    break;
            }

            // Queued directly through the processor without the transactions used in
            // FiledFoldersManager, and with the MobileFiling method.
            cacheprocessor.QueueForFiling(
                itemInfo,
                queueid,
                storelocation,
                attachmentsInformation: null,
                filingOptions:
                        new FilingOptions
                        (
                            markReviewed: false,
                            sendLink: false,
                            afterFilingOption: afterFilingOption,
                            attachmentFilingOption: FileAttachmentOptions.None
                        ),
                filingMethod: FilingMethod.MobileFiling
            );

            return result;
        }
    }
}
