using Microsoft.Graph;
using Microsoft.Graph.Models;

namespace ValvaRo.AutoDiscovery.DataComponents
{
    /// <summary>
    /// Mutable holder built up in steps before being turned into a Location.
    /// </summary>
    public class TargetLocationData
    {
        public string Description;
        public string Path;
        public string ID;
        public AdditionalData AdditionalData; // this is the data for doclib, sitename etc
        public string DriveID; //for OneDrive Sharepoint approach

        public TargetLocationData(string initialDescription)
        {
            Description = initialDescription;
        }

        public TargetLocationData(Site site)
        {
            Description = site.DisplayName;
            AdditionalData = new SharePointData
            {
                SiteUrl = site.WebUrl
            };
        }

        public TargetLocationData(Site site, Drive docLib)
        {
            Description = docLib.Name;
            AdditionalData = new SharePointData
            {
                DocLibUrl = docLib.WebUrl,
                SiteUrl = site.WebUrl
            };
        }

        public TargetLocationData(string siteUrl, Drive docLib, DriveItem folder)
        {
            Description = folder.Name;
            AdditionalData = new SharePointData
            {
                FolderUrl = folder.WebUrl,
                DocLibUrl = docLib.WebUrl,
                SiteUrl = siteUrl
            };
        }

        public void AddSharePointData(string siteUrl, string docLibUrl, string folderUrl)
        {
            // Assumes AdditionalData is already SharePointData; otherwise the property reads
            // throw.
            SharePointData sharePointData = AdditionalData as SharePointData;

            // Site and library URLs are filled only when still empty, so earlier values win.
            if (sharePointData.SiteUrl == null && siteUrl != null)
            {
                sharePointData.SiteUrl = siteUrl;
            }
            if (sharePointData.DocLibUrl == null && docLibUrl != null)
            {
                sharePointData.DocLibUrl = docLibUrl;
            }
            // The folder URL, unlike site and library, is always overwritten, even with null.
            sharePointData.FolderUrl = folderUrl;
        }

        /// <summary>
        /// E.g. "Docs" with prefix "Site" gives "Site - Docs"; as a suffix, "Docs - Site".
        /// </summary>
        public void AddDescriptionPart(string descriptionPart, bool isPrefix)
        {
            if (isPrefix)
            {
                Description = descriptionPart + " - " + Description;
            }
            else
            {
                Description = Description + " - " + descriptionPart;
            }
        }

        /// <summary>
        /// Leaving out driveId clears any drive ID set earlier.
        /// </summary>
        public void AddPathAndID(string path, string id, string driveId = null) //we are adding DriveId in the path function because for every item we add its path and with that we can also simply add/update it's DriveId
        {
            Path = path;
            ID = id;
            DriveID = driveId; //this is used only in the case of SpO new REST approach
        }
    }
}
