/*
 * Queries SharePoint search for every root site, subsite, document library and folder in the
 * tenant. It then links them into a tree by matching each item's ParentLink to a parent's Path.
 * SearchAndBuildHierarchy fills four static lists first, and GenerateNodeStructure reads those
 * lists while it recurses, so they must be loaded before the tree is built. Paths are escaped only
 * afterwards, because parent matching compares the unescaped paths. Requests carry either a cookie
 * or a bearer token, and search results are paged by document id.
 */
using Common.Registry;
using ValvaRo.Authentication;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;

namespace ValvaRo.AutoDiscoveryLocations.Implementations.SharePointAutoDiscovery.V2
{
    class SharePointHierarchyUtilities
    {
        //search string refrence - https://support.microsoft.com/en-gb/office/search-reference-for-sharepoint-data-15b69393-d9fd-4934-8d8b-ee32a21d2430

        private static readonly string _rootSiteFilter = "ContentClass=%22STS_Site%22 AND IsContainer:true";
        private static readonly string _subsiteFilter = "ContentClass=%22STS_Web%22 AND IsContainer:true";
        private static readonly string _docLibFilter = "ContentClass=%22STS_List_DocumentLibrary%22";
        private static readonly string _folderFilter = "ContentClass=%22STS_ListItem_DocumentLibrary%22 AND IsContainer:true";
        /// <summary>
        /// Set once, when the type is first used, to the first comma-separated entry of the tenant
        /// setting. It serves both as the search site and as the cookie host.
        /// </summary>
        static string sharepointTenant = GetSharepointTenant();

        private static string GetSharepointTenant()
        {
            // Throws if the setting holds only commas, because RemoveEmptyEntries then leaves no
            // element. Since this runs in a static initializer, the failure shows up as a type
            // initialization error on first use.
            return UserSettings.TenantSiteForSharePointBrowser.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries)[0];
        }

        /// <summary>
        /// Filled by SearchAndBuildHierarchy and replaced on each call. GenerateNodeStructure looks
        /// up children in these lists.
        /// </summary>
        private static List<SharePointSite> rootSites;
        private static List<SharePointSite> subsites;
        private static List<SharePointDocLib> docLibs;
        private static List<SharePointFolder> folders;

        /// <summary>
        /// Runs four paged searches, one for each item kind, then builds and post-processes the
        /// tree. Stats records query time and build time separately.
        /// </summary>
        public static SharePointStruct SearchAndBuildHierarchy()
        {
            Stats.QueryingStartTime = DateTime.Now;

            //generate root sites
            rootSites = new List<SharePointSite>();
            foreach (var jToken in (SearchItemsBase(_rootSiteFilter, sharepointTenant, QueryType.RootSite)))
            {
                rootSites.Add(new SharePointSite(jToken, isRootSite: true));
            }

            //generate subsites
            subsites = new List<SharePointSite>();
            foreach (var jToken in (SearchItemsBase(_subsiteFilter, sharepointTenant, QueryType.Subsite)))
            {
                subsites.Add(new SharePointSite(jToken));
            }

            //generate doclibs
            docLibs = new List<SharePointDocLib>();
            foreach (var jToken in (SearchItemsBase(_docLibFilter, sharepointTenant, QueryType.DocLib)))
            {
                var docLib = new SharePointDocLib(jToken);
                // Libraries whose path contains one of these folder names are dropped, so they
                // never become tree nodes.
                if ((!docLib.Path.Contains("/FormServerTemplates/")) && (!docLib.Path.Contains("/SiteAssets/")) && (!docLib.Path.Contains("/Style Library/")))
                {
                    docLibs.Add(docLib);
                }
            }

            //generate folders
            folders = new List<SharePointFolder>();
            foreach (var jToken in SearchItemsBase(_folderFilter, sharepointTenant, QueryType.Folder))
            {
                var folder = new SharePointFolder(jToken);
                // Folders are de-duplicated by path, ignoring case, and the first one seen is
                // kept. Paths ending in "Notebook" are skipped.
                if ((!folders.Any(f => f.Path.Equals(folder.Path, StringComparison.OrdinalIgnoreCase))) && (!folder.Path.EndsWith("Notebook")))
                {
                    // Only folder parent links get '#' written as %23, and parent matching
                    // compares them in that form.
                    folder.ParentLink = folder.ParentLink.Replace("#", "%23");
                    folders.Add(folder);
                }
            }

            Stats.QueryingEndTime = DateTime.Now;

            //now model the collected data into our class format. RootSites are only those sites that are at the root level
            Stats.HierarchyBuildingStartTime = DateTime.Now;

            // The tree grows only from root sites, so a subsite, library or folder whose parent
            // link matches no node reached from a root is left out.
            var sharePointHierarchy = GenerateHierarchy(rootSites);
            // Must come after GenerateHierarchy, because parent matching there compares the paths
            // before they are escaped.
            CorrectPathAndCountSharePointStructs(sharePointHierarchy);

            Stats.HierarchyBuildingEndTime = DateTime.Now;

            return sharePointHierarchy;
        }

        private static SharePointStruct GenerateHierarchy(List<SharePointSite> rootSites)
        {
            var sharePointHierarchy = new SharePointStruct();

            for (var iRootSite = 0; iRootSite < rootSites.Count; iRootSite++)
            {
                var sharePointNode = GenerateNodeStructure(rootSites[iRootSite]);
                sharePointHierarchy.AddChild(sharePointNode);
            }

            return sharePointHierarchy;
        }


        /// <summary>
        /// Walks the tree depth first. It counts nodes by type and escapes each non-site path; site
        /// paths are left as they are.
        /// </summary>
        public static void CorrectPathAndCountSharePointStructs(SharePointStruct @struct)
        {
            if ((@struct is SharePointSite) && (!((SharePointSite)@struct).IsRootSite)) Stats.SubsiteCount++;
            if ((@struct is SharePointSite) && (((SharePointSite)@struct).IsRootSite)) Stats.RootSiteCount++;
            // For a node that is not a site, any %23 is first turned back into '#'. The path is
            // then URI-escaped, and ', [, ], & and # are replaced with percent codes. Example:
            // ".../Docs/A&B #1" becomes ".../Docs/A%26B%20%231".
            if (@struct.SharePointType != SharePointType.Site)
            {
                var correctedPath = @struct.Path.Replace("%23", "#");
                @struct.Path = Uri.EscapeUriString(correctedPath).Replace("'", "%27").Replace("[", "%5B").Replace("]", "%5D").Replace("&", "%26").Replace("#", "%23");
                if (@struct is SharePointFolder) Stats.FolderCount++;
                if (@struct is SharePointDocLib) Stats.DocLibCount++;
            }

            for (var prop = 0; prop < @struct.Children.Count; prop++)
            {
                CorrectPathAndCountSharePointStructs(@struct.Children[prop]);
            }
        }

        /// <summary>
        /// Attaches children to the given node and returns that same node. Sites take the subsites
        /// and libraries whose ParentLink equals their Path. Libraries take folders that also share
        /// their ListId and SiteId. Folders take folders by ParentLink alone. All comparisons
        /// ignore case, and the recursion goes as deep as the tree.
        /// </summary>
        private static SharePointStruct GenerateNodeStructure(SharePointStruct @struct)
        {
            //here, we need to keep on looking for subsites, doclibs and folders for the struct site provided...
            if ((@struct is SharePointSite) && (((SharePointSite)@struct).IsRootSite))
            {
                var childsubsites = subsites.Where(a => String.Equals(a.ParentLink, @struct.Path, StringComparison.OrdinalIgnoreCase));
                foreach (var childSubsite in childsubsites)
                {
                    var subSiteNode = GenerateNodeStructure(childSubsite);
                    @struct.AddChild(subSiteNode);
                }

                //get if any doclibs under this..
                var childrendocLibs = docLibs.Where(a => String.Equals(a.ParentLink, @struct.Path, StringComparison.OrdinalIgnoreCase));
                foreach (var docLib in childrendocLibs)
                {
                    // The library's folders are attached inside this call, before
                    // "/Forms/AllItems.aspx" is removed from its path, so folders are matched
                    // against the unstripped path.
                    var docLibNode = GenerateNodeStructure(docLib);
                    // For example, with site "Alpha" and library "Alpha - Projects", the first 5+3
                    // characters are removed, leaving "Projects".
                    if (docLibNode.Title.StartsWith(@struct.Title + " - ")) docLibNode.Title = docLibNode.Title.Remove(0, @struct.Title.Length + 3); //this is a fix for some CN subsite scenarios, where the subsite is named as Synergy 2.1, however the docLib name is Synergy 2.1 - Projects
                    //remove "/Forms/AllItems.aspx" from doclibpath
                    docLibNode.Path = docLibNode.Path.Replace("/Forms/AllItems.aspx", "");
                    @struct.AddChild(docLibNode);
                }
            }
            else if (@struct is SharePointSite) //a sub site
            {
                var childsubsites = subsites.Where(a => String.Equals(a.ParentLink, @struct.Path, StringComparison.OrdinalIgnoreCase));
                foreach (var childSubsite in childsubsites)
                {
                    var subSiteNode = GenerateNodeStructure(childSubsite);
                    @struct.AddChild(subSiteNode);
                }

                //get if any doclibs under this..
                var childrendocLibs = docLibs.Where(a => String.Equals(a.ParentLink, @struct.Path, StringComparison.OrdinalIgnoreCase));
                foreach (var docLib in childrendocLibs)
                {
                    var docLibNode = GenerateNodeStructure(docLib);
                    if (docLibNode.Title.StartsWith(@struct.Title + " - ")) docLibNode.Title = docLibNode.Title.Remove(0, @struct.Title.Length + 3); //this is a fix for some CN subsite scenarios, where the subsite is named as Synergy 2.1, however the docLib name is Synergy 2.1 - Projects
                    //remove "/Forms/AllItems.aspx" from doclibpath
                    docLibNode.Path = docLibNode.Path.Replace("/Forms/AllItems.aspx", "");
                    @struct.AddChild(docLibNode);
                }
            }
            else if (@struct is SharePointDocLib)
            {
                //get if any folders under this..
                var childrenFolders = folders.Where(a => String.Equals(a.ListId, @struct.ListId, StringComparison.OrdinalIgnoreCase) && String.Equals(a.SiteId, @struct.SiteId, StringComparison.OrdinalIgnoreCase) && String.Equals(a.ParentLink, @struct.Path, StringComparison.OrdinalIgnoreCase));
                foreach (var folder in childrenFolders)
                {
                    var folderNode = GenerateNodeStructure(folder);
                    @struct.AddChild(folderNode);
                }
            }
            else if (@struct is SharePointFolder)
            {
                //get if any folders under this..
                var childrenFolders = folders.Where(a => String.Equals(a.ParentLink, @struct.Path, StringComparison.OrdinalIgnoreCase));
                foreach (var folder in childrenFolders)
                {
                    var folderNode = GenerateNodeStructure(folder);
                    @struct.AddChild(folderNode);
                }
            }

            return @struct;
        }


        /// <summary>
        /// Yields each result row's cell array lazily. Each page asks for up to 500 rows sorted by
        /// docid, and the next page adds " AND indexdocid&gt;N", where N comes from the DocId cell
        /// of the last row. Because this is an iterator, every request, and the counter it
        /// increments, happens only while the caller enumerates.
        /// </summary>
        private static IEnumerable<JToken> SearchItemsBase(string coreFilter, string sitePath, QueryType queryType)
        {
            bool continueLoop;
            int startRow = 0;
            string selectkeys = "Title,Path,ParentLink,ListId,SiteId";
            string indexFilter = string.Empty;
            string docIdValue = string.Empty;
            do
            {
                // {5} brings its own " AND ", so it adds nothing on the first page.
                var jsonResult = GetResponeStream(String.Format("{0}/_api/search/query?querytext=%27site:%22{1}%22%20AND {3} AND IsDocument=0{5}%27&trimduplicates=false&rowlimit=500&sortlist='[docid]:ascending'&selectproperties='{4}'", sitePath, sitePath, startRow, coreFilter, selectkeys, indexFilter));
                // Counts one query per page request, not per item.
                CountQuery(queryType);

                var results = jsonResult["d"]["query"]["PrimaryQueryResult"]["RelevantResults"]["Table"]["Rows"]["results"];
                var pageRowCount = jsonResult["d"]["query"]["PrimaryQueryResult"]["RelevantResults"]["RowCount"].ToString();
                var totalRowCount = jsonResult["d"]["query"]["PrimaryQueryResult"]["RelevantResults"]["TotalRows"].ToString();
                var iPageRowCount = Convert.ToInt32(pageRowCount);
                var iTotalRowCount = Convert.ToInt32(totalRowCount);

                foreach (var item in results)
                {
                    yield return item["Cells"]["results"];
                }
                // Cleared before each page, so a page whose last row has no DocId stops the loop
                // instead of repeating the old filter.
                indexFilter = string.Empty;
                var lastValue = results.Last;
                if (lastValue != null)
                {
                    var lastIndexValue = lastValue["Cells"]["results"].Where(dl => dl["Key"].ToString().Equals("DocId")).FirstOrDefault();

                    if (lastIndexValue != null)
                    {
                        docIdValue = lastIndexValue["Value"].ToString();
                        indexFilter = " AND indexdocid>" + docIdValue;
                    }
                }
                startRow = startRow + iPageRowCount;
                // For example, TotalRows 1200 with RowCount 500 continues with the docid filter,
                // while a page whose RowCount equals TotalRows ends the loop.
                continueLoop = ((iTotalRowCount - iPageRowCount > 0) && (!string.IsNullOrEmpty(indexFilter)));
            } while (continueLoop);
        }

        /// <summary>
        /// Maps the query kind to its Stats counter. A kind that isn't listed counts nothing.
        /// </summary>
        private static void CountQuery(QueryType queryType)
        {
            switch (queryType)
            {
                case QueryType.RootSite:
                    Stats.RootSiteQueries++;
                    break;
                case QueryType.Subsite:
                    Stats.SubsiteQueries++;
                    break;
                case QueryType.DocLib:
                    Stats.DocLibQueries++;
                    break;
                case QueryType.Folder:
                    Stats.FolderQueries++;
                    break;
            }
        }

        /// <summary>
        /// Sends a GET that asks for verbose JSON and parses the whole body. It authenticates with
        /// a cookie container when graph authentication is off, and otherwise with a bearer token
        /// for "sharepointgraph". A 403 response resets the stored "sharepoint" authentication for
        /// the host and aborts the run. Other web errors are rethrown unchanged.
        /// </summary>
        private static JObject GetResponeStream(string querypath)
        {
            var siteUri = new Uri(querypath);
            var request = (HttpWebRequest)HttpWebRequest.Create(siteUri);
            request.Accept = "application/json;odata=verbose";
            request.Method = "GET";

            if (UserSettings.EnableSharePointGraphAuthentication == false)
            {
                string authcookie = AuthenticationInfoProvider.Instance.GetAuthenticationInfo(siteUri.Host, "sharepoint").AuthenticationTokenAsString;
                request.CookieContainer = GetCookieContainer(authcookie);
            }
            else
            {
                var token = AuthenticationInfoProvider.Instance.GetAuthenticationInfo(siteUri.Host, "sharepointgraph").AuthenticationTokenAsString;
                request.Headers.Add("Authorization", "Bearer " + token);
            }

            request.Proxy.Credentials = System.Net.CredentialCache.DefaultCredentials;
            HttpWebResponse response = null;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch(WebException we)
            {
                var errorResponse = we.Response as HttpWebResponse;
                if (errorResponse != null && errorResponse.StatusCode == HttpStatusCode.Forbidden)
                {
                    AuthenticationInfoProvider.Instance.ForceResetAuthenticationInfo(siteUri.Host, "sharepoint");
                    throw new Exception("Cancelling Auto Discovery v2");
                }
                throw;
            }

            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                return JObject.Parse(reader.ReadToEnd());
            }
        }

        /// <summary>
        /// Uses the tenant from the settings as the cookie host, not the host of the request.
        /// </summary>
        private static CookieContainer GetCookieContainer(string authcookie)
        {
            return GetCookieContainer(sharepointTenant, authcookie);
        }

        /// <summary>
        /// A token that contains a space is read as space-separated name#value pairs, so
        /// "FedAuth#abc rtFa#xyz" gives two cookies. rtFa is scoped to .sharepoint.com, and every
        /// other cookie to the tenant host. A token without a space is passed to SetCookies as a
        /// Set-Cookie header string for the tenant URL.
        /// </summary>
        public static CookieContainer GetCookieContainer(string sharePointPath, string authCookieAsString)
        {
            Uri sharePointUrl;
            Uri.TryCreate(sharePointPath, UriKind.Absolute, out sharePointUrl);

            var cookieContainer = new CookieContainer();

            if (authCookieAsString.Length > 0 && authCookieAsString.Contains(" "))
            {
                foreach (string cookieValuePair in authCookieAsString.Split(" ".ToCharArray()))
                {
                    if (cookieValuePair.Trim() == string.Empty)
                        continue;
                    string[] nameValue = cookieValuePair.Split(new char[] { '#' });

                    var c = new Cookie(nameValue[0], nameValue[1]);
                    if (nameValue[0].ToLower() == "rtfa")
                    {
                        c.Domain = ".sharepoint.com";
                    }
                    else
                    {
                        c.Domain = sharePointUrl.DnsSafeHost;
                    }

                    cookieContainer.Add(c);
                }
            }
            else
            {
                cookieContainer.SetCookies(sharePointUrl, authCookieAsString);
            }

            return cookieContainer;
        }
    }
}
