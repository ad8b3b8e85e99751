/*
 * Holds one document found in a Procore folder, as filled in by ProcoreManager from the files
 * JSON: its id, name, size, project, the first version's download URL and its last update time in
 * UTC.
 */
using System;

namespace ValvaRo.Procore
{
    public class ProcoreItem
    {
        /// <summary>
        /// Stores each argument as given, with no checks. All setters are private, so the values
        /// cannot change after construction.
        /// </summary>
        public ProcoreItem(string downloadurl, string documentId, string itemName, string projectId, int itemSize, DateTime lastModifedTime)
        {
            this.Downloadurl = downloadurl;
            this.ItemName = itemName;
            this.DocumentId = documentId;
            this.ProjectId = projectId;
            this.ItemSize = itemSize;
            this.LastModifiedTime = lastModifedTime;
        }
        public string DocumentId
        {
            get; private set;
        }
        public string Downloadurl
        {
            get; private set;
        }
        public string ItemName
        {
            get; private set;
        }
        public int ItemSize
        {
            get; private set;
        }
        public DateTime LastModifiedTime
        {
            get; private set;
        }
        public string ProjectId
        {
            get; private set;
        }
    }
}
