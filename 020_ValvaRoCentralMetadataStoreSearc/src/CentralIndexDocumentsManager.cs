/*
 * Sends index documents to a central index service over HTTP. The first two constructors reduce a
 * tenant URL to its host and call GetValidatedUser to learn the API base URL, then build the
 * add-or-update endpoint from it. The third constructor takes that endpoint directly and skips
 * validation. AddOrUpdate wraps the documents in a request and hands it to Post. Post attaches a
 * freshly fetched bearer token, sends the JSON through the shared retrying HttpClient and blocks
 * until the reply is read and parsed, so every network call here is synchronous to the caller.
 */
using System;
using System.Collections.Generic;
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
    public class CentralIndexDocumentsManager
    {
        /// <summary>
        /// Shared by every instance; the retry handler sits between the client and the socket
        /// handler, so each send below can be attempted up to three times.
        /// </summary>
        private static HttpClient httpClient = new HttpClient(new HttpClientRetryHandler(new HttpClientHandler()));

        private readonly string centralIndexTenantUrl;
        private readonly string centralIndexBaseUrl;
        private readonly string documentsAddOrUpdateUrl;

        public CentralIndexDocumentsManager()
        {
            // Only the host part of the configured URL is kept, dropping scheme, port and path; it
            // must be assigned before GetCentralIndexBaseUrl runs, because GetValidatedUser looks
            // up the token by this host.
            this.centralIndexTenantUrl = new Uri(UserSettings.CentralIndexTenantUrl).Host;
            CentralIndexLogger.Instance.Log(@"CentralIndexTenantUrl", this.centralIndexTenantUrl);

            this.centralIndexBaseUrl = GetCentralIndexBaseUrl();
            CentralIndexLogger.Instance.Log(@"CentralIndexBaseUrl", this.centralIndexBaseUrl);
            // Reached only by an authorised user whose reply carries a blank base URL; an
            // unauthorised user has already thrown UnauthorizedAccessException.
            if (string.IsNullOrWhiteSpace(this.centralIndexBaseUrl))
            {
                throw new InvalidOperationException(@"CentralIndexBaseUrl is required");
            }

            this.documentsAddOrUpdateUrl = this.centralIndexBaseUrl + @"/documents/addorupdate";
        }

        public CentralIndexDocumentsManager(string ciTenantUrl)
        {
            this.centralIndexTenantUrl = new Uri(ciTenantUrl).Host;
            CentralIndexLogger.Instance.Log(@"CentralIndexTenantUrl", this.centralIndexTenantUrl);

            this.centralIndexBaseUrl = GetCentralIndexBaseUrl();
            CentralIndexLogger.Instance.Log(@"CentralIndexBaseUrl", this.centralIndexBaseUrl);
            if (string.IsNullOrWhiteSpace(this.centralIndexBaseUrl))
            {
                throw new InvalidOperationException(@"CentralIndexBaseUrl is required");
            }

            this.documentsAddOrUpdateUrl = this.centralIndexBaseUrl + @"/documents/addorupdate";
        }

        /// <summary>
        /// No validation call is made, so centralIndexBaseUrl stays null and documents are posted
        /// to the given URL exactly as passed.
        /// </summary>
        public CentralIndexDocumentsManager(string ciTenantUrl, string manualDocumentsAddOrUpdateUrl)
        {
            this.centralIndexTenantUrl = new Uri(ciTenantUrl).Host;
            CentralIndexLogger.Instance.Log(@"CentralIndexTenantUrl", this.centralIndexTenantUrl);

            this.documentsAddOrUpdateUrl = manualDocumentsAddOrUpdateUrl;
        }

        public void AddOrUpdate(List<IndexDocument> documents)
        {
            var request = new DocumentsAddOrUpdateRequest
            {
                Documents = documents
            };
            this.Post<DocumentsAddOrUpdateRequest, DocumentsAddOrUpdateResponse>(this.documentsAddOrUpdateUrl, request);
        }

        /// <summary>
        /// Null properties are left out of the JSON body. Task.Wait rethrows failures wrapped in
        /// AggregateException, and a non-success status still present after the retry handler gives
        /// up raises HttpRequestException from EnsureSuccessStatusCode.
        /// </summary>
        private U Post<T, U>(string url, T request)
           where T : Request
           where U : Response
        {
            var authenticationInfo = AuthenticationInfoProvider.Instance.GetAuthenticationInfo(this.centralIndexTenantUrl, @"graph");
            // The token is fetched on every call and attached to this request only.
            var authorizationHeader = new System.Net.Http.Headers.AuthenticationHeaderValue(@"Bearer", authenticationInfo.AuthenticationTokenAsString);

            string jsonString = JsonConvert.SerializeObject(request, Formatting.None, new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            });
            var httpContent = new StringContent(jsonString, Encoding.UTF8, @"application/json");
            var requestMessage = new HttpRequestMessage(HttpMethod.Post, url) { Content = httpContent };
            requestMessage.Headers.Authorization = authorizationHeader;
            var postResponseTask = Task.Run(() => httpClient.SendAsync(requestMessage));
            postResponseTask.Wait();

            var postResponse = postResponseTask.Result;
            postResponse.EnsureSuccessStatusCode();
            var postResponseContentTask = Task.Run(() => postResponse.Content.ReadAsStringAsync());
            postResponseContentTask.Wait();

            return JsonConvert.DeserializeObject<U>(postResponseContentTask.Result);
        }

        private string GetCentralIndexBaseUrl()
        {
            var response = this.GetValidatedUser();
            if (!response.authorised)
            {
                throw new UnauthorizedAccessException(@"User is not authorized");
            }

            return response.ciapibase;
        }

        /// <summary>
        /// The user token is handed to the request object that is serialized as the body, and no
        /// Authorization header is set on this call; the target is the validation URL from user
        /// settings.
        /// </summary>
        public MMO365ValidatedUser GetValidatedUser()
        {
            var authenticationInfo = AuthenticationInfoProvider.Instance.GetAuthenticationInfo(this.centralIndexTenantUrl, @"graph");
            var userToken = authenticationInfo.AuthenticationTokenAsString;

            var request = new MMO365ValidateUserRequest(@"<application-id>", userToken);
            string jsonString = JsonConvert.SerializeObject(request);
            var httpContent = new System.Net.Http.StringContent(jsonString, Encoding.UTF8, "application/json");
            var postResponseTask = Task.Run(() => httpClient.PostAsync(UserSettings.CentralMetadataStoreValidationUrl, httpContent));
            postResponseTask.Wait();

            var postResponse = postResponseTask.Result;
            var postResponseContentTask = Task.Run(() => postResponse.Content.ReadAsStringAsync());
            postResponseContentTask.Wait();
            var content = postResponseContentTask.Result;
            // The body is read before the status is checked so that a failed validation reports
            // both the status code and the server's text in the exception message.
            if (!postResponse.IsSuccessStatusCode)
            {
                throw new Exception($@"ValidateUser failed. Status:{postResponse.StatusCode}, Content:{content}");
            }

            return JsonConvert.DeserializeObject<MMO365ValidatedUser>(content);
        }
    }
}
