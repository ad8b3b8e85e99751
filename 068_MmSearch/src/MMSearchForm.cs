/*
 * Hosts the search window: it takes an open index, builds the menus, toolbars, results grid,
 * preview pane and an optional social map, and hands the search logic to a presenter and helper
 * managers that are given its controls. The constructor wires these collaborators together and
 * relays their Announce reports through the form's own Announce event. OnLoad then finishes setup
 * in a fixed order: bindings, colours, settings, pre-search scripts, filter seeding, starting
 * indexer communication and running the startup query. QuickSearchParameter and
 * SelectedLocationGuiD are read only in OnLoad, so they must be set before the form is shown. On
 * dispose the form releases its helpers and the index it was given.
 */
using Cyredor.Search;
using ValvaRo.Common.Native;
using ValvaRo.Search.Utilities;
using Index = Cyredor.Search.Index;
using Pellenex.Diagnostics;
using Pellenex.ValvaRo.Indexer.Communication;
using Pellenex.ValvaRo.Text;
using Pellenex.UserInterface;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Security.Permissions;
using System.Timers;
using System.Windows.Forms;

namespace MmSearch
{
    /// <summary>
    /// Search window that also acts as a reporter: diagnostics from the presenter, results view,
    /// locations manager, client, social map, scripts and filter seeder all leave through its
    /// Announce event with the form as sender.
    /// </summary>
    public class MMSearchForm : Form, IReporter
    {
        /// <summary>
        /// Subclasses the form's window handle once it exists, so the form can react to a shutdown
        /// request that arrives as a window message.
        /// </summary>
        NativeWindowListener listener = new NativeWindowListener();
        /// <summary>
        /// The form takes ownership of indexData and disposes it in Dispose, so callers must not
        /// keep using the index after the form is disposed.
        /// </summary>
        public MMSearchForm(Index indexData)
        {
            this.indexData = indexData;

            // Runs before InitializeComponent, so any UI culture it establishes is already in
            // place when the designer code creates controls and reads resources.
            LanguageSupport.initialiseUICulture();

            // Every control referenced below is created here, so nothing in the constructor may
            // touch a designer field before this call.
            InitializeComponent();

            // The index location must be an IndexLocation; any other type makes this cast throw
            // and the form is never constructed.
            ValvaRo.Search.Utilities.IndexLocation location = (ValvaRo.Search.Utilities.IndexLocation)this.indexData.Location;

            // Runs before the client is created on the same communication directory, so the new
            // client starts from whatever state DestroyQueue leaves there.
            SqlClient.DestroyQueue(location.CommunicationDirectory);

            this.clientCommunicator = new SqlClient(ClientType.MmSearch, location.CommunicationDirectory);
            // The client's reports are relayed from here on, including any it raises before OnLoad
            // starts it with Go.
            this.clientCommunicator.Announce += new EventHandler<Pellenex.Diagnostics.ReportEventArgs>(this.RelayAnnounce);
            
            // Set a max with for this panel
            using (Graphics g = CreateGraphics())
            {
                // Caps the options panel at 320 pixels at 96 DPI, scaled to the screen, so at 144
                // DPI the cap is 320 * 144 / 96 = 480; a height of 0 leaves the height unbounded.
                this.panel1.MaximumSize = new Size((int)(g.DpiX * 320 / 96), 0);

            }

            // The WPF options control and its view model are created here and placed into
            // controlHost, which stays hidden until OnLoad has loaded settings.
            this.wpfOptionsControl = new OptionsUserControl();
            this.optionsViewModel = new OptionsUserControlViewModel();
            this.wpfOptionsControl.DataContext = this.optionsViewModel;
            this.controlHost.Child = this.wpfOptionsControl;

            // The results view needs the index before AttachSocialMap, because the social map is
            // built around this results view.
            this.resultsView.IndexData = indexData;

            // May remove the social map tab or store an exception for OnLoad to report; it never
            // throws out of the constructor.
            this.AttachSocialMap();
            
            // The locations manager is shared by the locations combo, the presenter, the results
            // view and the filter seeder, so all of them see one selection state.
            this.locationsManager = new SearchLocationManager(indexData.FolderSeparators);
            // Subscribed before the combo and presenter are built, so reports raised while they
            // set themselves up are not lost.
            this.locationsManager.Announce += new EventHandler<Pellenex.Diagnostics.ReportEventArgs>(this.RelayAnnounce);
            
            // Lay out form
            LocationsComboBox locationsCombo = new LocationsComboBox(
                this.locationsManager,
                this.basicSearchTextBoxLocations.TextBox,
                Properties.Resources.LocationText);

            // The locations combo is added straight to the form's Controls rather than to the tool
            // strip, and it edits the tool strip's locations text box.
            this.basicSearchTextBoxLocations.UnderlyingUserControl.ExplanatoryText = "Enter a location";
            this.Controls.Add(locationsCombo);
    
            // Create presenters
            this.dateSelector = new DateSelectionPresenter(
                this,
                this.trackBarAge,
                this.buttonSentDate);
            
            // The options manager receives the options panel, its splitter and the search-terms
            // box, so it controls the left pane's layout.
            this.optionsManager = new OptionsManager(
                this.optionsViewModel,
                this.panel1,
                this.splitter,
                this.basicSearchTextBoxTerm.TextBox);
            
            // Must be built after the date selector and options manager, which it receives; it
            // drives the results view, the preview browser and the reading-pane split container.
            this.presenter = new MMSearchFormPresenter(
                this,
                this.locationsManager,
                indexData,
                this.clientCommunicator,
                this.dateSelector,
                this.optionsManager,
                this.resultsView,
                this.htmlPreview,
                this.splitContainerAdvancedOptions);
            
            // The presenter's reports are relayed only from this point, so anything its
            // constructor raised beforehand is not relayed.
            this.presenter.Announce += new EventHandler<Pellenex.Diagnostics.ReportEventArgs>(this.RelayAnnounce);

            this.resultsView.Announce += new EventHandler<Pellenex.Diagnostics.ReportEventArgs>(this.RelayAnnounce);
            // Initialised after its Announce relay is attached, so reports raised during
            // initialisation reach the form's listeners.
            this.resultsView.InitializeView();

            // processingLabelTimer settings
            this.processingLabelTimer = new System.Timers.Timer();
            // Marshals Elapsed onto the form's UI thread so the handler may hide the status label
            // directly; the timer is only created here and is started through
            // ProcessingLabelTimer.
            this.processingLabelTimer.SynchronizingObject = this;
            // The handler stops the timer after the first tick, making each start a one-shot delay
            // before the processing label is hidden.
            this.processingLabelTimer.Elapsed += ProcessingLabelTimer_Elapsed;

            // Both tab events toggle the social map, so it runs only while its tab is showing.
            this.searchTabControl.Deselected += SearchTabControl_Deselected;
            this.searchTabControl.Selected += SearchTabControl_Selected;

            // Moves focus off the split container as a window resize starts; see
            // MMSearchForm_ResizeBegin.
            this.ResizeBegin += MMSearchForm_ResizeBegin;
        }

        /// <summary>
        /// Determines whether social preview is disabled.
        /// </summary>
        /// <value>
        /// <see langword="true"/> if social preview is disabled; otherwise, <see langword="false"/>.
        /// </value>
        public bool IsSocialMapDisabled
        {
            // Read from the user's registry settings on every access, so a change there is seen
            // the next time the property is read.
            get
            {
                // Checked once in AttachSocialMap; if it is true there, the social map tab is
                // removed for the life of the form.
                return Common.Registry.UserSettings.DisableSocialMap;
            }
        }

        /// <summary>
        /// Builds the control tree and sets the starting layout; the only handlers it wires are the
        /// reading-pane submenu, the search tool strip resize and the items combo selection. Inside
        /// the content panel the split container is added before the splitter and the left panel
        /// because WinForms docks the last-added controls first, so the left-docked panel and
        /// splitter take their width before the split container fills the rest. The options host,
        /// preview browser and processing label start hidden.
        /// </summary>
        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MmSearch.MMSearchForm));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
            this.mainMenuStrip = new System.Windows.Forms.MenuStrip();
            this.menuFile = new System.Windows.Forms.ToolStripMenuItem();
            this.menuFileOpen = new System.Windows.Forms.ToolStripMenuItem();
            this.menuFileOpenFromCache = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.menuFilePrint = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.menuFileExit = new System.Windows.Forms.ToolStripMenuItem();
            this.menuEdit = new System.Windows.Forms.ToolStripMenuItem();
            this.menuEditSelectAll = new System.Windows.Forms.ToolStripMenuItem();
            this.menuEditAddEditComment = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.menuEditCopy = new System.Windows.Forms.ToolStripMenuItem();
            this.menuEditCopyToLocation = new System.Windows.Forms.ToolStripMenuItem();
            this.menuEditMoveToLocation = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.menuEditDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
            this.menuEditSendLink = new System.Windows.Forms.ToolStripMenuItem();
            this.menuView = new System.Windows.Forms.ToolStripMenuItem();
            this.menuViewOpenNewSearchWindow = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.menuViewLocationsDialog = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator12 = new System.Windows.Forms.ToolStripSeparator();
            this.menuViewSortColumnsBy = new System.Windows.Forms.ToolStripMenuItem();
            this.menuViewDisplayColumns = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.menuViewOptionsPane = new System.Windows.Forms.ToolStripMenuItem();
            this.menuViewReadingPane = new System.Windows.Forms.ToolStripMenuItem();
            this.menuViewReadingPaneRight = new System.Windows.Forms.ToolStripMenuItem();
            this.menuViewReadingPaneBottom = new System.Windows.Forms.ToolStripMenuItem();
            this.menuViewReadingPaneOff = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator10 = new System.Windows.Forms.ToolStripSeparator();
            this.menuViewResetAll = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator11 = new System.Windows.Forms.ToolStripSeparator();
            this.menuViewStartupResults = new System.Windows.Forms.ToolStripMenuItem();
            this.menuViewEnableAutoRefresh = new System.Windows.Forms.ToolStripMenuItem();
            this.menuViewRefreshManually = new System.Windows.Forms.ToolStripMenuItem();
            this.menuTools = new System.Windows.Forms.ToolStripMenuItem();
            this.menuToolsExploreLocation = new System.Windows.Forms.ToolStripMenuItem();
            this.menuToolsExportResults = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuHelpGettingStarted = new System.Windows.Forms.ToolStripMenuItem();
            this.menuHelpQuickGuide = new System.Windows.Forms.ToolStripMenuItem();
            this.menuHelpOnlineTutorials = new System.Windows.Forms.ToolStripMenuItem();
            this.menuValvaRoDocumentation = new System.Windows.Forms.ToolStripMenuItem();
            this.menuValvaRoSearchDocumentation = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.menuHelpValvaRoHomePage = new System.Windows.Forms.ToolStripMenuItem();
            this.menuHelpContactPellenex = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator9 = new System.Windows.Forms.ToolStripSeparator();
            this.menuHelpAboutValvaRo = new System.Windows.Forms.ToolStripMenuItem();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.labelResultStatus = new System.Windows.Forms.ToolStripStatusLabel();
            this.labelMigrationStatus = new System.Windows.Forms.ToolStripStatusLabel();
            this.processingLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.splitContainerAdvancedOptions = new System.Windows.Forms.SplitContainer();
            this.resultsView = new MmSearch.ResultsView();
            this.rawSearchToolStrip = new System.Windows.Forms.ToolStrip();
            this.basicSearchTextBoxLocations = new MmSearch.ToolStripPellenexTextBox();
            this.rawSearchButtonLocations = new System.Windows.Forms.ToolStripButton();
            this.basicSearchTextBoxTerm = new MmSearch.ToolStripPellenexTextBox();
            this.searchTabControl = new System.Windows.Forms.TabControl();
            this.previewTabPage = new System.Windows.Forms.TabPage();
            this.htmlPreview = new System.Windows.Forms.WebBrowser();
            this.previewCms = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.previewCmsOpen = new System.Windows.Forms.ToolStripMenuItem();
            this.previewCmsOpenFromCache = new System.Windows.Forms.ToolStripMenuItem();
            this.previewCmsPrint = new System.Windows.Forms.ToolStripMenuItem();
            this.socialMapTabPage = new System.Windows.Forms.TabPage();
            this.socialMapElementHost = new System.Windows.Forms.Integration.ElementHost();
            this.searchContainer = new System.Windows.Forms.ToolStripContainer();
            this.splitter = new System.Windows.Forms.Splitter();
            this.panel1 = new System.Windows.Forms.Panel();
            this.controlHost = new System.Windows.Forms.Integration.ElementHost();
            this.secondaryToolStrip = new System.Windows.Forms.ToolStrip();
            this.labelEmailAge = new System.Windows.Forms.ToolStripLabel();
            this.trackBarAge = new MmSearch.ToolStripTrackBar();
            this.buttonSentDate = new System.Windows.Forms.ToolStripButton();
            this.myItemsComboBox = new System.Windows.Forms.ToolStripComboBox();
            this.buttonResetAll = new System.Windows.Forms.ToolStripButton();
            this.buttonShowInGroups = new System.Windows.Forms.ToolStripButton();
            this.buttonDisplayColumns = new System.Windows.Forms.ToolStripDropDownButton();
            this.buttonPrintMessages = new System.Windows.Forms.ToolStripButton();
            this.buttonExportResults = new System.Windows.Forms.ToolStripButton();
            this.buttonRefreshManually = new System.Windows.Forms.ToolStripButton();
            this.imageListSearchForm = new System.Windows.Forms.ImageList();
            this.buttonSearchStatus = new System.Windows.Forms.ToolStripButton();
            this.mainMenuStrip.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerAdvancedOptions)).BeginInit();
            this.splitContainerAdvancedOptions.Panel1.SuspendLayout();
            this.splitContainerAdvancedOptions.Panel2.SuspendLayout();
            this.splitContainerAdvancedOptions.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.resultsView)).BeginInit();
            this.rawSearchToolStrip.SuspendLayout();
            this.searchTabControl.SuspendLayout();
            this.previewTabPage.SuspendLayout();
            this.previewCms.SuspendLayout();
            this.socialMapTabPage.SuspendLayout();
            this.searchContainer.BottomToolStripPanel.SuspendLayout();
            this.searchContainer.ContentPanel.SuspendLayout();
            this.searchContainer.TopToolStripPanel.SuspendLayout();
            this.searchContainer.SuspendLayout();
            this.panel1.SuspendLayout();
            this.secondaryToolStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenuStrip
            // 
            this.mainMenuStrip.Dock = System.Windows.Forms.DockStyle.None;
            this.mainMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuFile,
            this.menuEdit,
            this.menuView,
            this.menuTools,
            this.helpToolStripMenuItem});
            this.mainMenuStrip.Location = new System.Drawing.Point(0, 0);
            this.mainMenuStrip.Name = "mainMenuStrip";
            this.mainMenuStrip.Size = new System.Drawing.Size(992, 24);
            this.mainMenuStrip.TabIndex = 1;
            this.mainMenuStrip.Text = "Main Menu Strip";
            // 
            // menuFile
            // 
            this.menuFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuFileOpen,
            this.menuFileOpenFromCache,
            this.toolStripSeparator,
            this.menuFilePrint,
            this.toolStripSeparator2,
            this.menuFileExit});
            this.menuFile.Name = "menuFile";
            this.menuFile.Size = new System.Drawing.Size(37, 20);
            this.menuFile.Text = "&File";
            // 
            // menuFileOpen
            // 
            this.menuFileOpen.Image = global::MmSearch.Properties.Resources.Open_email;
            this.menuFileOpen.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.menuFileOpen.Name = "menuFileOpen";
            this.menuFileOpen.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O)));
            this.menuFileOpen.Size = new System.Drawing.Size(228, 22);
            this.menuFileOpen.Tag = "Open";
            this.menuFileOpen.Text = "&Open message(s)";
            // 
            // menuFileOpenFromCache
            // 
            this.menuFileOpenFromCache.Name = "menuFileOpenFromCache";
            this.menuFileOpenFromCache.Size = new System.Drawing.Size(228, 22);
            this.menuFileOpenFromCache.Text = "Open message(s) from cache";
            // 
            // toolStripSeparator
            // 
            this.toolStripSeparator.Name = "toolStripSeparator";
            this.toolStripSeparator.Size = new System.Drawing.Size(225, 6);
            // 
            // menuFilePrint
            // 
            this.menuFilePrint.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.menuFilePrint.Name = "menuFilePrint";
            this.menuFilePrint.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.P)));
            this.menuFilePrint.Size = new System.Drawing.Size(228, 22);
            this.menuFilePrint.Tag = "Print";
            this.menuFilePrint.Text = "&Print from preview...";
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(225, 6);
            // 
            // menuFileExit
            // 
            this.menuFileExit.Name = "menuFileExit";
            this.menuFileExit.Size = new System.Drawing.Size(228, 22);
            this.menuFileExit.Tag = "Close";
            this.menuFileExit.Text = "E&xit";
            // 
            // menuEdit
            // 
            this.menuEdit.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuEditSelectAll,
            this.menuEditAddEditComment,
            this.toolStripSeparator1,
            this.menuEditCopy,
            this.menuEditCopyToLocation,
            this.menuEditMoveToLocation,
            this.toolStripSeparator3,
            this.menuEditDelete,
            this.toolStripSeparator8,
            this.menuEditSendLink});
            this.menuEdit.Name = "menuEdit";
            this.menuEdit.Size = new System.Drawing.Size(39, 20);
            this.menuEdit.Text = "&Edit";
            // 
            // menuEditSelectAll
            // 
            this.menuEditSelectAll.Image = global::MmSearch.Properties.Resources.Select_all_16_h_p;
            this.menuEditSelectAll.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.menuEditSelectAll.Name = "menuEditSelectAll";
            this.menuEditSelectAll.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.A)));
            this.menuEditSelectAll.Size = new System.Drawing.Size(198, 22);
            this.menuEditSelectAll.Text = "Select &all";
            // 
            // menuEditAddEditComment
            // 
            this.menuEditAddEditComment.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.menuEditAddEditComment.Name = "menuEditAddEditComment";
            this.menuEditAddEditComment.Size = new System.Drawing.Size(198, 22);
            this.menuEditAddEditComment.Text = "Add or edit co&mment...";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(195, 6);
            // 
            // menuEditCopy
            // 
            this.menuEditCopy.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.menuEditCopy.Name = "menuEditCopy";
            this.menuEditCopy.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.C)));
            this.menuEditCopy.Size = new System.Drawing.Size(198, 22);
            this.menuEditCopy.Text = "C&opy";
            // 
            // menuEditCopyToLocation
            // 
            this.menuEditCopyToLocation.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.menuEditCopyToLocation.Name = "menuEditCopyToLocation";
            this.menuEditCopyToLocation.Size = new System.Drawing.Size(198, 22);
            this.menuEditCopyToLocation.Text = "&Copy to...";
            // 
            // menuEditMoveToLocation
            // 
            this.menuEditMoveToLocation.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.menuEditMoveToLocation.Name = "menuEditMoveToLocation";
            this.menuEditMoveToLocation.Size = new System.Drawing.Size(198, 22);
            this.menuEditMoveToLocation.Text = "&Move to...";
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(195, 6);
            // 
            // menuEditDelete
            // 
            this.menuEditDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.menuEditDelete.Name = "menuEditDelete";
            this.menuEditDelete.Size = new System.Drawing.Size(198, 22);
            this.menuEditDelete.Text = "&Delete";
            // 
            // toolStripSeparator8
            // 
            this.toolStripSeparator8.Name = "toolStripSeparator8";
            this.toolStripSeparator8.Size = new System.Drawing.Size(195, 6);
            // 
            // menuEditSendLink
            // 
            this.menuEditSendLink.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.menuEditSendLink.Name = "menuEditSendLink";
            this.menuEditSendLink.Size = new System.Drawing.Size(198, 22);
            this.menuEditSendLink.Text = "Send ValvaRo &link";
            // 
            // menuView
            // 
            this.menuView.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuViewOpenNewSearchWindow,
            this.toolStripSeparator4,
            this.menuViewLocationsDialog,
            this.toolStripSeparator12,
            this.menuViewSortColumnsBy,
            this.menuViewDisplayColumns,
            this.toolStripSeparator6,
            this.menuViewOptionsPane,
            this.menuViewReadingPane,
            this.toolStripSeparator10,
            this.menuViewResetAll,
            this.toolStripSeparator11,
            this.menuViewStartupResults,
            this.menuViewEnableAutoRefresh,
            this.menuViewRefreshManually});
            this.menuView.Name = "menuView";
            this.menuView.Size = new System.Drawing.Size(44, 20);
            this.menuView.Text = "&View";
            // 
            // menuViewOpenNewSearchWindow
            // 
            this.menuViewOpenNewSearchWindow.Name = "menuViewOpenNewSearchWindow";
            this.menuViewOpenNewSearchWindow.Size = new System.Drawing.Size(239, 22);
            this.menuViewOpenNewSearchWindow.Text = "Open new search window";
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(236, 6);
            // 
            // menuViewLocationsDialog
            // 
            this.menuViewLocationsDialog.Name = "menuViewLocationsDialog";
            this.menuViewLocationsDialog.Size = new System.Drawing.Size(239, 22);
            this.menuViewLocationsDialog.Text = "Select from all filing locations...";
            // 
            // toolStripSeparator12
            // 
            this.toolStripSeparator12.Name = "toolStripSeparator12";
            this.toolStripSeparator12.Size = new System.Drawing.Size(236, 6);
            // 
            // menuViewSortColumnsBy
            // 
            this.menuViewSortColumnsBy.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.menuViewSortColumnsBy.Name = "menuViewSortColumnsBy";
            this.menuViewSortColumnsBy.Size = new System.Drawing.Size(239, 22);
            this.menuViewSortColumnsBy.Text = "&Sort results by";
            // 
            // menuViewDisplayColumns
            // 
            this.menuViewDisplayColumns.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.menuViewDisplayColumns.Name = "menuViewDisplayColumns";
            this.menuViewDisplayColumns.Size = new System.Drawing.Size(239, 22);
            this.menuViewDisplayColumns.Text = "&Customise results pane";
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(236, 6);
            // 
            // menuViewOptionsPane
            // 
            this.menuViewOptionsPane.CheckOnClick = true;
            this.menuViewOptionsPane.Name = "menuViewOptionsPane";
            this.menuViewOptionsPane.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.F1 | System.Windows.Forms.Keys.Alt)));
            this.menuViewOptionsPane.Size = new System.Drawing.Size(239, 22);
            this.menuViewOptionsPane.Text = "&Options pane";
            // 
            // menuViewReadingPane
            // 
            this.menuViewReadingPane.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuViewReadingPaneRight,
            this.menuViewReadingPaneBottom,
            this.menuViewReadingPaneOff});
            this.menuViewReadingPane.Name = "menuViewReadingPane";
            this.menuViewReadingPane.Size = new System.Drawing.Size(239, 22);
            this.menuViewReadingPane.Text = "&Reading pane";
            this.menuViewReadingPane.DropDownItemClicked += this.MenuViewReadingPane_DropDownItemClicked;
            // 
            // menuViewReadingPaneRight
            // 
            this.menuViewReadingPaneRight.Checked = true;
            this.menuViewReadingPaneRight.CheckOnClick = true;
            this.menuViewReadingPaneRight.CheckState = System.Windows.Forms.CheckState.Checked;
            this.menuViewReadingPaneRight.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.menuViewReadingPaneRight.Name = "menuViewReadingPaneRight";
            this.menuViewReadingPaneRight.Size = new System.Drawing.Size(114, 22);
            this.menuViewReadingPaneRight.Text = "&Right";
            // 
            // menuViewReadingPaneBottom
            // 
            this.menuViewReadingPaneBottom.CheckOnClick = true;
            this.menuViewReadingPaneBottom.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.menuViewReadingPaneBottom.Name = "menuViewReadingPaneBottom";
            this.menuViewReadingPaneBottom.Size = new System.Drawing.Size(114, 22);
            this.menuViewReadingPaneBottom.Text = "&Bottom";
            // 
            // menuViewReadingPaneOff
            // 
            this.menuViewReadingPaneOff.CheckOnClick = true;
            this.menuViewReadingPaneOff.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.menuViewReadingPaneOff.Name = "menuViewReadingPaneOff";
            this.menuViewReadingPaneOff.Size = new System.Drawing.Size(114, 22);
            this.menuViewReadingPaneOff.Text = "&Off";
            // 
            // toolStripSeparator10
            // 
            this.toolStripSeparator10.Name = "toolStripSeparator10";
            this.toolStripSeparator10.Size = new System.Drawing.Size(236, 6);
            // 
            // menuViewResetAll
            // 
            this.menuViewResetAll.Image = global::MmSearch.Properties.Resources._16_16_Placeholder;
            this.menuViewResetAll.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.menuViewResetAll.Name = "menuViewResetAll";
            this.menuViewResetAll.Size = new System.Drawing.Size(239, 22);
            this.menuViewResetAll.Text = "Reset all search criteria";
            // 
            // toolStripSeparator11
            // 
            this.toolStripSeparator11.Name = "toolStripSeparator11";
            this.toolStripSeparator11.Size = new System.Drawing.Size(236, 6);
            // 
            // menuViewStartupResults
            // 
            this.menuViewStartupResults.Name = "menuViewStartupResults";
            this.menuViewStartupResults.Size = new System.Drawing.Size(239, 22);
            this.menuViewStartupResults.Text = "View results on startup";
            // 
            // menuViewEnableAutoRefresh
            // 
            this.menuViewEnableAutoRefresh.Name = "menuViewEnableAutoRefresh";
            this.menuViewEnableAutoRefresh.Size = new System.Drawing.Size(239, 22);
            this.menuViewEnableAutoRefresh.Text = "Automatically refresh results";
            // 
            // menuViewRefreshManually
            // 
            this.menuViewRefreshManually.Image = global::MmSearch.Properties.Resources._16_16_Placeholder;
            this.menuViewRefreshManually.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.menuViewRefreshManually.Name = "menuViewRefreshManually";
            this.menuViewRefreshManually.ShortcutKeys = System.Windows.Forms.Keys.F5;
            this.menuViewRefreshManually.Size = new System.Drawing.Size(239, 22);
            this.menuViewRefreshManually.Text = "Refresh results";
            // 
            // menuTools
            // 
            this.menuTools.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuToolsExploreLocation,
            this.menuToolsExportResults});
            this.menuTools.Name = "menuTools";
            this.menuTools.Size = new System.Drawing.Size(48, 20);
            this.menuTools.Text = "&Tools";
            // 
            // menuToolsExploreLocation
            // 
            this.menuToolsExploreLocation.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.menuToolsExploreLocation.Name = "menuToolsExploreLocation";
            this.menuToolsExploreLocation.Size = new System.Drawing.Size(205, 22);
            this.menuToolsExploreLocation.Text = "&Explore filed folder...";
            // 
            // menuToolsExportResults
            // 
            this.menuToolsExportResults.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.menuToolsExportResults.Name = "menuToolsExportResults";
            this.menuToolsExportResults.Size = new System.Drawing.Size(205, 22);
            this.menuToolsExportResults.Text = "E&xport results...";
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuHelpGettingStarted,
            this.menuValvaRoDocumentation,
            this.menuValvaRoSearchDocumentation,
            this.toolStripSeparator5,
            this.menuHelpValvaRoHomePage,
            this.menuHelpContactPellenex,
            this.toolStripSeparator9,
            this.menuHelpAboutValvaRo});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            this.helpToolStripMenuItem.Text = "&Help";
            // 
            // menuHelpGettingStarted
            // 
            this.menuHelpGettingStarted.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuHelpQuickGuide,
            this.menuHelpOnlineTutorials});
            this.menuHelpGettingStarted.Name = "menuHelpGettingStarted";
            this.menuHelpGettingStarted.Size = new System.Drawing.Size(246, 22);
            this.menuHelpGettingStarted.Text = "&Getting started";
            // 
            // menuHelpQuickGuide
            // 
            this.menuHelpQuickGuide.Name = "menuHelpQuickGuide";
            this.menuHelpQuickGuide.Size = new System.Drawing.Size(155, 22);
            this.menuHelpQuickGuide.Text = "&Quick guide";
            // 
            // menuHelpOnlineTutorials
            // 
            this.menuHelpOnlineTutorials.Name = "menuHelpOnlineTutorials";
            this.menuHelpOnlineTutorials.Size = new System.Drawing.Size(155, 22);
            this.menuHelpOnlineTutorials.Text = "Online &tutorials";
            // 
            // menuValvaRoDocumentation
            // 
            this.menuValvaRoDocumentation.Name = "menuValvaRoDocumentation";
            this.menuValvaRoDocumentation.Size = new System.Drawing.Size(246, 22);
            this.menuValvaRoDocumentation.Text = "Jalroro ValvaRo user manual";
            // 
            // menuValvaRoSearchDocumentation
            // 
            this.menuValvaRoSearchDocumentation.Name = "menuValvaRoSearchDocumentation";
            this.menuValvaRoSearchDocumentation.Size = new System.Drawing.Size(246, 22);
            this.menuValvaRoSearchDocumentation.Text = "Help on searching";
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(243, 6);
            // 
            // menuHelpValvaRoHomePage
            // 
            this.menuHelpValvaRoHomePage.Name = "menuHelpValvaRoHomePage";
            this.menuHelpValvaRoHomePage.Size = new System.Drawing.Size(246, 22);
            this.menuHelpValvaRoHomePage.Text = "&Jalroro ValvaRo website";
            // 
            // menuHelpContactPellenex
            // 
            this.menuHelpContactPellenex.Name = "menuHelpContactPellenex";
            this.menuHelpContactPellenex.Size = new System.Drawing.Size(246, 22);
            this.menuHelpContactPellenex.Text = "Contact Jalroro ValvaRo Support";
            // 
            // toolStripSeparator9
            // 
            this.toolStripSeparator9.Name = "toolStripSeparator9";
            this.toolStripSeparator9.Size = new System.Drawing.Size(243, 6);
            // 
            // menuHelpAboutValvaRo
            // 
            this.menuHelpAboutValvaRo.Name = "menuHelpAboutValvaRo";
            this.menuHelpAboutValvaRo.Size = new System.Drawing.Size(246, 22);
            this.menuHelpAboutValvaRo.Text = "&About Jalroro ValvaRo";
            // 
            // statusStrip1
            // 
            this.statusStrip1.Dock = System.Windows.Forms.DockStyle.None;
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.labelResultStatus,
            this.labelMigrationStatus,
            this.processingLabel});
            this.statusStrip1.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;
            this.statusStrip1.Location = new System.Drawing.Point(0, 0);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.RenderMode = System.Windows.Forms.ToolStripRenderMode.ManagerRenderMode;
            this.statusStrip1.ShowItemToolTips = true;
            this.statusStrip1.Size = new System.Drawing.Size(992, 22);
            this.statusStrip1.TabIndex = 2;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // labelResultStatus
            // 
            this.labelResultStatus.Name = "labelResultStatus";
            this.labelResultStatus.Size = new System.Drawing.Size(0, 17);
            // 
            // labelMigrationStatus
            // 
            this.labelMigrationStatus.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.labelMigrationStatus.Name = "labelMigrationStatus";
            this.labelMigrationStatus.Size = new System.Drawing.Size(0, 17);
            // 
            // processingLabel
            // 
            this.processingLabel.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.processingLabel.Image = global::MmSearch.Properties.Resources.Processing;
            this.processingLabel.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.processingLabel.Name = "processingLabel";
            this.processingLabel.Size = new System.Drawing.Size(243, 17);
            this.processingLabel.Text = "Processing request...";
            this.processingLabel.TextImageRelation = System.Windows.Forms.TextImageRelation.TextBeforeImage;
            this.processingLabel.Visible = false;
            // 
            // splitContainerAdvancedOptions
            // 
            this.splitContainerAdvancedOptions.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.splitContainerAdvancedOptions.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainerAdvancedOptions.Location = new System.Drawing.Point(56, 8);
            this.splitContainerAdvancedOptions.Margin = new System.Windows.Forms.Padding(0);
            this.splitContainerAdvancedOptions.Name = "splitContainerAdvancedOptions";
            // 
            // splitContainerAdvancedOptions.Panel1
            // 
            this.splitContainerAdvancedOptions.Panel1.Controls.Add(this.resultsView);
            this.splitContainerAdvancedOptions.Panel1.Controls.Add(this.rawSearchToolStrip);
            // 
            // splitContainerAdvancedOptions.Panel2
            // 
            this.splitContainerAdvancedOptions.Panel2.BackColor = System.Drawing.SystemColors.Window;
            this.splitContainerAdvancedOptions.Panel2.Controls.Add(this.searchTabControl);
            this.splitContainerAdvancedOptions.Size = new System.Drawing.Size(924, 451);
            this.splitContainerAdvancedOptions.SplitterDistance = 569;
            this.splitContainerAdvancedOptions.SplitterWidth = 16;
            this.splitContainerAdvancedOptions.TabIndex = 0;
            // 
            // resultsView
            // 
            this.resultsView.AllowUserToAddRows = false;
            this.resultsView.AllowUserToDeleteRows = false;
            this.resultsView.AllowUserToOrderColumns = true;
            this.resultsView.AllowUserToResizeRows = false;
            this.resultsView.BackgroundColor = System.Drawing.SystemColors.Window;
            this.resultsView.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.resultsView.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.SingleHorizontal;
            dataGridViewCellStyle4.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle4.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle4.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle4.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle4.Padding = new System.Windows.Forms.Padding(0, 2, 0, 2);
            dataGridViewCellStyle4.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle4.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle4.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.resultsView.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle4;
            this.resultsView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.resultsView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.resultsView.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.resultsView.EnableHeadersVisualStyles = false;
            this.resultsView.Location = new System.Drawing.Point(0, 47);
            this.resultsView.Name = "resultsView";
            this.resultsView.ReadOnly = true;
            this.resultsView.RowHeadersVisible = false;
            this.resultsView.RowTemplate.DefaultCellStyle.SelectionBackColor = System.Drawing.Color.DarkGray;
            this.resultsView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.resultsView.Size = new System.Drawing.Size(567, 402);
            this.resultsView.TabIndex = 36;
            this.resultsView.VirtualMode = true;
            // 
            // rawSearchToolStrip
            // 
            this.rawSearchToolStrip.AutoSize = false;
            this.rawSearchToolStrip.CanOverflow = false;
            this.rawSearchToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.rawSearchToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.basicSearchTextBoxLocations,
            this.rawSearchButtonLocations,
            this.basicSearchTextBoxTerm});
            this.rawSearchToolStrip.Location = new System.Drawing.Point(0, 0);
            this.rawSearchToolStrip.Name = "rawSearchToolStrip";
            this.rawSearchToolStrip.Size = new System.Drawing.Size(564, 47);
            this.rawSearchToolStrip.TabIndex = 37;
            this.rawSearchToolStrip.Text = "toolStrip1";
            this.rawSearchToolStrip.Resize += this.ToolStripBasicSearch_Resize;
            // 
            // basicSearchTextBoxLocations
            // 
            this.basicSearchTextBoxLocations.AutoSize = false;
            this.basicSearchTextBoxLocations.Font = new System.Drawing.Font("Segoe UI", 8.25F);
            this.basicSearchTextBoxLocations.Margin = new System.Windows.Forms.Padding(8, 0, 4, 0);
            this.basicSearchTextBoxLocations.Name = "basicSearchTextBoxLocations";
            this.basicSearchTextBoxLocations.Size = new System.Drawing.Size(100, 30);
            // 
            // rawSearchButtonLocations
            // 
            this.rawSearchButtonLocations.AutoToolTip = false;
            this.rawSearchButtonLocations.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.rawSearchButtonLocations.Image = ((System.Drawing.Image)(resources.GetObject("rawSearchButtonLocations.Image")));
            this.rawSearchButtonLocations.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.rawSearchButtonLocations.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.rawSearchButtonLocations.Margin = new System.Windows.Forms.Padding(0, 4, 0, 4);
            this.rawSearchButtonLocations.Name = "rawSearchButtonLocations";
            this.rawSearchButtonLocations.Size = new System.Drawing.Size(23, 23);
            this.rawSearchButtonLocations.Text = "Select Locations";
            this.rawSearchButtonLocations.ToolTipText = "Select locations";
            // 
            // basicSearchTextBoxTerm
            // 
            this.basicSearchTextBoxTerm.AutoSize = false;
            this.basicSearchTextBoxTerm.Font = new System.Drawing.Font("Segoe UI", 8.25F);
            this.basicSearchTextBoxTerm.Margin = new System.Windows.Forms.Padding(10, 0, 4, 0);
            this.basicSearchTextBoxTerm.Name = "basicSearchTextBoxTerm";
            this.basicSearchTextBoxTerm.Size = new System.Drawing.Size(100, 30);
            // 
            // searchTabControl
            // 
            this.searchTabControl.Controls.Add(this.previewTabPage);
            this.searchTabControl.Controls.Add(this.socialMapTabPage);
            this.searchTabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.searchTabControl.ImageList = this.imageListSearchForm;
            this.searchTabControl.Location = new System.Drawing.Point(0, 0);
            this.searchTabControl.Name = "searchTabControl";
            this.searchTabControl.SelectedIndex = 0;
            this.searchTabControl.Size = new System.Drawing.Size(337, 449);
            this.searchTabControl.TabIndex = 2;
            // 
            // previewTabPage
            // 
            this.previewTabPage.Controls.Add(this.htmlPreview);
            this.previewTabPage.ImageIndex = 0;
            this.previewTabPage.Location = new System.Drawing.Point(4, 22);
            this.previewTabPage.Name = "previewTabPage";
            this.previewTabPage.Padding = new System.Windows.Forms.Padding(3);
            this.previewTabPage.Size = new System.Drawing.Size(329, 423);
            this.previewTabPage.TabIndex = 0;
            this.previewTabPage.Text = "Preview";
            this.previewTabPage.UseVisualStyleBackColor = true;
            // 
            // htmlPreview
            // 
            this.htmlPreview.ContextMenuStrip = this.previewCms;
            this.htmlPreview.Dock = System.Windows.Forms.DockStyle.Fill;
            this.htmlPreview.IsWebBrowserContextMenuEnabled = false;
            this.htmlPreview.Location = new System.Drawing.Point(3, 3);
            this.htmlPreview.MinimumSize = new System.Drawing.Size(20, 20);
            this.htmlPreview.Name = "htmlPreview";
            this.htmlPreview.Size = new System.Drawing.Size(323, 417);
            this.htmlPreview.TabIndex = 1;
            this.htmlPreview.Visible = false;
            // 
            // previewCms
            // 
            this.previewCms.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.previewCmsOpen,
            this.previewCmsOpenFromCache,
            this.previewCmsPrint});
            this.previewCms.Name = "previewCms";
            this.previewCms.Size = new System.Drawing.Size(182, 70);
            // 
            // previewCmsOpen
            // 
            this.previewCmsOpen.Name = "previewCmsOpen";
            this.previewCmsOpen.Size = new System.Drawing.Size(181, 22);
            this.previewCmsOpen.Text = "Open";
            // 
            // previewCmsOpenFromCache
            // 
            this.previewCmsOpenFromCache.Name = "previewCmsOpenFromCache";
            this.previewCmsOpenFromCache.Size = new System.Drawing.Size(181, 22);
            this.previewCmsOpenFromCache.Text = "Open from cache";
            // 
            // previewCmsPrint
            // 
            this.previewCmsPrint.Name = "previewCmsPrint";
            this.previewCmsPrint.Size = new System.Drawing.Size(181, 22);
            this.previewCmsPrint.Text = "Print from preview...";
            // 
            // socialMapTabPage
            // 
            this.socialMapTabPage.Controls.Add(this.socialMapElementHost);
            this.socialMapTabPage.ImageIndex = 1;
            this.socialMapTabPage.Location = new System.Drawing.Point(4, 22);
            this.socialMapTabPage.Name = "socialMapTabPage";
            this.socialMapTabPage.Padding = new System.Windows.Forms.Padding(3);
            this.socialMapTabPage.Size = new System.Drawing.Size(329, 428);
            this.socialMapTabPage.TabIndex = 1;
            this.socialMapTabPage.Text = "Social Map";
            this.socialMapTabPage.UseVisualStyleBackColor = true;
            // 
            // socialMapElementHost
            // 
            this.socialMapElementHost.Dock = System.Windows.Forms.DockStyle.Fill;
            this.socialMapElementHost.Location = new System.Drawing.Point(3, 3);
            this.socialMapElementHost.Name = "socialMapElementHost";
            this.socialMapElementHost.Size = new System.Drawing.Size(323, 422);
            this.socialMapElementHost.TabIndex = 0;
            this.socialMapElementHost.Text = "elementHost1";
            this.socialMapElementHost.Child = null;
            // 
            // searchContainer
            // 
            // 
            // searchContainer.BottomToolStripPanel
            // 
            this.searchContainer.BottomToolStripPanel.Controls.Add(this.statusStrip1);
            // 
            // searchContainer.ContentPanel
            // 
            this.searchContainer.ContentPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.searchContainer.ContentPanel.Controls.Add(this.splitContainerAdvancedOptions);
            this.searchContainer.ContentPanel.Controls.Add(this.splitter);
            this.searchContainer.ContentPanel.Controls.Add(this.panel1);
            this.searchContainer.ContentPanel.Padding = new System.Windows.Forms.Padding(8);
            this.searchContainer.ContentPanel.Size = new System.Drawing.Size(992, 471);
            this.searchContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.searchContainer.LeftToolStripPanelVisible = false;
            this.searchContainer.Location = new System.Drawing.Point(0, 0);
            this.searchContainer.Name = "searchContainer";
            this.searchContainer.RightToolStripPanelVisible = false;
            this.searchContainer.Size = new System.Drawing.Size(992, 565);
            this.searchContainer.TabIndex = 39;
            this.searchContainer.Text = "MmSearchContainer";
            // 
            // searchContainer.TopToolStripPanel
            // 
            this.searchContainer.TopToolStripPanel.Controls.Add(this.mainMenuStrip);
            this.searchContainer.TopToolStripPanel.Controls.Add(this.secondaryToolStrip);
            // 
            // splitter
            // 
            this.splitter.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.splitter.Location = new System.Drawing.Point(40, 8);
            this.splitter.Name = "splitter";
            this.splitter.Size = new System.Drawing.Size(16, 451);
            this.splitter.TabIndex = 39;
            this.splitter.TabStop = false;
            // 
            // panel1
            // 
            this.panel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.controlHost);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel1.Location = new System.Drawing.Point(8, 8);
            this.panel1.MinimumSize = new System.Drawing.Size(38, 2);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(38, 451);
            this.panel1.TabIndex = 42;
            // 
            // controlHost
            // 
            this.controlHost.Dock = System.Windows.Forms.DockStyle.Fill;
            this.controlHost.Location = new System.Drawing.Point(0, 0);
            this.controlHost.MinimumSize = new System.Drawing.Size(150, 2);
            this.controlHost.Name = "controlHost";
            this.controlHost.Size = new System.Drawing.Size(150, 449);
            this.controlHost.TabIndex = 35;
            this.controlHost.Visible = false;
            this.controlHost.Child = null;
            // 
            // secondaryToolStrip
            // 
            this.secondaryToolStrip.Dock = System.Windows.Forms.DockStyle.None;
            this.secondaryToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.secondaryToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.labelEmailAge,
            this.trackBarAge,
            this.buttonSentDate,
            this.myItemsComboBox,
            this.buttonResetAll,
            this.buttonShowInGroups,
            this.buttonDisplayColumns,
            this.buttonPrintMessages,
            this.buttonExportResults,
            this.buttonRefreshManually,
            this.buttonSearchStatus});
            this.secondaryToolStrip.Location = new System.Drawing.Point(0, 24);
            this.secondaryToolStrip.Name = "secondaryToolStrip";
            this.secondaryToolStrip.Size = new System.Drawing.Size(992, 48);
            this.secondaryToolStrip.Stretch = true;
            this.secondaryToolStrip.TabIndex = 39;
            // 
            // labelEmailAge
            // 
            this.labelEmailAge.Name = "labelEmailAge";
            this.labelEmailAge.Size = new System.Drawing.Size(67, 45);
            this.labelEmailAge.Text = "Date range:\nAnytime";
            // 
            // trackBarAge
            // 
            this.trackBarAge.Margin = new System.Windows.Forms.Padding(10, 10, 0, 10);
            this.trackBarAge.Name = "trackBarAge";
            this.trackBarAge.Size = new System.Drawing.Size(200, 28);
            this.trackBarAge.Text = "Sent Date";
            // 
            // buttonSentDate
            // 
            this.buttonSentDate.Image = ((System.Drawing.Image)(resources.GetObject("buttonSentDate.Image")));
            this.buttonSentDate.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.buttonSentDate.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.buttonSentDate.Name = "buttonSentDate";
            this.buttonSentDate.Size = new System.Drawing.Size(71, 45);
            this.buttonSentDate.Text = "Date Range";
            this.buttonSentDate.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.buttonSentDate.ToolTipText = "Select date range";
            // 
            // myItemsComboBox
            // 
            this.myItemsComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.myItemsComboBox.Items.AddRange(new object[] {
            "All items",
            "My items"});
            this.myItemsComboBox.Margin = new System.Windows.Forms.Padding(19, 0, 1, 0);
            this.myItemsComboBox.Name = "myItemsComboBox";
            this.myItemsComboBox.Size = new System.Drawing.Size(120, 48);
            this.myItemsComboBox.SelectedIndexChanged += this.MyItemsCombo_SelectedIndexChanged;
            // 
            // buttonResetAll
            // 
            this.buttonResetAll.Image = ((System.Drawing.Image)(resources.GetObject("buttonResetAll.Image")));
            this.buttonResetAll.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.buttonResetAll.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.buttonResetAll.Margin = new System.Windows.Forms.Padding(18, 1, 0, 2);
            this.buttonResetAll.Name = "buttonResetAll";
            this.buttonResetAll.Size = new System.Drawing.Size(36, 45);
            this.buttonResetAll.Text = "Reset All";
            this.buttonResetAll.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.buttonResetAll.ToolTipText = "Reset all";
            // 
            // buttonShowInGroups
            // 
            this.buttonShowInGroups.Checked = true;
            this.buttonShowInGroups.CheckState = System.Windows.Forms.CheckState.Checked;
            this.buttonShowInGroups.Image = ((System.Drawing.Image)(resources.GetObject("buttonShowInGroups.Image")));
            this.buttonShowInGroups.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.buttonShowInGroups.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.buttonShowInGroups.Margin = new System.Windows.Forms.Padding(14, 1, 0, 2);
            this.buttonShowInGroups.Name = "buttonShowInGroups";
            this.buttonShowInGroups.Size = new System.Drawing.Size(49, 45);
            this.buttonShowInGroups.Text = "Groups";
            this.buttonShowInGroups.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.buttonShowInGroups.ToolTipText = "Show in groups";
            // 
            // buttonDisplayColumns
            // 
            this.buttonDisplayColumns.Image = ((System.Drawing.Image)(resources.GetObject("buttonDisplayColumns.Image")));
            this.buttonDisplayColumns.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.buttonDisplayColumns.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.buttonDisplayColumns.Margin = new System.Windows.Forms.Padding(11, 1, 0, 2);
            this.buttonDisplayColumns.Name = "buttonDisplayColumns";
            this.buttonDisplayColumns.Size = new System.Drawing.Size(68, 45);
            this.buttonDisplayColumns.Text = "Columns";
            this.buttonDisplayColumns.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.buttonDisplayColumns.ToolTipText = "Customise results pane";
            // 
            // buttonPrintMessages
            // 
            this.buttonPrintMessages.Image = ((System.Drawing.Image)(resources.GetObject("buttonPrintMessages.Image")));
            this.buttonPrintMessages.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.buttonPrintMessages.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.buttonPrintMessages.Margin = new System.Windows.Forms.Padding(11, 1, 0, 2);
            this.buttonPrintMessages.Name = "buttonPrintMessages";
            this.buttonPrintMessages.Size = new System.Drawing.Size(36, 45);
            this.buttonPrintMessages.Text = "Print";
            this.buttonPrintMessages.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            // 
            // buttonExportResults
            // 
            this.buttonExportResults.Image = ((System.Drawing.Image)(resources.GetObject("buttonExportResults.Image")));
            this.buttonExportResults.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.buttonExportResults.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.buttonExportResults.Margin = new System.Windows.Forms.Padding(11, 1, 0, 2);
            this.buttonExportResults.Name = "buttonExportResults";
            this.buttonExportResults.Size = new System.Drawing.Size(44, 45);
            this.buttonExportResults.Text = "Export";
            this.buttonExportResults.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            // 
            // buttonRefreshManually
            // 
            this.buttonRefreshManually.Image = global::MmSearch.Properties.Resources._24_24_Placeholder;
            this.buttonRefreshManually.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.buttonRefreshManually.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.buttonRefreshManually.Margin = new System.Windows.Forms.Padding(11, 1, 0, 2);
            this.buttonRefreshManually.Name = "buttonRefreshManually";
            this.buttonRefreshManually.Size = new System.Drawing.Size(50, 45);
            this.buttonRefreshManually.Text = "Refresh";
            this.buttonRefreshManually.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            // 
            // imageListSearchForm
            // 
            this.imageListSearchForm.TransparentColor = System.Drawing.Color.Black;
            this.imageListSearchForm.Images.Add(global::MmSearch.Properties.Resources.Preview_n);
            this.imageListSearchForm.Images.Add(global::MmSearch.Properties.Resources.Social_Map_16_n_b8);
            // 
            // buttonSearchStatus
            // 
            this.buttonSearchStatus.Image = global::MmSearch.Properties.Resources.Info_32_n_p;
            this.buttonSearchStatus.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.buttonSearchStatus.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.buttonSearchStatus.Margin = new System.Windows.Forms.Padding(11, 1, 0, 2);
            this.buttonSearchStatus.Name = "buttonSearchStatus";
            this.buttonSearchStatus.Size = new System.Drawing.Size(43, 51);
            this.buttonSearchStatus.Text = "Status";
            this.buttonSearchStatus.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            // 
            // MMSearchForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(992, 565);
            this.Controls.Add(this.searchContainer);
            this.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Icon = global::MmSearch.Properties.Resources.Multi_Size_Search;
            this.Name = "MMSearchForm";
            this.Text = "Jalroro ValvaRo - Search";
            this.mainMenuStrip.ResumeLayout(false);
            this.mainMenuStrip.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.splitContainerAdvancedOptions.Panel1.ResumeLayout(false);
            this.splitContainerAdvancedOptions.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerAdvancedOptions)).EndInit();
            this.splitContainerAdvancedOptions.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.resultsView)).EndInit();
            this.rawSearchToolStrip.ResumeLayout(false);
            this.rawSearchToolStrip.PerformLayout();
            this.searchTabControl.ResumeLayout(false);
            this.previewTabPage.ResumeLayout(false);
            this.previewCms.ResumeLayout(false);
            this.socialMapTabPage.ResumeLayout(false);
            this.searchContainer.BottomToolStripPanel.ResumeLayout(false);
            this.searchContainer.BottomToolStripPanel.PerformLayout();
            this.searchContainer.ContentPanel.ResumeLayout(false);
            this.searchContainer.TopToolStripPanel.ResumeLayout(false);
            this.searchContainer.TopToolStripPanel.PerformLayout();
            this.searchContainer.ResumeLayout(false);
            this.searchContainer.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.secondaryToolStrip.ResumeLayout(false);
            this.secondaryToolStrip.PerformLayout();
            this.ResumeLayout(false);

        }
        
        /// <summary>
        /// Raised by the native listener once OnHandleCreated has subscribed to it; closing goes
        /// through OnClosing, so settings are still saved.
        /// </summary>
        private void Listener_ShutdownRequested(object sender, EventArgs e)
        {
            this.Close();
        }

        #region IReporter Members

        /// <summary>
        /// Carries every report relayed from the form's collaborators as well as the form's own
        /// reports.
        /// </summary>
        public event EventHandler<Pellenex.Diagnostics.ReportEventArgs> Announce;

        /// <summary>
        /// Copies the delegate to a local first so a handler removed between the null check and the
        /// call cannot cause a null invocation; with no subscribers the report is dropped.
        /// </summary>
        private void OnAnnounce(Pellenex.Diagnostics.Report message)
        {
            var handler = this.Announce;
            if (handler != null)
            {
                handler(this, new Pellenex.Diagnostics.ReportEventArgs(message));
            }
        }

        #endregion

        /// <summary>
        /// Gets the processing label.
        /// </summary>
        /// <value>
        /// The processing label.
        /// </value>
        public ToolStripStatusLabel ProcessingLabel
        {
            get
            {
                return this.processingLabel;
            }
        }

        /// <summary>
        /// Control.Visible is false whenever any parent is hidden, so this is false while the
        /// social map tab is not the selected tab or after the tab was removed.
        /// </summary>
        public bool SocialMapVisible
        {
            get
            {
                return this.socialMapElementHost.Visible;
            }
        }

        public WebBrowser HtmlPreview
        {
            get
            {
                return this.htmlPreview;
            }
        }

        /// <summary>
        /// Returns the host of the WPF options control, which stays invisible until OnLoad has
        /// loaded settings.
        /// </summary>
        public System.Windows.Forms.Integration.ElementHost Options
        {
            get
            {
                return this.controlHost;
            }
        }

        public OptionsUserControlViewModel OptionsViewModel
        {
            get
            {
                return this.optionsViewModel;
            }
        }

        public ToolStripComboBox MyItemsComboBox
        {
            get
            {
                return this.myItemsComboBox;
            }
        }

        public SearchLocationManager LocationsManager
        {
            get
            {
                return this.locationsManager;
            }
        }

        /// <summary>
        /// Both properties read straight through to the presenter, so they are only usable after
        /// the constructor has created it.
        /// </summary>
        public bool AutoRefresh { get => this.presenter.AutoRefresh; }

        public bool StartupResults { get => this.presenter.StartupResults; }

        /// <summary>
        /// Exposed so callers can set an interval and start the timer; the form itself only stops
        /// it, in the Elapsed handler.
        /// </summary>
        public System.Timers.Timer ProcessingLabelTimer { get => this.processingLabelTimer; }

        /// <summary>
        /// Read once in OnLoad: if non-empty, its text is placed in the search-terms box instead of
        /// running the presenter's startup results.
        /// </summary>
        public string QuickSearchParameter { get => this.quickSearchParameter; set => this.quickSearchParameter = value; }

        /// <summary>
        /// Read once in OnLoad after the startup query; a non-empty value is passed to the
        /// locations manager to select that indexed location.
        /// </summary>
        public string SelectedLocationGuiD { get; set; }

        /// <summary>
        /// Updates the results status.
        /// </summary>
        /// <param name="text">The text.</param>
        internal void UpdateResultsStatus(string text)
        {
            // Also used by OnLoad to show a status while filters are built and to clear it
            // afterwards.
            this.labelResultStatus.Text = text;
        }

        /// <summary>
        /// Updates the date range text.
        /// </summary>
        /// <param name="text">The text.</param>
        internal void UpdateDateRangeText(string text)
        {
            this.labelEmailAge.Text = text;
        }

        /// <summary>
        /// Resets the form to its original state.
        /// </summary>
        internal void ResetAll()
        {
            // Restores each criterion in turn: all indexed locations, zero date slider, closed
            // date selector, empty option criteria, empty search terms and the first items-combo
            // entry.
            this.locationsManager.SelectAllIndexedLocations();
            this.trackBarAge.Value = 0;
            this.dateSelector.Close();
            this.optionsViewModel.Options.ClearCriteria();
            this.basicSearchTextBoxTerm.TextBox.Text = string.Empty;
            // If the index actually changes, SelectedIndexChanged fires and the options are
            // repopulated for all items rather than only the user's.
            this.myItemsComboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Toggles the automatic refresh option.
        /// </summary>
        internal void ToggleAutoRefresh()
        {
            // Flips the presenter's flag; the form keeps no copy, so AutoRefresh always reflects
            // the presenter.
            this.presenter.AutoRefresh = !this.presenter.AutoRefresh;
        }

        /// <summary>
        /// Toggles the startup resultss option.
        /// </summary>
        internal void ToggleStartupResults()
        {
            this.presenter.StartupResults = !this.presenter.StartupResults;
        }

        /// <summary>
        /// Refreshes results manually.
        /// </summary>
        internal void RefreshManually()
        {
            // Runs a refresh through the presenter whether or not auto refresh is on.
            this.presenter.ManualRefresh();
        }

        /// <summary>
        /// Hides processing label.
        /// </summary>
        internal void HideProcessingLabel()
        {
            // Hides the label at once; the processing label timer does the same thing after a
            // delay.
            this.ProcessingLabel.Visible = false;
        }

        #region Overridden Methods

        protected override void OnHandleCreated(EventArgs e)
        {
            // The base call creates the handle first, so the listener is attached to a handle that
            // exists.
            base.OnHandleCreated(e);

            // Once assigned, the listener sees the form's window messages, which is how a shutdown
            // request reaches Listener_ShutdownRequested.
            this.listener.AssignHandle(this.Handle);
            this.listener.ShutdownRequested += this.Listener_ShutdownRequested;
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            // Released before the base call so the listener lets go of the handle before it is
            // destroyed.
            this.listener.ReleaseHandle();

            base.OnHandleDestroyed(e);
        }

        /// <summary>
        /// On load event
        /// </summary>
        /// <param name="e">The reason of load event</param>
        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        protected override void OnLoad(EventArgs e)
        {
            // Raises the Load event first, so Load subscribers run before any of the setup below.
            base.OnLoad(e);

            // The menu strip is created with DockStyle.None; docking it at the top only now places
            // it above the secondary tool strip inside the top panel.
            this.mainMenuStrip.Dock = DockStyle.Top;

            // Ensure combo text area drawn is correct
            this.InitializeMyItemsCombo();

            // Search locations menu wires into the locations combo manager
            this.resultsView.SearchLocationManager = this.locationsManager;

            // Bind Locations combobox to Presenter.LocationsDescription property.
            this.DataBindings.Add(
                new Binding(
                    "Text",
                    this.presenter,
                    "TitleText"));

            // One-way binding: DataSourceUpdateMode.Never means text typed into the locations box
            // is never written back to LocationsDescription.
            Binding locationsBinding = new Binding(
                "Text",
                this.presenter,
                "LocationsDescription",
                false,
                DataSourceUpdateMode.Never);

            // The form's Text is bound just above to TitleText, so the window title and the
            // locations box both follow the presenter.
            this.basicSearchTextBoxLocations.TextBox.DataBindings.Add(locationsBinding);
            
            // Sets the renderer that tool strips using ManagerRenderMode draw with, such as the
            // status strip, and overrides several background and text colours.
            this.ApplyCustomColors();

            // Set cue banner
            Wrappers.SetCueBanner(
                this.basicSearchTextBoxTerm.TextBox.Handle,
                search.SearchTermsText);

            // Help text shown by the underlying user control for the search-terms box; the
            // locations box gets its own text in the constructor.
            this.basicSearchTextBoxTerm.UnderlyingUserControl.ExplanatoryText =
                    "Searches all fields for matching documents.\n\n" +
                    "• Search for parts of a word using wildcards. e.g. 127* results in:\n" +
                    "            1277, 1278 and 1279 being matched\n\n" +
                    "• Search for a phrase by using quotation marks. e.g. \"License number 1276\"\n\n" +
                    "• Search for similar spellings using a tilde. e.g. License~ results in:\n" +
                    "            license, licences, licensing etc. being matched\n\n" +
                    "For more examples refer to \"Advanced search terms\" in the help file.";

            // Create clear button within Search terms textbox.
            this.searchTermsClearButton = CreateTextboxClearButton(
                this.basicSearchTextBoxTerm.TextBox,
                global::MmSearch.Properties.Resources.ClearText.ToBitmap());

            // Clicking the button only clears the text box; any search triggered by that change is
            // left to whatever handles the text box.
            this.searchTermsClearButton.Click += this.SearchTermsClearButton_Click;

            // Resize and reposition controls within Basic Search tool strip
            this.ResetBasicSearchControlsSize();

            // Set heights of basic search controls
            this.SetBasicSearchControlsHeight();

            // Handle the settings
            this.presenter.LoadSettings();

            // Make MmSearch content visible
            this.controlHost.Visible = true;

            // Pre search scripts run here
            this.InitialiseScriptRunner();
            // Scripts run after the presenter has loaded settings and before the locations
            // refresh, so form state they set overrides saved settings and is picked up by the
            // refresh.
            this.ExecuteScripts();

            //Refresh locations now that we have the options applied
            this.locationsManager.Refresh();


            // Filter seeding is the first step that reads the index; an IOException here means the
            // index is unavailable and the application is asked to exit.
            try
            {
                //Build the filters
                this.UpdateResultsStatus(MmSearch.Properties.Resources.BuildingStatus);
                // The seeder works with the refreshed locations, so it must follow the locations
                // refresh.
                FilterSeeder filterSeeder = new FilterSeeder(this.locationsManager, this.indexData);
                filterSeeder.Announce += this.RelayAnnounce;
                this.resultsView.LoadingResultsPicture.Visible = true;
                // The loading picture is shown for the duration of Seed and hidden again on
                // success or on IOException.
                filterSeeder.Seed();                
                this.resultsView.LoadingResultsPicture.Visible = false;
            }
            catch (IOException ioe)
            {
                // The report carries the exception message and stack trace; the user then sees
                // only the generic message from resources.
                this.OnAnnounce(new Pellenex.Diagnostics.Report(Pellenex.Diagnostics.ReportLevelType.Problem, this, Pellenex.Diagnostics.PrivacyLevelType.Full,
                    string.Format("Search index is unavailable ({0})", ioe.Message), ioe.StackTrace));

                // Display message                
                Pellenex.Wpf.Themes.CustomControls.MessageBox.CustomMessageBox.Show(
                    MmSearch.Properties.Resources.IndexUnavailable,
                    "ValvaRo",
                    Pellenex.Wpf.Themes.CustomControls.MessageBox.MessageBoxIcon.Information);

                this.resultsView.LoadingResultsPicture.Visible = false;
                // Application.Exit is asked to close the application and the return skips starting
                // the client and the startup query; the finally block still clears the status
                // text.
                Application.Exit();
                return;
            }
            finally
            {
                // Runs on success and on the IOException path, so the building-status text never
                // stays in the status bar.
                this.UpdateResultsStatus(String.Empty);
            }

            // Spin up communication with indexer
            this.clientCommunicator.Go();

            // Do the query we will show on startup
            if (string.IsNullOrEmpty(this.quickSearchParameter))
            {
                // No quick search was requested, so the presenter decides what results appear on
                // startup.
                this.presenter.ShowStartupResults();
            }
            else
            {
                // A quick search only fills the search-terms box with the stored parameter.
                this.ProcessQuickSearch();
            }

            // Applied after the startup query, so a requested location replaces the selection the
            // startup query used.
            if (!string.IsNullOrEmpty(this.SelectedLocationGuiD))
            {
                this.locationsManager.SelectIndexedLocation(this.SelectedLocationGuiD);
            }

            // Any failure from AttachSocialMap during construction is reported here, because no
            // Announce subscriber could exist yet while the constructor ran.
            if (this.socialMapException != null)
            {
                this.OnAnnounce(new Pellenex.Diagnostics.Report(
                    Pellenex.Diagnostics.ReportLevelType.Expected,
                    this,
                    Pellenex.Diagnostics.PrivacyLevelType.Full,
                    this.socialMapException.ToString(),
                    this.socialMapException.Message + " :: " +
                    this.socialMapException.StackTrace + ":: " +
                    this.socialMapException.Source + "::" +
                    (this.socialMapException.InnerException != null ?
                        this.socialMapException.InnerException.ToString() : string.Empty)));
                // Cleared so the failure is reported only once, even if OnLoad runs again.
                this.socialMapException = null;
            }
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.Form.Closing" /> event.
        /// </summary>
        /// <param name="e">A <see cref="T:System.ComponentModel.CancelEventArgs" /> that contains the event data.</param>
        protected override void OnClosing(CancelEventArgs e)
        {
            // Settings are saved before Closing is raised, so they are saved even when a Closing
            // handler cancels the close.
            this.presenter.SaveSettings();

            base.OnClosing(e);
        }

        /// <summary>
        /// Releases the unmanaged resources used by the form and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // The base call disposes the control tree first; the helpers below are then disposed
            // individually, each checked for null because fields such as socialMap stay null when
            // the social map was not attached.
            base.Dispose(disposing);
            if (disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }                

                if (this.dateSelector != null)
                {
                    this.dateSelector.Dispose();
                }
                
                // The search-terms box is disposed explicitly here in addition to the base
                // disposal of the form's controls.
                if (this.basicSearchTextBoxTerm != null)
                {
                    this.basicSearchTextBoxTerm.Dispose();
                }

                if (this.presenter != null)
                {
                    this.presenter.Dispose();
                }

                if (this.optionsManager != null)
                {
                    this.optionsManager.Dispose();
                }

                if (this.socialMap != null)
                {
                    this.socialMap.Dispose();
                }
                
                if (this.clientCommunicator != null)
                {
                    // The field is typed as IClient, so it is disposed only when the concrete
                    // client also implements IDisposable.
                    IDisposable d = this.clientCommunicator as IDisposable;
                    if (d != null)
                    {
                        d.Dispose();
                    }
                }

                if (this.processingLabelTimer != null)
                {
                    this.processingLabelTimer.Dispose();
                }

                // The index passed to the constructor is disposed here, so the form is its last
                // user.
                if (this.indexData != null)
                {
                    this.indexData.Dispose();
                }
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Places the button inside the text box's right edge. With a client size of 200 x 24 the
        /// button is 20 x 22 at (179, 1), leaving a 1 pixel border on the right, top and bottom.
        /// </summary>
        private static Button CreateTextboxClearButton(TextBox textBox, Image image)
        {
            System.Drawing.Size textBoxSize = textBox.ClientSize;

            Button clearButton = new Button();

            // Position/sizes button.
            clearButton.Size = new Size(20, textBoxSize.Height - 2);
            // Uses the text box size at the time of the call; OnLoad calls this before the boxes
            // are resized and DPI-scaled, and the right anchor then keeps the button at the right
            // edge as the width changes.
            clearButton.Location = new Point(textBoxSize.Width - clearButton.Width - 1, 1);
            clearButton.Cursor = System.Windows.Forms.Cursors.Default;
            clearButton.Image = image;
            clearButton.FlatStyle = FlatStyle.Flat;
            clearButton.FlatAppearance.BorderColor = PellenexColours.EditControlBackgroundColour;
            clearButton.TabStop = false;
            clearButton.Anchor = AnchorStyles.Right;

            // Added as a child of the text box itself, so the button moves with the box.
            textBox.Controls.Add(clearButton);

            // Prevent text from being drawn into the clear button by adding a margin - margin clicks into the textbox.
            Wrappers.SetEditControlRightMargin(textBox.Handle, clearButton.Width);

            // Returned so OnLoad can wire the Click handler that clears the text.
            return clearButton;
        }

        /// <summary>
        /// Handles the Click event of the clear button within the search terms textbox.
        /// </summary>
        private void SearchTermsClearButton_Click(object sender, EventArgs e)
        {
            this.basicSearchTextBoxTerm.TextBox.Clear();
        }

        /// <summary>
        /// Initialises pre-search script runner
        /// </summary>
        private void InitialiseScriptRunner()
        {
            // Scripts can access these object instances to set form state
            List<Tuple<string, object>> globalDictionary = new List<Tuple<string, object>>();
            // Each entry pairs a name with an object that pre-search scripts can reach; changing a
            // name changes what scripts must use.
            globalDictionary.Add(new Tuple<string, object>("_searchForm", this));
            globalDictionary.Add(new Tuple<string, object>("_searchMenu", this.mainMenuStrip));
            globalDictionary.Add(new Tuple<string, object>("_searchToolbar", this.secondaryToolStrip));
            globalDictionary.Add(new Tuple<string, object>("_optionsManager", this.optionsManager));
            globalDictionary.Add(new Tuple<string, object>("_searchResultsView", this.resultsView));
            globalDictionary.Add(new Tuple<string, object>("_searchPresenter", this.presenter));

            // DirectoryInfo is built on the assembly file's path, so Parent is the folder that
            // contains the assembly; that folder is passed to the script runner.
            DirectoryInfo assemblyDirectoryInfo = new DirectoryInfo(Assembly.GetExecutingAssembly().Location);

            this.scriptRunner = new ScriptRunner(
                assemblyDirectoryInfo.Parent.FullName,
                "1.0",
                "brineLix",
                "ValvaRo",
                globalDictionary,
                true);

            // Script reports are relayed through the form like those from other collaborators.
            this.scriptRunner.Announce += this.RelayAnnounce;
        }

        /// <summary>
        /// Re-raises a collaborator's report as the form's own, so subscribers see the form as
        /// sender and lose the original sender.
        /// </summary>
        private void RelayAnnounce(object sender, Pellenex.Diagnostics.ReportEventArgs e)
        {
            this.OnAnnounce(e.Message);
        }

        /// <summary>
        /// Execute the pre-search scripts
        /// </summary>
        private void ExecuteScripts()
        {
            // Needs InitialiseScriptRunner to have run first, since scriptRunner is only assigned
            // there.
            this.scriptRunner.ExecuteScripts();
        }

        /// <summary>
        /// Uses the custom colour table we've established.
        /// Sets certain control background colours manually.
        /// </summary>
        private void ApplyCustomColors()
        {
            // Define how the menu items should be
            ToolStripManager.Renderer = new ToolStripProfessionalRenderer(new ColorTable());

            // Colours are applied in OnLoad after the controls exist; the renderer set just above
            // is global, so every tool strip in the application using ManagerRenderMode draws with
            // this colour table.
            this.trackBarAge.BackColor = PellenexColours.ToolStripBackgroundColour;
            this.BackColor = PellenexColours.ContainerBackgroundColour;
            this.splitContainerAdvancedOptions.BackColor = PellenexColours.ContainerBackgroundColour;
            this.splitter.BackColor = PellenexColours.ContainerBackgroundColour;
            this.panel1.BackColor = PellenexColours.ControlDarkBackgroundColour;

            // Search locations background and fore colour
            this.basicSearchTextBoxLocations.BackColor = PellenexColours.EditControlBackgroundColour;
            this.basicSearchTextBoxLocations.ForeColor = PellenexColours.EditControlTextColour;

            // Search terms background and fore colour
            this.basicSearchTextBoxTerm.BackColor = PellenexColours.EditControlBackgroundColour;
            this.basicSearchTextBoxTerm.ForeColor = PellenexColours.EditControlTextColour;

            // Items combo type background and fire colour
            this.myItemsComboBox.BackColor = PellenexColours.EditControlBackgroundColour;
            this.myItemsComboBox.ForeColor = PellenexColours.EditControlTextColour;

            this.statusStrip1.BackColor = PellenexColours.StatusbarBackgroundColour;
            this.statusStrip1.ForeColor = PellenexColours.StatusbarTextColour;
        }

        /// <summary>
        /// Makes search terms box span remaining size of toolstrip once locations box resized
        /// </summary>
        private void ToolStripBasicSearch_Resize(object sender, EventArgs e)
        {
            // Keeps the two search boxes splitting the strip's width every time the strip is
            // resized.
            this.ResetBasicSearchControlsSize();
        }

        /// <summary>
        /// Reserves 60 pixels for the locations button and item margins and gives each text box
        /// half of the rest. A 564 pixel wide strip gives 504, so each box is 252 pixels wide; with
        /// an odd remainder, integer division drops one pixel.
        /// </summary>
        private void ResetBasicSearchControlsSize()
        {
            // As restyle fixes control size in unexpected order locations box without further work 
            // Is made too big and term search box too small.
            // Add the buttons on the edges back into the overall width then share it between our
            // two toolstriptextbox controls.
            int availableSpace = this.rawSearchToolStrip.Bounds.Width - 60;

            this.basicSearchTextBoxLocations.Width = availableSpace / 2;
            this.basicSearchTextBoxTerm.Width = availableSpace / 2;
        }

        /// <summary>
        /// Scales a 30 pixel height at 96 DPI to the screen's vertical DPI, truncating: at 120 DPI
        /// the height is 30 * 120 / 96 = 37.5, stored as 37.
        /// </summary>
        private void SetBasicSearchControlsHeight()
        {
            using (Graphics g = this.CreateGraphics())
            {
                int height = 30;

                this.basicSearchTextBoxLocations.Height = (int)(g.DpiY * height / 96);
                this.basicSearchTextBoxTerm.Height = (int)(g.DpiY * height / 96);
            }
        }

        /// <summary>
        /// Each entry in the reading-pane submenu must be a ToolStripMenuItem, because the foreach
        /// casts every item. Every entry is unchecked; Right shows the preview beside the results
        /// with a vertical splitter, Bottom stacks it below with a horizontal one, and Off
        /// collapses the preview panel.
        /// </summary>
        private void MenuViewReadingPane_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            if (sender is ToolStripMenuItem menu)
            {
                foreach (ToolStripMenuItem item in menu.DropDownItems)
                {
                    item.Checked = false;              

                    // The layout decision depends only on the clicked item, so repeating it on
                    // each loop pass gives the same final layout.
                    if (!e.ClickedItem.Equals(this.menuViewReadingPaneOff))
                    {
                        this.splitContainerAdvancedOptions.Panel2Collapsed = false;
                        if (e.ClickedItem.Equals(this.menuViewReadingPaneBottom))
                        {
                            this.splitContainerAdvancedOptions.Orientation = Orientation.Horizontal;
                        }
                        else
                        {
                            this.splitContainerAdvancedOptions.Orientation = Orientation.Vertical;
                        }
                    }
                    else
                    {
                        this.splitContainerAdvancedOptions.Panel2Collapsed = true;
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread because the timer's SynchronizingObject is the form; stopping here
        /// makes each start hide the label once.
        /// </summary>
        private void ProcessingLabelTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            this.processingLabel.Visible = false;
            this.processingLabelTimer.Stop();
        }

        #region Events and Event Handlers

        /// <summary>
        /// Initializes custom draw handlers for the MyItemsComboBox.
        /// </summary>
        private void InitializeMyItemsCombo()
        {
            // Owner drawing makes the combo raise DrawItem for each entry, which
            // MyItemsCombo_DrawItem handles.
            this.myItemsComboBox.ComboBox.DrawMode = DrawMode.OwnerDrawFixed;

            using (Graphics g = this.CreateGraphics())
            {
                // Item height is 24 pixels at 96 DPI, scaled by the horizontal DPI: at 144 DPI
                // each item is 36 pixels high.
                this.myItemsComboBox.ComboBox.ItemHeight = (int)(g.DpiX * 24 / 96);
            }

            // Item drawing handler.
            this.myItemsComboBox.ComboBox.DrawItem += this.MyItemsCombo_DrawItem;
        }

        /// <summary>
        /// Wired in InitializeComponent; it also fires when ResetAll sets the index back to 0.
        /// </summary>
        private void MyItemsCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Only an exact match with the "My items" text counts as mine-only; any other text,
            // including an empty one, means all items.
            bool mineOnly = this.myItemsComboBox.Text.Equals("My items");
            this.optionsViewModel.Options.PopulateBetweenField(mineOnly);
        }

        #region Owner-Drawn ComboBox Logic

        /// <summary>
        /// An index below zero draws nothing. A selected entry is filled with the selection colour
        /// and drawn in edit-text colour; any other entry uses the default background and the
        /// event's fore colour, with text centred vertically either way.
        /// </summary>
        private void MyItemsCombo_DrawItem(object sender, DrawItemEventArgs e)
        {
            int index = e.Index;
            ComboBox comboBox = sender as ComboBox;

            StringFormat sf = new StringFormat();
            sf.LineAlignment = StringAlignment.Center;

            if (index >= 0)
            {
                object listItem = comboBox.Items[index];
                if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
                {
                    e.Graphics.FillRectangle(
                        new SolidBrush(PellenexColours.ControlSelectionColour),
                        e.Bounds);

                    e.Graphics.DrawString(
                        listItem.ToString(),
                        e.Font,
                        new SolidBrush(PellenexColours.EditControlTextColour),
                        e.Bounds,
                        sf);
                }
                else
                {
                    e.DrawBackground();
                    e.Graphics.DrawString(
                        listItem.ToString(),
                        e.Font,
                        new SolidBrush(e.ForeColor),
                        e.Bounds,
                        sf);
                }

                e.DrawFocusRectangle();
            }
        }

        #endregion
        #region Social Map Logic

        /// <summary>
        /// Handles the Selected event of the SearchTabControl control and used to enable the social map
        /// </summary>
        private void SearchTabControl_Selected(object sender, TabControlEventArgs e)
        {
            // The social map tab is removed whenever socialMap was not created, so this comparison
            // only succeeds while socialMap exists.
            if (e.TabPage == this.socialMapTabPage) this.socialMap.Enabled = true;
        }

        /// <summary>
        /// Handles the Deselected event of the SearchTabControl control and used to disable the social map
        /// </summary>
        private void SearchTabControl_Deselected(object sender, TabControlEventArgs e)
        {
            // Disabling on deselection means the social map is enabled only while its tab is in
            // front.
            if (e.TabPage == this.socialMapTabPage) this.socialMap.Enabled = false;
        }

        /// <summary>
        /// Creates the SocialMap object and attaches it to the UI host.
        /// </summary>
        private void AttachSocialMap()
        {
            // Stays false when the map is disabled in settings or creation throws, and the finally
            // block then removes the social map tab.
            bool attached = false;
            try
            {
                if (!this.IsSocialMapDisabled)
                {
                    this.socialMap = new SocialMap(this.resultsView);
                    this.socialMap.Announce += RelayAnnounce;
                    this.socialMap.SwitchToPreviewTab += SocialMap_SwitchToPreviewTab;
                    this.socialMapElementHost.Child = this.socialMap.Control;
                    attached = true;
                }
            }
            catch (Exception ex)
            {
                // The exception is kept instead of reported, because no subscriber can be attached
                // to Announce while the constructor runs; OnLoad reports and clears it.
                this.socialMapException = ex;
            }
            finally
            {
                if (!attached)
                {
                    // Removing the tab page means the tab events and SocialMapVisible never see a
                    // social map tab without a live socialMap.
                    this.searchTabControl.Controls.Remove(this.socialMapTabPage);
                }
            }
        }

        private void SocialMap_SwitchToPreviewTab(object sender, Pellenex.Diagnostics.ReportEventArgs e)
        {
            //Disable the social map once the user has double clicked and triggered the selection of the results pane
            this.socialMap.Enabled = false;
            // Selecting the preview tab raises Deselected for the social map tab, which disables
            // the map again.
            this.searchTabControl.SelectedTab = this.previewTabPage;
            this.searchTabControl.SelectedTab.Focus();
        }

        #endregion
        
        /// <summary>
        /// Used to process quick launch from quick access.
        /// </summary>
        private void ProcessQuickSearch()
        {
            // Only fills the search-terms box with the stored parameter; OnLoad calls this in
            // place of the presenter's startup results.
            this.basicSearchTextBoxTerm.TextBox.Text = this.quickSearchParameter;
        }

        private void MMSearchForm_ResizeBegin(object sender, EventArgs e)
        {
            // this prevents flickering and improves resize performance. 
            if (this.splitContainerAdvancedOptions.Focused)
            {
                // Moves focus off the split container to the results grid as a resize starts, so
                // the split container is not the focused control while the window is resized.
                this.resultsView.Focus();
            }
        }
        #endregion
        #endregion   

        #region Fields

        private System.ComponentModel.IContainer components;
        private MenuStrip mainMenuStrip;
        private ToolStripMenuItem menuFile;
        private ToolStripMenuItem menuFileOpen;
        private ToolStripSeparator toolStripSeparator;
        private ToolStripMenuItem menuFilePrint;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem menuFileExit;
        private ToolStripMenuItem menuEdit;
        private ToolStripMenuItem menuEditSelectAll;
        private ToolStripMenuItem menuView;
        private ToolStripMenuItem menuTools;
        private ToolStripMenuItem helpToolStripMenuItem;
        private ToolStripMenuItem menuEditDelete;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem menuEditMoveToLocation;
        private ToolStripMenuItem menuEditCopyToLocation;
        private ToolStripMenuItem menuToolsExploreLocation;
        private ToolStripMenuItem menuToolsExportResults;
        private ToolStripMenuItem menuViewSortColumnsBy;
        private ToolStripMenuItem menuViewDisplayColumns;
        private ToolStripSeparator toolStripSeparator6;
        private ToolStripMenuItem menuViewOptionsPane;
        private ToolStripMenuItem menuViewReadingPane;
        private ToolStripMenuItem menuViewReadingPaneRight;
        private ToolStripMenuItem menuViewReadingPaneBottom;
        private ToolStripMenuItem menuViewReadingPaneOff;
        private ToolStripMenuItem menuEditAddEditComment;
        private ToolStripSeparator toolStripSeparator3;
        private ContextMenuStrip previewCms;
        private ToolStripMenuItem previewCmsOpen;
        private ToolStripMenuItem previewCmsPrint;
        private ToolStripContainer searchContainer;
        private Splitter splitter;
        private Panel panel1;
        private ToolStripMenuItem menuHelpAboutValvaRo;
        private ToolStripSeparator toolStripSeparator5;
        private ToolStripMenuItem menuEditCopy;
        private ToolStripMenuItem menuViewOpenNewSearchWindow;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripSeparator toolStripSeparator8;
        private ToolStripMenuItem menuEditSendLink;
        private ToolStripSeparator toolStripSeparator9;
        private ToolStripSeparator toolStripSeparator10;
        private ToolStripSeparator toolStripSeparator11;
        private ToolStripMenuItem menuViewStartupResults;
        private StatusStrip statusStrip1;
        private SplitContainer splitContainerAdvancedOptions;
        private ToolStripStatusLabel labelResultStatus;
        private ToolStripStatusLabel labelMigrationStatus;
        private System.Windows.Forms.Integration.ElementHost controlHost;
        private ResultsView resultsView;
        private WebBrowser htmlPreview;
        private ImageList imageListSearchForm;
        private ToolStripStatusLabel processingLabel;
        private ToolStripMenuItem menuHelpValvaRoHomePage;
        private ToolStripMenuItem menuViewResetAll;
        private ToolStripMenuItem menuViewEnableAutoRefresh;
        private ToolStripMenuItem menuViewRefreshManually;
        private ToolStripMenuItem menuHelpGettingStarted;
        private ToolStripMenuItem menuHelpQuickGuide;
        private ToolStripMenuItem menuHelpOnlineTutorials;
        private ToolStripMenuItem menuValvaRoDocumentation;
        private ToolStripMenuItem menuValvaRoSearchDocumentation;
        private ToolStripMenuItem menuHelpContactPellenex;
        private ToolStrip secondaryToolStrip;
        private ToolStripLabel labelEmailAge;
        private ToolStripTrackBar trackBarAge;
        private ToolStripButton buttonSentDate;
        private ToolStripComboBox myItemsComboBox;
        private ToolStripButton buttonResetAll;
        private ToolStrip rawSearchToolStrip;
        private ToolStripPellenexTextBox basicSearchTextBoxLocations;
        private ToolStripButton rawSearchButtonLocations;
        private ToolStripPellenexTextBox basicSearchTextBoxTerm;
        private ToolStripButton buttonShowInGroups;
        private ToolStripDropDownButton buttonDisplayColumns;
        private ToolStripButton buttonPrintMessages;
        private ToolStripButton buttonExportResults;
        private ToolStripButton buttonRefreshManually;
        private ToolStripButton buttonSearchStatus;
        private TabControl searchTabControl;
        private TabPage previewTabPage;
        private TabPage socialMapTabPage;
        private System.Windows.Forms.Integration.ElementHost socialMapElementHost;
        private ToolStripMenuItem previewCmsOpenFromCache;
        private ToolStripMenuItem menuFileOpenFromCache;
        private ToolStripMenuItem menuViewLocationsDialog;
        private ToolStripSeparator toolStripSeparator12;
        /// <summary>
        /// Owned by the form from construction and disposed in Dispose.
        /// </summary>
        private Index indexData;
        /// <summary>
        /// Created on the index's communication directory in the constructor and started with Go
        /// only after filter seeding succeeds in OnLoad.
        /// </summary>
        private IClient clientCommunicator;
        private OptionsUserControl wpfOptionsControl;
        private OptionsUserControlViewModel optionsViewModel;
        /// <summary>
        /// Null when the social map is disabled in settings or failed to be created; its tab is
        /// then removed.
        /// </summary>
        private SocialMap socialMap;
        private SearchLocationManager locationsManager;
        private OptionsManager optionsManager;
        private MMSearchFormPresenter presenter;
        private DateSelectionPresenter dateSelector;
        private Button searchTermsClearButton;
        /// <summary>
        /// Assigned in InitialiseScriptRunner during OnLoad and used by ExecuteScripts straight
        /// after.
        /// </summary>
        private ScriptRunner scriptRunner;
        private System.Timers.Timer processingLabelTimer;
        private string quickSearchParameter;
        /// <summary>
        /// Holds a social map creation failure from the constructor until OnLoad reports it, then
        /// reset to null.
        /// </summary>
        private Exception socialMapException;

        #endregion
    }
}
