/*
 * Immutable folder record: the constructor rejects a blank id or web address, but parent id may be
 * null or blank.
 */
using System;

namespace ValvaRo.SharePoint.SearchUtilities
{
   public class FolderInfo
    {
        public string WebUrl { get; private set; }
        public string Id { get; private set; }
        public string ParentId { get; private set; }
        public FolderInfo(string id, string parentId,  string webUrl)
        {
            // The web address is checked first, so when both are blank the exception names webUrl.
            if (String.IsNullOrWhiteSpace(webUrl))
            {
                throw new ArgumentException("Value cannot be null or empty", "webUrl");
            }

            if (String.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentException("Value cannot be null or empty", "id");
            }

            WebUrl = webUrl;
            Id = id;
            ParentId = parentId;
        }
    }
}
