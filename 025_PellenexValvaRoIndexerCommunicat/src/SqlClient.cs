namespace Pellenex.ValvaRo.Indexer.Communication {
  using System;

  /// <summary>
  /// Provides a client for a SQL based communication channel
  /// </summary>
  public class SqlClient : AbstractClient {
    #region Fields

    /// <summary>
    /// Holds the root directory.
    /// </summary>
    private readonly string root;

    #endregion Fields

    #region Constructors

    /// <summary>
    /// Initialises a new instance of the <see cref="SqlClient"/> class.
    /// </summary>
    /// <param name="type">The client type.</param>
    /// <param name="root">Root directory for the communication channel.</param>
    public SqlClient(ClientType type, string root)
      : base(type) {
      // A whitespace-only root is rejected too, even though the exception type says null.
      if (string.IsNullOrWhiteSpace(root)) {
        throw new ArgumentNullException("root");
      }

      // This folder is shared with the server; both sides must use the same root to find each
      // other's databases.
      this.root = root;
    }

    #endregion Constructors

    #region Entry Points

    /// <summary>
    /// Destroy the queue, used for removing leftover queue.
    /// </summary>
    /// <param name="root">Root directory for the communication channel.</param>
    public static void DestroyQueue(string root) {
      // The root must be the same one the client was built with, or a different folder is removed.
      SqlCommunicator.Destroy(root, ClientQueueName);
    }

    #endregion Entry Points

    #region Methods

    /// <summary>
    /// In derived classes, will create the server communicator to handle the inbound messages.
    /// </summary>
    protected override void ConstructServerCommunicator() {
      // The server folder is expected to exist already under the shared root; the client does not
      // create it.
      this.ServerCommunicator = SqlCommunicator.Attach(this.root, "ValvaRo - Indexer");
    }

    /// <summary>
    /// In derived classes, will construct the client communicator to post replies to.
    /// </summary>
    protected override void ConstructClientCommunicator() {
      // The client creates its own reply folder and database under the root, and the server later
      // attaches to it.
      this.ClientCommunicator = SqlCommunicator.Create(this.root, ClientQueueName);
    }
    #endregion Methods
  }
}
