/*
 * A consolidation level that gathers the sites found below it into one named collection.
 * StartAutoDiscovery checks the level's position and flags in the chain, creates the collection,
 * lets the next level (a site level) fill it, and keeps the collection only if something was
 * found.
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
    internal class SetupLevelConsolidation : SetupLevel
    {
        public SetupLevelConsolidation(GraphServiceClient graphServiceClient) : base(graphServiceClient)
        {
        }

        public async Task StartAutoDiscovery(BackgroundWorker worker)
        {
            if (this.PreviousLevel != null)
            {
                throw new Exception("A Consolidation must be the first level in the Setup.");
            }

            if (this.IsCollectionLevel == false)
            {
                throw new Exception("A Consolidation must be the Collection level.");
            }

            if ((this.NextLevel is SetupLevelSite) == false)
            {
                throw new Exception("After Consolidation, the next level must be Site.");
            }

            if (string.IsNullOrWhiteSpace(this.Name))
            {
                throw new Exception("A Consolidation must be Named.");
            }

            // Assigned before the site walk, so later levels that read CollectionList during it
            // get this list through the PreviousLevel chain.
            this.CollectionList = new List<Collection>();

            Collection consolidationCollection = new Collection(this.Name, Protocol.SharePoint);

            await (this.NextLevel as SetupLevelSite).DiscoverSites(consolidationCollection, worker);

            // An empty result leaves CollectionList as an empty, non-null list, so
            // GetDiscoveredLocations still picks this level and the setup contributes nothing.
            if (consolidationCollection.Locations.Count > 0)
            {
                this.CollectionList.Add(consolidationCollection);
            }
        }
    }
}
