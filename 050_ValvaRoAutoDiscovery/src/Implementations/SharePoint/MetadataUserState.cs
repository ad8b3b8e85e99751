/*
 * Holds counters and the start time for one run that adds, indexes, skips or deletes ValvaRo
 * columns and uploads or updates sample files. Nothing here sets any value, so every count starts
 * at zero and StartTime starts at DateTime.MinValue.
 */
using Microsoft.Graph;
using Microsoft.Graph.Models;
using System;
using System.Net.Http;
using System.Windows;
using System.Windows.Threading;

namespace ValvaRo.AutoDiscovery.Implementations.SharePoint
{
    internal class MetadataUserState
    {
        public DateTime StartTime { get; set; }
        public int ValvaRoColumnsCount { get; set; }
        public int ColumnsAdded { get; set; }
        public int ColumnsIndexed { get; set; }
        public int ColumnsNotIndexed { get; set; }
        public int ColumnsSkipped { get; set; }
        public int InsuficcientIndexedColumnSpaceCount { get; set; }
        public int QueryIssues { get; set; }
        public int SampleFilesUploaded { get; set; }
        public int SampleFilesUpdated { get; set; }
        public int IterationsSucceeded { get; set; }
        public int IterationsFailed { get; set; }
        public int LegacyColumnsDeleted { get; set; }
    }
}
