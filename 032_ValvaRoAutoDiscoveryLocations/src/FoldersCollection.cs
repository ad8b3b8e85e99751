using ValvaRo.Authentication;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using System.Collections.Generic;

namespace ValvaRo.AutoDiscoveryLocations
{
    /// <summary>
    /// Holds one page of folders, or an empty list with an incompleteness flag when the page could
    /// not be read.
    /// </summary>
    class FoldersCollection
    {
        public FoldersCollection(bool hasIncompleteResults)
        {
            HasIncompleteResults = hasIncompleteResults;
            this.List = new List<DriveItem>();
        }
        /// <summary>
        /// This constructor leaves List null and HasIncompleteResults false.
        /// </summary>
        public FoldersCollection(DriveItemCollectionResponse folders)
        {
            this.Folders = folders;
        }
        public bool HasIncompleteResults { get; }
        public List<DriveItem> List { get; set; }
        public DriveItemCollectionResponse Folders { get; set; }
    }
    /// <summary>
    /// Same shape as FoldersCollection, but for a site's document libraries.
    /// </summary>
    class DocLibsCollection
    {
        public DocLibsCollection(bool hasIncompleteResults)
        {
            HasIncompleteResults = hasIncompleteResults;
            this.List = new List<Drive>();
        }
        /// <summary>
        /// This constructor leaves List null and HasIncompleteResults false.
        /// </summary>
        public DocLibsCollection(DriveCollectionResponse docLibs)
        {
            this.DocLibs = docLibs;
        }
        public bool HasIncompleteResults { get; }
        public List<Drive> List { get; set; }
        public DriveCollectionResponse DocLibs { get; set; }
    }
}
