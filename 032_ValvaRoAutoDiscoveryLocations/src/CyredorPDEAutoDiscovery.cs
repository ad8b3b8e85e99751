using Common.Registry;
using ValvaRo.Authentication;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace ValvaRo.AutoDiscoveryLocations
{
    /// <summary>
    /// Class that encapsulates all the functions required for auto discovery of Cyredor PDE favorites
    /// </summary>
    public class CyredorPDEAutoDiscovery : AutoDiscoveryBase
    {

        /// <summary>
        /// Constructor
        /// </summary>
        public CyredorPDEAutoDiscovery() : base(Protocol.CyredorPDE)
        {
            // Only the global collections rule is read; there is no protocol-specific setting
            // here.
            ResolveCollectionsUpdateRule(null, null, UserSettings.AutoDiscoveryCollectionsUpdateRule);
            // Locations rule stays at its default and the log says it is not configurable.
            MarkLocationsUpdateRuleUnconfigurable();
        }

        /// <summary>
        /// Method to check if auto discovery is enabled
        /// </summary>
        public override bool IsDiscoveryEnabled()
        {
            return UserSettings.EnableCyredorPDEFavourites;
        }

        /// <summary>
        /// Method to get the autodiscovery collections for the protocol
        /// </summary>
        /// <returns>List of collections</returns>
        public override IEnumerable<Collection> GetCollections()
        {
            // Blocks on the async call; exceptions surface wrapped in AggregateException and are
            // caught by the manager.
            return GetCyredorPDEFavoritesCollections().Result;
        }

        /// <summary>
        /// Method to call the Cyredor PDE API and fetch favorite locations
        /// </summary>
        /// <returns>List of AutoDiscoveryCollection</returns>
        /// <exception cref="Exception"></exception>
        public static async Task<List<Collection>> GetCyredorPDEFavoritesCollections()
        {
            List<Collection> collectionList = new List<Collection>();
            // Throwing on failed authentication makes the manager retry this protocol.
            if (!Authenticate(out string token))
            {
                AutoDiscoveryLocationsLogger.Instance.Log("Authentication not successful", string.Empty, Pellenex.Diagnostics.ReportLevelType.Error);
                throw new Exception("Authentication not successful");
            }

            string response = string.Empty;
            string apiUrl = global::Common.Registry.UserSettings.CyredorPDEFavoritesAPI;
            AutoDiscoveryLocationsLogger.Instance.Log("Cyredor PDE API ", apiUrl);
            // call the API
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);
                var apiResponse = await client.GetAsync(apiUrl);
                // A non-success status throws, so the protocol is treated as failed.
                apiResponse.EnsureSuccessStatusCode(); // Throws an exception if the response was not successful
                response = await apiResponse.Content.ReadAsStringAsync();
            }
            AutoDiscoveryLocationsLogger.Instance.Log("Cyredor PDE API call successful", string.Empty);

            //parse result
            List<PDELocation> locations = GetLocationsFromResponse(response);
            AutoDiscoveryLocationsLogger.Instance.Log("Number of locations discovered", locations.Count.ToString());

            //collate as per collection
            foreach (var grp in locations.GroupBy(item => item.collectionName, StringComparer.OrdinalIgnoreCase))
            {
                //populate one collection
                string collectionname = grp.Key;
                Dictionary<string, string> idPathDict = new Dictionary<string, string>();
                List<Location> discoveredLocations = new List<Location>();
                foreach (var item in grp)
                {
                    //populate the locations
                    if (String.IsNullOrEmpty(item.id) || String.IsNullOrEmpty(item.description) || String.IsNullOrEmpty(item.mailPath))
                    {
                        AutoDiscoveryLocationsLogger.Instance.Log("Skipping location as empty field", item.id + "---" + item.description + "---" + item.mailPath, Pellenex.Diagnostics.ReportLevelType.Error);
                        continue;
                    }
                    //drop repeats of the same (prefixed) id before building locations
                    string locationId = "CyredorPDE" + item.id;
                    // Duplicate check ignores case, so ids differing only in case are treated as
                    // the same, and the first path wins.
                    if (!idPathDict.ContainsKey(locationId.ToLower()))
                        idPathDict.Add(locationId.ToLower(), item.mailPath);
                    else
                    {
                        AutoDiscoveryLocationsLogger.Instance.Log("Skipping location as Duplicate location id: " + locationId, item.mailPath, Pellenex.Diagnostics.ReportLevelType.Error);
                        AutoDiscoveryLocationsLogger.Instance.Log("Location id with the path already considered: " + locationId, idPathDict[locationId.ToLower()]);
                        continue;
                    }
                    //add to list
                    discoveredLocations.Add(new Location(locationId, item.description, item.mailPath, Protocol.CyredorPDE));
                }
                //create the collection with its locations
                Collection collection = new Collection(collectionname, Protocol.CyredorPDE, false, false);
                collection.Locations = discoveredLocations;
                collectionList.Add(collection);
            }

            return collectionList;
        }

        /// <summary>
        /// Parses a JSON string and returns a list of PDELocation objects.
        /// </summary>
        /// <param name="jsonresponse">The JSON string to parse.</param>
        /// <returns>A list of PDELocation objects, or null if the input string is null or empty.</returns>
        private static List<PDELocation> GetLocationsFromResponse(string jsonresponse)
        {
            try
            {
                //parse one level down if root exists
                var jsonObj = JObject.Parse(jsonresponse);
                // Expects a response shaped as data.results; if that is missing, the exception
                // falls back to parsing the whole body as a list.
                var favorites = jsonObj["data"]["results"];
                List<PDELocation> response = JsonConvert.DeserializeObject<List<PDELocation>>(favorites.ToString());
                AutoDiscoveryLocationsLogger.Instance.Log("Parsed locations in data results", string.Empty);
                return response;
            }
            catch (Exception ex)
            { 
                AutoDiscoveryLocationsLogger.Instance.Log("Error parsing locations in data results", ex, Pellenex.Diagnostics.ReportLevelType.Warning);
                //parse as is
                List<PDELocation> response = JsonConvert.DeserializeObject<List<PDELocation>>(jsonresponse);
                AutoDiscoveryLocationsLogger.Instance.Log("Parsed locations directly", string.Empty);
                return response;
            }            
        }

        /// <summary>
        /// Method to check if the user has already logged in to PDE, else a prompt is shown to log in
        /// </summary>
        /// <param name="token"></param> This is an OUT variable that will be populated if the login if successful
        /// <returns>A bool indicating whether the task was successful or not. The access token will be populated in OUT variable</returns>
        public static bool Authenticate(out string token)
        {
            token = string.Empty;

            //CheckAuthentication
            string protocol = "CyredorPDE";
            string siteUrl = "CyredorPDE";

            // The protocol name is used for both lookup keys.
            IAuthenticationInfo authenticationInfo = AuthenticationInfoProvider.Instance.GetAuthenticationInfo(protocol, siteUrl);
            if (authenticationInfo.Status != AuthenticationInfoStatus.AuthenticationValid)
            {
                //not logged in
                return false;
            }
            token = authenticationInfo.AuthenticationTokenAsString;
            return true;
        }

        /// <summary>
        /// Represents a location object with information about the collection, description, ID, and mail path.
        /// </summary>
        public class PDELocation
        {
            public string collectionName;
            public string description;
            public string id;
            public string mailPath;

        }
    }
}
