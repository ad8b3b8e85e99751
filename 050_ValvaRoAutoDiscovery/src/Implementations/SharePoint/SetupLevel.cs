/*
 * One segment of a setup pattern: its flags come from the bracketed modifiers, its name from free
 * text, and Setup.AddSetupLevel sets its PreviousLevel and NextLevel links. CollectionList and
 * TargetLevelStructureType read through those links, upward for collections and downward for the
 * target. A level therefore sees the list owned by the nearest level at or above it that assigned
 * one. GetSharePointUserState takes a snapshot of the shared static Statistics counters for
 * progress reports.
 */
using System;
using System.Collections.Generic;
using ValvaRo.AutoDiscovery.DataComponents;
using Microsoft.Graph;
using Microsoft.Graph.Models;

namespace ValvaRo.AutoDiscovery.Implementations.SharePoint
{
    internal class SetupLevel
    {
        public SetupLevel(GraphServiceClient graphServiceClient)
        {
            this.GraphServiceClient = graphServiceClient;
        }

        public GraphServiceClient GraphServiceClient { get; set; }

        /// <summary>
        /// Returns this level's own list if it is set, otherwise recurses up the chain. It returns
        /// null when no level at or above this one has assigned a list. For example, in
        /// consolidation/site/folder, once the consolidation sets its list, the site and folder
        /// levels return that same list.
        /// </summary>
        public List<Collection> CollectionList
        {
            get
            {
                if (this._collectionList != null)
                {
                    return this._collectionList;
                }
                else if (this.PreviousLevel != null)
                {
                    return this.PreviousLevel.CollectionList;
                }

                return null;
            }

            set { this._collectionList = value; }
        }

        /// <summary>
        /// Walks down NextLevel until it reaches a level flagged as target. ValidateSetup requires
        /// exactly one target and requires it to be last, so on a validated setup the walk ends at
        /// the last level.
        /// </summary>
        public object TargetLevelStructureType
        {
            get
            {
                if (this.IsTargetLevel)
                {
                    return this;
                }
                else
                {
                    return this.NextLevel.TargetLevelStructureType;
                }
            }
        }

        public SetupLevel PreviousLevel { get; set; }

        public SetupLevel NextLevel { get; set; }

        private string _name;

        public string Name
        {
            get { return this._name; }
            // LIName is derived here, so setting Name also refreshes the lowercase copy. The value
            // must be non-null, because it is lowered at once.
            set
            {
                this._name = value;
                this.LIName = value.ToLowerInvariant();
            }
        }

        private List<Collection> _collectionList;

        public string LIName { get; set; }

        public bool IsDescriptionLevel { get; set; }

        public bool IsDescriptionPartLevel { get; set; }

        public bool IsDescriptionPartPrefix { get; set; }

        public bool IsCollectionLevel { get; set; }

        public bool IsTargetLevel { get; set; }

        public bool HasPartialNameMatch { get; set; }

        public bool HasCaseInsensitiveName { get; set; }

        public bool HasPartialURLMatch { get; set; }

        public bool IsToBeRenamed { get; set; }

        public bool DiscoverFollowedSitesOnly { get; set; }

        public bool HasSearchOnlyCollections { get; set; }

        public bool HasUnloadedCollections { get; set; }

        public bool IsToBeCreated { get; set; }

        /// <summary>
        /// Copies the current static Statistics totals into a new state object. The location is
        /// attached only when the caller passes one and stays null otherwise.
        /// </summary>
        public SharePointUserState GetSharePointUserState(PreviewLocation location = null)
        {
            SharePointUserState state = new SharePointUserState
            {
                StartTime = Statistics.SharePoint_DiscoveryStartTime,
                LocationsDiscovered = Statistics.SharePoint_LocationsDiscovered,
                SiteQueries = Statistics.SharePoint_SiteQueries,
                DocLibQuieries = Statistics.SharePoint_DocLibQueries,
                FolderQueries = Statistics.SharePoint_FolderQueries,
                SiteLevelIssues = Statistics.SharePoint_SiteLevelIssues,
                DocLibLevelIssues = Statistics.SharePoint_DocLibLevelIssues,
                FolderLevelIssues = Statistics.SharePoint_FolderLevelIssues,
                ItemsNotFound = Statistics.SharePoint_ItemsNotFound,
                PreviewLocation = location
            };

            return state;
        }
    }
}
