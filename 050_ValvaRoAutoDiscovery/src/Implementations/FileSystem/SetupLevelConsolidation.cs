/*
 * Starts a chain whose first level gathers every location found below the following Directory
 * level into one collection named after this level.
 */
using System;

using ValvaRo.AutoDiscovery.DataComponents;

namespace ValvaRo.AutoDiscovery.Implementations.FileSystem
{
    internal class SetupLevelConsolidation : SetupLevel
    {
        public SetupLevelConsolidation()
        {
        }

        /// <summary>
        /// Checks the level's place, its collection flag, the next level and the name, throwing at
        /// the first rule that fails. It then creates the list that lower levels reach through
        /// CollectionList and the one collection they all fill.
        /// </summary>
        public void StartAutoDiscovery(System.ComponentModel.BackgroundWorker worker)
        {
            if(PreviousLevel != null)
            {
                throw new Exception("A Consolidation must be the first level in the setup.");
            }
            if(!IsCollectionLevel)
            {
                throw new Exception("A Consolidation must be the Collection level.");
            }
            if (!(NextLevel is SetupLevelDirectory))
            {
                throw new Exception("After Consolidation, the next level must be Directory.");
            }
            if(string.IsNullOrWhiteSpace(Name))
            {
                throw new Exception("A Consolidation must be Named.");
            }
            
            CollectionList = new System.Collections.Generic.List<DataComponents.Collection>();
            Collection collection = new Collection(Name, Protocol.FileSystem);

            (NextLevel as SetupLevelDirectory).DiscoverFolders(collection, worker);

            // An empty collection is not added, so the list can stay empty.
            if (collection.Locations.Count > 0)
            {
                CollectionList.Add(collection);
            }
        }
    }
}
