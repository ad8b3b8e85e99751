/*
 * Turns discovered locations into ProjectWiseLocationWithAccess entries held under one data source
 * name. The "locations" key is left out of the JSON when the list is empty.
 */
using ValvaRo.AutoDiscovery.DataComponents;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ValvaRo.AutoDiscovery.Implementations.ProjectWise
{
    internal class LocationCache
    {
        [JsonProperty("locations")] public List<ProjectWiseLocationWithAccess> Locations { get; set; } =
            new List<ProjectWiseLocationWithAccess>();

        public LocationCache() { }

        public LocationCache(string dataSource)
        {
            DataSource = dataSource;
        }

        [JsonProperty("name")]
        public string DataSource { get; private set; }

        public bool ShouldSerializeLocations()
        {
            return Locations.Count > 0;
        }

        /// <summary>
        /// Each location must carry ProjectWiseData in AdditionalData. Another type throws
        /// InvalidCastException, null throws when its security is read, and an ID shorter than two
        /// characters makes Substring throw. The first two ID characters are dropped, so "ab42" is
        /// stored as "42". Each call appends to the list and does not check for duplicates.
        /// </summary>
        public void AddLocationsWithAccessData(List<Location> locations)
        {
            foreach (Location location in locations)
            {
                ProjectWiseLocationWithAccess pwLocation = new ProjectWiseLocationWithAccess()
                {
                    ID = location.ID.Substring(2),
                    Location = location.Path,
                    Description = location.Description
                };

                ProjectWiseData pwData = (ProjectWiseData)location.AdditionalData;
                pwLocation.DocumentSecurity = pwData.DocumentSecurity;
                pwLocation.FolderSecurity = pwData.FolderSecurity;
                Locations.Add(pwLocation);
            }
        }
    }
}
