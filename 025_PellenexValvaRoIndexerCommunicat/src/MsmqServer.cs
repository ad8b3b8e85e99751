namespace Pellenex.ValvaRo.Indexer.Communication {

  /// <summary>
  /// Provides a server for a MSMQ based communication channel
  /// </summary>
  public class MsmqServer : AbstractServer {
    #region Constructors

    /// <summary>
    /// Initialises a new instance of the <see cref="MsmqServer"/> class.
    /// </summary>
    public MsmqServer() {
    }

    #endregion Constructors

    #region Methods

    /// <summary>
    /// Destroy the queue, used for removing leftover queue.
    /// </summary>
    public static void DestroyQueue() {
      // The server deletes the queue under its fixed name; it must match the name the client
      // attaches to.
      MsmqCommunicator.Destroy(AbstractServer.QueueName);
    }

    /// <summary>
    /// In derived classes, will create the server communicator to which clients will send requests.
    /// </summary>
    protected override void ConstructServerCommunicator() {
      // The server owns the request queue and creates it, so leftovers from a crash must be
      // removed first with DestroyQueue.
      this.ServerCommunicator = MsmqCommunicator.Create(AbstractServer.QueueName);
    }

    /// <summary>
    /// In derived classes, will construct a communicator for a particular client.
    /// </summary>
    /// <param name="identifier">Client identifier.</param>
    /// <returns>Client communicator instance.</returns>
    protected override ICommunicator ConstructClientCommunicator(int identifier) {
      // Each client owns its reply queue, so the server only attaches; a client that has not yet
      // created it cannot be reached.
      return MsmqCommunicator.Attach(AbstractServer.BuildClientQueueName(identifier));
    }
    #endregion Methods
  }
}
