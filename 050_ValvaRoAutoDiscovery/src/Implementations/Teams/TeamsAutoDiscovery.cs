/*
 * Finds, for each team the signed-in user has joined, a folder with the configured emails-folder
 * name in each channel's area, can create missing channel and emails folders through Microsoft
 * Graph, and writes every team that yields at least one location to the collection file.
 * RunAutoDiscovery wraps GetCollectionsAsync. For each team, GetCollectionsAsync makes three
 * passes over a shrinking channel list: match channels to top-level drive folders, create root
 * folders for the standard channels left over, then resolve the rest through each channel's files
 * folder. Counters live in the static Statistics class, and each progress report carries a
 * TeamsUserState snapshot built from them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Windows;
using Microsoft.Graph;
using Microsoft.Kiota.Abstractions;
using Microsoft.Graph.Models;
using ServiceException = Microsoft.Graph.Models.ODataErrors.ODataError;
using ValvaRo.AutoDiscovery.DataComponents;
using ValvaRo.AutoDiscovery.Utilities;

namespace ValvaRo.AutoDiscovery.Implementations.Teams
{
    /// <summary>
    /// One instance holds the folder options for a single run; all Graph calls are made from
    /// GetCollectionsAsync.
    /// </summary>
    class TeamsAutoDiscovery
    {
        private bool _createEmailsFolder;
        private bool _createChannelFolder;
        /// <summary>
        /// The empty default is always replaced by the constructor argument.
        /// </summary>
        private string _emailsFolderName = "";

        /// <summary>
        /// createEmailsFolder decides whether a missing emails folder is made or the channel is
        /// skipped; createChannelFolder decides whether standard channels with no matching
        /// top-level folder get a new root folder.
        /// </summary>
        public TeamsAutoDiscovery(
            string emailsFolderName,
            bool createEmailsFolder,
            bool createChannelFolder)
        {
            _emailsFolderName = emailsFolderName;
            _createEmailsFolder = createEmailsFolder;
            _createChannelFolder = createChannelFolder;
        }

        /// <summary>
        /// Any exception that escapes GetCollectionsAsync ends the whole run here, so the
        /// collection file is not written.
        /// </summary>
        public async System.Threading.Tasks.Task RunAutoDiscovery(BackgroundWorker worker)
        {
            try
            {
                await GetCollectionsAsync(worker);
            }
            catch (Exception ex)
            {
                Logger.Log(LogProtocol.Teams, ex);
                // Progress 0 without user state marks a failed run, while 100 marks a finished
                // one.
                worker.ReportProgress(0);
            }
        }

        private async System.Threading.Tasks.Task GetCollectionsAsync(BackgroundWorker worker)
        {
            var appConfig = new AppConfig();
            // One client serves the whole run, so every request below uses the same authenticated
            // account.
            GraphServiceClient graphClient = GraphClientFactory.GetGraphServiceClient(appConfig.ClientId, appConfig.Authority, appConfig.Scopes);
            var me = await graphClient.Me.GetAsync(r => r.QueryParameters.Select = new[] { "id" });

            // The start time is taken after authentication and the profile request, and is copied
            // into every progress snapshot.
            Statistics.Teams_DiscoveryStartTime = DateTime.Now;

            // The server-side search only narrows the child listing; the exact, case-insensitive
            // name match is done later in code, so a search hit with a similar name is not taken
            // as the emails folder.
            Action<RequestConfiguration<Microsoft.Graph.Drives.Item.Items.Item.Children.ChildrenRequestBuilder.ChildrenRequestBuilderGetQueryParameters>> teamQueryOptions = r =>
            {
                r.QueryParameters.Search = _emailsFolderName;
                r.QueryParameters.Select = new[] { "id", "folder", "name", "webUrl" };
            };

            // parentReference is selected because later calls read ParentReference.DriveId from
            // the matched folder; Top asks for large pages to cut down on next-link requests.
            Action<RequestConfiguration<Microsoft.Graph.Drives.Item.Items.Item.Children.ChildrenRequestBuilder.ChildrenRequestBuilderGetQueryParameters>> queryOptions = r =>
            {
                r.QueryParameters.Top = 999;
                r.QueryParameters.Select = new[] { "id", "name", "folder", "webUrl", "parentReference" };
            };

            var collectionList = new List<Collection>();

            // Get a list of all the teams the user has joined.
            var joinedTeams = new List<Team>();
            var teams = await graphClient.Me.JoinedTeams.GetAsync(r => r.QueryParameters.Select = new[] { "id", "displayName" });
            joinedTeams.AddRange(teams.Value);
            //if in the case the user has more teams joined
            while (teams.OdataNextLink != null)
            {
                // WithUrl sends the request to the next-link URL exactly as returned, so paging
                // repeats until no link is left.
                teams = await graphClient.Me.JoinedTeams.WithUrl(teams.OdataNextLink).GetAsync();
                joinedTeams.AddRange(teams.Value);
            }

            foreach (Team team in joinedTeams)
            {
                // The team's display name becomes the collection name, and locations are added to
                // the collection as channels are resolved.
                var collection = new Collection(team.DisplayName, DataComponents.Protocol.Teams);
                var tdriveItems = new List<DriveItem>();

                var channelList = new List<Channel>();

                //get all top level folders for each team
                try
                {
                    // The group's document library is the team drive; only its root's child
                    // folders are kept, since channels are matched against them below.
                    var teamDrive = await graphClient.Groups[team.Id].Drive.GetAsync(r => r.QueryParameters.Select = new[] { "id" });
                    var tdriveItem = await graphClient.Drives[teamDrive.Id].Items["root"].Children.GetAsync(queryOptions);
                    tdriveItems.AddRange(tdriveItem.Value.Where(tdi => tdi.Folder != null));
                    while (tdriveItem.OdataNextLink != null)
                    {
                        // Here too the request goes to the returned next-link URL, so the Drives
                        // and Items indexers do not change which page is fetched.
                        tdriveItem = await graphClient.Drives["root"].Items["root"].Children.WithUrl(tdriveItem.OdataNextLink).GetAsync();
                        tdriveItems.AddRange(tdriveItem.Value.Where(tdi => tdi.Folder != null));
                    }

                    //get all channels for each team
                    var channels = await graphClient.Teams[team.Id].Channels.GetAsync(r => r.QueryParameters.Select = new[] { "id", "displayName", "membershipType" });
                    channelList.AddRange(channels.Value);
                    while (channels.OdataNextLink != null)
                    {
                        channels = await graphClient.Teams["root"].Channels.WithUrl(channels.OdataNextLink).GetAsync();
                        channelList.AddRange(channels.Value);
                    }
                }
                catch (ServiceException exc)
                {
                    // A failure while listing the drive or channels skips the whole team, so no
                    // location from it is written.
                    if (exc.Error.Code == "accessDenied")
                    {
                        Statistics.Teams_AccessDeniedErrors++;
                    }
                    else
                    {
                        Statistics.Teams_OtherErrors++;
                    }
                    Logger.Log(LogProtocol.Teams, "Issue encountered, skipping discovery for:" + Environment.NewLine + "Team:" + team.DisplayName + " Channel:N/A Error:" + exc.Error.Code);
                    worker.ReportProgress(1, GetTeamsUserState());
                    continue;
                }

                // check if the team has a folder named after each channel
                for (int i = channelList.Count - 1; i >= 0; i--)
                {
                    // Both names are trimmed and compared case-sensitively, so a folder "Sales "
                    // matches channel "Sales", but "sales" does not.
                    var folder = tdriveItems.FirstOrDefault(ff => ff.Folder != null && ff.Name.Trim().Equals(channelList[i].DisplayName.Trim()));
                    if (folder != null)
                    {
                        // The matched folder's own drive and id are used to list its children,
                        // filtered by the search options.
                        var driveItems = await graphClient.Drives[folder.ParentReference.DriveId].Items[folder.Id].Children.GetAsync(teamQueryOptions);

                        DriveItem emailFolder = driveItems.Value.FirstOrDefault(ef => ef.Folder != null && ef.Name.Equals(_emailsFolderName, StringComparison.OrdinalIgnoreCase));
                        if (emailFolder == null)
                        {
                            // couldn't find a folder with the specified name - creating
                            if (_createEmailsFolder)
                            {
                                // A newly created folder is used like a found one, so its id and
                                // WebUrl feed the location below.
                                emailFolder = await graphClient.Drives[folder.ParentReference.DriveId].Items[folder.Id].Children
                                    .PostAsync(new DriveItem()
                                    {
                                        Name = _emailsFolderName,
                                        Folder = new Folder
                                        {
                                        },
                                    });
                                Statistics.Teams_EmailFoldersCreated++;
                            }
                            else
                            {
                                // delete the item from the current list and continue
                                channelList.RemoveAt(i);
                                // With creation turned off, the channel is dropped from every
                                // later pass, even though its top-level folder exists.
                                continue;
                            }
                        }
                        // if the folder is found or was created successfully, store it along with the rest
                        collection.Locations.Add(new DataComponents.Location(emailFolder.Id, channelList[i].DisplayName, emailFolder.WebUrl
                            , DataComponents.Protocol.Teams));
                        // Only a channel that reaches this point is removed as resolved, so
                        // channels with no matching folder go on to the next passes.
                        Statistics.Teams_LocationsDiscovered++;
                        worker.ReportProgress(1, GetTeamsUserState());
                        // remove the discovered folder from the list
                        channelList.RemoveAt(i);
                    }
                }

                // if the teams folder is not found and there are remaining channels to be handled, create the folder            
                if (_createChannelFolder && channelList.Count > 0)
                {                                                                   
                    // The drive is fetched again here because the earlier teamDrive variable
                    // exists only inside the try block.
                    var drive = await graphClient.Groups[team.Id].Drive
                        .GetAsync(r => r.QueryParameters.Select = new[] { "id" });
                    var driveId = drive.Id;

                    // The id of the drive root is the parent under which new channel folders are
                    // created.
                    var driveItem = await graphClient.Drives[driveId].Root
                            .GetAsync(r => r.QueryParameters.Select = new[] { "id" });

                    // Example: with "General" matched earlier and "Sales" (standard) and "Design"
                    // (private) left, this pass creates a "Sales" root folder and removes Sales,
                    // and only Design goes on to the files-folder pass.
                    for (int i = channelList.Count - 1; i >= 0; i--)
                    {
                        // Only standard channels get a root folder here. Other membership types
                        // stay in the list and are resolved through their own files folder in the
                        // next pass.
                        if (channelList[i].MembershipType == ChannelMembershipType.Standard)
                        {
                            DriveItem channelFolder = null;
                            try
                            {
                                // The trimmed display name is used so that the first pass of a
                                // later run matches this folder.
                                channelFolder = await graphClient.Drives[driveId].Items[driveItem.Id]
                                    .Children
                                    .PostAsync(new DriveItem()
                                    {
                                        Name = channelList[i].DisplayName.Trim(),
                                        Folder = new Folder
                                        {
                                        },
                                    });
                            }
                            catch (ServiceException exc)
                            {
                                // A failed create leaves channelFolder null; the channel is still
                                // removed below, so the files-folder pass never tries it.
                                if (exc.Error.Code == "accessDenied")
                                {
                                    Statistics.Teams_AccessDeniedErrors++;
                                }
                                else
                                {
                                    Statistics.Teams_OtherErrors++;
                                }
                                Logger.Log(LogProtocol.Teams, "Team:" + team.DisplayName + " Channel:" + channelList[i].DisplayName + " Error:" + exc.Error.Code);
                                worker.ReportProgress(1, GetTeamsUserState());
                            }

                            // Without emails-folder creation, the new channel folder adds no
                            // location, and the channel is still removed.
                            if (_createEmailsFolder && channelFolder != null)
                            {
                                var driveItemE = await graphClient.Drives[channelFolder.ParentReference.DriveId]
                                        .Items[channelFolder.Id]
                                        .Children
                                    .PostAsync(new DriveItem()
                                        {
                                            Name = _emailsFolderName,
                                            Folder = new Folder
                                            {
                                            },
                                        });
                                Statistics.Teams_EmailFoldersCreated++;
                                collection.Locations.Add(new DataComponents.Location(driveItemE.Id, channelList[i].DisplayName, driveItemE.WebUrl,
                                    DataComponents.Protocol.Teams));
                                Statistics.Teams_LocationsDiscovered++;
                                worker.ReportProgress(1, GetTeamsUserState());
                            }
                            // remove the discovered folder from the list
                            channelList.RemoveAt(i);
                            // Clearing the variable here has no effect on the next iteration,
                            // since the variable is declared anew inside the loop each time.
                            channelFolder = null;
                        }                        
                    }
                    driveItem = null;
                }

                // Check if this channel has a folder named _emailsFolderName - create if it does not exist
                foreach (Channel channel in channelList)
                {
                    DriveItem filesFolder = null;
                    try
                    {
                        // The files folder gives the channel's own storage, which serves channels
                        // whose folders are not at the team drive root, such as the non-standard
                        // ones kept by the previous pass.
                        filesFolder = await graphClient.Teams[team.Id].Channels[channel.Id].FilesFolder.GetAsync(r => r.QueryParameters.Select = new[] { "id", "parentReference", "webUrl" });
                    }
                    catch (ServiceException exc)
                    {
                        // Each known error code has its own counter and log line; any failure
                        // leaves filesFolder null, so the channel is skipped after the report.
                        if (exc.Error.Code == "Forbidden")
                        {
                            Statistics.Teams_ForbiddenErrors++;
                            Logger.Log(LogProtocol.Teams, "Team:" + team.DisplayName + " Channel:" + channel.DisplayName + " Error:Forbidden");
                        }
                        else if (exc.Error.Code == "BadGateway")
                        {
                            Statistics.Teams_BadGatewayErrors++;
                            Logger.Log(LogProtocol.Teams, "Team:" + team.DisplayName + " Channel:" + channel.DisplayName + " Error:BadGateway");
                        }
                        else if (exc.Error.Code == "NotFound")
                        {
                            Statistics.Teams_NotFoundErrors++;
                            Logger.Log(LogProtocol.Teams, "Team:" + team.DisplayName + " Channel:" + channel.DisplayName + " Error:NotFound");
                        }
                        else
                        {
                            Statistics.Teams_OtherErrors++;
                            Logger.Log(LogProtocol.Teams, "Team:" + team.DisplayName + " Channel:" + channel.DisplayName + " Error:" + exc.Error.Code);
                        }
                        worker.ReportProgress(1, GetTeamsUserState());
                    }
                    if (filesFolder != null)
                    {
                        DriveItemCollectionResponse driveItems = null;
                        try
                        {
                            driveItems = await graphClient.Drives[filesFolder.ParentReference.DriveId].Items[filesFolder.Id]
                                .Children.GetAsync(teamQueryOptions);
                        }
                        catch (ServiceException exc)
                        {
                            if (exc.Error.Code == "accessDenied")
                            {
                                Statistics.Teams_AccessDeniedErrors++;
                            }
                            else
                            {
                                Statistics.Teams_OtherErrors++;
                            }

                            Logger.Log(LogProtocol.Teams, "Team:" + team.DisplayName + " Channel:" + channel.DisplayName + " Error:" + exc.Error.Code);
                            worker.ReportProgress(1, GetTeamsUserState());
                            // A failed child listing skips only this channel; the loop goes on
                            // with the next one.
                            continue;
                        }
                        // Same exact, case-insensitive check as the first pass, applied to the
                        // search results.
                        var emailFolder = driveItems.Value.FirstOrDefault(ef => ef.Folder != null && ef.Name.Equals(_emailsFolderName, StringComparison.OrdinalIgnoreCase));
                        if (emailFolder == null)
                        {
                            if (_createEmailsFolder)
                            {
                                emailFolder = await graphClient.Drives[filesFolder.ParentReference.DriveId].Items[filesFolder.Id].Children
                                    .PostAsync(new DriveItem()
                                {
                                    Name = _emailsFolderName,
                                    Folder = new Folder
                                    {
                                    },
                                });
                                Statistics.Teams_EmailFoldersCreated++;
                            }
                            else
                            {
                                // Without a found or created emails folder, the channel adds
                                // nothing.
                                continue;
                            }
                        }
                        // The location pairs the emails folder's id and URL with the channel name.
                        collection.Locations.Add(new DataComponents.Location(emailFolder.Id, channel.DisplayName,
                            emailFolder.WebUrl, DataComponents.Protocol.Teams));
                        Statistics.Teams_LocationsDiscovered++;
                        worker.ReportProgress(1, GetTeamsUserState());
                        filesFolder = null;
                    }
                }
                // Only add collections which have Locations
                if (collection.Locations.Count > 0)
                {
                    collectionList.Add(collection);
                }
                // Memory management
                channelList = null;
                collection = null;
                tdriveItems = null;
            }

            // Write output ot file
            CollectionWriter.WriteCollectionsToFile(collectionList);
            // The file is written once, after every team has been handled, so an earlier failure
            // leaves no partial output.
            worker.ReportProgress(100);
        }

        /// <summary>
        /// Builds a fresh copy of the current static counters, so each progress report holds the
        /// values as they stood when it was sent.
        /// </summary>
        private TeamsUserState GetTeamsUserState()
        {
            return new TeamsUserState
            {
                StartTime = Statistics.Teams_DiscoveryStartTime,
                LocationsDiscovered = Statistics.Teams_LocationsDiscovered,
                EmailFoldersCreated = Statistics.Teams_EmailFoldersCreated,
                ChannelFoldersCreated = Statistics.Teams_ChannelFoldersCreated,
                NotFoundErrors = Statistics.Teams_NotFoundErrors,
                BadGatewayErrors = Statistics.Teams_BadGatewayErrors,
                ForbiddenErrors = Statistics.Teams_ForbiddenErrors,
                AccessDeniedErrors = Statistics.Teams_AccessDeniedErrors,
                OtherErrors = Statistics.Teams_OtherErrors
            };
        }
    }
}
