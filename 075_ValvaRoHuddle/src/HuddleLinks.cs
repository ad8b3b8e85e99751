namespace ValvaRo.Huddle
{
    /// <summary>
    /// HuddleLinks: one entry of a Huddle resource's "links" list.
    /// </summary>
    public class HuddleLinks
    {
        #region Properties
        /// <summary>
        /// Gets or sets rel, the kind of link ("self", "alternate", "content", ...).
        /// </summary>
        public string rel { get; set; }

        /// <summary>
        /// Gets or sets href.
        /// </summary>
        public string href { get; set; }
        #endregion
    }
}
