using System;

namespace ValvaRo.Synergy
{
    /// <summary>
    /// One document in a Synergy folder, as listed by the document service.
    /// </summary>
    public class SynergyItem
    {
        public SynergyItem(string documentId, string synergyItemName, string synergyFolderId, long itemSize, DateTime lastModifiedTime)
        {
            this.DocumentId = documentId;
            this.SynergyItemName = synergyItemName;
            this.SynergyFolderId = synergyFolderId;
            this.ItemSize = itemSize;
            // Kept in UTC, as the scanner compares it with its own scan times.
            this.LastModifiedTime = lastModifiedTime;
        }

        public string DocumentId { get; private set; }

        public string SynergyItemName { get; private set; }

        public string SynergyFolderId { get; private set; }

        public long ItemSize { get; private set; }

        public DateTime LastModifiedTime { get; private set; }
    }
}
