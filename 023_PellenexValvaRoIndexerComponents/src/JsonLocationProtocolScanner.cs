/*
 * Scanner for locations whose path is JSON text after a "Json:" prefix, registered under the
 * protocol name "Json" with a backslash separator. ScanProtocolFolder strips the prefix and
 * trailing backslashes, then deserializes the location. When the protocol is SharePoint, it lists
 * the folder's files with a SharePoint FileFinder and reports each one through OnItemScan. Any
 * exception during a scan is reported through OnError and clears the success flag. Dispose only
 * sets a flag, and rescanning a single path does nothing.
 */
using Cyredor.Search;
using ValvaRo.Search;
using System;
using System.IO;
using System.Text.RegularExpressions;
using Pellenex.Diagnostics;
using Newtonsoft.Json;
using Common.Utilities;

namespace Pellenex.ValvaRo.Indexer.Components
{
    public class JsonLocationProtocolScanner : AbstractScanner, IDisposable
    {
        private bool disposedValue;
        /// <summary>
        /// isScanSuccessful is set to true after a complete SharePoint listing and to false on any
        /// caught exception. It stays unchanged for non-SharePoint locations.
        /// </summary>
        private bool isScanSuccessful;

        public JsonLocationProtocolScanner()
            : base("Json", "\\")
        { }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected override void ScanProtocolFolder(string jsonFolderPath)
        {
            try
            {
                // Regex.Replace removes every case-insensitive "Json:" occurrence, not only a
                // leading one, before the remaining text is parsed as JSON.
                System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("Json:", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                jsonFolderPath = regex.Replace(jsonFolderPath, string.Empty);
                jsonFolderPath = jsonFolderPath.TrimEnd(@"\".ToCharArray());

                JsonLocation jsonLocation = JsonConvert.DeserializeObject<JsonLocation>(jsonFolderPath);
                //Check whether the protocol is Sharepoint
                if (jsonLocation.Protocol == global::Common.Utilities.Protocol.Sharepoint)
                {
                    string site = jsonLocation.Site;
                    string library_urn = jsonLocation.Library_urn;
                    string folder = jsonLocation.Folder;
                    // The site, library URN and folder are joined into one absolute URL. The Uri
                    // constructor throws if the result isn't a valid absolute URI, and that error
                    // is reported by the catch below.
                    string fullPath = JsonLocation.MergeStrings(site, JsonLocation.MergeStrings(library_urn, folder));
                    Uri uri = new Uri(fullPath);
                    // GetLeftPart(UriPartial.Authority) returns the scheme, host and any port.
                    // Removing it leaves the server-relative path, starting with a slash, which
                    // FileFinder.Process expects next to the site.
                    string relativePath = fullPath.Replace(uri.GetLeftPart(UriPartial.Authority), string.Empty);
                    // Find all the items in the folder
                    global::ValvaRo.SharePoint.SearchUtilities.FileFinder finder = new global::ValvaRo.SharePoint.SearchUtilities.FileFinder(string.Empty, "*.*", DateTime.MinValue);
                    finder.Process(site, relativePath);
                    foreach (global::ValvaRo.SharePoint.SearchUtilities.FindInfo fileInfo in finder.Files)
                        ScanFile(jsonFolderPath, fileInfo.FullName, fileInfo.LastWriteTimeUtc, fileInfo.Length);
                    isScanSuccessful = true;

                }
            }
            catch (Exception ex)
            {
                isScanSuccessful = false;
                // The error location is built from the path as processed so far, so it may already
                // lack the "Json:" prefix.
                var location = new Location("Json", jsonFolderPath, FolderSeparator);
                OnError(location, ex);
            }
        }
        private void ScanFile(string jsponPath, string fullName, DateTime lastWriteTimeUtc, long size)
        {
            char[] delimiters = { '/', '\\' };
            // Both separators are searched because SharePoint names use slashes. For
            // "lib/a/report.docx" the last slash gives "report.docx", and a name with no separator
            // is used whole since the index is -1.
            var lastIndex = fullName.LastIndexOfAny(delimiters);

            string fileName = fullName.Substring(lastIndex + 1);
            // The item path is the JSON text, a backslash and the file name, which is the form
            // JsonLocationProtocolBuilder reads back from the folder name.
            var fileLocation = CreateLocation(jsponPath + FolderSeparator + fileName);
            var scannedItem = CreateScannedLocation(fileLocation, lastWriteTimeUtc, size);
            OnItemScan(scannedItem);
        }

        public override void RescanPath(PathInformation path)
        {
            // Not needed
        }

        #region Class methods

        protected virtual ScannedLocation CreateScannedLocation(Location location, DateTime lastWriteTime, long size, long documentId, long parentFolderId)
        {
            return new ScannedLocation(location, lastWriteTime, size, documentId, parentFolderId);
        }

        protected virtual ScannedLocation CreateScannedLocation(Location location, DateTime lastWriteTime, long size)
        {
            return new ScannedLocation(location, lastWriteTime, size);
        }

        protected virtual ScannedLocation CreateScannedLocation(Location location)
        {
            // Size and last write time are looked up on the location's path, as opposed to the
            // other overloads that take them from the caller.
            var info = FileFinder.BuildInformation(location.Path);
            return CreateScannedLocation(location, info.LastWriteTimeUtc, info.Length);
        }

        protected virtual ScannedLocation CreateScannedLocation(string path)
        {
            var location = CreateLocation(path);
            return CreateScannedLocation(location);
        }

        #endregion

        #region Overrides
        protected override Location CreateLocation(string path)
        {
            // Every location this scanner creates uses the "Json" protocol and a backslash
            // separator, matching the base constructor arguments.
            return new Location("Json", path, "\\");
        }

        protected override void OnEndScanningFolder(Location folder)
        {
            base.OnEndScanningFolder(folder);
        }

        #endregion
    }
}
