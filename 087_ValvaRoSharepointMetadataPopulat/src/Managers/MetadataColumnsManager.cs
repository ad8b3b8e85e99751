/*
 * Asks a remote service to create metadata columns on SharePoint lists and remembers, in memory,
 * which site and list pairs succeeded. Initialize must run first. It posts the API key and a Graph
 * token to the validation URL from the registry, then builds the create-columns endpoint from the
 * returned apibase. CreateColumns posts the key, a token, the site id and the list id to that
 * endpoint, and records the pair only after a success status, so callers can check Created to skip
 * lists already handled. Each request gets its token from the authentication provider, keyed by
 * the tenant URL's host.
 */
using ValvaRo.Authentication;
using ValvaRo.Sharepoint.MetadataPopulator.Models;
using ValvaRo.Sharepoint.MetadataPopulator.Models.Models;
using Newtonsoft.Json;
using Pellenex.Diagnostics;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace ValvaRo.Sharepoint.MetadataPopulator.Managers
{
    public class MetadataColumnsManager
    {
        private readonly HttpClient httpClient;
        private readonly string tenantUrl;
        private const string API_KEY = "YOUR_API_KEY";
        private readonly string validateUserApiUrl = global::Common.Registry.UserSettings.SharepointMetadataPopulatorValidationUrl;

        /// <summary>
        /// Set by Initialize; its apibase is the root of every later create-columns call.
        /// </summary>
        private MMO365ValidatedUserResponse validatedUser;
        /// <summary>
        /// Stays null until Initialize has run, so CreateColumns depends on Initialize being called
        /// first.
        /// </summary>
        private string createMetadataColumnsApiUrl;

        /// <summary>
        /// Records site and list pairs only for the life of this instance. Tuple equality compares
        /// items by value, so Created matches a newly built tuple with the same ids. A second
        /// CreateColumns for the same pair adds a duplicate entry but does not change Created's
        /// result.
        /// </summary>
        private readonly List<Tuple<string, string>> createdList = new List<Tuple<string, string>>();

        public MetadataColumnsManager(HttpClient httpClient, string tenantUrl)
        {
            this.httpClient = httpClient;
            this.tenantUrl = tenantUrl;
        }

        public async Task Initialize()
        {
            validatedUser = await GetValidatedUserResponse();
            Logger.Instance.Log("Validated user", JsonConvert.SerializeObject(validatedUser), ReportLevelType.Information);
            // Trimming trailing slashes avoids a double slash when the path is appended: an
            // apibase of "base/" or "base" both give "base/api/createmetadatacolumns".
            createMetadataColumnsApiUrl = $"{validatedUser.apibase.TrimEnd('/')}/api/createmetadatacolumns";
            Logger.Instance.Log("Obtained metadata columns creation api url", createMetadataColumnsApiUrl, ReportLevelType.Information);
        }

        public async Task CreateColumns(BatchFileInfo fileInfo)
        {
            string siteId = fileInfo.SiteId;
            string listId = fileInfo.ListId;
            string webUrl = fileInfo.WebUrl;
            Logger.Instance.Log("Creating metadata columns if they don't exist", $"siteId: {siteId}, listId: {listId}, webUrl: {webUrl}", ReportLevelType.Information);

            string access_token = GetAccessToken();

            CreateMetadataColumnsRequest createMetadataColumnsRequest = new CreateMetadataColumnsRequest(API_KEY, access_token, siteId, listId);
            StringContent stringContent = new StringContent(JsonConvert.SerializeObject(createMetadataColumnsRequest), Encoding.UTF8, "application/json");
            var response = await httpClient.PostAsync(createMetadataColumnsApiUrl, stringContent);
            string content = await response.Content.ReadAsStringAsync();
            // The body is read before the status is checked, but a non-success status throws here,
            // so the pair is never recorded and Created keeps returning false for it.
            response.EnsureSuccessStatusCode();

            createdList.Add(new Tuple<string, string>(siteId, listId));

            Logger.Instance.Log("Creating metadata columns if they didn't exist", $"siteId: {siteId}, listId: {listId}", ReportLevelType.Information);
        }

        public bool Created(string siteId, string listId)
        {
            // A linear search over the pairs; ids must match exactly, since string comparison is
            // case-sensitive.
            return createdList.Contains(new Tuple<string, string>(siteId, listId));
        }

        private async Task<MMO365ValidatedUserResponse> GetValidatedUserResponse()
        {
            string access_token = GetAccessToken();

            MMO365ValidateUserRequest validateUserRequest = new MMO365ValidateUserRequest(API_KEY, access_token);
            StringContent stringContent = new StringContent(JsonConvert.SerializeObject(validateUserRequest), Encoding.UTF8, "application/json");
            var response = await httpClient.PostAsync(validateUserApiUrl, stringContent);
            string content = await response.Content.ReadAsStringAsync();

            Logger.Instance.Log($"ValidateUser {response.IsSuccessStatusCode}", content, ReportLevelType.Information);
            // A failed validation throws with the status and body, which aborts Initialize and
            // leaves the endpoint URL unset.
            if (!response.IsSuccessStatusCode)
            {
                throw new Exception($"ValidateUser failed. StatusCode: {response.StatusCode}, Content: {content}");
            }

            return JsonConvert.DeserializeObject<MMO365ValidatedUserResponse>(content);
        }

        private string GetAccessToken()
        {
            // tenantUrl must be an absolute URI or this constructor throws; only its host is used
            // to look up the token.
            Uri uri = new Uri(tenantUrl);
            string domainDotCom = uri.Host;
            return AuthenticationInfoProvider.Instance.GetAuthenticationInfo(domainDotCom, "graph").AuthenticationTokenAsString;
        }
    }
}
