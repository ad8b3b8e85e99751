namespace ValvaRo.Protocols
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using global::Common.Utilities;
    using SharePoint.REST;
    using ValvaRo.Common.Native;
    using ValvaRo.Search;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Pellenex.ValvaRo.ShellExtension;
    using Pellenex.Wpf.Themes.CustomControls.MessageBox;

    /// <summary>
    /// Implementation of top level actions for SharePoint locations described in JSON.
    /// </summary>
    public class JsonImplementation
    {
        /// <summary>
        /// Prevents a default instance of the <see cref="JsonImplementation"/> class from being created.
        /// </summary>
        private JsonImplementation()
        {
            /* Private constructor */
        }

        /// <summary>
        /// Explore a folder.
        /// </summary>
        /// <param name="path">The path to explore.</param>
        public static void ExploreFolder(PathInformation path)
        {
            PathInformation fPath = path;
            if (fPath == null)
            {
                throw new ArgumentNullException("path");
            }

            // FolderName holds the serialized JsonLocation rather than a file system path; the
            // trailing backslash is trimmed off before parsing, so a path built with a folder
            // separator still parses as JSON.
            JsonLocation jsonLocation = JsonConvert.DeserializeObject<JsonLocation>(fPath.FolderName.TrimEnd('\\'));
            // Locations with any other protocol are ignored, so this method does nothing for them.
            if (jsonLocation.Protocol == Protocol.Json)
            {
                // The browser address joins site, library and folder in that order, and it is
                // checked as an HTTP URL before it reaches the shell, so a malformed location
                // throws here instead of launching something else.
                string urlPath = UriValidator.ValidateHttpUrl(
                    JsonLocation.MergeStrings(
                        jsonLocation.Site,
                        JsonLocation.MergeStrings(jsonLocation.Library_urn, jsonLocation.Folder)),
                    "path");

                // UseShellExecute hands the URL to the default browser; with it set to false,
                // Process.Start would try to run the URL as an executable.
                var startInfo = new ProcessStartInfo() { FileName = urlPath, UseShellExecute = true };
                Process.Start(startInfo);
            }
        }

        /// <summary>
        /// Opens the item at the specified path.
        /// </summary>
        /// <param name="path">The path of the item.</param>
        /// <returns>true on success, otherwise false.</returns>
        public static bool OpenItem(PathInformation path)
        {
            PathInformation fPath = path;
            if (fPath == null)
            {
                throw new ArgumentNullException("path");
            }

            if (!fPath.IsItem)
            {
                throw new ArgumentOutOfRangeException("path", fPath, "Path is not an item");
            }

            // Any failure while downloading or opening is swallowed and reported only as a false
            // return.
            try
            {
                string file = GetDownloadItem(path);
                // The existence check runs with a timeout, so a stalled file system cannot hang
                // the caller.
                if (ExistsWithTimeout(file))
                {
                    ShellExecute("Open", file);
                    return true;
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Gets the filename from the path object to be used while saving the item
        /// </summary>
        /// <param name="path">The path of the item.</param>
        /// <returns>subject of the mail, which is stored in itemname.</returns>
        internal static string GetFileName(PathInformation path)
        {
            return path.ItemName;
        }

        /// <summary>
        /// Uploads a given file to SharePoint by invoking SharePoint REST API
        /// </summary>
        /// <param name="path">PathInformation object containing SharePoint libary information</param>
        /// <param name="tempItem">Temporary item containing the file to be uploaded</param>
        /// <param name="fileName">Name of the file to be uploaded</param>
        /// <returns>true on success, else false</returns>
        internal static bool UploadFile(PathInformation path, string tempItem, string fileName)
        {
            Dictionary<string, string> metadata;
            bool result = false;
            // Metadata is read from the temporary item before the location is parsed, so an
            // unreadable item fails before any upload starts.
            metadata = Utilities.GetFieldsforSharePointUpload(tempItem);

            JsonLocation jsonLocation = JsonConvert.DeserializeObject<JsonLocation>(path.FolderName.TrimEnd('\\'));
            if (jsonLocation.Protocol == Protocol.Json)
            {
                string siteUrl = jsonLocation.Site;
                string libraryUrn = jsonLocation.Library_urn;
                string folder = jsonLocation.Folder;
                // The upload target is relative to the site: library and folder are merged, and
                // the site URL is passed separately.
                string fullPath = JsonLocation.MergeStrings(libraryUrn, folder);

                result = Uploader.Upload(siteUrl, fullPath, tempItem, fileName, metadata);
            }

            return result;
        }

        /// <summary>
        /// Downloads item from Sharepoint repository to user temp location
        /// </summary>
        /// <param name="path">The path of the item.</param>
        /// <returns> Path of downloaded item.</returns>
        public static string GetDownloadItem(PathInformation path)
        {
            PathInformation fPath = path;
            if (fPath == null)
            {
                throw new ArgumentNullException("path");
            }

            if (!path.IsItem)
            {
                throw new ArgumentOutOfRangeException("path", fPath, "Path is not an item");
            }

            JsonLocation jsonLocation = JsonConvert.DeserializeObject<JsonLocation>(fPath.FolderName.TrimEnd('\\'));
            if (jsonLocation.Protocol == Protocol.Json)
            {
                string siteUrl = jsonLocation.Site;
                string libraryUrn = jsonLocation.Library_urn;
                string folder = jsonLocation.Folder;
                // The item name is appended to the library and folder path, and the site is passed
                // separately to the download.
                string fullPath = JsonLocation.MergeStrings(
                    JsonLocation.MergeStrings(libraryUrn, folder), path.ItemName);
                var manager = new ValvaRo.SharePoint.SearchUtilities.SharePointManager();
                return manager.DownloadFile(siteUrl, fullPath);
            }

            // A non-Json location gives an empty string rather than a path, and callers such as
            // OpenItem must handle that.
            return string.Empty;
        }

        /// <summary>
        /// Copies the specified source items.
        /// </summary>
        /// <param name="sources">The sources to copy.</param>
        /// <param name="useWinforms">Use winforms if true, MFC if false.</param>
        public static void Copy(IEnumerable<PathInformation> sources, bool useWinforms)
        {
            if (sources == null)
            {
                throw new ArgumentNullException("sources");
            }

            try
            {
                var copyItems = new List<string>();
                foreach (PathInformation source in sources)
                {
                    // Sources whose protocol is not "Json" (ignoring case) are skipped, so the
                    // copy may hold fewer files than were selected.
                    if ((source as Location).Protocol.Equals(
                        "Json",
                        StringComparison.OrdinalIgnoreCase))
                    {
                        copyItems.Add(GetDownloadItem(source));
                    }
                }

                if (useWinforms)
                {
                    Cyredor.DmLib.Clr.FileMovement.Copy_Winforms(copyItems);
                }
                else
                {
                    Cyredor.DmLib.Clr.FileMovement.Copy_MFC(copyItems);
                }
            }
            catch (Exception ex)
            {
                // A failed download or copy is shown to the user in a message box rather than
                // thrown, so callers never see the exception.
                CustomMessageBox.Show(
                    "Unable to copy sharepoint item. Error: " + ex.Message,
                    "ValvaRo",
                    MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Links items from SharePoint.
        /// </summary>
        /// <param name="paths">The paths to link.</param>
        public static void LinkItems(IEnumerable<PathInformation> paths)
        {
            if (paths == null)
            {
                throw new ArgumentNullException("paths");
            }

            List<string> links = new List<string>();
            foreach (PathInformation path in paths)
            {
                JsonLocation jsonLocation = JsonConvert.DeserializeObject<JsonLocation>(path.FolderName.TrimEnd('\\'));

                if (jsonLocation.Protocol == Protocol.Json)
                {
                    string siteUrl = jsonLocation.Site;
                    string libraryUrn = jsonLocation.Library_urn;
                    string folder = jsonLocation.Folder;
                    // A link is the full absolute address: site, then library and folder, then
                    // item name.
                    string fullPath = JsonLocation.MergeStrings(
                        JsonLocation.MergeStrings(
                            siteUrl, JsonLocation.MergeStrings(libraryUrn, folder)), path.ItemName);

                    links.Add(fullPath);
                }
            }

            ItemLinker.FileLink(links);
        }

        /// <summary>
        /// Deletes items from Sharepoint.
        /// </summary>
        /// <param name="paths">The paths to delete.</param>
        public static void Delete(IEnumerable<PathInformation> paths)
        {
            if (paths == null)
            {
                throw new ArgumentNullException("paths");
            }

            // isDeleted is reset for each path, so a failed delete is never counted as a success
            // carried over from the previous item.
            bool isDeleted = false;
            int deletedItems = 0;
            foreach (PathInformation path in paths)
            {
                isDeleted = false;
                string itemName = path.ItemName;

                JsonLocation jsonLocation = JsonConvert.DeserializeObject<JsonLocation>(path.FolderName.TrimEnd('\\'));

                if (jsonLocation.Protocol == Protocol.Json)
                {
                    string siteUrl = jsonLocation.Site;
                    string libraryUrn = jsonLocation.Library_urn;
                    string folder = jsonLocation.Folder;
                    string libraryFolder = JsonLocation.MergeStrings(libraryUrn, folder);
                    // DeleteItem receives the site-qualified folder as its first argument and the
                    // site-relative item path as its second.
                    string localPath = JsonLocation.MergeStrings(siteUrl, libraryFolder);
                    string itemPath = JsonLocation.MergeStrings(libraryFolder, path.ItemName);
                    isDeleted = Uploader.DeleteItem(localPath, itemPath);
                }

                if (isDeleted)
                {
                    deletedItems++;
                }
            }
        }

        /// <summary>
        /// Check whether the specified item exists.
        /// </summary>
        /// <param name="path">The item.</param>
        /// <returns>true if the item exists, otherwise false.</returns>
        public static bool ItemExists(PathInformation path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            if (!path.IsItem)
            {
                throw new ArgumentOutOfRangeException("path", path, "Path is not an item");
            }

            // The item is looked for in the location's library folder, the folder Delete addresses.
            JsonLocation jsonLocation = JsonConvert.DeserializeObject<JsonLocation>(path.FolderName.TrimEnd('\\'));
            return jsonLocation.Protocol == Protocol.Json && Uploader.CheckFileExistsAndUpdateMetadata(
                JsonLocation.MergeStrings(jsonLocation.Site, JsonLocation.MergeStrings(jsonLocation.Library_urn, jsonLocation.Folder)), path.ItemName, null, out string displayFormUrl);
        }

        /// <summary>
        /// Check whether a path exists with a timeout, i.e., if the user is asleep don't block for 30s.
        /// </summary>
        /// <param name="path">The path to check.</param>
        /// <returns>true if it exists, otherwise false.</returns>
        public static bool ExistsWithTimeout(string path)
        {
            // The default timeout is 10 seconds.
            return ExistsWithTimeout(path, new TimeSpan(0, 0, 10));
        }

        /// <summary>
        /// Check whether a path exists with a timeout, i.e., if the user is asleep don't block for 30s.
        /// </summary>
        /// <param name="path">The path to check.</param>
        /// <param name="timeout">The timeout.</param>
        /// <returns>true if it exists, otherwise false.</returns>
        public static bool ExistsWithTimeout(string path, TimeSpan timeout)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentNullException("path");
            }

            // The worker records its native thread id so that a blocked check can be cancelled
            // from outside the task.
            int threadId = -1;
            bool exists = false;
            try
            {
                using (var checkExistsTask = new System.Threading.Tasks.Task(() =>
                    {
                        threadId = AppDomain.GetCurrentThreadId();
                        exists = File.Exists(path);
                    }))
                {
                    checkExistsTask.Start();

                    // If the check does not finish in time, its pending synchronous I/O is
                    // cancelled, and again after each further timeout until the task ends, so a
                    // worker that started late is cancelled too and the using block never
                    // disposes a running task.
                    while (!checkExistsTask.Wait(timeout))
                    {
                        // This will ensure the task thread exits
                        Wrappers.CancelSynchronousIo((uint)threadId);
                    }
                }
            }
            catch (AggregateException)
            {
            }

            // A check that was cancelled or that faulted returns false.
            return exists;
        }

        /// <summary>
        /// Runs the specified application with the specified file(s) as arguments.
        /// </summary>
        /// <param name="verb">The verb to executing it with.</param>
        /// <param name="path">The files.</param>
        public static void ShellExecute(string verb, string path)
        {
            if (string.IsNullOrWhiteSpace(verb))
            {
                throw new ArgumentNullException("verb");
            }

            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            // The path is sanitized before it is passed to the shell, and the verb chooses the
            // action, such as "Open".
            Process.Start(new ProcessStartInfo(ProcessSanitizer.SanitizeFilePath(path, "path"))
            {
                UseShellExecute = true,
                Verb = verb
            });
        }
    }
}
