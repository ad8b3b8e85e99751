/*
 * Walks the folder trees described by a list of setups, gathers the collections they yield and
 * writes them out. Every setup finishes its discovery before any collection is gathered, because
 * collection lists are created only while folders are walked. The start time goes into the shared
 * Statistics, which progress reports copy from. Any exception stops the whole run before anything
 * is written; it is logged, and progress 0 is reported in place of 100.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

using ValvaRo.AutoDiscovery.DataComponents;
using ValvaRo.AutoDiscovery.Utilities;

namespace ValvaRo.AutoDiscovery.Implementations.FileSystem
{
    internal class FileSystemAutoDiscovery
    {
        public async Task RunAutoDiscovery(BackgroundWorker worker, List<Setup> setupList)
        {
            try
            {
                // The worker is passed through to each level so that every discovered location and
                // directory error can report progress as it happens.
                await GetCollectionsAsync(worker, setupList);
            }
            catch (Exception e)
            {
                Logger.Log(LogProtocol.FileSystem, e);
                worker.ReportProgress(0);
            }
        }

        private async Task GetCollectionsAsync(BackgroundWorker worker, List<Setup> setupList)
        {
            var fileSystemCollectionList = new List<Collection>();

            Statistics.FileSystem_DiscoveryStartTime = DateTime.Now;

            foreach (var setup in setupList)
            {
                await setup.DiscoverLocations(worker);
            }

            foreach (var setup in setupList)
            {
                // Returns null for a setup that found nothing, so that setup adds no collections.
                var discoveredCollections = SetupUtilities.GetDiscoveredLocations(setup);
                if (discoveredCollections != null)
                {
                    fileSystemCollectionList.AddRange(discoveredCollections);
                }
            }

            Logger.Log(LogProtocol.FileSystem, "Writing Collections from Directory: " + Globals.CentralFileSystemDiscoveryCollectionsDirectory);
            foreach (var col in fileSystemCollectionList)
            {
                Logger.Log(LogProtocol.FileSystem, col.Name + ", Locations: " + col.Locations.Count);
            }

            // Only collections that hold at least one location reach this list, because the levels
            // that build them skip empty ones.
            CollectionWriter.WriteCollectionsToFile(fileSystemCollectionList);

            worker.ReportProgress(100);
        }
    }
}
