/*
 * Implements the Synergy protocol actions as static helpers that turn a PathInformation into
 * Synergy lookups: FolderName, with trailing backslashes trimmed, selects the Synergy folder and
 * ItemName names a document in it. Each lookup goes through a SynergyManager built from that
 * folder. Several methods run the remote work on a task and block on Wait, so callers get a
 * synchronous result. GetItem resolves an item to a local path and serves GetDownloadItem and
 * Copy.
 */
using ValvaRo.Search;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Cyredor.DmLib.Clr;
using ValvaRo.Synergy;
using Pellenex.Wpf.Themes.CustomControls.MessageBox;

namespace ValvaRo.Protocols
{
    public class SynergyImplementation
    {
        /// <summary>
        /// The private constructor keeps outside code from creating instances, so the class is used
        /// only through its static members.
        /// </summary>
        private SynergyImplementation()
        {
        }

        public static bool OpenItem(PathInformation path)
        {
            if (path == null)
                throw new ArgumentNullException("path");
            // Folder-only paths are rejected before any Synergy lookup is made.
            if (!path.IsItem)
                throw new ArgumentOutOfRangeException("path", path, "Path is not an item");

            // Any exception from the lookup or the shell call is caught below and reported as
            // false.
            try
            {
                var synergyManager = new SynergyManager(path.FolderName.TrimEnd('\\'));
                var itemPath = synergyManager.GetItemFromFileName(path.ItemName);
                
                // The resolved path must name an existing local file; otherwise nothing is opened
                // and false is returned.
                if (File.Exists(itemPath))
                {
                    SharePointImplementation.ShellExecute("Open", itemPath);
                    return true;
                }
                return false;
            }
            catch(Exception)
            {
                return false;
            }
        }
        
        internal static void ExploreFolder(PathInformation path)
        {
            if (path == null)
                throw new ArgumentNullException("path");

            var folderPath = path.FolderName.TrimEnd('\\');
            SynergyFolder synergyfolder = null;

            // The folder details are fetched on a task and Wait blocks until it finishes; a
            // failure surfaces from Wait wrapped in an AggregateException.
            Task.Factory.StartNew(() =>
                                                {
                                                    synergyfolder = Synergy.Utilities.GetFolderDetails(folderPath);
                                                }).Wait();
            // The browser address is the Synergy app URL followed by /Project/, the folder's Slug,
            // its ProjectId and /Documents.
            System.Diagnostics.Process.Start(Synergy.Utilities.synergyAppURL + "/Project/" + synergyfolder.Slug  + "/" + synergyfolder.ProjectId  + "/Documents");
        }

        internal static string GetFileName(PathInformation path)
        {
            // Returns the name stored in the path, with no Synergy lookup.
            return path.ItemName;
        }

        internal static bool ItemExists(PathInformation path)
        {
            SynergyItem item = null;
            Task.Factory.StartNew(() =>
                                                {
                                                    item = new SynergyManager(path.FolderName.TrimEnd('\\')).GetSynergyItemFromFileName(path.ItemName);
                                                }).Wait();
            // The item exists when the manager returns a non-null SynergyItem for that file name.
            return item != null;
        }

        internal static string GetDownloadItem(PathInformation path)
        {
            string downloadedFilePath = string.Empty;
            Task.Factory.StartNew(() =>
                                                {
                                                    downloadedFilePath = GetItem(path);
                                                }).Wait();
            return downloadedFilePath;
        }

        internal static bool UploadFile(PathInformation destination, string tempItem, string fileName)
        {
            var result = false;
            // The upload targets the trimmed folder name; the closure captures the result, which
            // is read after Wait returns.
            Task.Factory.StartNew<bool>(() => result = Uploader.Upload(destination.FolderName.TrimEnd('\\'), tempItem, fileName)).Wait();
            return result;
        }

        // Copies the specified files to the clipboard. Files can also be cut and pasted.
        internal static void Copy(IEnumerable<PathInformation> sources, bool useWinforms)
        {
            if (sources == null)
                throw new ArgumentNullException("sources");

            try
            {
                // Holds the local paths resolved for the sources, in source order.
                List<string> tempItemPaths = new List<string>();
                foreach (PathInformation source in sources)
                {
                    // Only sources whose protocol is Synergy, compared case-insensitively, are
                    // resolved; the rest are left out of the copy.
                    if ((source as Location).Protocol.Equals("Synergy", StringComparison.OrdinalIgnoreCase))
                    {
                        // Each task is waited on before the next starts, so only one task touches
                        // the list at a time.
                        Task.Factory.StartNew(() =>
                                                {
                                                    tempItemPaths.Add(GetItem(source));
                                                }).Wait();
                    }
                }

                if (useWinforms)
                    FileMovement.Copy_Winforms(tempItemPaths.ToArray());
                else
                    FileMovement.Copy_MFC(tempItemPaths.ToArray());
            }
            catch (Exception exc)
            {
                // Failures are shown to the user in a message box instead of being passed to the
                // caller.
                CustomMessageBox.Show("Unable to copy Synergy item. Error: " + exc.Message, "ValvaRo", MessageBoxIcon.Error);
                return;
            }
        }

        private static string GetItem(PathInformation path)
        {
            if (path == null)
                throw new ArgumentNullException("path");
            if (!path.IsItem)
                throw new ArgumentOutOfRangeException("path", path, "Path is not an item");
            var synergyManager = new SynergyManager(path.FolderName.TrimEnd('\\'));
            var itemPath = synergyManager.GetItemFromFileName(path.ItemName);
            return itemPath;
        }
    }
}
