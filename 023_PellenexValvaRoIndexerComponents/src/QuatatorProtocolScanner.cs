/*
 * Enumerates the emails QuatatorManager reports for a folder and raises OnItemScan once per email.
 * ScanProtocolFolder drives the loop. ScanFile turns each QuatatorItem into a ScannedLocation
 * whose path joins the folder with the document id and item name. The CreateScannedLocation
 * overloads chain from path to Location to file-system info, while ScanFile uses the overload that
 * carries ids directly. Disposal only sets a flag, and RescanPath does nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cyredor.Search;
using Cyredor.Search.Mm;
using ValvaRo.Quatator;
using ValvaRo.Search;
using Pellenex.Diagnostics;

namespace Pellenex.ValvaRo.Indexer.Components
{
    public class QuatatorProtocolScanner : AbstractScanner, IDisposable
    {
        public QuatatorProtocolScanner() : base("Quatator", "\\")
        {

        }

        #region IDisposable Support

        /// <summary>
        /// Only records that Dispose ran; no resources are released.
        /// </summary>
        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        public void Dispose() => Dispose(true);

        #endregion


        protected override void ScanProtocolFolder(string folder)
        {
            try
            {
                // Removes trailing backslashes so the separator appended in ScanFile does not
                // follow an existing one.
                folder = folder.TrimEnd('\\');
                DateTime lastScanTime = DateTime.MinValue;                
                // DateTime.MinValue is passed as the last scan time on every call, since no
                // earlier scan time is kept.
                IList<QuatatorItem> emailItems = (new QuatatorManager(folder)).GetAllEmails(lastScanTime);
                foreach (var item in emailItems)
                {
                    ScanFile(folder, item);
                }
            }
            catch(Exception e)
            {
                QuatatorLogger.Instance.Log("Exception occured in scanprotocolfolder method:", e, ReportLevelType.Fatal);
                // An exception from any item, including conversions in ScanFile, ends the whole
                // folder scan here after logging.
                throw e;
            }
            finally
            {                
                // Logged on both success and failure because it sits in finally.
                QuatatorLogger.Instance.Log("In finally block. Scanning finished for location", folder, ReportLevelType.Info);
            }
        }

        private void ScanFile(string folder, QuatatorItem scannedItem)
        {
            // For document id 42 and item name Report this gives "42&Report".
            string fileName = $"{scannedItem.DocumentId}&{scannedItem.QuatatorItemName}";
            DateTime lastWriteTime = scannedItem.LastModifiedTime;
            // A size of zero or less is replaced by 4096, so an item reporting 0 bytes is recorded
            // as 4096.
            int fileLength = scannedItem.ItemSize > 0 ? scannedItem.ItemSize : 4096;
            // Convert.ToInt64 throws for values it cannot convert, which aborts the folder scan
            // through the catch above.
            long parentFolderId = Convert.ToInt64(scannedItem.QuatatorFolderId);
            long documentId = Convert.ToInt64(scannedItem.DocumentId);
            var value = CreateLocation(folder + FolderSeparator + fileName);
            ScannedLocation scannedLocation = CreateScannedLocation(value, lastWriteTime, fileLength, documentId, parentFolderId);
            OnItemScan(scannedLocation);
        }

        /// <summary>
        /// Rescanning a path is not supported for this protocol.
        /// </summary>
        /// <param name="path">Absolute path to rescan.</param>
        public override void RescanPath(PathInformation path)
        {
        }

        /// <inheritdoc/>
        protected virtual ScannedLocation CreateScannedLocation(Location location, DateTime lastWriteTime, long size, long documentId, long parentFolderId)
        {
            // Keeps the document and parent folder ids that QuatatorProtocolBuilder later reads
            // from the scanned item.
            return new ScannedLocation(location, lastWriteTime, size, documentId, parentFolderId);
        }

        /// <inheritdoc/>
        protected virtual ScannedLocation CreateScannedLocation(Location location, DateTime lastWriteTime, long size)
        {
            return new ScannedLocation(location, lastWriteTime, size);
        }

        /// <inheritdoc/>
        protected virtual ScannedLocation CreateScannedLocation(Location location)
        {
            // Reads the last write time and length from the file system at location.Path.
            FindInfo info = FileFinder.BuildInformation(location.Path);
            return CreateScannedLocation(location, info.LastWriteTimeUtc, info.Length);
        }

        /// <inheritdoc/>
        protected virtual ScannedLocation CreateScannedLocation(string path)
        {
            Location location = CreateLocation(path);
            return CreateScannedLocation(location);
        }

        /// <inheritdoc/>
        protected override Location CreateLocation(string path)
        {
            // Uses the same protocol name and separator passed to the base constructor.
            return new Location("Quatator", path, "\\");
        }

        protected override void OnEndScanningFolder(Location folder)
        {
            base.OnEndScanningFolder(folder);
        }
    }

}
