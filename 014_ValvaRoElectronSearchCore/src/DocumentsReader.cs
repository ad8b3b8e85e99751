using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Cyredor.Search;
using ValvaRo.ElectronSearch.Core.Collections;
using ValvaRo.ElectronSearch.Core.Models;
using ValvaRo.Search;
using MmSearch;
using Newtonsoft.Json;
using Index = Cyredor.Search.Index;
using Location = MmSearch.Location;
using QueryBuilder = MmSearch.QueryBuilder;

namespace ValvaRo.ElectronSearch.Core
{
    /// <summary>
    /// Class that handles Documents related queries
    /// </summary>
    public class DocumentsReader
    {
        /// <summary>
        /// Name of the fake SentDateUtc column from Electron that is sent to the engine
        /// </summary>
        private const string SentDateUtcColumnName = "SentDateUtc";

        /// <summary>
        /// Name of the SentDate field in the Lucene index returned as a result
        /// </summary>
        private const string SentDateFieldName = "SentDate";

        /// <summary>
        /// Maximum number of top documents (documents displayed on New Tab)
        /// </summary>
        private const int TopDocumentsMaxCount = 5;

        /// <summary>
        /// Search index generator
        /// </summary>
        private readonly Index index;

        /// <summary>
        /// Locations manager
        /// </summary>
        private readonly SearchLocationManager searchLocationManager;

        /// <summary>
        /// Filer cache lookup
        /// </summary>
        private readonly FilerCacheLookup<Location> filerCacheLookup;

        /// <summary>
        /// Preview generator
        /// </summary>
        private readonly PreviewGeneratorEx previewGenerator;

        /// <summary>
        /// Cached results
        /// </summary>
        private CachedResults cachedResults;

        /// <summary>
        /// The ref parameter is copied into a field, so later reassignment of the caller's variable
        /// is not seen here; mutations of the shared CachedResults object are.
        /// </summary>
        public DocumentsReader(Index index, SearchLocationManager searchLocationManager, FilerCacheLookup<Location> filerCacheLookup, PreviewGeneratorEx previewGenerator, ref CachedResults cachedResults)
        {
            this.index = index;
            this.searchLocationManager = searchLocationManager;
            this.filerCacheLookup = filerCacheLookup;
            this.previewGenerator = previewGenerator;
            this.cachedResults = cachedResults;
        }

        /// <summary>
        /// Warms up the Lucene caches and JIT
        /// </summary>
        public void Warmup()
        {
            // Run a dummy query to warm up the index searcher
            QueryBuilder queryBuilder = new QueryBuilder(searchLocationManager.IndexedLocations, new DocumentsQueryRequestFields(), new SortEventArgs(SentDateFieldName, true), "minimum", "maximum");
            // The query's results are discarded; only the side effect of running one query matters
            // here.
            new QueryRunner(this.index, queryBuilder).Execute();
        }

        /// <summary>
        /// Performs a query to Lucene's index
        /// </summary>
        /// <param name="requestString">Request string</param>
        /// <returns>Response string. Payload contains an index list</returns>
        public string Query(string requestString)
        {
            DocumentsQueryRequest request = JsonConvert.DeserializeObject<DocumentsQueryRequest>(requestString);

            // The cache is replaced before the handle is reset, so any handle issued for the
            // previous result set stops validating after this call.
            QueryResultsAll(request);
            cachedResults.ResetDocumentsHandle();

            // The response carries only the new handle and the total count; clients fetch
            // documents afterwards through Results with that handle.
            return JsonConvert.SerializeObject(new DocumentsQueryResponse(cachedResults.DocumentsHandle, cachedResults.DocumentsAll.Count));
        }

        /// <summary>
        /// Sorts current results
        /// </summary>
        /// <param name="requestString">Request string</param>
        /// <returns>Response string. Payload contains an index list</returns>
        public string Sort(string requestString)
        {
            DocumentsSortRequest request = JsonConvert.DeserializeObject<DocumentsSortRequest>(requestString);

            // The handle is checked before sorting, so a stale handle leaves the cached order
            // unchanged.
            cachedResults.ValidateDocumentsHandle(request);
            SortResults(request);
            // Sorting changes every index into DocumentsAll, so a new handle is issued and indices
            // from earlier pages become invalid.
            cachedResults.ResetDocumentsHandle();

            return JsonConvert.SerializeObject(new DocumentsSortResponse(cachedResults.DocumentsHandle));
        }

        /// <summary>
        /// Gets a chunk of results for the given range
        /// </summary>
        /// <param name="requestString">Request string</param>
        /// <returns>Response string. Payload contains a documents list</returns>
        public string Results(string requestString)
        {
            DocumentsResultsRequest request = JsonConvert.DeserializeObject<DocumentsResultsRequest>(requestString);

            cachedResults.ValidateDocumentsHandle(request);
            List<DisplayDocument> results = GetResultsChunked(request);

            return JsonConvert.SerializeObject(new DocumentsResultsResponse(cachedResults.DocumentsHandle, request.StartIndex, results));
        }

        /// <summary>
        /// Gets top results from the query in sort order
        /// </summary>
        /// <param name="requestString">Request string</param>
        /// <returns>Response string. Payload contains a documents list</returns>
        public string TopResults(string requestString)
        {
            DocumentsTopResultsRequest request = JsonConvert.DeserializeObject<DocumentsTopResultsRequest>(requestString);

            cachedResults.ValidateDocumentsHandle(request);
            List<DisplayDocument> results = GetTopResults(request);

            return JsonConvert.SerializeObject(new DocumentsTopResultsResponse(cachedResults.DocumentsHandle, results, cachedResults.DocumentsAll));
        }

        /// <summary>
        /// Generates the HTML for document preview from the original HTML for the given index
        /// </summary>
        /// <param name="requestString">Request string</param>
        /// <returns>Response string. Payload contains HTML</returns>
        public string Preview(string requestString)
        {
            DocumentsPreviewRequest request = JsonConvert.DeserializeObject<DocumentsPreviewRequest>(requestString);

            cachedResults.ValidateDocumentsHandle(request);
            // The generated preview is serialized as is, so the client
            // receives it as HTML.
            string previewHtml = GetPreviewHtml(request);

            return JsonConvert.SerializeObject(new DocumentsPreviewResponse(cachedResults.DocumentsHandle, previewHtml));
        }

        /// <summary>
        /// Finds the indices for documents in the cached set of results
        /// </summary>
        /// <param name="requestString">Request string</param>
        /// <returns>Response string. Payload contains an index list</returns>
        public string Find(string requestString)
        {
            DocumentsFindRequest request = JsonConvert.DeserializeObject<DocumentsFindRequest>(requestString);

            cachedResults.ValidateDocumentsHandle(request);
            List<int> indices = GetIndices(request);

            return JsonConvert.SerializeObject(new DocumentsFindResponse(cachedResults.DocumentsHandle, indices));
        }

        /// <summary>
        /// Gets the Lucene indices for the given documents
        /// </summary>
        /// <param name="request">Request with a document locations</param>
        /// <returns>List of indices.</returns>
        private List<int> GetIndices(DocumentsFindRequest request)
        {
            // The request order is kept in this list so the returned indices line up one to one
            // with the requested locations.
            var documentLocations = request.DocumentLocations.Select(dl => new ValvaRo.Search.Location(dl.Protocol, dl.Path, dl.FolderSeparator)).ToList();
            var sortedDocumentLocations = new List<ValvaRo.Search.Location>(documentLocations);
            // BinarySearch below needs a sorted copy; sorting the original list would break the
            // output order.
            sortedDocumentLocations.Sort();
            // Narrowing to matching documents first keeps the per-location lookup below over a
            // small list rather than the full cache.
            var documents = cachedResults.DocumentsAll.FindAll(document => sortedDocumentLocations.BinarySearch(document.DocumentLocation) >= 0);
            List<int> indices = new List<int>();
            foreach (ValvaRo.Search.Location documentLocation in documentLocations)
            {
                DisplayDocument doc = documents.FirstOrDefault(d => d.DocumentLocation == documentLocation);
                // Missing locations yield -1. Only the first match for a location is reported,
                // even if it occurs more than once.
                indices.Add(doc == null ? -1 : cachedResults.DocumentsAll.IndexOf(doc));
            }

            return indices;
        }

        /// <summary>
        /// This uses the stored results and returns a chunk of results for display
        /// </summary>
        /// <param name="request">Document results request</param>
        /// <returns>Range of results starting at the given index</returns>
        private List<DisplayDocument> GetResultsChunked(DocumentsResultsRequest request)
        {
            // StartIndex 0 is allowed on an empty result set so an empty page can be requested;
            // any other index must fall inside the list.
            if (request.StartIndex < 0 || (request.StartIndex != 0 && request.StartIndex >= cachedResults.DocumentsAll.Count))
            {
                throw new InvalidOperationException($"StartIndex is invalid. Should be between 0 and {cachedResults.DocumentsAll.Count - 1} for current query.");
            }

            // Pages are bounded to 20 through 200 documents per request.
            if (request.MaxCount < 20 || request.MaxCount > 200)
            {
                throw new InvalidOperationException("MaxCount is invalid. Should be between 20 and 200.");
            }

            // The last page is truncated. For example, 250 results, StartIndex 200 and MaxCount
            // 100 return 50 documents.
            return cachedResults.DocumentsAll.GetRange(request.StartIndex, Math.Min(request.MaxCount, cachedResults.DocumentsAll.Count - request.StartIndex));
        }

        /// <summary>
        /// This uses the stored results and returns the top results for display
        /// </summary>
        /// <param name="request">Document top results request</param>
        /// <returns>Range of results starting at the given index</returns>
        private List<DisplayDocument> GetTopResults(DocumentsTopResultsRequest request)
        {
            // The requested count may not exceed the number of documents the priority queue keeps.
            if (request.MaxCount < 1 || request.MaxCount > TopDocumentsMaxCount)
            {
                throw new InvalidOperationException($"MaxCount is invalid. Should be between 1 and {TopDocumentsMaxCount}.");
            }

            // DocumentsTop may hold fewer than the maximum when the query matched fewer documents,
            // so the count is clamped.
            return cachedResults.DocumentsTop.GetRange(0, Math.Min(request.MaxCount, cachedResults.DocumentsTop.Count));
        }

        /// <summary>
        /// Gets all the results and stores them in memory
        /// Gets the top results as well (most relevant or recent)
        /// </summary>
        /// <param name="request">Query request from engine</param>
        private void QueryResultsAll(DocumentsQueryRequest request)
        {
            List<DisplayDocument> allDocumentsResults;
            List<DisplayDocument> topDocumentsResults;
            QueryRunner queryRunner;

            // Results are gathered into locals and assigned to the cache only after the query
            // succeeds, so a failing query leaves the previous results in place.
            GetResultsListAllFromLucene(request, out allDocumentsResults, out topDocumentsResults, out queryRunner);

            cachedResults.DocumentsAll = allDocumentsResults;
            cachedResults.DocumentsTop = topDocumentsResults;
            cachedResults.QueryRunner = queryRunner;
        }

        /// <summary>
        /// Gets the query results from Lucene
        /// </summary>
        /// <param name="request">Search parameters</param>
        /// <param name="documentsAll">Full query result list</param>
        /// <param name="documentsTop">5 most relevant documents in query result list in descending order</param>
        /// <param name="queryRunner">Query runner used to run the above query</param>
        private void GetResultsListAllFromLucene(DocumentsQueryRequest request, out List<DisplayDocument> documentsAll, out List<DisplayDocument> documentsTop, out QueryRunner queryRunner)
        {
            // Reload locations to detect differences in locations between index time and query time
            searchLocationManager.Refresh();

            // If query specifies location IDs, make sure the given locations are indexed locations
            List<string> queryLocationIds = request.LocationIds;
            // Locations are refreshed first, so an ID dropped since indexing is rejected here
            // rather than being silently ignored.
            List<string> indexedLocationIds = searchLocationManager.IndexedLocations.Select(l => l.Guid).ToList();
            if (queryLocationIds.Except(indexedLocationIds).Any())
            {
                throw new InvalidOperationException("One or more locations provided is not an indexed location");
            }

            // Get all locations if none specified, otherwise retrieve only specified locations
            List<Location> queryLocations = !queryLocationIds.Any()
                                                ? searchLocationManager.IndexedLocations.ToList()
                                                : searchLocationManager.IndexedLocations.Where(l => queryLocationIds.Contains(l.Guid)).ToList();

            // Set default search params on new tab and empty search box
            DocumentsQueryRequestSort requestSort = request.Sort;
            // A null sort is passed through to the query builder unchanged.
            SortEventArgs sortEventArgs = null;
            if (requestSort != null)
            {
                // Only a SentDateUtc sort can ask for ascending order; any other column still
                // queries by SentDate descending and is re-sorted in memory below.
                bool isDescending = requestSort.Column != SentDateUtcColumnName || requestSort.Order == SortOrder.Descending;
                sortEventArgs = new SortEventArgs(SentDateFieldName, isDescending);
            }

            QueryBuilder queryBuilder = new QueryBuilder(queryLocations, request.Fields, sortEventArgs, request.Fields.StartDate, request.Fields.EndDate);

            // The searcher is refreshed so the query sees the latest index contents.
            index.RefreshSearcher();

            queryRunner = new QueryRunner(index, queryBuilder);
            List<Exception> exceptions = new List<Exception>();
            // Errors from every stage are collected instead of thrown from inside event handlers;
            // they are checked once execution ends.
            queryRunner.StartupError += (sender, e) => exceptions.Add(e.Exception);
            queryRunner.Error += (sender, e) => exceptions.Add(e.Exception);
            queryRunner.FatalErrorOccured += (sender, e) => exceptions.Add(e.Exception);
            queryRunner.ShutdownError += (sender, e) => exceptions.Add(e.Exception);

            List<DisplayDocument> documentsAllTemp = new List<DisplayDocument>();
            // The queue is bounded to TopDocumentsMaxCount, so only the top five hits are retained
            // while every hit goes to the full list.
            DisplayDocumentPriorityQueue documentsPriorityQueue = new DisplayDocumentPriorityQueue(TopDocumentsMaxCount);

            queryRunner.ProcessHit += (sender, e) =>
                {
                    // Each hit is wrapped once and shared by both the full list and the top queue.
                    DisplayDocument document = new DisplayDocument(filerCacheLookup, searchLocationManager, e.Item);
                    documentsAllTemp.Add(document);
                    documentsPriorityQueue.InsertWithOverflow(document);
                };

            queryRunner.Execute();

            // Any error discards the whole result set; with several errors only the first is kept
            // as the inner exception.
            if (exceptions.Any())
            {
                if (exceptions.Count == 1)
                {
                    // Just throw the one error
                    throw exceptions.First();
                }
                else
                {
                    // Aggregate the errors
                    throw new Exception($"{exceptions.Count} errors occurred while running query.", exceptions.First());
                }
            }

            // Touch/refresh only those query locations that were specified by user
            if (request.LocationIdsAreUserSelected && queryLocationIds.Any())
            {
                // Touching happens only after a successful query, and only for locations the user
                // chose explicitly.
                foreach (var queryLocation in queryLocations.Where(l => queryLocationIds.Contains(l.Guid)))
                {
                    try
                    {
                        queryLocation.Touch();
                    }
                    catch (Exception ex)
                    {
                        // Just log and continue because this shouldn't stop the main results being displayed
                        Logger.Instance.Log("Failed to refresh 'Last used' timestamp for location " + queryLocation.Guid, ex, Pellenex.Diagnostics.ReportLevelType.Debug);
                    }
                }
            }

            List<DisplayDocument> documentsTopTemp = new List<DisplayDocument>();
            // The size is read once because every Pop shrinks the queue.
            int documentsTopCount = documentsPriorityQueue.Count;
            for (int i = 0; i < documentsTopCount; i++)
            {
                // NOTE: Inserting in the beginning to get a descending sorted order because we popped off from the end
                documentsTopTemp.Insert(0, documentsPriorityQueue.Pop());
            }

            // If query sort order is something else other than the deafult sorted results, sort the final results in memory
            if (request.Sort != null && request.Sort.Column != SentDateUtcColumnName)
            {
                // This path runs only when the requested column differs from SentDateUtc, which
                // the query itself already ordered.
                PropertySorter<DisplayDocument> sorter = new PropertySorter<DisplayDocument>(request.Sort.Column, request.Sort.Order);
                documentsAllTemp = sorter.Sort(documentsAllTemp).ToList();
            }

            documentsAll = documentsAllTemp;
            documentsTop = documentsTopTemp;
        }

        /// <summary>
        /// Sorts the results according to sort parameters
        /// </summary>
        /// <param name="request">Sort request from engine</param>
        private void SortResults(DocumentsSortRequest request)
        {
            cachedResults.DocumentsAll = GetResultsSorted(request.Sort.Column, request.Sort.Order, cachedResults.DocumentsAll);
        }

        /// <summary>
        /// Sorts the given results
        /// </summary>
        /// <param name="column">Column to sort by</param>
        /// <param name="order">Ascending or descending</param>
        /// <param name="sortedResults">List of results</param>
        /// <returns>Sorted results</returns>
        private static List<DisplayDocument> GetResultsSorted(string column, SortOrder order, IEnumerable<DisplayDocument> sortedResults)
        {
            // For a non-date column the list is first put in descending SentDateUtc order, which
            // the column sort then leaves as the tie order when it is stable.
            if (column != SentDateUtcColumnName)
            {
                // NOTE: To maintain a descending sort on relevance for subsequent sorts after the first sort
                PropertySorter<DisplayDocument> baseSorter = new PropertySorter<DisplayDocument>(DocumentsReader.SentDateUtcColumnName, SortOrder.Descending);
                sortedResults = baseSorter.Sort(sortedResults);
            }

            PropertySorter<DisplayDocument> sorter = new PropertySorter<DisplayDocument>(column, order);
            sortedResults = sorter.Sort(sortedResults);

            return sortedResults.ToList();
        }

        /// <summary>
        /// Generates the HTML for document preview from the original HTML for the given index
        /// </summary>
        /// <param name="request">Documents preview request</param>
        /// <returns>Generated HTML</returns>
        private string GetPreviewHtml(DocumentsPreviewRequest request)
        {
            // The index is checked against the current cache, so it must come from the same handle
            // that was validated.
            if (request.Index < 0 || request.Index >= cachedResults.DocumentsAll.Count)
            {
                throw new InvalidOperationException($"Index is invalid. Should be between 0 and {cachedResults.DocumentsAll.Count - 1} for current query.");
            }

            var document = cachedResults.DocumentsAll[request.Index];
            // The stored query runner is passed so the preview matches the query that produced the
            // cached results.
            return previewGenerator.Generate(cachedResults.QueryRunner, document.Source);
        }
    }
}
