/*
 * Discovers ProjectWise locations into a single collection named "Projectwise": each named folder
 * the adapter returns for the ProjectWiseEmailsFolderName setting becomes a location whose id is
 * "PW" plus the item's GUID and whose description is a path segment chosen by
 * ProjectWiseDescriptionLevel. Only the global update rules are consulted, with no
 * protocol-specific override.
 */
using System;
using System.Collections.Generic;
using Common.Registry;
using Pellenex.ValvaRo.ProjectWise;

namespace ValvaRo.AutoDiscoveryLocations
{
    /// <summary>
    /// Class that encapsulates all the functions required for auto discovery of Projectwise locations
    /// </summary>
    public class ProjectwiseAutoDiscovery : AutoDiscoveryBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ProjectwiseAutoDiscovery() : base(Protocol.Projectwise)
        {
            // Passing null as the protocol setting leaves the global setting, or else the built-in
            // default, to decide.
            ResolveCollectionsUpdateRule(null, null, UserSettings.AutoDiscoveryCollectionsUpdateRule);
            ResolveLocationsUpdateRule(null, null, UserSettings.AutoDiscoveryLocationsUpdateRule);
        }

        /// <summary>
        /// Method to check if auto discovery is enabled
        /// </summary>
        public override bool IsDiscoveryEnabled()
        {
            return UserSettings.DiscoverProjectWiseLocations;
        }

        /// <summary>
        /// Method to get the autodiscovery collections for the protocol
        /// </summary>
        /// <returns>List of collections</returns>
        public override IEnumerable<Collection> GetCollections()
        {
            List<Collection> collection = new List<Collection>();
            Collection autoDiscoveryCollection = new Collection("Projectwise", Protocol.Projectwise, false, false);
            ProjectWiseAdapter projectWiseAdapter = new ProjectWiseAdapter();
            string id = UserSettings.ProjectWiseEmailsFolderName;
            List<Location> discoveredLocations = new List<Location>();
            foreach (ProjectWiseItem item in projectWiseAdapter.GetNamedFolders(id))
            {
                // Both separators are split on and empty parts dropped, so leading, trailing or
                // doubled slashes add no parts.
                string[] pathParts = item.ProjectWiseItemFullPath.Split(new string[] { "\\", "/" }, StringSplitOptions.RemoveEmptyEntries);
                int descriptionLevel = UserSettings.ProjectWiseDescriptionLevel;
                if (pathParts.Length <= descriptionLevel)
                {
                    AutoDiscoveryLocationsLogger.Instance.Log("Incorrect path level", item.ProjectWiseItemFullPath, Pellenex.Diagnostics.ReportLevelType.Error);
                    continue;
                }
                // The level counts segments from the end: for \Root\ProjA\Emails the parts are
                // Root, ProjA and Emails, so level 1 gives Emails and level 2 gives ProjA, while
                // level 3 or more is skipped by the check above.
                var desc = pathParts[pathParts.Length - (descriptionLevel)];
                Location workitem = new Location("PW" + item.ProjectWiseGuid, desc, item.ProjectWiseItemFullPath, Protocol.Projectwise, item.ReadOnly);
                discoveredLocations.Add(workitem);
            }
            // The collection is returned even when no folder qualifies, in which case it has no
            // locations.
            autoDiscoveryCollection.Locations = discoveredLocations;
            collection.Add(autoDiscoveryCollection);
            return collection;
        }
    }
}
