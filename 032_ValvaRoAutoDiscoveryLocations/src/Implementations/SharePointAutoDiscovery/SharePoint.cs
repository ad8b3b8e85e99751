/*
 * Reads text setups, one per non-blank line, where '/' separates levels and '|' separates a
 * level's type, its bracketed flags and its name. Each line becomes a Setup that holds a doubly
 * linked chain of SetupLevel objects. ValidateSetup checks that chain for exactly one collection,
 * description and target level in a workable order. DiscoverLocations hands control to the first
 * level, a Site or a Consolidation; a Consolidation passes one shared Collection to the Site level
 * after it. A collection list stored on one level is visible to every later level through the
 * CollectionList getter, and GetDiscoveredLocations reads it back; Stats holds static,
 * process-wide counters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using Microsoft.Graph;
using Microsoft.Graph.Models;
using ServiceException = Microsoft.Graph.Models.ODataErrors.ODataError;
using System.Threading.Tasks;

#region SharePointAutoDiscovery

namespace ValvaRo.AutoDiscoveryLocations.Implementations.SharePointAutoDiscovery
{
    #region Setup

    //************************************************************************
    // This class represents a setup entry and contains the list of work
    //************************************************************************
    class Setup
    {
        /// <summary>
        /// Position of the setup's line among the non-blank lines read by LoadSetups, counting from
        /// 1.
        /// </summary>
        public Int32 Index { get; set; }
        /// <summary>
        /// Levels in the order they appear on the line; AddSetupLevel keeps neighbours linked
        /// through PreviousLevel and NextLevel.
        /// </summary>
        public List<SetupLevel> SetupLevelList { get; set; } = new List<SetupLevel>();

        public Setup(int index)
        {
            this.Index = index;
        }

        public void AddSetupLevel(SetupLevel setupLevel)
        {
            // Links the new level both ways with the current last level before appending it, so
            // each level can reach its neighbours; the first level added keeps a null
            // PreviousLevel.
            if (this.SetupLevelList.Count > 0)
            {
                setupLevel.PreviousLevel = this.SetupLevelList[this.SetupLevelList.Count - 1];
                this.SetupLevelList[this.SetupLevelList.Count - 1].NextLevel = setupLevel;
            }
            this.SetupLevelList.Add(setupLevel);
        }

        //************************************************************************
        // This method starts the dynamic discovery process
        //************************************************************************
        public async Task DiscoverLocations()
        {
            // The first level decides how discovery starts. LoadSetups gives every setup at least
            // one level, because splitting a non-blank line always yields at least one element.
            if (this.SetupLevelList[0] is SetupLevelSite)
            {
                // A Site that opens the setup gets null rather than a shared Collection, since
                // only a Consolidation supplies one.
                await (this.SetupLevelList[0] as SetupLevelSite).DiscoverSites(null);
            }
            else if (this.SetupLevelList[0] is SetupLevelConsolidation)
            {
                // A Consolidation checks its own position and flags, then hands a single merged
                // Collection to the Site level after it.
                await (this.SetupLevelList[0] as SetupLevelConsolidation).DiscoverConsolidation();
            }
            else throw new Exception("Invalid first setup level");
        }
    }
    #endregion
    #region Setup Utilities

    //************************************************************************
    // This class contains setup utility methods
    //************************************************************************
    static class SetupUtilities
    {
        //************************************************************************
        // This method checks that the Setup will work
        //************************************************************************
        public static String ValidateSetup(Setup setup)
        {
            // Returns null when the setup is usable, otherwise one or more messages, each preceded
            // by a newline. The checks run in stages and each failing stage returns at once, so
            // only the first failing stage is reported.
            int collectionLevelCount = 0;
            int descriptionLevelCount = 0;
            int targetLevelCount = 0;

            String errorMessage = "";

            foreach (SetupLevel setupLevel in setup.SetupLevelList)
            {
                if (setupLevel.IsCollectionLevel) collectionLevelCount++;
                if (setupLevel.IsDescriptionLevel) descriptionLevelCount++;
                if (setupLevel.IsTargetLevel) targetLevelCount++;
            }

            // Each role must sit on exactly one level; the count problems of all three roles are
            // reported together.
            if (collectionLevelCount == 0)
                errorMessage += Environment.NewLine + "Collection level not found";
            else if (collectionLevelCount > 1)
                errorMessage += Environment.NewLine + "More than one Collection level found";

            if (descriptionLevelCount == 0)
                errorMessage += Environment.NewLine + "Description level not found";
            else if (descriptionLevelCount > 1)
                errorMessage += Environment.NewLine + "More than one Description level found";

            if (targetLevelCount == 0)
                errorMessage += Environment.NewLine + "Target level not found";
            else if (targetLevelCount > 1)
                errorMessage += Environment.NewLine + "More than one Target level found";

            if (errorMessage != "") return errorMessage;

            // With each role now unique, this loop records the single index where each one sits.
            int collectionIndex = 0;
            int descriptionIndex = 0;
            int targetIndex = 0;

            // Exactly one Collection, Description and Target defined
            for (int index = 0; index < setup.SetupLevelList.Count; index++)
            {
                if (setup.SetupLevelList[index].IsCollectionLevel) collectionIndex = index;
                if (setup.SetupLevelList[index].IsDescriptionLevel) descriptionIndex = index;
                if (setup.SetupLevelList[index].IsTargetLevel) targetIndex = index;
            }

            // Collection and Description can't be the same
            if (collectionIndex == descriptionIndex)
            {
                // Happens when one level carries both the [c] and the [d] flag.
                errorMessage += Environment.NewLine + "Collection and Description levels can't be the same";
            }                

            // Description can't be before Collection
            if (collectionIndex > descriptionIndex)
            {
                errorMessage += Environment.NewLine + "Description level can't be before Collection level";
            }

            // Target can't be before Description
            if(descriptionIndex > targetIndex)
            {
                errorMessage += Environment.NewLine + "Target level can't be before Description level";
            }

            // Target has to be the last level
            if(targetIndex != setup.SetupLevelList.Count -1)
            {
                errorMessage += Environment.NewLine + "Target level should be the last level in the setup";
            }

            // For 'Site|[c]/DocLib|[d]|Docs/Folder|[t]|Emails' the indexes are 0, 1 and 2, and 2
            // is the last index, so all four order checks pass.
            if (errorMessage != "") return errorMessage;

            //*******************************************************************************
            // Description Level and levels after it must be named
            //*******************************************************************************
            for(int index = descriptionIndex + 1; index < setup.SetupLevelList.Count; index++)
            {
                // Only the first unnamed level is reported, and the remaining checks do not run.
                if (String.IsNullOrWhiteSpace(setup.SetupLevelList[index].Name))
                {
                    errorMessage += Environment.NewLine + "All levels after the Description level must be named.";
                    return errorMessage;
                }
            }

            //*******************************************************************************
            // No partial matches after Description Level
            //*******************************************************************************
            for (int index = descriptionIndex + 1; index < setup.SetupLevelList.Count; index++)
            {
                // HasPartialNameMatch comes from the [p] token; any level after the description
                // level that carries it fails the setup.
                if (setup.SetupLevelList[index].HasPartialNameMatch)
                {
                    errorMessage += Environment.NewLine + "Levels after the Description cannot be Partial.";
                    return errorMessage;
                }
            }

            //*******************************************************************************
            // Partial Level mush be named
            //*******************************************************************************
            for (int index = 0; index < setup.SetupLevelList.Count; index++)
            {
                // Unlike the two checks above, this one covers every level, including those before
                // the description level: any [url] level needs a name.
                if (setup.SetupLevelList[index].HasPartialURLMatch &&
                    String.IsNullOrWhiteSpace(setup.SetupLevelList[index].Name))
                {
                    errorMessage += Environment.NewLine + "A partial URL match level must be named.";
                    return errorMessage;
                }
            }
            // Null is the success result that callers test for.
            return null;
        }

        //************************************************************************
        // This method loads the Setups
        //************************************************************************
        public static List<Setup> LoadSetups(String filePath, GraphServiceClient graphServiceClient)
        {
            // Counts only non-blank lines, so a blank line between entries does not use up a setup
            // number.
            int index = 0;
            List<Setup> setups = new List<Setup>();

            // The reader is disposed when the loop ends and also when a level fails to parse.
            using (StreamReader reader = new StreamReader(filePath))
            {
                String configureSpec;
                while((configureSpec = reader.ReadLine()) != null)
                {
                    // Skip any empty lines
                    if (String.IsNullOrWhiteSpace(configureSpec))
                        continue;

                    index++;
                    //Each line will be like Site/DocLib/Folder - you don't need to have all of them

                    String[] configureLevels = configureSpec.Split('/');

                    // Splitting on '/' keeps empty segments, so a trailing slash, as in
                    // 'Site|[c]/', yields an empty level. ConfigureSharePointSetupLevel rejects it
                    // with an exception, which ends the whole load.
                    Setup setup = new Setup(index);

                    for (int level = 0; level < configureLevels.Length; level++)
                    {
                        // Levels are appended in line order, which is what ValidateSetup relies on
                        // when it compares positions.
                        setup.AddSetupLevel(SetupUtilities.ConfigureSharePointSetupLevel(configureLevels[level], graphServiceClient));
                    }
                    setups.Add(setup);
                }
            }
            return setups;
        }

        //************************************************************************
        // This method loads the Setups
        //************************************************************************
        public static List<Setup> LoadSetups(Stream stream, GraphServiceClient graphServiceClient)
        {
            // Parses exactly like the file overload. Disposing the StreamReader also disposes the
            // stream passed in, so the caller cannot reuse that stream afterwards.
            int index = 0;
            var setups = new List<Setup>();

            using (var reader = new StreamReader(stream))
            {
                String configureSpec;
                while ((configureSpec = reader.ReadLine()) != null)
                {
                    // Skip any empty lines
                    if (String.IsNullOrWhiteSpace(configureSpec))
                        continue;

                    index++;
                    //Each line will be like Site/DocLib/Folder - you don't need to have all of them

                    String[] configureLevels = configureSpec.Split('/');

                    Setup setup = new Setup(index);

                    for (int level = 0; level < configureLevels.Length; level++)
                    {
                        setup.AddSetupLevel(SetupUtilities.ConfigureSharePointSetupLevel(configureLevels[level], graphServiceClient));
                    }
                    setups.Add(setup);
                }
            }
            return setups;
        }

        //************************************************************************
        // This method construct a setup level from a textual specification
        //************************************************************************
        private static SetupLevel ConfigureSharePointSetupLevel(String level, GraphServiceClient graphServiceClient)
        {
            // The first '|' token picks the level type; every later token is either a bracketed
            // flag or the level's name.
            String[] elements = level.Split('|');

            SetupLevel setupLevel;

            // Type words are matched after trimming and lower-casing, so ' DocLib ' and 'doclib'
            // select the same type.
            switch (elements[0].ToLower().Trim())
            {
                case "consolidation": setupLevel = new SetupLevelConsolidation(graphServiceClient); break;
                case "site": setupLevel = new SetupLevelSite(graphServiceClient); break;
                case "doclib": setupLevel = new SetupLevelDocLib(graphServiceClient); break;
                case "folder": setupLevel = new SetupLevelFolder(graphServiceClient); break;
                // Any other type word, including an empty one, stops parsing with an exception.
                default: throw new Exception("Unknown setup level encountered.");
            }

            if (elements.Length > 1)
            {
                for (int index = 1; index < elements.Length; index++)
                {
                    // Flags may come in any order and may repeat; each one only turns a property
                    // on, so a repeat has no further effect.
                    switch (elements[index].ToLower().Trim())
                    {
                        // [c], [d] and [t] assign the collection, description and target roles
                        // that ValidateSetup counts.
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
                        // [ds] marks a description part, and [dp] marks a description part that is
                        // also a prefix, so it sets both properties.
                        case "[ds]":
                            setupLevel.IsDescriptionPartLevel = true;
                            break;
                        case "[dp]":
                            setupLevel.IsDescriptionPartLevel = true;
                            setupLevel.IsDescriptionPartPrefix = true;
                            break;
                        case "[url]":
                            setupLevel.HasPartialURLMatch = true;
                            break;
                        case "[f]":
                            setupLevel.DiscoverOnlyFollowedSites = true;
                            break;
                        case "[so]":
                            setupLevel.HasSearchOnlyCollections = true;
                            break;
                        case "[i]":
                            setupLevel.Ignore = true;
                            break;
                        // [ip] and [is] both imply [i], so Ignore is true whenever either of them
                        // is given.
                        case "[ip]":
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
                            // An unrecognised bracketed token is skipped rather than taken as a
                            // name.
                            if (elements[index].ToLower().Trim().StartsWith("[") &&
                                 elements[index].ToLower().Trim().EndsWith("]"))
                            {
                                break;
                            }
                            else
                            {
                                // Any other token becomes the name, and a later one overwrites an
                                // earlier one. Backslashes become forward slashes because '/'
                                // already separates levels: 'Folder|[t]|Emails\Archive' gives the
                                // name 'Emails/Archive'. An empty token, as in 'Site||[c]', sets
                                // the name to an empty string.
                                setupLevel.Name = elements[index].Replace('\\', '/').Trim();
                                break;
                            }
                    }
                }
            }
            return setupLevel;
        }

        //************************************************************************
        // This method gets the discovered collections
        //************************************************************************
        public static List<Collection> GetDiscoveredLocations(Setup setup)
        {
            List<Collection> result = null;

            // Returns the list of the first level in chain order that has one. Because the getter
            // falls back to earlier levels, the first non-null result always comes from the first
            // level that stored a list of its own. Returns null when no level stored one.
            foreach (SetupLevel setupLevel in setup.SetupLevelList)
            {
                if (setupLevel.CollectionList != null)
                {
                    result = setupLevel.CollectionList;
                    break;
                }
            }
            return result;
        }

        //************************************************************************
        // This method builds an identifier for a filing location from a hash
        // of its lower case path
        //************************************************************************
        public static String ConstructIdFromFilingLocationPath(String path)
        {
            // Lower-cases the path with the current culture, hashes its UTF-8 bytes with SHA-1 and
            // writes the 20 hash bytes as 40 lower-case hex characters. With the 'SP-' prefix, the
            // id is 43 characters. Paths that differ only in letter case get the same id, and a
            // given path always gives the same id.
            var hash = new System.Security.Cryptography.SHA1Managed().ComputeHash(System.Text.Encoding.UTF8.GetBytes(path.ToLower()));
            return "SP-" + string.Concat(hash.Select(c => c.ToString("x2")));
        }
    }
    #endregion
    #region Stats

    //************************************************************************
    // This class  contains statistics for the download process
    //************************************************************************
    class Stats
    {
        /// <summary>
        /// Every counter is static, so all setups and levels in the process add to the same totals
        /// until Reset is called.
        /// </summary>
        static public Int32 SiteQueries { get; set; }
        static public Int32 DocLibQueries { get; set; }
        static public Int32 FolderQueries { get; set; }

        static public Int32 LocationsDiscovered { get; set; }
        static public Int32 CompleteCollectionsDiscovered { get; set; }
        static public Int32 QueriesFailed { get; set; }

        /// <summary>
        /// Derived on each read and never stored, so it always equals the sum of the three
        /// per-level counts; TotalIssues works the same way.
        /// </summary>
        static public Int32 TotalQueries { get { return Stats.SiteQueries + Stats.DocLibQueries + Stats.FolderQueries; } }

        static public Int32 DocLibLevelIssues { get; set; }
        static public Int32 SiteLevelIssues { get; set; }
        static public Int32 FolderLevelIssues { get; set; }
        static public Int32 TotalIssues { get { return Stats.SiteLevelIssues + Stats.DocLibLevelIssues + Stats.FolderLevelIssues; } }

        static public Int32 ItemsNotFound { get; set; }
        static public Int32 ItemsNotAllowed { get; set; }
        static public Int32 UnauthenticatedIssues { get; set; }
        static public Int32 InvalidAuthenticationTokenIssues { get; set; }
        static public Int32 UnencounteredIssues { get; set; }
        static public Int32 TimeoutIssues { get; set; }

        static public DateTime StartTime { get; set; }
        static public DateTime EndTime { get; set; }

        /// <summary>
        /// Zeroes every counter but leaves StartTime and EndTime unchanged.
        /// </summary>
        static public void Reset()
        {
            Stats.SiteQueries = 0;
            Stats.DocLibQueries = 0;
            Stats.FolderQueries = 0;

            Stats.LocationsDiscovered = 0;
            Stats.CompleteCollectionsDiscovered = 0;
            Stats.QueriesFailed = 0;

            Stats.DocLibLevelIssues = 0;
            Stats.SiteLevelIssues = 0;
            Stats.FolderLevelIssues = 0;

            Stats.ItemsNotFound = 0;
            Stats.ItemsNotAllowed = 0;
            Stats.UnauthenticatedIssues = 0;
            Stats.InvalidAuthenticationTokenIssues = 0;
            Stats.UnencounteredIssues = 0;
            Stats.TimeoutIssues = 0;
        }
    }
    #endregion
    #region Setup Level

    //************************************************************************
    // This class represents a level entry in the setup and contains properties
    // that control how information is gathered
    //************************************************************************
    class SetupLevel
    {
        public SetupLevel(GraphServiceClient graphServiceClient)
        {
            this.GraphServiceClient = graphServiceClient;
        }

        private String _name;

        /// <summary>
        /// Each level holds its own client reference; LoadSetups passes the same client to every
        /// level it creates.
        /// </summary>
        public GraphServiceClient GraphServiceClient { get; set; }

        //************************************************************************
        // This property gets or sets the CollectionList to be used by this setup
        // registered or calculated
        //************************************************************************
        public List<Collection> CollectionList
        {
            get
            {
                // A level with no list of its own reports the nearest earlier level's list. For
                // example, once a Consolidation at the first level stores its list, the Site level
                // after it reads that same list object.
                if (_collectionList != null) return _collectionList;
                else if (this.PreviousLevel != null) return this.PreviousLevel.CollectionList;
                else return null;
            }
            set
            {
                // Setting null removes this level's own list, so the getter falls back to earlier
                // levels again.
                _collectionList = value;
            }
        }

        //************************************************************************
        // This property walks the object chain to find the object defined at
        // the target level for future reference
        //************************************************************************
        public Object TargetLevelStructureType
        {
            get
            {
                // Follows NextLevel until it reaches the level flagged [t] and returns that level
                // object itself. It relies on a target level at or after this one; ValidateSetup
                // requires the target to be the last level.
                if (this.IsTargetLevel) return this;
                else return this.NextLevel.TargetLevelStructureType;
            }
        }

        private List<Collection> _collectionList;
        public SetupLevel PreviousLevel { get; set; }
        public SetupLevel NextLevel { get; set; }

        //************************************************************************
        // This property gets or sets the name of the Group/Library/Folder
        //************************************************************************
        public String Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                // Keeps a lower-case copy, made with the invariant culture, in step with each new
                // Name; LIName also has its own public setter.
                LIName = value.ToLowerInvariant();
            }
        }

        public String LIName { get; set; }

        //************************************************************************
        // This property determines if the level is a level where the description
        // may come from
        //************************************************************************
        public Boolean IsDescriptionLevel { get; set; }

        //************************************************************************
        // This property determines if the level is a level where the description
        // may come from
        //************************************************************************
        public Boolean IsDescriptionPartLevel { get; set; }

        //************************************************************************
        // This property determines if the level is a prefix level where the
        // description may come from
        //************************************************************************
        public Boolean IsDescriptionPartPrefix { get; set; }

        //************************************************************************
        // This property determines if the level is a level where the collection
        // may come from
        //************************************************************************
        public Boolean IsCollectionLevel { get; set; }

        //************************************************************************
        // This property determines if the level is the level where the target
        // level
        //************************************************************************
        public Boolean IsTargetLevel { get; set; }

        //************************************************************************
        // This property determines if the level needs to be a complete name match
        // or just a partial name match
        //************************************************************************
        public Boolean HasPartialNameMatch { get; set; }

        //************************************************************************
        // This property determines if the level needs to be a case insensitive
        // name match or a case sensitive name match
        //************************************************************************
        public Boolean HasCaseInsensitiveName { get; set; }

        //************************************************************************
        // This property determines if the level is a treat as a partial url
        // match level
        //************************************************************************
        public Boolean HasPartialURLMatch { get; set; }

        //************************************************************************
        // This property determines if sites are discovered using the Followed
        // API or the Search API
        //************************************************************************
        public Boolean DiscoverOnlyFollowedSites { get; set; }

        //************************************************************************
        // This property determines if search only collections should be added
        //************************************************************************
        public Boolean HasSearchOnlyCollections { get; set; }

        //************************************************************************
        // This property determines if unloaded collections should be added
        //************************************************************************
        public Boolean HasUnloadedCollections { get; set; }

        //************************************************************************
        // This property determines if the location should be ignored
        //************************************************************************
        public Boolean Ignore { get; set; }

        //************************************************************************
        // This property determines if the location should be ignored if it is a
        // prefix of another location
        //************************************************************************
        public Boolean IgnorePrefix { get; set; }

        //************************************************************************
        // This property determines if the location should be ignored if it is a
        // suffix of another location
        //************************************************************************
        public Boolean IgnoreSuffix { get; set; }

        /// <summary>
        /// Writes an extensive error to the log
        /// </summary>
        public void LogExtensiveServiceError(string setupLevel, ServiceException se)
        {
            // Writes each part of the OData error that is present as a separate Error entry,
            // labelled with the setupLevel text, and skips parts that are absent. The exception's
            // own message and its inner exception's message are logged after this block, even when
            // se.Error is null.
            if (se.Error != null)
            {
                if (se.Error.Code != null)
                    AutoDiscoveryLocationsLogger.Instance.Log(setupLevel + " Error Code", se.Error.Code, Pellenex.Diagnostics.ReportLevelType.Error);
                if (se.Error.Message != null)
                    AutoDiscoveryLocationsLogger.Instance.Log(setupLevel + " Error Message", se.Error.Message, Pellenex.Diagnostics.ReportLevelType.Error);
                if (se.Error.Target != null)
                    AutoDiscoveryLocationsLogger.Instance.Log(setupLevel + " Error Target", se.Error.Target, Pellenex.Diagnostics.ReportLevelType.Error);

                if (se.Error.Details != null)
                {
                    // All details go into a single entry, one line per detail, holding only the
                    // fields that are set.
                    string details = "Details:" + Environment.NewLine;
                    foreach (var detail in se.Error.Details)
                    {
                        if (detail.Code != null)
                            details += " Code:" + detail.Code;
                        if (detail.Message != null)
                            details += " Message:" + detail.Message;
                        if (detail.Target != null)
                            details += " Target:" + detail.Target;
                        details += Environment.NewLine;
                    }
                    AutoDiscoveryLocationsLogger.Instance.Log(setupLevel + " Error Details", details, Pellenex.Diagnostics.ReportLevelType.Error);

                }
                if (se.Error.InnerError != null)
                {
                    // The inner error's code, message, target and details arrive as its extra data.
                    foreach (var entry in se.Error.InnerError.AdditionalData)
                    {
                        // Each non-null value is logged as its own entry, with its key appended to
                        // the label.
                        if (entry.Value != null)
                            AutoDiscoveryLocationsLogger.Instance.Log(setupLevel + " Inner Error " + entry.Key, entry.Value.ToString(), Pellenex.Diagnostics.ReportLevelType.Error);
                    }
                }
            }

            if (se.Message != null)
                AutoDiscoveryLocationsLogger.Instance.Log(setupLevel + " Message", se.Message, Pellenex.Diagnostics.ReportLevelType.Error);
            if ((se.InnerException != null) && (se.InnerException.Message != null))
                AutoDiscoveryLocationsLogger.Instance.Log(setupLevel + " Inner Exception Message", se.InnerException.Message, Pellenex.Diagnostics.ReportLevelType.Error);
        }
    }
    #endregion
    #region Setup Level Consolidation

    //************************************************************************
    // This class represents a consolidation level entry in the setup
    //************************************************************************
    class SetupLevelConsolidation : SetupLevel
    {
        public SetupLevelConsolidation(GraphServiceClient graphServiceClient) : base(graphServiceClient)
        { }

        //************************************************************************
        // This method starts the complete consolidation process 
        //************************************************************************
        public async Task DiscoverConsolidation()
        {   
            // Checks, in this order, that this level comes first, is the collection level, is
            // followed by a Site and has a name; the first rule broken throws.
            if (this.PreviousLevel != null) throw new Exception("A Consolidation must be the first level in the Setup.");
            if (!this.IsCollectionLevel) throw new Exception("A Consolidation must be the Collection level.");
            if (!(this.NextLevel is SetupLevelSite)) throw new Exception("After Consolidation, the next level must be Site.");
            if (String.IsNullOrWhiteSpace(this.Name)) throw new Exception("A Consolidation must be Named.");

            // Storing a new list on this level makes it visible through CollectionList to every
            // later level, and it replaces any list left from an earlier run.
            CollectionList = new List<Collection>();

            // One Collection, named after this level and carrying its [so] and [u] flags, receives
            // the locations of every site the next level discovers, so those locations merge into
            // one collection.
            Collection mergedLocations = new Collection(this.Name, Protocol.SharePoint, this.HasSearchOnlyCollections, this.HasUnloadedCollections);

            await (this.NextLevel as SetupLevelSite).DiscoverSites(mergedLocations);

            // The merged collection is added only if it gained locations or is marked incomplete.
            // A run that finds nothing leaves an empty, non-null list for GetDiscoveredLocations
            // to return.
            if (mergedLocations.Locations.Count > 0 || mergedLocations.HasIncompleteResults)
                CollectionList.Add(mergedLocations);
        }
    }
    #endregion
}
#endregion
