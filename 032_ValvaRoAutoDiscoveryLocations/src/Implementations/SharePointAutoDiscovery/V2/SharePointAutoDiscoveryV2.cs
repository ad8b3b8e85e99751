/*
 * Runs one SharePoint auto-discovery pass and returns the collections it finds. It loads the
 * setups from the shared config location and validates all of them before any search runs. It then
 * builds the tenant hierarchy once, lets every setup discover against that same hierarchy, and
 * gathers each setup's collections. The counters and times in Stats are reset at the start and
 * logged at the end.
 */
using Common.Registry;
using ValvaRo.SharePoint.SearchUtilities;
using Pellenex.Diagnostics;
using System;
using System.Collections.Generic;
using System.IO;

namespace ValvaRo.AutoDiscoveryLocations.Implementations.SharePointAutoDiscovery.V2
{
    static class SharePointAutoDiscoveryV2
    {
        private static readonly string _setupFileName = "AutoDiscoverySharePoint.txt";

        /// <summary>
        /// Throws when the shared config path is blank, or when a setup fails validation. In the
        /// validation case the message is that setup's error text, and no search has run yet.
        /// </summary>
        public static IEnumerable<Collection> GetCollections()
        {
            Stats.Reset();
            Stats.StartTime = DateTime.Now;
            //The shared config path can be regular drive or an sp drive
            List<Collection> collections = new List<Collection>();
            var sharedpath = SharedConfig.Path;
            List<Setup> setups;
            if (!string.IsNullOrWhiteSpace(sharedpath))
            {
                // A path starting with "sharepoint:", in any case, is read through
                // SharePointManager. Any other non-blank path is treated as a folder on disk that
                // holds AutoDiscoverySharePoint.txt.
                if (!sharedpath.StartsWith("sharepoint:", StringComparison.OrdinalIgnoreCase))
                {
                    setups = SetupUtilities.LoadSetups(Path.Combine(SharedConfig.Path, _setupFileName));
                }
                else
                {
                    setups = SetupUtilities.LoadSetups(GetSetupFileStream(sharedpath));
                }
            }
            else
            {
                AutoDiscoveryLocationsLogger.Instance.Log("Shared Config Path not found", "SharePoint AutoDiscovery", ReportLevelType.CriticalError);
                throw new Exception("Shared Config Path not found for SharePoint AutoDiscovery");
            }
            foreach (var setup in setups)
            {
                var errors = SetupUtilities.ValidateSetup(setup);
                if (!string.IsNullOrWhiteSpace(errors))
                {
                    throw new Exception(errors);
                }
            }

            // One hierarchy is searched for all setups. Pattern-matching time is measured apart
            // from querying and building.
            var sharePointHierarchy = SharePointHierarchyUtilities.SearchAndBuildHierarchy();

            Stats.PatternMatchingStartTime = DateTime.Now;
            foreach (var setup in setups)
            {
                setup.DiscoverLocations(sharePointHierarchy);
            }
            Stats.PatternMatchingEndTime = DateTime.Now;

            // Collections are appended in setup order.
            foreach (var setup in setups)
            {
                var discoverdLocations = SetupUtilities.GetDiscoveredLocations(setup);
                collections.AddRange(discoverdLocations);
            }
            Stats.EndTime = DateTime.Now;

            var statString = $"RootSiteQueries:{Stats.RootSiteQueries} SubsiteQueries:{Stats.SubsiteQueries} DocLibQueries:{Stats.DocLibQueries} FolderQueries:{Stats.FolderQueries} TotalQueries:{Stats.TotalQueries}" + Environment.NewLine +
                $"Hierarchy-RS:{Stats.RootSiteCount} SS:{Stats.SubsiteCount} DL:{Stats.DocLibCount} F:{Stats.FolderCount}" + Environment.NewLine +
                $"Querying:{(Stats.QueryingEndTime - Stats.QueryingStartTime).TotalSeconds} Building:{(Stats.HierarchyBuildingEndTime - Stats.HierarchyBuildingStartTime).TotalSeconds} Discovering:{(Stats.PatternMatchingEndTime - Stats.PatternMatchingStartTime).TotalSeconds}" +
                $"Total Runtime:{(Stats.EndTime - Stats.StartTime).TotalSeconds}";

            AutoDiscoveryLocationsLogger.Instance.Log("SharePoint AutoDiscovery Stats", statString, ReportLevelType.Info);

            return collections;
        }

        /// <summary>
        /// Returns the setup file's stream from the given SharePoint folder, or logs a critical
        /// error and returns null if fetching throws.
        /// </summary>
        private static Stream GetSetupFileStream(string sharepointFolderPath)
        {
            //if the setup file is not found in the sharepoint doc lib, it is safe to say that no new connections are made for AD
            try
            {
                Stream setupFileStream;
                new SharePointManager().GetFileStream(sharepointFolderPath, _setupFileName, out setupFileStream);
                return setupFileStream;
            }
            catch (Exception ex)
            {
                AutoDiscoveryLocationsLogger.Instance.Log("Error in retrieving the file: " + _setupFileName, ex, ReportLevelType.CriticalError);
            }
            return null;
        }
    }
}
