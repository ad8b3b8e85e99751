using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Web;
using Pellenex.ValvaRo.SharePoint.Base.Properties;

namespace Pellenex.ValvaRo.SharePoint.Base
{
    /// <summary>
    /// Helper class that provides utility methods to work with SharePoint path
    /// </summary>
    public class SharePointPathUtility
    {
        /// <summary>
        /// Private Contructor
        /// </summary>
        private SharePointPathUtility() {}

        /// <summary>
        /// Returns the parent site path excluding the document library url segment from documentLibraryUrl passed
        /// </summary>
        /// <param name="documentLibraryUrl">Document library URL from which parent URL should be obtained</param>
        /// <returns>Parent URL</returns>
        public static string GetParentSitePath(Uri documentLibraryUrl)
        {
            string actualPath = GetPathUptoLibraryUrlSegment(documentLibraryUrl);
            string docLibPath = GetDocumentLibraryUrlSegment(documentLibraryUrl);
            return actualPath.Replace("/" + docLibPath, string.Empty);
        }

        /// <summary>
        /// Returns the Document library URL path from documentLibraryUrl passed
        /// </summary>
        /// <param name="documentLibraryUrl">Document URL from which library URL path should be obtained</param>
        /// <returns>Library URL segment</returns>
        public static string GetDocumentLibraryUrlSegment(Uri documentLibraryUrl)
        {
            // Path.GetFileName returns the text after the last '/', still escaped and lower-cased,
            // for example "shared%20documents".
            return Path.GetFileName(GetPathUptoLibraryUrlSegment(documentLibraryUrl));
        }

        /// <summary>
        /// Returns the Document library URL path from documentLibraryUrl passed which will not contain any URI escaped (HTML encoded) values
        /// </summary>
        /// <param name="documentLibraryUrl">Document URL from which library URL path should be obtained</param>
        /// <returns>Library URL segment without any URI escaped (Html encoded) values</returns>
        public static string GetDocumentLibraryUrlSegmentUnescaped(Uri documentLibraryUrl)
        {
            // Same as above but unescaped, so "shared%20documents" becomes "shared documents".
            return Uri.UnescapeDataString(Path.GetFileName(GetPathUptoLibraryUrlSegment(documentLibraryUrl)));
        }

        /// <summary>
        /// Returns the sub folder name from the document library URL passed
        /// NOTE: This is not the folder path but the folder name
        /// </summary>
        /// <param name="documentLibraryUrl">Document library URL from which sub folder is obtained</param>
        /// <returns>Sub folder name</returns>
        public static string GetSubFolderSigment(Uri documentLibraryUrl)
        {
            string subFolderTemp = string.Empty;

            // ParseQueryString decodes the value. Example: RootFolder "/sites/team/Shared
            // Documents/Reports/2020" is lower-cased and split on "shared documents". Element [1]
            // is "/reports/2020", with the leading slash kept. With no query or an empty
            // RootFolder, the result is an empty string.
            if (!string.IsNullOrWhiteSpace(documentLibraryUrl.Query))
            {
                string rootFolder = HttpUtility.ParseQueryString(documentLibraryUrl.Query).Get("RootFolder");

                if (!string.IsNullOrWhiteSpace(rootFolder))
                {
                    string[] words = { string.Format(CultureInfo.CurrentCulture, "{0}", (GetDocumentLibraryUrlSegmentUnescaped(documentLibraryUrl).ToLower(CultureInfo.CurrentCulture))) };
                    string[] parts = rootFolder.ToLower(CultureInfo.CurrentCulture).Split(words, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length > 1)
                    {
                        subFolderTemp = parts[1];
                    }
                }
            }
            return subFolderTemp;
        }

        /// <summary>
        /// Validates the Document Library URL
        /// </summary>
        /// <param name="documentLibraryUrl">Document Library URl whose form is to be validated</param>
        public static void ValidateUrl(Uri documentLibraryUrl)
        {
            // The lower-cased text must contain both "/forms/" and "aspx", as a library view page
            // address does. The path helpers split on "/forms/", so they rely on URLs of this
            // form.
            string documentPath = documentLibraryUrl.OriginalString.ToLower(CultureInfo.CurrentCulture);

            if (!(documentPath.Contains("/forms/") && documentPath.Contains("aspx")))
            {
                throw new PellenexSharePointException(Resources.ERROR_INPUTPATH_RESTRICTION + "\n" + documentLibraryUrl);
            }
        }

        /// <summary>
        /// Returns the SharePoint Copy service URL from the document URL passed
        /// </summary>
        /// <param name="documentLibraryUrl">Document library URL from which copy URL should be obtained</param>
        /// <returns>SharePoint Copy service URL</returns>
        public static string GetCopyWebServiceURL(Uri documentLibraryUrl)
        {
            return (GetParentSitePath(documentLibraryUrl) + "/_vti_bin/Copy.asmx");
        }

        /// <summary>
        /// Returns the SharePoint Lists service URL from the document URL passed
        /// </summary>
        /// <param name="documentLibraryUrl">Document library URL from which list URL should be obtained</param>
        /// <returns>SharePoint List service URL</returns>
        public static string GetListsWebServiceURL(Uri documentLibraryUrl)
        {
            return (GetParentSitePath(documentLibraryUrl) + "/_vti_bin/Lists.asmx");
        }

        /// <summary>
        /// Returns the SharePoint Site Data service URL from the document URL passed
        /// </summary>
        /// <param name="documentLibraryUrl">Document library URL from which site URL should be obtained</param>
        /// <returns>SharePoint Site data service URL</returns>
        public static string GetSiteDataServiceURL(Uri documentLibraryUrl)
        {
            return (GetParentSitePath(documentLibraryUrl) + "/_vti_bin/SiteData.asmx");
        }

        /// <summary>
        /// Returns the SharePoint Folder URL from the document URL passed by removing Forms/AllItems.aspx
        /// NOTE: If the folder URL cannot be found out, document URL as it is will be returned
        /// </summary>
        /// <param name="documentLibraryUrl">Document library URL from which folder URL should be obtained</param>
        /// <returns>SharePoint folder URL</returns>
        public static string GetLibraryUrlMainPart(Uri documentLibraryUrl)
        {
            string mainPart = string.Empty;

            if (!string.IsNullOrWhiteSpace(documentLibraryUrl.Query))
            {
                // With a query, the text before '?' is lower-cased. Without one, the URL is
                // returned exactly as typed, case included.
                mainPart = documentLibraryUrl.OriginalString.ToLower(CultureInfo.CurrentCulture).Split(new char[] { '?' })[0];
            }
            else
            {
                mainPart = documentLibraryUrl.OriginalString;
            }
            return mainPart;
        }
        /// <summary>
        /// Trim the "SharePoint:" prefix from the variable passed, for example SharePoint:https://site.example returns https://site.example
        /// </summary>
        /// <param name="sharePointLocation">location that may start with the SharePoint: prefix</param>
        /// <returns>returns SharePoint complet URL</returns>
        public static string TrimProtocol(string sharePointLocation)
        {
            if (sharePointLocation.StartsWith("SharePoint:", StringComparison.CurrentCultureIgnoreCase))
            {
                return sharePointLocation.Substring("SharePoint:".Length);
            }
            return sharePointLocation;
        }
        /// <summary>
        /// Determine if Network is Connected
        /// </summary>
        /// <returns>true if network is connected otherwise returns false</returns>
        public static bool IsNetworkAvailable()
        {
            // True when any network interface is up. It says nothing about whether the SharePoint
            // server can be reached.
            return NetworkInterface.GetIsNetworkAvailable();
        }

        /// <summary>
        /// Helper function to chek if the given network path is alive and accessible
        /// </summary>
        /// <param name="documentLibraryUrl">network path that has to be verified</param>
        /// <returns>true if it is alive otherwise false</returns>
        public static bool IsPathAccessible(string documentLibraryUrl)
        {
            bool isAccessible = false;

            try
            {
                // Uses the current Windows identity. Any failure, including a 401 or 404
                // WebException and name lookup errors, is logged and reported as false, so no
                // exception leaves this method.
                if (IsNetworkAvailable())
                {
                    HttpWebRequest documentLibrarySite = (HttpWebRequest)(WebRequest.Create(TrimProtocol(documentLibraryUrl)));
                    documentLibrarySite.UseDefaultCredentials = true;
                    documentLibrarySite.PreAuthenticate = true;
                    WebResponse spResponse = documentLibrarySite.GetResponse();
                    isAccessible = documentLibrarySite.HaveResponse;
                    spResponse.Close();
                }
            }
            catch (Exception ex)
            {
                SharePointLogger.Instance.Log("IsPathAccessible", ex, Pellenex.Diagnostics.ReportLevelType.Error);
            }

            return isAccessible;
        }

        /// <summary>
        /// Helper function to generate the path till the document library URL path from documentLibraryUrl
        /// </summary>
        /// <param name="documentLibraryUrl">Document library whose path is to be generated</param>
        /// <returns>Path contains till the document library URL path</returns>
        private static string GetPathUptoLibraryUrlSegment(Uri documentLibraryUrl)
        {
            string actualPath = GetLibraryUrlMainPart(documentLibraryUrl).ToLower(CultureInfo.CurrentCulture);
            string[] words = { "/forms/" };
            // If "/forms/" is absent, the whole lower-cased URL is returned.
            return actualPath.Split(words, StringSplitOptions.RemoveEmptyEntries)[0];
        }
    }
}
