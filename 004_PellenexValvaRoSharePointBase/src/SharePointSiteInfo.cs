namespace Pellenex.ValvaRo.SharePoint.Base
{
    /// <summary>
    /// Property bag class for storing SharePoint site information
    /// </summary>
    public class SharePointSiteInfo
    {
        /// <summary>
        /// Gets or sets server path of sharepoint site
        /// </summary>
        public string ServerPath
        {
            // Plain property bag. Nothing here checks the values or keeps them consistent, and
            // each is null until set.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets relative folder path within sharepoint site
        /// </summary>
        public string RelativeFolderPath
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets web server relative path
        /// </summary>
        public string WebServerRelativePath
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets list id
        /// </summary>
        public string ListId
        {
            // Held as text rather than a Guid, so its format is not checked.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets list url
        /// </summary>
        public string ListUrl
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets list title
        /// </summary>
        public string ListTitle
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets library urn
        /// </summary>
        public string LibraryUrn
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets folder 
        /// </summary>
        public string Folder
        {
            get;
            set;
        }
    }
}
