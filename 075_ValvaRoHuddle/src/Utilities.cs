/*
 * Lists email folders from a remote files REST API as filing locations, scans a folder for .msg
 * and .eml documents, and fetches document download links and content. Each of the four request
 * methods first calls Authenticate and throws if no bearer token is available. GetLocations
 * searches folders by the configured emails folder name, groups exact matches by workspace, and
 * resolves workspaces with several matches through the workspace's document library.
 * GetDownloadUrl and GetEmails share a throttle map: a 429 response stamps the time, and later
 * calls within the configured retry seconds throw before sending a request. GetEmails also keeps
 * each folder's Last-Modified value and item list, so an unchanged folder returns its previous
 * items through a conditional GET.
 */
using Common.Registry;

using ValvaRo.Authentication;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Pellenex.Diagnostics;
using Pellenex.ValvaRo.Locations;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace ValvaRo.Huddle
{
    /// <summary>
    /// Holds only static members, so its caches and throttle stamps are shared by every caller in
    /// the process.
    /// </summary>
    public class Utilities
    {
        /// <summary>
        /// Read once when the type is initialized; endpoint paths such as "/files/documents" are
        /// appended to it directly.
        /// </summary>
        public static string apiURL = global::Common.Registry.UserSettings.HuddleApiEndPoint;
        /// <summary>
        /// Prepended to a folder's self href to form the location id returned by GetLocations.
        /// </summary>
        public static string uidprefix = "cae8ac11-4f77-1033-b110-";
        /// <summary>
        /// These static caches are concurrent dictionaries, so concurrent scans of different
        /// folders can write to them at the same time.
        /// </summary>
        public static ConcurrentDictionary<string, DateTimeOffset> folderModificationTimes = new ConcurrentDictionary<string, DateTimeOffset>();
        /// <summary>
        /// Maps a throttle key to the UTC time of the last 429 response: the full
        /// "/files/documents" URL for document lookups and the literal "folderScanApi" for folder
        /// scans. Entries are only overwritten, never removed.
        /// </summary>
        public static ConcurrentDictionary<string, DateTime> ThrottledTimes = new ConcurrentDictionary<string, DateTime>();
        /// <summary>
        /// Keyed by folder URI; holds the email items of the last successful scan, which are
        /// returned when the folder answers 304.
        /// </summary>
        public static ConcurrentDictionary<string, List<HuddleItem>> huddleItemsDictionary = new ConcurrentDictionary<string, List<HuddleItem>>();

        /// <summary>
        /// Returns one tuple per chosen emails folder: the id (uidprefix plus the folder's self
        /// href), the display name "workspace - folder", and the web UI link. Throws if
        /// authentication fails or the folder search returns a non-success status.
        /// </summary>
        public static async Task<List<Tuple<string, string, string>>> GetLocations()
        {
            List<Tuple<string, string, string>> locations = new List<Tuple<string, string, string>>();
            string token = string.Empty;
            if (!Authenticate(out token))
            {
                HuddleLogger.Instance.Log("Authentication not successful", string.Empty, ReportLevelType.Error);
                throw new Exception("Authentication not successful");
            }

            FilingLocationManager<FilingLocation> locationManager = new FilingLocationManager<FilingLocation>(new Dictionary<string, string> { { "Huddle", "\\" } }, true);
            locationManager.Refresh();
            _ = locationManager.AllLocations;

            string emailsFolder = global::Common.Registry.UserSettings.HuddleEmailsFolderName;

            // Groups matching folders by their workspace's self href, so workspaces holding
            // several same-named folders can be resolved separately below.
            Dictionary<string, List<HuddleFolder>> workspaceFoldersMap = new Dictionary<string, List<HuddleFolder>>();

            string endPoint = "/files/search/folders?query=" + emailsFolder;

            List<HuddleFolder> finalEmailsFolders = new List<HuddleFolder>();

            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            using (HttpClient client = new HttpClient())
            {
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);
                var folderSearchResponse = await client.GetAsync(apiURL + endPoint);
                HuddleLogger.Instance.Log("Folder search", folderSearchResponse.StatusCode.ToString(), ReportLevelType.Trace);
                // A failed search throws here, so the call returns no partial list of locations.
                folderSearchResponse.EnsureSuccessStatusCode();
                var contentString = await folderSearchResponse.Content.ReadAsStringAsync();

                var listResults = JObject.Parse(contentString)["results"] as JArray;

                foreach (var item in listResults)
                {
                    HuddleFolder folder = JsonConvert.DeserializeObject<HuddleFolder>(item["folder"].ToString());
                    // The comparison is ordinal and case-sensitive: with the setting "Emails", a
                    // folder titled "emails" returned by the search is ignored.
                    if (folder.title.Equals(emailsFolder))
                    {
                        string link = folder.workspace.links.Where(a => string.Equals(a.rel, "self", StringComparison.OrdinalIgnoreCase)).FirstOrDefault().href;

                        if (!workspaceFoldersMap.ContainsKey(link))
                        {
                            workspaceFoldersMap.Add(link, new List<HuddleFolder> { folder });
                        }
                        else
                        {
                            var folders = workspaceFoldersMap[link];
                            folders.Add(folder);
                            workspaceFoldersMap[link] = folders;
                        }
                    }
                }

                foreach (var keyValuePair in workspaceFoldersMap)
                {
                    string link = keyValuePair.Key;
                    List<HuddleFolder> folders = keyValuePair.Value;
                    // A workspace with a single match needs no further requests.
                    if (folders.Count == 1)
                    {
                        finalEmailsFolders.Add(folders.First());
                    }
                    else
                    {
                        // With several same-named folders in one workspace, the workspace is
                        // fetched, its "documentLibrary" link followed, and only matches whose
                        // self href appears in that library's "folders" list are kept. For
                        // example, matches A and B with a library listing only A keep A. If either
                        // request fails, no folder of that workspace is kept, and only a trace
                        // line records the status.
                        var response = await client.GetAsync(link);
                        HuddleLogger.Instance.Log("Workspace api", response.StatusCode.ToString(), ReportLevelType.Trace);
                        if (response.IsSuccessStatusCode)
                        {
                            var content = await response.Content.ReadAsStringAsync();

                            List<HuddleLinks> links = JsonConvert.DeserializeObject<List<HuddleLinks>>(JObject.Parse(content)["links"].ToString());
                            string fileslink = links.Where(a => string.Equals(a.rel, "documentLibrary", StringComparison.OrdinalIgnoreCase)).FirstOrDefault().href;

                            var folderresponse = await client.GetAsync(fileslink);
                            HuddleLogger.Instance.Log("Document library api", folderresponse.StatusCode.ToString(), ReportLevelType.Trace);
                            if (folderresponse.IsSuccessStatusCode)
                            {
                                var search = JObject.Parse(await folderresponse.Content.ReadAsStringAsync())["folders"];
                                List<HuddleFolder> huddleFolders = JsonConvert.DeserializeObject<List<HuddleFolder>>(search.ToString());

                                foreach (var folder in huddleFolders)
                                {
                                    var folderlink = folder.GetLinkHref("self");
                                    if (!string.IsNullOrEmpty(folderlink))
                                    {
                                        // Self hrefs are compared case-insensitively, so differing
                                        // letter case in the two responses still matches.
                                        var foundFolder = folders.Where(f => folderlink.Equals(f.GetLinkHref("self"), StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                                        if (foundFolder != null)
                                        {
                                            finalEmailsFolders.Add(foundFolder);
                                        }
                                    }
                                }
                            }

                        }
                    }

                }
            }

            foreach (HuddleFolder folder in finalEmailsFolders)
            {
                // For example, workspace "Sales" and folder "Emails" give the name "Sales -
                // Emails".
                string name = folder.workspace.title + " - " + folder.title;
                string uri = folder.GetLinkHref("self");
                string webui = folder.GetLinkHref("alternate");
                string uidpath = uidprefix + uri;
                locations.Add(new Tuple<string, string, string>(uidpath, name, webui));
            }

            return locations;
        }

        /// <summary>
        /// Fetches a document's metadata by id and returns the href of its "content" link, which
        /// DownloadDocument can then read.
        /// </summary>
        internal static async Task<string> GetDownloadUrl(string documentId)
        {
            string token = string.Empty;
            if (!Authenticate(out token))
            {
                HuddleLogger.Instance.Log("Authentication not successful", string.Empty, ReportLevelType.Error);
                throw new Exception("Authentication not successful");
            }

            string apiEndpoint = apiURL + "/files/documents";

            // Example: with HuddleApiRetrySeconds at 60 and a 429 recorded 40 seconds ago, 60 > 40
            // and the call throws without a request; after 61 seconds it proceeds. This key
            // differs from the folder scan key, so throttling one does not block the other.
            if (ThrottledTimes.ContainsKey(apiEndpoint))
            {
                var timepassed = DateTime.UtcNow - ThrottledTimes[apiEndpoint];
                if (global::Common.Registry.UserSettings.HuddleApiRetrySeconds > timepassed.TotalSeconds)
                {
                    throw new Exception("Api throttled. Will be retried later");
                }
            }

            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            using (HttpClient client = new HttpClient())
            {
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);
                var searchResponse = await client.GetAsync(apiURL + "/files/documents/" + documentId);
                // The time is recorded and then EnsureSuccessStatusCode still throws, so the
                // caller gets an exception and calls within the retry window fail fast.
                if (searchResponse.StatusCode == (HttpStatusCode)429)
                {
                    HuddleLogger.Instance.Log("Api throttled", apiEndpoint, ReportLevelType.Error);
                    ThrottledTimes[apiEndpoint] = DateTime.UtcNow;
                }
                searchResponse.EnsureSuccessStatusCode();
                var contentString = await searchResponse.Content.ReadAsStringAsync();
                List<HuddleLinks> links = JsonConvert.DeserializeObject<List<HuddleLinks>>(JObject.Parse(contentString)["links"].ToString());

                return links.Where(a => string.Equals(a.rel, "content", StringComparison.OrdinalIgnoreCase)).FirstOrDefault().href;
            }
        }

        /// <summary>
        /// Sends a bearer-authenticated GET to the given URL, such as a HuddleItem's Downloadurl,
        /// and returns the response content as a stream; non-success statuses throw.
        /// </summary>
        public static async Task<Stream> DownloadDocument(string url)
        {
            string token = string.Empty;
            if (!Authenticate(out token))
            {
                HuddleLogger.Instance.Log("Authentication not successful", string.Empty, ReportLevelType.Error);
                throw new Exception("Authentication not successful");
            }

            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            using (HttpClient client = new HttpClient())
            {
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);
                var response = await client.GetAsync(url);
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStreamAsync();
            }
        }

        /// <summary>
        /// Scans one folder URI and returns an item for each .msg or .eml document that has a
        /// content link, updating the shared Last-Modified and item caches for that folder.
        /// </summary>
        public static async Task<IList<HuddleItem>> GetEmails(string folderURi, DateTime lastScannedTime)
        {
            List<HuddleItem> items = new List<HuddleItem>();
            string token = string.Empty;
            if (!Authenticate(out token))
            {
                HuddleLogger.Instance.Log("Authentication not successful", string.Empty, ReportLevelType.Error);
                throw new Exception("Authentication not successful");
            }

            // A fixed key, so one throttled folder scan holds back scans of every folder for the
            // retry window.
            string apiEndpoint = "folderScanApi";
            if (ThrottledTimes.ContainsKey(apiEndpoint))
            {
                var timepassed = DateTime.UtcNow - ThrottledTimes[apiEndpoint];
                if (global::Common.Registry.UserSettings.HuddleApiRetrySeconds > timepassed.TotalSeconds)
                {
                    throw new Exception("Folder scan api throttled. Will be retried later");
                }
            }
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            using (HttpClient client = new HttpClient())
            {
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);

                // The conditional header is sent only after an earlier scan of this folder stored
                // a Last-Modified value.
                if (folderModificationTimes.ContainsKey(folderURi))
                {
                    // The folder's own Last-Modified value is sent back in RFC 1123 form ("r").
                    client.DefaultRequestHeaders.Add("If-Modified-Since", folderModificationTimes[folderURi].ToUniversalTime().ToString("r"));
                }

                HttpResponseMessage folderscanResponse = await client.GetAsync(folderURi);
                // As with document lookups, the 429 is stamped and EnsureSuccessStatusCode below
                // then throws.
                if (folderscanResponse.StatusCode == (HttpStatusCode)429)
                {
                    HuddleLogger.Instance.Log("Api throttled", apiEndpoint, ReportLevelType.Error);
                    ThrottledTimes[apiEndpoint] = DateTime.UtcNow;
                }
                // An unchanged folder (304 Not Modified) has the items of the last scan.
                if (folderscanResponse.StatusCode == HttpStatusCode.NotModified)
                {
                    // If no items were stored for the folder, the new empty list is returned.
                    return huddleItemsDictionary.TryGetValue(folderURi, out List<HuddleItem> unchanged) ? unchanged : items;
                }
                folderscanResponse.EnsureSuccessStatusCode();

                // A response without Last-Modified leaves any stored value in place, so the next
                // scan still sends the older date.
                if (folderscanResponse.Content.Headers.LastModified.HasValue)
                {
                    if (!folderModificationTimes.ContainsKey(folderURi))
                    {
                        folderModificationTimes.TryAdd(folderURi, folderscanResponse.Content.Headers.LastModified.Value);
                    }
                    else
                    {
                        folderModificationTimes[folderURi] = folderscanResponse.Content.Headers.LastModified.Value;
                    }
                }

                var folderscanContent = await folderscanResponse.Content.ReadAsStringAsync();

                var searchResults = JObject.Parse(folderscanContent)["documents"];
                JArray searchArray = JArray.Parse(searchResults.ToString());
                foreach (var item in searchArray)
                {
                    string filename = item["title"].ToString();
                    string extension = item["extension"].ToString();
                    // Documents with an empty extension or any extension other than msg or eml are
                    // skipped; the checks ignore case, so "MSG" counts.
                    if (!string.IsNullOrEmpty(extension))
                    {
                        if (extension.Equals("msg", StringComparison.OrdinalIgnoreCase) || extension.Equals("eml", StringComparison.OrdinalIgnoreCase))
                        {
                            List<HuddleLinks> ownLinks = JsonConvert.DeserializeObject<List<HuddleLinks>>(item["links"].ToString());
                            var contentLink = ownLinks.Where(a => string.Equals(a.rel, "content", StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                            // A document without a content link is logged and skipped rather than
                            // failing the whole scan.
                            if (contentLink == null )
                            {
                                HuddleLogger.Instance.Log("Skipping email with no content", filename, ReportLevelType.Error);
                                continue;
                            }
                            string contentapi = contentLink.href;
                            string selfapi = ownLinks.Where(a => string.Equals(a.rel, "self", StringComparison.OrdinalIgnoreCase)).FirstOrDefault().href;
                            int filesize = Convert.ToInt32(item["size"]);
                            // A timestamp carrying an offset parses to local time and is then
                            // turned into UTC.
                            DateTime updated = Convert.ToDateTime(item["updated"].ToString()).ToUniversalTime();
                            string[] seperator = new string[] { "/" };
                            // Ids are the last non-empty path segments: a folder URI ending
                            // "/folders/123/" gives "123", and a self href ending "/documents/456"
                            // gives "456".
                            string foldername = folderURi.Split(seperator, StringSplitOptions.RemoveEmptyEntries).Select(str => str.Trim()).ToArray().Last();
                            string fileId = selfapi.Split(seperator, StringSplitOptions.RemoveEmptyEntries).Select(str => str.Trim()).ToArray().Last();

                            items.Add(new HuddleItem()
                            {
                                ItemName = filename + "." + extension,
                                DocumentId = fileId,
                                FolderId = foldername,
                                Downloadurl = contentapi,
                                ItemSize = filesize,
                                LastModifiedTime = updated
                            });
                        }
                    }
                }
            }

            // The folder's items replace those of the last scan.
            huddleItemsDictionary[folderURi] = items;

            return items;
        }

        /// <summary>
        /// Requests authentication info for a fixed identity pair and returns true with the token
        /// only when the status is HaveInformation; otherwise the token stays empty and the callers
        /// throw.
        /// </summary>
        public static bool Authenticate(out string token)
        {
            token = string.Empty;
            string email = "Huddle";
            string username = "huddle";
            IAuthenticationInfo info = AuthenticationInfoProvider.Instance.GetAuthenticationInfo(email, username);

            bool inter_status = info.Status == AuthenticationInfoStatus.HaveInformation;
            if (inter_status)
            {
                token = info.AuthenticationTokenAsString;
            }

            return inter_status;
        }

    }
}
