/*
 * Static ViewPoint operations built on ViewpointManager, which is created anew for each call from
 * the path's folder name. GetDownloadItem fetches an item to a local path. OpenItem, and Copy for
 * each ViewPoint source, build on it before the shell or FileMovement handles the result.
 * Existence checks, deletes and uploads go straight to the ViewPoint services.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using Cyredor.DmLib.Clr;
using ValvaRo.Search;
using ValvaRo.Viewpoint;
using ValvaRo.Viewpoint.SearchUtilities;
using Common.Utilities;

// ReSharper disable once CheckNamespace
namespace ValvaRo.Protocols
{
    public class ViewPointImplementation
    {
        /// <summary>
        /// A private constructor means the class is only used through its static members.
        /// </summary>
        private ViewPointImplementation() { }

        public static void Copy(IEnumerable<PathInformation> sources, bool useWinforms)
        {
            if (sources == null)
            {
                throw new ArgumentNullException("sources");
            }

            try
            {
                List<string> itemsToCopy = new List<string>();

                foreach (var item in sources)
                {
                    // Sources whose Location protocol is not "Viewpoint" (compared
                    // case-insensitively) are skipped without notice.
                    if ((item as Location).Protocol.Equals("Viewpoint", StringComparison.OrdinalIgnoreCase))
                    {
                        itemsToCopy.Add(GetDownloadItem(item));
                    }
                }

                if (useWinforms)
                    FileMovement.Copy_Winforms(itemsToCopy);
                else
                    FileMovement.Copy_MFC(itemsToCopy);
            }
            catch (Exception exception)
            {
                // Errors are shown to the user as a warning box and not rethrown, so callers
                // cannot tell whether the copy succeeded.
                Pellenex.Wpf.Themes.CustomControls.MessageBox.CustomMessageBox.Show("Unable to copy ViewPoint item. Error: " + exception.Message, "ValvaRo", Pellenex.Wpf.Themes.CustomControls.MessageBox.MessageBoxIcon.Warning);
            }
        }

        public static void ExploreFolder(PathInformation path)
        {
            if (path == null)
                throw new ArgumentNullException("path");

            string filePath = string.Empty;

            // The method only acts when FolderName ends in "*". Every asterisk is then removed,
            // e.g. "C:\Mail*" becomes "C:\Mail"; with no trailing asterisk, filePath stays empty
            // and nothing starts.
            if (path.FolderName.EndsWith("*"))
            {
                filePath = path.FolderName.Replace("*", "");
            }

            if (!string.IsNullOrWhiteSpace(filePath))
            {
                // The path is passed through SanitizeFilePath before the shell start.
                filePath = ProcessSanitizer.SanitizeFilePath(filePath, "folderName");
                Process.Start(filePath);
            }
        }

        public static bool OpenItem(PathInformation path)
        {
            if (path == null)
                throw new ArgumentNullException("path");

            if (!path.IsItem)
                throw new ArgumentOutOfRangeException("path", path, "Path is not an item");

            String downloadItem = GetDownloadItem(path);
            // GetDownloadItem returns "" after a service fault, so File.Exists fails and the
            // method returns false rather than throwing.
            if (File.Exists(downloadItem))
            {
                ShellExecute("Open", downloadItem);
                return true;
            }
            return false;
        }

        public static string GetDownloadItem(PathInformation path)
        {
            String downloadItem = string.Empty;

            try
            {
                if (path == null)
                    throw new ArgumentNullException("path");

                if (!path.IsItem)
                    throw new ArgumentOutOfRangeException("path", path, "Path is not an item");

                // The folder name is used twice, to build the adapter and as the GetEmail
                // argument; the returned string is the local path that OpenItem and Copy use.
                downloadItem = new ViewpointManager(
                    new ViewpointAdapter(path.FolderName)).GetEmail(path.FolderName, path.ItemName);
            }
            catch (FaultException<FourProjectsAPI.STSService.FaultInfo>)
            {
            }
            catch (System.Web.Services.Protocols.SoapException)
            {
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return downloadItem;
        }

        public static bool ItemExists(PathInformation path)
        {
            if (path == null)
                throw new ArgumentNullException("path");

            if (!path.IsItem)
                throw new ArgumentOutOfRangeException("path", path, "Path is not an item");

            // The item is looked up by the last segment of ItemName, taken from GetFileName.
            return new ViewpointManager(new ViewpointAdapter(path.FolderName)).GetViewPointItem(path.FolderName, GetFileName(path)) != null;
        }

        public static void ShellExecute(string verb, string path)
        {
            if (string.IsNullOrWhiteSpace(verb))
                throw new ArgumentNullException("verb");

            if (path == null)
                throw new ArgumentNullException("path");

            ProcessStartInfo info = new ProcessStartInfo(path);
            info.UseShellExecute = true;
            // UseShellExecute with a verb lets the file's registered handler open it, not a direct
            // executable launch.
            info.Verb = verb;
            info.FileName = path;
            Process.Start(info); 
        }

        internal static bool UploadFile(PathInformation destination, string tempItem, string fileName)
        {
            // Returns true whenever Upload returns without throwing.
            Uploader.Upload(destination.FolderName, tempItem, fileName, false);
            return true;
        }

        internal static string GetFileName(PathInformation path)
        {
            // Keeps the text after the last "/" and trims it; for example, "Inbox/2020/ note.msg "
            // gives "note.msg", and a name with no slash is just trimmed.
            var array = path.ItemName.Split("/".ToCharArray());
            return array[array.Length - 1].TrimStart().TrimEnd();
        }

        public static bool Delete(IEnumerable<PathInformation> paths)
        {
            bool success = true;

            foreach (var path in paths)
            {
                // Path.GetFileName splits on both separators, unlike GetFileName above, which only
                // splits on "/".
                string vpFilePath = Path.GetFileName(path.ItemName).Trim();
                // The non-short-circuit &= calls DeleteEmail for every path even after a failure;
                // the result is true only if each delete succeeded, and true for an empty
                // sequence.
                success &= new ViewpointManager(new ViewpointAdapter(path.FolderName)).DeleteEmail(path.FolderName, vpFilePath);
            }

            return success;
        }
    }
}
