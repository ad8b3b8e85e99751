namespace Pellenex.ValvaRo.Indexer.Communication {
  using System;
  using System.Collections.Generic;

  using global::ValvaRo.Search;

  using Pellenex.Diagnostics;

  /// <summary>
  /// Defines the client communicator as required for communication with the server.
  /// </summary>
  public interface IClient : IReporter {
    /// <summary>
    /// Seen when an index commit has been made.
    /// </summary>
    event EventHandler<EventArgs> IndexCommitted;

    /// <summary>
    /// Seen when a requested task has been completed.
    /// </summary>
    event EventHandler<EventArgs> TaskCompleted;

    /// <summary>
    /// Seen when a documents locations have been updated.
    /// </summary>
    event EventHandler<EventArgs> LocationsUpdated;

    /// <summary>
    /// Seen when a flush has been completed by the server.
    /// </summary>
    event EventHandler<EventArgs> FlushCompleted;

    /// <summary>
    /// Seen when a server ping has responded.
    /// </summary>
    event EventHandler<EventArgs> PingResponse;

    /// <summary>
    /// Seen when connected to the server.
    /// </summary>
    event EventHandler<EventArgs> Connected;

    /// <summary>
    /// Seen when disconnected from the server.
    /// </summary>
    event EventHandler<EventArgs> Disconnected;

    /// <summary>
    /// Seen when the indexer has been paused.
    /// </summary>
    event EventHandler<EventArgs> IndexerPaused;

    /// <summary>
    /// Seen when the indexer has been resumed.
    /// </summary>
    event EventHandler<EventArgs> IndexerResumed;

    /// <summary>
    /// Gets a value indicating whether the client reports itself as healthy.
    /// </summary>
    /// <remarks>The intention is that while this returns true, the client may be deemed to
    /// be correctly communicating with the server. A client that has found a problem which
    /// affects communication may be considered to be unhealthy.</remarks>
    bool Healthy { get; }

    /// <summary>
    /// Starts the client; requests are expected only after this has been called and the client is
    /// connected.
    /// </summary>
    void Go();

    /// <summary>
    /// Request for documents to be moved / merged into destination folder.
    /// </summary>
    /// <param name="documents">Documents to be moved.</param>
    /// <param name="destinationFolder">Destination folder.</param>
    void RequestDocumentsMoved(IEnumerable<Location> documents, Location destinationFolder);

    /// <summary>
    /// Request for documents to be copied &amp; appended into destination folder.
    /// </summary>
    /// <param name="documents">Documents to be copied.</param>
    /// <param name="destinationFolder">Destination folder.</param>
    void RequestDocumentsCopied(IEnumerable<Location> documents, Location destinationFolder);

    /// <summary>
    /// Request for documents to be deleted from the index.
    /// </summary>
    /// <param name="documents">Documents to be deleted.</param>
    void RequestDocumentsDeleted(IEnumerable<Location> documents);

    /// <summary>
    /// Request for documents to be added to the index.
    /// </summary>
    /// <param name="documents">Documents to be added.</param>
    void RequestDocumentsAdded(IEnumerable<Location> documents);

    /// <summary>
    /// Request for documents to be modified in the index.
    /// </summary>
    /// <param name="documents">Documents to be modified.</param>
    void RequestDocumentsModified(IEnumerable<Location> documents);

    /// <summary>
    /// Request that the indexer pause immediately and remain paused until further notice.
    /// </summary>
    void RequestPauseServer();

    /// <summary>
    /// Request that the indexer resume from a previously paused state.
    /// </summary>
    void RequestResumeServer();

    /// <summary>
    /// Request that the indexer stop cleanly and exit from command loop.
    /// </summary>
    void RequestStopServer();

    /// <summary>
    /// Request that the indexer pause immediately and remain paused until pause time has expired.
    /// </summary>
    void RequestPauseServerFinite();

    /// <summary>
    /// Request that the indexer loop slows down.
    /// </summary>
    /// <param name="factor">Factor by which to reduce the indexer rate.</param>
    void RequestReduceRateServer(double factor);

    /// <summary>
    /// Request that the server flush the logs.
    /// </summary>
    void RequestFlushIndexerLogs();

    /// <summary>
    /// Request that the server responds with a ping response.
    /// </summary>
    void RequestPing();

    /// <summary>
    /// Request that the indexer update the client connection (to alert indexer of configuration change).
    /// </summary>
    void RequestConfigurationUpdated();
  }
}
