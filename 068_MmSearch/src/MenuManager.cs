/*
 * Wires the search window's main menu, row and preview context menus and toolbars to actions on
 * the selected result locations, and keeps each item's enabled state, text and check mark in line
 * with the current selection. Items are found by name through static lookups that search a fixed
 * list of tool strips through ToolStripManager, so the constructor and the handlers rely on those
 * strips already existing. The constructor builds per-column sort and display menu items, hooks
 * the handlers and fills itemMenuLookups, which maps one action key to an item name in each of the
 * "main", "context" and "toolbar" areas so that EnableContextSensitiveMenu can apply one rule set
 * to any area. Actions split the selection by protocol with the FilterLocationsBy helpers and hand
 * each group to that protocol's handler. They then check which items really changed and raise
 * MessagesDeleted, MessagesCopied, MessagesMoved or MessagesModified with only those.
 */
using ValvaRo.Common.Native;
using ValvaRo.Protocols;
using Pellenex.Diagnostics;
using Pellenex.ValvaRo.Indexer.Components;
using Pellenex.UserInterface;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using ValvaRo.Search.Utilities;

namespace MmSearch
{
	/// <summary>
	/// Errors found while handling menu actions are reported through the Announce event, in some
	/// handlers together with a message box, rather than being thrown to the caller.
	/// </summary>
	internal class MenuManager : IReporter, IDisposable
	{
		/// <summary>
		/// Created and restored in the full constructor and released by Dispose. Its
		/// PeriodicCommitInterval sets how long the processing label timer runs after an action. It
		/// stays null on an instance made with the parameterless constructor.
		/// </summary>
		private readonly IndexerTuning indexerTuningParameters;
		/// <summary>
		/// Static, so every instance shares it: it maps a result column name to whether that column
		/// is shown. CreateMenuItemsForResultColumns reads an entry for every column, so each
		/// column name must already be in the map before the full constructor runs, or the indexer
		/// throws KeyNotFoundException.
		/// </summary>
		private static Dictionary<string, bool> checkedItems = new Dictionary<string, bool>();
		private MMSearchForm searchForm;
		private ResultsView resultsView;
		private WebBrowser htmlPreview;
		/// <summary>
		/// Area name mapped to (action key mapped to item name). The same key, such as "Print",
		/// resolves to a different item in each area, so EnableContextSensitiveMenu can set state
		/// without knowing which menu it is updating. The "toolbar" area has its own keys and lacks
		/// most of the menu keys.
		/// </summary>
		private readonly Dictionary<string, Dictionary<string, string>> itemMenuLookups = new Dictionary<string, Dictionary<string, string>>();
		private bool installationInternal = false;
		/// <summary>
		/// One entry per results column, in column order, created by
		/// CreateMenuItemsForResultColumns and checked by OnSortColumnBy and ResetSortColumnsBy.
		/// </summary>
		private List<ToolStripMenuItem> sortColumnByMenuItems = new List<ToolStripMenuItem>();
		/// <summary>
		/// Also one entry per column in column order. SetCalendarColumnsVisibility indexes this
		/// list by a column's Index, so its order must match resultsView.Columns.
		/// </summary>
		private List<ToolStripMenuItem> displayColumnMenuItems = new List<ToolStripMenuItem>();
		/// <summary>
		/// Makes a second Dispose call do nothing.
		/// </summary>
		private bool disposed = false;

		public event EventHandler<LocationCollectionEventArgs> MessagesModified;
		public event EventHandler<DocumentsMovedEventArgs> MessagesMoved;
		public event EventHandler<DocumentsMovedEventArgs> MessagesCopied;
		public event EventHandler<LocationCollectionEventArgs> MessagesDeleted;

		public event EventHandler<ReportEventArgs> Announce;

		/// <summary>
		/// Gives other code access to the shared visibility map; OnDisplayColumns writes each user
		/// choice back into it.
		/// </summary>
		public static Dictionary<string, bool> CheckedItems
		{
			get { return checkedItems; }
		}

		/// <summary>
		/// Looked up by name on every access; it is the first strip that ToolStripItem searches.
		/// </summary>
		private static ToolStrip MainToolbar
		{
			get { return ToolStrip("secondaryToolStrip"); }
		}

		#region Constructor

		/// <summary>
		/// Sets up nothing: no menus are wired, and members that use searchForm, resultsView or
		/// indexerTuningParameters find them null.
		/// </summary>
		public MenuManager() { }
		/// <summary>
		/// Order matters here: the column menu items must exist before AddSortColumnByMenuItems
		/// adds them and the Show in groups item to the View menu, and that item must exist before
		/// its Click handler is hooked by name further down. The lookups are filled last, just
		/// before the toolbar state is first set, because EnableContextSensitiveMenu reads them.
		/// </summary>
		public MenuManager(MMSearchForm searchForm, ResultsView resultsView, WebBrowser htmlPreview)
		{
			// The identification object is disposed as soon as its flag has been copied.
			using (var identification = new Common.Registry.InstallationIdentification())
			{
				this.installationInternal = identification.InstallationInternal;
			}

			this.searchForm = searchForm;
			this.resultsView = resultsView;
			this.htmlPreview = htmlPreview;

			this.CreateMenuItemsForResultColumns();
			this.AddSortColumnByMenuItems();
			this.SetIcons();

			// Restore loads the stored tuning values; ShowProgressIndicator later reads
			// PeriodicCommitInterval from them.
			this.indexerTuningParameters = IndexerTuning.Create();
			this.indexerTuningParameters.Restore();

			// Every selection change refreshes the toolbar state and the visibility of the
			// appointment columns and their menu entries.
			this.resultsView.OnResultsSelectionChanged += this.ResultsView_OnResultsSelectionChanged;

			// main menu items
			ToolStripMenuItem("menuFile").DropDownOpening += this.OnMenuDropDownOpening;
			ToolStripMenuItem("menuEdit").DropDownOpening += this.OnMenuDropDownOpening;
			// The View menu has its own opening handler because it also syncs check marks, the
			// sort state and the display column list.
			ToolStripMenuItem("menuView").DropDownOpening += this.OnViewMenuDropDownOpening;
			ToolStripMenuItem("menuTools").DropDownOpening += this.OnMenuDropDownOpening;
			ToolStripMenuItem("menuFileOpen").Click += this.OnOpen;
			ToolStripMenuItem("menuFileOpenFromCache").Click += this.OnOpenFromCache;
			ToolStripMenuItem("menuFilePrint").Click += this.OnPrint;
			ToolStripMenuItem("menuFileExit").Click += this.OnExit;
			ToolStripMenuItem("menuEditSelectAll").Click += this.OnSelectAll;
			ToolStripMenuItem("menuEditAddEditComment").Click += this.OnAddEditComment;
			ToolStripMenuItem("menuEditCopy").Click += this.OnCopy;
			ToolStripMenuItem("menuEditCopyToLocation").Click += this.OnCopyToLocation;
			ToolStripMenuItem("menuEditMoveToLocation").Click += this.OnMoveToLocation;
			ToolStripMenuItem("menuEditDelete").Click += this.OnDelete;
			ToolStripMenuItem("menuEditSendLink").Click += this.OnSendLink;
			ToolStripMenuItem("menuViewOpenNewSearchWindow").Click += this.OnNew;
			ToolStripMenuItem("menuViewLocationsDialog").Click += this.OnLocationsDialog;
			ToolStripMenuItem("menuViewResetAll").Click += this.OnResetAll;
			// This is the item AddSortColumnByMenuItems created under the sort submenu; the
			// recursive Find in ToolStripMenuItem locates it there.
			ToolStripMenuItem("menuViewShowInGroups").Click += this.OnMenuShowInGroups;
			ToolStripMenuItem("menuViewOptionsPane").Click += this.OnOptionsPane;
			ToolStripMenuItem("menuViewEnableAutoRefresh").Click += this.OnToggleAutoRefresh;
			ToolStripMenuItem("menuViewStartupResults").Click += this.OnToggleStartupResults;
			ToolStripMenuItem("menuViewRefreshManually").Click += this.OnRefreshManually;
			ToolStripMenuItem("menuToolsExploreLocation").Click += this.OnExplore;
			ToolStripMenuItem("menuToolsExportResults").Click += this.OnExportResults;
			ToolStripMenuItem("menuHelpQuickGuide").Click += this.OnQuickGuide;
			ToolStripMenuItem("menuHelpOnlineTutorials").Click += this.OnOnlineTutorials;
			ToolStripMenuItem("menuValvaRoDocumentation").Click += this.OnOnlineHelp;
			ToolStripMenuItem("menuValvaRoSearchDocumentation").Click += this.OnOnlineSearchHelp;
			ToolStripMenuItem("menuHelpValvaRoHomePage").Click += this.OnValvaRoHomePage;
			ToolStripMenuItem("menuHelpContactPellenex").Click += this.OnContactPellenex;
			ToolStripMenuItem("menuHelpAboutValvaRo").Click += this.OnAboutBox;

			// toolbar items
			ToolStripItem("buttonShowInGroups").Click += this.OnButtonShowInGroups;
			// The toolbar button starts in step with the view's grouping state; both grouping
			// handlers write the new state back to it.
			ToolStripButton("buttonShowInGroups").Checked = this.resultsView.EnableGroups;
			// The columns list is shown from a Click handler that fills the drop-down and opens it
			// itself.
			ToolStripItem("buttonDisplayColumns").Click += this.OnToolBarDropDownOpening;
			ToolStripItem("buttonPrintMessages").Click += this.OnPrint;
			ToolStripItem("buttonExportResults").Click += this.OnExportResults;
			ToolStripItem("buttonResetAll").Click += this.OnResetAll;
			ToolStripItem("buttonRefreshManually").Click += this.OnRefreshManually;
			ToolStripItem("buttonSearchStatus").Click += this.OnButtonSearchStatus;

			// This item lives on rawSearchToolStrip, which ToolStripItem searches after the main
			// toolbar.
			ToolStripItem("rawSearchButtonLocations").Click += this.OnLocationsDialog;

			// The row context menu recomputes its enabled state each time it opens, using the
			// "context" area.
			this.resultsView.ContextMenuStrip.Opening += this.OnResultsCmsOpening;
			ToolStripMenuItem("rowCmsOpen").Click += this.OnOpen;
			ToolStripMenuItem("rowCmsOpenFromCache").Click += this.OnOpenFromCache;
			ToolStripMenuItem("rowCmsPrint").Click += this.OnPrint;
			ToolStripMenuItem("rowCmsSelectAll").Click += this.OnSelectAll;
			ToolStripMenuItem("rowCmsAddEditComment").Click += this.OnAddEditComment;
			ToolStripMenuItem("rowCmsCopy").Click += this.OnCopy;
			ToolStripMenuItem("rowCmsCopyToLocation").Click += this.OnCopyToLocation;
			ToolStripMenuItem("rowCmsMoveToLocation").Click += this.OnMoveToLocation;
			ToolStripMenuItem("rowCmsDelete").Click += this.OnDelete;
			ToolStripMenuItem("rowCmsExploreLocation").Click += this.OnExplore;
			ToolStripMenuItem("rowCmsSendValvaRoLink").Click += this.OnSendLink;
			ToolStripMenuItem("rowCmsExportResults").Click += this.OnExportResults;

			// The preview menu only checks whether the first selected item has a cached copy.
			this.searchForm.HtmlPreview.ContextMenuStrip.Opening += this.OnPreviewCmsOpening;
			ToolStripMenuItem("previewCmsOpen").Click += this.OnPreviewOpen;
			ToolStripMenuItem("previewCmsOpenFromCache").Click += this.OnPreviewOpenFromCache;
			ToolStripMenuItem("previewCmsPrint").Click += this.OnPrintFromPreview;

			// menu display columns
			this.resultsView.ColumnHeaderMouseClick += this.OnResultsDisplayColumnsDropDownOpening;

			// These keys match the ones EnableContextSensitiveMenu reads. Each value must name an
			// existing item, since the lookups throw ArgumentOutOfRangeException for an unknown
			// name.
			this.itemMenuLookups["main"] = new Dictionary<string, string>();
			this.itemMenuLookups["main"]["Open"] = "menuFileOpen";
			this.itemMenuLookups["main"]["OpenFromCache"] = "menuFileOpenFromCache";
			this.itemMenuLookups["main"]["Print"] = "menuFilePrint";
			this.itemMenuLookups["main"]["SelectAll"] = "menuEditSelectAll";
			this.itemMenuLookups["main"]["AddEditComment"] = "menuEditAddEditComment";
			this.itemMenuLookups["main"]["Copy"] = "menuEditCopy";
			this.itemMenuLookups["main"]["CopyToLocation"] = "menuEditCopyToLocation";
			this.itemMenuLookups["main"]["MoveToLocation"] = "menuEditMoveToLocation";
			this.itemMenuLookups["main"]["Delete"] = "menuEditDelete";
			this.itemMenuLookups["main"]["SendLink"] = "menuEditSendLink";
			this.itemMenuLookups["main"]["ExportResults"] = "menuToolsExportResults";
			this.itemMenuLookups["main"]["ExploreLocation"] = "menuToolsExploreLocation";

			this.itemMenuLookups["context"] = new Dictionary<string, string>();
			this.itemMenuLookups["context"]["Open"] = "rowCmsOpen";
			this.itemMenuLookups["context"]["OpenFromCache"] = "rowCmsOpenFromCache";
			this.itemMenuLookups["context"]["Print"] = "rowCmsPrint";
			this.itemMenuLookups["context"]["SelectAll"] = "rowCmsSelectAll";
			this.itemMenuLookups["context"]["AddEditComment"] = "rowCmsAddEditComment";
			this.itemMenuLookups["context"]["Copy"] = "rowCmsCopy";
			this.itemMenuLookups["context"]["CopyToLocation"] = "rowCmsCopyToLocation";
			this.itemMenuLookups["context"]["MoveToLocation"] = "rowCmsMoveToLocation";
			this.itemMenuLookups["context"]["Delete"] = "rowCmsDelete";
			this.itemMenuLookups["context"]["ExploreLocation"] = "rowCmsExploreLocation";
			this.itemMenuLookups["context"]["SendLink"] = "rowCmsSendValvaRoLink";
			this.itemMenuLookups["context"]["ExportResults"] = "rowCmsExportResults";

			// Only "Print" and "ExportResults" are read for this area, because
			// EnableContextSensitiveMenu returns before it reaches the other keys.
			this.itemMenuLookups["toolbar"] = new Dictionary<string, string>();
			this.itemMenuLookups["toolbar"]["Group"] = "buttonShowInGroups";
			this.itemMenuLookups["toolbar"]["Columns"] = "buttonDisplayColumns";
			this.itemMenuLookups["toolbar"]["Print"] = "buttonPrintMessages";
			this.itemMenuLookups["toolbar"]["ExportResults"] = "buttonExportResults";
			this.itemMenuLookups["toolbar"]["Reset"] = "buttonResetAll";
			this.itemMenuLookups["toolbar"]["Refresh"] = "buttonRefreshManually";
			this.itemMenuLookups["toolbar"]["Locations"] = "rawSearchButtonLocations";

			// Sets the toolbar's first enabled state from whatever is selected when the manager is
			// built.
			this.EnableContextSensitiveMenu("toolbar");
		}

		/// <summary>
		/// Searches the main toolbar and then three more tool strips in a fixed order, including
		/// drop-down children, and returns the first match. A name used on two strips therefore
		/// resolves to the earlier strip. When no strip has the name it throws
		/// ArgumentOutOfRangeException rather than returning null.
		/// </summary>
		public static ToolStripItem ToolStripItem(string key)
		{
			var toolStripItems = MainToolbar.Items.Find(key, true);
			if (toolStripItems.Length > 0) return toolStripItems[0];

			toolStripItems = ToolStrip("rawSearchToolStrip").Items.Find(key, true);
			if (toolStripItems.Length > 0) return toolStripItems[0];

			toolStripItems = ToolStrip("optionsToolStrip").Items.Find(key, true);
			if (toolStripItems.Length > 0) return toolStripItems[0];

			toolStripItems = ToolStrip("optionsToolStrip1").Items.Find(key, true);
			if (toolStripItems.Length > 0) return toolStripItems[0];

			throw new ArgumentOutOfRangeException("key", key, "Unknown toolstrip item");
		}

		/// <summary>
		/// Looks the strip up by name through ToolStripManager.
		/// </summary>
		public static ToolStrip ToolStrip(string name)
		{
			return ToolStripManager.FindToolStrip(name);
		}

		/// <summary>
		/// Direct cast: throws InvalidCastException if the named item is not a ToolStripButton.
		/// </summary>
		public static ToolStripButton ToolStripButton(string key)
		{
			return (ToolStripButton)ToolStripItem(key);
		}

		/// <summary>
		/// Standard dispose pattern; there is no finalizer work to suppress beyond the call itself.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Get a ToolStripMenuItem by its key
		/// </summary>
		internal static ToolStripMenuItem ToolStripMenuItem(string key)
		{
			// Searches the main menu, the row and preview context menus and the status strip in
			// that order, including drop-down children. Every match is cast, so a non-menu item
			// with the name throws InvalidCastException, and an unknown name throws
			// ArgumentOutOfRangeException.
			var toolStripItems = ToolStripManager.FindToolStrip("mainMenuStrip").Items.Find(key, true);
			if (toolStripItems.Length > 0) return (ToolStripMenuItem)toolStripItems[0];

			toolStripItems = ToolStripManager.FindToolStrip("rowCms").Items.Find(key, true);
			if (toolStripItems.Length > 0) return (ToolStripMenuItem)toolStripItems[0];

			toolStripItems = ToolStripManager.FindToolStrip("previewCms").Items.Find(key, true);
			if (toolStripItems.Length > 0) return (ToolStripMenuItem)toolStripItems[0];

			toolStripItems = ToolStripManager.FindToolStrip("statusStrip1").Items.Find(key, true);
			if (toolStripItems.Length > 0) return (ToolStripMenuItem)toolStripItems[0];

			throw new ArgumentOutOfRangeException("key", key, "Unknown toolstrip menu item");
		}

		#endregion

		#region Properties

		/// <summary>
		/// Applies the same two toolbar rules as EnableContextSensitiveMenu("toolbar") straight
		/// from the view: Print needs exactly one selected row, and Export needs at least one row
		/// in the view.
		/// </summary>
		internal void Update()
		{
			var singleItemSelected = this.resultsView.SingleItemSelected;
			ToolStripItem("buttonPrintMessages").Enabled = singleItemSelected;
			ToolStripItem("buttonExportResults").Enabled = this.resultsView.RowCount > 0;
		}

		/// <summary>
		/// Read afresh on each use. Handlers call ToList on it once so that every later filter
		/// works on the same selection.
		/// </summary>
		private IEnumerable<ValvaRo.Search.Location> SelectedItems
		{
			get { return resultsView.SelectedLocations; }
		}

		#endregion

		#region Methods

		/// <summary>
		/// Only the managed path does any work, and the flag makes it run once. The null check
		/// covers instances made with the parameterless constructor.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing && !this.disposed)
			{
				if (this.indexerTuningParameters != null) this.indexerTuningParameters.Dispose();

				this.disposed = true;
			}
		}

		#region Update Methods

		/// <summary>
		/// The null check on locations runs at once because this is not an iterator; the Where is
		/// lazy. Membership uses the set's own comparer, which for these HashSet&lt;string&gt;
		/// literals is the default case-sensitive one, so "file" would not match "File". A null set
		/// means no filtering, and the input is returned unchanged.
		/// </summary>
		private static IEnumerable<ValvaRo.Search.Location> FilterLocationsByProtocol(IEnumerable<ValvaRo.Search.Location> locations, ISet<string> allowedProtocols)
		{
			if (locations == null) throw new ArgumentNullException("locations");
			if (allowedProtocols == null) return locations;
			return locations.Where(location => allowedProtocols.Contains(location.Protocol));
		}

		/// <summary>
		/// The lookup's Count is the number of distinct protocols: for example, two File items and
		/// one Outlook item give 2.
		/// </summary>
		private static ILookup<string, ValvaRo.Search.Location> GroupLocationsByProtocol(IEnumerable<ValvaRo.Search.Location> locations)
		{
			return locations.ToLookup(location => location.Protocol);
		}

		/// <summary>
		/// These are the protocols whose items may be copied; OnOpenFromCache and
		/// OnPreviewOpenFromCache use the same set to decide which items they open.
		/// </summary>
		private static IEnumerable<ValvaRo.Search.Location> FilterLocationsByAllowedCopyFromProtocols(IEnumerable<ValvaRo.Search.Location> locations)
		{
			var allowedProtocols = new HashSet<string> { "File", "Sharepoint", "Viewpoint", "Json", "Procore", "Quatator", "Synergy" ,"Pw"};
			return FilterLocationsByProtocol(locations, allowedProtocols);
		}

		/// <summary>
		/// Same as the copy set without its last two keys, so items of those two protocols can be
		/// copied but not moved.
		/// </summary>
		private static IEnumerable<ValvaRo.Search.Location> FilterLocationsByAllowedMoveFromProtocols(IEnumerable<ValvaRo.Search.Location> locations)
		{
			var allowedProtocols = new HashSet<string> { "File", "Sharepoint", "Viewpoint", "Json", "Procore", "Quatator" };
			return FilterLocationsByProtocol(locations, allowedProtocols);
		}

		/// <summary>
		/// Each of these single-protocol wrappers builds a new one-key set on every call and
		/// returns a lazy filter; callers call ToList on the result before counting or reusing it.
		/// </summary>
		private static IEnumerable<ValvaRo.Search.Location> FilterLocationsByFileProtocol(IEnumerable<ValvaRo.Search.Location> locations)
		{
			var allowedProtocols = new HashSet<string> { "File" };
			return FilterLocationsByProtocol(locations, allowedProtocols);
		}

		private static IEnumerable<ValvaRo.Search.Location> FilterLocationsByOutlookProtocol(IEnumerable<ValvaRo.Search.Location> locations)
		{
			var allowedProtocols = new HashSet<string> { "Outlook" };
			return FilterLocationsByProtocol(locations, allowedProtocols);
		}

		private static IEnumerable<ValvaRo.Search.Location> FilterLocationsBySharepointProtocol(IEnumerable<ValvaRo.Search.Location> locations)
		{
			var allowedProtocols = new HashSet<string> { "Sharepoint" };
			return FilterLocationsByProtocol(locations, allowedProtocols);
		}

		private static IEnumerable<ValvaRo.Search.Location> FilterLocationsByProjectwiseProtocol(IEnumerable<ValvaRo.Search.Location> locations)
		{
			var allowedProtocols = new HashSet<string> { "Pw" };
			return FilterLocationsByProtocol(locations, allowedProtocols);
		}

		private static IEnumerable<ValvaRo.Search.Location> FilterLocationsBySynergyProtocol(IEnumerable<ValvaRo.Search.Location> locations)
        {
			var allowedProtocols = new HashSet<string> { "Synergy" };
			return FilterLocationsByProtocol(locations, allowedProtocols);
        }

		private static IEnumerable<ValvaRo.Search.Location> FilterLocationsByProcoreProtocol(IEnumerable<ValvaRo.Search.Location> locations)
		{
			var allowedProtocols = new HashSet<string> { "Procore" };
			return FilterLocationsByProtocol(locations, allowedProtocols);
		}

		private static IEnumerable<ValvaRo.Search.Location> FilterLocationsByQuatatorProtocol(IEnumerable<ValvaRo.Search.Location> locations)
		{
			var allowedProtocols = new HashSet<string> { "Quatator" };
			return FilterLocationsByProtocol(locations, allowedProtocols);
		}

		private static IEnumerable<ValvaRo.Search.Location> FilterLocationsByViewPointProtocol(IEnumerable<ValvaRo.Search.Location> locations)
		{
			var allowedProtocols = new HashSet<string> { "Viewpoint" };
			return FilterLocationsByProtocol(locations, allowedProtocols);
		}

		private static IEnumerable<ValvaRo.Search.Location> FilterLocationsByJsonProtocol(IEnumerable<ValvaRo.Search.Location> locations)
		{
			var allowedProtocols = new HashSet<string> { "Json" };
			return FilterLocationsByProtocol(locations, allowedProtocols);
		}

		/// <summary>
		/// Calls MoveTo on the destination protocol's handler for all items, then returns the items
		/// now found at the destination. The returned sequence is lazy, so the existence checks run
		/// only when the caller enumerates it, which is after the move.
		/// </summary>
		private static IEnumerable<ValvaRo.Search.Location> MoveItems(IEnumerable<ValvaRo.Search.Location> items, Location destination)
		{
			ValvaRo.Protocols.ProtocolHandlers.ProtocolActions[destination.Protocol].MoveTo(items, destination);

			return CheckDestinationExistence(items, destination);
		}

		/// <summary>
		/// An iterator, so the argument checks run on first enumeration, not when the method is
		/// called. For each source item whose folder is not the destination folder, it builds a
		/// path from the destination folder, the file name that the source's own protocol handler
		/// gives and the destination separator, and yields the source if the destination handler
		/// reports that the path exists. Items already in the destination folder are never yielded,
		/// so copying an item onto its own folder reports nothing.
		/// </summary>
		private static IEnumerable<ValvaRo.Search.Location> CheckDestinationExistence(IEnumerable<ValvaRo.Search.Location> sourceItems, Location destination)
		{
			if (sourceItems == null) throw new ArgumentNullException("sourceItems");
			if (destination == null) throw new ArgumentNullException("destination");
			if (!destination.IsFolder) throw new ArgumentOutOfRangeException("destination", destination, "Destination location must be a folder");

			foreach (var item in sourceItems)
			{
				if (!destination.FolderEquals(item))
				{
					var itemName = ValvaRo.Protocols.ProtocolHandlers.ProtocolActions[item.Protocol].GetFileName(item);
					var destinationPath = new ValvaRo.Search.PathInformation(destination.FolderName, itemName, destination.FolderSeparator);
					if (ValvaRo.Protocols.ProtocolHandlers.ProtocolActions[destination.Protocol].ItemExists(destinationPath)) yield return item;
				}
			}
		}

		/// <summary>
		/// Lazy filter on ProtocolHandlers.ItemExists. OnDelete removes its result from the list
		/// handed to Delete, so that only the items that are gone afterwards remain.
		/// </summary>
		private static IEnumerable<ValvaRo.Search.Location> CheckExistence(IEnumerable<ValvaRo.Search.Location> items)
		{
			if (items == null) throw new ArgumentNullException("items");
			return items.Where(item => ValvaRo.Protocols.ProtocolHandlers.ItemExists(item));
		}

		/// <summary>
		/// Follows ActiveControl down through nested ContainerControls to the innermost active
		/// control. It returns the starting control if that is not a container, and null if some
		/// container has no active control.
		/// </summary>
		private static System.Windows.Forms.Control FindFocusedControl(System.Windows.Forms.Control control)
		{
			var container = control as ContainerControl;
			while (container != null)
			{
				control = container.ActiveControl;
				container = control as ContainerControl;
			}

			return control;
		}

		/// <summary>
		/// Copies the delegate to a local first, so that a handler removed between the check and
		/// the call cannot leave it null.
		/// </summary>
		private void OnAnnounce(Report message)
		{
			var handler = this.Announce;
			if (handler != null) handler(this, new ReportEventArgs(message));
		}

		#endregion

		#region Create Menu Methods

		/// <summary>
		/// Builds two separate items per column because a ToolStripItem can sit in only one menu at
		/// a time. Name holds the column name, which is used to find the column again. Tag holds
		/// DataPropertyName, which ResetSortColumnsBy compares with the sort column. Text falls
		/// back to the tooltip when the header is empty or whitespace, so a column with a blank
		/// header shows its tooltip text in the menu.
		/// </summary>
		private void CreateMenuItemsForResultColumns()
		{
			foreach (DataGridViewColumn column in resultsView.Columns)
			{
				var name = column.Name;
				var dataPropertyName = column.DataPropertyName;
				var headerText = column.HeaderText;
				var toolTipText = column.ToolTipText;
				var text = string.IsNullOrWhiteSpace(headerText) ? toolTipText : headerText;
				// Throws KeyNotFoundException if CheckedItems has no entry for this column name.
				var visible = CheckedItems[name];

				var sortByEntry = new ToolStripMenuItem();
				sortByEntry.Name = name;
				sortByEntry.Tag = dataPropertyName;
				sortByEntry.Text = text;
				sortByEntry.Click += this.OnSortColumnBy;
				this.sortColumnByMenuItems.Add(sortByEntry);

				var displayColumnsEntry = new ToolStripMenuItem();
				displayColumnsEntry.Name = name;
				displayColumnsEntry.Tag = dataPropertyName;
				displayColumnsEntry.Text = text;
				displayColumnsEntry.Checked = visible;
				displayColumnsEntry.Click += this.OnDisplayColumns;
				this.displayColumnMenuItems.Add(displayColumnsEntry);
			}
		}

		/// <summary>
		/// Applies the appointment visibility rule to the sort entries first. It then appends those
		/// entries, a separator and a new Show in groups item to the Sort Columns By submenu.
		/// </summary>
		private void AddSortColumnByMenuItems()
		{
			this.SetCalendarSortMenuItemsVisibility();

			var menuViewSortColumnsBy = ToolStripMenuItem("menuViewSortColumnsBy");
			menuViewSortColumnsBy.DropDownItems.AddRange(this.sortColumnByMenuItems.ToArray());

			menuViewSortColumnsBy.DropDownItems.Add(new ToolStripSeparator());
			// This item is created here rather than taken from the designer. The constructor later
			// hooks OnMenuShowInGroups to it by this name.
			var menuViewShowInGroups = new ToolStripMenuItem("Sho&w in groups");
			menuViewShowInGroups.Name = "menuViewShowInGroups";
			menuViewSortColumnsBy.DropDownItems.Add(menuViewShowInGroups);
		}

		/// <summary>
		/// Checks the entry whose Tag equals the view's current sort column's DataPropertyName and
		/// unchecks the rest, so that the menu shows the view's sort column each time the View menu
		/// opens.
		/// </summary>
		private void ResetSortColumnsBy(object sender, EventArgs e)
		{
			var sortColumn = resultsView.SortColumn;
			foreach (var entry in this.sortColumnByMenuItems)
			{
				entry.Checked = sortColumn.DataPropertyName.Equals(entry.Tag);
			}
		}

		#endregion

		#region File Menu Event Methods
		/// <summary>
		/// An InvalidOperationException from starting the new search window is shown to the user
		/// and also announced as an error report; other exceptions propagate.
		/// </summary>
		private void OnNew(object sender, EventArgs e)
		{
			try
			{
				Common.Menu.Invoke.Search(false);
			}
			catch (InvalidOperationException ex)
			{
				CustomMessageBox.Show(Properties.Resources.ValvaRoCaption, Properties.Resources.NewInstanceError, Properties.Resources.NewInstanceSolution);
				OnAnnounce(new Report(ReportLevelType.Error, this, PrivacyLevelType.None, "Problem starting new Search instance", ex.Message));
			}
		}

		/// <summary>
		/// The selection is copied to a list on the UI thread before the task starts, so the
		/// background work does not read the grid; only the first item is opened.
		/// </summary>
		private void OnPreviewOpen(object sender, EventArgs e)
		{
			var selectedItems = this.SelectedItems.ToList();

			Task.Factory.StartNew(() => resultsView.FilerCacheOperations.OpenLocation(selectedItems.First()));
		}

		/// <summary>
		/// The list is taken on the UI thread and captured by the task. The catch covers reading
		/// the selection and starting the task; exceptions thrown inside OpenLocations happen on
		/// the task.
		/// </summary>
		private void OnOpen(object sender, EventArgs e)
		{
			try
			{
				var selectedItems = this.SelectedItems.ToList();

				Task.Factory.StartNew(() => resultsView.FilerCacheOperations.OpenLocations(selectedItems));
			}
			catch (Exception ex)
			{
				OnAnnounce(new Report(ReportLevelType.Error, this, PrivacyLevelType.None, "Error opening emails", ex.Message));
				CustomMessageBox.Show(Properties.Resources.ValvaRoCaption, "Error opening emails", ex.Message);
			}
		}

		/// <summary>
		/// Only items of the copy protocols count here. The first of them is opened synchronously
		/// with the true flag, which OnOpenFromCache does not pass.
		/// </summary>
		private void OnPreviewOpenFromCache(object sender, EventArgs e)
		{
			var selectedCachedItems = FilterLocationsByAllowedCopyFromProtocols(SelectedItems).ToList();

			resultsView.FilerCacheOperations.OpenCachedLocation(selectedCachedItems.First(), true);
		}

		/// <summary>
		/// Opens every selected item of the copy protocols; items of other protocols are left out.
		/// </summary>
		private void OnOpenFromCache(object sender, EventArgs e)
		{
			var selectedCachedItems = FilterLocationsByAllowedCopyFromProtocols(SelectedItems).ToList();

			resultsView.FilerCacheOperations.OpenCachedLocations(selectedCachedItems);
		}

		/// <summary>
		/// Prints whatever the preview browser shows. The wait cursor is cleared in finally, so an
		/// exception from the dialog call does not leave it set.
		/// </summary>
		private void OnPrint(object sender, EventArgs e)
		{
			this.searchForm.UseWaitCursor = true;
			try
			{
				this.htmlPreview.ShowPrintDialog();
			}
			finally
			{
				this.searchForm.UseWaitCursor = false;
			}
		}

		private void OnExit(object sender, EventArgs e)
		{
			this.searchForm.Close();
		}
        #endregion

        #region Edit Menu Event Methods

        /// <summary>
        /// Same print dialog as OnPrint, without the wait cursor.
        /// </summary>
        private void OnPrintFromPreview(object sender, EventArgs e)
		{
			this.htmlPreview.ShowPrintDialog();
		}

		/// <summary>
		/// If a TextBox has focus, selects its text; otherwise selects all result rows, so the same
		/// command serves a focused text box and the grid.
		/// </summary>
		private void OnSelectAll(object sender, EventArgs e)
		{
			var focusedControl = FindFocusedControl(this.searchForm);
			var textBox = focusedControl as TextBox;
			if (textBox != null) textBox.SelectAll();
			else resultsView.SelectAll();
		}

		/// <summary>
		/// Works only on File-protocol items. With exactly one item, its current comment is read to
		/// fill the dialog; with several, the dialog starts empty and the comment entered is
		/// written to every item. Each item is opened through an Outlook session with
		/// OpenSharedItem, and only mail, meeting and appointment items are read or written. COM
		/// objects are released in finally blocks, innermost first, and after OK MessagesModified
		/// is raised with the whole filtered list.
		/// </summary>
		private void OnAddEditComment(object sender, EventArgs e)
		{
			var items = FilterLocationsByFileProtocol(SelectedItems).ToList();
			var itemCount = items.Count;
			var comment = string.Empty;

			// One Outlook application and session serve the whole method; the outer finally
			// releases both.
			var outlookApplication = new Microsoft.Office.Interop.Outlook.Application();
			var outlookSession = outlookApplication.Session;

			try
			{
				if (itemCount == 1)
				{
					var item = items[0];

					// If the single item no longer exists, the method returns without showing the
					// dialog, and the outer finally still releases the session.
					if (!ProtocolHandlers.DoesItemExist(item)) return;

					try
					{
						// dynamic lets the returned object be tested against the three interop
						// item types below.
						dynamic outlookItem = outlookSession.OpenSharedItem(item.Path);

						try
						{
							// Other item types are left untouched and the comment stays empty.
							if (outlookItem is Microsoft.Office.Interop.Outlook.MailItem || outlookItem is Microsoft.Office.Interop.Outlook.MeetingItem || outlookItem is Microsoft.Office.Interop.Outlook.AppointmentItem)
							{
								var itemPropertyAccessor = outlookItem.PropertyAccessor;

								try
								{
									comment = GetComment(itemPropertyAccessor);
								}
								finally
								{
									Marshal.ReleaseComObject(itemPropertyAccessor);
								}
							}
						}
						finally
						{
							if (outlookItem != null) Marshal.ReleaseComObject(outlookItem);
						}
					}
					catch (Exception exception)
					{
						// Any failure opening or reading the single item shows the permission
						// message, announces the error and ends the edit before the dialog is
						// shown.
						CustomMessageBox.Show(Properties.Resources.Comment_Exception_Caption, Properties.Resources.Comment_PermissionException_Error, Properties.Resources.Comment_PermissionException_Solution);
						OnAnnounce(new Report(ReportLevelType.Error, this, PrivacyLevelType.None, "Problem retrieving comment", exception.Message));
						return;
					}
				}

				// itemCount is passed so the dialog can tell one item from several; comment holds
				// the read value only when exactly one item was read.
				using (var dialog = new CommentDialog(comment, itemCount))
				{
					if (DialogResult.OK == dialog.ShowDialog())
					{
						comment = dialog.Comment;

						foreach (var item in items)
						{
							// Items that no longer exist are skipped without a report.
							if (ProtocolHandlers.DoesItemExist(item))
							{
								try
								{
									dynamic outlookItem = outlookSession.OpenSharedItem(item.Path);

									try
									{
										if (outlookItem is Microsoft.Office.Interop.Outlook.MailItem || outlookItem is Microsoft.Office.Interop.Outlook.MeetingItem || outlookItem is Microsoft.Office.Interop.Outlook.AppointmentItem)
										{
											var itemPropertyAccessor = outlookItem.PropertyAccessor;

											try
											{
												SetComment(itemPropertyAccessor, comment);
												// Save writes the changed property back to the
												// stored item; without it the change made by
												// SetComment would stay in memory.
												outlookItem.Save();
											}
											finally
											{
												Marshal.ReleaseComObject(itemPropertyAccessor);
											}
										}
									}
									finally
									{
										if (outlookItem != null) Marshal.ReleaseComObject(outlookItem);
									}
								}
								catch (Exception exception)
								{
									// A failure on one item is announced and the loop carries on
									// with the next one.
									OnAnnounce(new Report(ReportLevelType.Error, this, PrivacyLevelType.None, "Error applying comment", exception.Message));
								}
							}
						}

						// Raised for the whole filtered list, whether or not each save succeeded.
						OnMessagesModified(items);
					}
				}
			}
			finally
			{
				Marshal.ReleaseComObject(outlookSession);
				Marshal.ReleaseComObject(outlookApplication);
			}
		}

		/// <summary>
		/// Writes to the same property string that GetComment reads. A COMException is announced
		/// rather than thrown, so the caller still goes on to Save.
		/// </summary>
		private void SetComment(Microsoft.Office.Interop.Outlook.PropertyAccessor propertyAccessor, string comment)
		{
			const string property = @"http://schemas.microsoft.com/mapi/proptag/0x3004001F";

			try
			{
				propertyAccessor.SetProperty(property, comment);
			}
			catch (COMException exception)
			{
				OnAnnounce(new Report(ReportLevelType.Error, this, PrivacyLevelType.None, "Error setting comment", exception.Message));
			}
		}

		/// <summary>
		/// Returns an empty string when reading fails with a COMException, so the dialog opens with
		/// no text; the failure is announced.
		/// </summary>
		public string GetComment(Microsoft.Office.Interop.Outlook.PropertyAccessor propertyAccessor)
		{
			var result = string.Empty;
			const string property = @"http://schemas.microsoft.com/mapi/proptag/0x3004001F";

			try
			{
				result = (string)propertyAccessor.GetProperty(property);
			}
			catch (COMException exception)
			{
				OnAnnounce(new Report(ReportLevelType.Error, this, PrivacyLevelType.None, "Error getting comment", exception.Message));
			}

			return result;
		}

		/// <summary>
		/// Copies text if a TextBox has focus; otherwise copies the selected items of the copy
		/// protocols. Exactly one item goes to its own protocol's handler, while zero or several go
		/// to the "File" handler: one Json item uses the Json handler, and two File items use the
		/// File handler.
		/// </summary>
		private void OnCopy(object sender, EventArgs e)
		{
			var focusedControl = FindFocusedControl(this.searchForm);
			var textBox = focusedControl as TextBox;
			if (textBox != null)
			{
				textBox.Copy();
				return;
			}

			var selectedItems = FilterLocationsByAllowedCopyFromProtocols(SelectedItems).ToList();

			if (selectedItems.Count == 1)
			{
				ValvaRo.Protocols.ProtocolHandlers.ProtocolActions[selectedItems[0].Protocol].Copy(selectedItems, false);
			}
			else
			{
				ValvaRo.Protocols.ProtocolHandlers.ProtocolActions["File"].Copy(selectedItems, false);
			}
		}

		/// <summary>
		/// Deletes the selection one protocol group at a time. Each group is passed to its
		/// handler's Delete and then narrowed to the items that no longer exist, and
		/// MessagesDeleted is raised with that set; Outlook items are reported as selected. The
		/// progress label is shown after each non-empty report. An exception stops the remaining
		/// groups and is shown in a message box.
		/// </summary>
		private void OnDelete(object sender, EventArgs e)
		{
			try
			{
				var selectedItems = this.SelectedItems.ToList();

				var fileItems = FilterLocationsByFileProtocol(selectedItems).ToList();
				// Delete is called even for an empty list; the count is checked only afterwards.
				ValvaRo.Protocols.ProtocolHandlers.ProtocolActions["File"].Delete(fileItems);
				if (fileItems.Count > 0)
				{
					// Except uses the default equality of the locations, so items still present
					// after Delete are left out of the event.
					var deletedMessages = fileItems.Except(CheckExistence(fileItems)).ToList();
					if (deletedMessages.Count > 0)
					{
						this.OnMessagesDeleted(deletedMessages);
						this.ShowProgressIndicator();
					}
				}

				// The other stores' items are announced only once they are gone too, except Outlook
				// items: a deleted mail moves to Deleted Items, where its entry id still resolves.
				var sharepointItems = FilterLocationsBySharepointProtocol(selectedItems).ToList();
				ValvaRo.Protocols.ProtocolHandlers.ProtocolActions["Sharepoint"].Delete(sharepointItems);
				sharepointItems = sharepointItems.Except(CheckExistence(sharepointItems)).ToList();
				if (sharepointItems.Count > 0)
				{
					this.OnMessagesDeleted(sharepointItems);
					this.ShowProgressIndicator();
				}

				var outlookItems = FilterLocationsByOutlookProtocol(selectedItems).ToList();
				ValvaRo.Protocols.ProtocolHandlers.ProtocolActions["Outlook"].Delete(outlookItems);
				if (outlookItems.Count > 0)
				{
					this.OnMessagesDeleted(outlookItems);
					this.ShowProgressIndicator();
				}

				var jsonItems = FilterLocationsByJsonProtocol(selectedItems).ToList();
				ValvaRo.Protocols.ProtocolHandlers.ProtocolActions["Json"].Delete(jsonItems);
				jsonItems = jsonItems.Except(CheckExistence(jsonItems)).ToList();
				if (jsonItems.Count > 0)
				{
					this.OnMessagesDeleted(jsonItems);
					this.ShowProgressIndicator();
				}

				var procoreItems = FilterLocationsByProcoreProtocol(selectedItems).ToList();
				ValvaRo.Protocols.ProtocolHandlers.ProtocolActions["Procore"].Delete(procoreItems);
				procoreItems = procoreItems.Except(CheckExistence(procoreItems)).ToList();
				if (procoreItems.Count > 0)
				{
					this.OnMessagesDeleted(procoreItems);
					this.ShowProgressIndicator();
				}

				var quatatorItems = FilterLocationsByQuatatorProtocol(selectedItems).ToList();
				ValvaRo.Protocols.ProtocolHandlers.ProtocolActions["Quatator"].Delete(quatatorItems);
				quatatorItems = quatatorItems.Except(CheckExistence(quatatorItems)).ToList();
				if (quatatorItems.Count > 0)
				{
					this.OnMessagesDeleted(quatatorItems);
					this.ShowProgressIndicator();
				}
			}
			catch (Exception exception)
			{
				Pellenex.Wpf.Themes.CustomControls.MessageBox.CustomMessageBox.Show("Error in deleting message: " + exception.Message, "ValvaRo", Pellenex.Wpf.Themes.CustomControls.MessageBox.MessageBoxIcon.Stop);
			}
		}

		/// <summary>
		/// For each destination chosen in the copy dialog, copies the selection with the
		/// destination protocol's handler, then reports only the items found at that destination.
		/// If no destination is chosen, nothing happens. An exception ends the loop and is shown in
		/// a message box.
		/// </summary>
		private void OnCopyToLocation(object sender, EventArgs e)
		{
			try
			{
				var selectedItems = FilterLocationsByAllowedCopyFromProtocols(SelectedItems).ToList();

				foreach (var destinationProtocolLocation in ProtocolSelectors.SelectCopyToDestionationProtocolLocations(false, resultsView.IndexData, Properties.Resources.CopyToDialogCaption, false))
				{
					ValvaRo.Protocols.ProtocolHandlers.ProtocolActions[destinationProtocolLocation.Protocol].CopyTo(selectedItems, destinationProtocolLocation);
					// ToList forces the lazy existence check to run now, after CopyTo has
					// finished.
					var copiedMessages = CheckDestinationExistence(selectedItems, destinationProtocolLocation).ToList();
					if (copiedMessages.Count > 0)
					{
						this.OnMessagesCopied(copiedMessages, destinationProtocolLocation);
						this.ShowProgressIndicator();
					}
				}
			}
			catch (Exception exception)
			{
				Pellenex.Wpf.Themes.CustomControls.MessageBox.CustomMessageBox.Show("Error in Copying messages: " + exception.Message, "ValvaRo", Pellenex.Wpf.Themes.CustomControls.MessageBox.MessageBoxIcon.Stop);
			}
		}

		/// <summary>
		/// Asks for one destination; when the selector returns null nothing is moved. Only items
		/// found at the destination afterwards are reported as moved.
		/// </summary>
		private void OnMoveToLocation(object sender, EventArgs e)
		{
			try
			{
				// Uses the move set, which is narrower than the copy set used by the copy
				// commands.
				var selectedItems = FilterLocationsByAllowedMoveFromProtocols(this.SelectedItems).ToList();
				var protocolLocation = ProtocolSelectors.SelectMoveToDestionationProtocolLocation(false, resultsView.IndexData, Properties.Resources.MoveToDialogCaption);
				if (protocolLocation != null)
				{
					var movedMessages = MoveItems(selectedItems, protocolLocation).ToList();
					if (movedMessages.Count > 0)
					{
						this.OnMessagesMoved(movedMessages, protocolLocation);
						this.ShowProgressIndicator();
					}
				}
			}
			catch (Exception exception)
			{
				Pellenex.Wpf.Themes.CustomControls.MessageBox.CustomMessageBox.Show("Error in moving messages: " + exception.Message, "ValvaRo", Pellenex.Wpf.Themes.CustomControls.MessageBox.MessageBoxIcon.Stop);
			}
		}

		#endregion

		#region View Menu Event Methods

		/// <summary>
		/// Whatever its state before, the clicked entry ends up as the only checked entry, and the
		/// view is asked to sort by its Name, the column name. Equals here compares the menu item
		/// objects.
		/// </summary>
		private void OnSortColumnBy(object sender, EventArgs e)
		{
			var selectedColumnHeader = (ToolStripMenuItem)sender;
			selectedColumnHeader.Checked = !selectedColumnHeader.Checked;

			foreach (var entry in this.sortColumnByMenuItems)
			{
				entry.Checked = false;
				if (selectedColumnHeader.Equals(entry))
				{
					entry.Checked = true;
					resultsView.SortColumnsBy(selectedColumnHeader.Name);
				}
			}
		}

		private void OnLocationsDialog(object sender, EventArgs e)
		{
			LocationsDialog.Show(true, this.searchForm.LocationsManager);
		}

		private void OnResetAll(object sender, EventArgs e)
		{
			this.searchForm.ResetAll();
		}

		private void OnToggleAutoRefresh(object sender, EventArgs e)
		{
			this.searchForm.ToggleAutoRefresh();
		}

		private void OnToggleStartupResults(object sender, EventArgs e)
		{
			this.searchForm.ToggleStartupResults();
		}

		private void OnRefreshManually(object sender, EventArgs e)
		{
			searchForm.RefreshManually();
		}

		/// <summary>
		/// Broadcasts a registered window message with this name; windows that registered the same
		/// name receive it.
		/// </summary>
		private void OnButtonSearchStatus(object sender, EventArgs e)
		{
            Wrappers.BroadcastRegisteredMessage("Pellenex-ValvaRo-Console-Show-Search");
		}

		/// <summary>
		/// The chained assignment flips grouping relative to the button's Checked and stores the
		/// new value in both the view and the toolbar button, so the two stay in step.
		/// </summary>
		private void OnButtonShowInGroups(object sender, EventArgs e)
		{
			var toolStripButton = (ToolStripButton)sender;
			ToolStripButton("buttonShowInGroups").Checked = this.resultsView.EnableGroups = !toolStripButton.Checked;
		}

		/// <summary>
		/// Reads the menu item's check, which OnViewMenuDropDownOpening set from EnableGroups, and
		/// flips grouping from it. The toolbar button is updated here, and the menu item's own mark
		/// is refreshed the next time the View menu opens.
		/// </summary>
		private void OnMenuShowInGroups(object sender, EventArgs e)
		{
			var toolStripButton = (ToolStripMenuItem)sender;
			ToolStripButton("buttonShowInGroups").Checked = this.resultsView.EnableGroups = !toolStripButton.Checked;
		}

		private void OnOptionsPane(object sender, EventArgs e)
		{
			var toolStripMenuItem = (ToolStripMenuItem)sender;
			// Copies Checked as it is, with no inversion.
			this.searchForm.OptionsViewModel.OptionsExpanded = toolStripMenuItem.Checked;
		}

		/// <summary>
		/// Toggles the item, shows or hides the column with the same name, and records the choice
		/// in the shared CheckedItems map that later instances read when they build their menus.
		/// </summary>
		private void OnDisplayColumns(object sender, EventArgs e)
		{
			var toolStripMenuItem = (ToolStripMenuItem)sender;

			toolStripMenuItem.Checked = !toolStripMenuItem.Checked;
			resultsView.Columns[toolStripMenuItem.Name].Visible = toolStripMenuItem.Checked;
			CheckedItems[toolStripMenuItem.Name] = toolStripMenuItem.Checked;
		}

		#endregion

		#region Tools Menu Event Methods

		/// <summary>
		/// Uses only the first selected item. File items pass the folder and the item name to
		/// ExploreFolder; other protocols pass the folder only.
		/// </summary>
		private void OnExplore(object sender, EventArgs e)
		{
			var selectedItem = this.SelectedItems.First();
			ValvaRo.Search.PathInformation filerFolder;
			if (selectedItem.Protocol == "File")
			{
				filerFolder = new ValvaRo.Search.PathInformation(selectedItem.FolderName, selectedItem.ItemName, selectedItem.FolderSeparator);
				ValvaRo.Protocols.ProtocolHandlers.ProtocolActions[selectedItem.Protocol].ExploreFolder(filerFolder);
			}
			else
			{
				filerFolder = new ValvaRo.Search.PathInformation(selectedItem.FolderName, selectedItem.FolderSeparator);
				ValvaRo.Protocols.ProtocolHandlers.ProtocolActions[selectedItem.Protocol].ExploreFolder(filerFolder);
			}
		}

		/// <summary>
		/// Sends links per protocol group and calls a handler only when its group is not empty;
		/// items of protocols outside these four are ignored. A mixed selection leads to one call
		/// for each protocol present.
		/// </summary>
		private void OnSendLink(object sender, EventArgs e)
		{
			var selectedItems = this.SelectedItems.ToList();

			var fileItems = FilterLocationsByFileProtocol(selectedItems).ToList();
			if (fileItems.Count > 0) ValvaRo.Protocols.ProtocolHandlers.ProtocolActions["File"].LinkItems(fileItems);

			var sharepointItems = FilterLocationsBySharepointProtocol(selectedItems).ToList();
			if (sharepointItems.Count > 0) ValvaRo.Protocols.ProtocolHandlers.ProtocolActions["Sharepoint"].LinkItems(sharepointItems);

			var outlookItems = FilterLocationsByOutlookProtocol(selectedItems).ToList();
			if (outlookItems.Count > 0) ValvaRo.Protocols.ProtocolHandlers.ProtocolActions["Outlook"].LinkItems(outlookItems);

			var jsonItems = FilterLocationsByJsonProtocol(selectedItems).ToList();
			if (jsonItems.Count > 0) ValvaRo.Protocols.ProtocolHandlers.ProtocolActions["Json"].LinkItems(jsonItems);
		}

		/// <summary>
		/// Writes each entry of ValuesToExport as one line of the chosen file, replacing an
		/// existing file once the overwrite prompt has been accepted. UTF8Encoding created with no
		/// arguments writes no byte order mark. Only IOException is caught and shown; other
		/// exceptions propagate.
		/// </summary>
		private void OnExportResults(object sender, EventArgs e)
		{
			using (var saveFileDialog = new SaveFileDialog())
			{
				saveFileDialog.AddExtension = true;
				saveFileDialog.DefaultExt = "csv";
				saveFileDialog.OverwritePrompt = true;
				saveFileDialog.ValidateNames = true;
				saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
				saveFileDialog.Filter = "CSV (Comma delimited) (*.csv)|*.csv|All files (*.*)|*.*";

				if (DialogResult.OK == saveFileDialog.ShowDialog())
				{
					var path = saveFileDialog.FileName;
					// An empty name is skipped even after OK.
					if (path.Length > 0)
					{
						try
						{
							using (var writer = new StreamWriter(path, false, new UTF8Encoding()))
							{
								foreach (var row in resultsView.ValuesToExport)
								{
									writer.WriteLine(row);
								}
							}
						}
						catch (IOException)
						{
							CustomMessageBox.Show(Properties.Resources.ExportResultsCaption, Properties.Resources.ExportResultsError, Properties.Resources.ExportResultsSolution);
						}
					}
				}
			}
		}

		#endregion

		#region Help Menu Event Methods

		/// <summary>
		/// Each help item opens a web feature or help link by key through Common.Menu.Invoke.
		/// </summary>
		private void OnValvaRoHomePage(object sender, EventArgs e)
		{
			Common.Menu.Invoke.WebFeature("home");
		}

		private void OnManageKeys(object sender, EventArgs e)
		{
			Common.Menu.Invoke.ManageKeys();
		}

		private void OnAboutBox(object sender, EventArgs e)
		{
			Common.Menu.Invoke.AboutBox();
		}

		private void OnContactPellenex(object sender, EventArgs e)
		{
			Common.Menu.Invoke.WebFeature("support");
		}

		private void OnOnlineHelp(object sender, EventArgs e)
		{
			Common.Menu.Invoke.OpenHelpRootLink();
		}

		private void OnOnlineSearchHelp(object sender, EventArgs e)
		{
			Common.Menu.Invoke.OpenHelpTopicLink("h_search_find");
		}

		private void OnOnlineTutorials(object sender, EventArgs e)
		{
			Common.Menu.Invoke.WebFeature("tutorials");
		}

		private void OnQuickGuide(object sender, EventArgs e)
		{
			Common.Menu.Invoke.WebFeature("getting-started");
		}

		#endregion

		#region Enable Menu Methods

		/// <summary>
		/// File, Edit and Tools share this handler; the "main" rules are recomputed each time a
		/// menu opens, so the state matches the current selection.
		/// </summary>
		private void OnMenuDropDownOpening(object sender, EventArgs e)
		{
			this.EnableContextSensitiveMenu("main");
		}

		/// <summary>
		/// Besides the "main" rules, it refreshes the sort check, the appointment entries, and the
		/// check marks for the options pane, grouping, reading pane, auto refresh and startup
		/// results. The display column items are added again on every open because each item
		/// belongs to one menu at a time, and the toolbar drop-down and header menu take them over
		/// when they open.
		/// </summary>
		private void OnViewMenuDropDownOpening(object sender, EventArgs e)
		{
			this.OnMenuDropDownOpening(sender, e);
			this.ResetSortColumnsBy(sender, e);
			SetCalendarMenuItemsVisibility();
			ToolStripMenuItem("menuViewOptionsPane").Checked = this.searchForm.OptionsViewModel.OptionsExpanded;
			ToolStripMenuItem("menuViewShowInGroups").Checked = this.resultsView.EnableGroups;
			ToolStripMenuItem("menuViewDisplayColumns").DropDownItems.AddRange(this.displayColumnMenuItems.ToArray());
			var readingPane = ReadingPaneControls.ReadingPane;
			ToolStripMenuItem("menuViewReadingPaneRight").Checked = readingPane == ReadingPane.Right;
			ToolStripMenuItem("menuViewReadingPaneBottom").Checked = readingPane == ReadingPane.Bottom;
			ToolStripMenuItem("menuViewReadingPaneOff").Checked = readingPane == ReadingPane.Off;
			ToolStripMenuItem("menuViewEnableAutoRefresh").Checked = this.searchForm.AutoRefresh;
			ToolStripMenuItem("menuViewStartupResults").Checked = this.searchForm.StartupResults;
		}

		/// <summary>
		/// Works out facts about the selection once and applies them to the area's items by action
		/// key. It counts the selection, the File items, the Outlook items, the File items whose
		/// filing location has Qeep set, and the distinct protocols; for the other protocols only
		/// presence matters. For example, one selected Json row enables Copy, Copy To, Explore and
		/// Send Link, and Delete and Move To unless user settings disable them, while Add/Edit
		/// Comment stays off because it needs File items.
		/// </summary>
		private void EnableContextSensitiveMenu(string area)
		{
			// Throws KeyNotFoundException for an area the constructor did not fill.
			var menuItems = this.itemMenuLookups[area];

			var selectedItems = this.SelectedItems.ToList();
			var selectedItemCount = selectedItems.Count;

			var hasItemsSelected = selectedItemCount > 0;
			var singleItemSelected = selectedItemCount == 1;

			var fileItems = FilterLocationsByFileProtocol(selectedItems).ToList();
			var fileItemCount = fileItems.Count;
			var hasFileItemsSelected = fileItemCount > 0;
			// With 3 rows selected, all 3 File makes this true and 2 File makes it false; with
			// nothing selected it is false because hasFileItemsSelected is false.
			var allFileItemsSelected = hasFileItemsSelected && selectedItemCount == fileItemCount;

			var outlookItemsCount = FilterLocationsByOutlookProtocol(selectedItems).ToList().Count;
			var hasOutlookItemsSelected = outlookItemsCount > 0;
			var allOutlookItemsSelected = hasOutlookItemsSelected && selectedItemCount == outlookItemsCount;

			// A direct cast, so the form's LocationsManager must be this filing manager type or an
			// InvalidCastException is thrown.
			var filerLocationManager = (Pellenex.ValvaRo.Locations.FilingLocationManager<Location>)this.searchForm.LocationsManager;

			//check the locations which needs to be indexed based on configuration. Eg., Qeep
			var indexedFileItems = fileItems.Select(item => new { item, filingLocation = filerLocationManager.GetFilingLocation(item.Protocol, item.FolderName) })
										.Where(e => e.filingLocation.Qeep).Select(e => e.item).ToList();

			var sharepointItems = FilterLocationsBySharepointProtocol(selectedItems).ToList();
			var indexedFilerItemCount = indexedFileItems.Count;
			var hasIndexedFileItemsSelected = indexedFilerItemCount > 0;
			var hasSharepointItemsSelected = sharepointItems.Count > 0;
			var hasProjectwiseItemsSelected = FilterLocationsByProjectwiseProtocol(selectedItems).ToList().Count > 0;
			var hasViewPointItemsSelected = FilterLocationsByViewPointProtocol(selectedItems).ToList().Count > 0;
			var hasSynergyItemsSelected = FilterLocationsBySynergyProtocol(selectedItems).ToList().Count > 0;
			var hasJsonItemsSelected = FilterLocationsByJsonProtocol(selectedItems).ToList().Count > 0;
			var hasProcoreItemsSelected = FilterLocationsByProcoreProtocol(selectedItems).ToList().Count > 0;
			var hasQuatatorItemsSelected = FilterLocationsByQuatatorProtocol(selectedItems).ToList().Count > 0;
			var allIndexedFileItemsSelected = hasIndexedFileItemsSelected && selectedItemCount == indexedFilerItemCount;

			var protocolItems = GroupLocationsByProtocol(selectedItems);
			var numberOfProtocolsSelected = protocolItems.Count;
			// Nothing selected gives a Count of 0, so this is false as well.
			var singleProtocolItemSelected = protocolItems.Count == 1;

			var rowsFound = this.resultsView.RowCount > 0;

			// The toolbar lookup has no entries for the menu keys read below, so this area must
			// stop here.
			if (area == "toolbar")
			{
				ToolStripItem(menuItems["Print"]).Enabled = singleItemSelected;
				ToolStripItem(menuItems["ExportResults"]).Enabled = rowsFound;
				return;
			}

			if (area == "main")
			{
				// Only the main menu switches between singular and plural texts; the context menu
				// keeps its designer texts.
				ToolStripMenuItem(menuItems["Open"]).Text = singleItemSelected ? Properties.Resources.OpenMessage : Properties.Resources.OpenMessages;
				ToolStripMenuItem(menuItems["OpenFromCache"]).Text = singleItemSelected ? Properties.Resources.OpenMessageFromCache : Properties.Resources.OpenMessagesFromCache;
			}
			ToolStripMenuItem(menuItems["Print"]).Enabled = singleItemSelected;
			ToolStripMenuItem(menuItems["ExportResults"]).Enabled = rowsFound;
			ToolStripMenuItem(menuItems["Open"]).Enabled = hasItemsSelected;
			// The view decides whether the selected locations have cached copies.
			ToolStripMenuItem(menuItems["OpenFromCache"]).Enabled = this.resultsView.AreSelectedLocationsCached();
			// Needs File items and a single protocol: two File rows enable it, while one File row
			// plus one Outlook row do not.
			ToolStripMenuItem(menuItems["AddEditComment"]).Enabled = singleProtocolItemSelected && hasFileItemsSelected;
			ToolStripMenuItem(menuItems["SelectAll"]).Enabled = rowsFound;
			//In the delete menu option grey-out applies to indexed messages only, not invidual contacts nor event from the same file
			var menuItemDelete = ToolStripMenuItem(menuItems["Delete"]);
			// Delete is offered only when the user-settings flag allows it; File or Outlook items
			// may be deleted in bulk if they share one protocol, while Sharepoint, Json, Quatator
			// and Procore items are limited to a single selected row.
			menuItemDelete.Enabled = !this.IsSearchDeleteRightClickMenuDisabled &&
									 ((singleProtocolItemSelected && (hasFileItemsSelected || hasOutlookItemsSelected)) ||
									  (hasSharepointItemsSelected && singleItemSelected) ||
									  (hasJsonItemsSelected && singleItemSelected) ||
									  (hasQuatatorItemsSelected && singleItemSelected) ||
									  (hasProcoreItemsSelected && singleItemSelected)
                                        );


			// Any number of rows is allowed only when every selected row is a File item; each
			// other listed protocol allows exactly one row.
			ToolStripMenuItem(menuItems["Copy"]).Enabled = (allFileItemsSelected ||
														   (hasSharepointItemsSelected && singleItemSelected) ||
														   (hasViewPointItemsSelected && singleItemSelected) ||
                                                           (hasJsonItemsSelected && singleItemSelected) ||
														   (hasProcoreItemsSelected && singleItemSelected) ||
														   (hasQuatatorItemsSelected && singleItemSelected) ||
                                                           (hasSynergyItemsSelected && singleItemSelected) ||
														   (hasProjectwiseItemsSelected && singleItemSelected));

			ToolStripMenuItem(menuItems["CopyToLocation"]).Enabled = (allFileItemsSelected ||
																	  (hasSharepointItemsSelected && singleItemSelected) ||
																	  (hasViewPointItemsSelected && singleItemSelected) ||
																	  (hasProcoreItemsSelected && singleItemSelected) ||
																	  (hasQuatatorItemsSelected && singleItemSelected) ||
                                                                      (hasJsonItemsSelected && singleItemSelected) ||
                                                                      (hasSynergyItemsSelected && singleItemSelected) ||
																	  (hasProjectwiseItemsSelected && singleItemSelected));
			//In the move to menu option grey-out applies to indexed messages only, not invidual contacts nor event from the same file
			var menuItemMoveTo = ToolStripMenuItem(menuItems["MoveToLocation"]);
			// Besides the user setting, a File selection qualifies only if it contains no
			// Qeep-flagged item: three File rows with one of them in such a location keep Move To
			// disabled.
			menuItemMoveTo.Enabled = !this.IsSearchMoveToRightClickMenuDisabled &&
									 ((allFileItemsSelected && !hasIndexedFileItemsSelected) ||
									  (hasSharepointItemsSelected && singleItemSelected) ||
									  (hasViewPointItemsSelected && singleItemSelected) ||
									  (hasProcoreItemsSelected && singleItemSelected) ||
									  (hasQuatatorItemsSelected && singleItemSelected) ||
									  (hasJsonItemsSelected && singleItemSelected)
									  );
			// The | operator on bools evaluates every operand, which gives the same result as ||
			// here.
			ToolStripMenuItem(menuItems["ExploreLocation"]).Enabled = singleItemSelected && (hasFileItemsSelected | hasSharepointItemsSelected | hasOutlookItemsSelected | hasJsonItemsSelected | hasProcoreItemsSelected | hasSynergyItemsSelected);
			ToolStripMenuItem(menuItems["SendLink"]).Enabled = singleProtocolItemSelected && (hasFileItemsSelected | hasSharepointItemsSelected | hasOutlookItemsSelected | hasJsonItemsSelected);
		}

		/// <summary>
		/// Read from user settings on every call, so a change takes effect the next time a menu's
		/// state is computed.
		/// </summary>
		public bool IsSearchMoveToRightClickMenuDisabled
		{
			get
			{
				return Common.Registry.UserSettings.DisableSearchMoveToRightClickMenu;
			}
		}

		public bool IsSearchDeleteRightClickMenuDisabled
		{
			get
			{
				return Common.Registry.UserSettings.DisableSearchDeleteRightClickMenu;
			}
		}

		/// <summary>
		/// Refreshes the appointment entries, takes the display column items into this button's
		/// drop-down and opens it.
		/// </summary>
		private void OnToolBarDropDownOpening(object sender, EventArgs e)
		{
			SetCalendarMenuItemsVisibility();
			var toolStripDropdownButton = (ToolStripDropDownButton)sender;
			toolStripDropdownButton.DropDownItems.AddRange(this.displayColumnMenuItems.ToArray());
			toolStripDropdownButton.ShowDropDown();
		}

		/// <summary>
		/// The header menu takes the display column items from wherever they were last shown before
		/// it is opened.
		/// </summary>
		private void OnResultsDisplayColumnsDropDownOpening(object sender, DataGridViewCellMouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right) // Check if right mouse button has been pressed
			{
				SetCalendarMenuItemsVisibility();
				var resultsView = sender as ResultsView;
				resultsView.ColumnsHeaderCms.Items.AddRange(this.displayColumnMenuItems.ToArray());
				resultsView.ColumnsHeaderCms.Show();
			}
		}

		/// <summary>
		/// Clearing Cancel lets the menu open even if it was marked cancelled before this handler
		/// ran.
		/// </summary>
		private void OnResultsCmsOpening(object sender, CancelEventArgs e)
		{
			this.EnableContextSensitiveMenu("context");
			e.Cancel = false;
		}

		/// <summary>
		/// Uses the first selected location only; Open from cache in the preview is enabled when
		/// the view's filer cache has a path for it.
		/// </summary>
		private void OnPreviewCmsOpening(object sender, CancelEventArgs e)
		{
			var selectedItems = this.SelectedItems.First();
			ToolStripMenuItem("previewCmsOpenFromCache").Enabled = this.resultsView.FilerCache.HasCachedPath(selectedItems);
		}

		/// <summary>
		/// These four raisers copy the delegate before the null check, as OnAnnounce does, and wrap
		/// the given sequence in a new event-args object.
		/// </summary>
		private void OnMessagesMoved(IEnumerable<ValvaRo.Search.Location> messages, ValvaRo.Search.Location destinationFolder)
		{
			var messagesMoved = this.MessagesMoved;
			if (messagesMoved != null) messagesMoved(this, new DocumentsMovedEventArgs(messages, destinationFolder));
		}

		private void OnMessagesCopied(IEnumerable<ValvaRo.Search.Location> messages, ValvaRo.Search.Location destinationFolder)
		{
			var messagesCopied = this.MessagesCopied;
			if (messagesCopied != null) messagesCopied(this, new DocumentsMovedEventArgs(messages, destinationFolder));
		}

		private void OnMessagesModified(IEnumerable<ValvaRo.Search.Location> messages)
		{
			var messagesModified = this.MessagesModified;
			if (messagesModified != null) messagesModified(this, new LocationCollectionEventArgs(messages));
		}

		private void OnMessagesDeleted(IEnumerable<ValvaRo.Search.Location> messages)
		{
			var messagesDeleted = this.MessagesDeleted;
			if (messagesDeleted != null) messagesDeleted(this, new LocationCollectionEventArgs(messages));
		}

		#endregion

		#region SetIcons Method

		/// <summary>
		/// Assigns images to menu, toolbar and context items by name, then sets the transparent
		/// colour on every strip recursively. SetTransparentColor runs last, so the Magenta set on
		/// the row and preview items is replaced by SpecialColours.ImageTransparentColor.
		/// </summary>
		private void SetIcons()
		{
			ToolStripMenuItem("menuFilePrint").Image = Properties.Resources._16_16_Print;
			ToolStripMenuItem("menuEditAddEditComment").Image = Properties.Resources._16_16_Comment;
			ToolStripMenuItem("menuEditCopy").Image = Properties.Resources._16_16_Copy;
			ToolStripMenuItem("menuEditCopyToLocation").Image = Properties.Resources.CopyToFolder16;
			ToolStripMenuItem("menuEditMoveToLocation").Image = Properties.Resources.MoveToFolder16;
			ToolStripMenuItem("menuEditDelete").Image = Properties.Resources._16_16_Delete;
			ToolStripMenuItem("menuViewOpenNewSearchWindow").Image = Properties.Resources.Search16;
			ToolStripMenuItem("menuViewSortColumnsBy").Image = Properties.Resources.SortColumnsBy;
			ToolStripMenuItem("menuViewDisplayColumns").Image = Properties.Resources.DisplayColumns16;
			ToolStripMenuItem("menuViewReadingPaneBottom").Image = Properties.Resources._16_16_ReadingpaneBottom;
			ToolStripMenuItem("menuViewReadingPaneRight").Image = Properties.Resources._16_16_ReadingpaneRight;
			ToolStripMenuItem("menuViewReadingPaneOff").Image = Properties.Resources._16_16_ReadingpaneOff;
			ToolStripMenuItem("menuViewResetAll").Image = Properties.Resources.Reset_All;
			ToolStripMenuItem("menuViewRefreshManually").Image = Properties.Resources.Refresh16;
			ToolStripMenuItem("menuToolsExploreLocation").Image = Properties.Resources._16_16_ExploreLocation;
			ToolStripMenuItem("menuToolsExportResults").Image = Properties.Resources.ExportResults16;
			ToolStripMenuItem("menuEditSendLink").Image = Properties.Resources._16_x_16_Send_a_link.ToBitmap();

			// This button gets an image here but no handler from this class.
			ToolStripItem("buttonSentDate").Image = Properties.Resources._32_32_Calendar;
			ToolStripItem("buttonShowInGroups").Image = Properties.Resources._32_32_ShowInGroups;
			ToolStripItem("buttonDisplayColumns").Image = Properties.Resources._32_32_DisplayColumns;
			ToolStripItem("buttonPrintMessages").Image = Properties.Resources._32_32_Print;
			ToolStripItem("buttonExportResults").Image = Properties.Resources.ExportResults32;
			ToolStripItem("buttonResetAll").Image = Properties.Resources._32_32_ResetAll;
			ToolStripItem("buttonRefreshManually").Image = Properties.Resources.Refresh;

			ToolStripItem("rawSearchButtonLocations").Image = Properties.Resources.Locations24;

			ToolStripMenuItem("rowCmsSelectAll").Image = Properties.Resources.Select_all_16_h_p;
			ToolStripMenuItem("rowCmsSelectAll").ImageTransparentColor = Color.Magenta;
			// Reuses whatever image the main Open item already has.
			ToolStripMenuItem("rowCmsOpen").Image = ToolStripMenuItem("menuFileOpen").Image;
			ToolStripMenuItem("rowCmsOpen").ImageTransparentColor = Color.Magenta;
			ToolStripMenuItem("rowCmsPrint").Image = Properties.Resources._16_16_Print;
			ToolStripMenuItem("rowCmsPrint").ImageTransparentColor = Color.Magenta;
			ToolStripMenuItem("rowCmsAddEditComment").Image = Properties.Resources._16_16_Comment;
			ToolStripMenuItem("rowCmsAddEditComment").ImageTransparentColor = Color.Magenta;
			ToolStripMenuItem("rowCmsCopy").Image = Properties.Resources._16_16_Copy;
			ToolStripMenuItem("rowCmsCopy").ImageTransparentColor = Color.Magenta;
			ToolStripMenuItem("rowCmsCopyToLocation").Image = Properties.Resources.CopyToFolder16;
			ToolStripMenuItem("rowCmsCopyToLocation").ImageTransparentColor = Color.Magenta;
			ToolStripMenuItem("rowCmsMoveToLocation").Image = Properties.Resources.MoveToFolder16;
			ToolStripMenuItem("rowCmsMoveToLocation").ImageTransparentColor = Color.Magenta;
			ToolStripMenuItem("rowCmsDelete").Image = Properties.Resources._16_16_Delete;
			ToolStripMenuItem("rowCmsDelete").ImageTransparentColor = Color.Magenta;
			ToolStripMenuItem("rowCmsExploreLocation").Image = Properties.Resources._16_16_ExploreLocation;
			ToolStripMenuItem("rowCmsExploreLocation").ImageTransparentColor = Color.Magenta;
			ToolStripMenuItem("rowCmsSendValvaRoLink").Image = Properties.Resources._16_x_16_Send_a_link.ToBitmap();
			ToolStripMenuItem("rowCmsSendValvaRoLink").ImageTransparentColor = Color.Magenta;
			ToolStripMenuItem("rowCmsExportResults").Image = Properties.Resources.ExportResults16;
			ToolStripMenuItem("rowCmsExportResults").ImageTransparentColor = Color.Magenta;

			ToolStripMenuItem("previewCmsOpen").Image = ToolStripMenuItem("menuFileOpen").Image;
			ToolStripMenuItem("previewCmsOpen").ImageTransparentColor = Color.Magenta;
			ToolStripMenuItem("previewCmsPrint").Image = Properties.Resources._32_32_Print;
			ToolStripMenuItem("previewCmsPrint").ImageTransparentColor = Color.Magenta;

			SetTransparentColor(MainToolbar.Items);
			SetTransparentColor(ToolStrip("rawSearchToolStrip").Items);
			SetTransparentColor(ToolStrip("mainMenuStrip").Items);
			SetTransparentColor(ToolStrip("previewCms").Items);
			SetTransparentColor(ToolStrip("rowCms").Items);
		}

		/// <summary>
		/// Walks the collection and every menu item's drop-down depth first, so nested submenu
		/// items get the same colour; null entries are skipped.
		/// </summary>
		private void SetTransparentColor(ToolStripItemCollection tsiCollection)
		{
			foreach (ToolStripItem tsi in tsiCollection)
			{
				if (null != tsi)
				{
					tsi.ImageTransparentColor = SpecialColours.ImageTransparentColor;

					var tsmi = tsi as ToolStripMenuItem;
					if (null != tsmi)
					{
						SetTransparentColor(tsmi.DropDownItems);
					}
				}
			}
		}

		#endregion

		/// <summary>
		/// Shows the processing label and starts its timer with twice the indexer's periodic commit
		/// interval: a 5-second interval gives 10000 milliseconds.
		/// </summary>
		private void ShowProgressIndicator()
		{
			this.searchForm.ProcessingLabel.Visible = true;
			this.searchForm.ProcessingLabelTimer.Interval = 2 * this.indexerTuningParameters.PeriodicCommitInterval.TotalMilliseconds;
			this.searchForm.ProcessingLabelTimer.Start();
		}

		#endregion

		#region Event Methods

		/// <summary>
		/// Refreshes the toolbar state, then applies the appointment rule to the columns and to
		/// both menu lists.
		/// </summary>
		private void ResultsView_OnResultsSelectionChanged(object sender, EventArgs e)
		{
			this.EnableContextSensitiveMenu("toolbar");
			SetCalendarColumnsVisibility();
			SetCalendarMenuItemsVisibility();
			SetCalendarSortMenuItemsVisibility();
		}

		/// <summary>
		/// Passes another reporter's message on through this class's Announce event.
		/// </summary>
		private void RelayAnnounce(object sender, ReportEventArgs e)
		{
			this.OnAnnounce(e.Message);
		}

		private void SetCalendarSortMenuItemsVisibility()
		{
			SetMenuItemsVisibility(this.sortColumnByMenuItems);
		}

		private void SetCalendarMenuItemsVisibility()
		{
			SetMenuItemsVisibility(this.displayColumnMenuItems);
		}

		/// <summary>
		/// Only the three appointment column entries are touched. They are shown when the options'
		/// message type is Appointment, CalendarItemsAll, MeetingRequest or MeetingResponse, and
		/// hidden for any other type; all other entries keep their visibility.
		/// </summary>
		private void SetMenuItemsVisibility(List<ToolStripMenuItem> columnMenuItems)
		{
			var options = this.searchForm.OptionsViewModel.Options;
			var appointmentMenuItems = columnMenuItems.Where(menuItem => (menuItem.Name == "columnAppointmentStartTime" ||
																		 (menuItem.Name == "columnAppointmentEndTime") ||
																		 (menuItem.Name == "columnAppointmentLocation")));
			var shouldShowAppointment = options.MessageType == MessageType.Appointment ||
										options.MessageType == MessageType.CalendarItemsAll ||
										options.MessageType == MessageType.MeetingRequest ||
										options.MessageType == MessageType.MeetingResponse;

			foreach (var menuItem in appointmentMenuItems)
			{
				menuItem.Visible = shouldShowAppointment;
			}
		}

		/// <summary>
		/// For non-calendar message types the three appointment columns are hidden outright. For
		/// calendar types, a hidden column is shown again only if its display-columns entry is
		/// checked, and a visible column is left as it is.
		/// </summary>
		private void SetCalendarColumnsVisibility()
		{
			var options = this.searchForm.OptionsViewModel.Options;
			var shouldShowAppointment = options.MessageType == MessageType.Appointment ||
										options.MessageType == MessageType.CalendarItemsAll ||
										options.MessageType == MessageType.MeetingRequest ||
										options.MessageType == MessageType.MeetingResponse;

			if (!shouldShowAppointment)
			{
				resultsView.Columns["columnAppointmentStartTime"].Visible = false;
				resultsView.Columns["columnAppointmentEndTime"].Visible = false;
				resultsView.Columns["columnAppointmentLocation"].Visible = false;
				return;
			}

			if (!this.resultsView.Columns["columnAppointmentStartTime"].Visible)
			{
				var columnStartTimeIndex = this.resultsView.Columns["columnAppointmentStartTime"].Index;
				// The entry is found by the column's Index, which works because
				// displayColumnMenuItems was built in column order: if the start time column is at
				// index 7, displayColumnMenuItems[7] is its entry.
				this.resultsView.Columns["columnAppointmentStartTime"].Visible = this.displayColumnMenuItems[columnStartTimeIndex].Checked;
			}

			if (!this.resultsView.Columns["columnAppointmentEndTime"].Visible)
			{
				var columnEndTimeIndex = this.resultsView.Columns["columnAppointmentEndTime"].Index;
				this.resultsView.Columns["columnAppointmentEndTime"].Visible = this.displayColumnMenuItems[columnEndTimeIndex].Checked;
			}

			if (!this.resultsView.Columns["columnAppointmentLocation"].Visible)
			{
				var columnLocationIndex = this.resultsView.Columns["columnAppointmentLocation"].Index;
				this.resultsView.Columns["columnAppointmentLocation"].Visible = this.displayColumnMenuItems[columnLocationIndex].Checked;
			}
		}
		#endregion
	}
}
