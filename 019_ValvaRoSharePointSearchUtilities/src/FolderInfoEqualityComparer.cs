/*
 * Compares folder records by id, web address and parent id, ignoring case under invariant rules,
 * so differently cased copies count as one folder in sets and Distinct.
 */
using System;
using System.Collections.Generic;

namespace ValvaRo.SharePoint.SearchUtilities
{
    // ref : http://stackoverflow.com/a/682655

    public class FolderInfoEqualityComparer : IEqualityComparer<FolderInfo>
    {
        public bool Equals(FolderInfo x, FolderInfo y)
        {
            return
                x.Id.Equals(y.Id, StringComparison.InvariantCultureIgnoreCase) &&
                x.WebUrl.Equals(y.WebUrl, StringComparison.InvariantCultureIgnoreCase) &&
                string.Equals(x.ParentId, y.ParentId, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Lowercasing before hashing keeps hashes consistent with the case-insensitive Equals. XOR
        /// combines the parts, and a null field adds zero.
        /// </summary>
        public int GetHashCode(FolderInfo obj)
        {
            return
                (obj.Id == null ? 0 : obj.Id.ToLowerInvariant().GetHashCode()) ^
                (obj.WebUrl == null ? 0 : obj.WebUrl.ToLowerInvariant().GetHashCode()) ^
                (obj.ParentId == null ? 0 : obj.WebUrl.ToLowerInvariant().GetHashCode());
        }
    }
}
