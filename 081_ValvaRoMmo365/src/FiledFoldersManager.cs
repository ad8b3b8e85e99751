/*
 * Finds mailbox folders directly under the inbox whose extended string property carries a
 * "filedfolderid=<guid>" line, and queues every not-yet-filed message in them for filing to that
 * location. ManageAllFiledFodlersAsync turns the configured SharePoint URLs into a de-duplicated
 * host list. For each host, ManageFiledFolderItemsAsync gets a Graph token, rebuilds the shared
 * _graphServiceClient, pages through the inbox child folders and passes each matching folder to
 * ProcessFolderAsync. That method pages through the folder's messages and builds filing
 * information for each one with GetItemInformationAsync, using a single store entry id from
 * GetStoreEntryIdAsync. It drops items FilerDb already records for that location and queues the
 * rest inside two nested transactions.
 */
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Pellenex.Diagnostics;
using Pellenex.ValvaRo.CacheFiler;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ValvaRo.Authentication;

namespace ValvaRo.Mmo365
{
    public class FiledFoldersManager
    {
        /// <summary>
        /// Shared by every helper below and replaced on each ManageFiledFolderItemsAsync call, so
        /// it always carries the token of the tenant being processed; the private helpers only work
        /// after that method has assigned it.
        /// </summary>
        private Microsoft.Graph.GraphServiceClient _graphServiceClient;
        Pellenex.Diagnostics.Logger logger;
        /// <summary>
        /// Serves two roles: it answers whether an entry id was already filed to a location, and it
        /// opens the outer transaction under which new items are queued.
        /// </summary>
        FilerDb filingDb;
        public FiledFoldersManager() 
        { 
            logger = new Pellenex.Diagnostics.Logger("FiledFolders");
            filingDb = new Pellenex.ValvaRo.CacheFiler.FilerDb();
        }
        /// <summary>
        /// Tenants are processed one at a time, and each call is awaited before the next client
        /// replaces _graphServiceClient. A tenant without a token returns false, which is ignored
        /// here, so the loop moves on. The method always returns an empty string.
        /// </summary>
        public async Task<string> ManageAllFiledFodlersAsync()
        {
            // Get the list of tenants from SharepointTenants
            List<string> tenants = GetSharepointTenants();

            // Iterate over each tenant and manage all filed folders asynchronously
            foreach (var tenant in tenants)
            {
                logger.Log("Tenant name", tenant, ReportLevelType.info);
                await ManageFiledFolderItemsAsync(tenant);
            }

            return string.Empty;
        }
        /// <summary>
        /// credsource is a tenant host from GetSharepointTenants and is used as the credential
        /// source name. The method returns false only when no token is found, and true otherwise,
        /// even if no folder matched.
        /// </summary>
        public async Task<bool> ManageFiledFolderItemsAsync(string credsource)
        {
            string token = GetGraphToken(credsource);
            if (string.IsNullOrEmpty(token))
            {
                logger.Log("Unable to retrieve graph token", credsource, ReportLevelType.err);
                return false;
            }
            // The delegate adds the bearer header to every request, with the token captured in the
            // closure, so this client stays bound to the current tenant until it is replaced.
            _graphServiceClient = new GraphServiceClient(new DelegateAuthenticationProvider(requestMessage =>
            {
                requestMessage.Headers.Add("Authorization", "Bearer " + token);
                return Task.FromResult(0);
            }), global::Common.Registry.UserSettings.GraphBaseUrl);
            // The same property id is used both in the $expand filter and in the case-insensitive
            // match below, so the two always agree.
            var filterProp = "String 0x3004";
            List<MailFolder> folderlist = new List<Microsoft.Graph.Models.MailFolder>();
            var folders = await _graphServiceClient
                 .Me
                 .MailFolders["inbox"]
                 .ChildFolders
                 .GetAsync(r =>
                 {
                     // Each page holds up to 999 folders with only the id selected and only the
                     // one extended property expanded; further pages are fetched through
                     // OdataNextLink.
                     r.QueryParameters.Top = 999;
                     r.QueryParameters.Select = new[] { "id" };
                     r.QueryParameters.Expand = new[] { $"singleValueExtendedProperties($filter=id eq '{filterProp}')" };
                 });
            folderlist.AddRange(folders.Value);
            // Follows next links until none is returned, so folderlist ends up holding every
            // direct child of the inbox, not just the first page.
            while(folders.OdataNextLink!=null)
            {
                folders = await _graphServiceClient.Me.MailFolders["inbox"].ChildFolders.WithUrl(folders.OdataNextLink).GetAsync();
                folderlist.AddRange(folders.Value);
            }
            foreach (var item in folderlist)
            {
                var extendedProperties = item.SingleValueExtendedProperties;
                // Folders that lack the property come back with no matching entry and are skipped
                // without logging.
                if (extendedProperties != null)
                {
                    var filteredProperty = extendedProperties
                        .Where(prop => string.Equals(prop.Id, filterProp, StringComparison.OrdinalIgnoreCase))
                        .FirstOrDefault();
                    if (filteredProperty != null)
                    {
                        string comment = filteredProperty.Value;
                        if (!string.IsNullOrEmpty(comment))
                        {
                            logger.Log("Retrieved comment", comment, ReportLevelType.info);
                            // Split the comment string into key-value pairs
                            var keyValuePairs = comment.Split('\n');
                            string locationGuid = string.Empty;
                            // Iterate through the key-value pairs to find the value associated with the key "filedfolderid"
                            foreach (var pair in keyValuePairs)
                            {
                                // Splits only at the first '=', so a value may itself contain '='.
                                // Lines without '=' are ignored, the key must equal
                                // "filedfolderid" exactly and case-sensitively, and the first
                                // matching line wins.
                                var idx=pair.IndexOf('=');
                                if (idx != -1)
                                {
                                    var key = pair.Substring(0, idx);
                                    var value = pair.Substring(idx + 1);
                                    if (key.Equals("filedfolderid"))
                                    {
                                        locationGuid = value;
                                        break;
                                    }
                                }
                            }

                            // A folder whose value is missing or does not parse as a GUID is
                            // logged and skipped while the other folders continue; the original
                            // string, not the parsed Guid, is passed on.
                            if (string.IsNullOrEmpty(locationGuid) || !Guid.TryParse(locationGuid, out Guid locationGuidValue))
                            {
                                logger.Log("Unable to retrieve graph token", credsource, ReportLevelType.err);
                                continue;
                            }
                            else
                            {
                                
                                logger.Log("Retrieved locationguid", locationGuid, ReportLevelType.info);
                                // Awaited per folder, so folders are processed in order, one after
                                // another.
                                await ProcessFolderAsync(item.Id, locationGuid);

                            }
                        }
                        
                    }
                
                }

            }
            return true;

        }

        /// <summary>
        /// Always returns an empty string. Messages already recorded in FilerDb for this location
        /// GUID are left out, so processing the same folder again does not queue them twice.
        /// </summary>
        private async Task<string> ProcessFolderAsync(string folderId,string filinglocationGuid)
        {
            List<Message> messagesList = new List<Microsoft.Graph.Models.Message>();
            var emails = await _graphServiceClient
                .Me
                .MailFolders[folderId]
                .Messages
                .GetAsync(r =>
                {
                    r.QueryParameters.Top = 999;
                    r.QueryParameters.Select = new[] { "id" };
                });

            messagesList.AddRange(emails.Value);

            // Same paging as for folders: next links are followed until the list holds every
            // message id in the folder.
            while (emails.OdataNextLink != null)
            {
                emails = await _graphServiceClient.Me.MailFolders[folderId].Messages.WithUrl(emails.OdataNextLink).GetAsync();
                {
                    messagesList.AddRange(emails.Value);
                }
            }

            logger.Log("Retrieved emails count", messagesList.Count.ToString(), ReportLevelType.info);
            List<MailItemFilingInformation> itemInfos = new List<MailItemFilingInformation>();
            // Fetched once per folder and stamped on every item; it is an empty string if the
            // inbox lacks the property.
            string storeEntryId=await GetStoreEntryIdAsync();
            foreach (var email in messagesList)
            {
                // Costs one extra Graph request per message. A null result, meaning the message
                // has no entry id property, is neither checked nor queued.
                var itemInfo = await GetItemInformationAsync(email.Id, storeEntryId);

                if (itemInfo!=null && !filingDb.IsItemFiledAlready(itemInfo.EntryID, filinglocationGuid))
                {
                    logger.Log("Adding into list for queue", itemInfo.EntryID, ReportLevelType.info);
                    itemInfos.Add(itemInfo);
                }

            }
            if (itemInfos.Count > 0)
            {
                logger.Log("Queuing emails ", itemInfos.Count.ToString(), ReportLevelType.info);

                // Nothing is committed until every item has been queued. The item data transaction
                // commits first, and the filer transaction commits after it.
                using (var filingDbTransaction = filingDb.BeginTransaction())
                {
                    using (Pellenex.ValvaRo.CacheFiler.ItemDataDb itemDataDb = new Pellenex.ValvaRo.CacheFiler.ItemDataDb())
                    {
                        using (var itemDataTransaction = itemDataDb.BeginTransaction())
                        {
                            foreach (var itemInfo in itemInfos)
                            {
                                // Every queued item gets a fresh random queue id, so queue ids
                                // never come from the message itself.
                                var queueid = Guid.NewGuid().ToString();
                                logger.Log("Queuing email", queueid, ReportLevelType.info);

                                // All items share the same options: not marked reviewed, no link
                                // sent, the subject-append after-filing option, and the attachment
                                // option set to None.
                                FilingOptions filingOptions =
                                    new FilingOptions(
                                        markReviewed: false,
                                        sendLink: false,
                                        afterFilingOption: AfterFilingOptions.SubjectAppend,
                                        attachmentFilingOption: FileAttachmentOptions.None
                                    );
                                Processor.QueueForFiling(
                                     filingDbTransaction,
                                     itemDataTransaction,
                                     mailItemInformation: itemInfo,
                                     queueid,
                                     filinglocationGuid,
                                     attachmentsInformation: null,
                                     filingOptions: filingOptions,
                                     filingMethod: FilingMethod.FileToSentFolder
                                     );
                            }
                            logger.Profile();

                            itemDataTransaction.Commit();
                            logger.Profile();

                        }
                    }
                    filingDbTransaction.Commit();
                    logger.Profile();

                }
            }
            else
            {
                logger.Log("No new emails found for queueing ", string.Empty, ReportLevelType.info);
            }


            return string.Empty;
        }
        /// <summary>
        /// Fetches one message's addressing fields and the expanded binary extended property, then
        /// turns that property into an uppercase hex EntryID. It returns null when the property is
        /// absent, and the caller skips such messages.
        /// </summary>
        public async Task<MailItemFilingInformation> GetItemInformationAsync(string emailId, string storeEntryId)
        {

            var emailinfo= await _graphServiceClient
                .Me
                .Messages[emailId]
                .GetAsync(r =>
                {
                    r.QueryParameters.Select = new[] { "subject", "from", "sender", "toRecipients", "ccRecipients", "bccRecipients", "sentDateTime" };
                    r.QueryParameters.Expand = new[] { "singleValueExtendedProperties($filter=id eq 'Binary 0x0FFF')" };
                });
            string entryId = string.Empty;
            
            var filterProp = "Binary 0xFFF";
            var extendedProperties = emailinfo.SingleValueExtendedProperties;
            if (extendedProperties == null)
            {
                return null;
            }
            
            var filteredProperty = extendedProperties
                .Where(prop => string.Equals(prop.Id, filterProp, StringComparison.OrdinalIgnoreCase))
                .FirstOrDefault();
            if (filteredProperty == null)
            {
                return null;
            }
            {
                // Base64 is decoded, then written as hex without dashes; for example, "AQL/" gives
                // bytes 01 02 FF, BitConverter gives "01-02-FF" and the result is "0102FF".
                byte[] bytes = Convert.FromBase64String(filteredProperty.Value);
                entryId = BitConverter.ToString(bytes).Replace("-", string.Empty);

            }
            var subject=emailinfo.Subject;
            // From is taken from the Sender display name, not the From field, and stays null if
            // either part is missing.
            var fromName=emailinfo.Sender?.EmailAddress?.Name;

            var toRecipients = emailinfo.ToRecipients;
            string toList = string.Empty;
            // Names are joined with ';', so "Ann" and "Bob" become "Ann;Bob". Because of the
            // IsNullOrEmpty check, a null or empty leading name is replaced by the next one
            // instead of leaving a leading ';'.
            foreach (var toRecipient in toRecipients)
            {
                toList = string.IsNullOrEmpty(toList) ? toRecipient.EmailAddress?.Name : toList + ";" + toRecipient.EmailAddress?.Name;
            }
            var ccRecipients = emailinfo.CcRecipients;
            string cclist = string.Empty;
            foreach (var ccRecipient in ccRecipients)
            {
                cclist = string.IsNullOrEmpty(cclist) ? ccRecipient.EmailAddress?.Name : cclist + ";" + ccRecipient.EmailAddress?.Name;
            }
            var bccRecipients = emailinfo.BccRecipients;
            string bcclist = string.Empty;
            foreach (var bccRecipient in bccRecipients)
            {
                bcclist = string.IsNullOrEmpty(bcclist) ? bccRecipient.EmailAddress?.Name : bcclist + ";" + bccRecipient.EmailAddress?.Name;
            }
            // MessageClass is fixed to "IPM.Note" and FilingOnSend to false for every item built
            // here.
            MailItemFilingInformation itemInfo = new MailItemFilingInformation
            {
                To = toList,
                From = fromName,
                Subject = subject,
                EntryID= entryId,
                StoreEntryID = storeEntryId,
                MessageClass= "IPM.Note",
                FilingOnSend= false,
                Cc= cclist,
                Bcc=bcclist
            };
            return itemInfo;
        }
        /// <summary>
        /// Reads the binary extended property of the inbox folder itself and hex-encodes it the
        /// same way as the message entry id. It returns an empty string when the property is
        /// missing.
        /// </summary>
        private async Task<string> GetStoreEntryIdAsync()
        {
            var filterProp = "Binary 0xFFB";

            var extendedProperties = (await _graphServiceClient
               .Me
               .MailFolders["inbox"]
               .GetAsync(r =>
               {
                   r.QueryParameters.Select = new[] { "id" };
                   r.QueryParameters.Expand = new[] { "singleValueExtendedProperties($filter=id eq 'Binary 0x0FFB')" };
               }))
               .SingleValueExtendedProperties;
            if (extendedProperties == null)
            {
                return string.Empty;
            }
            
            var filteredProperty = extendedProperties
                .Where(prop => string.Equals(prop.Id, filterProp, StringComparison.OrdinalIgnoreCase))
                .FirstOrDefault();
            if (filteredProperty == null)
            {
                return string.Empty;
            }
            {
                byte[] bytes = Convert.FromBase64String(filteredProperty.Value);
                return BitConverter.ToString(bytes).Replace("-", string.Empty);

            }
         

        }
        /// <summary>
        /// Looks up stored authentication for the credential source with kind "Graph". Any status
        /// other than Found gives an empty string, which ManageFiledFolderItemsAsync treats as
        /// failure.
        /// </summary>
        public static string GetGraphToken(string credentialSourceName)
        {
            var authenticationinfo = ValvaRo.Authentication.AuthenticationInfoProvider.Instance.GetAuthenticationInfo(credentialSourceName, "Graph");

            if(authenticationinfo.Status != ValvaRo.Authentication.AuthenticationInfoStatus.Found)
            {
                return string.Empty;
            }
            return authenticationinfo.AuthenticationTokenAsString;
        }
        public static List<string> GetSharepointTenants()
        {
            List<string> rootSites = new List<string>();

            // Split comma-separated URLs and iterate over each URL
            var urls = global::Common.Registry.UserSettings.TenantSiteForSharePointBrowser.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var url in urls)
            {
                string rootSite; // declare rootSite here

                string cleanedUrl = url;

                // Ignore URLs containing "-my.sharepoint.com" or "-admin.sharepoint.com"
                if (cleanedUrl.IndexOf("-my.sharepoint.com", StringComparison.OrdinalIgnoreCase) > 0 ||
                    cleanedUrl.IndexOf("-admin.sharepoint.com", StringComparison.OrdinalIgnoreCase) > 0)
                {
                    continue;
                }

                // Parse the URL and extract the host
                Uri uri = new Uri(cleanedUrl);
                rootSite = uri.Host;

                // Check for duplicates
                bool isDuplicate = rootSites.Any(site => site.Equals(rootSite, StringComparison.OrdinalIgnoreCase));

                if (!isDuplicate)
                {
                    // Add the extracted host to the list
                    rootSites.Add(rootSite);
                }
            }
            return rootSites;
        }
    }
}
