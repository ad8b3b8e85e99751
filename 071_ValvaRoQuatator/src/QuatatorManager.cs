/*
 * Synchronous facade over Utilities for listing, downloading and deleting documents; the folder
 * path given at construction is used only for listing.
 */
using System;
using System.Collections.Generic;

namespace ValvaRo.Quatator
{
    public class QuatatorManager
    {
        #region Variables

        private string folderPath;

        #endregion


        public QuatatorManager(string folderPath)
        {
            this.folderPath = folderPath;
        }

        public IList<QuatatorItem> GetAllEmails(DateTime lastScannedTime)
        {
            // Result blocks the calling thread until the asynchronous call finishes, and failures
            // arrive wrapped in an AggregateException.
            return Utilities.GetAllDocumentsInFolder(folderPath, lastScannedTime).Result;
        }

        public string GetEmail(string folderPath, string itemName, string documentId)
        {
            // The downloaded content is chosen by documentId alone.
            return Utilities.DownloadDocument(documentId).Result;
        }

        public bool DeleteItem(string documentId)
        {
            return Utilities.DeleteItem(documentId).Result;
        }
    }
}
