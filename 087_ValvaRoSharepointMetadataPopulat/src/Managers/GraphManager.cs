/*
 * Pages through Microsoft Graph search results for .msg and .eml list items in a last-modified
 * time window, turns each hit into a BatchFileInfo, downloads a file to a temporary directory, and
 * writes email metadata back to the item's SharePoint columns. GetSearchRequest builds the query
 * that GetNextBatch sends, and GetFileInfo and GetValue read the hit fields that request asked
 * for, including the column aliases from GetColumnAliasesAndType. Initialize must run before
 * DownloadFileToTempArea so that the temporary directory exists. UploadMetadata chooses between a
 * configurable OnePlace column map and a fixed column map.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using System.Net;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Graph.Search.Query;
using SiteQuery = Microsoft.Kiota.Abstractions.RequestConfiguration<Microsoft.Graph.Shares.Item.Site.SiteRequestBuilder.SiteRequestBuilderGetQueryParameters>;
using System.Text;
using Cyredor.Search;
using System;
using System.Text.Json;
using ValvaRo.Sharepoint.MetadataPopulator.Models;
using Pellenex.Diagnostics;
using Newtonsoft.Json;

namespace ValvaRo.Sharepoint.MetadataPopulator.Managers
{
    public class GraphManager
    {
        private const string SPDateTimeFormat = "yyyy-MM-ddTHH:mm:ssZ";
        private readonly GraphServiceClient graphServiceClient;
        /// <summary>
        /// The path ends with a separator. Initialize creates it, and DownloadFileToTempArea
        /// refuses any file name that resolves outside it.
        /// </summary>
        private readonly string downloadDirectoryPath = Environment.ExpandEnvironmentVariables(@"%temp%\ValvaRo\SharepointMetadataPopulator\");
        /// <summary>
        /// Size of each search page. A batch holds the first page plus any following hits that
        /// share that page's oldest timestamp.
        /// </summary>
        private readonly int batchSize;

        public GraphManager(GraphServiceClient graphServiceClient, int batchSize)
        {
            this.graphServiceClient = graphServiceClient;
            this.batchSize = batchSize;
        }

        /// <summary>
        /// GetDirectoryName on a path that ends in a separator returns that directory itself;
        /// CreateDirectory also creates missing parents and does nothing if the directory already
        /// exists.
        /// </summary>
        public void Initialize()
        {
            // Create directory to store temporary files if it dosen't already exist
            System.IO.Directory.CreateDirectory(Path.GetDirectoryName(downloadDirectoryPath));
        }

        /// <summary>
        /// Collects one batch of hits, newest first, from the window from endLastModifiedTime
        /// (inclusive) to startLastModifiedTime (exclusive). The first page sets
        /// batchLastModifiedDate to its oldest timestamp, and later pages keep adding hits until
        /// one is older than that, so items sharing the boundary timestamp are never split across
        /// batches. Example: with batchSize 3, a first page of 10:05, 10:04 and 10:03 and a second
        /// page of 10:03 and 10:02 gives four items and stops at 10:02.
        /// </summary>
        public async Task<BatchInfo> GetNextBatch(object data, DateTime startLastModifiedTime, DateTime endLastModifiedTime)
        {
            // Set from the first page only; later pages may report a different total.
            var totalCount = 0;
            var result = new List<BatchFileInfo>();
            var breakLoop = false;
            var from = 0;
            var size = batchSize;
            var loopCount = 0;
            // MaxValue is never compared. The check below runs only from the second page, after
            // this has been set from the first.
            var batchLastModifiedDate = DateTime.MaxValue;
            do
            {
                var searchRequestObjects = GetSearchRequest(data, startLastModifiedTime, endLastModifiedTime, from, size);
                var searchResponse = await graphServiceClient.Search.Query.PostAsQueryPostResponseAsync(new QueryPostRequestBody { Requests = searchRequestObjects });
                // Only one request was sent, so only the first response and its first hit
                // container are read.
                var hitContainers = searchResponse.Value[0].HitsContainers;

                var hits = hitContainers.First();

                var newTotalCount = hits.Total ?? 0;
                if (loopCount == 0)
                {
                    totalCount = newTotalCount;
                }

                // On the first page this ends with an empty result; on a later page it ends the
                // loop and keeps what has been collected.
                if (newTotalCount == 0)
                {
                    break;
                }
                
                // An empty page means the results have run out, which ends the batch even if no
                // older timestamp was seen.
                var hitCount = hits.Hits?.Count() ?? 0;
                if (hitCount == 0)
                {
                    break;
                }

                foreach (var hit in hits.Hits)
                {
                    // The request asks only for list items, so each resource is a ListItem.
                    var driveItem = (ListItem)hit.Resource;
                    var fileInfo = GetFileInfo(driveItem);

                    // Applies only from the second page. Leaving the foreach here also ends the
                    // do-while through breakLoop.
                    if (loopCount > 0 && fileInfo.LastModifiedTime < batchLastModifiedDate)
                    {
                        breakLoop = true;
                        break;
                    }
                    result.Add(fileInfo);
                }

                if (loopCount == 0)
                {
                    // Reached only when the first page had hits, so result is not empty. Because
                    // results are sorted descending, the last item is the oldest.
                    batchLastModifiedDate = result.Last().LastModifiedTime;
                }

                from += size;
                loopCount += 1;
            } while (!breakLoop);

            return new BatchInfo(result, totalCount);
        }

        /// <summary>
        /// Builds the column dictionary and patches it onto the list item's fields in one request,
        /// limited to 30 seconds. A cancellation, including that timeout, is rethrown as a plain
        /// Exception whose message is the full text of the cancellation exception.
        /// </summary>
        public async Task UploadMetadata(string siteId, string listId, string listItemId, Cyredor.Search.Metadata metadata, bool onePlaceModeEnabled)
        {
            var metaDataFields = onePlaceModeEnabled ? GetOnePlaceFieldsToUpload(metadata) : GetFieldsToUpload(metadata);

            var listItem = new FieldValueSet
            {
                AdditionalData = metaDataFields
            };

            try
            {
                // Disposing the source after the call releases its timer.
                using (var cts = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(30)))
                {
                    _ = await graphServiceClient.Sites[siteId].Lists[listId].Items[listItemId].Fields.PatchAsync(listItem, cancellationToken: cts.Token);
                }
            }
            catch (TaskCanceledException ex)
            {
                throw new Exception(ex.ToString());
            }
        }

        /// <summary>
        /// Maps metadata keys to the SharePoint column names read from the custom column settings
        /// and skips each column left empty in those settings. A column is added only when the
        /// metadata has its key, except the has-attachments column, which is always set once it is
        /// configured.
        /// </summary>
        public Dictionary<string, object> GetOnePlaceFieldsToUpload(Cyredor.Search.Metadata document)
        {
            var data       = CustomColumnSettingsManager.InitialiseProperties();
            var fieldsToUpload = new Dictionary<string, object>();

            // Adds one column. convert reshapes the value first, and maxLen then cuts it if it is
            // a string. Dictionary.Add throws if two settings name the same column.
            void r(string sharePointField, string metadataKey, int? maxLen = null, Func<object, object> convert = null)
            {
                if (string.IsNullOrEmpty(sharePointField))
                {
                    return;
                }

                // The has-attachments value is derived from the attachment-count entry already
                // added, so the EmAttachCount call must come before this one. Example:
                // NonEmbeddedAttachments 2 is stored as "2", parsed back to 2, and gives true;
                // with no count entry the value is false.
                if (sharePointField == data.EmHasAttachments)
                {
                    if (fieldsToUpload.TryGetValue(data.EmAttachCount, out var attachCountObj))
                    {
                        int attachCount = 0;
                        // The count is normally the string written by the EmAttachCount converter,
                        // but int and long values are accepted too. An unparsable string counts as
                        // zero.
                        if (attachCountObj is string strVal && int.TryParse(strVal, out int parsed))
                        {
                            attachCount = parsed;
                        }
                        else if (attachCountObj is int intVal)
                        {
                            attachCount = intVal;
                        }
                        else if (attachCountObj is long longVal)
                        {
                            attachCount = (int)longVal;
                        }

                        fieldsToUpload[sharePointField] = attachCount > 0;
                    }
                    else
                    {
                        fieldsToUpload[sharePointField] = false;
                    }
                    return;
                }

                if (document.Exists(metadataKey))
                {
                    object value = document[metadataKey];
                    if (convert != null)
                    {
                        value = convert(value);
                    }
                    // Truncation runs after conversion and only on strings, so dates, numbers and
                    // booleans pass through unchanged.
                    if (maxLen.HasValue && value is string str)
                    {
                        value = Truncate(str, maxLen.Value);
                    }
                    fieldsToUpload.Add(sharePointField, value);
                }
            }

            // Must stay before the EmHasAttachments line. The count is unboxed as a long and
            // stored as text.
            r(data.EmAttachCount,           "NonEmbeddedAttachments",    255, (v) => ((long)v).ToString());
            r(data.EmAttachmentNames,       "Attachments",               255);
            r(data.EmBCC,                   "Bcc",                       255);
            r(data.EmBCCSMTPAddress,        "BccEmailAddresses",         255);
            r(data.EmBody,                  "Body",                      255);
            r(data.EmCategory,              "Categories",                255);
            r(data.EmCC,                    "Cc",                        255);
            r(data.EmCCSMTPAddress,         "CcEmailAddresses",          255);
            r(data.EmCompanies,             "Companies",                 255);
            r(data.EmCon,                   "Normalised_Subject",        255);
            r(data.EmConversationID,        "ConversationID",            255);
            r(data.EmConversationIndex,     "ConversationIndex",         255);
            // EmDate and EmDateSent both read SentDate. These casts need a boxed DateTime, and the
            // Importance and Sensitivity casts below need a boxed long.
            r(data.EmDate,                  "SentDate",                 null, (v) => (DateTime)v);
            r(data.EmDateReceived,          "ReceivedDate",             null, (v) => (DateTime)v);
            r(data.EmDateSent,              "SentDate",                 null, (v) => (DateTime)v);
            r(data.EmFrom,                  "From",                      255);
            r(data.EmFromName,              "FromName",                  255);
            r(data.EmFromSMTPAddress,       "SenderEmailAddress",        255);
            r(data.EmHasAttachments,        "HasAttachments",           null, (v) => (int)v == 1);
            r(data.EmID,                    "ID",                        255);
            r(data.EmImportance,            "Importance",               null, (v) => (int)(long)v);
            r(data.EmReceivedByName,        "ReceivedByName",            255);
            r(data.EmReceivedOnBehalfOfName,"ReceivedOnBehalfOfName",    255);
            r(data.EmReplyRecipientNames,   "ReplyRecipientNames",       255);
            r(data.EmReplyRecipients,       "ReplyRecipients",           255);
            r(data.EmRetentionPolicyName,   "RetentionPolicyName",       255);
            r(data.EmSensitivity,           "Sensitivity",              null, (v) => (int)(long)v);
            r(data.EmSentOnBehalfOfName,    "SentOnBehalfOfName",        255);
            r(data.EmSubject,               "Subject",                   255);
            r(data.EmTo,                    "To",                        255);
            r(data.EmToAddress,             "ToEmailAddresses",          255);
            r(data.EmToSMTPAddress,         "ToSMTPAddress",             255);

            return fieldsToUpload;
        }

        /// <summary>
        /// Fixed column map used when OnePlace mode is off. Every string column is written even
        /// when its value is missing, because Truncate turns that into null. The From columns are
        /// cut to 100 characters and the rest to 255.
        /// </summary>
        public Dictionary<string, object> GetFieldsToUpload(Cyredor.Search.Metadata document)
        {
            var fieldsToUpload = new Dictionary<string, object>
            {
                { "EmComment", Truncate(document["Comment"] as string,  255) },
                { "EmSubject",  Truncate(document["Subject"] as string, 255) },
                { "EmCanonicalSubject",  Truncate(document["Normalised_Subject"] as string, 255) },
                { "EmTitle",  Truncate(document["Normalised_Subject"] as string, 255) },
                { "EmFrom",     Truncate(document["From"], 100) },
                { "EmTo",       Truncate(document["To"], 255) },
                { "EmCC",       Truncate(document["Cc"], 255) },
                { "EmBCC",      Truncate(document["Bcc"], 255) },
                { "EmFromSMTPAddress",      Truncate(document["SenderEmailAddress"], 100) },
                { "EmToSMTPAddress",      Truncate(document["ToEmailAddresses"], 255) },
                { "EmCCSMTPAddress",      Truncate(document["CcEmailAddresses"], 255) },
                { "EmBCCSMTPAddress",      Truncate(document["BccEmailAddresses"], 255) }
            };

            // A default SentDate is left out rather than written as the minimum date.
            if ((DateTime)document["SentDate"] != default(DateTime))
            {
                fieldsToUpload.Add("EmDateSent", (DateTime)document["SentDate"]);
            }

            // These casts expect NonEmbeddedAttachments as a boxed long and Encrypted as a boxed
            // int. Encrypted 1 becomes true, and any other number becomes false.
            fieldsToUpload.Add("EmAttachCount",         (int)(long)document["NonEmbeddedAttachments"]);
            fieldsToUpload.Add("EmAttachmentNames",     Truncate(document["Attachments"], 255));
            fieldsToUpload.Add("EmCategory",            Truncate(document["Categories"], 255));
            fieldsToUpload.Add("EmType",                document["MessageClass"] as string);
            fieldsToUpload.Add("EmConversationID",      document["ConversationID"] as string);
            fieldsToUpload.Add("EmEncrypted",           (int)document["Encrypted"] == 1);

            return fieldsToUpload;
        }

        /// <summary>
        /// Cuts a string to at most length characters. For example, 300 characters with length 255
        /// keeps the first 255. Missing or non-string input gives null.
        /// </summary>
        private static string Truncate(object field, int length)
        {
            var text = field as string;
            if (text == null)
            {
                return null;
            }
            return text.Substring(0, Math.Min(length, text.Length));
        }

        /// <summary>
        /// Asks Graph for the item's download URL, saves the file under the temporary directory by
        /// its file name and returns the full path.
        /// </summary>
        public async Task<string> DownloadFileToTempArea(string siteId, string listId, string listItemId, string fileName)
        {
            var downloadUrl = await GetFileDownloadUrl(listItemId, siteId, listId);
            using (var client = new WebClient())
            {
                // Normalising the path and adding a trailing separator makes the prefix check
                // exact, so a sibling folder whose name merely starts the same cannot pass it.
                var basePath = Path.GetFullPath(downloadDirectoryPath);
                if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                {
                    basePath += Path.DirectorySeparatorChar;
                }
                // GetFullPath resolves segments such as "..". Example: "..\a.msg" resolves into
                // the parent ValvaRo folder, fails the prefix check and throws. An absolute file
                // name replaces basePath in Combine and is rejected the same way.
                var path = Path.GetFullPath(Path.Combine(basePath, fileName));
                if (!path.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                {
                    throw new ArgumentException($"File name '{fileName}' resolves outside the download directory.", nameof(fileName));
                }
                // The target directory must already exist, which Initialize ensures.
                client.DownloadFile(downloadUrl, path);
                return path;
            }
        }

        /// <summary>
        /// Resolves each URL with its own Graph call, one after another, keeping the input order.
        /// </summary>
        public async Task<List<string>> GetSiteIdsFromSiteUrls(List<string> siteUrls)
        {
            var siteIds = new List<string>();
            foreach (var siteUrl in siteUrls)
            {
                var site = await GetSite(graphServiceClient, siteUrl);
                // SiteId comes from SharepointIds, one of the properties that GetSite selects.
                siteIds.Add(site.SharepointIds.SiteId);
            }
            return siteIds;
        }

        /// <summary>
        /// Does the same extraction as the BatchFileInfo overload but returns the values through
        /// out parameters and leaves out WebUrl.
        /// </summary>
        public void GetFileInfo(ListItem listItem, out string listItemId, out string siteId, out string listId, out string fileName, out DateTime lastModifiedTime, out bool metadataExists)
        {
            var fields = listItem.Fields.AdditionalData.ToDictionary(x => x.Key, x => System.Text.Json.JsonSerializer.SerializeToElement(x.Value), StringComparer.InvariantCultureIgnoreCase);
            listItemId      = listItem.Id;
            siteId          = GetValue<string>(fields, "siteID");
            listId          = GetValue<string>(fields, "listID");
            fileName        = GetValue<string>(fields, "filename");
            lastModifiedTime = GetValue<DateTime>(fields, "LastModifiedTime");
            metadataExists = MetadataExists(fields);
        }

        public BatchFileInfo GetFileInfo(ListItem listItem)
        {
            // Keys are matched case-insensitively, so "siteID" finds the SiteID field the search
            // asked for. Each value is serialized to a JsonElement so that GetValue can read it by
            // type.
            var fields = listItem.Fields.AdditionalData.ToDictionary(x => x.Key, x => System.Text.Json.JsonSerializer.SerializeToElement(x.Value), StringComparer.InvariantCultureIgnoreCase);
            var webUrl = listItem.WebUrl;
            var listItemId      = listItem.Id;
            var siteId          = GetValue<string>(fields, "siteID");
            var listId          = GetValue<string>(fields, "listID");
            var fileName        = GetValue<string>(fields, "filename");
            // A missing field gives default values: null for strings and DateTime.MinValue for the
            // time.
            var lastModifiedTime = GetValue<DateTime>(fields, "LastModifiedTime");
            var metadataExists = MetadataExists(fields);
            return new BatchFileInfo(webUrl, siteId, listId, listItemId, fileName, lastModifiedTime, metadataExists);
        }

        /// <summary>
        /// Returns true as soon as any string-typed alias holds non-blank text. Aliases of other
        /// types never count, so an item with only an attachment count, a date or an encryption
        /// flag reports no metadata. A JSON null reads as null and counts as empty.
        /// </summary>
        private static bool MetadataExists(Dictionary<string, JsonElement> dict)
        {
            foreach (var item in GetColumnAliasesAndType())
            {
                var colAlias = item.Key;
                var type = item.Value;
                if (dict.TryGetValue(colAlias, out var value))
                {
                    bool result = false;
                    if (type == typeof(string))
                    {
                        result = !string.IsNullOrWhiteSpace(value.GetString());
                    }
                    if (result)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Turns the site URL into a shares token: its UTF-8 Base64 form with padding removed, "/"
        /// and "+" replaced by "_" and "-", and "u!" in front. Example: the Base64 value "ab+/cd=="
        /// becomes "u!ab-_cd".
        /// </summary>
        private static async Task<Site> GetSite(GraphServiceClient graphServiceClient, string url)
        {
            var base64Value = Convert.ToBase64String(Encoding.UTF8.GetBytes(url));
            var encodedUrl = "u!" + base64Value.TrimEnd('=').Replace('/', '_').Replace('+', '-');
            // Select limits the response to the listed site properties, including the
            // SharepointIds used by GetSiteIdsFromSiteUrls.
            Action<SiteQuery> options = r => r.QueryParameters.Select = new[] { "Id", "WebUrl", "SharepointIds", "Name", "ParentReference" };
            return await graphServiceClient.Shares[encodedUrl].Site.GetAsync(options);
        }

        /// <summary>
        /// Builds a single search for .msg and .eml list items with both bounds in UTC round-trip
        /// format. startLastModifiedTime is the exclusive upper bound and endLastModifiedTime the
        /// inclusive lower bound, so a window that ends where another starts shares no items with
        /// it.
        /// </summary>
        public List<SearchRequest> GetSearchRequest(object data, DateTime startLastModifiedTime, DateTime endLastModifiedTime, int from, int size)
        {
            var q = "* filetype:(msg OR eml) AND LastModifiedTime<" + startLastModifiedTime.ToUniversalTime().ToString("O") + " AND LastModifiedTime>=" + endLastModifiedTime.ToUniversalTime().ToString("O");

            // A list of site IDs becomes an OR filter, for example ["a", "b"] gives "SiteID:( a OR
            // b )". A string scopes the search by path, and any other data adds no scope filter.
            if (data is List<string> siteIds)
            {
                q += " AND SiteID:( " + string.Join(" OR ", siteIds) + " )";
            }
            else if (data is string serverRelativeUrl)
            {
                q += " AND path: \"" + serverRelativeUrl + "\"";
            }

            // The requested fields include the column aliases so that MetadataExists can inspect
            // them in each hit. From and Size select one page.
            var searchRequestObjects = new List<SearchRequest>()
            {
                new SearchRequest
                {
                    EntityTypes = new List<EntityType?> { EntityType.ListItem },
                    Query = new SearchQuery
                    {
                        QueryString = q
                    },
                    SortProperties = new List<SortProperty> { new SortProperty
                    {
                        // Newest first; GetNextBatch relies on this order to treat the last hit of
                        // a page as its oldest.
                        Name = "LastModifiedTime",
                        IsDescending = true
                    } },
                    Fields = new List<string>
                    {
                        "Id", "WebUrl", "LastModifiedTime","ParentID", "ListID", "SiteID", "Filename", "Size", "DriveItem"
                    }.Concat(GetColumnAliasesAndType().Keys).ToList(),
                    From = from,
                    Size = size
                }
            };
            return searchRequestObjects;
        }

        /// <summary>
        /// Email column aliases with their expected value types, built as a new dictionary on each
        /// call. The keys are added to the search fields and checked by MetadataExists, which looks
        /// only at the string-typed ones.
        /// </summary>
        private static Dictionary<string, Type> GetColumnAliasesAndType()
        {
            return new Dictionary<string, Type>
            {
                { "EmF", typeof(string) },
                { "EmFS", typeof(string) },
                { "EmTo", typeof(string) },
                { "EmTS", typeof(string) },
                { "EmCC", typeof(string) },
                { "EmCS", typeof(string) },
                { "EmSub", typeof(string) },
                { "EmCSub", typeof(string) },
                { "EmT", typeof(string) },
                { "EmL", typeof(string) },
                { "EmCI", typeof(string) },
                { "EmCX", typeof(string) },
                { "EmC", typeof(string) },
                { "EmAC", typeof(long) },
                { "EmAN", typeof(string) },
                { "EmBCC", typeof(string) },
                { "EmBS", typeof(string) },
                { "EmTy", typeof(string) },
                { "EmCa", typeof(string) },
                { "EmDS", typeof(DateTime) },
                { "EmE", typeof(bool) },
            };
        }

        /// <summary>
        /// Reads the download URL that Graph attaches to the item's drive item. The WebClient in
        /// DownloadFileToTempArea sends no credentials, so the download relies on this URL alone.
        /// </summary>
        public async Task<string> GetFileDownloadUrl(string listItemId, string siteId, string listId)
        {
            var listItem = await graphServiceClient.Sites[siteId].Lists[listId].Items[listItemId].DriveItem.GetAsync();
            _ = ((IDictionary<string, object>)listItem.AdditionalData).TryGetValue("@microsoft.graph.downloadUrl", out var downloadUrl);
            return downloadUrl.ToString();
        }

        /// <summary>
        /// Reads a key as T using the JsonElement getter that matches T (DateTime, long, bool or
        /// string). A missing key gives valueDefault, and so does a value of the wrong JSON kind,
        /// whose getter throws an InvalidOperationException that is logged. A present key with any
        /// other T throws NotSupportedException, which is not caught.
        /// </summary>
        private dynamic GetValue<T>(Dictionary<string, JsonElement> dict, string key, T valueDefault = default)
        {
            try
            {
                if (dict.TryGetValue(key, out var jsonVal))
                {
                    if (typeof(T) == typeof(DateTime)) 
                    {
                        return jsonVal.GetDateTime();
                    }
                    else if (typeof(T) == typeof(long))
                    {
                        return jsonVal.GetInt64();
                    }
                    else if (typeof(T) == typeof(bool))
                    {
                        return jsonVal.GetBoolean();
                    }
                    else if (typeof(T) == typeof(string))
                    {
                        return jsonVal.GetString();
                    }
                    throw new NotSupportedException();
                }
            }
            catch (InvalidOperationException ex)
            {
                Logger.Instance.Log($"Error trying to get value for key: {key} of type: {typeof(T)} from json: {dict}", ex, ReportLevelType.Error);
            }

            return valueDefault;
        }
    }
}
