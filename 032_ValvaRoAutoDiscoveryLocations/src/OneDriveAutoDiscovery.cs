using ValvaRo.Authentication;
using Common.Registry;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using UserSettings = Common.Registry.UserSettings;
using ChildrenQuery = Microsoft.Kiota.Abstractions.RequestConfiguration<Microsoft.Graph.Drives.Item.Items.Item.Children.ChildrenRequestBuilder.ChildrenRequestBuilderGetQueryParameters>;
using ServiceException = Microsoft.Graph.Models.ODataErrors.ODataError;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Net.Http;

namespace ValvaRo.AutoDiscoveryLocations
{
    public class OneDriveAutoDiscovery : AutoDiscoveryBase
    {
        public OneDriveAutoDiscovery() : base(Protocol.OneDrive)
        {
            ResolveCollectionsUpdateRule(global::Common.Registry.UserSettings.OneDriveAutoDiscoveryCollectionsUpdateRule, "OneDriveAutoDiscoveryCollectionsUpdateRule", global::Common.Registry.UserSettings.AutoDiscoveryCollectionsUpdateRule);
            ResolveLocationsUpdateRule(global::Common.Registry.UserSettings.OneDriveAutoDiscoveryLocationsUpdateRule, "OneDriveAutoDiscoveryLocationsUpdateRule", global::Common.Registry.UserSettings.AutoDiscoveryLocationsUpdateRule);
        }

        public override bool IsDiscoveryEnabled()
        {
            return UserSettings.DiscoverOneDriveLocations;
        }

        /// <summary>
        /// Builds one collection per distinct tenant in the comma-separated setting; a tenant
        /// without a token is logged and skipped.
        /// </summary>
        public override IEnumerable<Collection> GetCollections()
        {
            List<Collection> collections = new List<Collection>();

            foreach (var oneDriveTenantSite in UserSettings.TenantSiteForSharePointBrowser.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries).Distinct().ToArray())
            {
                // Each entry must be an absolute URI, or the constructor throws and stops the
                // whole loop.
                Uri oneDriveTenantSiteURI = new Uri(oneDriveTenantSite);

                // The tenant host selects which stored Graph credentials to use.
                var credentialSourceName = oneDriveTenantSiteURI.Host;

                AutoDiscoveryLocationsLogger.Instance.Log("OneDrive tenants", oneDriveTenantSite);
                string graphToken = GetOneDriveGraphToken(credentialSourceName);

                if (string.IsNullOrEmpty(graphToken))
                {
                    AutoDiscoveryLocationsLogger.Instance.Log("Failed to get Graph Authenication token for OneDrive", credentialSourceName, Pellenex.Diagnostics.ReportLevelType.PARAMETER_EXCEPTION);
                }
                else
                {
                    // Blocking wait. GetCollectionsAsync catches its own errors, so a failed
                    // tenant adds nothing rather than throwing.
                    collections.AddRange(GetCollectionsAsync(graphToken).Result);
                }
            }

            return collections;
        }

        /// <summary>
        /// Returns string of OneDrive personal sharepoint url.
        /// </summary>
        /// <returns> Returns string of OneDrive Url</returns>
        public async Task<string> GetOneDriveWebUrlAsync(string credentialSourceName)
        {
            try
            {
                string graphToken = GetOneDriveGraphToken(credentialSourceName);

                if (string.IsNullOrEmpty(graphToken))
                {
                    AutoDiscoveryLocationsLogger.Instance.Log("GetOneDriveWebUrlAsync token error", "Failed to get graph token", Pellenex.Diagnostics.ReportLevelType.PARAMETER_EXCEPTION);
                    return String.Empty;
                }

                var graphServiceClient = GetGraphServiceClient(graphToken);

                // The client factory shown never returns null, so this branch does not run with
                // it.
                if (graphServiceClient == null)
                    return String.Empty;

                //Defining how many results are returned per request
                Action<ChildrenQuery> queryOptions = r => r.QueryParameters.Top = 999;

                //Get OneDrive 'Emails' folder
                var oneDriveEmailsFolder = await GetOneDriveEmailsFolderAsync(graphServiceClient, queryOptions, browseOneDrive: true);

                if (oneDriveEmailsFolder == null)
                {
                    return String.Empty;
                }

                return oneDriveEmailsFolder.WebUrl;
            }
            catch (ServiceException graphAPIException)
            {
                AutoDiscoveryLocationsLogger.Instance.Log("GetOneDriveWebUrlAsync Service exception", graphAPIException.Message, Pellenex.Diagnostics.ReportLevelType.PARAMETER_EXCEPTION);
            }
            catch (Exception exception)
            {
                AutoDiscoveryLocationsLogger.Instance.Log("GetOneDriveWebUrlAsync Exception", exception.Message, Pellenex.Diagnostics.ReportLevelType.PARAMETER_EXCEPTION);
            }

            return String.Empty;
        }

        /// <summary>
        /// Collects OneDrive authentication information and if it has succeeded connects to OneDrive and creates List of OneDrive Collections.
        /// </summary>
        /// <param name="graphToken">Is the Graph API token.</param>
        /// <returns>List of Collection.</returns>
        private async Task<List<Collection>> GetCollectionsAsync(string graphToken)
        {
            //All of the compiled Collections for a OneDrive Account 
            List<Collection> oneDriveCollectionList = new List<Collection>();
            //Each subfolder the user has will be listed in this, which we be assigned to the only client collection
            List<Location> oneDriveSubFolderLocationList = new List<Location>();

            try
            {
                var graphServiceClient = GetGraphServiceClient(graphToken);

                //Defining how many results are returned per request
                Action<ChildrenQuery> queryOptions = r => r.QueryParameters.Top = 999;

                //Get OneDrive 'Emails' folder
                var oneDriveEmailsFolder = await GetOneDriveEmailsFolderAsync(graphServiceClient, queryOptions);

                //Get OneDrive personal subfolders from within the 'Emails' folder, and create the personal subfolder if it does not exist (if the user's settings allow it)
                var oneDriveSubFolderList = await GetOneDrivePersonalSubfoldersAsync(graphServiceClient, queryOptions, oneDriveEmailsFolder);

                if (oneDriveSubFolderList.Any())
                {
                    //Add each subfolder location to the location list
                    foreach (var subFolder in oneDriveSubFolderList)
                    {
                        oneDriveSubFolderLocationList.Add(new Location(subFolder.Id, subFolder.Name, subFolder.WebUrl, Protocol.OneDrive));
                    }
                }

                //Get the organsiation's display name
                var organisationName = await GetOrganisationDisplayNameAsync(graphServiceClient);

                Collection oneDriveCollection = new Collection($"OneDrive - {organisationName}", Protocol.OneDrive)
                {
                    Locations = oneDriveSubFolderLocationList
                };

                oneDriveCollectionList.Add(oneDriveCollection);
            }
            catch (ServiceException graphAPIException)
            {
                AutoDiscoveryLocationsLogger.Instance.Log("Service exception error", graphAPIException.Message, Pellenex.Diagnostics.ReportLevelType.PARAMETER_EXCEPTION);
            }
            catch (Exception exception)
            {
                AutoDiscoveryLocationsLogger.Instance.Log("Exception error", exception.Message, Pellenex.Diagnostics.ReportLevelType.PARAMETER_EXCEPTION);
            }

            return oneDriveCollectionList;
        }

        /// <summary>
        /// Gets the one drive graph token.
        /// </summary>
        /// <returns>Returns token for microsoft graph</returns>
        private string GetOneDriveGraphToken(string credentialSourceName)
        {
            var authenticationInfo = AuthenticationInfoProvider.Instance.GetAuthenticationInfo(credentialSourceName, "Graph"); 
            
            // Any non-valid status becomes an empty string, which callers treat as "no token".
            if (authenticationInfo.Status != AuthenticationInfoStatus.Valid)
            {
                return string.Empty;
            }

            return authenticationInfo.AuthenticationTokenAsString;
        }

        /// <summary>
        /// Gets the GraphServiceClient using the microsoft graph token and the http provider.
        /// </summary>
        /// <returns>Returns GraphServiceClient object</returns>
        private GraphServiceClient GetGraphServiceClient(string token)
        {
            // Every request gets the same bearer token; nothing here refreshes it once it expires.
            var httpClient = GraphClientFactory.Create(finalHandler: new HttpClientHandler());
            // Uses the configured timeout if there is one, otherwise 5 minutes.
            if (UserSettings.GraphAPITimeOutSeconds.HasValue)
            {
                httpClient.Timeout = TimeSpan.FromSeconds(UserSettings.GraphAPITimeOutSeconds.Value);
            }
            else
            {
                httpClient.Timeout = TimeSpan.FromMinutes(5);
            }

            GraphServiceClient graphServiceClient = new GraphServiceClient(httpClient,
                new DelegateAuthenticationProvider((requestMessage) =>
                {
                    requestMessage.Headers.Add("Authorization",
                        new AuthenticationHeaderValue("Bearer", token).ToString());
                    return Task.FromResult(0);
                }), UserSettings.GraphBaseUrl);

            AutoDiscoveryLocationsLogger.Instance.Log("Graph client timeout (sec)", httpClient.Timeout.TotalSeconds.ToString());

            return graphServiceClient;
        }

        /// <summary>
        /// Gets OneDrive 'Emails' folder within the user's personal OneDrive and returns it as a DriveItem.
        /// </summary>
        /// <returns>Returns 'OneDrive Emails' folder as a DriveItem</returns>
        private async Task<DriveItem> GetOneDriveEmailsFolderAsync(GraphServiceClient graphServiceClient, Action<ChildrenQuery> queryOptions, bool browseOneDrive = false)
        {
            string emailsFolderName = UserSettings.OneDriveEmailsFolderName;
            //Get OneDrive 'Emails' folder
            var rootChildrenOneDrive = await graphServiceClient.Drives[(await graphServiceClient.Me.Drive.GetAsync()).Id].Items["root"].Children.GetAsync(queryOptions);
            // Matches folders by exact, case-sensitive name; files with that name are ignored.
            var oneDriveEmailsFolder = rootChildrenOneDrive.Value.FirstOrDefault(f => (f.Folder != null && f.Name == emailsFolderName));

            if (oneDriveEmailsFolder == null)
            {
                // Pages on only until the first match, so a large root is not fully listed when
                // the folder turns up early.
                while (rootChildrenOneDrive.OdataNextLink != null)
                {
                    rootChildrenOneDrive = await graphServiceClient.Drives["root"].Items["root"].Children.WithUrl(rootChildrenOneDrive.OdataNextLink).GetAsync();
                    oneDriveEmailsFolder = rootChildrenOneDrive.Value.FirstOrDefault(f => (f.Folder != null && f.Name == emailsFolderName));

                    if (oneDriveEmailsFolder != null)
                    {
                        break;
                    }
                }

                // Created only when no page held the folder, the settings allow it, and the call
                // is not browse-only.
                if (oneDriveEmailsFolder == null && UserSettings.CreateOneDriveEmailsFolderAndPersonalSubfolder && !browseOneDrive)
                {
                    oneDriveEmailsFolder = await CreateEmailsFolderAsync(graphServiceClient, emailsFolderName);
                }
            }

            return oneDriveEmailsFolder;
        }

        /// <summary>
        /// Gets OneDrive personal subfolders within the OneDrive 'Emails' folder and returns it as a List of DriveItems.
        /// </summary>
        /// <returns>Returns list of OneDrive folders</returns>
        private async Task<List<DriveItem>> GetOneDrivePersonalSubfoldersAsync(GraphServiceClient graphServiceClient, Action<ChildrenQuery> queryOptions, DriveItem oneDriveEmailsFolder)
        {
            string personalSubfolderName = UserSettings.OneDrivePersonalSubfolderName;
            // Precondition: the Emails folder is not null.
            var emailsFolderChildren = await graphServiceClient.Drives[(await graphServiceClient.Me.Drive.GetAsync()).Id].Items[oneDriveEmailsFolder.Id].Children.GetAsync(queryOptions);
            var subFolderList = emailsFolderChildren.Value.Where(f => f.Folder != null).ToList();

            while (emailsFolderChildren.OdataNextLink != null)
            {
                emailsFolderChildren = await graphServiceClient.Drives["root"].Items["root"].Children.WithUrl(emailsFolderChildren.OdataNextLink).GetAsync();
                // Collects folders from every page; files are excluded.
                subFolderList.AddRange(emailsFolderChildren.Value.Where(f => f.Folder != null));
            }

            // The personal subfolder is created only if it is missing and creation is enabled; the
            // new item is added so the caller sees it at once.
            if (!subFolderList.Any(subfolder => subfolder.Name == personalSubfolderName) && UserSettings.CreateOneDriveEmailsFolderAndPersonalSubfolder)
            {
                var personalSubFolder = await CreatePersonalSubfolderAsync(graphServiceClient, oneDriveEmailsFolder.Id, personalSubfolderName);
                subFolderList.Add(personalSubFolder);
            }

            return subFolderList;
        }

        /// <summary>
        /// Creates the OneDrive 'Emails' folder within the root directory of the user's OneDrive and returns it as a DriveItem.
        /// </summary>
        /// <returns>Returns 'OneDrive Emails' folder as a DriveItem</returns>
        private async Task<DriveItem> CreateEmailsFolderAsync(GraphServiceClient graphServiceClient, string emailsFolderName)
        {
            // A POST to the root children adds the folder. If a same-named item appears meanwhile,
            // Graph's default conflict handling applies.
            var createFolder = graphServiceClient.Drives[(await graphServiceClient.Me.Drive.GetAsync()).Id].Items["root"].Children;
            var folder = new DriveItem
            {
                Name = emailsFolderName,
                Folder = new Folder()
            };

            return await createFolder.PostAsync(folder);
        }

        /// <summary>
        /// Creates a subfolder within the OneDrive 'Emails' folder and returns it as a DriveItem.
        /// </summary>
        /// <returns>Returns 'OneDrive personal subfolder' folder as a DriveItem</returns>
        private async Task<DriveItem> CreatePersonalSubfolderAsync(GraphServiceClient graphServiceClient, string oneDriveEmailsFolderId, string personalSubfolderName)
        {
            var createFolder = graphServiceClient.Drives[(await graphServiceClient.Me.Drive.GetAsync()).Id].Items[oneDriveEmailsFolderId].Children;
            var folder = new DriveItem
            {
                Name = personalSubfolderName,
                Folder = new Folder()
            };

            return await createFolder.PostAsync(folder);
        }

        /// <summary>
        /// Gets the OneDrive for Business organisation display name.
        /// </summary>
        /// <returns>Returns 'OneDrive Organisation Display Name'</returns>
        private async Task<string> GetOrganisationDisplayNameAsync(GraphServiceClient graphServiceClient)
        {
            // Uses only the first organisation returned; an empty result throws.
            var organisation = await graphServiceClient.Organization.GetAsync();
            var organisationName = organisation.Value[0].DisplayName;
            return organisationName;
        }
    }
}
