/*
 * Wraps a search result row as a tree node of a fixed kind. Each subclass only sets
 * SharePointType, and sites also record whether they came from the root-site query.
 */
using Newtonsoft.Json.Linq;

namespace ValvaRo.AutoDiscoveryLocations.Implementations.SharePointAutoDiscovery.V2
{
    class SharePointDocLib : SharePointStruct
    {
        public SharePointDocLib(JToken jToken) : base(jToken)
        {
            SharePointType = SharePointType.DocLib;
        }
    }

    class SharePointFolder : SharePointStruct
    {
        public SharePointFolder(JToken jToken) : base(jToken)
        {
            SharePointType = SharePointType.Folder;
        }
    }

    class SharePointSite : SharePointStruct
    {
        /// <summary>
        /// Set only for root-site search results. It decides which Stats counter a site adds to.
        /// </summary>
        public bool IsRootSite { get; set; }

        public SharePointSite(JToken jToken, bool isRootSite = false) : base(jToken)
        {
            IsRootSite = isRootSite;
            SharePointType = SharePointType.Site;
        }
    }
}
