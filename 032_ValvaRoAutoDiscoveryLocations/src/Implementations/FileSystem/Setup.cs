/*
 * Holds one parsed setup line as an ordered chain of levels and starts discovery from its first
 * level, which must be a Consolidation or a Directory; any other first level throws.
 */
using System;
using System.Collections.Generic;

namespace ValvaRo.AutoDiscoveryLocations.Implementations.FileSystem
{
   internal class Setup
   {
      public List<SetupLevel> SetupLevelList { get; set; } = new List<SetupLevel>();

      /// <summary>
      /// Links the new level to the current last one in both directions before appending, so each
      /// level can reach its neighbours through PreviousLevel and NextLevel.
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

      public void DiscoverLocations()
      {
         if (SetupLevelList[0] is SetupLevelConsolidation)
         {
            (SetupLevelList[0] as SetupLevelConsolidation).StartAutoDiscovery();
         }
         else if (SetupLevelList[0] is SetupLevelDirectory)
         {
            (SetupLevelList[0] as SetupLevelDirectory).DiscoverFolders(null);
         }
         else
         {
            throw new Exception("The first level in the setup must be Consolidation or Directory");
         }
      }
   }
}
