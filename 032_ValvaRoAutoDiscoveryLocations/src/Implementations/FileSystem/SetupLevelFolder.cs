/*
 * Handles Folder levels, which list the subfolders of a parent path and filter them by this
 * level's name rules. Each kept folder then starts a collection, becomes a location, or is
 * recursed into by the next level. Descriptions grow as the walk passes description levels, and
 * below the collection level the same collection object is carried down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Pellenex;

namespace ValvaRo.AutoDiscoveryLocations.Implementations.FileSystem
{
   internal class SetupLevelFolder : SetupLevel
   {
      public SetupLevelFolder() : base() { }

      /// <summary>
      /// Lists immediate subfolders matching the pattern, with a blank pattern meaning all. Any
      /// failure yields an empty list: I/O errors are dropped silently and others are logged.
      /// </summary>
      private List<string> GetFolders(string previousPath, string searchPattern)
      {
         List<string> direList = new List<string>();

         if (string.IsNullOrWhiteSpace(searchPattern)) searchPattern = "*";

         try
         {
            if (Directory.Exists(previousPath))
            {
               direList = Directory.GetDirectories(previousPath, searchPattern, SearchOption.TopDirectoryOnly).ToList();
            }
         }
         catch (IOException) { }
         catch (Exception ex)
         {
            AutoDiscoveryLocationsLogger.Instance.Log("Unknown folder-level issue encountered", ex, Pellenex.Diagnostics.ReportLevelType.Warn);
         }

         return direList;
      }

      /// <summary>
      /// Ignore rules remove matching names and take precedence over inclusion rules; within each
      /// group, prefix beats suffix beats partial beats exact. A blank Name without Ignore keeps
      /// every subfolder.
      /// </summary>
      private List<string> GetFolderListForCurrentLevel(string previousFolder)
      {
         List<string> list = new List<string>();

         if (Ignore)
         {
            list = GetFolders(previousFolder, null);

            if (IgnorePrefix)
            {
               list = HasCaseInsensitiveName ? list.Where(f => !Path.GetFileName(f).ToLowerInvariant().StartsWith(LIName)).ToList() :
                  list.Where(f => !Path.GetFileName(f).StartsWith(Name)).ToList();
            }
            else if (IgnoreSuffix)
            {
               list = HasCaseInsensitiveName ? list.Where(f => !Path.GetFileName(f).ToLowerInvariant().EndsWith(LIName)).ToList() :
                  list.Where(f => !Path.GetFileName(f).EndsWith(Name)).ToList();
            }
            else if (HasPartialNameMatch)
            {
               list = HasCaseInsensitiveName ? list.Where(f => !Path.GetFileName(f).ToLowerInvariant().Contains(LIName)).ToList() :
                  list.Where(f => !Path.GetFileName(f).Contains(Name)).ToList();
            }
            else
            {
               list = HasCaseInsensitiveName ? list.Where(f => !Path.GetFileName(f).ToLowerInvariant().Equals(LIName)).ToList() :
                  list.Where(f => !Path.GetFileName(f).Equals(Name)).ToList();
            }
         }
         else if (string.IsNullOrEmpty(Name))
         {
            list = GetFolders(previousFolder, null);
         }
         else if (HasPartialNameMatch)
         {
            List<string> dList = GetFolders(previousFolder, "*" + Name + "*");
            list = HasCaseInsensitiveName ? dList.Where(f => Path.GetFileName(f).ToLowerInvariant().Contains(LIName)).ToList() :
               dList.Where(f => Path.GetFileName(f).Contains(Name)).ToList();
         }
         else
         {
            // The wildcard search also returns near matches such as "OldDocs" for Name "Docs", and
            // may ignore case depending on the file system. Equals therefore keeps only exact
            // names, case-folded only when the case-insensitive flag is set.
            List<string> dList = GetFolders(previousFolder, "*" + Name + "*");
            list = HasCaseInsensitiveName ? dList.Where(f => Path.GetFileName(f).ToLowerInvariant().Equals(LIName)).ToList() :
               dList.Where(f => Path.GetFileName(f).Equals(Name)).ToList();
         }

         return list;
      }

      /// <summary>
      /// A collection level makes one collection per folder, named after the folder, and passes the
      /// description on unchanged. A target level adds one location per folder, and any other level
      /// recurses into each folder. Example: at a description level, description "" and folder
      /// "Finance" give "Finance"; a deeper description level with folder "Reports" then gives
      /// "Finance - Reports".
      /// </summary>
      public void DiscoverFolders(string parentDir, Collection collection, string description)
      {
         List<string> list = GetFolderListForCurrentLevel(parentDir);

         if (list.Count > 0)
         {
            if (IsCollectionLevel)
            {
               // The getter falls back to earlier levels, so a list already set higher in the
               // chain is appended to rather than replaced.
               if (CollectionList == null) CollectionList = new List<Collection>();

               foreach (string folder in list)
               {
                  collection = new Collection(Path.GetFileName(folder), Protocol.FileSystem, false, false);

                  (NextLevel as SetupLevelFolder).DiscoverFolders(folder, collection, description);

                  if (collection.Locations.Count > 0) CollectionList.Add(collection);
               }
            }
            else
            {
               if (IsTargetLevel)
               {
                  foreach (string folder in list)
                  {
                     // The location id is a hash of the full folder path, so the same folder
                     // always maps to the same id.
                     collection.Locations.Add(new Location(SetupUtilities.ConstructIdFromFolderPath(folder),
                     IsDescriptionLevel ? ModifyDescription(description, Path.GetFileName(folder)) : description, folder, Protocol.FileSystem));
                  }
               }
               else
               {
                  foreach (string folder in list)
                  {
                     (NextLevel as SetupLevelFolder).DiscoverFolders(folder, collection,
                     IsDescriptionLevel ? ModifyDescription(description, Path.GetFileName(folder)) : description);
                  }
               }
            }
         }
      }
   }
}
