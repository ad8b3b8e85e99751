using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using Pellenex.Diagnostics;
using ValvaRo.Search;

namespace Pellenex.ValvaRo.Indexer.Communication
{
    /// <summary>
    /// Represents core service for the valvaro indexer.
    /// </summary>
    public abstract class AbstractServer : IServer, IReporter, IDisposable
    {
        /// <summary>
        /// Registered name of this message queue.
        /// </summary>
        public const string QueueName = "ValvaRo - Indexer";

        /// <summary>
        /// Character separator for message commands.
        /// </summary>
        public const char CommandSeparator = '=';

        /// <summary>
        /// Subscribe to indexer notifications.
        /// </summary>
        public const string SubscribeCommand = "Subscribe";
        /// <summary>
        /// Unsubscribe from indexer notifications.
        /// </summary>
        public const string UnsubscribeCommand = "Unsubscribe";
        /// <summary>
        /// Request that the indexer send a ping response.
        /// </summary>
        public const string PingRequestCommand = "PingRequest";
        /// <summary>
        /// Response command to PingRequest.
        /// </summary>
        public const string PingResponseCommand = "PingResponse";

        /// <summary>
        /// Flag the beginning of documents being moved.
        /// </summary>
        public const string BeginDocumentsMovedCommand = "BeginDocumentMove";
        /// <summary>
        /// Flag the end of documents being moved.
        /// </summary>
        public const string EndDocumentsMovedCommand = "EndDocumentMove";
        /// <summary>
        /// Document moved command.
        /// </summary>
        public const string DocumentMoveCommand = "DocumentMove";

        /// <summary>
        /// Flag the beginning of documents being copied.
        /// </summary>
        public const string BeginDocumentsCopiedCommand = "BeginDocumentCopy";
        /// <summary>
        /// Flag the end of documents being copied.
        /// </summary>
        public const string EndDocumentsCopiedCommand = "EndDocumentCopy";
        /// <summary>
        /// Document copied command.
        /// </summary>
        public const string DocumentCopyCommand = "DocumentCopy";

        /// <summary>
        /// Flag the beginning of documents being deleted.
        /// </summary>
        public const string BeginDocumentsDeletedCommand = "BeginDocumentDelete";
        /// <summary>
        /// END flag for documents being deleted command.
        /// </summary>
        public const string EndDocumentsDeletedCommand = "EndDocumentDelete";
        /// <summary>
        /// Document deleted command.
        /// </summary>
        public const string DocumentDeleteCommand = "DocumentDelete";

        /// <summary>
        /// Flag the beginning of documents being added.
        /// </summary>
        public const string BeginDocumentsAddedCommand = "BeginDocumentAdd";
        /// <summary>
        /// END flag for documents being added command.
        /// </summary>
        public const string EndDocumentsAddedCommand = "EndDocumentAdd";
        /// <summary>
        /// Document added command.
        /// </summary>
        public const string DocumentAddCommand = "DocumentAdd";

        /// <summary>
        /// Flag the beginning of documents being modified.
        /// </summary>
        public const string BeginDocumentsModifiedCommand = "BeginDocumentModify";
        /// <summary>
        /// END flag for documents being modified command.
        /// </summary>
        public const string EndDocumentsModifiedCommand = "EndDocumentModify";
        /// <summary>
        /// Document modified command.
        /// </summary>
        public const string DocumentModifyCommand = "DocumentModify";

        /// <summary>
        /// Notification that the index commited.
        /// </summary>
        public const string CommitCommand = "Commit";

        /// <summary>
        /// Notification after indexer is paused.
        /// </summary>
        public const string IndexerPausedCommand = "IndexerPaused";
        /// <summary>
        /// Notification after resuming indexer.
        /// </summary>
        public const string IndexerResumedCommand = "IndexerResumed";
        /// <summary>
        /// Notification that a task has been completed.
        /// </summary>
        public const string TaskCompleteCommand = "TaskComplete";
        /// <summary>
        /// Notification that the locations have been updated.
        /// </summary>
        public const string LocationsUpdatedCommand = "LocationsUpdated";
        /// <summary>
        /// Notification of IO flush has completed.
        /// </summary>
        public const string FlushCompletedCommand = "FlushCompleted";

        /// <summary>
        /// Request the server to pause.
        /// </summary>
        public const string PauseServerCommand = "PauseServer";
        /// <summary>
        /// Request the server to resume.
        /// </summary>
        public const string ResumeServerCommand = "ResumeServer";
        /// <summary>
        /// Request the server to stop.
        /// </summary>
        public const string StopServerCommand = "StopServer";
        /// <summary>
        /// Request the server to flush its logs.
        /// </summary>
        public const string FlushServerLogsCommand = "FlushServerLogs";
        /// <summary>
        /// Request the server to pause for a finite time.
        /// </summary>
        public const string PauseServerFiniteCommand = "PauseServerFinite";
        /// <summary>
        /// Request the server to reduce its rate.
        /// </summary>
        public const string ReduceRateServerCommand = "ReduceRateServer";
        /// <summary>
        /// Notification that the configuration has been updated.
        /// </summary>
        public const string ConfigurationUpdatedCommand = "ConfigurationUpdated";

        /// <summary>
        /// Global object of our primary server communication base.
        /// </summary>
        private ICommunicator serverCommunicator = null;

        /// <summary>
        /// Association between client identifiers and their communicators.
        /// </summary>
        private readonly Dictionary<int, Tuple<ClientType, ICommunicator>> clientCommunicators = new Dictionary<int, Tuple<ClientType, ICommunicator>>();
        /// <summary>
        /// Pending associations between batch identifiers and folders searched locations.
        /// </summary>
        /// <remarks>
        /// Important!  Be sure to lock this object before accessing it.
        /// </remarks>
        private readonly Dictionary<int, List<Location>> pendingFoldersSearched = new Dictionary<int, List<Location>>();
        /// <summary>
        /// Pending associations between batch identifiers and document locations to be moved
        /// </summary>
        /// <remarks>
        /// Important!  Be sure to lock this object before accessing it.
        /// </remarks>
        private readonly Dictionary<int, Tuple<List<Location>, Location>> pendingDocumentsMoved = new Dictionary<int, Tuple<List<Location>, Location>>();
        /// <summary>
        /// Pending associations between batch identifiers and document locations to be copied
        /// </summary>
        /// <remarks>
        /// Important!  Be sure to lock this object before accessing it.
        /// </remarks>
        private readonly Dictionary<int, Tuple<List<Location>, Location>> pendingDocumentsCopied = new Dictionary<int, Tuple<List<Location>, Location>>();
        /// <summary>
        /// Pending associations between batch identifiers and document locations to be deleted
        /// </summary>
        /// <remarks>
        /// Important!  Be sure to lock this object before accessing it.
        /// </remarks>
        private readonly Dictionary<int, List<Location>> pendingDocumentsDeleted = new Dictionary<int, List<Location>>();
        /// <summary>
        /// Pending associations between batch identifiers and document locations to be added
        /// </summary>
        /// <remarks>
        /// Important!  Be sure to lock this object before accessing it.
        /// </remarks>
        private readonly Dictionary<int, List<Location>> pendingDocumentsAdded = new Dictionary<int, List<Location>>();
        /// <summary>
        /// Pending associations between batch identifiers and document locations to be modified
        /// </summary>
        /// <remarks>
        /// Important!  Be sure to lock this object before accessing it.
        /// </remarks>
        private readonly Dictionary<int, List<Location>> pendingDocumentsModified = new Dictionary<int, List<Location>>();

        /// <summary>
        /// Initializes a new instance of the <see cref="AbstractServer"/> class.
        /// </summary>
        protected AbstractServer() { }

        /// <summary>
        /// Event handler for subscription requests.
        /// </summary>
        public event EventHandler<SubscriptionEventArgs> Subscription;
        /// <summary>
        /// Event handler for unsubscription requests.
        /// </summary>
        public event EventHandler<SubscriptionEventArgs> Unsubscription;
        /// <summary>
        /// Event handler for ping requests.
        /// </summary>
        public event EventHandler<IdentifiedEventArgs> PingRequest;
        /// <summary>
        /// Event handler for moved documents
        /// </summary>
        /// <remarks>
        /// Called when an index change request is sent to this server, repackaged as an event.
        /// </remarks>
        public event EventHandler<DocumentsRedirectedEventArgs> DocumentsMoved;
        /// <summary>
        /// Event handler for copied documents
        /// </summary>
        /// <remarks>
        /// Called when an index change request is sent to this server, repackaged as an event.
        /// </remarks>
        public event EventHandler<DocumentsRedirectedEventArgs> DocumentsCopied;
        /// <summary>
        /// Event handler for modified documents
        /// </summary>
        /// <remarks>
        /// Called when an index change request is sent to this server, repackaged as an event.
        /// </remarks>
        public event EventHandler<LocationCollectionEventArgs> DocumentsModified;
        /// <summary>
        /// Event handler for deleted documents
        /// </summary>
        /// <remarks>
        /// Called when an index change request is sent to this server, repackaged as an event.
        /// </remarks>
        public event EventHandler<LocationCollectionEventArgs> DocumentsDeleted;
        /// <summary>
        /// Event handler for added documents
        /// </summary>
        /// <remarks>
        /// Called when an index change request is sent to this server, repackaged as an event.
        /// </remarks>
        public event EventHandler<LocationCollectionEventArgs> DocumentsAdded;
        /// <summary>
        /// Event handler for searched folders
        /// </summary>
        /// <remarks>
        /// Called when an index change request is sent to this server, repackaged as an event.
        /// </remarks>
        public event EventHandler<LocationCollectionEventArgs> FoldersSearched;
        /// <summary>
        /// Event handler for pausing this server.
        /// </summary>
        /// <remarks>
        /// Called when a pause request is sent to this server, repackaged as an event.
        /// </remarks>
        public event EventHandler<EventArgs> PauseServer;
        /// <summary>
        /// Event handler for resuming this server.
        /// </summary>
        /// <remarks>
        /// Called when a resume request is sent to this server, repackaged as an event.
        /// </remarks>
        public event EventHandler<EventArgs> ResumeServer;
        /// <summary>
        /// Event handler for stopping this server.
        /// </summary>
        /// <remarks>
        /// Called when a stop request is sent to this server, repackaged as an event.
        /// </remarks>
        public event EventHandler<EventArgs> StopServer;
        /// <summary>
        /// Event handler for pausing this server for a finite time.
        /// </summary>
        /// <remarks>
        /// Called when a finite pause request is sent to this server, repackaged as an event.
        /// </remarks>
        public event EventHandler<EventArgs> PauseServerFinite;
        /// <summary>
        /// Event handler for reducing the rate of this server.
        /// </summary>
        /// <remarks>
        /// Called when a rate reduction request is sent to this server, repackaged as an event.
        /// </remarks>
        public event EventHandler<ReduceRateEventArgs> ReduceRateServer;
        /// <summary>
        /// Event handler for flushing server logs.
        /// </summary>
        /// <remarks>
        /// Called when a flush logs request is sent to this server, repackaged as an event.
        /// </remarks>
        public event EventHandler<IdentifiedEventArgs> FlushServerLogs;
        /// <summary>
        /// Event handler for configuration updates.
        /// </summary>
        /// <remarks>
        /// Called when a configuration updated notice is sent to this server, repackaged as an event.
        /// </remarks>
        public event EventHandler<IdentifiedEventArgs> ConfigurationUpdated;

        /// <summary>
        /// Strong announcement event handler.
        /// </summary>
        public event EventHandler<ReportEventArgs> Announce;

        /// <summary>
        /// Gets the current number of clients communicating with this server.
        /// </summary>
        /// <returns>
        /// Indeterminate number representing active non-indexer clients connected to the server
        /// </returns>
        /// <exception cref="System.Object.ObjectDisposedException">Cannot access a disposed object</exception>
        public int NumberOfSearchingClients
        {
            // Only Searcher clients are counted, so clients of other types do not affect this
            // value.
            get { return clientCommunicators.Values.Select(client => client.Item1).Where(type => type == ClientType.Searcher).Count(); }
        }
        /// <summary>
        /// Checks to see if there are any clients currently participating in the communication.
        /// </summary>
        /// <returns>
        /// Flag to determine if indexer is participating in communications with any client
        /// </returns>
        /// <exception cref="System.Object.ObjectDisposedException">Cannot access a disposed object</exception>
        public bool HasSearchingClients
        {
            get { return NumberOfSearchingClients > 0; }
        }
        /// <summary>
        /// Checks to see if there is only one searching client currently participating in the communication.
        /// </summary>
        /// <returns>
        /// Flag to determine if indexer is participating in communications with only one client
        /// </returns>
        /// <exception cref="System.Object.ObjectDisposedException">Cannot access a disposed object</exception>
        public bool OneSearchingClient
        {
            get { return NumberOfSearchingClients == 1; }
        }

        /// <summary>
        /// Gets or sets the communicator used to commands and announcements for all clients.
        /// </summary>
        protected ICommunicator ServerCommunicator
        {
            get
            {
                // The property cannot be used after disposal. Dispose reads the field directly to
                // avoid this check.
                CheckDisposed();
                return serverCommunicator;
            }
            set
            {
                CheckDisposed();
                serverCommunicator = value;
            }
        }

        /// <summary>
        /// Creates the name of a client queue based on its identifier.
        /// </summary>
        /// <param name="identifier">
        /// The unique identifier of the queue (associated with a client)
        /// </param>
        /// <returns>
        /// The name of the queue to register with the messaging service
        /// </returns>
        public static string BuildClientQueueName(int identifier)
        {
            // Example: identifier 42 gives "ValvaRo - Indexer-42". Invariant formatting keeps
            // the name the same on every culture.
            return String.Format(CultureInfo.InvariantCulture, "{0}-{1}", QueueName, identifier.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Creates a message to be targeted at a specific client based on unique identifier.
        /// </summary>
        /// <param name="identifier">
        /// The identifier of the destination client
        /// </param>
        /// <param name="command">
        /// The command to send to the client represented by the identifier
        /// </param>
        /// <returns>
        /// An aggregate message to send to an agent
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="command"/> is null or whitespace
        /// </exception>
        public static string CreateTargetedCommand(int identifier, string command)
        {
            // Null, empty or whitespace-only commands are rejected, so every targeted message has
            // a command after the separator.
            if (String.IsNullOrWhiteSpace(command)) { throw new ArgumentNullException("command"); }
            // The identifier comes first, then '=' and the command. For example, identifier 7 with
            // PauseServer gives "7=PauseServer". ExtractTargetedCommand reverses this.
            return String.Format(
                CultureInfo.InvariantCulture,
                "{0}{1}{2}",
                identifier,
                CommandSeparator,
                command);
        }
        /// <summary>
        /// Creates a targeted command to pause a server.
        /// </summary>
        /// <param name="identifier">
        /// The identifier of the destination client
        /// </param>
        /// <returns>
        /// An aggregate message to send to an agent
        /// </returns>
        public static string CreatePauseServerCommand(int identifier)
        {
            return CreateTargetedCommand(identifier, PauseServerCommand);
        }
        /// <summary>
        /// Creates a targeted command to resume a server.
        /// </summary>
        /// <param name="identifier">
        /// The identifier of the destination client
        /// </param>
        /// <returns>
        /// An aggregate message to send to an agent
        /// </returns>
        public static string CreateResumeServerCommand(int identifier)
        {
            return CreateTargetedCommand(identifier, ResumeServerCommand);
        }
        /// <summary>
        /// Creates a targeted command to stop a server.
        /// </summary>
        /// <param name="identifier">
        /// The identifier of the destination client
        /// </param>
        /// <returns>
        /// An aggregate message to send to an agent
        /// </returns>
        public static string CreateStopServerCommand(int identifier)
        {
            return CreateTargetedCommand(identifier, StopServerCommand);
        }
        /// <summary>
        /// Creates a targeted command to pause a server for a finite time.
        /// </summary>
        /// <param name="identifier">
        /// The identifier of the destination client
        /// </param>
        /// <returns>
        /// An aggregate message to send to an agent
        /// </returns>
        public static string CreatePauseServerFiniteCommand(int identifier)
        {
            return CreateTargetedCommand(identifier, PauseServerFiniteCommand);
        }
        /// <summary>
        /// Creates a targeted command to reduce the rate of a server.
        /// </summary>
        /// <param name="identifier">
        /// The identifier of the destination client
        /// </param>
        /// <param name="factor">
        /// The rate reduction factor
        /// </param>
        /// <returns>
        /// An aggregate message to send to an agent
        /// </returns>
        public static string CreateReduceRateServerCommand(int identifier, double factor)
        {
            // Example: a factor of 0.25 for client 3 gives "3=ReduceRateServer:0.25". The
            // invariant culture keeps the decimal point parseable by ProcessReduceRateCommand.
            var subCommand = String.Format(CultureInfo.InvariantCulture, "{0}:{1}", ReduceRateServerCommand, factor);
            return CreateTargetedCommand(identifier, subCommand);
        }
        /// <summary>
        /// Creates a targeted command to flush the logs of a client/server.
        /// </summary>
        /// <param name="identifier">
        /// The identifier of the destination client
        /// </param>
        /// <returns>
        /// An aggregate message to send to an agent
        /// </returns>
        public static string CreateFlushServerLogsCommand(int identifier)
        {
            return CreateTargetedCommand(identifier, FlushServerLogsCommand);
        }
        /// <summary>
        /// Creates a targeted ping request command.
        /// </summary>
        /// <param name="identifier">
        /// The identifier of the destination client
        /// </param>
        /// <returns>
        /// An aggregate message to send to an agent
        /// </returns>
        public static string CreateRequestPingCommand(int identifier)
        {
            return CreateTargetedCommand(identifier, PingRequestCommand);
        }
        /// <summary>
        /// Creates a targeted configuration updated command.
        /// </summary>
        /// <param name="identifier">
        /// The identifier of the destination client
        /// </param>
        /// <returns>
        /// An aggregate message to send to an agent
        /// </returns>
        public static string CreateConfigurationUpdatedCommand(int identifier)
        {
            return CreateTargetedCommand(identifier, ConfigurationUpdatedCommand);
        }
        /// <summary>
        /// Creates a targeted subscription command.
        /// </summary>
        /// <param name="identifier">
        /// The identifier of the destination client
        /// </param>
        /// <param name="type">
        /// The type of subscribing client
        /// </param>
        /// <returns>
        /// An aggregate message to send to an agent
        /// </returns>
        public static string CreateSubscribeCommand(int identifier, ClientType type)
        {
            // The enum name is sent, so client 5 of type Searcher gives "5=Subscribe:Searcher".
            // Subscribe parses it back with Enum.TryParse.
            var subCommand = String.Format(CultureInfo.InvariantCulture, "{0}:{1}", SubscribeCommand, type);
            return CreateTargetedCommand(identifier, subCommand);
        }
        /// <summary>
        /// Creates a targeted unsubscription command.
        /// </summary>
        /// <param name="identifier">
        /// The identifier of the destination client
        /// </param>
        /// <returns>
        /// An aggregate message to send to an agent
        /// </returns>
        public static string CreateUnsubscribeCommand(int identifier)
        {
            return CreateTargetedCommand(identifier, UnsubscribeCommand);
        }

        /// <summary>
        /// Creates the beginning sentinel message for documents moved (from search to index).
        /// </summary>
        /// <param name="identifier">
        /// The identifier of the destination client
        /// </param>
        /// <param name="folder">
        /// The folder in which the documents reside
        /// </param>
        /// <returns>
        /// An aggregate message to send to an agent
        /// </returns>
        public static string CreateBeginDocumentsMovedCommand(int identifier, Location folder)
        {
            if (folder == null) { throw new ArgumentNullException("folder"); }
            // The format is "<command>:<protocol>:<path>". The receiver splits this at the first
            // two colons, so the protocol must not contain ':' while the path may.
            var command = String.Format(
                CultureInfo.InvariantCulture,
                "{0}:{1}:{2}",
                BeginDocumentsMovedCommand,
                folder.Protocol,
                folder.Path);
            return CreateTargetedCommand(identifier, command);
        }
        /// <summary>
        /// Creates the ending sentinel message for documents moved (from search to index).
        /// </summary>
        /// <param name="identifier">
        /// The identifier of the destination client
        /// </param>
        /// <returns>
        /// An aggregate message to send to an agent
        /// </returns>
        public static string CreateEndDocumentsMovedCommand(int identifier)
        {
            return CreateTargetedCommand(identifier, EndDocumentsMovedCommand);
        }
        /// <summary>
        /// Creates the moved document command message.
        /// </summary>
        /// <param name="identifier">
        /// The identifier of the destination client
        /// </param>
        /// <param name="document">
        /// The document location to update
        /// </param>
        /// <returns>
        /// An aggregate message to send to an agent
        /// </returns>
        public static string CreateDocumentMoveCommand(int identifier, Location document)
        {
            if (document == null) { throw new ArgumentNullException("document"); }
            // The receiver splits protocol from path at the first ':' after the command, so colons
            // are allowed only in the path.
            var command = String.Format(
                CultureInfo.InvariantCulture,
                "{0}:{1}:{2}",
                DocumentMoveCommand,
                document.Protocol,
                document.Path);
            return CreateTargetedCommand(identifier, command);
        }
        /// <summary>
        /// Creates a complete begin/end command sequence for documents moved (from search to index).
        /// </summary>
        /// <param name="identifier">
        /// The identifier of the destination client
        /// </param>
        /// <param name="documents">
        /// The document locations to update
        /// </param>
        /// <param name="destinationFolder">
        /// The destination folder in the index
        /// </param>
        /// <returns>
        /// A sequence of messages, ordered correctly, to begin documents moved, moved documents, end documents moved
        /// </returns>
        public static IEnumerable<string> CreateDocumentsMovedCommands(
            int identifier,
            IEnumerable<Location> documents,
            Location destinationFolder)
        {
            // The argument checks run only when enumeration starts, because this is an iterator. A
            // null argument surfaces on the first MoveNext, not at the call.
            if (documents == null) { throw new ArgumentNullException("documents"); }
            if (destinationFolder == null) { throw new ArgumentNullException("destinationFolder"); }

            // The order is Begin, then one message per document, then End. The server opens the
            // batch on Begin, collects elements, and raises the event on End, so elements sent
            // outside this bracket are lost. An empty sequence still yields Begin and End, which
            // produces an event with no documents.
            yield return CreateBeginDocumentsMovedCommand(identifier, destinationFolder);
            foreach (var location in documents)
            {
                yield return CreateDocumentMoveCommand(identifier, location);
            }
            yield return CreateEndDocumentsMovedCommand(identifier);
        }

        /// <summary>
        /// Creates the beginning sentinel message for documents copied (from search to index).
        /// </summary>
        /// <param name="identifier">
        /// The identifier of the destination client
        /// </param>
        /// <param name="folder">
        /// The folder in which the documents reside
        /// </param>
        /// <returns>
        /// An aggregate message to send to an agent
        /// </returns>
        public static string CreateBeginDocumentsCopiedCommand(int identifier, Location folder)
        {
            if (folder == null) { throw new ArgumentNullException("folder"); }
            var command = String.Format(
                CultureInfo.InvariantCulture,
                "{0}:{1}:{2}",
                BeginDocumentsCopiedCommand,
                folder.Protocol,
                folder.Path);
            return CreateTargetedCommand(identifier, command);
        }
        /// <summary>
        /// Creates the ending sentinel message for documents copied (from search to index).
        /// </summary>
        /// <param name="identifier">
        /// The identifier of the destination client
        /// </param>
        /// <returns>
        /// An aggregate message to send to an agent
        /// </returns>
        public static string CreateEndDocumentsCopiedCommand(int identifier)
        {
            return CreateTargetedCommand(identifier, EndDocumentsCopiedCommand);
        }
        /// <summary>
        /// Creates the copied document command message.
        /// </summary>
        /// <param name="identifier">
        /// The identifier of the destination client
        /// </param>
        /// <param name="document">
        /// The document location to update
        /// </param>
        /// <returns>
        /// An aggregate message to send to an agent
        /// </returns>
        public static string CreateDocumentCopyCommand(int identifier, Location document)
        {
            if (document == null) { throw new ArgumentNullException("document"); }
            var command = String.Format(
                CultureInfo.InvariantCulture,
                "{0}:{1}:{2}",
                DocumentCopyCommand,
                document.Protocol,
                document.Path);
            return CreateTargetedCommand(identifier, command);
        }
        /// <summary>
        /// Creates a complete begin/end command sequence for documents copied (from search to index).
        /// </summary>
        /// <param name="identifier">
        /// The identifier of the destination client
        /// </param>
        /// <param name="documents">
        /// The document locations to update
        /// </param>
        /// <param name="destinationFolder">
        /// The destination folder in the index
        /// </param>
        /// <returns>
        /// A sequence of messages, ordered correctly, to begin documents copied, copied documents, end documents copied
        /// </returns>
        public static IEnumerable<string> CreateDocumentsCopiedCommands(
            int identifier,
            IEnumerable<Location> documents,
            Location destinationFolder)
        {
            // The checks are deferred until enumeration because this is an iterator.
            if (documents == null) { throw new ArgumentNullException("documents"); }
            if (destinationFolder == null) { throw new ArgumentNullException("destinationFolder"); }

            // Begin carries the destination folder, each element carries one document, and End
            // raises the copy event.
            yield return CreateBeginDocumentsCopiedCommand(identifier, destinationFolder);
            foreach (var location in documents)
            {
                yield return CreateDocumentCopyCommand(identifier, location);
            }
            yield return CreateEndDocumentsCopiedCommand(identifier);
        }

        /// <summary>
        /// Creates the beginning sentinel message for documents to be deleted.
        /// </summary>
        /// <param name="identifier">
        /// The identifier of the destination client
        /// </param>
        /// <returns>
        /// An aggregate message to send to an agent
        /// </returns>
        public static string CreateBeginsDocumentDeletedCommand(int identifier)
        {
            return CreateTargetedCommand(identifier, BeginDocumentsDeletedCommand);
        }
        /// <summary>
        /// Creates the ending sentinel message for documents to be deleted.
        /// </summary>
        /// <param name="identifier">
        /// The identifier of the destination client
        /// </param>
        /// <returns>
        /// An aggregate message to send to an agent
        /// </returns>
        public static string CreateEndDocumentsDeletedCommand(int identifier)
        {
            return CreateTargetedCommand(identifier, EndDocumentsDeletedCommand);
        }
        /// <summary>
        /// Creates the deleted document command message.
        /// </summary>
        /// <param name="identifier">
        /// The identifier of the destination client
        /// </param>
        /// <param name="document">
        /// The document location to update
        /// </param>
        /// <returns>
        /// An aggregate message to send to an agent
        /// </returns>
        public static string CreateDocumentDeleteCommand(int identifier, Location document)
        {
            if (document == null) { throw new ArgumentNullException("document"); }
            var command = String.Format(
                CultureInfo.InvariantCulture,
                "{0}:{1}:{2}",
                DocumentDeleteCommand,
                document.Protocol,
                document.Path);
            return CreateTargetedCommand(identifier, command);
        }
        /// <summary>
        /// Creates a complete begin/end command sequence for documents to be deleted
        /// </summary>
        /// <param name="identifier">
        /// The identifier of the destination client
        /// </param>
        /// <param name="documents">
        /// The document locations to update
        /// </param>
        /// <returns>
        /// A sequence of messages, ordered correctly, to begin documents to be deleted, deleted documents, end documents to be deleted
        /// </returns>
        public static IEnumerable<string> CreateDocumentsDeletedCommands(int identifier, IEnumerable<Location> documents)
        {
            // The check is deferred until enumeration because this is an iterator.
            if (documents == null) { throw new ArgumentNullException("documents"); }

            // Begin opens the batch, each delete appends to it, and End raises the event. An empty
            // input still sends Begin and End.
            yield return CreateBeginsDocumentDeletedCommand(identifier);
            foreach (var location in documents)
            {
                yield return CreateDocumentDeleteCommand(identifier, location);
            }
            yield return CreateEndDocumentsDeletedCommand(identifier);
        }

        /// <summary>
        /// Creates the beginning sentinel message for documents to be added.
        /// </summary>
        /// <param name="identifier">
        /// The identifier of the destination client
        /// </param>
        /// <returns>
        /// An aggregate message to send to an agent
        /// </returns>
        public static string CreateBeginsDocumentAddedCommand(int identifier)
        {
            return CreateTargetedCommand(identifier, BeginDocumentsAddedCommand);
        }
        /// <summary>
        /// Creates the ending sentinel message for documents to be added.
        /// </summary>
        /// <param name="identifier">
        /// The identifier of the destination client
        /// </param>
        /// <returns>
        /// An aggregate message to send to an agent
        /// </returns>
        public static string CreateEndDocumentsAddedCommand(int identifier)
        {
            return CreateTargetedCommand(identifier, EndDocumentsAddedCommand);
        }
        /// <summary>
        /// Creates the added document command message.
        /// </summary>
        /// <param name="identifier">
        /// The identifier of the destination client
        /// </param>
        /// <param name="document">
        /// The document location to update
        /// </param>
        /// <returns>
        /// An aggregate message to send to an agent
        /// </returns>
        public static string CreateDocumentAddCommand(int identifier, Location document)
        {
            if (document == null) { throw new ArgumentNullException("document"); }
            var command = String.Format(
                CultureInfo.InvariantCulture,
                "{0}:{1}:{2}",
                DocumentAddCommand,
                document.Protocol,
                document.Path);
            return CreateTargetedCommand(identifier, command);
        }
        /// <summary>
        /// Creates a complete begin/end command sequence for documents to be added.
        /// </summary>
        /// <param name="identifier">
        /// The identifier of the destination client
        /// </param>
        /// <param name="documents">
        /// The document locations to update
        /// </param>
        /// <returns>
        /// A sequence of messages, ordered correctly, to begin documents to be added, added documents, end documents to be added
        /// </returns>
        public static IEnumerable<string> CreateDocumentsAddedCommands(int identifier, IEnumerable<Location> documents)
        {
            // The check is deferred until enumeration because this is an iterator.
            if (documents == null) { throw new ArgumentNullException("documents"); }

            // Begin opens the batch, each add appends to it, and End raises the event.
            yield return CreateBeginsDocumentAddedCommand(identifier);
            foreach (var location in documents)
            {
                yield return CreateDocumentAddCommand(identifier, location);
            }
            yield return CreateEndDocumentsAddedCommand(identifier);
        }

        /// <summary>
        /// Creates the beginning sentinel message for documents to be modified.
        /// </summary>
        /// <param name="identifier">
        /// The identifier of the destination client
        /// </param>
        /// <returns>
        /// An aggregate message to send to an agent
        /// </returns>
        public static string CreateBeginDocumentsModifiedCommand(int identifier)
        {
            return CreateTargetedCommand(identifier, BeginDocumentsModifiedCommand);
        }
        /// <summary>
        /// Creates the ending sentinel message for documents to be modified.
        /// </summary>
        /// <param name="identifier">
        /// The identifier of the destination client
        /// </param>
        /// <returns>
        /// An aggregate message to send to an agent
        /// </returns>
        public static string CreateEndDocumentsModifiedCommand(int identifier)
        {
            return CreateTargetedCommand(identifier, EndDocumentsModifiedCommand);
        }
        /// <summary>
        /// Creates the modified document command message.
        /// </summary>
        /// <param name="identifier">
        /// The identifier of the destination client
        /// </param>
        /// <param name="document">
        /// The document location to update
        /// </param>
        /// <returns>
        /// An aggregate message to send to an agent
        /// </returns>
        public static string CreateDocumentsModifiedCommand(int identifier, Location document)
        {
            if (document == null) { throw new ArgumentNullException("document"); }
            var command = String.Format(
                CultureInfo.InvariantCulture,
                "{0}:{1}:{2}",
                DocumentModifyCommand,
                document.Protocol,
                document.Path);
            return CreateTargetedCommand(identifier, command);
        }
        /// <summary>
        /// Creates a complete begin/end command sequence for documents to be modified.
        /// </summary>
        /// <param name="identifier">
        /// The identifier of the destination client
        /// </param>
        /// <param name="documents">
        /// The document locations to update
        /// </param>
        /// <returns>
        /// A sequence of messages, ordered correctly, to begin documents to be modified, modified documents, end documents to be modified
        /// </returns>
        public static IEnumerable<string> CreateDocumentsModifiedCommands(int identifier, IEnumerable<Location> documents)
        {
            // The check is deferred until enumeration because this is an iterator.
            if (documents == null) { throw new ArgumentNullException("documents"); }

            // Begin opens the batch, each modify appends to it, and End raises the event.
            yield return CreateBeginDocumentsModifiedCommand(identifier);
            foreach (var location in documents)
            {
                yield return CreateDocumentsModifiedCommand(identifier, location);
            }
            yield return CreateEndDocumentsModifiedCommand(identifier);
        }


        /// <summary>
        /// The message is split at the first separator only. With no separator, the whole message
        /// is the key and the value is String.Empty. For example, ("a:b:c", ':') gives ("a",
        /// "b:c").
        /// </summary>
        public static KeyValuePair<string, string> ExtractKeyValue(string message, char separator)
        {
            // Null or whitespace-only input is rejected. When the dispatcher reaches this parse
            // for an id-only message such as "7=", the exception propagates out of the receive
            // handler.
            if (String.IsNullOrWhiteSpace(message)) { throw new ArgumentNullException("message"); }
            string key, value;
            var index = message.IndexOf(separator);
            if (index == -1)
            {
                key = message;
                value = String.Empty;
            }
            else
            {
                key = message.Substring(0, index);
                value = message.Substring(index + 1);
            }
            return new KeyValuePair<string, string>(key, value);
        }
        public static KeyValuePair<string, string> ExtractCommand(string message)
        {
            if (String.IsNullOrWhiteSpace(message)) { throw new ArgumentNullException("message"); }
            return ExtractKeyValue(message, CommandSeparator);
        }
        public static KeyValuePair<int, string> ExtractTargetedCommand(string message)
        {
            if (String.IsNullOrWhiteSpace(message)) { throw new ArgumentNullException("message"); }
            var keyValue = ExtractCommand(message);
            int id;
            // Only an integer prefix is accepted. A message such as "x=Ping" throws instead of
            // being dispatched.
            if (!Int32.TryParse(keyValue.Key, NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
            {
                throw new ArgumentOutOfRangeException("message", message, "Message does not have a valid identifier");
            }
            return new KeyValuePair<int, string>(id, keyValue.Value);
        }


        /// <summary>
        /// Start the server
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "This has to be general at the moment")]
        public virtual void Go()
        {
            // Go cannot run on a disposed server.
            CheckDisposed();
            OnAnnounce(new Report(this, "Go"));
            // Create the server communicator service
            ConstructServerCommunicator();
            try
            {
                // If wiring or Listen fails, the new communicator is disposed and the exception is
                // rethrown. A failed start therefore leaves no listener open. The field still
                // holds the disposed communicator.
                ServerCommunicator.MessageReceived += ServerCommunicator_MessageReceived;
                ServerCommunicator.Announce += RelayAnnouncement;
                ServerCommunicator.Listen();
            }
            catch
            {
                ServerCommunicator.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Notification that documents have been updated in the index
        /// </summary>
        public void NotifyIndexCommitted()
        {
            CheckDisposed();
            OnAnnounce(new Report(this, "Index committed (broadcast)"));
            BroadcastMessage(CommitCommand);
        }
        /// <summary>
        /// Notification that a task has been completed
        /// </summary>
        /// <param name="identifier">The identifier of the destination client</param>
        public void NotifyTaskCompleted(int identifier)
        {
            CheckDisposed();
            OnAnnounce(new Report(this, PrivacyLevelType.Medium, "Task completed", identifier.ToString(CultureInfo.InvariantCulture)));
            SendClientMessage(identifier, TaskCompleteCommand);
        }
        /// <summary>
        /// Notification that locations have been updated
        /// </summary>
        public void NotifyLocationsUpdated()
        {
            CheckDisposed();
            OnAnnounce(new Report(this, "Locations updated (broadcast)"));
            BroadcastMessage(LocationsUpdatedCommand);
        }
        /// <summary>
        /// Notification that IO flush has been completed
        /// </summary>
        /// <param name="identifier">
        /// The identifier of the destination client
        /// </param>
        public void NotifyFlushCompleted(int identifier)
        {
            CheckDisposed();
            OnAnnounce(new Report(this, PrivacyLevelType.Medium, "Flush completed", identifier.ToString(CultureInfo.InvariantCulture)));
            SendClientMessage(identifier, FlushCompletedCommand);
        }
        /// <summary>
        /// Notification that indexer has been paused
        /// </summary>
        public void NotifyIndexerPaused()
        {
            CheckDisposed();
            OnAnnounce(new Report(this, "Indexer paused (broadcast)"));
            BroadcastMessage(IndexerPausedCommand);
        }
        /// <summary>
        /// Notification that indexer has been resumed
        /// </summary>
        public void NotifyIndexerResumed()
        {
            CheckDisposed();
            OnAnnounce(new Report(this, "Indexer resumed (broadcast)"));
            BroadcastMessage(IndexerResumedCommand);
        }
        /// <summary>
        /// Notification that ping has been received
        /// </summary>
        public void NotifyPingResponse(int identifier)
        {
            CheckDisposed();
            OnAnnounce(new Report(this, PrivacyLevelType.Medium, "Ping response", identifier.ToString(CultureInfo.InvariantCulture)));
            SendClientMessage(identifier, PingResponseCommand);
        }
        #region IDisposable members
        /// <summary>
        /// Executes in the context of <see cref="IDisposable.Dispose"/>
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // The finalizer is suppressed because Dispose(true) has already released the
            // communicators.
            GC.SuppressFinalize(this);
        }
        #endregion

        /// <summary>
        /// Execute the subscription event
        /// </summary>
        /// <param name="identifier">
        /// The identifier of the subscribing client
        /// </param>
        /// <param name="type">
        /// The type of subscribing client
        /// </param>
        protected void OnSubscription(int identifier, ClientType type)
        {
            CheckDisposed();
            // The delegate is copied first so that a handler unsubscribing on another thread
            // cannot null it between the check and the call.
            var temp = Subscription;
            if (temp != null) { temp(this, new SubscriptionEventArgs(identifier, type)); }
        }
        /// <summary>
        /// Execute the unsubscription event
        /// </summary>
        /// <param name="identifier">
        /// The identifier of the unsubscribing client
        /// </param>
        /// <param name="type">
        /// The type of unsubscribing client
        /// </param>
        protected void OnUnsubscription(int identifier, ClientType type)
        {
            CheckDisposed();
            var temp = Unsubscription;
            if (temp != null) { temp(this, new SubscriptionEventArgs(identifier, type)); }
        }
        /// <summary>
        /// Execute the ping request event.
        /// </summary>
        /// <param name="identifier">
        /// The client identifier.
        /// </param>
        protected void OnPingRequest(int identifier)
        {
            CheckDisposed();
            var temp = PingRequest;
            if (temp != null) { temp(this, new IdentifiedEventArgs(identifier)); }
        }
        /// <summary>
        /// Execute the document moved event.
        /// </summary>
        /// <param name="identifier">
        /// The identifier of the client authoring the event
        /// </param>
        /// <param name="documents">
        /// The document locations that have been moved.
        /// </param>
        /// <param name="destinationFolder">
        /// The new location of these documents
        /// </param>
        protected void OnDocumentsMoved(int identifier, IEnumerable<Location> documents, Location destinationFolder)
        {
            // The arguments are validated before the disposal check, so null arguments report
            // ArgumentNullException even on a disposed server.
            if (documents == null) { throw new ArgumentNullException("documents"); }
            if (destinationFolder == null) { throw new ArgumentNullException("destinationFolder"); }
            CheckDisposed();
            var temp = DocumentsMoved;
            if (temp != null) { temp(this, new DocumentsRedirectedEventArgs(identifier, documents, destinationFolder)); }
        }
        /// <summary>
        /// Execute the document copied event.
        /// </summary>
        /// <param name="identifier">
        /// The identifier of the client authoring the event
        /// </param>
        /// <param name="documents">
        /// The document locations that have been copied.
        /// </param>
        /// <param name="destinationFolder">
        /// The new location of these documents
        /// </param>
        protected void OnDocumentsCopied(int identifier, IEnumerable<Location> documents, Location destinationFolder)
        {
            if (documents == null) { throw new ArgumentNullException("documents"); }
            if (destinationFolder == null) { throw new ArgumentNullException("destinationFolder"); }
            CheckDisposed();
            var temp = DocumentsCopied;
            if (temp != null) { temp(this, new DocumentsRedirectedEventArgs(identifier, documents, destinationFolder)); }
        }
        /// <summary>
        /// Execute the document deleted event.
        /// </summary>
        /// <param name="identifier">
        /// The identifier of the client authoring the event
        /// </param>
        /// <param name="documents">
        /// The document locations that have been deleted.
        /// </param>
        protected void OnDocumentsDeleted(int identifier, IEnumerable<Location> documents)
        {
            if (documents == null) { throw new ArgumentNullException("documents"); }
            CheckDisposed();
            var temp = DocumentsDeleted;
            if (temp != null) { temp(this, new LocationCollectionEventArgs(identifier, documents)); }
        }
        /// <summary>
        /// Execute the document added event.
        /// </summary>
        /// <param name="identifier">
        /// The identifier of the client authoring the event
        /// </param>
        /// <param name="documents">
        /// The document locations that have been added.
        /// </param>
        protected void OnDocumentsAdded(int identifier, IEnumerable<Location> documents)
        {
            if (documents == null) { throw new ArgumentNullException("documents"); }
            CheckDisposed();
            var temp = DocumentsAdded;
            if (temp != null) { temp(this, new LocationCollectionEventArgs(identifier, documents)); }
        }
        /// <summary>
        /// Execute the document modified event.
        /// </summary>
        /// <param name="identifier">
        /// The identifier of the client authoring the event
        /// </param>
        /// <param name="documents">
        /// The document locations that haven been modified.
        /// </param>
        protected void OnDocumentsModified(int identifier, IEnumerable<Location> documents)
        {
            if (documents == null) { throw new ArgumentNullException("documents"); }
            CheckDisposed();
            var temp = DocumentsModified;
            if (temp != null) { temp(this, new LocationCollectionEventArgs(identifier, documents)); }
        }
        /// <summary>
        /// Execute the folder searched event.
        /// </summary>
        /// <param name="identifier">
        /// The identifier of the client authoring the event
        /// </param>
        /// <param name="folders">
        /// The folder locations that have been searched and are to be updated.
        /// </param>
        protected void OnFoldersSearched(int identifier, IEnumerable<Location> folders)
        {
            if (folders == null) { throw new ArgumentNullException("folders"); }
            CheckDisposed();
            var temp = FoldersSearched;
            if (temp != null) { temp(this, new LocationCollectionEventArgs(identifier, folders)); }
        }
        /// <summary>
        /// Execute the server pause event.
        /// </summary>
        protected void OnPauseServer()
        {
            CheckDisposed();
            OnAnnounce(new Report(this, "Pause server command received"));
            var temp = PauseServer;
            if (temp != null) { temp(this, EventArgs.Empty); }
        }
        /// <summary>
        /// Execute the server resume event.
        /// </summary>
        protected void OnResumeServer()
        {
            CheckDisposed();
            OnAnnounce(new Report(this, "Resume server command received"));
            var temp = ResumeServer;
            if (temp != null) { temp(this, EventArgs.Empty); }
        }
        /// <summary>
        /// Execute the server stop event.
        /// </summary>
        protected void OnStopServer()
        {
            CheckDisposed();
            OnAnnounce(new Report(this, "Stop server command received"));
            var temp = StopServer;
            if (temp != null) { temp(this, EventArgs.Empty); }
        }
        /// <summary>
        /// Execute the server finite pause event.
        /// </summary>
        protected void OnPauseServerFinite()
        {
            CheckDisposed();
            OnAnnounce(new Report(this, "Finite pause server command received"));
            var temp = PauseServerFinite;
            if (temp != null) { temp(this, EventArgs.Empty); }
        }
        /// <summary>
        /// Execute the server rate reduction event.
        /// </summary>
        /// <param name="factor">
        /// The rate reduction factor
        /// </param>
        protected void OnReduceRateServer(double factor)
        {
            CheckDisposed();
            OnAnnounce(new Report(this, PrivacyLevelType.Medium, "Reduce rate server command received", factor.ToString(CultureInfo.InvariantCulture)));
            var temp = ReduceRateServer;
            if (temp != null) { temp(this, new ReduceRateEventArgs(factor)); }
        }
        /// <summary>
        /// Execute the server flush logs event.
        /// </summary>
        protected void OnFlushServerLogs(int identifier)
        {
            CheckDisposed();
            OnAnnounce(new Report(this, PrivacyLevelType.Medium, "Flush server logs command received", identifier.ToString(CultureInfo.InvariantCulture)));
            var temp = FlushServerLogs;
            if (temp != null) { temp(this, new IdentifiedEventArgs(identifier)); }
        }
        /// <summary>
        /// Execute the configuration updated event.
        /// </summary>
        protected void OnConfigurationUpdated(int identifier)
        {
            CheckDisposed();
            OnAnnounce(new Report(this, PrivacyLevelType.Medium, "Configuration updated command received", identifier.ToString(CultureInfo.InvariantCulture)));
            var temp = ConfigurationUpdated;
            if (temp != null) { temp(this, new IdentifiedEventArgs(identifier)); }
        }

        /// <summary>
        /// Sends a message to a specific client.
        /// </summary>
        /// <param name="identifier">
        /// The unique identifier of the client.
        /// </param>
        /// <param name="message">
        /// The message to send.
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="message"/> is null or whitespace
        /// </exception>
        /// <exception cref="System.Object.ObjectDisposedException">Cannot access a disposed object</exception>
        protected void SendClientMessage(int identifier, string message)
        {
            if (String.IsNullOrWhiteSpace(message)) { throw new ArgumentNullException("message"); }
            CheckDisposed();
            OnAnnounce(new Report(ReportLevelType.Debug, this, PrivacyLevelType.Medium, "Send client message", identifier.ToString(CultureInfo.InvariantCulture)));
            lock (clientCommunicators)
            {
                Tuple<ClientType, ICommunicator> client = null;
                // Identifiers that are not subscribed are ignored without any report, so messages
                // to unknown clients are silently dropped.
                if (clientCommunicators.TryGetValue(identifier, out client))
                {
                    var communicator = client.Item2;
                    // A client whose send throws is dropped from the map, and the failure is
                    // announced instead of rethrown. A single dead client therefore cannot break a
                    // broadcast to the others. The dropped communicator is not disposed here, and
                    // no unsubscription event is raised.
                    try
                    {
                        communicator.SendMessage(message);
                    }
                    catch
                    {
                        OnAnnounce(new Report(ReportLevelType.Alert, this, PrivacyLevelType.Medium, "Removing invalid client communicator", identifier.ToString(CultureInfo.InvariantCulture)));
                        clientCommunicators.Remove(identifier);
                    }
                }
            }
        }

        /// <summary>
        /// Broadcasts a general message to all connected clients.
        /// </summary>
        /// <param name="text">
        /// The message to broadcast to all clients
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="text"/> is null or whitespace
        /// </exception>
        /// <exception cref="System.Object.ObjectDisposedException">Cannot access a disposed object</exception>
        protected void BroadcastMessage(string text)
        {
            if (String.IsNullOrWhiteSpace(text)) { throw new ArgumentNullException("text"); }
            CheckDisposed();
            OnAnnounce(new Report(ReportLevelType.Debug, this, "Broadcast message", text));

            lock (clientCommunicators)
            {
                // Construct a copy of client identifiers (ie. the keys) that have subscribed to this server
                var knownIdentifiers = new List<int>(clientCommunicators.Keys);
                // The loop iterates over a copy of the keys because SendClientMessage removes a
                // client whose send fails. Removing entries from the live dictionary while
                // enumerating it would throw InvalidOperationException. Re-entering the same lock
                // from SendClientMessage is allowed because Monitor locks are reentrant on the
                // same thread.
                foreach (var identifier in knownIdentifiers)
                {
                    SendClientMessage(identifier, text);
                }
            }
        }
        /// <summary>
        /// Execute announcement event.
        /// </summary>
        /// <param name="message">
        /// The message to announce.
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="message"/> is null
        /// </exception>
        /// <exception cref="System.Object.ObjectDisposedException">Cannot access a disposed object</exception>
        protected void OnAnnounce(Report message)
        {
            if (message == null) { throw new ArgumentNullException("message"); }
            CheckDisposed();
            // Announcements from this server and from its communicators take the same path, so
            // subscribers see them all through Announce.
            RelayAnnouncement(this, new ReportEventArgs(message));
        }

        /// <summary>
        /// Disposal about to happen
        /// </summary>
        /// <param name="disposing">True of disposition is taking place</param>
        protected virtual void Dispose(bool disposing)
        {
            // The disposed flag is set only after every communicator has been disposed. Later
            // calls to any member that uses CheckDisposed then throw ObjectDisposedException. A
            // second Dispose does nothing.
            if (disposing && !disposed)
            {
                if (serverCommunicator != null) { serverCommunicator.Dispose(); }
                lock (clientCommunicators)
                {
                    // Client communicators are disposed under the map lock, so a concurrent
                    // Subscribe cannot add one partway through. The map itself is not cleared.
                    foreach (var client in clientCommunicators.Values)
                    {
                        client.Item2.Dispose();
                    }
                }
                disposed = true;
            }
        }

        /// <summary>
        /// Indicates that this communication object has been disposed
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// Constructs and initialize communication
        /// </summary>
        protected abstract void ConstructServerCommunicator();
        /// <summary>
        /// Constructs a client message queue communicator
        /// </summary>
        /// <returns>
        /// A communicator to use for messaging with a specific client identifier
        /// </returns>
        protected abstract ICommunicator ConstructClientCommunicator(int identifier);

        /// <summary>
        /// Main entry for server communication coming into this message queue.
        /// </summary>
        /// <param name="sender">
        /// The source of the event.
        /// </param>
        /// <param name="e">
        /// Event information for this event.
        /// </param>
        private void ServerCommunicator_MessageReceived(object sender, MessageEventArgs e)
        {
            CheckDisposed();
            // Messages arrive as "<id>=<command>". The text is split at the first '=' only, so the
            // command part may contain further '=' characters. A message whose prefix is not an
            // integer throws ArgumentOutOfRangeException out of this handler, and the remaining
            // dispatch is skipped.
            var targeted = ExtractTargetedCommand(e.Message);
            var identifier = targeted.Key;
            var command = targeted.Value;
            // The first switch matches commands that carry no payload, compared as whole strings.
            // Commands with a payload, such as "Subscribe:Searcher" or
            // "DocumentAdd:<protocol>:<path>", never equal a constant here, so they fall through
            // to the parsing below.
            switch (command)
            {
                case UnsubscribeCommand:
                    Unsubscribe(identifier);
                    return;
                case PingRequestCommand:
                    Ping(identifier);
                    return;
                case EndDocumentsMovedCommand:
                    FinishProcessingDocumentsMovedCommand(identifier);
                    return;
                case EndDocumentsCopiedCommand:
                    FinishProcessingDocumentsCopiedCommand(identifier);
                    return;
                case BeginDocumentsDeletedCommand:
                    BeginProcessingDocumentsDeletedCommand(identifier);
                    return;
                case EndDocumentsDeletedCommand:
                    FinishProcessingDocumentsDeletedCommand(identifier);
                    return;
                case BeginDocumentsAddedCommand:
                    BeginProcessingDocumentsAddedCommand(identifier);
                    return;
                case EndDocumentsAddedCommand:
                    FinishProcessingDocumentsAddedCommand(identifier);
                    return;
                case BeginDocumentsModifiedCommand:
                    BeginProcessingDocumentsModifiedCommand(identifier);
                    return;
                case EndDocumentsModifiedCommand:
                    FinishProcessingDocumentsModifiedCommand(identifier);
                    return;
                case PauseServerCommand:
                    OnPauseServer();
                    return;
                case ResumeServerCommand:
                    OnResumeServer();
                    return;
                case StopServerCommand:
                    OnStopServer();
                    return;
                case PauseServerFiniteCommand:
                    OnPauseServerFinite();
                    return;
                case FlushServerLogsCommand:
                    OnFlushServerLogs(identifier);
                    return;
                case ConfigurationUpdatedCommand:
                    OnConfigurationUpdated(identifier);
                    return;
            }
            // This test must run before the ':' split below. A rate command looks like
            // "ReduceRateServer:0.5" and carries its own value, so it is routed before the generic
            // sub-command parsing. Any command whose text contains "ReduceRate" is taken by this
            // branch.
            if (command.Contains("ReduceRate"))
            {
                ProcessReduceRateCommand(command);
                return;
            }
            // The command is split at its first ':' into the sub-command and the rest. For
            // example, "DocumentAdd:file:C:\a\b.msg" gives "DocumentAdd" and "file:C:\a\b.msg".
            var keyValue = ExtractKeyValue(command, ':');
            var subCommand = keyValue.Key;
            var subCommandValue = keyValue.Value;
            // The second split takes the protocol up to its first ':' and leaves everything after
            // it as the path. For "file:C:\a\b.msg" this gives ("file", "C:\a\b.msg"), so colons
            // inside a path survive, but a protocol can never contain ':'.
            var splitValue = ExtractKeyValue(subCommandValue, ':');
            switch (subCommand)
            {
                case SubscribeCommand:
                    // Subscribe gets the unsplit value because the client type is the whole
                    // remainder. The protocol/path split above has no meaning for it.
                    Subscribe(identifier, subCommandValue);  // Pass the original value
                    return;
                case BeginDocumentsMovedCommand:
                    BeginProcessingDocumentsMovedCommand(identifier, splitValue);
                    return;
                case DocumentMoveCommand:
                    ProcessDocumentMovedCommand(identifier, splitValue);
                    return;
                case BeginDocumentsCopiedCommand:
                    BeginProcessingDocumentsCopiedCommand(identifier, splitValue);
                    return;
                case DocumentCopyCommand:
                    ProcessDocumentCopyCommand(identifier, splitValue);
                    return;
                case DocumentDeleteCommand:
                    ProcessDocumentDeleteCommand(identifier, splitValue);
                    return;
                case DocumentAddCommand:
                    ProcessDocumentAddCommand(identifier, splitValue);
                    return;
                case DocumentModifyCommand:
                    ProcessDocumentModifyCommand(identifier, splitValue);
                    return;
            }
            // Sub-commands that match nothing are only reported at Alert level. No exception
            // reaches the communicator for them.
            OnAnnounce(new Report(ReportLevelType.Alert, this, PrivacyLevelType.Medium, "Unknown sub-command received", subCommand));
        }

        /// <summary>
        /// Processes a rate reduction request
        /// </summary>
        /// <param name="command">
        /// The command holding the rate reduction factor
        /// </param>
        private void ProcessReduceRateCommand(string command)
        {
            CheckDisposed();
            var keyValue = ExtractKeyValue(command, ':');
            double factor;
            // The factor is parsed with the invariant culture, which matches
            // CreateReduceRateServerCommand formatting it invariantly. For example, 0.5 always
            // travels as "0.5" and never as "0,5". An unparseable factor is reported and ignored.
            if (Double.TryParse(keyValue.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out factor))
            {
                OnReduceRateServer(factor);
                return;
            }
            OnAnnounce(new Report(ReportLevelType.Error, this, "Message does not have a valid rate reduction factor"));
        }

        /// <summary>
        /// Marks the beginning of receiving a series of notifications of documents added
        /// </summary>
        /// <param name="identifier">
        /// Identifier of the client creating this batch request
        /// </param>
        private void BeginProcessingDocumentsAddedCommand(int identifier)
        {
            CheckDisposed();
            OnAnnounce(new Report(this, "Begin documents added command received"));
            BeginLocationBatch(identifier, pendingDocumentsAdded);
        }
        /// <summary>
        /// Marks the ending of receiving a series of notifications of documents added
        /// </summary>
        /// <param name="identifier">
        /// Identifier of the client creating this batch request
        /// </param>
        private void FinishProcessingDocumentsAddedCommand(int identifier)
        {
            CheckDisposed();
            OnAnnounce(new Report(this, "Finish documents added command received"));
            // The collected locations are removed from the pending map before the event is raised,
            // so a handler never sees a batch that is still growing.
            var locations = FinishLocationBatch(identifier, pendingDocumentsAdded);
            OnDocumentsAdded(identifier, locations);
        }
        /// <summary>
        /// Processes a single notification of document added
        /// </summary>
        /// <param name="identifier">
        /// Identifier of the client creating this batch request
        /// </param>
        /// <param name="splitLocation">
        /// A document location
        /// </param>
        private void ProcessDocumentAddCommand(int identifier, KeyValuePair<string, string> splitLocation)
        {
            CheckDisposed();
            AppendLocationBatchElement(identifier, pendingDocumentsAdded, splitLocation);
        }
        /// <summary>
        /// Marks the beginning of receiving a series of notifications of documents modified
        /// </summary>
        /// <param name="identifier">
        /// Identifier of the client creating this batch request
        /// </param>
        private void BeginProcessingDocumentsModifiedCommand(int identifier)
        {
            CheckDisposed();
            OnAnnounce(new Report(this, "Begin documents modified command received"));
            BeginLocationBatch(identifier, pendingDocumentsModified);
        }
        /// <summary>
        /// Marks the ending of receiving a series of notifications of documents modified
        /// </summary>
        /// <param name="identifier">
        /// Identifier of the client creating this batch request
        /// </param>
        private void FinishProcessingDocumentsModifiedCommand(int identifier)
        {
            CheckDisposed();
            OnAnnounce(new Report(this, "Finish documents modified command received"));
            var locations = FinishLocationBatch(identifier, pendingDocumentsModified);
            OnDocumentsModified(identifier, locations);
        }
        /// <summary>
        /// Processes a single notification of document modified
        /// </summary>
        /// <param name="identifier">
        /// Identifier of the client creating this batch request
        /// </param>
        /// <param name="splitLocation">
        /// A document location
        /// </param>
        private void ProcessDocumentModifyCommand(int identifier, KeyValuePair<string, string> splitLocation)
        {
            CheckDisposed();
            AppendLocationBatchElement(identifier, pendingDocumentsModified, splitLocation);
        }
        /// <summary>
        /// Marks the beginning of receiving a series of notifications of documents deleted
        /// </summary>
        /// <param name="identifier">
        /// Identifier of the client creating this batch request
        /// </param>
        private void BeginProcessingDocumentsDeletedCommand(int identifier)
        {
            CheckDisposed();
            OnAnnounce(new Report(this, "Begin documents deleted command received"));
            BeginLocationBatch(identifier, pendingDocumentsDeleted);
        }
        /// <summary>
        /// Marks the ending of receiving a series of notifications of documents deleted
        /// </summary>
        /// <param name="identifier">
        /// Identifier of the client creating this batch request
        /// </param>
        private void FinishProcessingDocumentsDeletedCommand(int identifier)
        {
            CheckDisposed();
            OnAnnounce(new Report(this, "Finish documents deleted command received"));
            var locations = FinishLocationBatch(identifier, pendingDocumentsDeleted);
            OnDocumentsDeleted(identifier, locations);
        }
        /// <summary>
        /// Processes a single notification of document deleted
        /// </summary>
        /// <param name="identifier">
        /// Identifier of the client creating this batch request
        /// </param>
        /// <param name="splitLocation">
        /// A document location
        /// </param>
        private void ProcessDocumentDeleteCommand(int identifier, KeyValuePair<string, string> splitLocation)
        {
            CheckDisposed();
            AppendLocationBatchElement(identifier, pendingDocumentsDeleted, splitLocation);
        }
        /// <summary>
        /// Marks the beginning of receiving a series of notifications of documents copied
        /// </summary>
        /// <param name="identifier">
        /// Identifier of the client creating this batch request
        /// </param>
        /// <param name="splitLocation">
        /// Location of documents copied
        /// </param>
        private void BeginProcessingDocumentsCopiedCommand(int identifier, KeyValuePair<string, string> splitLocation)
        {
            CheckDisposed();
            OnAnnounce(new Report(this, "Begin documents copied command received"));
            BeginRedirectionBatch(identifier, pendingDocumentsCopied, splitLocation);
        }
        /// <summary>
        /// Marks the ending of receiving a series of notifications of documents
        /// </summary>
        /// <param name="identifier">
        /// Identifier of the client creating this batch request
        /// </param>
        private void FinishProcessingDocumentsCopiedCommand(int identifier)
        {
            CheckDisposed();
            OnAnnounce(new Report(this, "Finish documents copied command received"));
            // Item1 holds the collected documents and Item2 holds the destination given by the
            // Begin message.
            var result = FinishRedirectionBatch(identifier, pendingDocumentsCopied);
            OnDocumentsCopied(identifier, result.Item1, result.Item2);
        }
        /// <summary>
        /// Processes a single notification of document folder location
        /// </summary>
        /// <param name="identifier">
        /// Identifier of the client creating this batch request
        /// </param>
        /// <param name="splitLocation">
        /// A document location
        /// </param>
        private void ProcessDocumentCopyCommand(int identifier, KeyValuePair<string, string> splitLocation)
        {
            CheckDisposed();
            AppendRedirectionBatchElement(identifier, pendingDocumentsCopied, splitLocation);
        }
        /// <summary>
        /// Marks the beginning of receiving a series of notifications of documents moved
        /// </summary>
        /// <param name="identifier">
        /// Identifier of the client creating this batch request
        /// </param>
        /// <param name="splitLocation">
        /// Location of documents moved
        /// </param>
        private void BeginProcessingDocumentsMovedCommand(int identifier, KeyValuePair<string, string> splitLocation)
        {
            CheckDisposed();
            OnAnnounce(new Report(this, "Begin documents moved command received"));
            BeginRedirectionBatch(identifier, pendingDocumentsMoved, splitLocation);
        }
        /// <summary>
        /// Marks the ending of receiving a series of notifications of documents
        /// </summary>
        /// <param name="identifier">
        /// Identifier of the client creating this batch request
        /// </param>
        private void FinishProcessingDocumentsMovedCommand(int identifier)
        {
            CheckDisposed();
            OnAnnounce(new Report(this, "Finish documents moved command received"));
            // The batch is removed first, and the event then receives its documents together with
            // the destination from BeginDocumentMove.
            var result = FinishRedirectionBatch(identifier, pendingDocumentsMoved);
            OnDocumentsMoved(identifier, result.Item1, result.Item2);
        }
        /// <summary>
        /// Processes a single notification of document folder location
        /// </summary>
        /// <param name="identifier">
        /// Identifier of the client creating this batch request
        /// </param>
        /// <param name="splitLocation">
        /// A document location
        /// </param>
        private void ProcessDocumentMovedCommand(int identifier, KeyValuePair<string, string> splitLocation)
        {
            CheckDisposed();
            AppendRedirectionBatchElement(identifier, pendingDocumentsMoved, splitLocation);
        }
        /// <summary>
        /// Marks the beginning of receiving a series of notifications of client searched folders.
        /// </summary>
        /// <param name="identifier">
        /// The unique identifier of the client
        /// </param>
        private void BeginProcessingFoldersSearchedCommand(int identifier)
        {
            CheckDisposed();
            OnAnnounce(new Report(this, "Begin folders searched command received"));
            BeginLocationBatch(identifier, pendingFoldersSearched);
        }
        /// <summary>
        /// Marks the ending of receiving a series of notifications of client searched folders.
        /// </summary>
        /// <param name="identifier">
        /// The unique identifier of the client
        /// </param>
        private void FinishProcessingFoldersSearchedCommand(int identifier)
        {
            CheckDisposed();
            OnAnnounce(new Report(this, "Finish folders searched command received"));
            var locations = FinishLocationBatch(identifier, pendingFoldersSearched);
            OnFoldersSearched(identifier, locations);
        }
        /// <summary>
        /// Processes a single notification of client folder location
        /// </summary>
        /// <param name="identifier">
        /// The unique identifier of the client
        /// </param>
        /// <param name="splitLocation">
        /// A folder location
        /// </param>
        private void ProcessFolderSearchedCommand(int identifier, KeyValuePair<string, string> splitLocation)
        {
            CheckDisposed();
            AppendLocationBatchElement(identifier, pendingFoldersSearched, splitLocation);
        }

        /// <summary>
        /// Subscribes a client based on its client type string.
        /// </summary>
        /// <param name="identifier">
        /// The unique identifier of the requesting client
        /// </param>
        /// <param name="input">
        /// Client type string
        /// </param>
        private void Subscribe(int identifier, string input)
        {
            CheckDisposed();
            ClientType type;
            if (Enum.TryParse<ClientType>(input, out type))
            {
                OnAnnounce(new Report(this, PrivacyLevelType.Medium, String.Format(CultureInfo.InvariantCulture, "Subscribe ({0})", input), identifier.ToString(CultureInfo.InvariantCulture)));
                Subscribe(identifier, type);
                return;
            }
            OnAnnounce(new Report(ReportLevelType.Error, this, "Subscription does not have a valid client identification type", input));
        }
        /// <summary>
        /// Subscribe to client
        /// </summary>
        /// <param name="identifier">
        /// The unique identifier of the subscribing client
        /// </param>
        /// <param name="type">
        /// The type of subscribing client
        /// </param>
        private void Subscribe(int identifier, ClientType type)
        {
            CheckDisposed();
            lock (clientCommunicators)
            {
                // If client hasn't subscribed, add it now
                if (!clientCommunicators.ContainsKey(identifier))
                {
                    // The communicator is built and the subscription event raised while the lock
                    // is held. Subscription handlers therefore run inside this lock.
                    var client = ConstructClientCommunicator(identifier);
                    client.Announce += RelayAnnouncement;
                    clientCommunicators.Add(identifier, new Tuple<ClientType, ICommunicator>(type, client));
                    OnSubscription(identifier, type);
                }
            }
        }
        /// <summary>
        /// Unsubscribe client by call
        /// </summary>
        /// <param name="identifier">
        /// The unique identifier of the unsubscribing client
        /// </param>
        private void Unsubscribe(int identifier)
        {
            CheckDisposed();
            OnAnnounce(new Report(this, PrivacyLevelType.Medium, UnsubscribeCommand, identifier.ToString(CultureInfo.InvariantCulture)));
            lock (clientCommunicators)
            {
                // If client has subscribed, remove it now
                 if (clientCommunicators.ContainsKey(identifier))
                {
                    var client = clientCommunicators[identifier];
                    var communicator = client.Item2;
                    // The entry is removed before the communicator is disposed, so no other path
                    // can reach a disposed communicator through the map. Unsubscribing an unknown
                    // identifier does nothing.
                    clientCommunicators.Remove(identifier);
                    communicator.Dispose();

                    var type = client.Item1;
                    OnUnsubscription(identifier, type);
                }
            }
        }
        /// <summary>
        /// Respond to a client requesting verification that this indexer is up and running
        /// </summary>
        /// <param name="identifier">
        /// The unique identifier of the client
        /// </param>
        private void Ping(int identifier)
        {
            CheckDisposed();
            OnAnnounce(new Report(this, PrivacyLevelType.Medium, "Ping received", identifier.ToString(CultureInfo.InvariantCulture)));
            try
            {
                // The response is sent in the finally block, so a client gets its PingResponse
                // even when a PingRequest handler throws. The handler's exception still propagates
                // afterwards.
                OnPingRequest(identifier);
            }
            finally
            {
                NotifyPingResponse(identifier);
            }
        }
        
        /// <summary>
        /// Relay internal Announcements from subordinate components to parent subscribers.
        /// </summary>
        /// <param name="sender">
        /// The object the sent the announcement.
        /// </param>
        /// <param name="e">
        /// The event announcement being reported.
        /// </param>
        private void RelayAnnouncement(object sender, ReportEventArgs e)
        {
            CheckDisposed();
            var temp = Announce;
            if (temp != null) { temp(sender, e); }
        }

        /// <summary>
        /// Begins the batch of Location collections.
        /// </summary>
        /// <param name="identifier">
        /// The batch (integer) identifier
        /// </param>
        /// <param name="association">
        /// The map to place the resulting batch of Locations
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        /// When <paramref name="association"/> is null.
        /// </exception>
        private static void BeginLocationBatch(int identifier, Dictionary<int, List<Location>> association)
        {
            if (association == null) { throw new ArgumentNullException("association"); }
            lock (association)
            {
                List<Location> pending = null;
                // If a batch is already open for this identifier, it is kept, not cleared. A
                // repeated Begin therefore leaves the earlier locations in place. This differs
                // from BeginRedirectionBatch, which replaces the batch.
                if (!association.TryGetValue(identifier, out pending))
                {
                    pending = new List<Location>();
                    association.Add(identifier, pending);
                }
            }
        }
        /// <summary>
        /// Ends a batch of Location collections.
        /// </summary>
        /// <param name="identifier">
        /// The batch (integer) identifier
        /// </param>
        /// <param name="association">
        /// The map to remove the completed batch from
        /// </param>
        /// <returns>
        /// The batch of locations
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// When <paramref name="association"/> is null.
        /// </exception>
        private static List<Location> FinishLocationBatch(int identifier, Dictionary<int, List<Location>> association)
        {
            if (association == null) { throw new ArgumentNullException("association"); }
            List<Location> pending;
            lock (association)
            {
                // A Finish with no open batch returns null and leaves the map unchanged.
                if (association.TryGetValue(identifier, out pending))
                {
                    association.Remove(identifier);
                }
            }
            return pending;
        }
        /// <summary>
        /// Appends an individual location to add to the batch of locations.
        /// </summary>
        /// <param name="identifier">
        /// The batch (integer) identifier
        /// </param>
        /// <param name="association">
        /// The map to find the associated batch of locations
        /// </param>
        /// <param name="location">
        /// The protocol and path of the location element
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        /// When <paramref name="association"/> is null.
        /// </exception>
        private static void AppendLocationBatchElement(int identifier, Dictionary<int, List<Location>> association, KeyValuePair<string, string> location)
        {
            AppendLocationBatchElement(identifier, association, location.Key, location.Value);
        }
        private static void AppendLocationBatchElement(int identifier, Dictionary<int, List<Location>> association, string protocol, string location)
        {
            // The separator depends on the protocol, so a SharePoint location is built with "*"
            // and any other with a backslash.
            var folder = new Location(protocol, location, GetFolderSeparator(protocol));
            AppendLocationBatchElement(identifier, association, folder);
        }
        private static void AppendLocationBatchElement(int identifier, Dictionary<int, List<Location>> association, Location location)
        {
            if (association == null) { throw new ArgumentNullException("association"); }
            lock (association)
            {
                List<Location> pending = null;
                // Elements that arrive before their Begin, or after their Finish, have no batch
                // and are dropped silently.
                if (association.TryGetValue(identifier, out pending))
                {
                    pending.Add(location);
                }
            }
        }
        /// <summary>
        /// Begins the batch of document locations that need to be kept for redirection, replacing any pending batch.
        /// </summary>
        /// <param name="identifier">
        /// The batch (integer) identifier.
        /// </param>
        /// <param name="association">
        /// The map to place the resulting batch of documents.
        /// </param>
        /// <param name="splitDestination">
        /// The protocol and path of the destination folder of the documents.
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        /// When <paramref name="association"/> is null.
        /// </exception>
        private static void BeginRedirectionBatch(int identifier, Dictionary<int, Tuple<List<Location>, Location>> association, KeyValuePair<string, string> splitDestination)
        {
            BeginRedirectionBatch(identifier, association, splitDestination.Key, splitDestination.Value);
        }
        private static void BeginRedirectionBatch(int identifier, Dictionary<int, Tuple<List<Location>, Location>> association, string protocol, string destination)
        {
            // The destination folder gets the same protocol-dependent separator as its documents.
            var destinationFolder = new Location(protocol, destination, GetFolderSeparator(protocol));
            BeginRedirectionBatch(identifier, association, destinationFolder);
        }
        private static void BeginRedirectionBatch(int identifier, Dictionary<int, Tuple<List<Location>, Location>> association, Location destinationFolder)
        {
            if (association == null) { throw new ArgumentNullException("association"); }
            lock (association)
            {
                // Any open batch for this identifier is discarded, and a new empty one is opened
                // with the new destination. Remove on an absent key is harmless, so Add cannot hit
                // a duplicate key.
                association.Remove(identifier);
                association.Add(identifier, new Tuple<List<Location>, Location>(new List<Location>(), destinationFolder));
            }
        }
        /// <summary>
        /// Ends a batch of document locations that need to be kept for redirection.
        /// </summary>
        /// <param name="identifier">
        /// The batch (integer) identifier.
        /// </param>
        /// <param name="association">
        /// The map to remove the completed batch from.
        /// </param>
        /// <returns>
        /// The batch of locations and their associated destination.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// When <paramref name="association"/> is null.
        /// </exception>
        private static Tuple<List<Location>, Location> FinishRedirectionBatch(int identifier, Dictionary<int, Tuple<List<Location>, Location>> association)
        {
            if (association == null) { throw new ArgumentNullException("association"); }
            Tuple<List<Location>, Location> pending;
            lock (association)
            {
                // A Finish with no open batch returns null and leaves the map unchanged.
                if (association.TryGetValue(identifier, out pending))
                {
                    association.Remove(identifier);
                }
            }
            return pending;
        }
        /// <summary>
        /// Appends an individual location to move to the batch of locations.
        /// </summary>
        /// <param name="identifier">
        /// The batch (integer) identifier.
        /// </param>
        /// <param name="association">
        /// The map to find the associated batch of locations.
        /// </param>
        /// <param name="splitLocation">
        /// The protocol and path of the location element.
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        /// When <paramref name="association"/> is null.
        /// </exception>
        private static void AppendRedirectionBatchElement(int identifier, Dictionary<int, Tuple<List<Location>, Location>> association, KeyValuePair<string, string> splitLocation)
        {
            AppendRedirectionBatchElement(identifier, association, splitLocation.Key, splitLocation.Value);
        }
        private static void AppendRedirectionBatchElement(int identifier, Dictionary<int, Tuple<List<Location>, Location>> association, string protocol, string location)
        {
            var folder = new Location(protocol, location, GetFolderSeparator(protocol));
            AppendRedirectionBatchElement(identifier, association, folder);
        }
        private static string GetFolderSeparator(string protocol)
        {
            // The match on "sharepoint" ignores case. Such locations use "*" as their folder
            // separator, and every other protocol uses a backslash.
            if (protocol.ToLower() == "sharepoint")
            {
                return "*";
            }
            else
            {
                return @"\";
            }
        }
        private static void AppendRedirectionBatchElement(int identifier, Dictionary<int, Tuple<List<Location>, Location>> association, Location location)
        {
            if (association == null) { throw new ArgumentNullException("association"); }
            lock (association)
            {
                Tuple<List<Location>, Location> pending = null;
                // As with location batches, moves and copies received outside an open batch are
                // dropped silently.
                if (association.TryGetValue(identifier, out pending))
                {
                    pending.Item1.Add(location);
                }
            }
        }

        /// <summary>
        /// Convenience method to check disposition for all methods
        /// </summary>
        /// <exception cref="System.Object.ObjectDisposedException">Cannot access a disposed object</exception>
        private void CheckDisposed()
        {
            // The full runtime type name is reported, so a derived server shows its own name in
            // the exception.
            if (disposed) { throw new ObjectDisposedException(GetType().FullName); }
        }
    }
}
