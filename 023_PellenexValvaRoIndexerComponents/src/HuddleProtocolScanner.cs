namespace Pellenex.ValvaRo.Indexer.Components
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    using Cyredor.Search;
    using Pellenex.Diagnostics;

    using global::ValvaRo.Huddle;
    using global::ValvaRo.Search;

    /// <summary>
    /// Class for a scanning Huddle protocol locatation.
    /// </summary>
    public class HuddleProtocolScanner : AbstractScanner, IDisposable
    {
        /// <summary>
        /// Disposed flag.
        /// </summary>
        private bool disposedValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="HuddleProtocolScanner"/> class.
        /// </summary>
        public HuddleProtocolScanner()
            : base("Huddle", "\\")
        {
        }

        /// <summary>
        /// Clean up memory used by the class.
        /// </summary>
        /// <param name="disposing">True if we want to dispose of memory.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                this.disposedValue = true;
            }
        }

        /// <summary>
        /// Dispose of memory.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Scan a folder.
        /// </summary>
        /// <param name="folder">Name of folder.</param>
        protected override void ScanProtocolFolder(string folder)
        {
            try
            {
                // The trailing separator is trimmed so that joining in ScanFile leaves a single
                // backslash.
                folder = folder.TrimEnd('\\');

                // MinValue means every email is fetched on each scan; there is no incremental
                // cut-off.
                var lastSavedDate = DateTime.MinValue;
                IList<HuddleItem> emailinfos = new HuddleManager(folder).GetAllEmails(lastSavedDate);
                HuddleLogger.Instance.Log("Number of emails scanned in location: " + emailinfos.Count, folder);

                // scan file for each huddle email.
                foreach (HuddleItem scannedItem in emailinfos)
                {
                    this.ScanFile(folder, scannedItem);
                }
            }
            catch (AggregateException e)
            {
                HuddleLogger.Instance.Log("Exception in scanprotocol folder", e, ReportLevelType.Error);
                if (e.InnerException != null)
                {
                    // The first inner exception of an AggregateException is rethrown in place of
                    // the wrapper, which resets its stack trace.
                    throw e.InnerException;
                }

                throw;
            }
            catch (Exception e)
            {
                HuddleLogger.Instance.Log("Exception occured in scanprotocolfolder method:", e, ReportLevelType.Error);
                // throw e resets the stack trace to this point.
                throw e;
            }
            finally
            {
                HuddleLogger.Instance.Log("In finally block. Scanning finished for location", folder);
            }
        }

        /// <summary>
        /// ScanFile creates a scanned Item which can be sent to builders of that Protocol.
        /// </summary>
        /// <param name="folder">The folder.</param>
        /// <param name="scannedItem">The scanned item.</param>
        private void ScanFile(string folder, HuddleItem scannedItem)
        {
            // The item name becomes "documentId&itemName", which keeps the path unique when two
            // emails share a name.
            var file = scannedItem.DocumentId + "&" + scannedItem.ItemName;
            var lastWriteTime = scannedItem.LastModifiedTime;
            var size = scannedItem.ItemSize;
            // Convert.ToInt64 throws FormatException on ids that are not numeric, and this aborts
            // the whole folder scan.
            var parentFolderId = Convert.ToInt64(scannedItem.FolderId);
            var documentId = Convert.ToInt64(scannedItem.DocumentId);
            var downloadUrl = scannedItem.Downloadurl;

            var location = this.CreateLocation(folder + this.FolderSeparator + file);
            var item = this.CreateScannedLocation(location, lastWriteTime, size, documentId, parentFolderId, downloadUrl);
            this.OnItemScan(item);
        }

        /// <summary>
        /// Schedules a rescan of the location path.
        /// </summary>
        /// <param name="path">Path.</param>
        public override void RescanPath(PathInformation path)
        {
        }

        /// <summary>
        /// Creates a scanned Location from the location, lastWriteTime,size.
        /// </summary>
        /// <param name="location">Scanned location.</param>
        /// <param name="lastWriteTime">Last modified time.</param>
        /// <param name="size">File size.</param>
        /// <param name="documentId">Huddle document id.</param>
        /// <param name="parentFolderId">Huddle parent folder id.</param>
        /// <param name="downloadUrl">The download URL.</param>
        /// <returns>Scanned location.</returns>
        protected virtual ScannedLocation CreateScannedLocation(Location location, DateTime lastWriteTime, long size, long documentId, long parentFolderId, string downloadUrl)
        {
            return new ScannedLocation(
                location,
                lastWriteTime,
                size,
                documentId,
                parentFolderId,
                downloadUrl);
        }

        /// <summary>
        /// Creates a scanned Location from the location,lastWriteTime,size.
        /// </summary>
        /// <param name="location">Scanned location.</param>
        /// <param name="lastWriteTime">Last modified time.</param>
        /// <param name="size">File size.</param>
        /// <returns>Scanned location.</returns>
        protected virtual ScannedLocation CreateScannedLocation(Location location, DateTime lastWriteTime, long size)
        {
            return new ScannedLocation(location, lastWriteTime, size);
        }

        /// <summary>
        /// Creates a scanned Location from a location, reading lastWriteTime &amp; size from the file.
        /// </summary>
        /// <param name="location">Scanned location.</param>
        /// <returns>Scanned location.</returns>
        protected virtual ScannedLocation CreateScannedLocation(Location location)
        {
            FindInfo findInfo = FileFinder.BuildInformation(location.Path);
            // File metadata is read from disk, so this overload applies only to paths that exist
            // locally.
            return this.CreateScannedLocation(location, findInfo.LastWriteTimeUtc, findInfo.Length);
        }

        /// <summary>
        /// Creates a scanned Location from a location,lastWriteTime &amp; size based on file path.
        /// </summary>
        /// <param name="path">File path.</param>
        /// <returns>Scanned location.</returns>
        protected virtual ScannedLocation CreateScannedLocation(string path)
        {
            Location location = this.CreateLocation(path);
            return this.CreateScannedLocation(location);
        }

        /// <summary>
        /// Creates the location.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>Location.</returns>
        protected override Location CreateLocation(string path)
        {
            return new Location("Huddle", path, "\\");
        }

        /// <summary>
        /// On End scan folder.
        /// </summary>
        /// <param name="folder">Folder object.</param>
        protected override void OnEndScanningFolder(Location folder)
        {
            base.OnEndScanningFolder(folder);
        }
    }
}
