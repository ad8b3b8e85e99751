/*
 * Run options with no logic of their own; Program requires BatchSize above zero and skips column
 * creation if either SkipColumnCreation or OnePlaceMode is set.
 */
using System.Collections.Generic;

namespace ValvaRo.Sharepoint.MetadataPopulator.Models
{
    public class Settings
    {
        public List<string> SiteUrls { get; set; }
        public List<string> DocumentLibraries { get; set; }
        public int BatchSize { get; set; }
        public bool SkipColumnCreation { get; set; }
        public bool SkipCheckForMetadataExistence { get; set; }
        public bool OnePlaceMode { get; set; }
    }
}
