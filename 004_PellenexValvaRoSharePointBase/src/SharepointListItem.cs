using System;

namespace Pellenex.ValvaRo.SharePoint.Base
{
    /// <summary>
    /// Custom item of SPDocument 
    /// </summary>
    public class SharepointListItem
    {
        /// <summary>
        /// Gets or sets id property
        /// </summary>
        public string Id
        {
            // Plain data holder. Values are stored as given and nothing here parses or checks
            // them.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets Uri property
        /// </summary>
        public string Uri
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets Type property
        /// </summary>
        public string Type
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets UniqueId property
        /// </summary>
        public string UniqueId
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the relative URI
        /// </summary>
        public string RelativeUri
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets MessageSubject property
        /// </summary>
        public string MessageSubject
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets TimeLastModified property
        /// </summary>
        public DateTime TimeLastModified
        {
            // DateTime.MinValue until set.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets Length property
        /// </summary>
        public long Length
        {
            // Zero until set, so zero alone does not tell an empty file from an unset length.
            get;
            set;
        }
    }
}
