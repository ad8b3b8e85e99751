/*
 * Backs a WPF window that lists email migration batches kept in a MigrationStore and runs them one
 * at a time on a BackgroundWorker. Authenticate gets Exchange and Graph tokens and an API base,
 * and builds the shared EWS and Graph clients that AddBatch, EditBatch and StartStopMigration hand
 * on. A run starts in StartStopMigration, reports numbered progress codes that the UI-thread
 * handler turns into labels, counts and batch status, and ends in the completion handler, which
 * starts the next checked batch through ContinueBatchMigrations. The filter text and status
 * selection set a predicate on the collection's default view and recount batches by status over
 * the filtered rows.
 */
namespace ValvaRo.BatchCloudFiler
{
    using Authentication;
    using global::Common.Registry;
    using global::Common.Utilities;
    using Microsoft.Exchange.WebServices.Data;
    using Microsoft.Graph;
    using Microsoft.Win32;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.ComponentModel;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;

    /// <summary>
    /// Exposes bindable state for the batch grid, the migration button, progress labels and batch
    /// counts, and raises PropertyChanged on each change.
    /// </summary>
    internal class BatchCloudFilingViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Placeholder shown in the filter box; the BatchFilter setter skips filtering while the
        /// text equals it, ignoring case.
        /// </summary>
        private const string DefaultFilterBatchesText = "Filter batches";

        /// <summary>
        /// Words of BatchFilter split on whitespace; FilterCallback requires every word to match
        /// for a row to pass.
        /// </summary>
        private readonly List<string> _batchFilterTerms;

        #region Fields

        /// <summary>
        /// Static, so every instance of this view model shares it; Authenticate replaces it each
        /// time it succeeds.
        /// </summary>
        private static ExchangeService _service;
        private static GraphServiceClient _graphServiceClient;
        /// <summary>
        /// A new worker is made for each run in StartStopMigration and disposed in the completion
        /// handler.
        /// </summary>
        private static BackgroundWorker _worker;
        /// <summary>
        /// Raised at the end of the completion handler, after any next batch has already been
        /// started.
        /// </summary>
        public event EventHandler BackgroundWorkerCompleted;
        private static EmailMigrator _migrator;
        private static MigrationStore _migrationStore;
        /// <summary>
        /// True from the start of a run until the completion handler; it decides whether
        /// StartStopMigration starts or cancels, and stops the SelectedBatch setter from changing
        /// the button label.
        /// </summary>
        private bool _migrationInProgress = false;
        private bool _batchDataGridIsHitTestVisible = true;
        private bool _migrationButtonIsEnabled = true;
        private bool _migrationUIControlsAreEnabled = true;
        /// <summary>
        /// Polled by the DoWork loop; set on the UI thread by progress codes 0, 50, 99 and 100, and
        /// cleared in the completion handler for the next run.
        /// </summary>
        private bool _workCompleted = false;
        /// <summary>
        /// Set when the user stops a run and cleared only by progress code 100; while set, the
        /// completion handler keeps the "Resume Migration" label and starts no further batch.
        /// </summary>
        private bool _workCancelled = false;
        private bool _authenticated = false;

        private string _apiBase = "";
        private string _graphToken = "";
        private string _exchangeToken = "";
        private string _migrationButtonContent = "Start Migration";
        private string _progressLabelContent = "";
        private string _authLabelContent = "";
        private string _batchFilter = DefaultFilterBatchesText;
        /// <summary>
        /// Value meaning no status filter, compared without case in FilterCallback.
        /// </summary>
        private string _selectedFilterStatus = "All status";
        private bool _checkAll;
        /// <summary>
        /// Per-run email counts, filled from the ProgressUserState of progress reports.
        /// </summary>
        private int _emailsToProcess = 0;
        private int _emailsProcessed = 0;
        private int _emailsFailed = 0;
        private int _emailsSucceeded = 0;
        /// <summary>
        /// Despite the Emails prefix, these four count batches by status, not emails.
        /// </summary>
        private int _emailsCompleteCount = 0;
        private int _emailsProcessedCount = 0;
        private int _emailsIncompleteCount = 0;
        private int _emailsNewCount = 0;

        private ObservableCollection<Batch> _items;
        private Batch _selectedBatch;
        #endregion

        #region Initialization
        public BatchCloudFilingViewModel()
        {
            Logger.Log("BatchCloudFilingViewModel.cs");
            _migrationStore = new MigrationStore(true);
            Logger.Log("Getting Batches");
            this._batchFilterTerms = new List<string>();

            ResetToDefaultDataGrid();

            UpdateTotalBatchStatusUI();
        }
        #endregion

        #region Properties
        public ObservableCollection<Batch> Items
        {
            get { return _items; }
            set
            {
                _items = value;
                OnPropertyChanged("Items");
            }
        }
        public Batch SelectedBatch
        {
            get { return _selectedBatch; }
            set
            {
                // The label is chosen only for a non-null selection while no run is active, so
                // "Stop Migration" stays during a run.
                _selectedBatch = value;
                // refresh UI on new row selection
                // determines migration button label
                if (!_migrationInProgress && _selectedBatch != null)
                {
                    // Cancelled is the status a paused batch gets from progress code 50, so paused
                    // and Incomplete batches both offer to resume.
                    if (_selectedBatch.Status == BatchStatus.Cancelled ||
                        _selectedBatch.Status == BatchStatus.Incomplete)
                    {
                        MigrationButtonContent = "Resume Migration";
                    }
                    else
                    {
                        MigrationButtonContent = "Start Migration";
                    }
                }
                OnPropertyChanged("SelectedBatch");
            }
        }
        /// <summary>
        /// Authenticate sets the backing field directly, so a successful login raises no
        /// PropertyChanged for this property.
        /// </summary>
        public bool Authenticated
        {
            get { return _authenticated; }
            set
            {
                if (_authenticated != value)
                {
                    _authenticated = value;
                    OnPropertyChanged("Authenticated");
                }
            }
        }

        public bool BatchDataGridIsHitTestVisible
        {
            get { return _batchDataGridIsHitTestVisible; }
            set
            {
                _batchDataGridIsHitTestVisible = value;
                OnPropertyChanged("BatchDataGridIsHitTestVisible");
            }
        }
        public bool MigrationUIControlsAreEnabled
        {
            get { return _migrationUIControlsAreEnabled; }
            set
            {
                _migrationUIControlsAreEnabled = value;
                OnPropertyChanged("MigrationUIControlsAreEnabled");
            }
        }

        public bool MigrationButtonIsEnabled
        {
            get { return _migrationButtonIsEnabled; }
            set
            {
                _migrationButtonIsEnabled = value;
                OnPropertyChanged("MigrationButtonIsEnabled");
            }
        }

        public string ProgressLabelContent
        {
            get { return _progressLabelContent; }
            set
            {
                _progressLabelContent = value;
                OnPropertyChanged("ProgressLabelContent");
            }
        }
        public string AuthLabelContent
        {
            get { return _authLabelContent; }
            set
            {
                _authLabelContent = value;
                OnPropertyChanged("AuthLabelContent");
            }
        }
        public int EmailsToProcess
        {
            get { return _emailsToProcess; }
            set
            {
                _emailsToProcess = value;
                OnPropertyChanged("EmailsToProcess");
            }
        }
        public int EmailsFailed
        {
            get { return _emailsFailed; }
            set
            {
                _emailsFailed = value;
                OnPropertyChanged("EmailsFailed");
            }
        }
        public int EmailsSucceeded
        {
            get { return _emailsSucceeded; }
            set
            {
                _emailsSucceeded = value;
                OnPropertyChanged("EmailsSucceeded");
            }
        }
        public int EmailsProcessed
        {
            get { return _emailsProcessed; }
            set
            {
                _emailsProcessed = value;
                OnPropertyChanged("EmailsProcessed");
            }
        }
        public int EmailsCompleteCount
        {
            get { return _emailsCompleteCount; }
            set
            {
                _emailsCompleteCount = value;
                OnPropertyChanged("EmailsCompleteCount");
            }
        }
        public int EmailsProcessedCount
        {
            get { return _emailsProcessedCount; }
            set
            {
                _emailsProcessedCount = value;
                OnPropertyChanged("EmailsProcessedCount");
            }
        }
        public int EmailsIncompleteCount
        {
            get { return _emailsIncompleteCount; }
            set
            {
                _emailsIncompleteCount = value;
                OnPropertyChanged("EmailsIncompleteCount");
            }
        }
        public int EmailsNewCount
        {
            get { return _emailsNewCount; }
            set
            {
                _emailsNewCount = value;
                OnPropertyChanged("EmailsNewCount");
            }
        }
        public string MigrationButtonContent
        {
            get { return _migrationButtonContent; }
            set
            {
                _migrationButtonContent = value;
                OnPropertyChanged("MigrationButtonContent");
            }
        }

        /// <summary>
        /// Setting a new value checks or unchecks every row whose checkbox is enabled; disabled
        /// rows keep their state.
        /// </summary>
        public bool CheckAll
        {
            get { return _checkAll; }
            set
            {
                if (_checkAll != value)
                {
                    _checkAll = value;
                    OnPropertyChanged("CheckAll");
                    // update all items
                    for (int i = 0; i < Items.Count; i++)
                    {
                        if (Items[i].IsCheckboxEnabled)
                        {
                            Items[i].IsSelectedForMigration = _checkAll;
                        }
                    }

                    // fire event
                    var temp = Items;
                    // Setting null and then the same collection raises PropertyChanged twice, so
                    // the bound grid rebinds and shows the changed check states.
                    Items = null;
                    Items = temp;
                }
            }
        }

        /// <summary>
        /// Each read builds a new list of checked batches in Items order; removing from the list
        /// leaves Items unchanged, but changes to its Batch objects are shared.
        /// </summary>
        public List<Batch> BatchesForMigration
        {
            get { return Items.Where(x => x.IsSelectedForMigration).ToList(); }
        }

        public bool MigrationInProgress => _migrationInProgress;


        public string BatchFilter
        {
            get => _batchFilter;
            set
            {
                if (_batchFilter != value)
                {
                    _batchFilter = value;
                    OnPropertyChanged("BatchFilter");

                    // Terms are rebuilt and the view filtered only for real input, not for the
                    // placeholder text.
                    if (!string.Equals(_batchFilter, DefaultFilterBatchesText, StringComparison.OrdinalIgnoreCase))
                    {
                        this.BuildBatchFilterTerms();
                        this.StartSearch();
                    }
                }
            }
        }


        public IEnumerable<string> BatchFilterTerms => _batchFilterTerms;

        public string SelectedFilterStatus
        {
            get => this._selectedFilterStatus;
            set
            {
                if (_selectedFilterStatus != value)
                {
                    // Keeps only the text after the first colon, trimmed: "Status: Complete"
                    // becomes "Complete", and "a:b:c" becomes "b"; text without a colon is used
                    // whole.
                    string[] tempValue = value.Split(':');
                    if (tempValue.Length > 1)
                    {
                        value = tempValue[1].Trim();
                    }
                    this._selectedFilterStatus = value;
                    OnPropertyChanged("SelectedFilterStatus");
                    // Filters again at once, so the status counts follow the new selection.
                    this.StartSearch();
                }
            }
        }

        #endregion
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Invoke the PropertyChanged event for the given property.
        /// </summary>
        /// <param name="propertyName">Name of the property that changed</param>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #region Methods
        /// <summary>
        /// Using the Graph API Access token, obtain the API Base.
        /// </summary>
        /// <param name="graphToken">Graph API Access token</param>
        /// <returns>Result object containing the API Base</returns>
        private ApiBaseResult GetApiBase(string graphToken)
        {
            ApiBaseResult apiResult = new ApiBaseResult();
            HttpResponseMessage response = null;

            using (var client = new HttpClient())
            {
                // This setting is process-wide, so it also applies to every connection made later
                // by the EWS and Graph clients.
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls |
                                                                  System.Net.SecurityProtocolType.Tls11 |
                                                                  System.Net.SecurityProtocolType.Tls12;
                var propertyBag = new JObject
                {
                    { "apiKey", ApiKeys.ValidateUser },
                    { "graphToken", graphToken }
                };
                var stringContent = new StringContent(propertyBag.ToString(Formatting.None),
                                                      UnicodeEncoding.UTF8,
                                                      "application/json");
                // Used only to tell a cancelled request from a timeout in the log below; both
                // cases return the empty result.
                var tokenSource = new CancellationTokenSource();
                try
                {
                    response = client.PostAsync(new Uri(UserSettings.BatchCloudFilerValidationUrl), stringContent).Result;
                }
                catch (WebException ex)
                {
                    Logger.Log("Web Exception: " + ex.Message);
                }
                catch (TaskCanceledException ex)
                {
                    if (ex.CancellationToken == tokenSource.Token)
                    {
                        Logger.Log("CANCELLED");
                    }
                    else
                    {
                        Logger.Log("TIMEOUT");
                    }
                    return apiResult;
                }
                // The body is read asynchronously and waited on through .Result in whichever
                // branch deserializes it.
                var responseBody = response.Content.ReadAsStringAsync();
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var responseObject = JsonConvert.DeserializeObject<ApiEndpointResponseOK>(responseBody.Result);
                    apiResult.ApiBase = responseObject.ApiBase;
                    if (!string.IsNullOrWhiteSpace(responseObject.Alert))
                        apiResult.Message = responseObject.Alert;
                }
                else
                {
                    var responseObject = JsonConvert.DeserializeObject<ApiEndpointResponseError>(responseBody.Result);
                    apiResult.HasError = true;
                    apiResult.Message = responseObject.Error;
                }
            }

            return apiResult;
        }
        /// <summary>
        /// Gets the Exchange token, then the Graph token, then the API base, stopping at the first
        /// failure with a label saying which step failed. The token-missing exits return a fresh
        /// ApiBaseResult, so callers learn of those failures only through AuthLabelContent.
        /// </summary>
        public ApiBaseResult Authenticate()
        {
            ApiBaseResult apiBaseResult = new ApiBaseResult();
            try
            {
                _exchangeToken = AuthTokens.GetForFirstTenant("Exchange", false);
                if (string.IsNullOrWhiteSpace(_exchangeToken))
                {
                    AuthLabelContent = "Exchange Token Unavailable";
                    return apiBaseResult;
                }
                AuthLabelContent = "Exchange Token Available";
                // Graph Client
                _graphToken = AuthTokens.GetForFirstTenant("Graph", false);
                if (string.IsNullOrWhiteSpace(_graphToken))
                {
                    AuthLabelContent = "Graph Token Unavailable";
                    return apiBaseResult;
                }
                AuthLabelContent = "Graph Token Available";

                // pass in the token so auth is done once.
                apiBaseResult = GetApiBase(_graphToken);
                if (apiBaseResult.HasError)
                {
                    AuthLabelContent = "Authentication Issue";
                    Logger.Log(apiBaseResult.Message);
                    return apiBaseResult;
                }

                if (!apiBaseResult.HasApiBase)
                {
                    AuthLabelContent = "API Base Not Found";
                    Logger.Log(apiBaseResult.Message);
                    return apiBaseResult;
                }

                AuthLabelContent = "Authenticated";
                _authenticated = true;
                // A value named "cloud batch filer apibase" under this user key overrides the API
                // base returned by validation.
                RegistryKey userRoot = Microsoft.Win32.Registry.CurrentUser;
                RegistryKey rkGeneral = userRoot.OpenSubKey("Software\\ValvaRo\\RCS\\general");
                if (rkGeneral != null && rkGeneral.GetValueNames().Contains("cloud batch filer apibase"))
                {
                    _apiBase = rkGeneral.GetValue("cloud batch filer apibase").ToString();
                    Logger.Log("ApiBase from registry:" + _apiBase);
                }
                else
                {
                    _apiBase = apiBaseResult.ApiBase;
                    Logger.Log("ApiBase from user validation:" + _apiBase);
                }

                // The lambda reads _graphToken on each request, so a token stored by a later
                // Authenticate call is used without rebuilding the client.
                _graphServiceClient = new GraphServiceClient(
                    new DelegateAuthenticationProvider(
                        (requestMessage) =>
                        {
                            requestMessage.Headers.Add("Authorization",
                                new AuthenticationHeaderValue("Bearer", _graphToken).ToString());

                            return Task.FromResult(0);
                        }), UserSettings.GraphBaseUrl);

                _service = new ExchangeService();
                _service.Url = new Uri(UserSettings.ExchangeWebServicesUrl);
                // The Exchange token is passed in as a value here, so a new token needs a new
                // service built by another Authenticate call.
                _service.Credentials = new OAuthCredentials(_exchangeToken);
            }
            catch (Exception ex)
            {
                // Any exception in the steps above ends up here, and the result returned holds
                // whatever had been filled in before it.
                AuthLabelContent = "Error Encountered.";
                Logger.Log(ex);
            }
            return apiBaseResult;
        }
        /// <summary>
        /// Opens the new window dialog to add a new batch.
        /// </summary>
        public void AddBatch()
        {
            try
            {
                // Uses the service objects and API base set by Authenticate; before that call they
                // hold their default values.
                var addBatchWindow = new AddBatchWindow(_service, _graphServiceClient, _apiBase);
                addBatchWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                if (addBatchWindow.ShowDialog() == true)
                {
                    foreach (var batch in addBatchWindow.AddedBatches)
                    {
                        // Each batch is stored before it is added to the grid, so a store failure
                        // leaves that batch and any later ones out of the grid.
                        _migrationStore.CreateBatch(batch);
                        Items.Add(batch);
                    }
                    // Recounts batches by status over all Items, so the new rows with their status
                    // are included.
                    UpdateTotalBatchStatusUI();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
        }
        /// <summary>
        ///  Opens the add batch dialog for the selected item. Allows Adding new rows and editing unstarted migrations.
        /// </summary>
        public void EditBatch()
        {
            try
            {
                // pass selected batch to add batch window
                var addBatchWindow = new AddBatchWindow(_service, _graphServiceClient, _apiBase, SelectedBatch);
                if (addBatchWindow.ShowDialog() == true)
                {
                    // Only the first returned batch is used; it is stored and then swapped into
                    // the grid by matching Id.
                    var batch = addBatchWindow.AddedBatches.FirstOrDefault();
                    _migrationStore.ModifyBatch(batch);

                    // update existing batch
                    for (int i = 0; i < Items.Count; i++)
                    {
                        // Replacing the element by index raises the collection's replace
                        // notification, so the grid shows the new object.
                        if (Items[i].Id == batch.Id)
                        {
                            // update ui
                            Items[i] = batch;
                            break;
                        }
                    }
                    // just changed SelectedBatch object, need to update index 
                    SelectedBatch = batch;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
        }
        public void RemoveBatchAndMigrations()
        {
            try
            {
                // The store is changed first; if it throws, the row stays in the grid and the
                // counts are unchanged.
                _migrationStore.DeleteBatchAndMigrations(SelectedBatch);

                // update ui
                Items.Remove(SelectedBatch);

                UpdateTotalBatchStatusUI();
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
        }

        internal void GenerateReport()
        {
            // Loads the migration list from the store only when the batch has none yet, then hands
            // the batch to the report generator.
            if (SelectedBatch.MigrationList == null ||
                SelectedBatch.MigrationList.Count == 0)
            {
                SelectedBatch.MigrationList = _migrationStore.GetMigrationList(SelectedBatch.Id);
            }
            var report = new ReportGenerator();
            report.GenerateReport(SelectedBatch);
        }

        /// <summary>
        /// Set Batches In Progress Before Migration.
        /// This is done before asynch start to set the UI for multiple migration, 
        /// which would not update otherwise until batch completion.
        /// </summary >
        public Batch SetBatchesForMigration()
        {
            if (BatchesForMigration.Count > 0)
            {
                // Index 0 is skipped because that batch runs first and keeps its own status.
                for (int i = 0; i < BatchesForMigration.Count; i++)
                {
                    if (i > 0)
                    {
                        BatchesForMigration[i].Status = BatchStatus.Queued;
                    }
                }
                SelectedBatch = Items.First(x => x.IsSelectedForMigration);
            }
            else
            {
                SelectedBatch.IsSelectedForMigration = true;
            }
            // return first batch
            return SelectedBatch;
        }

        /// <summary>
        /// Marks the same Queued statuses as SetBatchesForMigration, but leaves the selection and
        /// check states alone.
        /// </summary>
        public void ResetBatchesForMigration()
        {
            if (BatchesForMigration.Count > 0)
            {
                for (int i = 0; i < BatchesForMigration.Count; i++)
                {
                    if (i > 0)
                    {
                        BatchesForMigration[i].Status = BatchStatus.Queued;
                    }
                }
            }
        }

        /// <summary>
        /// Starts a run for SelectedBatch when idle; during a run it asks the worker to cancel. The
        /// UI is switched to the running state before the worker starts.
        /// </summary>
        public void StartStopMigration()
        {
            if (!_migrationInProgress)
            {
                // start background worker for migration
                _migrationInProgress = true;
                BatchDataGridIsHitTestVisible = false;
                MigrationButtonContent = "Stop Migration";
                MigrationUIControlsAreEnabled = false;
                // get latest migration list.
                SelectedBatch.MigrationList = _migrationStore.GetMigrationList(SelectedBatch.Id);
                _migrator = new EmailMigrator(_migrationStore);
                _worker = new BackgroundWorker();
                _worker.WorkerSupportsCancellation = true;
                _worker.WorkerReportsProgress = true;
                _worker.DoWork += new DoWorkEventHandler(Worker_DoWork_BatchMigration);
                _worker.ProgressChanged += new ProgressChangedEventHandler(Worker_ProgressChanged_BatchMigration);
                _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Worker_RunWorkerCompleted_BatchMigration);
                // thread package param
                ThreadPackage threadPackage = new ThreadPackage()
                {
                    ApiBase = _apiBase,
                    Token = _exchangeToken,
                    Worker = _worker,
                    EmailMigrator = _migrator,
                    Batch = SelectedBatch
                };

                // Only the client that fits the batch's protocol is put in the package, EWS for
                // public folders and Graph for shared mailboxes; any other protocol throws.
                switch (SelectedBatch.ExportProtocol)
                {
                    case ExportProtocol.ExchangePublicFolderEWS:
                        threadPackage.ExchangeService = _service;
                        break;
                    case ExportProtocol.ExchangeSharedMailboxGraph:
                        threadPackage.GraphClient = _graphServiceClient;
                        break;
                    default:
                        throw new InvalidEnumArgumentException("Unknown Export Protocol");
                }
                // From here on the worker thread owns the run; results come back only through
                // progress reports and the completion handler.
                _worker.RunWorkerAsync(threadPackage);
            }
            else
            {
                // stop migration
                if (_worker.IsBusy)
                {
                    // The button stays disabled until progress code 50 or the completion handler
                    // enables it again.
                    MigrationButtonContent = "Pausing...";
                    MigrationButtonIsEnabled = false;
                    _workCancelled = true;
                    // CancelAsync only sets CancellationPending; the run ends when the migrator
                    // reports a terminal code and the wait loop below is released.
                    _worker.CancelAsync();
                }
            }
        }


        /// <summary>
        /// Runs on a pool thread and migrates the batch in the package through the migrator given
        /// to it.
        /// </summary>
        private void Worker_DoWork_BatchMigration(object sender, DoWorkEventArgs e)
        {
            var threadPackage = (ThreadPackage)e.Argument;

            // migrate thread package batch
            threadPackage.EmailMigrator.MigrateBatch(threadPackage);


            // RunWorkerCompleted fires only after this returns, so it waits for progress code 0,
            // 50, 99 or 100 to be handled on the UI thread; if the migrator reports none of them,
            // the worker never finishes.
            while (!_workCompleted)
            {
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Maps each progress code to UI state. Codes 0, 50, 99 and 100 also set _workCompleted,
        /// which ends the DoWork wait; unknown codes are ignored.
        /// </summary>
        private void Worker_ProgressChanged_BatchMigration(object sender, ProgressChangedEventArgs e)
        {
            // Codes that read no state fields, such as 0, 1 and 25, do not use this value.
            var state = (ProgressUserState)e.UserState;
            switch (e.ProgressPercentage)
            {
                case 0: // error encountered
                    {
                        this.ProgressLabelContent = "Error Encountered.";
                        this.BatchDataGridIsHitTestVisible = true;
                        _workCompleted = true;
                        break;
                    }
                case 1: // Pre-Processing
                    {
                        this.ProgressLabelContent = "Pre-Processing Folders and Emails...";
                        this.MigrationButtonIsEnabled = false;
                        break;
                    }
                case 2: // Pre-Processing Complete
                    {
                        this.ProgressLabelContent = "Pre-Processing Complete.";
                        this.EmailsToProcess = state.EmailsTotalCount;
                        break;
                    }
                case 3: // Pre-Processing Updated Folder and Email Count
                    {
                        this.ProgressLabelContent = string.Format("Pre-Processing Folders({0}) and Emails({1})...", state.FoundFolders, state.FoundEmails);
                        this.MigrationButtonIsEnabled = false;
                        break;
                    }

                case 5: // Migration Started  
                    {
                        this.ProgressLabelContent = "Migrating Emails...";
                        this.MigrationButtonIsEnabled = true;
                        this.EmailsToProcess = state.EmailsTotalCount;
                        this.EmailsFailed = state.EmailsFailedCount;
                        break;
                    }

                case 10: // Succeeded Updated
                    {
                        this.EmailsSucceeded = state.EmailsSucceededCount;
                        this.EmailsProcessed = state.EmailsProcessedCount;
                        // New items are those still to process: with 200 to process and 150
                        // processed, 50 are left.
                        SelectedBatch.NewItemsCount = EmailsToProcess - EmailsProcessed;
                        SelectedBatch.SucceededItemsCount = EmailsSucceeded;
                        SelectedBatch.ProgressBarStateValue = EmailsProcessed;
                        this.RefreshDataGrid();
                        break;
                    }

                case 11: // Failed Updated
                    {
                        this.EmailsProcessed = state.EmailsProcessedCount;
                        this.EmailsFailed = state.EmailsFailedCount;
                        SelectedBatch.NewItemsCount = EmailsToProcess - EmailsProcessed;
                        SelectedBatch.FailedItemsCount = EmailsFailed;
                        SelectedBatch.ProgressBarStateValue = EmailsProcessed;
                        this.RefreshDataGrid();
                        break;
                    }

                case 25: // Migration InProgress
                    {
                        // The batch is marked InProgress when the migrator reports code 25, and
                        // the totals and grid are refreshed to show it.
                        SelectedBatch.Status = BatchStatus.InProgress;
                        this.UpdateTotalBatchStatusUI();
                        this.RefreshDataGrid();
                        break;
                    }

                case 50: // Paused            
                    {
                        this.ProgressLabelContent = "Paused Migration...";
                        this.MigrationButtonContent = "Resume Migration";
                        this.BatchDataGridIsHitTestVisible = true;
                        this.MigrationButtonIsEnabled = true;
                        this.MigrationUIControlsAreEnabled = true;
                        // A paused batch is stored in the UI as Cancelled, which the SelectedBatch
                        // setter turns into a "Resume Migration" label.
                        SelectedBatch.Status = BatchStatus.Cancelled;
                        this.UpdateTotalBatchStatusUI();
                        this.RefreshDataGrid();
                        // reset keeps checkboxes clear and progress ui elements at start
                        this.ResetToDefaultDataGrid();
                        _workCompleted = true;
                        break;
                    }
                case 99: // Incomplete
                    {
                        // The batch status is left as reported; _workCancelled is not cleared, so
                        // after a pause the next batch is not started.
                        this.ProgressLabelContent = "Migration Incomplete.";
                        this.BatchDataGridIsHitTestVisible = true;
                        this.RefreshDataGrid();
                        _workCompleted = true;
                        break;
                    }
                case 100: // Complete
                    {
                        this.ProgressLabelContent = "Migration Complete.";
                        this.BatchDataGridIsHitTestVisible = true;
                        SelectedBatch.Status = BatchStatus.Complete;
                        SelectedBatch.IsSelectedForMigration = false;
                        // Fills the progress bar to the total even if the processed count fell
                        // short.
                        SelectedBatch.ProgressBarStateValue = EmailsToProcess;
                        this.UpdateTotalBatchStatusUI();
                        this.RefreshDataGrid();
                        // Clearing this lets the completion handler reset the label and go on to
                        // the next checked batch.
                        _workCancelled = false;
                        _workCompleted = true;
                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// Runs after DoWork returns: it clears the run flags, re-enables the controls, logs any
        /// error and, unless the user paused or an error occurred, starts the next batch.
        /// </summary>
        private void Worker_RunWorkerCompleted_BatchMigration(object sender, RunWorkerCompletedEventArgs e)
        {
            // BackgroundWorker
            BackgroundWorker worker = sender as BackgroundWorker;

            _migrationInProgress = false;
            // Cleared so the next run's DoWork loop waits again.
            _workCompleted = false;
            if (!_workCancelled)
            {
                this.MigrationButtonContent = "Start Migration";
            }
            this.MigrationButtonIsEnabled = true;
            this.MigrationUIControlsAreEnabled = true;
            worker.Dispose();
            if (e.Error != null)
            {
                Logger.Log(e.Error);
                this.ProgressLabelContent = "Error Encountered.";
                this.BatchDataGridIsHitTestVisible = true;
            }

            // if not cancelled and more batches are present,
            // continue.
            if (!_workCancelled && e.Error == null)
            {
                this.ContinueBatchMigrations();
            }
            BackgroundWorkerCompleted?.Invoke(this, EventArgs.Empty);
        }

        private void ContinueBatchMigrations()
        {
            // check for next batch
            BatchesForMigration.Remove(SelectedBatch);
            // Unchecked so this batch is neither chosen below nor counted as checked later.
            SelectedBatch.IsSelectedForMigration = false;
            Batch nextBatch = null;
            // The next batch is the first one still checked, not Complete and not the one just
            // run. Code 100 unchecks a finished batch. The batch just run is unchecked above, so
            // a batch that ended Incomplete is not run again.
            nextBatch = BatchesForMigration.FirstOrDefault(
                                b => b.Id != SelectedBatch.Id &&
                                b.IsSelectedForMigration &&
                                b.Status != BatchStatus.Complete);
            if (nextBatch != null)
            {
                // assign next batch to start.
                SelectedBatch = nextBatch;
                // _migrationInProgress was already cleared by the completion handler, so this call
                // takes the start branch.
                this.StartStopMigration();
            }
        }



        /// <summary>
        /// A row passes only if each filter term appears, ignoring case, in its Id, export
        /// protocol, export location or import location text, and its status matches the selected
        /// one. With the terms "ews" and "42", both must be found, each in at least one field; with
        /// no terms, only the status test applies.
        /// </summary>
        private bool FilterCallback(object item)
        {
            var batch = (Batch)item;

            var idText = batch.Id.ToString();
            var exportProtocolText = batch.ExportProtocol.ToString();
            var exportLocationText = batch.ExportLocation.ToString();
            var importLocationText = batch.ImportLocation.ToString();

            var result = true;

            foreach (var filterTerm in this.BatchFilterTerms)
            {
                if (idText.IndexOf(filterTerm, StringComparison.CurrentCultureIgnoreCase) == -1 &&
                    exportProtocolText.IndexOf(filterTerm, StringComparison.CurrentCultureIgnoreCase) == -1 &&
                    exportLocationText.IndexOf(filterTerm, StringComparison.CurrentCultureIgnoreCase) == -1 &&
                    importLocationText.IndexOf(filterTerm, StringComparison.CurrentCultureIgnoreCase) == -1)
                {
                    result = false;
                    break;
                }
            }
            // apply status filter
            if (!string.Equals(this._selectedFilterStatus, "All status", StringComparison.OrdinalIgnoreCase))
            {
                if (!string.Equals(batch.Status.ToString(), this._selectedFilterStatus, StringComparison.OrdinalIgnoreCase))
                {
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Loads batches from the store and sets each progress bar from its saved counts. With 30
        /// new, 60 succeeded and 10 failed, a Complete batch shows 100 and an InProgress,
        /// Incomplete or Cancelled batch shows 70; other statuses show 0.
        /// </summary>
        private ObservableCollection<Batch> GetBatchList()
        {
            var batchList = _migrationStore.GetBatchList().ToList();

            // update the ui batch, this keeps checkboxes from being checked by default.
            for (int i = 0; i < batchList.Count; i++)
            {
                if (SelectedBatch != null &&
                    batchList[i].Id == SelectedBatch.Id)
                {
                    // Keeps the selected batch's object, with its live counts, in place of the
                    // stored copy.
                    batchList[i] = SelectedBatch;
                    // don't check by default.
                    batchList[i].IsSelectedForMigration = false;
                }
                // calculate migration total
                var total = batchList[i].NewItemsCount +
                            batchList[i].SucceededItemsCount +
                            batchList[i].FailedItemsCount;
                if (batchList[i].Status == BatchStatus.Complete)
                {
                    // should match status new count = verses total
                    // but show 100% complete when done.
                    batchList[i].ProgressBarStateValue = total;
                }
                else if (batchList[i].Status == BatchStatus.InProgress ||
                         batchList[i].Status == BatchStatus.Incomplete ||
                         batchList[i].Status == BatchStatus.Cancelled)
                {
                    batchList[i].ProgressBarStateValue = batchList[i].SucceededItemsCount +
                                                         batchList[i].FailedItemsCount;
                }
                else
                {
                    batchList[i].ProgressBarStateValue = 0;
                }
            }

            return new ObservableCollection<Batch>(batchList);
        }

        /// <summary>
        /// index is a position in Items.
        /// </summary>
        public void CheckBatch(int index, bool checkState)
        {
            Items[index].IsSelectedForMigration = checkState;
        }

        /// <summary>
        /// Rebinds the grid by setting Items to null and back, then selects the batch with the same
        /// Id again; this throws if SelectedBatch is null or its Id is no longer in Items.
        /// </summary>
        public void RefreshDataGrid()
        {
            var id = SelectedBatch.Id;
            var temp = Items;
            Items = null;
            Items = temp;
            SelectedBatch = Items.First(b => b.Id == id);
        }

        public void ResetToDefaultDataGrid()
        {
            // Replaces the collection, so a filter set on the old collection's default view does
            // not carry over until StartSearch runs again.
            Items = GetBatchList();
        }

        /// <summary>
        /// Counts over all Items, counting both Cancelled and Incomplete as incomplete.
        /// </summary>
        public void UpdateTotalBatchStatusUI()
        {
            EmailsNewCount = Items.Where(item => item.Status == BatchStatus.New).Count();
            EmailsProcessedCount = Items.Where(item => item.Status == BatchStatus.InProgress).Count();
            EmailsIncompleteCount = Items.Where(item => item.Status == BatchStatus.Cancelled ||
                                                        item.Status == BatchStatus.Incomplete).Count();
            EmailsCompleteCount = Items.Where(item => item.Status == BatchStatus.Complete).Count();
        }
        /// <summary>
        /// Resets the per-run email counts and the progress label; batch rows are left alone.
        /// </summary>
        public void ClearProgressElements()
        {
            ProgressLabelContent = "";
            EmailsToProcess = 0;
            EmailsSucceeded = 0;
            EmailsProcessed = 0;
            EmailsFailed = 0;
        }

        /// <summary>
        /// Splits on runs of whitespace: "  ews  42 " gives "ews" and "42"; whitespace-only text
        /// gives no terms.
        /// </summary>
        private void BuildBatchFilterTerms()
        {
            this._batchFilterTerms.Clear();

            string term = string.Empty;
            foreach (char character in BatchFilter)
            {
                if (char.IsWhiteSpace(character))
                {
                    if (term.Length > 0)
                    {
                        this._batchFilterTerms.Add(term);
                        term = string.Empty;
                    }
                }
                else
                {
                    term += character;
                }
            }

            if (term.Length > 0)
            {
                this._batchFilterTerms.Add(term);
            }
            this.OnPropertyChanged(nameof(this.BatchFilterTerms));
        }

        /// <summary>
        /// Puts FilterCallback on the collection's default view, re-evaluates every row, and
        /// recounts statuses over the rows that pass.
        /// </summary>
        private void StartSearch()
        {
            var view = CollectionViewSource.GetDefaultView(this.Items);
            view.Filter = this.FilterCallback;
            view.Refresh();

            // fix all counts
            var filteredResults = view.Cast<Batch>();
            EmailsNewCount = filteredResults.Where(item => item.Status == BatchStatus.New).Count();
            EmailsProcessedCount = filteredResults.Where(item => item.Status == BatchStatus.InProgress).Count();
            EmailsCompleteCount = filteredResults.Where(item => item.Status == BatchStatus.Complete).Count();
            // Unlike UpdateTotalBatchStatusUI, this count includes only Incomplete batches, not
            // Cancelled ones.
            EmailsIncompleteCount = filteredResults.Where(item => item.Status == BatchStatus.Incomplete).Count();
        }
        #endregion
    }
}
