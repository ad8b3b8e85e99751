/*
 * Talks to the central metadata store's document API to query, page through and write document
 * records. The constructor first resolves the tenant host and validates the user to get the API
 * base URL. It then reads the ProjectWise identity, puts it on the shared HttpClient's default
 * headers and derives the five endpoint URLs. A caller gets a session key from SessionInitialize,
 * passes it to Query, Results and AddOrUpdate, and finally to SessionTerminate. Query yields a
 * count and a handle that Results uses to fetch pages, and every call goes through Post, which
 * blocks until the JSON reply is parsed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Common.Registry;
using ValvaRo.Authentication;
using ValvaRo.CentralMetadataStore.Models;
using Newtonsoft.Json;
using Pellenex.ProjectWise;

namespace ValvaRo.CentralMetadataStore.SearchUtilities
{
    public class DocumentsManager
    {
        /// <summary>
        /// Static and shared by every instance, so default headers set by one constructor apply to
        /// requests sent by all of them.
        /// </summary>
        private static HttpClient httpClient = new HttpClient(new HttpClientRetryHandler(new HttpClientHandler()));

        private readonly string centralMetadataStoreTenantSite;
        private readonly string centralMetadataStoreBaseUrl;
        private readonly string projectwiseIdentity;
        private readonly string documentsQueryUrl;
        private readonly string documentsResultsUrl;
        private readonly string documentsAddOrUpdateUrl;
        private readonly string sessionInitializeUrl;
        private readonly string sessionTerminateUrl;

        public DocumentsManager()
        {
            this.centralMetadataStoreTenantSite = new Uri(UserSettings.CentralMetadataStoreTenantSite).Host;
            Logger.Instance.Log(@"CentralMetadataStoreTenantSite", this.centralMetadataStoreTenantSite);

            // Needs centralMetadataStoreTenantSite already assigned, because GetValidatedUser
            // looks up the token by that host.
            this.centralMetadataStoreBaseUrl = GetCentralMetadataStoreBaseUrl();
            Logger.Instance.Log(@"CentralMetadataStoreBaseUrl", this.centralMetadataStoreBaseUrl);
            if (string.IsNullOrWhiteSpace(this.centralMetadataStoreBaseUrl))
            {
                throw new InvalidOperationException(@"CentralMetadataStoreBaseUrl is required");
            }

            // A blank identity stops construction before any endpoint URL is built.
            var pw = new ConnectClientAPI_MSIL();
            this.projectwiseIdentity = pw.GetDefaultUsername();
            Logger.Instance.Log(@"CentralMetadataStore Projectwise Identity", this.projectwiseIdentity);
            if (string.IsNullOrWhiteSpace(this.projectwiseIdentity))
            {
                throw new InvalidOperationException(@"CentralMetadataStore Projectwise Identity is required");
            }

            // Removing first keeps the header to a single value when several managers are
            // constructed; the identity of the most recently constructed instance is the one every
            // instance sends.
            httpClient.DefaultRequestHeaders.Remove(@"ValvaRo-Projectwise-Identity");
            httpClient.DefaultRequestHeaders.Add(@"ValvaRo-Projectwise-Identity", this.projectwiseIdentity);

            this.documentsQueryUrl = this.centralMetadataStoreBaseUrl + @"/documents/query";
            this.documentsResultsUrl = this.centralMetadataStoreBaseUrl + @"/documents/results";
            this.documentsAddOrUpdateUrl = this.centralMetadataStoreBaseUrl + @"/documents/addorupdate";
            this.sessionInitializeUrl = this.centralMetadataStoreBaseUrl + @"/session/initialize";
            this.sessionTerminateUrl = this.centralMetadataStoreBaseUrl + @"/session/terminate";
        }

        /// <summary>
        /// The returned key is what Query, Results, AddOrUpdate and SessionTerminate take as their
        /// sessionKey argument.
        /// </summary>
        public void SessionInitialize(out string sessionKey)
        {
            var request = new SessionInitializeRequest();
            var response = this.Post<SessionInitializeRequest, SessionInitializeResponse>(this.sessionInitializeUrl, request);
            sessionKey = response.SessionKey;
        }

        public void SessionTerminate(string sessionKey)
        {
            var request = new SessionTerminateRequest
            {
                SessionKey = sessionKey
            };
            // The response is not inspected; success means only that Post did not throw.
            var response = this.Post<SessionTerminateRequest, SessionTerminateResponse>(this.sessionTerminateUrl, request);
        }

        public void Query(string sessionKey, DateTime lastModifiedTime, IEnumerable<string> locations, out int count, out string handle)
        {
            var request = new DocumentsQueryRequest
            {
                SessionKey = sessionKey
            };
            // The time is formatted without conversion and the Z is a literal character, so the
            // text is labelled UTC whatever the DateTime's Kind; the invariant culture keeps the
            // colon separators fixed.
            request.Fields.StartLastWriteTime = lastModifiedTime.ToString(@"yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
            // Ascending LastWriteTime order returns the oldest matches first.
            request.Sort = new DocumentsQueryRequestSort
            {
                Column = @"LastWriteTime",
                Order = SortOrder.Ascending
            };
            // Copied into a list for serialization; a null locations argument throws
            // ArgumentNullException here.
            request.LocationFolderNames = locations.ToList();
            var response = this.Post<DocumentsQueryRequest, DocumentsQueryResponse>(this.documentsQueryUrl, request);
            count = response.Count;
            handle = response.Handle;
        }

        /// <summary>
        /// startIndex and maxCount are sent exactly as given, with no bounds check on this side;
        /// handle must come from a prior Query in the same session.
        /// </summary>
        public void Results(string sessionKey, string handle, int startIndex, int maxCount, out IEnumerable<IndexDocument> documents)
        {
            var request = new DocumentsResultsRequest
            {
                SessionKey = sessionKey,
                Handle = handle,
                StartIndex = startIndex,
                MaxCount = maxCount
            };
            var response = this.Post<DocumentsResultsRequest, DocumentsResultsResponseEx>(this.documentsResultsUrl, request);
            documents = response.Results;
        }

        public void AddOrUpdate(string sessionKey, List<IndexDocument> documents)
        {
            var request = new DocumentsAddOrUpdateRequest
            {
                SessionKey = sessionKey,
                Documents = documents
            };
            var response = this.Post<DocumentsAddOrUpdateRequest, DocumentsAddOrUpdateResponse>(this.documentsAddOrUpdateUrl, request);
        }

        /// <summary>
        /// Works the same way as the central index variant: a token is fetched per call, nulls are
        /// omitted from the JSON, blocking waits surface errors as AggregateException, and
        /// EnsureSuccessStatusCode runs after the retry handler has given up.
        /// </summary>
        private U Post<T, U>(string url, T request)
            where T : Request
            where U : Response
        {
            var authenticationInfo = AuthenticationInfoProvider.Instance.GetAuthenticationInfo(this.centralMetadataStoreTenantSite, @"graph");
            // The token is fetched on every call and attached to this request only.
            var authorizationHeader = new System.Net.Http.Headers.AuthenticationHeaderValue(@"Bearer", authenticationInfo.AuthenticationTokenAsString);

            string jsonString = JsonConvert.SerializeObject(request, Formatting.None, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                });
            var httpContent = new System.Net.Http.StringContent(jsonString, Encoding.UTF8, @"application/json");
            var requestMessage = new HttpRequestMessage(HttpMethod.Post, url) { Content = httpContent };
            requestMessage.Headers.Authorization = authorizationHeader;
            // Task.Run moves the send onto the thread pool before blocking, so the wait does not
            // depend on the calling thread's synchronization context.
            var postResponseTask = Task.Run(() => httpClient.SendAsync(requestMessage));
            postResponseTask.Wait();

            var postResponse = postResponseTask.Result;
            postResponse.EnsureSuccessStatusCode();
            var postResponseContentTask = Task.Run(() => postResponse.Content.ReadAsStringAsync());
            postResponseContentTask.Wait();

            return JsonConvert.DeserializeObject<U>(postResponseContentTask.Result);
        }

        private string GetCentralMetadataStoreBaseUrl()
        {
            var response = this.GetValidatedUser();
            // authorised false stops construction with UnauthorizedAccessException; otherwise
            // cmsapibase is returned even when blank, and the constructor rejects that case.
            if (!response.authorised)
            {
                throw new UnauthorizedAccessException(@"User is not authorized");
            }

            return response.cmsapibase;
        }

        public MMO365ValidatedUser GetValidatedUser()
        {
            var authenticationInfo = AuthenticationInfoProvider.Instance.GetAuthenticationInfo(this.centralMetadataStoreTenantSite, @"graph");
            var userToken = authenticationInfo.AuthenticationTokenAsString;

            var request = new MMO365ValidateUserRequest(@"<application-id>", userToken);
            string jsonString = JsonConvert.SerializeObject(request);
            var httpContent = new System.Net.Http.StringContent(jsonString, Encoding.UTF8, "application/json");
            var postResponseTask = Task.Run(() => httpClient.PostAsync(UserSettings.CentralMetadataStoreValidationUrl, httpContent));
            postResponseTask.Wait();

            var postResponse = postResponseTask.Result;
            // This throws before the body is read, so a failed validation reports only the status
            // and not the server's message.
            postResponse.EnsureSuccessStatusCode();
            var postResponseContentTask = Task.Run(() => postResponse.Content.ReadAsStringAsync());
            postResponseContentTask.Wait();

            return JsonConvert.DeserializeObject<MMO365ValidatedUser>(postResponseContentTask.Result);
        }
    }
}
