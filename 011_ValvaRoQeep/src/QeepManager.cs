/*
 * Wraps the asynchronous calls of Utilities in blocking calls: one lists a project's changed
 * files, and the others save a downloaded document as a uniquely named file in a QeepDownloads
 * folder under the temp directory.
 */
namespace ValvaRo.Qeep
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// QeepManager.
    /// </summary>
    public class QeepManager
    {
        #region Members
        private string _folderPath;

        public QeepManager(string folderPath)
        {
            _folderPath = folderPath;
        }

        public IList<QeepItem> GetAllEmails(DateTime lastScannedTime)
        {
            // Blocks on the task. The value stored by the constructor is sent as the project id,
            // and only files modified strictly after lastScannedTime come back.
            var fullSync = Utilities.GetEmails(_folderPath, lastScannedTime).Result;

            return fullSync;
        }

        public string DownloadDocumentFromId(string documentId)
        {
            string filePath = string.Empty;
            var downloadUrl = Utilities.GetDownloadUrl(documentId).Result;
            return GetEmail(downloadUrl, filePath);
        }
        public string GetEmail(string downloadUrl, string itemName)
        {
            string tempPath = Path.Combine(Path.GetTempPath(), "QeepDownloads");
            string fileExt = Path.GetExtension(itemName);
            // A fresh GUID in "N" form names each file, so repeated downloads do not overwrite one
            // another; the extension comes from itemName, so "a.msg" gives ".msg".
            string filePath = Path.Combine(tempPath, Guid.NewGuid().ToString("N") + fileExt);
            Directory.CreateDirectory(tempPath);

            using (var stream = Utilities.DownloadDocument(downloadUrl).Result)
            {
                using (FileStream fs = File.Create(filePath))
                {
                    stream.Seek(0, SeekOrigin.Begin);
                    stream.CopyTo(fs);
                    return filePath;
                }
            }
        }

        #endregion
    }
}
