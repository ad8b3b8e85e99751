namespace Pellenex.ValvaRo.Indexer.Communication {
  using System;
  using System.Collections.Generic;
  using System.Data.SQLite;
  using System.Globalization;
  using System.IO;
  using System.Security.Principal;
  using System.Threading;

  using Cyredor.Search;

  using Pellenex.Diagnostics;

  /// <summary>
  /// Communicator intended for SQLite database communication.
  /// </summary>
  public class SqlCommunicator : AbstractCommunicator {
    #region Fields

    /// <summary>
    /// Holds the name of the message text parameter.
    /// </summary>
    private const string MessageTextParameterName = "@messsageText";

    /// <summary>
    /// Holds the name of the queue database file.
    /// </summary>
    private const string DatabaseName = "queue.s3db";

    /// <summary>
    /// Holds the root communication directory.
    /// </summary>
    private readonly string root;

    /// <summary>
    /// Holds the queue directory.
    /// </summary>
    private readonly string queueDirectory;

    /// <summary>
    /// Holds the database path.
    /// </summary>
    private readonly string databasePath;

    /// <summary>
    /// Holds the connection string.
    /// </summary>
    private readonly string connectionString;

    /// <summary>
    /// Holds the wait queue file system watcher.
    /// </summary>
    private FileSystemWatcher databaseFolderWatcher;

    /// <summary>
    /// Holds a value indicating whether the wait queue file system watcher is attached.
    /// </summary>
    private bool databaseFolderWatcherAttached;

    /// <summary>
    /// Holds a value indicating whether the queue database folder change has been observed. 
    /// </summary>
    private bool databaseChanged;

    /// <summary>
    /// Holds a value indicating whether the instance has been disposed.
    /// </summary>
    private bool disposed;

    #endregion Fields

    #region Constructors

    /// <summary>
    /// Initialises a new instance of the <see cref="SqlCommunicator"/> class.
    /// </summary>
    /// <param name="root">Root communication path.</param>
    /// <param name="queueName">Name of the queue that the communicator will use.</param>
    public SqlCommunicator(string root, string queueName)
      : base(queueName) {
      // The constructor only computes paths; nothing on disk is touched until Create, Attach or
      // Listen.
      if (string.IsNullOrWhiteSpace(root)) {
        throw new ArgumentNullException("root");
      }

      if (string.IsNullOrWhiteSpace(queueName)) {
        throw new ArgumentNullException("queueName");
      }

      this.root = root;

      // The layout is root, then a folder per queue, then one database file, for example
      // root\Q\queue.s3db.
      this.queueDirectory = GenerateDatabaseDirectory(root, queueName);
      this.databasePath = GenerateDatabasePath(this.queueDirectory);
      this.connectionString = string.Format(CultureInfo.InvariantCulture, "Data Source={0}", this.databasePath);
    }

    #endregion Constructors

    #region Properties

    /// <summary>
    /// Gets a value indicating whether the communicator is ready to communicate.
    /// </summary>
    public override bool Available {
      get {
        this.CheckDisposed();
        // Availability means only that the queue folder exists; the database file or table may
        // still be missing.
        return Directory.Exists(this.queueDirectory);
      }
    }

    /// <summary>
    /// Gets the queue polling time interval.
    /// </summary>
    protected override TimeSpan WaitQueueTimeout {
      get {
        this.CheckDisposed();
        // The queue is polled once a second when no change is signalled, which bounds the delay if
        // the watcher fails.
        return new TimeSpan(0, 0, 1);
      }
    }

    #endregion Properties

    #region Entrypoints

    /// <summary>
    /// Create a communication queue.
    /// </summary>
    /// <param name="root">Root communication path.</param>
    /// <param name="queueName">Name of the queue that the communicator will use to text.</param>
    public static ICommunicator Create(string root, string queueName) {
      SqlCommunicator communicator = new SqlCommunicator(root, queueName);
      try {
        // Creating the queue makes the folder and table, so a failure leaves nothing open but may
        // leave a partial folder on disk.
        communicator.CreateQueue();
      } catch {
        communicator.Dispose();
        throw;
      }

      return communicator;
    }

    /// <summary>
    /// Destroy a communication queue.
    /// </summary>
    /// <param name="root">Root communication path.</param>
    /// <param name="queueName">Name of the queue that the communicator will use to text.</param>
    public static void Destroy(string root, string queueName) {
      // The path helper throws for a blank root or name, so those fail here rather than being
      // swallowed.
      string queueDirectory = GenerateDatabaseDirectory(root, queueName);
      try {
        // The delete is recursive and an IOException is swallowed, so a missing or locked folder
        // is ignored; other failures still throw.
        Directory.Delete(queueDirectory, true);
      } catch (IOException) { /* Ignored */ }
    }

    /// <summary>
    /// Attach to an existing communication queue.
    /// </summary>
    /// <param name="root">Root communication path.</param>
    /// <param name="queueName">Name of the queue that the communicator will use to text.</param>
    public static ICommunicator Attach(string root, string queueName) {
      SqlCommunicator communicator = new SqlCommunicator(root, queueName);
      try {
        // Unlike Create, nothing is made on disk, so a missing folder goes unnoticed until the
        // first read or write.
        communicator.AttachQueue();
      } catch {
        communicator.Dispose();
        throw;
      }

      return communicator;
    }
    #endregion Entrypoints

    #region ICommunicator Members

    /// <summary>
    /// Listen for inbound messages.
    /// </summary>
    public override void Listen() {
      this.CheckDisposed();

      base.Listen();

      try {
        // The watcher needs the folder to exist; if it cannot be set up, the work loop falls back
        // to polling every timeout.
        // The queue path is built with backslashes; the watcher is given the system's separator,
        // as it does not translate them the way the file calls do where the separator differs.
        this.databaseFolderWatcher = new FileSystemWatcher(this.queueDirectory.Replace('\\', Path.DirectorySeparatorChar));
        this.databaseFolderWatcher.Changed += this.DatabaseFolder_Changed;
        this.databaseFolderWatcher.EnableRaisingEvents = true;
        // The flag is set only after events are enabled, so a partial setup counts as not attached
        // and polling continues.
        this.databaseFolderWatcherAttached = true;
      } catch (Exception) {
        // System.IO.IOException, System.PlatformNotSupportedException and System.Security.SecurityException can be thrown here and are unavoidable quirks.
        // The failure in file detection is something that is accepted as a (potential) acceptable deviation and simply causes a generally greater latency.
      }
    }

    /// <summary>
    /// Creates a queue directory and database.
    /// </summary>
    public override void CreateQueue() {
      this.CheckDisposed();

      // CreateDirectory is harmless when the folder already exists; this check only skips a
      // redundant call.
      if (!this.Available) {
        Directory.CreateDirectory(this.queueDirectory);
      }

      using (SQLiteConnection connection = new SQLiteConnection(this.connectionString)) {
        connection.Open();
        // IF NOT EXISTS lets Create reuse a leftover database without losing queued messages. Ids
        // are autoincrement and never reused, so reading in id order keeps send order.
        using (SQLiteCommand command = new SQLiteCommand("CREATE TABLE IF NOT EXISTS [Messages]([MessageId] INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,[Message] TEXT NOT NULL)", connection)) {
          command.ExecuteNonQuery();
        }
      }

      base.CreateQueue();
    }

    /// <summary>
    /// Destroys the communicator instance.
    /// </summary>
    public override void DestroyQueue() {
      // Unlike the other members this does not check for disposal, so a disposed communicator can
      // still remove its folder.
      base.DestroyQueue();
      Destroy(this.root, this.QueueName);
    }

    /// <summary>
    /// Send the block of text to the queue.
    /// </summary>
    /// <param name="text">Text to send.</param>
    public override void SendMessage(string text) {
      // Empty and whitespace-only text are refused here, and again for each entry in SendMessages.
      if (string.IsNullOrWhiteSpace(text)) {
        throw new ArgumentNullException("text");
      }

      this.CheckDisposed();

      base.SendMessage(text);
      List<string> messages = new List<string>(1);
      messages.Add(text);
      // A single message goes through the batch path, so it is written in its own transaction.
      this.SendMessages(messages);
    }

    /// <summary>
    /// Sends the blocks of text to the queue.
    /// </summary>
    /// <param name="text">Text blocks to send.</param>
    public override void SendMessages(IEnumerable<string> text) {
      if (text == null) {
        throw new ArgumentNullException("text");
      }

      this.CheckDisposed();

      base.SendMessages(text);
      using (SQLiteConnection connection = new SQLiteConnection(this.connectionString)) {
        connection.Open();
        // All blocks go into one transaction, so a blank entry anywhere makes the whole batch roll
        // back and nothing is stored.
        using (SQLiteTransaction transaction = connection.BeginTransaction()) {
          using (SQLiteCommand insert = CreateInsertMessageCommand(connection, transaction)) {
            foreach (string t in text) {
              InsertMessage(insert, t);
            }
          }

          transaction.Commit();
        }
      }
    }

    /// <summary>
    /// Handle a message receieved event.
    /// </summary>
    /// <param name="message">The received message.</param>
    protected override void OnMessageReceived(string message) {
      if (string.IsNullOrEmpty(message)) {
        throw new ArgumentNullException("message");
      }

      this.CheckDisposed();

      base.OnMessageReceived(message);
      // Each received message wakes the worker, so the loop looks again before its pause runs out.
      this.Nudge();
    }

    /// <summary>
    /// Releases the unmanaged resources used by the SqlCommunicator and optionally releases the managed resources.
    /// </summary>
    /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
    protected override void Dispose(bool disposing) {
      try {
        // Unlike the MSMQ version, the flag is set again on repeated calls and the watcher may be
        // disposed twice.
        if (disposing) {
          if (this.databaseFolderWatcher != null) {
            this.databaseFolderWatcher.Dispose();
          }

          this.disposed = true;
        }
      } finally {
        base.Dispose(disposing);
      }
    }

    #endregion ICommunicator Members

    #region Methods

    /// <summary>
    /// In derived classes, provides a work loop for the object to process, triggered with a call to <see cref="AbstractRunnable.Go"/>.
    /// </summary>    
    protected override void Work() {
      this.CheckDisposed();

      do {
        if (this.DatabaseCheckRequired()) {
          // The flag is cleared before reading, so a change during the read is seen on the next
          // pass rather than lost.
          this.databaseChanged = false;
          this.ProcessMessages();
        }

        // The loop pauses between checks even after processing, so at most one pass runs per
        // timeout unless nudged.
        this.Pause(WaitQueueTimeout);
      } while (!this.Finish);
    }

    /// <summary>
    /// Inserts a message into the queue database.
    /// </summary>
    /// <param name="insertCommand">Prepared insert command.</param>
    /// <param name="message">Message text to insert.</param>
    private static void InsertMessage(SQLiteCommand insertCommand, string message) {
      if (insertCommand == null) {
        throw new ArgumentNullException("insertCommand");
      }

      if (string.IsNullOrWhiteSpace(message)) {
        throw new ArgumentNullException("message");
      }

      // The parameter is reused for each row, so the prepared command is bound once per batch and
      // only its value changes.
      insertCommand.Parameters[MessageTextParameterName].Value = message;
      insertCommand.ExecuteNonQuery();
    }

    /// <summary>
    /// Creates an insert command bound to the batch transaction; if adding the parameter fails the
    /// command is disposed before rethrowing.
    /// </summary>
    private static SQLiteCommand CreateInsertMessageCommand(SQLiteConnection connection, SQLiteTransaction transaction) {
      if (connection == null) {
        throw new ArgumentNullException("connection");
      }

      if (transaction == null) {
        throw new ArgumentNullException("transaction");
      }

      // The parameter name in the statement must match MessageTextParameterName exactly, spelling
      // included, or the value is never bound.
      const string Statement = "INSERT INTO Messages ( Message ) VALUES ( @messsageText )";
      SQLiteCommand communicationCommand = new SQLiteCommand(Statement, connection, transaction);
      try {
        communicationCommand.Parameters.Add(new SQLiteParameter(MessageTextParameterName));
      } catch {
        communicationCommand.Dispose();
        throw;
      }

      return communicationCommand;
    }

    /// <summary>
    /// Joins root and queue name into the queue folder; a queue name with separators or an absolute
    /// path changes where this points.
    /// </summary>
    private static string GenerateDatabaseDirectory(string root, string queueName) {
      if (string.IsNullOrWhiteSpace(root)) {
        throw new ArgumentNullException("root");
      }

      if (string.IsNullOrWhiteSpace(queueName)) {
        throw new ArgumentNullException("queueName");
      }

      string directory = Path.Combine(root, queueName);
      return directory;
    }

    /// <summary>
    /// Every queue folder holds one database with the same fixed file name.
    /// </summary>
    private static string GenerateDatabasePath(string queueDirectory) {
      if (string.IsNullOrWhiteSpace(queueDirectory)) {
        throw new ArgumentNullException("queueDirectory");
      }

      string path = Path.Combine(queueDirectory, DatabaseName);
      return path;
    }

    /// <summary>
    /// Reads and dispatches all waiting messages, retrying the whole read after any failure until a
    /// pass completes or the worker is told to finish.
    /// </summary>
    private void ProcessMessages() {
      this.CheckDisposed();

      if (!this.Finish) {
        bool successful = false;
        while (!successful && !this.Finish) {
          try {
            foreach (string message in this.ReadMessages()) {
              // Stopping here drops the rest of the list, and those rows were already deleted
              // while reading.
              if (this.Finish) { // Check whether to quit. If so break from foreach
                break;
              }

              this.OnMessageReceived(message);
            }

            successful = true;
          } catch (Exception ex) {
            // Each failure is reported and then retried until the worker is told to finish, so a
            // persistent fault keeps this thread reporting once a second.
            this.OnAnnounce(new Report(ReportLevelType.Error, this, PrivacyLevelType.Public, ex.Message, ex.StackTrace));

            // We know that there was a problem with the system and writing back immediately may simply throw another exception. Settle for a while.
            Thread.Sleep(1000);
          }
        }
      }
    }

    /// <summary>
    /// Reads every stored message in id order and deletes each row as it is read, so a message is
    /// returned at most once.
    /// </summary>
    private IEnumerable<string> ReadMessages() {
      this.CheckDisposed();

      List<string> messages = new List<string>();
      using (SQLiteConnection connection = new SQLiteConnection(this.connectionString)) {
        connection.Open();
        // Reads and deletes share one transaction, taken before the read, so a sender waits for
        // it instead of deadlocking against it, and a failure rolls the deletes back for the retry.
        using (SQLiteTransaction transaction = connection.BeginTransaction()) {
          using (SQLiteCommand select = new SQLiteCommand("SELECT MessageId, Message FROM Messages ORDER BY MessageId", connection, transaction)) {
            using (SQLiteDataReader reader = select.ExecuteReader()) {
              while (reader.Read()) {
                string message = (string)reader[1];
                messages.Add(message);
                long id = (long)reader[0];
                using (SQLiteCommand delete = new SQLiteCommand("DELETE FROM Messages WHERE MessageId = @id", connection, transaction)) {
                  delete.Parameters.Add(new SQLiteParameter("@id", id));
                  delete.ExecuteNonQuery();
                }
              }
            }
          }

          transaction.Commit();
        }
      }

      return messages;
    }

    private bool DatabaseCheckRequired() {
      this.CheckDisposed();
      // Without a working watcher every pass reads the database; with one, only after a change
      // event.
      return (this.databaseFolderWatcherAttached && this.databaseChanged) || !this.databaseFolderWatcherAttached;
    }

    private void DatabaseFolder_Changed(object sender, FileSystemEventArgs e) {
      this.CheckDisposed();
      // Runs on a watcher thread; the flag is only set here and is cleared by the work loop.
      this.databaseChanged = true;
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
