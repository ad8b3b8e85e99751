/*
 * Carries one item of a batch between MigrationStore and the UI, including its status and the time
 * it last changed.
 */
using System;

namespace ValvaRo.BatchCloudFiler
{
    public class Migration
    {
        /// <summary>
        /// The parameter order matches the Migrations column order read by GetMigrationList; the
        /// pair (BatchId, ItemId) is the key that UpdateMigration uses to find the stored row.
        /// </summary>
        public Migration(int batchId, string itemId, string description, string info, DateTime lastUpdate, MigrationStatus status, string statusInfo = "")
        {
            BatchId = batchId;
            ItemId = itemId;
            Description = description;
            Info = info;
            LastUpdate = lastUpdate;
            Status = status;
            StatusInfo = statusInfo;
        }

        public int BatchId { get; set; }
        public string ItemId { get; set; }
        public string Description { get; set; }
        public string Info { get; set; }
        public MigrationStatus Status { get; set; }
        public string StatusInfo { get; set; }
        public DateTime LastUpdate { get; set; }
    }
}
