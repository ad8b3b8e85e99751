/*
 * Finds Teams channel locations for the signed-in user through Microsoft Graph and returns one
 * Collection per team that has at least one channel location. GetCollections reads the SharePoint
 * tenant URLs from user settings, gets a cached Graph token for each distinct SharePoint host, and
 * hands that token to GetCollectionsAsync. GetCollectionsAsync lists the joined teams, then takes
 * each team's channel list through up to three passes: match a channel to a same-named top-level
 * folder in the team drive, optionally create a folder for standard channels, then ask Graph for
 * each remaining channel's own files folder. A channel is removed from the shared channelList once
 * a pass handles it, so later passes see only leftovers. In each pass the location is an emails
 * folder found, or created when settings allow, under the channel folder, and errors are tallied
 * per team into one alert and event log entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Microsoft.Kiota.Abstractions;

using Microsoft.Graph;
using Microsoft.Graph.Models;
using UserSettings = Common.Registry.UserSettings;
using ServiceException = Microsoft.Graph.Models.ODataErrors.ODataError;

using ValvaRo.Authentication;

using Pellenex.Diagnostics;

using Common.Registry;

namespace ValvaRo.AutoDiscoveryLocations
{
    /// <summary>
    /// Teams flavour of auto-discovery; all settings come from UserSettings and all remote data
    /// from Graph using a token tied to a SharePoint host.
    /// </summary>
    public class TeamsAutoDiscovery : AutoDiscoveryBase
    {
        /// <summary>
        /// Passes each Teams-specific update rule setting, its setting name, and the general
        /// auto-discovery rule setting to the base class resolvers.
        /// </summary>
        public TeamsAutoDiscovery() : base(Protocol.Teams)
        {
            ResolveCollectionsUpdateRule(UserSettings.TeamsAutoDiscoveryCollectionsUpdateRule, nameof(UserSettings.TeamsAutoDiscoveryCollectionsUpdateRule), UserSettings.AutoDiscoveryCollectionsUpdateRule);

            ResolveLocationsUpdateRule(UserSettings.TeamsAutoDiscoveryLocationsUpdateRule, nameof(UserSettings.TeamsAutoDiscoveryLocationsUpdateRule), UserSettings.AutoDiscoveryLocationsUpdateRule);
        }

        /// <summary>
        /// Teams discovery runs only when the DiscoverTeamsLocations user setting is on.
        /// </summary>
        public override bool IsDiscoveryEnabled()
        {
            return UserSettings.DiscoverTeamsLocations;
        }

        /// <summary>
        /// Returns the collections of every qualifying SharePoint host, concatenated in the order
        /// the hosts appear in the setting; an empty or blank setting yields an empty list.
        /// </summary>
        public override IEnumerable<Collection> GetCollections()
        {
            List<Collection> teamsCollections = new List<Collection>();

            List<string> teamsHostSites = new List<string>();

            string tenantSiteForSharePointBrowserValue = UserSettings.TenantSiteForSharePointBrowser;

            AutoDiscoveryLocationsLogger.Instance.Log("Sharepoint tenants", tenantSiteForSharePointBrowserValue, ReportLevelType.Debug);

            // The setting is a comma-separated list of URLs; empty entries from doubled commas are
            // dropped.
            string[] attachmentStorageTenants = tenantSiteForSharePointBrowserValue.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string attachmentStorageTenant in attachmentStorageTenants)
            {
                if (attachmentStorageTenant.IndexOf("-my.sharepoint.com", StringComparison.OrdinalIgnoreCase) > 0 || attachmentStorageTenant.IndexOf("-admin.sharepoint.com", StringComparison.OrdinalIgnoreCase) > 0)
                {
                    // skip My site and admin center
                    continue;
                }

                // An entry that is not an absolute URI throws here and ends the whole discovery
                // run.
                Uri uri = new Uri(attachmentStorageTenant);

                string rootSite = uri.Host;

                // Only the host counts, compared case-insensitively, so two site URLs on the same
                // tenant host lead to one Graph run, not two.
                if (teamsHostSites.Any(site => site.Equals(rootSite, StringComparison.OrdinalIgnoreCase)))
                {
                    // site already in the list, just skip
                    continue;
                }

                // The host is recorded before the SharePoint check, so a non-SharePoint host is
                // also remembered and skipped on repeats.
                teamsHostSites.Add(rootSite);

                // Only hosts containing ".sharepoint.com" are queried; any other host adds nothing
                // to the result.
                if (rootSite.IndexOf(".sharepoint.com", StringComparison.OrdinalIgnoreCase) > 0)
                {
                    AutoDiscoveryLocationsLogger.Instance.Log("Retrieving teams and channels for root site", rootSite, ReportLevelType.Debug);

                    // The token is looked up per host, so each tenant is queried with its own
                    // credentials.
                    string token = GetTeamsGraphToken(rootSite);
                    if (string.IsNullOrEmpty(token))
                    {
                        AutoDiscoveryLocationsLogger.Instance.Log("Graph Authenication token for teams is not available", rootSite, ReportLevelType.Error);
                        // A missing token aborts the whole run rather than skipping just this
                        // host.
                        throw new Exception("Graph Authenication token for teams is not available" + rootSite);
                    }
                    // Blocks until the async Graph walk finishes; an exception inside it surfaces
                    // here wrapped in an AggregateException.
                    IEnumerable<Collection> graphCollections = GetCollectionsAsync(token).Result;
                    AutoDiscoveryLocationsLogger.Instance.Log("Discovered Teams collections for root site", rootSite, ReportLevelType.Debug);
                    teamsCollections.AddRange(graphCollections);
                }
            }

            return teamsCollections;
        }

        /// <summary>
        /// Builds a Graph client carrying the given bearer token, walks all joined teams and
        /// returns the collections that received locations, logging a summary of errors at the end.
        /// </summary>
        private async Task<IEnumerable<Collection>> GetCollectionsAsync(string token)
        {
            bool createEmailsFolder = UserSettings.CreateTeamsEmailsFolder;

            bool createChannelFolder = UserSettings.CreateTeamsChannelFolder;

            string emailsFolderName = UserSettings.TeamsEmailsFolderName;

            // Used when listing a channel folder's children: Graph search narrows results to the
            // emails folder name, and the exact name is checked again after paging.
            Action<RequestConfiguration<Microsoft.Graph.Drives.Item.Items.Item.Children.ChildrenRequestBuilder.ChildrenRequestBuilderGetQueryParameters>> searchQueryOptions = r =>
            {
                r.QueryParameters.Search = emailsFolderName;
                r.QueryParameters.Select = new[] { "id", "folder", "name", "webUrl" };
            };

            // Asks for up to 999 children per page to cut round trips. Later pages are still
            // followed through the next-page link.
            Action<RequestConfiguration<Microsoft.Graph.Drives.Item.Items.Item.Children.ChildrenRequestBuilder.ChildrenRequestBuilderGetQueryParameters>> maxResultsQueryOptions = r =>
            {
                r.QueryParameters.Top = 999;
                // parentReference is selected because the first pass reads ParentReference.DriveId
                // from these folders before searching inside them.
                r.QueryParameters.Select = new[] { "id", "name", "folder", "webUrl", "parentReference" };
            };

            var teamsCollectionList = new List<Collection>();

            // A dedicated HttpClient lets the timeout below apply to every Graph call this method
            // makes.
            var httpClient = GraphClientFactory.Create(finalHandler: new HttpClientHandler());
            if (global::Common.Registry.UserSettings.GraphAPITimeOutSeconds != null)
            {
                // The setting is in seconds, e.g. 120 gives a two-minute limit per request.
                httpClient.Timeout = TimeSpan.FromSeconds(global::Common.Registry.UserSettings.GraphAPITimeOutSeconds.Value);
            }
            else
            {
                httpClient.Timeout = TimeSpan.FromMinutes(5); // default
            }

            // Every request gets the same bearer token, so the token must stay valid for the whole
            // walk; requests go to the configured GraphBaseUrl.
            GraphServiceClient graphClient = new GraphServiceClient(httpClient, new DelegateAuthenticationProvider(
                requestMessage =>
                {
                    // Append the access token to the request.
                    requestMessage.Headers.Add("Authorization", new AuthenticationHeaderValue("Bearer", token).ToString());

                    return Task.FromResult(0);
                }), global::Common.Registry.UserSettings.GraphBaseUrl);

            AutoDiscoveryLocationsLogger.Instance.Log("Graph client timeout (sec)", httpClient.Timeout.TotalSeconds.ToString(), ReportLevelType.Debug);

            List<Team> teamList = new List<Team>();

            // Only id and displayName are requested, which is all the later passes read from a
            // team.
            var joinedTeamsCollectionPage = await graphClient.Me.JoinedTeams
                                            .GetAsync(r => r.QueryParameters.Select = new[] { "id", "displayName" });

            teamList.AddRange(joinedTeamsCollectionPage.Value);
            // Graph pages results; the loop follows OdataNextLink until the last page so no team
            // is missed.
            while (joinedTeamsCollectionPage.OdataNextLink != null)
            {
                // WithUrl sends the request to the next-page link as returned by Graph.
                joinedTeamsCollectionPage = await graphClient.Me.JoinedTeams.WithUrl(joinedTeamsCollectionPage.OdataNextLink).GetAsync();
                teamList.AddRange(joinedTeamsCollectionPage.Value);
            }


            // errorsMessage gathers the per-team error text across all teams for the final alert.
            string errorsMessage = "";
            // These three counters feed the event log entries; only badGateway and notFound also
            // count toward teamErrorCount.
            int badGatewayErrorCount = 0;
            int accessDeniedErrorCount = 0;
            int notFoundErrorCount = 0;

            // Sum of every team's teamErrorCount; the alert and all event log entries are written
            // only when this is above zero.
            int totalErrorCount = 0;

            foreach (var team in teamList)
            {
                // A collection is built for every team but kept only if a location was added to
                // it.
                Collection teamsCollection = new Collection(team.DisplayName, Protocol.Teams, false, false);

                int teamErrorCount = 0;
                // The leading newline separates this team's block from earlier teams; the block is
                // kept only if the team ends with errors.
                string teamErrorsMessage = (string.IsNullOrWhiteSpace(errorsMessage) ? "" : Environment.NewLine) + "Errors in Team: " + team.DisplayName;

                List<DriveItem> teamDriveItemList = new List<DriveItem>();
                List<Channel> channelList = new List<Channel>();

                // retrieve top level folders in team's drive root directory
                try
                {
                    // The team's document library is reached through its group id; only the drive
                    // id is needed.
                    var teamDrive = await graphClient.Groups[team.Id].Drive.GetAsync(r => r.QueryParameters.Select = new[] { "id" });
                    // Lists the drive root's children so channel names can be matched against
                    // top-level folder names.
                    var teamDriveItemCollectionPage =  await graphClient.Drives[teamDrive.Id].Items["root"].Children
                    .GetAsync(maxResultsQueryOptions);

                    // Files are dropped, keeping only folders as candidate channel folders.
                    teamDriveItemList.AddRange(teamDriveItemCollectionPage.Value.Where(tdi => tdi.Folder != null)); // only folders
                    while (teamDriveItemCollectionPage.OdataNextLink != null)
                    {
                        // Next pages come from the OdataNextLink, which WithUrl uses as the
                        // request address.
                        teamDriveItemCollectionPage = await graphClient.Drives["root"].Items["root"].Children.WithUrl(teamDriveItemCollectionPage.OdataNextLink).GetAsync();
                        teamDriveItemList.AddRange(teamDriveItemCollectionPage.Value.Where(tdi => tdi.Folder != null)); // only folders
                    }

                    // membershipType is selected so the second pass can read it.
                    var teamChannelsCollectionPage = await graphClient.Teams[team.Id].Channels.GetAsync(r => r.QueryParameters.Select = new[] { "id", "displayName", "membershipType" });

                    // Channels are paged the same way; this list is shared by all later passes for
                    // this team.
                    channelList.AddRange(teamChannelsCollectionPage.Value);
                    while (teamChannelsCollectionPage.OdataNextLink != null)
                    {
                        teamChannelsCollectionPage = await graphClient.Teams["root"].Channels.WithUrl(teamChannelsCollectionPage.OdataNextLink).GetAsync();
                        channelList.AddRange(teamChannelsCollectionPage.Value);
                    }
                }
                catch (ServiceException se)
                {
                    // Only the accessDenied code is counted; any service error in this block drops
                    // the whole team without touching teamErrorCount.
                    if (se.Error.Code == "accessDenied")
                    {
                        accessDeniedErrorCount++;
                    }

                    AutoDiscoveryLocationsLogger.Instance.Log($"Issue encountered, skipping discovery for:", "Team:" + team.DisplayName 
                                                                                                            + " Channel:N/A"
                                                                                                            + " Error:" + se.Error.Code, ReportLevelType.Alert);
                    // The team is skipped entirely, so it adds no collection and no error block.
                    continue;
                }


                // start with the greatest index to properly remove items from channelList while we iterate
                for (int i = (channelList.Count - 1); i >= 0; i--)
                {
                    // Channels with blank names are left in the list for the later passes.
                    if (!string.IsNullOrWhiteSpace(channelList[i].DisplayName))
                    {
                        // The trimmed name is used both for matching and as the location's display
                        // name.
                        string channelDisplayName = channelList[i].DisplayName.Trim();

                        // Match is on trimmed names ignoring case, first match wins, e.g. channel
                        // " General " matches folder "general".
                        DriveItem filesFolder = teamDriveItemList.FirstOrDefault(ff => ff.Folder != null && !string.IsNullOrWhiteSpace(ff.Name) && ff.Name.Trim().Equals(channelDisplayName, StringComparison.OrdinalIgnoreCase));

                        // A channel without a same-named top-level folder stays in the list for
                        // the later passes.
                        if (filesFolder != null)
                        {
                            // The drive id from parentReference is needed to address the folder's
                            // children; without it the channel stays in the list.
                            if (filesFolder.ParentReference?.DriveId != null)
                            {
                                // Channels DO have their root folder in the same drive as the team's root folder, so we have to jump one more level and search all the folders
                                var channelFolders = new List<DriveItem>();

                                try
                                {
                                // Searches the channel folder's children for the emails folder
                                // name.
                                var channelFoldersCollectionPage = await graphClient.Drives[filesFolder.ParentReference.DriveId].Items[filesFolder.Id].Children
                                .GetAsync(searchQueryOptions);

                                channelFolders.AddRange(channelFoldersCollectionPage.Value);
                                // All result pages are gathered before the exact-name check below.
                                while (channelFoldersCollectionPage.OdataNextLink != null)
                                {
                                    channelFoldersCollectionPage = await graphClient.Drives["root"].Items["root"].Children.WithUrl(channelFoldersCollectionPage.OdataNextLink).GetAsync();
                                    channelFolders.AddRange(channelFoldersCollectionPage.Value);
                                }

                                // look for the desired folder
                                var emailsFolder = channelFolders.FirstOrDefault(ef => ef.Folder != null && ef.Name.Equals(emailsFolderName, StringComparison.OrdinalIgnoreCase));

                                // No child folder with exactly the emails folder name, ignoring
                                // case, was found.
                                if (emailsFolder == null)
                                {
                                    //create folder if config setting says so
                                    if (createEmailsFolder)
                                    {
                                        AutoDiscoveryLocationsLogger.Instance.Log($"Emails folder does not exist. Creating folder: " + emailsFolderName, $"Team:" + team.DisplayName + " Channel:" + channelDisplayName, ReportLevelType.Debug);
                                        // The emails folder is created directly inside the matched
                                        // channel folder in the same drive.
                                        emailsFolder = await graphClient.Drives[filesFolder.ParentReference.DriveId]
                                                                .Items[filesFolder.Id]
                                                                .Children
                                                                .PostAsync(new DriveItem
                                                                {
                                                                    Name = emailsFolderName,
                                                                    Folder = new Folder()
                                                                });
                                    }
                                    else
                                    {
                                        //remove channel from list
                                        channelList.RemoveAt(i);
                                        // With creation off the channel is dropped from every
                                        // later pass without a location; descending i keeps the
                                        // unvisited lower indices valid after RemoveAt.
                                        continue;
                                    }
                                }

                                // The location's id and link are the emails folder's, while its
                                // name is the channel's trimmed display name.
                                teamsCollection.Locations.Add(new Location(emailsFolder.Id, channelDisplayName, emailsFolder.WebUrl, Protocol.Teams));

                                // remove the channel from the list already processed
                                // so when we go over the remaining channels some will end up with
                                // no files folder registered
                                channelList.RemoveAt(i);
                                }
                                catch (ServiceException se)
                                {
                                    // accessDenied is tallied for the event log, but this failure
                                    // adds nothing to teamErrorCount.
                                    if (se.Error.Code == "accessDenied")
                                    {
                                        accessDeniedErrorCount++;
                                    }

                                    // A failed listing or folder creation skips only this channel.
                                    channelList.RemoveAt(i);
                                    // The channel is removed, so a failure here also keeps it out
                                    // of the later passes.
                                    continue;
                                }
                            }
                        }
                    }
                } // finished going over channels with filesfolders on team's root folder

                // if createChannelFolder is active, we are processing the remaining files folders on a new folder on the team's root site created for each channel
                if (createChannelFolder && channelList.Count > 0)
                {
                    // get the team drive once, not to repeat queries on loop
                    var teamDrive = await graphClient.Groups[team.Id]
                                .Drive
                                .GetAsync(r => r.QueryParameters.Select = new[] { "id" });

                    // New channel folders are created directly under the drive root, so its id is
                    // fetched once per team.
                    var teamRootFolder = await graphClient.Drives[teamDrive.Id].Root
                                .GetAsync(r => r.QueryParameters.Select = new[] { "id" });

                    // start with the greatest index to properly remove items from channelList while we iterate
                    for (int i = (channelList.Count - 1); i >= 0; i--)
                    {
                        // A channel without membershipType, or with a type other
                        // than "standard", is left in channelList for the FilesFolder pass.
                        if (channelList[i].MembershipType is ChannelMembershipType membershipType)
                        {
                            // only channels with the "standard" membership type get a folder created here
                            if (membershipType == ChannelMembershipType.Standard)
                            {
                                // Blank-named standard channels are left in the list for the
                                // FilesFolder pass.
                                if (!string.IsNullOrWhiteSpace(channelList[i].DisplayName))
                                {
                                    string channelDisplayName = channelList[i].DisplayName.Trim();

                                    // createdFolder stays null when creation fails. The emails
                                    // folder step is then skipped, and the channel stays for the
                                    // FilesFolder pass.
                                    DriveItem createdFolder = null;
                                    try
                                    {
                                        // Creates a root-level folder named after the trimmed
                                        // channel name.
                                        createdFolder = await graphClient.Drives[teamDrive.Id]
                                            .Items[teamRootFolder.Id]
                                            .Children
                                                                .PostAsync(new DriveItem
                                            {
                                                Name = channelDisplayName,
                                                Folder = new Folder()
                                            });
                                    }
                                    catch (ServiceException se)
                                    {
                                        // accessDenied is counted for the event log as well as in
                                        // teamErrorCount below.
                                        if (se.Error.Code == "accessDenied")
                                        {
                                            accessDeniedErrorCount++;
                                        }

                                        teamErrorCount++;
                                        // Only the first five errors of a team get a detail line;
                                        // later ones only raise the count reported at the end.
                                        if (teamErrorCount <= 5)
                                        {
                                            teamErrorsMessage += Environment.NewLine + "Channel: " + channelDisplayName
                                                                                        + "; MembershipType: " + membershipType
                                                                                        + "; Error: " + se.Error.Code;
                                        }
                                    }

                                    // The emails folder is made only inside a folder created in
                                    // this pass, never inside an existing one.
                                    if (createEmailsFolder && createdFolder != null)
                                    {
                                        AutoDiscoveryLocationsLogger.Instance.Log($"Emails folder does not exist. Creating folder: " + emailsFolderName, $"Team:" + team.DisplayName + " Channel:" + channelDisplayName, ReportLevelType.Debug);

                                        // The drive id is read from the POST response's
                                        // parentReference.
                                        var emailFolder = await graphClient.Drives[createdFolder.ParentReference.DriveId]
                                                                .Items[createdFolder.Id]
                                                                .Children
                                                                .PostAsync(new DriveItem
                                                                {
                                                                    Name = emailsFolderName,
                                                                    Folder = new Folder()
                                                                });

                                        // Location name is the trimmed channel name, pointing at
                                        // the new emails folder.
                                        teamsCollection.Locations.Add(new Location(emailFolder.Id, channelDisplayName, emailFolder.WebUrl, Protocol.Teams));
                                    }

                                    // A channel is removed after any successful folder creation,
                                    // so with createEmailsFolder off it ends with a folder but no
                                    // location and is not retried.
                                    if (createdFolder != null)
                                    {
                                        channelList.RemoveAt(i); // remove the channel from the list already processed
                                    }

                                    createdFolder = null;
                                }
                            }
                        }
                    } // finished going over all remaining channels

                    teamRootFolder = null;
                    
                } // processed channelFolders or not according to settings
                

                // will reach here with any remaining orphan channels
                foreach(var channel in channelList)
                {
                    DriveItem channelFilesFolder = null;
                    // first retrieve the channel, to get webUrl, and its files folder id and its drive id from its filesFolder
                    try
                    {
                        // The FilesFolder endpoint returns the channel's own folder, which may not
                        // share the channel's name, with its drive id and web link.
                        channelFilesFolder = await graphClient.Teams[team.Id]
                                .Channels[channel.Id]
                                .FilesFolder
                                .GetAsync(r => r.QueryParameters.Select = new[] { "id", "parentReference", "webUrl" });
                    }
                    catch (ServiceException se)
                    {
                        // Forbidden errors are skipped silently: not counted, not logged, and the
                        // channel adds nothing.
                        if (se.Error.Code != "Forbidden")
                        {
                            // BadGateway adds to both the team's error count and the event log
                            // count.
                            if (se.Error.Code == "BadGateway")
                            {
                                teamErrorCount++;
                                badGatewayErrorCount++;
                                try
                                {
                                    // The extra lookup runs only while the team is within its five
                                    // detailed errors, to name the channel and its membership
                                    // type.
                                    if (teamErrorCount <= 5)
                                    {
                                        object tempMembershipType = null;
                                        // Re-reads the channel so the detail line shows the name
                                        // and membership type Graph currently reports.
                                        Channel channelFromGraph = await graphClient.Teams[team.Id]
                                            .Channels[channel.Id]
                                            .GetAsync();

                                        // "UnknownMembershipType" marks a channel whose reply
                                        // lacks the key.
                                        teamErrorsMessage += Environment.NewLine + "Channel: " + channelFromGraph.DisplayName
                                            + "; MembershipType: " + (channelFromGraph.MembershipType?.ToString() ?? "UnknownMembershipType") 
                                            + "; Error: BadGateway";
                                    }
                                }
                                catch(ServiceException se2)
                                {
                                    // A failing lookup counts as one more team error, so a single
                                    // channel can add two to teamErrorCount.
                                    teamErrorCount++;
                                    if (teamErrorCount <= 5)
                                    {
                                        teamErrorsMessage += Environment.NewLine + "Channel: " + channel.DisplayName + "; Error: BadGateway" + "->" + se2.Error.Code;
                                    }

                                    AutoDiscoveryLocationsLogger.Instance.Log("Service Exception encountered (se2)", se2.Error.Code + ":" + se2.Message, ReportLevelType.Error);
                                }

                                // The channel is done; it gets no location.
                                continue;
                            }

                            // NotFound follows the same pattern as BadGateway, with its own event
                            // log counter.
                            if (se.Error.Code == "NotFound")
                            {
                                teamErrorCount++;
                                notFoundErrorCount++;
                                try
                                {
                                    if (teamErrorCount <= 5)
                                    {
                                        object tempMembershipType = null;
                                        Channel channelFromGraph = await graphClient.Teams[team.Id]
                                            .Channels[channel.Id]
                                            .GetAsync();

                                        teamErrorsMessage += Environment.NewLine + "Channel: " + channelFromGraph.DisplayName
                                            + "; MembershipType: " + (channelFromGraph.MembershipType?.ToString() ?? "UnknownMembershipType") 
                                            + "; Error: NotFound";
                                    }
                                }
                                catch (ServiceException se2)
                                {
                                    teamErrorCount++;
                                    if (teamErrorCount <= 5)
                                    {
                                        teamErrorsMessage += Environment.NewLine + "Channel: " + channel.DisplayName + "; Error: NotFound" + "->" + se2.Error.Code;
                                    }
                                    AutoDiscoveryLocationsLogger.Instance.Log("Service Exception encountered (se3)", se2.Error.Code + ":" + se2.Message, ReportLevelType.Error);
                                }

                                continue;
                            }

                            // Any other error code is logged and falls through with a null folder,
                            // so the channel adds nothing and is not counted.
                            AutoDiscoveryLocationsLogger.Instance.Log("Service Exception encountered (se1)", se.Error.Code+ ":" + se.Message, ReportLevelType.Error);
                        }
                    }

                    if (channelFilesFolder != null)
                    {
                        // Without a drive id in parentReference the folder's children cannot be
                        // addressed, so the channel is skipped.
                        if (channelFilesFolder.ParentReference?.DriveId != null)
                        {
                            // Channels DO have their root folder in the same drive as the team's root folder, so we have to jump one more level and search all the folders
                            var channelFolders = new List<DriveItem>();

                            DriveItemCollectionResponse channelFoldersCollectionPage = null;
                            try
                            {
                                // Same search for the emails folder as the first pass, but inside
                                // the folder Graph reports for the channel.
                                channelFoldersCollectionPage = await graphClient.Drives[channelFilesFolder.ParentReference.DriveId].Items[channelFilesFolder.Id].Children
                                .GetAsync(searchQueryOptions);

                                channelFolders.AddRange(channelFoldersCollectionPage.Value);
                                while (channelFoldersCollectionPage.OdataNextLink != null)
                                {
                                    channelFoldersCollectionPage = await graphClient.Drives["root"].Items["root"].Children.WithUrl(channelFoldersCollectionPage.OdataNextLink).GetAsync();
                                    channelFolders.AddRange(channelFoldersCollectionPage.Value);
                                }
                            }
                            catch (ServiceException se)
                            {
                                // A failed search skips only this channel; accessDenied is tallied
                                // for the event log only.
                                if (se.Error.Code == "accessDenied")
                                {
                                    accessDeniedErrorCount++;
                                }

                                continue;
                            }

                            // look for the desired folder
                            var emailsFolder = channelFolders.FirstOrDefault(ef => ef.Folder != null && ef.Name.Equals(emailsFolderName, StringComparison.OrdinalIgnoreCase));


                            // No exact-name emails folder among the search results.
                            if (emailsFolder == null)
                            {
                                //create folder if config setting says so
                                if (createEmailsFolder)
                                {
                                    AutoDiscoveryLocationsLogger.Instance.Log($"Emails folder does not exist. Creating folder: " + emailsFolderName, $"Team:" + team.DisplayName + " Channel:" + channel.DisplayName, ReportLevelType.Debug);

                                    try
                                    {
                                    // Created inside the channel's files folder in that folder's
                                    // drive.
                                    emailsFolder = await graphClient.Drives[channelFilesFolder.ParentReference.DriveId]
                                                            .Items[channelFilesFolder.Id]
                                                            .Children
                                                                .PostAsync(new DriveItem
                                                            {
                                                                Name = emailsFolderName,
                                                                Folder = new Folder()
                                                            });
                                    }
                                    catch (ServiceException se)
                                    {
                                        // accessDenied is counted for the event log; the channel
                                        // is skipped without touching teamErrorCount.
                                        if (se.Error.Code == "accessDenied")
                                        {
                                            accessDeniedErrorCount++;
                                        }

                                        // A failed folder creation skips only this channel.
                                        continue;
                                    }
                                }
                                else
                                {
                                    // With creation off, a channel lacking the folder gets no
                                    // location.
                                    continue;
                                }
                            }

                            // This pass names the location with the channel's display name as
                            // returned, not trimmed.
                            teamsCollection.Locations.Add(new Location(emailsFolder.Id, channel.DisplayName, emailsFolder.WebUrl, Protocol.Teams));

                            channelFilesFolder = null;
                        }
                    }
                }

                // Teams whose channels all failed or were skipped are left out of the result.
                if (teamsCollection.Locations.Count > 0)
                {
                    teamsCollectionList.Add(teamsCollection);
                }

                if (teamErrorCount > 0)
                {
                    // E.g. eight errors give up to five detail lines and then "Number of
                    // additional errors: 3".
                    if (teamErrorCount > 5)
                    {
                        teamErrorsMessage += Environment.NewLine + "Number of additional errors: " + (teamErrorCount - 5).ToString();
                    }

                    totalErrorCount += teamErrorCount;
                    // The team's block is appended only when it has errors, so the leading newline
                    // set earlier separates error blocks only.
                    errorsMessage += teamErrorsMessage;
                }
            }

            if (totalErrorCount > 0)
            {
                // One alert lists the total count and every team's error block.
                AutoDiscoveryLocationsLogger.Instance.Log(totalErrorCount.ToString() + " errors while discovering teams found.", errorsMessage, ReportLevelType.Alert);

                if (badGatewayErrorCount > 0)
                {
                    // Failures to write the event log are swallowed so the discovered collections
                    // are still returned.
                    try
                    {
                        // Event id 220 reports the BadGateway count.
                        WinEventLog.WriteEvent("Missing permissions to access " + badGatewayErrorCount.ToString() + " channels.", 220);
                    }
                    catch (Exception)
                    {

                    }
                }

                if (notFoundErrorCount > 0)
                {
                    try
                    {
                        // Event id 221 reports the NotFound count.
                        WinEventLog.WriteEvent("Could not find " + notFoundErrorCount.ToString() + " channels.", 221);
                    }
                    catch (Exception)
                    {

                    }
                }

                // The accessDenied entry is written only inside this block, so it needs some team
                // error as well.
                if (accessDeniedErrorCount > 0)
                {
                    try
                    {
                        // Event id 222 reports the accessDenied count.
                        WinEventLog.WriteEvent("Access denied for " + accessDeniedErrorCount.ToString() + " channels.", 222);
                    }
                    catch (Exception)
                    {

                    }
                }
            }

            return teamsCollectionList;
        }

        /// <summary>
        /// Returns the cached Teams token for the named SharePoint host, or an empty string when
        /// the cached entry's status is not ValidCachedTokenStatus; GetCollections treats empty as
        /// fatal.
        /// </summary>
        private static string GetTeamsGraphToken(string credentialSourceName)
        {
            // Credentials are keyed by the host and the "Teams" label.
            IAuthenticationInfo authenticationInfo = AuthenticationInfoProvider.Instance.GetAuthenticationInfo(credentialSourceName, "Teams");

            if (authenticationInfo.Status != AuthenticationInfoStatus.ValidCachedTokenStatus)
            {
                return string.Empty;
            }

            return authenticationInfo.AuthenticationTokenAsString;
        }
    }
}
