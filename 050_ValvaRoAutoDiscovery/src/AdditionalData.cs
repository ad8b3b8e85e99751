/*
 * Carries extra data that depends on the source. The empty base type has a ProjectWise variant,
 * which holds folder and document permissions set when it is built, and a SharePoint variant,
 * which holds site, library, folder and drive identifiers.
 */
using ValvaRo.AutoDiscovery.Implementations.ProjectWise;

namespace ValvaRo.AutoDiscovery
{
    public class AdditionalData
    {
    }

    public class ProjectWiseData : AdditionalData
    {
        public ProjectWiseData(Permissions folderSecurity, Permissions documentSecurity)
        {
            FolderSecurity = folderSecurity;
            DocumentSecurity = documentSecurity;
        }

        public Permissions FolderSecurity { get; set; }
        public Permissions DocumentSecurity { get; set; }
    }

    class SharePointData : AdditionalData
    {
        public string SiteUrl { get; set; }
        public string DocLibUrl { get; set; }
        public string FolderUrl { get; set; }

        public string DriveId { get; set; }
    }
}
