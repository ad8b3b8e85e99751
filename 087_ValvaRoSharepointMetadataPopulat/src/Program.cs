/*
 * Runs one pass that fills in metadata for files changed within a stored time window. Main checks
 * the enable flag and tenant site, reads settings and progress, then treats the resolved site IDs
 * as one source and each configured document library as a further source. ProcessBatchLoop pages
 * through a source batch by batch, downloading each file, extracting metadata and uploading it
 * back, and saving a checkpoint after each batch of the last source. Only after every source
 * finishes does Main move the current time to the end time and save it. Any exception is logged
 * and the process then ends normally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Common.Registry;
using ValvaRo.Authentication;
using Microsoft.Graph;
using ServiceException = Microsoft.Kiota.Abstractions.ApiException;
using Newtonsoft.Json;
using Pellenex.Diagnostics;

namespace ValvaRo.Sharepoint.MetadataPopulator
{
    internal class Program
    {
        public static async Task Main(string[] args)
        {
            try
            {
                Logger.Instance.Log("Main", "Start", ReportLevelType.Info);
                Console.WriteLine($"Initializing {DateTime.Now}");
                // Throwing here sends control to the outer catch, so a disabled run only logs the
                // reason and ends before any work starts.
                if (!UserSettings.SharepointMetadataPopulatorEnabled)
                {
                    throw new InvalidOperationException("SharepointMetadataPopulatorEnabled is false");
                }
                var tenantUrl = UserSettings.SharepointMetadataPopulatorTenantSite;
                if (string.IsNullOrWhiteSpace(tenantUrl))
                {
                    throw new InvalidOperationException("SharepointMetadataPopulatorTenantSite is required");
                }
                var settingsManager = new Managers.SettingsManager();
                settingsManager.Initialize();
                var settings = settingsManager.Read();
                Logger.Instance.Log("Settings ", JsonConvert.SerializeObject(settings), ReportLevelType.Info);
                Console.WriteLine("Settings: " + JsonConvert.SerializeObject(settings));
                // A batch size of zero or less is rejected before any Graph client or progress
                // file is set up.
                if (settings.BatchSize <= 0)
                {
                    throw new InvalidOperationException("Batch size should be greater than 0 in settings file.");
                }
                var httpClient = new HttpClient();
                var metadataColumnsManager = new Managers.MetadataColumnsManager(httpClient, tenantUrl);
                // The same two flags also guard CreateColumns for each file in ProcessBatchLoop,
                // so both conditions need to change together.
                if (!settings.SkipColumnCreation && !settings.OnePlaceMode)
                {
                    await metadataColumnsManager.Initialize();
                }
                var graphClient = GetGraphServiceClient(tenantUrl);
                var graphManager = new Managers.GraphManager(graphClient, settings.BatchSize);
                graphManager.Initialize();
                var siteIds = new List<string>();
                // SiteUrls must be non-null here; an empty list leaves siteIds empty, so the site
                // step below is skipped.
                if (settings.SiteUrls.Any())
                {
                    siteIds = await graphManager.GetSiteIdsFromSiteUrls(settings.SiteUrls);
                }
                var documentLibraries = settings.DocumentLibraries;
                var progressManager = new Managers.ProgressManager();
                progressManager.Initialize();
                var progress = progressManager.Read();
                // Any reset happens before the first source reads the progress, so every source
                // works from the same reset window.
                if (progressManager.ResetRequired(progress))
                {
                    Logger.Instance.Log("Resetting progress", JsonConvert.SerializeObject(progress), ReportLevelType.Info);
                    progress = progressManager.Reset(progress);
                }
                Logger.Instance.Log("Progress ", JsonConvert.SerializeObject(progress), ReportLevelType.Info);
                Console.WriteLine("Progress: " + JsonConvert.SerializeObject(progress));
                var metadataManager = new Managers.MetadataManager();
                metadataManager.Initialize();
                var totalProcessedCount = 0;
                var totalErrorCount = 0;
                try
                {
                    // All site IDs form a single source; it is passed as the last source only when
                    // no document library comes after it.
                    if (siteIds != null && siteIds.Any())
                    {
                        //process siteids from sitesURLS
                        Logger.Instance.Log("Started processing Site IDs", string.Empty, ReportLevelType.Info);
                        Console.WriteLine($"\nStarted processing Site IDs at {DateTime.Now}");
                        // Zero starting counts make the returned values the counts for this source
                        // alone, which are then added to the totals.
                        var (processedCount, errorCount) = await ProcessBatchLoop(
                            siteIds,
                            progress,
                            progressManager,
                            graphManager,
                            settings,
                            metadataColumnsManager,
                            metadataManager,
                            0,
                            0,
                            documentLibraries == null || !documentLibraries.Any());
                        totalProcessedCount += processedCount;
                        totalErrorCount += errorCount;
                    }
                    if (documentLibraries != null && documentLibraries.Any())
                    {
                        //then get document libraries
                        Logger.Instance.Log("Started processing Document Libraries", string.Empty, ReportLevelType.Info);
                        Console.WriteLine($"\nStarted processing Document Libraries at {DateTime.Now}");
                        foreach (var documentLibrary in documentLibraries)
                        {
                            // Each library is its own source, and only the entry whose IndexOf
                            // equals Count - 1 saves checkpoints; with three libraries, that is
                            // the one at index 2.
                            var (processedCount, errorCount) = await ProcessBatchLoop(
                            documentLibrary,
                            progress,
                            progressManager,
                            graphManager,
                            settings,
                            metadataColumnsManager,
                            metadataManager,
                            0,
                            0,
                            documentLibraries.IndexOf(documentLibrary) == documentLibraries.Count - 1);
                            totalProcessedCount += processedCount;
                            totalErrorCount += errorCount;
                        }
                    }
                    // The end time is only written after every source has finished, so a crash
                    // part-way leaves the last source's latest batch checkpoint (or, before that
                    // source, the checkpoint the run began from) in place for the next run.
                    progress.CurrentLastModifiedTime = progress.EndLastModifiedTime;
                    // This writes the original progress object, which the loops never changed
                    // because each one worked on its own copy.
                    progressManager.Write(progress);
                    Logger.Instance.Log($"Finished processing items {totalProcessedCount}, errors {totalErrorCount}", string.Empty, ReportLevelType.Info);
                    Console.WriteLine($"\nFinished processing items {totalProcessedCount}, errors {totalErrorCount} at {DateTime.Now}");
                }
                finally
                {
                    // Terminate runs even when a source throws, before the exception reaches the
                    // outer catch.
                    metadataManager.Terminate();
                }
            }
            catch (Exception ex)
            {
                // Exceptions stop here after logging, so a failed run still goes through the
                // finally block below.
                Logger.Instance.Log("Main", ex, ReportLevelType.Error);
                Console.WriteLine(ex.ToString());
            }
            finally
            {
                Logger.Instance.Log("Main", "End", ReportLevelType.Info);
                // Flushing before any key wait means the log is complete even if the console
                // window is left open.
                Logger.Instance.Flush();
                // Only a run at a console waits for a key press; an unattended run ends by itself.
                if (Environment.UserInteractive && !Console.IsInputRedirected)
                {
                    Console.Write("Press any key to continue...");
                    Console.ReadKey();
                }
            }
        }

        /// <summary>
        /// Pages through one source from the current to the end modified time, and returns the
        /// processed and error counts added to the starting values passed in. Only the last
        /// source saves its checkpoints: every source resumes from the saved one, and the sources
        /// after an earlier one have not reached that earlier one's checkpoint yet.
        /// </summary>
        private static async Task<(int, int)> ProcessBatchLoop(
            object data,
            Models.Progress progress,
            Managers.ProgressManager progressManager,
            Managers.GraphManager graphManager,
            Models.Settings settings,
            Managers.MetadataColumnsManager metadataColumnsManager,
            Managers.MetadataManager metadataManager,
            int _processedCount,
            int _errorCount,
            bool lastSource)
        {
            // Counting starts from the values passed in, which Main always gives as zero.
            var processedCount = _processedCount;
            var errorCount = _errorCount;
            // Working on a copy leaves the shared progress untouched, so the next source still
            // starts from the same CurrentLastModifiedTime.
            var progressCopy = progress.ShallowCopy();
            // startLastModifiedTime is the cursor for the next Graph query; it moves past every
            // file, while the copy's CurrentLastModifiedTime is the checkpoint that gets saved.
            var startLastModifiedTime = progressCopy.CurrentLastModifiedTime;
            while (true)
            {
                var endLastModifiedTime = progressCopy.EndLastModifiedTime;
                Managers.BatchInfo batchInfo = null;
                // Only 503 and 500 responses are retried: attempt 0 fails and waits 1000 ms,
                // attempt 1 fails and waits 2000 ms, and attempt 2 rethrows. Any other error ends
                // this source and reaches Main's catch.
                int retries = 3;
                for (int attempt = 0; attempt < retries; attempt++)
                {
                    try
                    {
                        batchInfo = await graphManager.GetNextBatch(data, startLastModifiedTime, endLastModifiedTime);
                        break;
                    }
                    catch (ServiceException ex) when (ex.ResponseStatusCode == (int)HttpStatusCode.ServiceUnavailable || ex.ResponseStatusCode == (int)HttpStatusCode.InternalServerError)
                    {
                        Console.WriteLine($"Graph service error on attempt {attempt + 1}: {ex.Message}");
                        if (attempt == retries - 1) throw;
                        await Task.Delay((int)Math.Pow(2, attempt) * 1000);
                    }
                }
                // batchInfo is set here, because the retry loop either breaks after assigning it
                // or rethrows.
                Logger.Instance.Log($"File Batch count: {batchInfo.FileInfos.Count}, Remaining Files: {batchInfo.TotalFileInfos}", string.Empty, ReportLevelType.Info);
                // An empty batch is the only way out of the loop; no write happens on this path,
                // so the last saved checkpoint is the one from the previous batch.
                if (batchInfo.FileInfos.Count == 0)
                {
                    progressCopy.CurrentLastModifiedTime = progressCopy.EndLastModifiedTime;
                    break;
                }
                foreach (var fileInfo in batchInfo.FileInfos)
                {
                    try
                    {
                        // Created is checked per site and list, so columns are created at most
                        // once for each pair where that check tracks them.
                        if (!settings.SkipColumnCreation && !settings.OnePlaceMode && !metadataColumnsManager.Created(fileInfo.SiteId, fileInfo.ListId))
                        {
                            await metadataColumnsManager.CreateColumns(fileInfo);
                        }
                        // Files are downloaded only when the existence check is turned off or the
                        // file reports no metadata; other files are counted but left unchanged.
                        if (settings.SkipCheckForMetadataExistence || fileInfo.MetadataExists == false)
                        {
                            string filePath = null;
                            try
                            {
                                // If the download throws, filePath stays null and the finally
                                // block deletes nothing; if extraction or upload throws, the
                                // temporary file is still deleted.
                                filePath = await graphManager.DownloadFileToTempArea(fileInfo.SiteId, fileInfo.ListId, fileInfo.ListItemId, fileInfo.FileName);
                                var metadata = metadataManager.GetMetadata(filePath);
                                await graphManager.UploadMetadata(fileInfo.SiteId, fileInfo.ListId, fileInfo.ListItemId, metadata, settings.OnePlaceMode);
                                Console.WriteLine($"Successfully processed: {fileInfo.FileName} at {DateTime.Now}");
                            }
                            finally
                            {
                                if (!string.IsNullOrWhiteSpace(filePath))
                                {
                                    System.IO.File.Delete(filePath);
                                }
                            }
                        }
                        else
                        {
                            Console.WriteLine($"Skip processing: {fileInfo.FileName} at {DateTime.Now}");
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Instance.Log($"Error processing item: {fileInfo.WebUrl}", ex, ReportLevelType.Error);
                        Console.WriteLine($"Failed processed: {fileInfo.FileName} at {DateTime.Now}");
                        errorCount++;
                    }
                    finally
                    {
                        // The next batch starts after every file, but the saved checkpoint stops
                        // before the first failed file of this source, so a resume retries it.
                        startLastModifiedTime = fileInfo.LastModifiedTime;
                        // The counts stay equal only while this call has had no failure. With
                        // files at t1 (ok), t2 (fails) and t3 (ok), the checkpoint stays at t1,
                        // while the next batch starts after t3.
                        if (errorCount == _errorCount)
                        {
                            progressCopy.CurrentLastModifiedTime = startLastModifiedTime;
                        }
                        // Every file is counted, whether it was processed, skipped or failed.
                        processedCount++;
                    }
                }

                // Progress is saved once per batch, so a crash in the last source repeats at most
                // its current batch.
                if (lastSource)
                {
                    // The copy is written with the checkpoint reached in this batch, which may lag
                    // behind the cursor after a failure.
                    progressManager.Write(progressCopy);
                }
                Logger.Instance.Log($"Processed items {processedCount}, errors {errorCount} ( {batchInfo.FileInfos.Count} of {batchInfo.TotalFileInfos} )", string.Empty, ReportLevelType.Info);
                Console.WriteLine($"Processed items {processedCount}, errors {errorCount} ( {batchInfo.FileInfos.Count} of {batchInfo.TotalFileInfos} ) at {DateTime.Now}");
            }
            // Reached only after an empty batch, because any other exit from the loop is an
            // exception.
            return (processedCount, errorCount);
        }

        private static GraphServiceClient GetGraphServiceClient(string tenantUrl)
        {
            // The final handler is a plain HttpClientHandler and the base URL comes from user
            // settings; the authentication callback runs once for each request.
            return new GraphServiceClient(GraphClientFactory.Create(finalHandler: new HttpClientHandler()),
                new DelegateAuthenticationProvider((requestMessage) =>
                {
                    // A token is looked up for each request here instead of being kept in this
                    // class.
                    var token = GetGraphToken(tenantUrl);
                    requestMessage.Headers.Add("Authorization", new AuthenticationHeaderValue("Bearer", token).ToString());
                    return Task.FromResult(0);
                }), UserSettings.GraphBaseUrl);
        }

        private static string GetGraphToken(string url)
        {
            var uri = new Uri(url);
            var domain = uri.Host;
            var autheticationInfo = AuthenticationInfoProvider.Instance.GetAuthenticationInfo(domain, "graph");
            // When the token is not available, an empty string comes back and the request is still
            // sent, with nothing after Bearer.
            if (autheticationInfo.Status != AuthenticationInfoStatus.Available)
            {
                return string.Empty;
            }
            return autheticationInfo.AuthenticationTokenAsString;
        }
    }
}
