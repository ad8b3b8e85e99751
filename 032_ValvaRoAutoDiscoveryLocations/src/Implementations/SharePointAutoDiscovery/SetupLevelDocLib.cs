/*
 * Lists the document libraries (Graph drives) of a SharePoint site for one level of an
 * auto-discovery setup, and filters them by this level's name rules. RequestDocLibs sends the
 * first page request, counts failures in Stats by Graph error code, and decides whether the
 * failure makes the results incomplete. GetDocLibListForCurrentLevel picks a match mode from the
 * level's flags, follows next-page links and gathers the filtered libraries into List.
 * DiscoverTargetDocLibOrFolder resolves one named library for a target and hands off to the next
 * folder level when the target is a folder. DiscoverDocLibs walks every listed library and builds
 * collections, adds locations or delegates to folder discovery; both discovery methods require the
 * previous level to be a site level.
 */
using Microsoft.Graph;
using Microsoft.Graph.Models;
using ServiceException = Microsoft.Graph.Models.ODataErrors.ODataError;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ValvaRo.AutoDiscoveryLocations.Implementations.SharePointAutoDiscovery
{
    /// <summary>
    /// An implementation of the Setup Level DocLib
    /// </summary>
    internal class SetupLevelDocLib : SetupLevel
    {
        /// <summary>
        /// Creates an instance of a DocLib Level of SetupLevel
        /// </summary>
        /// <param name="graphServiceClient">Client to use for communicating with the Microsoft Graph API</param>
        public SetupLevelDocLib(GraphServiceClient graphServiceClient) : base(graphServiceClient) { }

        /// <summary>
        /// Requests document library's present in a Site
        /// </summary>
        /// <param name="site">The site in which the DocLibs are</param>
        /// <param name="queryOptions">Optional query parameters</param>
        /// <returns>A collection of Document Libraries</returns>
        public async Task<DocLibsCollection> RequestDocLibs(Microsoft.Graph.Models.Site site, string search)
        {
            // Stays false for not-found and access-type errors, so those cases come back as a
            // collection that is not incomplete; every other Graph error code sets it to true.
            bool hasIncompleteResults = false;
            try
            {
                // Counted before the request is sent, so failed queries are counted here as well
                // as in QueriesFailed.
                Stats.DocLibQueries++;

                // top=999 asks for large pages, which cuts down the number of next-page requests.
                // The caller's search is added to it.
                // Only the id, name and web address are requested, because the filters and the
                // locations use nothing else.
                var c = await GraphServiceClient
                .Sites[site.Id]
                .Drives
                .GetAsync(r =>
                {
                    r.QueryParameters.Top = 999;
                    // Callers still filter the returned names themselves, so a search term only
                    // narrows what is fetched and never decides the final match on its own.
                    r.QueryParameters.Search = search;
                    r.QueryParameters.Select = new[] { "id", "name", "webUrl" };
                });

                // Only the first page is wrapped here. GetDocLibListForCurrentLevel fetches
                // further pages through OdataNextLink, while DiscoverTargetDocLibOrFolder reads
                // only this first page.
                return new DocLibsCollection(c);
            }
            catch (ServiceException ex)
            {
                Stats.QueriesFailed++;
                Stats.DocLibLevelIssues++;
                // Logging is wrapped in its own try so that a failure in the error report cannot
                // replace the Graph error. In that case only the logging exception's message is
                // recorded, at low level.
                try
                {
                    LogExtensiveServiceError($"DocLib", ex);
                }
                catch (Exception e)
                {
                    AutoDiscoveryLocationsLogger.Instance.Log("Error Report Failed for DocLib", e.Message, Pellenex.Diagnostics.ReportLevelType.Low);
                }
                // Codes are compared as exact, case-sensitive strings, so
                // "InvalidAuthenticationToken" must keep its casing. Any code not listed falls to
                // the default case.
                switch (ex.Error.Code)
                {
                    // A missing item is counted but does not mark the results incomplete, so the
                    // caller sees this site as having nothing to discover rather than as a failed
                    // scan.
                    case "itemNotFound":
                        {
                            Stats.ItemsNotFound++;
                            break;
                        }

                    // Access, lock and not-allowed errors are all counted together and, like
                    // not-found, leave hasIncompleteResults false.
                    case "accessDenied":
                    case "resourceLocked":
                    case "notAllowed":
                        {
                            Stats.ItemsNotAllowed++;
                            break;
                        }

                    // Authentication failures mark the results incomplete, which makes every
                    // caller in this class return early.
                    case "unauthenticated":
                        {
                            Stats.UnauthenticatedIssues++;
                            hasIncompleteResults = true;
                            break;
                        }

                    case "InvalidAuthenticationToken":
                        {
                            Stats.InvalidAuthenticationTokenIssues++;
                            hasIncompleteResults = true;
                            break;
                        }

                    case "timeout":
                        {
                            Stats.TimeoutIssues++;
                            hasIncompleteResults = true;
                            break;
                        }

                    // Any error code not named above is treated as incomplete.
                    default:
                        {
                            Stats.UnencounteredIssues++;
                            hasIncompleteResults = true;
                            break;
                        }
                }
            }

            // Reached only after a caught ServiceException; exceptions of other types propagate to
            // the caller.
            return new DocLibsCollection(hasIncompleteResults);
        }

        /// <summary>
        /// Will get the list of DocLibs for the current level.
        /// </summary>
        /// <param name="site">The site in which the DocLibs are.</param>
        /// <returns>A collection of Document Libraries</returns>
        public async Task<DocLibsCollection> GetDocLibListForCurrentLevel(Microsoft.Graph.Models.Site site)
        {
            DocLibsCollection docLibs;
            // With Ignore set, each rule is inverted: libraries that match are dropped and all
            // others are kept. The order of the branches sets priority: prefix, then suffix, then
            // URL substring, then name substring, then exact name.
            if (Ignore)
            {
                // Example: with Name "Archive" and a case-sensitive prefix rule, "Archive 2020" is
                // dropped and "Documents" is kept.
                if (IgnorePrefix)
                {
                    // No search term is sent, because an exclusion filter needs the full list of
                    // libraries.
                    docLibs = await RequestDocLibs(site, null);

                    // Stops on incomplete results or when no first page came back; callers check
                    // HasIncompleteResults before they read List.
                    if (docLibs.HasIncompleteResults || docLibs.DocLibs == null)
                    {
                        return docLibs;
                    }

                    // In case-insensitive mode each name is lowercased with the invariant culture
                    // and compared with LIName; otherwise the raw name is compared with Name.
                    docLibs.List = HasCaseInsensitiveName ?
                    docLibs.DocLibs.Value.Where(dl => !dl.Name.ToLowerInvariant().StartsWith(LIName)).ToList() :
                    docLibs.DocLibs.Value.Where(dl => !dl.Name.StartsWith(Name)).ToList();

                    // Each pass replaces DocLibs with the next page and appends that page's
                    // filtered items. After the loop, DocLibs holds only the last page, while List
                    // holds the matches from every page.
                    while (docLibs.DocLibs.OdataNextLink != null)
                    {
                        docLibs.DocLibs = await GraphServiceClient.Drives.WithUrl(docLibs.DocLibs.OdataNextLink).GetAsync();
                        // Each extra page counts as a query. A Graph error on a later page
                        // propagates to the caller instead of going through RequestDocLibs' error
                        // counting.
                        Stats.DocLibQueries++;

                        docLibs.List.AddRange(HasCaseInsensitiveName ?
                            docLibs.DocLibs.Value.Where(dl => !dl.Name.ToLowerInvariant().StartsWith(LIName)).ToList() :
                            docLibs.DocLibs.Value.Where(dl => !dl.Name.StartsWith(Name)).ToList());
                    }
                }
                else if (IgnoreSuffix)
                {
                    docLibs = await RequestDocLibs(site, null);

                    if (docLibs.HasIncompleteResults || docLibs.DocLibs == null)
                    {
                        return docLibs;
                    }

                    // Example: with Name "Old" and a case-sensitive suffix rule, "Projects Old" is
                    // dropped and "Old Projects" is kept.
                    docLibs.List = HasCaseInsensitiveName ?
                        docLibs.DocLibs.Value.Where(dl => !dl.Name.ToLowerInvariant().EndsWith(LIName)).ToList() :
                        docLibs.DocLibs.Value.Where(dl => !dl.Name.EndsWith(Name)).ToList();

                    while (docLibs.DocLibs.OdataNextLink != null)
                    {
                        docLibs.DocLibs = await GraphServiceClient.Drives.WithUrl(docLibs.DocLibs.OdataNextLink).GetAsync();
                        Stats.DocLibQueries++;

                        docLibs.List.AddRange(HasCaseInsensitiveName ?
                            docLibs.DocLibs.Value.Where(dl => !dl.Name.ToLowerInvariant().EndsWith(LIName)).ToList() :
                            docLibs.DocLibs.Value.Where(dl => !dl.Name.EndsWith(Name)).ToList());
                    }
                }
                else if (HasPartialURLMatch)
                {
                    docLibs = await RequestDocLibs(site, null);

                    if (docLibs.HasIncompleteResults || docLibs.DocLibs == null)
                    {
                        return docLibs;
                    }

                    // This branch tests the library's WebUrl rather than its display name, so Name
                    // can match any part of the library's address.
                    docLibs.List = HasCaseInsensitiveName ?
                        docLibs.DocLibs.Value.Where(dl => !dl.WebUrl.ToLowerInvariant().Contains(LIName)).ToList() :
                        docLibs.DocLibs.Value.Where(dl => !dl.WebUrl.Contains(Name)).ToList();

                    while (docLibs.DocLibs.OdataNextLink != null)
                    {
                        docLibs.DocLibs = await GraphServiceClient.Drives.WithUrl(docLibs.DocLibs.OdataNextLink).GetAsync();
                        Stats.DocLibQueries++;

                        docLibs.List.AddRange(HasCaseInsensitiveName ?
                            docLibs.DocLibs.Value.Where(dl => !dl.WebUrl.ToLowerInvariant().Contains(LIName)).ToList() :
                            docLibs.DocLibs.Value.Where(dl => !dl.WebUrl.Contains(Name)).ToList());
                    }
                }
                else if (HasPartialNameMatch)
                {
                    docLibs = await RequestDocLibs(site, null);

                    if (docLibs.HasIncompleteResults || docLibs.DocLibs == null)
                    {
                        return docLibs;
                    }

                    // A library is dropped if Name appears anywhere in its display name.
                    docLibs.List = HasCaseInsensitiveName ?
                        docLibs.DocLibs.Value.Where(dl => !dl.Name.ToLowerInvariant().Contains(LIName)).ToList() :
                        docLibs.DocLibs.Value.Where(dl => !dl.Name.Contains(Name)).ToList();

                    while (docLibs.DocLibs.OdataNextLink != null)
                    {
                        docLibs.DocLibs = await GraphServiceClient.Drives.WithUrl(docLibs.DocLibs.OdataNextLink).GetAsync();
                        Stats.DocLibQueries++;

                        docLibs.List.AddRange(HasCaseInsensitiveName ?
                            docLibs.DocLibs.Value.Where(dl => !dl.Name.ToLowerInvariant().Contains(LIName)).ToList() :
                            docLibs.DocLibs.Value.Where(dl => !dl.Name.Contains(Name)).ToList());
                    }
                }
                else
                {
                    docLibs = await RequestDocLibs(site, null);

                    if (docLibs.HasIncompleteResults || docLibs.DocLibs == null)
                    {
                        return docLibs;
                    }

                    // Only a library whose whole name equals Name, case-insensitively if
                    // configured, is dropped.
                    docLibs.List = HasCaseInsensitiveName ?
                        docLibs.DocLibs.Value.Where(dl => !dl.Name.ToLowerInvariant().Equals(LIName)).ToList() :
                        docLibs.DocLibs.Value.Where(dl => !dl.Name.Equals(Name)).ToList();

                    while (docLibs.DocLibs.OdataNextLink != null)
                    {
                        docLibs.DocLibs = await GraphServiceClient.Drives.WithUrl(docLibs.DocLibs.OdataNextLink).GetAsync();
                        Stats.DocLibQueries++;

                        docLibs.List.AddRange(HasCaseInsensitiveName ?
                            docLibs.DocLibs.Value.Where(dl => !dl.Name.ToLowerInvariant().Equals(LIName)).ToList() :
                            docLibs.DocLibs.Value.Where(dl => !dl.Name.Equals(Name)).ToList());
                    }
                }
            }
            else if (string.IsNullOrWhiteSpace(Name))
            {
                // With no Name and no Ignore flag, every library on every page is kept without
                // filtering.
                docLibs = await RequestDocLibs(site, null);

                if (docLibs.HasIncompleteResults || docLibs.DocLibs == null)
                {
                    return docLibs;
                }

                docLibs.List = docLibs.DocLibs.Value.ToList();

                while (docLibs.DocLibs.OdataNextLink != null)
                {
                    docLibs.DocLibs = await GraphServiceClient.Drives.WithUrl(docLibs.DocLibs.OdataNextLink).GetAsync();
                    Stats.DocLibQueries++;

                    docLibs.List.AddRange(docLibs.DocLibs.Value.ToList());
                }
            }
            else if (HasPartialURLMatch)
            {
                // No search term is sent, because the match is made on WebUrl on the client side.
                docLibs = await RequestDocLibs(site, null);

                if (docLibs.HasIncompleteResults || docLibs.DocLibs == null)
                {
                    return docLibs;
                }

                docLibs.List = HasCaseInsensitiveName ?
                    docLibs.DocLibs.Value.Where(dl => dl.WebUrl.ToLowerInvariant().Contains(LIName)).ToList() :
                    docLibs.DocLibs.Value.Where(dl => dl.WebUrl.Contains(Name)).ToList();

                while (docLibs.DocLibs.OdataNextLink != null)
                {
                    docLibs.DocLibs = await GraphServiceClient.Drives.WithUrl(docLibs.DocLibs.OdataNextLink).GetAsync();
                    Stats.DocLibQueries++;

                    docLibs.List.AddRange(HasCaseInsensitiveName ?
                        docLibs.DocLibs.Value.Where(dl => dl.WebUrl.ToLowerInvariant().Contains(LIName)).ToList() :
                        docLibs.DocLibs.Value.Where(dl => dl.WebUrl.Contains(Name)).ToList());
                }
            }
            else if (HasPartialNameMatch)
            {
                // Name is sent as the search term to cut down the pages fetched. The substring
                // test below still decides which libraries are kept.
                string options = Name;

                docLibs = await RequestDocLibs(site, options);

                if (docLibs.HasIncompleteResults || docLibs.DocLibs == null)
                {
                    return docLibs;
                }

                docLibs.List = HasCaseInsensitiveName ?
                    docLibs.DocLibs.Value.Where(dl => dl.Name.ToLowerInvariant().Contains(LIName)).ToList() :
                    docLibs.DocLibs.Value.Where(dl => dl.Name.Contains(Name)).ToList();

                while (docLibs.DocLibs.OdataNextLink != null)
                {
                    docLibs.DocLibs = await GraphServiceClient.Drives.WithUrl(docLibs.DocLibs.OdataNextLink).GetAsync();
                    Stats.DocLibQueries++;

                    docLibs.List.AddRange(HasCaseInsensitiveName ?
                        docLibs.DocLibs.Value.Where(dl => dl.Name.ToLowerInvariant().Contains(LIName)).ToList() :
                        docLibs.DocLibs.Value.Where(dl => dl.Name.Contains(Name)).ToList());
                }
            }
            else
            {
                string options = Name;

                docLibs = await RequestDocLibs(site, options);

                if (docLibs.HasIncompleteResults || docLibs.DocLibs == null)
                {
                    return docLibs;
                }

                // Exact-name include: only libraries whose whole name equals Name (or LIName in
                // case-insensitive mode) are kept.
                docLibs.List = HasCaseInsensitiveName ?
                docLibs.DocLibs.Value.Where(d => d.Name.ToLowerInvariant().Equals(LIName)).ToList() :
                docLibs.DocLibs.Value.Where(d => d.Name.Equals(Name)).ToList();

                while (docLibs.DocLibs.OdataNextLink != null)
                {
                    docLibs.DocLibs = await GraphServiceClient.Drives.WithUrl(docLibs.DocLibs.OdataNextLink).GetAsync();
                    Stats.DocLibQueries++;

                    docLibs.List.AddRange(HasCaseInsensitiveName ?
                        docLibs.DocLibs.Value.Where(dl => dl.Name.ToLowerInvariant().Equals(LIName)).ToList() :
                        docLibs.DocLibs.Value.Where(dl => dl.Name.Equals(Name)).ToList());
                }
            }

            // For the caller, List is the result; DocLibs only holds the last page that was
            // fetched.
            return docLibs;
        }

        /// <summary>
        /// Discovers the target DocLib or Folder
        /// </summary>
        /// <param name="site">The site being discovered</param>
        /// <param name="targetLocationData">The target site's details</param>
        /// <returns>The target's complete details</returns>
        public async Task<TargetLocationData> DiscoverTargetDocLibOrFolder(Microsoft.Graph.Models.Site site, TargetLocationData targetLocationData)
        {
            // Both discovery paths below search by Name, so an unnamed level cannot resolve a
            // target.
            if (!(PreviousLevel is SetupLevelSite) || string.IsNullOrWhiteSpace(Name))
            {
                throw new Exception("PreviousLevel calling this function has to be Site. This level must be Named.");
            }

            // When the target is a library, discovery ends at this level.
            if (TargetLevelStructureType is SetupLevelDocLib)
            {

                string options = Name;

                var docLibs = await RequestDocLibs(site, options);

                if (docLibs.HasIncompleteResults)
                {
                    return new TargetLocationData(true);
                }

                if (docLibs.DocLibs == null)
                {
                    return null;
                }

                // The match is exact and case-sensitive whatever HasCaseInsensitiveName says, and
                // only the first page is searched. SingleOrDefault throws if that page holds two
                // libraries with the same name.
                var match = docLibs.DocLibs.Value.SingleOrDefault(dl => dl.Name.Equals(Name));

                if (match != null)
                {
                    // The library name becomes part of the target's description, as a prefix or a
                    // suffix depending on IsDescriptionPartPrefix.
                    if (IsDescriptionPartLevel)
                    {
                        targetLocationData.AddDescriptionPart(match.Name, IsDescriptionPartPrefix);
                    }
                    targetLocationData.AddSharePointData(site.WebUrl, match.WebUrl, null);
                    // With the V2 id setting, the id is built from the library's WebUrl by
                    // SetupUtilities; otherwise the Graph drive id is used.
                    if (global::Common.Registry.UserSettings.UseSharePointAutoDiscoveryV2Ids)
                    {
                        targetLocationData.AddPathAndID(match.WebUrl, SetupUtilities.ConstructIdFromFilingLocationPath((match as Drive).WebUrl));
                    }
                    else
                    {
                        targetLocationData.AddPathAndID(match.WebUrl, match.Id);
                    }
                    return targetLocationData;
                }
                // null means no library with this name, which is distinct from
                // TargetLocationData(true), which means the lookup was incomplete.
                return null;
            }

            if (TargetLevelStructureType is SetupLevelFolder)
            {
                string options = Name;

                var docLibs = await RequestDocLibs(site, options);

                if (docLibs.HasIncompleteResults)
                {
                    return new TargetLocationData(true);
                }

                if (docLibs.DocLibs == null)
                {
                    return null;
                }

                var match = docLibs.DocLibs.Value.SingleOrDefault(dl => dl.Name.Equals(Name));

                if (match != null)
                {
                    if (IsDescriptionPartLevel)
                    {
                        targetLocationData.AddDescriptionPart(match.Name, IsDescriptionPartPrefix);
                    }
                    targetLocationData.AddSharePointData(site.WebUrl, match.WebUrl, null);
                    // The next level, expected to be a SetupLevelFolder, finishes the target. Its
                    // result replaces targetLocationData, so a null or incomplete result passes
                    // straight back to the caller.
                    targetLocationData = await (NextLevel as SetupLevelFolder).DiscoverTargetFolder(match, null, targetLocationData);

                    return targetLocationData;
                }

                return null;
            }

            // Reached when the target level is neither a library nor a folder.
            throw new Exception("Invalid setup. Target Level expected to be DocLib or Folder.");
        }

        /// <summary>
        /// Discovers the locations of the DocLibs
        /// This function will assume that the PreviousLevel is SetupLevelSite
        /// </summary>
        /// <param name="site">The site in which the DocLibs will be</param>
        /// <param name="collection">Collection to update (marked as root function)</param>
        /// <returns>True if this function failed, False otherwise</returns>
        public async Task<bool> DiscoverDocLibs(Microsoft.Graph.Models.Site site, Collection collection)
        {
            if (!(PreviousLevel is SetupLevelSite))
            {
                throw new Exception("PreviousLevel calling this function has to be Site.");
            }

            // The list has already been filtered by this level's name rules, across all pages.
            var docLibs = await GetDocLibListForCurrentLevel(site);

            // true signals failure to the caller, as the method's contract states.
            if (docLibs.HasIncompleteResults)
            {
                return true;
            }

            // There are three modes: one collection per library, libraries or targets below them
            // as description-level locations, or plain pass-through into folder discovery using
            // the caller's collection.
            if (IsCollectionLevel)
            {
                // CollectionList is created on first use and kept, so collections found on several
                // sites add up in the same list.
                if (CollectionList == null)
                {
                    CollectionList = new List<Collection>();
                }

                foreach (var doclib in docLibs.List)
                {
                    // The collection parameter is replaced by a new collection named after each
                    // library; the caller's collection is not used in this mode.
                    collection = new Collection(doclib.Name, Protocol.SharePoint, HasSearchOnlyCollections, HasUnloadedCollections);
                    SharePointData sp = new SharePointData
                    {
                        SiteUrl = site.WebUrl
                    };

                    // On failure the current collection is flagged and discovery stops. This
                    // collection is not added, but collections added earlier stay in
                    // CollectionList.
                    if (await (NextLevel as SetupLevelFolder).DiscoverFolders(doclib, collection, sp))
                    {
                        collection.HasIncompleteResults = true;
                        return true;
                    }

                    // Collections with no locations are dropped unless they are flagged
                    // incomplete.
                    if (collection.Locations.Count > 0 || collection.HasIncompleteResults)
                    {
                        CollectionList.Add(collection);
                    }
                }

                return false;
            }
            else if (IsDescriptionLevel)
            {
                // When this is also the target level, each library is itself a location and
                // nothing below it is searched.
                if (IsTargetLevel)
                {
                    foreach (var doclib in docLibs.List)
                    {
                        if (global::Common.Registry.UserSettings.UseSharePointAutoDiscoveryV2Ids)
                        {
                            // The id is chosen as in DiscoverTargetDocLibOrFolder; the library
                            // name is used as the location's description.
                            collection.Locations.Add(new Location(site.WebUrl, doclib.WebUrl, null, SetupUtilities.ConstructIdFromFilingLocationPath((doclib as Drive).WebUrl), doclib.Name, doclib.WebUrl));
                        }
                        else
                        {
                            collection.Locations.Add(new Location(site.WebUrl, doclib.WebUrl, null, doclib.Id, doclib.Name, doclib.WebUrl));
                        }
                        Stats.LocationsDiscovered++;
                    }

                    return false;
                }

                foreach (var doclib in docLibs.List)
                {
                    // Each library starts a fresh target record seeded with the site and the
                    // library, and the folder level completes it.
                    TargetLocationData targetLocationData = new TargetLocationData(site, doclib);

                    targetLocationData = await (NextLevel as SetupLevelFolder).DiscoverTargetFolder(doclib, null, targetLocationData);

                    // A null result means no target was found under this library, so the library
                    // is skipped.
                    if (targetLocationData != null)
                    {
                        // One incomplete target marks the whole collection incomplete and stops
                        // the loop.
                        if (targetLocationData.HasIncompleteResults)
                        {
                            collection.HasIncompleteResults = true;
                            return true;
                        }

                        collection.Locations.Add(new Location(targetLocationData, Protocol.SharePoint));
                        Stats.LocationsDiscovered++;
                    }
                }

                return false;
            }

            // Default mode: the folders of every library are added to the caller's collection,
            // with a new SharePointData carrying the site URL for each library.
            foreach (var doclib in docLibs.List)
            {

                SharePointData sp = new SharePointData
                {
                    SiteUrl = site.WebUrl
                };

                // The first failure from folder discovery ends the scan of the remaining
                // libraries.
                if (await (NextLevel as SetupLevelFolder).DiscoverFolders(doclib, collection, sp))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
