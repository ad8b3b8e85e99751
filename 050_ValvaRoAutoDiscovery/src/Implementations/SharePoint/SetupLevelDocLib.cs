using ValvaRo.AutoDiscovery.DataComponents;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Location = ValvaRo.AutoDiscovery.DataComponents.Location;
using ServiceException = Microsoft.Graph.Models.ODataErrors.ODataError;
using ValvaRo;
using System.Threading.Tasks;
using System.ComponentModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace ValvaRo.AutoDiscovery.Implementations.SharePoint
{
    class SetupLevelDocLib : SetupLevel
    {
        public SetupLevelDocLib(GraphServiceClient graphServiceClient) : base(graphServiceClient) { }

        /// <summary>
        /// Fetches one page of the site's drives with only Id, Name and WebUrl selected, asking for
        /// up to 999 per page to reduce paging. Extra options are appended after the page size.
        /// </summary>
        public async Task<DriveCollectionResponse> RequestDocLibs(Site site, string search)
        {
            DriveCollectionResponse libraries;
            try
            {
                Statistics.SharePoint_DocLibQueries++;
                // A null search means no filter, only the page size.
                libraries = await GraphServiceClient.
                                Sites[site.Id].
                                Drives.
                                GetAsync(r =>
                                {
                                    r.QueryParameters.Top = 999;
                                    r.QueryParameters.Search = search;
                                    r.QueryParameters.Select = new[] { "id", "name", "webUrl" };
                                });
            }
            catch (ServiceException e) // Unable to access the site, so possibly no permission
            {
                Statistics.SharePoint_DocLibLevelIssues++; 
                if (e.Error.Code == "itemNotFound")
                    Statistics.SharePoint_ItemsNotFound++;

                // fallback behavior. return an empty page to client code
                libraries = new DriveCollectionResponse { Value = new List<Drive>() };
            } 
            return libraries;
        }

        public async Task<List<Drive>> GetDocLibListForCurrentLevel(Site site)
        {
            var docLibList = new List<Drive>();

            if (String.IsNullOrWhiteSpace(Name))
            {
                // No name set means every library on the site is a candidate, so all pages are
                // collected without filtering.
                DriveCollectionResponse siteDrivesCollectionPage = await RequestDocLibs(site, null);
                docLibList = siteDrivesCollectionPage.Value.ToList();

                // Each extra page is a separate query, so the counter is bumped here as well as
                // inside RequestDocLibs for the first page.
                while (siteDrivesCollectionPage.OdataNextLink != null)
                {
                    siteDrivesCollectionPage = await GraphServiceClient.Drives.WithUrl(siteDrivesCollectionPage.OdataNextLink).GetAsync();
                    Statistics.SharePoint_DocLibQueries++;
                    docLibList.AddRange(siteDrivesCollectionPage.Value.ToList());
                }
            }
            else if (HasPartialURLMatch)
            {
                // URL matching cannot be pushed to the service, so every library is fetched and
                // filtered by WebUrl on each page.
                DriveCollectionResponse siteDrivesCollectionPage = await RequestDocLibs(site, null);
                // The case-insensitive path lowercases the URL and compares against LIName, so
                // LIName is expected to hold the lowercased Name; a mixed-case LIName would never
                // match.
                docLibList = HasCaseInsensitiveName
                    ? siteDrivesCollectionPage.Value.Where(dl => dl.WebUrl.ToLowerInvariant().Contains(LIName)).ToList()
                    : siteDrivesCollectionPage.Value.Where(dl => dl.WebUrl.Contains(Name)).ToList();

                while (siteDrivesCollectionPage.OdataNextLink != null)
                {
                    siteDrivesCollectionPage = await GraphServiceClient.Drives.WithUrl(siteDrivesCollectionPage.OdataNextLink).GetAsync();
                    Statistics.SharePoint_DocLibQueries++;

                    docLibList.AddRange(HasCaseInsensitiveName
                        ? siteDrivesCollectionPage.Value.Where(dl => dl.WebUrl.ToLowerInvariant().Contains(LIName)).ToList()
                        : siteDrivesCollectionPage.Value.Where(dl => dl.WebUrl.Contains(Name)).ToList());
                }
            }
            else if (HasPartialNameMatch)
            {
                // Partial name matching sends the name as a search to cut down the pages returned,
                // then still filters locally because search results may include libraries whose
                // names do not contain the text.
                var requestOptions = Name; // this will return fewer results

                DriveCollectionResponse siteDrivesCollectionPage = await RequestDocLibs(site, requestOptions);
                docLibList = HasCaseInsensitiveName
                    ? siteDrivesCollectionPage.Value.Where(dl => dl.Name.ToLowerInvariant().Contains(LIName)).ToList()
                    : siteDrivesCollectionPage.Value.Where(dl => dl.Name.Contains(Name)).ToList();

                while (siteDrivesCollectionPage.OdataNextLink != null)
                {
                    siteDrivesCollectionPage = await GraphServiceClient.Drives.WithUrl(siteDrivesCollectionPage.OdataNextLink).GetAsync();
                    Statistics.SharePoint_DocLibQueries++;
                    docLibList.AddRange(HasCaseInsensitiveName
                            ? siteDrivesCollectionPage.Value.Where(dl => dl.Name.ToLowerInvariant().Contains(LIName)).ToList()
                            : siteDrivesCollectionPage.Value.Where(dl => dl.Name.Contains(Name)).ToList());
                }
            }
            else
            {
                var requestOptions = Name;

                DriveCollectionResponse siteDrivesCollectionPage = await RequestDocLibs(site, requestOptions);
                // Matching compares the whole name; the search option narrows what the service
                // returns before this filter runs.
                docLibList = HasCaseInsensitiveName
                    ? siteDrivesCollectionPage.Value.Where(d => d.Name.ToLowerInvariant().Equals(LIName)).ToList()
                    : siteDrivesCollectionPage.Value.Where(d => d.Name.Equals(Name)).ToList();

                // Keep trying to injest all the items until nothing is left
                while (siteDrivesCollectionPage.OdataNextLink != null)
                {
                    siteDrivesCollectionPage = await GraphServiceClient.Drives.WithUrl(siteDrivesCollectionPage.OdataNextLink).GetAsync();
                    Statistics.SharePoint_DocLibQueries++;

                    docLibList.AddRange(HasCaseInsensitiveName
                        ? siteDrivesCollectionPage.Value.Where(d => d.Name.ToLowerInvariant().Equals(LIName)).ToList()
                        : siteDrivesCollectionPage.Value.Where(d => d.Name.Equals(Name)).ToList());
                }
            }
            return docLibList;
        }

        /// <summary>
        /// Resolves the single named library that leads to the filing target, either the library
        /// itself or a folder beneath it through the next level. Returns null when no library
        /// matches.
        /// </summary>
        public async Task<TargetLocationData> DiscoverTargetDocLibOrFolder(Site site, TargetLocationData targetLocationData)
        {
            // Requires a Site previous level and a non-blank Name, since the search and exact
            // match both depend on Name.
            if (!(this.PreviousLevel is SetupLevelSite) || String.IsNullOrWhiteSpace(this.Name)) // process can only start from sites, and level must be named
                throw new Exception("PreviousLevel calling this function has to be Site. This level must be Named.");

            // Only exact, case-sensitive name equality selects the library here; the
            // case-insensitive and partial flags are not consulted on this path.
            if (this.TargetLevelStructureType is ValvaRo.AutoDiscovery.Implementations.SharePoint.SetupLevelDocLib)
            {
                var requestOptions = Name;

                // if targeted, will have only one doc lib or none at all (with case-specific name)
                Drive selectedLibrary = (await RequestDocLibs(site, requestOptions)).Value.SingleOrDefault(dl => dl.Name.Equals(Name));
                if (selectedLibrary != null)
                {
                    // if this level is part of the description, add the library name to it
                    if (IsDescriptionPartLevel)
                        targetLocationData.AddDescriptionPart(selectedLibrary.Name, IsDescriptionPartPrefix);

                    targetLocationData.AddSharePointData(site.WebUrl, selectedLibrary.WebUrl, null);
                    targetLocationData.AddPathAndID(selectedLibrary.WebUrl, SetupUtilities.ConstructIdFromFilingLocationPath(selectedLibrary.WebUrl), selectedLibrary.Id);

                    return targetLocationData;
                }
                return null;
            }

            else if (this.TargetLevelStructureType is ValvaRo.AutoDiscovery.Implementations.SharePoint.SetupLevelFolder)
            {
                var requestOptions = Name;

                // if targeted, will have only one doc lib or none at all
                Drive selectedLibrary = (await RequestDocLibs(site, requestOptions)).Value.SingleOrDefault(dl => dl.Name.Equals(Name));
                if (selectedLibrary != null)
                {
                    // if this level is part of the description, add the library name to it
                    if (IsDescriptionPartLevel)
                        targetLocationData.AddDescriptionPart(selectedLibrary.Name, IsDescriptionPartPrefix);

                    targetLocationData.AddSharePointData(site.WebUrl, selectedLibrary.WebUrl, null);
                    // The folder level fills in the folder path and id, and may return null when
                    // no folder matches.
                    targetLocationData = await ((ValvaRo.AutoDiscovery.Implementations.SharePoint.SetupLevelFolder)NextLevel).DiscoverTargetFolder(selectedLibrary, null, targetLocationData);
                    return targetLocationData;
                }
                return null;
            }

            else
                throw new Exception("Invalid setup. Target Level expected to be DocLib or Folder.");
        }

        /// <summary>
        /// Walks the libraries matched at this level and adds filing locations to the given
        /// collection, or builds one collection per library when this is the collection level.
        /// </summary>
        public async Task DiscoverDocLibs(Site site, Collection collection, BackgroundWorker worker)
        {
            if (!(this.PreviousLevel is SetupLevelSite)) // DocLibs level can only be run from the Site level
                throw new Exception("PreviousLevel calling this function has to be Site.");

            // Also handles doc lib being "targeted"
            List<Drive> docLibList = await GetDocLibListForCurrentLevel(site);

            if (this.IsCollectionLevel)  // this entire tree level is "targeted"
            {
                if (CollectionList == null)
                    CollectionList = new List<Collection>();

                // The collection argument is replaced per library, so each library gets its own
                // collection, added only if its folders produced at least one location.
                foreach (Drive docLib in docLibList) // for each targeted docLib traverse its child folders and create collections
                {
                    collection = new Collection(docLib.Name, Protocol.SharePoint);
                    // in case site is targeted
                    var spData = new SharePointData()
                    {
                        SiteUrl = site.WebUrl
                    };

                    await ((SetupLevelFolder)this.NextLevel).DiscoverFolders(docLib, collection, spData, worker);
                    // if this doc lib had targeted folders, create Collection and return it
                    if (collection.Locations.Count > 0)
                        CollectionList.Add(collection);
                }
                return;
            }
            else if (this.IsDescriptionLevel) // Capture target location data (must use TargetLocationData object to carry additional data - target drive or folder object)
            {
                // When this is the target level the library itself becomes the location, with its
                // WebUrl used as path, description source and id basis.
                if (IsTargetLevel) // we want the last docLib in the tree, because next step is folder
                {
                    foreach (Drive docLib in docLibList)
                    {
                        Location docLibLocation = new Location(site.WebUrl, docLib.WebUrl, null, SetupUtilities.ConstructIdFromFilingLocationPath(docLib.WebUrl), docLib.Name, docLib.WebUrl, docLib.Id);
                        collection.Locations.Add(docLibLocation);
                        Statistics.SharePoint_LocationsDiscovered++;

                        // Progress is reported as 1 per location, not as a percentage of the
                        // total.
                        worker.ReportProgress(1, GetSharePointUserState(new PreviewLocation(collection.Name, docLibLocation.Description, null)));
                    }
                    return;
                }
                else // we need the target folder
                {
                    // Origination Location for each trough the level below - here we need a Location Collection
                    foreach (Drive docLib in docLibList)
                    {
                        TargetLocationData targetLocationData = new TargetLocationData(site, docLib);
                        // A library whose folder search returns null is skipped without adding a
                        // location or reporting progress.
                        targetLocationData = await ((SetupLevelFolder)this.NextLevel).DiscoverTargetFolder(docLib, null, targetLocationData);
                        if (targetLocationData != null)
                        {
                            Location docLibLocation = new Location(targetLocationData, Protocol.SharePoint);
                            collection.Locations.Add(docLibLocation);
                            Statistics.SharePoint_LocationsDiscovered++;
                            worker.ReportProgress(1, GetSharePointUserState(new PreviewLocation(collection.Name, docLibLocation.Description, null)));
                        }
                    }
                    return;
                }
            }
            else // these are just levels for folders, need to carry along previously discovered data (library object)
            {
                // Intermediate levels only pass the site URL down so lower folder levels can build
                // locations into the same collection.
                foreach (Drive docLib in docLibList)
                {
                    // in case site is targeted
                    var spData = new SharePointData()
                    {
                        SiteUrl = site.WebUrl
                    };
                    await ((SetupLevelFolder)this.NextLevel).DiscoverFolders(docLib, collection, spData, worker);
                }
                return;
            }
        }
    }
}
