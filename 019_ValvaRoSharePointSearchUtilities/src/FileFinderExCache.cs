/*
 * Shared holder for folder and Graph list item caches. Refresh time starts at MinValue and
 * modified-since time at MaxValue until a caller sets them.
 */
using System;
using System.Collections.Generic;
using Microsoft.Graph.Models;

namespace ValvaRo.SharePoint.SearchUtilities
{
    public class FileFinderExCache
    {
        public readonly List<FolderInfo> folderInfoCache = new List<FolderInfo>();
        public readonly List<ListItem> listItemCache = new List<ListItem>();
        public DateTime listItemCacheLastRefreshTime = DateTime.MinValue;
        public DateTime listItemCacheLastModifiedSinceTime = DateTime.MaxValue;
    }
}
