/*
 * Walks a SharePoint document library through Microsoft Graph, one setup level per folder depth,
 * to find or prepare the folders that become discovery locations. Each level picks child folders
 * by one of several rules: every folder, a URL or name substring, or an exact name. A level may
 * also create a missing folder or rename a folder found under an older name. DiscoverFolders then
 * acts by the level's role: it opens a new collection per folder, turns folders into locations,
 * hands off to DiscoverTargetFolder to follow exact names down to the target level, or simply
 * recurses through NextLevel. Results go into the collection passed down the chain and into
 * CollectionList on collection levels, while Statistics counters track queries, failures and
 * discoveries.
 */
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Location = ValvaRo.AutoDiscovery.DataComponents.Location;
using ServiceException = Microsoft.Graph.Models.ODataErrors.ODataError;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Kiota.Abstractions;

using ValvaRo.AutoDiscovery.DataComponents;
using ValvaRo.AutoDiscovery.Utilities;

namespace ValvaRo.AutoDiscovery.Implementations.SharePoint
{
    /// <summary>
    /// One folder depth in a chain of setup levels; the inherited Name, match flags and role flags
    /// decide which child folders it picks and what it does with them.
    /// </summary>
    internal class SetupLevelFolder : SetupLevel
    {
        public SetupLevelFolder(GraphServiceClient graphServiceClient) : base(graphServiceClient) { }

        /// <summary>
        /// Fetches the children of a folder, or of the library root when folder is null. Only the
        /// first page is returned; callers follow the next-page link themselves. On a ServiceException
        /// an empty page is returned, so callers see no folders instead of an error.
        /// </summary>
        public async Task<DriveItemCollectionResponse> RequestFolders(Drive docLib, DriveItem folder, string search)
        {
            DriveItemCollectionResponse returnValue;

            // Every request asks for pages of up to 999 items, with the caller's search if any.
            // Only the properties used later are selected. WebUrl is added just where it is read:
            // for URL matching and for building locations at the target level.
            Action<RequestConfiguration<Microsoft.Graph.Drives.Item.Items.Item.Children.ChildrenRequestBuilder.ChildrenRequestBuilderGetQueryParameters>> finalQueryOptionsList = r =>
            {
                r.QueryParameters.Top = 999;
                r.QueryParameters.Search = search;
                r.QueryParameters.Select = (IsTargetLevel || HasPartialURLMatch) ? new[] { "id", "name", "folder", "webUrl" } : new[] { "id", "name", "folder" };
            };

            try
            {
                // The query is counted before it is sent, so a failed request is counted here as
                // well as in FolderLevelIssues.
                Statistics.SharePoint_FolderQueries++;
                if (folder != null)
                {
                    returnValue = await GraphServiceClient.Drives[docLib.Id].Items[folder.Id].Children
                        .GetAsync(finalQueryOptionsList);
                }
                else
                {
                    returnValue = await GraphServiceClient.Drives[docLib.Id].Items["root"].Children
                        .GetAsync(finalQueryOptionsList);
                }
            }
            catch (ServiceException se)
            {
                Statistics.SharePoint_FolderLevelIssues++;
                // Only itemNotFound gets its own counter; every other error code still falls
                // through to the empty page.
                if (se.Error.Code == "itemNotFound")
                {
                    Statistics.SharePoint_ItemsNotFound++;
                }
                // An empty page has no next-page link, so the paging loops in the callers stop at
                // once.
                returnValue = new DriveItemCollectionResponse { Value = new List<DriveItem>() };
            }

            return returnValue;
        }

        /// <summary>
        /// Collects every child folder of folder, or of the root, that this level's match rule
        /// accepts, across all pages. The rule is chosen in a fixed order: blank Name, then
        /// HasPartialURLMatch, then HasPartialNameMatch, else exact name. Files are dropped in
        /// every branch by requiring a Folder facet. Example with case-sensitive matching and Name
        /// "Proj": a partial name match keeps "Proj-A" and "MyProj" but not "proj-b", while an
        /// exact match keeps only "Proj".
        /// </summary>
        public async Task<List<DriveItem>> GetFolderListForCurrentLevel(Drive docLib, DriveItem folder)
        {
            List<DriveItem> folderList = new List<DriveItem>();

            // With no name, no search is sent and every child folder is kept.
            if (string.IsNullOrWhiteSpace(Name))
            {
                DriveItemCollectionResponse requestFolderPage = await RequestFolders(docLib, folder, null);
                folderList = requestFolderPage.Value.Where(f => f.Folder != null).ToList();
                // The next-page link carries the full query, and WithUrl sends the request to that
                // link as given, so the "root" path in the builder does not choose the folder
                // being paged. These later pages bypass RequestFolders, so their errors are not
                // turned into an empty page.
                while (requestFolderPage.OdataNextLink != null)
                {
                    requestFolderPage = await GraphServiceClient.Drives[docLib.Id].Items["root"].Children.WithUrl(requestFolderPage.OdataNextLink).GetAsync();
                    Statistics.SharePoint_FolderQueries++;
                    folderList.AddRange(requestFolderPage.Value.Where(f => f.Folder != null).ToList());
                }
            }
            else if (HasPartialURLMatch)
            {
                // No search is sent here: every child is fetched and the text is looked for in
                // each folder's WebUrl, which RequestFolders selects when HasPartialURLMatch is
                // set.
                DriveItemCollectionResponse requestFolderPage = await RequestFolders(docLib, folder, null);
                // With case-insensitive matching the WebUrl is lowercased with ToLowerInvariant
                // and checked against LIName; otherwise Name is matched with its case as given.
                folderList = HasCaseInsensitiveName ?
                    requestFolderPage.Value.Where(f => f.Folder != null && f.WebUrl.ToLowerInvariant().Contains(LIName)).ToList() :
                    requestFolderPage.Value.Where(f => f.Folder != null && f.WebUrl.Contains(Name)).ToList();
                while (requestFolderPage.OdataNextLink != null)
                {
                    requestFolderPage = await GraphServiceClient.Drives[docLib.Id].Items["root"].Children.WithUrl(requestFolderPage.OdataNextLink).GetAsync();
                    Statistics.SharePoint_FolderQueries++;
                    folderList.AddRange(HasCaseInsensitiveName ?
                    requestFolderPage.Value.Where(f => f.Folder != null && f.WebUrl.ToLowerInvariant().Contains(LIName)).ToList() :
                    requestFolderPage.Value.Where(f => f.Folder != null && f.WebUrl.Contains(Name)).ToList());
                }
            }
            else if (HasPartialNameMatch)
            {
                // The name is also sent as the search, so the service narrows the children before
                // the local filter keeps only folders whose name contains Name.
                string queryOptions = Name;
                DriveItemCollectionResponse requestFolderPage = await RequestFolders(docLib, folder, queryOptions);
                folderList = HasCaseInsensitiveName ?
                    requestFolderPage.Value.Where(f => f.Folder != null && f.Name.ToLowerInvariant().Contains(LIName)).ToList() :
                    requestFolderPage.Value.Where(f => f.Folder != null && f.Name.Contains(Name)).ToList();
                while (requestFolderPage.OdataNextLink != null)
                {
                    requestFolderPage = await GraphServiceClient.Drives[docLib.Id].Items["root"].Children.WithUrl(requestFolderPage.OdataNextLink).GetAsync();
                    Statistics.SharePoint_FolderQueries++;
                    folderList.AddRange(HasCaseInsensitiveName ?
                        requestFolderPage.Value.Where(f => f.Folder != null && f.Name.ToLowerInvariant().Contains(LIName)).ToList() :
                        requestFolderPage.Value.Where(f => f.Folder != null && f.Name.Contains(Name)).ToList());
                }
            }
            else
            {
                string queryOptions = Name;
                // The same search as the partial case, but the local filter keeps only names equal
                // to Name, so a search hit such as "Proj-A" for Name "Proj" is dropped.
                DriveItemCollectionResponse requestFolderPage = await RequestFolders(docLib, folder, queryOptions);
                folderList = HasCaseInsensitiveName ?
                    requestFolderPage.Value.Where(f => f.Folder != null && f.Name.ToLowerInvariant().Equals(LIName)).ToList() :
                    requestFolderPage.Value.Where(f => f.Folder != null && f.Name.Equals(Name)).ToList();
                while (requestFolderPage.OdataNextLink != null)
                {
                    requestFolderPage = await GraphServiceClient.Drives[docLib.Id].Items["root"].Children.WithUrl(requestFolderPage.OdataNextLink).GetAsync();
                    Statistics.SharePoint_FolderQueries++;
                    folderList.AddRange(HasCaseInsensitiveName ?
                        requestFolderPage.Value.Where(f => f.Folder != null && f.Name.ToLowerInvariant().Equals(LIName)).ToList() :
                        requestFolderPage.Value.Where(f => f.Folder != null && f.Name.Equals(Name)).ToList());
                }
            }

            return folderList;
        }

        /// <summary>
        /// Looks for folders named exactly Name under folder, or the root. Only when none is found
        /// does it create one there. An existing folder is returned as found, so repeated runs do
        /// not add copies.
        /// </summary>
        public async Task<List<DriveItem>> GetFolderListForCurrentLevelAfterCreating(Drive docLib, DriveItem folder)
        {
            List<DriveItem> folderList = new List<DriveItem>();

            string queryOptions = Name;
            DriveItemCollectionResponse requestFolderPage = await RequestFolders(docLib, folder, queryOptions);
            folderList = HasCaseInsensitiveName ?
                requestFolderPage.Value.Where(f => f.Folder != null && f.Name.ToLowerInvariant().Equals(LIName)).ToList() :
                requestFolderPage.Value.Where(f => f.Folder != null && f.Name.Equals(Name)).ToList();
            while (requestFolderPage.OdataNextLink != null)
            {
                requestFolderPage = await GraphServiceClient.Drives[docLib.Id].Items["root"].Children.WithUrl(requestFolderPage.OdataNextLink).GetAsync();
                Statistics.SharePoint_FolderQueries++;
                folderList.AddRange(HasCaseInsensitiveName ?
                    requestFolderPage.Value.Where(f => f.Folder != null && f.Name.ToLowerInvariant().Equals(LIName)).ToList() :
                    requestFolderPage.Value.Where(f => f.Folder != null && f.Name.Equals(Name)).ToList());
            }

            if (folderList.Count == 0)
            {
                DriveItem newFolder = new DriveItem();
                newFolder.Name = Name;
                // The Folder facet marks the new item as a folder rather than a file.
                newFolder.Folder = new Folder();
                // With conflictBehavior "fail", Graph rejects the create if an item of that name
                // already exists instead of renaming or replacing it; that case ends in the catch
                // below.
                newFolder.AdditionalData = new System.Collections.Generic.Dictionary<string, object>()
                {
                    {"@microsoft.graph.conflictBehavior", "fail"}
                };
                DriveItem createdFolder = null;
                try
                {
                    if (folder != null)
                    {
                        createdFolder = await GraphServiceClient.Drives[docLib.Id].Items[folder.Id].Children
                            .PostAsync(newFolder);
                    }
                    else
                    {
                        createdFolder = await GraphServiceClient.Drives[docLib.Id].Items["root"].Children
                            .PostAsync(newFolder);
                    }
                }
                catch (ServiceException se)
                {
                    // A failed create is counted and its error code logged with the "(3)" tag. The
                    // exception does not leave this method, and the caller gets an empty list, so
                    // no deeper level runs for it.
                    Statistics.SharePoint_FolderLevelIssues++;
                    Logger.Log(LogProtocol.SharePoint, se.Error.Code + " (3)");
                }

                if (createdFolder != null)
                {
                    // The created item is returned so the next level searches under it.
                    folderList.Add(createdFolder);
                }
            }

            return folderList;
        }

        /// <summary>
        /// Here Name holds the wanted folder name first, then older names, separated by '&gt;'.
        /// Each entry is searched for in order, and a folder found under an older name is renamed
        /// to the wanted name. Example: "Archive &gt; Old Archive" yields ["Archive", "Old
        /// Archive"]. If "Archive" exists, it is returned unchanged; otherwise a folder "Old
        /// Archive" is patched to "Archive" and the updated item returned.
        /// </summary>
        public async Task<List<DriveItem>> GetFolderListForCurrentLevelAfterRenaming(Drive docLib, DriveItem folder)
        {
            List<DriveItem> folderList = new List<DriveItem>();

            string[] findRenameArray = Name.Split('>');
            for (int i = 0; i < findRenameArray.Length; i++)
            {
                // Trimming removes the spaces around '>', so "A > B" matches folders named "A" and
                // "B".
                findRenameArray[i] = findRenameArray[i].Trim();
            }

            DriveItemCollectionResponse requestFolderPage = null;
            for(int i=0; i < findRenameArray.Length; i++)
            {
                // The selection follows the same rule as RequestFolders; the request is built here
                // because each entry needs its own search text.
                string[] selectExpression = (IsTargetLevel || HasPartialURLMatch) ? new[] { "id", "name", "folder", "webUrl" } : new[] { "id", "name", "folder" };

                string search = findRenameArray[i];
                Action<RequestConfiguration<Microsoft.Graph.Drives.Item.Items.Item.Children.ChildrenRequestBuilder.ChildrenRequestBuilderGetQueryParameters>> queryOptions = r =>
                {
                    r.QueryParameters.Top = 999;
                    r.QueryParameters.Search = search;
                    r.QueryParameters.Select = selectExpression;
                };
                // Unlike RequestFolders, this request is counted only after it succeeds, and only
                // the first page of results is examined.
                try
                {
                    if (folder != null)
                    {
                        requestFolderPage = await GraphServiceClient.Drives[docLib.Id].Items[folder.Id].Children
                        .GetAsync(queryOptions);
                        Statistics.SharePoint_FolderQueries++;
                    }
                    else
                    {
                        requestFolderPage = await GraphServiceClient.Drives[docLib.Id].Items["root"].Children
                        .GetAsync(queryOptions);
                        Statistics.SharePoint_FolderQueries++;
                    }
                }
                catch (ServiceException se)
                {
                    Statistics.SharePoint_FolderLevelIssues++;
                    if (se.Error.Code == "itemNotFound")
                    {
                        Statistics.SharePoint_ItemsNotFound++;
                        Logger.Log(LogProtocol.SharePoint, "Item Not Found(1)");
                    }
                    else if (se.Error.Code == "accessDenied")
                    {
                        Logger.Log(LogProtocol.SharePoint, "Access Denied(1)");
                    }
                    else
                    {
                        Logger.Log(LogProtocol.SharePoint, se.Error.Code + " (1)");
                    }
                    // A failed search is counted and logged with the "(1)" tag, and the next older
                    // name is tried, so one failing entry does not end the rename.
                    continue;
                }

                // SingleOrDefault gives null when no folder has this exact name and throws
                // InvalidOperationException when more than one does. Case-insensitive matching
                // lowercases both the folder name and the entry with ToLowerInvariant.
                DriveItem currentFolder = HasCaseInsensitiveName ?
                    requestFolderPage.Value.Where(f => f.Folder != null && f.Name.ToLowerInvariant().Equals(findRenameArray[i].ToLowerInvariant())).SingleOrDefault() :
                    requestFolderPage.Value.Where(f => f.Folder != null && f.Name.Equals(findRenameArray[i])).SingleOrDefault();
                if (currentFolder != null)
                {
                    // Index 0 is the wanted name: finding it means no rename is needed, and the
                    // search stops.
                    if (i == 0)
                    {
                        folderList.Add(currentFolder);
                        break;
                    }
                    else
                    {
                        // The patch body sets only Name, so only the folder's name changes.
                        DriveItem driveItem = new DriveItem
                        {
                            Name = findRenameArray[0]
                        };
                        try
                        {
                            DriveItem updatedDriveItem = await GraphServiceClient.Drives[docLib.Id].Items[currentFolder.Id]
                                .PatchAsync(driveItem);
                            Statistics.SharePoint_FolderQueries++;
                            // There is no break after a rename, so any later older name that still
                            // matches a folder is also patched and added.
                            folderList.Add(updatedDriveItem);
                        }
                        catch (ServiceException se)
                        {
                            // A failed rename is counted and logged with the "(2)" tag, and that
                            // folder is left out of the result.
                            Statistics.SharePoint_FolderLevelIssues++;
                            if (se.Error.Code == "itemNotFound")
                            {
                                Statistics.SharePoint_ItemsNotFound++;
                                Logger.Log(LogProtocol.SharePoint, "Item Not Found (2)");
                            }
                            else if (se.Error.Code == "accessDenied")
                            {
                                Logger.Log(LogProtocol.SharePoint, "Access Denied (2)");
                            }
                            else
                            {
                                Logger.Log(LogProtocol.SharePoint, se.Error.Code + " (2)");
                            }
                        }
                    }
                }
            }

            return folderList;
        }

        /// <summary>
        /// Follows exact folder names down from folder through this and later levels until the
        /// target level. At each level that asks for one, it adds a description part. It returns
        /// the filled TargetLocationData, or null as soon as a level finds no matching folder. Only
        /// the first page of each level's search is checked.
        /// </summary>
        public async Task<TargetLocationData> DiscoverTargetFolder(Drive docLib, DriveItem folder, TargetLocationData targetLocationData)
        {
            // Both are preconditions: the level must sit below a library or folder level, and it
            // must have a Name, since the walk matches by exact name.
            if ((!(PreviousLevel is SetupLevelDocLib) && !(PreviousLevel is SetupLevelFolder)) || string.IsNullOrWhiteSpace(Name))
            {
                throw new Exception("PreviousLevel calling this function expected to be DocLib or Folder. This level must have a Name.");
            }

            string queryOptions = Name;
            DriveItemCollectionResponse requestFolderPage = await RequestFolders(docLib, folder, queryOptions);
            // SingleOrDefault returns null for no match and throws InvalidOperationException when
            // more than one folder has the name.
            DriveItem currentFolder = HasCaseInsensitiveName ?
                requestFolderPage.Value.Where(f => f.Folder != null && f.Name.ToLowerInvariant().Equals(LIName)).SingleOrDefault() :
                requestFolderPage.Value.Where(f => f.Folder != null && f.Name.Equals(Name)).SingleOrDefault();
            if (currentFolder != null)
            {
                if (IsDescriptionPartLevel)
                {
                    // The folder's own name is added, not Name, so with case-insensitive matching
                    // the description keeps the folder's actual casing.
                    targetLocationData.AddDescriptionPart(currentFolder.Name, IsDescriptionPartPrefix);
                }
                if (IsTargetLevel)
                {
                    // At the target level, the folder's WebUrl is the value handed to both calls,
                    // and its path is also turned into the ID; RequestFolders selects webUrl
                    // because IsTargetLevel is set.
                    targetLocationData.AddSharePointData(null, null, currentFolder.WebUrl);
                    targetLocationData.AddPathAndID(currentFolder.WebUrl, SetupUtilities.ConstructIdFromFilingLocationPath(currentFolder.WebUrl), docLib.Id);
                    return targetLocationData;
                }
                else
                {
                    // This is not yet the target, so the walk goes one level deeper with this
                    // folder as parent. The same TargetLocationData is passed on, so parts added
                    // here are kept.
                    return await (NextLevel as SetupLevelFolder).DiscoverTargetFolder(docLib, currentFolder, targetLocationData);
                }
            }
            else
            {
                // null tells DiscoverFolders to skip this branch without adding a location.
                return null;
            }
        }

        /// <summary>
        /// Handles this level for the children of folder. It gets the level's folders by the
        /// create, rename or plain rule, then acts on them according to the level's role, recursing
        /// into NextLevel with each folder as the new parent.
        /// </summary>
        public async Task DiscoverFolders(Drive docLib, DriveItem folder, Collection collection, SharePointData additionalData, BackgroundWorker worker)
        {
            if (!(PreviousLevel is SetupLevelFolder))
            {
                throw new Exception("PreviousLevel calling this function has to be Folder.");
            }

            List<DriveItem> folderList;
            // Creation is checked before renaming, so a level with both flags set creates and
            // never renames.
            if (IsToBeCreated)
            {
                folderList = await GetFolderListForCurrentLevelAfterCreating(docLib, folder);
            }
            else if (IsToBeRenamed)
            {
                folderList = await GetFolderListForCurrentLevelAfterRenaming(docLib, folder);
            }
            else
            {
                folderList = await GetFolderListForCurrentLevel(docLib, folder);
            }
            // A collection level starts a new Collection per folder, named after it, replacing the
            // collection passed in. That collection is kept only if the deeper levels added at
            // least one location. CollectionList is created on first use and then shared by every
            // call on this level, so collections from different parents gather in one list.
            if (IsCollectionLevel)
            {
                if (CollectionList == null)
                {
                    CollectionList = new List<Collection>();
                }
                foreach (DriveItem currentFolder in folderList)
                {
                    collection = new Collection(currentFolder.Name, Protocol.SharePoint);
                    await (NextLevel as SetupLevelFolder).DiscoverFolders(docLib, currentFolder, collection, additionalData, worker);
                    if (collection.Locations.Count > 0)
                    {
                        CollectionList.Add(collection);
                    }
                }
            }
            else if (IsDescriptionLevel)
            {
                // A description level that is also the target turns each folder straight into a
                // location. The folder's WebUrl is passed several times, once through
                // ConstructIdFromFilingLocationPath to build the ID, and the folder's name once.
                if (IsTargetLevel)
                {
                    foreach (DriveItem currentFolder in folderList)
                    {
                        Location newLocation = new Location(additionalData.SiteUrl, docLib.WebUrl, currentFolder.WebUrl, SetupUtilities.ConstructIdFromFilingLocationPath(currentFolder.WebUrl), currentFolder.Name, currentFolder.WebUrl, docLib.Id);
                        collection.Locations.Add(newLocation);
                        Statistics.SharePoint_LocationsDiscovered++;
                        // Each location is counted and reported to the worker with a preview of
                        // the collection name and the location's description.
                        worker.ReportProgress(1, GetSharePointUserState(new PreviewLocation(collection.Name, newLocation.Description)));
                    }
                }
                else
                {
                    // Otherwise each folder opens a TargetLocationData, and DiscoverTargetFolder
                    // follows exact names down from it; a folder whose path ends early gives null
                    // and adds nothing.
                    foreach (DriveItem currentFolder in folderList)
                    {
                        TargetLocationData targetLocationData = new TargetLocationData(additionalData.SiteUrl, docLib, currentFolder);
                        targetLocationData = await (NextLevel as SetupLevelFolder).DiscoverTargetFolder(docLib, currentFolder, targetLocationData);
                        if (targetLocationData != null)
                        {
                            Location newLocation = new Location(targetLocationData, Protocol.SharePoint);
                            collection.Locations.Add(newLocation);
                            Statistics.SharePoint_LocationsDiscovered++;
                            worker.ReportProgress(1, GetSharePointUserState(new PreviewLocation(collection.Name, newLocation.Description)));
                        }
                    }
                }
            }
            else
            {
                // A pass-through level adds nothing itself and hands each folder to the next level
                // with the same collection.
                foreach (DriveItem currentFolder in folderList)
                {
                    await (NextLevel as SetupLevelFolder).DiscoverFolders(docLib, currentFolder, collection, additionalData, worker);
                }
            }
        }

        /// <summary>
        /// Starts the folder walk at the library root, one level below a document library level.
        /// folder is passed as null so every request goes to the drive's root. Its branches match
        /// the folder overload, so a change to one usually belongs in the other too.
        /// </summary>
        public async Task DiscoverFolders(Drive docLib, Collection collection, SharePointData additionalData, BackgroundWorker worker)
        {
            if (!(PreviousLevel is SetupLevelDocLib))
            {
                throw new Exception("PreviousLevel calling this function has to be DocLib.");
            }

            List<DriveItem> folderList;
            if (IsToBeCreated)
            {
                folderList = await GetFolderListForCurrentLevelAfterCreating(docLib, null);
            }
            else if (IsToBeRenamed)
            {
                folderList = await GetFolderListForCurrentLevelAfterRenaming(docLib, null);
            }
            else
            {
                folderList = await GetFolderListForCurrentLevel(docLib, null);
            }
            if (IsCollectionLevel)
            {
                if (CollectionList == null)
                {
                    CollectionList = new List<Collection>();
                }
                foreach (DriveItem currentFolder in folderList)
                {
                    // With no parent folder above, each top-level folder of the library can open
                    // its own collection.
                    collection = new Collection(currentFolder.Name, Protocol.SharePoint);
                    await (NextLevel as SetupLevelFolder).DiscoverFolders(docLib, currentFolder, collection, additionalData, worker);
                    if (collection.Locations.Count > 0)
                    {
                        CollectionList.Add(collection);
                    }
                }
            }
            else if (IsDescriptionLevel)
            {
                if (IsTargetLevel)
                {
                    foreach (DriveItem currentFolder in folderList)
                    {
                        Location newLocation = new Location(additionalData.SiteUrl, docLib.WebUrl, currentFolder.WebUrl, SetupUtilities.ConstructIdFromFilingLocationPath(currentFolder.WebUrl), currentFolder.Name, currentFolder.WebUrl, docLib.Id);
                        collection.Locations.Add(newLocation);
                        Statistics.SharePoint_LocationsDiscovered++;
                        worker.ReportProgress(1, GetSharePointUserState(new PreviewLocation(collection.Name, newLocation.Description)));
                    }
                }
                else
                {
                    foreach (DriveItem currentFolder in folderList)
                    {
                        TargetLocationData targetLocationData = new TargetLocationData(additionalData.SiteUrl, docLib, currentFolder);
                        // The chain below starts at the root folder found here, and the
                        // description parts collected on the way are added to this
                        // TargetLocationData.
                        targetLocationData = await (NextLevel as SetupLevelFolder).DiscoverTargetFolder(docLib, currentFolder, targetLocationData);
                        if (targetLocationData != null)
                        {
                            Location newLocation = new Location(targetLocationData, Protocol.SharePoint);
                            collection.Locations.Add(newLocation);
                            Statistics.SharePoint_LocationsDiscovered++;
                            worker.ReportProgress(1, GetSharePointUserState(new PreviewLocation(collection.Name, newLocation.Description)));
                        }
                    }
                }
            }
            else
            {
                foreach (DriveItem currentFolder in folderList)
                {
                    await (NextLevel as SetupLevelFolder).DiscoverFolders(docLib, currentFolder, collection, additionalData, worker);
                }
            }
        }
    }
}
