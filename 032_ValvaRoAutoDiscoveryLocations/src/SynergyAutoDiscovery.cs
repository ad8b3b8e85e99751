/*
 * Produces the auto-discovery result for Protocol.Synergy in the same shape as the other protocol
 * classes. The constructor resolves protocol-specific update rules against the general ones, and a
 * user setting gates discovery. GetCollections turns each folder tuple from GetLocations into a
 * Location inside one collection.
 */
using Common.Registry;
using System;
using System.Collections.Generic;


namespace ValvaRo.AutoDiscoveryLocations
{
    public class SynergyAutoDiscovery : AutoDiscoveryBase
    {
        public SynergyAutoDiscovery() : base(Protocol.Synergy)
        {
            ResolveCollectionsUpdateRule(UserSettings.SynergyAutoDiscoveryCollectionsUpdateRule,
                "SynergyAutoDiscoveryCollectionsUpdateRule",
                UserSettings.AutoDiscoveryCollectionsUpdateRule);
            ResolveLocationsUpdateRule(UserSettings.SynergyAutoDiscoveryLocationsUpdateRule,
                "SynergyAutoDiscoveryLocationsUpdateRule",
                UserSettings.AutoDiscoveryLocationsUpdateRule);
        }

        public override bool IsDiscoveryEnabled()
        {
            return UserSettings.DiscoverSynergyLocations;
        }

        /// <summary>
        /// Exactly one collection is returned. If GetLocations yields nothing, its location list is
        /// empty.
        /// </summary>
        public override IEnumerable<Collection> GetCollections()
        {
            var result = new List<Collection>();
            var synergySite = new Collection("Synergy", Protocol.Synergy, false, false);
            var locations = GetLocations();
            var locationsList = new List<Location>();
            foreach (var location in locations)
            {
                locationsList.Add(new Location(location.Item1, location.Item2, location.Item3, Protocol.Synergy));
            }

            synergySite.Locations = locationsList;
            result.Add(synergySite);
            return result;
        }

        public IEnumerable<Tuple<string, string, string>> GetLocations()
        {
            // Blocks on the asynchronous folder lookup through Result. Each tuple's three items
            // become the first three Location constructor arguments in GetCollections.
            return ValvaRo.Synergy.Utilities.GetSynergyEmailFolders().Result;
        }

    }
}
