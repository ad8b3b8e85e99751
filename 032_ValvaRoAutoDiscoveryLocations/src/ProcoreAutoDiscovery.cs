/*
 * Builds the auto-discovery result for Protocol.Procore. The constructor resolves the protocol's
 * collections and locations update rules against the general auto-discovery settings.
 * IsDiscoveryEnabled gates the run on a user setting. GetCollections blocks on the folder lookup
 * and wraps every folder it returns in one collection.
 */
using System.Collections.Generic;
using Common.Registry;
using ValvaRo.AutoDiscoveryLocations;

namespace ValvaRo.AutoDiscoveryLocations
{
    public class ProcoreAutoDiscovery : AutoDiscoveryBase
    {
        public ProcoreAutoDiscovery() : base(Protocol.Procore)
        {
            // Each Resolve call gets the protocol-specific value, its setting name and the general
            // auto-discovery value; how these are combined is decided in AutoDiscoveryBase.
            ResolveCollectionsUpdateRule(UserSettings.ProcoreAutoDiscoveryCollectionsUpdateRule,
                "ProcoreAutoDiscoveryCollectionsUpdateRule",
                UserSettings.AutoDiscoveryCollectionsUpdateRule);
            ResolveLocationsUpdateRule(UserSettings.ProcoreAutoDiscoveryLocationsUpdateRule,
                "ProcoreAutoDiscoveryLocationsUpdateRule",
                UserSettings.AutoDiscoveryLocationsUpdateRule);
        }

        public override bool IsDiscoveryEnabled()
        {
            return UserSettings.DiscoverProcoreLocations;
        }

        public override IEnumerable<Collection> GetCollections()
        {
            var result = new List<Collection>();
            var sharePointSite = new Collection("Procore", Protocol.Procore, false, false);
            // Blocks on the asynchronous folder lookup through Result. Each folder comes back as a
            // three-part tuple whose items are passed, in order, to the Location constructor.
            var folders = ValvaRo.Procore.Utilities.GetFolders(UserSettings.ProcoreEmailsFolderName).Result;
            var locations = new List<Location>();
            foreach (var folder in folders)
            {
                locations.Add(new Location(folder.Item1, folder.Item2, folder.Item3, Protocol.Procore));
            }

            // Exactly one collection is returned, holding every folder. An empty folder list still
            // yields that collection, with no locations.
            sharePointSite.Locations = locations;
            result.Add(sharePointSite);
            return result;
        }
    }
}
