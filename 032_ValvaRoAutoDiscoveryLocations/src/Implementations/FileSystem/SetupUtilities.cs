/*
 * Parses setup text into chains of file-system levels, validates a parsed chain, checks that its
 * root folder is reachable, reads back discovered collections and derives location ids from folder
 * paths. A line is split on '/' into levels, and each level on '|' into a type word, flags and a
 * name. Setup.DiscoverLocations fills the collection list that GetDiscoveredLocations then
 * returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.IO;

namespace ValvaRo.AutoDiscoveryLocations.Implementations.FileSystem
{
   internal static class SetupUtilities
   {
      /// <summary>
      /// Returns null for a valid setup; otherwise it returns the errors of the first failing
      /// stage, each prefixed by a newline. Later stages rely on earlier ones passing; the index
      /// checks, for instance, assume at least one collection level and one description level
      /// exist.
      /// </summary>
      public static string ValidateSetup(Setup setup)
      {
         string errors = "";

         foreach (SetupLevel level in setup.SetupLevelList)
         {
            if (level is SetupLevelUnknown)
            {
               errors += Environment.NewLine + "Unknown level found: " + level.Name;
            }
         }

         if (errors != "") return errors;

         foreach (SetupLevel level in setup.SetupLevelList)
         {
            if (level is SetupLevelDirectory)
            {
               // Only the first Directory level is checked, because of the break below. A name
               // ending in a colon, such as a bare drive letter, or ending in two backslash
               // characters is rejected; one trailing backslash passes.
               if (level.Name.EndsWith(":") || level.Name.EndsWith(@"\\"))
               {
                  errors += Environment.NewLine + "Directory Level must end with a single backslash.";
               }

               break;
            }
         }

         if (errors != "") return errors;

         int colCount = 0;
         int descCount = 0;
         int targetCount = 0;

         foreach (SetupLevel level in setup.SetupLevelList)
         {
            if (level.IsCollectionLevel) colCount++;
            if (level.IsDescriptionLevel) descCount++;
            if (level.IsTargetLevel) targetCount++;
         }

         if (colCount == 0)
         {
            errors += Environment.NewLine + "Collection level not found";
         }

         if (colCount > 1)
         {
            errors += Environment.NewLine + "More than one Collection level found";
         }

         if (descCount == 0)
         {
            errors += Environment.NewLine + "Description level not found";
         }

         // A missing target level is not an error here, since parsing marks the last level of each
         // line as target.
         if (targetCount > 1)
         {
            errors += Environment.NewLine + "More than one Target level found";
         }

         if (errors != "") return errors;

         int colIndex = 0;
         int descIndex = 0;

         for (int x = 0; x < setup.SetupLevelList.Count; x++)
         {
            if (setup.SetupLevelList[x].IsCollectionLevel)
            {
               colIndex = x;
               break;
            }
         }

         for (int x = 0; x < setup.SetupLevelList.Count; x++)
         {
            if (setup.SetupLevelList[x].IsDescriptionLevel)
            {
               descIndex = x;
               break;
            }
         }

         // Compares the first collection level with the first description level. With [c] at index
         // 2 and [d] at index 1 the setup fails; equal indices also fail, so one level cannot be
         // both.
         if (colIndex >= descIndex)
         {
            errors += Environment.NewLine + "Description level(s) must be after the Collection level";
         }

         if (errors != "") return errors;

         if (setup.SetupLevelList[0] is SetupLevelConsolidation && string.IsNullOrWhiteSpace(setup.SetupLevelList[0].Name))
         {
            errors += Environment.NewLine + "A Consolidation level must be named.";
            return errors;
         }

         // Stops at the first partial-match or ignore level with a blank name, since both rules
         // filter by that name.
         for (int x = 0; x < setup.SetupLevelList.Count; x++)
         {
            if (setup.SetupLevelList[x].HasPartialNameMatch && string.IsNullOrWhiteSpace(setup.SetupLevelList[x].Name))
            {
               errors += Environment.NewLine + "A partial name match level must be named.";
               return errors;
            }

            if (setup.SetupLevelList[x].Ignore && string.IsNullOrWhiteSpace(setup.SetupLevelList[x].Name))
            {
               errors += Environment.NewLine + "An ignore level must be named.";
               return errors;
            }
         }

         return null;
      }

      /// <summary>
      /// Takes the root path from the first level if it is a Directory, otherwise from the second,
      /// which covers a Consolidation in front. Returns false if the folder is missing or its
      /// access list cannot be read, treating an unsupported platform as success.
      /// </summary>
      public static bool ValidateDirectory(Setup setup)
      {
         string dir = (setup.SetupLevelList[0] is SetupLevelDirectory) ? setup.SetupLevelList[0].Name :
            setup.SetupLevelList[1].Name;

         if (!Directory.Exists(dir))
         {
            return false;
         }

         try
         {
            Directory.GetAccessControl(dir);
         }
         catch (PlatformNotSupportedException)
         {
            // The access list cannot be read on this platform; the folder exists.
         }
         catch (Exception)
         {
            return false;
         }

         return true;
      }

      /// <summary>
      /// Each non-blank line becomes one Setup. For example, "Directory|X/Folder|[c]/Folder|[d]"
      /// gives three levels, and the last one is marked as target.
      /// </summary>
      public static List<Setup> LoadSetups(string filePath)
      {
         List<Setup> setups = new List<Setup>();

         using (StreamReader streamReader = new StreamReader(filePath))
         {
            string line;

            while ((line = streamReader.ReadLine()) != null)
            {
               if (string.IsNullOrWhiteSpace(line)) continue;

               string[] levels = line.Split('/');

               Setup setup = new Setup();

               for (int x = 0; x < levels.Length; x++)
               {
                  setup.AddSetupLevel(ConfigureFileSystemSetupLevel(levels[x], x == levels.Length - 1));
               }

               setups.Add(setup);
            }
         }

         return setups;
      }

      /// <summary>
      /// Parses exactly as the path overload does; disposing the reader also disposes the given
      /// stream.
      /// </summary>
      public static List<Setup> LoadSetups(Stream stream)
      {
         List<Setup> setups = new List<Setup>();

         using (StreamReader streamReader = new StreamReader(stream))
         {
            string line;

            while ((line = streamReader.ReadLine()) != null)
            {
               if (string.IsNullOrWhiteSpace(line)) continue;

               string[] levels = line.Split('/');

               Setup setup = new Setup();

               for (int x = 0; x < levels.Length; x++)
               {
                  setup.AddSetupLevel(ConfigureFileSystemSetupLevel(levels[x], x == levels.Length - 1));
               }

               setups.Add(setup);
            }
         }

         return setups;
      }

      /// <summary>
      /// The type word is matched case-insensitively after trimming, and an unrecognised word
      /// yields a SetupLevelUnknown. The remaining parts set flags: [ds] and [dp] also make the
      /// level a description level, [ip] and [is] also set Ignore, any other bracketed token is
      /// skipped, and a plain token becomes the Name, with a later one overwriting an earlier one.
      /// </summary>
      private static SetupLevel ConfigureFileSystemSetupLevel(string level, bool isLastLevel)
      {
         string[] parts = level.Split('|');

         SetupLevel returnLevel;

         switch (parts[0].ToLower().Trim())
         {
            case "consolidation":
               returnLevel = new SetupLevelConsolidation();
               // A Consolidation is the collection level even without [c].
               returnLevel.IsCollectionLevel = true;
               break;
            case "directory":
               returnLevel = new SetupLevelDirectory();
               break;
            case "folder":
               returnLevel = new SetupLevelFolder();
               break;
            default:
               returnLevel = new SetupLevelUnknown(parts[0].Trim());
               break;
         }

         if (isLastLevel) returnLevel.IsTargetLevel = true;

         if (parts.Length > 1)
         {
            for (int x = 1; x < parts.Length; x++)
            {
               switch (parts[x].ToLower().Trim())
               {
                  case "[c]":
                     returnLevel.IsCollectionLevel = true;
                     break;
                  case "[d]":
                     returnLevel.IsDescriptionLevel = true;
                     break;
                  case "[t]":
                     returnLevel.IsTargetLevel = true;
                     break;
                  case "[p]":
                     returnLevel.HasPartialNameMatch = true;
                     break;
                  case "[ci]":
                     returnLevel.HasCaseInsensitiveName = true;
                     break;
                  case "[ds]":
                     returnLevel.IsDescriptionPartLevel = true;
                     returnLevel.IsDescriptionLevel = true;
                     break;
                  case "[dp]":
                     returnLevel.IsDescriptionPartLevel = true;
                     returnLevel.IsDescriptionPartPrefix = true;
                     returnLevel.IsDescriptionLevel = true;
                     break;
                  case "[so]":
                     returnLevel.HasSearchOnlyCollections = true;
                     break;
                  case "[u]":
                     returnLevel.HasUnloadedCollections = true;
                     break;
                  case "[i]":
                     returnLevel.Ignore = true;
                     break;
                  case "[ip]":
                     returnLevel.IgnorePrefix = true;
                     returnLevel.Ignore = true;
                     break;
                  case "[is]":
                     returnLevel.IgnoreSuffix = true;
                     returnLevel.Ignore = true;
                     break;
                  default:
                     if (parts[x].Trim().StartsWith("[") && parts[x].Trim().EndsWith("]")) break;
                     returnLevel.Name = parts[x].Trim();
                     break;
               }
            }
         }

         return returnLevel;
      }

      /// <summary>
      /// Returns the first list found scanning from the front; because CollectionList falls back to
      /// earlier levels, that is the list created at the collection level. Returns null if
      /// discovery never created one, for example when a Directory-first setup skipped its root.
      /// </summary>
      public static List<Collection> GetDiscoveredLocations(Setup setup)
      {
         List<Collection> list = null;

         foreach (SetupLevel level in setup.SetupLevelList)
         {
            if (level.CollectionList != null)
            {
               list = level.CollectionList;
               break;
            }
         }

         return list;
      }

      /// <summary>
      /// Lower-cases the path, hashes its UTF-8 bytes with SHA-1 and writes them as lowercase hex
      /// after "FS-", giving 43 characters; paths differing only in case get the same id.
      /// </summary>
      public static string ConstructIdFromFolderPath(string path)
      {
         SHA1 sha1 = new SHA1Managed();
         byte[] bytes = sha1.ComputeHash(Encoding.UTF8.GetBytes(path.ToLower()));

         return "FS-" + string.Concat(bytes.Select(c => c.ToString("x2")));
      }
   }
}
