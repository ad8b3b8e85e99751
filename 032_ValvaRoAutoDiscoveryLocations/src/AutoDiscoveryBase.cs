using Common.Registry;
using Pellenex.Diagnostics;
using Pellenex.ValvaRo.StoresDb;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace ValvaRo.AutoDiscoveryLocations
{
    /// <summary>
    /// Class serves as the base interface for all autodiscovery operations
    /// </summary>
    public class AutoDiscoveryBase : IAutoDiscovery
    {
        /// <summary>
        /// Describes the action to take on the collections once all the locations have been fetched
        /// </summary>
        public CollectionsUpdateRule CollectionsUpdateRule { get; set; } = CollectionsUpdateRule.AddUpdateAndRemoveIfMoreThan0Discovered;

        /// <summary>
        /// Describes the action to take on the locations of a collection, once they've been fetched
        /// </summary>
        public LocationsUpdateRule LocationsUpdateRule { get; set; } = LocationsUpdateRule.AddUpdateAndRemoveIfMoreThan0Discovered;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="protocol">The autodiscovery protocol</param>
        public AutoDiscoveryBase(Protocol protocol)
        {
            // Rules keep their declared defaults until a subclass constructor calls a Resolve
            // method.
            Protocol = protocol;
        }

        /// <summary>
        /// Working out the value of CollectionsUpdateRule, using the below order of precedence:
        /// (1) if there's a value at a protocol specific level, set the rule to that; 
        /// (2) otherwise, use the global rule;
        /// (3) otherwise, do nothing, so the default rule applies.
        /// </summary>
        protected void ResolveCollectionsUpdateRule(int? protocolSetting, string protocolSettingName, int? globalSetting)
        {
            // A protocol-specific value wins over the global one; with both null the default rule
            // and BuiltInDefaultSource stay in place.
            if (protocolSetting != null)
            {
                // The int is cast without checking, so an undefined value is stored as is and only
                // flagged by LogResolvedUpdateRules.
                CollectionsUpdateRule = (CollectionsUpdateRule)(protocolSetting.Value);
                collectionsUpdateRuleSource = protocolSettingName;
            }
            else if (globalSetting != null)
            {
                CollectionsUpdateRule = (CollectionsUpdateRule)(globalSetting.Value);
                collectionsUpdateRuleSource = "AutoDiscoveryCollectionsUpdateRule";
            }
        }

        /// <summary>
        /// Working out the value of LocationsUpdateRule, using the same order of precedence as ResolveCollectionsUpdateRule.
        /// </summary>
        protected void ResolveLocationsUpdateRule(int? protocolSetting, string protocolSettingName, int? globalSetting)
        {
            if (protocolSetting != null)
            {
                LocationsUpdateRule = (LocationsUpdateRule)(protocolSetting.Value);
                locationsUpdateRuleSource = protocolSettingName;
            }
            else if (globalSetting != null)
            {
                LocationsUpdateRule = (LocationsUpdateRule)(globalSetting.Value);
                locationsUpdateRuleSource = "AutoDiscoveryLocationsUpdateRule";
            }
        }

        /// <summary>
        /// Marking the locations update rule as not configurable for this protocol (i.e. a setting made no difference 
        /// if made, so don't pretend it did).
        /// </summary>
        protected void MarkLocationsUpdateRuleUnconfigurable()
        {
            // Changes only the logged source text; LocationsUpdateRule keeps its default value.
            locationsUpdateRuleSource = "built-in default (this protocol does not read a LocationsUpdateRule setting)";
        }

        /// <summary>
        /// Where each resolved update rule came from, alongside its value, for the resolution log line below.
        /// </summary>
        private string collectionsUpdateRuleSource = BuiltInDefaultSource;
        private string locationsUpdateRuleSource = BuiltInDefaultSource;

        /// <summary>
        /// Logs which resolved update rules are about to apply to this protocol and where they came from.
        /// An unrecognised value silently falls through to the default rule, so in that case the line is
        /// logged at Warning level. Called once per protocol in AutoDiscoveryLocationsManager.
        /// </summary>
        public void LogResolvedUpdateRules()
        {
            // Enum.IsDefined detects cast integers that no switch case handles.
            bool collectionsUpdateRuleRecognised = Enum.IsDefined(typeof(CollectionsUpdateRule), CollectionsUpdateRule);
            bool locationsUpdateRuleRecognised = Enum.IsDefined(typeof(LocationsUpdateRule), LocationsUpdateRule);
            AutoDiscoveryLocationsLogger.Instance.Log(
                $"{Protocol} update rules",
                "Collections: " + DescribeUpdateRule(CollectionsUpdateRule, collectionsUpdateRuleSource, collectionsUpdateRuleRecognised) +
                "; Locations: " + DescribeUpdateRule(LocationsUpdateRule, locationsUpdateRuleSource, locationsUpdateRuleRecognised),
                (collectionsUpdateRuleRecognised && locationsUpdateRuleRecognised) ? ReportLevelType.Info : ReportLevelType.Warning);
        }

        private static string DescribeUpdateRule(Enum rule, string source, bool isRecognised)
        {
            // Example output: "AddAndUpdate (2) from AutoDiscoveryCollectionsUpdateRule", with the
            // enum name and its numeric value.
            return $"{rule} ({Convert.ToInt32(rule)}) from {source}" +
                   (isRecognised ? string.Empty : " [VALUE NOT RECOGNISED, the default rule applies]");
        }

        //named constant, so the resolution log line doesn't read as a magic string
        private const string BuiltInDefaultSource = "built-in default (no setting present)";

        /// <summary>
        /// The autodiscovery protocol
        /// </summary>
        public Protocol Protocol { get; private set; }

        /// <summary>
        /// Method to get type of collection
        /// </summary>
        /// <returns>AutoDiscovery</returns>
        public string GetCollectionType()
        {
            // Collection type and protocol description together form the store key used by every
            // Stores query in this class.
            return "autodiscovery";
        }

        /// <summary>
        /// Method to get Protocol
        /// </summary>
        /// <returns></returns>
        public string GetCollectionProtocol()
        {
            return EnumAttributes.GetDescription(Protocol);
        }

        /// <summary>
        /// Method to check if auto discovery is enabled
        /// </summary>
        public virtual bool IsDiscoveryEnabled()
        {
            // Disabled unless a subclass overrides it, so the base class alone only disables its
            // collections.
            return false;
        }

        /// <summary>
        /// Method to get the autodiscovery collections for the protocol
        /// </summary>
        /// <returns>List of collections</returns>
        public virtual IEnumerable<Collection> GetCollections()
        {
            return new List<Collection>();
        }

        /// <summary>
        /// Method to the count of active auto discovery collections
        /// </summary>
        /// <returns>Count</returns>
        public int GetCollectionCount()
        {
            string collectionType = GetCollectionType();
            string protocol = GetCollectionProtocol();
            int collectionCount;
            using (Stores stores = new Stores())
            {
                collectionCount = stores.GetActiveCollectionCountForProtocol(collectionType, protocol);
            }
            return collectionCount;
        }

        /// <summary>
        /// Method to get collection Id for an autodiscovery collection
        /// </summary>
        /// <param name="collection">The collection to get Id for</param>
        /// <returns></returns>
        public int GetCollectionId(Collection collection)
        {
            string collectionType = GetCollectionType();
            string protocol = GetCollectionProtocol();
            int id;
            using (Stores stores = new Stores())
            {
                // id is -1 when no collection with this name exists for the type and protocol.
                stores.GetCollectionDetails(collectionType, protocol, collection.Name, out id, out _, out _);
            }
            return id;
        }

        /// <summary>
        /// Method to update the stores.db with auto discovery locations
        /// </summary>
        /// <param name="collection">The auto discovery location collection to add/update</param>
        /// <returns>The ID of the collection</returns>
        public int UpdateCollectionInStoresDb(Collection collection)
        {
            bool addJsonFormatLocations = UserSettings.AddJsonFormatLocations;

            string collectionType = GetCollectionType();
            string protocol = GetCollectionProtocol();

            //for file system collections and sharepoint collection if retain setting is true, checkvisibility & enable them while discovery
            bool checkVisibility = false;
            // Retaining discovered SharePoint or file system locations makes the locations update
            // keep existing visibility instead of hiding missing ones.
            if ((collection.Protocol == Protocol.SharePoint && UserSettings.RetainDiscoveredSharePointLocations) ||
                (collection.Protocol == Protocol.FileSystem && UserSettings.RetainDiscoveredFileSystemLocations))
            {
                checkVisibility = true;
            }

            int id;
            using (Stores stores = new Stores())
            {
                // Collections are matched by name, so two discovered collections with the same
                // name map to one stored row.
                stores.GetCollectionDetails(collectionType, protocol, collection.Name, out id, out bool isUnloaded, out bool isHidden);
                //need to insert if doesn't exist
                if (id == -1)
                {
                    AutoDiscoveryLocationsLogger.Instance.Log("Inserting Auto Discovery Collection" + collectionType, collection.Name);
                    // New collections are always inserted visible.
                    isHidden = false;
                    stores.InsertIntoCollection(collectionType, collection.GetJsonData(), collection.IsUnloaded, isHidden, out id);
                }
                //enable the collection if it is disabled (unloaded)
                else if (isUnloaded)
                {
                    AutoDiscoveryLocationsLogger.Instance.Log("Making Auto Discovery Collection visible" + collectionType, collection.Name);
                    // A disabled collection that is rediscovered is loaded again before its
                    // locations are updated.
                    stores.UpdateCollection(id, false);
                }

                //update the collection with locations
                //the pellenex library dtos cannot be used here in the task app due to incompatible versions of json libraries
                if (id != -1)
                {
                    // A null Locations list counts as 0 here, but the foreach below would still
                    // fail on null.
                    int NumberOfLocations = collection.Locations?.Count ?? 0;
                    string evaluatedRule = "";
                    bool needToProceed = false;
                    int difference = 0;

                    //Find the existing locations in the db that are not part of the new collection (explored locations); negative difference means fewer locations discovered
                    difference = stores.GetCollectionLocationCount(collectionType, protocol, collection.Name) - NumberOfLocations;
                    switch (LocationsUpdateRule)
                    {
                        case LocationsUpdateRule.AddUpdateAndRemoveIfMoreThan0Discovered:
                            if (NumberOfLocations > 0)
                                needToProceed = true;
                            evaluatedRule = "More than 0 locations discovered";
                            break;
                        case LocationsUpdateRule.AddUpdateAndRemove:
                            needToProceed = true;
                            evaluatedRule = "No condition";
                            break;
                        case LocationsUpdateRule.AddAndUpdate:
                            needToProceed = true;
                            // Only adding and updating means existing locations are not hidden.
                            checkVisibility = true;
                            evaluatedRule = "Only add and update";
                            break;
                        case LocationsUpdateRule.AddUpdateAndRemoveIfMax100Missing:
                            if (difference <= 100)
                                needToProceed = true;
                            // The logged value is negated, so missing locations show as negative.
                            evaluatedRule = $"100 locations missing at most; Difference:{difference * -1}";
                            break;
                        case LocationsUpdateRule.AddUpdateAndRemoveIfMax50Missing:
                            if (difference <= 50)
                                needToProceed = true;
                            evaluatedRule = $"50 locations missing at most; Difference:{difference * -1}";
                            break;
                        case LocationsUpdateRule.AddUpdateAndRemoveIfMax15Missing:
                            if (difference <= 15)
                                needToProceed = true;
                            evaluatedRule = $"15 locations missing at most; Difference:{difference * -1}";
                            break;
                        case LocationsUpdateRule.AddUpdateAndRemoveIfMax3Missing:
                            if (difference <= 3)
                                needToProceed = true;
                            evaluatedRule = $"3 locations missing at most; Difference:{difference * -1}";
                            break;
                    }
                    if (needToProceed == false)
                    {

                        AutoDiscoveryLocationsLogger.Instance.Log("LocationsUpdateRule not met; NOT Updating Auto Discovery Collection in Stores.db", $"{collection.Name}, {id}; {evaluatedRule}");
                        // The collection id is still returned so the caller keeps the collection
                        // from being disabled.
                        return id;
                    }
                    AutoDiscoveryLocationsLogger.Instance.Log("LocationsUpdateRule met; Updating Auto Discovery Collection in Stores.db", $"{collection.Name}, {id}; {evaluatedRule}");

                    //Create list of tuples to pass to the update method
                    List<Tuple<string, string, string, bool?>> discoveredLocations = new List<Tuple<string, string, string, bool?>>();

                    foreach (var item in collection.Locations)
                    {
                        // With JSON locations enabled, SharePoint and Teams store a JSON path in
                        // place of Path; other protocols always store Path.
                        if (addJsonFormatLocations && collection.Protocol == Protocol.SharePoint)
                        {
                            //store the json path for sharepoint
                            discoveredLocations.Add(new Tuple<string, string, string, bool?>(item.ID, item.Description, item.GetSharePointJsonPath(), item.Unloaded));
                        }
                        else if (addJsonFormatLocations && collection.Protocol == Protocol.Teams)
                        {
                            //store the json path for teams
                            discoveredLocations.Add(new Tuple<string, string, string, bool?>(item.ID, item.Description, item.GetTeamsJsonPath(), item.Unloaded));
                        }
                        else
                        {
                            discoveredLocations.Add(new Tuple<string, string, string, bool?>(item.ID, item.Description, item.Path, item.Unloaded));
                        }
                    }

                    // The last argument is true unless visibility is retained, in which case
                    // stored locations not in the list may be hidden.
                    stores.UpdateAutoDiscoveryLocations(id, collection.IsSearchOnly, discoveredLocations, !checkVisibility);
                    stores.UpdateCollection(id, collection.GetJsonData());
                }
            }
            return id;
        }

        /// <summary>
        /// Method to disable auto discovery locations
        /// </summary>
        public void DisableLocations()
        {
            string collectionType = GetCollectionType();
            string protocol = GetCollectionProtocol();
            using (Stores stores = new Stores())
            {
                List<int> idList = stores.GetCollectionIDsForProtocol(collectionType, protocol);
                // Each collection of this protocol is marked hidden individually.
                if (idList.Count > 0)
                {
                    AutoDiscoveryLocationsLogger.Instance.Log("Disabling Auto Discovery for Protocol", protocol);
                    foreach (int id in idList)
                        stores.UpdateCollection(id, true);
                }
            }
        }

        /// <summary>
        /// Method to disable auto discovery collections for a protocol, whose ids are not in the input list
        /// </summary>
        /// <param name="collectionIdList">The list of collection ids to retain</param>
        public void DisableExtraCollectionsForProtocol(List<int> collectionIdList)
        {
            string collectionType = GetCollectionType();
            string protocol = GetCollectionProtocol();
            // Builds a space-separated id list only for the log line; an empty list is logged as
            // None.
            string ids = "";
            foreach (int i in collectionIdList)
                ids = ids + i.ToString() + " ";
            AutoDiscoveryLocationsLogger.Instance.Log("Disabling collections for protocol:" + protocol, "Where IDs not in:" + (String.IsNullOrWhiteSpace(ids) ? "None" : ids));
            using (Stores stores = new Stores())
            {
                stores.DisableExtraCollectionsForProtocol(collectionType, protocol, collectionIdList);
            }
        }
    }
}
