/*
 * Reads a Procore folder, found by resolving its path into company, project and folder ids, and
 * turns the JSON file listings into ProcoreItem objects. GetAllEmails lists the root folder and
 * then each subfolder returned by a discovery call that is limited by the configured depth,
 * keeping only .msg and .eml names. GetFileByName searches the root folder only. GetEmail and
 * DownloadToFile copy the stream from a download URL to disk. Every remote call is awaited
 * synchronously through .Result, so callers block and failures arrive wrapped in
 * AggregateException.
 */
using Common.Registry;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;

namespace ValvaRo.Procore
{
    public class ProcoreManager
    {
        private string folderPath;

        public ProcoreManager(string folderPath)
        {
            this.folderPath = folderPath;
        }

        public IList<ProcoreItem> GetAllEmails(DateTime lastScannedTime)
        {
            Utilities.GetFolderDetails(this.folderPath, out string companyId, out string projectId, out string folderId);
            var results = new List<ProcoreItem>();

            var filesInrootFolder = GetFilesInFolder(projectId, folderId, companyId);
            results.AddRange(filesInrootFolder);
            var procoreDiscoveryMaxLevel = UserSettings.ProcoreDiscoveryMaxLevel;
            // Subfolder ids come back from one call. Root files are already in results, so the
            // list holds root files first, then each subfolder's files in the returned order.
            var res = Utilities.GetAllSubFolders(companyId, projectId, folderId, procoreDiscoveryMaxLevel).Result;


            foreach (string parentFolderId in res)
            {
                var filesInSubFolder = GetFilesInFolder(projectId, parentFolderId, companyId);
                results.AddRange(filesInSubFolder);
            }

            return results;
        }
        private List<ProcoreItem> GetFilesInFolder(string projectId, string folderId, string companyId)
        {
            var results = new List<ProcoreItem>();
            var resutl = Utilities.GetFiles(companyId, projectId, folderId).Result;
            var jsonArray = JArray.Parse(resutl);
            foreach (var item in jsonArray)
            {
                var documentId = item["id"].ToString();
                var itemName = item["name"].ToString();
                // This is a substring test, not an end-of-name test. 'note.MSG' and 'a.eml.bak'
                // both pass, while 'note.txt' is skipped before any of its other fields are read.
                bool isValidFileExtension = itemName.IndexOf(".msg", StringComparison.OrdinalIgnoreCase) >= 0 || itemName.IndexOf(".eml", StringComparison.OrdinalIgnoreCase) >= 0;
                if (isValidFileExtension)
                {
                    var itemSize = Convert.ToInt32(item["size"]);
                    // The parsed time is converted to UTC so LastModifiedTime can be compared with
                    // other UTC times.
                    var lastModifiedTime = Convert.ToDateTime(item["updated_at"].ToString()).ToUniversalTime();
                    var versionData = JArray.Parse(item["file_versions"].ToString());
                    // Only the first entry of file_versions supplies the URL; an empty array makes
                    // First null and the indexer throws.
                    var downloadurl = versionData.First["url"].ToString();
                    var procoreItem = new ProcoreItem(downloadurl, documentId, itemName, projectId, itemSize, lastModifiedTime);
                    results.Add(procoreItem);
                }
            }

            return results;
        }

        public string GetEmail(string downloadUrl, string documentId, string itemName)
        {
            string tempFolderPath = Path.Combine(Path.GetTempPath(), "ProcoreDownloads");
            string extension = Path.GetExtension(itemName);
            Directory.CreateDirectory(tempFolderPath);
            // A new GUID name on each call keeps repeated downloads of the same item from
            // overwriting each other. The extension is kept, so 'mail.msg' becomes '<guid>.msg'.
            string destinationPath = Path.Combine(tempFolderPath, Guid.NewGuid().ToString() + extension);
            using (Stream result = Utilities.DownloadDocument(downloadUrl).Result)
            using (FileStream fs = File.Create(destinationPath))
            {
                // Rewinds before copying. Nothing here deletes the file, so the returned temp path
                // stays on disk.
                result.Seek(0, SeekOrigin.Begin);
                result.CopyTo(fs);

                return destinationPath;
            }
        }
        public bool DownloadToFile(string downloadUrl, string destinationPath)
        {

            using (Stream result = Utilities.DownloadDocument(downloadUrl).Result)
            using (FileStream fs = File.Create(destinationPath))
            {
                result.Seek(0, SeekOrigin.Begin);
                result.CopyTo(fs);

                // Returns true once the copy ends; any failure comes out as an exception, never as
                // false.
                return true;
            }
        }
        /// <summary>
        /// Returns the first root-folder file whose name equals itemName, ignoring case, or null
        /// when nothing matches. Subfolders are not searched and no extension filter applies.
        /// </summary>
        public ProcoreItem GetFileByName(string itemName)
        {
            Utilities.GetFolderDetails(this.folderPath, out string companyId, out string projectId, out string folderId);
            var resutl = Utilities.GetFiles(companyId, projectId, folderId).Result;
            var jsonArray = JArray.Parse(resutl);
            ProcoreItem procoreItem = null;
            foreach (var item in jsonArray)
            {
                var curritem = item["name"].ToString();
                if (curritem.Equals(itemName, StringComparison.OrdinalIgnoreCase))
                {
                    var documentId = item["id"].ToString();
                    var itemSize = Convert.ToInt32(item["size"]);
                    var lastModifiedTime = Convert.ToDateTime(item["updated_at"].ToString()).ToUniversalTime();
                    var versionData = JArray.Parse(item["file_versions"].ToString());
                    var downloadurl = versionData.First["url"].ToString();
                    procoreItem = new ProcoreItem(downloadurl, documentId, curritem, projectId, itemSize, lastModifiedTime);
                    break;
                }
            }
            return procoreItem;
        }
    }
}
