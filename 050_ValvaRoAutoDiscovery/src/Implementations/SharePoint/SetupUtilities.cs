/*
 * Parses setup patterns into Setup chains, checks them, and provides helpers used after discovery.
 * Each non-blank line of a pattern file or stream is split on '/' into levels.
 * ConfigureSharePointSetupLevel then splits each level on '|' into a type word followed by flags
 * or a name. ValidateSetup enforces the rules on level types, role counts, role order and naming.
 * GetDiscoveredLocations reads the resulting collections back from a Setup, and
 * ConstructIdFromFilingLocationPath turns a path into a stable id.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using ValvaRo.AutoDiscovery.Utilities;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using System.IO;

namespace ValvaRo.AutoDiscovery.Implementations.SharePoint
{
    internal static class SetupUtilities
    {
        /// <summary>
        /// Returns null when the setup is valid, otherwise a message built from newline-prefixed
        /// lines. The checks run in stages, and each stage returns its messages before the next one
        /// runs, so a pattern with an unknown level reports only that problem. The later naming
        /// checks return on the first failure. Example of a valid setup:
        /// "Site|[c]/DocLib|[d]/Folder|Reports|[t]".
        /// </summary>
        public static string ValidateSetup(Setup setup)
        {
            string invalidMessage = "";

            // Validate the level types
            foreach (SetupLevel level in setup.SetupLevelList)
            {
                // SetupLevelUnknown comes from an unrecognised type word, including an empty
                // segment such as the middle of "site//folder".
                if (level is SetupLevelUnknown)
                {
                    invalidMessage += Environment.NewLine + "Unknown level found: " + level.Name;
                }
            }

            // Every later check is skipped while any level type is unknown.
            if (invalidMessage != "")
            {
                return invalidMessage;
            }

            // Validate the target, collection, and description
            int numberOfCollectionLevels = 0;
            int numberOfDescriptionLevels = 0;
            int numberOfTargetLevels = 0;

            // Each of the three roles must appear on exactly one level, and zero and duplicates
            // get separate messages.
            foreach (SetupLevel level in setup.SetupLevelList)
            {
                if (level.IsCollectionLevel)
                {
                    numberOfCollectionLevels++;
                }

                if (level.IsDescriptionLevel)
                {
                    numberOfDescriptionLevels++;
                }

                if (level.IsTargetLevel)
                {
                    numberOfTargetLevels++;
                }
            }

            if (numberOfCollectionLevels == 0)
            {
                invalidMessage += Environment.NewLine + "Collection level not found";
            }
            else if (numberOfCollectionLevels > 1)
            {
                invalidMessage += Environment.NewLine + "More than one Collection level found";
            }

            if (numberOfDescriptionLevels == 0)
            {
                invalidMessage += Environment.NewLine + "Description level not found";
            }
            else if (numberOfDescriptionLevels > 1)
            {
                invalidMessage += Environment.NewLine + "More than one Description level found";
            }

            if (numberOfTargetLevels == 0)
            {
                invalidMessage += Environment.NewLine + "Target level not found";
            }
            else if (numberOfTargetLevels > 1)
            {
                invalidMessage += Environment.NewLine + "More than one Target level found";
            }

            // The index scan below relies on there being exactly one level for each role, which
            // this return guarantees.
            if (invalidMessage != "")
            {
                return invalidMessage;
            }

            // validate the relative location of these levels
            int collectionIndex = 0;
            int descriptionIndex = 0;
            int targetIndex = 0;

            // Together, the position checks require collection < description <= target, with the
            // target at the last index. For example, [c] at 0, [d] at 2 and [t] at 3 in a
            // four-level setup passes.
            for (int i = 0; i < setup.SetupLevelList.Count; i++)
            {
                if (setup.SetupLevelList[i].IsCollectionLevel)
                {
                    collectionIndex = i;
                }

                if (setup.SetupLevelList[i].IsDescriptionLevel)
                {
                    descriptionIndex = i;
                }

                if (setup.SetupLevelList[i].IsTargetLevel)
                {
                    targetIndex = i;
                }
            }

            // Collection and Description can't be on the same level
            if (collectionIndex == descriptionIndex)
            {
                invalidMessage += Environment.NewLine + "Collection and Description levels can't be the same";
            }

            // Description can't be before Collection
            if (collectionIndex > descriptionIndex)
            {
                invalidMessage += Environment.NewLine + "Description level can't be before Collection level";
            }

            // Target can't be before Description
            if (descriptionIndex > targetIndex)
            {
                invalidMessage += Environment.NewLine + "Target level can't be before Description level";
            }

            // Target must be last level in the setup
            if (targetIndex != setup.SetupLevelList.Count - 1)
            {
                invalidMessage += Environment.NewLine + "Target level should be the last level in the setup";
            }

            if (invalidMessage != "")
            {
                return invalidMessage;
            }

            // All levels after the description must be named.
            if (descriptionIndex != targetIndex)
            {
                // Entered only when the description comes before the target. Every level from just
                // after the description through the target must carry a name.
                for (int i = descriptionIndex + 1; i < setup.SetupLevelList.Count; i++)
                {
                    if (string.IsNullOrWhiteSpace(setup.SetupLevelList[i].Name))
                    {
                        invalidMessage += Environment.NewLine + "All levels after the Description level must be named.";
                        return invalidMessage;
                    }
                }
            }

            // Partial levels can't appear after description
            if (descriptionIndex != targetIndex)
            {
                // A partial name match is allowed only up to and including the description level.
                for (int i = descriptionIndex + 1; i < setup.SetupLevelList.Count; i++)
                {
                    if (setup.SetupLevelList[i].HasPartialNameMatch)
                    {
                        invalidMessage += Environment.NewLine + "Levels after the Description cannot be Partial.";
                        return invalidMessage;
                    }
                }
            }

            // URL Match levels must be named
            for (int i = 0; i < setup.SetupLevelList.Count; i++)
            {
                // Applies to every level, wherever it sits relative to the roles.
                if (setup.SetupLevelList[i].HasPartialURLMatch)
                {
                    if (string.IsNullOrWhiteSpace(setup.SetupLevelList[i].Name))
                    {
                        invalidMessage += Environment.NewLine + "A partial URL match level must be named.";
                        return invalidMessage;
                    }
                }
            }

            // These rules apply only when some level is marked [CF]. The description and target
            // must then be the same level, and every created level must be a folder, must be named
            // and must avoid the listed characters.
            if (setup.SetupLevelList.FirstOrDefault(l => l.IsToBeCreated) != null) 
            {
                // check that description and target are on the same level
                if (descriptionIndex != targetIndex)
                {
                    invalidMessage += Environment.NewLine + "For Folder creation the Description and Target must be on the same level";
                    return invalidMessage;
                }

                // If something is to be created than it must be a folder
                for (int i = 0; i < setup.SetupLevelList.Count; i++)
                {
                    if (setup.SetupLevelList[i].IsToBeCreated)
                    {
                        if (setup.SetupLevelList[i] as SetupLevelFolder == null)
                        {
                            invalidMessage += Environment.NewLine + "Only Folder levels can be created ([CF]).";
                            return invalidMessage;
                        }
                    }
                }

                // If something is to be created than it must be named
                for (int i = 0; i < setup.SetupLevelList.Count; i++)
                {
                    if (setup.SetupLevelList[i].IsToBeCreated)
                    {
                        if (string.IsNullOrWhiteSpace(setup.SetupLevelList[i].Name))
                        {
                            invalidMessage += Environment.NewLine + "Folder levels must be named when marked for creation ([CF]).";
                            return invalidMessage;
                        }
                    }
                }

                // Characters rejected in the names of levels marked for creation. The first one
                // found ends validation with a message naming it.
                var invalidCharacters = new List<String>
                {
                   @"""", //quotation mark
                     "*",
                     ":",
                     "<",
                     ">",
                     "?",
                     "/",
                     @"\",
                     "|"
               };

                for (int i = 0; i < setup.SetupLevelList.Count; i++)
                {
                    if (setup.SetupLevelList[i].IsToBeCreated)
                    {
                        foreach (var invalidCharacter in invalidCharacters)
                        {
                            // Name is non-null here, because the naming loop above has already
                            // returned on blank names.
                            if (setup.SetupLevelList[i].Name.Contains(invalidCharacter))
                            {
                                invalidMessage += Environment.NewLine + "Invalid character detected -" + invalidCharacter + "- in folder name.";
                                return invalidMessage;
                            }
                        }
                    }
                }
            }

            //All good, return null
            return null;
        }

        /// <summary>
        /// Reads a pattern file in which each non-blank line becomes one Setup, with levels added
        /// in left-to-right order. No validation happens here. The Graph client defaults to null
        /// and can be replaced later through Setup.AddGraphServiceClient.
        /// </summary>
        public static List<Setup> LoadSetups(string filePath, GraphServiceClient graphServiceClient = null)
        {
            List<Setup> setupList = new List<Setup>();

            using (StreamReader file = new StreamReader(filePath))
            {
                string pattern;

                while ((pattern = file.ReadLine()) != null)
                {
                    if (string.IsNullOrWhiteSpace(pattern) == false)
                    {
                        string[] levelNames = pattern.Split('/');

                        Setup setup = new Setup();

                        for (int i = 0; i < levelNames.Length; i++)
                        {
                            setup.AddSetupLevel(ConfigureSharePointSetupLevel(levelNames[i], graphServiceClient));
                        }

                        setupList.Add(setup);
                    }
                }
            }

            return setupList;
        }

        // from patterns stream used for preview
        public static List<Setup> LoadSetups(Stream stream, out List<string> patternList, GraphServiceClient graphServiceClient = null)
        {
            // Parses the same way as the file overload, but reads from a stream. It also returns
            // each non-blank line in patternList, index-aligned with the returned setups. The
            // reader disposes the stream when it closes.
            List<Setup> setupList = new List<Setup>();
            patternList = new List<string>();

            using (StreamReader file = new StreamReader(stream))
            {
                string pattern=null;

                while ((pattern = file.ReadLine()) != null)
                {
                    if (string.IsNullOrWhiteSpace(pattern) == false)
                    {
                        patternList.Add(pattern);

                        string[] levelNames = pattern.Split('/');

                        Setup setup = new Setup();

                        for (int i = 0; i < levelNames.Length; i++)
                        {
                            setup.AddSetupLevel(ConfigureSharePointSetupLevel(levelNames[i], graphServiceClient));
                        }

                        setupList.Add(setup);
                    }
                }
            }

            return setupList;
        }

        /// <summary>
        /// Reads one id per non-blank line. Lines are kept as read, untrimmed, and duplicates are
        /// not removed.
        /// </summary>
        public static List<string> LoadUniqueDocLibs(string filePath)
        {
            List<string> uniqueDocLibsList = new List<string>();

            using (StreamReader file = new StreamReader(filePath))
            {
                string docLibId;

                while ((docLibId = file.ReadLine()) != null)
                {
                    if (string.IsNullOrWhiteSpace(docLibId) == false)
                    {
                        uniqueDocLibsList.Add(docLibId);
                    }
                }
            }

            return uniqueDocLibsList;
        }

        /// <summary>
        /// Parses one level segment. The first '|' field picks the type, case-insensitively and
        /// trimmed. Each later field is either a known bracketed flag or, if unrecognised, the
        /// level name. Example: "Folder|[cf]|Reports\Archive|[t]" gives a SetupLevelFolder with
        /// IsToBeCreated and IsTargetLevel set and Name "Reports/Archive".
        /// </summary>
        private static SetupLevel ConfigureSharePointSetupLevel(string level, GraphServiceClient graphServiceClient)
        {
            string[] modifiers = level.Split('|');

            SetupLevel setupLevel;

            string mod = modifiers[0].ToLower().Trim();

            switch (mod)
            {
                case "consolidation":
                    setupLevel = new SetupLevelConsolidation(graphServiceClient);
                    break;
                case "site":
                    setupLevel = new SetupLevelSite(graphServiceClient);
                    break;
                case "doclib":
                    setupLevel = new SetupLevelDocLib(graphServiceClient);
                    break;
                case "folder":
                    setupLevel = new SetupLevelFolder(graphServiceClient);
                    break;
                default:
                    // Keeps the original casing of the unrecognised type word, so ValidateSetup
                    // reports it as written.
                    setupLevel = new SetupLevelUnknown(graphServiceClient, modifiers[0].Trim());
                    break;
            }

            if (modifiers.Length > 1)
            {
                for (int i = 1; i < modifiers.Length; i++)
                {
                    mod = modifiers[i].ToLower().Trim();

                    switch (mod)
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
                            break;
                        // [dp] sets everything [ds] sets, plus the prefix flag.
                        case "[dp]":
                            setupLevel.IsDescriptionPartLevel = true;
                            setupLevel.IsDescriptionPartPrefix = true;
                            break;
                        case "[url]":
                            setupLevel.HasPartialURLMatch = true;
                            break;
                        case "[r]":
                            setupLevel.IsToBeRenamed = true;
                            break;
                        case "[f]":
                            setupLevel.DiscoverFollowedSitesOnly = true;
                            break;
                        case "[cf]":
                            setupLevel.IsToBeCreated = true;
                            break;
                        case "[u]":
                            setupLevel.HasUnloadedCollections = true;
                            break;
                        case "[so]":
                            setupLevel.HasSearchOnlyCollections = true;
                            break;
                        default:
                            // Any non-flag text becomes the name. '\' is turned into '/' so that a
                            // name can contain slashes even though '/' separates levels in the
                            // pattern. If several such fields appear, the last one wins.
                            setupLevel.Name = modifiers[i].Replace('\\', '/').Trim();
                            break;

                    }
                }
            }

            return setupLevel;
        }

        public static List<ValvaRo.AutoDiscovery.DataComponents.Collection> GetDiscoveredLocations(Setup setup)
        {
            // Returns the first non-null CollectionList, scanning from the top level, or null if
            // there is none. Because CollectionList inherits from earlier levels, the first
            // non-null result is the list owned by the highest level that assigned one.
            List<ValvaRo.AutoDiscovery.DataComponents.Collection> discoveredLocations = null;

            // possibly consolidations were set at the level below site, 
            // if so, the collection won't be in the site, it will be one
            // setup level above. Here we're looking for
            // the first non-empty collection we can find.
            foreach (SetupLevel level in setup.SetupLevelList)
            {
                if(level.CollectionList != null)
                {
                    discoveredLocations = level.CollectionList;
                    break;
                }
            }

            return discoveredLocations;
        }

        public static string ConstructIdFromFilingLocationPath(string path)
        {
            // Lowercases the path, hashes its UTF-8 bytes with SHA-1 and appends the lowercase hex
            // digest to "SP-", giving 43 characters in all. Paths that differ only in case get the
            // same id, and a null path throws.
            var b = System.Security.Cryptography.SHA1Managed.Create().ComputeHash(Encoding.UTF8.GetBytes(path.ToLower()));

            return "SP-" + string.Concat(b.Select(c => c.ToString("x2")));
        }
    }


}
