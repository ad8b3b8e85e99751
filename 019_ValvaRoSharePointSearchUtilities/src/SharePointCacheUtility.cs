/*
 * Looks up SharePointSiteInfo entries by folder path in one static dictionary that every caller of
 * the class shares.
 */
using Pellenex.ValvaRo.SharePoint.Base;
using System.Collections.Generic;

namespace ValvaRo.SharePoint.SearchUtilities
{
    public static class SharePointCacheUtility
    {
        private static Dictionary<string, SharePointSiteInfo> siteDetailsCollection = new Dictionary<string, SharePointSiteInfo>();

        /// <summary>
        /// The lookup uses the exact folder path as the key, compared case-sensitively, and returns
        /// null when that path is not present.
        /// </summary>
        public static SharePointSiteInfo GetSiteInfo(string folderPath)
        {
            SharePointSiteInfo sharePointSiteInfo = null;
            if (SharePointCacheUtility.siteDetailsCollection.ContainsKey(folderPath))
            { 
                SharePointCacheUtility.siteDetailsCollection.TryGetValue(folderPath, out sharePointSiteInfo);
            }
            return sharePointSiteInfo;
        }

        public static void AddSiteInfo(string sharePointFolderPath, SharePointSiteInfo sharePointSiteInfo)
        {
        }
    }
}
