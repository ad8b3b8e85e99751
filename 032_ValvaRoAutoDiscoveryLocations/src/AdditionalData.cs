namespace ValvaRo.AutoDiscoveryLocations
{
    /// <summary>
    /// Base type for extra per-protocol data; it has no members of its own.
    /// </summary>
    public class AdditionalData
    {
    }

    /// <summary>
    /// SharePoint site, library and folder URLs.
    /// </summary>
    public class SharePointData : AdditionalData
    {
        /// <summary>
        /// Site URL
        /// </summary>
        public string SiteUrl { get; set; }

        /// <summary>
        /// Document library URL
        /// </summary>
        public string DocLibUrl { get; set; }

        /// <summary>
        /// Folder URL
        /// </summary>
        public string FolderUrl { get; set; }
    }
}
