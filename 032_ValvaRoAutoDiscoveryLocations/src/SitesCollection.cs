using System.Collections.Generic;
using Microsoft.Graph;
using Microsoft.Graph.Models;

namespace ValvaRo.AutoDiscoveryLocations
{
    /// <summary>
    /// Stores a list of SharePoint sites, as well as extra information retrieved from the Graph API that may be required for further API calls.
    /// </summary>
    internal class SitesCollection
    {
        /// <summary>
        /// Set only by the first constructor; the page-based constructors leave it false and leave
        /// List null.
        /// </summary>
        public bool HasIncompleteResults { get; }
        public List<Site> List { get; set; }
        public SiteCollectionResponse RootSites { get; set; } = null;
        public SiteCollectionResponse Subsites { get; set; } = null;
        public SiteCollectionResponse FollowedSites { get; set; } = null;

        public SitesCollection(bool hasIncompleteResults)
        {
            HasIncompleteResults = hasIncompleteResults;
            List = new List<Site>();
        }

        /// <summary>
        /// Wraps a page of sites so the caller can follow its next-page link; List stays null.
        /// The page is kept as root sites, subsites or followed sites as the caller names it.
        /// </summary>
        public SitesCollection(SiteCollectionResponse sites, bool subsites = false, bool followed = false)
        {
            if (followed) FollowedSites = sites;
            else if (subsites) Subsites = sites;
            else RootSites = sites;
        }
    }
}
