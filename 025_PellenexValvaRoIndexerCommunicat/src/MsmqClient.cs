namespace Pellenex.ValvaRo.Indexer.Communication {
  /// <summary>
  /// Provides a client for a MSMQ based communication channel
  /// </summary>
  public class MsmqClient : AbstractClient {
    #region Constructors

    /// <summary>
    /// Initialises a new instance of the <see cref="MsmqClient"/> class.
    /// </summary>
    /// <param name="type">The client type.</param>
    public MsmqClient(ClientType type)
      : base(type) {
    }

    #endregion Constructors

    #region Entry Points

    /// <summary>
    /// Destroy the queue, used for removing leftover queue.
    /// </summary>
    public static void DestroyQueue() {
      // The client queue name and the server name attached below must match the names the server
      // side uses, or the two ends never meet.
      MsmqCommunicator.Destroy(ClientQueueName);
    }

    #endregion Entry Points

    #region Methods

    /// <summary>
    /// In derived classes, will create the server communicator to handle the inbound messages.
    /// </summary>
    protected override void ConstructServerCommunicator() {
      // The client only attaches to the server queue; the server owns it, so it must already
      // exist.
      this.ServerCommunicator = MsmqCommunicator.Attach("ValvaRo - Indexer");
    }

    /// <summary>
    /// In derived classes, will construct the client communicator to post replies to.
    /// </summary>
    protected override void ConstructClientCommunicator() {
      // The client owns its reply queue and creates it, so a leftover queue from an earlier run
      // can make this fail until DestroyQueue is called.
      this.ClientCommunicator = MsmqCommunicator.Create(ClientQueueName);
    }
    #endregion Methods
  }
}
