using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Common.Utilities;
using ValvaRo.Authentication;
using ValvaRo.Common.Native;
using ValvaRo.Search;
using ValvaRo.SharePoint.REST;
using ValvaRo.SharePoint.SearchUtilities;
using Pellenex.ValvaRo.ShellExtension;
using Pellenex.ValvaRo.SharePoint;
using Cyredor.DmLib.Clr;
using Pellenex.Wpf.Themes.CustomControls.MessageBox;
using System.Collections.Generic;
using Uploader = ValvaRo.SharePoint.REST.Uploader;

namespace ValvaRo.Protocols
{
    /// <summary>
    /// Provides utilities for interacting with SharePoint.
    /// </summary>
    public class SharePointImplementation
    {
        private SharePointImplementation()
        {
        }

        #region Public Interface

        /// <summary>
        /// Opens explorer to the location of the specified path.
        /// </summary>
        /// <param name="path">Path to explore to.</param>
        /// <exception cref="ArgumentNullException">Thrown if path is null</exception>
        public static void ExploreFolder(PathInformation path)
        {
            // Static-only helper; the private constructor keeps callers from creating instances.
            if (path is null) throw new ArgumentNullException("path");

            var spPath = string.Empty;
            // Only a folder ending in "*" gives a URL; any other folder leaves spPath empty and
            // hands an empty string to the URL validator. Every "*" is removed, not just the
            // trailing one.
            if (path.FolderName.EndsWith("*"))
            {
                spPath = path.FolderName.Replace("*", "");
            }
            string sanitizedUrl = UriValidator.ValidateHttpUrl(spPath, "path");
            Process.Start(new ProcessStartInfo()
            {
                FileName = sanitizedUrl,
                UseShellExecute = true
            });
        }

        public static bool OpenItem(PathInformation path)
        {
            if (path is null) throw new ArgumentNullException("path");

            if (!path.IsItem)
                throw new ArgumentOutOfRangeException("path", path, "Path is not an item");
            // Every download or open error ends up as false, with no message shown.
            try
            {
                var tempItem = GetDownloadItem(path);
                if (ExistsWithTimeout(tempItem))
                {
                    ShellExecute("Open", tempItem);
                    return true;
                }
                else
                    return false;
            }
            catch (Exception)
            {                
                return false;
            }
        }

        public static string GetDownloadItem(PathInformation path)
        {
            var tempItem = string.Empty;
            if (path is null) throw new ArgumentNullException("path");

            if (!path.IsItem)
                throw new ArgumentOutOfRangeException("path", path, "Path is not an item");

            var jsonHelper = new SharePointManager();

            var fullUrl = path.NormalisedPath;

            // The normalised path is expected in the form "<site URL>*<server-relative item>".
            // Anything other than exactly one "*" skips the download and returns an empty string.
            var urlParts = fullUrl.Split("*".ToCharArray());
            if (urlParts != null && urlParts.Length == 2)
            {
                var siteUrl = new Uri(urlParts[0]);
                var url = jsonHelper.BuildSharePointUrl(urlParts[0], urlParts[1]);
                
                // The check is for ".msg" anywhere after the first character, not only at the end.
                // Every other item is saved with a .eml extension.
                if (urlParts[1] != null && urlParts[1].ToLower().IndexOf(".msg") > 0)
                {
                    tempItem = MMUtils.GetTemporaryFile("SPIdx",
                                ".msg", 2,
                                "ValvaRo");
                }
                else
                {
                    tempItem = MMUtils.GetTemporaryFile("SPIdx",
                              ".eml", 2,
                              "ValvaRo");
                }

                var userCredentials = jsonHelper.FetchUserCredentials(siteUrl);

                // Token authentication is used only for online sites when the credential manager
                // is enabled. Every other case uses SharePoint credentials.
                if (AuthenticationUtility.IsCredManagerEnabled && jsonHelper.IsOnlineSite(siteUrl)) // CredManager is enabled, then go with ADAL tokens, otherwise go with SharePoint credentials.
                {
                    Downloader.DownloadDocument(url, tempItem, userCredentials.AuthTokenAsString);
                }
                else
                {
                    var credentials = jsonHelper.FetchSharePointCredentials(userCredentials);                    
                    Downloader.DownloadDocument(url, tempItem, credentials);
                }
            }

            return tempItem;
        }

        internal static bool UploadFile(PathInformation destination, string sourcePath, string fileName)
        {

            // Upload folders carry the same trailing "*" marker as other folder paths, so it is
            // removed first.
            var folderPath = destination.FolderName.TrimEnd('*');
            
            var fieldsFromFileProperties = Utilities.GetFieldsforSharePointUpload(sourcePath); // get all the fields as on date.

            return Uploader.Upload(folderPath, sourcePath, fileName, fieldsFromFileProperties);

        }

        internal static string GetFileName(PathInformation path)
        {
            var urlParts = path.ItemName.Split("/".ToCharArray());
            // Returns the last "/" segment, so "/lib/a/b.msg" gives "b.msg".
            return urlParts[urlParts.Length - 1];
        }

        public static void Copy(IEnumerable<PathInformation> sources, bool useWinforms)
        {
            if (sources is null) throw new ArgumentNullException("sources");

            var paths = new List<string>();
            try
            {
                foreach (var source in sources)
                {
                    // Only SharePoint sources are copied. A failed download stops the whole copy
                    // and shows the error.
                    if ((source as Location).Protocol.Equals("SharePoint", StringComparison.OrdinalIgnoreCase))
                    {
                        paths.Add(GetDownloadItem(source));
                    }
                }
                if (useWinforms)
                    FileMovement.Copy_Winforms(paths);
                else
                    FileMovement.Copy_MFC(paths);
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show("Unable to copy sharepoint item. Error: " + ex.Message, "ValvaRo", MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Links to the items in the specified locations.
        /// </summary>
        /// <param name="paths">Locations to link to.</param>
        public static void LinkItems(IEnumerable<PathInformation> paths)
        {
            if (paths is null) throw new ArgumentNullException("paths");

            List<string> pathsList = new List<string>();
            foreach (var path in paths)
            {
                var urlString = path.FolderName.TrimEnd('*');
                var url = new Uri(urlString);
                // The item name is treated as server-relative: only the scheme and host of the
                // folder URL are kept.
                var fileUrl = url.GetLeftPart(UriPartial.Authority) + path.ItemName;
                pathsList.Add(fileUrl);
            }
            ItemLinker.FileLink(pathsList, false);
        }
        public static void Delete(IEnumerable<PathInformation> paths)
        {
            if (paths == null) throw new ArgumentNullException("paths");

            int iCount = 0, total = 0;
            foreach (var path in paths)
            {
                total++;
                var pathToDelete = string.Empty;
                // An item name with exactly one "/" is treated as relative to the folder, so the
                // library path has to be rebuilt in front of it.
                if (path.ItemName.Count(f => f == '/') == 1)
                {
                    if (path.FolderName.Contains("_layout"))
                    {
                        var siteUrl = string.Empty;
                        var libName = string.Empty;
                        var folderName = string.Empty;
                        var itemName = string.Empty;
                        ValvaRo.SharePoint.REST.Utilities.RetrieveSharePointPathDetails(path.FolderName, out siteUrl, out libName, out folderName, out itemName);
                        pathToDelete = libName + "/" + folderName + path.ItemName;
                    }
                    else
                    {
                        var site = path.FolderName.IndexOf('/', path.FolderName.IndexOf("://") + 3);
                        pathToDelete = path.FolderName.Substring(site).TrimEnd('*') + path.ItemName;
                    }
                }
                else
                {
                    pathToDelete = path.ItemName;
                }

                // An item that is already gone counts as deleted.
                if (Uploader.DeleteItem(path.FolderName.TrimEnd('*'), pathToDelete) || !ItemExists(path))
                    iCount++;
            }

            // Every item is tried first; the caller then learns of the ones that are still there.
            if (iCount < total)
                throw new Exception("Unable to delete " + (total - iCount) + " of " + total + " SharePoint items");
        }

        /// <summary>
        /// Checks whether the SharePoint item exists.
        /// </summary>
        /// <param name="path">Path info of SharePoint file.</param>
        /// <returns>True/false indicating whether the SharePoint item exists or not.</returns>
        public static bool ItemExists(PathInformation path)
        {
            if (path is null) throw new ArgumentNullException("path");

            if (!path.IsItem)
                throw new ArgumentOutOfRangeException("path", path, "Path is not an item");
            // A server-relative item name is joined to the folder's host; a bare name, or one with a
            // single "/", sits in the folder itself.
            var folderUrl = path.FolderName.TrimEnd('*');
            var itemUrl = path.ItemName.Count(f => f == '/') > 1
                ? new Uri(folderUrl).GetLeftPart(UriPartial.Authority) + path.ItemName
                : folderUrl.TrimEnd('/') + "/" + path.ItemName.TrimStart('/');
            var split = itemUrl.LastIndexOf('/');
            return Uploader.CheckFileExistsAndUpdateMetadata(itemUrl.Substring(0, split), itemUrl.Substring(split + 1), null, out string displayFormUrl);
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Uses task timeouts to check that a path exists without being stuck
        /// for long periods of time.
        /// </summary>
        /// <param name="path">Path to check exists</param>
        /// <returns>True if the path exists, otherwise false.</returns>
        public static bool ExistsWithTimeout(string path)
        {
            // The default limit is 10 seconds.
            return ExistsWithTimeout(path, TimeSpan.FromSeconds(10));
        }

        /// <summary>
        /// Uses task timeouts to check that a path exists without being stuck
        /// for long periods of time.
        /// </summary>
        /// <param name="path">Path to check exists</param>
        /// <param name="timeout">Maximum time to spend determining if the file exists.</param>
        /// <returns>True if the path exists, otherwise false.</returns>
        /// <exception cref="ArgumentException">Thrown if path is empty/whitespace</exception>
        public static bool ExistsWithTimeout(string path, TimeSpan timeout)
        {
            if (string.IsNullOrWhiteSpace(path)) throw new ArgumentNullException("path");
            bool exists = false;
            int threadId;

            try
            {
                threadId = -1;
                using (var task = new Task(delegate { threadId = AppDomain.GetCurrentThreadId(); exists = File.Exists(path); }))
                {
                    task.Start();
                    // On timeout the worker's I/O is cancelled through its recorded native thread
                    // id, which may still be -1.
                    if (!task.Wait(timeout))
                    {
                        // if it doesn't complete, cancel its I/O using the native thread id
                        Wrappers.CancelSynchronousIo((uint)threadId);

                        // suppress cancellation exception
                        task.Wait();
                    }
                }
            }
            catch (AggregateException)
            {
            }

            return exists;
        }

        /// <summary>
        /// Executes the file specified in the path with the specified verb
        /// using the default application.
        /// </summary>
        /// <param name="verb">Verb to use when executing the file.</param>
        /// <param name="path">Path to execute</param>
        public static void ShellExecute(string verb, string path)
        {
            if (string.IsNullOrWhiteSpace(verb)) throw new ArgumentNullException("verb");
            if (string.IsNullOrWhiteSpace(path)) throw new ArgumentNullException("path");

            string sanitizedPath = ProcessSanitizer.SanitizeFilePath(path, "path");

            Process.Start(new ProcessStartInfo()
            {
                FileName = sanitizedPath,
                UseShellExecute = true,
                Verb = verb
            });
        }
        #endregion
    }
}
