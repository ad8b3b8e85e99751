/*
 * Runs a setup whose first level is a named Consolidation. After checking the shape of the chain,
 * it gathers every location the Directory level finds into one collection named after the
 * Consolidation.
 */
using System;
using System.Collections.Generic;

namespace ValvaRo.AutoDiscoveryLocations.Implementations.FileSystem
{
   internal class SetupLevelConsolidation : SetupLevel
   {
      public SetupLevelConsolidation() : base() { }

      public void StartAutoDiscovery()
      {
         if (PreviousLevel != null)
            throw new Exception("A Consolidation must be the first level in the setup.");

         if (!IsCollectionLevel)
            throw new Exception("A Consolidation must be the Collection level.");

         if (NextLevel is not SetupLevelDirectory)
            throw new Exception("After Consolidation, the next level must be Directory.");

         if (string.IsNullOrWhiteSpace(Name))
            throw new Exception("A Consolidation must be Named.");

         // Set before the walk so that later levels' CollectionList getter resolves to this list;
         // the collection is kept only if at least one location was found.
         CollectionList = new List<Collection>();

         Collection c = new Collection(Name, Protocol.FileSystem, false, false);

         (NextLevel as SetupLevelDirectory).DiscoverFolders(c);

         if (c.Locations.Count > 0) CollectionList.Add(c);
      }
   }
}
