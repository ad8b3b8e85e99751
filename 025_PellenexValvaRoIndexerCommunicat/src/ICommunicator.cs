namespace Pellenex.ValvaRo.Indexer.Communication {
  using System;
  using System.Collections.Generic;

  using Cyredor.Search;

  using Pellenex.Diagnostics;

  /// <summary>
  /// Defines the communication mechanism independent of the transport used.
  /// </summary>
  public interface ICommunicator : IRunnable, IControllable, IStoppable, IDisposable, IReporter {
    /// <summary>
    /// Seen when a message has been received that is destined for processing.
    /// </summary>
    event EventHandler<MessageEventArgs> MessageReceived;

    /// <summary>
    /// Gets a value indicating whether the communicator is the owning party of the communication setup.
    /// </summary>
    bool Owner { get; }

    /// <summary>
    /// Gets a value indicating whether the communicator has subscribed to the communication setup.
    /// </summary>
    bool Subscriber { get; }

    /// <summary>
    /// Gets a value indicating whether the communciator is capable of receiving messages.
    /// </summary>
    bool Listening { get; }

    /// <summary>
    /// Gets a value indicating whether the communicator is ready to communicate.
    /// </summary>
    bool Available { get; }

    /// <summary>
    /// Create a queue for messages to be received by.
    /// </summary>
    void CreateQueue();

    /// <summary>
    /// Destroy a receive queue.
    /// </summary>
    void DestroyQueue();

    /// <summary>
    /// Connect to a queue for messages.
    /// </summary>
    void AttachQueue();

    /// <summary>
    /// Send a single message of text.
    /// </summary>
    /// <param name="text">Text to be sent</param>
    void SendMessage(string text);

    /// <summary>
    /// Sends blocks of text
    /// </summary>
    /// <param name="text">Text blocks to send.</param>
    void SendMessages(IEnumerable<string> text);

    /// <summary>
    /// Listen for inbound messages.
    /// </summary>
    void Listen();
  }
}
