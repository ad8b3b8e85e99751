/*
 * Lists Huddle locations as one collection named "Huddle", built from the (id, description, path)
 * tuples that Utilities.GetLocations returns. GetCollections calls GetLocations, which blocks on
 * that task, then wraps each tuple in a Location whose path gets the "Huddle:" prefix.
 */
using Common.Registry;
using ValvaRo.Huddle;
using System;
using System.Collections.Generic;

namespace ValvaRo.AutoDiscoveryLocations
{
    public class HuddleAutoDiscovery : AutoDiscoveryBase
    {
        public HuddleAutoDiscovery() : base(Protocol.Huddle)
        {
            // Passes null for a Huddle-specific rule and its setting name, so only the general
            // auto-discovery setting is supplied; the locations rule is then marked
            // unconfigurable.
            ResolveCollectionsUpdateRule(null, null, global::Common.Registry.UserSettings.AutoDiscoveryCollectionsUpdateRule);
            MarkLocationsUpdateRuleUnconfigurable();
        }

        public override bool IsDiscoveryEnabled()
        {
            return UserSettings.DiscoverHuddleLocations;
        }

        public override IEnumerable<Collection> GetCollections()
        {
            var collections = new List<Collection>();
            const bool isSearchOnly = false;
            const bool IsUnloaded = false;

            var cabinetList = new Collection("Huddle", Protocol.Huddle, isSearchOnly, IsUnloaded);
            var locations = GetLocations();
            var locationList = new List<Location>();

            foreach (var huddleLocationDetails in locations)
            {
                locationList.Add(new Location(huddleLocationDetails.Item1, huddleLocationDetails.Item2, huddleLocationDetails.Item3, Protocol.Huddle));
            }

            cabinetList.Locations = locationList;
            collections.Add(cabinetList);

            return collections;
        }

        public IEnumerable<Tuple<string, string, string>> GetLocations()
        {
            // Result blocks until the task finishes and rethrows any failure as an
            // AggregateException.
            return Utilities.GetLocations().Result;
        }
    }
}
