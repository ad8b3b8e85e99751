/*
 * Files one mail item into a SharePoint location through a remote filing service. FileItemAsync
 * parses a "Json:"-prefixed location and gets a Graph token for the site host. It then turns the
 * item's hex entry ID into a Graph REST ID and posts a filing request to an API base.
 * GetAPIEndPoint looks that base up once from the user-validation service and caches it in the
 * instance field. FileItem is the blocking wrapper that unwraps the task's exception.
 * FileItemAsync either returns true or throws; it never returns false.
 */
using Pellenex.Diagnostics;
using Common.Utilities;
using ValvaRo.Authentication;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Utilities;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Security;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Common.Registry;
using System.Net.Http.Headers;
using Pellenex.ValvaRo.SharePoint.Base;

namespace ValvaRo.SharePoint.REST
{
    public class CloudFiler
    {
        /// <summary>
        /// Cached API base; empty means not yet fetched. It is per instance, so each new CloudFiler
        /// makes the validation call again once.
        /// </summary>
        private string FilingAPIendpoint = string.Empty;

        const string APIKey = "<API_KEY>";
        const string ValidateUserAPI = "https://application.cloudfiler.example/validateuser";

        public CloudFiler()
        {
        }

        /// <summary>
        /// Reads the Graph token for the site's host from the shared provider. The out token is set
        /// even when the status is not OK, so only a true result means it is usable.
        /// </summary>
        public static bool Authenticate(string site,out string graphToken)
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
        /// Blocks on FileItemAsync. When the task faults it logs, then rethrows the first inner
        /// exception, so callers see for example the ArgumentException rather than an
        /// AggregateException.
        /// </summary>
        public bool FileItem(string locationPath, string itemEntryId, string afterFilingOption)
        {
            try
            {
                return FileItemAsync(locationPath, itemEntryId, afterFilingOption).Result;
            }catch (AggregateException ex)
            {
                SharePointLogger.Instance.Log("Exception in uploading file", ex, ReportLevelType.ERROR);

                if (ex.InnerException != null)
                    throw ex.InnerException;
                else
                    throw;
            }
        }


      
        /// <summary>
        /// Returns the cached base or fetches it. A fetch that throws leaves the field empty, so
        /// the next call tries again.
        /// </summary>
        public async Task<string> GetAPIEndPoint(string site,string token)
        {
            if (string.IsNullOrEmpty(FilingAPIendpoint))
                FilingAPIendpoint = await GetFilingAPIEndpointAsync(site, token);
            return FilingAPIendpoint;
        }

        public async Task<bool> FileItemAsync(string locationPath, string itemEntryId, string afterFilingOption)
        {
            bool returnValue = false;
            
            // The prefix check ignores case: "json:{...}" passes, a bare JSON string is rejected.
            if (!locationPath.StartsWith("Json:", StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Location path is not json protocol");

            SharePointLogger.Instance.Log("Uploading file using cloud filer", locationPath, ReportLevelType.INFO);

            //First remove the protocol identifer
            Regex protocolRegex = new Regex("Json:", RegexOptions.IgnoreCase);
            // The regex removes every case-insensitive "Json:" match before deserializing. Site,
            // Library_urn and Folder are then sent unchanged in the request body.
            JsonLocation jsonLocation = Newtonsoft.Json.JsonConvert.DeserializeObject<JsonLocation>(protocolRegex.Replace(locationPath, ""));
            string site = jsonLocation.Site;
            string docLib = jsonLocation.Library_urn;
            string folder = jsonLocation.Folder;

            string graphToken;
            // Site must be an absolute URI; only its host selects the token.
            if (!Authenticate(site,out graphToken))
                throw new Exception("Graph token is not available");

            // Gives an empty string when Graph does not answer OK or lists no matching source ID,
            // and that value is still placed in itemIds.
            string graphItemEntryId = await GetGraphEntryIdAsync(itemEntryId, graphToken);
            SharePointLogger.Instance.Log("Retrieved graph entry from mapi id", string.Empty, ReportLevelType.INFO);

           
            // Null or empty gives "subjectappend". "*DELETE" and "*MOVE", in any case, give the
            // two move values. Anything else keeps "nothing".
            string itemMovementOption = "nothing";
            if (string.IsNullOrEmpty(afterFilingOption))
                itemMovementOption = "subjectappend";
            else if (afterFilingOption.Equals("*DELETE", StringComparison.OrdinalIgnoreCase))
                itemMovementOption = "movetodeleteitems";
            else if (afterFilingOption.Equals("*MOVE", StringComparison.OrdinalIgnoreCase))
                itemMovementOption = "movefileditems";


            // The local offset in minutes is sent with its sign flipped, e.g. UTC+02:00 gives 120
            // and is sent as -120, while UTC-05:00 is sent as 300.
            DateTimeOffset date = DateTimeOffset.Now;
            double offset = date.Offset.TotalMinutes;
            offset = -offset;


            Newtonsoft.Json.Linq.JObject data = new Newtonsoft.Json.Linq.JObject();
            data.Add("apiVersion", 1);
            data.Add("apiKey", APIKey);
            data.Add("emailprotocol", "graph");
            data.Add("timezoneOffset", offset);
            data.Add("itemIds", Newtonsoft.Json.Linq.JToken.FromObject(new string[] { graphItemEntryId }));
            data.Add("graphToken", graphToken);
            data.Add("locationFolder", folder);
            data.Add("locationLibraryUrn", docLib);
            data.Add("locationSite", site);
            data.Add("afterFiling", itemMovementOption);


            // Resolved after the body is built but before posting; an empty base is logged and
            // thrown.
            string cloudApiEndpoint = await GetAPIEndPoint(site,graphToken);
            if(string.IsNullOrEmpty(cloudApiEndpoint))
            {
                SharePointLogger.Instance.Log("Error getting Cloud filer API endpoint", string.Empty, ReportLevelType.ERROR);
                throw new Exception("Error getting Cloud filer API endpoint"); 
            }

            // Ensures a trailing slash so "api/file" joins as a path segment, e.g. a base ending
            // in "/v1" becomes ".../v1/api/file".
            cloudApiEndpoint = cloudApiEndpoint.EndsWith("/") ? cloudApiEndpoint : $"{cloudApiEndpoint}/";
            using (HttpClient client = new HttpClient())
            {
                // Sets the process-wide ServicePointManager protocol to TLS 1.2 before posting,
                // which affects every later connection in the process.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                var fileApiUrl = $"{cloudApiEndpoint}api/file";
                var content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(data), System.Text.Encoding.UTF8, "application/json");
                HttpResponseMessage response = await client.PostAsync(fileApiUrl, content);
                var responseString = await response.Content.ReadAsStringAsync();
                // Only 200 counts as success; any other status, including other 2xx codes, goes to
                // the error branch.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    SharePointLogger.Instance.Log("Uploaded file using Cloud filer", string.Empty, ReportLevelType.ERROR);
                    returnValue = true;
                }
                else
                {
                    // Expects a JSON body with a non-empty "errors" array and uses the first
                    // entry's "error" text in the thrown message. A body of another shape makes
                    // the parsing or indexing throw instead.
                    var json = Newtonsoft.Json.Linq.JObject.Parse(responseString);
                    var errObjs = json["errors"];
                    var errMessage = errObjs[0]["error"].ToString();
                    var context = errObjs[0]["context"].ToString();

                    SharePointLogger.Instance.Log("Error uploading file using Cloud filer", responseString, ReportLevelType.ERROR);
                    throw new Exception($"Error filing email using cloud filer: {errMessage}");
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Translates a hex-encoded Exchange entry ID into a REST ID with Microsoft Graph
        /// translateExchangeIds. It returns the targetId of the response entry whose sourceId
        /// equals the sent ID, compared without regard to case.
        /// </summary>
        private async Task<string> GetGraphEntryIdAsync(string itemEntryId, string accessToken)
        {
            using (HttpClient client = new HttpClient())
            {
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + accessToken);
                Newtonsoft.Json.Linq.JObject data = new Newtonsoft.Json.Linq.JObject();
                // The hex is turned into base64 and then made URL-safe: '+' becomes '-', '/'
                // becomes '_', and trailing '=' are dropped. For example, hex "0A0B" gives the
                // bytes 0A 0B and base64 "Cgs=".
                var base64EntryId = HexString2B64String(itemEntryId);
                var urlsafeEncoded = base64EntryId.Replace('+', '-').Replace('/', '_').TrimEnd('=');

                // The count of trimmed '=' signs (0, 1 or 2) is appended, so "Cgs=" is sent as
                // "Cgs1"; with no padding nothing is added.
                int equalsRemoved = base64EntryId.Length - urlsafeEncoded.Length;
                var equals = equalsRemoved > 0 ? equalsRemoved.ToString() : string.Empty;
                urlsafeEncoded = $"{urlsafeEncoded}{equals}";
                data.Add("inputIds", Newtonsoft.Json.Linq.JToken.FromObject(new string[] { urlsafeEncoded }));
                data.Add("sourceIdType", "entryId");
                data.Add("targetIdType", "restId");
                var content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(data), System.Text.Encoding.UTF8, "application/json");
                string graphUrl = "https://graph.microsoft.com/v1.0/me/translateExchangeIds";
                HttpResponseMessage response = await client.PostAsync(graphUrl, content);

                var responseString = await response.Content.ReadAsStringAsync();
                // The body is parsed before the status check, so a non-JSON reply throws here
                // whatever the status.
                Newtonsoft.Json.Linq.JObject jGraphResponse = Newtonsoft.Json.Linq.JObject.Parse(responseString);
           
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var restValues = Newtonsoft.Json.Linq.JArray.Parse(jGraphResponse["value"].ToString());
                    foreach (var token in restValues)
                    {
                        var graphResponseSourceId = token["sourceId"].ToString();
                        if (urlsafeEncoded.Equals(graphResponseSourceId, StringComparison.OrdinalIgnoreCase))
                            return token["targetId"].ToString();
                    }
                    // An OK reply with no matching sourceId gives an empty string.
                    return string.Empty;
                 }
            }
            // A non-OK status also gives an empty string rather than an exception.
            return string.Empty;
        }

        public static string HexString2B64String(string input)
        {
            return Convert.ToBase64String(HexStringToByteArray(input));
        }

        /// <summary>
        /// Reads two hex digits per byte, e.g. "0aFF" gives { 0x0A, 0xFF }. An odd trailing digit
        /// is ignored because the length is halved by integer division. A pair that is not hex
        /// makes Convert.ToByte throw FormatException.
        /// </summary>
        public static byte[] HexStringToByteArray(string inputHex)
        {
            byte[] resultantArray = new byte[inputHex.Length / 2];
            for (int i = 0; i < resultantArray.Length; i++)
            {
                resultantArray[i] = System.Convert.ToByte(inputHex.Substring(i * 2, 2), 16);
            }
            return resultantArray;
        }

        /// <summary>
        /// Posts the API key and Graph token to the validation service and caches "apibase" from a
        /// 200 reply; any other status logs and throws the reply's "error" text. When a value is
        /// already cached it is returned without a request.
        /// </summary>
        public async Task<string> GetFilingAPIEndpointAsync(string site,string graphToken)
        {
            if (!string.IsNullOrEmpty(FilingAPIendpoint))
                return FilingAPIendpoint;

            using (HttpClient client = new HttpClient())
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                var data = new Dictionary<string, string>
                {
                    { "apiKey", APIKey},
                    { "graphToken", graphToken}
                };
                
                var content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(data), System.Text.Encoding.UTF8, "application/json");
                HttpResponseMessage response = await client.PostAsync(ValidateUserAPI, content);
                var responseString = await response.Content.ReadAsStringAsync();
                // Parsed before the status check, so both branches need a JSON body.
                Newtonsoft.Json.Linq.JObject jResponse = Newtonsoft.Json.Linq.JObject.Parse(responseString);
                if (response.StatusCode == HttpStatusCode.OK)
                {   
                    FilingAPIendpoint = jResponse["apibase"].ToString();
                }
                else
                {
                    var error = jResponse["error"].ToString();
                    SharePointLogger.Instance.Log("Error getting Cloud filer API endpoint", error, ReportLevelType.ERROR);
                    throw new Exception(error);
                }
            }
            return FilingAPIendpoint;
        }
    }
}
