/*
 * Holds one configuration line as an ordered chain of levels and starts discovery from its first
 * level. AddSetupLevel links each new level to the current tail in both directions, so each level
 * can reach its neighbours. DiscoverLocations then passes the shared hierarchy to the first level,
 * which must be a site or consolidation level.
 */
using Pellenex.Diagnostics;
using System.Collections.Generic;

namespace ValvaRo.AutoDiscoveryLocations.Implementations.SharePointAutoDiscovery.V2
{
    class Setup
    {
        public int Index { get; set; }

        public List<SetupLevel> SetupLevelList { get; set; } = new List<SetupLevel>();

        public Setup(int index)
        {
            Index = index;
        }

        /// <summary>
        /// Appends at the tail, and the first level added gets no PreviousLevel.
        /// </summary>
        public void AddSetupLevel(SetupLevel setupLevel)
        {
            if (SetupLevelList.Count > 0)
            {
                setupLevel.PreviousLevel = SetupLevelList[SetupLevelList.Count - 1];
                SetupLevelList[SetupLevelList.Count - 1].NextLevel = setupLevel;
            }

            SetupLevelList.Add(setupLevel);
        }

        public void DiscoverLocations(SharePointStruct sharePointHierarchy)
        {
            if (SetupLevelList[0] is SetupLevelSite)
            {
                (SetupLevelList[0] as SetupLevelSite).DiscoverSites(sharePointHierarchy, null, "");
            }
            else if (SetupLevelList[0] is SetupLevelConsolidation)
            {
                (SetupLevelList[0] as SetupLevelConsolidation).DiscoverConsolidation(sharePointHierarchy);
            }
            else
            {
                throw new System.Exception("Invalid first setup level");
            }
        }
    }
}
