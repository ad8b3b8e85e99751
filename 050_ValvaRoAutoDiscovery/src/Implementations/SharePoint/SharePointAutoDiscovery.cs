/*
 * Runs discovery for a batch of parsed setups against Microsoft Graph and reports progress through
 * a BackgroundWorker. RunAutoDiscovery may first fetch a bearer token. GetCollectionsAsync then
 * builds one Graph client, attaches it to every setup, runs the setups one after another, merges
 * the collections they found and writes them out. Progress figures come from the shared static
 * Statistics counters, read before and after each setup to get that setup's share. Any exception
 * ends the run with a log entry and a 0% progress report.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Common.Registry;
using ValvaRo.Authentication;
using ValvaRo.AutoDiscovery.Implementations.SharePoint;
using ValvaRo.AutoDiscovery.Utilities;
using ValvaRo.SharePoint.SearchUtilities;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Logger = ValvaRo.AutoDiscovery.Utilities.Logger;
using UserSettings = Common.Registry.UserSettings;
using Pellenex.Diagnostics;
using Collection = ValvaRo.AutoDiscovery.DataComponents.Collection;
using SharePointManager = ValvaRo.SharePoint.SearchUtilities.SharePointManager;

namespace ValvaRo.AutoDiscovery.Implementations.SharePoint
{
    internal class SharePointAutoDiscovery
    {
        /// <summary>
        /// Bearer token read by the delegate authentication provider. When it is null or empty, the
        /// token-less client factory is used instead.
        /// </summary>
        private string _token = null;

        public async Task RunAutoDiscovery(BackgroundWorker worker, List<Setup> setupList, string rootSite = null)
        {
            try
            {
                if (string.IsNullOrEmpty(rootSite) == false)
                {
                    // Without a root site, no token is fetched and the token-less client path is
                    // taken.
                    this._token = GetSharePointGraphToken(rootSite);
                }

                await GetCollectionsAsync(worker, setupList);
            }
            catch (Exception exception)
            {
                // An exception from any setup stops the whole batch. Setups that had already
                // finished are not written out either, because writing happens only after all of
                // them.
                Logger.Log(LogProtocol.SharePoint, exception);
                PerformanceCheckerLogger.Instance.Log("Error Encountered", exception, ReportLevelType.Err);
                // Reports 0% with no user state object, unlike the 50% and 100% reports.
                worker.ReportProgress(0);
            }
        }

        // method called when not in preview mode
        private async Task GetCollectionsAsync(BackgroundWorker worker, List<Setup> setupList)
        {
            AppConfig appConfig = new AppConfig();

            List<Collection> sharePointCollectionList = new List<Collection>();

            GraphServiceClient graphServiceClient;

            // use the old version if no token

            // This is done so that we do not foce new installations to migrate to Entra ID for authentication.
            if (string.IsNullOrEmpty(_token))
            {
                graphServiceClient = GraphClientFactory.GetGraphServiceClient(appConfig.ClientId, appConfig.Authority, appConfig.Scopes, TimeSpan.FromHours(1));
            }
            else
            {
                // use new client and auth method
                var httpClient = Microsoft.Graph.GraphClientFactory.Create(finalHandler: new System.Net.Http.HttpClientHandler());
                // Uses the timeout from user settings, in seconds, when it is set, and five
                // minutes otherwise.
                if (UserSettings.GraphAPITimeOutSeconds != null)
                {
                    httpClient.Timeout = TimeSpan.FromSeconds((double)UserSettings.GraphAPITimeOutSeconds);
                }
                else
                {
                    httpClient.Timeout = TimeSpan.FromMinutes(5);
                }

                // The header is built from _token on each request, so every call in the run uses
                // the same stored token.
                graphServiceClient = new GraphServiceClient(httpClient, new DelegateAuthenticationProvider(requestMessage =>
                {
                    requestMessage.Headers.Add("Authorization", new AuthenticationHeaderValue("Bearer", _token).ToString());
                    return Task.FromResult(0);
                }), UserSettings.GraphBaseUrl);
            }

            foreach (Setup setup in setupList)
            {
                // Replaces whatever client the levels were built with during loading.
                setup.AddGraphServiceClient(graphServiceClient);
            }

            // Makes a minimal authenticated call, selecting only the id, before any discovery. An
            // authentication or connection failure therefore surfaces before the statistics start.
            await graphServiceClient.Me.GetAsync(r => r.QueryParameters.Select = new[] { "id" });

            Statistics.SharePoint_DiscoveryStartTime = DateTime.Now;

            foreach (Setup setup in setupList)
            {
                Statistics.SharePoint_SetupDiscoveryStartTime = DateTime.Now;
                // Takes a snapshot of the query and location counters so the 50% report can show
                // only this setup's share. For example, 120 queries before and 150 after gives
                // TotalQueries 30.
                Statistics.SharePoint_SetupInitialQueryCount = Statistics.SharePoint_SiteQueries + Statistics.SharePoint_DocLibQueries + Statistics.SharePoint_FolderQueries;
                Statistics.SharePoint_SetupInitialLocationsDiscovered = Statistics.SharePoint_LocationsDiscovered;

                // Each setup is awaited before the next one starts, so setups never overlap and
                // the snapshot deltas stay accurate.
                await setup.DiscoverLocations(worker);

                SharePointUserState userState = new SharePointUserState
                {
                    LocationsDiscovered = Statistics.SharePoint_LocationsDiscovered - Statistics.SharePoint_SetupInitialLocationsDiscovered,
                    TotalQueries = Statistics.SharePoint_SiteQueries + Statistics.SharePoint_DocLibQueries + Statistics.SharePoint_FolderQueries - Statistics.SharePoint_SetupInitialQueryCount,
                    TotalTimeElapsed = (DateTime.Now - Statistics.SharePoint_SetupDiscoveryStartTime).TotalSeconds
                };

                worker.ReportProgress(50, userState);
            }

            // gather up all the collections (from the consolidation setup lines or all the sites)
            // into one collection list
            foreach (Setup setup in setupList)
            {
                List<Collection> discoveredLocations = SetupUtilities.GetDiscoveredLocations(setup);
                // A setup whose levels never assigned a collection list contributes nothing.
                if (discoveredLocations != null)
                {
                    sharePointCollectionList.AddRange(discoveredLocations);
                }

            }

            // Both files are written only after every setup has finished.
            CollectionWriter.WriteCollectionsToFile(sharePointCollectionList);

            CollectionWriter.WriteUniqueDocLibIdsToFile(sharePointCollectionList);

            // The final totals are cumulative over the whole batch, measured from
            // DiscoveryStartTime.
            SharePointUserState state = new SharePointUserState
            {
                StartTime = Statistics.SharePoint_DiscoveryStartTime,
                LocationsDiscovered = Statistics.SharePoint_LocationsDiscovered,
                SiteQueries = Statistics.SharePoint_SiteQueries,
                DocLibQuieries = Statistics.SharePoint_DocLibQueries,
                FolderQueries = Statistics.SharePoint_FolderQueries,
                SiteLevelIssues = Statistics.SharePoint_SiteLevelIssues,
                DocLibLevelIssues = Statistics.SharePoint_DocLibLevelIssues,
                FolderLevelIssues = Statistics.SharePoint_FolderLevelIssues,
                ItemsNotFound = Statistics.SharePoint_ItemsNotFound
            };

            worker.ReportProgress(100, state);
        }

        /// <summary>
        /// Returns null when the file cannot be read; the exception is logged rather than rethrown.
        /// The file name is fixed, and only the folder varies.
        /// </summary>
        public static Stream GetSetupFileStream(string sharepointFolderPath)
        {
            Stream filestream = null;
            try
            {
                SharePointManager manager = new SharePointManager();
                manager.GetFileStream(sharepointFolderPath, "AutoDiscoverySharePoint.txt", out filestream);
            }
            catch (Exception exception)
            {
                Logger.Log(LogProtocol.SharePoint, exception);
            }

            return filestream;
        }


        private static string GetSharePointGraphToken(string credentialSourceName)
        {
            // Returns an empty string when authentication does not succeed, which
            // GetCollectionsAsync treats the same as having no token.
            IAuthenticationInfo authInfo = AuthenticationInfoProvider.Instance.GetAuthenticationInfo(credentialSourceName, "graph");

            if (authInfo.Status != AuthenticationInfoStatus.Success)
            {
                return string.Empty;
            }

            return authInfo.AuthenticationTokenAsString;
        }

    }

    /// <summary>
    /// Payload passed to ReportProgress. Per-setup reports fill LocationsDiscovered, TotalQueries
    /// and TotalTimeElapsed, the final report and GetSharePointUserState fill the cumulative
    /// counters, and PreviewLocation is set only when a location is supplied.
    /// </summary>
    internal class SharePointUserState
    {
        public DateTime StartTime { get; set; }
        public int LocationsDiscovered { get; set; }
        public int SiteQueries { get; set; }
        public int DocLibQuieries { get; set; }
        public int FolderQueries { get; set; }

        public int SiteLevelIssues { get; set; }
        public int DocLibLevelIssues { get; set; }
        public int FolderLevelIssues { get; set; }

        public int ItemsNotFound { get; set; }

        public PreviewLocation PreviewLocation { get; set; }

        public double TotalQueries { get; set; }
        public double TotalTimeElapsed { get; set; }

        public SharePointUserState()
        {
        }

        public SharePointUserState(PreviewLocation location)
        {
            this.PreviewLocation = location;
        }
    }
}
