using ValvaRo.SharePoint.REST;
using System;
using System.Net;

#nullable enable
namespace ValvaRo.SharePoint.SearchUtilities
{
    /// <summary>
    /// Builds and corrects library paths and list-query addresses used when scanning document
    /// libraries.
    /// </summary>
    public static class ScannerSitePath
    {
        /// <summary>
        /// Correct the server path of cross site personal share. It assume the incoming server path is correct webUrl.
        /// It might not be correct for MMII to scan it.
        /// </summary>
        /// <param name="serverPath">A calculated server path which is not correct for MMII.</param>
        /// <param name="correctedServerPath">the correct server path for MMII.</param>
        /// <param name="correctedWebServerRelativePath">the server relative path of correctServerPath folder.</param>
        /// <returns>true if the server path has been correct.</returns>
        public static bool TryCorrectCrossSitePersonalShare(
            string serverPath,
            string rootFolderPath,
            bool isOnPremiseSite,
            out string correctedServerPath,
            out string correctedWebServerRelativePath)
        {
            // Outs are set first so callers always get empty strings, not null, when no correction
            // is made.
            correctedServerPath = string.Empty;
            correctedWebServerRelativePath = string.Empty;

            if (isOnPremiseSite)
            {
                // skip On-Prem site, only cloud
                return false;
            }

            // The result and both outs come straight from the personal-site lookup.
            return Utilities.TryGetOwnerPersonalSite(serverPath, rootFolderPath, out correctedServerPath, out correctedWebServerRelativePath);
        }

        public static string ComposeLargeListFolderPath(string webServerRelativePath, string rootFolderPath)
        {
            // handling URL decoding for proper processing
            webServerRelativePath = WebUtility.UrlDecode(webServerRelativePath);
            rootFolderPath = WebUtility.UrlDecode(rootFolderPath);

            // A case-insensitive match anywhere in the decoded root folder path drops the web
            // path, so "/sites/a" plus "/sites/a/Docs" gives "/sites/a/Docs", not a doubled
            // prefix.
            if (rootFolderPath.IndexOf(webServerRelativePath, StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
                // skip the web server relative path
                webServerRelativePath = string.Empty;
            }
            else if (!webServerRelativePath.EndsWith("/") && !rootFolderPath.StartsWith("/"))
            {
                // add a slash before append the rootFolderPath
                webServerRelativePath += "/";
            }

            // Both parts are returned decoded, so any percent escapes in the inputs are gone here.
            return webServerRelativePath + rootFolderPath;
        }

        public static string BuildGetListUrl(string serverPath, string documentLibraryRelativePath)
        {
            // The library path is put inside single quotes in the address, and only Id and
            // ItemCount are requested.
            return $"{serverPath}/_api/web/getlist('{Utilities.GetProperDecodedPath(documentLibraryRelativePath)}')?$select=Id,ItemCount";  
        }

        public static string GetDownloadSiteRelativePath(string serverPath, string locationAuthority, string itemPath)
        {
            string webServerRelativePath = serverPath.Replace(locationAuthority, string.Empty);

            // In the nested folder scenario we don't need a base location context
            if (WebUtility.UrlDecode(itemPath.ToLower()).IndexOf(WebUtility.UrlDecode(webServerRelativePath.ToLower())) >= 0)
            {
                // The item path already holds the web path, so returning it too would repeat that
                // prefix.
                webServerRelativePath = string.Empty;
            }

            return webServerRelativePath;
        }
    }
}
