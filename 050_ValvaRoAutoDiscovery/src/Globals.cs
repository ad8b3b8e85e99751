/*
 * Builds the folder layout the discovery tool reads and writes, and holds process-wide switches
 * and settings in static properties. Two roots are set at run time: OutputDirectory, which anchors
 * the local output tree, and CentralDiscoveryDirectory, which anchors the central tree. Every
 * other path property is recomputed on each read by joining fixed folder or file names onto one of
 * those roots or onto another derived path. Both roots must therefore be set before any derived
 * path is read.
 */
using System.IO;
using ValvaRo.SharePoint.REST;

namespace ValvaRo.AutoDiscovery
{
    public static class Globals
    {
        /// <summary>
        /// Plain static switches shared by every caller in the process; they read false until
        /// something assigns them.
        /// </summary>
        public static bool WriteLocationsInJsonFormat { get; set; }
        public static bool DiscoverFollowedSitesOnly { get; set; }

        /// <summary>
        /// Root of the local tree: every path built from the Teams, SharePoint, FileSystem,
        /// OneDrive, ProjectWise and CentralDiscovery output folders hangs off this value, and
        /// Path.Combine throws ArgumentNullException if it is still null when one of them is read.
        /// </summary>
        public static string OutputDirectory { get; set; }
        /// <summary>
        /// Root of the central tree, used only by the Central* paths and the appsettings.json path
        /// below.
        /// </summary>
        public static string CentralDiscoveryDirectory { get; set; }

        /// <summary>
        /// Getters like this rebuild the path on every read, so reassigning OutputDirectory moves
        /// all derived folders at once; with OutputDirectory "C:\Out" this yields "C:\Out\Teams".
        /// </summary>
        public static string TeamsOutputDirectory { get { return Path.Combine(OutputDirectory, "Teams"); } }
        public static string TeamsChatFilingOutputDirectory { get { return Path.Combine(TeamsOutputDirectory, "ChatsFilingTests"); } }

        public static string SharePointOutputDirectory { get { return Path.Combine(OutputDirectory, "SharePoint"); } }

        /// <summary>
        /// Metadata is nested inside the SharePoint folder, so with OutputDirectory "C:\Out" its
        /// logs land in "C:\Out\SharePoint\Metadata\Logs".
        /// </summary>
        public static string MetadataOutputDirectory { get { return Path.Combine(SharePointOutputDirectory, "Metadata"); } }

        public static string FileSystemOutputDirectory { get { return Path.Combine(OutputDirectory, "FileSystem"); } }

        public static string OneDriveOutputDirectory { get { return Path.Combine(OutputDirectory, "OneDrive"); } }
        public static string ProjectWiseOutputDirectory { get { return Path.Combine(OutputDirectory, "ProjectWise"); } }
        public static string CentralDiscoveryOutputDirectory { get { return Path.Combine(OutputDirectory, "CentralDiscovery"); } }

        public static string TeamsCollectionsDirectory { get { return Path.Combine(TeamsOutputDirectory, "Collections"); } }
        public static string SharePointCollectionsDirectory { get { return Path.Combine(SharePointOutputDirectory, "Collections"); } }
        public static string FileSystemCollectionsDirectory { get { return Path.Combine(FileSystemOutputDirectory, "Collections"); } }
        public static string OneDriveCollectionsDirectory { get { return Path.Combine(OneDriveOutputDirectory, "Collections"); } }

        public static string TeamsLogsDirectory { get { return Path.Combine(TeamsOutputDirectory, "Logs"); } }
        public static string SharePointLogsDirectory { get { return Path.Combine(SharePointOutputDirectory, "Logs"); } }
        public static string FileSystemLogsDirectory { get { return Path.Combine(FileSystemOutputDirectory, "Logs"); } }
        public static string OneDriveLogsDirectory { get { return Path.Combine(OneDriveOutputDirectory, "Logs"); } }
        public static string MetadataLogsDirectory { get { return Path.Combine(MetadataOutputDirectory, "Logs"); } }
        public static string ProjectWiseLogsDirectory { get { return Path.Combine(ProjectWiseOutputDirectory, "Logs"); } }
        public static string CentralDiscoveryLogsDirectory { get { return Path.Combine(CentralDiscoveryOutputDirectory, "Logs"); } }

        /// <summary>
        /// Settings file path inside the central root, not the local output tree.
        /// </summary>
        public static string CentralDiscoveryAppSettingsFilename { get { return Path.Combine(CentralDiscoveryDirectory, "appsettings.json"); } }

        public static string CentralSharePointDiscoveryDirectory { get { return Path.Combine(CentralDiscoveryDirectory, "SharePoint"); } }
        public static string CentralSharePointDiscoveryCollectionsDirectory { get { return Path.Combine(CentralSharePointDiscoveryDirectory, "Collections"); } }
        public static string CentralSharePointDiscoveryAuthDirectory { get { return Path.Combine(CentralSharePointDiscoveryDirectory, "Auth"); } }
        /// <summary>
        /// Token file sits in the Auth folder beneath the central SharePoint folder.
        /// </summary>
        public static string CentralSharePointDiscoveryAuthTokenFilename { get { return Path.Combine(CentralSharePointDiscoveryAuthDirectory, "Token.bin"); } }

        public static string CentralFileSystemDiscoveryDirectory { get { return Path.Combine(CentralDiscoveryDirectory, "FileSystem"); } }
        public static string CentralFileSystemDiscoveryCollectionsDirectory { get { return Path.Combine(CentralFileSystemDiscoveryDirectory, "Collections"); } }

        public static string CentralProjectWiseDiscoveryDirectory { get { return Path.Combine(CentralDiscoveryDirectory, "ProjectWise"); } }
        public static string CentralProjectWiseDiscoveryCollectionsDirectory { get { return Path.Combine(CentralProjectWiseDiscoveryDirectory, "Collections"); } }
        /// <summary>
        /// Both cache log folders are built from the local ProjectWise logs folder, not from the
        /// central ProjectWise folder grouped just above them.
        /// </summary>
        public static string ProjectWiseUserCacheLogsDirectory { get { return Path.Combine(ProjectWiseLogsDirectory, "UserCache"); } }
        public static string ProjectWiseLocationCacheLogsDirectory { get { return Path.Combine(ProjectWiseLogsDirectory, "LocationCache"); } }

        /// <summary>
        /// Starts with a fresh instance, so readers get a usable object before any assignment.
        /// </summary>
        public static Settings Settings { get; set; } = new Settings();
    }
}
