/*
 * Finds .msg and .eml files under a SharePoint folder through Microsoft Graph search and reports
 * each one as a FindInfo, both by adding it to Files and by raising ItemFound. Process splits the
 * configured directory at '*', resolves the folder through the Graph shares endpoint, collects the
 * folder and its subfolders, then queries files in batches of parent folder ids, page by page.
 * When the cache option is on, a shared FileFinderExCache holds matching list items and the folder
 * hierarchy from the last Graph scan. A later scan can then be answered from that cache without
 * querying files folder by folder. The loops check Finish before each request, so Stop ends a scan
 * after the request in progress.
 */
using Common.Registry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using Cyredor.Search;

using ValvaRo.Search;
using System.Net.Http;
using System.Net.Http.Headers;
using Microsoft.Graph;
using ValvaRo.Authentication;
using System.Threading.Tasks;
using Microsoft.Graph.Models;
using Microsoft.Graph.Search.Query;
using SearchRequestObject = Microsoft.Graph.Models.SearchRequest;
using UserSettings = Common.Registry.UserSettings;
using Pellenex.ValvaRo.SharePoint.Base;
using Pellenex.Diagnostics;

namespace ValvaRo.SharePoint.SearchUtilities
{
    /// <summary>
    /// Settings are fixed at construction. Process or ProcessRescan runs a scan synchronously, and
    /// Stop sets a flag that the running loops read.
    /// </summary>
    public class FileFinderEx : IStoppable, IFileFinder
    {
        /// <summary>
        /// Number of folder ids joined into one ParentID OR clause per file search. It also sets
        /// the batch size for each level of the folder walk.
        /// </summary>
        private readonly int subFoldersChunkSize;
        /// <summary>
        /// Chooses between one search over every folder of the list, filtered in memory, and a
        /// level-by-level walk down from the target folder.
        /// </summary>
        private readonly bool subFoldersFromList;
        private readonly bool subFoldersDeepestFirst;
        /// <summary>
        /// Size of every search page. It is also the page-full test: a page with fewer hits than
        /// this ends paging.
        /// </summary>
        private readonly int pageSize;
        private readonly bool tryUseCache;
        /// <summary>
        /// Number of list items a cache refresh may load. If the search reports a larger total, the
        /// cache is emptied and left unused until the next refresh.
        /// </summary>
        private readonly int tryUseCacheItemThreshold;

        /// <summary>
        /// Split at '*' by GetFiles and GetDeletedItems, which take the first part as the
        /// SharePoint URL.
        /// </summary>
        private string directory;
        private string pattern;
        private bool finish;
        private List<FindInfo> directories;
        private List<FindInfo> files;
        private List<FindInfo> deletedItems;
         
        /// <summary>
        /// Only files modified after this time are searched. DateTime.MinValue drops the time
        /// filter, so every file is searched.
        /// </summary>
        private DateTime lastScannedTime;
        /// <summary>
        /// Used for the LastModifiedTime bound in the search query strings.
        /// </summary>
        private readonly string SPDateTimeFormat = "yyyy-MM-ddTHH:mm:ssZ";
        /// <summary>
        /// How old the cache's last refresh may be before GetFilesFromCache reloads it. The
        /// constructor replaces this default.
        /// </summary>
        private TimeSpan indexingIntervalForCache = TimeSpan.FromMinutes(10);

        /// <summary>
        /// Lower modification bound of the cache refresh query, so it decides which items the cache
        /// can hold. The constructor replaces this default.
        /// </summary>
        private DateTime lastScannedTimeForCache = DateTime.MaxValue;
        /// <summary>
        /// Shared cache. Its folder list is written only by a Graph-based scan in this class, so
        /// the cache path needs at least one earlier Graph scan with the cache option on.
        /// </summary>
        private readonly FileFinderExCache cache;
        private IList<SharepointListItem> sharePointFoldersList = new List<SharepointListItem>();

        /// <summary>
        /// Raised once per file, right after the file is added to Files, from both the cache path
        /// and the Graph path.
        /// </summary>
        public event EventHandler<FindInfoEventArgs> ItemFound;

        public FileFinderEx(string directory, string pattern, DateTime lastScannedTime, TimeSpan indexingInternalForCache, DateTime lastScannedTimeForCache, FileFinderExCache cache)
        {
            this.directory = directory;
            this.pattern = pattern;
            files = new List<FindInfo>();
            directories = new List<FindInfo>();
            deletedItems = new List<FindInfo>();
            this.lastScannedTime = lastScannedTime;

            // Settings are read once here, so a later change affects only finders built
            // afterwards.
            subFoldersChunkSize = UserSettings.GraphSharepointScanningSubFoldersChunkSize;
            subFoldersFromList = UserSettings.GraphSharepointScanningSubFoldersFromList;
            subFoldersDeepestFirst = UserSettings.GraphSharepointScanningSubFoldersDeepestFirst;
            pageSize = UserSettings.GraphSharepointScanningPageSize;
            tryUseCache = UserSettings.GraphSharepointScanningTryUseCache;
            tryUseCacheItemThreshold = UserSettings.GraphSharepointScanningTryUseCacheItemThreshold; 
            this.indexingIntervalForCache = indexingInternalForCache; 
            this.lastScannedTimeForCache = lastScannedTimeForCache;
            this.cache = cache;
        }

        /// <summary>
        /// Is processing should be finished.
        /// </summary>
        public bool Finish
        {
            get { return finish; }
            set { finish = value; }
        }

        /// <summary>
        /// Directories list.
        /// </summary>
        public IEnumerable<FindInfo> Directories
        {
            get { return directories; }
        }

        /// <summary>
        /// Files list.
        /// </summary>
        public IEnumerable<FindInfo> Files
        {
            get { return files; }
        }

        /// <summary>
        /// Start search operation.
        /// </summary>
        public void Process()
        {
            // Runs on the calling thread and blocks on every Graph call until the scan ends or
            // Finish is set. Files is not cleared first, so repeated calls append to it.
            GetFiles(directory, lastScannedTime); 
        }

        public void ProcessRescan()
        {
            Process();
        }

        /// <summary>
        /// Stop search operation.
        /// </summary>
        public void Stop()
        {
            // Only sets the flag. The loops notice it before their next request, so a request
            // already sent still completes.
            Finish = true;
        }
        public IList<SharepointListItem> GetDeletedItems()
        {
            // Example: directory "A*B" gives strSplit {"A","B"}, so deleted items are asked for
            // under A since lastScannedTime.
            string[] strSplit = directory.Split(new Char[] { '*' }, StringSplitOptions.RemoveEmptyEntries);
            SharePointManager spManager = new SharePointManager();
            return spManager.GetDeletedItems(strSplit[0], lastScannedTime);
        }
        // Search file in sharepoint
        private void GetFiles(string directory, DateTime modifiedSince)
        {
            string[] directoryParts = directory.Split(new[] { '*' }, StringSplitOptions.RemoveEmptyEntries);
            // With RemoveEmptyEntries, "A*B" gives url A and folderPath B, while "A" gives url A
            // and an empty folderPath. A leading or doubled '*' leaves no empty part.
            var url = directoryParts.Count() > 0 ? directoryParts[0] : string.Empty;
            var folderPath = directoryParts.Count() > 1 ? directoryParts[1] : string.Empty;

            // The client fetches a token for each request, chosen by the host of url.
            var graphServiceClient = GetGraphServiceClient(url);
            if (tryUseCache)
            {
                // True means every file was already reported from the cache, so the Graph scan is
                // skipped. False means nothing was reported, so the full scan below runs.
                var success = GetFilesFromCache(modifiedSince, url, graphServiceClient);
                if (success == true)
                {
                    return;
                }
            }

            // Resolves url to the drive item of the target folder, giving its list id, its own
            // list item id and its parent's id.
            GetSharepointItemInfo(graphServiceClient, url, out SharepointIds sharepointIds, out string folderParentId, out string folderWebUrl);
            var siteUrl = sharepointIds.SiteUrl;
            var listId = sharepointIds.ListId;
            var folderId = sharepointIds.ListItemUniqueId;

            // Load hierarchy of child folders into memory to be used later when get files
            var folderHierarchy = GetFoldersInHierarcy(graphServiceClient, listId, folderParentId, folderId, folderWebUrl);
            if (tryUseCache)
            {
                // Replaces the folder part of the cache with this scan's hierarchy. The cache path
                // later uses it to drop items whose folder is no longer present.
                cache.folderInfoCache.Clear();
                cache.folderInfoCache.AddRange(folderHierarchy);
            }
            // Split the hierarchy of child folders into chunks so that it can split the task into following HTTP requests. 
            var chunckedFolders = folderHierarchy.ChunkBy(subFoldersChunkSize); 
            foreach (var folderIds in chunckedFolders)
            {
                // Stopping between chunks keeps the files reported so far in Files.
                if (Finish)
                {
                    break;
                }
                // Search for files in each chunk
                GetFiles(graphServiceClient, modifiedSince, listId, folderIds.Select((f) => f.Id), siteUrl, url);
            }
        }

        /// <summary>
        /// Use cache if the items are no more than UserSettings.GraphSharepointScanningTryUseCacheItemThreshold.
        /// It loads at most GraphSharepointScanningTryUseCacheItemThreshold list items for caching.
        /// If the total count is larger than the GraphSharepointScanningTryUseCacheItemThreshold, it will not use the cache until the cache expired and try use the cache again.
        /// </summary>
        private bool GetFilesFromCache(DateTime modifiedSince, string mainDirectory, GraphServiceClient graphServiceClient)
        {
            // Determin wether the cache to be refresh. 
            // If the cache has expired, it will force the cache to be refreshed regardless wether the modifiedSince is equal to the time from last refresh!!
            if (cache.listItemCacheLastRefreshTime < DateTime.Now - indexingIntervalForCache)
            {
                // The refresh loads up to tryUseCacheItemThreshold items modified after
                // lastScannedTimeForCache. This query has no ListID clause, so it is not limited
                // to one list.
                try
                {
                    GetListItems(graphServiceClient, lastScannedTimeForCache, tryUseCacheItemThreshold, out int totalCount, out List<ListItem> listItems);
                    // A stop during loading returns before the cache is touched, so the cache
                    // keeps its old contents and refresh time.
                    if (Finish)
                    {
                        return false;
                    }
                    // Example: with a threshold of 1000, a reported total of 800 stores the 800
                    // items. A total of 1500 means the loaded items are only part of the set, so
                    // they are discarded.
                    if (totalCount <= tryUseCacheItemThreshold)
                    {
                        cache.listItemCache.Clear();
                        cache.listItemCache.AddRange(listItems);
                        cache.listItemCacheLastModifiedSinceTime = lastScannedTimeForCache;
                        // The time is stamped both on success and on overflow, which keeps the
                        // cache from being reloaded on every scan within the interval.
                        cache.listItemCacheLastRefreshTime = DateTime.Now;
                    }
                    else
                    {
                        cache.listItemCache.Clear();
                        // MaxValue makes the check below fail for any earlier modifiedSince. Scans
                        // then go to Graph until the interval expires and the next refresh tries
                        // again.
                        cache.listItemCacheLastModifiedSinceTime = DateTime.MaxValue;
                        cache.listItemCacheLastRefreshTime = DateTime.Now;
                    }
                }
                catch (Exception ex) 
                {
                    // Any failure of the refresh falls back to the Graph scan, and the cache keeps
                    // its previous state.
                    SharePointLogger.Instance.Log("Failed to get all list items for cache.", ex, ReportLevelType.Error);
                    return false;
                }
            }
            // The cache answers only if its items were loaded with a lower bound no later than
            // modifiedSince, so it holds every file the scan asks for, and only if a Graph scan
            // has filled the folder list. Items are not filtered by modifiedSince again, so files
            // between the cache bound and modifiedSince are reported too.
            if (cache.listItemCacheLastModifiedSinceTime <= modifiedSince && cache.folderInfoCache != null && cache.folderInfoCache.Count > 0)
            {
                var qualifiedItems = cache.listItemCache
                    .Where(l =>
                    {
                        // Filter out the items which parentid are not in the folderInfo cache which will not be included for indexing since the folder already deleted
                        var friendlyNameKeyValues = l.Fields.AdditionalData.ToDictionary(x => x.Key.ToLower(), x => x.Value);
                        // Keys are lowercased so lookups do not depend on the casing of the
                        // returned field names. Braces are trimmed, so "{abc}" becomes "abc"
                        // before it is matched against folder ids, ignoring case.
                        var listItemParentId = ((string)friendlyNameKeyValues["parentid"]).Trim(new char[] { '{', '}' }).ToLowerInvariant();
                        return cache.folderInfoCache.Any(f => f.Id.Equals(listItemParentId, StringComparison.InvariantCultureIgnoreCase));
                    });
                foreach (var listItem in qualifiedItems)
                {
                    var friendlyNameKeyValues = listItem.Fields.AdditionalData.ToDictionary(x => x.Key.ToLower(), x => x.Value);
                    var fileName = (string)friendlyNameKeyValues["filename"];
                    // Times are parsed and converted to UTC, matching the UTC times the Graph path
                    // stores.
                    var lastModifiedTime = DateTime.Parse((string)friendlyNameKeyValues["lastmodifiedtime"]).ToUniversalTime();
                    var fileSize = (long)friendlyNameKeyValues["size"];
                    var siteUrl = listItem.SharepointIds.SiteUrl;
                    // Removes the site URL from the item URL, ignoring case, so FullName holds the
                    // path below the site.
                    var itemUrl = Regex.Replace(listItem.WebUrl, siteUrl, string.Empty, RegexOptions.IgnoreCase); 
                    FindInfo findInfo = new FindInfo(mainDirectory, itemUrl, lastModifiedTime, fileSize);
                    files.Add(findInfo);
                    ItemFound(this, new FindInfoEventArgs(findInfo));
                }
                return true; // cache is available, sucess and stop try get ListItem
            }
            return false; // cache is not available, toally failed and proceed to use Graph API proceed
        }

        /// <summary>
        /// Returns the target folder plus the folders found below it, ordered by WebUrl.
        /// </summary>
        private List<FolderInfo> GetFoldersInHierarcy(GraphServiceClient graphServiceClient, string listId, string folderParentId, string folderId, string folderWebUrl)
        {
            List<FolderInfo> collectedFolders = null;
            if (subFoldersFromList)
            {
                collectedFolders = GetFoldersInHierarcy_CollectFromList(graphServiceClient, listId, folderParentId, folderId, folderWebUrl);
            }
            else
            {
                collectedFolders = GetFoldersInHierarcy_CollectFromFolder(graphServiceClient, listId, folderParentId, folderId, folderWebUrl); 
            }
            if (subFoldersDeepestFirst)
            {
                // Ordering by WebUrl puts each folder ahead of the folders below it, because a URL
                // sorts before longer URLs that start with it.
                collectedFolders = collectedFolders.OrderBy(f => f.WebUrl).ThenByDescending(f => f.WebUrl.Length).ToList();
            }
            else
            {
                collectedFolders = collectedFolders.OrderBy(f => f.WebUrl).ThenBy(f => f.WebUrl.Length).ToList();
            }
            return collectedFolders;
        }

        /// <summary>
        /// Loads every folder of the list with one paged search. It keeps the target folder plus
        /// each folder whose chain of parents, looked up in that same list, reaches the target.
        /// </summary>
        private List<FolderInfo> GetFoldersInHierarcy_CollectFromList(GraphServiceClient graphServiceClient, string listId, string folderParentId, string folderId, string folderWebUrl)
        {
            List<FolderInfo> allFoldersInList = GetAllFoldersInList(graphServiceClient, listId);

            List<FolderInfo> filteredFolders = new List<FolderInfo>();
            filteredFolders.Add(new FolderInfo(folderId, folderParentId, folderWebUrl));
            foreach (FolderInfo subFolder in allFoldersInList)
            {
                // Example: folder A has the target T as parent, B has parent A, and C has parent
                // X, which is not in the list. B walks to A and then to T and is kept, provided T
                // itself was loaded; C stops at once and is dropped. Each step scans the whole
                // list.
                FolderInfo parent = subFolder; 
                do
                {
                    // Walks up the parents until it reaches folderId or a folder whose parent is
                    // not in the list; folderId itself is not matched by the walk, because its walk
                    // starts one level above it, so it is added separately.
                    FolderInfo folderParent = allFoldersInList.FirstOrDefault(f => f.Id.Equals(parent.ParentId, StringComparison.OrdinalIgnoreCase));
                    if (folderParent == null)
                    {
                        break;
                    }
                    parent = folderParent;
                } while (!parent.Id.Equals(folderId, StringComparison.OrdinalIgnoreCase));

                // The walk ends either on the target or on a folder whose parent is missing, and
                // only the first case keeps the folder.
                if (parent.Id.Equals(folderId, StringComparison.OrdinalIgnoreCase))
                {
                    filteredFolders.Add(subFolder);
                }
            }
            return filteredFolders;
        }

        /// <summary>
        /// Walks down level by level from the target folder and puts the target first in the list.
        /// </summary>
        private List<FolderInfo> GetFoldersInHierarcy_CollectFromFolder(GraphServiceClient graphServiceClient, string listId, string folderParentId, string folderId, string folderWebUrl)
        {
            List<FolderInfo> folders = GetAllFoldersInFolder(graphServiceClient, listId, folderId);
            folders.Insert(0, new FolderInfo(folderId, folderParentId, folderWebUrl));
            return folders;
        }

        /// <summary>
        /// Pages through all folder items of the list. The parentid field of each hit gives the
        /// parent id with its braces removed.
        /// </summary>
        private List<FolderInfo> GetAllFoldersInList(GraphServiceClient graphServiceClient, string listId)
        {
            List<FolderInfo> foundFolders = new List<FolderInfo>();
            int skip = 0;
            int top = pageSize;
            while (true)
            {
                if (Finish)
                {
                    break;
                }
                SearchRequestObject searchRequestObject = new SearchRequestObject
                {
                    EntityTypes = new List<EntityType?> { EntityType.ListItem },
                    Query = new SearchQuery { QueryString = "* ContentType:folder AND ListID:" + listId },
                    Fields = new List<string> { "Id", "ParentId", "WebUrl" },
                    From = skip,
                    Size = top
                };

                // Sends one search request per page and blocks for the response. Only the first
                // hits container of the first response is read.
                var result = graphServiceClient.Search.Query.PostAsQueryPostResponseAsync(new QueryPostRequestBody { Requests = new List<SearchRequestObject> { searchRequestObject } }).Result.Value[0].HitsContainers.FirstOrDefault();
                if (result == null)
                {
                    break;
                }

                // No total or no hits ends paging, and so does a short page below.
                if (result.Total == null || result.Total == 0 || result.Hits == null)
                {
                    break;
                }

                foreach (SearchHit hit in result.Hits)
                {
                    ListItem listItem = (ListItem)hit.Resource;
                    // A more recent graph API version doesn't have parentreference property anymore. Instead, the parentreference information are packed into Fields and Properties. 
                    var friendlyNameKeyValues = listItem.Fields.AdditionalData.ToDictionary(x => x.Key.ToLower(), x => x.Value);
                    var listItemParentId = ((string)friendlyNameKeyValues["parentid"]).Trim(new char[] { '{', '}' }); 
                    foundFolders.Add(new FolderInfo(listItem.Id, listItemParentId, listItem.WebUrl));
                }
                // Example: a page size of 500 and 1200 folders give requests starting at 0, 500
                // and 1000. The third returns 200 hits, which ends the loop.
                if (result.Hits.Count() < top)
                {
                    break;
                }
                skip += top;
            }
            return foundFolders;
        }

        /// <summary>
        /// Breadth-first: each pass searches for folders whose parent is in the current level and
        /// makes them the next level. It stops when a level has no children or Finish is set.
        /// </summary>
        private List<FolderInfo> GetAllFoldersInFolder(GraphServiceClient graphServiceClient, string listId, string folderId)
        {
            List<FolderInfo> foundFolders = new List<FolderInfo>();
            List<string> subFolderIds = new List<string> { folderId };
            while (true)
            {
                if (Finish || subFolderIds == null || subFolderIds.Count == 0)
                {
                    break;
                }
                List<FolderInfo> subFolders = new List<FolderInfo>();
                // Example: a chunk size of 2 and level ids a, b, c give two queries, ParentID:( a
                // OR b ) and ParentID:( c ), each paged on its own.
                var chunckedFolders = subFolderIds.ChunkBy(subFoldersChunkSize); 
                foreach(var chunck in chunckedFolders)
                {
                    int skip = 0;
                    int top = pageSize;
                    while (true)
                    {
                        if (Finish)
                        {
                            break;
                        }
                        SearchRequestObject searchRequestObject = new SearchRequestObject
                        {
                            EntityTypes = new List<EntityType?> { EntityType.ListItem },
                            Query = new SearchQuery { QueryString = "* ContentType:folder AND ListID:" + listId + " AND ParentID:( " + string.Join(" OR ", chunck) + " )" },
                            Fields = new List<string> { "Id", "ParentId", "WebUrl" },
                            From = skip,
                            Size = top
                        };

                        var result = graphServiceClient.Search.Query.PostAsQueryPostResponseAsync(new QueryPostRequestBody { Requests = new List<SearchRequestObject> { searchRequestObject } }).Result.Value[0].HitsContainers.FirstOrDefault();

                        if (result == null || result.Total == null || result.Total == 0 || result.Hits == null)
                        {
                            break;
                        }

                        foreach (SearchHit hit in result.Hits)
                        {
                            ListItem listItem = (ListItem)hit.Resource;
                            // A more recent graph API version doesn't have parentreference property anymore. Instead, the parentreference information are packed into Fields and Properties. 
                            var friendlyNameKeyValues = listItem.Fields.AdditionalData.ToDictionary(x => x.Key.ToLower(), x => x.Value);
                            var listItemParentId = ((string)friendlyNameKeyValues["parentid"]).Trim(new char[] { '{', '}' }); 
                            subFolders.Add(new FolderInfo(listItem.Id, listItemParentId, listItem.WebUrl));
                        }
                        if (result.Hits.Count() < top)
                        {
                            break;
                        }
                        skip += top;
                    }
                }
                // The next pass asks for the children of the folders just found. An empty result
                // ends the walk.
                subFolderIds = subFolders.Select(f => f.Id).ToList();
                foundFolders.AddRange(subFolders);
            }
            return foundFolders;
        }

        /// <summary>
        /// Pages through .msg and .eml items of one list whose parent is one of parentIds,
        /// reporting each item as it is read.
        /// </summary>
        private void GetFiles(GraphServiceClient graphServiceClient, DateTime modifiedSince, string listId, IEnumerable<string> parentIds, string siteUrl, string mainDir)
        {
            int skip = 0;
            int top = pageSize;
            string queryString = "* filetype:(msg OR eml) AND ListID:" + listId + " AND ParentID:( " + string.Join(" OR ", parentIds) + " )";
            // DateTime.MinValue means a full scan with no LastModifiedTime clause.
            if (modifiedSince != DateTime.MinValue)
            {
                queryString += " AND LastModifiedTime>" + modifiedSince.ToString(SPDateTimeFormat);
            }
            while (true)
            {
                if (Finish)
                {
                    break;
                }
                SearchRequestObject searchRequestObject = new SearchRequestObject
                {
                    EntityTypes = new List<EntityType?> { EntityType.ListItem },
                    Query = new SearchQuery { QueryString = queryString },
                    Fields = new List<string> { "WebUrl", "LastModifiedTime", "Filename", "Size", "ParentId" },
                    From = skip,
                    Size = top
                };
                var result = graphServiceClient.Search.Query.PostAsQueryPostResponseAsync(new QueryPostRequestBody { Requests = new List<SearchRequestObject> { searchRequestObject } }).Result.Value[0].HitsContainers.FirstOrDefault();

                if (result == null || result.Total == null || result.Total == 0 || result.Hits == null)
                {
                    break;
                }

                // Iterate the search results for metadata
                foreach (SearchHit hit in result.Hits)
                {
                    ListItem listItem = (ListItem)hit.Resource;
                    var filePath = listItem.WebUrl;
                    // A more recent graph API version doesn't have lastmodifiedtime property anymore. Instead, the lastmodifiedtime information are packed into Fields and Properties. 
                    var friendlyNameKeyValues = listItem.Fields.AdditionalData.ToDictionary(x => x.Key.ToLower(), x => x.Value);
                    var fileName = (string)friendlyNameKeyValues["filename"]; 
                    var lastModifiedTime = DateTime.Parse((string)friendlyNameKeyValues["lastmodifiedtime"]).ToUniversalTime();
                    var fileSize = (long)friendlyNameKeyValues["size"];
                    // FullName is the item URL with the site URL removed, ignoring case. Root is
                    // the url part of the configured directory.
                    FindInfo fileInfo = new FindInfo(mainDir, Regex.Replace(filePath, siteUrl, string.Empty, RegexOptions.IgnoreCase), lastModifiedTime, fileSize);
                    files.Add(fileInfo);
                    ItemFound(this, new FindInfoEventArgs(fileInfo));
                }
                if (result.Hits.Count() < top)
                {
                    break;
                }
                skip += top;
            }
        }

        /// <summary>
        /// Loads at most maxCount .msg and .eml items and returns the total count the search
        /// reports. The caller compares that total with maxCount to tell whether the loaded items
        /// are the whole set.
        /// </summary>
        private void GetListItems(GraphServiceClient graphServiceClient, DateTime modifiedSince, int maxCount, out int totalCount, out List<ListItem> listItems)
        {
            listItems = new List<ListItem>();
            totalCount = 0;
            string queryString = "* filetype:(msg OR eml)";
            if (modifiedSince != DateTime.MinValue)
            {
                queryString += " AND LastModifiedTime>" + modifiedSince.ToString(SPDateTimeFormat);
            }
            int skip = 0;
            // Pages no larger than maxCount avoid fetching hits that would be dropped. Example: a
            // page size of 500 and a maxCount of 200 give a single request of 200.
            int top = Math.Min(pageSize, maxCount);
            while (true)
            {
                if (Finish)
                {
                    break;
                }
                SearchRequestObject searchRequestObject = new SearchRequestObject
                {
                    EntityTypes = new List<EntityType?> { EntityType.ListItem },
                    Query = new SearchQuery { QueryString = queryString },
                    Fields = new List<string> { "WebUrl", "LastModifiedTime", "Filename", "Size", "ParentID" },
                    From = skip,
                    Size = top
                };
                var result = graphServiceClient.Search.Query.PostAsQueryPostResponseAsync(new QueryPostRequestBody { Requests = new List<SearchRequestObject> { searchRequestObject } }).Result.Value[0].HitsContainers.FirstOrDefault();

                if (result == null)
                {
                    break;
                }

                // Overwritten on each page, so totalCount holds the total reported by the last
                // page read. It is 0 if no page came back or the total was missing.
                totalCount = result.Total.GetValueOrDefault();
                if (totalCount == 0 || result.Hits == null)
                {
                    break;
                }

                // Iterate the search results for metadata
                foreach (SearchHit hit in result.Hits)
                {
                    ListItem listItem = (ListItem)hit.Resource;
                    // Stops filling at maxCount, even partway through a page.
                    if (listItems.Count >= maxCount)
                    {
                        break;
                    }

                    listItems.Add(listItem);
                }
                if (listItems.Count >= maxCount || result.Hits.Count() < top)
                {
                    break;
                }
                skip += top;
            }
        }

        /// <summary>
        /// Resolves url through the Graph shares endpoint. parentId is null when the parent
        /// reference carries no SharePoint ids.
        /// </summary>
        private static void GetSharepointItemInfo(GraphServiceClient graphServiceClient, string url, out SharepointIds sharepointIds, out string parentId, out string webUrl)
        {
            string str = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(url.TrimEnd('*')));
            // The share id is "u!" followed by the URL's UTF-8 bytes in base64url form: '='
            // padding removed, '/' turned to '_' and '+' turned to '-'. For example, base64
            // "ab+c/d==" becomes "u!ab-c_d".
            string sharingUrl = "u!" + str.TrimEnd('=').Replace('/', '_').Replace('+', '-');
            DriveItem driveItem = graphServiceClient.Shares[sharingUrl].DriveItem.GetAsync(r => r.QueryParameters.Select = new[] { "Id", "ParentReference", "WebUrl", "SharepointIds", "Name" }).Result;
            sharepointIds = driveItem.SharepointIds;
            parentId = driveItem.ParentReference.SharepointIds != null ? driveItem.ParentReference.SharepointIds.ListItemUniqueId : null;
            webUrl = driveItem.WebUrl;
        }

        private static GraphServiceClient GetGraphServiceClient(string url)
        {
            // The delegate runs for each request, so every call carries a token fetched at that
            // moment.
            GraphServiceClient graphClient = new GraphServiceClient(new DelegateAuthenticationProvider(
                delegate (Microsoft.Kiota.Abstractions.RequestInformation requestMessage)
                {
                    var token = GetSharePointGraphToken(url);
                    requestMessage.Headers.Add("Authorization", new AuthenticationHeaderValue("Bearer", token).ToString());
                    return Task.FromResult(0);
                }));
            return graphClient;
        }


        private static string GetSharePointGraphToken(string url)
        {
            var uri = new Uri(url);
            // Authentication info is looked up by the URL's host together with the "graph" key.
            IAuthenticationInfo authenticationInfo = AuthenticationInfoProvider.Instance.GetAuthenticationInfo(uri.Host, "graph");
            // When the info is not valid, an empty token is returned, so the request goes out with
            // an empty Bearer value.
            if (authenticationInfo.Status != AuthenticationInfoStatus.Valid)
            {
                return string.Empty;
            }
            return authenticationInfo.AuthenticationTokenAsString;
        }
    }
}
