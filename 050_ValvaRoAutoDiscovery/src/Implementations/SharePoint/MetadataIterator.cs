/*
 * Adds the email metadata columns from ColumnConfig to each given document library through
 * Microsoft Graph, then tests them by writing sample values onto an uploaded file.
 * RunMetadataIteration wraps IterateMetadataAsync, so any exception that ends the run is logged
 * and reported as progress 0. For each library, the iteration resolves the site and list behind
 * the drive and deletes legacy-group columns. It skips the library if another indexed column
 * remains, posts any missing columns, then uploads SampleFile.txt and patches its fields. All
 * counters live in the shared Statistics members, and GetMetadataUserState copies them into a new
 * object for every progress report.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Linq;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using ServiceException = Microsoft.Graph.Models.ODataErrors.ODataError;

namespace ValvaRo.AutoDiscovery.Implementations.SharePoint
{
    /// <summary>
    /// This class performs the iterations on Drives (document libraries) to add new metadata columns to them.
    /// </summary>
    internal class MetadataIterator
    {
        /// <summary>
        /// This asynchronous method calls `IterateMetadataAsync` to iterate through DocLibs using Microsoft Graph and add ValvaRo metadata columns to them.
        /// </summary>
        /// <param name="worker">A <see cref="BackgroundWorker"/> object, passed in from the view model, used to report progress.</param>
        /// <param name="uniqueDocLibList">A List of document library IDs, passed in from the view model.</param>
        public async Task RunMetadataIteration(BackgroundWorker worker, List<string> uniqueDocLibList)
        {
            // Any exception not caught inside the iteration stops the whole run here, and
            // libraries not yet reached are left untouched.
            try
            {
                await this.IterateMetadataAsync(worker, uniqueDocLibList);
            }
            catch (Exception ex)
            {
                Utilities.Logger.Log(Utilities.LogProtocol.Metadata, ex);
                // Reports 0 with no user state, which sets this case apart from the normal final
                // report of 100.
                worker.ReportProgress(0);
            }
        }

        /// <summary>
        /// This asynchronous method iterates through DocLibs using Microsoft Graph and adds ValvaRo metadata columns to them.
        /// </summary>
        /// <param name="worker">A <see cref="BackgroundWorker"/> object, passed in from the view model, used to report progress.</param>
        /// <param name="uniqueDocLibList">A List of document library IDs, passed in from the view model.</param>
        private async Task IterateMetadataAsync(BackgroundWorker worker, List<string> uniqueDocLibList)
        {
            AppConfig appConfig = new AppConfig();
            // One ColumnConfig instance serves every library, so the sample dates are fixed when
            // the run starts.
            ColumnConfig columnConfig = new ColumnConfig();

            GraphServiceClient graphClient = GraphClientFactory.GetGraphServiceClient(appConfig.ClientId, appConfig.Authority, appConfig.MetadataScopes);
            // A minimal request for the signed-in user's id. If authentication fails, it throws
            // here, before any library is changed.
            User checkAuth = await graphClient.Me.GetAsync(r => r.QueryParameters.Select = new[] { "id" });

            // This method sets only the start time. The other counters are only ever added to, and
            // nothing here resets them.
            Statistics.SharePoint_Metadata_IterationStartTime = DateTime.Now;

            foreach (string docLibId in uniqueDocLibList)
            {
                // Resolves the drive id to its SharePoint site and list ids, which the column and
                // list item endpoints need.
                Drive docLibForReferences = await graphClient.Drives[docLibId].GetAsync(r => r.QueryParameters.Select = new[] { "sharepointids", "id" });

                var currentColumns = await graphClient.Sites[docLibForReferences.SharePointIds.SiteId].Lists[docLibForReferences.SharePointIds.ListId].Columns.GetAsync(r => r.QueryParameters.Select = new[] { "id", "columnGroup" });
                List<ColumnDefinition> legacyColumns =
                    currentColumns.Value.Where(c => c.ColumnGroup == columnConfig.LegacyColumnGroupName).ToList();
                if (legacyColumns.Count > 0)
                {
                    foreach (ColumnDefinition legacyColumn in legacyColumns)
                    {
                        // Deletes legacy columns by id, one request at a time. A failure here is
                        // not caught locally and ends the whole run.
                        await graphClient.Sites[docLibForReferences.SharePointIds.SiteId].Lists[docLibForReferences.SharePointIds.ListId].Columns[legacyColumn.Id].DeleteAsync();
                        Statistics.SharePoint_Metadata_LegacyColumnsDeleted += 1;
                    }
                }
                // The percentage stays at 1 throughout; the counts travel in the user state.
                worker.ReportProgress(1, this.GetMetadataUserState());

                // Read again after the deletions, so removed legacy columns no longer count. Name
                // is selected here for the existence check below.
                currentColumns = await graphClient.Sites[docLibForReferences.SharePointIds.SiteId].Lists[docLibForReferences.SharePointIds.ListId].Columns.GetAsync(r => r.QueryParameters.Select = new[] { "id", "indexed", "hidden", "columnGroup", "name", "displayName" });
                // Counts indexed columns outside ColumnGroupName. For example, a list with one
                // indexed column in another group gives 1, so the library is skipped. A rerun
                // where only this tool's group columns are indexed gives 0 and proceeds.
                int indexedColumnCount = currentColumns.Value.Count(c => c.Indexed.GetValueOrDefault() && c.ColumnGroup != columnConfig.ColumnGroupName);
                if (indexedColumnCount > 0)
                {
                    Statistics.SharePoint_Metadata_InsufficientIndexedColumnSpaceCount += 1;
                    Statistics.SharePoint_Metadata_IterationsFailed += 1;
                    Utilities.Logger.Log(Utilities.LogProtocol.Metadata, "Insufficient Indexed Column Space in DocLib: " + docLibId);
                    worker.ReportProgress(1, this.GetMetadataUserState());
                    // A skipped library gets no columns and no sample file.
                    continue;
                }
                else
                {
                    // Stays true unless a column post fails, and gates the sample upload.
                    bool columnIterationSuccess = true;

                    foreach (var column in columnConfig.ColumnList)
                    {
                        // Matched by Name alone, against every column that the read returned.
                        bool checkForColumnExists = currentColumns.Value.Any(c => c.Name == column.Name);
                        if (!checkForColumnExists)
                        {
                            try
                            {
                                await graphClient.Sites[docLibForReferences.SharePointIds.SiteId].Lists[docLibForReferences.SharePointIds.ListId].Columns.PostAsync(column);
                                Statistics.SharePoint_Metadata_ValvaRoColumnsCount += 1;
                                Statistics.SharePoint_Metadata_ColumnsAdded += 1;
                                // Indexed is nullable, and a null value is counted as not indexed.
                                if (column.Indexed.HasValue && column.Indexed.Value)
                                {
                                    Statistics.SharePoint_Metadata_ColumnsIndexed += 1;
                                }
                                else
                                {
                                    Statistics.SharePoint_Metadata_ColumnsNotIndexed += 1;
                                }
                            }
                            catch (ServiceException ex)
                            {
                                Utilities.Logger.Log(Utilities.LogProtocol.Metadata, ex);
                                Statistics.SharePoint_Metadata_QueryIssues += 1;
                                Statistics.SharePoint_Metadata_IterationsFailed += 1;
                                columnIterationSuccess = false;
                                // Stops at the first failed post, so later columns are not
                                // attempted. Exceptions other than ODataError are not caught here
                                // and end the run.
                                break;
                            }
                        }
                        else
                        {
                            Statistics.SharePoint_Metadata_ValvaRoColumnsCount += 1;
                            // ValvaRoColumnsCount rises on this branch too, so it counts
                            // definitions present, whether added or found.
                            Statistics.SharePoint_Metadata_ColumnsSkipped += 1;
                        }
                        worker.ReportProgress(1, this.GetMetadataUserState());
                    }

                    // A library with a failed column post gets no sample file and is not counted
                    // as succeeded.
                    if (columnIterationSuccess)
                    {
                        DriveItem uploadedFile = null;
                        // Creates or truncates SampleFile.txt in the working directory, so the
                        // uploaded content is zero bytes.
                        using (Stream fileStream = System.IO.File.Create("SampleFile.txt"))
                        {
                            try
                            {
                                // Uploads to the drive root under the same file name in every
                                // library.
                                uploadedFile = await graphClient
                                            .Drives[docLibForReferences.Id]
                                            .Items["root"]
                                            .ItemWithPath(Path.GetFileName("SampleFile.txt"))
                                            .Content
                                            .PutAsync(fileStream);
                                // The list item ID is read with the upload. The fields update
                                // below needs that ID.
                                uploadedFile.ListItem = await graphClient.Drives[docLibForReferences.Id].Items[uploadedFile.Id].ListItem.GetAsync(r => r.QueryParameters.Select = new[] { "id" });
                                Statistics.SharePoint_Metadata_SampleFilesUploaded += 1;
                            }
                            catch (ServiceException ex)
                            {
                                Utilities.Logger.Log(Utilities.LogProtocol.Metadata, ex);
                                Statistics.SharePoint_Metadata_QueryIssues += 1;
                                // If the upload throws, uploadedFile stays null and the patch
                                // below is skipped.
                                Statistics.SharePoint_Metadata_IterationsFailed += 1;
                            }
                        }

                        if (uploadedFile != null)
                        {
                            try
                            {
                                // Only a successful patch counts the library as succeeded.
                                await graphClient.Sites[docLibForReferences.SharePointIds.SiteId].Lists[docLibForReferences.SharePointIds.ListId].Items[uploadedFile.ListItem.Id].Fields.PatchAsync(columnConfig.SampleMetadata);
                                Statistics.SharePoint_Metadata_SampleFilesUpdated += 1;
                                Statistics.SharePoint_Metadata_IterationsSucceeded += 1;
                            }
                            catch (ServiceException ex)
                            {
                                Utilities.Logger.Log(Utilities.LogProtocol.Metadata, ex);
                                Statistics.SharePoint_Metadata_QueryIssues += 1;
                                Statistics.SharePoint_Metadata_IterationsFailed += 1;
                            }
                        }
                        uploadedFile = null;
                    }
                    worker.ReportProgress(1, this.GetMetadataUserState());
                }
            }
            // The final report of 100 is sent even when the id list is empty.
            worker.ReportProgress(100, this.GetMetadataUserState());
        }

        /// <summary>
        /// Builds a new snapshot of the static counters for each report, so a listener receives the
        /// values as they were when that report was sent.
        /// </summary>
        private MetadataUserState GetMetadataUserState()
        {
            return new MetadataUserState()
            {
                StartTime = Statistics.SharePoint_Metadata_IterationStartTime,
                ValvaRoColumnsCount = Statistics.SharePoint_Metadata_ValvaRoColumnsCount,
                ColumnsAdded = Statistics.SharePoint_Metadata_ColumnsAdded,
                ColumnsSkipped = Statistics.SharePoint_Metadata_ColumnsSkipped,
                QueryIssues = Statistics.SharePoint_Metadata_QueryIssues,
                IterationsSucceeded = Statistics.SharePoint_Metadata_IterationsSucceeded,
                IterationsFailed = Statistics.SharePoint_Metadata_IterationsFailed,
                SampleFilesUploaded = Statistics.SharePoint_Metadata_SampleFilesUploaded,
                SampleFilesUpdated = Statistics.SharePoint_Metadata_SampleFilesUpdated,
                InsuficcientIndexedColumnSpaceCount = Statistics.SharePoint_Metadata_InsufficientIndexedColumnSpaceCount,
                LegacyColumnsDeleted = Statistics.SharePoint_Metadata_LegacyColumnsDeleted,
                ColumnsIndexed = Statistics.SharePoint_Metadata_ColumnsIndexed,
                ColumnsNotIndexed = Statistics.SharePoint_Metadata_ColumnsNotIndexed
            };
        }
    }
}
