/*
 * Holds the auto-discovery options as settable properties. The three flags default to false, the
 * strings default to empty, and DescriptionLevel defaults to 2, so a new instance has no null
 * strings.
 */
namespace ValvaRo.AutoDiscovery
{
    public class AutoDiscoverySettings
    {
        public bool CentralMode { get; set; }
        public bool GenerateDataCaches { get; set; }
        public bool GenerateFakeIdentities { get; set; }

        public string Protocol { get; set; } = "";
        public int DescriptionLevel { get; set; } = 2;
        public string TargetFolderName { get; set; } = "";
        public string DataSources { get; set; } = "";
        public string RequiredPath { get; set; } = "";
        public string CollectionNames { get; set; } = "";
        public string CognitiveSearchService { get; set; } = "";

      
    }
}
