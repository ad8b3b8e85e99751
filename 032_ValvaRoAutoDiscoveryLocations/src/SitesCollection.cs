using System.Collections.Generic;
using Microsoft.Graph;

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
        public IGraphServiceSitesCollectionPage RootSites { get; set; } = null;
        public ISiteSitesCollectionPage Subsites { get; set; } = null;
        public IUserFollowedSitesCollectionWithReferencesPage FollowedSites { get; set; } = null;

        public SitesCollection(bool hasIncompleteResults)
        {
            HasIncompleteResults = hasIncompleteResults;
            List = new List<Site>();
        }

        /// <summary>
        /// Wraps a page of root sites so the caller can follow its next-page request; List stays
        /// null.
        /// </summary>
        public SitesCollection(IGraphServiceSitesCollectionPage sites)
        {
            RootSites = sites;
        }

        public SitesCollection(ISiteSitesCollectionPage sites)
        {
            Subsites = sites;
        }

        public SitesCollection(IUserFollowedSitesCollectionWithReferencesPage sites)
        {
            FollowedSites = sites;
        }
    }
}
