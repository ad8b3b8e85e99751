using System;
using System.Collections.Generic;
using System.IO;
using Common.Utilities;
using ValvaRo.Search;
using ValvaRo.Common.Native;
using Pellenex.ValvaRo.ShellExtension;
using Pellenex.Wpf.Themes.CustomControls.MessageBox;
using System.Threading.Tasks;
using System.Diagnostics;
using Cyredor.DmLib.Clr;
using Pellenex.ValvaRo.ProjectWise;

namespace ValvaRo.Protocols
{
    /// <summary>
    /// Provides utilities for interacting with Project Wise.
    /// </summary>
    public class ProjectWiseImplementation
    {
        private ProjectWiseImplementation()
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

            string folderPath = path.FolderName;
            // The prefix check ignores case, so "pw:" and "PW:" are kept as they are; any other
            // value gets "Pw:" put in front.
            if (!folderPath.ToLower().StartsWith("pw:"))
            {
                folderPath = "Pw:" + folderPath;
            }

            // remove trailing slashes due to ProjectWise bug
            if (folderPath.EndsWith("\\\\"))
            {
                // Only a trailing double backslash is removed, and everything from its last
                // occurrence onward goes, e.g. "Pw:A\\B\\\\" becomes "Pw:A\\B". A single trailing
                // backslash is left in place.
                folderPath = folderPath.Remove(folderPath.LastIndexOf("\\\\"));
            }

            string pwToolPath = Pellenex.ProjectWise.Utilities.GetProjectWiseBinPath(false) + "\\pwc.exe";
            // The bin path is looked up first with false and then again with true, but only when
            // pwc.exe is not found at the first location. If neither has it, Process.Start fails
            // at the second path.
            if (!File.Exists(pwToolPath)) // fix the issue of where pw tools is installed
                pwToolPath = Pellenex.ProjectWise.Utilities.GetProjectWiseBinPath(true) + "\\pwc.exe";

            string sanitizedPath = ProcessSanitizer.SanitizeArgument(folderPath, "folderPath");
            // The folder is passed to pwc.exe as one quoted -fp argument, so the sanitized value
            // must not contain a bare quote.
            string arguments = $"-fp \"{sanitizedPath}\"";

            string sanitizedPwToolPath = ProcessSanitizer.SanitizeFilePath(pwToolPath, "pwBinPath");
            Process.Start(new ProcessStartInfo()
            {
                FileName = sanitizedPwToolPath,
                Arguments = arguments,
                UseShellExecute = false
            });
        }

        /// <summary>
        /// This downloads without throwing, so a failed download gives an empty string instead of
        /// an exception.
        /// </summary>
        internal static string GetDownloadItem(PathInformation path)
        {
            return GetItem(path, false);
        }

        internal static string GetFileName(PathInformation path)
        {
            return path.ItemName;
        }

        /// <summary>
        /// Only Pw sources are downloaded and copied, and items that fail to download are skipped
        /// without notice. A non-Location source makes the cast null and throws, and that exception
        /// is shown in the message box.
        /// </summary>
        internal static void Copy(IEnumerable<PathInformation> sources, bool useWinforms)
        {
            if (sources == null) throw new ArgumentNullException("sources");

            try
            {
                var paths = new List<string>();
                foreach (var path in sources)
                {
                    if ((path as Location).Protocol.Equals("Pw", StringComparison.OrdinalIgnoreCase))
                    {
                        var tempItem = GetItem(path);
                        if (!string.IsNullOrEmpty(tempItem))
                        {
                            paths.Add(tempItem);
                        }
                    }
                }

                // Both copy routes get the same list of downloaded local files, and the list may
                // be empty.
                if (useWinforms)
                {
                    FileMovement.Copy_Winforms(paths);
                }
                else
                {
                    FileMovement.Copy_MFC(paths);
                }
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show("Unable to copy Projectwise item. Error: " + ex.Message, "ValvaRo", MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Opens the file specified in the search result, downloading it from Project Wise first.
        /// </summary>
        /// <returns>True if the item exists and was opened, otherwise False.</returns>
        public static bool OpenItem(PathInformation path, bool throwOnError = false)
        {
            // Returns false when the download fails (unless throwOnError is set) or when the local
            // file is not seen within the existence timeout.
            if (path is null) throw new ArgumentNullException("path");

            if (!path.IsItem)
                throw new ArgumentOutOfRangeException("path", path, "Path is not an item");

            var tempItem = GetItem(path, throwOnError);
            if (!string.IsNullOrEmpty(tempItem) && ExistsWithTimeout(tempItem))
            {
                ShellExecute("Open", tempItem);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Gets the file specified in the search result, downloading it from Project Wise first.
        /// </summary>
        private static string GetItem(PathInformation path, bool throwOnError = false)
        {
            if (path is null) throw new ArgumentNullException("path");

            if (!path.IsItem)
                throw new ArgumentOutOfRangeException("path", path, "Path is not an item");

            string tempItem = string.Empty;
            try
            {
                // Each call fetches the document again from ProjectWise and does not reuse a local
                // copy, so every open or copy goes through the server.
                tempItem = new ProjectWiseAdapter().DownloadDocument(path.FolderName, path.ItemName); // removed temp item and cache logic to fetch the file to ensure audit trail is trigerred in PW.
            }
            catch (Exception)
            {
                // When throwOnError is false, any download error is swallowed and the caller
                // receives an empty string.
                if(throwOnError)
                {
                    throw;
                }
            }
            return tempItem;
        }

        /// <summary>
        /// Always returns true: an existing document at the destination is left untouched and
        /// counts as success.
        /// </summary>
        internal static bool UploadFile(PathInformation destination, string sourcePath, string fileName)
        {
            var uploadToPath = "pw:" + destination.FolderName;
            var destFilePath = Path.Combine(uploadToPath, Path.GetFileName(fileName));
            var uploader = new Uploader();
            // Login has to come before the existence check and the upload, because both use the
            // same Uploader session.
            uploader.LoginToProjectWise(destFilePath);
            if (!uploader.DoesDocumentExists(destFilePath))
                uploader.UploadDocument(sourcePath, fileName, uploadToPath);
            return true;
        }

        public static void Delete(IEnumerable<PathInformation> paths)
        {
            if (paths == null)
                throw new ArgumentNullException("paths");

            foreach (var path in paths)
            {
                var location = path as Location;
                // The item is addressed as "<Protocol>:\<NormalisedPath>" and its folder as
                // "<Protocol>:<FolderName>". Each path gets its own Uploader.
                var normalisedPath = location.Protocol + @":\" + location.NormalisedPath;
                var pWFolderName = location.Protocol + ":" + path.FolderName;
                var uploader = new Uploader();
                uploader.DeleteItem(normalisedPath, pWFolderName);
            }
        }

        /// <summary>
        /// Links to the items in the specified locations.
        /// </summary>
        /// <param name="paths">Locations to link to.</param>
        public static void LinkItems(IEnumerable<PathInformation> paths)
        {
            if (paths == null)
                throw new ArgumentNullException("paths");

            var items = new List<string>();

            foreach (var path in paths)
            {
                var location = path as Location;
                // Trailing backslashes collapse to exactly one so the item name can be added
                // directly, e.g. "A\\\\" + "x.msg" becomes "A\\x.msg". A folder with no trailing
                // backslash is not given one.
                var folderName = location.Protocol + ":" + System.Text.RegularExpressions.Regex.Replace(path.FolderName, @"\\+$", @"\");
                var itemName = path.ItemName;
                var itemPath = folderName + itemName;
                items.Add(itemPath);
            }

            ItemLinker.FileLink(items, false);
        }

        public static bool ItemExists(PathInformation path)
        {
            var newPath = path.NormalisedPath;
            // Unlike Delete, this uses a fixed "pw:\" prefix, not the location's protocol.
            var fullPath = "pw:\\" + newPath;
            return new Uploader().DoesDocumentExists(fullPath);
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Uses task timeouts to check that a path exists without being stuck
        /// for long periods of time.
        /// </summary>
        /// <param name="path">Path to check exists</param>
        /// <returns>True if the path exists, otherwise false.</returns>
        private static bool ExistsWithTimeout(string path)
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
        private static bool ExistsWithTimeout(string path, TimeSpan timeout)
        {
            if (string.IsNullOrWhiteSpace(path)) throw new ArgumentNullException("path");
            bool exists = false;
            int threadId;

            try
            {
                threadId = -1;
                // The worker records its native thread id so a stalled File.Exists call can be
                // cancelled from outside.
                using (var task = new Task(delegate { threadId = AppDomain.GetCurrentThreadId(); exists = File.Exists(path); }))
                {
                    task.Start();
                    // If the timeout passes, the result stays false unless the cancelled call had
                    // already finished.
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
        private static void ShellExecute(string verb, string path)
        {
            if (string.IsNullOrWhiteSpace(verb)) throw new ArgumentNullException("verb");
            if (path is null) throw new ArgumentNullException("path");

            string sanitizedPath = ProcessSanitizer.SanitizeFilePath(path, "path");

            Process.Start(new ProcessStartInfo(sanitizedPath)
            {
                UseShellExecute = true,
                Verb = verb,
                FileName = sanitizedPath
            });
        }
        #endregion
    }
}
