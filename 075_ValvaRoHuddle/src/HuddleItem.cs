namespace ValvaRo.Huddle
{
    using System;

    /// <summary>
    /// HuddleItem.
    /// </summary>
    public class HuddleItem
    {
        #region Properties
        /// <summary>
        /// Gets or sets LastModifiedTime.
        /// </summary>
        /// <value>
        /// LastModifiedTime.
        /// </value>
        public DateTime LastModifiedTime { get; set; }

        /// <summary>
        /// Gets or sets ItemSize.
        /// </summary>
        /// <value>
        /// ItemSize.
        /// </value>
        public long ItemSize { get; set; }

        /// <summary>
        /// Gets or sets Downloadurl.
        /// </summary>
        /// <value>
        /// Downloadurl.
        /// </value>
        public string Downloadurl { get; set; }

        /// <summary>
        /// Gets or sets DocumentId.
        /// </summary>
        /// <value>
        /// DocumentId.
        /// </value>
        public string DocumentId { get; set; }

        /// <summary>
        /// Gets or sets FolderId.
        /// </summary>
        /// <value>
        /// FolderId.
        /// </value>
        public string FolderId { get; set; }

        /// <summary>
        /// Gets or sets ItemName.
        /// </summary>
        /// <value>
        /// ItemName.
        /// </value>
        public string ItemName { get; set; }
        #endregion
    }
}
