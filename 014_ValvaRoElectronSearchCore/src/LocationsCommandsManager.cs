using System.Collections.Generic;
using System.Linq;
using Cyredor.Search;
using ValvaRo.ElectronSearch.Core.Models;
using Newtonsoft.Json;
using MmSearch;
using Pellenex.ValvaRo.Indexer.Communication;

namespace ValvaRo.ElectronSearch.Core
{
    /// <summary>
    /// Class that handles Locations related commands
    /// </summary>
    internal class LocationsCommandsManager
    {
        /// <summary>
        /// Schema for comment property
        /// </summary>
        private const string SchemaPR_COMMENT = @"http://schemas.microsoft.com/mapi/proptag/0x3004001F";
        
        /// <summary>
        /// Filer cache data manager
        /// </summary>
        private readonly FilerCacheOperations<Location> filerCacheOperations;
        
        /// <summary>
        /// Cached results
        /// </summary>
        private readonly CachedResults cachedResults;
        
        /// <summary>
        /// Filer cache manager
        /// </summary>
        private readonly FilerCacheLookup<Location> filerCacheLookup;
        
        /// <summary>
        /// Lucene index
        /// </summary>
        private readonly Index index;
        
        /// <summary>
        /// Locations manager
        /// </summary>
        private readonly SearchLocationManager searchLocationManager;
        
        /// <summary>
        /// SQL Indexer communicator
        /// </summary>
        private readonly SqlClient clientCommunicator;

        /// <summary>
        /// CachedResults is the shared instance, so handles validated here come from the same cache
        /// that issues them.
        /// </summary>
        public LocationsCommandsManager(Index index, SearchLocationManager searchLocationManager, FilerCacheLookup<Location> filerCacheLookup, FilerCacheOperations<Location> filerCacheOperations, SqlClient clientCommunicator, CachedResults cachedResults)
        {
            this.index = index;
            this.searchLocationManager = searchLocationManager;
            this.filerCacheLookup = filerCacheLookup;
            this.filerCacheOperations = filerCacheOperations;
            this.clientCommunicator = clientCommunicator;
            this.cachedResults = cachedResults;
        }

        /// <summary>
        /// Gets the results (commands) for given locations
        /// </summary>
        /// <param name="requestString">Locations commands request string</param>
        /// <returns>Response string. Payload contains commands state.</returns>
        public string Results(string requestString)
        {
            LocationsCommandsResultsRequest request = JsonConvert.DeserializeObject<LocationsCommandsResultsRequest>(requestString);

            // The handle is checked first so the indices refer to the location set the client saw.
            cachedResults.ValidateLocationsHandle(request);
            var locations = GetLocationsFromIndices(request.LocationIndices);
            var commands = GetLocationsCommands(locations);
            // The handle from the request is echoed back because the cache is not changed.
            return JsonConvert.SerializeObject(new LocationsCommandsResultsResponse(request.Handle, commands));
        }

        /// <summary>
        /// Executes the given command for given locations
        /// </summary>
        /// <param name="requestString">Locations commands request string</param>
        /// <returns>Response string</returns>
        public string Execute(string requestString)
        {
            LocationsCommandsExecuteRequest request = JsonConvert.DeserializeObject<LocationsCommandsExecuteRequest>(requestString);

            cachedResults.ValidateLocationsHandle(request);
            var locations = GetLocationsFromIndices(request.LocationIndices);
            Execute(request, locations);
            return JsonConvert.SerializeObject(new LocationsCommandsExecuteResponse(request.Handle));
        }

        /// <summary>
        /// Gets locations from the cached set given the indices
        /// </summary>
        /// <param name="indices">Indices to cached locations</param>
        /// <returns>Retrieved locations</returns>
        private IEnumerable<Location> GetLocationsFromIndices(IEnumerable<int> indices)
        {
            // Indices outside the range, and duplicate indices, are ignored; locations come back
            // in cache order, not request order.
            return cachedResults.LocationsAll.Where((value, index) => indices.Contains(index));
        }

        /// <summary>
        /// Gets the locations command (used by results)
        /// </summary>
        /// <param name="locations">Given locations</param>
        /// <returns>List of commands</returns>
        private List<LocationsCommandsQueryResponseCommand> GetLocationsCommands(IEnumerable<Location> locations)
        {
            // Commands are checked for the same locations that Execute uses, so the enabled state
            // shown agrees with what Execute permits.
            var states = GetCommandsState(locations);

            return new List<LocationsCommandsQueryResponseCommand>()
                       {
                           new LocationsCommandsQueryResponseCommand(LocationsCommandCode.MarkAsUsed, states[LocationsCommandCode.MarkAsUsed])
                       };
        }

        /// <summary>
        /// Gets the current commands state for given locations
        /// </summary>
        /// <param name="locations">Locations</param>
        /// <returns>Commands state</returns>
        private Dictionary<LocationsCommandCode, bool> GetCommandsState(IEnumerable<Location> locations)
        {
            var locationsList = locations.ToList();
            
            // Command is available when there are locations and none of them is 'Used'
            var available = (locationsList.Count > 0) && locationsList.All(x => !x.Used);
            
            // An empty selection, or any location already marked Used, disables MarkAsUsed.
            return new Dictionary<LocationsCommandCode, bool>()
                       {
                           { LocationsCommandCode.MarkAsUsed, available }
                       };
        }

        /// <summary>
        /// Executes the given command
        /// </summary>
        /// <param name="request">Locations command request</param>
        /// <param name="locations">Locations that apply to command</param>
        private void Execute(LocationsCommandsExecuteRequest request, IEnumerable<Location> locations)
        {
            var commandCode = request.Command.Code;

            var states = GetCommandsState(locations);
            // The state is checked again at execution time, so a stale client cannot mark an empty
            // or partly used selection.
            if (!states[commandCode])
            {
                throw new System.InvalidOperationException("CanExecute is false.");
            }

            switch (commandCode)
            {
                case LocationsCommandCode.MarkAsUsed:
                    LocationsCommand_MarkAsUsed_Execute(locations);
                    break;

                default:
                    throw new System.NotImplementedException();
            }
        }

        /// <summary>
        /// Executes the 'Mark as used' command
        /// </summary>
        /// <param name="locations">Locations on which to execute command</param>
        private void LocationsCommand_MarkAsUsed_Execute(IEnumerable<Location> locations)
        {
            // Pin is given the lazy query, so it is evaluated against cachedResults at this call.
            searchLocationManager.Pin(locations);
        }
    }
}
