namespace ValvaRo.Huddle
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Pellenex.ValvaRo.StoresDb;

    /// <summary>
    /// HuddleManager.
    /// </summary>
    public class HuddleManager
    {
        #region Members
        private string _folderPath;

        public HuddleManager(string folderPath)
        {
            _folderPath = folderPath;
        }

        /// <summary>
        /// The folder's API URI, taken from the guid its store was saved under ("Huddle:" and the
        /// path, as the filer looks it up): the guid is Utilities.uidprefix followed by the URI.
        /// </summary>
        private string FolderUri
        {
            get
            {
                using (var stores = new Stores())
                {
                    string guid = stores.GetStoreGuidByLocation("Huddle:" + _folderPath);
                    if (guid == null || !guid.StartsWith(Utilities.uidprefix, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new ArgumentOutOfRangeException(nameof(_folderPath), _folderPath, "Unknown Huddle location");
                    }

                    return guid.Substring(Utilities.uidprefix.Length);
                }
            }
        }

        /// <summary>
        /// Blocks the caller on the async call through Result, and any failure surfaces wrapped in
        /// an AggregateException.
        /// </summary>
        public IList<HuddleItem> GetAllEmails(DateTime lastScannedTime)
        {
            return Utilities.GetEmails(FolderUri, lastScannedTime).Result;
        }

        public string DownloadDocumentFromId(string documentId)
        {
            var downloadUrl = Utilities.GetDownloadUrl(documentId).Result;
            return GetEmail(downloadUrl, documentId, string.Empty);
        }

        /// <summary>
        /// Downloads to "HuddleDownloads" in the temp folder, as the document id with the item's
        /// extension.
        /// </summary>
        public string GetEmail(string downloadUrl, string documentId, string itemName)
        {
            string tempPath = Path.Combine(Path.GetTempPath(), "HuddleDownloads");
            string fileExt = Path.GetExtension(itemName);
            Directory.CreateDirectory(tempPath);
            string filePath = Path.Combine(tempPath, documentId + fileExt);

            using (var stream = Utilities.DownloadDocument(downloadUrl).Result)
            {
                using (FileStream fs = File.Create(filePath))
                {
                    stream.CopyTo(fs);
                    return filePath;
                }
            }
        }

        #endregion
    }
}
