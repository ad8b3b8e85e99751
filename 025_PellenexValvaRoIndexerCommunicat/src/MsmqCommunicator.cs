namespace Pellenex.ValvaRo.Indexer.Communication {
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Messaging;

  using Cyredor.Search;

  using Pellenex.Diagnostics;

  /// <summary>
  /// Communicator intended for MSMQ communication.
  /// </summary>
  public class MsmqCommunicator : AbstractCommunicator {
    #region Fields

    /// <summary>
    /// Holds the queue handle.
    /// </summary>
    private MessageQueue queue;

    /// <summary>
    /// Holds a value indicating whether the instance has been disposed.
    /// </summary>
    private bool disposed;

    #endregion Fields

    #region Constructors

    /// <summary>
    /// Initialises a new instance of the <see cref="MsmqCommunicator"/> class.
    /// </summary>
    /// <param name="queueName">Name of the queue that the communicator will use to send messages to.</param>
    public MsmqCommunicator(string queueName)
      : base(queueName) {
    }

    #endregion Constructors

    #region Properties

    /// <summary>
    /// Gets the MSMQ queue base name.
    /// </summary>
    private static string QueueBaseName {
      get {
        // Queues are private queues on the local machine; every name is appended to this prefix,
        // so "X" becomes ".\Private$\X".
        return @".\Private$\";
      }
    }

    /// <summary>
    /// Gets the queue handle.
    /// </summary>
    private MessageQueue Queue {
      get {
        // Reading the queue through this property after disposal throws instead of returning a
        // disposed handle.
        this.CheckDisposed();
        return this.queue;
      }
    }

    #endregion Properties

    #region Entrypoints

    /// <summary>
    /// Create an instance of a communicator.
    /// </summary>
    /// <param name="queueName">Name of the queue that the communicator will use to tex.</param>
    public static ICommunicator Create(string queueName) {
      MsmqCommunicator communicator = new MsmqCommunicator(queueName);
      try {
        // If queue creation fails, the half-built communicator is disposed before the exception is
        // rethrown, so no handle leaks to the caller.
        communicator.CreateQueue();
      } catch {
        communicator.Dispose();
        throw;
      }

      return communicator;
    }

    /// <summary>
    /// Connect to an existing communicator set up by another program component
    /// </summary>
    /// <param name="queueName">Name of the queue that the communicator will use to text.</param>
    public static ICommunicator Attach(string queueName) {
      // Create has no such checks; for it, a bad name fails later, inside CreateQueue.
      if (queueName == null) {
        throw new ArgumentNullException("queueName");
      }

      if (queueName.Length == 0) {
        throw new ArgumentOutOfRangeException("queueName", queueName, "Queue name cannot be an empty string");
      }

      MsmqCommunicator communicator = new MsmqCommunicator(queueName);
      try {
        // Attaching opens a handle without checking the queue exists, so a missing queue shows up
        // only on first send or receive.
        communicator.AttachQueue();
      } catch {
        communicator.Dispose();
        throw;
      }

      return communicator;
    }

    /// <summary>
    /// Destroy a communication instance.
    /// </summary>
    /// <param name="queueName">Name of the queue to destroy.</param>
    public static void Destroy(string queueName) {
      if (queueName == null) {
        throw new ArgumentNullException("queueName");
      }

      if (queueName.Length == 0) {
        throw new ArgumentOutOfRangeException("queueName", queueName, "Queue name cannot be an empty string");
      }

      string name = QueueBaseName + queueName;
      // The existence check makes destroying an absent queue a no-op, so leftover cleanup can run
      // unconditionally.
      if (MessageQueue.Exists(name)) {
        MessageQueue.Delete(name);
      }
    }
    #endregion Entrypoints

    #region ICommunicator Members

    /// <summary>
    /// Create an instance of a communication queue.
    /// </summary>
    public override void CreateQueue() {
      this.CheckDisposed();

      // Each instance holds one queue; calling CreateQueue or AttachQueue a second time is
      // refused.
      if (this.Queue != null) {
        throw new InvalidOperationException("Queue has already been initialised");
      }

      string name = QueueBaseName + this.QueueName;
      this.queue = MessageQueue.Create(name);
      base.CreateQueue();
    }

    /// <summary>
    /// Destroys the communicator instance.
    /// </summary>
    public override void DestroyQueue() {
      this.CheckDisposed();

      // The base class is told first, then the queue is deleted by name, so the handle field still
      // points at a queue that no longer exists.
      base.DestroyQueue();
      Destroy(this.QueueName);
    }

    /// <summary>
    /// Connects the communicator to the queue.
    /// </summary>
    public override void AttachQueue() {
      this.CheckDisposed();

      if (this.Queue != null) {
        throw new InvalidOperationException("Queue has already been initialised");
      }

      string name = QueueBaseName + this.QueueName;
      this.queue = new MessageQueue(name);
      base.AttachQueue();
    }

    /// <summary>
    /// Send a block of text through the communicator to the recipient queue
    /// </summary>
    /// <param name="text">Text to be sent</param>
    public override void SendMessage(string text) {
      if (text == null) {
        throw new ArgumentNullException("text");
      }

      this.CheckDisposed();

      // The base call runs before anything is sent, so its bookkeeping happens even when Send then
      // throws.
      base.SendMessage(text);
      Message message = new Message(text);
      try {
        this.Queue.Send(message);
      } catch {
        // The message is disposed only on failure; after a successful send it is left for
        // collection.
        message.Dispose();
        throw;
      }
    }

    /// <summary>
    /// Sends blocks of text through the communicator to the recipient queue.
    /// </summary>
    /// <param name="text">Text blocks to send.</param>
    public override void SendMessages(IEnumerable<string> text) {
      if (text == null) {
        throw new ArgumentNullException("text");
      }

      this.CheckDisposed();

      base.SendMessages(text);
      // Each block is sent separately, so a failure partway through leaves the earlier blocks
      // already queued.
      foreach (string block in text) {
        this.SendMessage(block);
      }
    }

    /// <summary>
    /// Closes down communication.
    /// </summary>
    public override void Stop() {
      this.CheckDisposed();

      // The base stop runs before the handle is closed, so the work loop is signalled to finish
      // before receives end.
      base.Stop();
      this.Queue.Close();
    }

    #endregion ICommunicator Members

    #region Methods

    /// <summary>
    /// Releases the unmanaged resources used by the MsmqCommunicator and optionally releases the managed resources.
    /// </summary>
    /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
    protected override void Dispose(bool disposing) {
      try {
        // The queue is released only once and only on an explicit dispose; the base class is
        // called every time regardless.
        if (disposing && !this.disposed) {
          if (this.queue != null) {
            this.queue.Dispose();
          }

          this.disposed = true;
        }
      } finally {
        base.Dispose(disposing);
      }
    }

    /// <summary>
    /// In derived classes, provides a work loop for the object to process, triggered with a call to <see cref="AbstractRunnable.Go"/>.
    /// </summary>    
    protected override void Work() {
      this.CheckDisposed();

      ((XmlMessageFormatter)this.queue.Formatter).TargetTypeNames = new string[] { "System.String" };
      // Without the string target type the body cannot be deserialised, and the handler casts it
      // to string.
      this.queue.ReceiveCompleted += this.Queue_ReceiveCompleted;
      // Only the first receive starts here; each completion starts the next one itself.
      this.Queue.BeginReceive();
      do {
        // The thread only waits; messages arrive on the receive callback, and the loop exists only
        // to notice Finish.
        this.Pause(WaitQueueTimeout);
      } while (!this.Finish);
    }

    /// <summary>
    /// Event handler which is fired when the server queue is asynchronously received.
    /// </summary>
    /// <param name="sender">Object which sent the message.</param>
    /// <param name="e">ReceiveCompletedEventArgs.</param>
    private void Queue_ReceiveCompleted(object sender, ReceiveCompletedEventArgs e) {
      this.CheckDisposed();

      if (!this.Finish) {
        // The next receive is started before this message is handled, so a slow handler does not
        // hold up the queue.
        this.Queue.BeginReceive();

        MessageQueue queue = (MessageQueue)sender;
        // Once Finish is set no further receive is started and this completion is not ended.
        Message message = queue.EndReceive(e.AsyncResult);
        string received = (string)message.Body;
        this.OnMessageReceived(received);
        this.Nudge();
      }
    }

    /// <summary>
    /// Check if the object has been disposed and throw <see cref="ObjectDisposedException"/> if it has.
    /// </summary>
    private void CheckDisposed() {
      if (this.disposed) {
        throw new ObjectDisposedException(this.GetType().FullName);
      }
    }

    #endregion Methods
  }
}
