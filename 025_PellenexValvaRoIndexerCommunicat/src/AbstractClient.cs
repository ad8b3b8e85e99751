/*
 * Client side of an indexer link: it builds a server communicator for sending commands and a
 * client communicator that listens for replies, then keeps the link alive with a ping timer. Go
 * runs Connect, which creates both communicators through the abstract Construct methods, wires
 * their events and starts the listener, and only after that starts the timer. Each Request method
 * turns its arguments into command strings through AbstractServer, stamps them with the current
 * process ID and sends them; send failures are reported through Announce rather than thrown.
 * Replies arrive as plain strings and are mapped onto events, and ping replies feed a flag that
 * each timer tick reads to decide health and whether to resubscribe. Every member checks the
 * disposed flag first and throws ObjectDisposedException once Dispose has run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Timers;
using ValvaRo.Search;

namespace Pellenex.ValvaRo.Indexer.Communication
{
    /// <summary>
    /// Provides an abstract class for indexer clients
    /// </summary>
    public abstract class AbstractClient : IClient
    {
        #region Fields

        /// <summary>
        /// Drives the health check; it starts on the fast interval and only Go starts it, so no
        /// ping is sent before the communicators exist. With no SynchronizingObject set, its
        /// Elapsed handler runs on a thread pool thread.
        /// </summary>
        private readonly Timer pingTimer;
        /// <summary>
        /// Sent with the subscribe command so the server learns which kind of processor this client
        /// serves.
        /// </summary>
        private readonly ClientType type;
        /// <summary>
        /// Outbound link for commands; the derived class assigns it inside
        /// ConstructServerCommunicator, and Connect relies on that before wiring events.
        /// </summary>
        private ICommunicator serverCommunicator;
        /// <summary>
        /// Inbound link whose MessageReceived drives the event dispatch; Resubscribe replaces it
        /// with a new one when it stops being Available.
        /// </summary>
        private ICommunicator clientCommunicator;
        /// <summary>
        /// Last published health state; only changes to it raise Connected or Disconnected.
        /// </summary>
        private bool healthy;
        /// <summary>
        /// Set by a ping reply and cleared on every tick, so at a tick it records whether any reply
        /// arrived during the last interval.
        /// </summary>
        private bool newlyHealthy;
        /// <summary>
        /// Once true, CheckDisposed makes every member throw.
        /// </summary>
        private bool disposed;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initialises an instance of the AbstractClient class, sets its type
        /// and sets up the ping timer for keeping the connection alive.
        /// </summary>
        /// <param name="type">
        /// Type of processor for which the client is being constructed.
        /// </param>
        protected AbstractClient(ClientType type)
        {
            this.type = type;
            this.pingTimer = new Timer();
            this.pingTimer.Elapsed += this.PingTimer_Elapsed;
            // Reads fastResponseInterval, which already holds its value because field initialisers
            // run before the constructor body.
            this.pingTimer.Interval = this.fastResponseInterval;
        }

        #endregion Constructors

        #region Events

        /// <summary>
        /// Raised when the string Commit arrives on the client communicator; like the other reply
        /// events it carries only EventArgs.Empty.
        /// </summary>
        public event EventHandler<EventArgs> IndexCommitted;

        /// <summary>
        /// Raised for the string TaskComplete.
        /// </summary>
        public event EventHandler<EventArgs> TaskCompleted;

        /// <summary>
        /// Raised for the string LocationsUpdated.
        /// </summary>
        public event EventHandler<EventArgs> LocationsUpdated;

        /// <summary>
        /// Raised for the string FlushCompleted.
        /// </summary>
        public event EventHandler<EventArgs> FlushCompleted;
        
        /// <summary>
        /// Raised for PingResponse after the reply flag is set, so Healthy catches up only at the
        /// next tick.
        /// </summary>
        public event EventHandler<EventArgs> PingResponse;

        /// <summary>
        /// Raised from the Healthy setter when a tick finds a reply after an unhealthy period, not
        /// from any server message.
        /// </summary>
        public event EventHandler<EventArgs> Connected;

        /// <summary>
        /// Raised from the Healthy setter when a tick finds no reply since the previous tick while
        /// the client was healthy.
        /// </summary>
        public event EventHandler<EventArgs> Disconnected;
        
        /// <summary>
        /// Raised for the string IndexerPaused.
        /// </summary>
        public event EventHandler<EventArgs> IndexerPaused;
        
        /// <summary>
        /// Raised for the string IndexerResumed.
        /// </summary>
        public event EventHandler<EventArgs> IndexerResumed;

        /// <summary>
        /// Carries this client's own reports and, through RelayAnnouncement, those of both
        /// communicators under their own sender.
        /// </summary>
        public event EventHandler<Diagnostics.ReportEventArgs> Announce;

        #endregion Events

        #region Static properties

        /// <summary>
        /// Gets the name of the client queue for the current process
        /// </summary>
        public static string ClientQueueName
        {
            get
            {
                // Derived from the current process ID, so separate client processes get different
                // names while every instance in one process shares one.
                return AbstractServer.BuildClientQueueName(GetProcessId());
            }
        }

        #endregion Static properties

        #region Properties

        /// <summary>
        /// Gets a value indicating whether the indexer is considered healthy
        /// </summary>
        public bool Healthy
        {
            get
            {
                this.CheckDisposed();
                return this.healthy;
            }

            private set
            {
                this.CheckDisposed();
                // Events fire only on a change, so repeated healthy ticks do not raise Connected
                // again, and since the initial value is false a first failed tick raises nothing.
                if (this.healthy != value)
                {
                    this.healthy = value;
                    if (this.healthy)
                    {
                        this.OnConnected();
                    }
                    else
                    {
                        this.OnDisconnected();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the server communicator
        /// </summary>
        protected ICommunicator ServerCommunicator
        {
            get
            {
                this.CheckDisposed();
                return this.serverCommunicator;
            }

            set
            {
                this.CheckDisposed();
                this.serverCommunicator = value;
            }
        }

        /// <summary>
        /// Gets or sets the client communicator
        /// </summary>
        protected ICommunicator ClientCommunicator
        {
            get
            {
                this.CheckDisposed();
                return this.clientCommunicator;
            }

            set
            {
                this.CheckDisposed();
                this.clientCommunicator = value;
            }
        }

        #endregion Properties

        #region Public methods

        /// <summary>
        /// Takes no arguments; exceptions from Connect, such as a failed Listen, propagate and
        /// leave the timer unstarted.
        /// </summary>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1062:Validate arguments of public methods",
            MessageId = "0",
            Justification = "Arguments are validated in Connect")]
        public virtual void Go()
        {
            this.CheckDisposed();
            this.OnAnnounce(new Diagnostics.Report(this, "Go"));

            // The timer must start after both communicators exist, because a tick reads
            // ClientCommunicator.Available and sends through ServerCommunicator.
            this.Connect();
            this.pingTimer.Start();
        }

        /// <summary>
        /// Argument checks run before the disposed check, so a disposed client given null arguments
        /// throws ArgumentNullException. The move is only requested: the command list comes from
        /// AbstractServer and a send failure is announced, not thrown.
        /// </summary>
        public void RequestDocumentsMoved(
            IEnumerable<Location> documents,
            Location destinationFolder)
        {
            if (documents == null)
            {
                throw new System.ArgumentNullException(nameof(documents));
            }

            if (destinationFolder == null)
            {
                throw new System.ArgumentNullException(nameof(destinationFolder));
            }

            this.CheckDisposed();
            this.OnAnnounce(new Diagnostics.Report(this, "Requesting document move"));
            this.SendServerMessages(
                AbstractServer.CreateDocumentsMovedCommands(GetProcessId(), documents, destinationFolder));
        }

        /// <summary>
        /// Same pattern as the move request, differing only in the command builder used.
        /// </summary>
        public void RequestDocumentsCopied(
            IEnumerable<Location> documents,
            Location destinationFolder)
        {
            if (documents == null)
            {
                throw new System.ArgumentNullException(nameof(documents));
            }

            if (destinationFolder == null)
            {
                throw new System.ArgumentNullException(nameof(destinationFolder));
            }

            this.CheckDisposed();
            this.OnAnnounce(new Diagnostics.Report(this, "Requesting document copy"));
            this.SendServerMessages(
                AbstractServer.CreateDocumentsCopiedCommands(GetProcessId(), documents, destinationFolder));
        }

        /// <summary>
        /// The builder yields a sequence of command strings, handed over in one SendMessages call.
        /// </summary>
        public void RequestDocumentsDeleted(IEnumerable<Location> documents)
        {
            if (documents == null)
            {
                throw new System.ArgumentNullException(nameof(documents));
            }

            this.CheckDisposed();
            this.OnAnnounce(new Diagnostics.Report(this, "Requesting document delete"));
            this.SendServerMessages(AbstractServer.CreateDocumentsDeletedCommands(GetProcessId(), documents));
        }

        public void RequestDocumentsAdded(IEnumerable<Location> documents)
        {
            if (documents == null)
            {
                throw new System.ArgumentNullException(nameof(documents));
            }

            this.CheckDisposed();
            this.OnAnnounce(new Diagnostics.Report(this, "Requesting document add"));
            this.SendServerMessages(AbstractServer.CreateDocumentsAddedCommands(GetProcessId(), documents));
        }

        public void RequestDocumentsModified(IEnumerable<Location> documents)
        {
            if (documents == null)
            {
                throw new System.ArgumentNullException(nameof(documents));
            }

            this.CheckDisposed();
            this.OnAnnounce(new Diagnostics.Report(this, "Requesting document modified"));
            SendServerMessages(AbstractServer.CreateDocumentsModifiedCommands(GetProcessId(), documents));
        }

        /// <summary>
        /// Single-command requests like this one go through SendServerMessage, which rejects a
        /// blank command string before sending.
        /// </summary>
        public void RequestPauseServer()
        {
            this.CheckDisposed();
            this.OnAnnounce(new Diagnostics.Report(this, "Requesting server pause"));
            this.SendServerMessage(AbstractServer.CreatePauseServerCommand(GetProcessId()));
        }

        public void RequestResumeServer()
        {
            this.CheckDisposed();
            this.OnAnnounce(new Diagnostics.Report(this, "Requesting server resumption"));
            this.SendServerMessage(AbstractServer.CreateResumeServerCommand(GetProcessId()));
        }

        public void RequestStopServer()
        {
            this.CheckDisposed();
            this.OnAnnounce(new Diagnostics.Report(this, "Requesting server stop"));
            this.SendServerMessage(AbstractServer.CreateStopServerCommand(GetProcessId()));
        }

        public void RequestPauseServerFinite()
        {
            this.CheckDisposed();
            this.OnAnnounce(new Diagnostics.Report(this, "Requesting server pause (finite)"));
            this.SendServerMessage(AbstractServer.CreatePauseServerFiniteCommand(GetProcessId()));
        }

        /// <summary>
        /// The factor is not range-checked here; it is formatted with the invariant culture for the
        /// report, marked Private, and passed unchanged to the command builder.
        /// </summary>
        public void RequestReduceRateServer(double factor)
        {
            this.CheckDisposed();
            this.OnAnnounce(
                new Diagnostics.Report(
                    this,
                    Diagnostics.PrivacyLevelType.Private,
                    "Requesting server rate reduction",
                    factor.ToString(CultureInfo.InvariantCulture)));
            this.SendServerMessage(AbstractServer.CreateReduceRateServerCommand(GetProcessId(), factor));
        }

        public void RequestFlushIndexerLogs()
        {
            this.CheckDisposed();
            this.OnAnnounce(new Diagnostics.Report(this, "Requesting server log flush"));
            this.SendServerMessage(AbstractServer.CreateFlushServerLogsCommand(GetProcessId()));
        }
        
        /// <summary>
        /// Called on every timer tick as well as by outside callers; the reply arrives later as
        /// PingResponse and only sets newlyHealthy.
        /// </summary>
        public void RequestPing()
        {
            this.CheckDisposed();
            this.OnAnnounce(new Diagnostics.Report(this, "Requesting server ping"));
            this.SendServerMessage(AbstractServer.CreateRequestPingCommand(GetProcessId()));
        }
        
        public void RequestConfigurationUpdated()
        {
            this.CheckDisposed();
            this.OnAnnounce(new Diagnostics.Report(this, "Requesting configuration updated"));
            this.SendServerMessage(AbstractServer.CreateConfigurationUpdatedCommand(GetProcessId()));
        }

        /// <summary>
        /// Releases the resources held by the client
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        
        #endregion Public methods

        #region Protected methods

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
            // Only the disposing path releases anything and sets the flag, so a second call does
            // nothing. The communicator properties are read while disposed is still false, so
            // their CheckDisposed passes.
            if (disposing && !this.disposed)
            {
                if (this.pingTimer != null)
                {
                    // Disposed first so the timer stops scheduling ticks before the communicators
                    // are released.
                    this.pingTimer.Dispose();
                }

                if (this.ClientCommunicator != null)
                {
                    this.ClientCommunicator.Dispose();
                }

                if (this.ServerCommunicator != null)
                {
                    this.ServerCommunicator.Dispose();
                }

                this.disposed = true;
            }
        }

        /// <summary>
        /// Must assign ServerCommunicator; Connect subscribes to its Announce immediately after
        /// this call.
        /// </summary>
        protected abstract void ConstructServerCommunicator();

        /// <summary>
        /// Must assign ClientCommunicator; ConnectClient wires its events and calls Listen, and
        /// Resubscribe calls this again after disposing an unavailable one.
        /// </summary>
        protected abstract void ConstructClientCommunicator();

        #endregion Protected methods

        #region Private static methods
        
        /// <summary>
        /// Gets the ID of the current process
        /// </summary>
        /// <returns>
        /// The ID of the process in which this code is running
        /// </returns>
        private static int GetProcessId()
        {
            // Queried for every command so each message is stamped with the sending process ID.
            return System.Diagnostics.Process.GetCurrentProcess().Id;
        }

        #endregion Private static methods
        
        #region Private methods

        /// <summary>
        /// When the listener's work loop starts, the client subscribes, so a restarted listener
        /// registers with the server again.
        /// </summary>
        private void ClientCommunicator_BeginWork(object sender, System.EventArgs e)
        {
            this.CheckDisposed();
            this.Subscribe();
        }

        /// <summary>
        /// Counterpart of BeginWork: when listening stops, the server is asked to drop this
        /// process.
        /// </summary>
        private void ClientCommunicator_EndWork(object sender, System.EventArgs e)
        {
            this.CheckDisposed();
            this.Unsubscribe();
        }
        
        /// <summary>
        /// Ping interval in milliseconds while unhealthy or not yet confirmed, that is 10 seconds.
        /// </summary>
        private readonly double fastResponseInterval = 10000;
        /// <summary>
        /// Ping interval once healthy, 60 seconds. A server that goes silent is marked unhealthy at
        /// the first tick that finds no reply since the previous one, which can take up to two of
        /// these intervals.
        /// </summary>
        private readonly double slowResponseInterval = 60000;

        /// <summary>
        /// Connects to the server
        /// </summary>
        private void Connect()
        {
            this.CheckDisposed();
            this.OnAnnounce(new Diagnostics.Report(this, "Connect"));
            // The derived class sets ServerCommunicator here; the Announce subscription and the
            // dispose in the catch both assume it is non-null.
            this.ConstructServerCommunicator();
            try
            {
#pragma warning disable CC0022 // Should dispose object
                this.ServerCommunicator.Announce += this.RelayAnnouncement;
#pragma warning restore CC0022 // Should dispose object
                this.ConnectClient();
            }
            catch
            {
                // Releases the server communicator if any part of the client setup fails, then
                // lets the original exception continue to Go.
                this.ServerCommunicator.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Connects the client
        /// </summary>
        private void ConnectClient()
        {
            this.CheckDisposed();
            // The derived class sets ClientCommunicator here; everything that follows assumes it
            // is non-null.
            this.ConstructClientCommunicator();
            try
            {
#pragma warning disable CC0022 // Should dispose object
                // Every handler is wired before Listen, since Listen starts the work loop that
                // raises BeginWork and delivers messages.
                this.ClientCommunicator.BeginWork += this.ClientCommunicator_BeginWork;
                this.ClientCommunicator.EndWork += this.ClientCommunicator_EndWork;
#pragma warning restore CC0022 // Should dispose object
#pragma warning disable CC0022 // Should dispose object
                this.ClientCommunicator.MessageReceived += this.ClientCommunicator_MessageReceived;
#pragma warning restore CC0022 // Should dispose object
#pragma warning disable CC0022 // Should dispose object
                this.ClientCommunicator.Announce += this.RelayAnnouncement;
#pragma warning restore CC0022 // Should dispose object
                // In the base communicator, Listen requires an owned queue, starts the work thread
                // and blocks until that thread has started or finished.
                this.ClientCommunicator.Listen();
            }
            catch
            {
                // The half-built communicator is disposed and the exception rethrown to Connect,
                // which then disposes the server communicator as well.
                this.ClientCommunicator.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Subscribes the client communicator to the server
        /// </summary>
        private void Subscribe()
        {
            this.CheckDisposed();
            this.OnAnnounce(new Diagnostics.Report(this, "Subscribe"));
            // Carries the process ID and client type so the server can register this process and
            // its kind.
            this.SendServerMessage(AbstractServer.CreateSubscribeCommand(GetProcessId(), this.type));
        }

        /// <summary>
        /// Unsubscribes the client communicator from the server
        /// </summary>
        private void Unsubscribe()
        {
            this.CheckDisposed();
            this.OnAnnounce(new Diagnostics.Report(this, "Unsubscribe"));
            this.SendServerMessage(AbstractServer.CreateUnsubscribeCommand(GetProcessId()));
        }

        /// <summary>
        /// Resubscribes and reestablishes the client if it becomes necessary. 
        /// This could occur when the server crashes and comms are lost.
        /// </summary>
        private void Resubscribe()
        {
            this.CheckDisposed();

            //// Check client communication life
            if (!this.ClientCommunicator.Available)
            {
                this.ClientCommunicator.Dispose();
                this.ConnectClient();
            }            

            // Carry on as before
            this.Subscribe();
        }

        /// <summary>
        /// Sends a string to the server
        /// </summary>
        /// <param name="text">
        /// The string to send to the server
        /// </param>
        [SuppressMessage(
            "Microsoft.Design", 
            "CA1031:DoNotCatchGeneralExceptionTypes", 
            Justification = "Communicator may not have type, so all catch needed")]
        private void SendServerMessage(string text)
        {
            // Blank text is rejected outside the try, so it reaches the caller as
            // ArgumentNullException instead of being reported.
            if (string.IsNullOrWhiteSpace(text))
            {
                throw new System.ArgumentNullException(nameof(text));
            }

            this.CheckDisposed();
            try
            {
                // A failed send does not change Healthy directly; only a missing ping reply at the
                // next tick does.
                this.ServerCommunicator.SendMessage(text);
            }
            catch (System.Exception)
            {
                // Server failures can cause a lot of different exceptions (e.g.
                // ObjectDisposedException and MessageQueueException), but as far
                // as the client is concerned it's just one failure mode: the 
                // server went away.
                this.OnAnnounce(new Diagnostics.Report(Diagnostics.ReportLevelType.Error, this, "Server communication error"));
            }
        }

        /// <summary>
        /// Sends a string to the server
        /// </summary>
        /// <param name="text">
        /// The string to send to the server
        /// </param>
        [SuppressMessage(
            "Microsoft.Design", 
            "CA1031:DoNotCatchGeneralExceptionTypes", 
            Justification = "Communicator may not have type, so all catch needed")]
        private void SendServerMessages(IEnumerable<string> text)
        {
            // A null sequence is rejected outside the try, so it is thrown rather than reported.
            if (text == null)
            {
                throw new System.ArgumentNullException(nameof(text));
            }

            this.CheckDisposed();
            try
            {
                // Any failure here, whatever its type, is reduced to one error report.
                this.ServerCommunicator.SendMessages(text);
            }
            catch
            {
                // Server failures can cause a lot of different exceptions (e.g.
                // ObjectDisposedException and MessageQueueException), but as far
                // as the client is concerned it's just one failure mode: the 
                // server went away.
                this.OnAnnounce(new Diagnostics.Report(Diagnostics.ReportLevelType.Error, this, "Server communication error"));
            }
        }

        /// <summary>
        /// Called when a message is received from the clientcommunicator
        /// </summary>
        /// <param name="sender">
        /// The sender of the communicator notification
        /// </param>
        /// <param name="e">
        /// The message parameter of the event args contains the received messages.
        /// </param>
        [SuppressMessage(
            "Microsoft.Design", 
            "CA1062:Validate arguments of public methods", 
            MessageId = "1", 
            Justification = "This is a message handler and e is never null"), 
         SuppressMessage(
            "AsyncUsageAnalyzers", 
            "AsyncFixer04:FireForget", 
            Justification = "Message loop running on other thread")]
        private void ClientCommunicator_MessageReceived(object sender, MessageEventArgs e)
        {
            this.CheckDisposed();
#pragma warning disable CC0022 // Should dispose object
            // Matching is exact and case-sensitive, one string per event raiser. A null message
            // falls to default, where UnknownCommandReceived throws ArgumentNullException.
            switch (e.Message)
            {
                case "Commit":
                    this.OnIndexCommitted();
                    break;
                case "TaskComplete":
                    this.OnTaskCompleted();
                    break;
                case "LocationsUpdated":
                    this.OnLocationsUpdated();
                    break;
                case "FlushCompleted":
                    this.OnFlushCompleted();
                    break;
                case "PingResponse":
                    this.OnPingResponse();
                    break;
                case "IndexerPaused":
                    this.OnIndexerPaused();
                    break;
                case "IndexerResumed":
                    this.OnIndexerResumed();
                    break;
                default:
                    // Any other string, including a different casing such as commit, is only
                    // announced.
                    this.UnknownCommandReceived(e.Message);
                    break;
            }
#pragma warning restore CC0022 // Should dispose object
        }
        
        /// <summary>
        /// Handles any unhandled commands received.
        /// </summary>
        /// <param name="message">
        /// The unknown command message received
        /// </param>
        [SuppressMessage(
            "Microsoft.Design", 
            "CA1062:Validate arguments of public methods", 
            MessageId = "0", 
            Justification = "The message parameter is validated in the OnUnknownCommand call"), 
         SuppressMessage(
            "AsyncUsageAnalyzers", 
            "AsyncFixer04:FireForget", 
            Justification = "This is called from the message queue thread"), 
         SuppressMessage(
            "Microsoft.Design", 
            "CA1031:DoNotCatchGeneralExceptionTypes", 
            Justification = "Exceptions are announced")]
        private void UnknownCommandReceived(string message)
        {
            if (message == null)
            {
                throw new System.ArgumentNullException(nameof(message));
            }

            this.CheckDisposed();
            // The raw text is reported at Private level and raises no event.
            this.OnAnnounce(new Diagnostics.Report(this, Diagnostics.PrivacyLevelType.Private, "Unknown command received", message));
        }
        
        /// <summary>
        /// Called when a the index has been committed
        /// </summary>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Client should be notified so needs to catch")]
        private void OnIndexCommitted()
        {
            this.CheckDisposed();
            this.OnAnnounce(new Diagnostics.Report(this, "Commit command received"));
            this.IndexCommitted?.Invoke(this, System.EventArgs.Empty);
        }

        /// <summary>
        /// Called when a task completion message has been received
        /// </summary>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Client should be notified so needs to catch")]
        private void OnTaskCompleted()
        {
            this.CheckDisposed();
            this.OnAnnounce(new Diagnostics.Report(this, "Task complete command received"));
            this.TaskCompleted?.Invoke(this, System.EventArgs.Empty);
        }

        /// <summary>
        /// Called when a message has been received indicating that locations have been
        /// updated 
        /// </summary>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Client should be notified so needs to catch")]
        private void OnLocationsUpdated()
        {
            this.CheckDisposed();
            this.OnAnnounce(new Diagnostics.Report(this, "Locations updated command received"));
            this.LocationsUpdated?.Invoke(this, System.EventArgs.Empty);
        }

        /// <summary>
        /// Called when a message has been received indicating that the logs have been flushed
        /// </summary>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Client should be notified so needs to catch")]
        private void OnFlushCompleted()
        {
            this.CheckDisposed();
            this.OnAnnounce(new Diagnostics.Report(this, "Flush completed command received"));
            this.FlushCompleted?.Invoke(this, System.EventArgs.Empty);
        }

        /// <summary>
        /// Called when the server has responded to a ping command.
        /// </summary>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Client should be notified so needs to catch")]
        private void OnPingResponse()
        {
            this.CheckDisposed();
            this.OnAnnounce(new Diagnostics.Report(this, "Ping response command received"));
            // Health is not changed here; the next timer tick copies this flag into Healthy.
            // Example: a tick sends a ping, the reply sets this true, and the tick 10 seconds
            // later makes the client healthy and switches to the 60-second interval.
            this.newlyHealthy = true;
            this.PingResponse?.Invoke(this, EventArgs.Empty);
        }

        [SuppressMessage(
            "Microsoft.Design",
            "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Client should be notified so needs to catch")]
        private void OnConnected()
        {
            this.CheckDisposed();
            this.OnAnnounce(new Diagnostics.Report(this, "Client has connected to server"));
            this.Connected?.Invoke(this, System.EventArgs.Empty);
            // Setting Interval on a running System.Timers.Timer restarts its countdown, so the
            // next tick comes a full 60 seconds later.
            this.pingTimer.Interval = this.slowResponseInterval;
        }

        [SuppressMessage(
            "Microsoft.Design",
            "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Client should be notified so needs to catch")]
        private void OnDisconnected()
        {
            this.CheckDisposed();
            this.OnAnnounce(new Diagnostics.Report(Diagnostics.ReportLevelType.Error, this, "Client has disconnected from server"));
            this.Disconnected?.Invoke(this, System.EventArgs.Empty);
            // Back to 10-second ticks so a returning server is noticed quickly; each such tick
            // resubscribes until a reply arrives.
            this.pingTimer.Interval = this.fastResponseInterval;
        }

        /// <summary>
        /// Called when a the indexer is indexerPaused
        /// </summary>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Client should be notified so needs to catch")]
        private void OnIndexerPaused()
        {
            this.CheckDisposed();
            this.OnAnnounce(new Diagnostics.Report(this, "Indexer paused command received"));
            this.IndexerPaused?.Invoke(this, System.EventArgs.Empty);
        }

        /// <summary>
        /// Called when the indexer is resumed
        /// </summary>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Client should be notified so needs to catch")]
        private void OnIndexerResumed()
        {
            this.CheckDisposed();
            this.OnAnnounce(new Diagnostics.Report(this, "Indexer resumed command received"));
            this.IndexerResumed?.Invoke(this, System.EventArgs.Empty);
        }        

        /// <summary>
        /// Raises the Announce event
        /// </summary>
        /// <param name="message">
        /// Message to announce
        /// </param>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1062:Validate arguments of public methods",
            MessageId = "0",
            Justification = "This is a private method and called with constructed parameters")]
        private void OnAnnounce(Diagnostics.Report message)
        {
            if (message == null)
            {
                throw new System.ArgumentNullException(nameof(message));
            }

            this.CheckDisposed();
            // Own reports go through the same relay as communicator reports, with this client as
            // sender.
            this.RelayAnnouncement(this, new Diagnostics.ReportEventArgs(message));
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Catch any Announce handler exception")]
        private void RelayAnnouncement(object sender, Diagnostics.ReportEventArgs e)
        {
            this.CheckDisposed();
            // Handlers run synchronously on the calling thread, which may be the timer thread or
            // the communicator's thread.
            this.Announce?.Invoke(sender, e);
        }

        /// <summary>
        /// Each tick publishes whether a reply came since the last tick, resubscribes if not, then
        /// clears the flag and sends a new ping, so health always lags the ping by one interval.
        /// </summary>
        private void PingTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            this.CheckDisposed();
            // The flag is read before it is cleared, and cleared before the new ping so that a
            // quick reply to that ping is not wiped out.
            this.Healthy = this.newlyHealthy;
            if (!this.Healthy)
            {
                this.Resubscribe();
            }
            this.newlyHealthy = false;
            this.RequestPing();
        }

        private void CheckDisposed()
        {
            if (this.disposed)
            {
                // Uses the runtime type name, so a derived client reports its own type.
                throw new System.ObjectDisposedException(this.GetType().FullName);
            }
        }
        #endregion Private methods
    }
}
