/*
 * Backs one editor tab over a collection of filing locations. It loads the collection off the UI
 * thread, keeps the rows in an observable list bound to a WPF DataGrid, and applies the grid
 * commands (cut, copy, paste, delete, sort, filter, path and description changes) to that list.
 * Edits mark rows Modified or Added, push clones of the rows before the change onto the undo
 * stack, and raise Changed. Deleted rows are kept in ItemsDeleted so a path added back can reuse
 * its Id. After loading, a five-second timer starts a background pass that checks each location's
 * availability, and Save checks for repeated paths before writing and refreshing the write stamp
 * that Modified compares against.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Threading;
using Pellenex.ValvaRo.Collections.Utilities.Enums;
using Pellenex.ValvaRo.Collections.Utilities.IO;
using Pellenex.ValvaRo.Collections.Utilities.Locations;
using Pellenex.Wpf.Behaviours;
using ValvaRo.LocationsStatus.Utilities;
using Common.Registry;
using System.Globalization;

namespace Pellenex.ValvaRo.Collections.Utilities.Model
{
    /// <summary>
    /// Instances are made only through Build. The constructor already creates the status worker,
    /// but no status pass runs until loading completes and starts the timer.
    /// </summary>
    public class EditPanelTabItem : IDisposable
    {
        #region Delegate

        /// <summary>
        /// Signature of Load, which LoadCollection runs asynchronously through the delegate's
        /// BeginInvoke.
        /// </summary>
        private delegate ReadOnlyCollection<EditableFilingLocation> LoadDelegate();

        /// <summary>
        /// Signature of Loading, posted back to the captured dispatcher with the loaded rows.
        /// </summary>
        private delegate void LoadingDelegate(ReadOnlyCollection<EditableFilingLocation> filingLocations);

        /// <summary>
        /// Signature of OnError, posted to the dispatcher when loading fails with one of the
        /// exception types caught in LoadCallBack.
        /// </summary>
        private delegate void ErrorDelegate(SystemException exception);

        #endregion

        #region Private Fields

        /// <summary>
        /// Created in Load for the current file and collection type; Save writes through it.
        /// </summary>
        private CollectionFileManager fileManager;

        /// <summary>
        /// Its IsAvailable value, set in Load, decides IsEditable; UpdateCollectionItem can replace
        /// it.
        /// </summary>
        private CollectionPanelItem collectionPanelItem;

        private string fileName;

        private string collection;

        private DuplicateProcessor duplicateProcessor;

        /// <summary>
        /// UI dispatcher captured by LoadCollection; the load callback and the status task both
        /// marshal through it.
        /// </summary>
        private Dispatcher dispatcher;

        /// <summary>
        /// Search helper built with this tab; its found state is what IsSearchFound reports.
        /// </summary>
        private QueryRunner query;

        /// <summary>
        /// String form of the collection's last write time at load or last save. It is empty when a
        /// file-system collection was not readable at load. Save hands it to the file manager and
        /// Modified compares against it.
        /// </summary>
        private string lastWriteTimeOnLoad;

        /// <summary>
        /// Runs Worker_DoWork when the timer ticks; ReStartFetchLocationStatus replaces it, and
        /// StopFetchLocationStatus and Dispose cancel and dispose it.
        /// </summary>
        private BackgroundWorker backgroundWorker;

        private RedoUndo redoundo;

        /// <summary>
        /// A new source is created by each Worker_DoWork; the status loop checks its token before
        /// examining each location.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// Created by StartTimer once loading completes; each tick that finds the worker idle stops
        /// it again.
        /// </summary>
        private DispatcherTimer timer;

        #endregion

        #region Private Constructors

        /// <summary>
        /// Items stays null until the load completes, while ItemsDeleted is ready at once for
        /// Delete, Remove and Add.
        /// </summary>
        private EditPanelTabItem(CollectionPanelItem collectionPanelItem, string fileName, string collection)
        {
            this.collectionPanelItem = collectionPanelItem;
            this.fileName = fileName;
            this.collection = collection;
            this.query = new QueryRunner(this);
            this.redoundo = new RedoUndo();
            this.ItemsDeleted = new ObservableCollection<EditableFilingLocation>();
            this.ViewType = EditViewType.All;
            // Only creates and wires the worker; Timer_Tick is what first runs it.
            this.StartBackgroundWorker();
        }

        #endregion

        #region Event Handlers

        public event EventHandler Loaded;

        public event EventHandler Changed;

        public event EventHandler Error;

        public event EventHandler ClipboardError;

        /// <summary>
        /// Carries the file manager's event of the same name, subscribed in Load.
        /// </summary>
        public event EventHandler CollectionModifiedAfterLoad;

        /// <summary>
        /// Raised by ChangeDescription(int) when a row's description is not one of its path
        /// segments. The handler sets Handled to allow the change and ApplytoAll to stop further
        /// prompts.
        /// </summary>
        public event FilingLocationsEventHandler Edited;

        /// <summary>
        /// Raised for repeated paths in Add and in Save; the handler's Handled decides whether the
        /// duplicate is kept or the save goes ahead.
        /// </summary>
        public event EventHandler<DuplicateLocationEventArgs> DuplicateFound;

        /// <summary>
        /// Raised by ChangeType with the requested usage type, whether or not any row actually
        /// changed.
        /// </summary>
        public event EventHandler<ItemEventArgs<object>> UsageChangedFromEditor;

        #endregion

        #region Properties

        public ObservableCollection<EditableFilingLocation> Items { get; private set; }

        /// <summary>
        /// Rows removed by Delete or Remove. Add takes a row back out when a new location has the
        /// same UNC path, and gives the new row the old Id.
        /// </summary>
        public ObservableCollection<EditableFilingLocation> ItemsDeleted { get; private set; }

        /// <summary>
        /// Set to false each time a new action is pushed onto the undo stack.
        /// </summary>
        public bool UndoDone { get; set; }

        public RedoUndo RedoUndo
        {
            get
            {
                return this.redoundo;
            }

            set
            {
                this.redoundo = value;
            }
        }

        /// <summary>
        /// Re-evaluated on every enumeration over rows whose own IsSelected flag is set, not over
        /// the grid's selection; null before loading.
        /// </summary>
        public IEnumerable<EditableFilingLocation> SelectedItems
        {
            get
            {
                if (this.Items != null)
                {
                    return this.Items.Where(item => item.IsSelected);
                }

                return null;
            }
        }

        public FilingLocation SelectedItem { get; private set; }

        public string Path
        {
            get
            {
                return this.fileName;
            }
        }

        public string Title
        {
            get
            {
                return this.collection;
            }
        }

        public DataGrid GridView { get; set; }

        public SystemException Exception { get; private set; }

        public EditViewType ViewType { get; set; }

        /// <summary>
        /// True only when the collection was found read-write, which Load records on the panel
        /// item.
        /// </summary>
        public bool IsEditable
        {
            get
            {
                return this.collectionPanelItem.IsAvailable == CollectionStatus.ReadWrite;
            }
        }

        public bool IsDatabaseItem
        {
            get { return this.collectionPanelItem.IsDatabaseItem; }
        }

        public bool IsSearchFound
        {
            get { return this.query.IsFound; }
        }

        /// <summary>
        /// Baseline set by SetContainsNonFileable during loading; CompatibleModeAlertRequired
        /// compares the current rows with it.
        /// </summary>
        public bool ContainsNonFileableOnLoad { get; set; }

        public CollectionPanelItem CollectionPanelItem { get { return this.collectionPanelItem; } }

        #endregion

        #region Public Methods

        public static EditPanelTabItem Build(CollectionPanelItem view, string fileName, string collection)
        {
            return new EditPanelTabItem(view, fileName, collection);
        }

        /// <summary>
        /// Returns the index of the last element equal to cellValue ignoring case, or -1 when none
        /// matches. Example: ["srv","share","Projects"] with "projects" gives 2, and with "docs"
        /// gives -1.
        /// </summary>
        public static int GetIndexOf(string[] locArr, string cellValue)
        {
            int resultIndex = -1;

            for (int index = 0; index < locArr.Length; index++)
            {
                if (locArr[index].Equals(cellValue, StringComparison.OrdinalIgnoreCase))
                {
                    resultIndex = index;
                }
            }

            return resultIndex;
        }

        /// <summary>
        /// Dispose(true) cancels and disposes the status worker, and the finalizer is suppressed.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Must be called on the UI thread, because that thread's dispatcher is captured for
        /// posting results back. Load runs on a thread-pool thread, and the delegate itself is
        /// passed as async state so LoadCallBack can call EndInvoke on it.
        /// </summary>
        public void LoadCollection()
        {
            this.dispatcher = Dispatcher.CurrentDispatcher;
            LoadDelegate loadMethod = this.Load;
            loadMethod.BeginInvoke(new AsyncCallback(this.LoadCallBack), loadMethod);
        }

        /// <summary>
        /// Records an undo entry only when the trimmed new text differs from the selected row's
        /// current value, so trailing blanks alone record nothing. It has an effect only while that
        /// row still holds its old value.
        /// </summary>
        public void CompareText(string newvalue, int colindex)
        {
            if (!string.IsNullOrEmpty(newvalue))
            {
                // Column 3 holds the path. The clones are taken before UsageType changes, so undo
                // also restores the old usage. A path that is not a searchable protocol becomes
                // File; any other becomes FileAndSearch.
                if (colindex == 3 && newvalue.TrimEnd() != ((EditableFilingLocation)this.GridView.SelectedItem).Path)
                {
                    List<EditableFilingLocation> prevlocs = new List<EditableFilingLocation>();
                    prevlocs = this.GridView.SelectedItems.Cast<EditableFilingLocation>().Select(item => item.Clone()).ToList();

                    if (!FilingLocations.IsSearchableProtocol(newvalue.TrimEnd()))
                    {
                        ((EditableFilingLocation)this.GridView.SelectedItem).UsageType = FilingLocationUsageType.File;
                    }
                    else
                    {
                        ((EditableFilingLocation)this.GridView.SelectedItem).UsageType = FilingLocationUsageType.FileAndSearch;
                    }

                    this.UndoDone = false;
                    this.RedoUndo.PushintoUndo(Actions.Modify, prevlocs);
                }

                // Column 2 holds the description; only an undo entry is recorded here.
                if (colindex == 2 && newvalue.TrimEnd() != ((EditableFilingLocation)this.GridView.SelectedItem).Description)
                {
                    this.UndoDone = false;
                    List<EditableFilingLocation> prevlocs = new List<EditableFilingLocation>();
                    prevlocs = this.GridView.SelectedItems.Cast<EditableFilingLocation>().Select(item => item.Clone()).ToList();
                    this.RedoUndo.PushintoUndo(Actions.Modify, prevlocs);
                }
            }
        }

        /// <summary>
        /// Adds each location unless it repeats an existing path and the DuplicateFound handler
        /// declines. Once a handler answers with ApplytoAll, its last answer is reused for every
        /// later duplicate without asking again. Example: three duplicates, the first answered
        /// Handled with ApplytoAll, so all three are added and flagged IsDuplicate.
        /// </summary>
        public void Add(IEnumerable<EditableFilingLocation> filingLocations)
        {
            bool onSave = false;
            bool yestoall = false;

            foreach (var location in filingLocations)
            {
                // The UNC form is used to match previously deleted rows and, when drive paths are
                // not the default, as the stored path.
                string uncPath = NetworkDrives.GetUncPath(location.Path);

                if (this.ItemsDeleted != null)
                {
                    // A deleted row matched by UNC path gives its Id to the new location and
                    // leaves the deleted list, so deleting and re-adding a path keeps its
                    // identity. The UNC strings are compared with case-sensitive Equals.
                    EditableFilingLocation foundLocation = this.ItemsDeleted.Where(item => NetworkDrives.GetUncPath(item.Path).Equals(uncPath)).FirstOrDefault();

                    if (foundLocation != null)
                    {
                        location.Id = foundLocation.Id;
                        this.ItemsDeleted.Remove(foundLocation);
                    }
                }

                bool result = true;

                if (this.Items.Contains(location, new FilingLocationComparer()))
                {
                    if (!yestoall)
                    {
                        onSave = this.OnDuplicateFound(location, false, out yestoall);
                    }

                    result = onSave;

                    // IsDuplicate ends up true only for duplicates that were accepted.
                    location.IsDuplicate = result;
                }

                if (result)
                {
                    // add to the collection
                    if (!UserSettings.DefaultDrivePath)
                    {
                        location.Path = uncPath;
                    }

                    this.Items.Add(location);
                    this.OnChanged();
                }
            }

            // The whole input list is recorded as a Remove action, so undoing the add takes the
            // rows out again.
            List<EditableFilingLocation> itemsadded = new List<EditableFilingLocation>();
            itemsadded = filingLocations.Cast<EditableFilingLocation>().ToList();
            this.UndoDone = false;
            this.RedoUndo.PushintoUndo(Actions.Remove, itemsadded);
        }

        /// <summary>
        /// Nothing is written when VerifyLocations finds a repeated path and no handler lets the
        /// save go ahead. The open row edit is committed first so the grid's pending value reaches
        /// Items before the rows are written.
        /// </summary>
        public void Save()
        {
            if (this.VerifyLocations(false))
            {
                this.GridView.CommitEdit(DataGridEditingUnit.Row, true);
                // Passes the stamp recorded at load or last save along with the rows.
                this.fileManager.SaveFilingLocations(this.Items.ToList().AsReadOnly(), "store", this.lastWriteTimeOnLoad, 1);
                // Refreshing the stamp after writing makes Modified report false until the
                // collection changes again.
                this.lastWriteTimeOnLoad = this.GetFileLastWriteTimeUtc().ToString();
                // All is used only for its side effect: the lambda returns true, so every row is
                // visited and reset to Unchanged.
                this.Items.All(item =>
                {
                    item.RowState = EditorRowState.Unchanged.ToString();

                    return true;
                });
            }
        }

        /// <summary>
        /// Creates the target file, opens it through a second manager, and writes new copies that
        /// carry only path, description and usage, so Ids and row states do not reach the new file.
        /// An empty stamp is passed for the new file. This tab keeps its own path and stamp.
        /// </summary>
        public void SaveAs(string newFileName, int filterIndex, CollectionType collectionType)
        {
            CollectionFileManager.BuildCollectionFileManager(newFileName, collectionType).Create(newFileName);
            CollectionFileManager manager = CollectionFileManager.BuildCollectionFileManager(newFileName, collectionType);
            manager.GetFilingLocations("store");

            ObservableCollection<EditableFilingLocation> editableLocations = new ObservableCollection<EditableFilingLocation>();

            foreach (EditableFilingLocation location in this.Items)
            {
                editableLocations.Add(EditableFilingLocation.Build(location.Path, location.Description, location.UsageType));
            }

            manager.SaveFilingLocations(editableLocations.ToList().AsReadOnly(), "store", string.Empty, filterIndex);
        }

        /// <summary>
        /// Same steps as SaveAs, but only the rows selected in the grid are written.
        /// </summary>
        public void CreateNew(string newFileName, int filterIndex, CollectionType collectionType)
        {
            CollectionFileManager.BuildCollectionFileManager(newFileName, collectionType).Create(newFileName);
            CollectionFileManager manager = CollectionFileManager.BuildCollectionFileManager(newFileName, collectionType);
            manager.GetFilingLocations("store");

            ObservableCollection<EditableFilingLocation> editableLocations = new ObservableCollection<EditableFilingLocation>();

            foreach (EditableFilingLocation location in this.GridView.SelectedItems)
            {
                editableLocations.Add(EditableFilingLocation.Build(location.Path, location.Description, location.UsageType));
            }

            manager.SaveFilingLocations(editableLocations.ToList().AsReadOnly(), "store", string.Empty, filterIndex);
        }

        /// <summary>
        /// Does nothing until loading has filled Items.
        /// </summary>
        public void StartSearch(string searchTerm, bool showFoundOnly, bool matchCase)
        {
            if (this.Items != null)
            {
                this.query.FindFirst(searchTerm, showFoundOnly, matchCase);
            }
        }

        public void FindNext()
        {
            this.query.FindNext();
        }

        public void FindPrevious()
        {
            this.query.FindPrevious();
        }

        /// <summary>
        /// Changed is raised after the search helper replaces text, whether or not a match was
        /// replaced.
        /// </summary>
        public void Replace(string replaceTerm)
        {
            this.query.Replace(replaceTerm);
            this.OnChanged();
        }

        public void ReplaceAll(string replaceTerm)
        {
            this.query.ReplaceAll(replaceTerm);
            this.OnChanged();
        }

        #region DataGrid Operations

        #region Cut

        /// <summary>
        /// Cutting needs a read-write collection and at least one selected grid row.
        /// </summary>
        public bool CanCut()
        {
            bool condition = false;

            if (this.IsEditable)
            {
                DataGrid dataGrid = this.GridView;

                if (dataGrid != null)
                {
                    condition = dataGrid.SelectedItems.Count > 0;
                }
            }

            return condition;
        }

        /// <summary>
        /// Serializes the selected rows into a new store table, removes them from Items, then puts
        /// the table's XML on the clipboard. Unlike Copy, Ids are kept, so pasting the cut rows
        /// back carries the same Ids. Cut rows are not added to ItemsDeleted.
        /// </summary>
        public void Cut()
        {
            DataGrid dataGrid = this.GridView;
            string clipboardText = string.Empty;
            List<int> indexes = new List<int>();

            using (DataTable table = CollectionFileManager.GetTable("store"))
            {
                ObservableCollection<EditableFilingLocation> locationItems = this.Items;

                foreach (EditableFilingLocation item in dataGrid.SelectedItems)
                {
                    DataRow row = table.NewRow();
                    EditableFilingLocation.Build(item, row);
                    table.Rows.Add(row);
                    // Positions come from the grid's view, which can be sorted or filtered
                    // differently from Items.
                    indexes.Add(dataGrid.Items.IndexOf(item));
                }

                // Removing from the highest position down keeps lower positions pointing at the
                // same rows; in ascending order each removal would shift the rows after it.
                indexes.Sort();
                indexes.Reverse();

                foreach (int index in indexes)
                {
                    EditableFilingLocation item = dataGrid.Items[index] as EditableFilingLocation;
                    locationItems.Remove(item);
                }

                this.SetTextToClipBoard(table);
                this.OnChanged();
            }

            CollectionLogger.Instance.Log("Locations cut", string.Empty, Pellenex.Diagnostics.ReportLevelType.INF);
        }

        #endregion

        #region Copy

        public bool CanCopy()
        {
            DataGrid dataGrid = this.GridView;

            return dataGrid != null && dataGrid.SelectedItems.Count > 0;
        }

        /// <summary>
        /// Ids are blanked, so pasting copied rows always creates new entries.
        /// </summary>
        public void Copy()
        {
            DataGrid dataGrid = this.GridView;

            using (DataTable table = CollectionFileManager.GetTable("store"))
            {
                foreach (EditableFilingLocation item in dataGrid.SelectedItems)
                {
                    DataRow row = table.NewRow();
                    EditableFilingLocation.Build(item, row);
                    row["id"] = string.Empty;
                    table.Rows.Add(row);
                }

                this.SetTextToClipBoard(table);
            }

            CollectionLogger.Instance.Log("Locations copied", string.Empty, Pellenex.Diagnostics.ReportLevelType.INF);
        }

        #endregion

        #region Paste

        /// <summary>
        /// The whole clipboard is parsed and validated through a temporary file on every query;
        /// empty, unreadable or invalid content disables pasting.
        /// </summary>
        public bool CanPaste()
        {
            bool condition = false;

            if (this.IsEditable && this.GridView != null)
            {
                string text = this.GetClipboardText();

                if (!string.IsNullOrEmpty(text) && ProcessTextFromClipBoard(text) != null)
                {
                    condition = true;
                }
            }

            return condition;
        }

        /// <summary>
        /// Rows are built before their Ids are cleared, so pasting after a cut keeps the original
        /// Ids. The clipboard is then rewritten without Ids, so a later paste of the same content
        /// makes new rows. Pasted rows go through Add, so duplicate prompts and undo recording
        /// apply.
        /// </summary>
        public void Paste()
        {
            bool idupdated = false;

            if (this.IsEditable)
            {

                DataGrid dataGrid = this.GridView;
                DataTable table = ProcessTextFromClipBoard(this.GetClipboardText());

                if (table != null)
                {
                    List<EditableFilingLocation> itemsadded = new List<EditableFilingLocation>();
                    foreach (DataRow row in table.Rows)
                    {
                        EditableFilingLocation item = EditableFilingLocation.Build(row);
                        // Marked Added so the Modified view shows them and SetModifiedState leaves
                        // them as Added.
                        item.RowState = EditorRowState.Added.ToString();
                        itemsadded.Add(item);

                        if (!string.IsNullOrEmpty(row["id"].ToString()))
                        {
                            row["id"] = string.Empty;
                            idupdated = true;
                        }
                    }

                    if (itemsadded.Count > 0)
                    {
                        this.Add(itemsadded.AsReadOnly());
                    }

                    if (idupdated)
                    {
                        this.SetTextToClipBoard(table);
                    }
                }
            }

            CollectionLogger.Instance.Log("Locations pasted", string.Empty, Pellenex.Diagnostics.ReportLevelType.INF);
        }

        #endregion

        #region Delete

        public bool CanDelete()
        {
            bool condition = false;

            if (this.IsEditable)
            {
                DataGrid dataGrid = this.GridView;

                if (dataGrid != null)
                {
                    condition = dataGrid.SelectedItems.Count > 0;
                }
            }

            return condition;
        }

        /// <summary>
        /// Removed rows go to ItemsDeleted, which Add uses to restore Ids when the same path comes
        /// back. Positions are read from the grid view and removed from the highest down, as in
        /// Cut.
        /// </summary>
        public void Delete()
        {
            DataGrid dataGrid = this.GridView;
            List<int> indexes = new List<int>();

            foreach (EditableFilingLocation item in dataGrid.SelectedItems)
            {
                indexes.Add(dataGrid.Items.IndexOf(item));
            }

            indexes.Sort();
            indexes.Reverse();

            foreach (int index in indexes)
            {
                EditableFilingLocation item = dataGrid.Items[index] as EditableFilingLocation;

                this.Items.Remove(item);
                this.ItemsDeleted.Add(item);
            }

            this.OnChanged();
            CollectionLogger.Instance.Log("Locations Deleted", dataGrid.SelectedItems.ToString(), Pellenex.Diagnostics.ReportLevelType.INF);
        }

        #endregion

        public void SelectAll()
        {
            DataGrid dataGrid = this.GridView;

            if (dataGrid != null)
            {
                dataGrid.SelectAll();
            }

            CollectionLogger.Instance.Log("Select all locations", string.Empty, Pellenex.Diagnostics.ReportLevelType.INF);
        }

        /// <summary>
        /// Replaces each selected description with a neighbouring segment of its path. An offset of
        /// -1 moves toward the root and +1 away from it, wrapping at both ends. Example: for
        /// \\srv\share\Projects with description "share" (index 1), -1 gives "srv" and +1 gives
        /// "Projects".
        /// </summary>
        public void ChangeDescription(int offset)
        {
            if (this.GridView.SelectedItems.Count > 0 && this.IsEditable)
            {
                bool yestoall = false;
                bool onSave = false;

                foreach (EditableFilingLocation item in this.GridView.SelectedItems)
                {
                    string selectedFolderName = item.Description.ToString();
                    char[] splitOn = { '\\', '/' };
                    string[] pathToArray = item.Path.Split(splitOn, StringSplitOptions.RemoveEmptyEntries);
                    int index = GetIndexOf(pathToArray, selectedFolderName);

                    // A description that is not a path segment triggers the Edited prompt, unless
                    // an earlier answer set ApplytoAll. If the answer is accepted, index is -1, so
                    // +1 picks the first segment and -1 wraps to the last.
                    if (index == -1 && !yestoall)
                    {
                        onSave = this.OnEdited(item, out yestoall);
                    }

                    if (index != -1 || onSave)
                    {
                        item.Description = GetValueAtIndex(pathToArray, index + offset);
                        this.SetModifiedState(item);
                    }
                }

                this.OnChanged();
            }
        }

        /// <summary>
        /// Adds term before or after every selected description. Example: prefixing "Old " turns
        /// "Reports" into "Old Reports", and suffixing " 2" gives "Reports 2". The clones taken
        /// before each change form a single undo entry for the whole selection.
        /// </summary>
        public void ChangeDescription(bool prefix, string term)
        {
            if (!string.IsNullOrEmpty(term))
            {
                List<EditableFilingLocation> prevloc = new List<EditableFilingLocation>();
                foreach (EditableFilingLocation item in this.GridView.SelectedItems)
                {
                    prevloc.Add(item.Clone());
                    item.Description = prefix ? term + item.Description : item.Description + term;
                    this.SetModifiedState(item);
                }

                this.UndoDone = false;
                this.RedoUndo.PushintoUndo(Actions.Modify, prevloc);

                this.OnChanged();
            }
        }

        /// <summary>
        /// Changes usage only on selected rows that are neither of type File nor already of the
        /// requested type; rows of type File keep their type.
        /// </summary>
        public void ChangeType(EditableFilingLocation location, FilingLocationUsageType usageType)
        {
            if (this.GridView.SelectedItems.Count > 0)
            {
                bool modified = false;

                List<EditableFilingLocation> prevloc = new List<EditableFilingLocation>();
                foreach (EditableFilingLocation item in this.GridView.SelectedItems)
                {
                    if (item.UsageType != FilingLocationUsageType.File && item.UsageType != usageType)
                    {
                        EditableFilingLocation prev = item.Clone();
                        prevloc.Add(prev);

                        item.UsageType = usageType;
                        modified = true;

                        this.SetModifiedState(item);
                    }
                }

                ItemEventArgs<object> eve = new ItemEventArgs<object>(usageType);

                // The notification carries the requested type even when no row changed; the undo
                // entry and Changed follow only if one did.
                if (this.UsageChangedFromEditor != null)
                {
                    this.UsageChangedFromEditor(this, eve);
                }

                if (modified)
                {
                    this.UndoDone = false;
                    this.RedoUndo.PushintoUndo(Actions.Modify, prevloc);

                    this.OnChanged();
                }
            }
        }

        public void UpdateCollectionItem(CollectionPanelItem item)
        {
            this.collectionPanelItem = item;
        }

        /// <summary>
        /// Clears the sort arrows on columns 3 and 4, sorts the default view of the grid's source
        /// by the current cell's column header, and shows the arrow on that column. The header
        /// "Path" is mapped to the property name Folder; other headers are used as property names
        /// as they stand.
        /// </summary>
        public void Sort(ListSortDirection requiredSortDirection)
        {
            this.GridView.CancelEdit(DataGridEditingUnit.Row);
            this.GridView.Columns[3].SortDirection = null;
            this.GridView.Columns[4].SortDirection = null;

            ICollectionView collectionView = CollectionViewSource.GetDefaultView(this.GridView.ItemsSource);
            collectionView.SortDescriptions.Clear();
            string header = this.GridView.CurrentCell.Column.Header.ToString();

            if (header == "Path")
                header = "Folder";

            this.GridView.CurrentCell.Column.SortDirection = requiredSortDirection;
            collectionView.SortDescriptions.Add(new SortDescription(header, requiredSortDirection));
            collectionView.Refresh();
        }

        /// <summary>
        /// Sorting is offered only when every selected cell is in display column 3, or every one is
        /// in display column 4, and the current column is not already sorted in the requested
        /// direction. Example: two cells in column 3 and one in column 4 match neither count, so
        /// both directions are disabled.
        /// </summary>
        public bool CanSort(ListSortDirection requiredSortDirection)
        {
            if (this.GridView != null && this.GridView.SelectedCells.Count > 0)
            {
                int descriptionindex = this.GridView.SelectedCells.Count(cell => cell.Column.DisplayIndex == 3);
                int pathindex = this.GridView.SelectedCells.Count(cell => cell.Column.DisplayIndex == 4);
                bool condition = false;

                if (this.GridView.SelectedCells.Count == descriptionindex || this.GridView.SelectedCells.Count == pathindex)
                {

                    if (this.GridView.CurrentColumn != null)
                    {
                        condition = this.GridView.ColumnFromDisplayIndex(this.GridView.CurrentCell.Column.DisplayIndex).SortDirection != requiredSortDirection;
                    }
                }

                return condition;
            }

            return false;
        }

        /// <summary>
        /// Converts each selected path to its UNC form. Only rows whose text actually changed are
        /// marked Modified, and Changed is raised once per changed row.
        /// </summary>
        public void GetUNCPath()
        {
            foreach (EditableFilingLocation item in this.GridView.SelectedItems)
            {
                string oldPath = item.Path;
                item.Path = NetworkDrives.GetUncPath(item.Path);

                if (oldPath != item.Path)
                {
                    this.SetModifiedState(item);
                    this.OnChanged();
                }
            }

            CollectionLogger.Instance.Log("Get UNC Path", string.Empty, Pellenex.Diagnostics.ReportLevelType.INF);
        }

        /// <summary>
        /// Converts each selected path to its mapped-drive form, with the same change rules as
        /// GetUNCPath.
        /// </summary>
        public void GetDrivePath()
        {
            foreach (EditableFilingLocation item in this.GridView.SelectedItems)
            {
                string oldPath = item.Path;
                item.Path = NetworkDrives.GetDrivePath(item.Path);

                if (oldPath != item.Path)
                {
                    this.SetModifiedState(item);
                    this.OnChanged();
                }
            }

            CollectionLogger.Instance.Log("Get Drive Path", string.Empty, Pellenex.Diagnostics.ReportLevelType.INF);
        }

        public bool CanEnableDriveButtons()
        {
            return this.IsEditable && this.GridView != null && this.GridView.SelectedItems.Count > 0;
        }

        /// <summary>
        /// Focuses cell 3 of the selected row's generated cells and starts editing there;
        /// CanEditPath ensures exactly one row is selected first.
        /// </summary>
        public void EditPath()
        {
            DataGridRow row = (DataGridRow)this.GridView.ItemContainerGenerator.ContainerFromItem(this.GridView.SelectedItem);
            DataGridCellsPresenter presenter = VisualTreeFinder.GetVisualChild<DataGridCellsPresenter>(row);
            ((DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(3)).Focus();
            this.GridView.BeginEdit();
            CollectionLogger.Instance.Log("Editing locations Path", ((EditableFilingLocation)this.GridView.SelectedItem).Path, Pellenex.Diagnostics.ReportLevelType.INF);
        }

        public bool CanEditPath()
        {
            return this.IsEditable && 
                this.GridView != null &&
                this.GridView.SelectedItems.Count == 1 &&
                this.CanEditSelectedLocationPath(this.GridView.SelectedItem);
        }

        /// <summary>
        /// Paths that begin with json:, in any letter case, cannot be edited in the grid.
        /// </summary>
        private bool CanEditSelectedLocationPath(object selectedItem)
        {
            EditableFilingLocation selectedLocation = selectedItem as EditableFilingLocation;
            if (selectedLocation.Path.StartsWith("json:", StringComparison.InvariantCultureIgnoreCase)) 
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same steps as EditPath, but focuses cell 2.
        /// </summary>
        public void EditDescription()
        {
            DataGridRow row = (DataGridRow)this.GridView.ItemContainerGenerator.ContainerFromItem(this.GridView.SelectedItem);
            DataGridCellsPresenter presenter = VisualTreeFinder.GetVisualChild<DataGridCellsPresenter>(row);
            ((DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(2)).Focus();
            this.GridView.BeginEdit();
            CollectionLogger.Instance.Log("Editing locations description", ((EditableFilingLocation)this.GridView.SelectedItem).Description, Pellenex.Diagnostics.ReportLevelType.INF);
        }

        public bool CanEditDescription()
        {
            return this.IsEditable && this.GridView != null && this.GridView.SelectedItems.Count == 1;
        }

        public bool CanAddSuffixPrefix()
        {
            return this.IsEditable && this.GridView != null && this.GridView.SelectedItems.Count > 0;
        }

        /// <summary>
        /// Replaces any filter on the default view of Items, including a ribbon text filter. Unlike
        /// the EditViewType overload, it neither updates ViewType nor logs, and an unknown name
        /// leaves the current filter in place.
        /// </summary>
        public void Filter(string filter)
        {
            ICollectionView collectionView = CollectionViewSource.GetDefaultView(this.Items);

            if (filter.Equals("All"))
            {
                collectionView.Filter = null;
            }
            else if (filter.Equals("Selected"))
            {
                collectionView.Filter = item => (item as EditableFilingLocation).IsSelected;
            }
            else if (filter.Equals("Missing"))
            {
                collectionView.Filter = item => (item as EditableFilingLocation).IsAvailable == LocationStatus.LocationUnavailable;
            }
            else if (filter.Equals("Incomplete"))
            {
                collectionView.Filter = item => (item as EditableFilingLocation).IsAvailable == LocationStatus.LocationIncomplete;
            }
            else if (filter.Equals("Duplicate"))
            {
                collectionView.Filter = item => (item as EditableFilingLocation).IsDuplicate;
            }
        }

        /// <summary>
        /// Records the chosen view in ViewType before setting the filter. NonFileable shows
        /// Search-only rows; Modified shows rows whose RowState is Modified or Added.
        /// </summary>
        public void Filter(EditViewType editViewType)
        {
            ICollectionView collectionView = CollectionViewSource.GetDefaultView(this.Items);

            switch (editViewType)
            {
                case EditViewType.All:
                    this.ViewType = EditViewType.All;
                    collectionView.Filter = null;
                    break;
                case EditViewType.Selected:
                    this.ViewType = EditViewType.Selected;
                    collectionView.Filter = item => (item as EditableFilingLocation).IsSelected;
                    break;
                case EditViewType.Missing:
                    this.ViewType = EditViewType.Missing;
                    collectionView.Filter = item => (item as EditableFilingLocation).IsAvailable == LocationStatus.LocationUnavailable;
                    break;
                case EditViewType.Duplicate:
                    this.ViewType = EditViewType.Duplicate;
                    collectionView.Filter = item => (item as EditableFilingLocation).IsDuplicate;
                    break;
                case EditViewType.Incomplete:
                    this.ViewType = EditViewType.Incomplete;
                    collectionView.Filter = item => (item as EditableFilingLocation).IsAvailable == LocationStatus.LocationIncomplete;
                    break;
                case EditViewType.NonFileable:
                    this.ViewType = EditViewType.NonFileable;
                    collectionView.Filter = item => (item as EditableFilingLocation).UsageType == FilingLocationUsageType.Search;
                    break;
                case EditViewType.Modified:
                    this.ViewType = EditViewType.Modified;
                    collectionView.Filter = item => (item as EditableFilingLocation).RowState == EditorRowState.Modified.ToString() || (item as EditableFilingLocation).RowState == EditorRowState.Added.ToString();
                    break;
            }

            CollectionLogger.Instance.Log("Filtering Locations based on EditViewType", editViewType.ToString(), Pellenex.Diagnostics.ReportLevelType.INF);
        }

        /// <summary>
        /// Matches a substring of the description or the path without regard to case, by
        /// lowercasing both sides with the invariant culture. An empty string matches every row.
        /// </summary>
        public void RibbonFilter(string filterString)
        {
            ICollectionView view = CollectionViewSource.GetDefaultView(this.Items);

            if (view != null)
            {
                string filter = filterString.ToLowerInvariant();

                view.Filter = item => (item as EditableFilingLocation).Description.ToLowerInvariant().Contains(filter) || (item as EditableFilingLocation).Path.ToLowerInvariant().Contains(filter);
            }
        }

        /// <summary>
        /// Removes every row with the given availability and moves it to ItemsDeleted; positions in
        /// Items are removed highest first so the earlier ones stay valid.
        /// </summary>
        public void Remove(LocationStatus status)
        {
            List<int> indexes = new List<int>();

            foreach (EditableFilingLocation item in this.Items.Where(item => item.IsAvailable == status))
            {
                indexes.Add(this.Items.IndexOf(item));
            }

            indexes.Sort();
            indexes.Reverse();

            foreach (int index in indexes)
            {
                EditableFilingLocation item = this.Items[index] as EditableFilingLocation;

                this.Items.Remove(item);
                this.ItemsDeleted.Add(item);
            }

            this.OnChanged();
        }

        /// <summary>
        /// DuplicateRemover works directly on Items, and Changed follows unconditionally.
        /// </summary>
        public void RemoveDuplicate()
        {
            DuplicateRemover duplicateRemover = new DuplicateRemover(this.Items);
            duplicateRemover.Start();
            this.OnChanged();
        }

        /// <summary>
        /// SharePoint: and Json: locations can always be opened. Any other location needs one
        /// selected row whose last status check found it available or read-only, and a rooted path.
        /// </summary>
        public bool CanOpenFolder()
        {
            bool result = false;

            if (this.GridView.SelectedItems != null && this.GridView.SelectedItems.Count == 1)
            {
                EditableFilingLocation location = this.GridView.SelectedItem as EditableFilingLocation;

                if (location.Path.StartsWith("SharePoint:", StringComparison.OrdinalIgnoreCase) || location.Path.StartsWith("Json:", StringComparison.OrdinalIgnoreCase))
                {
                    result = true;
                }
                else
                {
                    switch (location.IsAvailable)
                    {
                        case LocationStatus.LocationAvailable:
                        case LocationStatus.LocationReadOnly:

                            if (PathRoot.IsPathRooted(location.Path))
                            {
                                result = true;
                            }
                            break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// True when the current last write time, as a string, differs from the stamp recorded at
        /// load or last save; the comparison ignores case.
        /// </summary>
        public bool Modified()
        {
            bool condition = true;
            string currentJobItemWriteTimeUtc = this.GetFileLastWriteTimeUtc().ToString();
            
            if (string.Equals(this.lastWriteTimeOnLoad, currentJobItemWriteTimeUtc, StringComparison.OrdinalIgnoreCase))
            {
                condition = false;
            }

            return condition;
        }

        /// <summary>
        /// True only when the collection had no Search-only rows at load but has some now; a
        /// collection that already had them never triggers the alert.
        /// </summary>
        public bool CompatibleModeAlertRequired()
        {
            bool result = false;

            if (this.ContainsNonFileableOnLoad == false)
            {
                result = this.ContainsNonFileable();
            }

            return result;
        }

        public bool ContainsNonFileable()
        {
            return this.Items.Where(item => item.UsageType == FilingLocationUsageType.Search).Count() > 0;
        }

        public void SetContainsNonFileable()
        {
            this.ContainsNonFileableOnLoad = this.ContainsNonFileable();
        }

        /// <summary>
        /// Marks the grid's selected row Modified if it was Unchanged.
        /// </summary>
        public void SetState()
        {
            var currentItem = (EditableFilingLocation)this.GridView.SelectedItem;
            this.SetModifiedState(currentItem);
        }

        /// <summary>
        /// The handler is copied to a local first, so an unsubscribe between the null check and the
        /// call cannot leave a null to invoke.
        /// </summary>
        public void OnChanged()
        {
            EventHandler handler = this.Changed;

            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// RedoUndo receives this tab so it can apply the stored rows to it; Changed is raised
        /// whether or not anything was undone.
        /// </summary>
        public void Undo()
        {
            this.RedoUndo.Undo(this);
            this.OnChanged();
        }

        public void Redo()
        {
            this.RedoUndo.Redo(this);
            this.OnChanged();
        }

        /// <summary>
        /// Acts only while the timer is stopped, which Timer_Tick does after launching each pass. A
        /// new worker is built because StopFetchLocationStatus disposes the old one.
        /// </summary>
        public void ReStartFetchLocationStatus()
        {
            if (this.timer.IsEnabled == false)
            {
                CollectionLogger.Instance.Log("Restarting 'FetchLocationStatus'", this.Path, Pellenex.Diagnostics.ReportLevelType.INF);
                this.StartBackgroundWorker();
                this.timer.Start();
            }
        }

        /// <summary>
        /// Cancelling the token makes the running status loop stop at its next item. CancelAsync
        /// alone would not do this, because Worker_DoWork returns as soon as the task starts. The
        /// worker is then disposed, so a restart must create a new one.
        /// </summary>
        public void StopFetchLocationStatus()
        {
            CollectionLogger.Instance.Log("Stopping 'FetchLocationStatus'", this.Path, Pellenex.Diagnostics.ReportLevelType.INF);

            if (this.backgroundWorker != null)
            {
                if (this.cancellationTokenSource != null)
                {
                    this.cancellationTokenSource.Cancel();
                }

                this.backgroundWorker.CancelAsync();
                this.backgroundWorker.Dispose();
                CollectionLogger.Instance.Log("Background worker stopped", this.Path, Pellenex.Diagnostics.ReportLevelType.INF);
            }

            if (this.timer != null)
            {
                this.timer.Stop();
                CollectionLogger.Instance.Log("Timer stopped", this.Path, Pellenex.Diagnostics.ReportLevelType.INF);
            }
        }

        #endregion

        #region Context Menu Options

        public bool CanMoveToNewCollection()
        {
            return this.IsEditable && this.GridView != null && this.GridView.SelectedItems.Count > 0;
        }

        #endregion

        #endregion

        #region Private Methods

        /// <summary>
        /// Writes the text to a temporary file, validates it against the schema file, then reads it
        /// into the DataSet of a new store table using the invariant culture. Returns null for
        /// blank text or any validation error; the temporary file is deleted whether or not
        /// validation passed.
        /// </summary>
        private static DataTable ProcessTextFromClipBoard(string textFromClipBoard)
        {
            DataTable table = null;

            if (!string.IsNullOrWhiteSpace(textFromClipBoard))
            {
                string tempFile = System.IO.Path.GetTempFileName();
                File.WriteAllText(tempFile, textFromClipBoard);

                XmlValidator validator = new XmlValidator(PathLocator.SchemaFile);
                validator.Validate(tempFile);

                if (validator.ErrorCount == 0)
                {
                    DataSet dataSet = CollectionFileManager.GetTable("store").DataSet;
                    dataSet.Locale = CultureInfo.InvariantCulture;
                    dataSet.ReadXml(tempFile);
                    table = dataSet.Tables["store"];
                }

                File.Delete(tempFile);
            }

            return table;
        }

        /// <summary>
        /// Out-of-range indexes wrap: any value below 0 gives the last element, and any value past
        /// the end gives the first. Example: with three segments, -1 gives segment 2 and 3 gives
        /// segment 0; -2 and 4 give the same, since only the side is checked.
        /// </summary>
        private static string GetValueAtIndex(string[] locArr, int index)
        {
            string result = string.Empty;

            if (index < 0)
            {
                result = locArr[locArr.Length - 1];
            }
            else if (index >= locArr.Length)
            {
                result = locArr[0];
            }
            else
            {
                result = locArr[index];
            }

            return result;
        }

        /// <summary>
        /// WorkerSupportsCancellation must be true, or the CancelAsync calls in
        /// StopFetchLocationStatus and Dispose throw InvalidOperationException.
        /// </summary>
        private void StartBackgroundWorker()
        {
            this.backgroundWorker = new BackgroundWorker();
            this.backgroundWorker.WorkerSupportsCancellation = true;
            this.backgroundWorker.DoWork += new DoWorkEventHandler(this.Worker_DoWork);
        }

        private void StartTimer()
        {
            CollectionLogger.Instance.Log("Timer Started", this.Path, Pellenex.Diagnostics.ReportLevelType.INF);
            this.timer = new DispatcherTimer();
            this.timer.Tick += new EventHandler(this.Timer_Tick);
            // Five-second interval; ticks run on the UI thread.
            this.timer.Interval = new TimeSpan(0, 00, 5);
            this.timer.Start();
        }

        private void Dispose(bool disposing)
        {
            if (disposing && this.backgroundWorker != null)
            {
                this.backgroundWorker.CancelAsync();
                this.backgroundWorker.Dispose();
            }
        }

        /// <summary>
        /// Reads only the Xaml clipboard format, the one SetTextToClipBoard writes. A COMException
        /// is logged and reported through ClipboardError, and yields an empty string.
        /// </summary>
        private string GetClipboardText()
        {
            string text = string.Empty;

            try
            {
                if (Clipboard.ContainsData(DataFormats.Xaml))
                {
                    text = Clipboard.GetData(DataFormats.Xaml).ToString();
                }
            }
            catch (COMException ex)
            {
                CollectionLogger.Instance.Log("GetClipboardText", ex, Pellenex.Diagnostics.ReportLevelType.ERR);
                this.RaiseEvent(this.ClipboardError);
            }

            return text;
        }

        /// <summary>
        /// Stores the XML of the table's whole DataSet under the Xaml format, in the form
        /// ProcessTextFromClipBoard validates and reads back.
        /// </summary>
        private void SetTextToClipBoard(DataTable table)
        {
            string tableXml = string.Empty;
            tableXml = table.DataSet.GetXml();

            try
            {
                Clipboard.Clear();
                Clipboard.SetData(DataFormats.Xaml, tableXml);
            }
            catch (COMException ex)
            {
                CollectionLogger.Instance.Log("SetTextToClipBoard", ex, Pellenex.Diagnostics.ReportLevelType.ERR);
                this.RaiseEvent(this.ClipboardError);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. sharepointcollection and viewpointcollection types get
        /// their status and write time from FileLocator. Other types are checked on the file system
        /// and keep an empty stamp unless the file is read-write or read-only. The status is stored
        /// on the panel item before rows are read, which makes IsEditable reflect it.
        /// </summary>
        private ReadOnlyCollection<EditableFilingLocation> Load()
        {
            CollectionStatus fileStatus;

            if(this.CollectionPanelItem.CollectionType == CollectionType.sharepointcollection)
            {
                DateTime sharePointLastWriteTime;
                FileLocator.CheckSharePointCollectionStatus(this.fileName, out sharePointLastWriteTime, out fileStatus);
                this.lastWriteTimeOnLoad = sharePointLastWriteTime.ToString();
            }
            else if (this.collectionPanelItem.CollectionType == CollectionType.viewpointcollection)
            {
                DateTime viewPointLastWriteTime;
                FileLocator.CheckViewPointCollectionStatus(this.fileName, out viewPointLastWriteTime, out fileStatus);
                this.lastWriteTimeOnLoad = viewPointLastWriteTime.ToString();
            }
            else
            {
                fileStatus = FileSystem.CheckFileAvailable(this.fileName);

                if (fileStatus == CollectionStatus.ReadWrite || fileStatus == CollectionStatus.ReadOnly)
                {
                    this.lastWriteTimeOnLoad = this.GetFileLastWriteTimeUtc().ToString();
                }
                else
                {
                    this.lastWriteTimeOnLoad = string.Empty;
                }
            }

            this.collectionPanelItem.IsAvailable = fileStatus;
            this.fileManager = CollectionFileManager.BuildCollectionFileManager(this.fileName, this.CollectionPanelItem.CollectionType);

            // Passes the manager's event on with its original sender and arguments.
            this.fileManager.CollectionModifiedAfterLoad += (sender, eve) =>
            {
                this.CollectionModifiedAfterLoad(sender, eve);
            };

            return this.fileManager.GetFilingLocations("store");
        }

        /// <summary>
        /// EndInvoke rethrows any exception Load threw. The listed types are logged and posted to
        /// OnError on the UI thread; the file and directory cases must stay ahead of IOException,
        /// from which they derive. Other exception types are not caught here.
        /// </summary>
        private void LoadCallBack(IAsyncResult result)
        {
            try
            {
                ReadOnlyCollection<EditableFilingLocation> filingLocations = (result.AsyncState as LoadDelegate).EndInvoke(result);
                this.dispatcher.BeginInvoke(new LoadingDelegate(this.Loading), filingLocations);
            }
            catch (FileNotFoundException ex)
            {
                CollectionLogger.Instance.Log("Load Callback", ex, Pellenex.Diagnostics.ReportLevelType.ERR);
                this.dispatcher.BeginInvoke(new ErrorDelegate(this.OnError), ex);
            }
            catch (DirectoryNotFoundException ex)
            {
                CollectionLogger.Instance.Log("Load Callback", ex, Pellenex.Diagnostics.ReportLevelType.ERR);
                this.dispatcher.BeginInvoke(new ErrorDelegate(this.OnError), ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                CollectionLogger.Instance.Log("Load Callback", ex, Pellenex.Diagnostics.ReportLevelType.ERR);
                this.dispatcher.BeginInvoke(new ErrorDelegate(this.OnError), ex);
            }
            catch (IOException ex)
            {
                CollectionLogger.Instance.Log("Load Callback", ex, Pellenex.Diagnostics.ReportLevelType.ERR);
                this.dispatcher.BeginInvoke(new ErrorDelegate(this.OnError), ex);
            }
            catch (FormatException ex)
            {
                CollectionLogger.Instance.Log("Load Callback", ex, Pellenex.Diagnostics.ReportLevelType.ERR);
                this.dispatcher.BeginInvoke(new ErrorDelegate(this.OnError), ex);
            }
        }

        /// <summary>
        /// Runs on the UI thread: it replaces Items, takes the non-fileable baseline, starts the
        /// status timer and raises Loaded, then starts a duplicate processor over the new rows.
        /// </summary>
        private void Loading(ReadOnlyCollection<EditableFilingLocation> filingLocations)
        {
            this.Items = new ObservableCollection<EditableFilingLocation>(filingLocations);
            this.SetContainsNonFileable();
            this.StartTimer();
            this.RaiseEvent(this.Loaded);
            this.duplicateProcessor = new DuplicateProcessor(this.Items);
            this.duplicateProcessor.Start();
        }

        /// <summary>
        /// Stopping the timer once the worker starts allows one status pass per timer start;
        /// ReStartFetchLocationStatus starts it again.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            if (this.backgroundWorker.IsBusy == false)
            {
                CollectionLogger.Instance.Log("Timer lapsed, Back ground worker started", this.Path, Pellenex.Diagnostics.ReportLevelType.INF);
                this.backgroundWorker.RunWorkerAsync();
                (sender as DispatcherTimer).Stop();
            }
        }

        /// <summary>
        /// Returns right after starting the task, so the worker is busy only briefly and
        /// cancellation has to go through the token.
        /// </summary>
        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            this.cancellationTokenSource = new CancellationTokenSource();
            Task task = this.CreateTask();
            task.Start();
        }

        private Task CreateTask()
        {
            return new Task(() =>
            {
                // The list is copied on the UI thread through the dispatcher, so the status checks
                // iterate over a snapshot while Items can still change.
                List<EditableFilingLocation> items = (List<EditableFilingLocation>)this.dispatcher.Invoke(new Func<List<EditableFilingLocation>>(() => this.Items.ToList()));
                // A limit of 1 checks one location at a time, in order.
                Parallel.ForEach(items, new ParallelOptions { MaxDegreeOfParallelism = 1 },
                    (EditableFilingLocation item, 
                    ParallelLoopState loopState) =>
                    {
                        // The visited item keeps LocationIncomplete when cancellation is seen;
                        // otherwise it gets the result of checking its path.
                        LocationStatus locationStatus = LocationStatus.LocationIncomplete;

                        if (this.cancellationTokenSource.Token.IsCancellationRequested)
                        {
                            // Cancel request has been received
                            loopState.Stop();
                            CollectionLogger.Instance.Log("Break parallel loop", this.Path, Pellenex.Diagnostics.ReportLevelType.INF);
                        }
                        else
                        {
                            locationStatus = LocationStatusManager.CheckDirectoryAvailable(item.Path);
                        }

                        item.IsAvailable = locationStatus;
                    });
            });
        }

        /// <summary>
        /// Stores the exception so Error handlers can read it through the Exception property.
        /// </summary>
        private void OnError(SystemException exception)
        {
            this.Exception = exception;
            this.RaiseEvent(this.Error);
        }

        /// <summary>
        /// Raises a parameterless event only when it has subscribers.
        /// </summary>
        private void RaiseEvent(EventHandler handler)
        {
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Paths are compared ignoring case, as FilingLocation equality does. The first repeat ends
        /// the scan and asks DuplicateFound whether saving may continue. With no subscriber, the
        /// save is refused.
        /// </summary>
        private bool VerifyLocations(bool isLoading)
        {
            Dictionary<string, int> keyvalue = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

            try
            {
                foreach (EditableFilingLocation location in this.Items)
                {
                    // Keys are the paths as stored, so a drive path and the UNC form of the same
                    // folder do not count as duplicates.
                    keyvalue.Add(location.Path, 0);
                }
            }
            catch (ArgumentException exception)
            {
                CollectionLogger.Instance.Log("Verifying Locations", exception, Pellenex.Diagnostics.ReportLevelType.INF);
                // The repeated location is passed as null, and the flag marks the request as
                // coming from a save.
                return this.OnDuplicateFound(null, isLoading, true);
            }

            return true;
        }

        /// <summary>
        /// Variant used by Save: with no handler the save is refused; otherwise the handler's
        /// Handled decides.
        /// </summary>
        private bool OnDuplicateFound(EditableFilingLocation filingLocation, bool isLoading, bool onSave)
        {
            EventHandler<DuplicateLocationEventArgs> handler = this.DuplicateFound;

            if (handler != null)
            {
                DuplicateLocationEventArgs eventArgs = new DuplicateLocationEventArgs(filingLocation, isLoading, onSave);
                handler(this, eventArgs);

                return eventArgs.Handled;
            }

            return false;
        }

        /// <summary>
        /// Variant used by Add: it also returns the handler's ApplytoAll. With no handler, the
        /// duplicate is rejected and ApplytoAll stays false.
        /// </summary>
        private bool OnDuplicateFound(EditableFilingLocation filingLocation, bool isLoading, out bool yestoall)
        {
            EventHandler<DuplicateLocationEventArgs> handler = this.DuplicateFound;
            yestoall = false;

            if (handler != null)
            {
                DuplicateLocationEventArgs eventArgs = new DuplicateLocationEventArgs(filingLocation, isLoading, false);
                handler(this, eventArgs);
                yestoall = eventArgs.ApplytoAll;
                return eventArgs.Handled;
            }

            return false;
        }

        /// <summary>
        /// Wraps the single location in a read-only list together with the collection title and
        /// type; with no handler, the change is refused.
        /// </summary>
        private bool OnEdited(EditableFilingLocation filingLocation, out bool yestoall)
        {
            FilingLocationsEventHandler handler = this.Edited;

            if (handler != null)
            {
                List<EditableFilingLocation> filingLocationsList = new List<EditableFilingLocation>() { filingLocation };

                EditableLocationEventArgs eventArgs =
                    new EditableLocationEventArgs(filingLocationsList.AsReadOnly(), this.collection, this.CollectionPanelItem.CollectionType);

                handler(this, eventArgs);
                yestoall = eventArgs.ApplytoAll;
                return eventArgs.Handled;
            }

            yestoall = false;
            return false;
        }

        /// <summary>
        /// Asks FileLocator for the last modified time of this tab's path, using the panel item's
        /// Type.
        /// </summary>
        private DateTime GetFileLastWriteTimeUtc()
        {
            return FileLocator.GetLastModifiedTime(this.Path, CollectionPanelItem.Type);
        }

        /// <summary>
        /// Only Unchanged rows become Modified; Added rows stay Added, so new rows can still be
        /// told apart.
        /// </summary>
        private void SetModifiedState(EditableFilingLocation item)
        {
            if (item.RowState.ToString().Equals(EditorRowState.Unchanged.ToString()))
            {
                item.RowState = EditorRowState.Modified.ToString();
            }
        }
        #endregion
    }
}
