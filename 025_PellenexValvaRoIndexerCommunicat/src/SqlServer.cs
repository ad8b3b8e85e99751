namespace Pellenex.ValvaRo.Indexer.Communication {
  using System;
  using System.IO;

  using Pellenex.Diagnostics;

  /// <summary>
  /// Provides a server for a SQL based communication channel
  /// </summary>
  public class SqlServer : AbstractServer {
    #region Fields

    /// <summary>
    /// Holds the root directory.
    /// </summary>
    private readonly string root;

    #endregion Fields

    #region Constructors

    /// <summary>
    /// Initialises a new instance of the <see cref="SqlServer"/> class.
    /// </summary>
    /// <param name="root">Root directory for the communication channel.</param>
    public SqlServer(string root) {
      if (string.IsNullOrWhiteSpace(root)) {
        throw new ArgumentNullException("root");
      }

      this.root = root;
    }

    #endregion Constructors

    #region Entry Points

    /// <summary>
    /// Destroy the queue, used for removing leftover queue.
    /// </summary>
    /// <param name="root">Root directory for the communication channel.</param>
    public static void DestroyQueue(string root) {
      // The fixed server queue name is shared with clients, so the same root must be used on both
      // sides.
      SqlCommunicator.Destroy(root, QueueName);
    }

    #endregion Entry Points

    #region Methods

    /// <summary>
    /// In derived classes, will create the server communicator to which clients will send requests.
    /// </summary>
    protected override void ConstructServerCommunicator() {
      this.ServerCommunicator = SqlCommunicator.Create(this.root, QueueName);
      // Stale client folders are cleared only after the server queue exists, once per server
      // start.
      this.TidyClientCommunicationFolders();
    }

    /// <summary>
    /// In derived classes, will construct a communicator for a particular client.
    /// </summary>
    /// <param name="identifier">Client identifier.</param>
    /// <returns>Client communicator instance.</returns>
    protected override ICommunicator ConstructClientCommunicator(int identifier) {
      // The server does not create a client folder; if the client has not made it yet, attaching
      // succeeds but sends fail.
      return SqlCommunicator.Attach(this.root, BuildClientQueueName(identifier));
    }

    /// <summary>
    /// Check for and remove any obsolete client communication folders.
    /// </summary>
    private void TidyClientCommunicationFolders() {
      this.OnAnnounce(new Report(this, "Tidying client communication folder"));

      try {
        // The pattern matches client queue names built from the server name plus a suffix, so the
        // server's own folder is never included.
        foreach (string directory in Directory.EnumerateDirectories(this.root, "ValvaRo - Indexer-*")) {
          // The file name must match the one SqlCommunicator uses, or every folder looks stale.
          string databasePath = Path.Combine(directory, "queue.s3db");
          try {
            FileInfo databaseInfo = new FileInfo(databasePath);
            // A folder whose database has not been written for over a day is deleted. A missing
            // file reports a very old time, so a folder without a database is removed as well.
            if (DateTime.UtcNow - databaseInfo.LastWriteTimeUtc > new TimeSpan(1, 0, 0, 0)) {
              Directory.Delete(directory, true);
            }
          } catch (UnauthorizedAccessException ex) {
            // Failure on one folder is reported and the scan carries on with the rest.
            this.OnAnnounce(new Report(ReportLevelType.Error, this, PrivacyLevelType.Public, "Problem removing client communication directory", ex.Message));
          } catch (IOException ex) {
            // Failure on one folder is reported and the scan carries on with the rest.
            this.OnAnnounce(new Report(ReportLevelType.Error, this, PrivacyLevelType.Public, "Problem removing client communication directory", ex.Message));
          }
        }
      } catch (IOException ex) {
        // If the root cannot be listed, the tidy is skipped with a report and server start still
        // proceeds.
        this.OnAnnounce(new Report(ReportLevelType.Error, this, PrivacyLevelType.Public, "Problem resolving the client communication root directory", ex.Message));
      }
    }
    #endregion Methods
  }
}
