/*
 * Confirms that the configured path exists and that its access list can be read, then hands the
 * path to the next Folder level to start the walk. A missing or unreadable path raises a
 * Statistics counter and reports progress with a state snapshot instead of throwing. Only a broken
 * chain structure throws.
 */
using System;
using System.ComponentModel;
using System.IO;

using ValvaRo.AutoDiscovery.DataComponents;

namespace ValvaRo.AutoDiscovery.Implementations.FileSystem
{
    internal class SetupLevelDirectory : SetupLevel
    {
        public SetupLevelDirectory()
        {
        }

        /// <summary>
        /// The collection is null when this is the first level and is passed on unchanged. The walk
        /// starts at this level's name with an empty description.
        /// </summary>
        public void DiscoverFolders(Collection collection, BackgroundWorker worker)
        {
            if (PreviousLevel != null && !(PreviousLevel is SetupLevelConsolidation))
            {
                throw new Exception("A Directory must be the first level or second level after Consolidation in the setup.");
            }
            if (IsCollectionLevel)
            {
                throw new Exception("A Directory must not be the Collection level.");
            }
            if (!(NextLevel is SetupLevelFolder))
            {
                throw new Exception("After Directory, the next level must be Folder.");
            }
            if (string.IsNullOrWhiteSpace(Name))
            {
                throw new Exception("A Directory must contain a UNC path.");
            }

            // A missing path counts as invalid and ends this setup's walk without error.
            if (!Directory.Exists(Name))
            {
                Statistics.FileSystem_InvalidDirectories++;
                worker.ReportProgress(1, GetFileSystemUserState());
                return;
            }

            try
            {
                // Reading the access list is only a probe: denied access counts as inaccessible,
                // while any other failure except an unsupported platform counts as invalid.
                Directory.GetAccessControl(Name);
            }
            catch (UnauthorizedAccessException)
            {
                Statistics.FileSystem_InaccessibleDirectories++;
                worker.ReportProgress(1, GetFileSystemUserState());
                return;
            }
            catch (PlatformNotSupportedException)
            {
                // The access list cannot be read on this platform; an unreadable folder shows
                // when it is listed.
            }
            catch (Exception)
            {
                Statistics.FileSystem_InvalidDirectories++;
                worker.ReportProgress(1, GetFileSystemUserState());
                return;
            }

            (NextLevel as SetupLevelFolder).DiscoverFolders(Name, collection, "", worker);
        }
    }
}
