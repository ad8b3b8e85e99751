using Microsoft.SharePoint.Client;
using ValvaRo.Authentication;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

using Common.Registry;
using Common.Utilities;
using Pellenex.Diagnostics;
using Pellenex.ValvaRo.SharePoint.Base;
using System.Text.RegularExpressions;
using System.Collections.Specialized;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace ValvaRo.SharePoint.REST
{
    /// <summary>
    /// Helper class contatining utility methods for uploader module
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// Holds the dictionary data for the SharePoint site
        /// </summary>
        private static System.Collections.Generic.Dictionary<string, Pellenex.ValvaRo.SharePoint.Base.SharePointSiteInfo> sharePointSiteInfoDictionary = new System.Collections.Generic.Dictionary<string, Pellenex.ValvaRo.SharePoint.Base.SharePointSiteInfo>();


        /// <summary>
        /// Max number of times the ValvaRo http rest API will respond to a 401 with credentials, per server path,
        /// before returning an exception to the caller (in support of a 90-10 solution when applications operate
        /// using network credentials which are not valid for sharepoint access).
        /// </summary>
        public static int CredentialsRequestLimtPerServerPath = 3;


        #region New implementation

        /// <summary>
        /// Retrieves the site ,list url and folderpath from the locationpath
        /// </summary>
        /// <param name="sharepointFolderPath"></param>
        /// <param name="site"></param>
        /// <param name="libraryurn"></param>
        /// <param name="folder"></param>
        /// <returns></returns>
        public static bool GetSharepointPathInformation(string sharepointFolderPath, out string site, out string libraryurn, out string folder)
        {
            // Trim '*' and trailing '\' characters
            sharepointFolderPath = sharepointFolderPath.TrimEnd('*').TrimEnd('\\');

            // The cache key is the trimmed path, compared case-sensitively, so paths that differ
            // only in case or in a trailing '\' or '*' are resolved separately. The other lookups
            // in this class key on the untrimmed input.
            SharePointSiteInfo siteInfo = null;

            // Do we have a site in our dictionary?
            if (sharePointSiteInfoDictionary.Any(siteInfoItem => siteInfoItem.Key == sharepointFolderPath))
            {
                siteInfo = sharePointSiteInfoDictionary.Where(siteInfoItem => siteInfoItem.Key == sharepointFolderPath).First().Value;
            }

            if (siteInfo == null)
            {
                // encode the sharingURL and append to graph shares api endpoint 
                // as outlined in https://learn.microsoft.com/en-us/graph/api/shares-get?view=graph-rest-1.0&tabs=http#general-usage
                string encodedData = Convert.ToBase64String(Encoding.UTF8.GetBytes(sharepointFolderPath));
                // Graph addresses a sharing link as "u!" followed by the link's UTF-8 bytes in
                // unpadded URL-safe Base64. Padding '=' is dropped, '/' becomes '_' and '+'
                // becomes '-'. For example, Base64 text "ab+/cd==" turns into "u!ab-_cd". Any
                // change to this encoding makes every shares call resolve to nothing or to the
                // wrong item.
                string encodedURL = "u!" + encodedData.TrimEnd('=').Replace('/', '_').Replace('+', '-');

                string graphEndpoint = $@"https://graph.microsoft.com/v1.0/shares/{encodedURL}";

                // Make a get requests to shares endpoint to retrieve all the necessary info
                string siteEndpoint = $@"{graphEndpoint}/site?$select=id,webUrl,name";
                string listEndpoint = $@"{graphEndpoint}/list?$select=id,webUrl,name";
                string listItemEndpoint = $@"{graphEndpoint}/listItem?$select=id,webUrl,name";

                // Get the site id
                string responseSite = GraphHttpGetRequest(sharepointFolderPath, new Uri(siteEndpoint));
                string responseList = GraphHttpGetRequest(sharepointFolderPath, new Uri(listEndpoint));
                string responseListItem = GraphHttpGetRequest(sharepointFolderPath,new Uri(listItemEndpoint));

                JObject jSite = JObject.Parse(responseSite);
                JObject jlist = JObject.Parse(responseList);
                JObject jListItem = JObject.Parse(responseListItem);

                // Each indexer returns null for a missing property, so ToString throws
                // NullReferenceException. Both a missing field and an empty non-200 body, which
                // JObject.Parse rejects, stop the method before anything is cached.
                string serverPath = jSite["webUrl"].ToString();
                string libraryPath = jlist["webUrl"].ToString();
                string listId = jlist["id"].ToString();
                string listTitle = jlist["name"].ToString();
                string folderPath = jListItem["webUrl"].ToString();

                siteInfo = new SharePointSiteInfo();
                siteInfo.ServerPath = serverPath;
                siteInfo.LibraryUrn = new Uri(libraryPath).AbsolutePath;
                siteInfo.Folder = folderPath.Replace(libraryPath, "").TrimStart('/');
                // This is the server-relative library path plus the remainder. For the example
                // above it is "/sites/s/Docs/A/B".
                siteInfo.RelativeFolderPath = new Uri(libraryPath).AbsolutePath + folderPath.Replace(libraryPath, "");
                siteInfo.WebServerRelativePath = new Uri(serverPath).AbsolutePath;
                siteInfo.ListId = listId;
                siteInfo.ListUrl = libraryPath;
                siteInfo.ListTitle = listTitle;

                // Store the site information
                if (!sharePointSiteInfoDictionary.Any(siteInfoItem => siteInfoItem.Key == sharepointFolderPath))
                {
                    // The key is re-checked before Add, because Add throws ArgumentException on a
                    // duplicate key.
                    sharePointSiteInfoDictionary.Add(sharepointFolderPath, siteInfo);
                }
            }

            // Set the output information
            site = siteInfo.ServerPath;
            libraryurn = siteInfo.LibraryUrn;
            folder = siteInfo.Folder;

            // This always returns true. Failures surface only as exceptions from the Graph calls
            // or the JSON parsing.
            return true;
        }

        /// <summary>
        /// This method is used to get the HTTP Get Response for a given SharePoint Weburi Path using Auth token string
        /// </summary>
        /// <param name="sharepointPath">Sharepoint server path</param>
        /// <param name="weburi">SharePoint weburi</param>
        /// <returns>Returns the HttpResponse as string</returns>
        public static string GraphHttpGetRequest(string sharepointPath, Uri weburi)
        {
            SharePointLogger.Instance.Log("GraphHttpGetRequest", string.Format("Uri: {0}", weburi.AbsolutePath), ReportLevelType.Detail);

            string response = string.Empty;

            var webRequest = (HttpWebRequest)WebRequest.Create(weburi);

            // The Graph token is looked up by the host of the SharePoint path, not by the Graph
            // host, with the "graph" resource key.
            string token = AuthenticationInfoProvider.Instance.GetAuthenticationInfo(new Uri(sharepointPath).Host, "graph").AuthenticationTokenAsString;

            webRequest.Headers.Add("Authorization", "Bearer " + token);

            webRequest.Proxy.Credentials = CredentialCache.DefaultCredentials;
            webRequest.Method = "GET";

            // GetResponse throws WebException on 4xx and 5xx. A 2xx other than 200 gives an empty
            // string.
            using (var httpResponse = (HttpWebResponse)webRequest.GetResponse())
            {
                if (httpResponse.StatusCode == HttpStatusCode.OK)
                {
                    using (Stream stream = httpResponse.GetResponseStream())
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        response = reader.ReadToEnd();
                    }
                }
            }

            return response;
        }

        #endregion

        /// <summary>
        /// This method is used to get the proper decoded path by checking inputpath
        /// </summary>
        /// <param name="inputPath">inout path as string</param>
        /// <returns>returns proper decoded path as string</returns>
        public static string GetProperDecodedPath(string inputPath)
        {
            string formattedPath = string.Empty;

            if (string.IsNullOrEmpty(inputPath))
            {
                return formattedPath;
            }

            //Ticket id#5291936 - For folders with name UAT and & in Sharepoint
            var decodedPath = System.Net.WebUtility.UrlDecode(inputPath);

            // The decoded form is used only when decoding changes more than '+' to space, since
            // WebUtility.UrlDecode also turns '+' into a space. For example, "A%26B" becomes
            // "A&B", while "A+B" stays "A+B" and keeps its plus sign.
            if (!inputPath.Equals(decodedPath, StringComparison.OrdinalIgnoreCase) && (!inputPath.Replace("+", " ").Equals(decodedPath, StringComparison.OrdinalIgnoreCase)))
            {
                inputPath = decodedPath;
            }

            // Single quotes are doubled so the path can sit inside a quoted OData string literal.
            // For example, "O'Neil" becomes "O''Neil". Empty or null input returns an empty string
            // before this point.
            formattedPath = inputPath.Replace("'", "''");

            return formattedPath;
        }

        /// <summary>
        /// Clears the cache for siteinfo class
        /// </summary>
        public static void ClearSharePointSiteInfoCache()
        {
            // Clearing forces the next lookup of every path to query the server again.
            sharePointSiteInfoDictionary.Clear();
        }

        /// <summary>
        /// Method to check whether the path is online site or not based on host
        /// </summary>
        /// <param name="sitePath">string</param>
        /// <returns>bool</returns>
        public static bool IsOnlineSite(string sitePath)
        {
            var sharepointPath = new Uri(sitePath);

            // added sharepointpath != null condition check as we call this method in other DLL.
            if (sharepointPath != null && sharepointPath.AbsoluteUri.ToLower().IndexOf("sharepoint.com") > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// This method will check if the sharepoint path is forbidden at root level site.This is applicable only for Online sites.
        /// </summary>
        /// <param name="sharepointPath">Sharepoint path as string</param>
        /// <returns>A bool indicating the result of the check for root site access</returns>
        public static bool IsRootSiteForbidden(string sharepointPath)
        {
            bool rootSiteAccessForbidden = false;
            string tempRootSiteUrl = string.Empty;
            try
            {
                Regex pattern = new Regex("Sharepoint:", RegexOptions.IgnoreCase);
                sharepointPath = pattern.Replace(sharepointPath, string.Empty);

                Uri url = new Uri(sharepointPath);
                string rootsiteUrlPath = url.Host;

                if (!rootsiteUrlPath.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                {
                    rootsiteUrlPath = "https://" + rootsiteUrlPath;
                }

                tempRootSiteUrl = rootsiteUrlPath.TrimEnd('/') + "/_api/web/title";//Ticket id#5072138 - Rootsite access forbidden err: Some sites may not have 'site' collection but will have web collection, hence change from site to web.
                string authTokenAsString = string.Empty;
                // The token produced here, not any token passed in by callers, authenticates the
                // title request.
                UserProfile.Authenticate(sharepointPath, out authTokenAsString); // authenticates the user, as full control is required for sharepoint online rest api calls to retieve folder information.

                string response;
                // Only the exception matters here. A successful request leaves the result at
                // false, and the response body is ignored.
                Utilities.HttpGetRequest(authTokenAsString, new Uri(tempRootSiteUrl), true, out response);//Fix for incident#5014660 - Calling this api bypassing cookie cache - we don't want to fail cached cookie test result here
            }
            catch (WebException webException)
            {
                Pellenex.ValvaRo.SharePoint.Base.SharePointLogger.Instance.Log("Web exception occured while trying to retrieve title of root site " + tempRootSiteUrl, webException, ReportLevelType.Exception);

                using (var webResponse = webException.Response)
                {
                    var httpWebResponse = (HttpWebResponse)webResponse;
                    // Only 401 and 403 count as forbidden. Any other HTTP error, a missing
                    // response, or a non-web exception reports the site as reachable (false).
                    if (httpWebResponse != null && (httpWebResponse.StatusCode == HttpStatusCode.Unauthorized || httpWebResponse.StatusCode == HttpStatusCode.Forbidden))
                    {
                        Pellenex.ValvaRo.SharePoint.Base.SharePointLogger.Instance.Log("Access to root site failed", tempRootSiteUrl, ReportLevelType.Exception);

                        //Ticket id#5163259 Adding this since few sites do not have titles but will have documentlibrary to retrieve with ping
                        if (UserSettings.PingForbiddenSharePointSite)
                        {
                            // Some sites have no readable title but still answer a request to the
                            // host root. When the setting is on, that request decides instead of
                            // the title call.
                            rootSiteAccessForbidden = AdditionalPingCheckForSite(sharepointPath);
                        }
                        else
                        {
                            rootSiteAccessForbidden = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Pellenex.ValvaRo.SharePoint.Base.SharePointLogger.Instance.Log("Unknown exception occured while trying to retrieve title of root site " + tempRootSiteUrl, ex, ReportLevelType.Exception);
            }

            return rootSiteAccessForbidden;
        }

        /// <summary>
        /// This method will check if the sharepoint path is forbidden or not using a ping,This will be helpful when rootsite does'nt have title
        /// </summary>
        /// <param name="sharepointPath">Sharepoint path as string</param>
        /// <returns>A bool indicating the result of the check for root site access</returns>
        public static bool AdditionalPingCheckForSite(string sharepointPath)
        {
            bool accessForbidden = false;
            try
            {
                Regex pattern = new Regex("Sharepoint:", RegexOptions.IgnoreCase);
                sharepointPath = pattern.Replace(sharepointPath, string.Empty);

                Uri url = new Uri(sharepointPath);
                string siteUrlPath = url.Host;

                if (!siteUrlPath.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                {
                    siteUrlPath = "https://" + siteUrlPath;
                }

                string authTokenAsString = string.Empty;
                UserProfile.Authenticate(sharepointPath, out authTokenAsString); // authenticates the user, as full control is required for sharepoint online rest api calls to retieve folder information.
                string response;
                // The request targets the host root only. A success, or any failure other than
                // 401/403, returns false.
                Utilities.HttpGetRequest(authTokenAsString, new Uri(siteUrlPath), true, out response);
            }
            catch (WebException webException)
            {
                Pellenex.ValvaRo.SharePoint.Base.SharePointLogger.Instance.Log("Web exception occured while trying to ping root site ", webException, ReportLevelType.Exception);

                using (var webResponse = webException.Response)
                {
                    var httpWebResponse = (HttpWebResponse)webResponse;
                    if (httpWebResponse != null && (httpWebResponse.StatusCode == HttpStatusCode.Unauthorized || httpWebResponse.StatusCode == HttpStatusCode.Forbidden))
                    {
                        Pellenex.ValvaRo.SharePoint.Base.SharePointLogger.Instance.Log("Access to root site failed with ping", string.Empty, ReportLevelType.Exception);
                        accessForbidden = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Pellenex.ValvaRo.SharePoint.Base.SharePointLogger.Instance.Log("Unknown exception occured while trying to retrieve title of root site ", ex, ReportLevelType.Exception);
            }

            return accessForbidden;
        }


        /// <summary>
        /// This method is used to get Online Autentication Cookie using weburi and sharepointonlinecredentials
        /// </summary>
        /// <param name="webUri">Sharepoint weburi as Uri</param>
        /// <param name="sharepointOnlineCredentials">Sharepoint onlinecrediantials as SharepointOnlineCredentials object</param>
        /// <returns>Sharepoint Authentication container</returns>
        internal static CookieContainer GetOnlineAuthenticationCookie(Uri webUri, SharePointOnlineCredentials sharepointOnlineCredentials)
        {
            SharePointLogger.Instance.Log("Try to get Authentication cookie", string.Format("{0}", webUri.AbsolutePath), ReportLevelType.Detail);

            var authCookieContainer = new CookieContainer();

            var authCookieAsString = sharepointOnlineCredentials.GetAuthenticationCookie(webUri);

            try
            {
                authCookieContainer.SetCookies(webUri, authCookieAsString);
            }
            catch (ArgumentException e)
            {
                SharePointLogger.Instance.Log("SetCookies failed with ArgumentException", e, ReportLevelType.Exception);
                throw;
            }
            catch (CookieException e)
            {
                SharePointLogger.Instance.Log("SetCookies failed with CookieException", e, ReportLevelType.Exception);
                throw;
            }
            return authCookieContainer;
        }


        /// <summary>
        /// This method is used to get the HTTP Get Response for a given SharePoint Weburi Path using Auth token string
        /// </summary>
        /// <param name="authTokenAsString">Authentication token string as string</param>
        /// <param name="weburi">SharePoint weburi</param>
        /// <param name="bypassCookieCache">Inidicated whether to bypass the sharepoint cache or not</param>
        /// <param name="responseWebUrl">WebResponse url will be returned as output param.</param>
        /// <returns>Returns the HttpResponse as string</returns>
        public static string HttpGetRequest(string authTokenAsString, Uri weburi, bool bypassCookieCache, out string responseWebUrl)
        {
            SharePointLogger.Instance.Log("HttpGetRequest", string.Format("Uri: {0}", weburi.AbsolutePath), ReportLevelType.Detail);

            string response = string.Empty;
            responseWebUrl = string.Empty;

            var authCookieContainer = GetAuthenticationCookies(weburi, authTokenAsString);
            HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create(weburi);
            webRequest.Accept = "application/json;odata=verbose";
            webRequest.CookieContainer = authCookieContainer;
            webRequest.Proxy.Credentials = CredentialCache.DefaultCredentials;
            webRequest.Method = "GET"; // `System.Net.WebException`: <The remote server returned an error: (411) Length Required.> SO38099131
            // GetResponse throws WebException on 4xx and 5xx. The status check below only
            // separates 200 from other 2xx codes.
            HttpWebResponse httpResponse = (HttpWebResponse)webRequest.GetResponse();
            if (httpResponse.StatusCode == HttpStatusCode.OK)
            {
                // This is the final URL after any redirects. Callers use it as the fallback source
                // for the relative folder.
                responseWebUrl = httpResponse.ResponseUri.OriginalString;
                Stream Answer = httpResponse.GetResponseStream();
                StreamReader _Answer = new StreamReader(Answer);
                response = _Answer.ReadToEnd();
                _Answer.Close();
                Answer.Close();
            }

            if (httpResponse != null)
            {
                httpResponse.Close();
            }
            return response;
        }

        /// <summary>
        /// This method is used to get the HTTP Get Response for a given SharePoint Weburi Path
        /// </summary>
        /// <param name="credentials">WebRequest credentials</param>
        /// <param name="weburi">SharePoint weburi</param>
        /// <param name="bypassCookieCache">Inidicated whether to bypass the sharepoint cache or not</param>
        /// <param name="responseWebUrl">WebResponse url will be returned as output param.</param>
        /// <returns>Returns the HttpResponse as string</returns>
        public static string HttpGetRequest(ICredentials credentials, Uri weburi, bool bypassCookieCache, out string responseWebUrl)
        {
            SharePointLogger.Instance.Log("HttpGetRequest", string.Format("Uri: {0}", weburi.AbsolutePath), ReportLevelType.Detail);

            string response = string.Empty;
            responseWebUrl = string.Empty;

            var authCookieContainer = GetAuthenticationCookies(credentials, weburi, bypassCookieCache);
            HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create(weburi);
            webRequest.Accept = "application/json;odata=verbose";
            webRequest.Credentials = credentials;
            webRequest.CookieContainer = authCookieContainer;
            webRequest.Proxy.Credentials = CredentialCache.DefaultCredentials;
            webRequest.Method = "GET"; // `System.Net.WebException`: <The remote server returned an error: (411) Length Required.> SO38099131

            HttpWebResponse httpResponse = (HttpWebResponse)webRequest.GetResponse();
            if (httpResponse.StatusCode == HttpStatusCode.OK)
            {
                responseWebUrl = httpResponse.ResponseUri.OriginalString;

                Stream responseStream = httpResponse.GetResponseStream();
                StreamReader readStream = new StreamReader(responseStream);
                response = readStream.ReadToEnd();
                readStream.Close();
                responseStream.Close();
            }

            if (httpResponse != null)
            {
                httpResponse.Close();
            }

            return response;
        }

        /// <summary>
        /// This method is used to get the HTTP Get Response for a given SharePoint Weburi Path using Auth token string
        /// </summary>
        /// <param name="authTokenAsString">Authentication token string as string</param>
        /// <param name="weburi">SharePoint weburi</param>
        /// <returns>Returns the HttpResponse as string</returns>
        public static string HttpGetRequestNoMetadata(string authTokenAsString, Uri weburi)
        {
            string response = string.Empty;

            var webRequest = (HttpWebRequest)WebRequest.Create(weburi);
            // nometadata returns plain JSON without the "d" wrapper that the verbose calls
            // produce.
            webRequest.Accept = "application/json;odata=nometadata"; 
            // Personal-site hosts always use cookies, even when Graph authentication is on,
            // because only other hosts take the "sharepointgraph" bearer token. This rule repeats
            // in every request builder in this class.
            if (!UserSettings.EnableSharePointGraphAuthentication || weburi.Host.IndexOf("-my.sharepoint.com", StringComparison.OrdinalIgnoreCase) > 0)
            {
                var authCookieContainer = GetAuthenticationCookies(weburi, authTokenAsString);
                webRequest.CookieContainer = authCookieContainer;
            }
            else
            {
                string token = AuthenticationInfoProvider.Instance.GetAuthenticationInfo(weburi.Host, "sharepointgraph").AuthenticationTokenAsString;
                webRequest.Headers.Add("Authorization", "Bearer " + token);
            }
            webRequest.Proxy.Credentials = CredentialCache.DefaultCredentials;
            webRequest.Method = "GET"; // `System.Net.WebException`: <The remote server returned an error: (411) Length Required.> SO38099131

            using (var httpResponse = (HttpWebResponse)webRequest.GetResponse())
            {
                if (httpResponse.StatusCode == HttpStatusCode.OK)
                {
                    using (Stream stream = httpResponse.GetResponseStream())
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        response = reader.ReadToEnd();
                    }
                }
            }

            return response;
        }

        /// <summary>
        /// This method is used to get the HTTP Get Response for a given SharePoint Weburi Path using Auth token string
        /// </summary>
        /// <param name="authTokenAsString">Authentication token string as string</param>
        /// <param name="weburi">SharePoint weburi</param>
        /// <param name="bypassCookieCache">Inidicated whether to bypass the sharepoint cache or not</param>
        /// <returns>Returns the HttpResponse as string</returns>
        public static string HttpGetRequest(string authTokenAsString, Uri weburi, bool bypassCookieCache)
        {
            SharePointLogger.Instance.Log("HttpGetRequest", string.Format("Uri: {0}", weburi.AbsolutePath), ReportLevelType.Detail);

            string response = string.Empty;
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(weburi);
            webRequest.Accept = "application/json;odata=verbose";
            
            if (!UserSettings.EnableSharePointGraphAuthentication || weburi.Host.IndexOf("-my.sharepoint.com", StringComparison.OrdinalIgnoreCase) > 0)
            {
                var authCookieContainer = GetAuthenticationCookies(weburi, authTokenAsString);
                webRequest.CookieContainer = authCookieContainer;
            }
            else
            {
                string token = AuthenticationInfoProvider.Instance.GetAuthenticationInfo(weburi.Host, "sharepointgraph").AuthenticationTokenAsString;
                webRequest.Headers.Add("Authorization", "Bearer " + token);
            }

            
            webRequest.Proxy.Credentials = CredentialCache.DefaultCredentials;
            webRequest.Method = "GET"; // `System.Net.WebException`: <The remote server returned an error: (411) Length Required.> SO38099131

            HttpWebResponse httpResponse = (HttpWebResponse)webRequest.GetResponse();

            if (httpResponse.StatusCode == HttpStatusCode.OK)
            {
                Stream responseStream = httpResponse.GetResponseStream();
                StreamReader readStream = new StreamReader(responseStream);
                response = readStream.ReadToEnd();
                readStream.Close();
                responseStream.Close();
            }

            if (httpResponse != null)
            {
                httpResponse.Close();
            }

            return response;
        }

        /// <summary>
        /// This method is used to get the HTTP Get Response for a given SharePoint Weburi Path
        /// </summary>
        /// <param name="credentials">WebRequest credentials</param>
        /// <param name="weburi">SharePoint weburi</param>
        /// <param name="bypassCookieCache">Inidicated whether to bypass the sharepoint cache or not</param>
        /// <returns>Returns the HttpResponse as string</returns>
        public static string HttpGetRequest(ICredentials credentials, Uri weburi, bool bypassCookieCache)
        {
            SharePointLogger.Instance.Log("HttpGetRequest", string.Format("Uri: {0}", weburi.AbsolutePath), ReportLevelType.Detail);

            string response = string.Empty;

            var authCookieContainer = GetAuthenticationCookies(credentials, weburi, bypassCookieCache);
            HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create(weburi);
            webRequest.Accept = "application/json;odata=verbose";
            webRequest.Credentials = credentials;
            webRequest.CookieContainer = authCookieContainer;
            webRequest.Proxy.Credentials = CredentialCache.DefaultCredentials;
            webRequest.Method = "GET"; // `System.Net.WebException`: <The remote server returned an error: (411) Length Required.> SO38099131

            HttpWebResponse httpResponse = (HttpWebResponse)webRequest.GetResponse();
            if (httpResponse.StatusCode == HttpStatusCode.OK)
            {
                Stream responseStream = httpResponse.GetResponseStream();
                StreamReader readStream = new StreamReader(responseStream);
                response = readStream.ReadToEnd();
                readStream.Close();
                responseStream.Close();
            }

            if (httpResponse != null)
            {
                httpResponse.Close();
            }

            return response;
        }


        /// <summary>
        /// This method is used to get the HTTP Post Response for a given SharePoint Weburi Path using Auth token string
        /// </summary>
        /// <param name="authTokenAsString">Authentication token string as string</param>
        /// <param name="weburi">SharePoint weburi</param>
        /// <param name="binary">input data as byte array</param>
        /// <param name="formdigest">Form Digest as string</param>
        /// <param name="fieldsupdate">fieldsupdate parameter passed here. default set to false</param>
        /// <returns>Returns the http post response as string</returns>
        public static string HttpPostRequest(string authTokenAsString, Uri weburi, byte[] binary, string formdigest = "", bool fieldsupdate = false)
        {
            SharePointLogger.Instance.Log("HttpPostRequest", string.Format("Uri: {0}", weburi.AbsolutePath), ReportLevelType.Detail);

            string response = string.Empty;

            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(weburi);
            webRequest.Accept = "application/json;odata=verbose";
            
            if (!UserSettings.EnableSharePointGraphAuthentication || weburi.Host.IndexOf("-my.sharepoint.com", StringComparison.OrdinalIgnoreCase) > 0)
            {
                var authCookieContainer = GetAuthenticationCookies(weburi, authTokenAsString);
                webRequest.CookieContainer = authCookieContainer;
            }
            else
            {
                string token = AuthenticationInfoProvider.Instance.GetAuthenticationInfo(weburi.Host, "sharepointgraph").AuthenticationTokenAsString;
                webRequest.Headers.Add("Authorization", "Bearer " + token);
            }
            
            webRequest.Proxy.Credentials = CredentialCache.DefaultCredentials;
            webRequest.ContentType = "application/json; odata=verbose";
            webRequest.Method = "POST";

            // ContentLength must be set before GetRequestStream. With a zero-length body no stream
            // is opened, and the request is sent with Content-Length 0.
            webRequest.ContentLength = binary.Length;

            if (fieldsupdate)
            {
                webRequest.Headers["X-HTTP-Method"] = "MERGE";
                webRequest.Headers["IF-MATCH"] = "*";
            }

            if (!string.IsNullOrEmpty(formdigest))
            {
                // The form digest is required by SharePoint for write calls authenticated by
                // cookies. An empty digest means the header is simply left out.
                webRequest.Headers.Add("X-RequestDigest", formdigest);
            }

            if (binary.Length > 0)
            {
                using (Stream dataToWrite = webRequest.GetRequestStream())
                {
                    dataToWrite.Write(binary, 0, binary.Length);
                }
            }

            try
            {
                HttpWebResponse httpResponse = (HttpWebResponse)webRequest.GetResponse();
                if (httpResponse.StatusCode == HttpStatusCode.OK)
                {
                    using (Stream answer = httpResponse.GetResponseStream())
                    using (StreamReader readAnswer = new StreamReader(answer))
                    {
                        response = readAnswer.ReadToEnd();
                    }
                }
                else if (httpResponse.StatusCode == HttpStatusCode.NoContent)
                {
                    // 204 is reported as the text "NoContent", so callers can tell success without
                    // a body apart from the empty string returned for other 2xx codes.
                    response = httpResponse.StatusCode.ToString();
                }

                if (httpResponse != null)
                {
                    httpResponse.Close();
                }
            }
            catch (WebException ex)
            {
                SharePointLogger.Instance.Log("HttpPostRequest failed with a WebException", ex, ReportLevelType.Exception);
                // The endpoint length is logged because an overlong REST URL is one cause of
                // WebException here. The exception is then rethrown unchanged.
                SharePointLogger.Instance.Log(string.Format("Length of the rest endpoint \"{0}\" is {1}", weburi, weburi.ToString().Length), ex, ReportLevelType.Exception);
                throw;
            }
            catch (Exception ex)
            {
                SharePointLogger.Instance.Log("HttpPostRequest failed with unknown exception", ex, ReportLevelType.Exception);
                throw;
            }

            return response;
        }

        /// <summary>
        /// This method is used to get the HTTP Post Response for a given SharePoint Weburi Path
        /// </summary>
        /// <param name="credentials">WebRequest credentials</param>
        /// <param name="weburi">SharePoint weburi</param>
        /// <param name="binary">input data as byte array</param>
        /// <param name="formdigest">Form Digest as string</param>
        /// <param name="fieldsupdate">fieldsupdate parameter passed here. default set to false</param>
        /// <returns>Returns the http post response as string</returns>
        public static string HttpPostRequest(ICredentials credentials, Uri weburi, byte[] binary, string formdigest = "", bool fieldsupdate = false)
        {
            SharePointLogger.Instance.Log("HttpPostRequest", string.Format("Uri: {0}", weburi.AbsolutePath), ReportLevelType.Detail);

            string response = string.Empty;

            // The cookie cache is always bypassed for this credential-based POST, whatever the
            // caller wants.
            var authCookieContainer = GetAuthenticationCookies(credentials, weburi, bypassCookieCache: true);
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(weburi);
            webRequest.Accept = "application/json;odata=verbose";
            webRequest.Credentials = credentials;     // Needed to fix MM Desktop Issue#70: Issue in uploading file to any sharepoint online rooter folder
            webRequest.CookieContainer = authCookieContainer;
            webRequest.Proxy.Credentials = CredentialCache.DefaultCredentials;
            webRequest.ContentType = "application/json; odata=verbose";
            webRequest.Method = "POST";

            webRequest.ContentLength = binary.Length;

            if (fieldsupdate)
            {
                webRequest.Headers["X-HTTP-Method"] = "MERGE";
                webRequest.Headers["IF-MATCH"] = "*";
            }

            if (!string.IsNullOrEmpty(formdigest))
            {
                webRequest.Headers.Add("X-RequestDigest", formdigest);
            }

            if (binary.Length > 0)
            {
                using (Stream dataToWrite = webRequest.GetRequestStream())
                {
                    dataToWrite.Write(binary, 0, binary.Length);
                }
            }

            try
            {
                HttpWebResponse httpResponse = (HttpWebResponse)webRequest.GetResponse();
                if (httpResponse.StatusCode == HttpStatusCode.OK)
                {
                    Stream answer = httpResponse.GetResponseStream();
                    StreamReader readAnswer = new StreamReader(answer);
                    response = readAnswer.ReadToEnd();
                    readAnswer.Close();
                    answer.Close();
                }
                else if (httpResponse.StatusCode == HttpStatusCode.NoContent)
                {
                    response = httpResponse.StatusCode.ToString();
                }

                if (httpResponse != null)
                {
                    httpResponse.Close();
                }
            }
            catch (WebException ex)
            {
                SharePointLogger.Instance.Log("HttpPostRequest failed with a WebException", ex, ReportLevelType.Exception);
                SharePointLogger.Instance.Log(string.Format("Length of the rest endpoint \"{0}\" is {1}", weburi, weburi.ToString().Length), ex, ReportLevelType.Exception);
                throw;
            }
            catch (Exception ex)
            {
                SharePointLogger.Instance.Log("HttpPostRequest failed with unknown exception", ex, ReportLevelType.Exception);
                throw;
            }

            return response;
        }

        /// <summary>
        /// This method is used to delete item a URI
        /// </summary>
        /// <param name="credentials">WebRequest credentials</param>
        /// <param name="authTokenAsString">Authentication token string as string</param>
        /// <param name="weburi">SharePoint weburi</param>
        /// <param name="formdigest">Form Digest as string</param>
        /// <returns>Returns the http post response as string</returns>
        public static string DeleteItem(ICredentials credentials, string authTokenAsString, Uri weburi, string formdigest)
        {
            SharePointLogger.Instance.Log("HttpPostRequest", string.Format("Uri: {0}", weburi.AbsolutePath), ReportLevelType.Detail);

            string response = string.Empty;

            CookieContainer authCookieContainer = null;
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(weburi);
            webRequest.Accept = "application/json;odata=verbose";
            webRequest.Credentials = credentials;     // Needed to fix MM Desktop Issue#70: Issue in uploading file to any sharepoint online rooter folder

            // With a token, the cookie or bearer rule applies. Without one, the cookies come from
            // the credentials with the cache bypassed. Credentials are set on the request in every
            // case.
            if (!string.IsNullOrEmpty(authTokenAsString))
            {
                if (!UserSettings.EnableSharePointGraphAuthentication || weburi.Host.IndexOf("-my.sharepoint.com", StringComparison.OrdinalIgnoreCase) > 0)
                {
                    authCookieContainer = GetAuthenticationCookies(weburi, authTokenAsString);
                    webRequest.CookieContainer = authCookieContainer;
                }
                else
                {
                    string token = AuthenticationInfoProvider.Instance.GetAuthenticationInfo(weburi.Host, "sharepointgraph").AuthenticationTokenAsString;
                    webRequest.Headers.Add("Authorization", "Bearer " + token);
                }
            }
            else
            {
                authCookieContainer = GetAuthenticationCookies(credentials, weburi, bypassCookieCache: true);
                webRequest.CookieContainer = authCookieContainer;
            }
            
            webRequest.Proxy.Credentials = CredentialCache.DefaultCredentials;
            webRequest.ContentType = "application/json; odata=verbose";
            webRequest.Method = "POST";
            webRequest.ContentLength = 0;

            // DELETE is sent as a POST with an X-HTTP-Method override and an empty body. IF-MATCH
            // "*" deletes whatever the item's ETag is.
            webRequest.Headers["X-HTTP-Method"] = "DELETE";
            webRequest.Headers["IF-MATCH"] = "*";

            if (!string.IsNullOrEmpty(formdigest))
            {
                webRequest.Headers.Add("X-RequestDigest", formdigest);
            }

            try
            {
                HttpWebResponse httpResponse = (HttpWebResponse)webRequest.GetResponse();
                if (httpResponse.StatusCode == HttpStatusCode.OK)
                {
                    Stream answer = httpResponse.GetResponseStream();
                    StreamReader readAnswer = new StreamReader(answer);
                    response = readAnswer.ReadToEnd();
                    readAnswer.Close();
                    answer.Close();
                }
                else if (httpResponse.StatusCode == HttpStatusCode.NoContent)
                {
                    response = httpResponse.StatusCode.ToString();
                }

                if (httpResponse != null)
                {
                    httpResponse.Close();
                }
            }
            catch (WebException ex)
            {
                SharePointLogger.Instance.Log("HttpPostRequest failed with a WebException", ex, ReportLevelType.Exception);
                SharePointLogger.Instance.Log(string.Format("Length of the rest endpoint \"{0}\" is {1}", weburi, weburi.ToString().Length), ex, ReportLevelType.Exception);
                throw;
            }
            catch (Exception ex)
            {
                SharePointLogger.Instance.Log("HttpPostRequest failed with unknown exception", ex, ReportLevelType.Exception);
                throw;
            }

            return response;
        }

        /// <summary>
        /// This method is used to get the form digest value based on the context
        /// </summary>
        /// <param name="serverPath">Server path as string</param>
        /// <param name="credentials">Credentials as ICredentails</param>
        /// <returns>Return the form digest value as string</returns>
        internal static string GetFormDigest(string serverPath, ICredentials credentials)
        {
            Uri uri = new Uri(string.Format("{0}/_api/contextinfo", serverPath));

            string formDigest = string.Empty;

            byte[] bytes = new byte[0];

            // The contextinfo call is a POST with an empty body, which yields Content-Length 0 and
            // no request stream.
            string response = HttpPostRequest(credentials, uri, bytes);

            if (!string.IsNullOrEmpty(response))
            {
                // An empty response leaves formDigest empty. Later writes then go out without an
                // X-RequestDigest header.
                var jsonObject = (JObject)JsonConvert.DeserializeObject(response);
                List<JToken> results = jsonObject["d"].Children().ToList();
                foreach (JToken item in results)
                {
                    // Each child under "d" is read for FormDigestValue, and the last one wins. A
                    // child whose first token lacks the key throws NullReferenceException.
                    formDigest = item.First["FormDigestValue"].ToString();
                }
            }

            return formDigest;
        }

        /// <summary>
        /// This method is used to get the form digest value based on the context by passing parameters as server path and authentication string
        /// </summary>
        /// <param name="serverPath">Server path as string</param>
        /// <param name="authTokenAsString">Token string can used as authentication</param>
        /// <returns>Return the form digest value as string</returns>
        internal static string GetFormDigest(string serverPath, string authTokenAsString)
        {
            Uri uri = new Uri(string.Format("{0}/_api/contextinfo", serverPath));

            string formDigest = string.Empty;

            byte[] bytes = new byte[0];

            string response = HttpPostRequest(authTokenAsString, uri, bytes);

            if (!string.IsNullOrEmpty(response))
            {
                var jsonObject = (JObject)JsonConvert.DeserializeObject(response);
                List<JToken> results = jsonObject["d"].Children().ToList();
                foreach (JToken item in results)
                {
                    formDigest = item.First["FormDigestValue"].ToString();
                }
            }

            return formDigest;
        }

        /// <summary>
        /// This method is used to get authentication cookies. It sets the site to the SharePoint site
        /// and then sets the authentication cookie, which is returned. The authentication cookie is valid for 24 hours.
        /// </summary>
        /// <param name="webUri">Url for the Web site</param>
        /// <param name="authCookieAsString">Authentication token parameter is returned as string response by ADO</param>
        /// <returns>Return authentication container</returns>
        internal static CookieContainer GetAuthenticationCookies(Uri webUri, string authCookieAsString)
        {
            return SharePointUtility.GetCookieContainer(webUri, authCookieAsString);
        }


        /// <summary>
        /// Get the original sharepoint url by using the given folder path
        /// </summary>
        /// <param name="sharepointFolderPath">string</param>
        /// <returns>string</returns>
        public static string GetOriginalSharePointUrl(string sharepointFolderPath)
        {
            string encodedData = Convert.ToBase64String(Encoding.UTF8.GetBytes(sharepointFolderPath));
            string encodedURL = "u!" + encodedData.TrimEnd('=').Replace('/', '_').Replace('+', '-');

            // Make a GET request to the Microsoft Graph API
            string graphUrl = $@"https://graph.microsoft.com/v1.0/shares/{encodedURL}/driveItem";

            string token = AuthenticationInfoProvider.Instance.GetAuthenticationInfo(new Uri(sharepointFolderPath).Host, "graph").AuthenticationTokenAsString;

            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(graphUrl);
            webRequest.Method = "GET";
            webRequest.Headers.Add("Authorization", "Bearer " + token);
            webRequest.ContentType = "application/json";

            // Get the response
            using (var response = (HttpWebResponse)webRequest.GetResponse())
            using (var responseStream = response.GetResponseStream())
            using (var reader = new StreamReader(responseStream))
            {
                var jsonResponse = reader.ReadToEnd();

                // Returns null when the driveItem JSON has no webUrl. HTTP errors surface as
                // WebException.
                var webUrl = (string)JObject.Parse(jsonResponse)["webUrl"];

                return webUrl;
            }
        }

        public static string GetGraphToken(string host)
        {
            var authInfo = AuthenticationInfoProvider.Instance.GetAuthenticationInfo(host, "graph");
            // A null authentication record yields an empty token rather than an exception.
            if (authInfo == null) return string.Empty;

            return authInfo.AuthenticationTokenAsString;
        }

        /// <summary>
        /// Detects the "Share this folder" cross-site scenario where a consumer's personal
        /// OneDrive is shared into an owner's personal OneDrive. The shared content lives on
        /// the consumer's site (e.g. /personal/{user}) but, being shared
        /// INTO the owner's site, it is also reachable through a synthetic web on the owner's
        /// site carrying the owner's /personal/... path.
        /// </summary>
        public static bool IsCrossSitePersonalShare(string serverPath, string relativeFolderPath)
        {
            string ownerSegment = ExtractPersonalSiteSegment(serverPath);
            string itemSegment = ExtractPersonalSiteSegment(relativeFolderPath);

            // A cross-site share needs two things: a /personal/ segment in both paths, and
            // segments that differ ignoring case. A path with no /personal/ part, or the same user
            // on both sides, is never treated as cross-site.
            return !string.IsNullOrEmpty(ownerSegment)
                && !string.IsNullOrEmpty(itemSegment)
                && !string.Equals(ownerSegment, itemSegment, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Extracts the user segment from the first /personal/{user}/... occurrence in the path,
        /// e.g. ".../personal/{user}/Documents/..." => "{user}".
        /// Returns an empty string when no /personal/ segment is present.
        /// </summary>
        private static string ExtractPersonalSiteSegment(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }

            // The path is URL-decoded before matching, so "%2Fpersonal%2F" is found too. Only the
            // first /personal/ occurrence counts, and its segment runs up to the next '/'.
            string decoded = HttpUtility.UrlDecode(path);
            Match match = Regex.Match(decoded, @"/personal/([^/]+)", RegexOptions.IgnoreCase);
            if (!match.Success)
            {
                return string.Empty;
            }

            return match.Groups[1].Value;
        }

        /// <summary>
        /// Derives the owner personal site (server path and web server relative path) from the
        /// relative folder path of a cross-site share. The user segment is taken from the
        /// relative folder path's /personal/{user} segment and the host from the server path.
        /// Returns false when a derivation cannot be made.
        /// </summary>
        public static bool TryGetOwnerPersonalSite(string serverPath, string relativeFolderPath, out string ownerServerPath, out string ownerWebServerRelativePath)
        {
            ownerServerPath = string.Empty;
            ownerWebServerRelativePath = string.Empty;

            if (!IsCrossSitePersonalShare(serverPath, relativeFolderPath))
            {
                return false;
            }

            Uri serverUri;
            if (!Uri.TryCreate(serverPath, UriKind.Absolute, out serverUri))
            {
                return false;
            }

            string userSegment = ExtractPersonalSiteSegment(relativeFolderPath);

            // Guard against characters that are invalid in a SharePoint site path.
            if (!Regex.IsMatch(userSegment, @"^[A-Za-z0-9][A-Za-z0-9_.\-]*$"))
            {
                return false;
            }

            string normalizedUser = userSegment.ToLowerInvariant();
            ownerServerPath = serverUri.Scheme.ToLowerInvariant() + "://" + serverUri.Authority.ToLowerInvariant() + "/personal/" + normalizedUser;
            ownerWebServerRelativePath = "/personal/" + normalizedUser;

            return true;
        }

        /// <summary>
        /// If the given folder path is a "Share this folder" cross-site instance, corrects the
        /// server path and the document library / folder path in-place so the upload is routed
        /// to the owner's personal site and the library becomes the item-owning library;
        /// otherwise leaves the values untouched. Only corrects the whole-library path.
        /// </summary>
        public static bool TryCorrectFolderDetailsForCrossSitePersonalShare(ref string serverPath, ref string documentlibrary, ref string folderPath)
        {
            // Only a whole-library path, meaning one with an empty folderPath, is corrected. A
            // call that already carries a folder returns false and leaves every ref argument
            // untouched.
            if (!string.IsNullOrEmpty(folderPath))
            {
                return false;
            }

            string ownerServerPath;
            string ownerWebServerRelativePath;
            if (!TryGetOwnerPersonalSite(serverPath, documentlibrary, out ownerServerPath, out ownerWebServerRelativePath))
            {
                return false;
            }

            // Only applicable to Online (graph) sites.
            if (!IsOnlineSite(serverPath))
            {
                return false;
            }

            // From here on the method always returns true. If the library does not start with the
            // owner path, only serverPath changes and documentlibrary keeps its old value.
            serverPath = ownerServerPath;

            // Strip the owner personal site path prefix and promote the next segment
            // (the library that owns the item, e.g. "Documents") to the document library.
            if (documentlibrary.StartsWith(ownerWebServerRelativePath, StringComparison.InvariantCultureIgnoreCase))
            {
                // The remainder keeps its leading separator, which RemoveEmptyEntries then
                // discards. For example, "/personal/u/Documents/A/B" with owner path "/personal/u"
                // gives segments [Documents, A, B], so the library is "Documents" and the folder
                // is "A/B".
                string remainder = documentlibrary.Substring(ownerWebServerRelativePath.Length);
                string[] segments = remainder.Split(new[] { "\\", "/" }, StringSplitOptions.RemoveEmptyEntries);

                if (segments.Length > 1)
                {
                    documentlibrary = segments[0];
                    folderPath = string.Join("/", segments, 1, segments.Length - 1);
                }
                else
                {
                    // Only the library itself (e.g. ".../personal/{user}/Documents" with no
                    // subfolder). Keep folderPath empty so the upload targets the library root.
                    documentlibrary = remainder;
                    folderPath = string.Empty;
                }
            }

            return true;
        }

        /// <summary>
        /// Corrects the site / listUrl / folder used by the path-based upload endpoint for a
        /// "Share this folder" instance, routing it to the owner's personal site and the
        /// item-owning library.
        /// </summary>
        public static bool TryCorrectPathDetailsForCrossSitePersonalShare(string locationPath, ref string site, ref string listUrl, ref string folder)
        {
            Uri locationUri;
            if (!Uri.TryCreate(locationPath, UriKind.Absolute, out locationUri))
            {
                return false;
            }

            NameValueCollection query = HttpUtility.ParseQueryString(locationUri.Query);
            string idParam = query.Get("id");
            // An "id" query parameter, which ParseQueryString has already decoded, takes priority
            // over the URL path. This is because list-view links carry the folder in "id" rather
            // than in the path.
            string unescapedLocation = !string.IsNullOrEmpty(idParam)
                ? idParam
                : Uri.UnescapeDataString(locationUri.AbsolutePath);

            // Sharing links can be prefixed with a navigation type such as '/:f:/s'.
            // Strip it before extracting the personal site segment.
            unescapedLocation = Regex.Replace(unescapedLocation, @"^/:[A-Za-z]+:/[rs](?=/)", string.Empty, RegexOptions.IgnoreCase);

            string ownerServerPath;
            string ownerWebServerRelativePath;
            if (!TryGetOwnerPersonalSite(site, unescapedLocation, out ownerServerPath, out ownerWebServerRelativePath))
            {
                return false;
            }

            if (!IsOnlineSite(site))
            {
                return false;
            }

            // The location must lie below the owner personal site path.
            string ownerPrefix = ownerWebServerRelativePath + "/";
            // A trailing '/' is appended to the prefix so that "/personal/ab" does not match a
            // location under "/personal/abc". A location equal to the owner path with no library
            // part is rejected here.
            if (!unescapedLocation.StartsWith(ownerPrefix, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            // Everything after "/personal/{user}/" is split into a library name (the first
            // segment) and the rest. For example, "/personal/u/Documents/A/B" gives afterOwner
            // "Documents/A/B", libraryName "Documents", and folder "A/B" once the leading '/' is
            // stripped below.
            string afterOwner = unescapedLocation.Substring(ownerPrefix.Length);
            int slashIndex = afterOwner.IndexOf('/');
            string libraryName = slashIndex >= 0 ? afterOwner.Substring(0, slashIndex) : afterOwner;

            // Without a library segment there is nothing safe to correct.
            if (string.IsNullOrEmpty(libraryName))
            {
                return false;
            }

            // Point the upload at the owner's personal site and item-owning library.
            site = ownerServerPath;
            // listUrl is server-relative and is built from the owner web path plus the library.
            // For the example above it is "/personal/u/Documents".
            listUrl = ownerWebServerRelativePath + "/" + libraryName;
            folder = afterOwner.Substring(libraryName.Length);
            if (!string.IsNullOrEmpty(folder))
            {
                if (folder.StartsWith("\\") || folder.StartsWith("/"))
                {
                    folder = folder.Substring(1);
                }
            }

            return true;
        }

        /// <summary>
        /// Resolves a shared (sharing URL) driveItem via Microsoft Graph to obtain its driveId,
        /// item id, and web URL, so the item-owning library and folder can be identified.
        /// Returns false when the share cannot be resolved.
        /// </summary>
        public static bool TryGetSharedDriveItem(string sharingUrl, out string driveId, out string itemId, out string itemWebUrl)
        {
            driveId = string.Empty;
            itemId = string.Empty;
            itemWebUrl = string.Empty;

            try
            {
                string encodedData = Convert.ToBase64String(Encoding.UTF8.GetBytes(sharingUrl));
                string encodedURL = "u!" + encodedData.TrimEnd('=').Replace('/', '_').Replace('+', '-');
                string graphUrl = $@"https://graph.microsoft.com/v1.0/shares/{encodedURL}/driveItem?$select=id,webUrl,parentReference";

                // A missing Graph token for the host is reported as failure before any request.
                // Every other error, including HTTP errors, is caught and also gives false.
                string token = GetGraphToken(new Uri(sharingUrl).Host);
                if (string.IsNullOrEmpty(token))
                {
                    SharePointLogger.Instance.Log("TryGetSharedDriveItem: no graph token", sharingUrl, ReportLevelType.Exception);
                    return false;
                }

                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(graphUrl);
                webRequest.Method = "GET";
                webRequest.Headers.Add("Authorization", "Bearer " + token);
                webRequest.ContentType = "application/json";

                using (var response = (HttpWebResponse)webRequest.GetResponse())
                using (var responseStream = response.GetResponseStream())
                using (var reader = new StreamReader(responseStream))
                {
                    var driveItem = JObject.Parse(reader.ReadToEnd());
                    itemId = (string)driveItem["id"];
                    itemWebUrl = (string)driveItem["webUrl"];
                    driveId = (string)driveItem["parentReference"]?["driveId"];
                }

                // The share counts as resolved only when both driveId and itemId came back.
                // itemWebUrl can still be empty on a true result.
                bool resolved = !string.IsNullOrEmpty(driveId) && !string.IsNullOrEmpty(itemId);
                SharePointLogger.Instance.Log(resolved ? "Resolved shared driveItem" : "Shared driveItem resolution incomplete", $"driveId: {driveId}, itemId: {itemId}", resolved ? ReportLevelType.Detail : ReportLevelType.Warning);
                return resolved;
            }
            catch (Exception ex)
            {
                SharePointLogger.Instance.Log("Failed to resolve shared driveItem via Graph", ex, ReportLevelType.Exception);
                return false;
            }
        }


        /// <summary>
        /// This method is used to retrieve serverpath and relative folderpath of sharepoint <linktitle>
        /// </summary>
        /// <param name="sharepointFolderPath">sharepoint location path as string</param>
        /// <param name="sharePointCookieAsString">Sharepoint cookie</param>
        /// <param name="bypassCookieCache">bypass the cache while getting cookies</param>
        /// <param name="serverpath">serverpath as the output param will be returned back as string</param>
        /// <param name="relativefolderpath">relativefolderpath as the output param will be returned back as string</param>
        public static void RetrieveServerAndRelativeFolderPaths(string sharepointFolderPath, string sharePointCookieAsString, bool bypassCookieCache, out string serverpath, out string relativefolderpath)
        {
            string response = string.Empty;
            string responseWebUrl = string.Empty;

            response = PingForWebAbsoluteUrl(sharepointFolderPath, sharePointCookieAsString, bypassCookieCache, out responseWebUrl);
            serverpath = RetrieveServerPath(response, sharepointFolderPath);
            relativefolderpath = RetrieveRelativeFolderPath(sharepointFolderPath, serverpath, responseWebUrl);
        }

        /// <summary>
        /// This method is used to retrieve serverpath and relative folderpath of sharepoint <linktitle>
        /// </summary>
        /// <param name="sharepointFolderPath">sharepoint location path as string</param>
        /// <param name="credentials">network credentials</param>
        /// <param name="bypassCookieCache">bypass the cache while getting cookies</param>
        /// <param name="serverpath">serverpath as the output param will be returned back as string</param>
        /// <param name="relativefolderpath">relativefolderpath as the output param will be returned back as string</param>
        public static void RetrieveServerAndRelativeFolderPaths(string sharepointFolderPath, ICredentials credentials, bool bypassCookieCache, out string serverpath, out string relativefolderpath)
        {
            string response = string.Empty;
            string responseWebUrl = string.Empty;

            response = PingForWebAbsoluteUrl(sharepointFolderPath, credentials, bypassCookieCache, out responseWebUrl);
            serverpath = RetrieveServerPath(response, sharepointFolderPath);
            relativefolderpath = RetrieveRelativeFolderPath(sharepointFolderPath, serverpath, responseWebUrl);
        }

        /// <summary>
        /// Method to authenticate just by using network credentials
        /// </summary>
        /// <param name="sharepointServerPath">string</param>
        /// <returns>bool</returns>
        public static bool OnPremiseAuthentication(string sharepointServerPath)
        {
            bool credentialsAccepted = false;
            try
            {
                ICredentials credentials = CredentialCache.DefaultCredentials;

                Uri url = new Uri(sharepointServerPath);

                string responseWebURL = string.Empty;
                // The results are discarded. Success means that neither the request nor the
                // webAbsoluteUrl parse threw, and any exception yields false.
                string response = PingForWebAbsoluteUrl(sharepointServerPath, credentials, bypassCookieCache: true, responseWebUrl: out responseWebURL);
                string serverpath = RetrieveServerPath(response, sharepointServerPath);

                credentialsAccepted = true;
            }
            catch (Exception ex)
            {
                SharePointLogger.Instance.Log("Failed while trying to retrieve using network credentials", ex.ToString(), ReportLevelType.Exception);
            }

            return credentialsAccepted;
        }


        /// <summary>
        /// This method is used to retrieve serverpath and relative folderpath of sharepoint <linktitle>
        /// </summary>
        /// <param name="sharepointFolderPath">sharepoint location path as string</param>
        /// <param name="authTokenAsString">Sharepoint token string</param>
        /// <param name="bypassCookieCache">bypass the cache while getting cookies</param>
        /// <param name="serverpath">serverpath as the output param will be returned back as string</param>
        /// <param name="relativefolderpath">relativefolderpath as the output param will be returned back as string</param>
		/// <param name="webServerRelativePath">webServerRelativePath as the output param will be returned back as string</param>
        /// <param name="listId">listId as the output param will be returned back as string</param>
        public static void RetrieveServerAndRelativeFolderPaths(string sharepointFolderPath, string authTokenAsString, bool bypassCookieCache, out string serverpath, out string relativefolderpath, out string webServerRelativePath, out string listId)
        {
            SharePointSiteInfo siteInfo = null;

            // Have we got the site in our dictionary?
            if (sharePointSiteInfoDictionary.Any(siteInfoItem => siteInfoItem.Key == sharepointFolderPath))
            {
                // The cache is shared with GetSharepointPathInformation under the same keys. An
                // entry cached there holds Graph-derived values, and those are returned here in
                // place of REST-parsed ones.
                siteInfo = sharePointSiteInfoDictionary.Where(siteInfoItem => siteInfoItem.Key == sharepointFolderPath).First().Value;
            }

            if (siteInfo == null)
            {
                string responseWebUrl = string.Empty;

                string response = PingForWebAbsoluteUrl(sharepointFolderPath, authTokenAsString, bypassCookieCache, out responseWebUrl);

                siteInfo = new SharePointSiteInfo();
                siteInfo.ServerPath = RetrieveServerPath(response, sharepointFolderPath);
                siteInfo.RelativeFolderPath = RetrieveRelativeFolderPath(sharepointFolderPath, siteInfo.ServerPath, responseWebUrl);
                siteInfo.WebServerRelativePath = RetrieveWebServerRelativePath(response, sharepointFolderPath);
                // RetrieveFromRespone swallows a missing key, so ListId, ListUrl and ListTitle may
                // be cached as empty strings.
                siteInfo.ListId = RetrieveFromRespone(response, "listId");
				siteInfo.ListUrl = RetrieveFromRespone(response, "listUrl");
                siteInfo.ListTitle = RetrieveFromRespone(response, "listTitle");

                // Store the site information
                if (!sharePointSiteInfoDictionary.Any(siteInfoItem => siteInfoItem.Key == sharepointFolderPath))
                {
                    sharePointSiteInfoDictionary.Add(sharepointFolderPath, siteInfo);
                }
            }

            serverpath = siteInfo.ServerPath;
            // The Guid constructor throws FormatException when ListId is empty or not in Guid
            // form. RetrieveFromRespone returns an empty string when listId is missing, so a
            // response without it fails here rather than in the lookup.
            listId = new Guid(siteInfo.ListId).ToString();
            relativefolderpath = siteInfo.RelativeFolderPath;
            webServerRelativePath = siteInfo.WebServerRelativePath;
        }

        /// <summary>
        /// This method is used to retrieve serverpath and relative folderpath of sharepoint <linktitle>
        /// </summary>
        /// <param name="sharepointFolderPath">sharepoint location path as string</param>
        /// <param name="authTokenAsString">Sharepoint token string</param>
        /// <param name="bypassCookieCache">bypass the cache while getting cookies</param>
        /// <param name="serverpath">serverpath as the output param will be returned back as string</param>
        /// <param name="relativefolderpath">relativefolderpath as the output param will be returned back as string</param>
		/// <param name="webServerRelativePath">webServerRelativePath as the output param will be returned back as string</param>
        public static void RetrieveServerAndRelativeFolderPaths(string sharepointFolderPath, string authTokenAsString, bool bypassCookieCache, out string serverpath, out string relativefolderpath, out string webServerRelativePath)
        {
            SharePointSiteInfo siteInfo = null;

            // Have we got the site in our dictionary?
            if (sharePointSiteInfoDictionary.Any(siteInfoItem => siteInfoItem.Key == sharepointFolderPath))
            {
                siteInfo = sharePointSiteInfoDictionary.Where(siteInfoItem => siteInfoItem.Key == sharepointFolderPath).First().Value;
            }

            if (siteInfo == null)
            {
                string responseWebUrl = string.Empty;

                string response = PingForWebAbsoluteUrl(sharepointFolderPath, authTokenAsString, bypassCookieCache, out responseWebUrl);

                siteInfo = new SharePointSiteInfo();
                siteInfo.ServerPath = RetrieveServerPath(response, sharepointFolderPath);
                siteInfo.RelativeFolderPath = RetrieveRelativeFolderPath(sharepointFolderPath, siteInfo.ServerPath, responseWebUrl);
                siteInfo.WebServerRelativePath = RetrieveWebServerRelativePath(response, sharepointFolderPath);
                siteInfo.ListId = RetrieveFromRespone(response, "listId");
				siteInfo.ListUrl = RetrieveFromRespone(response, "listUrl");
                siteInfo.ListTitle = RetrieveFromRespone(response, "listTitle");

                // Store the site information
                if (!sharePointSiteInfoDictionary.Any(siteInfoItem => siteInfoItem.Key == sharepointFolderPath))
                {
                    sharePointSiteInfoDictionary.Add(sharepointFolderPath, siteInfo);
                }
            }

            serverpath = siteInfo.ServerPath;
            relativefolderpath = siteInfo.RelativeFolderPath;
            webServerRelativePath = siteInfo.WebServerRelativePath;
        }

        /// <summary>
        /// This method is used to retrieve serverpath and relative folderpath of sharepoint <linktitle>
        /// </summary>
        /// <param name="sharepointFolderPath">sharepoint location path as string</param>
        /// <param name="credentials">network credentials</param>
        /// <param name="bypassCookieCache">bypass the cache while getting cookies</param>
        /// <param name="serverpath">serverpath as the output param will be returned back as string</param>
        /// <param name="relativefolderpath">relativefolderpath as the output param will be returned back as string</param>
		/// <param name="webServerRelativePath">webServerRelativePath as the output param will be returned back as string</param>
        public static void RetrieveServerAndRelativeFolderPaths(string sharepointFolderPath, ICredentials credentials, bool bypassCookieCache, out string serverpath, out string relativefolderpath, out string webServerRelativePath)
        {
            SharePointSiteInfo siteInfo = null;

            // Have we got the site in our dictionary?
            if (sharePointSiteInfoDictionary.Any(siteInfoItem => siteInfoItem.Key == sharepointFolderPath))
            {
                siteInfo = sharePointSiteInfoDictionary.Where(siteInfoItem => siteInfoItem.Key == sharepointFolderPath).First().Value;
            }

            if (siteInfo == null)
            {
                string responseWebUrl = string.Empty;

                string response = PingForWebAbsoluteUrl(sharepointFolderPath, credentials, bypassCookieCache, out responseWebUrl);

                siteInfo = new SharePointSiteInfo();
                siteInfo.ServerPath = RetrieveServerPath(response, sharepointFolderPath);
                siteInfo.RelativeFolderPath = RetrieveRelativeFolderPath(sharepointFolderPath, siteInfo.ServerPath, responseWebUrl);
                siteInfo.WebServerRelativePath = RetrieveWebServerRelativePath(response, sharepointFolderPath);
                siteInfo.ListId = RetrieveFromRespone(response, "listId");
				siteInfo.ListUrl = RetrieveFromRespone(response, "listUrl");
				siteInfo.ListTitle = RetrieveFromRespone(response, "listTitle");

                // Store the site information
                if (!sharePointSiteInfoDictionary.Any(siteInfoItem => siteInfoItem.Key == sharepointFolderPath))
                {
                    sharePointSiteInfoDictionary.Add(sharepointFolderPath, siteInfo);
                }
            }

            serverpath = siteInfo.ServerPath;
            relativefolderpath = siteInfo.RelativeFolderPath;
            webServerRelativePath = siteInfo.WebServerRelativePath;
        }

        /// <summary>
        /// This method is used to retrieve the sharepoint folder details
        /// </summary>
        /// <param name="sharePointUrl">sharepoint URL as the input param is taken as a string</param>
        /// <param name="baseUrl">baseurl will be returned a out param as string</param>
        /// <param name="folders">folders will be returned a out param as string</param>
        public static void RetrieveSharePointFolderDetails(string sharePointUrl, out string baseUrl, out string folders)
        {
            baseUrl = string.Empty;
            folders = string.Empty;

            var decodedUrl = HttpUtility.UrlDecode(sharePointUrl);
            string localPath = string.Empty;
            var Url = new Uri(sharePointUrl);
            // For list-view links of the form ".../Forms/AllItems.aspx?id=...", the folder comes
            // from the decoded id value, and the URL is rebuilt as scheme + host + that id.
            if (sharePointUrl.Contains("id=") && sharePointUrl.Contains("/Forms/AllItems.aspx"))
            {
                localPath = HttpUtility.UrlDecode(HttpUtility.ParseQueryString(Url.Query).Get("id"));
                decodedUrl = Url.Scheme + "://" + Url.Host + localPath;
            }
            else
            {
                localPath = Url.LocalPath;
            }
            // The personal-site check comes first, because "my.sharepoint.com" hosts also contain
            // "sharepoint.com". Any other host returns with both outputs empty.
            if (sharePointUrl.Contains("my.sharepoint.com") 
                && !string.IsNullOrEmpty(localPath))
            {
                // Index 3 is the fourth non-empty path segment. For example,
                // "/personal/u/Documents/A" splits to [personal, u, Documents, A] and picks "A". A
                // local path with fewer than four segments (a library root) is the base itself.
                string[] segments = localPath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                if (segments.Length < 4)
                {
                    baseUrl = decodedUrl;
                    return;
                }

                string matchedSegment = segments[3];
                int index = decodedUrl.IndexOf(matchedSegment, StringComparison.OrdinalIgnoreCase);
                if (index >= 0)
                {
                    // baseUrl ends right after the matched segment, and folders is whatever
                    // follows it with leading '/' removed. The search is case-insensitive and
                    // stops at the first occurrence in the decoded URL.
                    baseUrl = decodedUrl.Substring(0, index + matchedSegment.Length);
                    folders = decodedUrl.Substring(index + matchedSegment.Length).TrimStart('/');
                    return;
                }
            }
            else if (sharePointUrl.Contains("sharepoint.com")
                && !string.IsNullOrEmpty(localPath))
            {
                var refinedSplitUrl = localPath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                // For "/sites/{site}/{library}/..." the third segment (the library) is used.
                // Otherwise the first segment is used. For example, "/sites/s/Shared/A" picks
                // "Shared". A path whose first segment lacks "sites" and has a single segment
                // picks that segment.
                int secondSegmentIndex = refinedSplitUrl[0].Contains("sites") ? 2 : 0;
                string secondSegment = refinedSplitUrl[secondSegmentIndex];
                int index = decodedUrl.IndexOf(secondSegment, StringComparison.OrdinalIgnoreCase);
                if (index >= 0)
                {
                    baseUrl = decodedUrl.Substring(0, index + secondSegment.Length);
                    folders = decodedUrl.Substring(index + secondSegment.Length).TrimStart('/');
                }
            }
        }

        /// <summary>
        /// This method is used to retrieve the sharepoint folder details
        /// </summary>
        /// <param name="sharepointFolderPath">sharepoint location path as the input param is taken as a string</param>
        /// <param name="serverPath">serverpath will be returned a out param as string</param>
        /// <param name="documentlibrary">documentlibrary will be returned a out param as string</param>
        /// <param name="folderPath">folderPath will be returned a out param as string</param>
        public static void RetrieveSharePointFolderDetails(string sharepointFolderPath, out string serverPath, out string documentlibrary, out string folderPath)
        {
            string response = string.Empty;
            string webRelativeUrlPattern = string.Empty;
            string authTokenAsString = string.Empty;
            SharePointSiteInfo siteInfo = null;

            // Have we got the site in our dictionary?
            if (sharePointSiteInfoDictionary.Any(siteInfoItem => siteInfoItem.Key == sharepointFolderPath))
            {
                siteInfo = sharePointSiteInfoDictionary.Where(siteInfoItem => siteInfoItem.Key == sharepointFolderPath).First().Value;
            }

            if (siteInfo == null)
            {
                if (Uploader.RetrieveDataUsingNetworkCredentials(sharepointFolderPath))
                {
                    // The second out value is the relative folder path, even though it is named
                    // response.
                    RetrieveServerAndRelativeFolderPaths(sharepointFolderPath, CredentialCache.DefaultCredentials, true, out serverPath, out response, out webRelativeUrlPattern);
                }
                else
                {
                    if (SharePointUtility.IsCredManagerEnabled)
                    {
                        Uploader.RetrieveDataUsingOnlineCredentials(sharepointFolderPath, out authTokenAsString);
                    }
                    else
                    {
                        SharePointOnlineCredentials credentials = null;
                        Uploader.RetrieveDataUsingOnlineCredentials(sharepointFolderPath, out credentials);

                        if (credentials != null)
                        {
                            // The second argument asks for a fresh cookie.
                            authTokenAsString = credentials.GetAuthenticationCookie(new Uri(sharepointFolderPath), true);
                        }
                    }

                    RetrieveServerAndRelativeFolderPaths(sharepointFolderPath, authTokenAsString, true, out serverPath, out response, out webRelativeUrlPattern);
                }
            }
            else
            {
                serverPath = siteInfo.ServerPath;
                response = siteInfo.RelativeFolderPath;
                webRelativeUrlPattern = siteInfo.WebServerRelativePath;
            }

            //TID 4791110 - Decode the server path, relative folder and WebServerRelativePath so that
            //sharepoint url paths containing special characters (%) resolve
            serverPath = System.Web.HttpUtility.UrlDecode(serverPath);
            response = HttpUtility.UrlDecode(response);
            webRelativeUrlPattern = HttpUtility.UrlDecode(webRelativeUrlPattern);

            // The web's server-relative path is removed from the folder path. The first remaining
            // segment is the library, and the rest is the folder. For example, "/sites/s/Docs/A/B"
            // with web "/sites/s" gives the library "Docs" and the folder "A/B".
            if (!string.IsNullOrEmpty(webRelativeUrlPattern) && !string.IsNullOrEmpty(response)
                    && response.StartsWith(webRelativeUrlPattern, StringComparison.InvariantCultureIgnoreCase))
            {
                // ex, need to match something like /documents for /sites/documents/_layouts/15/AllItems.aspx
                string subfolder = response.Substring(webRelativeUrlPattern.Length);

                string[] split = subfolder.Split(new[] { "\\", "/" }, StringSplitOptions.RemoveEmptyEntries);
                if (split.Length > 1)
                {
                    documentlibrary = split[0];
                    folderPath = string.Join("/", split, 1, split.Length - 1);
                    return;
                }

                // With one segment or none, the library is the raw remainder, which can keep its
                // leading '/'.
                documentlibrary = subfolder;
                folderPath = string.Empty;
                return;
            }

            // When the folder path does not sit under the web path, the whole folder path becomes
            // the library and the folder is empty.
            documentlibrary = response;
            folderPath = string.Empty;
        }
		

        /// <summary>
        /// This method is used to retrieve the sharepoint path details
        /// </summary>
        /// <param name="sharepointFolderPath">sharepoint location path as the input param is taken as a string</param>
        /// <param name="serverPath">serverpath will be returned a out param as string</param>
        /// <param name="listUrl">listUrl will be returned a out param as string</param>
        /// <param name="listTitle">listTitle will be returned a out param as string</param>
        /// <param name="folder">folder will be returned a out param as string</param>
        public static void RetrieveSharePointPathDetails(string sharepointFolderPath, out string serverPath, out string listUrl, out string listTitle, out string folder)
        {
            serverPath = string.Empty;
            listTitle = string.Empty;
            listUrl = string.Empty;
            folder = string.Empty;

            string response = string.Empty;
            string webRelativeUrlPattern = string.Empty;
            string authTokenAsString = string.Empty;
            SharePointSiteInfo siteInfo = null;

            // Have we got the site in our dictionary?
            if (sharePointSiteInfoDictionary.Any(siteInfoItem => siteInfoItem.Key == sharepointFolderPath))
            {
                siteInfo = sharePointSiteInfoDictionary.Where(siteInfoItem => siteInfoItem.Key == sharepointFolderPath).First().Value;
            }

            if (siteInfo == null)
            {
                if (Uploader.RetrieveDataUsingNetworkCredentials(sharepointFolderPath))
                {
                    RetrieveServerAndRelativeFolderPaths(sharepointFolderPath, CredentialCache.DefaultCredentials, true, out serverPath, out response, out webRelativeUrlPattern);
                }
                else
                {
                    if (SharePointUtility.IsCredManagerEnabled)
                    {
                        Uploader.RetrieveDataUsingOnlineCredentials(sharepointFolderPath, out authTokenAsString);
                    }
                    else
                    {
                        SharePointOnlineCredentials credentials = null;
                        Uploader.RetrieveDataUsingOnlineCredentials(sharepointFolderPath, out credentials);

                        if (credentials != null)
                        {
                            authTokenAsString = credentials.GetAuthenticationCookie(new Uri(sharepointFolderPath), true);
                        }
                    }

                    RetrieveServerAndRelativeFolderPaths(sharepointFolderPath, authTokenAsString, true, out serverPath, out response, out webRelativeUrlPattern);
                }

                // The lookup calls above add the entry to the cache, so it is read back to get
                // ListUrl and ListTitle, which those calls do not return.
                if (sharePointSiteInfoDictionary.Any(siteInfoItem => siteInfoItem.Key == sharepointFolderPath))
                {
                    siteInfo = sharePointSiteInfoDictionary.Where(siteInfoItem => siteInfoItem.Key == sharepointFolderPath).First().Value;
                }
            }

            // When the entry is still missing, every output stays empty.
            if (siteInfo != null)
            {
                serverPath = siteInfo.ServerPath;
                listUrl = siteInfo.ListUrl;
                listTitle = siteInfo.ListTitle;
                response = siteInfo.RelativeFolderPath;

                //TID 4791110 - Decode the server path, list url and relative folder so that
                //sharepoint url paths containing special characters (%) resolve
                serverPath = System.Web.HttpUtility.UrlDecode(serverPath);
                listUrl = System.Web.HttpUtility.UrlDecode(listUrl);
                response = HttpUtility.UrlDecode(response);

                if (!string.IsNullOrEmpty(listUrl) && !string.IsNullOrEmpty(response)
                    && response.StartsWith(listUrl, StringComparison.InvariantCultureIgnoreCase))
                {
                    // The folder is whatever follows the list URL. It is kept only when it starts
                    // with a separator, which is then removed.
                    folder = response.Substring(listUrl.Length);

                    if (!string.IsNullOrEmpty(folder) && (folder.StartsWith("\\") || folder.StartsWith("/")))
                    {
                        folder = folder.Substring(1);
                        return;
                    }

                    folder = string.Empty;
                }
                else
                {
                    // When the folder path does not start with the list URL, the folder is empty,
                    // and serverPath, listUrl and listTitle still hold their cached values.
                    folder = string.Empty;
                }
            }
        }

        /// <summary>
        /// This method is used to retrieve a ping response for sharepoint weburi using credentials
        /// </summary>
        /// <param name="sharepointFolderPath">sharepoint location path as string</param>
        /// <param name="authTokenAsString">Sharepoint token string</param>
        /// <param name="bypassCookieCache">bypass the cache while getting cookies</param>
        /// <param name="responseWebUrl">A WebUrl parameter can be returned as output param.</param>
        /// <returns>Returns the ping response</returns>
        private static string PingForWebAbsoluteUrl(string sharepointFolderPath, string authTokenAsString, bool bypassCookieCache, out string responseWebUrl)
        {
            responseWebUrl = string.Empty;
            string response = string.Empty;

            response = HttpGetRequest(authTokenAsString, new Uri(sharepointFolderPath), bypassCookieCache, out responseWebUrl);

            // An empty body is turned into ArgumentException rather than passed on to the regex
            // parsers.
            if (string.IsNullOrEmpty(response))
            {
                SharePointLogger.Instance.Log("Respone is empty", string.Format("{0}", sharepointFolderPath), ReportLevelType.Exception);
                throw new ArgumentException("Reponse is either null or empty", response);
            }

            // Personal-site pages sometimes come back without webAbsoluteUrl. In that case the
            // host root is requested too, and its response is used for links that live under the
            // root site's server path.
            if (response.IndexOf("webAbsoluteUrl", StringComparison.OrdinalIgnoreCase) < 0
                && sharepointFolderPath.IndexOf("-my.sharepoint.com", StringComparison.OrdinalIgnoreCase) > 0) //ticket 4885233.
            {
                Uri url = new Uri(sharepointFolderPath);
                string rootsiteUrlPath = url.Host;

                if (rootsiteUrlPath.IndexOf("-my.sharepoint.com", StringComparison.OrdinalIgnoreCase) > 0)
                {
                    if (!rootsiteUrlPath.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                    {
                        rootsiteUrlPath = "https://" + rootsiteUrlPath;
                    }

                    SharePointLogger.Instance.Log("webAbsoluteUrl does not exist. Trying in root response", rootsiteUrlPath, ReportLevelType.Warning);

                    string rootSiteResponseUrlPath = string.Empty;
                    string rootSiteResponse = HttpGetRequest(authTokenAsString, new Uri(rootsiteUrlPath), bypassCookieCache, out rootSiteResponseUrlPath);
                    // RetrieveServerPath throws if the root response also lacks webAbsoluteUrl, so
                    // this fallback never returns a response without the key.
                    string rootSiteServerPath = RetrieveServerPath(rootSiteResponse, sharepointFolderPath);

                    //for links that belong to the root site, the response is taken from the root site.
                    if (sharepointFolderPath.IndexOf(rootSiteServerPath, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        SharePointLogger.Instance.Log("Changed to the response from root", rootSiteResponseUrlPath, ReportLevelType.Detail);
                        response = rootSiteResponse;
                    }
                }
            }

            return response;
        }

        /// <summary>
        /// This method is used to retrieve a ping response for sharepoint weburi using credentials
        /// </summary>
        /// <param name="sharepointFolderPath">sharepoint location path as string</param>
        /// <param name="credentials">credentials</param>
        /// <param name="bypassCookieCache">bypass the cache while getting cookies</param>
        /// <param name="responseWebUrl">WebResponse url will be returned as output param.</param>
        /// <returns>Returns the ping response</returns>
        private static string PingForWebAbsoluteUrl(string sharepointFolderPath, ICredentials credentials, bool bypassCookieCache, out string responseWebUrl)
        {
            responseWebUrl = string.Empty;
            string response = string.Empty;

            try
            {
                Uri url = new Uri(sharepointFolderPath);
                string sharepointHost = url.Host;

                if (sharepointHost.IndexOf("-my.sharepoint.com", StringComparison.OrdinalIgnoreCase) > 0)
                {
                    if (!sharepointHost.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                    {
                        //An exception might occur if the direct 'sharepointFolderPath' is send without https based on whether https is
                        //enabled or not. Ex: It was switching to http which caused the exception even while webrequest url doesn't contain http*/
                        //Hence changed it to https by default for sharepoint online paths.
                        sharepointFolderPath = "https://" + sharepointHost;
                    }
                }

                response = HttpGetRequest(credentials, new Uri(sharepointFolderPath), bypassCookieCache, out responseWebUrl);
            }
            catch (Exception)
            {
                SharePointLogger.Instance.Log("Problem occured while trying HTTP GET on the given path ", string.Format("{0}", sharepointFolderPath), ReportLevelType.Exception);
                throw;
            }

            // An empty body, which also covers a non-200 success status, is turned into
            // ArgumentException, so callers never parse an empty response.
            if (string.IsNullOrEmpty(response)) //TID 4922540 - Sharepoint DotNet Onpremise UAT: Send to Sharepoint library folder not working after version upgrade
            {
                Pellenex.ValvaRo.SharePoint.Base.SharePointLogger.Instance.Log("Respone is empty", string.Format("{0}", sharepointFolderPath), ReportLevelType.Exception);
                throw new ArgumentException("Reponse is either null or empty", response);
            }

            return response;
        }

        /// <summary>
        /// This method is used to retrieve a serverpath of sharepoint <linktitle>
        /// </summary>
        /// <param name="response">sharepoint http response as string</param>
        /// <param name="sharepointFolderPath">sharepoint folderpath is taken as input string</param>
        /// <returns>Returns serverpath as string</returns>
        private static string RetrieveServerPath(string response, string sharepointFolderPath)
        {
            string serverPath = string.Empty;

            // In some accounts webAbsoluteUrl might also contain slash and quotes. Covered that as well.
            string patternToMatchFor = @"[\""]*webAbsoluteUrl[\""]*\:(.*?),";
            // The non-greedy group stops at the first comma after the key, so the value must be
            // followed by a comma in the response text. A value that itself contains a comma would
            // be cut short.
            Match MatchWebAbsUrl = Regex.Match(response, patternToMatchFor);

            // If we found the text, return it 
            if (MatchWebAbsUrl.Success)
            {
                string[] webAbsoluteUrlValue = MatchWebAbsUrl.Value.Replace(" ", "%20").Replace(@"\u002f", "/").Split(":".ToCharArray(), 2);

                if (webAbsoluteUrlValue.Length < 2)
                {
                    SharePointLogger.Instance.Log("webAbsoluteUrl value is either null or empty", string.Format("{0}", sharepointFolderPath), ReportLevelType.Exception);
                    throw new ArgumentException("webAbsoluteUrl value is either null or empty", sharepointFolderPath);
                }

                // Order matters. The trailing comma and outer quotes are removed first, and then
                // Regex.Unescape resolves the remaining backslash escapes. After that, backslashes
                // are turned into '/', and a leftover "%20" that came from a space after the colon
                // is dropped.
                serverPath = webAbsoluteUrlValue[1].TrimEnd(',');
                serverPath = serverPath.Trim("\"".ToCharArray());

                serverPath = Regex.Unescape(serverPath); // https://msdn.microsoft.com/en-us/library/365hk6a4(v=vs.110).aspx 
                serverPath = serverPath.Replace('\\', '/');
                serverPath = serverPath.Trim();

                if (serverPath.StartsWith("%20"))
                {
                    serverPath = serverPath.Substring(3);     // Trim %20 at the start
                }

                // A quote can survive when whitespace sat before it, because the earlier Trim of
                // '"' ran before the whitespace Trim. This removes one such leading quote.
                serverPath = serverPath.StartsWith("\"") ? serverPath.Trim().Substring(1) : serverPath; // ticket #5161593
            }
            else
            {
                // A response without webAbsoluteUrl is treated as a failure, and the error reaches
                // every RetrieveServerAndRelativeFolderPaths caller.
                SharePointLogger.Instance.Log("Response does not contain webAbsoluteUrl", string.Format("{0}", sharepointFolderPath), ReportLevelType.Exception);
                throw new ArgumentException("Response does not contain webAbsoluteUrl", sharepointFolderPath);
            }

            SharePointLogger.Instance.Log("Retrieved server path", string.Format("{0}", serverPath), ReportLevelType.Detail);

            return serverPath;
        }

        /// <summary>
        /// To retrieve the string value with the parameter.
        /// </summary>
        /// <param name="response">Response is returned as string value</param>
        /// <param name="parameter">Parameter is taken as a string</param>
        /// <returns>Returns string</returns>
        private static string RetrieveFromRespone(string response, string parameter)
        {
            string value = string.Empty;
            // slashes are included in the pattern to cover different variations.
            try
            {
                // This uses the same key:value extraction as RetrieveServerPath, but for any key.
                // Unlike that method, a missing key is logged and swallowed, and an empty string
                // is returned.
                string patternToMatchFor = @"[\""]*" + parameter + @"[\""]*\:(.*?),";
                Match MatchWebRelativePath = Regex.Match(response, patternToMatchFor);

                if (MatchWebRelativePath.Success)
                {
                    string[] webRelativeUrlPatternValue = MatchWebRelativePath.Value.Replace(@"\u002f", "/").Split(":".ToCharArray(), 2);
                    if (webRelativeUrlPatternValue.Length < 2)
                    {
                        throw new ArgumentException($"{parameter} value is either null or empty");
                    }

                    value = webRelativeUrlPatternValue[1].TrimEnd(',');
                    value = value.Trim("\"".ToCharArray());

                    value = Regex.Unescape(value); // https://msdn.microsoft.com/en-us/library/365hk6a4(v=vs.110).aspx 
                    value = value.Replace('\\', '/');
                    value = value.Trim();

                    if (value.StartsWith("%20"))
                    {
                        value = value.Substring(3);     // Trim %20 at the start
                    }

                    // This removes a leading quote left over after the whitespace trim, as in
                    // RetrieveServerPath.
                    value = value.StartsWith("\"") ? value.Trim().Substring(1) : value;
                }
                else
                {
                    throw new ArgumentException("Response does not contain" + parameter);
                }
            }
            catch (Exception ex)
            {
                SharePointLogger.Instance.Log("Response does not contain parameter: " + parameter, ex, ReportLevelType.Exception);
            }
            return value;
        }
        
        /// <summary>
        /// Check for any 'query parameter' which is equal to the supplied 'patternToMatchFor'
        /// </summary>
        /// <param name="url">string</param>
        /// <param name="patternToMatchFor">string</param>
        /// <returns>string</returns>
        private static string CheckIfQueryParameterExists(string url, string patternToMatchFor)
        {
            Uri uri = new Uri(url);
            var queryParameters = HttpUtility.ParseQueryString(uri.Query.Replace("?", string.Empty));

            if (queryParameters != null && queryParameters.Count > 0)
            {
                var allParams = queryParameters.Keys.Cast<string>();
                if (allParams == null || !allParams.Any())
                {
                    return null;
                }

                // Keys are lowercased before comparison, so patternToMatchFor must itself be
                // lowercase. Null keys, which come from values that have no name, are skipped.
                var foundParam = allParams.Where(param => param != null && param.ToLower() == patternToMatchFor).FirstOrDefault();

                if (!string.IsNullOrEmpty(foundParam) && !string.IsNullOrEmpty(queryParameters[foundParam]))
                {
                    // ParseQueryString has already decoded the value, so it is escaped again. For
                    // example, "/a b" is returned as "%2Fa%20b".
                    return Uri.EscapeDataString(queryParameters[foundParam]);
                }
            }
            
            return null;
        }

        /// <summary>
        /// This method is used to retrieve a sharepoint relative folderpath to choose a subfolder inside a document library
        /// </summary>
        /// <param name="sharepointFolderPath">sharepoint location path as string</param>
        /// <param name="serverpath">serveroath as string</param>
        /// <param name="responseWebUrl">Webresponse url as string</param>
        /// <returns>This method returns relative folder path as string</returns>
        private static string RetrieveRelativeFolderPath(string sharepointFolderPath, string serverpath, string responseWebUrl)
        {
            // RetrieveRelativeFolder feeds its input to new Uri, so a non-absolute string here
            // throws UriFormatException.
            var relativefolderpath = RetrieveRelativeFolder(sharepointFolderPath, serverpath);

            // When the link itself gives no folder, the response URL after any redirect is tried
            // next. When neither gives one, ArgumentException is thrown rather than an empty path
            // being returned.
            if (string.IsNullOrEmpty(relativefolderpath))
            {
                relativefolderpath = RetrieveRelativeFolder(responseWebUrl, serverpath);
            }

            if (string.IsNullOrEmpty(relativefolderpath))
            {
                SharePointLogger.Instance.Log("Not able to determine relativefolder from the given SharePoint path", string.Format("{0}", sharepointFolderPath), ReportLevelType.Exception);
                throw new ArgumentException("Not able to determine relativefolder from the given SharePoint path", sharepointFolderPath);
            }

            SharePointLogger.Instance.Log("Retrieved relative folder path", string.Format("{0}", relativefolderpath), ReportLevelType.Detail);

            return relativefolderpath;
        }

        /// <summary>
        /// This method is used to retrieve a sharepoint relative folder
        /// </summary>
        /// <param name="sharepointFolderPath">sharepoint folderpath taken as string</param>
        /// <param name="serverpath">server path as string</param>
        /// <returns>Returns relative folder path as string</returns>
        private static string RetrieveRelativeFolder(string sharepointFolderPath, string serverpath)
        {
            string relativefolderpath = string.Empty;
            string idPattern = @"RootFolder=([^&]*)";
            string idHashPattern = @"id=([^&]*)";
            string idPatternToMatchFor = @"id";
            string pattern = @"_layouts/15/(.*).aspx#/(.*)/Forms";
            // serverpath is placed into the pattern without escaping, so its regex metacharacters
            // such as '.' act as pattern syntax.
            string patternToMatchFor = serverpath + @"/(.*)/Forms/(.*).aspx";
            string idHashPatternForId = @"#id=([^&]*)";

            Match matchPattern = Regex.Match(sharepointFolderPath, idPattern);
            Match matchIdHashPattern = Regex.Match(sharepointFolderPath, idHashPattern);
            Match matchPattern1 = Regex.Match(sharepointFolderPath, pattern);
            Match matchPatternFor = Regex.Match(sharepointFolderPath, patternToMatchFor);
            string response = CheckIfQueryParameterExists(sharepointFolderPath, idPatternToMatchFor);

            if (matchPattern.Success)
            {
                relativefolderpath = matchPattern.Groups[1].ToString();
                relativefolderpath = relativefolderpath.TrimEnd('&');
            }
            else if(response != null)
            {
                relativefolderpath = response;
            }
            else if (matchPattern1.Success)
            {
                string originalValue = matchPattern1.Groups[2].ToString();
                // An empty captured folder name falls back to "Documents".
                relativefolderpath = string.IsNullOrEmpty(originalValue) ? "Documents" : originalValue;
            }
            else if (matchPatternFor.Success)
            {
                string originalValue = matchPatternFor.Groups[1].ToString();
                relativefolderpath = string.IsNullOrEmpty(originalValue) ? "Documents" : originalValue;
            }
            else if (sharepointFolderPath.IndexOf("-my.sharepoint.com", StringComparison.OrdinalIgnoreCase) > 0 
                && Regex.Match(sharepointFolderPath, idHashPatternForId).Success)
            {
                relativefolderpath = Regex.Match(sharepointFolderPath, idHashPatternForId).Groups[1].ToString();
                SharePointLogger.Instance.Log("Id hash pattern", relativefolderpath, ReportLevelType.Detail);
            }
            else if (Regex.IsMatch(sharepointFolderPath, "_layouts/15", RegexOptions.IgnoreCase) 
                && !Regex.IsMatch(sharepointFolderPath, "/Forms", RegexOptions.IgnoreCase)) //ticket #4994586.
            {
                // A "_layouts/15" link without "/Forms" is mapped to "Documents".
                relativefolderpath = "Documents";
            }

            return relativefolderpath;
        }

        /// <summary>
        /// This method is used to retrieve webserver relative path
        /// </summary>
        /// <param name="response">sharepoint http response as string</param>
        /// <param name="sharepointFolderPath">sharepoint path as string</param>
        /// <returns>Returns webserver relative path as string</returns>
        private static string RetrieveWebServerRelativePath(string response, string sharepointFolderPath)
        {
            string webRelativeUrlPattern = string.Empty;

            string patternToMatchFor = @"[\""]*webServerRelativeUrl[\""]*\:(.*?),";
            Match MatchWebRelativePath =Regex.Match(response, patternToMatchFor);

            if (MatchWebRelativePath.Success)
            {
                string[] webRelativeUrlPatternValue = MatchWebRelativePath.Value.Replace(" ", "%20").Split(":".ToCharArray(), 2);
                if (webRelativeUrlPatternValue.Length < 2)
                {
                    SharePointLogger.Instance.Log("webRelativeUrlPattern value is either null or empty", string.Format("{0}", sharepointFolderPath), ReportLevelType.Exception);
                    throw new ArgumentException("webRelativeUrlPattern value is either null or empty", sharepointFolderPath);
                }

                webRelativeUrlPattern = webRelativeUrlPatternValue[1].TrimEnd(',');
                webRelativeUrlPattern = webRelativeUrlPattern.Trim("\"".ToCharArray());

                // Added these to remove /n /t /r from the string...
                webRelativeUrlPattern = Regex.Unescape(webRelativeUrlPattern); // https://msdn.microsoft.com/en-us/library/365hk6a4(v=vs.110).aspx 
                webRelativeUrlPattern = webRelativeUrlPattern.Replace('\\', '/');
                webRelativeUrlPattern = webRelativeUrlPattern.Trim();

                if (webRelativeUrlPattern.StartsWith("%20"))
                {
                    webRelativeUrlPattern = webRelativeUrlPattern.Substring(3);         // Trim %20 at the start
                }

                // The leading-quote check runs on the trimmed value, so a quote preceded by
                // whitespace is also removed.
                webRelativeUrlPattern = webRelativeUrlPattern.Trim().StartsWith("\"") ? webRelativeUrlPattern.Trim().Substring(1) : webRelativeUrlPattern;
            }
            else
            {
                SharePointLogger.Instance.Log("Response doenot contain webRelativeUrlPattern", string.Format("{0}", sharepointFolderPath), ReportLevelType.Exception);
                throw new ArgumentException("Response doenot contain webRelativeUrlPattern", sharepointFolderPath);
            }

            SharePointLogger.Instance.Log("Retrieved webserver relative path", string.Format("{0}", webRelativeUrlPattern), ReportLevelType.Detail);

            return webRelativeUrlPattern;
        }


        /// <summary>
        /// This method is used to get authentication cookies. It sets the site to the SharePoint site
        /// and then sets the authentication token, which is returned. The authentication token is valid for 24 hours.
        /// </summary>
        /// <param name="webUri">Url for the Web site</param>
        /// <param name="credentials">Credentials</param>
        /// <param name="bypassCookieCache">Bypass the sharepoint cookie of the url</param>
        /// <returns>Return sharepoint configured authentication container (Normal or saml scenario based on user settings only)</returns>
        private static CookieContainer GetAuthenticationCookies(ICredentials credentials, Uri webUri, bool bypassCookieCache)
        {
            return SharePointCookieManager.GetCookie(webUri, credentials, bypassCookieCache);
        }
    }
}
