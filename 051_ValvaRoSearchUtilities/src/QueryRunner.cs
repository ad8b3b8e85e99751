using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Cyredor.Search;
using Pellenex.Diagnostics;

namespace ValvaRo.Search.Utilities {

  /// <summary>
  /// Manages an instance of a query.
  /// </summary>
  class QueryRunner : IDisposable, IReporter {

    #region Events

    /// <summary>
    /// Raised when the search is beginning.
    /// </summary>
    public event EventHandler BeginSearching;

    /// <summary>
    /// Raised when the search is ending.
    /// </summary>
    public event EventHandler EndSearching;

    /// <summary>
    /// Raised when processing of results is about to start.
    /// </summary>
    public event EventHandler<ProcessResultsEventArgs> BeginProcessingResults;

    /// <summary>
    /// Raised when processing of results has finished.
    /// </summary>
    public event EventHandler<ProcessResultsEventArgs> EndProcessingResults;

    /// <summary>
    /// Raised each time a document is about to be processed.
    /// </summary>
    public event EventHandler<DocumentEventArgs> ProcessHit;

    /// <summary>
    /// Raised if an exception occurs during search.
    /// </summary>
    public event EventHandler<ExceptionEventArgs> ExceptionRaised;

    /// <summary>
    /// Raised when status text should be updated.
    /// </summary>
    public event EventHandler<StatusEventArgs> StatusChanged;

    /// <summary>
    /// Raised when warnings and errors occur.
    /// </summary>
    public event EventHandler<ReportEventArgs> Announce;

    #endregion

    #region Fields

    readonly Index searchIndex;
    QueryProcessor queryRunner;
    bool disposed;

    #endregion

    #region Constrctors

    /// <summary>
    /// Initializes an instance of <see cref="Utilities.QueryRunner" />.
    /// </summary>
    /// <param name="searchIndex">An instance of <see cref="Cyredor.Search.Index" />.</param>
    public QueryRunner(Index searchIndex) {
      this.searchIndex = searchIndex;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets this runner's <see cref="Cyredor.Search.QueryProcessor" />.
    /// </summary>
    public QueryProcessor Processor {
      get {
        CheckDisposed();
        return queryRunner;
      }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is valid.
    /// </summary>
    /// <value>
    /// 	<c>true</c> if valid; otherwise, <c>false</c>.
    /// </value>
    bool Valid {
      get {
        CheckDisposed();
        return Processor != null;
      }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Instructs the query runner to perform a query.
    /// </summary>
    /// <param name="selectedLocations">An enumeration of directories to search within.</param>
    /// <param name="searchEventArgs">A query.</param>
    /// <param name="startDate">Start date (range query).</param>
    /// <param name="endDate">End date (range query).</param>
    public void Run(IEnumerable<Location> selectedLocations,
                    QueryEventArgs searchEventArgs, string startDate, string endDate) {
      CheckDisposed();
      RefreshSearch(selectedLocations, searchEventArgs, startDate, endDate);
    }

    /// <summary>
    /// Stops any active query from running.
    /// </summary>
    public void Kill() {
      CheckDisposed();
      // The processor is halted and disposed on a worker task so that a hung Halt cannot block the
      // caller. The wait is bounded to one second.
      if (queryRunner != null) {
        // Run the destroyal on a different thread to plot for deadlocking
        QueryProcessor q = queryRunner;
        var destructing = Task.Factory.StartNew(() => {
          q.Halt();
          q.Dispose();
        });
        // After the timeout the reference is still dropped and the task keeps running in the
        // background, so a new query can start without waiting for it.
        if (!destructing.Wait(new TimeSpan(0, 0, 1)))
          OnAnnounce(new Report(ReportLevelType.General, this, "Query deadlock detected (and skipped)"));
        queryRunner = null;
      }
    }

    /// <summary>
    /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
    /// </summary>
    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected void OnAnnounce(Report message) {
      var handler = Announce;
      if (handler != null)
        handler(this, new ReportEventArgs(message));
    }

    /// <summary>
    /// Only the disposing path sets disposed. Later calls to any member then throw
    /// ObjectDisposedException.
    /// </summary>
    protected virtual void Dispose(bool disposing) {
      if (disposing) {
        if (queryRunner != null)
          queryRunner.Dispose();
        disposed = true;
      }
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Bridges events, and executes a query search.
    /// </summary>
    /// <param name="directories">The directories to search within.</param>
    /// <param name="searchEventArgs">The query.</param>
    /// <param name="startDate">The start date.</param>
    /// <param name="endDate">The end date.</param>
    void RefreshSearch(IEnumerable<Location> directories,
                       QueryEventArgs searchEventArgs, string startDate, string endDate) {
      CheckDisposed();

      // First halt any current query
      Kill();

      // Build the query
      var queryBuilder = new QueryBuilder(directories, searchEventArgs, startDate, endDate);
      // Handlers are attached before Go, so no early event from the new query is missed.
      queryRunner = new Cyredor.Search.QueryRunner(searchIndex, queryBuilder);
      queryRunner.BeginProcessingResults += Query_OnBeginProcessingResults;
      queryRunner.EndProcessingResults += Query_OnEndProcessingResults;
      queryRunner.ProcessHit += Query_ProcessHit_Event;
      queryRunner.BeginSearching += Query_OnBeginSearching;
      queryRunner.EndSearching += Query_EndSearching;
      queryRunner.Error += QueryRunner_OnException;
      queryRunner.Announce += QueryRunner_Announce;
      queryRunner.Go();
    }

    /// <summary>
    /// Bridges event, reporting errors.
    /// </summary>
    void QueryRunner_Announce(object sender, ReportEventArgs e) {
      CheckDisposed();
      OnAnnounce(e.Message);
    }

    /// <summary>
    /// Bridges event, beginning query processing.
    /// </summary>
    void Query_OnBeginSearching(object sender, EventArgs e) {
      CheckDisposed();
      OnStatusChanged(new StatusEventArgs("Running query..."));
      OnBeginSearching();
    }

    /// <summary>
    /// Bridges event, ending query processing.
    /// </summary>
    void Query_EndSearching(object sender, EventArgs e) {
      CheckDisposed();
      OnEndSearching();
    }

    /// <summary>
    /// Bridges event, starting the loading of query results.
    /// </summary>
    void Query_OnBeginProcessingResults(object sender, ProcessResultsEventArgs e) {
      CheckDisposed();
      OnBeginProcessingResults(e);
      // {0:N0} formats the count with the current culture's group separators, e.g. 1234 becomes
      // "1,234 items", and 1 gives the singular "item".
      int n = e.TotalHits;
      string suffix = (n == 1) ? "item" : "items";
      string statusText = string.Format(CultureInfo.CurrentCulture,
                                        "Retrieving results: {0:N0} {1} found", n, suffix);
      OnStatusChanged(new StatusEventArgs(statusText));
    }

    /// <summary>
    /// Bridges event, ending the loading of query results.
    /// </summary>
    void Query_OnEndProcessingResults(object sender, ProcessResultsEventArgs e) {
      CheckDisposed();
      int n = e.TotalHits;
      string suffix = (n == 1) ? "item" : "items";
      string statusText = string.Format(CultureInfo.CurrentCulture,
                                        "Finished: {0:N0} {1} found", n, suffix);
      // Status is updated before EndProcessingResults is raised, so the final text is in place
      // when listeners react.
      OnStatusChanged(new StatusEventArgs(statusText));
      OnEndProcessingResults(e);
    }

    /// <summary>
    /// Bridges event, loading a result (document).
    /// </summary>
    void Query_ProcessHit_Event(object sender, DocumentEventArgs e) {
      CheckDisposed();
      OnProcessHit(e);
    }

    /// <summary>
    /// Bridges event, handling an exception.
    /// </summary>
    void QueryRunner_OnException(object sender, ExceptionEventArgs e) {
      CheckDisposed();
      // The exception is surfaced three ways: as status text, as an Information report, and
      // through ExceptionRaised.
      string text = string.Format(CultureInfo.CurrentCulture,
                                  "Query exception: {0}", e.Exception.Message);
      OnStatusChanged(new StatusEventArgs(text));
      OnAnnounce(new Report(ReportLevelType.Information, this, text));
      OnExceptionRaised(e);
    }

    /// <summary>
    /// Bridges event.
    /// </summary>
    void OnBeginSearching() {
      CheckDisposed();
      var handler = BeginSearching;
      if (handler != null) handler(this, EventArgs.Empty);
    }

    /// <summary>
    /// Bridges event.
    /// </summary>
    void OnEndSearching() {
      CheckDisposed();
      var handler = EndSearching;
      if (handler != null) handler(this, EventArgs.Empty);
    }

    /// <summary>
    /// Bridges event.
    /// </summary>
    void OnBeginProcessingResults(ProcessResultsEventArgs e) {
      CheckDisposed();
      var handler = BeginProcessingResults;
      if (handler != null) handler(this, e);
    }

    /// <summary>
    /// Bridges event.
    /// </summary>
    void OnEndProcessingResults(ProcessResultsEventArgs e) {
      CheckDisposed();
      var handler = EndProcessingResults;
      if (handler != null) handler(this, e);
    }

    /// <summary>
    /// Bridges event.
    /// </summary>
    void OnProcessHit(DocumentEventArgs e) {
      CheckDisposed();
      var handler = ProcessHit;
      if (handler != null) handler(this, e);
    }

    /// <summary>
    /// Bridges event.
    /// </summary>
    void OnExceptionRaised(ExceptionEventArgs e) {
      CheckDisposed();
      var handler = ExceptionRaised;
      if (handler != null) handler(this, e);
    }

    /// <summary>
    /// Bridges event.
    /// </summary>
    void OnStatusChanged(StatusEventArgs e) {
      CheckDisposed();
      var handler = StatusChanged;
      if (handler != null) handler(this, e);
    }

    /// <summary>
    /// Prevents misuse.
    /// </summary>
    void CheckDisposed() {
      // All members go through this check, including the event bridges, so events arriving after
      // disposal throw inside the raising processor.
      if (disposed)
        throw new ObjectDisposedException(GetType().FullName);
    }

    #endregion
  }
}
