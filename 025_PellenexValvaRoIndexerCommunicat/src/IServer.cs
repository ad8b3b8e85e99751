namespace Pellenex.ValvaRo.Indexer.Communication {
  using System;

  using global::ValvaRo.Search;

  using Pellenex.Diagnostics;

  /// <summary>
  /// Defines the server as required for communication with clients.
  /// </summary>
  public interface IServer : IReporter {
    /// <summary>
    /// Seen when a request has been made by a client to subscribe.
    /// </summary>
    event EventHandler<SubscriptionEventArgs> Subscription;

    /// <summary>
    /// Seen when a request has been made by a client to unsubscribe.
    /// </summary>
    event EventHandler<SubscriptionEventArgs> Unsubscription;

    /// <summary>
    /// Seen when a request has been made by a client for a ping response.
    /// </summary>
    event EventHandler<IdentifiedEventArgs> PingRequest;

    /// <summary>
    /// Seen when a request has been made by a client to move the collection of documents to a destination folder.
    /// </summary>
    event EventHandler<DocumentsRedirectedEventArgs> DocumentsMoved;

    /// <summary>
    /// Seen when a request has been made by a client to copy the collection of documents to a destination folder.
    /// </summary>
    event EventHandler<DocumentsRedirectedEventArgs> DocumentsCopied;

    /// <summary>
    /// Seen when a request has been made by a client to modify the collection of documents.
    /// </summary>
    event EventHandler<LocationCollectionEventArgs> DocumentsModified;

    /// <summary>
    /// Seen when a request has been made by a client to delete the collection of documents.
    /// </summary>
    event EventHandler<LocationCollectionEventArgs> DocumentsDeleted;

    /// <summary>
    /// Seen when a request has been made by a client to add the collection of documents.
    /// </summary>
    event EventHandler<LocationCollectionEventArgs> DocumentsAdded;

    /// <summary>
    /// Seen when a request has been made by a client to search the collection of folders.
    /// </summary>    
    event EventHandler<LocationCollectionEventArgs> FoldersSearched;

    /// <summary>
    /// Seen when a request has been made by a client to pause the server.
    /// </summary>
    event EventHandler<EventArgs> PauseServer;

    /// <summary>
    /// Seen when a request has been made by a client to resume the server.
    /// </summary>
    event EventHandler<EventArgs> ResumeServer;

    /// <summary>
    /// Seen when a request has been made by a client to stop the server.
    /// </summary>
    event EventHandler<EventArgs> StopServer;

    /// <summary>
    /// Seen when a request has been made by a client to pause the server finitely.
    /// </summary>
    event EventHandler<EventArgs> PauseServerFinite;

    /// <summary>
    /// Seen when a request has been made by a client to reduce the server rate.
    /// </summary>
    event EventHandler<ReduceRateEventArgs> ReduceRateServer;

    /// <summary>
    /// Seen when a request has been made by a client to flush the server logs.
    /// </summary>
    event EventHandler<IdentifiedEventArgs> FlushServerLogs;

    /// <summary>
    /// Seen when a client has notified the server of a configuration update.
    /// </summary>
    event EventHandler<IdentifiedEventArgs> ConfigurationUpdated;

    /// <summary>
    /// Gets a value indicating whether there are clients that can do searches.
    /// </summary>
    bool HasSearchingClients { get; }

    /// <summary>
    /// Starts the server so it can accept client subscriptions and requests; the notify methods
    /// expect a running server.
    /// </summary>
    void Go();

    /// <summary>
    /// Notify clients that an index commit has been completed.
    /// </summary>
    void NotifyIndexCommitted();

    /// <summary>
    /// Notify a client that task has been completed.
    /// </summary>
    void NotifyTaskCompleted(int identifier);

    /// <summary>
    /// Notify clients that document locations have been updated.
    /// </summary>
    void NotifyLocationsUpdated();

    /// <summary>
    /// Notify a client that the flush has been completed.
    /// </summary>
    void NotifyFlushCompleted(int identifier);

    /// <summary>
    /// Notify a client a ping response.
    /// </summary>
    void NotifyPingResponse(int identifier);

    /// <summary>
    /// Notify clients that indexer has been paused.
    /// </summary>
    void NotifyIndexerPaused();

    /// <summary>
    /// Notify clients that indexer has been resumed.
    /// </summary>
    void NotifyIndexerResumed();
  }
}
