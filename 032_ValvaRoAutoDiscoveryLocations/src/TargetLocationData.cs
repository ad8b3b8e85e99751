using Microsoft.Graph;
using Microsoft.Graph.Models;

namespace ValvaRo.AutoDiscoveryLocations
{
    /// <summary>
    /// Accumulates a location's parts step by step as discovery walks site, library and folder.
    /// </summary>
    public class TargetLocationData
    {
        public bool HasIncompleteResults;
        public string Description;
        public string Path;
        public string ID;
        public AdditionalData AdditionalData;

        /// <summary>
        /// Initializes a new instance of the <see cref="TargetLocationData"/> class.
        /// </summary>
        /// <param name="hasIncompleteResults">if set to <c>true</c> [has incomplete results].</param>
        public TargetLocationData(bool hasIncompleteResults = true)
        {
            HasIncompleteResults = hasIncompleteResults;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TargetLocationData"/> class.
        /// </summary>
        /// <param name="initialDescription">The initial description.</param>
        public TargetLocationData(string initialDescription)
        {
            Description = initialDescription;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TargetLocationData"/> class. Retrieved from the Graph API.
        /// </summary>
        /// <param name="site">The site.</param>
        public TargetLocationData(Site site)
        {
            // The site constructors always create SharePointData, which AddSharePointData relies
            // on.
            Description = site.DisplayName;
            AdditionalData = new SharePointData { SiteUrl = site.WebUrl };
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TargetLocationData"/> class. Retrieved from the Graph API.
        /// </summary>
        /// <param name="site">The site.</param>
        /// <param name="docLib">The document lib.</param>
        public TargetLocationData(Site site, Drive docLib)
        {
            Description = docLib.Name;
            AdditionalData = new SharePointData { DocLibUrl = docLib.WebUrl, SiteUrl = site.WebUrl };
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TargetLocationData"/> class. Retrieved from the Graph API.
        /// </summary>
        /// <param name="siteUrl">The site URL.</param>
        /// <param name="docLib">The document lib.</param>
        /// <param name="folder">The folder.</param>
        public TargetLocationData(string siteUrl, Drive docLib, DriveItem folder)
        {
            Description = folder.Name;
            AdditionalData = new SharePointData { FolderUrl = folder.WebUrl, DocLibUrl = docLib.WebUrl, SiteUrl = siteUrl };
        }

        /// <summary>
        /// Adds the share point data.
        /// </summary>
        /// <param name="siteUrl">The site URL.</param>
        /// <param name="docLibUrl">The document lib URL.</param>
        /// <param name="folderUrl">The folder URL.</param>
        public void AddSharePointData(string siteUrl, string docLibUrl, string folderUrl)
        {
            // Throws if AdditionalData was never set, for example after the description-only or
            // flag-only constructors.
            SharePointData sharePointData = AdditionalData as SharePointData;

            // Site and library URLs are only filled in when still missing, but the folder is
            // always overwritten, even with null.
            if (sharePointData.SiteUrl == null && siteUrl != null)
                sharePointData.SiteUrl = siteUrl;

            if (sharePointData.DocLibUrl == null && docLibUrl != null)
                sharePointData.DocLibUrl = docLibUrl;

            sharePointData.FolderUrl = folderUrl;
        }

        /// <summary>
        /// Adds the description part.
        /// </summary>
        /// <param name="descriptionPart">The description part.</param>
        /// <param name="isPrefix">if set to <c>true</c> [is prefix].</param>
        public void AddDescriptionPart(string descriptionPart, bool isPrefix)
        {
            // Joins the parts with " - ". For example, a prefix "Site" on "Docs" gives "Site -
            // Docs". A null Description leaves a trailing or leading separator.
            if (isPrefix)
                Description = descriptionPart + " - " + Description;
            else
                Description = Description + " - " + descriptionPart;
        }

        /// <summary>
        /// Adds the path and ID.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="id">The ID.</param>
        public void AddPathAndID(string path, string id)
        {
            Path = path;
            ID = id;
        }
    }
}
