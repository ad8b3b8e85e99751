/*
 * Makes sure metadata columns exist on a SharePoint list by asking a remote service to create
 * them. The public CreateMetadataColumns gets a Graph token for the site host. The private
 * overload then looks up the service's API base, resolves the site ID from Microsoft Graph, and
 * posts key, token, site ID and list ID to the columns endpoint. The API base is kept in a static
 * field shared by every caller, so only the first call, or a call after a failed lookup, requests
 * it.
 */
using ValvaRo.Authentication;
using Microsoft.SharePoint.Client;
using System;
using System.Net;
using System.Text;
using System.Net.Http;
using System.Security;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Pellenex.Diagnostics;
using Microsoft.SharePoint.Client.Utilities;
using System.IO;
using System.Collections.Generic;
using Pellenex.ValvaRo.SharePoint.Base;
using Common.Registry;

namespace ValvaRo.SharePoint.REST
{
    public class CloudMetadataCreator
    {

        const string  DesktopLocationsSettingsAPIkey = "<API_KEY>";
        const string ValidateUserAPI = "https://application.cloudfiler.example/validateuser";
        /// <summary>
        /// Empty until GetAPIBase succeeds, then reused by every later call in the process.
        /// </summary>
        private static string metadataAPIBase = string.Empty;

        /// <summary>
        /// The out token is filled even when the status is not OK; only a true result means it is
        /// usable.
        /// </summary>
        public static bool Authenticate(string site, out string graphToken)
        {
            bool isSucceeded = false;
            Uri siteUri = new Uri(site);
            IAuthenticationInfo spAuthenticationInfo = AuthenticationInfoProvider.Instance.GetAuthenticationInfo(siteUri.Host, "graph");
            graphToken = spAuthenticationInfo.AuthenticationTokenAsString;
            if (spAuthenticationInfo.Status == AuthenticationInfoStatus.OK)
            {
                isSucceeded = true;
            }
            return isSucceeded;
        }

        /// <summary>
        /// Returns false without any request when no OK token is available for the site host.
        /// </summary>
        public static bool CreateMetadataColumns(string sitePath, string ListId)
        {
            
            if (Authenticate(sitePath, out string graphToken))
                return CreateMetadataColumns(sitePath, ListId, graphToken);
            return false;
        }

        private static bool CreateMetadataColumns(string sitePath, string ListId, string graphToken)
        {
            // This lookup sits outside the try below, so a GetAPIBase failure propagates to the
            // caller instead of returning false.
            if (string.IsNullOrEmpty(metadataAPIBase))
            {
                metadataAPIBase = GetAPIBase(graphToken); 
            }

            try
            {
                // Blocks on the async Graph call; an empty site ID from a non-OK answer is still
                // posted.
                string siteId = GetSiteIdAsync(sitePath, graphToken).Result;

                string postData = Newtonsoft.Json.JsonConvert.SerializeObject(new Dictionary<string, string>
                {
                    { "apiKey", DesktopLocationsSettingsAPIkey},
                    { "graphToken", graphToken},
                    { "siteId", siteId},
                    { "listId", ListId }
                });
               
                //POST request
                byte[] outbytes = Encoding.UTF8.GetBytes(postData);

                // The base is joined as is, so it must already end with '/' for this path to form
                // correctly.
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(metadataAPIBase + "api/createmetadatacolumns");
                webRequest.Accept = "application/json;odata=verbose";
                webRequest.ContentType = "application/json; odata=verbose";
                webRequest.Method = "POST";
                webRequest.ContentLength = outbytes.Length;
                using (Stream stream = webRequest.GetRequestStream())
                {
                    stream.Write(outbytes, 0, outbytes.Length);
                }

                // GetResponse throws WebException for error statuses, and the catch below turns
                // that into false. The branches here see 200, 201 and other non-error codes.
                using (HttpWebResponse response = (HttpWebResponse)webRequest.GetResponse())
                {
                    // 200 is taken to mean the columns already exist; the body is read and
                    // discarded.
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        Stream responseStream = response.GetResponseStream();
                        StreamReader readStream = new StreamReader(responseStream);
                        readStream.ReadToEnd();
                        readStream.Close();
                        responseStream.Close();
                        SharePointLogger.Instance.Log("Metadata columns exist already", string.Empty, ReportLevelType.INFO);
                        return true; //Columns exist already
                    }
                    else if (response.StatusCode == HttpStatusCode.Created)
                    {
                        // 201 means the service created them; both this and 200 count as success.
                        string statuscode = response.StatusCode.ToString();
                        SharePointLogger.Instance.Log("Metadata columns are created",statuscode,ReportLevelType.INFO);
                        
                        return true; //Created columns
                    }
                    else 
                    {
                        // Any other status that reaches here returns false.
                        string statuscode = response.StatusCode.ToString();
                        SharePointLogger.Instance.Log("Unable to create/get columns", statuscode, ReportLevelType.INFO);
                        return false;
                    }

                }
            }
            catch (WebException webEx)
            {
                SharePointLogger.Instance.Log("Createmetada columns failed with a WebException", webEx, ReportLevelType.ERROR);
            }
            catch (Exception ex)
            {
                SharePointLogger.Instance.Log("Createmetada columns failed with unknown exception", ex, ReportLevelType.ERROR);
            }
            // Reached only after a caught exception, so every failure inside the try ends as
            // false.
            return false;
        }


        /// <summary>
        /// Resolves the Graph site ID from the site URL's host and path, e.g. a site at path
        /// /sites/Legal is requested as sites/{host}:/sites/Legal. A non-OK answer gives an empty
        /// string, and a non-JSON body throws because it is parsed before the status check.
        /// </summary>
        private static async Task<string> GetSiteIdAsync(string sitePath,string accessToken)
        {
            using (HttpClient client = new HttpClient())
            {
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + accessToken);
                
                var siteUrl = new Uri(sitePath);
                // AbsolutePath of an absolute Uri already starts with '/', so the result has
                // exactly one leading slash either way.
                var path = siteUrl.AbsolutePath.StartsWith("/") ? siteUrl.AbsolutePath : $"/{siteUrl.AbsolutePath}";
                string graphUrl = $"https://graph.microsoft.com/v1.0/sites/{siteUrl.Host}:{path}";
                HttpResponseMessage response = await client.GetAsync(graphUrl);

                var responseString = await response.Content.ReadAsStringAsync();
                Newtonsoft.Json.Linq.JObject jGraphResponse = Newtonsoft.Json.Linq.JObject.Parse(responseString);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return jGraphResponse["id"].ToString();
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Posts key and token to the validation service and returns "apibase" from a 200 reply.
        /// Every failure is logged here and rethrown, so a failed request never yields a value.
        /// </summary>
        private static string GetAPIBase(string graphToken)
        {
            string returnValue = string.Empty;
            try
            {
                string postData = Newtonsoft.Json.JsonConvert.SerializeObject(new Dictionary<string, string>
                {
                    { "apiKey", DesktopLocationsSettingsAPIkey},
                    { "graphToken", graphToken}
                   
                });

                //POST request
                byte[] outbytes = Encoding.UTF8.GetBytes(postData);

                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(ValidateUserAPI);
                webRequest.Accept = "application/json;odata=verbose";
                webRequest.ContentType = "application/json; odata=verbose";
                webRequest.Method = "POST";
                webRequest.ContentLength = outbytes.Length;
                using (Stream stream = webRequest.GetRequestStream())
                {
                    stream.Write(outbytes, 0, outbytes.Length);
                }

                using (HttpWebResponse response = (HttpWebResponse)webRequest.GetResponse())
                {
                    string responseString = string.Empty;
                    using (Stream ss = response.GetResponseStream())
                    {
                        using (StreamReader readStream = new StreamReader(ss))
                        {
                            responseString = readStream.ReadToEnd();
                        }
                    }
                    // A non-OK status that reaches here needs a JSON body with an "error" field.
                    // The exception thrown for it is logged twice, here and again by the general
                    // catch.
                    Newtonsoft.Json.Linq.JObject jResponse = Newtonsoft.Json.Linq.JObject.Parse(responseString);
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        returnValue =  jResponse["apibase"].ToString();
                    }
                    else
                    {
                        var error = jResponse["error"].ToString();
                        SharePointLogger.Instance.Log("Error getting API base endpoint", error, ReportLevelType.ERROR);
                        throw new Exception(error);
                    }
                }
                SharePointLogger.Instance.Log("Retrieved API base", returnValue, ReportLevelType.INFO);
            }
            catch (WebException webEx)
            {
                SharePointLogger.Instance.Log("GetAPIBase failed with a WebException", webEx, ReportLevelType.ERROR);
                throw;
            }
            catch (Exception ex)
            {
                SharePointLogger.Instance.Log("GetAPIBase failed with unknown exception", ex, ReportLevelType.ERROR);
                throw;
            }
            return returnValue;
        }
    }
}
