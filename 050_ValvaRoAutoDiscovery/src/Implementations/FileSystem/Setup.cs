/*
 * Turns a text file into chains of setup levels, checks each chain against structural rules,
 * starts discovery at its first level and later finds the collection list that discovery built.
 * Each non-blank line becomes one Setup, and its levels are linked both ways as they are added.
 * ValidateSetup returns the first group of problems it finds, or null when the chain passes.
 * Folder ids come from a hash of the lowercased path.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

using ValvaRo.AutoDiscovery.DataComponents;

namespace ValvaRo.AutoDiscovery.Implementations.FileSystem
{
    /// <summary>
    /// An ordered chain of levels; index 0 decides how discovery starts, and later levels are
    /// reached only through NextLevel.
    /// </summary>
    internal class Setup
    {
        public List<SetupLevel> SetupLevelList { get; set; } = new List<SetupLevel>();

        /// <summary>
        /// Links the new level to the current last one in both directions before adding it, so
        /// every level can reach its neighbours; the first level added keeps a null PreviousLevel.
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

        /// <summary>
        /// Only the first level is called here; it checks its own place in the chain and hands on
        /// to the next level.
        /// </summary>
        public async Task DiscoverLocations(BackgroundWorker worker)
        {
            if (SetupLevelList[0] is SetupLevelConsolidation)
            {
                (SetupLevelList[0] as SetupLevelConsolidation).StartAutoDiscovery(worker);
            }
            else if (SetupLevelList[0] is SetupLevelDirectory)
            {
                (SetupLevelList[0] as SetupLevelDirectory).DiscoverFolders(null, worker);
            }
            else
            {
                // Folder and unknown levels cannot start a chain, so any first level other than
                // Consolidation or Directory stops discovery here.
                throw new Exception("The first level in the setup must be Consolidation or Directory");
            }
        }
    }

    internal static class SetupUtilities
    {
        /// <summary>
        /// Runs its checks in stages, and each stage returns what it has gathered before the next
        /// runs, so a setup with an unknown level reports only that. Every message starts with a
        /// newline, and null means the setup passed.
        /// </summary>
        public static string ValidateSetup(Setup setup)
        {
            string errorMessage = "";

            //Catch Unknown setup levels
            foreach (var level in setup.SetupLevelList)
            {
                if (level is SetupLevelUnknown)
                {
                    errorMessage += Environment.NewLine + "Unknown level found: " + level.Name;
                }
            }
            if (errorMessage != "")
            {
                return errorMessage;
            }

            //Catch directory levels that end with a backshlash or colon, this would be invalid
            foreach (var level in setup.SetupLevelList)
            {
                if (level is SetupLevelDirectory)
                {
                    // Only the first Directory level is examined, because the loop breaks after
                    // it. A name ending in a colon, or in two backslashes, is rejected.
                    if (level.Name.EndsWith(":") || level.Name.EndsWith(@"\\"))
                    {
                        errorMessage += Environment.NewLine + "Directory Level must end with a single backslash.";
                    }
                    break;
                }
            }
            if (errorMessage != "")
            {
                return errorMessage;
            }

            //Counters to ensure that our rules are not violated
            int countOfCollectionLevels = 0;
            int countOfDescriptionLevels = 0;
            int countOfTargetLevels = 0;

            //Gather the counts from the structure
            foreach (var level in setup.SetupLevelList)
            {
                if (level.IsCollectionLevel)
                {
                    countOfCollectionLevels += 1;
                }
                if (level.IsDescriptionLevel)
                {
                    countOfDescriptionLevels += 1;
                }
                if (level.IsTargetLevel)
                {
                    countOfTargetLevels += 1;
                }
            }

            // Catch mising or excess collection levels
            if (countOfCollectionLevels == 0)
            {
                errorMessage += Environment.NewLine + "Collection level not found";
            }
            if (countOfCollectionLevels > 1)
            {
                errorMessage += Environment.NewLine + "More than one Collection level found";
            }

            // Catch missing description levels and excess target levels
            if (countOfDescriptionLevels == 0)
            {
                errorMessage += Environment.NewLine + "Description level not found";
            }
            if (countOfTargetLevels > 1)
            {
                errorMessage += Environment.NewLine + "More than one Target level found";
            }
            if (errorMessage != "")
            {
                return errorMessage;
            }

            // Each index holds the first matching level. Example: consolidation[c] at 0, directory
            // at 1, folder[d] at 2 gives 0 < 2, which passes; a single level flagged with both [c]
            // and [d] gives equal indexes and fails.
            var collectionLevelIndex = 0;
            var descriptionLevelIndex = 0;
            for (int i = 0; i < setup.SetupLevelList.Count; i++)
            {
                if (setup.SetupLevelList[i].IsCollectionLevel)
                {
                    collectionLevelIndex = i;
                    break;
                }
            }
            for (int i = 0; i < setup.SetupLevelList.Count; i++)
            {
                if (setup.SetupLevelList[i].IsDescriptionLevel)
                {
                    descriptionLevelIndex = i;
                    break;
                }
            }
            //Insure that the descrioption level(s) do not come before the collection level
            if (collectionLevelIndex >= descriptionLevelIndex)
            {
                errorMessage += Environment.NewLine + "Description level(s) must be after the Collection level";
            }
            if (errorMessage != "")
            {
                return errorMessage;
            }

            //Check whether a Consolidation first level contains a name.
            if (setup.SetupLevelList[0] is SetupLevelConsolidation && string.IsNullOrWhiteSpace(setup.SetupLevelList[0].Name))
            {
                errorMessage += Environment.NewLine + "A Consolidation level must be named.";
                return errorMessage;
            }

            //Check whether the levels that are supposed to be named, actually do contain a name.
            for (int i = 0; i < setup.SetupLevelList.Count; i++)
            {
                if (setup.SetupLevelList[i].HasPartialNameMatch && string.IsNullOrWhiteSpace(setup.SetupLevelList[i].Name))
                {
                    errorMessage += Environment.NewLine + "A partial name match level must be named.";
                    return errorMessage;
                }

                bool ignoreLevel = setup.SetupLevelList[i].Ignore;
                if (ignoreLevel)
                {
                    if (string.IsNullOrWhiteSpace(setup.SetupLevelList[i].Name))
                    {
                        errorMessage += Environment.NewLine + "An ignore level must be named.";
                        return errorMessage;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Each non-blank line holds levels separated by '/', and each level holds parts separated
        /// by '|'. Example: "directory|\\srv\share\/folder|[c]/folder|[d]" gives three levels: a
        /// directory named by the path, a collection folder and a description folder, which is also
        /// the target because it is last.
        /// </summary>
        public static List<Setup> LoadSetups(string filePath)
        {
            var setups = new List<Setup>();

            using (StreamReader sr = new StreamReader(filePath))
            {
                String line;
                while ((line = sr.ReadLine()) != null)
                {
                    if (!string.IsNullOrWhiteSpace(line))
                    {
                        var levelStrings = line.Split('/');
                        Setup setup = new Setup();

                        for (int i = 0; i < levelStrings.Length; i++)
                        {
                            // The last level on the line is made the target level even if it has
                            // no [t].
                            setup.AddSetupLevel(ConfigureFileSystemSetupLevel(levelStrings[i], i == levelStrings.Length - 1));
                        }
                        setups.Add(setup);
                    }
                }
            }

            return setups;
        }
        private static SetupLevel ConfigureFileSystemSetupLevel(string level, bool isLastLevel)
        {
            // The first part chooses the level type and does not depend on case; the remaining
            // parts are flags or a name.
            var levelParts = level.Split('|');
            SetupLevel setupLevel;
            switch (levelParts[0].ToLower().Trim())
            {
                case "consolidation":
                    // A consolidation level is always the collection level, so it needs no [c].
                    setupLevel = new SetupLevelConsolidation();
                    setupLevel.IsCollectionLevel = true;
                    break;
                case "directory":
                    setupLevel = new SetupLevelDirectory();
                    break;
                case "folder":
                    setupLevel = new SetupLevelFolder();
                    break;
                default:
                    // An unknown type keeps its trimmed text as its name so that ValidateSetup can
                    // report it.
                    setupLevel = new SetupLevelUnknown(levelParts[0].Trim());
                    break;
            }
            if (isLastLevel)
            {
                setupLevel.IsTargetLevel = true;
            }
            if (levelParts.Length > 1)
            {
                for (int i = 1; i < levelParts.Length; i++)
                {
                    // Flags are compared in lower case, while a name keeps its original case from
                    // levelParts.
                    var part = levelParts[i].ToLower().Trim();
                    switch (part)
                    {
                        case "[c]":
                            setupLevel.IsCollectionLevel = true;
                            break;
                        case "[d]":
                            setupLevel.IsDescriptionLevel = true;
                            break;
                        case "[t]":
                            setupLevel.IsTargetLevel = true;
                            break;
                        case "[p]":
                            setupLevel.HasPartialNameMatch = true;
                            break;
                        case "[ci]":
                            setupLevel.HasCaseInsensitiveName = true;
                            break;
                        case "[ds]":
                            setupLevel.IsDescriptionPartLevel = true;
                            // [ds] and [dp] both make the level a description level; [dp] also
                            // puts this level's folder name before the description built so far.
                            setupLevel.IsDescriptionLevel = true;
                            break;
                        case "[dp]":
                            setupLevel.IsDescriptionPartLevel = true;
                            setupLevel.IsDescriptionPartPrefix = true;
                            setupLevel.IsDescriptionLevel = true;
                            break;
                        case "[i]":
                            setupLevel.Ignore = true;
                            break;
                        case "[ip]":
                            setupLevel.IgnorePrefix = true;
                            // [ip] and [is] imply [i], so the level's name is used to exclude
                            // folders.
                            setupLevel.Ignore = true;
                            break;
                        case "[is]":
                            setupLevel.IgnoreSuffix = true;
                            setupLevel.Ignore = true;
                            break;
                        default:
                            // Bracketed parts that are not recognised are skipped; any other part
                            // becomes the name, and a later one replaces an earlier one.
                            if (part.StartsWith("[") && part.EndsWith("]"))
                            {
                                break;
                            }
                            setupLevel.Name = levelParts[i].Trim();
                            break;
                    }
                }
            }

            return setupLevel;
        }

        /// <summary>
        /// Returns the list of the first level that has one. Because the getter also looks at
        /// earlier levels, the first list found is the one made by a consolidation or by the
        /// collection folder level; null if discovery built none.
        /// </summary>
        public static List<Collection> GetDiscoveredLocations(Setup setup)
        {
            List<Collection> fileSystemCollections = null;
            foreach (var level in setup.SetupLevelList)
            {
                if (level.CollectionList != null)
                {
                    fileSystemCollections = level.CollectionList;
                    break;
                }
            }

            return fileSystemCollections;
        }

        /// <summary>
        /// SHA-1 over the UTF-8 bytes of the lowercased path, written as 40 lowercase hex digits
        /// after "FS-", which gives 43 characters. Paths that differ only in case get the same id.
        /// </summary>
        public static string ConstructIdFromFolderPath(string path)
        {
            var sha = new SHA1Managed();
            byte[] hashBytes = sha.ComputeHash(Encoding.UTF8.GetBytes(path.ToLower()));

            return "FS-" + string.Concat(hashBytes.Select(c => c.ToString("x2")));
        }
    }
}
