/*
 * Plain data holder for one stored item: its document id, name, folder id, size and last-modified
 * time, all settable after construction.
 */
using System;

namespace ValvaRo.Quatator
{
    public class QuatatorItem
    {
        #region Constructor

        /// <summary>
        /// The first parameter is the document id, not the name, so positional calls must pass
        /// documentId before itemName.
        /// </summary>
        public QuatatorItem(string documentId, string itemName, string folderId, int itemSize, DateTime lastModifedTime)
        {
            QuatatorItemName     = itemName;
            DocumentId           = documentId;
            QuatatorFolderId     = folderId;
            ItemSize             = itemSize;
            LastModifiedTime     = lastModifedTime;
        }

        #endregion

        #region Properties

        public string   QuatatorItemName    { get; set; }

        public string   QuatatorFolderId    { get; set; }

        public int      ItemSize            { get; set; }

        public DateTime LastModifiedTime    { get; set; }

        public string   DocumentId          { get; set; }

        #endregion
    }
}
