/*
 * Per-item status; GetBatchList counts rows by the stored values 0, 1 and 2 in this order.
 */
using System.ComponentModel;

namespace ValvaRo.BatchCloudFiler
{
    public enum MigrationStatus
    {
        [Description("New")]
        New,

        [Description("Complete")]
        Completed,

        [Description("Failed")]
        Failed
    }
}
