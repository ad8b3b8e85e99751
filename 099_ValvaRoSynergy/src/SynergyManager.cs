using Common.Registry;
using Newtonsoft.Json.Linq;
using Pellenex.Diagnostics;
using System;
using System.IO;
using System.Linq;

namespace ValvaRo.Synergy
{
    /// <summary>
    /// Reads the documents of one Synergy folder, given by its location path, blocking on the async
    /// API calls.
    /// </summary>
    public class SynergyManager
    {
        private readonly string folderPath;
        private SynergyFolder folder;

        public SynergyManager(string folderPath)
        {
            this.folderPath = folderPath;
        }

        private SynergyFolder Folder
        {
            get { return this.folder ?? (this.folder = Utilities.GetFolderDetails(this.folderPath)); }
        }

        /// <summary>
        /// Lists the folder's .msg and .eml documents, a page of UserSettings.SynergyDocumentsPageSize
        /// at a time. A failure on the first page throws; on a later page the pages read so far are
        /// returned as a partial scan.
        /// </summary>
        public SynergyScan ScanSynergyFolder()
        {
            var scan = new SynergyScan { fullScanDone = false };
            int top = UserSettings.SynergyDocumentsPageSize;
            for (int skip = 0; ; skip += top)
            {
                JArray page;
                try
                {
                    page = Utilities.GetDocuments(this.Folder, skip, top).Result;
                }
                catch (Exception ex) when (skip > 0)
                {
                    SynergyLogger.Instance.Log("Scan stopped after " + skip + " documents in " + this.folderPath, ex, ReportLevelType.Warning);
                    return scan;
                }

                foreach (JToken document in page)
                {
                    string extension = Path.GetExtension(document["name"].ToString());
                    if (extension.Equals(".msg", StringComparison.OrdinalIgnoreCase) || extension.Equals(".eml", StringComparison.OrdinalIgnoreCase))
                    {
                        scan.ScannedItems.Add(ToItem(document));
                    }
                }

                if (page.Count < top)
                {
                    scan.fullScanDone = true;
                    return scan;
                }
            }
        }

        /// <summary>The folder's document with this name, ignoring case, or null.</summary>
        public SynergyItem GetSynergyItemFromFileName(string fileName)
        {
            int top = UserSettings.SynergyDocumentsPageSize;
            for (int skip = 0; ; skip += top)
            {
                JArray page = Utilities.GetDocuments(this.Folder, skip, top).Result;
                JToken document = page.FirstOrDefault(d => string.Equals(d["name"].ToString(), fileName, StringComparison.OrdinalIgnoreCase));
                if (document != null)
                {
                    return ToItem(document);
                }

                if (page.Count < top)
                {
                    return null;
                }
            }
        }

        /// <summary>Downloads the named document to a temporary file and returns its path; throws when it is not in the folder.</summary>
        public string GetItemFromFileName(string fileName)
        {
            SynergyItem item = this.GetSynergyItemFromFileName(fileName);
            if (item == null)
            {
                throw new FileNotFoundException("Synergy document not found in " + this.folderPath, fileName);
            }

            return Utilities.DownloadDocument(this.Folder.Slug, item.DocumentId, item.SynergyItemName).Result;
        }

        /// <summary>Downloads a scanned document by its id to a temporary file and returns its path.</summary>
        public string GetDownloadedItem(string documentName, string documentId)
        {
            return Utilities.DownloadDocument(this.Folder.Slug, documentId, documentName).Result;
        }

        private static SynergyItem ToItem(JToken document)
        {
            return new SynergyItem(document["id"].ToString(), document["name"].ToString(), document["folderId"].ToString(),
                Convert.ToInt64(document["size"]), Utilities.ParseLastUpdated(document["lastUpdated"].ToString()));
        }
    }
}
