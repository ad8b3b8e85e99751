/*
 * Walks a SharePoint document library's folder tree through Microsoft Graph, one configured level
 * at a time, to build collections and locations. RequestFolders fetches one page of a folder's
 * children and turns Graph errors into counters and an "incomplete" flag.
 * GetFolderListForCurrentLevel reads every page and keeps the subfolders that this level's name
 * rule includes or excludes. The two DiscoverFolders overloads then recurse through NextLevel: the
 * doc-library overload starts at the library root, and the folder overload continues below a
 * folder. DiscoverTargetFolder follows a single named path down to the target level, and shared
 * Stats counters are updated throughout.
 */
using Common.Registry;
using ValvaRo.Authentication;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using UserSettings = Common.Registry.UserSettings;
using ServiceException = Microsoft.Graph.Models.ODataErrors.ODataError;
using Pellenex.Diagnostics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Kiota.Abstractions;

namespace ValvaRo.AutoDiscoveryLocations.Implementations.SharePointAutoDiscovery
{
    /// <summary>
    /// One level in a chain of setup levels linked through PreviousLevel and NextLevel; every
    /// method that recurses casts NextLevel to SetupLevelFolder, so the level after a folder level
    /// that recurses must also be a folder level.
    /// </summary>
    internal class SetupLevelFolder : SetupLevel
    {
        #region Constructors

        public SetupLevelFolder(GraphServiceClient graphServiceClient)
            : base(graphServiceClient) { }

        #endregion

        #region Folder Request

        /// <summary>
        /// Fetches the first page of children of folder, or of the library root when folder is
        /// null. The result wraps the Graph page, or, after a Graph error, only a flag that says
        /// whether the failure leaves the results incomplete. A null search asks Graph for all
        /// children.
        /// </summary>
        public async Task<FoldersCollection> RequestFolders(Drive docLib, DriveItem folder, string search)
        {
            // Stays false unless the error handler below decides the failure means the discovery
            // cannot be trusted as complete.
            bool hasIncompleteResults = false;
            // A page size of 999 keeps the number of page requests low. The caller's search is
            // added to it.
            Action<RequestConfiguration<Microsoft.Graph.Drives.Item.Items.Item.Children.ChildrenRequestBuilder.ChildrenRequestBuilderGetQueryParameters>> queryOptionsToUse = r =>
            {
                r.QueryParameters.Top = 999;
                r.QueryParameters.Search = search;
                // webUrl is requested only when a later step reads it: the URL filter, or the
                // target level that records the folder's URL. At other levels WebUrl on the
                // returned items is not filled in.
                r.QueryParameters.Select = (IsTargetLevel || HasPartialURLMatch) ? new[] { "id", "name", "folder", "webUrl" } : new[] { "id", "name", "folder" };
            };

            try
            {
                // Counted before the call, so failed requests are counted too; QueriesFailed below
                // counts the failures separately.
                Stats.FolderQueries++;
                // With no parent folder the request goes to the "root" item, which is the top of
                // the document library.
                if (folder != null)
                    return new FoldersCollection(
                        await GraphServiceClient.Drives[docLib.Id].Items[folder.Id].Children
                        .GetAsync(queryOptionsToUse));
                else
                    return new FoldersCollection(await GraphServiceClient.Drives[docLib.Id].Items["root"].Children
                        .GetAsync(queryOptionsToUse));
            }
            catch (ServiceException ex)
            {
                Stats.QueriesFailed++;
                Stats.FolderLevelIssues++;
                // The logging call gets its own try so that a failure while reporting cannot skip
                // the counters and the classification below.
                try { LogExtensiveServiceError("Folder", ex); }
                catch (Exception ex2)
                { AutoDiscoveryLocationsLogger.Instance.Log("Error Report Failed for Folder", ex2.Message, ReportLevelType.Comment); }

                switch (ex.Error.Code)
                {
                    // A missing item leaves hasIncompleteResults false, so the folder is treated
                    // as having no children rather than as a failed scan.
                    case "itemNotFound":
                        Stats.ItemsNotFound++;
                        break;
                    // Permission and lock errors are also treated as "nothing here": they are
                    // counted, but discovery carries on without marking results incomplete.
                    case "accessDenied":
                    case "resourceLocked":
                    case "notAllowed":
                        Stats.ItemsNotAllowed++;
                        break;
                    // Authentication failures, timeouts and any unknown code mark the results
                    // incomplete, so callers stop and flag the collection instead of treating the
                    // folder as empty.
                    case "unauthenticated":
                        Stats.UnauthenticatedIssues++;
                        hasIncompleteResults = true;
                        break;
                    case "InvalidAuthenticationToken":
                        Stats.InvalidAuthenticationTokenIssues++;
                        hasIncompleteResults = true;
                        break;
                    case "timeout":
                        Stats.TimeoutIssues++;
                        hasIncompleteResults = true;
                        break;
                    default:
                        Stats.UnencounteredIssues++;
                        hasIncompleteResults = true;
                        break;
                }
            }
            // Reached only after an error. Callers must check HasIncompleteResults, and Folders as
            // well, before they use the page.
            return new FoldersCollection(hasIncompleteResults);
        }

        #endregion

        #region Folder Discovery

        /// <summary>
        /// Returns every subfolder of the given parent that passes this level's name rule, gathered
        /// from all result pages into folders.List. When the Ignore flag is set the rule excludes
        /// matches; otherwise it includes them. Items whose Folder facet is null (files) are always
        /// dropped. The result is returned as it stands when RequestFolders reports incomplete
        /// results or no page.
        /// </summary>
        public async Task<FoldersCollection> GetFolderListForCurrentLevel(Drive docLib, DriveItem folder)
        {
            FoldersCollection folders;
            DriveItemCollectionResponse folderCollectionPage;
            // Exclusion mode. Each branch sends no search, because the folders to keep are the
            // ones that do not match, and a server-side search for Name would return only the
            // matches.
            if (Ignore)
            {
                if (IgnorePrefix)
                {
                    folders = await RequestFolders(docLib, folder, null);
                    if (folders.HasIncompleteResults || folders.Folders == null)
                        return folders;

                    // Prefix exclusion. With Name "Archive" and case-sensitive matching, children
                    // "Archive 2020" and "Clients" leave only "Clients". The case-insensitive path
                    // lowercases each folder name with ToLowerInvariant and compares it with
                    // LIName instead of Name.
                    folders.List = HasCaseInsensitiveName
                        ? folders.Folders.Value.Where(f => f.Folder != null && !f.Name.ToLowerInvariant().StartsWith(LIName)).ToList()
                        : folders.Folders.Value.Where(f => f.Folder != null && !f.Name.StartsWith(Name)).ToList();
                    // Follows OdataNextLink until Graph returns no further page. WithUrl replaces
                    // the whole request URL, so the "root" path in the builder has no effect on
                    // which page is fetched. These page requests are not inside RequestFolders'
                    // try/catch, so an ODataError thrown here propagates to the caller.
                    while (folders.Folders.OdataNextLink != null)
                    {
                        // Folders is overwritten with each new page, so after the loop it holds
                        // only the last page, while List holds the filtered items from all pages.
                        folders.Folders = folderCollectionPage = await GraphServiceClient.Drives[docLib.Id].Items["root"].Children.WithUrl(folders.Folders.OdataNextLink).GetAsync();
                        Stats.FolderQueries++;
                        folders.List.AddRange(HasCaseInsensitiveName
                            ? folders.Folders.Value.Where(f => f.Folder != null && !f.Name.ToLowerInvariant().StartsWith(LIName)).ToList()
                            : folders.Folders.Value.Where(f => f.Folder != null && !f.Name.StartsWith(Name)).ToList());
                    }
                }
                else if (IgnoreSuffix)
                {
                    folders = await RequestFolders(docLib, folder, null);
                    if (folders.HasIncompleteResults || folders.Folders == null)
                        return folders;

                    // Suffix exclusion. With Name "Old", children "Projects Old" and "Projects"
                    // leave only "Projects".
                    folders.List = HasCaseInsensitiveName
                        ? folders.Folders.Value.Where(f => f.Folder != null && !f.Name.ToLowerInvariant().EndsWith(LIName)).ToList()
                        : folders.Folders.Value.Where(f => f.Folder != null && !f.Name.EndsWith(Name)).ToList();
                    while (folders.Folders.OdataNextLink != null)
                    {
                        folders.Folders = folderCollectionPage = await GraphServiceClient.Drives[docLib.Id].Items["root"].Children.WithUrl(folders.Folders.OdataNextLink).GetAsync();
                        Stats.FolderQueries++;
                        folders.List.AddRange(HasCaseInsensitiveName
                            ? folders.Folders.Value.Where(f => f.Folder != null && !f.Name.ToLowerInvariant().EndsWith(LIName)).ToList()
                            : folders.Folders.Value.Where(f => f.Folder != null && !f.Name.EndsWith(Name)).ToList());
                    }
                }
                else if (HasPartialURLMatch)
                {
                    folders = await RequestFolders(docLib, folder, null);
                    if (folders.HasIncompleteResults || folders.Folders == null)
                        return folders;

                    // URL exclusion compares against WebUrl, which RequestFolders selects because
                    // HasPartialURLMatch is set. A folder is dropped when its full URL contains
                    // Name anywhere, including in its parent path.
                    folders.List = HasCaseInsensitiveName
                        ? folders.Folders.Value.Where(f => f.Folder != null && !f.WebUrl.ToLowerInvariant().Contains(LIName)).ToList()
                        : folders.Folders.Value.Where(f => f.Folder != null && !f.WebUrl.Contains(Name)).ToList();
                    while (folders.Folders.OdataNextLink != null)
                    {
                        folders.Folders = folderCollectionPage = await GraphServiceClient.Drives[docLib.Id].Items["root"].Children.WithUrl(folders.Folders.OdataNextLink).GetAsync();
                        Stats.FolderQueries++;
                        folders.List.AddRange(HasCaseInsensitiveName
                            ? folders.Folders.Value.Where(f => f.Folder != null && !f.WebUrl.ToLowerInvariant().Contains(LIName)).ToList()
                            : folders.Folders.Value.Where(f => f.Folder != null && !f.WebUrl.Contains(Name)).ToList());
                    }
                }
                else if (HasPartialNameMatch)
                {
                    folders = await RequestFolders(docLib, folder, null);
                    if (folders.HasIncompleteResults || folders.Folders == null)
                        return folders;

                    // Partial-name exclusion drops any folder whose name contains Name anywhere.
                    // For example, Name "tmp" removes both "tmp" and "Old tmp files".
                    folders.List = HasCaseInsensitiveName
                        ? folders.Folders.Value.Where(f => f.Folder != null && !f.Name.ToLowerInvariant().Contains(LIName)).ToList()
                        : folders.Folders.Value.Where(f => f.Folder != null && !f.Name.Contains(Name)).ToList();
                    while (folders.Folders.OdataNextLink != null)
                    {
                        folders.Folders = folderCollectionPage = await GraphServiceClient.Drives[docLib.Id].Items["root"].Children.WithUrl(folders.Folders.OdataNextLink).GetAsync();
                        Stats.FolderQueries++;
                        folders.List.AddRange(HasCaseInsensitiveName
                            ? folders.Folders.Value.Where(f => f.Folder != null && !f.Name.ToLowerInvariant().Contains(LIName)).ToList()
                            : folders.Folders.Value.Where(f => f.Folder != null && !f.Name.Contains(Name)).ToList());
                    }
                }
                else
                {
                    folders = await RequestFolders(docLib, folder, null);
                    if (folders.HasIncompleteResults || folders.Folders == null)
                        return folders;

                    // Default exclusion drops only folders whose whole name equals Name. Name
                    // "Archive" removes "Archive" but keeps "Archive 2020".
                    folders.List = HasCaseInsensitiveName
                        ? folders.Folders.Value.Where(f => f.Folder != null && !f.Name.ToLowerInvariant().Equals(LIName)).ToList()
                        : folders.Folders.Value.Where(f => f.Folder != null && !f.Name.Equals(Name)).ToList();
                    while (folders.Folders.OdataNextLink != null)
                    {
                        folders.Folders = folderCollectionPage = await GraphServiceClient.Drives[docLib.Id].Items["root"].Children.WithUrl(folders.Folders.OdataNextLink).GetAsync();
                        Stats.FolderQueries++;
                        folders.List.AddRange(HasCaseInsensitiveName
                            ? folders.Folders.Value.Where(f => f.Folder != null && !f.Name.ToLowerInvariant().Equals(LIName)).ToList()
                            : folders.Folders.Value.Where(f => f.Folder != null && !f.Name.Equals(Name)).ToList());
                    }
                }
            }
            else
            {
                // With no name configured, the level includes every subfolder, and no search is
                // sent.
                if (string.IsNullOrWhiteSpace(Name))
                {
                    folders = await RequestFolders(docLib, folder, null);
                    if (folders.HasIncompleteResults || folders.Folders == null)
                        return folders;

                    folders.List = folders.Folders.Value.Where(f => f.Folder != null).ToList();
                    while (folders.Folders.OdataNextLink != null)
                    {
                        folders.Folders = folderCollectionPage = await GraphServiceClient.Drives[docLib.Id].Items["root"].Children.WithUrl(folders.Folders.OdataNextLink).GetAsync();
                        Stats.FolderQueries++;
                        folders.List.AddRange(folders.Folders.Value.Where(f => f.Folder != null).ToList());
                    }
                }
                    
                else if (HasPartialURLMatch)
                {
                    // URL inclusion keeps folders whose WebUrl contains Name. No search is sent
                    // because the match is made on the URL, not on the name.
                    folders = await RequestFolders(docLib, folder, null);
                    if (folders.HasIncompleteResults || folders.Folders == null)
                        return folders;

                    folders.List = HasCaseInsensitiveName
                        ? folders.Folders.Value.Where(f => f.Folder != null && f.WebUrl.ToLowerInvariant().Contains(LIName)).ToList()
                        : folders.Folders.Value.Where(f => f.Folder != null && f.WebUrl.Contains(Name)).ToList();
                    while (folders.Folders.OdataNextLink != null)
                    {
                        folders.Folders = folderCollectionPage = await GraphServiceClient.Drives[docLib.Id].Items["root"].Children.WithUrl(folders.Folders.OdataNextLink).GetAsync();
                        Stats.FolderQueries++;
                        folders.List.AddRange(HasCaseInsensitiveName
                            ? folders.Folders.Value.Where(f => f.Folder != null && f.WebUrl.ToLowerInvariant().Contains(LIName)).ToList()
                            : folders.Folders.Value.Where(f => f.Folder != null && f.WebUrl.Contains(Name)).ToList());
                    }
                }
                else if (HasPartialNameMatch)
                {
                    // Name is sent as the Graph search to narrow the page server-side. The local
                    // Contains filter still decides which items are kept, so only folders whose
                    // names contain Name survive.
                    string queryOptions = Name;
                    folders = await RequestFolders(docLib, folder, queryOptions);
                    if (folders.HasIncompleteResults || folders.Folders == null)
                        return folders;

                    folders.List = HasCaseInsensitiveName
                        ? folders.Folders.Value.Where(f => f.Folder != null && f.Name.ToLowerInvariant().Contains(LIName)).ToList()
                        : folders.Folders.Value.Where(f => f.Folder != null && f.Name.Contains(Name)).ToList();
                    while (folders.Folders.OdataNextLink != null)
                    {
                        folders.Folders = folderCollectionPage = await GraphServiceClient.Drives[docLib.Id].Items["root"].Children.WithUrl(folders.Folders.OdataNextLink).GetAsync();
                        Stats.FolderQueries++;
                        folders.List.AddRange(HasCaseInsensitiveName
                            ? folders.Folders.Value.Where(f => f.Folder != null && f.Name.ToLowerInvariant().Contains(LIName)).ToList()
                            : folders.Folders.Value.Where(f => f.Folder != null && f.Name.Contains(Name)).ToList());
                    }
                }
                else
                {
                    // Exact-name inclusion also narrows with a search, then keeps only folders
                    // whose whole name equals Name; with Name "Contracts", a hit named "Contracts
                    // 2021" is discarded.
                    string queryOptions = Name;
                    folders = await RequestFolders(docLib, folder, queryOptions);
                    if (folders.HasIncompleteResults || folders.Folders == null)
                        return folders;

                    folders.List = HasCaseInsensitiveName
                        ? folders.Folders.Value.Where(f => f.Folder != null && f.Name.ToLowerInvariant().Equals(LIName)).ToList()
                        : folders.Folders.Value.Where(f => f.Folder != null && f.Name.Equals(Name)).ToList();
                    while (folders.Folders.OdataNextLink != null)
                    {
                        folders.Folders = folderCollectionPage = await GraphServiceClient.Drives[docLib.Id].Items["root"].Children.WithUrl(folders.Folders.OdataNextLink).GetAsync();
                        Stats.FolderQueries++;
                        folders.List.AddRange(HasCaseInsensitiveName
                            ? folders.Folders.Value.Where(f => f.Folder != null && f.Name.ToLowerInvariant().Equals(LIName)).ToList()
                            : folders.Folders.Value.Where(f => f.Folder != null && f.Name.Equals(Name)).ToList());
                    }
                }
            }

            // On every path that did not return early, List holds the filtered folders and
            // HasIncompleteResults is false.
            return folders;
        }

        /// <summary>
        /// Follows one named folder per level down to the target level and fills targetLocationData
        /// on the way. It returns the filled data when the path is found, a TargetLocationData
        /// flagged incomplete when a request failed that way, and null when any level's folder is
        /// missing or could not be read.
        /// </summary>
        public async Task<TargetLocationData> DiscoverTargetFolder(Drive docLib, DriveItem folder, TargetLocationData targetLocationData)
        {
            // This method takes its parent from a DocLib or Folder level and always searches by
            // Name, so a level without a name cannot take part.
            if((!(PreviousLevel is SetupLevelDocLib) && !(PreviousLevel is SetupLevelFolder)) ||
                string.IsNullOrWhiteSpace(Name))
            {
                throw new Exception("PreviousLevel calling this function expected to be DocLib or Folder. This level must have a Name.");
            }

            string queryOptions = Name;

            // Only the first page returned for the search is examined; OdataNextLink is not
            // followed here.
            FoldersCollection folders = await RequestFolders(docLib, folder, queryOptions);
            if (folders.HasIncompleteResults)
                return new TargetLocationData(true);

            // No page with no incomplete flag comes from errors such as itemNotFound or
            // accessDenied, which are treated as "no such path".
            if (folders.Folders == null)
                return null;

            // Exact-name match among folders only. SingleOrDefault returns null for no match and
            // throws InvalidOperationException if more than one item passes the filter.
            DriveItem folderToUse = HasCaseInsensitiveName
                ? folders.Folders.Value.Where(f => f.Folder != null && f.Name.ToLowerInvariant().Equals(LIName)).SingleOrDefault()
                : folders.Folders.Value.Where(f => f.Folder != null && f.Name.Equals(Name)).SingleOrDefault();
            if (folderToUse != null)
            {
                // Description levels add the matched folder's name to the location's description,
                // before or after the existing parts as IsDescriptionPartPrefix says.
                if (IsDescriptionPartLevel)
                    targetLocationData.AddDescriptionPart(folderToUse.Name, IsDescriptionPartPrefix);

                if (IsTargetLevel)
                {
                    targetLocationData.AddSharePointData(null, null, folderToUse.WebUrl);
                    // With the V2 setting the ID is built from the folder's URL by SetupUtilities;
                    // otherwise the Graph item ID is used.
                    if(UserSettings.UseSharePointAutoDiscoveryV2Ids)
                        targetLocationData.AddPathAndID(folderToUse.WebUrl, SetupUtilities.ConstructIdFromFilingLocationPath(folderToUse.WebUrl));
                    else
                        targetLocationData.AddPathAndID(folderToUse.WebUrl, folderToUse.Id);
                    return targetLocationData;
                }

                // Not yet at the target level, so the search continues one level deeper from the
                // matched folder with the same targetLocationData.
                return await (NextLevel as SetupLevelFolder).DiscoverTargetFolder(docLib, folderToUse, targetLocationData);
            }
            // No folder at this level matched Name exactly, so there is no location along this
            // path.
            return null;
        }

        #endregion

        #region Discover Folders

        /// <summary>
        /// Scans the subfolders of folder for this level and recurses into the next level. It
        /// returns true as soon as any part of the tree reports incomplete results, which also
        /// stops the scan of the remaining sibling folders. Depending on this level's flags, it
        /// starts new collections, adds locations to the given collection, or only passes through.
        /// </summary>
        public async Task<bool> DiscoverFolders(Microsoft.Graph.Models.Drive docLib, DriveItem folder, Collection collection, SharePointData additionalData)
        {
            // This overload continues below a folder. A level directly after the document library
            // uses the overload without a folder parameter.
            if (!(PreviousLevel is SetupLevelFolder))
            {
                throw new Exception("PreviousLevel calling this function has to be Folder.");
            }

            FoldersCollection folders = await GetFolderListForCurrentLevel(docLib, folder);
            // true tells every caller up the chain to stop and treat the discovery as incomplete.
            if (folders.HasIncompleteResults)
                return true;

            // Collection level: each subfolder becomes its own Collection, named after the folder,
            // and the deeper levels fill it.
            if (IsCollectionLevel)
            {
                // CollectionList is created on first use and kept on this level, so collections
                // from every parent folder scanned at this level are added to the same list.
                if(CollectionList == null)
                    CollectionList = new List<Collection>();

                foreach (DriveItem currFolder in folders.List)
                {
                    // Replaces the collection passed in by the caller, so deeper levels add their
                    // locations to this folder's own collection.
                    collection = new Collection(currFolder.Name, Protocol.SharePoint, HasSearchOnlyCollections, HasUnloadedCollections);
                    // On failure the collection is flagged, but the return happens before it is
                    // added to CollectionList.
                    if (await (NextLevel as SetupLevelFolder).DiscoverFolders(docLib, currFolder, collection, additionalData))
                    {
                        collection.HasIncompleteResults = true;
                        return true;
                    }
                    // Collections that found no locations and had no problems are left out.
                    if (collection.Locations.Count > 0 || collection.HasIncompleteResults)
                        CollectionList.Add(collection);
                }

                return false;
            }
            else if (IsDescriptionLevel)
            {
                // Description and target level together: each matching subfolder is itself a
                // location.
                if (IsTargetLevel)
                {
                    foreach (DriveItem currFolder in folders.List)
                    {
                        // Location takes the site URL, the library URL, the folder URL, an ID, the
                        // folder name and the folder URL again. The ID is built from the folder
                        // URL with the V2 setting, otherwise it is the Graph item ID.
                        if(UserSettings.UseSharePointAutoDiscoveryV2Ids)
                            collection.Locations.Add(new Location(
                                                        additionalData.SiteUrl,
                                                        docLib.WebUrl,
                                                        currFolder.WebUrl,
                                                        SetupUtilities.ConstructIdFromFilingLocationPath(currFolder.WebUrl),
                                                        currFolder.Name,
                                                        currFolder.WebUrl));
                        
                        else
                            collection.Locations.Add(new Location(
                                                        additionalData.SiteUrl,
                                                        docLib.WebUrl,
                                                        currFolder.WebUrl,
                                                        currFolder.Id,
                                                        currFolder.Name,
                                                        currFolder.WebUrl));
                        Stats.LocationsDiscovered++;
                    }
                    return false;
                }

                // Description level that is not the target: each subfolder starts a
                // TargetLocationData, and DiscoverTargetFolder follows the named levels below it
                // to reach the target.
                foreach (DriveItem currFolder in folders.List)
                {
                    TargetLocationData targetLocationData = new TargetLocationData(additionalData.SiteUrl, docLib, currFolder);
                    targetLocationData = await (NextLevel as SetupLevelFolder).DiscoverTargetFolder(docLib, currFolder, targetLocationData);
                    // null means the named path does not exist below this folder, so that folder
                    // is skipped without error.
                    if (targetLocationData != null)
                    {
                        // Incomplete means a request failed in a way that leaves the result
                        // uncertain. The collection is flagged, and the scan stops before any
                        // further sibling is examined.
                        if (targetLocationData.HasIncompleteResults)
                        {
                            collection.HasIncompleteResults = true;
                            return true;
                        }
                        collection.Locations.Add(
                                new Location(targetLocationData, Protocol.SharePoint));
                        Stats.LocationsDiscovered++;
                    }
                }
                return false;
            }

            // Pass-through level: neither a collection nor a description level, so it only
            // recurses into each matching subfolder with the caller's collection.
            foreach (DriveItem currFolder in folders.List)
            {
                if (await (NextLevel as SetupLevelFolder).DiscoverFolders(docLib, currFolder, collection, additionalData))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Entry point for the first folder level under a document library. It lists the library
        /// root's subfolders (folder passed as null) and then follows the same three cases as the
        /// folder overload: collection, description/target, or pass-through.
        /// </summary>
        public async Task<bool> DiscoverFolders(Drive docLib, Collection collection, SharePointData additionalData)
        {
            // Only a level directly after the document library may start at the root; deeper
            // levels use the overload with a folder parameter.
            if (!(PreviousLevel is SetupLevelDocLib))
            {
                throw new Exception("PreviousLevel calling this function has to be DocLib.");
            }

            // Passing null makes RequestFolders query the library's root item.
            FoldersCollection folders = await GetFolderListForCurrentLevel(docLib, null);
            if (folders.HasIncompleteResults)
                return true;

            if (IsCollectionLevel)
            {
                if (CollectionList == null)
                    CollectionList = new List<Collection>();

                foreach (DriveItem folder in folders.List)
                {
                    // Each root subfolder starts its own collection, which replaces the collection
                    // argument for the deeper levels.
                    collection = new Collection(folder.Name, Protocol.SharePoint, HasSearchOnlyCollections, HasUnloadedCollections);
                    if (await (NextLevel as SetupLevelFolder).DiscoverFolders(docLib, folder, collection, additionalData))
                    {
                        collection.HasIncompleteResults = true;
                        return true;
                    }
                    // As in the folder overload, a collection is kept only when it holds locations
                    // or was flagged incomplete.
                    if (collection.Locations.Count > 0 || collection.HasIncompleteResults)
                        CollectionList.Add(collection);
                }

                return false;
            }
            else if (IsDescriptionLevel)
            {
                if (IsTargetLevel)
                {
                    foreach (DriveItem folder in folders.List)
                    {
                        // Target level right under the library root: each matching root subfolder
                        // becomes a location, with the ID chosen the same way as in the folder
                        // overload.
                        if(UserSettings.UseSharePointAutoDiscoveryV2Ids)
                            collection.Locations.Add(new Location(
                                                        additionalData.SiteUrl,
                                                        docLib.WebUrl,
                                                        folder.WebUrl,
                                                        SetupUtilities.ConstructIdFromFilingLocationPath(folder.WebUrl),
                                                        folder.Name,
                                                        folder.WebUrl));
                        
                        else
                            collection.Locations.Add(new Location(
                                                        additionalData.SiteUrl,
                                                        docLib.WebUrl,
                                                        folder.WebUrl,
                                                        folder.Id,
                                                        folder.Name,
                                                        folder.WebUrl));
                        Stats.LocationsDiscovered++;
                    }
                    return false;
                }

                foreach (DriveItem currFolder in folders.List)
                {
                    // TargetLocationData starts from the site URL, the library and this root
                    // subfolder, and DiscoverTargetFolder fills in the deeper levels.
                    TargetLocationData targetLocationData = new TargetLocationData(additionalData.SiteUrl, docLib, currFolder);
                    targetLocationData = await (NextLevel as SetupLevelFolder).DiscoverTargetFolder(docLib, currFolder, targetLocationData);
                    if (targetLocationData != null)
                    {
                        if (targetLocationData.HasIncompleteResults)
                        {
                            collection.HasIncompleteResults = true;
                            return true;
                        }
                        collection.Locations.Add(
                                new Location(targetLocationData, Protocol.SharePoint));
                        Stats.LocationsDiscovered++;
                    }
                }
                return false;
            }

            // Pass-through at the root: each matching subfolder is scanned by the next level into
            // the caller's collection, and the scan stops at the first incomplete result.
            foreach (DriveItem folder in folders.List)
            {
                if (await (NextLevel as SetupLevelFolder).DiscoverFolders(docLib, folder, collection, additionalData))
                    return true;
            }

            return false;
        }

        #endregion
    }
}
