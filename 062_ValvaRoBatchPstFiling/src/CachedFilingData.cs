/*
 * Plain data holder for a filing run. It records the CSV, PST file and PST folder names, the
 * destination paths, the filing type, and counts of items filed and skipped.
 */
using System.Collections.Generic;

namespace ValvaRo.BatchPstFiling
{
    public class CachedFilingData
    {
        public string CsvFileName { get; set; }
        public List<string> DestinationFolderPaths { get; set; }
        public string FilingType { get; set; }
        public int NumberOfItemsFiled { get; set; }
        public int NumberOfItemsSkipped { get; set; }
        public List<string> PstFileNames { get; set; }
        public List<string> PstFolderNames { get; set; }
    }
}
