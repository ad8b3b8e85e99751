/*
 * Holds one page-aligned batch of search results as produced by GraphManager.GetNextBatch, plus
 * the file details read from each hit. BatchInfo pairs those files with the total match count, and
 * BatchFileInfo keeps what is needed to download an item and write metadata back to it.
 */
using System.Collections.Generic;

namespace ValvaRo.Sharepoint.MetadataPopulator.Managers
{
    public class BatchInfo
    {
        public List<BatchFileInfo> FileInfos { get; }

        /// <summary>
        /// Taken from the first search page only, so it counts every match in the time window and
        /// can exceed FileInfos.Count.
        /// </summary>
        public int TotalFileInfos { get; }

        public BatchInfo(List<BatchFileInfo> fileInfos, int totalFileInfos)
        {
            FileInfos = fileInfos;
            TotalFileInfos = totalFileInfos;
        }
    }

    public class BatchFileInfo
    {
        public BatchFileInfo(string webUrl, string siteId, string listId, string listItemId, string fileName, System.DateTime lastModifiedTime, bool metadataExists)
        {
            WebUrl = webUrl;
            SiteId = siteId;
            ListId = listId;
            ListItemId = listItemId;
            FileName = fileName;
            LastModifiedTime = lastModifiedTime;
            MetadataExists = metadataExists;
        }

        public string WebUrl { get; }
        public string SiteId { get; }
        public string ListId { get; }
        public string ListItemId { get; }
        public string FileName { get; }
        public System.DateTime LastModifiedTime { get; }
        /// <summary>
        /// True when any string-typed email column on the item already holds non-blank text.
        /// </summary>
        public bool MetadataExists { get; }
    }
}
