/*
 * Builds file system collections from the discovery setups in AutoDiscoveryFileSystem.txt, read
 * from the shared configuration folder or, when that path begins with "sharepoint:", through
 * SharePointManager. GetCollections is all-or-nothing: a missing config path, a setup file that
 * fails to load, any setup failing validation, or, when DiscoverOnlyWhenAllAccessible is set, any
 * inaccessible directory throws, and the manager then counts the protocol as failed and retries
 * it. Only after every setup has passed are locations discovered for all setups and their
 * collections gathered.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Common.Registry;
using ValvaRo.AutoDiscoveryLocations;
using ValvaRo.AutoDiscoveryLocations.Implementations.FileSystem;
using ValvaRo.SharePoint.SearchUtilities;
using Pellenex.Diagnostics;

namespace ValvaRo.AutoDiscoveryLocations
{
    internal class FileSystemAutoDiscovery : AutoDiscoveryBase
    {
        private readonly string _setupFileName = "AutoDiscoveryFileSystem.txt";

        public FileSystemAutoDiscovery() : base(Protocol.FileSystem)
        {
            // Protocol-specific settings win over the global ones; when both are null the base
            // defaults stay in force and the resolution log reports a built-in default.
            ResolveCollectionsUpdateRule(UserSettings.FileSystemAutoDiscoveryCollectionsUpdateRule,
                "FileSystemAutoDiscoveryCollectionsUpdateRule",
                UserSettings.AutoDiscoveryCollectionsUpdateRule);
            ResolveLocationsUpdateRule(UserSettings.FileSystemAutoDiscoveryLocationsUpdateRule,
                "FileSystemAutoDiscoveryLocationsUpdateRule",
                UserSettings.AutoDiscoveryLocationsUpdateRule);
        }

        public override bool IsDiscoveryEnabled()
        {
            return UserSettings.DiscoverFileSystemLocations;
        }

        public override IEnumerable<Collection> GetCollections()
        {
            var discoverOnlyWhenAllAccessible = UserSettings.DiscoverOnlyWhenAllAccessible;
            var fileSystemCollectionList = new List<Collection>();
            var sharedConfigPath = SharedConfig.Path;
            List<Setup> fsSetupList;

            // Check for AutoDiscoveryFileSystem.txt in SharedConfig\Path. Abort if it is not found or incorrect
            if (!string.IsNullOrWhiteSpace(sharedConfigPath))
            {
                try
                {
                    // The prefix test ignores case, so "SharePoint:" also takes the SharePoint
                    // branch, and the whole path is passed on as the folder path.
                    if (!sharedConfigPath.StartsWith("sharepoint:", StringComparison.OrdinalIgnoreCase))
                    {
                        var setupFilePath = Path.Combine(SharedConfig.Path, _setupFileName);
                        fsSetupList = SetupUtilities.LoadSetups(setupFilePath);
                    }
                    else
                    {
                        fsSetupList = SetupUtilities.LoadSetups(this.GetSetupFileStream(sharedConfigPath));
                    }
                   
                }
                catch (Exception ex)
                {
                    AutoDiscoveryLocationsLogger.Instance.Log(
                        "AutoDiscoveryFileSystem.txt failed loading",
                        ex.Message,
                        ReportLevelType.Error);
                    // The rethrown exception carries a fixed text only, so the underlying message
                    // is found in the log line above.
                    throw new Exception("AutoDiscoveryFileSystem.txt failed loading");
                }
            }
            else
            {
                AutoDiscoveryLocationsLogger.Instance.Log(
                    "Shared Config Path not found",
                    "FileSystem AutoDiscovery",
                    ReportLevelType.Error);
                throw new Exception("Shared Config Path not found for FileSystem AutoDiscovery");
            }

            // Validate loaded Setups 
            foreach (Setup fs in fsSetupList)
            {
                // Every setup is validated before any discovery starts, so one bad setup stops
                // discovery for all of them.
                string errorString = SetupUtilities.ValidateSetup(fs);
                if (!string.IsNullOrWhiteSpace(errorString))
                {
                    AutoDiscoveryLocationsLogger.Instance.Log(
                        "One or more discovery setups failed validation: " + errorString,
                        "FileSystem AutoDiscovery aborted",
                        ReportLevelType.Warning);
                    throw new Exception("One or more discovery setups failed validation: " + errorString);
                }
            }

            // Check to see if everything is accessible - if option is set
            if (discoverOnlyWhenAllAccessible)
            {
                // A separate pass, so no setup starts discovering until all directories have been
                // confirmed accessible.
                foreach (Setup fs in fsSetupList)
                {
                    if (!SetupUtilities.ValidateDirectory(fs))
                    {
                        AutoDiscoveryLocationsLogger.Instance.Log(
                            "Not all directories are accessible",
                            "FileSystem AutoDiscovery aborted",
                            ReportLevelType.Warning);
                        throw new Exception("Not all directories are accessible");
                    }
                }
            }

            // Discover Locations for each Setup
            foreach (Setup fs in fsSetupList)
            {
                // Discovery runs for every setup before any results are read;
                // GetDiscoveredLocations below takes each setup after this pass.
                fs.DiscoverLocations();
            }

            // Add all discovered locations to the list to return
            foreach (Setup fs in fsSetupList)
            {
                List<Collection> discoveredCollections = SetupUtilities.GetDiscoveredLocations(fs);
                // A null result for a setup simply adds nothing and is not treated as an error.
                if (discoveredCollections != null)
                {
                    fileSystemCollectionList.AddRange(discoveredCollections);
                }
            }
            return fileSystemCollectionList;
        }

        /// <summary>
        /// Logs and returns null on failure instead of throwing, so LoadSetups receives null and
        /// any exception it raises is caught by the load handler in GetCollections.
        /// </summary>
        private Stream GetSetupFileStream(string sharepointFolderPath)
        {
            try
            {
                Stream setupFileStream;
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
    }
}
