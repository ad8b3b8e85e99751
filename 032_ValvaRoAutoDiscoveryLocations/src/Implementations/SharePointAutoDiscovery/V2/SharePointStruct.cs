using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;

namespace ValvaRo.AutoDiscoveryLocations.Implementations.SharePointAutoDiscovery.V2
{
    /// <summary>
    /// One node of the searched SharePoint tree. The parameterless form is the tree's top node;
    /// the others are read from the cells of one search result row.
    /// </summary>
    class SharePointStruct
    {
        public SharePointStruct()
        {
            SharePointType = SharePointType.Hierarchy;
            Title = string.Empty;
            Path = string.Empty;
        }

        public SharePointStruct(JToken cells)
        {
            Title = Cell(cells, "Title");
            Path = Cell(cells, "Path");
            ParentLink = Cell(cells, "ParentLink");
            ListId = Cell(cells, "ListId");
            SiteId = Cell(cells, "SiteId");
        }

        public SharePointType SharePointType { get; set; }
        public string Title { get; set; }
        public string Path { get; set; }
        public string ParentLink { get; set; }
        public string ListId { get; set; }
        public string SiteId { get; set; }
        public List<SharePointStruct> Children { get; } = new List<SharePointStruct>();

        public void AddChild(SharePointStruct child)
        {
            Children.Add(child);
        }

        private static string Cell(JToken cells, string key)
        {
            var cell = cells.FirstOrDefault(c => (string)c["Key"] == key);
            return cell == null ? null : (string)cell["Value"];
        }
    }
}
