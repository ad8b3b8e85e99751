/*
 * Collects up to three paths from the text boxes and checks that they share one URI scheme, which
 * also sets the static ProtocolType. It then builds, for each path, a list of (segment, level
 * type) pairs in the static PathData. File paths are split on backslashes around a shared
 * directory prefix; SharePoint paths are parsed into site, document library and folder levels.
 * Once every check passes, the paths are cached in CachedPaths, this window closes and the setup
 * creation window opens. Any failed check logs an error, shows a message and leaves the window
 * open.
 */
using ValvaRo.AutoDiscovery.Utilities;
using ValvaRo.SharePoint.REST;
using Pellenex.Diagnostics;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using ValvaRo.AutoDiscovery.DataComponents;

namespace ValvaRo.AutoDiscovery
{
    public partial class AutoDiscoveryPathsWindow : Window
    {
        /// <summary>
        /// Set only at the end of a fully validated Next click, to the non-empty entered paths in
        /// text-box order.
        /// </summary>
        public static string[] CachedPaths { get; set; }

        /// <summary>
        /// One list per accepted path, in the same order as CachedPaths. Each list begins with an
        /// empty Consolidation entry, followed by that path's levels from outermost to innermost.
        /// </summary>
        public static List<List<Tuple<string, Implementations.SharePoint.SetupLevelType>>> PathData;

        /// <summary>
        /// Stays null until ValidatePathsProtocols succeeds. After that it is FileSystem for the
        /// "file" scheme and SharePoint for any other scheme.
        /// </summary>
        public static Protocol? ProtocolType { get; set; } = null;

        public AutoDiscoveryPathsWindow()
        {
            InitializeComponent();
            // Each new window replaces the static list, so data built by an earlier window is
            // discarded.
            PathData = new List<List<Tuple<string, Implementations.SharePoint.SetupLevelType>>>();
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            // Blank boxes are dropped but order is kept, so filling only Path1 and Path3 yields a
            // two-element array.
            var writtenPaths = new string[] { Path1.Text, Path2.Text, Path3.Text };

            //Check for incomplete paths
            var paths = writtenPaths.Where(x => !string.IsNullOrEmpty(x)).ToArray();
            if (!paths.Any())
            {
                SetupBuilderLogger.Instance.Log("AutoDiscoveryPathsWindow error", "No paths are found", ReportLevelType.Error);
                MessageBox.Show("Please enter a minimum of 1 path.", "Warning", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // Uri and FileInfo constructors and SharePoint parsing can throw on malformed text.
            // The catch below reports the message and keeps the window open.
            try
            {
                //Check validity of paths based on protocol
                if (!ValidatePathsProtocols(paths))
                {
                    SetupBuilderLogger.Instance.Log("AutoDiscoveryPathsWindow error", "Paths added do not share the same scheme", ReportLevelType.Error);
                    MessageBox.Show("Please make sure all paths share the same scheme.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                // Cleared only after the scheme check, so results from a previous click never mix
                // with this one.
                PathData.Clear();

                switch (ProtocolType)
                {
                    //Windows file paths
                    case Protocol.FileSystem:
                        //Validate file paths common levels and establish the levels for each path
                        if (!ArePathLevelsEqual(paths))
                        {
                            SetupBuilderLogger.Instance.Log("AutoDiscoveryPathsWindow error", "Paths added do not have the same number of levels", ReportLevelType.Error);
                            MessageBox.Show("Paths entered do not have the same number of levels.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                            return;
                        }

                        if (!ValidatePathDirectories(paths))
                        {
                            SetupBuilderLogger.Instance.Log("AutoDiscoveryPathsWindow error", "Paths added do not share the same directory", ReportLevelType.Error);
                            MessageBox.Show("Please make sure all paths share the same directory.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                            return;
                        }

                        var directoryEndIndex = 1; // By default, for a single path, it's always directory then folders
                        // With one path, the first segment alone is the directory: "C:\a\b" gives
                        // Directory "C:\" and Folders "a" and "b".
                        if (paths.Length > 1)
                            directoryEndIndex = GetDirectoryEndIndex(paths);

                        foreach (var path in paths)
                        {
                            // Every path uses the same directoryEndIndex, so all lists share the
                            // same Directory/Folder layout.
                            PathData.Add(GetFileSystemPathMetaData(path, directoryEndIndex));
                        }

                        break;

                    //Sharepoint paths
                    case Protocol.SharePoint:

                        //check domain matches
                        if (!ValidatePathTenants(paths))
                        {
                            SetupBuilderLogger.Instance.Log("AutoDiscoveryPathsWindow error", "Paths added do not share the same tenant", ReportLevelType.Error);
                            MessageBox.Show("Please make sure all paths share the same tenant.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                            return;
                        }

                        foreach (var path in paths)
                        {
                            var path_meta = GetSharepointPathMetaData(path);
                            // The list always holds at least the Consolidation entry, so this
                            // exits only on null, after a WebException was already shown. Lists
                            // added for earlier paths stay in PathData.
                            if (path_meta == null || !path_meta.Any()) return;

                            PathData.Add(path_meta);
                        }

                        // SharePoint levels are only known after parsing, so counts are compared
                        // on the built lists rather than on separators.
                        if (!ArePathLevelsEqual())
                        {
                            SetupBuilderLogger.Instance.Log("AutoDiscoveryPathsWindow error", "Paths added do not have the same number of levels", ReportLevelType.Error);
                            MessageBox.Show("Paths entered do not have the same number of levels.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                            return;
                        }

                        break;
                }
            }
            catch (Exception ex)
            {
                SetupBuilderLogger.Instance.Log("AutoDiscoveryPathsWindow exception error", ex.Message, ReportLevelType.Error);
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            CachedPaths = paths;
            SetupBuilderLogger.Instance.Log("Load paths for setup builder", string.Join(", ", paths), ReportLevelType.Success);

            Close();

            // ShowDialog blocks this handler until the setup creation window closes.
            var window = new AutoDiscoverySetupCreationWindow() { WindowStartupLocation = WindowStartupLocation.CenterScreen };
            window.ShowDialog();
        }

        /// <summary>
        /// Returns the first index where the paths' backslash segments differ, or the last index if
        /// all match. For "C:\a\b\x" and "C:\a\c\y", index 2 differs, so 2 is returned. Indexing
        /// the second and third arrays relies on ArePathLevelsEqual having passed first.
        /// </summary>
        private int GetDirectoryEndIndex(string[] paths)
        {
            var directoryEndIndex = 0;
            var pathSegments = paths[0].Split('\\');
            var secondPathSegments = paths[1].Split('\\');
            if (paths.Length == 2)
            {
                for (var index = 0; index < pathSegments.Length; index++)
                {
                    if (pathSegments[index] != secondPathSegments[index] || index == pathSegments.Length - 1)
                    {
                        directoryEndIndex = index;
                        break;
                    }
                }
            }
            else if (paths.Length == 3)
            {
                var thirdPathSegments = paths[2].Split('\\');
                for (var index = 0; index < pathSegments.Length; index++)
                {
                    if (pathSegments[index] != secondPathSegments[index] || pathSegments[index] != thirdPathSegments[index] || index == pathSegments.Length - 1)
                    {
                        directoryEndIndex = index;
                        break;
                    }
                }
            }

            // Zero means the very first segment already differs. It is raised to 1 so at least the
            // first segment is treated as the directory, matching the single-path default.
            if (directoryEndIndex == 0)
                directoryEndIndex = 1;

            return directoryEndIndex;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            SetupBuilderLogger.Instance.Log("Close AutoDiscoveryPathsWindow window", string.Empty, ReportLevelType.Success);
            Close();
        }

        private bool ValidatePathsProtocols(string[] paths)
        {
            ProtocolType = null;

            // Uri needs an absolute path or URI. Relative text throws UriFormatException, which
            // the caller's catch reports.
            Uri primaryUri = new Uri(paths[0]);

            for (int i = 1; i < paths.Length; i++)
            {
                Uri pathUri = new Uri(paths[i]);

                if (pathUri.Scheme != primaryUri.Scheme)
                {
                    return false; //Paths set are not valid, incompatible protocols
                }
            }

            // Every non-"file" scheme is treated as SharePoint, including http and https.
            ProtocolType = string.Equals(primaryUri.Scheme, "file", StringComparison.OrdinalIgnoreCase) ?
                        Protocol.FileSystem :
                        Protocol.SharePoint;

            return true; //Paths set are are valid
        }

        private bool ValidatePathTenants(string[] paths)
        {
            Uri primaryUri = new Uri(paths[0]);

            for (int i = 1; i < paths.Length; i++)
            {
                Uri pathUri = new Uri(paths[i]);

                // Compares only the host, so paths on one host pass even if they are on different
                // sites.
                if (!string.Equals(pathUri.Host, primaryUri.Host))
                {
                    return false; //Paths set are not valid, incompatible domains
                }
            }

            return true; //Paths set are are valid
        }

        private bool ValidatePathDirectories(string[] paths)
        {
            var fileInfo = new FileInfo(paths[0]);
            // Only the root, such as "C:\", is compared, so "C:\a\x.txt" and "C:\b\y.txt" pass.
            var directory = fileInfo.Directory.Root.FullName;
            for (int i = 1; i < paths.Length; i++)
            {
                var pathInfo = new FileInfo(paths[i]);
                if (!string.Equals(pathInfo.Directory.Root.FullName, directory))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Splits up the path into their relevant types, i.e. folder or directory
        /// </summary>
        /// <param name="path"></param>
        /// <param name="directoryIndexEnd">End point in the split list of path segments of directories.</param>
        /// <returns>a list of types and their string value i.e. folder/directory</returns>
        private List<Tuple<string, Implementations.SharePoint.SetupLevelType>> GetFileSystemPathMetaData(string path, int directoryIndexEnd)
        {
            var path_meta = new List<Tuple<string, Implementations.SharePoint.SetupLevelType>>();
            // The Consolidation entry comes first so every list has the same leading level.
            path_meta.Add(new Tuple<string, Implementations.SharePoint.SetupLevelType>(string.Empty, Implementations.SharePoint.SetupLevelType.Consolidation));

            var pathSegments = path.Split('\\');

            var directoryChecker = string.Empty;
            for (var index = 0; index < pathSegments.Length; index++)
            {
                // Segments before directoryIndexEnd are joined into a single Directory entry. With
                // index 2, "C:\a\b\x" gives Directory "C:\a\" and Folders "b" and "x".
                if (index < directoryIndexEnd)
                {
                    directoryChecker += pathSegments[index] + "\\";
                    if (index == directoryIndexEnd - 1)
                        path_meta.Add(new Tuple<string, Implementations.SharePoint.SetupLevelType>(directoryChecker, Implementations.SharePoint.SetupLevelType.Directory));
                }
                else
                    path_meta.Add(new Tuple<string, Implementations.SharePoint.SetupLevelType>(pathSegments[index], Implementations.SharePoint.SetupLevelType.Folder));
            }

            return path_meta;
        }

        /// <summary>
        /// Gets sharepoint relevant path meta data
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private List<Tuple<string, Implementations.SharePoint.SetupLevelType>> GetSharepointPathMetaData(string path)
        {
            //we need to expand the path using our sharepoint tools
            var path_meta = new List<Tuple<string, Implementations.SharePoint.SetupLevelType>>() { new Tuple<string, Implementations.SharePoint.SetupLevelType>(string.Empty, Implementations.SharePoint.SetupLevelType.Consolidation) };

            try
            {
                // Splits the path into site, library and folder strings, then adjusts them for
                // cross-site personal shares.
                ValvaRo.SharePoint.REST.Utilities.RetrieveSharePointFolderDetails(path, out string site, out string docLib, out string folder);

                ValvaRo.SharePoint.REST.Utilities.TryCorrectFolderDetailsForCrossSitePersonalShare(ref site, ref docLib, ref folder);

                // Each early return yields a shorter list. The level-count check in the caller
                // then rejects paths that stop at different depths.
                if (string.IsNullOrEmpty(site)) return path_meta;
                var siteList = site.Split('/').ToList();
                siteList.RemoveRange(0, 4);

                foreach (var s in siteList)
                {
                    path_meta.Add(new Tuple<string, Implementations.SharePoint.SetupLevelType>(s, Implementations.SharePoint.SetupLevelType.Site));
                }

                if (string.IsNullOrEmpty(docLib)) return path_meta;

                var splitDocLib = docLib.Split(' ');
                // Keeps only the text after the last space, so "Shared Documents" becomes
                // "Documents".
                docLib = splitDocLib[splitDocLib.Length - 1]; //workaround due to the weird way we are splitting in utilities

                path_meta.Add(new Tuple<string, Implementations.SharePoint.SetupLevelType>(docLib, Implementations.SharePoint.SetupLevelType.DocLib));

                if (string.IsNullOrEmpty(folder)) return path_meta;

                // Each '/'-separated part becomes its own Folder level.
                var folderList = folder.Split('/').ToList();

                foreach (var f in folderList)
                {
                     path_meta.Add(new Tuple<string, Implementations.SharePoint.SetupLevelType>(f, Implementations.SharePoint.SetupLevelType.Folder));
                }
            }
            catch (WebException ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                // Null tells the caller to stop silently, since the message was already shown
                // here.
                return null;
            }

            return path_meta;
        }

        private bool ArePathLevelsEqual()
        {
            // Every list starts with the Consolidation entry, so that entry does not change the
            // comparison.
            var firstPathSegmentCount = 0;

            for (int i = 0; i < PathData.Count; i++)
            {
                if (i == 0)
                    firstPathSegmentCount = PathData[i].Count;

                if (PathData[i].Count != firstPathSegmentCount)
                {
                    return false; //Paths set are not valid
                }
            }

            return true; //Paths set are are valid
        }

        private bool ArePathLevelsEqual(string[] paths)
        {
            // Counts backslash-separated parts: "C:\a\b" has 3 and "C:\a\b\c" has 4, so that pair
            // fails.
            var firstPathSegmentCount = 0;

            for (int i = 0; i < paths.Length; i++)
            {
                if (i == 0)
                    firstPathSegmentCount = paths[i].Split('\\').Length;
                else
                {
                    if (paths[i].Split('\\').Length != firstPathSegmentCount)
                    {
                        return false; //Paths set are not valid, incompatible number of levels
                    }
                }
            }

            return true; //Paths set are are valid
        }
    }
}
