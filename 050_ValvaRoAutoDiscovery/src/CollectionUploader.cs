/*
 * Uploads collection files to a Microsoft Graph drive and checks Graph sign-in. Each public method
 * builds its own AppConfig and Graph client. UploadCollections reads CreatedCollections.txt line
 * by line and uploads each named file into the configured document library, either at its root or
 * under a configured folder. Files below 4,000,000 bytes go up in a single PUT, and larger ones go
 * through a chunked upload session. Graph errors are logged and the loop continues, and progress
 * 100 is reported to the BackgroundWorker at the end.
 */
using ValvaRo.AutoDiscovery.Implementations.SharePoint;
using ValvaRo.AutoDiscovery.Utilities;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using ServiceException = Microsoft.Graph.Models.ODataErrors.ODataError;
using System;
using System.ComponentModel;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace ValvaRo.AutoDiscovery
{
    internal class CollectionUploader
    {
        /// <summary>
        /// Directory that holds both CreatedCollections.txt and the collection files it names.
        /// </summary>
        private string _collectionsDirectory = "";


        public CollectionUploader(string collectionsDirectory)
        {
            _collectionsDirectory = collectionsDirectory;
        }

        /// <summary>
        /// Forces a sign-in round trip by fetching only the signed-in user's id and discarding it.
        /// Success is signalled as progress 100, and a failure comes back as an exception from the
        /// await. minScopes picks the smaller scope set.
        /// </summary>
        public async Task PerformAuthenticationCheck(BackgroundWorker worker, bool minScopes = false)
        {
            var appConfig = new AppConfig();

            var graphClient = Implementations.SharePoint.GraphClientFactory.GetGraphServiceClient(appConfig.ClientId, appConfig.Authority, minScopes ? appConfig.MinScopes : appConfig.Scopes, TimeSpan.FromMinutes(5.0));
            var me = await graphClient.Me.GetAsync(r => r.QueryParameters.Select = new[] { "id" });

            worker.ReportProgress(100);
        }

        public async Task<string> RetrieveAuthToken()
        {
            var appConfig = new AppConfig();

            // Blocks on the factory's task with .Result instead of awaiting it, so this async
            // method finishes synchronously.
            return Implementations.SharePoint.GraphClientFactory.RetrieveAuthToken(appConfig.ClientId, appConfig.Authority, appConfig.MinScopes).Result;
        }

        public async Task UploadCollections(BackgroundWorker worker)
        {
            var appConfig = new AppConfig();

            var graphServiceClient =
                Implementations.SharePoint.GraphClientFactory.GetGraphServiceClient(appConfig.ClientId, appConfig.Authority, appConfig.Scopes, TimeSpan.FromHours(1.0));

            using (var collectionListFileStream = new StreamReader(Path.Combine(_collectionsDirectory, "CreatedCollections.txt")))
            {
                // The loop stops at end of file or at the first blank or whitespace-only line, so
                // any names after a blank line are not uploaded.
                for (var collection = collectionListFileStream.ReadLine();
                    !string.IsNullOrWhiteSpace(collection);
                    collection = collectionListFileStream.ReadLine())
                {
                    Logger.Log(LogProtocol.CentralDiscovery, "Uploading Collection: " + collection + "...");

                    using (var fileStream = System.IO.File.OpenRead(Path.Combine(_collectionsDirectory, collection)))
                    {
                        // A file of exactly 4,000,000 bytes or more takes the upload-session path.
                        if (fileStream.Length < 4000000)
                        {
                            try
                            {
                                // If FolderId is empty or whitespace, the file goes under the
                                // library root; otherwise it goes under that folder item.
                                // ItemWithPath uses the collection line as the relative path.
                                if (string.IsNullOrWhiteSpace(Globals.Settings.SharedConfig.FolderId))
                                    await graphServiceClient.Drives[Globals.Settings.SharedConfig.DocLibId].Items["root"]
                                        .ItemWithPath(collection)
                                        .Content.PutAsync(fileStream);
                                else
                                    await graphServiceClient.Drives[Globals.Settings.SharedConfig.DocLibId]
                                        .Items[Globals.Settings.SharedConfig.FolderId].ItemWithPath(collection)
                                        .Content.PutAsync(fileStream);
                            }
                            catch (ServiceException ex)
                            {
                                Logger.Log(LogProtocol.CentralDiscovery, "Failed uploading Small File");
                                Logger.Log(LogProtocol.CentralDiscovery, ex);
                            }
                        }
                        else
                        {
                            Logger.Log(LogProtocol.CentralDiscovery, "Large file detected, creating an upload session..");
                            UploadSession uploadSession = null;

                            try
                            {
                                if (string.IsNullOrWhiteSpace(Globals.Settings.SharedConfig.FolderId))
                                    uploadSession = await graphServiceClient.Drives[Globals.Settings.SharedConfig.DocLibId].Items["root"].ItemWithPath(collection)
                                                        .CreateUploadSession.PostAsync(new Microsoft.Graph.Drives.Item.Items.Item.CreateUploadSession.CreateUploadSessionPostRequestBody());
                                else
                                    uploadSession = await graphServiceClient.Drives[Globals.Settings.SharedConfig.DocLibId].Items[Globals.Settings.SharedConfig.FolderId].ItemWithPath(collection).
                                        CreateUploadSession.PostAsync(new Microsoft.Graph.Drives.Item.Items.Item.CreateUploadSession.CreateUploadSessionPostRequestBody());
                            }
                            catch (ServiceException ex)
                            {
                                Logger.Log(LogProtocol.CentralDiscovery, "Error while creating an upload session");
                                Logger.Log(LogProtocol.CentralDiscovery, ex);
                                continue;
                            }

                            // 320 × 4 × 1024 = 1,310,720 bytes per chunk. Graph upload sessions
                            // need chunk sizes in multiples of 320 KiB, and this is four of them.
                            var maxChunkSize = 320 * 4 * 1024;
                            // If creating the session failed, the loop has already moved on to the
                            // next collection.
                            var provider = new LargeFileUploadTask<DriveItem>(uploadSession, fileStream, maxChunkSize, graphServiceClient.RequestAdapter);

                            try
                            {
                                // Upload the file
                                var uploadResult = await provider.UploadAsync();

                                // An upload that fails without throwing ServiceException is only
                                // logged, and nothing is retried.
                                if (uploadResult.UploadSucceeded)
                                    Logger.Log(LogProtocol.CentralDiscovery, "Upload suceeded");
                                else
                                    Logger.Log(LogProtocol.CentralDiscovery, "Upload failed");
                            }
                            catch (ServiceException ex)
                            {
                                Logger.Log(LogProtocol.CentralDiscovery, "Error while uploading");
                                Logger.Log(LogProtocol.CentralDiscovery, ex);
                            }
                        }
                    }
                }
            }

            // This is reported even if some uploads failed, because those failures are only
            // logged.
            worker.ReportProgress(100);
        }
    }
}
