/*
 * Checks that the root Directory level is placed and named correctly, then confirms the folder it
 * names exists and can be read before handing it to the first Folder level. A missing or
 * unreadable root is logged as a warning and the setup is skipped without throwing.
 */
using System;
using System.IO;

using Pellenex;

namespace ValvaRo.AutoDiscoveryLocations.Implementations.FileSystem
{
    internal class SetupLevelDirectory : SetupLevel
    {
        public SetupLevelDirectory() : base() { }

        public void DiscoverFolders(Collection collection)
        {
            if (PreviousLevel != null && PreviousLevel is not SetupLevelConsolidation)
                throw new Exception("A Directory must be the first level or second level after Consolidation in the setup.");

            if (IsCollectionLevel)
                throw new Exception("A Directory must not be the Collection level.");

            if (NextLevel is not SetupLevelFolder)
                throw new Exception("After Directory, the next level must be Folder.");

            // The level's Name is the root path itself; it is passed on with an empty description
            // that later Folder levels extend.
            if (string.IsNullOrWhiteSpace(Name))
                throw new Exception("A Directory must contain a UNC path.");

            if (!Directory.Exists(Name))
            {
                AutoDiscoveryLocationsLogger.Instance.Log("Directory invalid. Skipping setup", Name, Pellenex.Diagnostics.ReportLevelType.Warn);
                return;
            }

            // Reading the access control list serves as a readability probe. An access denial or
            // any other failure skips the setup, except an unsupported platform, which lets the
            // walk go on.
            try
            {
                Directory.GetAccessControl(Name);
            }
            catch (UnauthorizedAccessException)
            {
                AutoDiscoveryLocationsLogger.Instance.Log("Directory inaccessible. Skipping setup", Name, Pellenex.Diagnostics.ReportLevelType.Warn);
                return;
            }
            catch (PlatformNotSupportedException)
            {
                // The access list cannot be read on this platform; an unreadable folder shows
                // when it is listed.
            }
            catch (Exception)
            {
                AutoDiscoveryLocationsLogger.Instance.Log("Directory inaccessible or invalid. Skipping setup", Name, Pellenex.Diagnostics.ReportLevelType.Warn);
                return;
            }

            (NextLevel as SetupLevelFolder).DiscoverFolders(Name, collection, "");
        }
    }
}
