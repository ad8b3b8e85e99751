/*
 * Batch lifecycle states with display text; MigrationStore reads them back from Batches.Status as
 * integers, so member order fixes the stored values, with New as 0.
 */
using System.ComponentModel;

namespace ValvaRo.BatchCloudFiler
{
    public enum BatchStatus
    {
        [Description("New")]
        New,

        [Description("In Progress")]
        InProgress,

        [Description("Incomplete")]
        Incomplete,

        [Description("Cancelled")]
        Cancelled,

        [Description("Complete")]
        Complete,

        [Description("Queued")]
        Queued
    }
}
