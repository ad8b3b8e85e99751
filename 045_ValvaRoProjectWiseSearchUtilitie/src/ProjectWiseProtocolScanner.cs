using Cyredor.Search;
using ValvaRo.Search;
using Pellenex.ValvaRo.ProjectWise;
using System;
using System.Collections.Generic;
using System.IO;
using System.Timers;

namespace ValvaRo.ProjectWise.SearchUtilities
{
    /// <summary>
    /// Scanner that returns non-file based versions
    /// </summary>
    public class ProjectWiseProtocolScanner : AbstractScanner, IDisposable
    {

        /// <summary>
        /// The timer is only disposed here; nothing in this class starts it.
        /// </summary>
        private readonly System.Timers.Timer rescanTimer = new System.Timers.Timer();
        private bool disposed;
        private bool isScanSuccessful = false;


        /// <summary>
        /// Initalises an instance of the ProjectWiseProtocolScanner class.
        /// </summary>
        public ProjectWiseProtocolScanner() : base("Pw", "\\") { }

        /// <inheritdoc/>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes managed resources if required.
        /// </summary>
        /// <param name="disposing">Dispose resources if true.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Only the disposing path does work, and the flag makes a second call do nothing.
            if (disposing && !this.disposed)
            {
                if (this.rescanTimer != null)
                {
                    this.rescanTimer.Dispose();
                }

                this.disposed = true;
            }
        }

        /// <summary>
        /// Scans the specified location through the ProjectWise protocol for any documents. This allows the user to make the assumption that
        /// the default Location class type is used (namely PW).
        /// </summary>
        /// <param name="folder">The path, URL or account name to search.</param>
        protected override void ScanProtocolFolder(string folder)
        {
           
                // Reset on each scan so a failure cannot leave the result of an earlier successful
                // scan behind.
                isScanSuccessful = false;
                ProjectWiseAdapter adapter = null;
                try
                {
                    adapter = new ProjectWiseAdapter();
                    IList<ProjectWiseItem> medata = adapter.GetAllEmails(folder);
                    foreach (ProjectWiseItem file in medata)
                    {

                        FindInfo fileInfo = new FindInfo(folder, file.ProjectWiseItemFullPath, file.LastModifiedTime, file.ItemSize, file.ProjectWiseId, file.ProjectWiseFolderId);
                        this.ScanFile(fileInfo);
                    }
                    // Set only after every item was scanned, so a partial scan counts as failed.
                    isScanSuccessful = true;
                }
                catch(Exception ex)
                {
                    Pellenex.ProjectWise.ProjectWiseLogger.Instance.Log("Exception occured in scanprotocolfolder method:", ex, Pellenex.Diagnostics.ReportLevelType.Error);
                    // Rethrown after logging so the caller still sees the failure;
                    // isScanSuccessful stays false.
                    throw;
                }
                finally
                {
                    if (adapter != null)
                    {
                        // The adapter is disposed whether the scan succeeded or threw.
                        adapter.Dispose();
                    }
                }
            
        }


        /// <summary>
        /// Realises a requst by rescanning a path ie a Url path to determine how to obtain the required scanned data. No actual file system rescan is done.
        /// </summary>
        /// <param name="path">The URL path of the Pw file type to scan for.</param>
        public override void RescanPath(PathInformation path)
        {
            if (path.IsItem == true)
            {
                this.WriteDiagnosticMessage("Path is an item and the path is" + path + "Normalised path : "+ path.NormalisedPath  );
                // The link is lower-cased before splitting; the first query value is read as the
                // folder id and the second as the item id.
                string[] linkSegs = path.NormalisedPath.ToLower().Split('?');

                // A link with no '?' or fewer than two query pairs throws
                // IndexOutOfRangeException.
                string[] querySegs = linkSegs[1].Split('&');
                string projectwisefolder = querySegs[0].Split('=')[1];
                string projectwiseitem = querySegs[1].Split('=')[1];

                string folderName = path.FolderName;
                // IndexOf returns -1 when ItemName has no '?', and Substring then throws.
                string itemname = path.ItemName.Substring(0, path.ItemName.IndexOf("?"));
                string root = folderName;
                string fullname = root + (root.EndsWith("\\") == true ? String.Empty : path.FolderSeparator) + itemname;
                // The time is set to now and the size to 0 since no lookup is made;
                // Convert.ToInt32 throws on non-numeric or out-of-range ids.
                FindInfo fileInfo = new FindInfo(folderName, fullname, DateTime.UtcNow, 0, Convert.ToInt32(projectwiseitem), Convert.ToInt32(projectwisefolder));
                this.ScanFile(fileInfo);

            }
        }

        public void WriteDiagnosticMessage(string message)
        {           
            Pellenex.ProjectWise.ProjectWiseLogger.Instance.Log(message, string.Empty, Pellenex.Diagnostics.ReportLevelType.Debug);            
        }

        #region Helpers

        private void ScanFile(FindInfo file)
        {
            var name = file.Name;
            var lastWriteTime = file.LastWriteTimeUtc;
            var size = file.Length;
            var projectWiseDocumentId = file.ScannedDocumentId;
            var projectWiseFolderId = file.ParentFolderId;
            // The location path comes from Root and Name, not FullName.
            var location = this.CreateLocation(file.Root + this.FolderSeparator + name);
            var scannedFile = this.CreateScannedLocation(location, lastWriteTime, size, projectWiseDocumentId, projectWiseFolderId);


            this.OnItemScan(scannedFile);
        }



        /// <summary>
        /// Create a ScannedLocation object to represent a scanned item.
        /// </summary>
        /// <returns>
        /// An instance of <see cref="ScannedLocation"/> class type.
        /// </returns>
        /// <param name="location">The scanned location instance.</param>
        /// <param name="lastWriteTime">The last <see cref="DateTime"/> the file was written.</param>
        /// <param name="size">The overall size of the file measured in bytes.</param>
        protected virtual ScannedLocation CreateScannedLocation(Location location, DateTime lastWriteTime, long size, long documentId, long parentFolderId)
        {
            // The long ids are narrowed to int with an unchecked cast.
            return new ScannedLocation(location, lastWriteTime, size, (int)documentId, (int)parentFolderId);
        }

        /// <summary>
        /// Create a ScannedLocation object to represent a scanned item.
        /// </summary>
        /// <returns>
        /// An instance of <see cref="ScannedLocation"/> class type.
        /// </returns>
        /// <param name="location">The scanned location instance.</param>
        /// <param name="lastWriteTime">The last <see cref="DateTime"/> the file was written.</param>
        /// <param name="size">The overall size of the file measured in bytes.</param>
        protected virtual ScannedLocation CreateScannedLocation(Location location, DateTime lastWriteTime, long size)
        {
            return new ScannedLocation(location, lastWriteTime, size);
        }




        /// <summary>
        /// Create a ScannedLocation object to represent a scanned item.
        /// </summary>
        /// <returns>
        /// An instance of <see cref="ScannedLocation"/> class type.
        /// </returns>
        /// <param name="location">The scanned location instance.</param>
        protected virtual ScannedLocation CreateScannedLocation(Location location)
        {
            var result = FileFinder.BuildInformation(location.Path);
            return this.CreateScannedLocation(location, result.LastWriteTimeUtc, result.Length);
        }


        /// <summary>
        /// Create a ScannedLocation object to represent a scanned item.
        /// </summary>
        /// <returns>
        /// An instance of <see cref="ScannedLocation"/> class type.
        /// </returns>
        /// <param name="path">The path of item.</param>
        protected virtual ScannedLocation CreateScannedLocation(string path)
        {
            var location = this.CreateLocation(path);
            return this.CreateScannedLocation(location);
        }


        /// <summary>
        /// Create a location object for the specified parameters.
        /// </summary>
        /// <param name="path">The path of the location.</param>
        protected override Location CreateLocation(string path)
        {
            return new Location("Pw", path, "\\");
        }


        /// <summary>
        ///  Method that is called when the scanner has finished scanning a folder.
        /// </summary>
        /// <param name="folder">The <see cref="Location"/> of the folder.</param>
        protected override void OnEndScanningFolder(Location folder)
        {
            // End-of-folder handling runs only after a complete scan, so a failed or partial scan
            // does not report the folder as finished.
            if (isScanSuccessful)
            {
                base.OnEndScanningFolder(folder);
            }
        }

        #endregion
    }
}
