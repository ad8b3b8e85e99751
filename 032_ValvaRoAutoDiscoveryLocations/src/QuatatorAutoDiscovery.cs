/*
 * Lists Quatator email folders as one collection named "Quatator". GetLocations blocks on
 * Utilities.GetEmailFolders and turns each folder into an (id, description, path) tuple;
 * GetCollections wraps each tuple in a Location, which prefixes the path with "Quatator:". The
 * constructor resolves both update rules from the Quatator-specific settings, passing the general
 * auto-discovery settings alongside.
 */
using ValvaRo.Quatator;
using Common.Registry;
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace ValvaRo.AutoDiscoveryLocations
{
    public class QuatatorAutoDiscovery : AutoDiscoveryBase
    {
        public QuatatorAutoDiscovery() : base(Protocol.Quatator)
        {
            ResolveCollectionsUpdateRule(global::Common.Registry.UserSettings.QuatatorAutoDiscoveryCollectionsUpdateRule, "QuatatorAutoDiscoveryCollectionsUpdateRule", global::Common.Registry.UserSettings.AutoDiscoveryCollectionsUpdateRule);
            ResolveLocationsUpdateRule(global::Common.Registry.UserSettings.QuatatorAutoDiscoveryLocationsUpdateRule, "QuatatorAutoDiscoveryLocationsUpdateRule", global::Common.Registry.UserSettings.AutoDiscoveryLocationsUpdateRule);
        }

        public override bool IsDiscoveryEnabled()
        {
            return UserSettings.DiscoverQuatatorLocations;
        }

        /// <summary>
        /// Always returns one "Quatator" collection holding every email folder.
        /// </summary>
        public override IEnumerable<Collection> GetCollections()
        {
            var collections = new List<Collection>();
            const bool isSearchOnly = false;
            const bool isUnloaded = false;

            var cabinetList = new Collection("Quatator", Protocol.Quatator, isSearchOnly, isUnloaded);
            var locations = GetLocations();
            var locationList = new List<Location>();

            foreach(var quatatorLocationDetails in locations)
            {
                // Item1 is the id, Item2 the description and Item3 the path, so a path
                // "Inbox/Jobs" becomes "Quatator:Inbox/Jobs".
                locationList.Add(new Location(quatatorLocationDetails.Item1, quatatorLocationDetails.Item2, quatatorLocationDetails.Item3, Protocol.Quatator));
            }

            cabinetList.Locations = locationList;
            collections.Add(cabinetList);

            return collections;
        }

        public IEnumerable<Tuple<string, string, string>> GetLocations()
        {
            var locationDetailsList = new List<Tuple<string,string,string>>();

            // Result blocks the calling thread until the folders arrive, and a failed task
            // surfaces as an AggregateException.
            var folders = Utilities.GetEmailFolders().Result;

            foreach (var folder in folders)
            {
                // Throws if a folder id is not an integer.
                var folderId = long.Parse(folder.FolderId);
                var description = folder.Description;
                // The id is the fixed prefix and the folder id as 12 hex digits, a guid.
                var id = $"006c2971-5fff-10eb-b000-{folderId:x12}";
                // The folder path goes in unchanged, and Location adds the protocol prefix later.
                locationDetailsList.Add(new Tuple<string,string,string>(id, description, folder.FolderPath));
            }

            return locationDetailsList;
        }
    }
}
