/*
 * Base for one level of a file-system setup: a doubly linked node carrying its name, a lower-cased
 * copy of that name, and flags parsed from the setup line that steer matching, description
 * building, collection creation and targeting. Later levels read the collection list back through
 * the chain instead of holding their own.
 */
using System;
using System.Collections.Generic;

namespace ValvaRo.AutoDiscoveryLocations.Implementations.FileSystem
{
   internal class SetupLevel
   {
      private string _name;
      private List<Collection> _collectionList;

      public SetupLevel() { }

      public List<Collection> CollectionList
      {
         // Returns this level's own list if set, otherwise walks back through PreviousLevel, so a
         // list created at the collection level is seen by every level after it.
         get
         {
            if (_collectionList != null) return _collectionList;

            if (PreviousLevel != null) return PreviousLevel.CollectionList;

            return null;
         }
         set => _collectionList = value;
      }

      /// <summary>
      /// Follows NextLevel until it reaches a level flagged as target and returns that level.
      /// </summary>
      public object TargetLevelStructureType => IsTargetLevel ? this : NextLevel.TargetLevelStructureType;

      public SetupLevel PreviousLevel { get; set; }

      public SetupLevel NextLevel { get; set; }
      public string Name
      {
         get => _name;
         set
         {
            _name = value;
            LIName = value.ToLowerInvariant();
         }
      }

      public string LIName { get; set; }

      public bool IsDescriptionLevel { get; set; }
      public bool IsDescriptionPartLevel { get; set; }
      public bool IsDescriptionPartPrefix { get; set; }

      public bool IsCollectionLevel { get; set; }

      public bool IsTargetLevel { get; set; }

      public bool HasPartialNameMatch { get; set; }

      public bool HasCaseInsensitiveName { get; set; }

      public bool HasSearchOnlyCollections { get; set; }

      public bool HasUnloadedCollections { get; set; }

      public bool Ignore { get; set; }
      public bool IgnorePrefix { get; set; }
      public bool IgnoreSuffix { get; set; }

      /// <summary>
      /// Joins parts with " - ": description "Sales" and modification "North" give "Sales - North",
      /// or "North - Sales" on a prefix part level; a blank description returns just "North".
      /// </summary>
      public string ModifyDescription(string description, string modification)
      {
         if (string.IsNullOrWhiteSpace(description)) return modification;

         if (IsDescriptionPartLevel)
            return IsDescriptionPartPrefix ? $"{modification} - {description}" : $"{description} - {modification}";

         return $"{description} - {modification}";
      }
   }
}
