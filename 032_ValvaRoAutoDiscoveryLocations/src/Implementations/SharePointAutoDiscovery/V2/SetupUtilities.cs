/*
 * Turns a text configuration into Setup objects, checks them, and reads their results back after
 * discovery. LoadSetups reads one setup from each non-blank line and splits it on '/' into levels.
 * Each level is built from a type word followed by '|'-separated flags and a name, and the last
 * segment always becomes a target level. ValidateSetup is run on every setup before discovery
 * starts. After discovery, GetDiscoveredLocations picks out a setup's collection list, and
 * ConstructIdFromFilingLocationPath gives a stable id for a path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace ValvaRo.AutoDiscoveryLocations.Implementations.SharePointAutoDiscovery.V2
{
    static class SetupUtilities
    {
        /// <summary>
        /// Returns null when the setup is valid, otherwise error text in which each message starts
        /// with a newline. The checks run in stages, and each stage returns early on failure: first
        /// the counts (exactly one collection level, at least one description level, at most one
        /// target level), then their order, then the naming rules. Example:
        /// "site|A/doclib|[c]/folder|[d]" has its collection at index 1, its description at index 2
        /// and its last level as target, so it passes.
        /// </summary>
        public static string ValidateSetup(Setup setup)
        {
            int collevels = 0;
            int deslevels = 0;
            int tarlevels = 0;
            string errorText = "";

            foreach (var level in setup.SetupLevelList)
            {
                if (level.IsCollectionLevel == true)
                {
                    collevels = collevels + 1;
                }

                if (level.IsTargetLevel == true)
                {
                    tarlevels = tarlevels + 1;
                }

                if (level.IsDescriptionLevel == true)
                {
                    deslevels = deslevels + 1;
                }
            }

            if (collevels == 0)
            {
                errorText = errorText + Environment.NewLine + "Collection level not found";
            }

            if (collevels > 1)
            {
                errorText = errorText + Environment.NewLine + "More than one Collection level found";
            }

            if (deslevels == 0)
            {
                errorText = errorText + Environment.NewLine + "Description level not found";
            }

            if (tarlevels > 1)
            {
                errorText = errorText + Environment.NewLine + "More than one Target level found";
            }

            // Returning here lets the order check below assume that a collection level and a
            // description level both exist.
            if (errorText != "")
            {
                return errorText;
            }

            //next check that all description levels are after the collection level
            int colleveldepth = 0;
            int desleveldepth = 0;

            for (int i = 0; i < setup.SetupLevelList.Count; i++)
            {
                if (setup.SetupLevelList[i].IsCollectionLevel == true)
                {
                    colleveldepth = i;
                    break;
                }
            }

            for (int i = 0; i < setup.SetupLevelList.Count; i++)
            {
                if (setup.SetupLevelList[i].IsDescriptionLevel == true)
                {
                    desleveldepth = i;
                    break;
                }
            }

            // Only the first level of each kind is compared, and the description must come
            // strictly later. A single level flagged both [c] and [d] gives equal indices and
            // fails.
            if (colleveldepth >= desleveldepth)
            {
                errorText = errorText + Environment.NewLine + "Description level(s) must be after the Collection level";
            }

            if (errorText != "")
            {
                return errorText;
            }
            
            // Only the first level is checked for a consolidation name here.
            if (setup.SetupLevelList[0] is SetupLevelConsolidation && (String.IsNullOrWhiteSpace(setup.SetupLevelList[0].Name)))
            {
                errorText = errorText + Environment.NewLine + "A Consolidation level must be named.";
                return errorText;
            }

            // A level that matches by URL or by partial name, or that is ignored, must carry a
            // Name. The first unnamed one ends the check with its message.
            for (int i = 0; i < setup.SetupLevelList.Count; i++)
            {
                if (setup.SetupLevelList[i].HasPartialURLMatch && (String.IsNullOrWhiteSpace(setup.SetupLevelList[i].Name)))
                {
                    errorText = errorText + Environment.NewLine + "A URL match level must be named.";
                    return errorText;
                }

                if (setup.SetupLevelList[i].HasPartialNameMatch && (String.IsNullOrWhiteSpace(setup.SetupLevelList[i].Name)))
                {
                    errorText = errorText + Environment.NewLine + "A partial name match level must be named.";
                    return errorText;
                }

                if (setup.SetupLevelList[i].Ignore && (String.IsNullOrWhiteSpace(setup.SetupLevelList[i].Name)))
                {
                    errorText = errorText + Environment.NewLine + "An ignore level must be named.";
                    return errorText;
                }
            }

            return null;
        }

        /// <summary>
        /// Each non-blank line becomes one Setup whose Index counts non-blank lines from 1, so
        /// blank lines don't shift the numbering. The line "site|Hub/doclib|[c]/folder|[d]" gives
        /// three levels, and the folder level is also a target because it comes last.
        /// </summary>
        public static List<Setup> LoadSetups(String filePath)
        {
            int count = 0;
            var setups = new List<Setup>();

            using (var reader = new StreamReader(filePath))
            {
                string setupString;

                while ((setupString = reader.ReadLine()) != null)
                {
                    if (string.IsNullOrWhiteSpace(setupString) == false)
                    {
                        count++;
                        var setupArrayAsString = setupString.Split(new char[] { '/' });
                        var setup = new Setup(count);

                        for (int i = 0; i < setupArrayAsString.Length; i++)
                        {
                            setup.AddSetupLevel(ConfigureSharePointSetupLevel(setupArrayAsString[i], (i == (setupArrayAsString.Length - 1))));
                        }

                        setups.Add(setup);
                    }
                }
            }

            return setups;
        }

        /// <summary>
        /// Parses exactly like the file-path overload. A null stream, which GetSetupFileStream
        /// returns when fetching fails, gives an empty list, so no setups run.
        /// </summary>
        public static List<Setup> LoadSetups(Stream stream)
        {
            int count = 0;
            var setups = new List<Setup>();

            if (stream == null)
            {
                return setups;
            }

            using (var reader = new StreamReader(stream))
            {
                string setupString;

                while ((setupString = reader.ReadLine()) != null)
                {
                    if (string.IsNullOrWhiteSpace(setupString) == false)
                    {
                        count++;
                        var setupArrayAsString = setupString.Split(new char[] { '/' });
                        var setup = new Setup(count);

                        for (int i = 0; i < setupArrayAsString.Length; i++)
                        {
                            setup.AddSetupLevel(ConfigureSharePointSetupLevel(setupArrayAsString[i], (i == (setupArrayAsString.Length - 1))));
                        }

                        setups.Add(setup);
                    }
                }
            }

            return setups;
        }

        /// <summary>
        /// Builds one level from a segment such as "folder|[d]|[ci]|Reports". The first part picks
        /// the level type, and every later part is either a bracketed flag or the level name. Type
        /// and flags are compared after lower-casing and trimming. An unknown type throws, while an
        /// unknown bracketed flag is skipped.
        /// </summary>
        private static SetupLevel ConfigureSharePointSetupLevel(string level, bool isLastLevel)
        {
            var content = level.Split(new char[] { '|' });
            SetupLevel setupLevel;
            switch (content[0].ToLower().Trim())
            {
                case "consolidation":
                    // A consolidation level is always a collection level, even without [c].
                    setupLevel = new SetupLevelConsolidation() { IsCollectionLevel = true };
                    break;
                case "site":
                    setupLevel = new SetupLevelSite();
                    break;
                case "doclib":
                    setupLevel = new SetupLevelDocLib();
                    break;
                case "folder":
                    setupLevel = new SetupLevelFolder();
                    break;
                default:
                    throw new System.Exception("Unknown setup level encountered.");
            }

            // The last segment is always a target, so an extra [t] on an earlier level makes two
            // targets and fails validation.
            if (isLastLevel) setupLevel.IsTargetLevel = true;

            if (content.Length > 1)
            {
                for (int i = 1; i < content.Length; i++)
                {
                    var s = content[i].ToLower().Trim();
                    switch (s)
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
                            // [ds] and [dp] both also make the level a description level, so they
                            // count toward the description rules in ValidateSetup. [dp] also sets
                            // the prefix flag.
                            setupLevel.IsDescriptionPartLevel = true;
                            setupLevel.IsDescriptionLevel = true;
                            break;
                        case "[dp]":
                            setupLevel.IsDescriptionPartLevel = true;
                            setupLevel.IsDescriptionPartPrefix = true;
                            setupLevel.IsDescriptionLevel = true;
                            break;
                        case "[url]":
                            setupLevel.HasPartialURLMatch = true;
                            break;
                        case "[so]":
                            setupLevel.HasSearchOnlyCollections = true;
                            break;
                        case "[i]":
                            setupLevel.Ignore = true;
                            break;
                        case "[ip]":
                            // [ip] and [is] imply [i], so the level must be named to pass
                            // validation.
                            setupLevel.IgnorePrefix = true;
                            setupLevel.Ignore = true;
                            break;
                        case "[is]":
                            setupLevel.IgnoreSuffix = true;
                            setupLevel.Ignore = true;
                            break;
                        case "[u]":
                            setupLevel.HasUnloadedCollections = true;
                            break;
                        default:
                            if(s.StartsWith("[") && s.EndsWith("]"))
                            {
                                break;
                            }

                            // Any part without brackets becomes the name, and a later one
                            // overwrites an earlier one. Backslashes become '/', since a literal
                            // '/' in the line would split the level. For example, "Team\Sub" gives
                            // the name "Team/Sub".
                            setupLevel.Name = content[i].Replace('\\', '/').Trim();
                            break;
                    }
                }
            }

            return setupLevel;
        }

        /// <summary>
        /// Returns the CollectionList of the first level that has one set, or null if no level has
        /// one.
        /// </summary>
        public static List<Collection> GetDiscoveredLocations(Setup setup)
        {
            List<Collection> discoveredLocations = null;
            foreach (var level in setup.SetupLevelList)
            {
                if (level.CollectionList != null)
                {
                    discoveredLocations = level.CollectionList;
                    break;
                }
            }

            return discoveredLocations;
        }

        /// <summary>
        /// Hashes the lower-cased path with SHA-1 and returns "SP-" followed by 40 lower-case hex
        /// digits, so paths that differ only in case get the same id.
        /// </summary>
        public static string ConstructIdFromFilingLocationPath(string path)
        {
            var hash = (new SHA1Managed()).ComputeHash(Encoding.UTF8.GetBytes(path.ToLower()));
            return "SP-" + String.Concat(hash.Select(c => c.ToString("x2")));
        }
    }
}
