namespace ValvaRo.Huddle
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// HuddleFolder: a folder, or the workspace that holds it, as the Huddle API returns it.
    /// </summary>
    public class HuddleFolder
    {
        #region Properties
        /// <summary>
        /// Gets or sets title.
        /// </summary>
        public string title { get; set; }

        /// <summary>
        /// Gets or sets the workspace the folder is in.
        /// </summary>
        public HuddleFolder workspace { get; set; }

        /// <summary>
        /// Gets or sets links.
        /// </summary>
        public List<HuddleLinks> links { get; set; }
        #endregion

        #region Public Methods
        /// <summary>
        /// Returns the href of the first link with the given rel, or null when there is none.
        /// </summary>
        public string GetLinkHref(string rel)
        {
            return links?.Where(a => string.Equals(a.rel, rel, StringComparison.OrdinalIgnoreCase)).FirstOrDefault()?.href;
        }
        #endregion
    }
}
