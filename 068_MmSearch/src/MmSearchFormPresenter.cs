/*
 * Coordinates a search window. It wires the form, the location list, the date selector, the
 * options manager, the results view and a client of an indexing service. It turns their events
 * into searches, previews and document requests. Most triggers end in QuickSearch, which runs the
 * QueryRunner over the selected indexed locations with the stored query arguments and date range;
 * the runner's events are then forwarded into the results view. Client notifications start a
 * background searcher refresh followed by a new search on the form's thread. Window, grid and
 * option state are kept under a per-user registry key, and nearly every member throws once the
 * object is disposed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Cyredor.Search;
using Microsoft.Win32;
using Pellenex.Diagnostics;
using Pellenex.ValvaRo.Indexer.Communication;
using Pellenex.UserInterface;

namespace MmSearch
{
    /// <summary>
    /// Also acts as an IReporter: reports from the QueryRunner and the MenuManager are relayed out
    /// through this object's own Announce event.
    /// </summary>
    public class MMSearchFormPresenter :
        INotifyPropertyChanged, IDisposable, IReporter
        {
        private readonly IClient clientCommunicator;
        private readonly PersistResultsViewState dataGridState;
        private MMSearchForm formView;
        private SplitContainer splitContainerAdvancedOptions;
        private Index searchIndex;
        /// <summary>
        /// Holds only the most recent refresh task. Each ProcessRefreshRequest replaces it, and
        /// Dispose waits on whichever one is current.
        /// </summary>
        private Task refreshResultsTask;
        /// <summary>
        /// Set when the form starts closing; after that, startup results and further background
        /// refreshes are skipped.
        /// </summary>
        private bool closing;
        private bool autoRefresh = true;
        private bool startupResults = true;
        private string locationsDescription;
        private string titleText;
        private string resultsStatusText;
        /// <summary>
        /// Criteria used by every QuickSearch. It starts empty and is replaced wholesale on each
        /// options change, never edited in place.
        /// </summary>
        private QueryEventArgs searchEventArgs = new QueryEventArgs();
        private WebBrowser htmlPreview;
        /// <summary>
        /// Passed unchanged to QueryRunner.Run until a date selection replaces both values with the
        /// selector's start and end strings.
        /// </summary>
        private string startDate = "minimum";
        private string endDate = "maximum";
        private SearchLocationManager locationsManager;
        private OptionsManager optionsManager;
        private PreviewManager previewManager;
        private MenuManager menuManager;
        private QueryRunner queryRunner;
        private ResultsView resultsView;
        private TimerDelay selectionChangingTimer;
        private bool disposed;

        /// <summary>
        /// Subscribes to all collaborators before the form loads. The menu manager is not created
        /// here: it only exists after the form's Load event.
        /// </summary>
        public MMSearchFormPresenter(
            MMSearchForm form,
            SearchLocationManager locationsManager,
            Index searchIndex,
            IClient clientCommunicator,
            DateSelectionPresenter dateSelector,
            OptionsManager optionsManager,
            ResultsView resultsView,
            WebBrowser htmlPreview,
            SplitContainer splitContainerAdvancedOptions)
        {
            this.formView = form;
            this.formView.Load += this.FormView_Load;
            this.formView.FormClosing += this.FormView_FormClosing;
            // Saves and restores the window placement under a per-user registry path.
            PersistWindowState.Start(this.formView, true, @"Software\brineLix\ValvaRo\MmSearch\SearchState\");

            this.locationsManager = locationsManager;
            this.searchIndex = searchIndex;
            this.clientCommunicator = clientCommunicator;
            this.clientCommunicator.IndexCommitted += this.Client_IndexCommitted;
            this.clientCommunicator.TaskCompleted += this.Client_TaskCompleted;
            this.clientCommunicator.LocationsUpdated += this.Client_LocationsUpdated;
            this.splitContainerAdvancedOptions = splitContainerAdvancedOptions;
            this.resultsView = resultsView;
            this.htmlPreview = htmlPreview;
            // Must run before anything can trigger a search, because QuickSearch and Preview both
            // use the runner it creates.
            this.CreateQueryRunner();

            this.locationsManager.SelectionChanged += this.Locations_SelectionChanged;

            dateSelector.DateChanged += this.DateSelector_DateChanged;

            this.optionsManager = optionsManager;
            this.optionsManager.Changed += this.OptionsManager_Changed;

            // NOTE: This approach ensures operations are only performed after selection
            // of item has been deemed final, and that any further changes to selection
            // will reset the timer (i.e. stop it making potentially slow calls).
            this.selectionChangingTimer = new TimerDelay(SystemInformation.DoubleClickTime / 2);
            // The delay is half the system double-click time; for example, a 500 ms setting gives
            // 250 ms.
            this.selectionChangingTimer.Tick += this.SelectionChangingTimer_Tick;

            this.resultsView.OnResultsSelectionChanged += this.ResultsView_OnSelectionChanged;

            // Persists the results grid layout under the same registry path that LoadSettings and
            // SaveSettings use.
            this.dataGridState = new PersistResultsViewState(this.resultsView, @"Software\brineLix\ValvaRo\MmSearch");

            this.previewManager = new PreviewManager(this.htmlPreview, this.searchIndex);

            // Goes through the setter, so the bare window title is set and PropertyChanged is
            // raised once at startup.
            this.TitleText = string.Empty;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<ReportEventArgs> Announce;

        public string TitleText
        {
            get
            {
                this.CheckDisposed();
                return this.titleText;
            }

            set
            {
                this.CheckDisposed();
                string text = "Jalroro ValvaRo - Search";
                if (!string.IsNullOrEmpty(value))
                {
                    // For example, "invoice" becomes "invoice - Jalroro ValvaRo - Search".
                    // Null or empty keeps the bare title.
                    text = string.Format(CultureInfo.CurrentCulture, "{0} - {1}", value, text);
                }

                this.titleText = text;
                this.RaisePropertyChanged("TitleText");
            }
        }

        public string LocationsDescription
        {
            get
            {
                this.CheckDisposed();
                return this.locationsDescription;
            }

            set
            {
                this.CheckDisposed();
                this.locationsDescription = value;
                this.RaisePropertyChanged("LocationsDescription");
            }
        }

        /// <summary>
        /// Write-only. Besides raising PropertyChanged, it pushes the text to the form with
        /// BeginInvoke, which queues the call on the form's thread and returns at once, so
        /// QueryRunner status events can set it from any thread.
        /// </summary>
        public string ResultsStatusText
        {
            set
            {
                this.CheckDisposed();
                this.resultsStatusText = value;
                this.RaisePropertyChanged("ResultsStatusText");
                this.formView.BeginInvoke(new StatusUpdateDelegate(this.formView.UpdateResultsStatus), this.resultsStatusText);
            }
        }

        /// <summary>
        /// Chooses which client event refreshes results: IndexCommitted when true, TaskCompleted
        /// when false.
        /// </summary>
        public bool AutoRefresh
        {
            get
            {
                this.CheckDisposed();
                return this.autoRefresh;
            }

            set
            {
                this.CheckDisposed();
                this.autoRefresh = value;
            }
        }

        /// <summary>
        /// When false, ShowStartupResults does nothing, so the window opens without running a
        /// search.
        /// </summary>
        public bool StartupResults
        {
            get
            {
                this.CheckDisposed();
                return this.startupResults;
            }

            set
            {
                this.CheckDisposed();
                this.startupResults = value;
            }
        }

        private IEnumerable<Location> SelectedIndexedLocations
        {
            get
            {
                this.CheckDisposed();
                return this.locationsManager.SelectedIndexedLocations;
            }
        }

        private ReadOnlyCollection<Location> IndexedLocations
        {
            get
            {
                this.CheckDisposed();
                return this.locationsManager.IndexedLocations;
            }
        }

        private bool Closing
        {
            get
            {
                this.CheckDisposed();
                return this.closing;
            }

            set
            {
                this.CheckDisposed();
                this.closing = value;
            }
        }

        /// <summary>
        /// Renders the given item into the HTML preview through the runner, using the index the
        /// preview manager was built with.
        /// </summary>
        public void Preview(Metadata email)
        {
            this.CheckDisposed();
            this.queryRunner.GeneratePreview(this.previewManager, email);
        }

        /// <summary>
        /// Refreshes regardless of AutoRefresh, but ProcessRefreshRequest still ignores the request
        /// once the form is closing.
        /// </summary>
        public void ManualRefresh()
        {
            this.CheckDisposed();
            this.ProcessRefreshRequest();
        }

        public void ShowStartupResults()
        {
            this.CheckDisposed();

            if (this.StartupResults && !this.Closing)
            {
                this.RefreshSearchAsync();
            }
        }

        /// <summary>
        /// Standard dispose pattern. There is no finalizer work, so suppressing finalization only
        /// skips the runtime's bookkeeping.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Mirrors SaveSettings and reads back the same registry values. Call it after the form's
        /// controls exist, because it touches the splitter and the combo box.
        /// </summary>
        internal void LoadSettings()
        {
            this.CheckDisposed();

            RegistryKey subKey = Registry.CurrentUser.CreateSubKey(@"Software\brineLix\ValvaRo\MmSearch");
            ReadingPane defaultValue = ReadingPane.Right;
            // The stored value is cast straight to ReadingPane; Right is used when the value is
            // absent.
            ReadingPaneControls.ReadingPane = (ReadingPane)subKey.GetValue("ReadingPane", defaultValue);

            this.optionsManager.Load();

            int oldValue = this.splitContainerAdvancedOptions.SplitterDistance;
            // newValue starts as the current distance, so if ReadKey leaves its ref argument
            // unchanged the splitter keeps its position.
            int newValue = oldValue;
            MMSearchRegistry.ReadKey("ReadingPaneDistance", ref newValue);

            try
            {
                // A stored distance that no longer fits the control can be rejected; the catch
                // logs it at debug level and restores the previous distance.
                this.splitContainerAdvancedOptions.SplitterDistance = newValue;
            }
            catch (InvalidOperationException exception)
            {
                this.OnAnnounce(new Report(ReportLevelType.Debug, this, PrivacyLevelType.None, "Problem setting splitter distance", exception.Message));
                this.splitContainerAdvancedOptions.SplitterDistance = oldValue;
            }

            // These read straight into the fields, bypassing the property setters and their
            // disposed checks.
            MMSearchRegistry.ReadKey("AutoRefresh", ref this.autoRefresh);
            MMSearchRegistry.ReadKey("StartupResults", ref this.startupResults);

            // Falls back to "All items" when nothing has been stored.
            this.formView.MyItemsComboBox.Text = MMSearchRegistry.ReadKey("MyItemsCombo", "All items");
        }

        internal void SaveSettings()
        {
            this.CheckDisposed();

            RegistryKey subKey =
                Registry.CurrentUser.CreateSubKey(@"Software\brineLix\ValvaRo\MmSearch");

            // Written as a DWord so that LoadSettings can cast the stored number back to
            // ReadingPane.
            subKey.SetValue("ReadingPane", ReadingPaneControls.ReadingPane, RegistryValueKind.DWord);
            MMSearchRegistry.WriteKey("ReadingPaneDistance", this.splitContainerAdvancedOptions.SplitterDistance);

            // Lets the options manager persist its own state between the reading-pane values and
            // the refresh flags.
            this.optionsManager.Unload();

            MMSearchRegistry.WriteKey("AutoRefresh", this.AutoRefresh);
            MMSearchRegistry.WriteKey("StartupResults", this.StartupResults);

            MMSearchRegistry.WriteKey("MyItemsCombo", this.formView.MyItemsComboBox.Text);
        }

        protected void OnAnnounce(Report message)
        {
            // Copying the delegate first means a handler removed on another thread between the
            // null check and the call cannot cause a NullReferenceException.
            EventHandler<ReportEventArgs> announce = this.Announce;
            if (announce != null)
            {
                announce(this, new ReportEventArgs(message));
            }
        }

        /// <summary>
        /// Releases the runner, timer, grid state, pending refresh task and menu manager, then sets
        /// the flag that makes CheckDisposed throw.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.queryRunner != null)
                {
                    this.queryRunner.Dispose();
                }

                if (this.selectionChangingTimer != null)
                {
                    this.selectionChangingTimer.Dispose();
                }

                if (this.dataGridState != null)
                {
                    this.dataGridState.Dispose();
                }

                if (this.refreshResultsTask != null)
                {
                    // Wait blocks until the background searcher refresh finishes; Task.Dispose
                    // throws if the task has not completed.
                    this.refreshResultsTask.Wait();
                    this.refreshResultsTask.Dispose();
                }

                if (this.menuManager != null)
                {
                    this.menuManager.Dispose();
                }

                this.disposed = true;
            }
        }

        private void CreateQueryRunner()
        {
            this.CheckDisposed();

            // Every QueryRunner event feeds either the results view or the status text; each
            // handler casts the sender back to QueryRunner to reach its Processor.
            this.queryRunner = new QueryRunner(this.searchIndex);

            this.queryRunner.Announce += this.RelayAnnounce;

            this.queryRunner.BeginSearching += this.Query_BeginSearching;
            this.queryRunner.EndSearching += this.Query_EndSearching;

            this.queryRunner.BeginProcessingResults += this.Query_BeginProcessingResults;
            this.queryRunner.EndProcessingResults += this.Query_EndProcessingResults;
            this.queryRunner.ProcessHit += this.Query_ProcessHit;
            this.queryRunner.StatusChanged += this.Query_StatusChanged;
        }

        // NOTE: New search run, reset the results view.
        private void Query_BeginSearching(object sender, EventArgs e)
        {
            this.CheckDisposed();

            QueryRunner queryRunner = (QueryRunner)sender;
            this.resultsView.BeginSearching(queryRunner.Processor);
        }

        // NOTE: Search finished but not all the results, if any, have been processed.
        private void Query_EndSearching(object sender, EventArgs e)
        {
            this.CheckDisposed();

            QueryRunner queryRunner = (QueryRunner)sender;
            this.resultsView.EndSearching(queryRunner.Processor);
        }

        /// <summary>
        /// TotalHits from the runner is passed through so the view knows how many hits to expect
        /// before ProcessHit calls arrive.
        /// </summary>
        private void Query_BeginProcessingResults(object sender, ProcessResultsEventArgs e)
        {
            this.CheckDisposed();

            QueryRunner queryRunner = (QueryRunner)sender;
            this.resultsView.BeginProcessingResults(queryRunner.Processor, e.TotalHits);
        }

        private void Query_EndProcessingResults(object sender, ProcessResultsEventArgs e)
        {
            this.CheckDisposed();

            QueryRunner queryRunner = (QueryRunner)sender;
            this.resultsView.EndProcessingResults(queryRunner.Processor, e.TotalHits);
        }

        /// <summary>
        /// Called once per hit; each item is handed to the view together with the runner's current
        /// processor.
        /// </summary>
        private void Query_ProcessHit(object sender, DocumentEventArgs e)
        {
            this.CheckDisposed();

            QueryRunner queryRunner = (QueryRunner)sender;
            this.resultsView.ProcessHit(queryRunner.Processor, e.Item);
        }

        private void Query_StatusChanged(object sender, StatusEventArgs e)
        {
            this.CheckDisposed();
            // Routes through the ResultsStatusText setter so the text reaches the form on its own
            // thread.
            this.ResultsStatusText = e.Text;
        }

        private void FormView_Load(object sender, EventArgs e)
        {
            this.CheckDisposed();

            // The menu manager needs the loaded form, so it and its four message events are wired
            // here; each message event becomes a request to the client.
            this.menuManager = new MenuManager(this.formView, this.resultsView, this.htmlPreview);

            this.menuManager.Announce += this.RelayAnnounce;
            this.menuManager.MessagesModified += this.MenuManager_MessagesModified;
            this.menuManager.MessagesMoved += this.MenuManager_MessagesMoved;
            this.menuManager.MessagesCopied += this.MenuManager_MessagesCopied;
            this.menuManager.MessagesDeleted += this.MenuManager_MessagesDeleted;
        }

        private void FormView_FormClosing(object sender, FormClosingEventArgs e)
        {
            this.CheckDisposed();

            // Closing is set before the runner is killed, so any refresh or startup request
            // arriving during shutdown is skipped.
            this.Closing = true;

            this.queryRunner.Kill();
        }

        /// <summary>
        /// Runs a search only when at least one location is selected; an empty selection leaves the
        /// description and results unchanged.
        /// </summary>
        private void Locations_SelectionChanged(object sender, EventArgs e)
        {
            this.CheckDisposed();
            List<Location> selected = this.SelectedIndexedLocations.ToList();
            int numSelected = selected.Count();

            if (numSelected > 0)
            {
                bool allSelected = this.IndexedLocations.Count == numSelected;
                // One selection shows that location's description; all selected gives an empty
                // string; otherwise a fixed resource text. For example, with 3 indexed locations,
                // selecting 3 gives empty and selecting 2 gives the resource text. With only one
                // indexed location, the single-selection branch wins.
                string locationsDescription = numSelected == 1 ? selected.First().Description : allSelected ? string.Empty : Properties.Resources.MultipleLocationsSelected; 

                this.LocationsDescription = locationsDescription;
                this.RefreshSearchAsync();
            }
        }

        private void DateSelector_DateChanged(object sender, EventArgs e)
        {
            this.CheckDisposed();
            // The event can come from a track bar, which supplies ready-made date strings, or from
            // a date window, whose dates are formatted here as eight-digit year-month-day text.
            ToolStripTrackBar trackBar = sender as ToolStripTrackBar;

            if (trackBar != null)
            {
                this.startDate = trackBar.StartDate;
                this.endDate = trackBar.EndDate;
                this.formView.BeginInvoke(new StatusUpdateDelegate(this.formView.UpdateDateRangeText), "Date range:\n" + trackBar.DateRangeText);
            }
            else
            {
                DateSelectionWindow window = sender as DateSelectionWindow;

                if (window != null)
                {
                    this.startDate = window.StartDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
                    this.endDate = window.EndDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
                }
            }

            // Searches even if the sender is neither type, in which case the previous dates are
            // reused.
            this.QuickSearch();
        }

        /// <summary>
        /// Stores the whole QueryEventArgs for later searches, shows RawQuery in the title and
        /// searches at once.
        /// </summary>
        private void OptionsManager_Changed(object sender, QueryEventArgs e)
        {
            this.CheckDisposed();
            this.TitleText = e.RawQuery;
            this.searchEventArgs = e;
            this.QuickSearch();
        }

        private void ResultsView_OnSelectionChanged(object sender, EventArgs e)
        {
            this.CheckDisposed();
            // Each selection change restarts the delay, so the tick only fires after the selection
            // has stayed the same for the whole interval.
            this.selectionChangingTimer.Reset();
        }

        /// <summary>
        /// Previews only the first selected item and then updates the menus; an empty selection
        /// does nothing.
        /// </summary>
        private void SelectionChangingTimer_Tick(object sender, EventArgs e)
        {
            this.CheckDisposed();
            DisplayDocument selection = this.resultsView.SelectedItems.FirstOrDefault();

            if (selection != null)
            {
                this.Preview(selection.Source);
                this.menuManager.Update();
            }
        }

        /// <summary>
        /// These four handlers only forward the menu manager's requests to the client; the index is
        /// updated by the service, not here.
        /// </summary>
        private void MenuManager_MessagesModified(object sender, LocationCollectionEventArgs e)
        {
            this.CheckDisposed();
            this.clientCommunicator.RequestDocumentsModified(e.Locations);
        }

        private void MenuManager_MessagesMoved(object sender, DocumentsMovedEventArgs e)
        {
            this.CheckDisposed();
            this.clientCommunicator.RequestDocumentsMoved(e.Locations, e.Destination);
        }

        private void MenuManager_MessagesCopied(object sender, DocumentsMovedEventArgs e)
        {
            this.CheckDisposed();
            this.clientCommunicator.RequestDocumentsCopied(e.Locations, e.Destination);
        }

        private void MenuManager_MessagesDeleted(object sender, LocationCollectionEventArgs e)
        {
            this.CheckDisposed();
            this.clientCommunicator.RequestDocumentsDeleted(e.Locations);
        }

        private void RelayAnnounce(object sender, ReportEventArgs e)
        {
            this.OnAnnounce(e.Message);
        }

        /// <summary>
        /// Invoke blocks the calling thread until QuickSearch has run on the form's thread; on the
        /// form's thread the search runs directly.
        /// </summary>
        private void RefreshSearchAsync()
        {
            this.CheckDisposed();

            if (this.formView.InvokeRequired)
            {
                this.formView.Invoke(new ThreadStart(() => { this.QuickSearch(); }));
            }
            else
            {
                this.QuickSearch();
            }
        }

        /// <summary>
        /// Refreshes the index searcher on a pool thread so the UI stays responsive, and then
        /// searches again with the current criteria.
        /// </summary>
        private void ProcessRefreshRequest()
        {
            this.CheckDisposed();

            if (!this.Closing)
            {
                this.refreshResultsTask = new Task(() => { this.searchIndex.RefreshSearcher(); });
                // The continuation runs once the refresh task ends, and RefreshSearchAsync moves
                // the search back onto the form's thread.
                this.refreshResultsTask.ContinueWith((task) => { this.RefreshSearchAsync(); });
                this.refreshResultsTask.Start();
            }
        }

        /// <summary>
        /// Used for index commits, so automatic refreshes happen only while AutoRefresh is on.
        /// </summary>
        private void ProcessAutoRefreshRequest()
        {
            this.CheckDisposed();

            if (this.AutoRefresh)
            {
                this.ProcessRefreshRequest();
            }
        }

        private void Client_IndexCommitted(object sender, EventArgs e)
        {
            this.CheckDisposed();
            this.ProcessAutoRefreshRequest();
        }

        /// <summary>
        /// With AutoRefresh off, a completed client task is the point at which results are
        /// refreshed. In both modes the processing label is hidden and its timer stopped.
        /// </summary>
        private void Client_TaskCompleted(object sender, EventArgs e)
        {
            this.CheckDisposed();

            if (!this.AutoRefresh)
            {
                this.ProcessRefreshRequest();
            }
            
            this.formView.BeginInvoke(new ProcessingLabelDelegate(this.formView.HideProcessingLabel));
            this.formView.ProcessingLabelTimer.Stop();
        }

        /// <summary>
        /// Always reloads the location list, but lets the locations manager announce the change,
        /// and so possibly search again, only when AutoRefresh is on.
        /// </summary>
        private void Client_LocationsUpdated(object sender, EventArgs e)
        {
            this.CheckDisposed();
            this.locationsManager.Refresh();

            if (this.AutoRefresh)
            {
                this.locationsManager.OnIndexedLocationChanged();
            }
        }

        /// <summary>
        /// The single path that starts a query. It needs at least one selected indexed location;
        /// with none, nothing happens and the preview stays visible.
        /// </summary>
        private void QuickSearch()
        {
            this.CheckDisposed();

            if (this.SelectedIndexedLocations != null)
            {
                List<Location> selected = this.SelectedIndexedLocations.ToList();
                if (selected.Count > 0)
                {
                    // Hidden because the previous preview no longer matches the new result set; a
                    // later selection shows a new preview.
                    this.formView.HtmlPreview.Visible = false;
                    this.queryRunner.Run(selected, this.searchEventArgs, this.startDate, this.endDate);

                    // NOTE: Only touch if we have a single selection, otherwise there's too much ambiguity.
                    if (selected.Count == 1)
                    {
                        selected[0].Touch();
                    }

                    // NOTE: Not all locations are being searched.
                    if (selected.Count != this.IndexedLocations.Count)
                    {
                        this.locationsManager.PinUnused(selected);
                    }
                }
            }
        }

        /// <summary>
        /// Raised synchronously on the caller's thread, which for ResultsStatusText may not be the
        /// form's thread.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            this.CheckDisposed();
            PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Guards members after Dispose; OnAnnounce, RelayAnnounce and Dispose do not call it.
        /// </summary>
        private void CheckDisposed()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }
        }

        /// <summary>
        /// Used with BeginInvoke to pass status and date-range text to form methods on the form's
        /// thread.
        /// </summary>
        private delegate void StatusUpdateDelegate(string text);

        private delegate void ResultsViewProcessingDelegate(int totalHits);

        /// <summary>
        /// Used with BeginInvoke to hide the processing label on the form's thread.
        /// </summary>
        private delegate void ProcessingLabelDelegate();

        private delegate void ResultsViewUpdateDelegate();
    }
}
