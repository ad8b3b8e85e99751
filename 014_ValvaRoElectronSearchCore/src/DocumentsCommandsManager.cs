/*
 * Serves JSON requests about a selection of cached search results: which document commands are
 * enabled, the current value a command edits, and running a command. Each public entry point
 * deserializes its request, validates its handle against CachedResults, turns the request's
 * positional indices into DisplayDocuments, and serializes a response carrying the same handle.
 * GetCommandsState is the single rule table: Results reports it, while Execute and Parameter
 * re-run it and refuse a disabled command before dispatching. Commands act through per-protocol
 * handlers looked up by protocol name, Outlook COM for comments and categories, Microsoft Graph
 * for SharePoint copies, and Ionic.Zip for export; changes are reported to the SqlClient.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using Cyredor.DmLib.Clr;
using Cyredor.Search;
using Common.Registry;
using Ionic.Zip;
using ValvaRo.ElectronSearch.Core.Models;
using ValvaRo.Search;
using Microsoft.Graph;
using MmSearch;
using Newtonsoft.Json;
using Pellenex.Diagnostics;
using Pellenex.ValvaRo.Indexer.Communication;
using Directory = System.IO.Directory;
using File = System.IO.File;
using ZipFile = Ionic.Zip.ZipFile;
using Location = ValvaRo.Search.Location;
using ReportLevelType = Pellenex.Diagnostics.ReportLevelType;
using ValvaRo.Authentication;

namespace ValvaRo.ElectronSearch.Core
{
    internal partial class DocumentsCommandsManager
    {
        /// <summary>
        /// Property address passed to the Outlook PropertyAccessor both when
        /// DocumentsCommands_Parameter_Comment reads a comment and when
        /// DocumentsCommand_AddEditComment_Execute writes one, so the value shown and the value
        /// saved are the same property.
        /// </summary>
        private const string SchemaPR_COMMENT = "http://schemas.microsoft.com/mapi/proptag/0x3004001F";

        /// <summary>
        /// Answers whether a location has a cached copy; only AreLocationsCached consults it, and
        /// that result alone decides whether OpenFromCache is enabled.
        /// </summary>
        private readonly FilerCacheLookup<MmSearch.Location> filerCacheLookup;
        /// <summary>
        /// Opens locations for the Open and OpenFromCache commands.
        /// </summary>
        private readonly FilerCacheOperations<MmSearch.Location> filerCacheOperations;
        private readonly Index index;
        /// <summary>
        /// Resolves each File item's filing location from its protocol and folder; the Qeep flag on
        /// that location decides whether a File-only selection may be moved.
        /// </summary>
        private readonly SearchLocationManager searchLocationManager;

        /// <summary>
        /// Receives the modified, copied, moved and deleted notifications after a command changes
        /// documents, with the locations that changed.
        /// </summary>
        private readonly SqlClient clientCommunicator;
        /// <summary>
        /// Shared result set: DocumentsAll is what request indices point into, LocationsAll holds
        /// copy and move destinations, and RequiresRefreshTaskCount collects how many notifications
        /// each command queued.
        /// </summary>
        private readonly CachedResults cachedResults;

        /// <summary>
        /// Only stores the collaborators; nothing is checked here, so a null argument fails later
        /// at its first use.
        /// </summary>
        public DocumentsCommandsManager(
            Index index,
            SearchLocationManager searchLocationManager,
            FilerCacheLookup<MmSearch.Location> filerCacheLookup,
            FilerCacheOperations<MmSearch.Location> filerCacheOperations,
            SqlClient clientCommunicator,
            CachedResults cachedResults
        )
        {
            this.index = index;
            this.searchLocationManager = searchLocationManager;
            this.filerCacheLookup = filerCacheLookup;
            this.filerCacheOperations = filerCacheOperations;

            this.clientCommunicator = clientCommunicator;
            this.cachedResults = cachedResults;
        }

        /// <summary>
        /// Reports every command with its enabled flag for the selected documents; the returned
        /// list always has fourteen entries in a fixed order, whatever the selection, including an
        /// empty one.
        /// </summary>
        public string Results(string requestString)
        {
            var request = JsonConvert.DeserializeObject<DocumentsCommandsResultsRequest>(requestString);

            // Validation runs before indices are resolved against cachedResults.DocumentsAll; if
            // it throws, nothing is resolved or computed.
            cachedResults.ValidateDocumentsHandle(request);

            // Indices are positions in DocumentsAll; the result is a lazy query, re-evaluated by
            // each later enumeration.
            var documentsAllByIndex = GetDocumentsFromIndices(request.DocumentIndices);

            // The state is computed once for the resolved documents and then mapped into the fixed
            // response list.
            var commands = GetDocumentsCommands(documentsAllByIndex);

            var response = new DocumentsCommandsResultsResponse(request.Handle, commands);

            return JsonConvert.SerializeObject(response);
        }

        /// <summary>
        /// Runs one command on the selected documents and answers with only the handle; any failure
        /// surfaces as an exception, not as a field of the response.
        /// </summary>
        public string Execute(string requestString)
        {
            var request = JsonConvert.DeserializeObject<DocumentsCommandsExecuteRequest>(requestString);

            cachedResults.ValidateDocumentsHandle(request);

            var documentsAllByIndex = GetDocumentsFromIndices(request.DocumentIndices);

            // Dispatching re-checks the command against GetCommandsState, so a client cannot run a
            // command that the rule table currently reports as disabled.
            Execute(request, documentsAllByIndex);

            var response = new DocumentsCommandsExecuteResponse(request.Handle);

            return JsonConvert.SerializeObject(response);
        }

        /// <summary>
        /// Returns the current value that the AddEditComment or AddEditCategories command edits;
        /// any other enabled command gets an empty string.
        /// </summary>
        public string Parameter(string requestString)
        {
            var request = JsonConvert.DeserializeObject<DocumentsCommandsParameterRequest>(requestString);

            cachedResults.ValidateDocumentsHandle(request);

            var documentsAllByIndex = GetDocumentsFromIndices(request.DocumentIndices);

            var value = GetDocumentsCommandsParameter(request, documentsAllByIndex);

            var response = new DocumentsCommandsParameterResponse(request.Handle, value);

            return JsonConvert.SerializeObject(response);
        }

        /// <summary>
        /// Applies the same enabled check as Execute before reading any value. A command code with
        /// no entry in the state dictionary makes the indexer throw KeyNotFoundException instead of
        /// the InvalidOperationException below.
        /// </summary>
        private object GetDocumentsCommandsParameter(DocumentsCommandsParameterRequest request,
            IEnumerable<DisplayDocument> documents)
        {
            var commandCode = request.Command.Code;

            var commandsState = GetCommandsState(documents);

            if (commandsState[commandCode] == false)
            {
                throw new InvalidOperationException("CanExecute is false.");
            }

            switch (commandCode)
            {
                // The state check guarantees at least one File or Sharepoint location, which both
                // value readers rely on when they index the filtered list with [0].
                case DocumentsCommandCode.AddEditComment:
                    return DocumentsCommands_Parameter_Comment(documents);
                case DocumentsCommandCode.AddEditCategories:
                    return DocumentsCommands_Parameter_Categories(documents);
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Reads the comment of the first File or Sharepoint document only, even when several are
        /// selected. An Outlook Application is created through COM interop, the file is opened with
        /// OpenSharedItem and the comment is read through the PropertyAccessor; a SharePoint
        /// document is first downloaded to a temporary local file.
        /// </summary>
        private string DocumentsCommands_Parameter_Comment(IEnumerable<DisplayDocument> documents)
        {
            var document = FilterLocationsByFileAndSharepointProtocols(
                documents.Select(d => d.DocumentLocation).ToList()).ToList()[0];

            // Every COM object created here is released in the nested finally blocks in reverse
            // order: property accessor, item, then session and application.
            var app = new Microsoft.Office.Interop.Outlook.Application();
            var ns = app.Session;

            try
            {
                var filePath = string.Empty;
                try
                {
                    // The protocol is compared case-insensitively here, while the filter that
                    // chose the document matched "Sharepoint" exactly.
                    if (document.Protocol.Equals("Sharepoint", StringComparison.OrdinalIgnoreCase))
                    {
                        filePath = DownloadSharepointFileToTempFolder(document);
                    }
                    else
                    {
                        filePath = document.Path;
                    }

                    // OpenSharedItem is always given a local file path: the document's own path
                    // for File, the downloaded copy for Sharepoint.
                    dynamic outlookItem = ns.OpenSharedItem(filePath);

                    try
                    {
                        // Only mail, meeting and appointment items are read; any other item type
                        // falls through to the empty string at the end.
                        if (outlookItem is Microsoft.Office.Interop.Outlook.MailItem
                            || outlookItem is Microsoft.Office.Interop.Outlook.MeetingItem
                            || outlookItem is Microsoft.Office.Interop.Outlook.AppointmentItem)
                        {
                            dynamic pa = outlookItem.PropertyAccessor;
                            try
                            {
                                // The return value is taken first, then the finally blocks run, so
                                // the accessor, item, temporary file and Outlook objects are
                                // released or deleted before the caller receives it.
                                return (string)pa.GetProperty(SchemaPR_COMMENT);
                            }
                            catch
                            {
                                //continue even if there is no comment or access
                            }
                            finally
                            {
                                if (Marshal.IsComObject(pa)) Marshal.ReleaseComObject(pa);
                            }
                        }
                    }
                    finally
                    {
                        if (outlookItem != null)
                        {
                            if (Marshal.IsComObject(outlookItem)) Marshal.ReleaseComObject(outlookItem);
                        }
                    }
                }
                finally
                {
                    // The temporary SharePoint copy is removed even when opening or reading
                    // failed; a File document's own path is never deleted.
                    if (document.Protocol.Equals("Sharepoint", StringComparison.OrdinalIgnoreCase)
                        && File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }
                }
            }
            finally
            {
                if (Marshal.IsComObject(ns)) Marshal.ReleaseComObject(ns);
                if (Marshal.IsComObject(app)) Marshal.ReleaseComObject(app);
            }

            // Reached when the item type is not one of the three, or reading the property threw
            // and was swallowed above.
            return string.Empty;
        }

        /// <summary>
        /// Same flow and cleanup as the comment reader, but returns the item's Categories string.
        /// </summary>
        private string DocumentsCommands_Parameter_Categories(IEnumerable<DisplayDocument> documents)
        {
            var document = FilterLocationsByFileAndSharepointProtocols(
                documents.Select(d => d.DocumentLocation).ToList()).ToList()[0];

            var app = new Microsoft.Office.Interop.Outlook.Application();
            var ns = app.Session;

            char delimiter = ',';

            try
            {
                var filePath = string.Empty;
                try
                {
                    if (document.Protocol.Equals("Sharepoint", StringComparison.OrdinalIgnoreCase))
                    {
                        filePath = DownloadSharepointFileToTempFolder(document);
                    }
                    else
                    {
                        filePath = document.Path;
                    }

                    dynamic outlookItem = ns.OpenSharedItem(filePath);

                    try
                    {
                        if (outlookItem is Microsoft.Office.Interop.Outlook.MailItem
                            || outlookItem is Microsoft.Office.Interop.Outlook.MeetingItem
                            || outlookItem is Microsoft.Office.Interop.Outlook.AppointmentItem)
                        {
                            // Splitting on commas and joining with commas returns the text
                            // unchanged; for example "Red, Blue" comes back as "Red, Blue", space
                            // included.
                            string[] tokens = ((string)outlookItem.Categories).Split(delimiter);

                            return String.Join(",", tokens);
                        }
                    }
                    finally
                    {
                        if (outlookItem != null)
                        {
                            if (Marshal.IsComObject(outlookItem)) Marshal.ReleaseComObject(outlookItem);
                        }
                    }
                }
                finally
                {
                    if (document.Protocol.Equals("Sharepoint", StringComparison.OrdinalIgnoreCase)
                        && File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }
                }
            }
            finally
            {
                if (Marshal.IsComObject(ns)) Marshal.ReleaseComObject(ns);
                if (Marshal.IsComObject(app)) Marshal.ReleaseComObject(app);
            }

            // Returned for an unsupported item type; an exception from the download or
            // OpenSharedItem propagates to the caller after cleanup.
            return String.Empty;
        }


        /// <summary>
        /// Where with an index filter keeps the order of DocumentsAll, not the order of the
        /// request. Duplicate indices select a document once and indices out of range select
        /// nothing; for example indices [2, 0, 2] over five documents yield documents 0 and 2, in
        /// that order. Each document costs one Contains scan of the indices.
        /// </summary>
        private IEnumerable<DisplayDocument> GetDocumentsFromIndices(IEnumerable<int> indices)
        {
            return cachedResults.DocumentsAll.Where((value, index) => indices.Contains(index));
        }

        /// <summary>
        /// Expands the state dictionary into response entries in a fixed order; a command code
        /// added here must also be added to GetCommandsState, or the indexer here throws
        /// KeyNotFoundException.
        /// </summary>
        private List<DocumentsCommandsQueryResponseCommand> GetDocumentsCommands(
            IEnumerable<DisplayDocument> documents)
        {
            var commandsState = GetCommandsState(documents);

            return new List<DocumentsCommandsQueryResponseCommand>
            {
                new DocumentsCommandsQueryResponseCommand(DocumentsCommandCode.Open,
                    commandsState[DocumentsCommandCode.Open]),
                new DocumentsCommandsQueryResponseCommand(DocumentsCommandCode.OpenFromCache,
                    commandsState[DocumentsCommandCode.OpenFromCache]),
                new DocumentsCommandsQueryResponseCommand(DocumentsCommandCode.Print,
                    commandsState[DocumentsCommandCode.Print]),
                new DocumentsCommandsQueryResponseCommand(DocumentsCommandCode.SelectAll,
                    commandsState[DocumentsCommandCode.SelectAll]),
                new DocumentsCommandsQueryResponseCommand(DocumentsCommandCode.AddEditComment,
                    commandsState[DocumentsCommandCode.AddEditComment]),
                new DocumentsCommandsQueryResponseCommand(DocumentsCommandCode.AddEditCategories,
                    commandsState[DocumentsCommandCode.AddEditCategories]),
                new DocumentsCommandsQueryResponseCommand(DocumentsCommandCode.Copy,
                    commandsState[DocumentsCommandCode.Copy]),
                new DocumentsCommandsQueryResponseCommand(DocumentsCommandCode.CopyToLocation,
                    commandsState[DocumentsCommandCode.CopyToLocation]),
                new DocumentsCommandsQueryResponseCommand(DocumentsCommandCode.MoveToLocation,
                    commandsState[DocumentsCommandCode.MoveToLocation]),
                new DocumentsCommandsQueryResponseCommand(DocumentsCommandCode.Delete,
                    commandsState[DocumentsCommandCode.Delete]),
                new DocumentsCommandsQueryResponseCommand(DocumentsCommandCode.ExploreLocation,
                    commandsState[DocumentsCommandCode.ExploreLocation]),
                new DocumentsCommandsQueryResponseCommand(DocumentsCommandCode.SendValvaRoLink,
                    commandsState[DocumentsCommandCode.SendValvaRoLink]),
                new DocumentsCommandsQueryResponseCommand(DocumentsCommandCode.ExportResults,
                    commandsState[DocumentsCommandCode.ExportResults]),
                new DocumentsCommandsQueryResponseCommand(DocumentsCommandCode.ExportResultsToZip,
                    commandsState[DocumentsCommandCode.ExportResultsToZip])
            };
        }

        /// <summary>
        /// Builds the enabled flag of every command from per-protocol counts of the selected
        /// locations. Protocol matching is exact and case-sensitive, through
        /// FilterLocationsByProtocol. An empty selection disables every command except SelectAll,
        /// ExportResults and ExportResultsToZip, which follow whether the whole result set has any
        /// document.
        /// </summary>
        private Dictionary<DocumentsCommandCode, bool> GetCommandsState(IEnumerable<DisplayDocument> documents)
        {
            var locations = documents.Select(d => d.DocumentLocation).ToList();

            var totalCount = locations.Count;
            bool hasItems = totalCount > 0;
            bool hasOneItem = totalCount == 1;

            var filteredLocationsByFileProtocol = FilterLocationsByFileProtocol(locations).ToList();
            var fileProtocolItemTotal = filteredLocationsByFileProtocol.Count;
            bool hasFileProtocolItems = fileProtocolItemTotal > 0;
            // Requires at least one item, so an empty selection is not File-only; for example
            // three File items out of three give true, three out of four give false.
            bool hasOnlyFileProtocolItems = hasFileProtocolItems && totalCount == fileProtocolItemTotal;

            // Counts locations whose protocol is "Outlook"; this count feeds the Outlook parts of
            // Delete, ExploreLocation and SendValvaRoLink.
            var fileExplorerProtocolTotal = FilterLocationsByOutlookProtocol(locations).ToList().Count;
            bool hasFileExplorerProtocolItems = fileExplorerProtocolTotal > 0;

            var filteredLocationsBySharePointProtocol =
                FilterLocationsBySharepointProtocol(locations).ToList();
            bool hasSharePointProtocolItems = filteredLocationsBySharePointProtocol.Count > 0;

            // With the registry limit on, more than 20 items sets the flag: 20 items pass and 21
            // do not. With it off the bound is int.MaxValue, which a list count cannot exceed, so
            // the flag stays false. It only gates Sharepoint copy and move and Pw move.
            bool hasSelectionLimit =
                totalCount > (global::Common.Registry.UserSettings.EnableSearchMoveAndCopyLimit ? 20 : int.MaxValue);

            // Counts File items whose filing location has Qeep set; a single such item is enough
            // to block MoveToLocation for a File-only selection.
            int canCopyToLocationsTotal = filteredLocationsByFileProtocol.Select(item =>
                    new
                    {
                        item,
                        filingLocation = searchLocationManager.GetFilingLocation(item.Protocol,
                            item.FolderName)
                    }

                )
                .Where(a => a.filingLocation.Qeep)
                .Select(a => a.item).ToList().Count();

            bool hasCopyToLocations = canCopyToLocationsTotal > 0;

            var filteredLocationsByProjectwiseProtocol = FilterLocationsByProjectwiseProtocol(locations).ToList();
            bool hasProjectwiseProtocolItems = filteredLocationsByProjectwiseProtocol.Count > 0;

            var filteredLocationsByViewPointProtocol = FilterLocationsByViewPointProtocol(locations).ToList();
            bool hasViewPointProtocolItems = filteredLocationsByViewPointProtocol.Count > 0;

            var filteredLocationsBySynergyProtocol = FilterLocationsBySynergyProtocol(locations).ToList();
            bool hasSynergyProtocolItems = filteredLocationsBySynergyProtocol.Count > 0;

            var filteredLocationsByJsonProtocol = FilterLocationsByJsonProtocol(locations).ToList();
            bool hasJsonProtocolItems = filteredLocationsByJsonProtocol.Count > 0;

            // Left lazy and tested with Any, which stops at the first Procore location.
            var files = FilterLocationsByProcoreProtocol(locations);
            bool hasProcoreProtocolItems = files.Any();

            var filteredLocationsByQuatatorProtocol = FilterLocationsByQuatatorProtocol(locations).ToList();
            bool hasQuatatorProtocolItems = filteredLocationsByQuatatorProtocol.Count > 0;

            // ToLookup groups eagerly; its Count is the number of distinct protocol strings, so
            // the next flag means every selected item shares one protocol, and an empty selection
            // gives false.
            var groupedByProtocol = GroupLocationsByProtocol(locations);

            bool hasGroupedByProtocol = groupedByProtocol.Count == 1;

            // Looks at the whole cached result set, not the selection, so SelectAll and both
            // exports stay enabled with nothing selected as long as any result exists.
            var hasSelectedDocuments = cachedResults.DocumentsAll.Any();
            var disableMoveRightClickMenu =
                global::Common.Registry.UserSettings.DisableSearchMoveToRightClickMenu;
            // Both registry settings override every other condition: when set, MoveToLocation or
            // Delete is reported disabled whatever the selection.
            var disableDeleteRightClickMenu = global::Common.Registry.UserSettings.DisableSearchDeleteRightClickMenu;

            // Copy needs an all-File selection or exactly one item of another copyable protocol;
            // CopyToLocation also allows any number of Sharepoint items within the limit;
            // MoveToLocation never enables on Synergy alone, lets Pw items through within the
            // limit, and for File-only selections requires that no item has a Qeep filing
            // location. Delete needs one protocol among File or Outlook items, or exactly one
            // Sharepoint, Json, Procore or Quatator item; two File items plus one Outlook item
            // span two protocols and disable Delete.
            return new Dictionary<DocumentsCommandCode, bool>
            {
                {
                    DocumentsCommandCode.Open, hasItems
                },
                {
                    DocumentsCommandCode.OpenFromCache, AreLocationsCached(locations)
                },
                {
                    DocumentsCommandCode.Print, hasOneItem
                },
                {
                    DocumentsCommandCode.SelectAll, hasSelectedDocuments
                },
                {
                    DocumentsCommandCode.AddEditComment, hasFileProtocolItems || hasSharePointProtocolItems
                },
                {
                    DocumentsCommandCode.AddEditCategories, hasFileProtocolItems || hasSharePointProtocolItems
                },
                {
                    DocumentsCommandCode.Copy,
                    hasOnlyFileProtocolItems || ((hasSharePointProtocolItems && hasOneItem) ||
                                           (hasViewPointProtocolItems && hasOneItem) ||
                                           (hasJsonProtocolItems && hasOneItem) ||
                                           (hasProcoreProtocolItems && hasOneItem) ||
                                           (hasQuatatorProtocolItems && hasOneItem) ||
                                           (hasSynergyProtocolItems && hasOneItem) ||
                                           (hasProjectwiseProtocolItems && hasOneItem))
                },
                {
                    DocumentsCommandCode.CopyToLocation,
                    hasOnlyFileProtocolItems || (hasSharePointProtocolItems && !hasSelectionLimit) ||
                    (hasViewPointProtocolItems && hasOneItem) ||
                    (hasProcoreProtocolItems && hasOneItem) ||
                    (hasQuatatorProtocolItems && hasOneItem) ||
                    (hasJsonProtocolItems && hasOneItem) ||
                    (hasSynergyProtocolItems && hasOneItem) ||
                    (hasProjectwiseProtocolItems && hasOneItem)
                },
                {
                    DocumentsCommandCode.MoveToLocation,
                    disableMoveRightClickMenu
                        ? false
                        : (hasOnlyFileProtocolItems && !hasCopyToLocations) ||
                          hasSharePointProtocolItems && !hasSelectionLimit ||
                          (hasViewPointProtocolItems && hasOneItem) ||
                          (hasProcoreProtocolItems && hasOneItem) ||
                          (hasQuatatorProtocolItems && hasOneItem) ||
                          (hasJsonProtocolItems && hasOneItem) ||
                          (hasProjectwiseProtocolItems && !hasSelectionLimit)
                },
                {
                    DocumentsCommandCode.Delete, disableDeleteRightClickMenu ? false :((hasGroupedByProtocol && (hasFileProtocolItems || hasFileExplorerProtocolItems)) ||
                                                                                       ((hasSharePointProtocolItems || hasJsonProtocolItems) && hasOneItem)
                                                                                       || (hasProcoreProtocolItems && hasOneItem)
                                                                                       || (hasQuatatorProtocolItems && hasOneItem)
                                                                                       || (hasJsonProtocolItems && hasOneItem))
                },
                {
                    DocumentsCommandCode.ExploreLocation,
                    hasOneItem && (hasFileProtocolItems || hasSharePointProtocolItems ||
                                   hasFileExplorerProtocolItems || hasJsonProtocolItems ||
                                   hasProcoreProtocolItems || hasSynergyProtocolItems)
                },
                {
                    DocumentsCommandCode.SendValvaRoLink,
                    hasGroupedByProtocol && (hasFileProtocolItems || hasSharePointProtocolItems ||
                                             hasFileExplorerProtocolItems || hasJsonProtocolItems ||
                                             hasProjectwiseProtocolItems)
                },
                {DocumentsCommandCode.ExportResults, hasSelectedDocuments},
                {DocumentsCommandCode.ExportResultsToZip, hasSelectedDocuments}
            };
        }

        /// <summary>
        /// Returns true as soon as one location has a cached path, so a mixed selection still
        /// enables OpenFromCache; an empty selection gives false.
        /// </summary>
        private bool AreLocationsCached(IEnumerable<Location> locations)
        {
            var areCached = false;

            foreach (var l in locations)
            {
                if (filerCacheLookup.HasCachedPath(l))
                {
                    areCached = true;
                    break;
                }
            }

            return areCached;
        }


        /// <summary>
        /// Lazy filter: the Where runs again on each enumeration, which is why callers take ToList
        /// when they need a count. Matching uses the HashSet's default case-sensitive comparer, so
        /// "sharepoint" does not match "Sharepoint". A null set returns the input unfiltered, while
        /// null locations throw as soon as the method is called.
        /// </summary>
        private static IEnumerable<Location> FilterLocationsByProtocol(IEnumerable<Location> locations,
            ISet<string> allowedProtocols)
        {
            if (locations == null)
            {
                throw new ArgumentNullException("locations");
            }

            if (allowedProtocols == null)
            {
                return locations;
            }

            return locations.Where(location => allowedProtocols.Contains(location.Protocol));
        }

        /// <summary>
        /// The lookup may hold a group for a null protocol, which still counts as one distinct
        /// protocol.
        /// </summary>
        private static ILookup<string, Location> GroupLocationsByProtocol(IEnumerable<Location> locations)
        {
            return locations.ToLookup(location => location.Protocol);
        }

        /// <summary>
        /// Differs from the move list below only by including "Synergy"; Outlook items are never
        /// passed to the copy handlers.
        /// </summary>
        private static IEnumerable<Location> FilterLocationsByAllowedCopyFromProtocols(
            IEnumerable<Location> locations)
        {
            return FilterLocationsByProtocol(locations,
                new HashSet<string> { "File", "Sharepoint", "Viewpoint", "Json", "Procore", "Quatator", "Synergy", "Pw" });
        }

        /// <summary>
        /// The copy list without "Synergy", matching the MoveToLocation rule that never enables a
        /// Synergy-only selection.
        /// </summary>
        private static IEnumerable<Location> FilterLocationsByAllowedMoveFromProtocols(
            IEnumerable<Location> locations)
        {
            return FilterLocationsByProtocol(locations,
                new HashSet<string> { "File", "Sharepoint", "Viewpoint", "Json", "Procore", "Quatator", "Pw" });
        }

        private static IEnumerable<Location> FilterLocationsByFileProtocol(IEnumerable<Location> locations)
        {
            return FilterLocationsByProtocol(locations, new HashSet<string> { "File" });
        }

        private static IEnumerable<Location> FilterLocationsByOutlookProtocol(IEnumerable<Location> locations)
        {
            return FilterLocationsByProtocol(locations, new HashSet<string> { "Outlook" });
        }

        private static IEnumerable<Location> FilterLocationsBySharepointProtocol(IEnumerable<Location> locations)
        {
            return FilterLocationsByProtocol(locations, new HashSet<string> { "Sharepoint" });
        }

        private static IEnumerable<Location> FilterLocationsByProjectwiseProtocol(IEnumerable<Location> locations)
        {
            return FilterLocationsByProtocol(locations, new HashSet<string> { "Pw" });
        }

        private static IEnumerable<Location> FilterLocationsBySynergyProtocol(IEnumerable<Location> locations)
        {
            return FilterLocationsByProtocol(locations, new HashSet<string> { "Synergy" });
        }
        
        private static IEnumerable<Location> FilterLocationsByProcoreProtocol(IEnumerable<Location> locations)
        {
            return FilterLocationsByProtocol(locations, new HashSet<string> { "Procore" });
        }
        
        private static IEnumerable<Location> FilterLocationsByQuatatorProtocol(IEnumerable<Location> locations)
        {
            return FilterLocationsByProtocol(locations, new HashSet<string> { "Quatator" });
        }

        private static IEnumerable<Location> FilterLocationsByViewPointProtocol(IEnumerable<Location> locations)
        {
            return FilterLocationsByProtocol(locations, new HashSet<string> { "Viewpoint" });
        }

        private static IEnumerable<Location> FilterLocationsByJsonProtocol(IEnumerable<Location> locations)
        {
            return FilterLocationsByProtocol(locations, new HashSet<string> { "Json" });
        }

        /// <summary>
        /// Chooses the documents whose comment or categories are read and written through Outlook.
        /// </summary>
        private static IEnumerable<Location> FilterLocationsByFileAndSharepointProtocols(
            IEnumerable<Location> locations)
        {
            return FilterLocationsByProtocol(locations, new HashSet<string> { "File", "Sharepoint" });
        }


        /// <summary>
        /// Re-runs GetCommandsState on the same documents, so the check reflects the current cache
        /// and registry settings rather than those in force when Results answered. Every key of the
        /// state dictionary has a case in the switch below.
        /// </summary>
        private void Execute(DocumentsCommandsExecuteRequest request, IEnumerable<DisplayDocument> documents)
        {
            var commandCode = request.Command.Code;

            // The parameter's format depends on the command: free text for comments,
            // comma-separated names for categories, a JSON array of location Guids for
            // CopyToLocation, a JSON string Guid for MoveToLocation, and a folder path or nothing
            // for the zip export.
            var commandParameter = request.Command.Parameter;

            var commandsState = GetCommandsState(documents);

            if (commandsState[commandCode] == false)
            {
                throw new InvalidOperationException("CanExecute is false.");
            }

            switch (commandCode)
            {
                case DocumentsCommandCode.Open:
                    DocumentsCommand_Open_Execute(documents);
                    break;
                case DocumentsCommandCode.OpenFromCache:
                    DocumentsCommand_OpenFromCache_Execute(documents);
                    break;
                case DocumentsCommandCode.Print:
                    DocumentsCommand_Print_Execute(documents);
                    break;
                case DocumentsCommandCode.SelectAll:
                    DocumentsCommand_SelectAll_Execute(documents);
                    break;
                case DocumentsCommandCode.AddEditComment:
                    DocumentsCommand_AddEditComment_Execute(documents, commandParameter);
                    break;
                case DocumentsCommandCode.AddEditCategories:
                    DocumentsCommand_AddEditCategories_Execute(documents, commandParameter);
                    break;
                case DocumentsCommandCode.Copy:
                    DocumentsCommand_Copy_Execute(documents);
                    break;
                case DocumentsCommandCode.CopyToLocation:
                    DocumentsCommand_CopyToLocation_Execute(documents, commandParameter);
                    break;
                case DocumentsCommandCode.MoveToLocation:
                    DocumentsCommand_MoveToLocation_Execute(documents, commandParameter);
                    break;
                case DocumentsCommandCode.Delete:
                    DocumentsCommand_Delete_Execute(documents);
                    break;
                case DocumentsCommandCode.ExploreLocation:
                    DocumentsCommand_ExploreLocation_Execute(documents);
                    break;
                case DocumentsCommandCode.SendValvaRoLink:
                    DocumentsCommand_SendValvaRoLink_Execute(documents);
                    break;
                case DocumentsCommandCode.ExportResults:
                    DocumentsCommand_ExportResults_Execute(documents, commandParameter);
                    break;
                case DocumentsCommandCode.ExportResultsToZip:
                    DocumentsCommand_ExportResultsToZip_Execute(documents, commandParameter);
                    break;
            }
        }

        private void DocumentsCommand_Open_Execute(IEnumerable<DisplayDocument> documents)
        {
            // locations is a lazy query over the selection, so it is evaluated on the background
            // task when OpenLocations enumerates it.
            var locations = documents.Select(d => d.DocumentLocation);

            // The open runs on a thread-pool task and this method returns at once; exceptions
            // thrown inside the task do not reach the caller or the response.
            Task.Factory.StartNew(() => { filerCacheOperations.OpenLocations(locations); });
        }

        private void DocumentsCommand_OpenFromCache_Execute(IEnumerable<DisplayDocument> documents)
        {
            var locations = documents.Select(d => d.DocumentLocation);

            // Runs synchronously, unlike Open, so its failures reach the caller.
            filerCacheOperations.OpenCachedLocations(locations);
        }

        /// <summary>
        /// Writes the parameter as the comment of every selected File and Sharepoint item. A
        /// Sharepoint item is downloaded with its Graph identifiers kept, edited locally, uploaded
        /// back only if the save succeeded, and its temporary copy deleted. One Outlook Application
        /// and session serve the whole loop.
        /// </summary>
        private void DocumentsCommand_AddEditComment_Execute(IEnumerable<DisplayDocument> documents, string parameter)
        {
            var documentsFiltered = FilterLocationsByFileAndSharepointProtocols(
                documents.Select(d => d.DocumentLocation)).ToList();    
                
            var app = new Microsoft.Office.Interop.Outlook.Application();
            var ns = app.Session;

            try
            {
                foreach (var document in documentsFiltered)
                {
                    var filePath = string.Empty;
                    try
                    {
                        Microsoft.Graph.GraphServiceClient graphServiceClient = null;
                        string siteId = null, driveId = null, driveItemId = null, webUrl = null, fileExtension = null;
                        if (document.Protocol.Equals("Sharepoint", StringComparison.OrdinalIgnoreCase))
                        {
                            // The out values identify the drive item so that the edited copy can
                            // be uploaded over the same item.
                            filePath = DownloadSharepointFileToTempFolder(document, out graphServiceClient, out siteId, out driveId, out driveItemId, out webUrl, out fileExtension);
                        }
                        else
                        {
                            filePath = document.Path;
                        }
                        
                        // Stays false for item types that cannot take a comment here, so such
                        // Sharepoint copies are not uploaded.
                        bool commentChanged = false;

                        dynamic outlookItem = ns.OpenSharedItem(filePath);

                        try
                        {
                            if (outlookItem is Microsoft.Office.Interop.Outlook.MailItem
                                || outlookItem is Microsoft.Office.Interop.Outlook.MeetingItem
                                || outlookItem is Microsoft.Office.Interop.Outlook.AppointmentItem)
                            {
                                dynamic pa = outlookItem.PropertyAccessor;
                                try
                                {
                                    // Unlike the reader, failures here are not caught: an
                                    // exception stops the loop after cleanup, and later documents
                                    // are neither edited nor reported to the communicator.
                                    pa.SetProperty(SchemaPR_COMMENT, parameter);
                                    outlookItem.Save();
                                    commentChanged = true;
                                }
                                finally
                                {
                                    if (Marshal.IsComObject(pa)) Marshal.ReleaseComObject(pa);
                                }
                            }
                        }
                        finally
                        {
                            if (outlookItem != null)
                            {
                                if (Marshal.IsComObject(outlookItem)) Marshal.ReleaseComObject(outlookItem);
                            }
                        }

                        // The upload happens after the Outlook item has been released and reads
                        // the saved temporary file from disk.
                        if (commentChanged && document.Protocol.Equals("Sharepoint", StringComparison.OrdinalIgnoreCase))
                        {
                            UpdateSharepointFile(graphServiceClient, siteId, driveId, driveItemId, filePath);
                        }
                    }
                    finally
                    {
                        if (document.Protocol.Equals("Sharepoint", StringComparison.OrdinalIgnoreCase)
                            && File.Exists(filePath))
                        {
                            File.Delete(filePath);
                        }
                    }
                }

                //notify communicator we have done some work and it should refresh info in index for results on next query
                clientCommunicator.RequestDocumentsModified(documentsFiltered);

                // Counts every filtered document, including items whose type was not editable,
                // since the notification above covered them all.
                cachedResults.RequiresRefreshTaskCount.Add(documentsFiltered.Count);
                Logger.Instance.Log($"Added {documentsFiltered.Count} tasks to communicator queue for command",
                    "DocumentsCommand_AddEditComment_Execute", ReportLevelType.Info);
            }
            finally
            {
                if (Marshal.IsComObject(ns)) Marshal.ReleaseComObject(ns);
                if (Marshal.IsComObject(app)) Marshal.ReleaseComObject(app);
            }
        }
        
        /// <summary>
        /// Same flow as DocumentsCommand_AddEditComment_Execute, but sets the Categories property;
        /// the same categories string is written to every selected item.
        /// </summary>
        private void DocumentsCommand_AddEditCategories_Execute(IEnumerable<DisplayDocument> documents, string parameter)
        {
            var documentsFiltered = FilterLocationsByFileAndSharepointProtocols(
                documents.Select(d => d.DocumentLocation)).ToList();

            var app = new Microsoft.Office.Interop.Outlook.Application();
            var ns = app.Session;

            string delimiter = ",";

            try
            {
                foreach (var document in documentsFiltered)
                {
                    var filePath = string.Empty;
                    try
                    {
                        Microsoft.Graph.GraphServiceClient graphServiceClient = null;
                        string siteId = null, driveId = null, driveItemId = null, webUrl = null, fileExtension = null;

                        if (document.Protocol.Equals("Sharepoint", StringComparison.OrdinalIgnoreCase))
                        {
                            filePath = DownloadSharepointFileToTempFolder(document, out graphServiceClient, out siteId, out driveId, out driveItemId, out webUrl, out fileExtension);
                        }
                        else
                        {
                            filePath = document.Path;
                        }

                        // Marks that categories were saved, so a Sharepoint copy is uploaded back.
                        bool commentChanged = false;

                        dynamic outlookItem = ns.OpenSharedItem(filePath);

                        try
                        {
                            if (outlookItem is Microsoft.Office.Interop.Outlook.MailItem
                                || outlookItem is Microsoft.Office.Interop.Outlook.MeetingItem
                                || outlookItem is Microsoft.Office.Interop.Outlook.AppointmentItem)
                            {
                                // Splitting on commas and joining with the same delimiter stores
                                // the parameter unchanged; for example "Red,Blue" is stored as
                                // "Red,Blue", and spaces are not trimmed.
                                string[] tokens = parameter.Split(',');
                                outlookItem.Categories = String.Join(delimiter, tokens);
                                outlookItem.Save();
                                commentChanged = true;
                            }
                        }
                        finally
                        {
                            if (outlookItem != null)
                            {
                                if (Marshal.IsComObject(outlookItem)) Marshal.ReleaseComObject(outlookItem);
                            }
                        }

                        if (commentChanged && document.Protocol.Equals("Sharepoint", StringComparison.OrdinalIgnoreCase))
                        {
                            UpdateSharepointFile(graphServiceClient, siteId, driveId, driveItemId, filePath);
                        }
                    }
                    finally
                    {
                        if (document.Protocol.Equals("Sharepoint", StringComparison.OrdinalIgnoreCase)
                            && File.Exists(filePath))
                        {
                            File.Delete(filePath);
                        }
                    }
                }

                //notify communicator we have done some work and it should refresh info in index for results on next query
                clientCommunicator.RequestDocumentsModified(documentsFiltered);

                cachedResults.RequiresRefreshTaskCount.Add(documentsFiltered.Count);
                Logger.Instance.Log($"Added {documentsFiltered.Count} tasks to communicator queue for command",
                    "DocumentsCommand_AddEditCategories_Execute", ReportLevelType.Info);
            }
            finally
            {
                if (Marshal.IsComObject(ns)) Marshal.ReleaseComObject(ns);
                if (Marshal.IsComObject(app)) Marshal.ReleaseComObject(app);
            }
        }

        /// <summary>
        /// With exactly one copyable item, that item's protocol handler copies it; otherwise the
        /// File handler receives them all, which matches the state rule that only all-File
        /// selections may hold more than one item.
        /// </summary>
        private static void DocumentsCommand_Copy_Execute(IEnumerable<DisplayDocument> documents)
        {
            var documentsFiltered =
                FilterLocationsByAllowedCopyFromProtocols(documents.Select(d => d.DocumentLocation)).ToList();

            if (documentsFiltered.Count == 1)
            {
                var actions = ValvaRo.Protocols.ProtocolHandlers.ProtocolActions[documentsFiltered[0].Protocol];

                actions.Copy(documentsFiltered, true);
            }
            else
            {
                var filewAction = ValvaRo.Protocols.ProtocolHandlers.ProtocolActions["File"];

                filewAction.Copy(documentsFiltered, true);
            }
        }

        /// <summary>
        /// Each cached destination whose Guid is listed receives the whole filtered selection, in
        /// LocationsAll order; listed Guids with no match are ignored. Only sources found at the
        /// destination afterwards are reported as copied, once per destination.
        /// </summary>
        private void DocumentsCommand_CopyToLocation_Execute(IEnumerable<DisplayDocument> documents, string args)
        {
            var documentsFiltered =
                FilterLocationsByAllowedCopyFromProtocols(documents.Select(d => d.DocumentLocation)).ToList();

            var destinationIds = JsonConvert.DeserializeObject<List<string>>(args).Select(l => l).AsEnumerable();

            foreach (var location in cachedResults.LocationsAll.Where(l => destinationIds.Contains(l.Guid)))
            {
                var destinationLocation = location;

                var actions = ValvaRo.Protocols.ProtocolHandlers.ProtocolActions[destinationLocation.Protocol];

                // The handler is chosen by the destination's protocol, not by the sources'
                // protocols.
                actions.CopyTo(documentsFiltered, destinationLocation);

                // Existence is checked by name after the copy, so a file that already existed at
                // the destination under the same name is counted too.
                var finalDestinationLocations = CheckDestinationExistence(documentsFiltered, destinationLocation).ToList();

                if (finalDestinationLocations.Count > 0)
                {
                    clientCommunicator.RequestDocumentsCopied(finalDestinationLocations, destinationLocation);

                    cachedResults.RequiresRefreshTaskCount.Add(finalDestinationLocations.Count);
                    Logger.Instance.Log($"Added {finalDestinationLocations.Count} tasks to communicator queue for command",
                        "DocumentsCommand_CopyToLocation_Execute", ReportLevelType.Info);
                }
            }
        }

        /// <summary>
        /// An iterator: the argument checks run only when the result is first enumerated, here at
        /// the callers' ToList. For each source not already in the destination folder, the source's
        /// handler supplies the file name and the destination's handler looks for that name there;
        /// found sources are yielded. A source already in folder A copied to A is skipped even
        /// though it exists.
        /// </summary>
        private static IEnumerable<Location> CheckDestinationExistence(IEnumerable<Location> sourceItems,
            MmSearch.Location destination)
        {
            if (sourceItems == null)
            {
                throw new ArgumentNullException("sourceItems");
            }

            if (destination == null)
            {
                throw new ArgumentNullException("destination");
            }

            // A non-folder destination has no folder to join a file name onto.
            if (!destination.IsFolder)
            {
                throw new ArgumentOutOfRangeException("destination", destination,
                    "Destination location must be a folder");
            }

            foreach (var location in sourceItems)
            {
                if (!destination.FolderEquals(location))
                {
                    var fileName = ValvaRo.Protocols.ProtocolHandlers.ProtocolActions[location.Protocol]
                        .GetFileName(location);

                    var destinationFilePath = new PathInformation(destination.FolderName, fileName,
                        destination.FolderSeparator);

                    bool exists =
                        ValvaRo.Protocols.ProtocolHandlers.ProtocolActions[destination.Protocol]
                            .ItemExists(destinationFilePath);

                    if (exists)
                    {
                        yield return location;
                    }
                }
            }
        }

        /// <summary>
        /// parameter holds a single Guid encoded as a JSON string, quotes included; an unknown Guid
        /// makes the command do nothing. Reporting works as in CopyToLocation: only sources found
        /// by name at the destination afterwards are sent to RequestDocumentsMoved.
        /// </summary>
        private void DocumentsCommand_MoveToLocation_Execute(IEnumerable<DisplayDocument> documents, string parameter)
        {
            var documentsFiltered =
                FilterLocationsByAllowedMoveFromProtocols(documents.Select(d => d.DocumentLocation)).ToList();

            var destinationId = JsonConvert.DeserializeObject<string>(parameter);

            var location = cachedResults.LocationsAll.FirstOrDefault(l => l.Guid == destinationId);

            if (location != null)
            {
                var destinationLocation = location;

                var actions = ValvaRo.Protocols.ProtocolHandlers.ProtocolActions[destinationLocation.Protocol];

                actions.MoveTo(documentsFiltered, destinationLocation);

                var finalDestinationLocations =
                    CheckDestinationExistence(documentsFiltered, destinationLocation).ToList();

                if (finalDestinationLocations.Count > 0)
                {
                    clientCommunicator.RequestDocumentsMoved(finalDestinationLocations, destinationLocation);

                    cachedResults.RequiresRefreshTaskCount.Add(finalDestinationLocations.Count);
                    Logger.Instance.Log($"Added {finalDestinationLocations.Count} tasks to communicator queue for command",
                        "DocumentsCommand_MoveToLocation_Execute", ReportLevelType.Info);
                }
            }
        }

        /// <summary>
        /// Each protocol's handler receives only its own items, and an empty list is also passed
        /// on. Only items confirmed as gone through CheckExistence are reported as deleted, except
        /// Outlook items: a deleted mail moves to Deleted Items, where its entry id still resolves.
        /// </summary>
        private void DocumentsCommand_Delete_Execute(IEnumerable<DisplayDocument> documents)
        {
            // Left lazy; each protocol block below filters it again.
            var documentLocations = documents.Select(d => d.DocumentLocation);

            var locations = FilterLocationsByFileProtocol(documentLocations).ToList();

            // File items are deleted first; they are checked and reported only when there were
            // any.
            ValvaRo.Protocols.ProtocolHandlers.ProtocolActions["File"].Delete(locations);

            if (locations.Count > 0)
            {
                // Except keeps the locations no longer found and also drops duplicate locations
                // from the list.
                var locationsToRequest = locations.Except(CheckExistence(locations)).ToList();

                if (locationsToRequest.Count > 0)
                {
                    clientCommunicator.RequestDocumentsDeleted(locationsToRequest);

                    cachedResults.RequiresRefreshTaskCount.Add(locationsToRequest.Count);
                    Logger.Instance.Log($"Added {locationsToRequest.Count} tasks to communicator queue for command",
                        "DocumentsCommand_Delete_Execute", ReportLevelType.Info);
                }
            }

            var sharepointLocations = FilterLocationsBySharepointProtocol(documentLocations).ToList();

            ValvaRo.Protocols.ProtocolHandlers.ProtocolActions["Sharepoint"].Delete(sharepointLocations);
            // Unlike the File block, the existence check runs even for an empty list, which then
            // reports nothing.
            sharepointLocations = sharepointLocations.Except(CheckExistence(sharepointLocations)).ToList();

            if (sharepointLocations.Count > 0)
            {
                clientCommunicator.RequestDocumentsDeleted(sharepointLocations);

                cachedResults.RequiresRefreshTaskCount.Add(sharepointLocations.Count);
                Logger.Instance.Log($"Added {sharepointLocations.Count} tasks to communicator queue for command",
                    "DocumentsCommand_Delete_Execute", ReportLevelType.Info);
            }
            var outlookLocations = FilterLocationsByOutlookProtocol(documentLocations).ToList();

            ValvaRo.Protocols.ProtocolHandlers.ProtocolActions["Outlook"].Delete(outlookLocations);

            if (outlookLocations.Count > 0)
            {
                clientCommunicator.RequestDocumentsDeleted(outlookLocations);

                cachedResults.RequiresRefreshTaskCount.Add(outlookLocations.Count);
                Logger.Instance.Log($"Added {outlookLocations.Count} tasks to communicator queue for command",
                    "DocumentsCommand_Delete_Execute", ReportLevelType.Info);
            }

            // Json, Procore and Quatator follow the Sharepoint pattern: delete, keep what is gone,
            // report if any remain.
            var jsonLocations = FilterLocationsByJsonProtocol(documentLocations).ToList();

            ValvaRo.Protocols.ProtocolHandlers.ProtocolActions["Json"].Delete(jsonLocations);
            jsonLocations = jsonLocations.Except(CheckExistence(jsonLocations)).ToList();

            if (jsonLocations.Count > 0)
            {
                clientCommunicator.RequestDocumentsDeleted(jsonLocations);

                cachedResults.RequiresRefreshTaskCount.Add(jsonLocations.Count);
                Logger.Instance.Log($"Added {jsonLocations.Count} tasks to communicator queue for command",
                    "DocumentsCommand_Delete_Execute", ReportLevelType.Info);
            }

            
            var procoreLocations = FilterLocationsByProcoreProtocol(documentLocations).ToList();

            ValvaRo.Protocols.ProtocolHandlers.ProtocolActions["Procore"].Delete(procoreLocations);
            procoreLocations = procoreLocations.Except(CheckExistence(procoreLocations)).ToList();

            if (procoreLocations.Count > 0)
            {
                clientCommunicator.RequestDocumentsDeleted(procoreLocations);

                cachedResults.RequiresRefreshTaskCount.Add(procoreLocations.Count);
                Logger.Instance.Log($"Added {procoreLocations.Count} tasks to communicator queue for command",
                    "DocumentsCommand_Delete_Execute", ReportLevelType.Info);
            }
            
            var quatatorLocations = FilterLocationsByQuatatorProtocol(documentLocations).ToList();

            ValvaRo.Protocols.ProtocolHandlers.ProtocolActions["Quatator"].Delete(quatatorLocations);
            quatatorLocations = quatatorLocations.Except(CheckExistence(quatatorLocations)).ToList();

            if (quatatorLocations.Count > 0)
            {
                clientCommunicator.RequestDocumentsDeleted(quatatorLocations);

                cachedResults.RequiresRefreshTaskCount.Add(quatatorLocations.Count);
                Logger.Instance.Log($"Added {quatatorLocations.Count} tasks to communicator queue for command",
                    "DocumentsCommand_Delete_Execute", ReportLevelType.Info);
            }
        }

        /// <summary>
        /// Lazy: ItemExists runs for each item when the result is enumerated, and Except enumerates
        /// it fully before yielding anything.
        /// </summary>
        private static IEnumerable<Location> CheckExistence(IEnumerable<Location> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }

            return items.Where(item => Protocols.ProtocolHandlers.ItemExists(item));
        }

        /// <summary>
        /// Acts on the first location only; the state rule enables ExploreLocation only for exactly
        /// one item.
        /// </summary>
        private static void DocumentsCommand_ExploreLocation_Execute(IEnumerable<DisplayDocument> documents)
        {
            var documentLocation = documents.Select(d => d.DocumentLocation).First();

            // Compared exactly, so a location with protocol "file" takes the folder-only branch;
            // File items pass folder and item name, every other protocol only the folder.
            if (documentLocation.Protocol == "File")
            {
                var itemPathInformation = new PathInformation(documentLocation.FolderName, documentLocation.ItemName,
                    documentLocation.FolderSeparator);

                var actions = ValvaRo.Protocols.ProtocolHandlers.ProtocolActions[documentLocation.Protocol];

                actions.ExploreFolder(itemPathInformation);
            }
            else
            {
                var folderPathInformation =
                    new PathInformation(documentLocation.FolderName, documentLocation.FolderSeparator);

                var actions = ValvaRo.Protocols.ProtocolHandlers.ProtocolActions[documentLocation.Protocol];

                actions.ExploreFolder(folderPathInformation);
            }
        }

        /// <summary>
        /// Each protocol's items go to that protocol's LinkItems in one call, and protocols with no
        /// items are skipped. Because the state rule requires a single protocol among these five,
        /// exactly one of the calls runs.
        /// </summary>
        private static void DocumentsCommand_SendValvaRoLink_Execute(IEnumerable<DisplayDocument> documents)
        {
            var locations = documents.Select(d => d.DocumentLocation);

            var filesWithFileProtocolItems = FilterLocationsByFileProtocol(locations).ToList();
            if (filesWithFileProtocolItems.Count > 0)
            {
                ValvaRo.Protocols.ProtocolHandlers.ProtocolActions["File"].LinkItems(filesWithFileProtocolItems);
            }

            var filesWithSharepointProtocolItems = FilterLocationsBySharepointProtocol(locations).ToList();
            if (filesWithSharepointProtocolItems.Count > 0)
            {
                ValvaRo.Protocols.ProtocolHandlers.ProtocolActions["Sharepoint"]
                    .LinkItems(filesWithSharepointProtocolItems);
            }

            var filesWithOutlookProtocolItems = FilterLocationsByOutlookProtocol(locations).ToList();
            if (filesWithOutlookProtocolItems.Count > 0)
            {
                ValvaRo.Protocols.ProtocolHandlers.ProtocolActions["Outlook"]
                    .LinkItems(filesWithOutlookProtocolItems);
            }

            var filesWithJsonProtocolItems = FilterLocationsByJsonProtocol(locations).ToList();
            if (filesWithJsonProtocolItems.Count > 0)
            {
                ValvaRo.Protocols.ProtocolHandlers.ProtocolActions["Json"].LinkItems(filesWithJsonProtocolItems);
            }

            var filesWithProjectwiseProtocolItems = FilterLocationsByProjectwiseProtocol(locations).ToList();
            if (filesWithProjectwiseProtocolItems.Count > 0)
            {
                ValvaRo.Protocols.ProtocolHandlers.ProtocolActions["Pw"].LinkItems(filesWithProjectwiseProtocolItems);
            }
        }

        /// <summary>
        /// Writes every selected document into zip archives in the given folder or the user's
        /// Downloads folder, moving to a new archive once the current one reaches 4 GiB. Items of
        /// other protocols are first fetched to a local file by their handler, which is deleted
        /// once the item is done.
        /// </summary>
        private static void DocumentsCommand_ExportResultsToZip_Execute(IEnumerable<DisplayDocument> documents,
            string parameter)
        {
            var locationItems = documents.Select(d => d.DocumentLocation).AsEnumerable();
            // Shared by ref with every CreateZipFilePath call, so the numbering of split archives
            // keeps rising through the export.
            int zipFolderCounter = 1;
            int totalProcessedCount = 0;
            // Counts the selection once; the final failure count is this minus the successes.
            int totalResultsCount = locationItems.Count();
            // A null or empty parameter falls back to the Downloads folder under the user profile.
            string zipFolderPath = string.IsNullOrEmpty(parameter)
                ? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "\\Downloads"
                : parameter;
            // The leading backslash lets the name be appended straight to zipFolderPath; it
            // follows MM_SearchExport_yyyyMMdd_HHmmss, built from two separate DateTime.Now reads.
            string zipFolderOriginalname = $@"\MM_SearchExport_{DateTime.Now:yyyyMMdd}_{DateTime.Now:HHmmss}";
            // Creates an empty archive, or reuses an existing one under 4 GiB, so ZipFile.Read
            // below has a file to open.
            string zipFolderName = CreateZipFilePath(zipFolderPath, zipFolderOriginalname, zipFolderOriginalname, ref zipFolderCounter);
            foreach (var item in locationItems)
            {
                var isTemporaryFile = false;
                var filePath = string.Empty;
                var fileName = string.Empty;
                try
                {
                    // Checked before each item, so the item added last can take an archive past 4
                    // GiB before the next switch.
                    if (CheckIfZipFolderHasExceededMaximumSize(zipFolderName))
                    {
                        // The current archive's name without folder or extension becomes both base
                        // and candidate name; CreateZipFilePath joins it directly onto
                        // zipFolderPath.
                        var currentZipFolderName = Path.GetFileNameWithoutExtension(zipFolderName);
                        zipFolderName = CreateZipFilePath(zipFolderPath, currentZipFolderName, currentZipFolderName, ref zipFolderCounter);
                    }
                    if (item.Protocol.Equals("File", StringComparison.OrdinalIgnoreCase))
                    {
                        fileName = item.ItemName;
                        filePath = item.Path;
                    }
                    else
                    {
                        fileName = Path.GetFileName(item.Path);
                        if (item.Protocol.Equals("Huddle", StringComparison.OrdinalIgnoreCase)
                            || item.Protocol.Equals("Procore", StringComparison.OrdinalIgnoreCase))
                        {
                            // Keeps the text after the last '&'; for example "12&plan.pdf" becomes
                            // "plan.pdf", and a name without '&' is kept whole because LastIndexOf
                            // returns -1.
                            fileName = fileName.Substring(fileName.LastIndexOf('&') + 1);
                        }
                        filePath = ValvaRo.Protocols.ProtocolHandlers.ProtocolActions[item.Protocol].GetDownloadItem(item);
                        isTemporaryFile = true;// must delete after zipping
                    }
                    // The source is opened read-only before the archive; if opening fails, the
                    // item is skipped through the catch below.
                    using (FileStream sourceStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                    {
                        // The archive is opened and saved once per item, so each successful entry
                        // is on disk before the next item starts.
                        using (ZipFile zip = ZipFile.Read(zipFolderName))
                        {
                            // Duplicate entry names get a counter suffix, so two "a.pdf" files
                            // become "a.pdf" and "a (1).pdf".
                            fileName = SetFileName(zip, fileName, fileName, 1);

                            zip.AddEntry(fileName, sourceStream);
                            zip.Save();
                            // Incremented only after Save returns.
                            totalProcessedCount++;
                            var finfo = new FileInfo(filePath);
                            Logger.Instance.Log($"{fileName} | {finfo.Length} bytes |  Success", "DocumentsCommand_ExportResultsToZip_Execute", ReportLevelType.Info);
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failed item is logged and the export goes on; the totals below count it.
                    Logger.Instance.Log($"{fileName} | Failure: {e.Message}", "DocumentsCommand_ExportResultsToZip_Execute", ReportLevelType.Error);
                }
                finally
                {
                    // Only handler downloads are deleted; File items are read in place and never
                    // removed.
                    if (isTemporaryFile && File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }
                }
            }
            Logger.Instance.Log($"Total processed {totalResultsCount}", "DocumentsCommand_ExportResultsToZip_Execute", ReportLevelType.Info);
            Logger.Instance.Log($"Total succeeded {totalProcessedCount}", "DocumentsCommand_ExportResultsToZip_Execute", ReportLevelType.Info);
            Logger.Instance.Log($"Total failures {totalResultsCount - totalProcessedCount}", "DocumentsCommand_ExportResultsToZip_Execute", ReportLevelType.Info);
        }

        /// <summary>
        /// Builds a Graph client that adds a bearer token for the location's host to every request;
        /// the token is fetched each time a request is sent, not here.
        /// </summary>
        private static GraphServiceClient GetGraphServiceClient(Location location)
        {
            var folderName = location.FolderName;
            var folderSeparator = location.FolderSeparator;
            // Drops one trailing separator: "a/b/" with "/" becomes "a/b", while "a/b" is kept.
            // The result must be an absolute URL, because the token lookup parses it with new Uri.
            var baseUrl = folderName.EndsWith(folderSeparator) ? folderName.Remove(folderName.LastIndexOf(folderSeparator, StringComparison.Ordinal)) : folderName;
            var graphServiceClient = new GraphServiceClient(new DelegateAuthenticationProvider(
                requestMessage =>
                {
                    var accessToken = GetSharePointGraphToken(baseUrl);
                    // An empty token from a failed lookup still yields a Bearer header with no
                    // token text.
                    requestMessage.Headers.Add("Authorization", new AuthenticationHeaderValue("Bearer", accessToken).ToString());
                    return Task.FromResult(0);
                }));
            return graphServiceClient;
        }

        /// <summary>
        /// Maps the URL's host to the authority whose "graph" token is requested. Any status other
        /// than Success returns an empty string rather than throwing.
        /// </summary>
        private static string GetSharePointGraphToken(string url)
        {
            var uri = new Uri(url);
            string authority = string.Empty;
            if (uri.Host.Contains("-my.sharepoint.com"))
            {
                // A personal-site host loses "-my", so "tenant-my.sharepoint.com" asks for
                // "tenant.sharepoint.com"; Replace removes every "-my" in the host.
                authority = uri.Host.Replace("-my", "");
            }
            else
            {
                authority = uri.Host;
            }
            var authInfo = ValvaRo.Authentication.AuthenticationInfoProvider.Instance.GetAuthenticationInfo(authority, "graph");
            if (authInfo.Status == ValvaRo.Authentication.AuthenticationInfoStatus.Success)
            {
                return authInfo.AuthenticationTokenAsString;
            }
            return string.Empty;
        }
        /// <summary>
        /// Resolves the SharePoint ids of the location through the Graph shares endpoint, which
        /// takes an absolute item URL encoded as "u!" plus unpadded base64url. The URL is the
        /// site's scheme and authority joined to ItemName, so ItemName must hold the
        /// server-relative path with its leading slash. The call blocks on .Result.
        /// </summary>
        private static void GetDriveItemInfo(GraphServiceClient graphServiceClient, Location location, out string siteId, out string driveId, out string driveItemId, out string webUrl, out string fileExtension)
        {
            var folderName = location.FolderName;
            var folderSeparator = location.FolderSeparator;
            var siteUrl = new Uri(folderName.EndsWith(folderSeparator) ? folderName.Remove(folderName.LastIndexOf(folderSeparator, StringComparison.Ordinal)) : folderName);
            var url = (siteUrl.GetLeftPart(UriPartial.Authority) + location.ItemName);
            var encodedUrl = Convert.ToBase64String(Encoding.UTF8.GetBytes(url));
            // Base64 becomes base64url: padding removed, '/' to '_' and '+' to '-'; for example
            // "ab+c/d==" turns into "ab-c_d" and the id into "u!ab-c_d".
            var sharingUrl = "u!" + encodedUrl.TrimEnd('=').Replace('/', '_').Replace('+', '-');
            // Select limits the returned fields; SharepointIds and ParentReference supply the site
            // and drive ids read below.
            var shareItem = graphServiceClient.Shares[sharingUrl].DriveItem.GetAsync(r => r.QueryParameters.Select = new[] { "Id", "WebUrl", "SharepointIds", "Name", "ParentReference" }).Result;
            siteId = shareItem.SharepointIds.SiteId;
            driveId = shareItem.ParentReference.DriveId;
            driveItemId = shareItem.Id;
            webUrl = shareItem.WebUrl;
            fileExtension = string.Empty;
            // The extension is taken from the web URL and only .eml and .msg are accepted;
            // anything else throws NotSupportedException before any temporary file exists, and the
            // exception propagates to the calling command.
            if (webUrl.EndsWith(".eml", StringComparison.OrdinalIgnoreCase))
            {
                fileExtension = ".eml";
            }
            else if (webUrl.EndsWith(".msg", StringComparison.OrdinalIgnoreCase))
            {
                fileExtension = ".msg";
            }
            else
            {
                throw new NotSupportedException();
            }
        }
        /// <summary>
        /// Overload for callers that need only the local path and discard the Graph ids.
        /// </summary>
        private static string DownloadSharepointFileToTempFolder(Location file)
        {
            Microsoft.Graph.GraphServiceClient graphserviceclient = null;
            string siteId = null, driveId = null, driveItemId = null, webUrl = null, fileExtension = null;

            return DownloadSharepointFileToTempFolder(file, out graphserviceclient, out siteId, out driveId, out driveItemId, out webUrl, out fileExtension);
        }

        /// <summary>
        /// Resolves the item, downloads it to a new temporary path with the item's extension, and
        /// returns that path; the out values let a caller upload an edited copy back to the same
        /// drive item.
        /// </summary>
        private static string DownloadSharepointFileToTempFolder(Location file, out Microsoft.Graph.GraphServiceClient graphServiceClient, out string siteId, out string driveId, out string driveItemId, out string webUrl, out string fileExtension)
        {
            graphServiceClient = GetGraphServiceClient(file);

            GetDriveItemInfo(graphServiceClient, file, out siteId, out driveId, out driveItemId, out webUrl, out fileExtension);

            // Keeps the .msg or .eml extension on the local copy.
            var destinationFile = GetTempDownloadPath(fileExtension, "ElectronSearchCore");

            DownloadSharepointFile(graphServiceClient, siteId, driveId, driveItemId, destinationFile);

            return destinationFile;
        }

        /// <summary>
        /// Creates the temporary directory if needed, requests the item's content by drive and item
        /// id, and writes it with FileMode.Create, replacing any file already at that path.
        /// </summary>
        private static void DownloadSharepointFile(GraphServiceClient graphServiceClient, string siteId, string driveId, string driveItemId, string destinationFilePath)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(destinationFilePath));

            var streamRequested = graphServiceClient.Drives[driveId].Items[driveItemId].Content.GetAsync().Result;

            using (var fileStream = new FileStream(destinationFilePath, FileMode.Create, FileAccess.Write))
            {
                using (var destinationStream = new StreamWriter(fileStream))
                {
                    // The buffer is sized from the stream's Length and filled by one Read call.
                    var buffer = new byte[streamRequested.Length];
                    streamRequested.Read(buffer, 0, buffer.Length);
                    fileStream.Write(buffer, 0, buffer.Length);
                }
            }

            return;
        }

        /// <summary>
        /// Replaces the drive item's content with the local file through a PUT, blocking on
        /// .Result; the returned item is not inspected.
        /// </summary>
        private static void UpdateSharepointFile(GraphServiceClient graphServiceClient, string siteId, string driveId, string driveItemId, string localFilePath)
        {
            using (FileStream fileStream = System.IO.File.OpenRead(localFilePath))
            {
                var fileUploaded = graphServiceClient.Drives[driveId].Items[driveItemId].Content
                                .PutAsync(fileStream).Result;
            }
        }

        /// <summary>
        /// Delegates to MMUtils.GetTemporaryFile with the application folder name; callers pass the
        /// extension with its dot.
        /// </summary>
        private static string GetTempDownloadPath(string @extension, string prefix = "ElectronSearchCore")
        {
            return MMUtils.GetTemporaryFile(prefix, @extension, 2, "ValvaRo");
        }
        /// <summary>
        /// Recursively finds a free entry name by exact, case-sensitive comparison: if "a.pdf"
        /// exists it tries "a (1).pdf", then "a (2).pdf", always suffixing the original stem rather
        /// than the last candidate. count is post-incremented, so each retry uses the next number.
        /// </summary>
        private static string SetFileName(ZipFile zip, string originalFilename, string newFilename, int count)
        {
            if (zip.Entries.Any(x => x.FileName == newFilename))
            {
                newFilename = Path.GetFileNameWithoutExtension(originalFilename);
                newFilename = newFilename + $" ({count++})" + Path.GetExtension(originalFilename);
                newFilename = SetFileName(zip, originalFilename, newFilename, count);
            }
            return newFilename;
        }

        /// <summary>
        /// Returns the archive path to write to: a missing path gets a new empty archive, an
        /// existing one under 4 GiB is reused, and a full one leads to originalFolderName plus "
        /// (n)". With the counter at 1 and a full "X.zip", "X (1).zip" is tried and the counter
        /// becomes 2.
        /// </summary>
        private static string CreateZipFilePath(string folderPath, string originalFolderName, string newFolderName, ref int zipFolderCount)
        {
            string currentZipFolderName = folderPath + newFolderName + ".zip";
            if (File.Exists(currentZipFolderName))
            {
                if (CheckIfZipFolderHasExceededMaximumSize(currentZipFolderName))
                {
                    newFolderName = originalFolderName + $" ({zipFolderCount++})";
                    return CreateZipFilePath(folderPath, originalFolderName, newFolderName, ref zipFolderCount);
                }
            }
            else
            {
                // Disposing an empty ZipArchive in create mode writes a valid empty zip that
                // Ionic's ZipFile.Read can open.
                using (var zipStream = new FileStream(currentZipFolderName, FileMode.Create))
                using (var archive = new ZipArchive(zipStream, ZipArchiveMode.Create))
                {
                    //create new zip file everytime we reach the maximum zip folder size
                }
            }
            return currentZipFolderName;
        }

        private static bool CheckIfZipFolderHasExceededMaximumSize(string zipFilePath)
        {
            //check if zip folder is at least 4GB
            FileInfo fi = new FileInfo(zipFilePath);
            // Integer division by 1 GiB (1,073,741,824 bytes) makes the test true from
            // 4,294,967,296 bytes on; one byte less divides to 3. A missing file makes
            // FileInfo.Length throw FileNotFoundException.
            return fi.Length / (1024 * 1024 * 1024) >= 4;
        }
    }
}
