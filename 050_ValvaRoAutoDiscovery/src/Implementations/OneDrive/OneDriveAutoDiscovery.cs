/*
 * Finds the sub-folders of the signed-in user's OneDrive "Emails" folder through Microsoft Graph
 * and writes them out as a single collection. RunAutoDiscovery wraps GetCollectionsAsync. That
 * method pages through the drive's root children to find the folder, then pages through that
 * folder's children. Each child folder becomes a Location, and one Collection named after the
 * organisation goes to CollectionWriter. Counters live in the shared static Statistics and are
 * copied into a fresh OneDriveUserState for each ReportProgress(1, ...) call. Progress 100 marks a
 * written file, and 0 marks an exception that escaped GetCollectionsAsync.
 */
using ValvaRo.AutoDiscovery.DataComponents;
using ValvaRo.AutoDiscovery.Utilities;
using Microsoft.Graph;
using Microsoft.Kiota.Abstractions;
using ValvaRo.AutoDiscovery.Implementations.SharePoint;
using Microsoft.Graph.Models;
using Location = ValvaRo.AutoDiscovery.DataComponents.Location;
using ServiceException = Microsoft.Graph.Models.ODataErrors.ODataError;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace ValvaRo.AutoDiscovery.Implementations.OneDrive
{
    class OneDriveAutoDiscovery
    {
        private bool _createEmailsFolder;
        private string _emailsFolderName = string.Empty;

        public OneDriveAutoDiscovery(string emailsFolderName, bool createEmailsFolder)
        {
            _emailsFolderName = emailsFolderName;
            _createEmailsFolder = createEmailsFolder;
        }

        /// <summary>
        /// Main entry point to the module 
        /// Do all the processing required to collect data required to compose a JSON file (as per HLP)
        /// </summary>
        public async Task RunAutoDiscovery(BackgroundWorker worker)
        {
            // Graph ODataError failures are handled inside GetCollectionsAsync; any other
            // exception ends here, where it is logged and reported as progress 0 with no user
            // state.
            try
            {
                // Get all desired collections from specified endpoint
                await GetCollectionsAsync(worker);
            }
            catch (Exception ex)
            {
                Logger.Log(LogProtocol.OneDrive, ex);
                worker.ReportProgress(0);
            }
        }

        /// <summary>
        /// Collects all OneDrive sub-folders of the OneDrive 'Emails' folder and writes them as a collection
        /// </summary>
        private async Task GetCollectionsAsync(BackgroundWorker worker)
        {
            AppConfig appConfig = new AppConfig();
            // The client is built once from AppConfig's client id, authority and scopes and reused
            // for every request below.
            GraphServiceClient graphServiceClient = SharePoint.GraphClientFactory.GetGraphServiceClient(appConfig.ClientId, appConfig.Authority, appConfig.Scopes);

            // Recorded before any request so every progress snapshot, including error ones,
            // carries the start time.
            Statistics.OneDrive_DiscoveryStartTime = DateTime.Now;
            // Asks for up to 999 children per page; later pages are reached only through
            // OdataNextLink.
            Action<RequestConfiguration<Microsoft.Graph.Drives.Item.Items.Item.Children.ChildrenRequestBuilder.ChildrenRequestBuilderGetQueryParameters>> maxResultsQueryOptions = r => r.QueryParameters.Top = 999;

            List<Location> oneDriveSubFolderLocationList = new List<Location>();
            List<Collection> oneDriveCollectionList = new List<Collection>();

            try
            {
                // Get the Emails folder, paging through the root children until it is found
                var drive = await graphServiceClient.Me.Drive.GetAsync();
                var driveItems = await graphServiceClient.Drives[drive.Id].Items["root"].Children
                .GetAsync(maxResultsQueryOptions);
                // A match needs the folder facet and the exact, case-sensitive name "Emails"; a
                // file with that name is ignored.
                DriveItem emailsFolder = driveItems.Value.FirstOrDefault(folder => folder.Folder != null && folder.Name == "Emails");
                if (emailsFolder == null)
                {
                    // Follows next links until the folder turns up or the pages run out; WithUrl
                    // requests the full next-link URL, so the "root" segments of the builder do
                    // not shape the request.
                    while (driveItems.OdataNextLink != null)
                    {
                        driveItems = await graphServiceClient.Drives["root"].Items["root"].Children.WithUrl(driveItems.OdataNextLink).GetAsync();
                        emailsFolder = driveItems.Value.FirstOrDefault(folder => folder.Folder != null && folder.Name == "Emails");
                        if (emailsFolder != null)
                        {
                            break;
                        }
                    }
                }
                // Only logs; execution carries on to the next request.
                if (emailsFolder == null) { Logger.Log(LogProtocol.OneDrive, "Email folder is missing"); }

                // Use the Emails folder ID to get all of its subfolders
                var subFolders = await graphServiceClient.Drives[drive.Id].Items[emailsFolder.Id].Children
                .GetAsync(maxResultsQueryOptions);
                // Files are dropped so only folders become locations.
                List<DriveItem> subFolderList = subFolders.Value.Where(folder => folder.Folder != null).ToList();

                // Same paging as above, collecting folders from every page before any location is
                // built.
                while (subFolders.OdataNextLink != null)
                {
                    subFolders = await graphServiceClient.Drives["root"].Items["root"].Children.WithUrl(subFolders.OdataNextLink).GetAsync();
                    subFolderList.AddRange(subFolders.Value.Where(folder => folder.Folder != null));
                }

                // When no folders are found the loop is skipped, but a collection with an empty
                // location list is still written.
                if (subFolderList.Any())
                {
                    foreach (var subFolder in subFolderList)
                    {
                        // The folder name becomes Description and its web URL the path;
                        // Protocol.OneDrive goes through Location's protocol switch to set the
                        // prefix.
                        oneDriveSubFolderLocationList.Add(new Location(
                           subFolder.Id,
                            subFolder.Name,
                            subFolder.WebUrl,
                            Protocol.OneDrive)
                            );

                        // Incremented before the snapshot so the reported count includes this
                        // folder.
                        Statistics.OneDrive_LocationsDiscovered++;
                        worker.ReportProgress(1,
                            GetOneDriveUserState());
                    }
                }

                // Discovered sub-folders are added directly to a single collection named after the organisation
                string organisationDisplayName = await GetOrganisationDisplayNameAsync(graphServiceClient);
                // The object initialiser replaces the constructor's empty list with the gathered
                // locations.
                Collection oneDriveCollection = new Collection("OneDrive - " + organisationDisplayName, Protocol.OneDrive) { Locations = oneDriveSubFolderLocationList };
                oneDriveCollectionList.Add(oneDriveCollection);

                // Written as a one-element list; this step is reached only when every Graph call
                // above succeeded.
                CollectionWriter.WriteCollectionsToFile(oneDriveCollectionList);
                worker.ReportProgress(100);
            }
            catch (ServiceException ex)
            {
                // Gateway failures are counted apart from all other Graph error codes.
                if (ex.Error.Code == "BadGateway")
                {
                    Statistics.OneDrive_BadGatewayErrors++;
                }
                else
                {
                    Statistics.OneDrive_OtherErrors++;
                }

                Logger.Log(LogProtocol.OneDrive, "Issue encountered, skipping discovery for:" + Environment.NewLine +
                    "OneDrive:Error"
                    + ex.Error.Code);
                // On a Graph error no file is written and progress stays at 1 with the updated
                // counters instead of reaching 100.
                worker.ReportProgress(1,
                    GetOneDriveUserState());
            }
        }

        private async Task<string> GetOrganisationDisplayNameAsync(GraphServiceClient graphServiceClient)
        {
            var organization = await graphServiceClient.Organization
                .GetAsync();

            // Takes the first organization returned; an empty result throws
            // ArgumentOutOfRangeException, which RunAutoDiscovery catches.
            return organization.Value.ToList()[0].DisplayName;
        }

        /// <summary>
        /// A new object each call, so a consumer holding an earlier snapshot keeps the values from
        /// that moment.
        /// </summary>
        private OneDriveUserState GetOneDriveUserState()
        {
            return new OneDriveUserState
            {
                StartTime = Statistics.OneDrive_DiscoveryStartTime,
                LocationsDiscovered = Statistics.OneDrive_LocationsDiscovered,
                EmailFoldersCreated = Statistics.OneDrive_EmailFoldersCreated,
                BadGatewayErrors = Statistics.OneDrive_BadGatewayErrors,
                OtherErrors = Statistics.OneDrive_OtherErrors
            };
        }
    }

    /// <summary>
    /// Plain snapshot of the OneDrive counters, passed as the user state argument of
    /// ReportProgress.
    /// </summary>
    class OneDriveUserState
    {
        public DateTime StartTime { get; set; }   
        public int LocationsDiscovered { get; set; }
        public int EmailFoldersCreated { get; set; }
        public int BadGatewayErrors { get; set; }
        public int OtherErrors { get; set; }
    }
}
