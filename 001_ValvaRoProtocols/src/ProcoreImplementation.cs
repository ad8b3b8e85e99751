namespace ValvaRo.Protocols
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Web.Services.Protocols;
    using System.Linq;
    using System.Threading.Tasks;
    using Cyredor.DmLib.Clr;
    using global::Common.Registry;
    using global::Common.Utilities;
    using ValvaRo.Common.Native;
    using ValvaRo.Procore;
    using ValvaRo.Search;
    using Newtonsoft.Json.Linq;
    using Pellenex.Wpf.Themes.CustomControls.MessageBox;

    /// <summary>
    /// The Procore implementation class.
    /// </summary>
    public class ProcoreImplementation
    {
        /// <summary>
        /// Copies the specified source items.
        /// </summary>
        /// <param name="sources">The sources to copy.</param>
        /// <param name="useWinforms">Use winforms if true, MFC if false.</param>
        internal static void Copy(IEnumerable<PathInformation> sources, bool useWinforms)
        {
            if (sources == null)
            {
                throw new ArgumentNullException("sources");
            }

            try
            {
                List<string> tempItemPaths = new List<string>();
                foreach (PathInformation source in sources)
                {
                    if ((source as Location).Protocol.Equals(
                        "Procore",
                        StringComparison.OrdinalIgnoreCase))
                    {
                        // The download runs on a worker task and is waited on synchronously, which
                        // keeps the async result access off the calling thread.
                        Task.Factory.StartNew(() =>
                        {
                            tempItemPaths.Add(GetItem(source));
                        }).Wait();
                    }
                }

                if (useWinforms)
                {
                    Cyredor.DmLib.Clr.FileMovement.Copy_Winforms(tempItemPaths);
                }
                else
                {
                    Cyredor.DmLib.Clr.FileMovement.Copy_MFC(tempItemPaths);
                }
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show(
                    "Unable to copy Procore item. Error: " + ex.Message,
                    "ValvaRo",
                               MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Explore a folder.
        /// </summary>
        /// <param name="path">The path to explore.</param>
        internal static void ExploreFolder(PathInformation path)
        {
            PathInformation fPath = path;
            if (fPath == null)
            {
                throw new ArgumentNullException("path");
            }

            string projectId;
            string inboxFolderId;
            string companyId;

            // FolderName encodes the company, project and inbox folder ids; the company id is not
            // used in the URL.
            Procore.Utilities.GetFolderDetails(fPath.FolderName.TrimEnd('\\'), out companyId, out projectId, out inboxFolderId);

            string folderUrl = UriValidator.ValidateHttpUrl(
                UserSettings.ProcoreBrowserUrl + "/" + projectId + "/project/documents?folder_id=" + inboxFolderId,
                "path");

            var processInfo = new ProcessStartInfo() { FileName = folderUrl, UseShellExecute = true };
            Process.Start(processInfo);
        }

        /// <summary>
        /// Deletes the synchronous.
        /// </summary>
        /// <param name="paths">The paths to delete.</param>
        /// <exception cref="System.ArgumentNullException">path</exception>
        private static void DeleteSyncro(IEnumerable<PathInformation> paths)
        {
            if (paths == null)
            {
                throw new ArgumentNullException("paths");
            }

            foreach (var path in paths)
            {
                string folderName = path.FolderName.TrimEnd('\\');
                var procoreManager = new ProcoreManager(folderName);

                // ItemName has the form "fileId&subject"; the part before the first '&' is the
                // Procore file id.
                string itemName = path.ItemName.Split('&')[0];

                string projectId;
                string inboxFolderId;
                string companyId;

                Procore.Utilities.GetFolderDetails(folderName, out companyId, out projectId, out inboxFolderId);
                // Reading Result blocks until the delete completes; Delete runs this on a worker
                // task for that reason.
                var deleteResult = Procore.Utilities.DeleteFile(companyId, projectId, inboxFolderId, itemName).Result;
            }
        }

        /// <summary>
        /// Deletes items from Procore.
        /// </summary>
        /// <param name="paths">The paths to delete.</param>
        internal static void Delete(IEnumerable<PathInformation> paths)
        {
            Task.Factory.StartNew(() =>
            {
                DeleteSyncro(paths);
            }).Wait();
        }

        /// <summary>
        /// Checks whether the Procore folder, or a folder below it, holds the item: an indexed item
        /// is named "fileId&amp;subject", an item copied in is named by its file name alone.
        /// </summary>
        /// <param name="path">The item.</param>
        /// <returns>true when the item is found, otherwise false.</returns>
        internal static bool ItemExists(PathInformation path)
        {
            IList<ProcoreItem> items = null;
            Task.Factory.StartNew(() =>
            {
                items = new ProcoreManager(path.FolderName.TrimEnd('\\')).GetAllEmails(DateTime.MinValue);
            }).Wait();
            return items.Any(item => path.ItemName == item.DocumentId + "&" + item.ItemName || path.ItemName.Equals(item.ItemName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Opens the item at the specified path.
        /// </summary>
        /// <param name="path">The path of the item.</param>
        /// <returns>true on success, otherwise false.</returns>
        internal static bool OpenItem(PathInformation path)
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

            try
            {
                string file = GetItem(path);
                // Unlike the Json handler, this check has no timeout.
                if (File.Exists(file))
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
        /// Downloads a file from Procore.
        /// </summary>
        /// <param name="path">The path object.</param>
        /// <returns>The file path.</returns>
        internal static string GetDownloadItem(PathInformation path)
        {
            string downloadedFilePath = string.Empty;
            Task.Factory.StartNew(() =>
            {
                downloadedFilePath = GetItem(path);
            }).Wait();
            return downloadedFilePath;
        }

        /// <summary>
        /// Gets the item.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>The downloaded file path if a file url was found, otherwise an empty string.</returns>
        private static string GetItem(PathInformation path)
        {
            string tempFileName = string.Empty;
            string companyId = string.Empty;

            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            if (!path.IsItem)
            {
                throw new ArgumentOutOfRangeException("path", path, "Path is not an item");
            }

            string folderName = path.FolderName.TrimEnd('\\');
            var procoreManager = new ProcoreManager(folderName);

            string itemName = path.ItemName.Split('&')[0];

            string projectId;
            string inboxFolderId;

            Procore.Utilities.GetFolderDetails(folderName, out companyId, out projectId, out inboxFolderId);
            var files = new List<ProcoreItem>();

            var temporaryResult = Procore.Utilities.GetFile(companyId, projectId, inboxFolderId, itemName);
            JObject deserializedResult = JObject.Parse(temporaryResult.Result);
            // The URL is taken from the first entry in file_versions; an empty array throws here.
            string fileUrl = JArray.Parse(deserializedResult["file_versions"].ToString()).First()["url"].ToString();

            if (!string.IsNullOrEmpty(fileUrl))
            {
                var tempItem = procoreManager.GetEmail(fileUrl, itemName, path.ItemName);
                return tempItem;
            }

            return string.Empty;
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

            var fileToOpen = ProcessSanitizer.SanitizeFilePath(path, "path");
            Process.Start(new ProcessStartInfo(fileToOpen)
            {
                UseShellExecute = true,
                Verb = verb,
                FileName = fileToOpen
            });
        }

        /// <summary>
        /// Gets the file name to be used while storing file from the path object provided.
        /// </summary>
        /// <param name="path">PathInformation object</param>
        /// <returns>the Subject of the mail</returns>
        internal static string GetFileName(PathInformation path)
        {
            var index = path.ItemName.IndexOf('&');
            if (index != -1)
            {
                // This returns the subject part after the first '&'; for example, "123&Re: Plans"
                // gives "Re: Plans".
                return path.ItemName.Substring(index + 1);
            }
            else
            {
                return path.ItemName;
            }
        }

        /// <summary>
        /// Uploads the file to the specified Procore folder.
        /// </summary>
        /// <param name="destination">PathInformation object</param>
        /// <param name="tempItem">temporary item</param>
        /// <param name="fileName">The filename.</param>
        /// <returns>true on success, otherwise false.</returns>
        internal static bool UploadFile(PathInformation destination, string tempItem, string fileName)
        {
            var result = false;
            var task = Task.Factory.StartNew(() =>
            {
                // The whole trimmed FolderName string is passed on as the Procore destination.
                result = Uploader.Upload(destination.FolderName.TrimEnd('\\'), tempItem, fileName);
            });
            task.Wait();
            return result;
        }
    }
}
