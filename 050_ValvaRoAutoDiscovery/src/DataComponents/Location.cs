/*
 * Holds one discovered target location and turns it into the JSON payload its protocol expects.
 * Every constructor funnels into one of two InitialiseValues overloads. The SharePoint overload
 * builds a SharePointData in AdditionalData and prefixes the path with "SharePoint:". The other
 * overload picks a prefix by protocol and leaves AdditionalData unset. The JSON methods read back
 * from Path or AdditionalData, so each one suits only a location built in the matching shape.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValvaRo.AutoDiscovery.DataComponents
{
    public class Location
    {
        public string ID { get; set; }
        public string Description { get; set; }
        public string Path { get; set; }
        public AdditionalData AdditionalData { get; set; }
        public string DriveID { get; set; }

        public Location(string siteUrl, string docLibUrl, string folderUrl, string id, string description, string path, string driveId)
        {
            InitialiseValues(siteUrl, docLibUrl, folderUrl, id, description, path, driveId);
        }

        public Location(string id, string description, string path, Protocol protocol)
        {
            InitialiseValues(id, description, path, protocol);
        }

        /// <summary>
        /// For SharePoint the target's AdditionalData must be SharePointData, since the as-cast
        /// gives null otherwise and reading its properties throws NullReferenceException; other
        /// protocols ignore AdditionalData.
        /// </summary>
        public Location(TargetLocationData targetLocationData, Protocol protocol)
        {
            if (protocol == Protocol.SharePoint)
            {
                SharePointData sharePointData = targetLocationData.AdditionalData as SharePointData;
                InitialiseValues(sharePointData.SiteUrl,
                                 sharePointData.DocLibUrl,
                                 sharePointData.FolderUrl,
                                 targetLocationData.ID,
                                 targetLocationData.Description,
                                 targetLocationData.Path,
                                 targetLocationData.DriveID);
            }
            else
            {
                InitialiseValues(targetLocationData.ID,
                                 targetLocationData.Description,
                                 targetLocationData.Path,
                                 protocol);
            }
        }

        private void InitialiseValues(string siteUrl, string docLibUrl, string folderUrl, string id, string description, string path, string driveId)
        {
            // A new SharePointData is built from the copied strings, so later changes to the
            // source object do not reach this location.
            AdditionalData = new SharePointData() { SiteUrl = siteUrl, DocLibUrl = docLibUrl, FolderUrl = folderUrl };
            ID = id;
            Description = description;
            Path = "SharePoint:" + path;
            this.DriveID = driveId; //going to be used for the new SharePoint REST approach. This ID is needed to reduce the number of API calls to be made in such approach
        }

        private void InitialiseValues(string id, string description, string path, Protocol protocol)
        {
            ID = id;
            Description = description;
            // Teams and SharePoint share the "SharePoint:" prefix, which GetTeamsJsonData strips
            // by length; FileSystem and ProjectWise keep the raw path; any other protocol value
            // falls to the default prefix.
            switch (protocol)
            {
                case Protocol.Teams:
                case Protocol.SharePoint:
                    Path = "SharePoint:" + path;
                    break;
                case Protocol.Synergy:
                    Path = "Synergy:" + path;
                    break;
                case Protocol.ViewPoint:
                    Path = "ViewPoint:" + path;
                    break;
                case Protocol.Procore:
                    Path = "Procore:" + path;
                    break;
                case Protocol.Quatator:
                    Path = "Quatator:" + path;
                    break;
                case Protocol.FileSystem:
                case Protocol.ProjectWise:
                    Path = path;
                    break;
                default:
                    Path = "NotImplementedProtocol:" + path;
                    break;
            }
        }

        public string GetSharePointJsonData()
        {
            SharePointData sharePointData = AdditionalData as SharePointData;

            string folderUrl = null;
            if (!String.IsNullOrWhiteSpace(sharePointData.FolderUrl))
            {
                // Assumes FolderUrl starts with DocLibUrl; a FolderUrl shorter than DocLibUrl
                // throws ArgumentOutOfRangeException.
                folderUrl = sharePointData.FolderUrl.Substring(sharePointData.DocLibUrl.Length).Trim('/');
            }
            string libUrn = new Uri(sharePointData.DocLibUrl).AbsolutePath;

            JObject jsonResult = new JObject();
            jsonResult.Add("site", sharePointData.SiteUrl);
            jsonResult.Add("library_urn", libUrn);
            // An empty string stands in for "no folder", so the key is always present.
            jsonResult.Add("folder", folderUrl == null ? "" : folderUrl);
            return jsonResult.ToString(Formatting.None);
        }

        public string GetTeamsJsonData()
        {
            /*
            For this to work as expected it relies on correct formatting of Teams target locations:
            https://<tenant>.sharepoint.com/sites/<site>/<library>/<folder>

            It works by finding the positions of the '/' characters in the path after the "SharePoint:" prefix:
            Everything before the fifth '/' is the site URL.
            Everything from the third '/' up to the sixth '/' is the library URN.
            Everything after the sixth '/' is the folder.
            */

            string path = Path.Substring(11);

            // Records the index of every '/' in the URL left after the 11-character "SharePoint:"
            // prefix is removed; fewer than six slashes makes the indexing below throw
            // ArgumentOutOfRangeException.
            List<int> positions = new List<int>();
            int position = path.IndexOf('/');
            while (position > -1)
            {
                positions.Add(position);
                position = path.IndexOf('/', position + 1);
            }
            var site = path.Substring(0, positions[4]);
            // The length expression reduces to positions[5] - positions[2]; in the example that is
            // 21 - 9 = 12, giving "/sites/s/lib".
            var library_urn = path.Substring(positions[2], path.Length - (positions[2] + (path.Length - positions[5])));
            // Everything after the sixth slash, "f1" in the example, including any deeper
            // sub-folders.
            var folder = path.Substring(positions[5] + 1);

            JObject jsonResult = new JObject();
            jsonResult.Add("site", site);
            jsonResult.Add("library_urn", library_urn);
            jsonResult.Add("folder", folder);
            return jsonResult.ToString(Formatting.None);
        }

        /// <summary>
        /// The explicit cast throws InvalidCastException when AdditionalData holds another type,
        /// such as the SharePointData set by the SharePoint overload; the JSON carries only Path
        /// under "folder".
        /// </summary>
        public string GetProjectWiseJsonData()
        {
            var additionalData = (ProjectWiseData)AdditionalData;
            JObject jsonResult = new JObject();
            jsonResult.Add("folder", Path);

            return JsonConvert.SerializeObject(jsonResult, Formatting.None);
        }
    }
}
