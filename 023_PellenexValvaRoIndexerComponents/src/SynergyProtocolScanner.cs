/*
 * Scans Synergy folders for the indexer. Each item that a SynergyManager reports for a folder
 * becomes a scanned location, raised through OnItemScan. ScanProtocolFolder records whether the
 * manager did a full scan. OnEndScanningFolder then passes the end-of-folder notification to the
 * base scanner only in that case. Locations use the "Synergy" protocol and a backslash separator.
 */
using Cyredor.Search;
using ValvaRo.Search;
using ValvaRo.Synergy;
using System;
using System.Linq;
using Pellenex.Diagnostics;

namespace Pellenex.ValvaRo.Indexer.Components
{
    public class SynergyProtocolScanner : AbstractScanner, IDisposable
    {
        private bool disposedValue;
        /// <summary>
        /// Shared between ScanProtocolFolder and OnEndScanningFolder. It holds the outcome of the
        /// most recent folder scan.
        /// </summary>
        bool fullScan = true;
        public SynergyProtocolScanner()
            : base("Synergy", @"\")
        { }
        
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        public new void Dispose()
        {
            Dispose(true);
        }
        protected override void ScanProtocolFolder(string folder)
        {
            try
            {
                // This is cleared first, so an exception thrown before the manager answers leaves
                // the scan marked as partial.
                fullScan = false;
                // Trimming avoids a doubled separator when item paths are built later. For
                // example, "Inbox\" becomes "Inbox", and an item path is then "Inbox\name".
                folder = folder.TrimEnd('\\');

                SynergyManager synergyManager = new SynergyManager(folder);
                var scanFolder = synergyManager.ScanSynergyFolder();
                var scannedSynergyObjects = scanFolder.ScannedItems;
                // A null fullScanDone counts as a partial scan, the same as false.
                fullScan = scanFolder.fullScanDone.HasValue && scanFolder.fullScanDone.Value;
                SynergyLogger.Instance.Log("Number of emails scanned in location: " + scannedSynergyObjects.Count, folder);
                foreach (var item in scannedSynergyObjects)
                {
                    ScanFile(folder, item);
                }
            }
            catch (Exception ex)
            {
                SynergyLogger.Instance.Log("Exception occured in scanprotocolfolder method:", ex, ReportLevelType.Error);
                throw ex;
            }
            finally
            {
                SynergyLogger.Instance.Log("In finally block. Scanning finished for location", folder);
            };


        }
        private void ScanFile(string folder, SynergyItem scannedItem)
        {
            string name = scannedItem.SynergyItemName;
            var lastModifiedTime = scannedItem.LastModifiedTime;
            var itemsize = scannedItem.ItemSize;
            long synergyFolderId = Convert.ToInt64(scannedItem.SynergyFolderId);
            long documentId = Convert.ToInt64(scannedItem.DocumentId);

            // The item path is the folder, the separator and the item name, for example "Inbox"
            // and "a.msg" give "Inbox\a.msg" with a backslash separator.
            Location location = CreateLocation(folder + this.FolderSeparator + name);
            ScannedLocation scannedLocation = this.CreateScannedLocation(location, lastModifiedTime, itemsize, documentId, synergyFolderId);
            OnItemScan(scannedLocation);
        }

		public override void RescanPath(PathInformation path)
		{
		}

		/// <summary>
		/// This overload carries the Synergy document ID and parent folder ID, which the other
		/// overloads leave out.
		/// </summary>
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
			// Timestamp and length come from the file system for the location's path, not from
			// Synergy item data.
			FindInfo info = FileFinder.BuildInformation(location.Path);
			return this.CreateScannedLocation(location, info.LastWriteTimeUtc, info.Length);
		}

		protected virtual ScannedLocation CreateScannedLocation(string path)
		{
			Location location = this.CreateLocation(path);
			return this.CreateScannedLocation(location);
        }

        protected override Location CreateLocation(string path)
        {            
            return new Location("Synergy", path, @"\");
        }
        
        /// <summary>
        /// A partial scan is only logged. Withholding the base call keeps the base scanner from
        /// treating the folder as completely scanned.
        /// </summary>
        protected override void OnEndScanningFolder(Location folder)
        {
            if (fullScan)
            {
                SynergyLogger.Instance.Log("Full scan completed", folder.Path);
                base.OnEndScanningFolder(folder);
            }
            else
            {
                SynergyLogger.Instance.Log("Partial scan completed", folder.Path);
            }
        }
    }
}
