using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using ValvaRo.AutoDiscovery.DataComponents;
using Location = ValvaRo.AutoDiscovery.DataComponents.Location;

namespace ValvaRo.AutoDiscovery.Implementations.SharePoint
{
    /// <summary>
    /// A site level: the sites the search (or the followed sites) finds at the top, or the subsites
    /// of the site found by the level above, matched by this level's name rules.
    /// </summary>
    class SetupLevelSite : SetupLevel
    {
        public SetupLevelSite(GraphServiceClient graphServiceClient) : base(graphServiceClient) { }

        /// <summary>
        /// Fetches every page of sites: the top-level search, the followed sites, or the subsites of
        /// the given site. A name without URL matching narrows the search.
        /// </summary>
        private async Task<List<Site>> RequestSites(Site parent)
        {
            string search = string.IsNullOrWhiteSpace(Name) || HasPartialURLMatch ? "*" : Name;
            string[] select = { "id", "name", "displayName", "root", "webUrl" };
            SiteCollectionResponse page;
            Statistics.SharePoint_SiteQueries++;
            if (parent != null)
                page = await GraphServiceClient.Sites[parent.Id].Sites.GetAsync(r => r.QueryParameters.Select = select);
            else if (DiscoverFollowedSitesOnly)
                page = await GraphServiceClient.Me.FollowedSites.GetAsync(r => r.QueryParameters.Select = select);
            else
                page = await GraphServiceClient.Sites.GetAsync(r =>
                {
                    r.QueryParameters.Top = 999;
                    r.QueryParameters.Search = search;
                    r.QueryParameters.Select = select;
                });

            var sites = page.Value.ToList();
            while (page.OdataNextLink != null)
            {
                page = await GraphServiceClient.Sites.WithUrl(page.OdataNextLink).GetAsync();
                Statistics.SharePoint_SiteQueries++;
                sites.AddRange(page.Value);
            }

            return sites;
        }

        /// <summary>
        /// The sites this level keeps: all of them without a name, else those whose web address
        /// (URL match) or display name contains (partial) or equals the name.
        /// </summary>
        public async Task<List<Site>> GetSiteListForCurrentLevel(Site parent)
        {
            List<Site> sites = (await RequestSites(parent)).Where(s => !string.IsNullOrWhiteSpace(s.DisplayName)).ToList();
            if (string.IsNullOrWhiteSpace(Name))
                return sites;

            Func<Site, string> text = s => HasPartialURLMatch ? s.WebUrl : s.DisplayName;
            if (HasCaseInsensitiveName)
                return sites.Where(s => HasPartialURLMatch || HasPartialNameMatch ? text(s).ToLowerInvariant().Contains(LIName) : text(s).ToLowerInvariant().Equals(LIName)).ToList();
            return sites.Where(s => HasPartialURLMatch || HasPartialNameMatch ? text(s).Contains(Name) : text(s).Equals(Name)).ToList();
        }

        /// <summary>
        /// Walks the sites matched at this level (the subsites of <paramref name="parent"/> below
        /// the first level) into the collection, or one collection per site at the collection level.
        /// </summary>
        public async Task DiscoverSites(Collection collection, BackgroundWorker worker, Site parent = null)
        {
            if (parent == null && PreviousLevel != null && !(PreviousLevel is SetupLevelConsolidation))
                throw new Exception("A first Site level may only follow a Consolidation.");

            foreach (Site site in await GetSiteListForCurrentLevel(parent))
            {
                Collection siteCollection = collection;
                if (IsCollectionLevel)
                {
                    if (CollectionList == null)
                        CollectionList = new List<Collection>();
                    siteCollection = new Collection(site.DisplayName, Protocol.SharePoint);
                }

                if (NextLevel is SetupLevelSite nextSiteLevel)
                {
                    await nextSiteLevel.DiscoverSites(siteCollection, worker, site);
                }
                else if (NextLevel is SetupLevelDocLib nextDocLibLevel)
                {
                    if (IsDescriptionLevel && !IsCollectionLevel)
                    {
                        // The site names the location; the level below finds its one library or folder.
                        TargetLocationData targetLocationData = await nextDocLibLevel.DiscoverTargetDocLibOrFolder(site, new TargetLocationData(site));
                        if (targetLocationData != null)
                        {
                            Location location = new Location(targetLocationData, Protocol.SharePoint);
                            siteCollection.Locations.Add(location);
                            Statistics.SharePoint_LocationsDiscovered++;
                            worker.ReportProgress(1, GetSharePointUserState(new PreviewLocation(siteCollection.Name, location.Description, null)));
                        }
                    }
                    else
                    {
                        await nextDocLibLevel.DiscoverDocLibs(site, siteCollection, worker);
                    }
                }
                else
                {
                    throw new Exception("Invalid setup; next level must be Site or DocLib.");
                }

                if (IsCollectionLevel && siteCollection.Locations.Count > 0)
                    CollectionList.Add(siteCollection);
            }
        }
    }
}
