/*
 * Serves location requests as JSON in and JSON out, keeping the full location list in a shared
 * CachedResults object between calls. Query refreshes the list from the search location manager,
 * Sort replaces the cached list with a reordered copy, and Results pages through it. Query must
 * run before Sort or Results, since those read LocationsAll without a null check. Whenever a
 * refresh or a sort changes the list's hash, the cached handle is reset. Sort and Results pass
 * each request's handle to ValidateLocationsHandle before touching the list.
 */
using Cyredor.Search;
using MmSearch;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.Diagnostics.Contracts;
using Pellenex.ValvaRo.CacheFiler;
using ValvaRo.ElectronSearch.Core.Models;

namespace ValvaRo.ElectronSearch.Core
{
    public class LocationsReader
    {
        private readonly Index index;
        private readonly SearchLocationManager searchLocationManager;
        private CachedResults cachedResults;

        public LocationsReader(Index index, SearchLocationManager searchLocationManager, ref CachedResults cachedResults)
        {
            this.index = index;
            this.searchLocationManager = searchLocationManager;
            this.cachedResults = cachedResults;
        }

        public string Query(string requestString)
        {
            var request = JsonConvert.DeserializeObject<LocationsQueryRequest>(requestString);
            // On the first call LocationsAll is still null, and the previous hash is taken as 0.
            var previousLocationsAllHash = cachedResults.LocationsAll != null ? cachedResults.LocationsAll.GetHashCodeEx() : 0;
            QueryResultsAll(request);
            var currentLocationsAllHash = cachedResults.LocationsAll.GetHashCodeEx();
            // A changed list gets a new handle, so a request still carrying the old handle reaches
            // ValidateLocationsHandle with a stale one.
            if (previousLocationsAllHash != currentLocationsAllHash)
                cachedResults.ResetLocationsHandle();
            var response = new LocationsQueryResponse(cachedResults.LocationsHandle, cachedResults.LocationsAll.Count);
            return JsonConvert.SerializeObject(response);
        }

        public string Sort(string requestString)
        {
            var request = JsonConvert.DeserializeObject<LocationsSortRequest>(requestString);
            cachedResults.ValidateLocationsHandle(request);
            var previousLocationsAllHash = cachedResults.LocationsAll.GetHashCodeEx();
            SortResultsAll(request);
            var currentLocationsAllHash = cachedResults.LocationsAll.GetHashCodeEx();
            if (previousLocationsAllHash != currentLocationsAllHash)
                cachedResults.ResetLocationsHandle();
            var response = new LocationsSortResponse(cachedResults.LocationsHandle);
            return JsonConvert.SerializeObject(response);
        }

        public string Results(string requestString)
        {
            var request = JsonConvert.DeserializeObject<LocationsResultsRequest>(requestString);
            cachedResults.ValidateLocationsHandle(request);
            var chunkedResults = GetResultsChunked(request);
            var response = new LocationsResultsResponse(cachedResults.LocationsHandle, request.StartIndex, chunkedResults);
            return JsonConvert.SerializeObject(response);
        }

        private void QueryResultsAll(LocationsQueryRequest request)
        {
            searchLocationManager.Refresh();
            // ToList takes a copy of AllLocations, so later sorting does not reorder the manager's
            // own collection.
            cachedResults.LocationsAll = searchLocationManager.AllLocations.ToList();
        }

        private List<Location> GetResultsChunked(LocationsResultsRequest request)
        {
            // StartIndex 0 is accepted even when the list is empty, so an empty result can still
            // be paged and returns an empty chunk.
            if (request.StartIndex < 0 || (request.StartIndex != 0 && request.StartIndex >= cachedResults.LocationsAll.Count))
                throw new InvalidOperationException($"StartIndex is invalid. Should be between 0 and {cachedResults.LocationsAll.Count - 1} for current query.");
            if (request.MaxCount < 20 || request.MaxCount > 200)
                throw new InvalidOperationException("MaxCount is invalid. Should be between 20 and 200.");
            // With 50 locations, StartIndex 40 and MaxCount 20, the count is Min(20, 10) = 10, so
            // the last chunk is shorter instead of running past the end of the list.
            return cachedResults.LocationsAll.GetRange(request.StartIndex, Math.Min(request.MaxCount, cachedResults.LocationsAll.Count - request.StartIndex));
        }

        private void SortResultsAll(LocationsSortRequest request)
        {
            cachedResults.LocationsAll = GetResultsAllSorted(request.Sort.Column, request.Sort.Order);
        }

        private List<Location> GetResultsAllSorted(string column, SortOrder order)
        {
            // Id is an alias for Guid. It's used in the front-end for consistency.
            if (String.Compare(column, "Id", StringComparison.OrdinalIgnoreCase) == 0)
                column = "Guid";
            var sortedResults = cachedResults.LocationsAll as IEnumerable<Location>;
            var sorter = new PropertySorter<Location>(column, order);
            sortedResults = sorter.Sort(sortedResults);
            // ToList forces the lazy sort to run now and yields a new list that replaces
            // LocationsAll.
            return sortedResults.ToList();
        }
    }
}
