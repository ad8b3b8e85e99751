/*
 * Discovers SharePoint collections, choosing between a V2 implementation and an older path by a
 * user setting. The older path splits the configured tenant URLs, skips personal, admin and
 * duplicate hosts, and fetches a Graph token for each sharepoint.com host. It then calls
 * GetCollectionsAsync, which builds a Graph client and loads discovery setups from a local file or
 * a SharePoint folder. Every setup is validated, then discovered in turn, and their collections
 * are gathered. Stats counters are reset at the start and summarised in one log entry at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Common.Registry;
using ValvaRo.AutoDiscoveryLocations.Implementations.SharePointAutoDiscovery;
using SharePointAutoDiscoveryV2 = ValvaRo.AutoDiscoveryLocations.Implementations.SharePointAutoDiscovery.V2.SharePointAutoDiscoveryV2;
using ValvaRo.Authentication;
using ValvaRo.SharePoint.SearchUtilities;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using UserSettings = Common.Registry.UserSettings;
using Pellenex.Diagnostics;

namespace ValvaRo.AutoDiscoveryLocations
{
    public class SharePointAutoDiscovery : AutoDiscoveryBase
    {
        /// <summary>
        /// Name of the setup file, looked up either in a local shared config directory or in a
        /// SharePoint folder.
        /// </summary>
        private readonly string _setupFileName = "AutoDiscoverySharePoint.txt";

        public SharePointAutoDiscovery() : base(Protocol.SharePoint)
        {
            ResolveCollectionsUpdateRule(UserSettings.SharePointAutoDiscoveryCollectionsUpdateRule,
                "SharePointAutoDiscoveryCollectionsUpdateRule",
                UserSettings.AutoDiscoveryCollectionsUpdateRule);
            ResolveLocationsUpdateRule(UserSettings.SharePointAutoDiscoveryLocationsUpdateRule,
                "SharePointAutoDiscoveryLocationsUpdateRule",
                UserSettings.AutoDiscoveryLocationsUpdateRule);
        }

        public override bool IsDiscoveryEnabled()
        {
            return UserSettings.DiscoverSharePointLocations;
        }

        public override IEnumerable<Collection> GetCollections()
        {
            // When V2 is enabled, the deprecated path is skipped entirely, including its Stats
            // reset and summary.
            if (UserSettings.EnableSharePointAutoDiscoveryV2)
            {
                AutoDiscoveryLocationsLogger.Instance.Log("Starting v2", "SharePoint AutoDiscovery", ReportLevelType.Information);
                return SharePointAutoDiscoveryV2.GetCollections();
            }

            return GetCollectionsDepr();
        }

        /// <summary>
        /// Get SharePoint Collections
        /// </summary>
        private IEnumerable<Collection> GetCollectionsDepr()
        {
            // Stats counters are reset here so the summary logged at the end reflects only this
            // run; GetCollectionsAsync adds to them.
            Stats.Reset();
            Stats.StartTime = DateTime.Now;

            var sharePointCollectionList = new List<Collection>();
            var rootSites = new List<string>();
            var sharepointTenants = UserSettings.TenantSiteForSharePointBrowser;
            AutoDiscoveryLocationsLogger.Instance.Log("Sharepoint tenants", sharepointTenants, ReportLevelType.Information);
            // Tenant URLs come as one comma-separated setting; empty entries, such as those from
            // "a,,b" or a trailing comma, are dropped.
            foreach (string tenant in sharepointTenants.Split(new string[] { ",", },
                         StringSplitOptions.RemoveEmptyEntries))
            {
                var t = tenant;
                if (t.IndexOf("-my.sharepoint.com", StringComparison.OrdinalIgnoreCase) > 0 ||
                    t.IndexOf("-admin.sharepoint.com", StringComparison.OrdinalIgnoreCase) > 0)
                {
                    // our MyFiles site or SharePoint Admin site - skip
                    continue;
                }

                string rootSite;
                var uri = new Uri(t);
                rootSite = uri.Host;
                // Case-insensitive de-duplication: a second URL on an already seen host is
                // skipped, so each host is queried once.
                if (rootSites.Any(site => site.Equals(rootSite, StringComparison.OrdinalIgnoreCase)))
                {
                    continue;
                }

                rootSites.Add(rootSite);

                // Hosts outside .sharepoint.com are still recorded in rootSites but produce no
                // collections.
                if (rootSite.IndexOf(".sharepoint.com", StringComparison.OrdinalIgnoreCase) > 0)
                {
                    AutoDiscoveryLocationsLogger.Instance.Log("Retrieving SharePoint collections for root site", rootSite, ReportLevelType.Information);
                    var graphToken = GetSharePointGraphToken(rootSite);
                    // An empty token, returned for any non-Valid status, stops discovery for all
                    // tenants with an exception rather than skipping only this host.
                    if (string.IsNullOrEmpty(graphToken))
                    {
                        AutoDiscoveryLocationsLogger.Instance.Log("Graph Authenication token for SharePoint is not available", rootSite, ReportLevelType.Error);
                        throw new Exception("Graph Authenication token for SharePoint is not available - " + rootSite);
                    }

                    // Blocks on the async call; collections from every host are appended in tenant
                    // order.
                    var rootSiteCollections = GetCollectionsAsync(graphToken).Result;
                    AutoDiscoveryLocationsLogger.Instance.Log("Retrieved collections for root site", rootSite, ReportLevelType.Information);
                    sharePointCollectionList.AddRange(rootSiteCollections);
                }
            }

            Stats.EndTime = DateTime.Now;
            // One summary of query counts, issue counts and runtime; for example, a start and end
            // 12.5 seconds apart logs Runtime(sec):12.5.
            var message = "SiteQueries:" + Stats.SiteQueries +
                          " DocLibQueries:" + Stats.DocLibQueries +
                          " FolderQueries:" + Stats.FolderQueries +
                          " TotalQueries:" + Stats.TotalQueries +
                          Environment.NewLine +
                          "LocationsDiscovered:" + Stats.LocationsDiscovered +
                          " CompleteCollectionsDiscovered:" + Stats.CompleteCollectionsDiscovered +
                          Environment.NewLine +
                          "SiteIssues:" + Stats.SiteLevelIssues +
                          " DocLibIssues:" + Stats.DocLibLevelIssues +
                          " FolderIssues:" + Stats.FolderLevelIssues +
                          " TotalIssues:" + Stats.TotalIssues +
                          Environment.NewLine +
                          "ItemsNotFound:" + Stats.ItemsNotFound +
                          " ItemsNotAllowed:" + Stats.ItemsNotAllowed +
                          " Unauthenticated:" + Stats.UnauthenticatedIssues +
                          " InvalidAuthToken:" + Stats.InvalidAuthenticationTokenIssues +
                          " UnknownIssues:" + Stats.UnencounteredIssues +
                          " Timeouts:" + Stats.TimeoutIssues +
                          Environment.NewLine +
                          "Runtime(sec):" + (Stats.EndTime - Stats.StartTime).TotalSeconds;
            AutoDiscoveryLocationsLogger.Instance.Log("SharePoint AutoDiscovery Stats", message, ReportLevelType.Information);
            return sharePointCollectionList;
        }

        private async Task<IEnumerable<Collection>> GetCollectionsAsync(string token)
        {
            
            var sharePointCollectionList = new List<Collection>();
            // The timeout setting is nullable. A value of 120 gives a two-minute timeout, and no
            // value falls back to five minutes.
            var httpClient = GraphClientFactory.Create(finalHandler: new System.Net.Http.HttpClientHandler());
            if (UserSettings.GraphAPITimeOutSeconds != null)
            {
                httpClient.Timeout = TimeSpan.FromSeconds(UserSettings.GraphAPITimeOutSeconds.Value);
            }
            else
            {
                httpClient.Timeout = TimeSpan.FromMinutes(5);
            }
            // Every request this Graph client sends gets a Bearer Authorization header built from
            // the token passed in. The delegate completes synchronously.
            var graphClient = new GraphServiceClient(httpClient, new DelegateAuthenticationProvider(
                requestMessage =>
                {
                    // Append the access token to the request
                    requestMessage.Headers.Add("Authorization", new AuthenticationHeaderValue("Bearer", token).ToString());
                    return Task.FromResult(0);
                }), UserSettings.GraphBaseUrl);

            AutoDiscoveryLocationsLogger.Instance.Log("Graph client timeout (sec)", httpClient.Timeout.TotalSeconds.ToString(), ReportLevelType.Information);
            // Get the Setup file to recreate previous Discovery 
            var sharedConfigPath = SharedConfig.Path;
            List<ValvaRo.AutoDiscoveryLocations.Implementations.SharePointAutoDiscovery.Setup> sharePointSetupList;
            // A blank shared config path aborts discovery with an exception, because no setups can
            // be loaded.
            if (!string.IsNullOrWhiteSpace(sharedConfigPath))
            {
                // Local file - not stored in SharePoint root site
                if (!sharedConfigPath.StartsWith("sharepoint:", StringComparison.OrdinalIgnoreCase))
                {
                    var setupFilePath = System.IO.Path.Combine(SharedConfig.Path, _setupFileName);
                    sharePointSetupList =
                        SetupUtilities.LoadSetups(setupFilePath, graphClient);
                }
                else
                {
                    // GetSetupFileStream returns null when retrieval fails, and that null is
                    // passed on to LoadSetups.
                    var setupStream = this.GetSetupFileStream(sharedConfigPath);
                    sharePointSetupList =
                        SetupUtilities.LoadSetups(setupStream, graphClient);
                }
            }
            else
            {
                AutoDiscoveryLocationsLogger.Instance.Log("Shared Config Path not found", "SharePoint AutoDiscovery", ReportLevelType.Error);
                throw new Exception("Shared Config Path not found for SharePoint AutoDiscovery");
            }

            // All setups are validated before any discovery starts, so one invalid setup aborts
            // the run before any setup has been discovered.
            foreach (var sharePointSetup in sharePointSetupList)
            {
                string errorString = ValvaRo.AutoDiscoveryLocations.Implementations.SharePointAutoDiscovery.SetupUtilities.ValidateSetup(sharePointSetup);
                if (!string.IsNullOrWhiteSpace(errorString))
                {
                    AutoDiscoveryLocationsLogger.Instance.Log("One or more discovery setups failed validation: " + errorString, "SharePoint AutoDiscovery aborted", ReportLevelType.Warning);
                    throw new Exception("One or more discovery setups failed validation: " + errorString);
                }
            }

            // Setups are discovered one at a time; each is awaited before the next starts.
            foreach (var sharePointSetup in sharePointSetupList)
            {
                await sharePointSetup.DiscoverLocations();
            }

            // Collections are read only after every setup has finished discovery; a null result
            // from GetDiscoveredLocations is skipped.
            foreach (var sharePointSetup in sharePointSetupList)
            {
                var discoveredSharePointCollections =
                    ValvaRo.AutoDiscoveryLocations.Implementations.SharePointAutoDiscovery.SetupUtilities.GetDiscoveredLocations(sharePointSetup);
                if (discoveredSharePointCollections != null)
                {
                    foreach (Collection collection in discoveredSharePointCollections)
                    {
                        // Only collections without incomplete results count as complete, but every
                        // returned collection, complete or not, is added to the result.
                        if (!collection.HasIncompleteResults)
                        {
                            Stats.CompleteCollectionsDiscovered++;
                        }
                    }
                    sharePointCollectionList.AddRange(discoveredSharePointCollections);
                }
            }
            return sharePointCollectionList;
        }

        /// <summary>
        /// Errors while fetching the setup file are logged and swallowed, so the caller gets null
        /// instead of an exception.
        /// </summary>
        private System.IO.Stream GetSetupFileStream(string sharepointFolderPath)
        {
            try
            {
                System.IO.Stream setupFileStream;
                var sharePointManager = new SharePointManager();
                sharePointManager.GetFileStream(sharepointFolderPath, this._setupFileName, out setupFileStream);
                return setupFileStream;
            }
            catch (Exception ex)
            {
                AutoDiscoveryLocationsLogger.Instance.Log(
                    "Error in retrieving the file: " + this._setupFileName,
                    ex,
                    ReportLevelType.Error);
            }

            return null;
        }

        /// <summary>
        /// Asks the authentication provider for a "graph" credential keyed by the root site host.
        /// Any status other than Valid yields an empty string, which GetCollectionsDepr treats as
        /// fatal.
        /// </summary>
        private static string GetSharePointGraphToken(string credentialSourceName)
        {
            IAuthenticationInfo authenticationInfo = AuthenticationInfoProvider.Instance.GetAuthenticationInfo(
                credentialSourceName,
                "graph");
            if (authenticationInfo.Status != AuthenticationInfoStatus.Valid)
            {
                return string.Empty;
            }
            return authenticationInfo.AuthenticationTokenAsString;
        }
    }
}
