/*
 * Fetches the emails that a mobile filing app has queued for filing and files them from the
 * desktop mail store. The constructor selects the tenant SharePoint credential sources and
 * registers each one in a static list that caches its API base. FileEmailsFromMobile then works
 * through each source in turn. It gets a Graph token and resolves the API base once. It asks that
 * base for the queued items and turns each item into filing information from MAPI message details.
 * Finally it hands each item to the filing processor and links its recipients to the chosen
 * location in the local stores database. A failure is logged and skips only the current source or
 * item.
 */
using ValvaRo.Authentication;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Pellenex.Diagnostics;
using Logger = Pellenex.Diagnostics.Logger;
using Pellenex.ValvaRo.CacheFiler;
using Pellenex.Mapi;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Net;
using System.Text;
using Registry = Common.Registry.UserSettings;
using StoresDb = Pellenex.ValvaRo.StoresDb;

namespace ValvaRo.Mmo365
{
    public class MobileFilingRequests
    {
        /// <summary>
        /// Validates if the user is an active Mailman user
        /// </summary>
        private const string VALIDATE_USER_API = "https://api.filing-service.example/validateuser";

        /// <summary>
        /// This key will enable users to retrieve the api base
        /// </summary>
        private const string API_BASE_API_KEY = "<API_BASE_API_KEY>";

        /// <summary>
        /// Key used to request the desktop filing queue
        /// </summary>
        private const string DESKTOP_LOCATIONS_SETTINGS_API_KEY = "<DESKTOP_LOCATIONS_SETTINGS_API_KEY>";

        /// <summary>
        /// This list is static, so every instance shares it, and an API base fetched for a
        /// credential source is reused for the rest of the process.
        /// </summary>
        private static List<AuthenticationInfo> authenticationInfoList = new List<AuthenticationInfo>();

        /// <summary>
        /// The public setter can replace the whole list, and that drops any cached API bases.
        /// </summary>
        public static List<AuthenticationInfo> AuthenticationInfoList
        {
            get => authenticationInfoList;

            set => authenticationInfoList = value;
        }

        private readonly List<string> credentialSourceNameList = new List<string>();

        private readonly Logger logger = new Logger("Mmo365.MobileFilingRequests");

        /// <summary>
        /// The filter is case-insensitive. It keeps names that contain "sharepoint.com" but drops
        /// personal-site and admin hosts. For example, "tenant.sharepoint.com" is kept, while
        /// "tenant-my.sharepoint.com" and "tenant-admin.sharepoint.com" are excluded.
        /// </summary>
        public MobileFilingRequests()
        {
            credentialSourceNameList = AuthenticationInfoProvider.Instance.GetAuthenticationInfoList("sharepoint").Where(a => a.CredentialSourceName.IndexOf("sharepoint.com", StringComparison.OrdinalIgnoreCase) >= 0
                                                                  && a.CredentialSourceName.IndexOf("-my.sharepoint.com", StringComparison.OrdinalIgnoreCase) == -1
                                                                  && a.CredentialSourceName.IndexOf("-admin.sharepoint.com", StringComparison.OrdinalIgnoreCase) == -1)
                                                                  .Select(b => b.CredentialSourceName).ToList();

            // A placeholder with an empty ApiBase is added only when the name is not listed yet.
            // Building another instance therefore neither duplicates entries nor wipes an API base
            // that was already fetched.
            foreach (var credentialSourceName in credentialSourceNameList)
            {
                if (!AuthenticationInfoList.Any(x => x.CredentialSourceName == credentialSourceName))
                {
                    AuthenticationInfoList.Add(new AuthenticationInfo() { CredentialSourceName = credentialSourceName, ApiBase = string.Empty });
                }
            }
        }

        public void FileEmailsFromMobile()
        {
            foreach (var credentialSourceName in credentialSourceNameList)
            {
                // Each credential source has its own try block, so an exception from one source is
                // logged and the loop moves on to the next source.
                try
                {
                    logger.Log($"FileEmailsFromMobile GetGraphToken", credentialSourceName);
                    var graphToken = GetGraphToken(credentialSourceName);

                    // GetGraphToken returns an empty string whenever the stored authentication
                    // info is not valid, and that source is then skipped.
                    if (string.IsNullOrEmpty(graphToken))
                    {
                        logger.Log("Failed to get graph token", string.Empty, ReportLevelType.Error);
                        continue;
                    }

                    logger.Log($"FileEmailsFromMobile GetAPIBase", string.Empty);
                    var apiBase = string.Empty;

                    // The API base is fetched lazily. Only the first call for a source whose
                    // cached ApiBase is null or empty goes to the network, and later runs read the
                    // cached value.
                    foreach (var item in AuthenticationInfoList)
                    {
                        if (item.CredentialSourceName == credentialSourceName)
                        {
                            if (item.ApiBase == null || item.ApiBase == "")
                            {
                                // GetAPIBase throws on request or service errors, and the outer
                                // catch handles those. An empty result here comes only from a
                                // successful response whose "apibase" value is empty.
                                item.ApiBase = GetAPIBase(graphToken);
                                if (string.IsNullOrEmpty(item.ApiBase))
                                {
                                    logger.Log("Failed to get api base", string.Empty, ReportLevelType.Error);
                                    continue;
                                }
                                apiBase = item.ApiBase;
                                break;
                            }
                            else
                            {
                                apiBase = item.ApiBase;
                            }
                            break;
                        }
                    }

                    // The returned list holds at most one response, and it is empty when the
                    // request failed or returned no items.
                    var messageResponses = GetMessagesForFiling(graphToken, apiBase, credentialSourceName);
                    if (!messageResponses.Any())
                    {
                        continue;
                    }

                    // The result can be empty even when items were returned, because items missing
                    // ids or with unknown locations are dropped.
                    var mailItemFilingInformationList = CreateMailItemFilingInformation(messageResponses);
                    if (mailItemFilingInformationList.Any())
                    {
                        FileEmails(mailItemFilingInformationList);
                    }
                }
                catch (Exception ex)
                {
                    logger.Log("Failed to file email", ex, ReportLevelType.Error);
                }
            }
        }

        /// <summary>
        /// The graph token travels in the JSON body and not in a header. The endpoint path is
        /// appended to apiBase with no separator, so apiBase must end with a slash.
        /// </summary>
        private List<MessageResponse> GetMessagesForFiling(string graphToken, string apiBase, string credentialSourceName)
        {
            var messageResponses = new List<MessageResponse>();

            logger.Log("Initiate Message API call", string.Empty);

            var requestBody = new Dictionary<string, object>
            {
                { "type", "DesktopFilingQueueRequest" },
                { "format", 1 },
                { "apiKey", DESKTOP_LOCATIONS_SETTINGS_API_KEY },
                { "graphToken", graphToken }
            };

            try
            {
                var jsonBody = JsonConvert.SerializeObject(requestBody);
                var byteData = Encoding.UTF8.GetBytes(jsonBody);

                var httpWebRequest = (HttpWebRequest)WebRequest.Create(apiBase + "api/getdesktopfilingrequests");
                httpWebRequest.Accept = "application/json;odata=verbose";
                httpWebRequest.ContentType = "application/json; odata=verbose";
                httpWebRequest.Method = "POST";
                // ContentLength must match the encoded byte count and is set before the body is
                // written.
                httpWebRequest.ContentLength = byteData.Length;

                using (var stream = httpWebRequest.GetRequestStream())
                {
                    stream.Write(byteData, 0, byteData.Length);
                }

                // Any exception from sending, reading or parsing is caught below, and an empty
                // list is returned instead of throwing.
                using (var response = (HttpWebResponse)httpWebRequest.GetResponse())
                {
                    string jsonResponse = string.Empty;
                    using (var stream = response.GetResponseStream())
                    {
                        using (var streamReader = new System.IO.StreamReader(stream))
                        {
                            jsonResponse = streamReader.ReadToEnd();
                        }
                    }

                    // Json.NET matches JSON property names to the MessageResponse properties
                    // without regard to case.
                    var responseObj = JsonConvert.DeserializeObject<MessageResponse>(jsonResponse);

                    // The raw response is logged only when the user setting turns this on.
                    if (Registry.AddMobileFilingApiMessageResponse)
                    {
                        logger.Log("Message API call response", jsonResponse);
                    }

                    // Only a response with at least one item is passed on. An empty queue is
                    // logged as a warning for this credential source.
                    if (responseObj.Items.Any())
                    {
                        messageResponses.Add(responseObj);
                    }
                    else
                    {
                        logger.Log("Failed to obtain ItemIds for Credential Source Name", credentialSourceName, ReportLevelType.Warning);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Log("Unable to get messages for filing (Unknown Exception)", ex, ReportLevelType.Error);
            }

            return messageResponses;
        }

        /// <summary>
        /// Each item needs both a store entry id and a MAPI entry id. Its LocationId must also map
        /// to a store path in the local stores database. An item that fails any of these checks is
        /// skipped, and only some of the skips are logged.
        /// </summary>
        private List<MailItemFilingInformation> CreateMailItemFilingInformation(List<MessageResponse> messageResponses)
        {
            var mailItemFilingInformationList = new List<MailItemFilingInformation>();

            foreach (var messageResponse in messageResponses)
            {
                // A null or empty response ends the whole method with an empty list, which also
                // discards entries built from earlier responses.
                if (messageResponse is null
                    || messageResponse.Items is null
                    || !messageResponse.Items.Any())
                {
                    logger.Log("Get messages for filing", "No messages found for filing", ReportLevelType.Warning);
                    return new List<MailItemFilingInformation>();
                }

                logger.Log("Get messages for filing", $"Found {messageResponse.Items.Count()} message/s for filing");

                foreach (var item in messageResponse.Items)
                {
                    if (string.IsNullOrEmpty(item.StoreEntryId))
                    {
                        logger.Log("Error", "Message is missing a Store Entry Id", ReportLevelType.Error);
                        continue;
                    }

                    if (string.IsNullOrEmpty(item.MapiEntryId))
                    {
                        logger.Log("Error", "Message is missing a Mapi Entry Id", ReportLevelType.Error);
                        continue;
                    }

                    var mapi = new OutlookItems();

                    // An item whose location id has no store path is skipped without a log entry.
                    if (CheckLocationIdExists(item.LocationId))
                    {
                        var messageDetails = mapi.GetMessageForMobileFiling(item.StoreEntryId, item.MapiEntryId);

                        // The MAPI helper reports a failure through an "Exception" key in the
                        // returned dictionary instead of throwing, so the message is logged and
                        // skipped.
                        if (messageDetails.ContainsKey("Exception"))
                        {
                            logger.Log("Failed to get message - " + item.MapiEntryId, messageDetails["Exception"], ReportLevelType.Error);
                            continue;
                        }

                        // The recipients string is split on semicolons, and empty parts are
                        // removed below. For example, "a;b;" becomes ["a", "b"].
                        var recipientList = messageDetails["Recipients"].Split(';').ToList();

                        mailItemFilingInformationList.Add(new MailItemFilingInformation()
                        {
                            StoreEntryID = item.StoreEntryId,
                            EntryID = item.MapiEntryId,
                            Subject = messageDetails["Subject"],
                            From = messageDetails["From"],
                            To = messageDetails["To"],
                            Recipients = recipientList.Where(x => !string.IsNullOrEmpty(x)).ToList(),
                            BestSuggestedLocationGuid = item.LocationId,
                            BestSuggestedLocationDescription = item.MapiEntryId,
                            AfterFilingOptions = ConvertStringToAfterFilingOption(item.AfterFiling),
                            FilingOnSend = false,
                        });
                        logger.Log("Add message for filling", item.MapiEntryId);
                    }
                }
            }
            return mailItemFilingInformationList;
        }

        /// <summary>
        /// Each message gets its own batch id and is queued with FilingMethod.MobileFilingApp. Its
        /// recipients are then linked to the filing location inside one transaction on the stores
        /// database. The queueing comes before the transaction, and nothing here undoes a queued
        /// filing if the database step throws.
        /// </summary>
        private void FileEmails(List<MailItemFilingInformation> mailItemFilingInformationList)
        {
            foreach (var mailItemFilingInformation in mailItemFilingInformationList)
            {
                try
                {
                    var batchId = Guid.NewGuid().ToString();
                    var requestManager = new Processor();

                    requestManager.QueueForFiling(mailItemFilingInformation,
                                                  batchId,
                                                  mailItemFilingInformation.BestSuggestedLocationGuid,
                                                  mailItemFilingInformation.AfterFilingOptions,
                                                  FilingMethod.MobileFilingApp);

                    using (var dbContext = new StoresDb.Stores())
                    {
                        using (var dbTransaction = dbContext.BeginTransaction())
                        {
                            foreach (var recipient in mailItemFilingInformation.Recipients)
                            {
                                // Each recipient is linked to the filing location with an empty
                                // second argument. Every link is written inside the same
                                // transaction.
                                StoresDb.Stores.UpdateContactEmailStoresLink(dbTransaction, recipient, string.Empty, mailItemFilingInformation.BestSuggestedLocationGuid);
                            }

                            // The commit runs only after every recipient has been written. An
                            // exception on any earlier step skips the commit and reaches the catch
                            // blocks below.
                            dbTransaction.Commit();
                        }
                    }

                    logger.Log("Successfully filed message", mailItemFilingInformation.EntryID);
                }
                catch (SQLiteException sqliteEx)
                {
                    // A busy database and other SQLite errors differ only in the log text, and in
                    // both cases the loop continues with the next message.
                    if (sqliteEx.ResultCode == SQLiteErrorCode.Busy)
                    {
                        logger.Log($"Unable to file messages (Database busy).", sqliteEx, ReportLevelType.Error);
                    }
                    else
                    {
                        logger.Log($"Unable to file messages (Unknown SQLiteException).", sqliteEx, ReportLevelType.Error);
                    }
                }
                catch (Exception ex)
                {
                    logger.Log($"Unable to file messages (Unknown Exception).", ex, ReportLevelType.Error);
                }
            }
        }

        #region helpers

        /// <summary>
        /// The graph credential is looked up under the same credential source name as the
        /// SharePoint one.
        /// </summary>
        private string GetGraphToken(string credentialSourceName)
        {
            var authenticationInfo = AuthenticationInfoProvider.Instance.GetAuthenticationInfo(credentialSourceName, "graph");
            if (authenticationInfo.Status == AuthenticationInfoStatus.ValidAuthenticationInfo)
            {
                return authenticationInfo.AuthenticationTokenAsString;
            }
            return string.Empty;
        }

        /// <summary>
        /// The method posts the API key and the graph token as JSON to the validate-user endpoint
        /// and reads "apibase" from a 200 response. A response with any other status logs the
        /// service's "error" value and throws. Every exception is logged and then rethrown, so
        /// callers must handle failure.
        /// </summary>
        private string GetAPIBase(string graphToken)
        {
            string apiBase = string.Empty;

            try
            {
                var requestBody = new Dictionary<string, string>
                        {
                            { "apiKey", API_BASE_API_KEY },
                            { "graphToken", graphToken }
                        };

                var jsonBody = JsonConvert.SerializeObject(requestBody);
                var byteData = Encoding.UTF8.GetBytes(jsonBody);

                var httpWebRequest = (HttpWebRequest)WebRequest.Create(VALIDATE_USER_API);
                httpWebRequest.Accept = "application/json; odata=verbose";
                httpWebRequest.ContentType = "application/json; odata=verbose";
                httpWebRequest.Method = "POST";
                httpWebRequest.ContentLength = byteData.Length;

                using (var stream = httpWebRequest.GetRequestStream())
                {
                    stream.Write(byteData, 0, byteData.Length);
                }

                using (var response = (HttpWebResponse)httpWebRequest.GetResponse())
                {
                    string jsonResponse = string.Empty;
                    using (var stream = response.GetResponseStream())
                    {
                        using (var streamReader = new System.IO.StreamReader(stream))
                        {
                            jsonResponse = streamReader.ReadToEnd();
                        }
                    }

                    // The body is parsed before the status is checked, so a body that is not JSON
                    // throws here and is logged as an unknown exception.
                    JObject joResponse = JObject.Parse(jsonResponse);

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        apiBase = joResponse["apibase"].ToString();
                    }
                    else
                    {
                        var error = joResponse["error"].ToString();
                        logger.Log("Error getting API base endpoint", error, ReportLevelType.Error);
                        throw new Exception(error);
                    }
                }

                logger.Log($"Retrieved API base", apiBase);
            }
            catch (WebException wEx)
            {
                logger.Log($"GetAPIBase failed with a WebException", wEx, ReportLevelType.Error);
                throw;
            }
            catch (Exception ex)
            {
                logger.Log($"GetAPIBase failed with unknown exception", ex, ReportLevelType.Error);
                throw;
            }
            return apiBase;
        }

        /// <summary>
        /// Matching is exact and case-sensitive. Any unlisted value, including null or
        /// "MoveFiledItems", falls through to LeaveInFilingLocation. Both "movetodeleteitems" and
        /// "deleteitem" map to the deleted-items option.
        /// </summary>
        private AfterFilingOptions ConvertStringToAfterFilingOption(string afterFilingOption)
        {
            switch (afterFilingOption)
            {
                case "movefileditems":
                    return AfterFilingOptions.MoveToFiledMessagesFolder;
                case "movetofiledfolders":
                    return AfterFilingOptions.MoveToFiledFoldersFolder;
                case "movetodeleteitems":
                case "deleteitem":
                    return AfterFilingOptions.MoveToDeletedMessagesFolder;
                default:
                    return AfterFilingOptions.LeaveInFilingLocation;
            }
        }

        /// <summary>
        /// A new stores database context is opened for each call, and the location counts as
        /// existing when GetStorePath returns a non-null path.
        /// </summary>
        private bool CheckLocationIdExists(string bestSuggestedLocationGuid)
        {
            using (var dbContext = new StoresDb.Stores())
            {
                return dbContext.GetStorePath(bestSuggestedLocationGuid) != null;
            }
        }
        #endregion

        #region Classes

        /// <summary>
        /// Caches the API base for one credential source and is exposed through the static
        /// AuthenticationInfoList.
        /// </summary>
        public class AuthenticationInfo
        {
            public string ApiBase { get; set; }

            public string CredentialSourceName { get; set; }
        }

        /// <summary>
        /// Shape of the filing-queue response that Json.NET deserializes. Items holds the queued
        /// messages.
        /// </summary>
        private class MessageResponse
        {
            public string Type { get; set; }

            public double DataFormat { get; set; }

            public ItemData[] Items { get; set; }
        }

        /// <summary>
        /// Each queued message carries its MAPI ids, the target location id and an after-filing
        /// option string.
        /// </summary>
        private class ItemData
        {
            public string AfterFiling { get; set; }

            public string ItemId { get; set; }

            public string LocationId { get; set; }

            public string MapiEntryId { get; set; }

            public string StoreEntryId { get; set; }
        }

        #endregion
    }
}
