/*
 * Presents the filing locations of one collection file as an editable grid and passes nearly every
 * operation to an EditPanelTabItem that owns the data, undo history and saving. The constructor
 * subscribes to the tab item's events and re-raises them from this editor, so listeners attach
 * here rather than to the tab item. The expected sequence is Build, then assigning DataGridView so
 * the tab item gets its grid, then Load; the tab item's Loaded event then fills Items and clears
 * IsLoading. Commands, clicks and drops read the grid's selection through TabItem.GridView, and
 * before an edit they clone the affected locations onto the undo stack.
 */
namespace Pellenex.ValvaRo.Collections.Workflow.ViewModel
{
    #region Using

    using global::ValvaRo.LocationsStatus.Utilities;
    using Pellenex.Diagnostics;
    using Pellenex.ValvaRo.Collections.Utilities;
    using Pellenex.ValvaRo.Collections.Utilities.Enums;
    using Pellenex.ValvaRo.Collections.Utilities.IO;
    using Pellenex.ValvaRo.Collections.Utilities.Locations;
    using Pellenex.ValvaRo.Collections.Utilities.Model;
    using Pellenex.ValvaRo.Collections.Workflow.Properties;
    using Pellenex.Wpf.Behaviours;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Input;
    using Common.Statistics;

    #endregion Using

    /// <summary>
    /// Represents the grid view control
    /// </summary>
    public class Editor : ControlViewModel
    {
        #region Fields

        /// <summary>
        /// The tab item that holds the loaded locations and does the actual filtering, editing,
        /// undo and saving; properties such as Path, Title, IsEditable and IsReadOnly read through
        /// it.
        /// </summary>
        private EditPanelTabItem tabItem;

        /// <summary>
        /// Set to true by Load and back to false by the tab item's Loaded handler, so it stays true
        /// for as long as the collection is loading.
        /// </summary>
        private bool isLoading;

        /// <summary>
        /// Represents the datasource for the grid view control.
        /// </summary>
        private ObservableCollection<EditableFilingLocation> items;

        /// <summary>
        /// Represents the current filter.
        /// </summary>
        private Filter selectedFilter;

        /// <summary>
        /// Represents the datagrid control.
        /// </summary>
        private DataGrid dataGrid;

        /// <summary>
        /// Represents the usage type to control the xamRibbon ToggleButton buttons.
        /// </summary>
        private bool isFileOnlyLocation;

        #endregion Fields

        #region Events

        /// <summary>
        /// Notifies the object is edited
        /// </summary>
        public event FilingLocationsEventHandler Edited;

        /// <summary>
        /// Notifies the duplicate locations found
        /// </summary>
        public event EventHandler<DuplicateLocationEventArgs> DuplicateFound;

        /// <summary>
        /// Notifies the loading has been completed.
        /// </summary>
        public event EventHandler Loaded;

        /// <summary>
        /// Notifies on errors.
        /// </summary>
        public event EventHandler Error;

        /// <summary>
        /// Notifies the copy clipboard error.
        /// </summary>
        public event EventHandler ClipboardError;

        /// <summary>
        /// On Collection Modified After Load.
        /// </summary>
        public event EventHandler CollectionModifiedAfterLoad;

        /// <summary>
        /// Notifies when the selected item is changed.
        /// </summary>
        public event EventHandler<ItemEventArgs<object>> UsageChangedFromEditor;

        /// <summary>
        /// Sorts the Items based on the DataGridColumns
        /// </summary>
        public event EventHandler<SortInfoEventArgs> OnSort;

        /// <summary>
        /// Save On Exit Window
        /// </summary>
        public event EventHandler<ItemEventArgs<object>> SaveOnExitWindow;

        /// <summary>
        /// On Collection dropped from windows explorer.
        /// </summary>
        public event EventHandler<ItemEventArgs<object>> OnCollectionsDropped;

        /// <summary>
        /// On dropping files from windows explorer
        /// </summary>
        public event EventHandler<StringEventArgs> OnDropEvent;

        #endregion Events

        #region Properties

        /// <summary>
        /// Gets the browse folder command.
        /// </summary>
        public System.Windows.Input.ICommand BrowseFolder
        {
            // Each read of this property builds a new RelayCommand; the command parameter must be
            // an EditableFilingLocation, and BrowseToFolder receives it.
            get { return new RelayCommand<EditableFilingLocation>(BrowseToFolder); }
        }

        /// <summary>
        /// Gets the select filter show command.
        /// </summary>
        public System.Windows.Input.ICommand ShowSelectedCommand
        {
            // The parameter is expected to be the show-selected ToggleButton, because
            // FilterSelected reads its IsChecked state.
            get { return new RelayCommand<object>(FilterSelected); }
        }

        /// <summary>
        /// Gets the glyph button menu item clicked event.
        /// </summary>
        public System.Windows.Input.ICommand GlyphMenuItemClickedCommand
        {
            get
            {
                // Opens the context menu attached to the clicked element; the command can run only
                // while the tab item is editable.
                return new RelayCommand<object>(
                    (parameter) =>
                    {
                        // A parameter that is not a FrameworkElement is ignored, so a null or
                        // unrelated parameter does nothing.
                        FrameworkElement argument = parameter as FrameworkElement;
                        if (argument != null)
                        {
                            argument.ContextMenu.IsOpen = true;
                        }
                    },
                    (e) =>
                    {
                        return this.TabItem.IsEditable;
                    });
            }
        }

        /// <summary>
        /// Gets the command to change the usage type of a location.
        /// </summary>
        public System.Windows.Input.ICommand LocationTypeMenuItemClickedCommand
        {
            get
            {
                // Applies the usage type named by the menu item to the grid's current item, going
                // through the same string matching as ChangeType.
                return new RelayCommand<object>(
                    (parameter) =>
                    {
                        // The parameter's text has to match one of the labels in ChangeType
                        // exactly, for example "File and Search"; any other text changes nothing.
                        var argument = parameter.ToString();
                        EditableFilingLocation location = TabItem.GridView.CurrentItem as EditableFilingLocation;
                        ChangeType(argument, location);
                    },
                    (e) =>
                    {
                        // The command stays disabled until a tab item exists and its GridView has
                        // been assigned through DataGridView.
                        return !object.ReferenceEquals(this.TabItem, null) && !object.ReferenceEquals(this.TabItem.GridView, null);
                    });
            }
        }

        /// <summary>
        /// Gets the command to open the selected path in window explorer.
        /// </summary>
        public System.Windows.Input.ICommand OpenFolderCommand
        {
            get
            {
                // Opens the selected location's folder in Explorer and then logs the path; the
                // availability check also asks the tab item whether a folder can be opened.
                return new RelayCommand<object>(
                    (e) =>
                    {
                        // SelectedItem is converted to EditableFilingLocation twice, once to open
                        // the folder and once to log its path.
                        OpenFolder(this.TabItem.GridView.SelectedItem.ConvertTo<EditableFilingLocation>().Path);
                        CollectionLogger.Instance.Log("Exploring filing location", this.TabItem.GridView.SelectedItem.ConvertTo<EditableFilingLocation>().Path, ReportLevelType.Detail);
                    },
                    (e) =>
                    {
                        return !object.ReferenceEquals(this.TabItem, null) && !object.ReferenceEquals(this.TabItem.GridView, null) && this.TabItem.CanOpenFolder();
                    });
            }
        }

        /// <summary>
        /// Gets or sets the edit panel tab item.
        /// </summary>
        public EditPanelTabItem TabItem
        {
            get { return tabItem; }

            set
            {
                tabItem = value;
            }
        }

        /// <summary>
        /// Gets the selection change command.
        /// </summary>
        public System.Windows.Input.ICommand SelectionChangedCommand
        {
            get
            {
                // Runs when the grid selection changes, and only while the tab item is editable,
                // so the ribbon shows the usage of the selected location.
                return new RelayCommand<object>(
                    (e) =>
                    {
                        ChangeUsageInRibbon();
                    },
                    (e) =>
                    {
                        return this.IsEditable;
                    });
            }
        }

        /// <summary>
        /// Gets the file path.
        /// </summary>
        public string Path
        {
            // Read-through to the tab item's file path; Filename and the save error messages both
            // depend on it.
            get { return TabItem.Path; }
        }

        /// <summary>
        /// Gets the selected filter.
        /// </summary>
        public Filter SelectedFilter
        {
            get
            {
                return this.selectedFilter;
            }
        }

        /// <summary>
        /// Gets the title.
        /// </summary>
        public string Title
        {
            get
            {
                return tabItem.Title;
            }
        }

        /// <summary>
        /// Gets the filename.
        /// </summary>
        public string Filename
        {
            get
            {
                // Returns only the last segment of the tab item's path, for example
                // "Work.mmcollection" from "C:\Data\Work.mmcollection".
                return System.IO.Path.GetFileName(this.Path);
            }
        }

        /// <summary>
        /// Gets the file items in grid.
        /// </summary>
        public ObservableCollection<EditableFilingLocation> Items
        {
            get { return items; }
            // Raises the Items change notification so bindings pick up the collection the tab item
            // hands over when loading finishes.
            private set
            {
                items = value;
                this.RaisePropertyChanged("Items");
            }
        }

        /// <summary>
        /// Gets a value indicating whether the control is readonly or not
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return !tabItem.IsEditable;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the tab is loading
        /// </summary>
        public bool IsLoading
        {
            get { return isLoading; }
            // Raising the change notification lets bindings show or hide loading indicators as
            // Load and the Loaded handler flip the flag.
            private set
            {
                this.isLoading = value;
                this.RaisePropertyChanged("IsLoading");
            }
        }

        /// <summary>
        /// Gets a value indicating whether the control is editable or not
        /// </summary>
        public bool IsEditable
        {
            get
            {
                return tabItem.IsEditable;
            }
        }

        /// <summary>
        /// Gets the dataGrid control.
        /// </summary>
        public DataGrid DataGridView
        {
            get { return this.dataGrid; }
            // Besides storing the grid, this passes it to TabItem.GridView, which every command,
            // OnClick and GetIndex read; until it is assigned those members have no grid to work
            // with.
            set
            {
                this.dataGrid = value;
                TabItem.GridView = this.dataGrid;
            }
        }

        /// <summary>
        /// Gets or sets whether the location is a file only location
        /// </summary>
        public bool IsFileOnlyLocation
        {
            get
            {
                return isFileOnlyLocation;
            }
            // Raises the change notification so the ribbon's file-only toggle state follows the
            // value that ChangeUsageInRibbon sets.
            set
            {
                this.isFileOnlyLocation = value;
                RaisePropertyChanged("IsFileOnlyLocation");
            }
        }

        /// <summary>
        /// Gets or sets the isChecked flag for show selected toggle button.
        /// </summary>
        private bool? IsChecked { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Records the starting filter and creates the tab item for the given file and collection;
        /// nothing is loaded here, so Load has to be called afterwards.
        /// </summary>
        public Editor(CollectionPanelItem view, string fileName, string collection, Filter selectedFilter)
        {
            this.selectedFilter = selectedFilter;
            this.tabItem = EditPanelTabItem.Build(view, fileName, collection);
            #region events
            // When loading completes, Items is published first, then Loaded is raised, and only
            // then is IsLoading cleared, so Loaded handlers still see IsLoading as true.
            this.tabItem.Loaded += (sender, eve) =>
                {
                    Items = TabItem.Items;
                    Loaded(this, eve);
                    IsLoading = false;
                };
            // Any change reported by the tab item marks the editor as needing a save.
            this.tabItem.Changed += (sender, eve) =>
               {
                   IsSaveRequired = true;
               };
            // These handlers re-raise the tab item's events with this editor as the sender and
            // leave the event arguments unchanged.
            this.tabItem.Error += (sender, eve) =>
                   {
                       Error(this, eve);
                   };
            this.tabItem.Edited += (sender, eve) =>
                   {
                       Edited(this, eve);
                   };
            this.tabItem.DuplicateFound += (sender, eve) =>
                   {
                       DuplicateFound(this, eve);
                   };
            this.tabItem.UsageChangedFromEditor += (sender, eve) =>
                   {
                       UsageChangedFromEditor(this, eve);
                   };
            this.tabItem.ClipboardError += (sender, eve) =>
                   {
                       ClipboardError(this, eve);
                   };
            // This handler passes on the tab item's own sender, not this editor.
            this.tabItem.CollectionModifiedAfterLoad += (sender, eve) =>
                    {
                        CollectionModifiedAfterLoad(sender, eve);
                    };
            #endregion
        }

        /// <summary>
        /// Starts the search for the term given
        /// </summary>
        /// <param name="searchTerm">search term</param>
        /// <param name="showFoundOnly">show found only flag</param>
        /// <param name="matchCase">match case flag</param>
        public void StartSearch(string searchTerm, bool showFoundOnly, bool matchCase)
        {
            // Searching is done entirely by the tab item; the flags choose whether non-matching
            // rows are hidden and whether the match is case-sensitive.
            TabItem.StartSearch(searchTerm, showFoundOnly, matchCase);
        }

        /// <summary>
        /// Parses description from path and updates the description at location.
        /// </summary>
        /// <param name="prefix">value indicating whether from left or right</param>
        /// <param name="term">count to be parsed</param>
        public void ChangeDescription(bool prefix, string term)
        {
            // The tab item parses the description from each location's path, using the side and
            // count given here.
            TabItem.ChangeDescription(prefix, term);
        }

        /// <summary>
        /// Matches the menu text against three exact, case-sensitive labels and calls the tab item
        /// with the matching usage type; text that matches none of them leaves the location as it
        /// is.
        /// </summary>
        public void ChangeType(string text, EditableFilingLocation location)
        {
            if (text.Equals("File and Search"))
            {
                TabItem.ChangeType(location, FilingLocationUsageType.FileAndSearch);
            }

            if (text.Equals("Search"))
            {
                TabItem.ChangeType(location, FilingLocationUsageType.Search);
            }

            if (text.Equals("File"))
            {
                TabItem.ChangeType(location, FilingLocationUsageType.File);
            }
        }

        /// <summary>
        /// New locations go straight into the tab item, which owns the list that Items exposes.
        /// </summary>
        public void Add(IEnumerable<EditableFilingLocation> filingLocations)
        {
            TabItem.Add(filingLocations);
        }
        #region Events
        /// <summary>
        /// Called when changed filter is changed.
        /// </summary>
        /// <param name="filter">the filter selected.</param>
        public void FilterChanged(Filter filter)
        {
            // The filter is stored before the tab item applies it, so SelectedFilter already
            // returns the new filter while the tab item filters by its name.
            this.selectedFilter = filter;
            TabItem.Filter(filter.Name);
        }

        /// <summary>
        /// Opens the current folder explorer.
        /// </summary>
        /// <param name="parameter">explore action</param>
        public override void OnExplore(object parameter)
        {
            // Explores the path of the selected grid row instead of the passed parameter; the base
            // implementation gets that path.
            var filingLocation = TabItem.GridView.SelectedItem as EditableFilingLocation;
            base.OnExplore(filingLocation.Path);
        }

        /// <summary>
        /// Open the folder at the given path in explorer view
        /// </summary>
        /// <param name="path">path to be opened</param>
        public void OpenFolder(string path)
        {
            Folder.OpenFolder(path);
        }

        /// <summary>
        /// Save From ExitWindow..
        /// </summary>
        public void SaveFromExitWindow()
        {
            // Raises SaveOnExitWindow only when a handler is attached, with this editor as the
            // event's item, so the listener decides how to save.
            if (this.SaveOnExitWindow != null)
            {
                this.SaveOnExitWindow(this, new ItemEventArgs<object>(this));
            }
        }

        /// <summary>
        /// Builds an editor for the given collection file.
        /// </summary>
        internal static Editor Build(CollectionPanelItem item, string fileName, string collection, Filter selectedFilter)
        {
            // Factory used inside the assembly; it only calls the constructor, so Load still has
            // to be called on the result.
            return new Editor(item, fileName, collection, selectedFilter);
        }

        public void Undo()
        {
            // Undo and Redo pass straight to the tab item, which replays the clones pushed by
            // BrowseToFolder and OnClick.
            TabItem.Undo();
        }

        public void Redo()
        {
            TabItem.Redo();
        }

        /// <summary>
        /// Lets the user pick a folder for the location and, on success, records the old state for
        /// undo before changing the location.
        /// </summary>
        public void BrowseToFolder(FilingLocation item)
        {
            // Clears the tab item's UndoDone flag before this edit begins.
            TabItem.UndoDone = false;
            List<EditableFilingLocation> _filingLocation = new List<EditableFilingLocation>();
            // The clone is taken before any change, so the undo entry holds the location's
            // previous path, entry id and usage type.
            _filingLocation.Add(((EditableFilingLocation)item).Clone());
            FolderProtocol folderProtocol = FolderProtocol.Build(item.Path);
            // The location changes only when browsing succeeds and returns an entry id; otherwise
            // it is left as it was, no undo entry is pushed, and the current path is still logged.
            if (folderProtocol.BrowseFolder(null) && folderProtocol.EntryId != null)
            {
                // A folder the protocol helper cannot search becomes File-only, and a searchable
                // one becomes FileAndSearch.
                item.UsageType = !FilingLocations.IsSearchableProtocol(folderProtocol.Folder) ? FilingLocationUsageType.File : FilingLocationUsageType.FileAndSearch;
                TabItem.RedoUndo.PushintoUndo(Actions.Edit, _filingLocation);
                item.Path = folderProtocol.Folder;
                // The entry id is stored with the "Outlook:" prefix in front of the id the folder
                // protocol returned.
                item.EntryID = "Outlook:" + folderProtocol.EntryId;
            }
            CollectionLogger.Instance.Log("Browse folder", item.Path, ReportLevelType.Detail);
        }

        internal void Filter(EditViewType editViewType)
        {
            // Filters the rows by edit view type; FilterChanged filters by a Filter's name
            // instead.
            TabItem.Filter(editViewType);
        }

        internal void Load()
        {
            // IsLoading is set before loading starts; the tab item's Loaded event clears it once
            // the items are ready.
            IsLoading = true;
            TabItem.LoadCollection();
        }

        internal bool Save()
        {
            // OnSave handles its own exceptions, so this call does not throw for the cases it
            // catches; success is read afterwards from IsSaveRequired.
            OnSave(null);
            return !IsSaveRequired;
        }

        #endregion Events

        #endregion Methods

        #region Overrides

        /// <summary>
        /// Saves through the tab item and runs the base save only when that succeeds; every failure
        /// is caught and logged here.
        /// </summary>
        protected override void OnSave(object parameter)
        {
            CollectionLogger.Instance.Log("Saving the TabItem", string.Empty, ReportLevelType.Detail);
            try
            {
                // If TabItem.Save throws, base.OnSave is skipped, so whatever the base save does
                // after a save does not happen for a failed save.
                TabItem.Save();
                base.OnSave(parameter);
            }
            catch (UnauthorizedAccessException ex)
            {
                CollectionLogger.Instance.Log("UnauthorizedAccessException occurred from Save operation", ex, ReportLevelType.Error);
                // A permission failure tells the user the file could not be saved and names the
                // file path.
                CollectionsMessageBox.Show(string.Format("{0} \"{1}\".", Resources.WarningPermissionToSave, Path), "Collections");
            }
            catch (CollectionMidAirCollisionException ex)
            {
                // A mid-air collision is only logged, with no message box at this point.
                CollectionLogger.Instance.Log("CollectionMidAirCollisionException occurred from EditPanel Save as operation", ex, ReportLevelType.Error);
            }
            catch (Exception ex)
            {
                CollectionLogger.Instance.Log("Unknown exception occurred while writing collection file", ex, ReportLevelType.Error);
                // Any other failure shows the path and the exception message to the user.
                CollectionsMessageBox.Show(String.Format("{0} \"{1}\". \n{2}", Resources.WarningUnknownErrorToSave, Path, ex.Message), "Collections");
            }
        }

        /// <summary>
        /// Routes a mouse click by the visual element it landed on: a description button, a
        /// sortable column header, or an editable cell; after that, any open Find and Replace
        /// window's highlights are cleared.
        /// </summary>
        protected override void OnClick(MouseButtonEventArgs parameter)
        {
            base.OnClick(parameter);
            MouseButtonEventArgs eventObject = parameter as System.Windows.Input.MouseButtonEventArgs;
            // Both lookups walk up from the clicked element, so clicking on text inside a cell
            // still finds the enclosing cell or scroll bar.
            DataGridCell dataGridCell = VisualTreeFinder.FindParentControl<DataGridCell>(eventObject.OriginalSource as DependencyObject);
            var dataGridScrollBar = VisualTreeFinder.FindParentControl<ScrollBar>(eventObject.OriginalSource as DependencyObject);
            if (object.ReferenceEquals(dataGridCell, null))
            {
                // Outside a cell, a button click takes priority, and header sorting is handled
                // only when no button is found.
                Button button = VisualTreeFinder.FindParentControl<Button>(eventObject.OriginalSource as DependencyObject);
                DataGridColumnHeader dataGridColumnHeader = VisualTreeFinder.FindParentControl<DataGridColumnHeader>(eventObject.OriginalSource as DependencyObject);
                if (!object.ReferenceEquals(button, null))
                {
                    // The button only has an effect when rows are selected; their clones are taken
                    // first so the whole change can be undone as one edit.
                    if (TabItem.GridView != null && TabItem.GridView.SelectedItems.Count > 0)
                    {
                        TabItem.UndoDone = false;
                        List<EditableFilingLocation> selectedLocations = TabItem.GridView.SelectedItems.Cast<EditableFilingLocation>().ToList();
                        List<EditableFilingLocation> _filingLocation = new List<EditableFilingLocation>();
                        foreach (EditableFilingLocation _location in selectedLocations)
                        {
                            _filingLocation.Add(_location.Clone());
                        }

                        if (button.Content != null)
                        {

                            // The button's Tag chooses the direction: "LeftButton" calls
                            // ChangeDescription with -1 and "RightButton" with 1, in any letter
                            // case.
                            if (string.Equals(button.Tag.ToString(), "LeftButton", StringComparison.OrdinalIgnoreCase))
                            {
                                TabItem.ChangeDescription(-1);
                            }
                            else if (string.Equals(button.Tag.ToString(), "RightButton", StringComparison.OrdinalIgnoreCase))
                            {
                                TabItem.ChangeDescription(1);
                            }

                            // The undo entry is pushed whenever the button has content, even when
                            // its Tag matches neither direction.
                            TabItem.RedoUndo.PushintoUndo(Actions.Edit, _filingLocation);
                        }
                    }
                }
                else
                {
                    // Only the Path and Description headers raise OnSort; clicks on other headers
                    // are ignored here.
                    if (!object.ReferenceEquals(dataGridColumnHeader, null) && (dataGridColumnHeader.Column.Header.Equals("Path") || dataGridColumnHeader.Column.Header.Equals("Description")))
                    {
                        ListSortDirection? sortDirection = dataGridColumnHeader.Column.SortDirection;
                        string columnName = dataGridColumnHeader.Column.Header.ToString();
                        // The requested direction flips the column's current one: Ascending
                        // becomes Descending, while Descending or no direction yet becomes
                        // Ascending, so the first click on a column sorts it ascending.
                        SortInfoEventArgs e = new SortInfoEventArgs(((sortDirection != ListSortDirection.Ascending) ? new ListSortDirection?(ListSortDirection.Ascending) : new ListSortDirection?(ListSortDirection.Descending)).Value, columnName);
                        this.OnSort(this, e);
                    }
                }
            }
            else
            {
                // In a Path or Description cell the click gives the cell focus; if the cell is
                // already editing, the editor is marked as needing a save and the tab item updates
                // its state.
                if (dataGridCell.Column.Header.Equals("Path") || dataGridCell.Column.Header.Equals("Description"))
                {
                    if (!dataGridCell.IsFocused)
                    {
                        dataGridCell.Focus();
                    }

                    if (dataGridCell.IsEditing)
                    {
                        IsSaveRequired = true;
                        TabItem.SetState();
                    }
                }
            }

            // Unless the click was on a scroll bar, an open Find and Replace window makes the
            // editor clear every location's folder and description match flags and move the
            // default view back to its first row.
            if (object.ReferenceEquals(dataGridScrollBar, null))
            {
                foreach (Window window in System.Windows.Application.Current.Windows)
                {
                    if (window is FindAndReplace)
                    {
                        // All is used to visit every item: the lambda always returns true, so the
                        // loop never stops early and each item's flags are reset.
                        items.All(Location => { Location.IsDescriptionMatch = Location.IsFolderMatch = false; return true; });
                        var cvMain = CollectionViewSource.GetDefaultView(items);
                        if (cvMain != null)
                        {
                            cvMain.MoveCurrentToFirst();
                        }

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Reports a selection only when exactly one row is selected and its path is rooted, so a
        /// relative path or a multi-row selection counts as no selection.
        /// </summary>
        protected override bool IsItemSelected(object parameter)
        {
            return !object.ReferenceEquals(this.TabItem, null) && !object.ReferenceEquals(this.TabItem.GridView, null) && !object.ReferenceEquals(this.TabItem.GridView.SelectedItem, null) && this.TabItem.GridView.SelectedItems.Count == 1 && PathRoot.IsPathRooted(this.TabItem.GridView.SelectedItem.ConvertTo<EditableFilingLocation>().Path);
        }

        protected override bool IsValidFormat(string path)
        {
            // A collection file is accepted only while new collections are allowed; .txt and .csv
            // files and folders are always accepted, with extensions compared in any letter case.
            bool isCollectionPath = CollectionsWindowViewModel.AllowNewCollection && System.IO.Path.GetExtension(path).Equals(".mmcollection", StringComparison.OrdinalIgnoreCase);
            bool istxt = System.IO.Path.GetExtension(path).Equals(".txt", StringComparison.OrdinalIgnoreCase);
            bool iscsv = System.IO.Path.GetExtension(path).Equals(".csv", StringComparison.OrdinalIgnoreCase);
            bool IsFolderPath = FileAttributes.Directory == (File.GetAttributes(path) & FileAttributes.Directory);
            return IsFolderPath || isCollectionPath || istxt || iscsv;
        }

        protected override void OnDrop(System.Windows.DragEventArgs parameter)
        {
            // One drop can hold several kinds of path; each kind is handled separately below, so a
            // drop may add folders, report collections and import text files all at once.
            var source = (string[])parameter.Data.GetData(System.Windows.DataFormats.FileDrop);
            var droppedFolders = source.Where((item) => IsValidFolderPath(item)).ToList();
            List<EditableFilingLocation> dropped = new List<EditableFilingLocation>();
            // Every dropped folder gets the same index, worked out from the single selected row,
            // or -1 when there isn't exactly one.
            var index = GetIndex();
            foreach (var droppedFolder in droppedFolders)
            {
                dropped.Add(EditableFilingLocation.Build(droppedFolder, FilingLocationUsageType.FileAndSearch, index));
            }
            if (dropped.Count > 0)
            {
                Add(dropped);
            }

            if (source.Where((item) => IsValidCollectionPath(item)).Count() > 0)
            {
                // Collection files are not opened here; listeners get the whole drag event and
                // pick the files out themselves.
                this.OnCollectionsDropped(this, new ItemEventArgs<object>(parameter));
            }

            if (source.Where((item) => IsValidTextORCSVPath(item)).Count() > 0)
            {
                // The text and CSV files are read together and every valid row is added in one
                // call; the message reports how many were added and how many had unrooted paths.
                var results = AddLocationsFromTextORCSVFile(source.Where((item) => IsValidTextORCSVPath(item)));
                if (results.Item1.Count > 0)
                {
                    Add(results.Item1);
                }

                string msg = string.Format("{0} location(s) added and {1} location(s) ignored.", results.Item1.Count, results.Item2);
                this.OnDropEvent(this, new StringEventArgs(msg));
            }
            // Feature usage and the log entry are recorded for every drop, even when nothing was
            // added.
            Common.Statistics.ValvaRo.Logger.AddFeatureUsage("Collections::EditorPanel::Dragdrop");
            CollectionLogger.Instance.Log("On collection Drop", string.Empty, ReportLevelType.Detail);
        }

        #endregion Overrides

        #region Private Methods

        private void FilterSelected(object parameter)
        {
            // The toggle's state decides the filter: checked shows only selected locations,
            // unchecked shows all of them, and an indeterminate (null) state leaves the current
            // filter as it was.
            this.IsChecked = (parameter as ToggleButton).IsChecked;

            // The filter goes on the default collection view of the tab item's items, which is the
            // view the grid shows.
            ICollectionView collectionView = System.Windows.Data.CollectionViewSource.GetDefaultView(this.tabItem.Items);
            if (IsChecked == true)
            {
                collectionView.Filter = (item) => (item as EditableFilingLocation).IsSelected;
            }
            else if (IsChecked == false)
            {
                // This predicate is true for every item, so unchecking the toggle shows all
                // locations again.
                collectionView.Filter = (item) => (item as EditableFilingLocation).IsSelected || (!(item as EditableFilingLocation).IsSelected);
            }
        }

        /// <summary>
        /// Tells the ribbon which usage type to show: the selected row's type when exactly one row
        /// is selected, otherwise Unspecified.
        /// </summary>
        private void ChangeUsageInRibbon()
        {
            object usageType = FilingLocationUsageType.Unspecified;
            // With zero or several rows selected, IsFileOnlyLocation keeps its previous value, and
            // only the type sent to the ribbon falls back to Unspecified.
            if (TabItem.GridView.SelectedItems.Count == 1)
            {
                object item = TabItem.GridView.SelectedItem;
                usageType = ((EditableFilingLocation)item).UsageType;
                // IsFileOnlyLocation is true when the usage type is File.
                this.IsFileOnlyLocation = (((EditableFilingLocation)item).UsageType == FilingLocationUsageType.File);
            }

            // The event is raised only when a handler is attached.
            if (this.UsageChangedFromEditor != null)
            {
                this.UsageChangedFromEditor(this, new ItemEventArgs<object>(usageType));
            }
        }

        /// <summary>
        /// Invokes the handler with this editor as sender and empty arguments when the handler is
        /// not null.
        /// </summary>
        private void RaiseEvent(EventHandler handler)
        {
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Works out where new locations go from the one selected row; the result is -1 when
        /// nothing or more than one row is selected.
        /// </summary>
        private int GetIndex()
        {
            var selectedItem = TabItem.GridView.SelectedItem;
            int position = -1;
            if (selectedItem != null && TabItem.GridView.SelectedItems.Count == 1)
            {
                string searchWord = ((EditableFilingLocation)selectedItem).Description;
                var folderPath = ((EditableFilingLocation)selectedItem).Path;
                // The path is split on both slash styles and empty parts are dropped, for example
                // "C:\Work\Clients\" gives "C:", "Work", "Clients"; those segments and the row's
                // description go to EditPanelTabItem.GetIndexOf.
                char[] chars = new char[] { '\\', '/' };
                position = EditPanelTabItem.GetIndexOf(folderPath.Split(chars, StringSplitOptions.RemoveEmptyEntries), searchWord);
            }

            return position;
        }

        private bool IsValidFolderPath(string path)
        {
            // Checks the Directory attribute of the path on disk, so a dropped folder counts and a
            // dropped file does not.
            return FileAttributes.Directory == (File.GetAttributes(path) & FileAttributes.Directory);
        }

        private bool IsValidCollectionPath(string path)
        {
            // Matches collection files by extension, in any letter case.
            return System.IO.Path.GetExtension(path).Equals(".mmcollection", StringComparison.OrdinalIgnoreCase);
        }

        private bool IsValidTextORCSVPath(String path)
        {
            // Accepts .csv and .txt extensions in any letter case; the file's content is not
            // checked here.
            return System.IO.Path.GetExtension(path).Equals(".csv", StringComparison.OrdinalIgnoreCase) || System.IO.Path.GetExtension(path).Equals(".txt", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Reads each text or CSV file into a table and returns the locations built from its rows
        /// together with the number of rows rejected for not having a rooted path.
        /// </summary>
        private Tuple<List<EditableFilingLocation>, int> AddLocationsFromTextORCSVFile(IEnumerable<string> textfiles)
        {
            List<EditableFilingLocation> _locations = new List<EditableFilingLocation>();
            var index = GetIndex();
            int rejectCount = 0;
            foreach (string filePath in textfiles)
            {
                // A file that gives no table, or a table with no rows, is skipped without adding
                // anything to the reject count.
                DataTable data = FileDataManager.GetTable(filePath, false);
                if (data != null && data.Rows.Count > 0)
                {
                    int columns = data.Columns.Count;
                    foreach (DataRow row in data.Rows)
                    {
                        string folderPath = row[0].ToString();
                        // The second column is used as the description only when the table has
                        // exactly two columns; with one column, or three or more, the description
                        // is empty.
                        string description = columns == 2 ? row[1].ToString() : string.Empty;
                        if (PathRoot.IsPathRooted(folderPath))
                        {
                            // Without a description the location is built from the path and the
                            // shared index; with one, the given description is used and the index
                            // is ignored.
                            EditableFilingLocation location = string.IsNullOrEmpty(description) ? EditableFilingLocation.Build(folderPath, FilingLocationUsageType.FileAndSearch, index) : EditableFilingLocation.Build(folderPath, description, FilingLocationUsageType.FileAndSearch);
                            // A null location is neither added nor counted as rejected, so added
                            // plus rejected can be lower than the total number of rows.
                            if (!object.ReferenceEquals(location, null))
                            {
                                _locations.Add(location);
                            }
                        }
                        else
                        {
                            // Only rows whose first column is not a rooted path are counted, for
                            // example "Projects\Alpha" as opposed to "C:\Projects\Alpha".
                            rejectCount++;
                        }
                    }
                }
            }

            return Tuple.Create(_locations, rejectCount);
        }

        #endregion Private Methods
    }
}
