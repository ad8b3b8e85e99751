namespace Cyredor.Search {
  using System;
  using System.IO;
  using System.Runtime.CompilerServices;
  using System.Security.Permissions;
  using System.Text.RegularExpressions;
  using Microsoft.Win32;
  using Lucene.Net.Index;
  using Pellenex.Diagnostics;

  /// <summary>
  /// The Maintenance class
  /// </summary>
  public sealed partial class IndexMaintenance : IReporter {

    private Index m_index;

    /// <summary>
    /// Initializes a new instance of the IndexMaintenance class.
    /// </summary>
    /// <param name="index">
    /// Parameter index of type Index.
    /// </param>
    public IndexMaintenance(Index index) {
      if (index == null) { throw new ArgumentNullException("index"); }
      m_index = index;
    }

    /// <summary>
    /// Event fired to announce information.
    /// </summary>
    public event EventHandler<ReportEventArgs> Announce;

    /// <summary>
    /// Verifies the index.
    /// </summary>
    public void VerifyIndex() {
      this.Announce?.Invoke(this, new ReportEventArgs(new Report(this, "Checking availability of index")));
      if (!Directory.Exists(m_index.Location.IndexDirectory)) {
        this.Announce?.Invoke(this, new Pellenex.Diagnostics.ReportEventArgs(new Pellenex.Diagnostics.Report(this, "Index does not exist. Creating...")));
        // Opening and at once disposing a writer is what creates the index files; the writer
        // itself is not kept.
        using (m_index.BuildIndexWriter()) { }
      }
      // Keeps this instance reachable until the method's work is done.
      GC.KeepAlive(this);
    }

    /// <summary>
    /// Calculates the index size.
    /// </summary>
    /// <returns>
    /// Returns Int64.
    /// </returns>
    public Int64 CalculateIndexSize() {
      Int64 size = 0;
      var directory = m_index.Directory;
      string[] strings = directory.ListAll();

      //Loop through files in directory
      for (int i = 0; i < strings.Length; i += 1) {
        String fileName = strings[i];
        size += directory.FileLength(fileName);
      }

      GC.KeepAlive(this);
      return size;
    }

    /// <summary>
    /// Returns the date the index was last updated according to the index metadata
    /// </summary>
    /// <returns></returns>
    public DateTime RetrieveIndexLastUpdatedTime() {
      var reader = this.m_index.Reader;
      // The time comes from the index metadata in the directory, not from the file system
      // timestamps of the folder: the write time of the current segments file, as Lucene.Net 3's
      // IndexReader.LastModified read it.
      var directory = (Lucene.Net.Store.FSDirectory)this.m_index.Directory;
      string segmentsFile = Path.Combine(directory.Directory.FullName, SegmentInfos.GetLastCommitSegmentsFileName(directory));
      DateTime epoch = new DateTime(1970, 1, 1);
      long lastTimestampMilliseconds = (long)(File.GetLastWriteTimeUtc(segmentsFile) - epoch).TotalMilliseconds;
      // Lucene reports the modification time as milliseconds since the Unix epoch; for example
      // 86400000 gives 1970-01-02 00:00 UTC. The kind is set to Utc so callers do not read it as
      // local time.
      DateTime lastUpdatedTime = DateTime.SpecifyKind(epoch.AddMilliseconds(lastTimestampMilliseconds), DateTimeKind.Utc);

      GC.KeepAlive(this);
      return lastUpdatedTime;
    }

    private static void TidyIndexDirectory(string indexRoot, string indexDirectory) {
      // A missing root means there is nothing to tidy, so no error is raised.
      if (Directory.Exists(indexRoot)) {
        string directory;
        string[] directories = Directory.GetDirectories(indexRoot);
        for (int i = 0; i < directories.Length; i += 1) {
          directory = directories[i];
          //Do not delete the most recent index
          if (directory != indexDirectory) {
            //Does directory look like a product of the Indexer
            if (Regex.IsMatch(directory, @"\\\d\.\d$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant)) {
              // Checked again right before deleting, since the folder may have been removed after
              // the listing was taken.
              if (Directory.Exists(directory)) {
                Directory.Delete(directory, true);
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Tidies the root of the given location, keeping its index directory.
    /// </summary>
    /// <returns>
    /// False when a directory could not be deleted.
    /// </returns>
    private static bool TidyIndexDirectory(IndexLocation location) {
      try {
        TidyIndexDirectory(location.RootDirectory, location.IndexDirectory);
        return true;
      }
      catch (IOException) {
        return false;
      }
      catch (UnauthorizedAccessException) {
        return false;
      }
    }

    /// <summary>
    /// Delete all directories from index root that look like a product of the Indexer.
    /// The most recent is not deleted.
    /// </summary>
    public bool TidyIndexDirectory() {
      bool methodReturnValue = IndexMaintenance.TidyIndexDirectory(m_index.Location);
      GC.KeepAlive(this);
      return methodReturnValue;
    }

    /// <summary>
    /// Removes the index directory.
    /// </summary>
    public void RemoveIndexDirectory() {
      // Fails fast here, because otherwise the property access on the next line would throw a less
      // descriptive exception.
      if (m_index.Location == null) { throw new InvalidOperationException("index location is not initialised"); }
      if (Directory.Exists(m_index.Location.IndexDirectory)) {
        Directory.Delete(m_index.Location.IndexDirectory, true);
      }
      GC.KeepAlive(this);
    }

    /// <summary>
    /// Removes the backup directory.
    /// </summary>
    public void RemoveBackupDirectory() {
      if (m_index.Location == null) { throw new InvalidOperationException("index location is not initialised"); }
      if (Directory.Exists(m_index.Location.BackupDirectory)) {
        Directory.Delete(m_index.Location.BackupDirectory, true);
      }
      GC.KeepAlive(this);
    }

    /// <summary>
    /// Checks for availability of backup index.
    /// </summary>
    /// <returns>
    /// Returns the bool.
    /// </returns>
    public bool BackupDirectoryExists() {
      this.Announce?.Invoke(this, new ReportEventArgs(new Report(this, "Checking availability of backup index")));
      if (Directory.Exists(m_index.Location.BackupDirectory)) {
        this.Announce?.Invoke(this, new ReportEventArgs(new Report(this, "Backup directory exists")));
        return true;
      }
      this.Announce?.Invoke(this, new ReportEventArgs(new Report(this, "Backup directory does not exist")));
      return false;
    }

    /// <summary>
    /// Checks the index health.
    /// </summary>
    /// <returns>
    /// Returns the bool.
    /// </returns>
    public bool CheckIndexHealth() {
      this.Announce?.Invoke(this, new ReportEventArgs(new Report(this, "Checking health of index")));
      var returnValue = false;
      CheckIndex.Status checkIndexStatus;

      try {
        var indexPath = m_index.Location.IndexDirectory;

        if (!Directory.Exists(indexPath)) {
          this.OnAnnounce(new Report(this, "Index does not exist."));
          return false;
        }

        // CheckIndex reads the files directly from disk rather than going through the index's own
        // reader.
        var checkIndex = new CheckIndex(Lucene.Net.Store.FSDirectory.Open(new DirectoryInfo(indexPath)));

        checkIndexStatus = checkIndex.DoCheckIndex();
        // Healthy only when the status reports clean; a null status leaves the result false.
        if (checkIndexStatus != null) {
          // At most one of these two messages is reported, with unreadable segments taking
          // priority over missing ones.
          if (checkIndexStatus.CantOpenSegments) {
            this.OnAnnounce(new Report(this, "Cannot open segements"));
          }
          else if (checkIndexStatus.MissingSegments) {
            this.OnAnnounce(new Report(this, "Missing segements"));
          }
          returnValue = checkIndexStatus.Clean;
        }
      }
      catch (Exception ce) {
        var message = "CheckIndexHealth method failed";
        var failureReport = new Report(ReportLevelType.Error, message, PrivacyLevelType.Low, ce.Message, ce.StackTrace);
        this.Announce?.Invoke(this, new ReportEventArgs(failureReport));
        //If we are unable to open CheckIndex.Status means we can't open the index
        //so we return false.
      }
      GC.KeepAlive(this);
      return returnValue;
    }

    private static void RemoveDirectoryW(string directory) {
      if (Directory.Exists(directory)) {
        Directory.Delete(directory, true);
      }
    }

    /// <summary>
    /// Called when [announce].
    /// </summary>
    /// <param name="message">
    /// Parameter message of type Report.
    /// </param>
    private void OnAnnounce(Report message) {
      this.Announce?.Invoke(this, new ReportEventArgs(message));
    }
  }
}
