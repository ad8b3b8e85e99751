using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Threading;
using Cyredor.Search;

namespace Pellenex.ValvaRo.Indexer.Communication
{
	/// <summary>
	/// Provides a method for sending and receiving messages between server
	/// and client communicators.
	/// </summary>
	public abstract class AbstractCommunicator : AbstractRunnable, ICommunicator
	{
        #region Fields

		/// <summary>
		/// Signalled once the worker thread has started and reset when it ends; Listen waits on it
		/// so it returns only after messages can be received.
		/// </summary>
		private readonly ManualResetEvent started = new ManualResetEvent(false);
        private readonly string queueName;
        /// <summary>
        /// Owner and subscriber are set by CreateQueue and AttachQueue, and each clears the other,
        /// so a communicator never holds both roles.
        /// </summary>
        private bool owner;
        private bool subscriber;
        private bool listening;
        private bool disposed;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initialises a new instance of the AbstractCommunicator class
        /// </summary>
        /// <param name="queueName">
        /// The name of the queue to create, be subscribed to, or don't care
        /// </param>
        protected AbstractCommunicator(string queueName)
		{
            if (string.IsNullOrWhiteSpace(queueName))
            {
                throw new System.ArgumentNullException(nameof(queueName));
            }

            this.queueName = queueName;
		}
        
        #endregion Constructors

        #region Events

        /// <summary>
		/// Occurs when a message is received from the server or client communicator
		/// </summary>
		public event EventHandler<MessageEventArgs> MessageReceived;

        #endregion Events
        #region Properties

        /// <summary>
        /// Gets a value indicating whether the communicator is an owner
        /// </summary>
        public bool Owner
        {
            get
            {
                this.CheckDisposed();
                return this.owner;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the communicator is a subscriber
        /// </summary>
        public bool Subscriber
        {
            get
            {
                this.CheckDisposed();
                return this.subscriber;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the communicator is a listening
        /// </summary>
        public bool Listening
        {
            get
            {
                this.CheckDisposed();
                return this.listening;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the communicator is able to communicate, due to for example, the client
        /// being unable to find a queue created by the server which hasn't happened yet
        /// </summary>
        public virtual bool Available
        {
            get
            {
                this.CheckDisposed();
                // if not overridden, always able to communicate
                return true;
            }
        }

        /// <summary>
        /// Gets the name of the queue on which this communicator communicates
        /// </summary>
        public string QueueName
        {
            get
            {
                this.CheckDisposed();
                return this.queueName;
            }
        }

        /// <summary>
        /// Gets the AbstractRunnable thread name
        /// </summary>
        protected override string ThreadName
        {
            get
            {
                this.CheckDisposed();
                return string.Format(
                    CultureInfo.InvariantCulture,
                    "Queue {1}: {0}",
                    this.QueueName,
                    this.owner ? "Owner" : "Subscriber");
            }
        }

        /// <summary>
        /// Gets the message queue wait timeout
        /// </summary>
        protected virtual TimeSpan WaitQueueTimeout
        {
            get
            {
                this.CheckDisposed();
                // A TimeSpan of minus one millisecond is the infinite timeout, so by default a
                // receive waits until a message arrives.
                return new TimeSpan(0, 0, 0, 0, -1);
            }
        }

        #endregion Properties
        #region Methods

        /// <summary>
        /// Creates the queue on which server sends and client receives messages
        /// </summary>
        [SuppressMessage(
            "Microsoft.Design", 
            "CA1062:Validate arguments of public methods", 
            MessageId = "0", 
            Justification = "MessageQueue constructor should take a null argument without throwing an exception"), 
        SuppressMessage(
            "Microsoft.Design", 
            "CA1716:IdentifiersShouldNotMatchKeywords", 
            MessageId = "Create", 
            Justification = "This method creates a distinct entity and cannot replace an existing method, unlike in 'New' that matches a keyword.")]
        public virtual void CreateQueue()
        {
            this.CheckDisposed();
            this.OnAnnounce(new Diagnostics.Report(this, "Creating queue"));
            this.owner = true;
            this.subscriber = false;
        }

        /// <summary>
        /// Destroys the queue on which server sends and client receives messages
        /// </summary>
        [SuppressMessage(
            "Microsoft.Design", 
            "CA1062:Validate arguments of public methods", 
            MessageId = "0", 
            Justification = "MessageQueue constructor should take a null argument without throwing an exception")]
        public virtual void DestroyQueue()
        {
            // The ownership check runs before the disposed check, so a disposed communicator that
            // is not an owner gets InvalidOperationException.
            if (!this.Owner)
            {
                throw new System.InvalidOperationException("Cannot destroy a queue that isn't owned");
            }

            this.CheckDisposed();
            this.OnAnnounce(new Diagnostics.Report(this, "Destroying queue"));
        }

        /// <summary>
        /// Attaches the communicator to the queue
        /// </summary>
        [SuppressMessage(
            "Microsoft.Design", 
            "CA1062:Validate arguments of public methods", 
            MessageId = "0", 
            Justification = "MessageQueue constructor should take a null argument without throwing an exception")]
        public virtual void AttachQueue()
        {
            this.CheckDisposed();
            this.OnAnnounce(new Diagnostics.Report(this, "Attaching queue"));
            this.owner = false;
            this.subscriber = true;
        }

        /// <summary>
        /// Sends a message
        /// </summary>
        /// <param name="text">
        /// The message to send
        /// </param>
        public virtual void SendMessage(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                throw new System.ArgumentNullException(nameof(text));
            }

            // Only an attached communicator can send, so sending goes from a subscriber into a
            // queue that another side owns.
            if (!this.Subscriber)
            {
                throw new System.InvalidOperationException("Must be subscribed to send a message");
            }

            this.CheckDisposed();
            // Logged at Info with the full text. SendMessages makes no matching announcement for
            // each message.
            this.OnAnnounce(new Diagnostics.Report(Diagnostics.ReportLevelType.Info, this, "Sending message", text));
        }

        /// <summary>
        /// Sends a message
        /// </summary>
        /// <param name="text">
        /// The message to send
        /// </param>
        public virtual void SendMessages(IEnumerable<string> text)
        {
            if (text == null)
            {
                throw new System.ArgumentNullException(nameof(text));
            }

            if (!this.Subscriber)
            {
                throw new System.InvalidOperationException("Must be subscribed to send a message");
            }

            this.CheckDisposed();
        }

        /// <summary>
        /// Begins listening for messages
        /// </summary>
        [SuppressMessage(
            "Microsoft.Design", 
            "CA1062:Validate arguments of public methods", 
            MessageId = "0", 
            Justification = "The MessageQueue constructor should accept a null parameter without throwing an exception.")]
        public virtual void Listen()
        {
            // Only the creator of a queue receives from it; subscribers only send.
            if (!this.Owner)
            {
                throw new System.InvalidOperationException("Only the queue owner can listen");
            }

            this.CheckDisposed();
            this.OnAnnounce(new Diagnostics.Report(this, "Listen"));
            this.Go();
            // Listen blocks until the worker thread reports that it has started, or until Finish
            // is set.
            this.WaitForStarted();
        }        

        #endregion Methods

        #region Implementation of IDisposable

        /// <summary>
        /// Releases the resources held by the communicator
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage(
            "Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", 
            Justification = "Implementing IDisposable correctly using .Net4 way")]
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion Implementation of IDisposable

        #region Implementation of AbstractRunnable

        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "All messages are disposed when out of scope")]
        protected override void OnBeginWork()
        {
            this.CheckDisposed();
            // The listening flag is set and the started event signalled after the base handler
            // returns, so a listener woken by Listen sees startup already complete.
            base.OnBeginWork();
            this.listening = true;
            this.started.Set();
        }

        [SuppressMessage(
            "Microsoft.Usage", 
            "CA1816:CallGCSuppressFinalizeCorrectly", 
            Justification = "AbstractRunnable doesn't implement IDisposable")]
        protected override void OnEndWork()
        {
            this.CheckDisposed();
            // The started event is reset before the base handler runs, so a later Listen waits for
            // a fresh start rather than returning at once.
            this.started.Reset();
            this.listening = false;
            base.OnEndWork();
        }

        #endregion Implementation of AbstractRunnable

        #region Protected methods

        /// <summary>
        /// Handles the message received event
        /// </summary>
        /// <param name="message">
        /// The message received
        /// </param>
        protected virtual void OnMessageReceived(string message)
        {
            if (string.IsNullOrWhiteSpace(message))
            {
                throw new System.ArgumentNullException(nameof(message));
            }

            this.CheckDisposed();
            this.OnAnnounce(new Diagnostics.Report(Diagnostics.ReportLevelType.Info, this, "Message received"));
            MessageReceived?.Invoke(this, new MessageEventArgs(message));
        }

        /// <summary>
        /// Implements IDispose
        /// </summary>
        /// <param name="disposing">
        /// Indicates whether we are disposing or finalising
        /// </param>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1063:ImplementIDisposableCorrectly",
            Justification = "This is a base class")]
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (!this.disposed)
                {
                    // The thread is halted before the queue is destroyed so that no receive is in
                    // progress on a queue that is being deleted.
                    this.Halt();
                    if (this.owner)
                    {
                        // This reads the field rather than the Owner property, because the
                        // property is also read by DestroyQueue and must succeed until disposed is
                        // set.
                        this.DestroyQueue();
                    }

                    this.started.Dispose();

                    this.disposed = true;
                }
            }
        }

        #endregion Protected methods

        #region Private methods

        /// <summary>
        /// Waits until the thread is started
        /// </summary>
        private void WaitForStarted()
        {
            this.CheckDisposed();

            // Not being able to start up could get you into a loop here
            // Need to wait until finish has been set to do something sensible
            while (!this.started.WaitOne(500) && !this.Finish)
            {
            }
        }

        private void CheckDisposed()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }
        }
        #endregion Private methods
	}
}
