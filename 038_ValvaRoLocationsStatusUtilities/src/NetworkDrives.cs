namespace ValvaRo.LocationsStatus.Utilities
{
    using ValvaRo.Common.Native;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Handling Network drives.
    /// </summary>
    public static class NetworkDrives
    {
        /// <summary>
        /// List that holds network drive letters.
        /// </summary>
        private static Dictionary<string, string> expandedDrives = new Dictionary<string, string>();

        /// <summary>
        /// Holds a value stating, If drives has been expanded.
        /// </summary>
        private static bool drivesExpanded = false;

        /// <summary>
        /// Expands the network drives
        /// </summary>
        public static void ExpandNetworkDrives()
        {
            var drives = DriveInfo.GetDrives();

            // Only entries not already present are added; a letter remapped to a new path throws
            // on Add because the key exists.
            foreach (var drive in drives)
            {
                if (drive.DriveType.Equals(DriveType.Network))
                {
                    var networkpath = new StringBuilder(255);
                    int result = Wrappers.WNetGetConnection(drive.Name.Replace("\\", string.Empty), networkpath);
                    if (result == 0)
                    {
                        System.Collections.Generic.KeyValuePair<string, string> tempdrive = new KeyValuePair<string, string>(drive.Name.Trim('\\'), networkpath.ToString());
                        if (!expandedDrives.Contains(tempdrive))
                        {
                            expandedDrives.Add(drive.Name.Trim('\\'), networkpath.ToString());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get the drive path from UNC path.
        /// </summary>
        /// <param name="uncPath"> Network path need to find.</param>
        /// <returns>Drive path</returns>
        public static string GetDrivePath(string uncPath)
        {
            // Drives are read once per process, so drives mapped later are never seen.
            if (!drivesExpanded)
            {
                ExpandNetworkDrives();
                drivesExpanded = true;
            }
            // The longest matching network path wins, so a drive on a share's subfolder beats one
            // on the share root.
            var matchedDrive = expandedDrives.Where(key => uncPath.StartsWith(key.Value, StringComparison.OrdinalIgnoreCase) && (uncPath.Length == key.Value.Length || key.Value.EndsWith("\\", StringComparison.Ordinal) || uncPath[key.Value.Length] == '\\')).OrderByDescending(key1 => key1.Value.Length).FirstOrDefault();
            if (matchedDrive.Key != null)
            {
                // Replaces every case-insensitive occurrence of the share path, not just the
                // leading one.
                uncPath = uncPath.Replace(matchedDrive.Value, matchedDrive.Key, StringComparison.OrdinalIgnoreCase);
            }
            return uncPath;
        }

        /// <summary>
        /// Get UNC path from drive path.
        /// </summary>
        /// <param name="drivePath">Drive path need to find.</param>
        /// <returns>UNC path</returns>
        public static string GetUncPath(string drivePath)
        {
            if (!drivesExpanded)
            {
                ExpandNetworkDrives();
                drivesExpanded = true;
            }

            // The text before the first backslash is taken as the drive, e.g. "Z:" from
            // "Z:\Mail\Store.pst".
            string[] letters = drivePath.Split('\\');
            string driveletter = letters[0];

            var matchedDrive = expandedDrives.Where(key => driveletter.Equals(key.Key, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            if (matchedDrive.Key != null)
            {
                // Case-sensitive replace of every occurrence of the drive text with its network
                // path.
                drivePath = drivePath.Replace(driveletter, matchedDrive.Value);
            }
            return drivePath;
        }

        /// <summary>
        /// Used to find whether the item folder is network folder OR not 
        /// </summary>
        /// <param name="uncPath">Folder name of the object.</param>
        /// <returns>return network folder status.</returns>
        public static bool NetworkDrive(string uncPath)
        {
            // True when some mapped drive covers the path, that is when the conversion changed the
            // upper-cased path.
            return !GetDrivePath(uncPath.ToUpperInvariant()).Equals(uncPath.ToUpperInvariant());
        }

        /// <summary>
        /// Extension Method to replace string by ignoring the case
        /// </summary>
        /// <param name="originalString">original string from the path</param>
        /// <param name="oldValue">the network drive path</param>
        /// <param name="newValue">the local drive path</param>
        /// <param name="comparisonType">Ignoring the case Sensetive or InSensetive</param>
        /// <returns>the local folder</returns>
        private static string Replace(this string originalString, string oldValue, string newValue, StringComparison comparisonType)
        {
            int startIndex = 0;
            while (true)
            {
                startIndex = originalString.IndexOf(oldValue, startIndex, comparisonType);

                if (startIndex == -1)
                    break;

                // Search resumes after the inserted text, so a replacement that contains the old
                // value is not replaced again.
                originalString = originalString.Substring(0, startIndex) + newValue + originalString.Substring(startIndex + oldValue.Length);

                startIndex += newValue.Length;
            }

            return originalString;
        }
    }
}
