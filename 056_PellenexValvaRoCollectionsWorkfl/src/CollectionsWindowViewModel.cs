/*
 * Acts as the main view model of the collections window: it builds a collections panel, an edit
 * panel of open collection tabs, a ribbon, and status, message and read-only panels, then routes
 * their events to the handlers below. Opening a collection in the collections panel raises
 * OnBeginItemOpen, which loads it into the edit panel, builds the ribbon for that editor and
 * reapplies the stored sort. Saves go through Save, which asks ContinueWithSave, writes and
 * refreshes the stored last-modified time; editors that could not be saved are passed to
 * ShowMessage, which offers to reload them. Moves and renames both end in PerformMoveReplace,
 * which first closes any open editor through CloseCollection. The fileName and guid fields hold
 * the collection to open and the location to select, and are used once the editor grid has loaded.
 * A one-second timer refreshes the status panel until loading finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Pellenex.ValvaRo.Collections.Utilities.IO;
using Pellenex.ValvaRo.Collections.Utilities;
using Pellenex.ValvaRo.Collections.Utilities.Model;
using Pellenex.ValvaRo.Collections.Workflow.ViewModel;
using Pellenex.ValvaRo.Collections.Workflow.Views;
using Pellenex.ValvaRo.Collections.Workflow.Properties;
using System.Windows;
using Pellenex.ValvaRo.Collections.Utilities.Locations;
using Pellenex.Diagnostics;
using System.ComponentModel;
using System.IO;
using ValvaRo.SharePoint.REST;


namespace Pellenex.ValvaRo.Collections.Workflow
{
    #region CollectionsWindowViewModel
    /// <summary>
    /// Main View Model for Collections window
    /// </summary>
    public class CollectionsWindowViewModel : WindowViewModel
    {
        #region Constructor
        /// <summary>
        /// Constructor of the class
        /// Instantiates other classes with events
        /// Path to a load file can be specified here
        /// </summary>
        /// <param name="collections">list of collections</param>
        /// <param name="fileName">file's path</param>
        /// <param name="guid">guid of the location</param>
        public CollectionsWindowViewModel(Window window,
            CollectionsManager collections, string fileName, string guid) :
            base(window, "Collections", true)
        {
            // The window is kept for its Dispatcher and as the owner of the helper dialog, and its
            // ContentRendered, Loaded and Closing events are hooked below.
            this.window = window;
            // The file is not opened here. EditPanel_GridLoaded later passes fileName and guid to
            // Load, and the guid then picks the location to select in the opened collection.
            this.fileName = fileName;
            this.guid = guid;
            // A window that starts minimized is restored to Normal and activated once its content
            // has rendered, so it comes up in front instead of staying in the taskbar.
            window.ContentRendered += (s, args) =>
            {
                if (window.WindowState == WindowState.Minimized)
                    window.WindowState = WindowState.Normal;
                window.Activate();
            };
            // The message processor is created only when the window has loaded, and its Shutdown
            // event leads into the base class's OnCancel with a null parameter.
            window.Loaded += (s, args) =>
            {
                // Allow this window to be closed by WM_CLOSE.
                WindowMessageProcessor processor = new WindowMessageProcessor(window);
                processor.Shutdown += (source, shutdownArgs) =>
                {
                    //Launch Exit Code
                    OnCancel(null);
                };
            };
            // OnClosing may set Cancel on these arguments, which keeps the window open when the
            // user declines the save-on-exit dialog.
            window.Closing += ( sender,  eve) => OnClosing(eve);
            // create collections

            CollectionsPanel = new CollectionsPanelViewModel(collections);
            CollectionsPanel.OnBeginItemOpen += new CollectionEventHandler(CollectionsPanel_OnBeginItemOpen);
            CollectionsPanel.Click += CollectionsPanel_Click;
            CollectionsPanel.OnMove += new CollectionEventHandler(CollectionsPanel_OnMove);
            CollectionsPanel.OnItemDuplicate += new CollectionEventHandler(CollectionsPanel_OnItemDuplicate);
            CollectionsPanel.OnReloadSelectedItem += new CollectionEventHandler(CollectionsPanel_OnReloadSelectedItem);
            CollectionsPanel.OnRenameCollection += new CollectionEventHandler(CollectionsPanel_OnRenameCollection);
            CollectionsPanel.OnRemove += new CollectionEventHandler(CollectionsPanel_OnRemove);
            CollectionsPanel.ShowHelperDialog += new EventHandler(CollectionsPanel_ShowHelperDialog);
            CollectionsPanel.MultipleSelected += CollectionsPanel_OnMultipleSelection;
            CollectionsPanel.SingleSelected += CollectionsPanel_OnSingleSelection;
            EditPanel = new EditPanelViewModel();
            // These six requests from the edit panel are re-raised as this class's own events of
            // the same names, passing the original sender and arguments, so that subscribers to
            // this view model do the add, prefix, suffix and append work.
            EditPanel.AddLocation += (sender,  eve) => AddLocation(sender, eve);
            EditPanel.AddLocations += (sender,  eve) => AddLocations(sender, eve);
            EditPanel.AddSharePointSubsiteLocation += (sender,  eve) => AddSharePointSubsiteLocation(sender, eve);
            EditPanel.AddPrefix += (sender,  eve) => AddPrefix(sender, eve);
            EditPanel.AddSuffix += (sender,  eve) => AddSuffix(sender, eve);
            EditPanel.AppendAndCreate += (sender,  eve) => AppendAndCreate(sender, eve);
            EditPanel.SaveAs += new EditorEventHandler(EditPanel_SaveAs);
            EditPanel.CreateCollection += new EditorEventHandler(EditPanel_CreateCollection);
            EditPanel.SaveOnExitWindow += new EventHandler<ItemEventArgs<object>>(SaveOnExit);
            EditPanel.Loaded += new EditorEventHandler(EditPanel_Loaded);
            EditPanel.Click += new EditorEventHandler(EditPanel_Click);
            EditPanel.UNLoading += new EditorEventHandler(EditPanel_UnLoading);
            EditPanel.Error += new EditorEventHandler(EditPanel_Error);
            EditPanel.ClipboardError += new EditorEventHandler(EditPanel_ClipboardError);
            EditPanel.Edited += new FilingLocationsEventHandler(EditPanel_Edited);
            EditPanel.DuplicateFound += new EventHandler<DuplicateLocationEventArgs>(EditPanel_DuplicateFound);
            EditPanel.OnSort += new EventHandler<SortInfoEventArgs>(EditPanel_OnSort);
            // A reload alert and a change detected after loading both lead to the same reload
            // prompt in EditPanel_ReloadAlert.
            EditPanel.ReloadAlert += EditPanel_ReloadAlert;
            EditPanel.CollectionModifiedAfterLoad += EditPanel_ReloadAlert;
            // GridLoaded is what finally opens the collection given to the constructor, through
            // Load(fileName, guid).
            EditPanel.GridLoaded += EditPanel_GridLoaded;
            EditPanel.OnCollectionsDropped += EditPanel_OnCollectionsDropped;
            EditPanel.OnDrop += EditPanel_OnDrop;
            // The ribbon works over both panels. Closing the window from Exit still runs through
            // Closing and OnClosing, so unsaved editors are offered for saving.
            RibbonWindow = new RibbonWindowViewModel(CollectionsPanel, EditPanel);
            RibbonWindow.OnExit += (s, args) => window.Close();
            RibbonWindow.EditorSave += new EventHandler<ItemEventArgs<object>>(RibbonWindow_EditorSave);
            RibbonWindow.EditorSaveAll += new EventHandler(RibbonWindow_EditorSaveAll);
            StatusPanel = new StatusPanelViewModel(CollectionsPanel, EditPanel, RibbonWindow);
            MessagePanel = new MessagePanelViewModel();
            ReadOnlyPanel = new ReadOnlyPanelViewModel();
            // The timer calls UpdateInterface every second. It is started when the collections
            // panel is clicked and stops itself once the selected collection has finished loading.
            updateInterfaceTimer = new UpdateInterfaceTimer(new TimeSpan(0, 0, 1));
            updateInterfaceTimer.OnTick += (sender,  eve) => UpdateInterface();
            // Focus starts on the collections panel; clicks on either panel move it with the
            // handlers below.
            CollectionsPanel.IsFocused = true;
            EditPanel.IsFocused = false;
            // The default sort is Description ascending, which SortGridItems maps to grid column 2
            // when the first collection opens.
            SortDirection = ListSortDirection.Ascending;
            SortMemberName = "Description";

            // The exit window raises this static event with the list of editors the user picked,
            // and WindowServices_SaveonExit saves them.
            WindowServices.SaveonExit += WindowServices_SaveonExit;
        }

        #endregion

        #region Public Method

        /// <summary>
        /// Add items to the collection specified in SelectedItem
        /// </summary>
        /// <param name="collection">collection to which items have to be added</param>
        /// <param name="items">Locations to be added</param>
        public void Add(string collection, IEnumerable<EditableFilingLocation> items)
        {
            // The edit panel decides which open editor receives the locations, based on the
            // collection name.
            EditPanel.Add(collection, items);
        }

        /// <summary>
        /// Load the file specified by the filename
        /// </summary>
        /// <param name="filename">Path of the file to be loaded</param>
        public void Load(string filename, string guid)
        {
            // The fields are updated before opening, so that EditPanel_Loaded and OnBeginItemOpen
            // select the location from this guid rather than from an earlier one.
            fileName = filename;
            this.guid = guid;
            Load(fileName);
            CollectionLogger.Instance.Log("Launching Collections", string.Empty, ReportLevelType.Medium);
        }
        #endregion

        #region Protected/Private methods
        /// <summary>
        /// Any editable editor with unsaved changes is marked for saving and collected. If at least
        /// one is found, the exit window is shown, and a false result cancels the close. For
        /// example, two unsaved editors and a false result set Cancel to true, so nothing below
        /// runs and the window stays open. When no save is needed, Cancel keeps the value it
        /// arrived with.
        /// </summary>
        protected void OnClosing(CancelEventArgs parameter)
        {
            var dirtyItems = new List<BindableObject>();
            var openCollections = new List<string>();
            bool saveRequired = false;
            CollectionLogger.Instance.Log("Closing Collections", string.Empty, ReportLevelType.Medium);
            foreach (Editor item in EditPanel.Items)
            {
                if (item.IsEditable)
                {
                    if (item.IsSaveRequired)
                    {
                        dirtyItems.Add(item);
                        saveRequired = true;
                        item.IsSelectedForSave = saveRequired;
                    }
                }
            }
            if (EditPanel.SelectedItem != null)
            {
                // Only the selected editor's path is recorded, so the stored list of last open
                // collections has zero or one entries.
                openCollections.Add(EditPanel.SelectedItem.Path);
            }
            if (saveRequired)
            {
                saveRequired = WindowServices.ShowExitWindow(dirtyItems);
                parameter.Cancel = !saveRequired;
            }
            // The registry write and the logger release happen only when the window really closes,
            // after any cancellation decided above.
            if (!parameter.Cancel)
            {
                // Store the open collections to the system, so they can be opened when it is launched next time.
                RegistryLocator.LastOpenCollections = openCollections.ToArray();
                CollectionLogger.ReleaseCurrentInstance();
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// These six events are raised from the constructor's edit panel handlers; this class has
        /// no handlers of its own for them.
        /// </summary>
        public event EditorEventHandler AddLocation;
        public event EditorEventHandler AddLocations;
        public event EditorEventHandler AddSharePointSubsiteLocation;
        public event EditorEventHandler AddPrefix;
        public event EditorEventHandler AddSuffix;
        public event EditorEventHandler AppendAndCreate;
        /// <summary>
        /// Raised by SaveOnExit with the editors that could not be saved from the exit window.
        /// </summary>
        public event EventHandler<ItemEventArgs<object>> OnSaveFromExitWindow;

        public CollectionsPanelViewModel CollectionsPanel { get; private set; }
        public EditPanelViewModel EditPanel { get; private set; }
        public RibbonWindowViewModel RibbonWindow { get; private set; }
        public StatusPanelViewModel StatusPanel { get; private set; }
        public MessagePanelViewModel MessagePanel { get; private set; }
        public ReadOnlyPanelViewModel ReadOnlyPanel { get; private set; }
        /// <summary>
        /// Updated by EditPanel_OnSort and reapplied by SortGridItems whenever a different
        /// collection is opened, so the user's sort carries over from one collection to the next.
        /// </summary>
        public ListSortDirection SortDirection { get; set; }
        public string SortMemberName { get; set; }

        /// <summary>
        /// Each read returns a new command, which logs the launch and then shows the modal Qeep
        /// dialog.
        /// </summary>
        public ICommand ShowQeepWindow
        {
            get
            {
                return new RelayCommand<object>(
                    e =>
                    {
                        CollectionLogger.Instance.Log("Launching Qeep window", string.Empty, ReportLevelType.Medium);
                        ShowQeepDialog();
                    }
                );
            }
        }

        #endregion

        #region CollectionsPanel

        /// <summary>
        /// Returns true only if File.Delete completes. For an access, missing-folder or other IO
        /// failure it logs the error, shows a message and returns false; any other exception
        /// propagates to the caller.
        /// </summary>
        private static bool CollectionsPanel_DeleteFile(string destFilename)
        {
            bool isSucceeded = false;
            try
            {
                File.Delete(destFilename);
                isSucceeded = true;
            }
            catch (UnauthorizedAccessException x)
            {
                CollectionLogger.Instance.Log("UnauthorizedAccessException with File deletion", x, ReportLevelType.Critical);
                CollectionsMessageBox.Show("Collections file cannot be moved as you may not have required permissions. Please check and try again.", MessageBoxButton.OK, "Collections");
            }
            catch (DirectoryNotFoundException x)
            {
                CollectionLogger.Instance.Log("DirectoryNotFoundException with File deletion", x, ReportLevelType.Critical);
                CollectionsMessageBox.Show("Collections file is not accessible or does not exist. Please check and try again.", MessageBoxButton.OK, "Collections");
            }
            catch (IOException x)
            {
                CollectionLogger.Instance.Log("IOException with File deletion", x, ReportLevelType.Critical);
                CollectionsMessageBox.Show("Collections file is in use. Please close it and try again.", MessageBoxButton.OK, "Collections");
            }
            return isSucceeded;
        }

        /// <summary>
        /// The helper dialog is always requested with fromRibbon set to true, so ShowHelperWindow
        /// always shows it from here.
        /// </summary>
        private void CollectionsPanel_ShowHelperDialog(object sender, EventArgs e)
        {
            ShowHelperWindow(true);
        }

        /// <summary>
        /// Event to track click event on edit panel
        /// </summary>
        private void EditPanel_Click(object sender, EditorEventArgs eve)
        {
            // Focus is a flag on each panel view model; exactly one of the two is set at a time.
            CollectionsPanel.IsFocused = false;
            EditPanel.IsFocused = true;
        }

        private void CollectionsPanel_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            CollectionsPanel.IsFocused = true;
            EditPanel.IsFocused = false;
            // Starting the timer here keeps the status panel refreshing while a collection opened
            // by this click is still loading.
            updateInterfaceTimer.Start();
        }

        /// <summary>
        /// The status panel is refreshed for the ribbon's selected index. The timer stops only when
        /// an editor is selected, its items exist and no location is still incomplete. While
        /// nothing is selected it keeps ticking each second.
        /// </summary>
        private void UpdateInterface()
        {
            StatusPanel.Update(RibbonWindow.SelectedIndex);
            if (EditPanel.SelectedItem != null && EditPanel.SelectedItem.Items != null && StatusPanel.IncompleteLocationsTotal == 0)
            {
                // Stop the timer only after the load is complete.
                updateInterfaceTimer.Stop();
            }
        }

        /// <summary>
        /// A null or empty path does nothing. A path already in the panel is selected and opened.
        /// An unknown path is added as a file-system collection only when AllowNewCollection is
        /// set, and is otherwise ignored. The lookup uses case-sensitive ==, so a path differing
        /// only in letter case counts as new.
        /// </summary>
        private void Load(string fileName)
        {
            CollectionLogger.Instance.Log("Collection Panel loading", string.Empty, ReportLevelType.Medium);
            if (!string.IsNullOrEmpty(fileName))
            {
                CollectionPanelItem selectedItem = CollectionsPanel.Items.FirstOrDefault(collectionItem => collectionItem.Path == fileName);
                if (selectedItem == null)
                {
                    if(AllowNewCollection)
                        CollectionsPanel.Add(fileName, CollectionType.FileSystem, false);
                }
                else
                {
                    CollectionsPanel.SelectedItem = selectedItem;
                    CollectionsPanel.Open(fileName);
                }
            }
        }

        /// <summary>
        /// Multiple selection clears the edit panel and sets the flag that lets CloseCollection
        /// close editors without asking for confirmation.
        /// </summary>
        private void CollectionsPanel_OnMultipleSelection(object sender, CollectionEventArgs eve)
        {
            EditPanel.SelectedItem = null;
            multipleCollectionsSelected = true;
            SetMessagePanelVisbilityAndText(Visibility.Visible, "Preview unavailable in Multiple Selection mode");
        }

        private void CollectionsPanel_OnSingleSelection(object sender, CollectionEventArgs eve)
        {
            multipleCollectionsSelected = false;
        }

        /// <summary>
        /// The work is run through the window's Dispatcher, so the panels are updated on the
        /// window's UI thread whichever thread raises the event.
        /// </summary>
        private void CollectionsPanel_OnBeginItemOpen(object sender, CollectionEventArgs eve)
        {
            window.Dispatcher.Invoke(
                () =>
                {
                    // For a valid collection that is not already the selected editor, it is loaded
                    // with the ribbon's first filter, the ribbon is built for the editor at the
                    // edit panel's selected index, the message and read-only panels are hidden,
                    // the search fields are reset and the stored sort is reapplied.
                    if (eve.Item.IsValid)
                    {
                        StatusPanel.ViewType = EditViewType.View;
                        if (EditPanel.SelectedItem == null || EditPanel.SelectedItem.Path != eve.Item.Path)
                        {
                            // The ribbon's filter source is cast to an ObservableCollection of
                            // Filter, and its first entry is used, so the list must hold at least
                            // one filter.
                            EditPanel.Load(eve.Item, eve.Item.Path, eve.Item.Collection, (RibbonWindow.Filters.Source as System.Collections.ObjectModel.ObservableCollection<Filter>)[0]);
                            var editor = EditPanel.Items[EditPanel.SelectedIndex];
                            RibbonWindow.BuildEditor(editor);
                            SetMessagePanelVisbilityAndText(Visibility.Hidden);
                            SetReadOnlyPanelVisibilityAndData(Visibility.Hidden, null);
                            ResetToDeafultsInLocationGroup();
                            SortGridItems();
                        }
                        else if (EditPanel.SelectedItem.Path == eve.Item.Path && EditPanel.SelectedItem.TabItem.GridView.Items.Count > 0 && !string.IsNullOrEmpty(guid))
                        {
                            EditPanel.Select(eve.Item.Path, guid);
                        }
                    }
                    else
                    {
                        string message = string.Empty;
                        // Read-only and auto-filter collections are shown in the read-only panel
                        // and return early, so the message panel is not shown. Other invalid types
                        // show a message: for path P and type T the text is "P" : T collection.,
                        // while SharePoint collections get their own wording.
                        if (eve.Item.Type == CollectionType.Readonly.ToString() || eve.Item.Type == CollectionType.AutoFilter.ToString())
                        {
                            EditPanel.SelectedItem = null;
                            SetReadOnlyPanelVisibilityAndData(Visibility.Visible, eve.Item);
                            return;
                        }
                        else if (eve.Item.Type == CollectionType.SharePoint.ToString())
                        {
                            message = string.Format("\"{0}\" is a SharePoint collection.", eve.Item.Path);
                        }
                        else
                        {
                            message = string.Format("\"{0}\" : {1} collection.", eve.Item.Path, eve.Item.Type);
                        }

                        EditPanel.SelectedItem = null;
                        SetReadOnlyPanelVisibilityAndData(Visibility.Hidden, null);
                        SetMessagePanelVisbilityAndText(Visibility.Visible, message);
                    }
                }
            );
        }

        private void CollectionsPanel_OnMove(object sender, CollectionEventArgs e)
        {
            // The collection is moved through the move dialog and PerformMoveReplace.
            CollectionPanelItem panelItem = e.Item;
            CollectionsPanel_MoveCollection(panelItem);
        }

        private void CollectionsPanel_OnItemDuplicate(object sender, CollectionEventArgs e)
        {
            // Also called by PerformMoveReplace when the destination path is already listed in the
            // panel.
            CollectionsMessageBox.Show("Duplicates not allowed.", "Collections");
        }

        private void CollectionsPanel_OnReloadSelectedItem(object sender, CollectionEventArgs eve)
        {
            // Nothing happens unless the collection is open in an editor whose items exist. The
            // items are cleared and reloaded, and the panel item's last-modified time is read
            // again from its source so that it matches the reloaded content.
            var item = eve.Item;
            CollectionLogger.Instance.Log("Reload the collection", item.Path, ReportLevelType.Medium);
            Editor editor = EditPanel.GetItem(item.Path);

            if (editor != null && editor.Items != null)
            {
                editor.Items.Clear();
                editor.Load();
                CollectionPanelItem panelItem = editor.TabItem.CollectionPanelItem;
                // maintain a datetime informtion after the loading media whether it is file location, sharepoint,etc
                panelItem.LastModifiedTime = FileLocator.GetLastModifiedTime(panelItem.Path, panelItem.Type);
            }
        }

        private void CollectionsPanel_OnRenameCollection(object sender, CollectionEventArgs e)
        {
            // The rename dialog is modal and starts from the panel's selected collection; the new
            // name arrives through RenameWindow_RenameCollection.
            DescriptionModifierWindow renameWindow = new DescriptionModifierWindow();
            RenameWindowViewModel renameViewModel = new RenameWindowViewModel(renameWindow, CollectionsPanel.SelectedItem, "Rename");
            renameViewModel.RenameCollection += RenameWindow_RenameCollection;
            renameWindow.DataContext = renameViewModel;
            renameWindow.ShowDialog();
        }

        private void RenameWindow_RenameCollection(object sender, ItemEventArgs<string> e)
        {
            string collectionName = e.Item;
            // Any non-empty name sets Handled, even one that matches the current name ignoring
            // case and so renames nothing. An empty name shows an error and leaves Handled unset.
            if (!string.IsNullOrEmpty(collectionName))
            {
                if (!string.Equals(collectionName, CollectionsPanel.SelectedItem.Collection,StringComparison.OrdinalIgnoreCase))
                {
                    RenameCollection(collectionName);
                }
                e.Handled = true;
            }
            else
            {
                CollectionsMessageBox.Show("Collection name cannot be empty. Please enter a valid name.", MessageBoxButton.OK, "Collections");
            }
        }

        private void CollectionsPanel_OnRemove(object sender, CollectionEventArgs eve)
        {
            // CloseCollection returns null when the collection was not open or its editor was
            // unloaded. Only then is it removed from the panel; if the user keeps it open, it
            // stays listed.
            var item = eve.Item;
            CollectionLogger.Instance.Log("Remove Collection", item.Path, ReportLevelType.Medium);

            if (CloseCollection(item.Path) == null)
            {
                CollectionsPanel.Remove(item.Path);
            }
        }
        #endregion

        #region EditPanel
        private void EditPanel_Loaded(object sender, EditorEventArgs e)
        {
            // The location is selected by guid only when the editor that just loaded is the
            // selected one, so background loads of other collections are not affected.
            if (!string.IsNullOrEmpty(guid) && (EditPanel.SelectedItem != null && EditPanel.SelectedItem.Path == e.Item.Path))
            {
                EditPanel.Select(e.Item.TabItem.Path, guid);
            }
        }
        //while closing the collection after clicking save button
        private void EditPanel_UnLoading(object sender, EditorEventArgs e)
        {

            // An editable editor with unsaved changes is marked for saving, and Handled takes the
            // exit window's result. Any other editor is always handled. CloseCollection and
            // ShowMessage call this directly before EditPanel.UnLoad.
            if (e.Item.IsEditable && e.Item.IsSaveRequired)
            {
                e.Item.IsSelectedForSave = true;
                e.Handled = WindowServices.ShowExitWindow(e.Item);
            }
            else
            {
                e.Handled = true;
            }

            // Once handled, the message panel shows its original text, the status view goes back
            // to View and the collections grid selection is cleared.
            if (e.Handled)
            {
                SetMessagePanelVisbilityAndText(Visibility.Visible);
                StatusPanel.ViewType = EditViewType.View;
                if (CollectionsPanel.GridView != null && CollectionsPanel.GridView.SelectedItem != null)
                {
                    CollectionsPanel.GridView.SelectedItem = null;
                }
            }
        }

        private void EditPanel_Error(object sender, EditorEventArgs e)
        {
            // Errors from editors other than the selected one are ignored; the exception message
            // is shown only for the collection being viewed.
            if (EditPanel.SelectedItem != null && e.Item.TabItem.Path == EditPanel.SelectedItem.Path)
            {
                SetMessagePanelVisbilityAndText(Visibility.Visible, e.Item.TabItem.Exception.Message);
            }
        }

        private void EditPanel_ClipboardError(object sender, EditorEventArgs eve)
        {
            // Clipboard failures only show a message; nothing is logged here.
            CollectionsMessageBox.Show("Cut-Copy-Paste encountered some problem. Please try again.", MessageBoxButton.OK, "Collections");
        }



        private void EditPanel_Edited(object sender, EditableLocationEventArgs e)
        {
            // At least one location is expected, and the prompt names only the first one's
            // description. Yes sets Handled, and the dialog's apply-to-all choice is copied to
            // ApplytoAll.
            var items = ((IEnumerable<EditableFilingLocation>)e.Item).GetEnumerator();
            items.MoveNext();
            string pName = ((FilingLocation)items.Current).Description;
            string message = "\"" + pName + "\" is an edited value. Do you want to change this?";
            bool applyToAll;
            e.Handled = CollectionsMessageBox.Show(message, MessageBoxButton.YesNo, out applyToAll, "Collections", Visibility.Visible);
            e.ApplytoAll = applyToAll;
        }

        private void EditPanel_DuplicateFound(object sender, DuplicateLocationEventArgs e)
        {
            // Three cases are handled. A named duplicate location asks whether to add it, with an
            // apply-to-all choice. During loading, the status total is set to 1 rather than
            // counted. During saving, the user is asked whether to save anyway. When none of these
            // applies, Handled is not changed.
            if (e.FilingLocation != null)
            {
                bool emptyOut;
                string message = e.FilingLocation.Path + " is already added, Do you want to add duplicate?";
                e.Handled = CollectionsMessageBox.Show(message, MessageBoxButton.YesNo, out emptyOut, "Collections", Visibility.Visible);
                e.ApplytoAll = emptyOut;
            }
            else if (e.IsLoading)
            {
                StatusPanel.DuplicateLocationsTotal = 1;
            }
            else if (e.DuplicatesOnSave)
            {
                // Duplicates found during save, ask user to continue.
                e.Handled = CollectionsMessageBox.Show("Duplicate(s) found, Do you want to continue saving the file with duplicates?", MessageBoxButton.YesNo, "Collections");
            }
        }

        //while saving the collections as All collections or as single collection
        private void EditPanel_SaveAs(object sender, EditorEventArgs e)
        {
            // destFilePath stays empty until the dialog returns, so a failure before that point
            // shows empty quotes in its message.
            CollectionLogger.Instance.Log("EditPanel_SaveAs", "Try to 'save as' an existing collection", ReportLevelType.Medium);
            string destFilePath = string.Empty;
            try
            {
                NewCollectionBrowser window = new NewCollectionBrowser();
                NewCollectionBrowserViewModel viewModel = new NewCollectionBrowserViewModel("Save As");
                // Launch open dialog 
                window.DataContext = viewModel;
                if (window.ShowDialog() == true)
                {
                    string location = viewModel.SelectedLocationPath;
                    string destFileName = viewModel.FileName;
                    CollectionType locationType = viewModel.SelectedLocationProtocol;
                    int type = viewModel.FilterIndex;
                    // If the dialog is cancelled or the name or location is empty, nothing is
                    // saved. The extension is appended unless it is already present in any letter
                    // case: "List" becomes "List.mmcollection", while "List.MMCOLLECTION" is kept
                    // as it is.
                    if (!string.IsNullOrEmpty(destFileName) && !string.IsNullOrEmpty(location))
                    {
                        if (!destFileName.EndsWith(".mmcollection", StringComparison.OrdinalIgnoreCase))
                        {
                            destFileName += ".mmcollection";
                        }
                        destFilePath = Path.Combine(location, destFileName);
                        // The filter index and location protocol from the dialog choose the format
                        // and target type. The new file is then added to the panel as an external
                        // collection.
                        e.Item.TabItem.SaveAs(destFilePath, type, locationType);
                        bool isFileExternal = true;
                        CollectionsPanel.Add(destFilePath, locationType, isFileExternal);
                    }
                }
            }
            catch (UnauthorizedAccessException x)
            {
                CollectionLogger.Instance.Log("UnauthorizedAccessException occurred from EditPanel Save as operation", x, ReportLevelType.Critical);
                CollectionsMessageBox.Show(string.Format("{0} \"{1}\".", Resources.WarningPermissionToSave, destFilePath), "Collections");
            }
            catch (CollectionMidAirCollisionException x)
            {
                CollectionLogger.Instance.Log("CollectionMidAirCollisionException occurred from EditPanel Save as operation", x, ReportLevelType.Critical);
            }
            catch (Exception x)
            {
                CollectionLogger.Instance.Log("Unknown exception occurred while writing collection file", x, ReportLevelType.Critical);
                CollectionsMessageBox.Show(string.Format("{0} \"{1}\". \n{2}", Resources.WarningUnknownErrorToSave, destFilePath, x.Message), "Collections");
            }
        }


        private void EditPanel_CreateCollection(object sender, EditorEventArgs e)
        {
            // The flow matches EditPanel_SaveAs, except that the tab's CreateNew writes the new
            // collection file, and the error messages use the create-collection resources.
            CollectionLogger.Instance.Log("EditPanel_SaveAs", "Try to 'save as' an existing collection", ReportLevelType.Medium);
            string destFilePath = string.Empty;
            try
            {
                NewCollectionBrowser window = new NewCollectionBrowser();
                NewCollectionBrowserViewModel viewModel = new NewCollectionBrowserViewModel("Create new collection");
                // Launch open dialog 
                window.DataContext = viewModel;
                if (window.ShowDialog() == true)
                {
                    string location = viewModel.SelectedLocationPath;
                    string destFileName = viewModel.FileName;
                    CollectionType locationType = viewModel.SelectedLocationProtocol;
                    int type = viewModel.FilterIndex;
                    if (!string.IsNullOrEmpty(destFileName) && !string.IsNullOrEmpty(location))
                    {
                        if (!destFileName.EndsWith(".mmcollection", StringComparison.OrdinalIgnoreCase))
                        {
                            destFileName += ".mmcollection";
                        }
                        destFilePath = Path.Combine(location, destFileName);
                        var selectedItems = e.Item.TabItem.SelectedItems;
                        e.Item.TabItem.CreateNew(destFilePath, type, locationType);
                        bool isFileExternal = true;
                        CollectionsPanel.Add(destFilePath, locationType, isFileExternal);
                    }
                }
            }
            catch (UnauthorizedAccessException x)
            {
                CollectionLogger.Instance.Log("UnauthorizedAccessException occurred from EditPanel 'CreateCollection' operation", x, ReportLevelType.Critical);
                CollectionsMessageBox.Show(string.Format("{0} \"{1}\".", Resources.UnauthorizedAccessExceptionOnCreateCollection, destFilePath), "Collections");
            }
            catch (Exception x)
            {
                CollectionLogger.Instance.Log("Unknown exception occurred while performing 'CreateCollection'", x, ReportLevelType.Critical);
                CollectionsMessageBox.Show(string.Format("{0} \"{1}\". \n{2}", Resources.UnknownExceptionOnCreateCollection, destFilePath, x.Message), "Collections");
            }
        }

        private void EditPanel_OnSort(object sender, SortInfoEventArgs e)
        {
            // The sort is only stored here; SortGridItems applies it the next time a different
            // collection is opened.
            SortDirection = e.SortDirection;
            SortMemberName = e.SortMemberName;
        }
        #endregion

        private void EditPanel_ReloadAlert(object sender, EditorEventArgs eve)
        {
            // The prompt runs on the window's UI thread. Answering No leaves the editor and its
            // unsaved changes as they are. Yes clears and reloads the items and refreshes the
            // stored last-modified time, as in CollectionsPanel_OnReloadSelectedItem.
            window.Dispatcher.Invoke(() =>
            {
                var editorItem = eve.Item;
                bool isReloadOnModification =
                                    CollectionsMessageBox.Show("Collection has been modified by another user. Changes can be obtained by reloading the collection. Uncommitted changes if any will be lost on reload. Do you want to reload?", MessageBoxButton.YesNo, "Collections");
                {
                    if (isReloadOnModification == true && editorItem != null && editorItem.Items != null)
                    {
                        editorItem.Items.Clear();
                        editorItem.Load();
                        CollectionPanelItem panelItem = editorItem.TabItem.CollectionPanelItem;
                        // maintain a datetime informtion after the loading media whether it is file location, sharepoint,etc
                        panelItem.LastModifiedTime = FileLocator.GetLastModifiedTime(panelItem.Path, panelItem.Type);
                    }
                }
            }
            );
        }

        private void EditPanel_UnauthorisedAccessError(object sender, EditorEventArgs eve)
        {
            // Shows a permission message naming the editor's file.
            CollectionsMessageBox.Show(string.Format("You may not have required permissions to edit \"{0}\".", eve.Item.Filename), MessageBoxButton.OK, "Collections");
        }

        private void EditPanel_GridLoaded(object sender, EditorEventArgs eve)
        {
            // The stored launch file and guid are opened every time the grid raises GridLoaded.
            Load(fileName, guid);
        }

        private void EditPanel_OnCollectionsDropped(object sender, ItemEventArgs<object> e)
        {
            // The item is cast with as, so a payload that is not a DragEventArgs reaches the
            // collections panel as null.
            DragEventArgs dropArg = e.Item as DragEventArgs;
            CollectionsPanel.OnEditorDrop(dropArg);
        }



        private void EditPanel_OnDrop(object sender, StringEventArgs e)
        {
            // The edit panel supplies the message text; this handler only displays it.
            CollectionsMessageBox.Show(e.Message, "Collections");
        }

        //to export new collections from an existing collection and move existing collections
        private void CollectionsPanel_MoveCollection(CollectionPanelItem panelItem)
        {
            // The file name is kept and only the folder changes: moving C:\a\List.mmcollection to
            // D:\b targets D:\b\List.mmcollection. Cancelling the dialog or choosing no folder
            // does nothing.
            string fileName = Path.GetFileName(panelItem.Path);
            string destFilePath = string.Empty;
            CollectionType collectionType = CollectionType.FileSystem;
            MoveCollectionBrowser window = new MoveCollectionBrowser();
            MoveCollectionBrowserViewModel viewModel = new MoveCollectionBrowserViewModel();
            window.DataContext = viewModel;
            // Launch open dialog 
            if (window.ShowDialog() == true)
            {
                destFilePath = viewModel.SelectedLocationPath;
                collectionType = viewModel.SelectedLocationProtocol;
                if (!string.IsNullOrEmpty(destFilePath))
                {
                    string destFileFullPath = Path.Combine(destFilePath, fileName);

                    PerformMoveReplace(panelItem, destFileFullPath, collectionType);
                }
            }
        }
        

        private bool CollectionsPanel_MoveFile(string sourceFilename, string destFilename)
        {
            // When the destination exists, the user must agree to overwrite it; declining returns
            // false without moving. The not-found catches come before IOException, which they
            // derive from. Argument, access and not-found failures show a message and return
            // false, while any other IO or general exception is logged and rethrown.
            bool isSucceeded = false;
            try
            {
                if (File.Exists(destFilename))
                {
                    if (CollectionsMessageBox.Show("A Collections file with the given name already exists. Do you want to overwrite?", MessageBoxButton.YesNo, "Collections") == true)
                    {
                        File.Delete(destFilename);
                        File.Move(sourceFilename, destFilename);
                        isSucceeded = true;
                    }
                }
                else
                {
                    File.Move(sourceFilename, destFilename);
                    isSucceeded = true;
                }
            }
            catch (ArgumentException x)
            {
                CollectionLogger.Instance.Log("Move File operation failed with ArgumentException", x, ReportLevelType.High);
                CollectionsMessageBox.Show("Either source or destination Collections path is not valid. Please check and try again.", MessageBoxButton.OK, "Collections");
            }
            catch (UnauthorizedAccessException x)
            {
                CollectionLogger.Instance.Log("Move File operation failed with UnauthorizedAccessException", x, ReportLevelType.High);
                CollectionsMessageBox.Show("Collections file cannot be moved as you may not have required permissions. Please check and try again.", MessageBoxButton.OK, "Collections");
            }
            catch (FileNotFoundException x)
            {
                CollectionLogger.Instance.Log("Move File operation failed with FileNotFoundException", x, ReportLevelType.High);
                CollectionsMessageBox.Show("Collections file source is not accessible or does not exist. Please check and try again.", MessageBoxButton.OK, "Collections");
            }
            catch (DirectoryNotFoundException x)
            {
                CollectionLogger.Instance.Log("Move File operation failed with DirectoryNotFoundException", x, ReportLevelType.High);
                CollectionsMessageBox.Show("Destination folder is not accessible or does not exist. Please check and try again.", MessageBoxButton.OK, "Collections");
            }
            catch (IOException x)
            {
                CollectionLogger.Instance.Log("Move File operation unsuccessfull - Unknown exception", x, ReportLevelType.Critical);
                throw;
            }
            catch (Exception x)
            {
                CollectionLogger.Instance.Log("Move File operation unsuccessfull - Unknown exception", x, ReportLevelType.Critical);
                throw;
            }
            return isSucceeded;
        }

        /// <summary>
        /// to renaming the existing collections
        /// </summary>
        /// <param name="collectionName"></param>
        private void RenameCollection(string collectionName)
        {
            // The folder is taken from the part of the current path before its last '/' or '\', so
            // both URL-style and file-system paths work. For example, renaming X/Old.mmcollection
            // to "New" targets X/New.mmcollection, and the file keeps its collection type.
            CollectionPanelItem panelItem = CollectionsPanel.SelectedItem;
            string existingFileFullPath = panelItem.Path;
            string fileName = collectionName;

            if (!collectionName.EndsWith(".mmcollection", StringComparison.InvariantCultureIgnoreCase))
            {
                fileName += ".mmcollection";
            }
            char[] segregators = new char[] { '/', '\\' };
            int index = existingFileFullPath.LastIndexOfAny(segregators);
            string rootPath = existingFileFullPath.Substring(0, index);
            string destFilePath = Path.Combine(rootPath, fileName);
            PerformMoveReplace(panelItem, destFilePath, panelItem.CollectionType);
        }



        private void SetMessagePanelVisbilityAndText(Visibility visible, string text = "")
        {
            // Hiding the panel leaves its text as it was. Showing it with no text restores
            // OriginalText, so callers that pass only Visible get the default message.
            MessagePanel.Visible = visible;
            if (visible == Visibility.Visible)
            {
                MessagePanel.Text = string.IsNullOrEmpty(text) ? MessagePanel.OriginalText : text;
            }
        }

        private void SetReadOnlyPanelVisibilityAndData(Visibility visible, CollectionPanelItem collectionPanelItem)
        {
            // The read-only panel is loaded only when shown; hiding it with null loads nothing.
            ReadOnlyPanel.Visible = visible;
            if (visible == Visibility.Visible)
            {
                ReadOnlyPanel.Load(collectionPanelItem);
            }
        }

        private void ResetToDeafultsInLocationGroup()
        {
            // UsageItems must contain a ManualandSearch entry, because First throws when no item
            // matches.
            EditPanel.SearchTerm = string.Empty;
            EditPanel.ReplaceTerm = string.Empty;
            EditPanel.Filter = string.Empty;
            EditPanel.UsageSelectedItem = EditPanel.UsageItems.First(item => item.UsageType == FilingLocationUsageType.ManualandSearch);
        }

        //to update the UI changes after moving the collections
        private void RaiseCollectionPanelChanged()
        {
            // Calls the panel's change handler directly, so it refreshes after a moved item's path
            // and type are updated.
            if (CollectionsPanel != null)
            {
                CollectionsPanel.Collections_OnChanged(this, EventArgs.Empty);
            }
        }

        // perform move of a collection by read and write operations
        private void PerformMoveReplace(CollectionPanelItem panelItem, string destFileFullPath, CollectionType destcollectionType)
        {
            // A destination already listed in the panel, compared ignoring case, counts as a
            // duplicate and stops the move. Otherwise the open editor is closed first, and the
            // move continues only if CloseCollection returns null. On success, the panel item
            // takes the new type and path, and the panel is refreshed; a false result from
            // MoveCollection leaves the item unchanged. The exceptions are handled as in
            // CollectionsPanel_MoveFile.
            try
            {
                string existingFileFullPath = panelItem.Path;
                CollectionPanelItem existingPanelItem = CollectionsPanel.Items.FirstOrDefault((item) => item.Path.Equals(destFileFullPath, StringComparison.OrdinalIgnoreCase));
                // check for duplicates
                if (existingPanelItem != null)
                {
                    CollectionsPanel_OnItemDuplicate(this, new CollectionEventArgs(existingPanelItem));
                }
                else
                {
                    var item = CloseCollection(existingFileFullPath);
                    if (item == null)
                    {
                        var collectionFileManager = CollectionFileManager.BuildCollectionFileManager(existingFileFullPath, panelItem.CollectionType);
                        if (collectionFileManager.MoveCollection(destFileFullPath, destcollectionType))
                        {
                            panelItem.Type = destcollectionType.ToString();
                            panelItem.Path = destFileFullPath;
                            RaiseCollectionPanelChanged();
                        }
                    }
                }
            }
            catch (ArgumentException x)
            {
                CollectionLogger.Instance.Log("Move File operation failed with ArgumentException", x, ReportLevelType.High);
                CollectionsMessageBox.Show("Either source or destination Collections path is not valid. Please check and try again.", MessageBoxButton.OK, "Collections");
            }
            catch (UnauthorizedAccessException x)
            {
                CollectionLogger.Instance.Log("Move File operation failed with UnauthorizedAccessException", x, ReportLevelType.High);
                CollectionsMessageBox.Show("Collections file cannot be moved as you may not have required permissions. Please check and try again.", MessageBoxButton.OK, "Collections");
            }
            catch (FileNotFoundException x)
            {
                CollectionLogger.Instance.Log("Move File operation failed with FileNotFoundException", x, ReportLevelType.High);
                CollectionsMessageBox.Show("Collections file source is not accessible or does not exist. Please check and try again.", MessageBoxButton.OK, "Collections");
            }
            catch (DirectoryNotFoundException x)
            {
                CollectionLogger.Instance.Log("Move File operation failed with DirectoryNotFoundException", x, ReportLevelType.High);
                CollectionsMessageBox.Show("Destination folder is not accessible or does not exist. Please check and try again.", MessageBoxButton.OK, "Collections");
            }
            catch (IOException x)
            {
                CollectionLogger.Instance.Log("Move File operation unsuccessfull - Unknown exception", x, ReportLevelType.Critical);
                throw;
            }
            catch (Exception x)
            {
                CollectionLogger.Instance.Log("Move File operation unsuccessfull - Unknown exception", x, ReportLevelType.Critical);
                throw;
            }
        }


        /// <summary>
        /// Close the specified collection
        /// </summary>
        /// <param name="tabFullPath">collection path to be closed</param>
        /// <returns>Closed Item</returns>
        private Editor CloseCollection(string tabFullPath)
        {
            // Returns null when the collection was not open or was closed, and returns the editor
            // when it is still open. Confirmation is skipped in multiple-selection mode.
            // EditPanel.UnLoad is called whatever EditPanel_UnLoading decided, so whether the
            // editor is really gone is judged by the lookup that follows, not by args.Handled.
            Editor editorItem = EditPanel.GetItem(tabFullPath);
            if (editorItem != null)
            {
                if (multipleCollectionsSelected || CollectionsMessageBox.Show("Collections file needs to be closed. Do you want to continue closing the Collections file?", MessageBoxButton.YesNo, "Collections") == true)
                {
                    // From the tab, determine if this editor is to be closed
                    EditorEventArgs args = new EditorEventArgs(editorItem);
                    //to unload the collection
                    EditPanel_UnLoading(this, args);

                    EditPanel.UnLoad(editorItem);
                    // Look the item up again; it is gone if the editor was unloaded
                    editorItem = EditPanel.GetItem(tabFullPath);
                }
            }

            return editorItem;
        }

        /// <summary>
        /// Sorting the items in datagrid based on the selected value
        /// </summary>
        private void SortGridItems()
        {
            // Description maps to column 2 and any other member name to column 3. Setting the
            // column's SortDirection updates the header's sort indicator, while the
            // SortDescription below does the actual ordering. An editor must be selected, with a
            // grid that has that column.
            int columnIndex = SortMemberName == "Description" ? 2 : 3;
            EditPanel.SelectedItem.TabItem.GridView.Columns[columnIndex].SortDirection = SortDirection;
            // Clearing first leaves a single sort key; without it the new description would be
            // added as a secondary key behind the old one.
            if (EditPanel.SelectedItem.TabItem.GridView.Items.SortDescriptions.Count > 0)
            {
                EditPanel.SelectedItem.TabItem.GridView.Items.SortDescriptions.Clear();
            }
            EditPanel.SelectedItem.TabItem.GridView.Items.SortDescriptions.Add(new SortDescription(SortMemberName, SortDirection));
        }

        private void RibbonWindow_EditorSave(object sender, ItemEventArgs<object> e)
        {
            // The item is cast with as, so EditorSave receives null when the payload is not an
            // Editor.
            Editor selectedItem = e.Item as Editor;
            EditorSave(selectedItem);
        }

        private void RibbonWindow_EditorSaveAll(object sender, EventArgs e)
        {
            EditorSaveAll();
        }

        private void EditorSave(Editor item)
        {
            // A tab whose Modified check is true is not written and goes straight to the list.
            // Otherwise Save is tried, and a false result, including a declined compatibility
            // prompt, also adds the editor. ShowMessage then offers to reload each editor in the
            // list.
            var collectionsToSave = new List<Editor>();
            if (!item.TabItem.Modified())
            {
                if (!Save(item))
                {
                    collectionsToSave.Add(item);
                }
            }
            else
            {
                collectionsToSave.Add(item);
            }
            ShowMessage(collectionsToSave);
        }

        private void EditorSaveAll()
        {
            // Only editable editors with unsaved changes are considered; each is handled as in
            // EditorSave, and all failures are reported together afterwards.
            var collectionsToSave = new List<Editor>();
            foreach (Editor item in EditPanel.Items)
            {
                if (item.IsEditable && item.IsSaveRequired)
                {
                    if (!item.TabItem.Modified())
                    {
                        if (!Save(item))
                        {
                            collectionsToSave.Add(item);
                        }
                    }
                    else
                    {
                        collectionsToSave.Add(item);
                    }
                }
            }
            ShowMessage(collectionsToSave);
        }

        private void SaveOnExit(object sender, ItemEventArgs<object> e)
        {
            // Saves one editor on request from the exit window, with the exit flag set.
            Editor item = e.Item as Editor;
            Save(item, true);
        }

        private bool Save(Editor item, bool extiWindow = false)
        {
            // Returns false when the compatibility prompt is declined or an IOException occurs;
            // other exceptions propagate. After a write, the save message is broadcast, the
            // non-fileable state is recomputed and the last-modified time is read again, so later
            // modification checks compare against this save.
            bool success = false;
            if (ContinueWithSave(item.TabItem))
            {
                try
                {
                    item.Save();
                    WindowMessageProcessor.SendSaveMessage();
                    item.TabItem.SetContainsNonFileable();
                    CollectionPanelItem panelItem = item.TabItem.CollectionPanelItem;
                    // maintain a datetime informtion after the each saving to share point or a file system
                    panelItem.LastModifiedTime = FileLocator.GetLastModifiedTime(panelItem.Path, panelItem.Type);
                    success = true;
                }
                catch (IOException x)
                {
                    CollectionLogger.Instance.Log("Unknown exception occurred while saving collection file", x, ReportLevelType.Critical);
                    CollectionsMessageBox.Show(x.ToString(), "Collections");
                }
            }
            return success;
        }

        private void ShowMessage(List<Editor> modifiedList)
        {
            // Each editor that failed to save is offered for reload. Its save flags are cleared
            // first so that EditPanel_UnLoading takes its no-save branch and shows no exit dialog.
            // The editor is then unloaded and reopened through Load by path.
            if (modifiedList.Count > 0)
            {
                foreach (Editor editor in modifiedList)
                {
                    if (CollectionsMessageBox.Show(string.Format("Unable to save \"{0}\", because the file has been modified/in use by another user.\n\nReload the file?", editor.Filename), MessageBoxButton.YesNo, "Collections") == true)
                    {
                        string path = editor.Path;
                        EditorEventArgs args = new EditorEventArgs(editor);
                        editor.IsSaveRequired = false;
                        editor.IsSelectedForSave = false;
                        EditPanel_UnLoading(this, args);
                        EditPanel.UnLoad(editor);
                        Load(path);
                    }
                }
            }
        }

        private bool ContinueWithSave(EditPanelTabItem tabItem)
        {
            // Saving goes ahead unless the tab needs the compatibility alert and the user answers
            // No.
            bool yesToContinueSave = true;
            if (tabItem.CompatibleModeAlertRequired())
            {
                yesToContinueSave = CollectionsMessageBox.Show("Some locations are search only. Search usage type is incompatible with earlier versions of ValvaRo.\n\nDo you want to continue to save?", MessageBoxButton.YesNo, "Locations");
            }
            return yesToContinueSave;
        }

        private void ShowHelperWindow(bool fromRibbon)
        {
            // The dialog is shown only when fromRibbon is true. It is owned by the main window and
            // blocks it until closed.
            if (fromRibbon)
            {
                CollectionLogger.Instance.Log("Show Helper Window", string.Empty, ReportLevelType.Medium);
                HelperDialog helperDialog = new HelperDialog();
                HelperDialogViewModel helperViewModel = new HelperDialogViewModel(helperDialog);
                helperDialog.DataContext = helperViewModel;
                helperDialog.Owner = window;
                helperDialog.ShowDialog();
            }
        }

        private void WindowServices_SaveonExit(object sender, ItemEventArgs<object> e)
        {
            // The exit window sends the list of editors as a List of BindableObject; SaveOnExit
            // casts each entry back to Editor.
            var saveList = e.Item as List<BindableObject>;            
            SaveOnExit(saveList);
        }

        private void SaveOnExit(List<BindableObject> saveList)
        {
            // An editor marked for saving whose tab reports Modified is listed as not saved,
            // without writing. Every other editor in the list goes through Save and is listed only
            // if that fails. The list, even when empty, is then raised through
            // OnSaveFromExitWindow if it has subscribers.
            var notSavedList = new List<Editor>();
            foreach (BindableObject item in saveList)
            {
                Editor editor = item as Editor;
                if (editor.IsSelectedForSave && editor.TabItem.Modified())
                {
                    notSavedList.Add(editor);
                }
                else if (!Save(editor, true))
                {
                    notSavedList.Add(editor);
                }
            }
            if (OnSaveFromExitWindow != null)
            {
                OnSaveFromExitWindow(this, new ItemEventArgs<object>(notSavedList));
            }
        }

        private void ShowQeepDialog()
        {
            // The Qeep path is added to the collections panel only when the dialog returns true
            // and the path is non-empty.
            QeepWindow qeepWindow = new QeepWindow();
            QeepWindowViewModel qeepWindowViewModel = new QeepWindowViewModel();
            qeepWindow.DataContext = qeepWindowViewModel;
            // Launch another window for Qeep path selection
            if (qeepWindow.ShowDialog() == true && !string.IsNullOrEmpty(qeepWindowViewModel.QeepPath))
            {
                CollectionsPanel.QeepAdd(qeepWindowViewModel.QeepPath);
            }
        }

        #region Data members
        /// <summary>
        /// Set by the constructor and by Load, and read by EditPanel_GridLoaded each time the grid
        /// loads.
        /// </summary>
        private string fileName;
        /// <summary>
        /// When empty, no location is selected after a collection opens.
        /// </summary>
        private string guid;
        /// <summary>
        /// Started by CollectionsPanel_Click and stopped by UpdateInterface once loading completes.
        /// </summary>
        private UpdateInterfaceTimer updateInterfaceTimer;
        /// <summary>
        /// Read once, when the type is initialised, from the user settings; a change to the setting
        /// while the program runs is not seen. When false, Load ignores paths that are not already
        /// in the panel.
        /// </summary>
        public static bool AllowNewCollection = !Common.Registry.UserSettings.DisableNewCollection;

        private Window window;
        /// <summary>
        /// Set by the multiple- and single-selection handlers; while true, CloseCollection closes
        /// editors without asking.
        /// </summary>
        private bool multipleCollectionsSelected;
        #endregion
    }
    #endregion
}
