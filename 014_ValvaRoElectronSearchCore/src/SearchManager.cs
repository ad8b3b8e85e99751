/*
 * Exposes the search engine to a host as static entry points that each take a JSON request string
 * and return a JSON response string. Initialize builds one shared set of objects: index, location
 * manager, filer cache lookup and operations, preview generator, communicator and result cache.
 * Most other entry points pass some of these to a reader or manager created for that single call,
 * so Initialize has to run first. Completion events from the communicator raise a flag in the
 * result cache, which RequiresRefresh reports and then clears. Each entry point logs its request
 * and returns a serialized ErrorResponse instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using Cyredor.Search;
using Cyredor.DmLib.Clr;
using ValvaRo.ElectronSearch.Core.Models;
using Microsoft.Win32;
using MmSearch;
using Newtonsoft.Json;
using Pellenex.ValvaRo.Indexer.Communication;

namespace ValvaRo.ElectronSearch.Core
{
    /// <summary>
    /// All state sits in static fields, so every caller in the process shares one index, one
    /// communicator and one result cache, and a second Initialize replaces every one of them.
    /// </summary>
    public static class SearchManager
    {
        /// <summary>
        /// Started in Initialize before any other object is built, so the sub-controllers it opens
        /// already exist when the index is created.
        /// </summary>
        private static StartupController startupController;

        /// <summary>
        /// Its FolderSeparators seed the location manager and its Location supplies the
        /// communication directory; it is also passed to the readers and command managers.
        /// </summary>
        private static Index index;

        /// <summary>
        /// Refreshed once in Initialize before the filer cache lookup is built on it; shared by the
        /// readers, the command managers and CentralIndexCommandsOpen.
        /// </summary>
        private static SearchLocationManager searchLocationManager;

        /// <summary>
        /// Built on searchLocationManager and reloaded once in Initialize; passed to the document
        /// reader and to both command managers.
        /// </summary>
        private static FilerCacheLookup<Location> filerCacheLookup;

        /// <summary>
        /// Wraps filerCacheLookup; only the document and location command managers receive it.
        /// </summary>
        private static FilerCacheOperations<Location> filerCacheOperations;

        /// <summary>
        /// Built on index; only the DocumentsReader receives it.
        /// </summary>
        private static PreviewGeneratorEx previewGenerator;

        /// <summary>
        /// Created in Commanding mode on the index's communication directory; its TaskCompleted
        /// event drives the refresh flag, and the command managers hold it.
        /// </summary>
        private static SqlClient clientCommunicator;

        /// <summary>
        /// The single result cache shared across calls. Readers take it by ref, so they can replace
        /// the object this field points to; command managers take it by value, so they can only
        /// change the existing object.
        /// </summary>
        private static CachedResults cachedResults;

        private static System.Timers.Timer licenceCheckTimer;

        /// <summary>
        /// Builds the shared objects in dependency order, then replaces cachedResults with a new
        /// empty cache whose RequiresRefreshTaskCount list is created here because CachedResults
        /// leaves it null. On failure an ErrorResponse is returned; fields assigned before the
        /// failure keep their new objects and the rest keep their earlier values, which are null on
        /// a first call.
        /// </summary>
        public static string Initialize(string requestString)
        {
            // The request is deserialized before the controller starts, so malformed JSON ends
            // here as an ErrorResponse and nothing is started.
            try
            {
                // Log information
                Logger.Instance.Log("Initialize", requestString, Pellenex.Diagnostics.ReportLevelType.Detail);

                // Support for TLS 1.2, 1.1 and 1.0 required for OAuth
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                // Convert from string to request object
                InitializeRequest request = JsonConvert.DeserializeObject<InitializeRequest>(requestString);

                // Start the COM catalog component
                var assembly = Assembly.GetExecutingAssembly();
                // Start runs before Index.Create below, so the sub-controllers it opens are
                // already open when the index is built.
                startupController = new StartupController("ValvaRo", assembly);
                startupController.Start();

                // Create and initialise objects
                index = ValvaRo.Search.Utilities.Index.Create();

                // The location manager needs the index's folder separators, so the index must
                // exist first; Refresh loads its locations before the filer cache lookup is built
                // on it.
                searchLocationManager = new SearchLocationManager(index.FolderSeparators);
                searchLocationManager.Refresh();

                // Reload fills the lookup from the freshly refreshed location manager; the
                // FilerCacheOperations built next wraps this same instance.
                filerCacheLookup = new FilerCacheLookup<Location>(searchLocationManager);
                filerCacheLookup.Reload();

                filerCacheOperations = new FilerCacheOperations<Location>(filerCacheLookup);

                previewGenerator = new PreviewGeneratorEx(index);
 
                // Close existing SQL Server communicator (if one cached)
                var indexLocation = (ValvaRo.Search.Utilities.IndexLocation)index.Location;
                // This runs before the new client is constructed on the same directory, so a queue
                // left by an earlier Initialize in this process is removed first.
                SqlClient.DestroyQueue(indexLocation.CommunicationDirectory);

                // Establish SQL Server communicator
                clientCommunicator = new SqlClient(ClientType.Commanding, indexLocation.CommunicationDirectory);
                // Both handlers are attached before Go, so events raised once the client is
                // running reach them.
                clientCommunicator.TaskCompleted += ClientCommunicator_TaskCompleted;
                clientCommunicator.Announce += ClientCommunicator_Announce;
                clientCommunicator.Go();

                // Create an object for storing cached results
                cachedResults = new CachedResults();

                // Create an object for storing which actions require a refresh
                cachedResults.RequiresRefreshTaskCount = new List<Int32>();

                // Create response
                InitializeResponse response = new InitializeResponse();

                // Convert from response object to string
                return JsonConvert.SerializeObject(response);
            }
            catch (Exception e)
            {
                // Logged at Error level with the exception object, and the same exception is
                // serialized into the returned ErrorResponse; every other entry point's catch
                // block follows this pattern.
                Logger.Instance.Log(e.Message, e, Pellenex.Diagnostics.ReportLevelType.Error);

                // Convert from exception object to string
                return JsonConvert.SerializeObject(new ErrorResponse(e));
            }
        }

        /// <summary>
        /// Raised when the communicator reports that queued tasks finished. It only sets the flag
        /// and never clears it, so several completions between two polls collapse into a single
        /// true.
        /// </summary>
        private static void ClientCommunicator_TaskCompleted(object sender, EventArgs e)
        {
            cachedResults.RequiresRefresh = true;

            Logger.Instance.Log("Tasks finished for command in queue. Reset RequiresRefresh value", cachedResults.RequiresRefresh.ToString(),  Pellenex.Diagnostics.ReportLevelType.Detail);
        }

        /// <summary>
        /// Forwards the communicator's reports to the logger with their message, data and report
        /// level unchanged.
        /// </summary>
        private static void ClientCommunicator_Announce(object sender, Pellenex.Diagnostics.ReportEventArgs e) 
        { 
            Logger.Instance.Log(e.Message.Message, e.Message.Data, e.Message.ReportLevel);
        }


        /// <summary>
        /// The answer comes from StartupController.Licensed, which runs the protection check on
        /// every access, so each call re-evaluates the licence. It reads no static field, so it
        /// does not depend on Initialize having run.
        /// </summary>
        public static string Licensed(string requestString)
        {
            try
            {
                // Log information
                Logger.Instance.Log("Licensed", requestString, Pellenex.Diagnostics.ReportLevelType.Detail);

                // Convert from string to request object
                LicensedRequest request = JsonConvert.DeserializeObject<LicensedRequest>(requestString);

                // Create response
                LicensedResponse response = new LicensedResponse(StartupController.Licensed);

                // Convert from response object to string
                return JsonConvert.SerializeObject(response);
            }
            catch (Exception e)
            {
                Logger.Instance.Log(e.Message, e, Pellenex.Diagnostics.ReportLevelType.Error);

                // Convert from exception object to string
                return JsonConvert.SerializeObject(new ErrorResponse(e));
            }
        }

        /// <summary>
        /// Creates a DocumentsReader over the shared objects for this call only and returns
        /// whatever Query produces. The cache goes by ref, so if Query assigns a new cache, later
        /// calls hand that new object to their readers.
        /// </summary>
        public static string DocumentsQuery(string requestString)
        {
            try
            {
                // Log information
                Logger.Instance.Log("DocumentsQuery", requestString, Pellenex.Diagnostics.ReportLevelType.Detail);

                // Create reader
                DocumentsReader reader = new DocumentsReader(index, searchLocationManager, filerCacheLookup, previewGenerator, ref cachedResults);

                // Create and return response
                return reader.Query(requestString);
            }
            catch (Exception e)
            {
                Logger.Instance.Log(e.Message, e, Pellenex.Diagnostics.ReportLevelType.Error);

                // Convert from exception object to string
                return JsonConvert.SerializeObject(new ErrorResponse(e));
            }
        }

        /// <summary>
        /// Builds the same reader as DocumentsQuery and delegates to Sort; only the shared objects,
        /// including the cache, carry state from the query call to this one.
        /// </summary>
        public static string DocumentsSort(string requestString)
        {
            try
            {
                // Log information
                Logger.Instance.Log("DocumentsSort", requestString, Pellenex.Diagnostics.ReportLevelType.Detail);

                // Create reader
                DocumentsReader reader = new DocumentsReader(index, searchLocationManager, filerCacheLookup, previewGenerator, ref cachedResults);

                // Create and return response
                return reader.Sort(requestString);
            }
            catch (Exception e)
            {
                Logger.Instance.Log(e.Message, e, Pellenex.Diagnostics.ReportLevelType.Error);

                // Convert from exception object to string
                return JsonConvert.SerializeObject(new ErrorResponse(e));
            }
        }

        /// <summary>
        /// Delegates to Results on a new reader; as in the other document calls, the cache is
        /// passed by ref.
        /// </summary>
        public static string DocumentsResults(string requestString)
        {
            try
            {
                // Log information
                Logger.Instance.Log("DocumentsResults", requestString, Pellenex.Diagnostics.ReportLevelType.Detail);

                // Create reader
                DocumentsReader reader = new DocumentsReader(index, searchLocationManager, filerCacheLookup, previewGenerator, ref cachedResults);

                // Create and return response
                return reader.Results(requestString);
            }
            catch (Exception e)
            {
                Logger.Instance.Log(e.Message, e, Pellenex.Diagnostics.ReportLevelType.Error);

                // Convert from exception object to string
                return JsonConvert.SerializeObject(new ErrorResponse(e));
            }
        }

        /// <summary>
        /// Delegates to TopResults on a new reader; the CachedResults it receives carries both
        /// DocumentsAll and DocumentsTop.
        /// </summary>
        public static string DocumentsTopResults(string requestString)
        {
            try
            {
                // Log information
                Logger.Instance.Log("DocumentsTopResults", requestString, Pellenex.Diagnostics.ReportLevelType.Detail);

                // Create reader
                DocumentsReader reader = new DocumentsReader(index, searchLocationManager, filerCacheLookup, previewGenerator, ref cachedResults);

                // Create and return response
                return reader.TopResults(requestString);
            }
            catch (Exception e)
            {
                Logger.Instance.Log(e.Message, e, Pellenex.Diagnostics.ReportLevelType.Error);

                // Convert from exception object to string
                return JsonConvert.SerializeObject(new ErrorResponse(e));
            }
        }

        /// <summary>
        /// Delegates to Preview; the document reader is the only one that receives the shared
        /// preview generator built on the index.
        /// </summary>
        public static string DocumentsPreview(string requestString)
        {
            try
            {
                // Log information
                Logger.Instance.Log("DocumentsPreview", requestString, Pellenex.Diagnostics.ReportLevelType.Detail);

                // Create reader
                DocumentsReader reader = new DocumentsReader(index, searchLocationManager, filerCacheLookup, previewGenerator, ref cachedResults);

                // Create and return response
                return reader.Preview(requestString);
            }
            catch (Exception e)
            {
                Logger.Instance.Log(e.Message, e, Pellenex.Diagnostics.ReportLevelType.Error);

                // Convert from exception object to string
                return JsonConvert.SerializeObject(new ErrorResponse(e));
            }
        }

        /// <summary>
        /// Delegates to Find on a new DocumentsReader built from the same five arguments as the
        /// other document calls.
        /// </summary>
        public static string DocumentsFind(string requestString)
        {
            try
            {
                // Log information
                Logger.Instance.Log("DocumentsFind", requestString, Pellenex.Diagnostics.ReportLevelType.Detail);

                // Create reader
                DocumentsReader reader = new DocumentsReader(index, searchLocationManager, filerCacheLookup, previewGenerator, ref cachedResults);

                // Create and return response
                return reader.Find(requestString);
            }
            catch (Exception e)
            {
                Logger.Instance.Log(e.Message, e, Pellenex.Diagnostics.ReportLevelType.Error);

                // Convert from exception object to string
                return JsonConvert.SerializeObject(new ErrorResponse(e));
            }
        }

        /// <summary>
        /// Location calls build a LocationsReader from only the index, the location manager and the
        /// cache, without the filer cache or preview generator. The cache again goes by ref, so
        /// this reader can replace the shared cache object just as the document readers can.
        /// </summary>
        public static string LocationsQuery(string requestString)
        {
            try
            {
                // Log information
                Logger.Instance.Log("LocationsQuery", requestString, Pellenex.Diagnostics.ReportLevelType.Detail);

                // Create reader
                LocationsReader reader = new LocationsReader(index, searchLocationManager, ref cachedResults);

                // Create and return response
                return reader.Query(requestString);
            }
            catch (Exception e)
            {
                Logger.Instance.Log(e.Message, e, Pellenex.Diagnostics.ReportLevelType.Error);

                // Convert from exception object to string
                return JsonConvert.SerializeObject(new ErrorResponse(e));
            }
        }

        /// <summary>
        /// Delegates to Sort on a new LocationsReader; only the shared objects carry state between
        /// the query and this call.
        /// </summary>
        public static string LocationsSort(string requestString)
        {
            try
            {
                // Log information
                Logger.Instance.Log("LocationsSort", requestString, Pellenex.Diagnostics.ReportLevelType.Detail);

                // Create reader
                LocationsReader reader = new LocationsReader(index, searchLocationManager, ref cachedResults);

                // Create and return response
                return reader.Sort(requestString);
            }
            catch (Exception e)
            {
                Logger.Instance.Log(e.Message, e, Pellenex.Diagnostics.ReportLevelType.Error);

                // Convert from exception object to string
                return JsonConvert.SerializeObject(new ErrorResponse(e));
            }
        }

        /// <summary>
        /// Delegates to Results on a new LocationsReader.
        /// </summary>
        public static string LocationsResults(string requestString)
        {
            try
            {
                // Log information
                Logger.Instance.Log("LocationsResults", requestString, Pellenex.Diagnostics.ReportLevelType.Detail);

                // Create reader
                LocationsReader reader = new LocationsReader(index, searchLocationManager, ref cachedResults);

                // Create and return response
                return reader.Results(requestString);
            }
            catch (Exception e)
            {
                Logger.Instance.Log(e.Message, e, Pellenex.Diagnostics.ReportLevelType.Error);

                // Convert from exception object to string
                return JsonConvert.SerializeObject(new ErrorResponse(e));
            }
        }

        /// <summary>
        /// Builds a DocumentsCommandsManager from the shared objects plus the filer cache
        /// operations and the communicator. Unlike the readers it receives the cache by value, so
        /// it can change the cache's contents but not which object the static field holds.
        /// </summary>
        public static string DocumentsCommandsResults(string requestString)
        {
            try
            {
                // Log information
                Logger.Instance.Log("DocumentsCommandsResults", requestString, Pellenex.Diagnostics.ReportLevelType.Detail);

                // Create reader
                DocumentsCommandsManager manager = new DocumentsCommandsManager(
                    index, searchLocationManager, filerCacheLookup, filerCacheOperations, clientCommunicator, cachedResults);

                // Create and return response
                return manager.Results(requestString);
            }
            catch (Exception e)
            {
                Logger.Instance.Log(e.Message, e, Pellenex.Diagnostics.ReportLevelType.Error);

                // Convert from exception object to string
                return JsonConvert.SerializeObject(new ErrorResponse(e));
            }
        }

        /// <summary>
        /// Delegates to Execute on a new DocumentsCommandsManager, which holds the same
        /// communicator whose TaskCompleted event sets the refresh flag.
        /// </summary>
        public static string DocumentsCommandsExecute(string requestString)
        {
            try
            {
                // Log information
                Logger.Instance.Log("DocumentsCommandsExecute", requestString, Pellenex.Diagnostics.ReportLevelType.Detail);

                // Create reader
                DocumentsCommandsManager manager = new DocumentsCommandsManager(
                    index, searchLocationManager, filerCacheLookup, filerCacheOperations, clientCommunicator, cachedResults);

                // Create and return response
                return manager.Execute(requestString);
            }
            catch (Exception e)
            {
                Logger.Instance.Log(e.Message, e, Pellenex.Diagnostics.ReportLevelType.Error);

                // Convert from exception object to string
                return JsonConvert.SerializeObject(new ErrorResponse(e));
            }
        }

        /// <summary>
        /// GeneralCommandsManager is built with no arguments, so these general command calls use
        /// none of the objects Initialize creates.
        /// </summary>
        public static string GeneralCommandsResults(string requestString)
        {
            try
            {
                // Log information
                Logger.Instance.Log("GeneralCommandsResults", requestString, Pellenex.Diagnostics.ReportLevelType.Detail);

                // Create reader
                GeneralCommandsManager manager = new GeneralCommandsManager();

                // Create and return response
                return manager.Results(requestString);
            }
            catch (Exception e)
            {
                Logger.Instance.Log(e.Message, e, Pellenex.Diagnostics.ReportLevelType.Error);

                // Convert from exception object to string
                return JsonConvert.SerializeObject(new ErrorResponse(e));
            }
        }

        /// <summary>
        /// Delegates to Execute on a new, parameterless GeneralCommandsManager.
        /// </summary>
        public static string GeneralCommandsExecute(string requestString)
        {
            try
            {
                // Log information
                Logger.Instance.Log("GeneralCommandsExecute", requestString, Pellenex.Diagnostics.ReportLevelType.Detail);
                
                // Create reader
                GeneralCommandsManager manager = new GeneralCommandsManager();

                // Create and return response
                return manager.Execute(requestString);
            }
            catch (Exception e)
            {
                Logger.Instance.Log(e.Message, e, Pellenex.Diagnostics.ReportLevelType.Error);

                // Convert from exception object to string
                return JsonConvert.SerializeObject(new ErrorResponse(e));
            }
        }

        /// <summary>
        /// Builds the manager the same way as the other document command calls and delegates to
        /// Parameter.
        /// </summary>
        public static string DocumentsCommandsParameter(string requestString)
        { 
            try
            {
                // Log information
                Logger.Instance.Log("DocumentsCommandsParameter", requestString, Pellenex.Diagnostics.ReportLevelType.Detail);

                // Create reader
                DocumentsCommandsManager manager = new DocumentsCommandsManager(
                    index, searchLocationManager, filerCacheLookup, filerCacheOperations, clientCommunicator, cachedResults);

                // Create and return response
                return manager.Parameter(requestString);
            }
            catch (Exception e)
            {
                Logger.Instance.Log(e.Message, e, Pellenex.Diagnostics.ReportLevelType.Error);

                // Convert from exception object to string
                return JsonConvert.SerializeObject(new ErrorResponse(e));
            }
        }

        /// <summary>
        /// DocumentsCategoriesManager takes no constructor arguments, so this call reads none of
        /// the shared objects.
        /// </summary>
        public static string DocumentsCategoriesResults(string requestString)
        {
            try
            {
                // Log information
                Logger.Instance.Log("DocumentsCategoriesResults", requestString, Pellenex.Diagnostics.ReportLevelType.Detail);

                // Create reader
                DocumentsCategoriesManager manager = new DocumentsCategoriesManager();

                // Create and return response
                return manager.Results(requestString);
            }
            catch (Exception e)
            {
                Logger.Instance.Log(e.Message, e, Pellenex.Diagnostics.ReportLevelType.Error);

                // Convert from exception object to string
                return JsonConvert.SerializeObject(new ErrorResponse(e));
            }
        }

        /// <summary>
        /// Delegates to Read on a parameterless RegistryManager; no static field is touched.
        /// </summary>
        public static string RegistryRead(string requestString)
        {
            try
            {
                // Log information
                Logger.Instance.Log("RegistryRead", requestString, Pellenex.Diagnostics.ReportLevelType.Detail);

                // Create reader
                RegistryManager manager = new RegistryManager();

                // Create and return response
                return manager.Read(requestString);
            }
            catch (Exception e)
            {
                Logger.Instance.Log(e.Message, e, Pellenex.Diagnostics.ReportLevelType.Error);

                // Convert from exception object to string
                return JsonConvert.SerializeObject(new ErrorResponse(e));
            }
        }

        /// <summary>
        /// Read and write each build their own PreferencesManager, so nothing is held in memory
        /// between the two here.
        /// </summary>
        public static string PreferencesRead(string requestString)
        {
            try
            {
                // Log information
                Logger.Instance.Log("PreferencesRead", requestString, Pellenex.Diagnostics.ReportLevelType.Detail);

                // Create reader
                PreferencesManager manager = new PreferencesManager();

                // Create and return response
                return manager.Read(requestString);
            }
            catch (Exception e)
            {
                Logger.Instance.Log(e.Message, e, Pellenex.Diagnostics.ReportLevelType.Error);

                // Convert from exception object to string
                return JsonConvert.SerializeObject(new ErrorResponse(e));
            }
        }

        /// <summary>
        /// Delegates to Write on a new PreferencesManager, independent of the one used by
        /// PreferencesRead.
        /// </summary>
        public static string PreferencesWrite(string requestString)
        {
            try
            {
                // Log information
                Logger.Instance.Log("PreferencesWrite", requestString, Pellenex.Diagnostics.ReportLevelType.Detail);

                // Create reader
                PreferencesManager manager = new PreferencesManager();

                // Create and return response
                return manager.Write(requestString);
            }
            catch (Exception e)
            {
                Logger.Instance.Log(e.Message, e, Pellenex.Diagnostics.ReportLevelType.Error);

                // Convert from exception object to string
                return JsonConvert.SerializeObject(new ErrorResponse(e));
            }
        }

        /// <summary>
        /// Delegates to Info on a parameterless InfoManager.
        /// </summary>
        public static string Info(string requestString)
        {
            try
            {
                // Log information
                Logger.Instance.Log("Info", requestString, Pellenex.Diagnostics.ReportLevelType.Detail);

                // Create reader
                InfoManager manager = new InfoManager();

                // Create and return response
                return manager.Info(requestString);
            }
            catch (Exception e)
            {
                Logger.Instance.Log(e.Message, e, Pellenex.Diagnostics.ReportLevelType.Error);

                // Convert from exception object to string
                return JsonConvert.SerializeObject(new ErrorResponse(e));
            }
        }

        /// <summary>
        /// Polls the flag set by the TaskCompleted handler: the current value is serialized first
        /// and cleared only afterwards, so the caller sees true once per batch of completions.
        /// Example: two tasks complete, then two polls arrive; the first returns true and the
        /// second false.
        /// </summary>
        public static string RequiresRefresh(string requestString)
        {
            // The request is deserialized first, so malformed JSON returns an ErrorResponse and
            // leaves the flag untouched.
            try
            {
                // Log information
                Logger.Instance.Log("RequiresRefresh", requestString, Pellenex.Diagnostics.ReportLevelType.Detail);

                // Convert from string to request object
                RequiresRefreshRequest request = JsonConvert.DeserializeObject<RequiresRefreshRequest>(requestString);
                
                // Create response with current RequiresRefresh value stored in Cache
                string requestResult = JsonConvert.SerializeObject(new RequiresRefreshResponse(cachedResults.RequiresRefresh));

                // Reset RequiresRefresh value on cache
                cachedResults.RequiresRefresh = false;

                Logger.Instance.Log("Reset RequiresRefresh value", cachedResults.RequiresRefresh.ToString(),  Pellenex.Diagnostics.ReportLevelType.Detail);

                // Return response
                return requestResult;
            }
            catch (Exception e)
            {
                Logger.Instance.Log(e.Message, e, Pellenex.Diagnostics.ReportLevelType.Error);

                // Convert from exception object to string
                return JsonConvert.SerializeObject(new ErrorResponse(e));
            }

        }

        /// <summary>
        /// LocationsCommandsManager gets the same six arguments as DocumentsCommandsManager,
        /// including the cache by value.
        /// </summary>
        public static string LocationsCommandsResults(string requestString)
        {
            try
            {
                // Log information
                Logger.Instance.Log("LocationsCommandsResults", requestString, Pellenex.Diagnostics.ReportLevelType.Detail);

                // Create reader
                LocationsCommandsManager manager = new LocationsCommandsManager(
                    index, searchLocationManager, filerCacheLookup, filerCacheOperations, clientCommunicator, cachedResults);

                // Create and return response
                return manager.Results(requestString);
            }
            catch (Exception e)
            {
                Logger.Instance.Log(e.Message, e, Pellenex.Diagnostics.ReportLevelType.Error);

                // Convert from exception object to string
                return JsonConvert.SerializeObject(new ErrorResponse(e));
            }
        }

        /// <summary>
        /// Delegates to Execute; like document command execution, its manager shares the
        /// communicator whose completion events set the refresh flag.
        /// </summary>
        public static string LocationsCommandsExecute(string requestString)
        {
            try
            {
                // Log information
                Logger.Instance.Log("LocationsCommandsExecute", requestString, Pellenex.Diagnostics.ReportLevelType.Detail);

                // Create reader
                LocationsCommandsManager manager = new LocationsCommandsManager(
                    index, searchLocationManager, filerCacheLookup, filerCacheOperations, clientCommunicator, cachedResults);

                // Create and return response
                return manager.Execute(requestString);
            }
            catch (Exception e)
            {
                Logger.Instance.Log(e.Message, e, Pellenex.Diagnostics.ReportLevelType.Error);

                // Convert from exception object to string
                return JsonConvert.SerializeObject(new ErrorResponse(e));
            }
        }

        /// <summary>
        /// TokenManager needs none of the shared objects. Any failure in it, such as a tenant URL
        /// that cannot be parsed, comes back through the catch below as an ErrorResponse.
        /// </summary>
        public static string Token(string requestString)
        {
            try
            {
                // Log information
                Logger.Instance.Log("Token", requestString, Pellenex.Diagnostics.ReportLevelType.Detail);

                // Create reader
                TokenManager manager = new TokenManager();

                // Create and return response
                return manager.Token(requestString);
            }
            catch (Exception e)
            {
                Logger.Instance.Log(e.Message, e, Pellenex.Diagnostics.ReportLevelType.Error);

                // Convert from exception object to string
                return JsonConvert.SerializeObject(new ErrorResponse(e));
            }
        }

        /// <summary>
        /// Builds a CentralIndexCommandsManager from the location manager alone and delegates to
        /// Open.
        /// </summary>
        public static string CentralIndexCommandsOpen(string requestString)
        {
            try
            {
                // Log information
                Logger.Instance.Log("CentralIndexCommandsOpen", requestString, Pellenex.Diagnostics.ReportLevelType.Detail);

                // Create manager
                CentralIndexCommandsManager manager = new CentralIndexCommandsManager(searchLocationManager);

                // Create and return response
                return manager.Open(requestString);
            }
            catch (Exception e)
            {
                Logger.Instance.Log(e.Message, e, Pellenex.Diagnostics.ReportLevelType.Error);

                // Convert from exception object to string
                return JsonConvert.SerializeObject(new ErrorResponse(e));
            }
        }
    }


}
