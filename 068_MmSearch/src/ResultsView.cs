namespace MmSearch {
  using Cyredor.Search;
  using Cyredor.Search.Export;
  using ValvaRo.Protocols;
  using ValvaRo.Search;
  using ValvaRo.Search.Utilities;
  using Index = Cyredor.Search.Index;
  using MmSearch.Properties;
  using Newtonsoft.Json;
  using Pellenex.Diagnostics;
  using Pellenex.UserInterface;
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Drawing;
  using System.Globalization;
  using System.IO;
  using System.Linq;
  using System.Reflection;
  using System.Threading;
  using System.Threading.Tasks;
  using System.Windows.Forms;

  /// <summary>
  /// Provides a view for report results
  /// </summary>
  public sealed partial class ResultsView : DataGridView, IReporter {
    // Partial class methods are defined in file Designer/ResultsView.cs

    #region Declarations

    /// <summary>
    /// The current list of results documents loaded
    /// </summary>
    private readonly List<DisplayDocument> results = new List<DisplayDocument>();

    /// <summary>
    /// The results row header details
    /// </summary>
    private readonly List<bool> rowHeaders = new List<bool>();

    /// <summary>
    /// The selected locations; these support cached and uncached operations
    /// </summary>
    private readonly List<ValvaRo.Search.Location> selectedLocations = new List<ValvaRo.Search.Location>();

    /// <summary>
    /// The name of the JSON results file.
    /// </summary>
    private readonly string jsonResultsFile;

    /// <summary>
    /// True if JSON results file is enabled; otherwise, false.
    /// </summary>
    private readonly bool jsonResultsFileEnabled;

    /// <summary>
    /// The enable grouping flag
    /// </summary>
    private bool enableGroups = true;

    /// <summary>
    /// Locks the selection state while sorting
    /// </summary>
    private bool selectionLocked = true;

    /// <summary>
    /// The searching finished synchronous event handle
    /// </summary>
    private IAsyncResult beginSearchingFinished;

    /// <summary>
    /// The searching end synchronous event handle
    /// </summary>
    private IAsyncResult endSearchingFinished;

    /// <summary>
    /// The results filer cache
    /// </summary>
    private FilerCacheLookup<Location> filerCache;

    /// <summary>
    /// The results filer cache operations
    /// </summary>
    private FilerCacheOperations<Location> filerCacheOperations;

    /// <summary>
    /// The updating results flag, informing the UI that the information in the control is being updated
    /// </summary>
    private bool updatingResults;

    /// <summary>
    /// True if disposed; otherwise, false
    /// </summary>
    private bool disposed = false;

    /// <summary>
    /// Reference to the index
    /// </summary>
    private Index indexData;

    /// <summary>
    /// The search location manager.
    /// </summary>
    private SearchLocationManager searchLocationManager;

    /// <summary>
    /// The always loading fields
    /// </summary>
    private ISet<string> alwaysLoadingFields;

    /// <summary>
    /// The lazy loading fields
    /// </summary>
    private ISet<string> lazyLoadingFields;

    /// <summary>
    /// Reference to the sorted column
    /// </summary>
    private DataGridViewColumn sortColumn = null;

    /// <summary>
    /// Reference to the old sorted column
    /// </summary>
    private DataGridViewColumn oldSortColumn = null;

    /// <summary>
    /// The last sort order
    /// </summary>
    private SortOrder sortOrder = SortOrder.Ascending;

    /// <summary>
    /// The previous row index
    /// </summary>
    private int previousRowIndex;

    /// <summary>
    /// The previous column index
    /// </summary>
    private int previousColumnIndex;

    /// <summary>
    /// The current location on the results before a sort event
    /// </summary>
    private ValvaRo.Search.Location currentLocation;

    /// <summary>
    /// Hosted timer used to delay reactions to user input
    /// </summary>
    private TimerDelay userInputTimer;

    /// <summary>
    /// The user input text
    /// </summary>
    private string userInputText = null;

    /// <summary>
    /// Reference to the current reader
    /// </summary>
    private Lucene.Net.Index.IndexReader currentReader;

    /// <summary>
    /// The picture shown while results are loading
    /// </summary>
    private PictureBox loadingResultsPicture;
    #endregion

    #region Constructor
    /// <summary>
    /// Creates a new instance of the object
    /// </summary>
    public ResultsView() {
      // The path is expanded once at construction, so a change to the environment later in the
      // session does not move the file.
      jsonResultsFile = Environment.ExpandEnvironmentVariables("%localappdata%\\ValvaRo\\Data\\Search\\JSON\\results.json");
      jsonResultsFileEnabled = false;
      // The default of false stands unless the registry key is present; the key is only read here,
      // so toggling it needs a new instance.
      MMSearchRegistry.ReadKey("JSONResultsFileEnabled", ref jsonResultsFileEnabled);

      // Designer columns must exist before InitializeView runs, since it looks columns up by name.
      this.InitializeComponent();

      // The picture is added as a child control after the designer setup so that its Fill dock
      // covers the grid while results load.
      InitializePictureboxControl();
    }
    #endregion

    #region Events

    /// <summary>
    /// Event raised when the search begins
    /// </summary>
    public event EventHandler<EventArgs> ProcessStarting;

    /// <summary>
    /// Event raised when the search finishes
    /// </summary>
    public event EventHandler<EventArgs> ProcessFinished;

    /// <summary>
    /// Event raised before adding rows to the results
    /// </summary>
    public event EventHandler<ProcessResultsEventArgs> AddingRows;

    /// <summary>
    /// Event raised after the results are added to the view
    /// </summary>
    public event EventHandler<ProcessResultsEventArgs> AddedRows;

    /// <summary>
    /// Event raised after a result document is loaded
    /// </summary>
    public event EventHandler<DocumentEventArgs> AddedRow;

    /// <summary>
    /// Event raised after the current selection changed
    /// </summary>
    public event EventHandler OnResultsSelectionChanged;

    /// <summary>
    /// Event raised when a diagnostic message available for publication
    /// </summary>
    public event EventHandler<ReportEventArgs> Announce;
    #endregion

    #region Public Properties
    /// <summary>
    /// Gets or sets a reference to the index data
    /// </summary>
    [DefaultValue(null)]
    public Index IndexData {
      [System.Diagnostics.DebuggerStepThrough]

      get {
        CheckDisposed();
        return this.indexData;
      }
      [System.Diagnostics.DebuggerStepThrough]

      set {
        CheckDisposed();
        this.indexData = value;
        // Both field sets are rebuilt from the new index, so assigning null here throws when the
        // builders read its field lists.
        this.alwaysLoadingFields = this.BuildAlwaysLoadingFields();
        this.lazyLoadingFields = this.BuildLazyLoadingFields();
      }
    }

    /// <summary>
    /// Gets or sets a reference to the indexer communication access
    /// </summary>
    [DefaultValue(null)]
    public SearchLocationManager SearchLocationManager {
      [System.Diagnostics.DebuggerStepThrough]

      get {
        CheckDisposed();
        return this.searchLocationManager;
      }
      [System.Diagnostics.DebuggerStepThrough]

      set {
        CheckDisposed();
        this.searchLocationManager = value;
        // Each assignment builds a new cache and subscribes RelayAnnounce again; the previous
        // cache is neither disposed nor unsubscribed here.
        this.filerCache = new FilerCacheLookup<Location>(this.searchLocationManager);
        this.filerCache.Announce += this.RelayAnnounce;
        // The operations object wraps the cache just created, so the two always refer to the same
        // manager.
        this.filerCacheOperations = new FilerCacheOperations<Location>(this.filerCache);
      }
    }

    /// <summary>
    /// Gets a reference to the results filer cache
    /// </summary>
    public FilerCacheLookup<Location> FilerCache {
      get {
        CheckDisposed();
        return filerCache;
      }
    }

    /// <summary>
    /// Gets a reference to the results filer cache operations
    /// </summary>
    public FilerCacheOperations<Location> FilerCacheOperations {
      get {
        CheckDisposed();
        return filerCacheOperations;
      }
    }

    /// <summary>
    /// Gets the selected indexed directly from the view
    /// </summary>
    public IEnumerable<int> SelectedIndexes {
      get {
        CheckDisposed();
        // Indexes come in the grid's selected-row collection order, not sorted; callers needing
        // view order must sort them.
        return SelectedRows.Cast<DataGridViewRow>().Select(selected => { return selected.Index; });
      }
    }

    /// <summary>
    /// Gets the loaded documents
    /// </summary>
    public IList<DisplayDocument> Documents {
      [System.Diagnostics.DebuggerStepThrough]

      get {
        CheckDisposed();
        return this.results;
      }
    }

    /// <summary>
    /// Gets the selected items (sorted by view index)
    /// </summary>
    public IEnumerable<DisplayDocument> SelectedItems {
      get {
        CheckDisposed();
        // Consume the index-document pair, extract the document
        return this.SelectedIndexes.Select(index => { return new { index, item = this.results[index] }; }).Select(e => { return e.item; });
      }
    }

    /// <summary>
    /// Gets the selected locations
    /// </summary>
    public IEnumerable<ValvaRo.Search.Location> SelectedLocations {
      get {
        CheckDisposed();
        return this.SelectedItems.Select(selected => { return selected.DocumentLocation; });
      }
    }

    /// <summary>
    /// Gets true if a single item is selected
    /// </summary>
    public bool SingleItemSelected {
      get {
        CheckDisposed();
        return SelectedRows.Count == 1;
      }
    }

    /// <summary>
    /// Gets an enumerator to the results for csv export
    /// </summary>
    public IEnumerable<string> ValuesToExport {
      get {
        CheckDisposed();

        // Build the desired formats list from the current view settings
        IEnumerable<string> fieldNames = this.BuildExportFieldNames();

        // First item is always the header values
        yield return CsvExporter.GenerateHeader(fieldNames);

        // Enumerate selected items; if nothing selected use all
        IEnumerable<DisplayDocument> toExport = SelectedRows.Count > 0 ? SelectedItems : this.results;
        // The enumeration is lazy: rows are produced as the caller reads, so changing the
        // selection or results mid-export changes the output.
        foreach (var selected in toExport) {
          CsvExporter exporter = new CsvExporter(this.FilerCache, this.SearchLocationManager, this.indexData, selected.Source);
          yield return exporter.Generate(fieldNames);
        }
      }
    }

    /// <summary>
    /// Gets a reference to the column header context menu strip
    /// </summary>
    public ContextMenuStrip ColumnsHeaderCms {
      [System.Diagnostics.DebuggerStepThrough]

      get {
        CheckDisposed();
        return this.columnsHeaderCms;
      }
    }

    /// <summary>
    /// Gets/Sets a reference to the sorted column
    /// </summary>
    [DefaultValue(null)]
    public DataGridViewColumn SortColumn {
      get {
        CheckDisposed();
        // Falls back to the sent date column on first use, so SortColumn is never null once the
        // columns exist.
        if (this.sortColumn == null)
          this.sortColumn = Columns["columnSentDate"];
        return this.sortColumn;
      }

      set {
        CheckDisposed();
        this.sortColumn = value;
      }
    }

    /// <summary>
    /// Get/Sets the sort order
    /// </summary>
    [DefaultValue(SortOrder.Ascending)]
    public SortOrder SortOrder {
      get {
        CheckDisposed();
        // None is never handed out; it is turned into Descending and stored.
        if (this.sortOrder == SortOrder.None)
          this.sortOrder = SortOrder.Descending;
        return this.sortOrder;
      }
      [System.Diagnostics.DebuggerStepThrough]

      set {
        CheckDisposed();
        sortOrder = value;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether we allow grouping
    /// </summary>
    [Browsable(false), DefaultValue(true)]
    public bool EnableGroups {
      get {
        CheckDisposed();
        return this.enableGroups;
      }
      set {
        CheckDisposed();
        this.enableGroups = value;
        // Header flags must be rebuilt before the row count is reset, since row height queries
        // read them.
        this.BuildHeaderRows();
        this.RecalculateRowHeights();
      }
    }

    /// <summary>
    /// Get reference to results loading screen
    /// </summary>
    public PictureBox LoadingResultsPicture {
      get {
        CheckDisposed();
        return this.loadingResultsPicture;
      }
    }
    #endregion
    #region Private Properties

    /// <summary>
    /// Gets a reference to the old sorted column
    /// </summary>
    private DataGridViewColumn OldSortedColumn {
      get {
        CheckDisposed();
        return oldSortColumn;
      }
      [System.Diagnostics.DebuggerStepThrough]

      set {
        CheckDisposed();
        this.oldSortColumn = value;
      }
    }

    #endregion
    #region Helper Methods

    /// <summary>
    /// Initializes the control
    /// </summary>
    public void InitializeView() {
      // Virtual mode and styling must be set before the columns are adjusted below.
      this.InitializeControl();

      // Suppress the built-in sorting
      foreach (DataGridViewColumn column in Columns) {
        column.HeaderCell.ContextMenuStrip = this.ColumnsHeaderCms;
        // Programmatic mode stops the grid sorting itself; OnColumnHeaderMouseClick drives all
        // sorting through the results list.
        column.SortMode = DataGridViewColumnSortMode.Programmatic;
        column.ReadOnly = true;
        // Tag holds the property name PropertySort uses; it defaults to the display property and
        // is overridden below for columns whose display value is not sortable.
        column.Tag = column.DataPropertyName;
      }

      this.Columns["columnAttachments"].HeaderCell.Value = Resources._16_16_Attachment;
      // Subject sorts on the normalised form so prefixes do not split a thread across the order.
      this.Columns["columnSubject"].Tag = "Normalised_Subject";
      this.Columns["columnScore"].Tag = "Score";
      // Sent date sorts on the UTC value rather than the local display string, which would sort as
      // text.
      this.Columns["columnSentDate"].Tag = "SentDateUtc";
      this.Columns["columnSize"].Tag = "Size";
      this.Columns["columnMessageClass"].Tag = "MessageType";

      this.userInputTimer = new TimerDelay();
      this.userInputTimer.Tick += this.UserInputTimer_Tick;
      // Type-ahead text is gathered here and acted on only when the delay timer ticks.
      this.KeyPress += this.ResultsView_KeyPress;
    }

    /// <summary>
    /// Sorts the view
    /// </summary>
    public void Sort() {
      this.CheckDisposed();
      // Data must be sorted before the interface, since SortInterface resets the row count from
      // the sorted list.
      this.SortData();
      this.SortInterface();
    }

    /// <summary>
    /// Sorts the columns using the specified sort column name
    /// </summary>
    /// <param name="columnName">Name of the column</param>
    public void SortColumnsBy(string columnName) {
      this.CheckDisposed();
      // The view is saved before the sort changes row positions, so the current item can be found
      // again by location.
      this.SaveView();
      this.UpdateSortInformation(Columns[columnName]);
      // While a search is loading the sort settings are still updated and take effect when
      // EndSearching sorts.
      if (!this.updatingResults) {
        this.Sort();
      }

      this.RestoreView();
      this.EnsureSelectedItemInView();
    }
    #endregion

    #region Processing Events

    /// <summary>
    /// Informs the results view that processing has started
    /// </summary>
    /// <param name="sender">The query engine processing the request</param>
    /// <exception cref="System.InvalidOperationException">Called from the wrong thread</exception>
    public void BeginSearching(QueryProcessor sender) {
      this.CheckDisposed();

      // This method is only valid to be invoked from a non-UI thread; we're actually executing in on of the processing engine
      // threads (ie sender.Execute) so we won't stall the UI thread
      if (!this.InvokeRequired)
        throw new InvalidOperationException("BeginSearching can only be called from a non-UI thread");

      // Check whether we finished the end searching synchronously
      if (this.endSearchingFinished != null) {
        // Waits for the previous search's UI finish so its restore does not run after this search
        // clears the rows.
        WaitBusy(this.endSearchingFinished);
      }

      // The handle is kept so BeginProcessingResults can wait until the rows have been cleared
      // before hits arrive.
      this.beginSearchingFinished = this.BeginInvoke(new ThreadStart(() => { this.BeginSearchingSynchronised(sender); }));
    }

    /// <summary>
    /// Informs the results view that processing has started; this method synchronises handles the processing starting event
    /// </summary>
    /// <param name="sender">The query engine processing the request</param>
    /// <exception cref="System.InvalidOperationException">Called from the wrong thread</exception>
    public void BeginSearchingSynchronised(QueryProcessor sender) {
      this.CheckDisposed();

      // This method must be invoked from the UI thread
      if (this.InvokeRequired)
        throw new InvalidOperationException("BeginSearchingSynchronised can only be called from a UI thread");

      ExecuteBusy(() => {
        this.OnProcessStarting(sender);

        // The lock keeps worker-thread ProcessHit calls from adding to results while it is being
        // cleared.
        lock (this.results) {
          this.updatingResults = true;
          // Saving happens before clearing, so selection, scroll and current location come from
          // the old results.
          this.SaveView();
          // Rows are cleared before results so the virtual grid never asks for a row that has
          // already gone.
          this.Rows.Clear();
          this.results.Clear();
          this.rowHeaders.Clear();

          // Indicate loading result screen
          this.loadingResultsPicture.Visible = true;
        }
      });
    }

    /// <summary>
    /// Informs the results view that processing has finished
    /// </summary>
    /// <param name="sender">The query engine processing the request</param>
    /// <exception cref="System.InvalidOperationException">Called from the wrong thread</exception>
    public void EndSearching(QueryProcessor sender) {
      this.CheckDisposed();

      // This method is only valid to be invoked from a non-UI thread; we're actually executing in on of the processing engine
      // threads (ie sender.Execute) so we won't stall the UI thread
      if (!this.InvokeRequired)
        throw new InvalidOperationException("EndSearching can only be called from a non-UI thread");

      // Lock this thread to this code block to allow us to access the results and metadata arrays safely
      lock (this.results) {
        // Save the index reader for later reference
        Lucene.Net.Index.IndexReader reader = sender.IndexReader;

        // Increment the reference counter of this reader
        reader.IncRef();

        // Decrement the reference counter of the previous reader
        this.ReleaseCurrentReader();

        // Save the reader
        this.currentReader = reader;
        // A set Finish flag marks a cancelled search; cache reload, sort and JSON output are then
        // skipped.
        if (!sender.Finish) {
          this.FilerCache.Reload();
        }
        // Sort the data before updating the UI; if we don't we can deadlock the UI thread during synchronised invocation below
        if (!sender.Finish) {
          // Sorting runs on the worker thread while it holds the lock; the UI part only resets the
          // row count from the already sorted list.
          this.SortData();
          this.WriteJSONFileIfEnabled();
        }
      }

      // Update the UI to indicate completion; we return this operation to the caller while indicating the activity has completed
      this.endSearchingFinished = this.BeginInvoke(new ThreadStart(() => { this.EndSearchingSynchronised(sender); }));
    }

    /// <summary>
    /// Informs the results view that processing has finished; this method synchronises handles the processing finished event
    /// </summary>
    /// <param name="sender">The query engine processing the request</param>
    /// <exception cref="System.InvalidOperationException">Called from the wrong thread</exception>
    public void EndSearchingSynchronised(QueryProcessor sender) {
      this.CheckDisposed();

      // This method must be invoked from the UI thread
      if (this.InvokeRequired)
        throw new InvalidOperationException("EndSearchingSynchronised can only be called from a UI thread");

      ExecuteBusy(() => {
        lock (this.results) {
          // The finally block hides the loading picture, clears updatingResults and raises
          // ProcessFinished even when the search was cancelled or the restore throws.
          try {
            // If the search has not been cancelled, sort and update results display
            if (!sender.Finish) {
              this.SortInterface();
              // Restore runs after the row count is set, because selection and scroll positions
              // need the rows to exist.
              this.RestoreView();
            }
          }
          finally {
            loadingResultsPicture.Visible = false;
            this.updatingResults = false;
            this.OnProcessFinished(sender);
          }
        }
      });
    }

    /// <summary>
    /// Informs the results view we are about to process results
    /// </summary>
    /// <param name="sender">The query engine processing the request</param>
    /// <param name="totalHits">The number of hits that will be processed</param>
    /// <exception cref="System.InvalidOperationException">Called from the wrong thread</exception>
    public void BeginProcessingResults(QueryProcessor sender, int totalHits) {
      this.CheckDisposed();

      // Wait for the begin searching to complete; canceled searches complete asynchronously
      WaitBusy(this.beginSearchingFinished);

      // Lock this thread to this code block to allow us to access the results array safely
      if (!sender.Finish) {
        // Expand the index container to meet the size expected; this will should eventually fill up the available space
        lock (this.results) {
          // Capacity is only a hint; a total of zero or less than the current count would throw,
          // and more hits than this still fit.
          this.results.Capacity = totalHits;
        }
        this.OnAddingRows(sender, totalHits);
      }
    }

    /// <summary>
    /// Informs the results view we have finished processing results
    /// </summary>
    /// <param name="sender">The query engine processing the request</param>
    /// <param name="totalHits">The total number of hits processed</param>
    public void EndProcessingResults(QueryProcessor sender, int totalHits) {
      this.OnAddedRows(sender, totalHits);
    }

    /// <summary>
    /// Process a single search hit
    /// </summary>
    /// <param name="sender">The query engine processing the request</param>
    /// <param name="document">The hit document</param>
    /// <exception cref="System.ObjectDisposedException">Instance of the object has been disposed</exception>
    /// <exception cref="System.ArgumentNullException">Document passed is null</exception>
    public void ProcessHit(QueryProcessor sender, Metadata document) {
      this.CheckDisposed();

      // Complete loading the document
      document.LoadDocument(this.alwaysLoadingFields, this.lazyLoadingFields);
      // Hold data until all has been loaded
      lock (this.results) {
        // Only the list is updated here; rows appear when EndSearchingSynchronised resets the row
        // count.
        this.results.Add(new DisplayDocument(this.FilerCache, this.SearchLocationManager, document));
      }
      this.OnAddedRow(document);
    }
    #endregion

    /// <summary>
    /// Updates the sort glyph direction.
    /// </summary>
    /// <exception cref="System.InvalidOperationException">Called from the wrong thread</exception>
    public void UpdateSortGlyphDirection() {
      this.CheckDisposed();

      // Update sort indicator
      if (this.SortColumn != null) {
        if (this.OldSortedColumn != null) {
          // Only the previously sorted column is reset; any other column still showing a glyph
          // keeps it.
          this.OldSortedColumn.HeaderCell.SortGlyphDirection = SortOrder.None;
        }
        // SortOrder never returns None, so the glyph is always one of the two directions.
        this.SortColumn.HeaderCell.SortGlyphDirection = (this.SortOrder == SortOrder.Ascending) ? SortOrder.Ascending : SortOrder.Descending;
      }
    }

    /// <summary>
    /// Returns true as soon as any selected location has a cached path; an empty selection gives
    /// false.
    /// </summary>
    public bool AreSelectedLocationsCached() {
      bool cacheRequired = false;

      foreach (ValvaRo.Search.Location location in SelectedLocations) {
        if (this.FilerCache.HasCachedPath(location)) {
          cacheRequired = true;
          break;
        }
      }

      return cacheRequired;
    }

    #region IDisposable
    /// <summary>
    /// Releases resources
    /// </summary>
    /// <param name="disposing">False if finalising the object otherwise true</param>
    protected override void Dispose(bool disposing) {
      // The base is disposed first; disposed is set last so the CheckDisposed calls inside
      // ReleaseCurrentReader still pass.
      base.Dispose(disposing);
      if (disposing) {
        if (this.components != null)
          this.components.Dispose();

        if (this.userInputTimer != null)
          this.userInputTimer.Dispose();

        if (filerCache != null)
          this.filerCache.Dispose();

        // Drops this view's reference on the last reader so it can close once all other users
        // release it.
        this.ReleaseCurrentReader();

        this.disposed = true;
      }
    }
    #endregion

    #region Overrides

    /// <summary>
    /// Handles the Change in selection; this is a clean method for capturing the new selection only and can be used in conjunction
    /// with the SelectionChanged event
    /// </summary>
    /// <param name="e">Instance containing the event data</param>
    /// <exception cref="System.ObjectDisposedException">Instance of the object has been disposed</exception>
    protected override void OnSelectionChanged(EventArgs e) {
      CheckDisposed();
      base.OnSelectionChanged(e);
      // While selection is locked, changes caused by clearing and refilling rows are not reported
      // to listeners.
      if (!this.selectionLocked) {
        this.RaiseOnSelectionChangedEvent();
      }
    }

    /// <summary>
    /// Used to retrieve cell values from the data source for display; all columns have been added with datapropertynames that directly
    /// equate to property names on the document; this method resolves the names into a list of names, then uses the list to set the
    /// cell property as indicated
    /// </summary>
    /// <param name="e">Contains the rowIndex and columnIndex value pair required to display the value</param>
    /// <exception cref="System.ObjectDisposedException">Instance of the object has been disposed</exception>
    protected override void OnCellValueNeeded(DataGridViewCellValueEventArgs e) {
      this.CheckDisposed();

      // Virtual mode has no stored cell values; every visible cell is fetched from results through
      // reflection each time.
      e.Value = this.RetrieveCellValue(e.RowIndex, e.ColumnIndex);

      base.OnCellValueNeeded(e);
    }

    /// <summary>
    /// Handles the drawing of results for a cell; we're paying a price here to enable big fonts with a managable UI, and to allow
    /// 16 x 16 icons.
    /// <para>
    /// To get around Microsoft restrictions;
    /// 
    /// - We break the design, and put column headers below rows to allow us access to row sizing
    /// - We fully over-ride the painting of the column headers
    /// - We force the content alignment to be at the bottom
    /// </para>
    /// </summary>
    /// <param name="e">Instance containing the event data</param>
    protected override void OnCellPainting(DataGridViewCellPaintingEventArgs e) {
      this.CheckDisposed();

      int row = e.RowIndex;
      int col = e.ColumnIndex;
      DataGridViewColumn column = this.Columns[col];

      // A row index of -1 is the column header row; only headers whose value is a bitmap are
      // painted here.
      if (row == -1) {
        Bitmap image = e.Value as Bitmap;
        if (image != null) {
          Rectangle bounds = e.CellBounds;
          int left = bounds.X;
          int top = bounds.Y;
          int width = bounds.Width;
          int height = bounds.Height;

          // Make actual background transparent; not grey
          image.MakeTransparent(SpecialColours.ImageTransparentColor);

          // Paint the standard headers.
          e.Paint(e.CellBounds, DataGridViewPaintParts.Background | DataGridViewPaintParts.Border | DataGridViewPaintParts.ContentBackground | DataGridViewPaintParts.ErrorIcon | DataGridViewPaintParts.Focus | DataGridViewPaintParts.SelectionBackground);

          // Draw the icon image without stretching it.
          e.Graphics.DrawImageUnscaled(image, left + 2, top + 8, width - 4, height - 4);

          // Required to request the default column header painting
          e.Handled = true;
        }
      }
      else {
        // This is a programming failure, and we've hit it recently, so we're throwing an exception
        if (row < 0 || row >= this.rowHeaders.Count)
          throw new InvalidOperationException("Required cell index value is out of range");
        if (this.rowHeaders[row]) {
          int top;
          // The first two columns hold images, so they are centred by image size rather than font
          // height.
          if (col == 0 || col == 1) {
            // For example a 30 pixel row and a 16 pixel image give 7 pixels of padding, pushing
            // the content into the lower part of the taller group row.
            top = (RowTemplate.Height - DisplayDocument.ImageSize) / 2;
            e.CellStyle.Alignment = DataGridViewContentAlignment.BottomCenter;
          }
          else {
            top = (RowTemplate.Height - Font.Height) / 2;
            e.CellStyle.Alignment = DataGridViewContentAlignment.BottomLeft;
          }

          // Bottom padding lifts the content above the underline painted by OnRowPostPaint.
          e.CellStyle.Padding = new Padding(0, 0, 0, top);
        }
      }

      base.OnCellPainting(e);
    }

    /// <summary>
    /// Adjusts the requested height
    /// </summary>
    /// <param name="e">Instance containing the event data</param>
    protected override void OnRowHeightInfoNeeded(DataGridViewRowHeightInfoNeededEventArgs e) {
      this.CheckDisposed();

      try {
        // Double height for header 
        if (rowHeaders[e.RowIndex]) {
          // Group rows are two and a half times the normal height, for example 30 becomes 75,
          // leaving room for the group caption above the row.
          e.Height = e.Height * 2 + e.Height / 2;
        }
      }
      catch (ArgumentOutOfRangeException) {
        // Handler during restructuring
      }

      base.OnRowHeightInfoNeeded(e);
    }

    /// <summary>
    /// Handles the post painting event and inserts the grouping description if required
    /// </summary>
    /// <param name="e">Contains state details related to the event</param>
    protected override void OnRowPostPaint(DataGridViewRowPostPaintEventArgs e) {
      this.CheckDisposed();

      int row = e.RowIndex;
      if (this.rowHeaders[row]) {
        DisplayDocument document = results[row];

        string source = string.Empty;
        // The caption value must follow the same property BuildHeaderRow compares, or captions
        // will not match the group boundaries.
        switch (this.SortColumn.Name) {
          case "columnMessageClass":
            source = document.MessageType;
            break;
          case "columnScore":
            source = document.RankDescription;
            break;
          case "columnFrom":
            source = document.From;
            break;
          case "columnTo":
            source = document.To;
            break;
          case "columnSubject":
            source = document.Normalised_Subject;
            break;
          case "columnFolder":
            source = document.FolderName;
            break;
          case "columnFilingLocation":
            source = document.FilingLocationDescription;
            break;
          case "columnFilingCache":
            source = document.CachedDescription;
            break;

          case "columnProtocol":
            source = document.Protocol;
            break;
        }

        string header = string.Format(CultureInfo.CurrentCulture, "{0} : {1}", this.SortColumn.HeaderText, source);

        using (SolidBrush border = new SolidBrush(PellenexColours.ControlBorderColour)) {
          Rectangle rect = e.RowBounds;
          int left = rect.Left, right = rect.Right, top = rect.Top, bottom = rect.Bottom, width = rect.Width, height = rect.Height;
          // The gap is the row height divided by 2.5, for example 75 gives 30, which is the height
          // of the row's own content under the caption.
          int gap = (int)(height / 2.5);

          // Paint background if selected
          if ((e.State & DataGridViewElementStates.Selected) == DataGridViewElementStates.Selected) {
            using (SolidBrush back = new SolidBrush(this.BackgroundColor)) {
              // Only the caption area is filled, leaving the selected row content below it
              // untouched.
              Rectangle backr = new Rectangle(left, top, width, height - gap);
              e.Graphics.FillRectangle(back, backr);
            }
          }

          // Draw underlining
          using (Pen pen = new Pen(border, 2f)) {
            Point start = new Point(left, bottom - gap);
            Point end = new Point(right, bottom - gap);

            e.Graphics.DrawLine(pen, start, end);
          }

          // Draw text
          using (Font bold = new Font(this.Font, FontStyle.Bold)) {
            int headx = left;
            // A quarter of the height down, for example 18 pixels in a 75 pixel row, puts the text
            // in the caption area above the underline.
            float heady = top + height / 4;

            e.Graphics.DrawString(header, bold, border, headx, heady, StringFormat.GenericDefault);
          }
        }
      }

      base.OnRowPostPaint(e);
    }

    /// <summary>
    /// Handles the sorting event
    /// </summary>
    /// <param name="e">Instance containing the event data</param>
    protected override void OnColumnHeaderMouseClick(DataGridViewCellMouseEventArgs e) {
      this.CheckDisposed();

      if (e.Button == MouseButtons.Left) {
        ExecuteBusy(() => {
          this.SaveView();
          // Clicks during a search are ignored for sorting; only the view state is saved.
          if (!this.updatingResults) {
            this.UpdateSortInformation(Columns[e.ColumnIndex]);
            this.Sort();

            // Write the results to JSON file.
            this.WriteJSONFileIfEnabled();

            this.RestoreView();
            this.EnsureSelectedItemInView();
          }
        });
      }

      base.OnColumnHeaderMouseClick(e);
    }

    /// <summary>
    /// Handles the double click event for a cell
    /// </summary>
    /// <param name="e">Instance containing the event data</param>
    protected override void OnCellMouseDoubleClick(DataGridViewCellMouseEventArgs e) {
      this.CheckDisposed();

      try {
        // Header and row-header double clicks carry a negative index and open nothing.
        if (e.RowIndex < 0 || e.ColumnIndex < 0)
          return;
        
        // Opening runs on a pool thread; its failures are reported by the continuation, not by
        // the handler below.
        List<ValvaRo.Search.Location> locations = this.SelectedLocations.ToList();
        Task.Factory.StartNew(() => this.filerCacheOperations.OpenLocations(locations))
          .ContinueWith(t => this.OnAnnounce(new Report(ReportLevelType.Error, this, "Error opening emails", t.Exception.GetBaseException().Message)), CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.FromCurrentSynchronizationContext());

      }
      catch (Exception ex) {
        this.OnAnnounce(new Report(ReportLevelType.Error, this, "Error opening emails", ex.Message));
        CustomMessageBox.Show(MmSearch.Properties.Resources.ValvaRoCaption, "Error opening emails", ex.Message);
      }

      base.OnCellMouseDoubleClick(e);
    }
    /// <summary>
    /// Handles the cell mouse down event.
    /// </summary>
    /// <param name="e">Instance containing the event data</param>
    protected override void OnCellMouseDown(DataGridViewCellMouseEventArgs e) {
      this.CheckDisposed();

      if (e.RowIndex >= 0 && e.ColumnIndex >= 0) {
        if (e.Button == MouseButtons.Right) {
          // Right-clicking an unselected row moves the current cell so the context menu acts on
          // that row; clicking inside a selection keeps it.
          if (!Rows[e.RowIndex].Cells[e.ColumnIndex].Selected)
            CurrentCell = Rows[e.RowIndex].Cells[e.ColumnIndex];
        }
      }
      base.OnCellMouseDown(e);
    }

    /// <summary>
    /// Handles the scroll event.
    /// </summary>
    /// <param name="e">Instance containing the event data</param>
    protected override void OnScroll(ScrollEventArgs e) {
      this.CheckDisposed();

      base.OnScroll(e);

      // Group captions span the full row, so the whole grid is redrawn on horizontal scroll to
      // stop stale caption pieces.
      if (this.EnableGroups && e.ScrollOrientation == ScrollOrientation.HorizontalScroll)
        this.Invalidate();
    }

    /// <summary>
    /// Required for truncated messages after RichTextBox change
    /// </summary>
    /// <param name="e">Instance containing the event data</param>
    protected override void OnCellToolTipTextNeeded(DataGridViewCellToolTipTextNeededEventArgs e) {
      base.OnCellToolTipTextNeeded(e);

      int row = e.RowIndex;
      int col = e.ColumnIndex;

      // If data for this row/col...
      if (row > -1 && col > -1) {
        // Get the data.
        object val = this.Rows[row].Cells[col].FormattedValue;

        // If a string...
        if (val is string && string.IsNullOrWhiteSpace(val as string) == false)
          e.ToolTipText = (string)val;
        // Else if an image...
        else if (val is Image) {
          // Image cells carry their tooltip in the image Tag.
          string tag = (val as Image).Tag as string;
          if (string.IsNullOrWhiteSpace(tag) == false)
            e.ToolTipText = tag;
        }
      }
    }

    /// <summary>
    /// Handles the to format the cell when required
    /// </summary>
    /// <param name="e">Instance containing the event data</param>
    protected override void OnCellFormatting(DataGridViewCellFormattingEventArgs e) {
      this.CheckDisposed();

      base.OnCellFormatting(e);

      // Ensures header alignment - note that this is an approximation, we end up invoking this handler when we set the initial content, which is
      // 1 cycle later
      int row = e.RowIndex;
      int count = this.rowHeaders.Count;
      if (row < 0)
        return;
      // Formatting can arrive for rows not yet covered by the header list; it is reported and
      // skipped.
      if (row >= count) {
        this.OnAnnounce(new Report(ReportLevelType.Warning, this, "Cell formatting request: row out of range"));
        return;
      }

      // Required to avoid cell contents bunching up naffly; cell padding means that our top is overwritten
      if (this.rowHeaders[row]) {
        e.CellStyle.Alignment = DataGridViewContentAlignment.BottomLeft;
      }
    }

    /// <summary>
    /// Open E-Mail (or folder if filed folder)
    /// </summary>
    /// <param name="e"></param>
    /// <returns></returns>
    protected override bool ProcessDataGridViewKey(KeyEventArgs e) {
      this.CheckDisposed();

      // ENTER key pressed
      if ((e.KeyCode & Keys.KeyCode) == Keys.Return) {
        List<ValvaRo.Search.Location> locations = this.SelectedLocations.ToList();
        Task.Factory.StartNew(() => this.filerCacheOperations.OpenLocations(locations))
          .ContinueWith(t => this.OnAnnounce(new Report(ReportLevelType.Error, this, "Error opening emails", t.Exception.GetBaseException().Message)), CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.FromCurrentSynchronizationContext());

        // Flag as handled
        return true;
      }

      return base.ProcessDataGridViewKey(e);
    }
    #endregion

    #region Private Methods

    /// <summary>
    /// Waits until the specified invocation has completed
    /// </summary>
    /// <param name="invocation">The asynchronous invocation to wait for</param>
    private static void WaitBusy(IAsyncResult invocation) {
      // WaitOne without a timeout only returns true, so the loop exits after a single wait.
      while (!invocation.AsyncWaitHandle.WaitOne()) {
      }
    }

    /// <summary>
    /// Executes an action while busy
    /// </summary>
    /// <param name="action">The action to execute</param>
    private static void ExecuteBusy(Action action) {
      // The cursor setting is application wide and is reset even when the action throws.
      Application.UseWaitCursor = true;
      try {
        action();
      }
      finally {
        Application.UseWaitCursor = false;
      }
    }

    /// <summary>
    /// Retrieves the specified cell value
    /// </summary>
    /// <param name="document">The document source</param>
    /// <param name="column">The column to filter by</param>
    /// <returns>The cell value</returns>
    /// <exception cref="System.ArgumentNullException">Document is null</exception>
    /// <exception cref="System.ArgumentOutOfRangeException">Invalid datapropertyname; note this is an internal exception that we hope
    /// never to see</exception>
    private static object RetrieveCellValue(DisplayDocument document, DataGridViewColumn column) {
      return RetrieveCellValue(document, column.DataPropertyName);
    }

    /// <summary>
    /// Retrieves the specified cell value
    /// </summary>
    /// <param name="document">The document source</param>
    /// <param name="propertyName">The property name</param>
    /// <returns>The cell value</returns>
    /// <exception cref="System.ArgumentNullException">Document is null</exception>
    /// <exception cref="System.ArgumentOutOfRangeException">Invalid datapropertyname; note this is an internal exception that we hope
    /// never to see</exception>
    private static object RetrieveCellValue(DisplayDocument document, string propertyName) {
      if (document == null)
        throw new ArgumentNullException("document");
      if (string.IsNullOrWhiteSpace(propertyName))
        throw new ArgumentNullException("propertyName");

      // Do not ignore case in this case - property names must match
      PropertyInfo info = document.GetType().GetProperty(propertyName);
      if (info == null)
        throw new ArgumentOutOfRangeException("propertyName", propertyName, "Unknown property name");

      // Retrieve the value
      return info.GetValue(document, null);
    }
    #endregion

    #region Raise Events

    /// <summary>
    /// Generates the processing starting event
    /// </summary>
    /// <param name="sender">The object invoking the event</param>
    private void OnProcessStarting(IStoppable sender) {
      this.CheckDisposed();
      EventHandler<EventArgs> processStarting = this.ProcessStarting;
      if (processStarting != null)
        processStarting(sender, EventArgs.Empty);
    }

    /// <summary>
    /// Generates the processing finished event
    /// </summary>
    /// <param name="sender">The object invoking the event</param>
    private void OnProcessFinished(IStoppable sender) {
      this.CheckDisposed();
      EventHandler<EventArgs> processFinished = this.ProcessFinished;
      if (processFinished != null)
        processFinished(sender, EventArgs.Empty);
    }

    /// <summary>
    /// Generates the adding row event
    /// </summary>
    /// <param name="sender">The object invoking the event</param>
    /// <param name="total">The total number of records to be added</param>
    private void OnAddingRows(IStoppable sender, int total) {
      this.CheckDisposed();
      EventHandler<ProcessResultsEventArgs> addingRows = AddingRows;
      if (addingRows != null)
        addingRows(sender, new ProcessResultsEventArgs(total));
    }

    /// <summary>
    /// Generates the added rows event
    /// </summary>
    /// <param name="sender">The object invoking the event</param>
    /// <param name="total">The total number of rows</param>
    private void OnAddedRows(IStoppable sender, int total) {
      this.CheckDisposed();
      EventHandler<ProcessResultsEventArgs> addedRows = this.AddedRows;
      if (addedRows != null)
        addedRows(sender, new ProcessResultsEventArgs(total));
    }

    /// <summary>
    /// Generates the processing row added event
    /// </summary>
    /// <param name="document">The document data</param>
    private void OnAddedRow(Metadata document) {
      this.CheckDisposed();
      EventHandler<DocumentEventArgs> addedRow = this.AddedRow;
      if (addedRow != null)
        addedRow(this, new DocumentEventArgs(document));
    }

    /// <summary>
    /// Generates the announcing event
    /// </summary>
    /// <param name="message">The message to announce</param>
    private void OnAnnounce(Report message) {
      EventHandler<ReportEventArgs> announce = this.Announce;
      if (announce != null)
        announce(this, new ReportEventArgs(message));
    }
    #endregion

    #region Private Methods

    /// <summary>
    /// Builds a list of field names that are used in subsequent query processing
    /// </summary>
    /// <returns>The name as these are known to the lucene index</returns>
    private ISet<string> BuildAlwaysLoadingFields() {
      this.CheckDisposed();
      // Comparison ignores case, so field names from the index match those added here regardless
      // of case.
      HashSet<string> loadingFields = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

      // Get index's specified set first
      foreach (string field in this.indexData.AlwaysLoadedFields) {
        loadingFields.Add(field);
      }

      // Add local fields
      loadingFields.Add("SentDate");

      return loadingFields;
    }

    /// <summary>
    /// Builds a list of field names that are used in subsequent query processing
    /// </summary>
    /// <returns>The name as these are known to the lucene index</returns>
    private ISet<string> BuildLazyLoadingFields() {
      this.CheckDisposed();

      HashSet<string> loadingFields = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

      // Get index's specified set first up
      foreach (string field in this.indexData.LazyLoadedFields) {
        loadingFields.Add(field);
      }

      // Remove local fields
      loadingFields.Remove("SentDate");

      return loadingFields;
    }

    /// <summary>
    /// Releases the current reader
    /// </summary>
    private void ReleaseCurrentReader() {
      this.CheckDisposed();

      // Decrement the previous reader reference counter
      if (this.currentReader != null) {
        try {
          // Catching the closed case keeps disposal and reader swaps from failing when the reader
          // was closed elsewhere.
          this.currentReader.DecRef();
        }
        catch (ObjectDisposedException) {
          this.OnAnnounce(new Report(ReportLevelType.Error, this, "Current index reader is already closed, ignoring request"));
        }
      }
    }

    /// <summary>
    /// Recalculates the row height depending on contents
    /// </summary>
    private void RecalculateRowHeights() {
      this.CheckDisposed();

      // Setting the count to zero first makes the virtual grid discard cached rows and heights, so
      // it asks again for every row.
      this.RowCount = 0;
      this.RowCount = results.Count;
    }

    /// <summary>
    /// Builds the header rows using the currently selected sort order
    /// </summary>
    private void BuildHeaderRows() {
      this.CheckDisposed();

      int rowCount = this.results.Count;

      this.rowHeaders.Clear();
      this.rowHeaders.Capacity = rowCount;

      for (int row = 0; row < rowCount; row++)
        this.rowHeaders.Add(this.EnableGroups && this.BuildHeaderRow(row));
    }

    /// <summary>
    /// Builds the header row
    /// </summary>
    /// <param name="row">The row to build the header for</param>
    /// <returns>True if required</returns>
    private bool BuildHeaderRow(int row) {
      if (row < 0)
        throw new ArgumentOutOfRangeException("row", row, "Row is negative");

      if (row >= this.results.Count)
        throw new ArgumentOutOfRangeException("row", row, "Row is too large");

      this.CheckDisposed();
      bool required = false;

      // Headers depend on results already being sorted by the same column; each row compares with
      // the row above it.
      switch (this.SortColumn.Name) {
        case "columnMessageClass":
          // For example types A, A, B give flags true, false, true: a new group starts at row 0
          // and at the first B.
          required = row == 0 || this.results.Count == 1 || !string.Equals(this.results[row].MessageType, this.results[row - 1].MessageType, StringComparison.CurrentCultureIgnoreCase);
          break;
        case "columnScore":
          required = row == 0 || this.results.Count == 1 || !string.Equals(this.results[row].RankDescription, this.results[row - 1].RankDescription, StringComparison.CurrentCultureIgnoreCase);
          break;
        case "columnFrom":
          required = row == 0 || this.results.Count == 1 || !string.Equals(this.results[row].From, this.results[row - 1].From, StringComparison.CurrentCultureIgnoreCase);
          break;
        case "columnTo":
          required = row == 0 || this.results.Count == 1 || !string.Equals(this.results[row].To, this.results[row - 1].To, StringComparison.CurrentCultureIgnoreCase);
          break;
        case "columnSubject":
          // True if first of group
          required = row == 0 || this.results.Count == 1 || !string.Equals(this.results[row].Normalised_Subject, this.results[row - 1].Normalised_Subject, StringComparison.CurrentCultureIgnoreCase);
          break;
        case "columnFolder":
          required = row == 0 || this.results.Count == 1 || !string.Equals(this.results[row].FolderName, this.results[row - 1].FolderName, StringComparison.CurrentCultureIgnoreCase);
          break;
        case "columnFilingLocation":
          required = row == 0 || this.results.Count == 1 || !string.Equals(this.results[row].FilingLocationDescription, this.results[row - 1].FilingLocationDescription, StringComparison.CurrentCultureIgnoreCase);
          break;
        case "columnFilingCache":
          required = row == 0 || this.results.Count == 1 || !string.Equals(this.results[row].CachedDescription, this.results[row - 1].CachedDescription, StringComparison.CurrentCultureIgnoreCase);
          break;
        case "columnProtocol":
          required = row == 0 || this.results.Count == 1 || !string.Equals(this.results[row].Protocol, this.results[row - 1].Protocol, StringComparison.CurrentCultureIgnoreCase);
          break;
        default:
          // Every listed name is handled by a case above, so this always gives false for other
          // columns.
          required = this.SortColumn.Name == "columnMessageClass" ||
            this.SortColumn.Name == "columnScore" ||
            this.SortColumn.Name == "columnFrom" ||
            this.SortColumn.Name == "columnTo" ||
            this.SortColumn.Name == "columnSubject" ||
            this.SortColumn.Name == "columnFolder" ||
            this.SortColumn.Name == "columnFilingLocation" ||
            this.SortColumn.Name == "columnFilingCache" ||
            this.SortColumn.Name == "columnProtocol";
          break;
      }

      return required;
    }

    /// <summary>
    /// Sorts the specified column
    /// </summary>
    private void SortData() {
      this.CheckDisposed();

      this.Sort(this.SortColumn, this.SortOrder);
    }

    /// <summary>
    /// Sorts the interface; this will update the row headers details and will ensure that the interface contains the details
    /// </summary>
    private void SortInterface() {
      this.CheckDisposed();

      this.RecalculateRowHeights();
      this.UpdateSortGlyphDirection();
    }

    /// <summary>
    /// Updates the column sort details
    /// </summary>
    /// <param name="sortColumn">The new sort column</param>
    private void UpdateSortInformation(DataGridViewColumn sortColumn) {
      this.CheckDisposed();

      // If sorting by a new column...
      if (this.SortColumn != sortColumn) {
        // Save a reference to the column we are about to leave...
        this.OldSortedColumn = this.SortColumn;
        // Save a reference to the new column...
        this.SortColumn = sortColumn;
        // Sort it on the ascending order...
        this.SortOrder = SortOrder.Ascending;
      }
      // Otherwise, resorting by the same column...
      else if (this.SortOrder == SortOrder.Ascending) {
        this.SortOrder = SortOrder.Descending;
      }
      else {
        this.SortOrder = SortOrder.Ascending;
      }
    }

    /// <summary>
    /// Sorts the DataGridView according to a certain column and order
    /// </summary>
    /// <param name="sortColumn">The column to sort</param>
    /// <param name="order">The order to sort by</param>
    /// <remarks>
    /// This is deliberately written using collections for speed; it also means that the old solution wrote the sorted values back to
    /// the source and used the source to regenerate the rows; this is now as direct as it can be.
    /// <para>
    /// It is faster because it is a collection that underlies the grid, not the grid itself
    /// </para>
    /// </remarks>
    private void Sort(DataGridViewColumn sortColumn, SortOrder order) {
      this.CheckDisposed();

      string column = (string)sortColumn.Tag;

      // Sort primarily by sort column; secondarily by sent date
      List<DisplayDocument> sorted = null;
      // Sorting by date first and then by the chosen column leaves ties newest first, assuming
      // PropertySort keeps equal items in order.
      if (column != "SentDateUtc") {
        var secondarySort = new PropertySort<DisplayDocument>("SentDateUtc", SortOrder.Descending);
        sorted = secondarySort.Sort(this.results).ToList();
      }

      var primarySort = new PropertySort<DisplayDocument>(column, order);
      // When sorting by date the only pass runs on results directly.
      sorted = primarySort.Sort(sorted ?? this.results).ToList();

      // Copy it back
      this.results.Clear();
      // The list is refilled in place because other fields hold this same list reference.
      this.results.AddRange(sorted);

      // Work out which headers to show
      BuildHeaderRows();
    }

    /// <summary>
    /// Saves the view this includes scrollbar info, selection and current location
    /// </summary>
    private void SaveView() {
      this.CheckDisposed();

      this.SaveScrollableView();
      this.SaveSelection();
      this.SaveCurrentLocation();
    }

    /// <summary>
    /// Restores the view (includes scrollbar info, selection and current location) following a change
    /// </summary>
    private void RestoreView() {
      this.CheckDisposed();

      // Current location comes first, since setting CurrentCell changes selection, which
      // RestoreSelection then resets.
      this.RestoreCurrentLocation();
      this.RestoreSelection();
      // Scrolling is restored last so earlier steps do not change the scroll position.
      this.RestoreScrollableView();
    }

    /// <summary>
    /// Saves the current view position
    /// </summary>
    private void SaveScrollableView() {
      this.CheckDisposed();

      previousRowIndex = this.FirstDisplayedScrollingRowIndex;
      previousColumnIndex = this.FirstDisplayedScrollingColumnIndex;
    }

    /// <summary>
    /// Restores the current view position
    /// </summary>
    private void RestoreScrollableView() {
      this.CheckDisposed();

      try {
        this.FirstDisplayedScrollingRowIndex = previousRowIndex;

        // Check column is available (user may have one too)
        if (Columns[previousColumnIndex].Visible) {
          this.FirstDisplayedScrollingColumnIndex = previousColumnIndex;
        }
      }
      catch (ArgumentOutOfRangeException) {
        // Handler during quick restructuring
      }
    }

    /// <summary>
    /// Saves the current location (MAPI Entry ID)
    /// </summary>
    private void SaveCurrentLocation() {
      this.CheckDisposed();

      // Save this item's entry ID
      if (CurrentCell != null) {
        int row = CurrentCell.RowIndex;
        // Requires CurrentCell's row to exist in results, which holds only while grid and results
        // match.
        this.currentLocation = results[row].DocumentLocation;
      }
    }

    /// <summary>
    /// Restores the current location (MAPI Entry ID)
    /// </summary>
    private void RestoreCurrentLocation() {
      this.CheckDisposed();

      // If nowhere to restore from...
      if (this.currentLocation == null) {
        return;
      }

      // Location equality decides the match; the saved location may no longer be present in the
      // new results.
      int index = results.FindIndex((item) => item.DocumentLocation == this.currentLocation);
      if (index != -1) {
        // previousColumnIndex may hold -1 when nothing was scrolled, in which case this indexer
        // throws.
        CurrentCell = Rows[index].Cells[previousColumnIndex];
      }
    }

    /// <summary>
    /// Ensures that the selected item is within current view, if not, it will scroll the active view to make it available
    /// </summary>
    private void EnsureSelectedItemInView() {
      List<int> indexes = SelectedIndexes.ToList();
      if (indexes.Count > 0) {
        int selected = indexes[0];
        // Check if selected is in view, and if not (only top/bottom would be a problem), scroll to ensure it is
        if (selected < FirstDisplayedScrollingRowIndex || selected > FirstDisplayedScrollingRowIndex + this.DisplayedRowCount(false)) {
          try {
            FirstDisplayedScrollingRowIndex = selected;
          }
          catch (ArgumentOutOfRangeException aore) {
            OnAnnounce(new Report(ReportLevelType.Error, this, aore.Message));
          }
          catch (InvalidOperationException ioe) {
            OnAnnounce(new Report(ReportLevelType.Error, this, ioe.Message));
          }
        }
      }
    }

    /// <summary>
    /// Saves the selected items; only if the selection is not locked
    /// </summary>
    private void SaveSelection() {
      this.CheckDisposed();

      if (!this.selectionLocked) {
        // Saving locks the selection; RestoreSelection unlocks it, so save and restore must come
        // in pairs.
        this.selectionLocked = true;

        this.selectedLocations.Clear();
        this.selectedLocations.AddRange(this.SelectedLocations);
        // Sorting here is required because LocationSelected uses binary search.
        this.selectedLocations.Sort();
      }
    }

    /// <summary>
    /// Determines whether the specified document corresponds with the saved locations
    /// </summary>
    /// <param name="document">The document to test.</param>
    /// <returns>
    ///   <c>true</c> if the specified document contains the specified location; otherwise, <c>false</c>.
    /// </returns>
    /// <exception cref="System.ObjectDisposedException">Instance of the object has been disposed</exception>
    private bool LocationSelected(DisplayDocument document) {
      this.CheckDisposed();

      return this.selectedLocations.BinarySearch(document.DocumentLocation) >= 0;
    }

    /// <summary>
    /// Restores the selection; only if the selection is locked, otherwise, the grid selection is not adjusted
    /// </summary>
    private void RestoreSelection() {
      this.CheckDisposed();

      int count = this.Rows.Count;
      // Nothing is restored until the grid shows every result, so a partial load keeps the lock
      // for a later restore.
      if (this.selectionLocked && count == this.results.Count) {
        try {
          // Attempt to select rows (may not if we've moved on)
          this.ClearSelection();

          List<DisplayDocument> selected = this.results.FindAll(this.LocationSelected);

          // Default response is to select all if we've no selection
          if (selected.Count > 0) {
            int start = 0;
            foreach (var item in selected) {
              // The search starts at the previous match, since FindAll returns items in list
              // order.
              int index = this.results.IndexOf(item, start);
              start = index;
              this.Rows[index].Selected = true;
            }
          }
          else if (count > 0) {
            this.Rows[0].Selected = true;
          }

          this.RaiseOnSelectionChangedEvent();
        }
        finally {
          // Unlocks even if selecting throws, so later user selection changes are reported.
          this.selectionLocked = false;
        }
      }
    }

    /// <summary>
    /// Raises the on selection changed event indicating that the selection has been restored
    /// </summary>
    private void RaiseOnSelectionChangedEvent() {
      this.CheckDisposed();

      EventHandler handler = this.OnResultsSelectionChanged;
      if (handler != null) {
        handler(this, EventArgs.Empty);
      }
    }

    /// <summary>
    /// Builds the header fields to export explicitly
    /// </summary>
    /// <returns>The list of available names</returns>
    private IEnumerable<string> BuildExportFieldNames() {
      this.CheckDisposed();

      // For all VisibleColumns in display order
      foreach (DataGridViewColumn column in Columns) {
        if (column.Visible) {
          string name = column.DataPropertyName;

          // Display-only properties map to field names the exporter understands; all other names
          // pass through unchanged.
          switch (name) {

            case "FilingLocationDescription":
              yield return "FilingLocation";
              continue;
            case "FolderName":
              yield return "Folder";
              continue;
            case "ItemName":
              yield return "FileName";
              continue;
            case "RankImage":
              yield return "Score";
              continue;
            case "SentDateLocal":
              yield return "SentDate";
              continue;
            case "SizeDescription":
              yield return "Size";
              continue;
            case "MessageClassImage":
              yield return "MessageClass";
              continue;
            case "AppointmentStartTimeLocal":
              yield return "AppointmentStartTime";
              continue;
            case "AppointmentEndTimeLocal":
              yield return "AppointmentEndTime";
              continue;
          }
          yield return name;

        }
      }
    }


    /// <summary>
    /// Initializes the results PictureBox control for loading screen.
    /// </summary>    
    private void InitializePictureboxControl() {
      loadingResultsPicture = new PictureBox();
      loadingResultsPicture.Image = Resources.Animation;

      loadingResultsPicture.BackColor = Color.Transparent;
      loadingResultsPicture.SizeMode = PictureBoxSizeMode.CenterImage;
      loadingResultsPicture.Location = new Point(0, 0);
      loadingResultsPicture.Dock = DockStyle.Fill;
      loadingResultsPicture.Visible = false;

      this.Controls.Add(loadingResultsPicture);
    }

    /// <summary>
    /// Initializes the control
    /// </summary>
    private void InitializeControl() {
      this.CheckDisposed();

      // Virtual mode makes the grid ask for every value through OnCellValueNeeded.
      this.VirtualMode = true;
      this.DoubleBuffered = true;
      this.AllowUserToAddRows = false;
      this.AllowUserToDeleteRows = false;
      this.AllowUserToOrderColumns = true;
      this.AllowUserToResizeRows = false;

      // General
      this.BackgroundColor = PellenexColours.ControlBackgroundColour;
      this.GridColor = PellenexColours.ControlBorderColour;

      // Row styles
      this.RowsDefaultCellStyle.BackColor = PellenexColours.EditControlBackgroundColour;
      this.RowsDefaultCellStyle.ForeColor = PellenexColours.EditControlTextColour;
      this.AlternatingRowsDefaultCellStyle.BackColor = PellenexColours.TableDataAlternateBackgroundColour;

      // Column styles
      this.ColumnHeadersDefaultCellStyle.BackColor = PellenexColours.TableHeaderBackgroundColour;
      this.ColumnHeadersDefaultCellStyle.ForeColor = PellenexColours.TableHeaderTextColour;
      this.ColumnHeadersDefaultCellStyle.Font = new System.Drawing.Font(this.Font, FontStyle.Bold);

      this.CellBorderStyle = DataGridViewCellBorderStyle.None;
      this.EditMode = DataGridViewEditMode.EditProgrammatically;
      this.RowHeadersVisible = false;
      this.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
      this.RowTemplate.DefaultCellStyle.SelectionBackColor = PellenexColours.TableDataSelectionBackgroundColour;
      this.RowTemplate.DefaultCellStyle.SelectionForeColor = PellenexColours.TableDataSelectionTextColour;

      using (Graphics g = Graphics.FromHwnd(IntPtr.Zero)) {
        // Column header height is set before the template height, both to 30 pixels at 96 DPI, for
        // example 45 at 144 DPI.
        this.RowTemplate.Height = this.ColumnHeadersHeight = (int)(g.DpiX * 30 / 96); // Order matter
      }

      // Style the buttons to zero
      this.EnableHeadersVisualStyles = false;
    }

    /// <summary>
    /// Checks whether the object was disposed
    /// </summary>
    /// <exception cref="System.ObjectDisposedException">Instance of the object has been disposed</exception>
    private void CheckDisposed() {
      if (this.disposed)
        throw new ObjectDisposedException(GetType().FullName);
    }

    /// <summary>
    /// Returns the value to display in the specified cell
    /// </summary>
    /// <param name="row">The row index</param>
    /// <param name="column">The column index</param>
    /// <returns>The display value</returns>
    /// <exception cref="System.ArgumentOutOfRangeException">The row is not valid</exception>
    /// <exception cref="System.ArgumentOutOfRangeException">The document does not have the specified field defined</exception>
    /// <exception cref="System.InvalidCastException">Publicly available field is not a string type</exception>
    private object RetrieveCellValue(int row, int column) {
      // The check accepts row equal to Count, which then throws from the list indexer instead.
      if (row < 0 || row > this.results.Count)
        throw new ArgumentOutOfRangeException("row", row, "Row is not a valid result");

      DisplayDocument document = results[row];
      return this.RetrieveCellValue(document, column);
    }

    /// <summary>
    /// Retrieves the specified cell value
    /// </summary>
    /// <param name="document">The document source</param>
    /// <param name="column">The column to filter by by</param>
    /// <returns>The cell value</returns>
    /// <exception cref="System.ArgumentNullException">Document is null</exception>
    /// <exception cref="System.ArgumentOutOfRangeException">Invalid datapropertyname; note this is an internal exception that we hope
    /// never to see</exception>
    private object RetrieveCellValue(DisplayDocument document, int column) {
      return ResultsView.RetrieveCellValue(document, this.Columns[column]);
    }

    /// <summary>
    /// Helper method for formatting cell contents into strings
    /// </summary>
    /// <param name="row">The row index</param>
    /// <param name="column">The column index</param>
    /// <param name="format">Formatting string</param>
    /// <param name="formatter">Formatter, e.g. thread culture information</param>
    /// <returns>The item string</returns>
    private string FormatCellContents(int row, int column, string format, IFormatProvider formatter) {
      return this.FormatCellContents(this.results[row], this.Columns[column], format, formatter);
    }

    /// <summary>
    /// Helper method for formatting cell contents into strings
    /// </summary>
    /// <param name="item">The row index</param>
    /// <param name="column">The column index</param>
    /// <param name="format">Formatting string</param>
    /// <param name="formatter">Formatter, e.g. thread culture information</param>
    /// <returns>The item string</returns>
    private string FormatCellContents(DisplayDocument item, DataGridViewColumn column, string format, IFormatProvider formatter) {
      if (column.Name == "columnSubject") {
        // Subject matches are made against the normalised subject, the same value the column sorts
        // by.
        return item.Normalised_Subject; //No preview formatting, just normalise the value
      }
      object value = RetrieveCellValue(item, column);
      IFormattable formatable = value as IFormattable;
      if (formatable != null)
        return formatable.ToString(format, formatter);
      else
        return value.ToString();
    }

    /// <summary>
    /// Recursive binary search to find the first target value of possibly more than one
    /// </summary>
    /// <param name="lower">The lower index</param>
    /// <param name="upper">The upper index</param>
    /// <param name="format">The string format</param>
    /// <param name="formatter">The string format</param>
    /// <returns>The matching index or a complement of the first item that exceeds the requirement</returns>
    private int BinarySearch(int lower, int upper, string format, IFormatProvider formatter) {
      // An empty range returns the complement of the insert point, which is always negative, so
      // callers can tell it from a match.
      if (lower > upper)
        return ~lower;

      int middle = (lower + upper) / 2;
      bool ascending = sortOrder == SortOrder.Ascending;

      // Get the contents as rendered in the cell
      string value = this.FormatCellContents(middle, this.sortColumn.Index, format, formatter);

      // Perform the search
      int compare = string.Compare(this.userInputText, value, System.StringComparison.CurrentCultureIgnoreCase);

      // Match...
      if (compare == 0) {
        return middle;
      }
      // User input is below select result...
      else if ((compare < 0 && ascending) || (compare > 0 && !ascending)) {
        return BinarySearch(lower, middle - 1, format, formatter);
      }
      // User input is above the selected...
      else {
        return BinarySearch(middle + 1, upper, format, formatter);
      }
    }

    /// <summary>
    /// Gets the first item that matches, note that the match provided always starts with the user input
    /// </summary>
    /// <param name="index">The index to the first item</param>
    /// <param name="format">The string format to match with</param>
    /// <param name="formatter">The string formatter to match with</param>
    /// <returns>The index of the first item matching</returns>
    private int GetFirstMatchingIndex(int index, string format, IFormatProvider formatter) {
      if (sortOrder == SortOrder.Ascending) {
        // A match may sit anywhere in a run of equal prefixes, so this walks towards the top row
        // of the run.
        while (index > 0 && FormatCellContents(index - 1, sortColumn.Index, format, formatter).StartsWith(userInputText, System.StringComparison.CurrentCultureIgnoreCase)) {
          index--;
        }
      }
      else {
        while (index < this.results.Count - 1 && FormatCellContents(index + 1, sortColumn.Index, format, formatter).StartsWith(userInputText, System.StringComparison.CurrentCultureIgnoreCase)) {
          index++;
        }
      }
      return index;
    }

    /// <summary>
    /// Handles the user input timer tick event
    /// </summary>
    /// <remarks>
    /// This is a fairly unwieldy algorithm - lets hope this doesn't cause any problems
    /// </remarks>
    /// <param name="sender">Source of the event</param>
    /// <param name="e">Instance containing the event data</param>
    private void UserInputTimer_Tick(object sender, EventArgs e) {
      int index = 0;

      // Nothing to navigate to
      if (results.Count == 0) {
        userInputText = string.Empty;
        return;
      }

      // Store sort column as it can change
      DataGridViewColumn stableSortColumn = this.sortColumn;

      // Binary search results set
      string format = stableSortColumn.DefaultCellStyle.Format;
      IFormatProvider formatter = stableSortColumn.DefaultCellStyle.FormatProvider;
      index = BinarySearch(0, results.Count - 1, format, formatter);

      // Match?
      if (index < 0) {
        // A miss lands on the nearest row, for example an insert point of 3 in descending order
        // moves to row 2.
        index = ~index;

        if (sortOrder == SortOrder.Descending) {
          index--;
        }

        if (index < 0) {
          index = 0;
        }

        if (index > results.Count - 1) {
          index = results.Count - 1;
        }
      }
      else {
        index = GetFirstMatchingIndex(index, format, formatter);
      }
      // The current column is kept so only the row changes.
      this.CurrentCell = Rows[index].Cells[this.CurrentCellAddress.X];
      userInputText = string.Empty;
    }

    /// <summary>
    /// Handles the key press event
    /// </summary>
    /// <param name="sender">Source of the event</param>
    /// <param name="e">Instance containing the event data</param>
    private void ResultsView_KeyPress(object sender, KeyPressEventArgs e) {

      // Ignore non-visible sort columns
      string column = this.sortColumn.Name;
      // Image, numeric and date columns cannot be matched by typed text, so typing is ignored for
      // them.
      if (column == "columnMessageClass" || column == "columnScore" || column == "columnAttachments" || column == "columnSentDate" || column == "columnSize") {
        return;
      }

      // Build the user input text
      userInputTimer.Reset();
      userInputText += e.KeyChar.ToString();
    }

    /// <summary>
    /// Relays the event
    /// </summary>
    /// <param name="sender">Source of the event</param>
    /// <param name="e">Instance containing the event data</param>
    private void RelayAnnounce(object sender, ReportEventArgs e) {
      EventHandler<ReportEventArgs> handler = this.Announce;
      if (handler != null)
        handler(sender, e);
    }

    /// <summary>
    /// Write results to JSON file if enabled.
    /// </summary>
    private void WriteJSONFileIfEnabled() {
      try {
        if (jsonResultsFileEnabled) {
          Directory.CreateDirectory(Path.GetDirectoryName(jsonResultsFile));
          JsonSerializerSettings settings = new JsonSerializerSettings() {
            Error = (sender, args) => {
              OnAnnounce(new Report(ReportLevelType.Error, this, "Error writing json file.", args.ErrorContext.Error.Message));
              // Marking errors handled lets serialisation go on past a property that fails,
              // instead of losing the whole file.
              args.ErrorContext.Handled = true;
            },
            Formatting = Formatting.Indented,
          };

          string serialized = JsonConvert.SerializeObject(this.results, settings);
          // The whole file is replaced on every write.
          File.WriteAllText(jsonResultsFile, serialized);
        }
      }
      catch (Exception ex) {
        OnAnnounce(new Report(ReportLevelType.Error, this, "Error writing json file.", ex.Message));
      }
    }
    #endregion
  }
}
