using System;
using System.Collections.Generic;
using System.Linq;

namespace ValvaRo.AutoDiscoveryLocations.Implementations.SharePointAutoDiscovery.V2
{
    /// <summary>
    /// One level of a setup line, matched against the searched SharePoint tree rather than
    /// queried level by level.
    /// </summary>
    class SetupLevel
    {
        private string _name;
        private List<Collection> _collectionList;

        public SetupLevel PreviousLevel { get; set; }
        public SetupLevel NextLevel { get; set; }

        /// <summary>
        /// A level with no list of its own uses the nearest earlier level's list.
        /// </summary>
        public List<Collection> CollectionList
        {
            get { return _collectionList ?? PreviousLevel?.CollectionList; }
            set { _collectionList = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; LIName = value?.ToLowerInvariant(); }
        }

        public string LIName { get; set; }
        public bool IsDescriptionLevel { get; set; }
        public bool IsDescriptionPartLevel { get; set; }
        public bool IsDescriptionPartPrefix { get; set; }
        public bool IsCollectionLevel { get; set; }
        public bool IsTargetLevel { get; set; }
        public bool HasPartialNameMatch { get; set; }
        public bool HasCaseInsensitiveName { get; set; }
        public bool HasPartialURLMatch { get; set; }
        public bool HasSearchOnlyCollections { get; set; }
        public bool HasUnloadedCollections { get; set; }
        public bool Ignore { get; set; }
        public bool IgnorePrefix { get; set; }
        public bool IgnoreSuffix { get; set; }

        /// <summary>
        /// Joins a level's title onto the description built so far, as "Site - Library"; a
        /// description part prefix level puts the title first.
        /// </summary>
        protected string ModifyDescription(string description, string title)
        {
            if (string.IsNullOrEmpty(description)) return title;
            return IsDescriptionPartPrefix ? title + " - " + description : description + " - " + title;
        }

        /// <summary>
        /// Keeps the nodes this level's name rules match (or drops them on an ignore level), by
        /// title or, for URL matches, by path; with no name every node is kept.
        /// </summary>
        protected List<T> MatchingNodes<T>(IEnumerable<T> nodes) where T : SharePointStruct
        {
            Func<T, string> text = n => HasPartialURLMatch ? n.Path : n.Title;
            Func<string, bool> matches;
            string name = HasCaseInsensitiveName ? LIName : Name;
            if (Ignore && IgnorePrefix) matches = t => t.StartsWith(name);
            else if (Ignore && IgnoreSuffix) matches = t => t.EndsWith(name);
            else if (HasPartialURLMatch || HasPartialNameMatch) matches = t => t.Contains(name);
            else matches = t => t.Equals(name);

            if (!Ignore && string.IsNullOrWhiteSpace(Name)) return nodes.ToList();
            return nodes.Where(n =>
            {
                string t = HasCaseInsensitiveName ? (text(n) ?? string.Empty).ToLowerInvariant() : (text(n) ?? string.Empty);
                return matches(t) != Ignore;
            }).ToList();
        }

        /// <summary>
        /// Adds the node as a location of the collection (at the target level), or hands it to the
        /// next level; at the collection level each node gets its own collection.
        /// </summary>
        protected void DiscoverNode(SharePointStruct node, Collection collection, string description)
        {
            if (IsCollectionLevel)
            {
                if (CollectionList == null) CollectionList = new List<Collection>();
                collection = new Collection(node.Title, Protocol.SharePointV2, HasSearchOnlyCollections, HasUnloadedCollections);
            }
            else if (IsDescriptionLevel)
            {
                description = ModifyDescription(description, node.Title);
            }

            if (IsTargetLevel)
            {
                collection.Locations.Add(new Location(SetupUtilities.ConstructIdFromFilingLocationPath(node.Path), description, node.Path, Protocol.SharePointV2));
                Stats.LocationsDiscovered++;
            }
            else if (NextLevel is SetupLevelDocLib nextLevelDocLib)
            {
                nextLevelDocLib.DiscoverDocLibs(node, collection, description);
            }
            else if (NextLevel is SetupLevelFolder nextLevelFolder)
            {
                nextLevelFolder.DiscoverFolders(node, collection, description);
            }
            else
            {
                throw new Exception("Invalid setup; next level must be DocLib or Folder.");
            }

            if (IsCollectionLevel && collection.Locations.Count > 0) CollectionList.Add(collection);
        }
    }

    /// <summary>
    /// Merges everything the following site levels find into one collection named by this level.
    /// </summary>
    class SetupLevelConsolidation : SetupLevel
    {
        public void DiscoverConsolidation(SharePointStruct sharePointHierarchy)
        {
            if (PreviousLevel != null) throw new Exception("A Consolidation must be the first level in the Setup.");
            if (!(NextLevel is SetupLevelSite)) throw new Exception("After Consolidation, the next level must be Site.");

            CollectionList = new List<Collection>();
            var mergedLocations = new Collection(Name, Protocol.SharePointV2, HasSearchOnlyCollections, HasUnloadedCollections);
            (NextLevel as SetupLevelSite).DiscoverSites(sharePointHierarchy, mergedLocations, "");
            if (mergedLocations.Locations.Count > 0) CollectionList.Add(mergedLocations);
        }
    }

    class SetupLevelDocLib : SetupLevel
    {
        public void DiscoverDocLibs(SharePointStruct site, Collection collection, string description)
        {
            if (!(PreviousLevel is SetupLevelSite)) throw new Exception("The previous level must be Site.");
            foreach (var docLib in MatchingNodes(site.Children.OfType<SharePointDocLib>()))
            {
                DiscoverNode(docLib, collection, description);
            }
        }
    }

    class SetupLevelFolder : SetupLevel
    {
        public void DiscoverFolders(SharePointStruct parent, Collection collection, string description)
        {
            if (!(PreviousLevel is SetupLevelDocLib) && !(PreviousLevel is SetupLevelFolder)) throw new Exception("The previous level must be DocLib or Folder.");
            foreach (var folder in MatchingNodes(parent.Children.OfType<SharePointFolder>()))
            {
                DiscoverNode(folder, collection, description);
            }
        }
    }

    /// <summary>
    /// Counters and times of one search-based discovery run.
    /// </summary>
    static class Stats
    {
        public static int RootSiteQueries { get; set; }
        public static int SubsiteQueries { get; set; }
        public static int DocLibQueries { get; set; }
        public static int FolderQueries { get; set; }
        public static int TotalQueries { get { return RootSiteQueries + SubsiteQueries + DocLibQueries + FolderQueries; } }

        public static int RootSiteCount { get; set; }
        public static int SubsiteCount { get; set; }
        public static int DocLibCount { get; set; }
        public static int FolderCount { get; set; }
        public static int LocationsDiscovered { get; set; }

        public static DateTime StartTime { get; set; }
        public static DateTime EndTime { get; set; }
        public static DateTime QueryingStartTime { get; set; }
        public static DateTime QueryingEndTime { get; set; }
        public static DateTime HierarchyBuildingStartTime { get; set; }
        public static DateTime HierarchyBuildingEndTime { get; set; }
        public static DateTime PatternMatchingStartTime { get; set; }
        public static DateTime PatternMatchingEndTime { get; set; }

        public static void Reset()
        {
            RootSiteQueries = SubsiteQueries = DocLibQueries = FolderQueries = 0;
            RootSiteCount = SubsiteCount = DocLibCount = FolderCount = LocationsDiscovered = 0;
        }
    }
}
