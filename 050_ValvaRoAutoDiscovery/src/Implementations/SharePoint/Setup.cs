/*
 * Holds one parsed setup pattern as an ordered chain of levels and starts discovery on it.
 * AddSetupLevel links each new level to the current tail in both directions, AddGraphServiceClient
 * gives one Graph client to every level, and DiscoverLocations hands control to the first level,
 * which must be a site or a consolidation. All levels should be added before the client is set,
 * because only levels already in the list receive it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using ValvaRo.AutoDiscovery.DataComponents;

using Microsoft.Graph;
using Microsoft.Graph.Models;


namespace ValvaRo.AutoDiscovery.Implementations.SharePoint
{
    internal class Setup
    {
        public List<SetupLevel> SetupLevelList { get; set; } = new List<SetupLevel>();

        // ADD SETUP LEVEL

        public void AddSetupLevel(SetupLevel setupLevel)
        {
            if (this.SetupLevelList.Count > 0)
            {
                // The links go both ways so that a level can walk up the chain for CollectionList
                // and down it for the target level.
                setupLevel.PreviousLevel = this.SetupLevelList[this.SetupLevelList.Count - 1];
                this.SetupLevelList[this.SetupLevelList.Count - 1].NextLevel = setupLevel;
            }

            this.SetupLevelList.Add(setupLevel);
        }

        // DISCOVER LOCATIONS

        public async Task DiscoverLocations(BackgroundWorker worker)
        {
            Statistics.SharePoint_SetupDiscoveryStartTime = DateTime.Now;

            // Dispatches on the runtime type of the first level, so a setup that starts with a
            // doclib or folder level is rejected here.
            if (this.SetupLevelList[0] is SetupLevelSite)
            {
                // Passes no collection, unlike the consolidation path, which passes the collection
                // it builds.
                await (this.SetupLevelList[0] as SetupLevelSite).DiscoverSites(null, worker);
            }
            else if (this.SetupLevelList[0] is SetupLevelConsolidation)
            {
                await (this.SetupLevelList[0] as SetupLevelConsolidation).StartAutoDiscovery(worker);
            }
            else
            {
                throw new Exception("Invalid first setup level");
            }
        }

        public void AddGraphServiceClient(GraphServiceClient graphServiceClient)
        {
            foreach (SetupLevel sl in this.SetupLevelList)
            {
                sl.GraphServiceClient = graphServiceClient;
            }
        }
    }
}
