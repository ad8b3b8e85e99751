namespace Pellenex.ValvaRo.Indexer.Communication {
  /// <summary>
  /// Client types accepted by the server.
  /// </summary>
  public enum ClientType {
    /// <summary>
    /// Indicates that the client is a searcher.
    /// </summary>
    Searcher = 0,

    /// <summary>
    /// Indicates that the client is a configuration controller.
    /// </summary>
    Controller = 1,

    /// <summary>
    /// Indicates that the client is a monitor.
    /// </summary>
    Monitor = 2,

    /// <summary>
    /// Indicates that the client is neither of the above.
    /// </summary>
    Other = 3,

    /// <summary>
    /// The indexer's name for a searcher.
    /// </summary>
    SearchingClient = Searcher,

    /// <summary>
    /// The MMSearch program, a searcher.
    /// </summary>
    MmSearch = Searcher,

    /// <summary>
    /// The search core that sends document and location commands, a controller.
    /// </summary>
    Commanding = Controller
  }
}
