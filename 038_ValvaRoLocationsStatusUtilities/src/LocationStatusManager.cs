/*
 * Static helpers that sort a filing location into a LocationStatus. CheckDirectoryAvailable
 * handles file-system paths by combining a directory existence check, the drive type from
 * GetDriveType and the machine's network state. Paths with a non-file prefix are filtered out by
 * CanIdentifyStatus and labelled by GetUnidentifiableStatus; the protocol-name pair of methods
 * does the same from a protocol string. OutlookFolderAccess turns an Outlook folder's access bits
 * into a status, and FetchStatusforLoadedCollections parses the text returned by Status.Fetch.
 */
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;
using Pellenex.ValvaRo.Collections.Utilities.Outlook;

namespace ValvaRo.LocationsStatus.Utilities
{
    public static class LocationStatusManager
    {
        public static LocationStatus CheckDirectoryAvailable(string directorypath)
        {
            var result = LocationStatus.Unknown;
            // Prefixed locations such as "sharepoint:" or "outlook:" get NotSupported before any
            // disk access.
            if (!CanIdentifyStatus(directorypath))
            {
                result = LocationStatus.NotSupported;
            }
            else if (Directory.Exists(directorypath))
            {
                result = LocationStatus.ReadWrite;
            }
            else
            {
                // A directory that does not exist is classified by its drive. On a fixed disk it
                // is Missing. On a mapped or \\server path it is Unavailable while a network is up
                // and Offline when none is. A rooted path on no known drive is Offline. Removable
                // or CD-ROM drives and unrooted paths stay Unknown.
                result = LocationStatus.Unknown;
                if (PathRoot.IsPathRooted(directorypath))
                {
                    DriveType driveType = GetDriveType(directorypath);
                    bool isNetworkAvailable = NetworkInterface.GetIsNetworkAvailable();
                    if (driveType == DriveType.Fixed)
                    {
                        result = LocationStatus.Missing;
                    }
                    else if (driveType == DriveType.Network)
                    {
                        result = isNetworkAvailable ? LocationStatus.Unavailable : LocationStatus.Offline;
                    }
                    else if (driveType == DriveType.Unknown)
                    {
                        result = LocationStatus.Offline;
                    }
                }
            }
            return result;
        }

        public static LocationStatus FetchStatusforLoadedCollections(string locationGuid)
        {
            string locations = Status.Fetch(locationGuid);
            // Enum.Parse ignores case but throws ArgumentException for text that names no
            // LocationStatus member. Blank or null text returns Unknown.
            if (!string.IsNullOrWhiteSpace(locations))
                return (LocationStatus)System.Enum.Parse(typeof(LocationStatus), locations, true);
            return LocationStatus.Unknown;
        }

        public static DriveType GetDriveType(string path)
        {
            DriveType driveType = DriveType.Unknown;
            // The network test comes first: a drive that NetworkDrives reports as network, or any
            // path starting with two backslashes, counts as Network.
            if (NetworkDrives.NetworkDrive(path) || path.StartsWith(@"\\", System.StringComparison.OrdinalIgnoreCase))
            {
                driveType = DriveType.Network;
            }
            else
            {
                // Takes the first drive whose root name, e.g. "C:\", starts the path (case
                // ignored). A bare "C:" without the trailing backslash matches no drive.
                var drive = DriveInfo.GetDrives().Where(i => path.StartsWith(i.Name, System.StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                if (drive == null)
                {
                    // With no matching drive, a rooted path gives Unknown, which
                    // CheckDirectoryAvailable turns into Offline; a relative path gives
                    // NoRootDirectory.
                    driveType = PathRoot.IsPathRooted(path) ? DriveType.Unknown : DriveType.NoRootDirectory;
                }
                else
                {
                    driveType = drive.DriveType;
                }
            }
            return driveType;
        }

        private static MAPIFolder GetOutlookFolder(string path)
        {
            try
            {
                // The "Outlook:" string is first turned into a folder path, with an entry id
                // translated through Outlook, and then walked by folder name. A COM failure is
                // treated as an unreachable folder and returns null.
                return OutlookFolder.GetFolderByPath(OutlookFolder.GetPath(path));
            }
            catch (COMException)
            {
                return null;
            }
        }

        private static LocationStatus OutlookFolderAccess(string folderpath)
        {
            LocationStatus accessibilityStatus = LocationStatus.Unknown;
            bool isNetworkAvailable = NetworkInterface.GetIsNetworkAvailable();
            var folder = GetOutlookFolder(folderpath);
            try
            {
                if (folder != null)
                {
                    long allowedActions = 0;
                    // Bit 1 is tested before bit 2, so a value of 3 gives ReadWrite, 2 gives
                    // ReadOnly, and 0 or 4 gives AccessDenied.
                    const string PidTagAccess = @"http://schemas.microsoft.com/mapi/proptag/0x0FF40003";
                    allowedActions = System.Convert.ToInt64(folder.PropertyAccessor.GetProperty(PidTagAccess));
                    if ((System.Convert.ToInt32(allowedActions) & 1) == 1)
                    {
                        accessibilityStatus = LocationStatus.ReadWrite;
                    }
                    else if ((System.Convert.ToInt32(allowedActions) & 2) == 2)
                    {
                        accessibilityStatus = LocationStatus.ReadOnly;
                    }
                    else
                    {
                        accessibilityStatus = LocationStatus.AccessDenied;
                    }
                }
                else
                {
                    // A folder that could not be found is Offline only if the location is in
                    // entry-id form and no network is available. Path-form locations, or any
                    // location while a network is up, count as Missing.
                    if (IsEntryId(folderpath) && !isNetworkAvailable)
                    {
                        accessibilityStatus = LocationStatus.Offline;
                    }
                    else
                    {
                        accessibilityStatus = LocationStatus.Missing;
                    }
                }
            }
            finally
            {
                if (folder != null)
                {
                    // The folder is a COM object; it is released here even if reading its property
                    // threw.
                    Marshal.ReleaseComObject(folder);
                }
            }

            return accessibilityStatus;
        }

        private static bool IsEntryId(string path)
        {
            bool result = false;
            // A path without the "Outlook:" prefix throws. Otherwise the eight prefix characters
            // are skipped, and a remainder with no backslash counts as an entry id, e.g.
            // "Outlook:00AB" but not "Outlook:\\Mailbox\Inbox".
            if (!path.StartsWith("Outlook:", System.StringComparison.InvariantCultureIgnoreCase))
            {
                throw new System.ArgumentNullException("path");
            }
            if (!path.Substring(8).Contains("\\"))
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Yields true if the location can be status checked (file system locations)
        /// </summary>
        public static bool CanIdentifyStatus(string filingLocationPath)
        {
            // Null and each listed prefix (case ignored) give false. Anything else, including
            // plain drive or UNC paths, is treated as a file-system location.
            if (filingLocationPath == null
                    || filingLocationPath.StartsWith("json:", System.StringComparison.InvariantCultureIgnoreCase)
                        || filingLocationPath.StartsWith("sharepoint:", System.StringComparison.InvariantCultureIgnoreCase)
                        || filingLocationPath.StartsWith("pw:", System.StringComparison.InvariantCultureIgnoreCase)
                        || filingLocationPath.StartsWith("outlook:", System.StringComparison.InvariantCultureIgnoreCase)
                        || filingLocationPath.StartsWith("viewPoint:", System.StringComparison.InvariantCultureIgnoreCase)
                        || filingLocationPath.StartsWith("quatator:", System.StringComparison.InvariantCultureIgnoreCase)
                        || filingLocationPath.StartsWith("synergy:", System.StringComparison.InvariantCultureIgnoreCase)
                )
            {
                return false;
            }
            else
                return true;

        }


        public static LocationStatus GetUnidentifiableStatus(string filingLocationPath)
        {
            // Labels the prefixes that CanIdentifyStatus rejects, e.g. "JSON:x" and "sharepoint:x"
            // both give Sharepoint. "outlook:" has no label here and, like unprefixed paths,
            // returns Unknown.
            if (filingLocationPath is null)
                return LocationStatus.NoStatus;
            if (filingLocationPath.StartsWith("json:", System.StringComparison.OrdinalIgnoreCase) || filingLocationPath.StartsWith("sharepoint:", System.StringComparison.OrdinalIgnoreCase))
                return LocationStatus.Sharepoint;
            if (filingLocationPath.StartsWith("pw:", System.StringComparison.OrdinalIgnoreCase))
                return LocationStatus.ProjectWise;
            if (filingLocationPath.StartsWith("viewpoint:", System.StringComparison.OrdinalIgnoreCase))
                return LocationStatus.Viewpoint;
            if (filingLocationPath.StartsWith("quatator:", System.StringComparison.OrdinalIgnoreCase))
                return LocationStatus.Quatator;
            if (filingLocationPath.StartsWith("synergy:", System.StringComparison.OrdinalIgnoreCase))
                return LocationStatus.Synergy;
            return LocationStatus.Unknown;
        }

        /// <summary>
        /// Yields true if the status of a location with the given protocol can be checked
        /// </summary>
        public static bool CanIdentifyStatusFromProtocol(string protocol)
        {
            if (protocol is null)
                return false;
            // Matching ignores case via the invariant culture. Every listed name, "filesystem"
            // included, returns false, and any other name returns true.
            switch (protocol.ToLowerInvariant())
            {
                case "json":
                case "sharepoint":
                case "filesystem":
                case "pw":
                case "projectwise":
                case "outlook":
                case "synergy":
                case "procore":
                case "viewpoint":
                case "quatator":
                case "onedrive":
                case "teams":
                case "huddle":
                    return false;
                default:
                    return true;
            }
        }

        public static LocationStatus GetUnidentifiableStatusFromProtocol(string protocol)
        {
            if (protocol is null)
                return LocationStatus.Unknown;
            // Maps protocol names to labels: "json" shares Sharepoint and "pw" shares ProjectWise.
            // "outlook" and unlisted names give Unknown, and null also gives Unknown rather than
            // the NoStatus of the path-based method.
            switch (protocol.ToLowerInvariant())
            {
                case "json":
                case "sharepoint":
                    return LocationStatus.Sharepoint;
                case "pw":
                case "projectwise":
                    return LocationStatus.ProjectWise;
                case "viewpoint":
                    return LocationStatus.Viewpoint;
                case "quatator":
                    return LocationStatus.Quatator;
                case "synergy":
                    return LocationStatus.Synergy;
                case "teams":
                    return LocationStatus.Teams;
                case "huddle":
                    return LocationStatus.Huddle;
                case "onedrive":
                    return LocationStatus.OneDrive;
                case "procore":
                    return LocationStatus.Procore;
                case "filesystem":
                    return LocationStatus.FileSystem;
                default:
                    return LocationStatus.Unknown;
            }

        }

        
    }
}
