using Cyredor.Search;
using ValvaRo.Search;
using Pellenex.ValvaRo.ProjectWise;
using System;
using System.IO;

namespace ValvaRo.ProjectWise.SearchUtilities
{
    /// <summary>
    /// Scanner that returns non-file based versions
    /// </summary>
    public class ProjectWiseProtocolScannerEx : AbstractScanner
    {
        /// <summary>
        /// Initalises an instance of the ProjectWiseProtocolScannerEx class.
        /// </summary>
        public ProjectWiseProtocolScannerEx() : base("Pw", "\\") { }

        /// <summary>
        /// Quickly scans the specified location to determine any document.
        /// </summary>
        /// <param name="folder">The path to the local directory.</param>
        protected override void ScanProtocolFolder(string folder)
        {
            // Errors are logged and then rethrown so the caller still sees the failure.
            try
            {
                IProjectWiseAdapter adapter = new ProjectWiseAdapterEx();
                var medata = adapter.GetAllEmails(folder);
                // Each item is passed on with its own id and folder id so the builder can download
                // it later without another lookup.
                foreach (ProjectWiseItem file in medata)
                {

                    FindInfo fileInfo = new FindInfo(folder, file.ProjectWiseItemFullPath, file.LastModifiedTime, file.ItemSize, file.ProjectWiseId, file.ProjectWiseFolderId);
                    this.ScanFile(fileInfo);
                }
            }catch (Exception ex)
            {
                Pellenex.ProjectWise.ProjectWiseLogger.Instance.Log("ScanProtocolFolder error", ex, Pellenex.Diagnostics.ReportLevelType.Error);
                throw;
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
                Pellenex.ProjectWise.ProjectWiseLogger.Instance.Log("Path is an item", path.ToString(), Pellenex.Diagnostics.ReportLevelType.Debug);
                // The link is lower-cased before splitting, so the ids are parsed from text like
                // "...?a=12&b=34"; the first query value is the folder id and the second the item
                // id.
                string[] linkSegs = path.NormalisedPath.ToLower().Split('?');

                // A link with no '?' or fewer than two query pairs throws IndexOutOfRangeException
                // here.
                string[] querySegs = linkSegs[1].Split('&');
                string projectwisefolder = querySegs[0].Split('=')[1];
                string projectwiseitem = querySegs[1].Split('=')[1];

                string folderName = path.FolderName;
                // IndexOf returns -1 when ItemName has no '?', and Substring then throws.
                string itemname = path.ItemName.Substring(0,path.ItemName.IndexOf("?"));
                string root = folderName;
                // A separator is added only when the folder does not already end with one, so "A\"
                // + "b" and "A" + "b" both give "A\b".
                string fullname = root + (root.EndsWith("\\") == true ? String.Empty : path.FolderSeparator) + itemname;
                // The time is set to now and the size to 0 because no lookup is made; the builder
                // later fills in the size from the downloaded copy.
                FindInfo fileInfo = new FindInfo(folderName, fullname, DateTime.UtcNow, 0, Convert.ToInt32(projectwiseitem), Convert.ToInt32(projectwisefolder));
                this.ScanFile(fileInfo);
            }
        }


        #region Helpers

        private void ScanFile(FindInfo file)
        {
            var name = file.Name;
            var lastWriteTime = file.LastWriteTimeUtc;
            var size = file.Length;
            var projectWiseDocumentId = file.ScannedDocumentId;
            var projectWiseFolderId = file.ParentFolderId;
            // The location path is rebuilt from Root and Name, not from FullName, so any subfolder
            // part of FullName is dropped.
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
            // The ids are narrowed from long to int with an unchecked cast, so values beyond Int32
            // range wrap.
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
            // Reads the file system through FileFinder, unlike the id-based overload used by
            // ScanFile.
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
            base.OnEndScanningFolder(folder);            
        }

        #endregion
    }
}
