/*
 * Backs the filing dialog by building one ranked list of locations, wrapping it in a
 * ListCollectionView, and serving the messenger notifications that the dialog's viewmodels send.
 * The list holds the sender-chosen location first (if any), then suggested locations, then the
 * other locations. Filing shows the attachments dialog when needed, writes every item kind inside
 * two nested database transactions, updates contact suggestion links and then closes the window.
 * Text filtering runs on background tasks that wait under a shared lock and hand view changes to
 * the window dispatcher. Scroll changes are throttled by a timer before the visible rows go to
 * location status retrieval, and collection changes are found by comparing collectionId plus stamp
 * strings read from the stores database.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Threading.Tasks;
using Pellenex.Diagnostics;
using Pellenex.ValvaRo.Collections.Utilities.IO;
using Pellenex.ValvaRo.Collections.Utilities.Locations;
using Pellenex.ValvaRo.Collections.Utilities.Model;
using Pellenex.ValvaRo.Collections.Workflow;
using Pellenex.ValvaRo.FilingUI.Behaviours;
using Pellenex.ValvaRo.FilingUI.Enums;
using Pellenex.ValvaRo.FilingUI.WPFNativeMethods;
using Pellenex.ValvaRo.FilingUI.ViewModels;
using Pellenex.ValvaRo.FilingUI.Views;
using ValvaRo.LocationsStatus.Utilities;
using Pellenex.ValvaRo.Locations;
using Pellenex.ValvaRo.StoresDb;
using Pellenex.Wpf.Behaviours;
using Pellenex.Wpf.Themes.CustomControls.MessageBox;
using MessageBox = Pellenex.Wpf.Themes.CustomControls.MessageBox.CustomMessageBox;
using ValvaRo.Common.Native;
using ValvaRo.Search;
using Pellenex.ValvaRo.FilingUI.Properties;

namespace Pellenex.ValvaRo.FilingUI.Model
{
    /// <summary> Provides utility methods for collections and locations and fed the data to the viewmodels</summary>
    public class FilingWindowUtilities : NotifyChange, IDisposable
    {
        /// <summary> A value indicating whether this instance is disposed.</summary>
        private bool disposed;

        /// <summary>The messages processor</summary>
        private MessagesProcessor messageProcessor;

        /// <summary>Options viewmodel</summary>
        private OptionsViewModel optionsViewmodel;

        /// <summary>Variable to communicate with statistics</summary>
        private Communicator communicator;

        /// <summary>Properties of filing window</summary>
        private FilingApplicationProperties filingWindowProperties;

        /// <summary>Filing dialog window</summary>
        private Window window;

        /// <summary>Filing dialog window</summary>
        private ListCollectionView view;

        /// <summary>Stores</summary>
        private Stores stores;

        /// <summary>Workflow services to communicate with the ui</summary>
        private WindowServices collectionLocationServices;

        /// <summary>Combined list of locations</summary>
        private List<FilingDialogLocation> combinedList;

        /// <summary>Stores one of the column names based on selected checkbox</summary>
        private ColumnNameFilter columnNameToFilterOn;

        /// <summary>Stores CollectionInfo display to confirm updates in realtime</summary>
        private IEnumerable<string> currentCollectionInfo;

        /// <summary>Timer to track end of scrolling</summary>
        private System.Timers.Timer scrollChangedTimer;

        /// <summary>Task to extract the visible items</summary>
        private Task getItemsTask;

        /// <summary>last saved newlocationid in registry</summary>
        private string storedNewLocationId = RegistryLocator.NewLocation;

        /// <summary>Object to hold the lock on refreshing the locations view</summary>
        private object locationsRefreshLock = new object();

        /// <summary>Holds the sleep time in ms for the filter to wait before starting search</summary>
        private static int sleepInterval = 1000;

        /// <summary>Holds the status of the text filter</summary>
        private string filterTextPreviousValue = string.Empty;

        /// <summary>Holds the status of the location status</summary>
        private string locationfilterPreviousValue = string.Empty;

        /// <summary>
        /// Object to hold the lock that provides the qr code filter function functionality
        /// </summary>
        private object filterLock = new object();

        /// <summary>
        /// Object to hold the lock that provides the filter locations function functionality
        /// </summary>
        private object filterLocationsLock = new object();

        /// <summary>Holds the Time in ms for which we should wait ScrollChanged event for registering ItemsInView</summary>
        private int scrollChangedInterval = 2000;

        /// <summary>
        /// Object to hold the locks for scroll changed task
        /// </summary>
        private object scrollChangedLockObject = new object();

        /// <summary>
        /// Flag to determine locations status feature flag is On or Off 
        /// </summary>
        private bool locationsStatusEnabled = true;

        /// <summary>
        /// Locations accessed inside collections window that is view before scroll change
        /// </summary>
        private List<FilingDialogLocation> iteminView = new List<FilingDialogLocation>();

        #region Constructors

        /// <summary>Initializes a new instance of the <see cref="FilingWindowUtilities" /> class.</summary>
        /// <param name="messageProcessor">The message processor.</param>
        /// <param name="optionsviewmodel">The optionsviewmodel.</param>
        /// <param name="communicator">The communicator.</param>
        /// <param name="filingWindowProperties">The filing window properties.</param>
        /// <param name="window">window.</param>
        public FilingWindowUtilities(MessagesProcessor messageProcessor, OptionsViewModel optionsviewmodel, Communicator communicator, FilingApplicationProperties filingWindowProperties, Window window)
        {
            // Dependencies are stored first because GenerateLocationsList reads the message
            // processor right away, so View exists before any messenger handler can run.
            this.messageProcessor = messageProcessor;
            this.optionsViewmodel = optionsviewmodel;
            this.communicator = communicator;
            this.filingWindowProperties = filingWindowProperties;
            this.window = window;

            // This Stores instance lives as long as the object, serves pin times and suggestion
            // removal, and is released in Dispose.
            this.stores = new Stores();

            // Builds combinedList, View and the collection snapshot (currentCollectionInfo) that
            // later refreshes compare against.
            this.GenerateLocationsList();
            this.RegisterCommunicatorMessages();

            // Copied once at construction, so later changes to the property do not switch status
            // retrieval on or off for this dialog.
            this.locationsStatusEnabled = this.filingWindowProperties.IsLocationsStatusEnabled;
            // The timer's 2000 ms interval is the throttle for scroll updates; Elapsed runs on a
            // thread-pool thread, which is why the handler and ScrollChanged share
            // scrollChangedLockObject.
            this.scrollChangedTimer = new System.Timers.Timer(this.scrollChangedInterval);
            scrollChangedTimer.Elapsed += ScrollChangedTimer_Elapsed;
        }
        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// Gets the list which can be filtered, sorted
        /// </summary>
        public ListCollectionView View
        {
            // Replaced wholesale (never mutated in place) by GenerateLocationsList and
            // OnLocationsFilterChanged; the text filter is then set on whatever instance is
            // current.
            get
            {
                return this.view;            }

            private set
            {
                // Raising PropertyChanged makes bindings switch to the new view; the new
                // ListCollectionView starts with no Filter of its own.
                this.view = value;
                this.OnPropertyChanged("View");
            }
        }

        /// <summary>
        /// Gets or sets the locations that are visible to user
        /// </summary>
        public List<FilingDialogLocation> ItemsInView
        {
            // Holds the rows last reported as visible in the grid, starting as an empty list.
            get
            {
                return this.iteminView;
            }

            set
            {
                // Except is a set difference, so the list is replaced only when the new range has
                // at least one location missing from the old one. Example: old [A,B,C], new [B,C]
                // gives an empty difference and nothing happens; new [C,D] contains D, so the list
                // is replaced and status retrieval starts.
                if (value.Except(this.iteminView).Count() > 0)
                {
                    this.iteminView = value;
                    //kicks off the retrieving of status for current items in view
                    if (this.locationsStatusEnabled)
                    {
                        // Status is requested only for the rows in view and only when the feature
                        // flag read in the constructor is on.
                        LocationStatusManager.StartRetrievingLocationStatus(this.iteminView);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the number of messages being filed
        /// </summary>
        public string NowSubject
        {
            get
            {
                // Reports the processor's message count as text for binding; ItemsSelected below
                // returns the same count.
                return this.messageProcessor.MessagesCount.ToString();
            }
        }

        /// <summary>
        /// Gets the number of selected items
        /// </summary>
        public string ItemsSelected
        {
            get
            {
                return this.messageProcessor.MessagesCount.ToString();
            }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>Dispose method override</summary>
        public void Dispose()
        {
            // SuppressFinalize stops a finalizer from running once managed resources have been
            // released here.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>Method to dispose the objects instantiated</summary>
        /// <param name="disposing">true to dispose the object</param>
        protected virtual void Dispose(bool disposing)
        {
            // The disposed flag makes repeat calls do nothing, but it is set only on the disposing
            // path.
            if (!this.disposed)
            {
                if (disposing)
                {
                    // Free other state (managed objects).
                    if (this.stores != null)
                    {
                        // Releases the long-lived Stores created in the constructor;
                        // UpdateSuggestedLocations makes and disposes its own instance.
                        this.stores.Dispose();
                    }

                    if (this.collectionLocationServices != null)
                    {
                        // collectionLocationServices is null until OpenSingleLocation has run, so
                        // this guard is needed.
                        this.collectionLocationServices.Dispose();
                    }

                    // Have now been disposed.
                    this.disposed = true;
                }
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>Method to register the messages that comes from inner viewmodels</summary>
        private void RegisterCommunicatorMessages()
        {
            // Each message key maps to one handler taking the message's object parameter. These
            // registrations are the only entry points from the viewmodels into the private methods
            // below.
            this.communicator.Messenger.Register(MediatorMessages.InvokeFileSelectedMessages, this.FileMessages);
            this.communicator.Messenger.Register(MediatorMessages.SetFileButtonText, this.SetFileButtonText);
            this.communicator.Messenger.Register(MediatorMessages.InvokeCloseWindow, this.CloseWindow);
            this.communicator.Messenger.Register(MediatorMessages.InvokeOpenSingleLocations, this.OpenSingleLocation);
            this.communicator.Messenger.Register(MediatorMessages.InvokeOpenLocationsTool, this.OpenLocationsTool);
            this.communicator.Messenger.Register(MediatorMessages.InvokeOpenLocations, this.OpenLocations);
            this.communicator.Messenger.Register(MediatorMessages.InvokeExploreFolder, this.Explore);
            this.communicator.Messenger.Register(MediatorMessages.InvokeFilterLocations, this.FilterLocations);
            this.communicator.Messenger.Register(MediatorMessages.InvokeSetLocationUsability, this.SetLocationUsability);
            this.communicator.Messenger.Register(MediatorMessages.InvokeWindowSourceInitialized, this.OnWindowSourceInitialized);
            this.communicator.Messenger.Register(MediatorMessages.InvokeDataGridRowDoubleClick, this.DataGridRowDoubleClick);
            this.communicator.Messenger.Register(MediatorMessages.InvokeDataGridLoaded, this.DataGridLoaded);
            this.communicator.Messenger.Register(MediatorMessages.InvokeDataGridGotKeyboardFocus, this.DataGridGotKeyboardFocus);
            this.communicator.Messenger.Register(MediatorMessages.InvokePreviewKeyDownCommand, this.DataGridPreviewKeyDown);
            this.communicator.Messenger.Register(MediatorMessages.InvokeRequestBringIntoView, this.StopAutoScrollOfDataGridColumns);
            this.communicator.Messenger.Register(MediatorMessages.InvokeRemoveFromSuggestedList, this.RemoveFromSuggestedList);
            this.communicator.Messenger.Register(MediatorMessages.InvokeHelpLink, this.OnHelpButtonClick);
            this.communicator.Messenger.Register(MediatorMessages.LocationsFilterChanged, this.OnLocationsFilterChanged);
            this.communicator.Messenger.Register(MediatorMessages.LocationsColumnFilterChanged, this.OnLocationsColumnFilterChanged);
            this.communicator.Messenger.Register(MediatorMessages.InvokeScrollChangedCommand, this.ScrollChanged);
            this.communicator.Messenger.Register(MediatorMessages.RaiseRefreshFilingLocations, this.RefreshAllFilingLocations);
        }

        /// <summary>
        /// Rebuilds combinedList and View from the location manager. With refreshLocations true,
        /// the manager reloads its data before filtering; callers that have just refreshed pass
        /// false.
        /// </summary>
        private void GenerateLocationsList(bool refreshLocations = false)
        {
            // Profile calls bracket the rebuild; the matching call is at the end of the method.
            ManagedAddInLogger.Instance.Profile();

            if (refreshLocations)
            {
                this.messageProcessor.FilingDialogLocationManager.Refresh();
            }

            // The manager filters before its sender, suggested and other lists are read below, so
            // those lists reflect this pass.
            this.messageProcessor.FilingDialogLocationManager.FilterLocations();
            
            //refresh the current info for collections
            this.currentCollectionInfo = this.LatestCollectionInfo();

            // locations to display = (list of all locations) + (suggested locations) + (sender specific).
            if (this.combinedList != null)
            {
                // The same list instance is reused, so a view still wrapping combinedList sees it
                // emptied and refilled. Views made by OnLocationsFilterChanged for subsets wrap
                // copies and are not affected.
                this.combinedList.Clear();
            }
            else
            {
                this.combinedList = new List<FilingDialogLocation>();
            }

            // Rank numbering starts at 0 when a sender-chosen location leads the list, otherwise
            // at 1. Example: sender S, suggested A and B, other C gives S=0, A=1, B=2, C=3;
            // without S it gives A=1, B=2, C=3.
            int rank = 1;
            if (this.messageProcessor.FilingDialogLocationManager.SenderChoosenLocation != null)
            {
                this.combinedList.Add(this.messageProcessor.FilingDialogLocationManager.SenderChoosenLocation);
                rank = 0;
            }

            this.combinedList.AddRange(this.messageProcessor.FilingDialogLocationManager.SuggestedLocations);
            this.combinedList.AddRange(this.messageProcessor.FilingDialogLocationManager.OtherLocations);
            
            
            // Post-increment hands each item the current rank and then moves on, following list
            // order.
            this.combinedList.ForEach(item => item.Rank = rank++);
            // Assigning through the property raises the change notification so the grid rebinds to
            // the rebuilt list.
            this.View = new ListCollectionView(this.combinedList);
            
            ManagedAddInLogger.Instance.Profile();
        }

        private bool ShouldAttachmentsDialogBeShown()
        {
            // True only when the messages carry attachments and the attachment option is neither
            // None nor All; any other option value needs the extra dialog.
            return this.messageProcessor.AttachmentFound && this.optionsViewmodel.DropDownList.AttachmentFilingSelectedValue != ValvaRo.CacheFiler.FileAttachmentOptions.None && this.optionsViewmodel.DropDownList.AttachmentFilingSelectedValue != ValvaRo.CacheFiler.FileAttachmentOptions.All;
        }

        private bool ShowAttachmentsDialog()
        {
            ManagedAddInLogger.Instance.Profile();

            // The window is built in code: DataContext is set before InitializeComponent so
            // bindings resolve against the attachments viewmodel from the start.
            AttachmentsWindow attachmentWindow = new AttachmentsWindow();

            // AttachmentsViewModel creation.
            AttachmentsViewModel attachmentsViewModel = new AttachmentsViewModel(this.messageProcessor, this.filingWindowProperties.SelectedLocationItem, this.communicator);

            // The viewmodel receives the single SelectedLocationItem, so this dialog works with
            // one location only.
            attachmentWindow.DataContext = attachmentsViewModel;
            attachmentWindow.InitializeComponent();
            // Owner ties the modal dialog to the filing window so it stays on top of it.
            attachmentWindow.Owner = this.window;
            attachmentWindow.ShowDialog();

            // If it's false, no need to continue with the filing process.
            bool result = Convert.ToBoolean(attachmentWindow.DialogResult, CultureInfo.CurrentCulture);

            // ShowDialog has already returned here; the window is closed and its viewmodel
            // disposed before the decision is returned.
            attachmentWindow.Close();

            attachmentsViewModel.Dispose();

            // DialogResult is a nullable bool and Convert.ToBoolean maps null to false, so closing
            // the dialog without a result cancels filing.
            return result;
        }

        /// <summary>
        /// Handler for the file command and for double-click filing; the parameter is never read,
        /// so callers may pass null.
        /// </summary>
        private void FileMessages(object parameter)
        {
            ManagedAddInLogger.Instance.Profile();
            List<string> selectedLocationGuid = null;

            // In multi-select mode every selected location's Guid is used; otherwise the list
            // holds just the single selected location's Guid.
            if (filingWindowProperties.IsMultiSelectMode)
            {
                selectedLocationGuid = this.filingWindowProperties.SelectedLocationItems.Select(location => location.Guid).ToList();
                // Feature usage is recorded only for multi-location filing.
                Common.Statistics.ValvaRo.Logger.AddFeatureUsage("FilingToMultipleLocations");
                ManagedAddInLogger.Instance.Log("Filing with multiple locations select mode", string.Empty, ReportLevelType.Info);
            }
            else
            {
                selectedLocationGuid = new List<string> { this.filingWindowProperties.SelectedLocationItem.Guid };
            }

            // Filing goes ahead by default; only the attachments dialog can cancel it, and then
            // the window stays open.
            bool shouldMessagesBeFiled = true;
            
            if (this.ShouldAttachmentsDialogBeShown())
            {
                 shouldMessagesBeFiled = this.ShowAttachmentsDialog();
            }

            if (shouldMessagesBeFiled)
            {
                try
                {
                    ValvaRo.CacheFiler.FilingOptions filingOptions = null;
                    // Multi-location filing forces the attachment option to None and ignores the
                    // dropdown choice; single-location filing uses the dropdown value.
                    if (this.filingWindowProperties.IsMultiSelectMode)
                    {
                        filingOptions = new ValvaRo.CacheFiler.FilingOptions(this.optionsViewmodel.OptionsPaneProperties.MarkReviewed, this.optionsViewmodel.OptionsPaneProperties.SendLinkSelectedValue, this.optionsViewmodel.AfterFilingOptionsList.AfterFilingSelectedValue, ValvaRo.CacheFiler.FileAttachmentOptions.None);
                    }
                    else
                    {
                        filingOptions = new ValvaRo.CacheFiler.FilingOptions(this.optionsViewmodel.OptionsPaneProperties.MarkReviewed, this.optionsViewmodel.OptionsPaneProperties.SendLinkSelectedValue, this.optionsViewmodel.AfterFilingOptionsList.AfterFilingSelectedValue, this.optionsViewmodel.DropDownList.AttachmentFilingSelectedValue);
                    }

                    // Read once here and passed down, so the reply setting is fixed for this
                    // filing run.
                    bool repliedToMessage = this.optionsViewmodel.OptionsPaneProperties.FileMessageBeingRepliedTo;

                    ManagedAddInLogger.Instance.Log("created FilingOptions", string.Empty, ReportLevelType.Info);

                    // The call's return is not used, so any effect lands on the passed
                    // filingOptions object before it is used.
                    FilingHelper.CalculateExtraOptionsFlags(filingOptions);

                    this.FileMessages(selectedLocationGuid, filingOptions, repliedToMessage);

                    // MessagesFiled is set only after the transactional filing below has returned
                    // without an exception.
                    this.filingWindowProperties.MessagesFiled = true;

                    // Suggestion links are written after filing, in their own Stores transaction,
                    // so they are not part of the filing transactions.
                    this.UpdateSuggestedLocations(selectedLocationGuid);
                    ManagedAddInLogger.Instance.Log("UpdatingSuggestedLocations", string.Join(", ", selectedLocationGuid.ToArray()), ReportLevelType.Info);

                    // A registered window message is broadcast once filing has finished.
                    global::ValvaRo.Common.Native.Wrappers.BroadcastRegisteredMessage("Pellenex-ValvaRo-Filer-CacheItems");
                    ManagedAddInLogger.Instance.Log("posted Pellenex-ValvaRo-Filer-CacheItems", string.Empty, ReportLevelType.Info);
                }
                catch (SQLiteException ex)
                {
                    // A busy database is reported to the user and logged, and the exception is
                    // swallowed. Any other SQLite error is logged and rethrown; other exception
                    // types are not caught here.
                    if (ex.ResultCode == SQLiteErrorCode.Busy)
                    {
                        CollectionsMessageBox.Show(Resources.WarningFileMessageDatabaseBusy, "Collections");
                        ManagedAddInLogger.Instance.Log("Unable to file messages (database busy)", ex, ReportLevelType.Error);
                    }
                    else
                    {
                        ManagedAddInLogger.Instance.Log("Unable to file messages (Unknown SQLiteException)", ex, ReportLevelType.Error);
                        throw;
                    }
                }
                finally
                {
                    // The finally block closes the window after every filing attempt, whether it
                    // succeeded, hit a busy database or is rethrowing.
                    CloseWindow(null);
                    ManagedAddInLogger.Instance.Log("ClosedWindow", string.Empty, ReportLevelType.Info);
                }
            }
        }
        /// <summary>
        /// Files every item kind to all given locations inside two nested transactions: the filer
        /// database outside and the item data database inside. The inner transaction commits first
        /// and the outer one last, so an exception from any File* call leaves both Commit calls
        /// unreached.
        /// </summary>
        private void FileMessages(List<string> locationGuids, ValvaRo.CacheFiler.FilingOptions filingOptions, bool repliedToMessage)
        {
            ManagedAddInLogger.Instance.Log("Filing messages with filing options to the location", string.Join(", ", locationGuids.ToArray()), ReportLevelType.Info);
            // One FilingProcessor and one cache Processor are shared by all five item kinds below.
            FilingProcessor filingProcessor = new FilingProcessor(this.messageProcessor);
            ValvaRo.CacheFiler.Processor cacheFilingProcessor = new ValvaRo.CacheFiler.Processor();
            using (var filerDbConnection = new ValvaRo.CacheFiler.FilerDb())
            {
                using (var filerDbTransaction = filerDbConnection.BeginTransaction())
                {
                    using (var itemDataDbConnection = new ValvaRo.CacheFiler.ItemDataDb())
                    {
                        using (var itemDataDbTransaction = itemDataDbConnection.BeginTransaction())
                        {
                            // Item kinds are filed in a fixed order (now, mail, report, meeting,
                            // appointment), each through both transactions; only now and mail
                            // items receive the reply flag.
                            filingProcessor.FileNowItems(filerDbTransaction, itemDataDbTransaction, this.messageProcessor.FilingNowItems, locationGuids, filingOptions, cacheFilingProcessor, repliedToMessage);

                            filingProcessor.FileMailItems(filerDbTransaction, itemDataDbTransaction, this.messageProcessor.FilingMailItems, locationGuids, filingOptions, cacheFilingProcessor, this.filingWindowProperties.IsFilingOnSend, repliedToMessage);

                            filingProcessor.FileReportItems(filerDbTransaction, itemDataDbTransaction, this.messageProcessor.FilingReportItems, locationGuids, filingOptions, cacheFilingProcessor, this.filingWindowProperties.IsFilingOnSend);

                            filingProcessor.FileMeetingItems(filerDbTransaction, itemDataDbTransaction, this.messageProcessor.FilingMeetingItems, locationGuids, filingOptions, cacheFilingProcessor, this.filingWindowProperties.IsFilingOnSend);

                            // Appointments get their own options: mark-reviewed off, after-filing
                            // None, with SendLink and the attachment option copied from the
                            // caller's options.
                            var nonAttachmentOptions = new ValvaRo.CacheFiler.FilingOptions(false, filingOptions.SendLink, ValvaRo.CacheFiler.AfterFilingOptions.None, filingOptions.AttachmentFilingOption);
                            // Flags are recalculated for the new options object because it was
                            // built from scratch instead of copied.
                            FilingHelper.CalculateExtraOptionsFlags(nonAttachmentOptions);
                            filingProcessor.FileAppointmentItems(filerDbTransaction, itemDataDbTransaction, this.messageProcessor.FilingAppointmentItems, locationGuids, nonAttachmentOptions, cacheFilingProcessor, this.filingWindowProperties.IsFilingOnSend);
                            ManagedAddInLogger.Instance.Log("FiledMesages", string.Empty, ReportLevelType.Info);
                            // Committing the item data transaction first means the filer
                            // transaction is still open if this commit throws.
                            itemDataDbTransaction.Commit();
                        }
                    }

                    // Reached only after the inner using block has finished without an exception.
                    filerDbTransaction.Commit();
                }
            }
        }

        /// <summary> Updates the suggested locations for the selected email contacts.</summary>
        private void UpdateSuggestedLocations(List<string> selectedLocationGuid)
        {
            // Links each contact to each filed location in one transaction. Example: 2 contacts
            // and 3 locations make 6 UpdateContactEmailStoresLink calls and a single Commit.
            ManagedAddInLogger.Instance.Profile();
            // A short-lived Stores instance is used here, separate from the long-lived one that
            // Dispose releases.
            using (var stores = new Stores())
            {
                using (var storeConnection = stores.BeginTransaction())
                {
                    foreach (var senderEmail in this.messageProcessor.ContactsForSuggestedLocations)
                    {
                        foreach (var locationGuid in selectedLocationGuid)
                        {
                            Stores.UpdateContactEmailStoresLink(storeConnection, senderEmail, string.Empty, locationGuid);
                        }
                    }

                    // No commit happens if a link update throws, and the using blocks then dispose
                    // the transaction and store.
                    storeConnection.Commit();
                }
            }
        }

        /// <summary>
        /// Sets the button text.
        /// </summary>
        /// <param name="parameter">parameter</param>
        private void SetFileButtonText(object parameter)
        {
            // The trailing "..." appears exactly when filing will first open the attachments
            // dialog; the "Send &" prefix follows whether filing happens on send.
            if (this.ShouldAttachmentsDialogBeShown())
            {
                filingWindowProperties.FileButtonText = filingWindowProperties.IsFilingOnSend ? "Send & File..." : "File...";
            }
            else
            {
                this.filingWindowProperties.FileButtonText = this.filingWindowProperties.IsFilingOnSend ? "Send & File" : "File";
            }
        }

        /// <summary>
        /// Closes the window.
        /// </summary>
        /// <param name="parameter">parameter</param>
        private void CloseWindow(object parameter)
        {
            // DialogResult is set only when not filing from a conversation. In WPF, setting
            // DialogResult on a window shown with ShowDialog also closes it.
            if (!filingWindowProperties.IsFilingOnConversation)
            {
                this.window.DialogResult = true;
            }

            // Registry values are saved through the messenger before the window closes, while the
            // viewmodels still hold the dialog's settings.
            this.communicator.Messenger.NotifyColleagues(MediatorMessages.RaiseSetValuesInRegistry, null);
            this.window.Close();
        }

        /// <summary>
        /// Method to Invoke Open locations functionality
        /// </summary>
        /// <param name="parameter">parameter</param>
        private void OpenLocations(object parameter)
        {
            // The Locations tool sits in the x86 folder of the installation directory; nothing is
            // launched when no location is selected.
            string locationsToolExePath = Path.Combine(Common.Locations.Locator.InstallationDirectory, "x86", "ValvaRo.Collections.exe");
            FilingDialogLocation selectedLocation = this.filingWindowProperties.SelectedLocationItem;
            if (selectedLocation != null)
            {
                try
                {
                    // Both the collection path and the Guid pass through the sanitizer before
                    // being placed on a command line.
                    var sanitizedCollectionPath = Common.Utilities.ProcessSanitizer.SanitizeFilePath(selectedLocation.CollectionPath, nameof(selectedLocation.CollectionPath));
                    var sanitizedLocationGuid = Common.Utilities.ProcessSanitizer.SanitizeArgument(selectedLocation.Guid, nameof(selectedLocation.Guid));
                    // The collection path is quoted and the Guid follows after a space. Example:
                    // path C:\Col\a.col and Guid g give the arguments "C:\Col\a.col" g.
                    var arguments = "\"" + sanitizedCollectionPath + "\" " + sanitizedLocationGuid;
                    var sanitizedExePath = Common.Utilities.ProcessSanitizer.SanitizeFilePath(locationsToolExePath, nameof(locationsToolExePath));
                    // UseShellExecute false starts the executable directly instead of through the
                    // shell.
                    Process.Start(new ProcessStartInfo { FileName = sanitizedExePath, Arguments = arguments, UseShellExecute = false });
                }
                catch (Win32Exception ex)
                {
                    // A launch failure logs both paths and shows the executable path to the user.
                    string error = "Unable to launch the Locations tool." + "\nCollection Path: " + selectedLocation.CollectionPath + "\nLocations Executable Path: " + locationsToolExePath;
                    ManagedAddInLogger.Instance.Log(error, ex, ReportLevelType.Error);
                    System.Windows.MessageBox.Show(Resources.ErrorUnabletoLaunchLoctionsTool + "\n" + locationsToolExePath, "ValvaRo");
                }
                catch (ArgumentException ex)
                {
                    // ArgumentException and SecurityException cover sanitizer rejections; both are
                    // logged as warnings, unlike launch failures, which are logged as errors.
                    ManagedAddInLogger.Instance.Log("Path validation failed in OpenLocations", ex, ReportLevelType.Warning);
                    System.Windows.MessageBox.Show(ex.Message, "ValvaRo");
                }
                catch (System.Security.SecurityException ex)
                {
                    ManagedAddInLogger.Instance.Log("Path blocked by security validation in OpenLocations", ex, ReportLevelType.Warning);
                    System.Windows.MessageBox.Show("The file path contains content that cannot be opened for security reasons.", "ValvaRo");
                }
            }
        }

        /// <summary>
        /// Method to Invoke Open locations functionality
        /// </summary>
        /// <param name="parameter">parameter</param>
        private void OpenLocationsTool(object parameter)
        {
            // Opens the Locations tool with no arguments, using the same executable path as
            // OpenLocations.
            string locationsToolExePath = Path.Combine(Common.Locations.Locator.InstallationDirectory, "x86", "ValvaRo.Collections.exe");
            var sanitizedExePath = Common.Utilities.ProcessSanitizer.SanitizeFilePath(locationsToolExePath, nameof(locationsToolExePath));

            // Only Win32Exception from the launch is handled here; the sanitizer call runs before
            // the try.
            try
            {
                Process.Start(new ProcessStartInfo { FileName = sanitizedExePath, UseShellExecute = false });
            }
            catch (Win32Exception ex)
            {
                string error = "Unable to launch the Locations tool." + "\nLocations Executable Path: " + locationsToolExePath;
                ManagedAddInLogger.Instance.Log(error, ex, ReportLevelType.Error);
                System.Windows.MessageBox.Show(Resources.ErrorUnabletoLaunchLoctionsTool + "\n" + locationsToolExePath, "ValvaRo");
            }
        }

        /// <summary>
        /// Method to call new single location userinterface
        /// </summary>
        /// <param name="parameter">parameter</param>
        private void OpenSingleLocation(object parameter)
        {
            // A new WindowServices replaces the field on each call, and Dispose releases whichever
            // instance is current.
            this.collectionLocationServices = new WindowServices();

            // The handler is subscribed before the window is shown so locations added in it are
            // seen.
            this.collectionLocationServices.LocationsAdded += this.CollectionLocationServices_LocationsAdded;
            this.collectionLocationServices.ShowSingleLocationWindow(string.Empty, false, RegistryLocator.LastUsedCollection, false, true, this.window);
        }

        /// <summary>
        /// Handles the locations added event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="eve">The <see cref="EditableLocationEventArgs" /> instance containing the event data.</param>
        private void CollectionLocationServices_LocationsAdded(object sender, EditableLocationEventArgs eve)
        {
            // Saves the added location to its collection, then polls for it to appear in the
            // location list so it can be selected.
            ManagedAddInLogger.Instance.Log("CollectionLocationServices", "LocationsAdded event handler", ReportLevelType.Info);
            string collectionPath = eve.Collection;
            try
            {
                // The write happens first; the exception handlers below report failures of this
                // call and of the polling.
                this.collectionLocationServices.Add(collectionPath, eve.Item, eve.CollectionType);

                // Take out the newly added location from the list and try identifying a location with this guid for 4 seconds
                var newlyAddedLocationId = eve.Item.GetEnumerator();
                newlyAddedLocationId.MoveNext();
                string newLocationGuid = newlyAddedLocationId.Current.Id;
                // Polls up to 10 times with a 400 ms pause each, so at most 4 seconds, and stops
                // at the first match. Each attempt refreshes the location manager, and
                // Thread.Sleep blocks the calling thread for the whole wait.
                for (int i = 0; i < 10; i++)
                {
                    Thread.Sleep(400);
                    if (this.IdentifyNewLocation(newLocationGuid))
                    {
                        // Recording the Guid lets SelectIfNewLocationAdded skip a location that
                        // has already been selected here.
                        this.storedNewLocationId = newLocationGuid;
                        break;
                    }
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                // Each failure type gets its own log entry and message box, and no exception
                // leaves the handler.
                ManagedAddInLogger.Instance.Log("UnauthorizedAccessException occurred while adding location to collection", ex, ReportLevelType.Error);
                CollectionsMessageBox.Show($"{Resources.WarningPermissionToSave} \"{collectionPath}\".", "Collections");
            }
            catch (DuplicateFoundException ex)
            {
                ManagedAddInLogger.Instance.Log("Duplicate found on closing", ex, ReportLevelType.Error);
                CollectionsMessageBox.Show("Duplicates not allowed.", "Collections");
            }
            catch (Exception ex)
            {
                ManagedAddInLogger.Instance.Log("Unknown exception occurred while writing collection file", ex, ReportLevelType.Error);
                CollectionsMessageBox.Show($"{Resources.WarningUnknownErrorToSave} \"{collectionPath}\". \n{"Message: " + ex.Message}", "Collections");
            }
        }

        /// <summary>
        /// Examines if the new location has been added. If yes, this selects the new location.
        /// </summary>
        /// <param name="newLocationId">contains the location id of the recently added one, to be checked among search results</param>
        /// <returns>returns if the newly added location has been identified in the locations list</returns>
        private bool IdentifyNewLocation(string newLocationId)
        {
            // Returns true only when the Guid is found among all locations and SelectNewLocation
            // then also finds and selects it.
            bool flagToIndicateFoundLocation = false;

            //refresh the locations information to ensure results are upto date
            this.messageProcessor.FilingDialogLocationManager.Refresh();

            // Linear search with case-insensitive Guid comparison over every location the manager
            // now holds.
            foreach (FilingDialogLocation filingDialogLocation in this.messageProcessor.FilingDialogLocationManager.AllLocations)
            {
                if (filingDialogLocation.Guid.Equals(newLocationId, StringComparison.OrdinalIgnoreCase))
                {
                    flagToIndicateFoundLocation = this.SelectNewLocation(newLocationId);
                    break;
                }
            }

            return flagToIndicateFoundLocation;
        }

        /// <summary>
        /// Rebuilds the list, finds the location by Guid in the new View and makes it the selected
        /// item, clearing filters so it can be shown.
        /// </summary>
        private bool SelectNewLocation(string newLocationId)
        {
            bool foundLocation = false;

            // A null or empty Guid returns false without rebuilding the list.
            if (string.IsNullOrEmpty(newLocationId))
            {
                return foundLocation;
            }

            // No refresh flag is passed because IdentifyNewLocation has just refreshed the
            // manager.
            this.GenerateLocationsList();

            // find the location
            FilingDialogLocation selectedLocation = null;
            // The freshly built View has no filter yet, so every location in combinedList is
            // searched.
            foreach (FilingDialogLocation location in this.View)
            {
                if (location.Guid.Equals(newLocationId, StringComparison.OrdinalIgnoreCase))
                {
                    selectedLocation = location;
                    foundLocation = true;
                    break;
                }
            }

            if (foundLocation)
            {
                //switch the filter criteria to 'All locations' if the new location is not present in the current filtered list
                if (!string.IsNullOrEmpty(this.filingWindowProperties.FilterText))
                {
                    // Clearing the filter text and switching to "All locations" ensures the
                    // selected location is not hidden by an earlier filter.
                    this.filingWindowProperties.FilterText = string.Empty;
                }

                if (!this.filingWindowProperties.LocationsFilterSelectedItem.Equals("All locations", StringComparison.OrdinalIgnoreCase))
                {
                    this.filingWindowProperties.LocationsFilterSelectedItem = "All locations";
                }

                //set the selected item property to selected location, so datagrid and buttons can select item
                this.filingWindowProperties.SelectedLocationItem = selectedLocation;
            }

            // False when the location is in the manager's data but not in the rebuilt list.
            return foundLocation;
        }

        /// <summary>
        /// Opens the selected location's target in the shell. Each protocol has its own branch, and
        /// a missing local folder falls back to its nearest existing parent after asking the user.
        /// </summary>
        private void Explore(object parameter)
        {
            // With no selection or an empty path, the "not valid" warning is shown.
            if (this.filingWindowProperties.SelectedLocationItem != null &&
                !(string.IsNullOrEmpty(this.filingWindowProperties.SelectedLocationItem.Path)))
            {
                var folderPath = this.filingWindowProperties.SelectedLocationItem.Path;
                var protocol = this.filingWindowProperties.SelectedLocationItem.Protocol;
                bool exist = true;
                // For this protocol the path is treated as a web address: trailing backslashes are
                // removed and only an http or https URL is opened.
                if (protocol.Equals("SharePoint", StringComparison.OrdinalIgnoreCase))
                {
                    folderPath = folderPath.TrimEnd('\\');
                    string validatedUrl;
                    try
                    {
                        // Validate SharePoint URL scheme (http/https)
                        validatedUrl = Common.Utilities.UriValidator.ValidateHttpUrl(folderPath, "url");
                    }
                    catch (ArgumentException)
                    {
                        ManagedAddInLogger.Instance.Log("Explore rejected invalid SharePoint URL", folderPath, ReportLevelType.Warning);
                        // A rejected URL is only logged; no message box is shown in this branch.
                        return;
                    }
                    Process.Start(new ProcessStartInfo { FileName = validatedUrl, UseShellExecute = true });
                    return;
                }
                else if (protocol.Equals("Json", StringComparison.OrdinalIgnoreCase))
                {
                    //remove the \ in the path (stored locations will have filen as C:\\Locations\\ hence need to be removed)
                    folderPath = folderPath.TrimEnd('\\');
                    try
                    {
                        // The protocol name and a colon are prefixed to the path to resolve the
                        // location, and the result may be a web URL or a local path.
                        var jsonlocation = Common.Utilities.JsonLocation.GetLocationFromPath(protocol + ":" + folderPath);
                        var path = jsonlocation.GetFullPath();
                        // Validate the resolved path - could be HTTP or local file path
                        string sanitizedPath;
                        // Only absolute http or https URIs go through the URL validator; anything
                        // else goes through the file path sanitizer.
                        if (Uri.TryCreate(path, UriKind.Absolute, out Uri parsedUri) &&
                            (parsedUri.Scheme == Uri.UriSchemeHttp || parsedUri.Scheme == Uri.UriSchemeHttps))
                        {
                            sanitizedPath = Common.Utilities.UriValidator.ValidateHttpUrl(path, nameof(path));
                        }
                        else
                        {
                            sanitizedPath = Common.Utilities.ProcessSanitizer.SanitizeFilePath(path, nameof(path));
                        }
                        Process.Start(new ProcessStartInfo { FileName = sanitizedPath, UseShellExecute = true });
                    }
                    catch (Exception ex) when (ex is ArgumentException || ex is System.Security.SecurityException || ex is Win32Exception)
                    {
                        ManagedAddInLogger.Instance.Log("Unable to open Json location in Explore", ex, ReportLevelType.Warning);
                        MessageBox.Show("The specified path is not valid. Please check the path.", "ValvaRo", MessageBoxIcon.Warning);
                    }
                    // The Json branch always returns here, so the folder-walking code below
                    // applies only to other protocols.
                    return;
                }
                else if (!(Directory.Exists(folderPath)))
                {
                    // Directory does not exist; walk up parent chain using DirectoryInfo
                    do
                    {
                        // Walks up the parent chain until a folder exists. Example: C:\A\B\C
                        // missing, C:\A\B missing, C:\A present ends the loop with folderPath
                        // C:\A. Reaching a root with no parent sets exist to false.
                        try
                        {
                            DirectoryInfo dirInfo = new DirectoryInfo(folderPath);
                            if (dirInfo != null && dirInfo.Parent != null)
                            {
                                folderPath = dirInfo.Parent.FullName;
                            }
                            else
                            {
                                exist = false;
                                break;
                            }
                        }
                        catch (ArgumentException)
                        {
                            // Invalid path characters
                            exist = false;
                            break;
                        }
                    }
                    while (!(string.IsNullOrEmpty(folderPath)) && !(Directory.Exists(folderPath)));
                   
                }
                if (exist)
                {
                    try
                    {
                        bool res = true;

                        // An exact string comparison decides whether the user is asked; a folder
                        // that existed as given opens without a prompt.
                        if (this.filingWindowProperties.SelectedLocationItem.Path != folderPath)
                        {
                            res = MessageBox.Show(string.Format(CultureInfo.CurrentCulture, "The specified folder is not avialable. The following parent folder is available \"{0}\". Do you want to open it?", folderPath), MessageBoxButton.YesNo, "ValvaRo", MessageBoxIcon.Warning);
                        }
                        if (res)
                        {
                            var sanitizedFolderPath = Common.Utilities.ProcessSanitizer.SanitizeFilePath(folderPath, "path");
                            // The folder is opened through the shell after the chosen path is
                            // sanitized.
                            Process.Start(new ProcessStartInfo { FileName = sanitizedFolderPath, UseShellExecute = true });
                        }
                    }
                    catch (Win32Exception)
                    {
                        MessageBox.Show("The specified path is not valid. Please check the path.", "ValvaRo", MessageBoxIcon.Warning);
                    }
                }
                else
                {
                    MessageBox.Show("The specified path is not valid. Please check the path.", "ValvaRo", MessageBoxIcon.Warning);
                }
            }
            else
            {
                MessageBox.Show("The specified path is not valid. Please check the path.", "ValvaRo", MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Runs Filter on a new task so the UI thread is not held during the wait; the lock covers
        /// only creating and starting the task. The parameter must be a boxed bool.
        /// </summary>
        private void FilterLocations(object checkForModifications)
        {
            lock (filterLocationsLock)
            {
                Task task = new Task(() => this.Filter((bool)checkForModifications));
                task.Start();
            }
        }

        /// <summary>
        /// Applies the current filter text to View. All calls queue on filterLock and each waits
        /// one second while holding it, so quick successive keystrokes mostly reach one real filter
        /// pass.
        /// </summary>
        private void Filter(bool checkForModifications)
        {
            ListCollectionView allLocationsView;
            string[] tokens;

            lock (filterLock)
            {
                //sleep current thread for inteval, so if any new requests are made to filter (due to user typing more), they are handled
                Thread.Sleep(sleepInterval);

                // The view current at this moment is captured; a view created later by
                // OnLocationsFilterChanged gets its own filter call.
                allLocationsView = this.View;

                //skip filtering if text has not changed (on user changing the column selection alone) to improve performance
                if (checkForModifications && this.filterTextPreviousValue.Equals(this.filingWindowProperties.FilterText))
                {
                    return;
                }

                this.filterTextPreviousValue = this.filingWindowProperties.FilterText;
                // A null separator array splits on whitespace and empty entries are dropped.
                // Example: "  tax  north " gives ["tax", "north"].
                tokens = this.filingWindowProperties.FilterText.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);

                // Clear the existing filter.
                if (allLocationsView != null)
                {
                    // The Filter is set on the dispatcher because the view is bound to the UI; the
                    // tokens array is captured by the predicate.
                    this.window.Dispatcher.BeginInvoke(new Action(() => allLocationsView.Filter = item => { return this.CheckForMatchInLocation(item, tokens); }));
                }

                // To select and Highlight the first item 
                if (!allLocationsView.IsEmpty)
                {
                    // Dispatcher calls run in the order queued, so the filter is applied, then the
                    // first item becomes current, then it becomes the selected location.
                    this.window.Dispatcher.BeginInvoke(new Action(() => allLocationsView.MoveCurrentToFirst()));
                    this.window.Dispatcher.BeginInvoke(new Action(() => this.filingWindowProperties.SelectedLocationItem = allLocationsView.CurrentItem as FilingDialogLocation));
                }
            }
        }

        //method that returns a bool to see if filtering can be done on that property(kept for adding more properties in the future)
        private bool CheckForMatchInLocation(object item, string[] tokens)
        {
            // With no tokens every item matches, which clears the filter.
            if (tokens.Count() >= 1)
            {
                FilingDialogLocation filingLocation = item as FilingDialogLocation;
                bool result = false;
                // Every token must match (logical AND), and the loop stops at the first failure.
                // Comparison is an invariant uppercase substring test. Example with column All:
                // tokens "tax" and "north" match a location whose description contains "Tax" and
                // whose path contains "north".
                foreach (string token in tokens)
                {
                    var tokenUpper = token.ToUpperInvariant();
                    // If columnNameToFilterOn matches none of the four cases, result stays false
                    // and the item is hidden.
                    switch (this.columnNameToFilterOn)
                    {
                        case ColumnNameFilter.All:
                            result = filingLocation.Path.ToUpper(CultureInfo.InvariantCulture).Contains(tokenUpper) || filingLocation.Description.ToUpper(CultureInfo.InvariantCulture).Contains(tokenUpper) || filingLocation.Collection.ToUpper(CultureInfo.InvariantCulture).Contains(tokenUpper);
                            break;
                        case ColumnNameFilter.Collection:
                            result = filingLocation.Collection.ToUpper(CultureInfo.InvariantCulture).Contains(tokenUpper);
                            break;
                        case ColumnNameFilter.Description:
                            result = filingLocation.Description.ToUpper(CultureInfo.InvariantCulture).Contains(tokenUpper);
                            break;
                        case ColumnNameFilter.Path:
                            result = filingLocation.Path.ToUpper(CultureInfo.InvariantCulture).Contains(tokenUpper);
                            break;
                    }

                    if (result == false)
                    {
                        break;
                    }
                }

                return result;
            }

            return true;
        }

        /// <summary>
        /// Pins or unpins the selected locations, reloads their last-used times from the stores,
        /// then asks the viewmodels to refresh.
        /// </summary>
        private void SetLocationUsability(object parameter)
        {
            if (this.filingWindowProperties.SelectedLocationItem == null)
            {
                return;
            }

            if (this.filingWindowProperties.IsMultiSelectMode)
            {
                // In multi-select mode the direction comes from the primary selected item alone: a
                // used item unpins every selected location, an unused one pins them all, so mixed
                // selections become uniform.
                var isPinOperation = !this.filingWindowProperties.SelectedLocationItem.Used;
                foreach (var location in this.filingWindowProperties.SelectedLocationItems)
                {
                    if (isPinOperation)
                    {
                        location.Pin();
                    }
                    else
                    {
                        location.Unpin();
                    }

                    // LastUsedTime is read back from the stores after each pin change so the row
                    // shows the stored value.
                    location.LastUsedTime = this.stores.GetLocationLastUsedTime(location.Guid);
                }
            }
            else
            {
                // Possibly used the keyboard shortcut. Invert the current usability.
                if (this.filingWindowProperties.SelectedLocationItem.Used)
                {
                    this.filingWindowProperties.SelectedLocationItem.Unpin();
                }
                else
                {
                    this.filingWindowProperties.SelectedLocationItem.Pin();
                }

                this.filingWindowProperties.SelectedLocationItem.LastUsedTime = this.stores.GetLocationLastUsedTime(this.filingWindowProperties.SelectedLocationItem.Guid);
            }

            this.RefreshLocationsOnStatusChange();
        }

        private void OnWindowSourceInitialized(object parameter)
        {
            // Runs on SourceInitialized because the window handle the native call needs exists
            // from that point on.
            this.window.HideMinimizeAndMaximizeButtons();
        }

        private void DataGridRowDoubleClick(object parameter)
        {
            // Double-click filing is ignored in multi-select mode, with only a log entry.
            if (filingWindowProperties.IsMultiSelectMode)
            {
                ManagedAddInLogger.Instance.Log("Double click filing is disabled in multiple locations select mode", string.Empty, ReportLevelType.Info);
                return;
            }

            ManagedAddInLogger.Instance.Log("Double click filing", string.Empty, ReportLevelType.Info);

            // Only do something if we've click on an actual DataGridCell
            if (Behaviours.VisualTreeFinder.FindParentControl<DataGridCell>((parameter as MouseButtonEventArgs).OriginalSource as DependencyObject) != null)
            {
                this.FileMessages(null);
            }
        }

        private void DataGridLoaded(object parameter)
        {
            // When the grid loads, the column-1 cell of the first row receives focus and the first
            // visible range is reported.
            DataGrid dgr = (parameter as RoutedEventArgs).Source as DataGrid;
            if (dgr != null)
            {
                DataGridRow dataGridRow = dgr.ItemContainerGenerator.ContainerFromIndex(0) as DataGridRow;
                if (dataGridRow != null)
                {
                    // Column index 1 is the cell that takes focus in the first row.
                    DataGridCell dgc = this.GetCell(dgr, dataGridRow, 1);
                    if (dgc != null)
                    {
                        // Preselect the name column
                        DataGridCellInfo row = new DataGridCellInfo(dgc);
                        dgc.Focus();
                    }
                }

                //get Current screen items
                var scrollViewer = FindVisualChild<ScrollViewer>(dgr);
                // Offsets are truncated to ints and used as row indices, which holds when the grid
                // scrolls by item. Example: offset 0 and viewport 15 give rows 0 to 14.
                int firstRow = (int)scrollViewer.VerticalOffset;
                int lastRow = (int)scrollViewer.VerticalOffset + (int)scrollViewer.ViewportHeight;
                this.GetItemsInView(dgr, firstRow, lastRow);
            }
        }

        private void DataGridGotKeyboardFocus(object parameter)
        {
            KeyboardFocusChangedEventArgs keyArgs = parameter as KeyboardFocusChangedEventArgs;
            DataGrid senderDataGrid = keyArgs.Source as DataGrid;
            // Acts only when focus lands on the grid itself or enters a cell from outside the
            // cells, so moving between cells is left alone.
            if (keyArgs.NewFocus is DataGrid || (keyArgs.NewFocus is DataGridCell && !(keyArgs.OldFocus is DataGridCell)))
            {
                if (senderDataGrid.Items.Count > 0)
                {
                    DataGridCell dataGridCell = null;
                    // Without a selection, the first item is selected, but only when its row and
                    // column-1 cell are already generated.
                    if (senderDataGrid.SelectedItem == null)
                    {
                        DataGridRow dataGridRow = (DataGridRow)senderDataGrid.ItemContainerGenerator.ContainerFromIndex(0);
                        if (dataGridRow != null)
                        {
                            dataGridCell = this.GetCell(dataGridRow, 1);
                            if (dataGridCell != null)
                            {
                                senderDataGrid.SelectedItem = senderDataGrid.Items[0];
                            }
                        }
                    }
                    else
                    {
                        DataGridRow dataGridRow = (DataGridRow)senderDataGrid.ItemContainerGenerator.ContainerFromItem(senderDataGrid.SelectedItem);
                        if (dataGridRow != null)
                        {
                            dataGridCell = this.GetCell(dataGridRow, 1);
                        }
                    }

                    if (dataGridCell != null)
                    {
                        // Setting the focused element in the grid's focus scope makes the column-1
                        // cell the target of logical focus.
                        FocusManager.SetFocusedElement(senderDataGrid, dataGridCell);
                    }
                }
            }
        }

        private void DataGridPreviewKeyDown(object parameter)
        {
            KeyEventArgs ke = parameter as KeyEventArgs;
            DataGrid senderDataGrid = ke.Source as DataGrid;

            // Tab and Shift+Tab move focus out of the grid instead of between cells, and Handled
            // stops the grid's own Tab handling. The modifier test is exact, so Ctrl+Shift+Tab
            // falls to the Tab branch and moves forward.
            if (Keyboard.Modifiers == ModifierKeys.Shift && ke.Key == Key.Tab)
            {
                senderDataGrid.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                ke.Handled = true;
            }
            else if (ke.Key == Key.Tab)
            {
                senderDataGrid.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                ke.Handled = true;
            }
        }

        /// <summary>
        /// Returns null when the cell at columnIndex has not been generated, for example under
        /// virtualization.
        /// </summary>
        private DataGridCell GetCell(DataGridRow rowContainer, int columnIndex)
        {
            var presenter = this.FindVisualChild<System.Windows.Controls.Primitives.DataGridCellsPresenter>(rowContainer);
            return presenter.ItemContainerGenerator.ContainerFromIndex(columnIndex) as DataGridCell;
        }

        /// <summary>
        /// Returns the cell at column, trying once more after scrolling it into view if it has not
        /// been generated yet.
        /// </summary>
        private DataGridCell GetCell(DataGrid dataGrid, DataGridRow rowContainer, int column)
        {
            if (rowContainer != null)
            {
                var presenter = this.FindVisualChild<System.Windows.Controls.Primitives.DataGridCellsPresenter>(rowContainer);

                // try to get the cell but it may possibly be virtualized
                if (presenter == null)
                {
                    presenter = this.FindVisualChild<System.Windows.Controls.Primitives.DataGridCellsPresenter>(rowContainer);
                }

                if (presenter != null)
                {
                    DataGridCell cell = presenter.ItemContainerGenerator.ContainerFromIndex(column) as DataGridCell;

                    // A cell not yet generated is brought into view and looked up again; it may
                    // still be null.
                    if (cell == null)
                    {
                        // now try to bring into view and retreive the cell
                        dataGrid.ScrollIntoView(rowContainer, dataGrid.Columns[column]);
                        cell = presenter.ItemContainerGenerator.ContainerFromIndex(column) as DataGridCell;
                    }

                    return cell;
                }
            }

            return null;
        }

        /// <summary>
        /// Depth-first search: each child is tested and then searched fully before the next
        /// sibling, so the first match in that order is returned, or null when none exists.
        /// </summary>
        private T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is T)
                {
                    return (T)child;
                }
                else
                {
                    T childOfChild = FindVisualChild<T>(child);
                    if (childOfChild != null)
                    {
                        return childOfChild;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Marking RequestBringIntoView handled for cells stops the grid from scrolling sideways to
        /// show a focused or clicked cell.
        /// </summary>
        private void StopAutoScrollOfDataGridColumns(object parameter)
        {
            RequestBringIntoViewEventArgs e = parameter as RequestBringIntoViewEventArgs;
            if (e != null && e.OriginalSource is DataGridCell)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Removes the selected locations from the suggestions for the current contacts, then
        /// rebuilds the list and notifies the viewmodels.
        /// </summary>
        private void RemoveFromSuggestedList(object parameter)
        {
            try
            {
                if (this.filingWindowProperties.IsMultiSelectMode)
                {
                    foreach (var location in this.filingWindowProperties.SelectedLocationItems)
                    {
                        // In multi-select mode each selected location's suggestion is removed for
                        // the same contact set.
                        stores.RemoveSuggestion(location.Guid, this.messageProcessor.ContactsForSuggestedLocations);
                    }
                }
                else
                {
                    FilingDialogLocation selectedLocation = this.filingWindowProperties.SelectedLocationItem;

                    if (selectedLocation != null)
                    {
                        this.stores.RemoveSuggestion(selectedLocation.Guid, this.messageProcessor.ContactsForSuggestedLocations);
                    }
                }

                // The manager is refreshed here, so GenerateLocationsList runs without its own
                // refresh.
                this.messageProcessor.FilingDialogLocationManager.Refresh();
                this.GenerateLocationsList();
                this.RefreshLocationsOnStatusChange();
            }
            catch (Exception ex)
            {
                // Any failure is only logged and the dialog stays as it was.
                ManagedAddInLogger.Instance.Log("Problem in removing suggestion", ex, ReportLevelType.Error);
            }
        }

        /// <summary>
        /// Opens the help topic for the filing dialog by its topic key.
        /// </summary>
        private void OnHelpButtonClick(object parameter)
        {
            Common.Menu.Invoke.OpenHelpTopicLink("h_filing_dialog");
        }

        private void OnLocationsFilterChanged(object parameter)
        {
            var item = parameter as string;

            // A repeat of the current value is ignored. An unrecognized value is still recorded
            // but leaves View unchanged.
            if (!this.locationfilterPreviousValue.Equals(item))
            {
                this.locationfilterPreviousValue = item;
                if (item.Equals("All locations", StringComparison.OrdinalIgnoreCase))
                {
                    // "All locations" wraps combinedList itself; the other choices wrap filtered
                    // copies made by ToList.
                    this.View = new ListCollectionView(this.combinedList);
                }
                else if (item.Equals("Used locations", StringComparison.OrdinalIgnoreCase))
                {
                    this.View = new ListCollectionView(this.combinedList.Where(location => location.Used).ToList());
                }
                else if (item.Equals("Unused locations", StringComparison.OrdinalIgnoreCase))
                {
                    this.View = new ListCollectionView(this.combinedList.Where(location => location.Unused).ToList());
                }
                else if (item.Equals("Suggested locations", StringComparison.OrdinalIgnoreCase))
                {
                    this.View = new ListCollectionView(this.combinedList.Where(location => location.LocationType == FilingLocationType.Suggested).ToList());
                }

                //trigger another call to filter, if there is filter text present
                if (!string.IsNullOrEmpty(this.filingWindowProperties.FilterText))
                {
                    this.FilterLocations(false);
                }
            }
        }

        private void RefreshLocationsOnStatusChange()
        {
            this.communicator.Messenger.NotifyColleagues(MediatorMessages.RefreshLocationsOnStatusChange, null);
        }

        private void OnLocationsColumnFilterChanged(object parameter)
        {
            // The incoming string is compared, ignoring case, with each enum member's description
            // attribute.
            var item = parameter.ToString();
            if (!EnumAttributes.GetDescription(this.columnNameToFilterOn).Equals(item, StringComparison.InvariantCultureIgnoreCase))
            {
                // A string matching no description leaves the column unchanged but still reapplies
                // the filter.
                if (EnumAttributes.GetDescription(ColumnNameFilter.All).Equals(item, StringComparison.InvariantCultureIgnoreCase))
                {
                    this.columnNameToFilterOn = ColumnNameFilter.All;
                }
                else if (EnumAttributes.GetDescription(ColumnNameFilter.Collection).Equals(item, StringComparison.InvariantCultureIgnoreCase))
                {
                    this.columnNameToFilterOn = ColumnNameFilter.Collection;
                }
                else if (EnumAttributes.GetDescription(ColumnNameFilter.Description).Equals(item, StringComparison.InvariantCultureIgnoreCase))
                {
                    this.columnNameToFilterOn = ColumnNameFilter.Description;
                }
                else if (EnumAttributes.GetDescription(ColumnNameFilter.Path).Equals(item, StringComparison.InvariantCultureIgnoreCase))
                {
                    this.columnNameToFilterOn = ColumnNameFilter.Path;
                }

                this.FilterLocations(false);
            }
        }

        /// <summary>
        /// Runs on a timer thread. The Enabled check under the shared lock ignores a tick arriving
        /// after Stop, and only the newest pending task runs. Example: scroll events at 0, 0.5 and
        /// 1.0 s start the timer once, and at 2.0 s the task built at 1.0 s runs.
        /// </summary>
        private void ScrollChangedTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (this.scrollChangedLockObject)
            {
                if (this.scrollChangedTimer != null && this.scrollChangedTimer.Enabled)
                {
                    this.scrollChangedTimer.Stop();
                    this.getItemsTask.Start();
                    // Clearing the task lets the next scroll event restart the timer.
                    this.getItemsTask = null;
                }
            }
        }

        /// <summary>
        /// Compares the stored collection snapshot with a fresh read and rebuilds the list with a
        /// refresh when they differ.
        /// </summary>
        private bool CheckForUpdatedLocations()
        {
            var oldCollectionInfo = this.LatestCollectionInfo();
            // The count of the symmetric difference decides. Example: stored ["c1s1","c2s1"] and
            // fresh ["c1s1","c2s2"] differ in two entries, so a rebuild happens; order does not
            // matter.
            if (currentCollectionInfo.Except(oldCollectionInfo).Concat(oldCollectionInfo.Except(currentCollectionInfo)).Count() > 0)
            {
                // The snapshot is updated before the rebuild; GenerateLocationsList then reads the
                // database and stores the same values again.
                this.currentCollectionInfo = oldCollectionInfo;
                this.GenerateLocationsList(true);
                this.RefreshLocationsOnStatusChange();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Turns each collection row into one string so snapshots can be compared as sets.
        /// </summary>
        private IEnumerable<string> LatestCollectionInfo()
        {
            DataTable collectionInfo = this.FetchLatestCollectionInfo();
            List<string> collectionValues = new List<string>();
            foreach (var row in collectionInfo.Rows)
            {
                // Column 0 (collectionId) and column 1 (stamp) are joined without a separator.
                // Example: id "7" and stamp "12" give "712".
                collectionValues.Add($"{((System.Data.DataRow)row)[0].ToString()}{((System.Data.DataRow)row)[1].ToString()}");
            }

            return collectionValues;
        }

        private DataTable FetchLatestCollectionInfo()
        {
            var dt = new DataTable();
            string databasePath = Stores.DatabasePath;
            // Opens a read-only connection to the stores database, so this query cannot write.
            using (SQLiteConnection cnn = new SQLiteConnection($"Data Source={databasePath};Read Only=True"))
            {
                cnn.Open();
                // Only collections that are neither unloaded nor hidden count toward the snapshot.
                using (SQLiteDataAdapter da = new SQLiteDataAdapter("Select collectionId, stamp " + " from Collections where unloaded = '0' AND hidden = '0'", cnn))
                {
                    da.Fill(dt);
                }

                cnn.Close();
            }

            return dt;
        }

        /// <summary>
        /// Identifies the new location from collections and selects it if visible
        /// </summary>
        private void SelectIfNewLocationAdded()
        {
            // If this is not the one that has been identified post to collections popup, check for location
            string newLocationId = RegistryLocator.NewLocation;
            // Nothing to do when the registry holds no new location Guid.
            if (string.IsNullOrEmpty(newLocationId))
            {
                return;
            }

            // A Guid already selected after the single-location window is skipped; the stored
            // value is updated only on success, so a later call retries.
            if (string.IsNullOrEmpty(this.storedNewLocationId) || !this.storedNewLocationId.Equals(newLocationId, StringComparison.OrdinalIgnoreCase))
            {
                if (this.IdentifyNewLocation(newLocationId))
                {
                    this.storedNewLocationId = newLocationId;
                }
            }
        }

        private void RefreshAllFilingLocations(object parameter)
        {
            // Runs on the dispatcher because the rebuild replaces the bound View; Invoke blocks
            // the sender until the check finishes.
            this.window.Dispatcher.Invoke(() =>
            {
                var oldCollectionInfo = this.LatestCollectionInfo();
                // Same symmetric-difference test as CheckForUpdatedLocations, run on the UI
                // thread.
                if (currentCollectionInfo.Except(oldCollectionInfo).Concat(oldCollectionInfo.Except(currentCollectionInfo)).Count() > 0)
                {
                    this.currentCollectionInfo = oldCollectionInfo;
                    this.GenerateLocationsList(true);
                    this.RefreshLocationsOnStatusChange();
                }
            });
        }

        private void ScrollChanged(object parameter)
        {
            lock (this.scrollChangedLockObject)
            {
                // The parameter is the grid's ScrollChangedEventArgs; events from other sources or
                // from a grid not yet loaded are ignored.
                var e = parameter as System.Windows.Controls.ScrollChangedEventArgs;

                var grid = e.Source as System.Windows.Controls.DataGrid;
                if ((grid != null) && grid.IsLoaded)
                {
                    // Offset and height are truncated and used as the first row and the row past
                    // the last.
                    var first = (int)e.VerticalOffset;
                    var last = (int)e.VerticalOffset + (int)e.ViewportHeight;

                    // The timer starts only when no task is pending, so it fires two seconds after
                    // the first event of a burst, not the last.
                    if (this.getItemsTask == null)
                    {
                        this.scrollChangedTimer.Start();
                    }

                    // Each event replaces the pending task, so the range from the latest event is
                    // the one read; the read itself is sent to the UI thread.
                    this.getItemsTask = new Task(() => this.window.Dispatcher.Invoke(() => this.GetItemsInView(grid, first, last)));
                }
            }
        }

        /// <summary>
        /// Reads the rows firstRow up to lastRow from the grid's current view and stores them in
        /// ItemsInView, which may start status retrieval.
        /// </summary>
        private void GetItemsInView(DataGrid grid, int firstRow, int lastRow)
        {
            if (grid.ItemsSource != null)
            {
                // The default view of ItemsSource is used so the rows come in the grid's filtered
                // and sorted order.
                CollectionView cv = (CollectionView)CollectionViewSource.GetDefaultView(grid.ItemsSource);
                if (cv != null)
                {
                    // GetRange takes lastRow minus firstRow items from firstRow. Example: firstRow
                    // 10 and lastRow 25 give the 15 items at indices 10 to 24.
                    this.ItemsInView = cv.OfType<FilingDialogLocation>().ToList().GetRange(firstRow, lastRow - firstRow);
                }
            }
        }

        #endregion Private Methods

        /// <summary>
        /// Selection handling in case of new location being added
        /// </summary>
        public delegate void LocationAdded();
    }
}
