/*
 * Shows search locations in a virtual-mode grid and lets the user filter them by text and by an
 * all/used/unused option, sort by column, mark them used or unused, and choose which ones are
 * selected. SearchLocationManager supplies the locations. AppropriateLocations narrows them by
 * option, Qeep flag and protocol, and ResetVisibleLocations snapshots the visible ones into
 * visibleLocations, where grid row i always shows visibleLocations[i]. Whenever that snapshot is
 * rebuilt by filtering or sorting, the selection is carried across as a set of Guids. On OK,
 * OnClosing may ask for confirmation, then writes the row selection back into each location's
 * Selected flag and notifies the manager.
 */
using Cyredor.Search;
using ValvaRo.Search;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Pellenex.ValvaRo;
using Pellenex.ValvaRo.Locations;
using Pellenex.UserInterface;
using ValvaRo.Common.Native;
using Ms = MmSearch;

namespace MmSearch
{
        internal partial class LocationsDialog : Form
        {
                /// <summary>
                /// Remembers the grid's layout under a registry key; created in the constructor and
                /// disposed in Dispose.
                /// </summary>
                private PersistDataGridState dataGridState;
                /// <summary>
                /// Shared by every dialog opened through the static Show, which attaches each new
                /// dialog to it before showing it.
                /// </summary>
                private static readonly PersistWindowState persistState = PersistWindowState.Start(null, false, "Software\\brineLix\\ValvaRo\\MmSearch\\LocationsState\\");

                private readonly SearchLocationManager locationManager;

                /// <summary>
                /// Protocols a location must have to be listed; null means any protocol is
                /// accepted.
                /// </summary>
                private readonly ISet<string> allowedProtocols;

                /// <summary>
                /// When false, locations whose FilingLocation reports Qeep are left out of every
                /// list.
                /// </summary>
                private readonly bool allowQeep;

                /// <summary>
                /// Snapshot behind the virtual grid: row index i always maps to
                /// visibleLocations[i]. It stays null until the first ApplyLocationFilter, and
                /// every row-index lookup in this class goes through it.
                /// </summary>
                private ReadOnlyCollection<Location> visibleLocations;

                /// <summary>
                /// True while RowCount or row selection is changed in bulk, so SelectionChanged
                /// skips EnableButtons for each row; the bulk caller runs EnableButtons once
                /// afterwards.
                /// </summary>
                private bool batchSelection;

                /// <summary>
                /// Created on first use by CellFormatting from the cell's own font, reused for
                /// every used row, and disposed in Dispose.
                /// </summary>
                private Font boldFont;

                /// <summary>
                /// Text colour for the owner-drawn option list items.
                /// </summary>
                private Color foregroundColor = PellenexColours.EditControlTextColour;

                // Flag: Has Dispose already been called?
                private bool disposed = false;

                /// <summary>
                /// Its text is set from ExplanatoryText each time the list option changes.
                /// </summary>
                ToolTip explanatoryToolTip = new PellenexToolTip();

                /// <summary>
                /// Main constructor; the others chain into it. multipleSelection controls both
                /// MultiSelect and the visibility of Select all, and it also decides in OnLoad
                /// whether the earlier selection is restored.
                /// </summary>
                public LocationsDialog(bool allowQeep, SearchLocationManager locationManager, ISet<string> allowedProtocols, bool multipleSelection)
                {
                        InitializeComponent();

                        this.dataGridState = new PersistDataGridState(this.locationsView, "Software\\brineLix\\ValvaRo\\MmSearch\\LocationsView");

                        this.locationManager = locationManager;
                        this.allowedProtocols = allowedProtocols;
                        this.allowQeep = allowQeep;

                        locationsView.MultiSelect = multipleSelection;
                        buttonSelectAll.Visible = multipleSelection;

                        // Shows the manager's current sort glyph on the matching column before any
                        // rows exist.
                        ReflectSortOrder();

                        // A Graphics for the desktop window is used only to read the screen DPI
                        // for the sizes below.
                        Graphics g = Graphics.FromHwnd(IntPtr.Zero);
                        this.optionsComboBox.DrawMode = DrawMode.OwnerDrawFixed;
                        this.optionsComboBox.DrawItem += new DrawItemEventHandler(this.OptionsComboBox_DrawItem);
                        // 24 pixels at 96 DPI, scaled linearly; at 144 DPI this gives 24 * 144 /
                        // 96 = 36.
                        this.optionsComboBox.ItemHeight = (int)(g.DpiX * 24.0f / 96.0f);

                        // Row and header height is 30 pixels at 96 DPI, so 45 at 144 DPI.
                        this.locationsView.RowTemplate.Height = this.locationsView.ColumnHeadersHeight= (int)(g.DpiX * 30.0f / 96.0f);
                        this.locationsView.ColumnHeadersDefaultCellStyle.Font = new Font(this.Font, FontStyle.Bold);
                        // The row template's menu is rowContextMenu, so this relabels its single
                        // item each time it opens.
                        locationsView.RowTemplate.ContextMenuStrip.Opening += this.ContextMenuStrip_Opening;
                        locationsView.CellMouseDown += this.LocationsView_CellMouseDown;
                        this.locationsView.CellFormatting += this.LocationsView_CellFormatting;
                        this.textBoxFilter.TextBox.TextChanged += this.TextBoxFilterTextChanged;
                }

                /// <summary>
                /// Builds a fresh SearchLocationManager from the index's folder separators instead
                /// of taking one from the caller.
                /// </summary>
                public LocationsDialog(bool allowQeep, Index index, ISet<string> allowedProtocols, bool multipleSelection)
                        : this(allowQeep, new SearchLocationManager(index.FolderSeparators), allowedProtocols, multipleSelection)
                {
                }

                /// <summary>
                /// Passes null protocols, so AppropriateLocations accepts any protocol.
                /// </summary>
                public LocationsDialog(bool allowQeep, Index index, bool multipleSelection)
                        : this(allowQeep, new SearchLocationManager(index.FolderSeparators), null, multipleSelection)
                {
                }

                /// <summary>
                /// Defaults to multiple selection.
                /// </summary>
                public LocationsDialog(bool allowQeep, Index index, ISet<string> allowedProtocols)
                        : this(allowQeep, index, allowedProtocols, true)
                {
                }

                /// <summary>
                /// Any protocol, multiple selection.
                /// </summary>
                public LocationsDialog(bool allowQeep, Index index)
                        : this(allowQeep, index, null)
                {
                }

                /// <summary>
                /// Multiple selection is on by default for a caller-supplied manager.
                /// </summary>
                public LocationsDialog(bool allowQeep, SearchLocationManager locationManager, ISet<string> allowedProtocols)
                        : this(allowQeep, locationManager, allowedProtocols, multipleSelection: true)
                {
                }

                /// <summary>
                /// Any protocol, multiple selection, caller-supplied manager.
                /// </summary>
                public LocationsDialog(bool allowQeep, SearchLocationManager locationManager)
                        : this(allowQeep, locationManager, null)
                {
                }

                /// <summary>
                /// Throws ObjectDisposedException after Dispose, like every member that calls
                /// CheckDisposed.
                /// </summary>
                public SearchLocationManager LocationManager
                {
                        get
                        {
                                CheckDisposed();
                                return locationManager;
                        }
                }

                /// <summary>
                /// Answered by the manager, not by the grid's current row selection.
                /// </summary>
                public IEnumerable<Location> SelectedIndexedLocations
                {
                        get
                        {
                                CheckDisposed();
                                return this.LocationManager.SelectedIndexedLocations;
                        }
                }

                /// <summary>
                /// Deferred query over the selected rows whose FilingLocation is Used; callers
                /// materialise it with ToList or Count.
                /// </summary>
                private IEnumerable<Location> SelectedUsedLocations
                {
                        get
                        {
                                CheckDisposed();
                                return SelectedViewLocations.Where(location => (location as FilingLocation).Used);
                        }
                }

                /// <summary>
                /// Same as SelectedUsedLocations but for rows whose FilingLocation is Unused.
                /// </summary>
                private IEnumerable<Location> SelectedUnusedLocations
                {
                        get
                        {
                                CheckDisposed();
                                return SelectedViewLocations.Where(location => (location as FilingLocation).Unused);
                        }
                }

                /// <summary>
                /// Maps the option text to one of the manager's three lists by exact string
                /// comparison; any other text, including an empty one before an option is set,
                /// throws.
                /// </summary>
                private IEnumerable<Location> UnfilteredAppropriateLocations
                {
                        get
                        {
                                CheckDisposed();

                                if (this.optionsComboBox.Text.Equals(Ms.Properties.Resources.AllLocationsOption))
                                {
                                        return LocationManager.AllLocations;
                                }

                                if (this.optionsComboBox.Text.Equals(Ms.Properties.Resources.UsedLocationsOption))
                                {
                                        return LocationManager.UsedLocations;
                                }

                                if (this.optionsComboBox.Text.Equals(Ms.Properties.Resources.UnusedLocationsOption))
                                {
                                        return LocationManager.UnusedLocations;
                                }

                                throw new InvalidOperationException("An invalid locations visibility option has been selected");
                        }
                }

                /// <summary>
                /// Keeps a location only when Qeep is allowed or the location is not Qeep, and when
                /// the protocol set is null or contains its Protocol. For example, with allowQeep
                /// false and protocols {"x"}, a Qeep location is dropped, and so is a non-Qeep one
                /// whose protocol is "y".
                /// </summary>
                private IEnumerable<Location> AppropriateLocations
                {
                        get
                        {
                                CheckDisposed();

                                return UnfilteredAppropriateLocations.Select(location => new
                                {
                                        location, qeepAllowed = this.allowQeep || !(location as FilingLocation).Qeep
                                }).Select(e => new
                                {
                                        e, protocolAllowed = this.allowedProtocols == null || this.allowedProtocols.Contains(e.location.Protocol)
                                }).Where(@t => @t.e.qeepAllowed)
                                                .Where(@t => @t.protocolAllowed)
                                                .Select(@t => @t.e.location);
                        }
                }

                /// <summary>
                /// Narrows AppropriateLocations to those whose Visible flag is set; Filter runs
                /// FilterWith over the same locations before this is read.
                /// </summary>
                private IEnumerable<Location> VisibleAppropriateLocations
                {
                        get
                        {
                                CheckDisposed();

                                return AppropriateLocations.Where(location => location.Visible);
                        }
                }

                /// <summary>
                /// In virtual mode a row's Index is also its position in visibleLocations.
                /// </summary>
                private IEnumerable<int> SelectedViewIndexes
                {
                        get
                        {
                                CheckDisposed();

                                return this.locationsView.SelectedRows.Cast<DataGridViewRow>().Select(selected => selected.Index);
                        }
                }

                /// <summary>
                /// Maps each selected row back to its location in the current snapshot, in
                /// SelectedRows order.
                /// </summary>
                private IEnumerable<Location> SelectedViewLocations
                {
                        get
                        {
                                CheckDisposed();

                                return SelectedViewIndexes.Select(index => new
                                {
                                        index,
                                        location = visibleLocations[index]
                                }).Select(@t => @t.location);
                        }
                }

                /// <summary>
                /// Tooltip text for the option list, chosen from the option and whether only used
                /// locations can be searched. For example, Unused with UsedLocationsOnly true gives
                /// UnusedLocationsWithSearchUsedLocations. The All option with UsedLocationsOnly
                /// throws, which OnLoad prevents by removing that option in that case.
                /// </summary>
                private string ExplanatoryText
                {
                        get
                        {
                                CheckDisposed();

                                bool usedLocationsOnly = LocationManager.UsedLocationsOnly;

                                var selectedLocationOption = this.optionsComboBox.Text;

                                bool isAllLocations = (selectedLocationOption == Ms.Properties.Resources.AllLocationsOption);
                                bool isUsedLocations = (selectedLocationOption == Ms.Properties.Resources.UsedLocationsOption);
                                bool isUnusedLocations = (selectedLocationOption == Ms.Properties.Resources.UnusedLocationsOption);

                                if (isAllLocations)
                                {
                                        if (usedLocationsOnly)
                                        {
                                                throw new InvalidOperationException("All locations search location option is not valid when only used locations can be searched");
                                        }

                                        return Ms.Properties.Resources.AllLocationsWithSearchAllLocations;
                                }

                                if (isUsedLocations)
                                {
                                        if (!usedLocationsOnly)
                                        {
                                                return Ms.Properties.Resources.UsedLocationsWithSearchAllLocations;
                                        }

                                        return Ms.Properties.Resources.UsedLocationsWithSearchUsedLocations;
                                }

                                if (isUnusedLocations)
                                {
                                        if (!usedLocationsOnly)
                                        {
                                                return Ms.Properties.Resources.UnusedLocationsWithSearchAllLocations;
                                        }

                                        return Ms.Properties.Resources.UnusedLocationsWithSearchUsedLocations;
                                }

                                throw new InvalidOperationException("Unrecognised search location option chosen");
                        }
                }

                /// <summary>
                /// Opens a modal dialog over a caller-supplied manager, with the shared window
                /// state attached first.
                /// </summary>
                public static void Show(bool allowQeep, SearchLocationManager locationManager)
                {
                        LocationsDialog dialog = new LocationsDialog(allowQeep, locationManager);

                        persistState.Parent(dialog);

                        dialog.ShowDialog();
                }

                /// <summary>
                /// Disposes the components container (which owns the context menu), the grid state
                /// and the bold font only once; setting disposed makes later CheckDisposed calls
                /// throw.
                /// </summary>
                protected override void Dispose(bool disposing)
                {
                        // Call the Dispose method of the parent Control.
                        base.Dispose(disposing);

                        // Dispose managed resources.
                        if (disposing && !this.disposed)
                        {
                                if (this.components != null)
                                {
                                        this.components.Dispose();
                                }

                                if (this.dataGridState != null)
                                {
                                        this.dataGridState.Dispose();
                                }

                                if (this.boldFont != null)
                                {
                                        this.boldFont.Dispose();
                                }

                                this.disposed = true;
                        }
                }

                /// <summary>
                /// The order matters: the manager is refreshed before an option is chosen, and
                /// choosing the option raises SelectedIndexChanged, whose ApplyLocationFilter fills
                /// visibleLocations before the selection code below reads it.
                /// </summary>
                protected override void OnLoad(EventArgs e)
                {
                        CheckDisposed();

                        base.OnLoad(e);

                        ApplyCustomColors();
                        // Reading Handle creates the text box's native window if needed, so the
                        // cue banner can be set on it.
                        Wrappers.SetCueBanner(textBoxFilter.TextBox.Handle, Ms.Properties.Resources.LocationFilterText);

                        LocationManager.Refresh();

                        // When only used locations can be searched, the All option is taken out of
                        // the list, which keeps ExplanatoryText from reaching its throwing branch.
                        if (LocationManager.UsedLocationsOnly)
                        {
                                this.optionsComboBox.Items.Remove(Ms.Properties.Resources.AllLocationsOption);

                                this.optionsComboBox.Text = Ms.Properties.Resources.UsedLocationsOption;
                        }
                        else
                        {
                                this.optionsComboBox.Text = Ms.Properties.Resources.AllLocationsOption;
                        }

                        // With multiple selection, rows whose Guid matches an already selected
                        // indexed location start selected; Guids match case-insensitively.
                        if (locationsView.MultiSelect)
                        {
                                var oldIndexedLocations = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                                foreach (Location location in LocationManager.SelectedIndexedLocations)
                                {
                                        oldIndexedLocations.Add((location as FilingLocation).Guid);
                                }

                                SelectViewLocations(oldIndexedLocations);
                        }
                        else
                        {
                                // In single selection nothing starts selected, so OK stays
                                // disabled until the user picks a row.
                                locationsView.ClearSelection();
                        }

                        // Runs once here because the bulk selection above suppressed per-row
                        // updates.
                        EnableButtons();
                }

                /// <summary>
                /// Only an OK close does any work. allSelected compares against the manager's whole
                /// list, not just the visible rows, and explicitOverride covers every row selected,
                /// none used yet and only used locations searchable. Example with
                /// UsedLocationsOnly: 10 locations, 3 used, user selects all 10, so no prompt and
                /// no pinning; the same with 0 used prompts and pins; selecting 2 unused of the 10
                /// prompts. Declining sets e.Cancel so the dialog stays open.
                /// </summary>
                protected override void OnClosing(CancelEventArgs e)
                {
                        CheckDisposed();

                        if (DialogResult == DialogResult.OK)
                        {
                                DialogResult result = DialogResult.Yes;

                                var selectedUnusedLocationManagerLocations = SelectedUnusedLocations.ToList();

                                bool allSelected = SelectedViewLocations.Count() == LocationManager.AllLocations.Count;

                                bool explicitOverride = allSelected && LocationManager.UsedLocations.Count == 0 && LocationManager.UsedLocationsOnly;

                                if (LocationManager.UsedLocationsOnly && selectedUnusedLocationManagerLocations.Count > 0 && (!allSelected | explicitOverride))
                                {
                                        result = GetUserConfirmationToIndex();
                                }

                                if (result == DialogResult.Yes)
                                {
                                        // Every indexed location is cleared first, so ones hidden
                                        // by the current filter end up unselected; only visible
                                        // rows are written back below.
                                        foreach (Location indexedLocation in LocationManager.IndexedLocations)
                                        {
                                                indexedLocation.Selected = false;
                                        }

                                        // Pins the selected unused locations and refreshes the
                                        // manager, under the same condition that triggered the
                                        // prompt.
                                        if (!allSelected | explicitOverride)
                                        {
                                                LocationManager.Pin(selectedUnusedLocationManagerLocations);
                                                LocationManager.Refresh();
                                        }

                                        // Copies each row's selection into its location's Selected
                                        // flag, using the row index into the snapshot.
                                        foreach (DataGridViewRow row in locationsView.Rows)
                                        {
                                                visibleLocations[row.Index].Selected = row.Selected;
                                        }

                                        // Lets the manager tell its listeners that the indexed
                                        // selection changed.
                                        LocationManager.OnIndexedLocationChanged();
                                }
                                else
                                {
                                        e.Cancel = true;
                                }
                        }

                        base.OnClosing(e);
                }

                /// <summary>
                /// Clears the sort glyph on every column, then puts the given order on one. Throws
                /// on a null grid, a negative index or SortOrder.None.
                /// </summary>
                private static void ReflectSortOrder(DataGridView gridView, int columnIndex, SortOrder sortOrder)
                {
                        if (gridView == null)
                        {
                                throw new ArgumentNullException("gridView");
                        }

                        if (columnIndex < 0)
                        {
                                throw new ArgumentOutOfRangeException("columnIndex", columnIndex, "Column index must be positive");
                        }

                        if (sortOrder == SortOrder.None)
                        {
                                throw new ArgumentOutOfRangeException("sortOrder", sortOrder, "Sort order cannot be none");
                        }

                        foreach (DataGridViewColumn column in gridView.Columns)
                        {
                                column.HeaderCell.SortGlyphDirection = SortOrder.None;

                                if (column.Index == columnIndex)
                                {
                                        column.HeaderCell.SortGlyphDirection = sortOrder;
                                }
                        }
                }

                /// <summary>
                /// Every keystroke in the filter box reapplies the filter at once.
                /// </summary>
                private void TextBoxFilterTextChanged(object sender, EventArgs e)
                {
                        CheckDisposed();

                        ApplyLocationFilter();
                }

                /// <summary>
                /// Guids are captured before Filter rebuilds visibleLocations, because row indexes
                /// shift. For example, a location selected at row 5 that lands at row 1 after
                /// filtering is reselected at row 1, and selected locations that are filtered out
                /// drop from the selection. Refresh redraws the virtual cells from the new
                /// snapshot.
                /// </summary>
                private void ApplyLocationFilter()
                {
                        CheckDisposed();

                        var selectedWorkingLocationGuids = BuildSelectedViewLocations();

                        Filter(textBoxFilter.TextBox.Text);

                        SelectViewLocations(selectedWorkingLocationGuids);

                        locationsView.Refresh();
                }

                /// <summary>
                /// Sizes the grid to the snapshot, then selects each row exactly when its Guid is
                /// in the set. The finally clears batchSelection even if this throws, so later
                /// SelectionChanged events still update the buttons.
                /// </summary>
                private void SelectViewLocations(HashSet<string> selected)
                {
                        CheckDisposed();

                        batchSelection = true;

                        try
                        {
                                locationsView.RowCount = visibleLocations.Count;

                                for (int index = 0; index < visibleLocations.Count; index++)
                                {
                                        locationsView.Rows[index].Selected = selected.Contains((visibleLocations[index] as FilingLocation).Guid);
                                }

                                EnableButtons();
                        }
                        finally
                        {
                                batchSelection = false;
                        }
                }

                /// <summary>
                /// Guids of the selected rows, compared case-insensitively, so the selection can
                /// outlive a rebuilt snapshot.
                /// </summary>
                private HashSet<string> BuildSelectedViewLocations()
                {
                        CheckDisposed();

                        var selected = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                        foreach (DataGridViewRow row in locationsView.SelectedRows)
                        {
                                Location location = visibleLocations[row.Index];

                                selected.Add((location as FilingLocation).Guid);
                        }

                        return selected;
                }

                /// <summary>
                /// SelectAll raises SelectionChanged outside a batch, so the buttons update through
                /// it.
                /// </summary>
                private void ButtonSelectAllClick(object sender, EventArgs e)
                {
                        CheckDisposed();

                        locationsView.SelectAll();
                }

                /// <summary>
                /// Row index -1 is the header, so double-clicking a header does not close. Setting
                /// DialogResult closes the modal dialog and runs OnClosing.
                /// </summary>
                private void LocationsView_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
                {
                        CheckDisposed();

                        if (e.RowIndex > -1)
                        {
                                DialogResult = DialogResult.OK;
                        }
                }

                /// <summary>
                /// Left clicks only. The manager sorts by the column's DataPropertyName and decides
                /// the direction itself. The grid is rebuilt and reselected by Guid, and the glyph
                /// shows the manager's resulting CurrentSortOrder.
                /// </summary>
                private void LocationsView_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
                {
                        CheckDisposed();

                        if (e.Button == MouseButtons.Left)
                        {
                                var selectedLocations = BuildSelectedViewLocations();
                                
                                LocationManager.Sort(locationsView.Columns[e.ColumnIndex].DataPropertyName);

                                ResetVisibleLocations();

                                SelectViewLocations(selectedLocations);

                                var sender_as_dataGridView = (DataGridView)sender;
                                var columnIndex = e.ColumnIndex;
                                var sortOrder = this.LocationManager.CurrentSortOrder;

                                ReflectSortOrder(sender_as_dataGridView, columnIndex, sortOrder);

                                sender_as_dataGridView.Refresh();
                        }
                }

                /// <summary>
                /// Finds the column whose DataPropertyName matches the manager's sort property and
                /// shows its glyph; does nothing when there is no sort order or no property.
                /// </summary>
                private void ReflectSortOrder()
                {
                        var sortOrder = this.locationManager.CurrentSortOrder;
                        var sortPropertyName = this.locationManager.SortPropertyName;

                        if (sortOrder != SortOrder.None && sortPropertyName != null)
                        {
                                var dataGridView = this.locationsView;

                                foreach(DataGridViewColumn column in dataGridView.Columns)
                                {
                                        if(column.DataPropertyName == sortPropertyName)
                                        {
                                                ReflectSortOrder(dataGridView, column.Index, sortOrder);
                                                break;
                                        }
                                }
                        }
                }

                /// <summary>
                /// Same as the static overload, applied to this dialog's grid.
                /// </summary>
                private void ReflectSortOrder(int columnIndex, SortOrder sortOrder)
                {
                        ReflectSortOrder(this.locationsView, columnIndex, sortOrder);
                }

                /// <summary>
                /// Used locations render in bold. The range check skips the header row (-1) and any
                /// row past the current snapshot.
                /// </summary>
                private void LocationsView_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
                {
                        CheckDisposed();

                        if (e.RowIndex >= 0 && e.RowIndex < visibleLocations.Count && (visibleLocations[e.RowIndex] as FilingLocation).Used)
                        {
                                if (boldFont == null)
                                {
                                        boldFont = new Font(e.CellStyle.Font, FontStyle.Bold);
                                }

                                e.CellStyle.Font = boldFont;
                        }
                }

                /// <summary>
                /// Virtual mode asks for each cell. The value is read by reflection using the
                /// column's DataPropertyName; for example, the Last used column reads
                /// LastUsedTimeLocal, which the designer formats with "G". Rows past the snapshot
                /// leave Value unset.
                /// </summary>
                private void LocationsView_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
                {
                        CheckDisposed();

                        int rowIndex = e.RowIndex;

                        if (rowIndex < visibleLocations.Count)
                        {
                                Location location = visibleLocations[rowIndex];

                                string propertyName = locationsView.Columns[e.ColumnIndex].DataPropertyName;

                                PropertyInfo propertyInfo = location.GetType().GetProperty(propertyName);

                                e.Value = propertyInfo.GetValue(location, null);
                        }
                }

                /// <summary>
                /// Skipped during bulk changes; the bulk caller updates the buttons itself.
                /// </summary>
                private void LocationsView_SelectionChanged(object sender, EventArgs e)
                {
                        CheckDisposed();

                        if (!batchSelection)
                        {
                                EnableButtons();
                        }
                }

                private void LocationsView_KeyDown(object sender, KeyEventArgs e)
                {
                        CheckDisposed();

                        // Enter closes the dialog with OK when a row is selected. OnClosing still
                        // runs its confirmation and may cancel the close.
                        if (((e.KeyCode & Keys.KeyCode) == Keys.Return) && locationsView.SelectedRows.Count > 0)
                        {
                                this.DialogResult = DialogResult.OK;
                                e.Handled = true;
                        }
                }

                /// <summary>
                /// OK needs at least one selected row. Select all is enabled only when there are
                /// rows and not all are selected, so with 4 rows and 4 selected, or with 0 rows, it
                /// is disabled.
                /// </summary>
                private void EnableButtons()
                {
                        CheckDisposed();

                        int selected = locationsView.SelectedRows.Count;
                        int visibleRows = visibleLocations.Count;

                        buttonOK.Enabled = selected > 0;
                        buttonSelectAll.Enabled = (visibleRows > 0) && !(selected == visibleRows);
                }

                /// <summary>
                /// Applies the Pellenex palette to the form, grid, filter box and option list.
                /// </summary>
                private void ApplyCustomColors()
                {
                        CheckDisposed();

                        // Default color for dialog form
                        this.BackColor = PellenexColours.ControlBackgroundColour;

                        // Set up color for locations view
                        locationsView.BackgroundColor = PellenexColours.ControlBackgroundColour; // underneath the rows
                        locationsView.GridColor = PellenexColours.ControlBorderColour; // entire grid color

                        // Default cell style
                        locationsView.RowsDefaultCellStyle.BackColor = PellenexColours.EditControlBackgroundColour;
                        locationsView.RowsDefaultCellStyle.ForeColor = PellenexColours.EditControlTextColour;

                        // Alternating row style
                        locationsView.AlternatingRowsDefaultCellStyle.BackColor = PellenexColours.TableDataAlternateBackgroundColour;

                        // Default selected row style
                        locationsView.DefaultCellStyle.SelectionBackColor = PellenexColours.TableDataSelectionBackgroundColour;
                        locationsView.DefaultCellStyle.SelectionForeColor = PellenexColours.TableDataSelectionTextColour;

                        // Column Header Style
                        locationsView.ColumnHeadersDefaultCellStyle.BackColor = PellenexColours.TableHeaderBackgroundColour;
                        locationsView.ColumnHeadersDefaultCellStyle.ForeColor = PellenexColours.TableHeaderTextColour;

                        // Text box filter
                        this.textBoxFilter.BackColor = PellenexColours.EditControlBackgroundColour;
                        this.textBoxFilter.ForeColor = PellenexColours.EditControlTextColour;

                        // Location scope dropdown
                        this.optionsComboBox.BackColor = PellenexColours.EditControlBackgroundColour;
                        this.optionsComboBox.ForeColor = PellenexColours.EditControlTextColour;

                        // Column Header Setting
                        locationsView.EnableHeadersVisualStyles = false;
                }

                /// <summary>
                /// FilterWith is given the filter text and the appropriate locations; the snapshot
                /// is then rebuilt from their Visible flags.
                /// </summary>
                private void Filter(string filterText)
                {
                        CheckDisposed();

                        SearchLocationManager.FilterWith(filterText, AppropriateLocations);

                        ResetVisibleLocations();
                }

                /// <summary>
                /// Rebuilds the snapshot. RowCount is changed only when the count differs, inside a
                /// batch because adding or removing rows can raise SelectionChanged. It does not
                /// update the buttons; callers do that.
                /// </summary>
                private void ResetVisibleLocations()
                {
                        CheckDisposed();

                        visibleLocations = VisibleAppropriateLocations.ToList().AsReadOnly();

                        int count = visibleLocations.Count;

                        if (locationsView.RowCount != count)
                        {
                                batchSelection = true;

                                try
                                {
                                        locationsView.RowCount = count;
                                }
                                finally
                                {
                                        batchSelection = false;
                                }
                        }
                }

                /// <summary>
                /// Owner-draws the option list: the selected item is filled with the selection
                /// colour, others get the default background, and the text is vertically centred in
                /// foregroundColor.
                /// </summary>
                private void OptionsComboBox_DrawItem(object sender, DrawItemEventArgs e)
                {
                        int index = e.Index;
                        object thisItem = ((ComboBox)sender).Items[index];

                        // Draw selected item in highlight
                        if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
                        {
                                e.Graphics.FillRectangle(new SolidBrush(PellenexColours.ControlSelectionColour), e.Bounds);
                        }
                        else
                        {
                                e.DrawBackground();
                        }

                        StringFormat sf = new StringFormat();
                        sf.LineAlignment = StringAlignment.Center;

                        // Draw item text
                        e.Graphics.DrawString(thisItem.ToString(), e.Font, new SolidBrush(foregroundColor), e.Bounds, sf);

                        e.DrawFocusRectangle();
                }

                /// <summary>
                /// Refilters for the new option before updating the tooltip; this is also the path
                /// that first fills visibleLocations during OnLoad.
                /// </summary>
                private void OptionsComboBox_SelectedIndexChanged(object sender, EventArgs e)
                {
                        CheckDisposed();

                        ApplyLocationFilter();

                        explanatoryToolTip.SetToolTip(this.optionsComboBox, ExplanatoryText);
                }

                /// <summary>
                /// Relabels the menu's only item: when more selected rows are used than unused it
                /// offers Mark as unused, otherwise Mark as used. For example, 2 used and 1 unused
                /// gives Mark as unused, and 1 of each gives Mark as used.
                /// </summary>
                private void ContextMenuStrip_Opening(object sender, CancelEventArgs e)
                {
                        CheckDisposed();

                        var isMarkedUsed = SelectedUsedLocations.ToList();
                        var isMarkedUnused = SelectedUnusedLocations.ToList();

                        var contextMenu = (ContextMenuStrip)sender;
                        string contextAction;

                        if (isMarkedUsed.Count() > isMarkedUnused.Count())
                        {
                                contextAction = Ms.Properties.Resources.MarkAsUnused_ContextMenu;
                        }
                        else
                        {
                                contextAction = Ms.Properties.Resources.MarkAsUsed_ContextMenu;
                        }
                        contextMenu.Items[0].Text = contextAction;
                }

                /// <summary>
                /// Right-clicking a cell that is not selected moves the current cell there, so the
                /// menu acts on the row under the pointer; right-clicking inside an existing
                /// selection keeps it.
                /// </summary>
                private void LocationsView_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
                {
                        CheckDisposed();

                        if ((e.RowIndex >= 0) & (e.ColumnIndex >= 0) & (e.Button == MouseButtons.Right) && !locationsView.Rows[e.RowIndex].Cells[e.ColumnIndex].Selected)
                        {
                                locationsView.CurrentCell = locationsView.Rows[e.RowIndex].Cells[e.ColumnIndex];
                        }
                }

                /// <summary>
                /// Decides the action from the label set in ContextMenuStrip_Opening. Marking as
                /// used asks for confirmation when only used locations can be searched. Afterwards
                /// the manager and grid are refreshed so the bold state redraws.
                /// </summary>
                private void MarkAs_Click(object sender, EventArgs e)
                {
                        CheckDisposed();

                        if ((sender as ToolStripMenuItem).Text.Equals(Ms.Properties.Resources.MarkAsUsed_ContextMenu))
                        {
                                var result = DialogResult.Yes;

                                if (LocationManager.UsedLocationsOnly)
                                {
                                        result = GetUserConfirmationToIndex();
                                }

                                if (result == DialogResult.Yes)
                                {
                                        LocationManager.PinUnused(SelectedViewLocations);
                                }
                        }
                        else
                        {
                                LocationManager.UnpinUsed(SelectedViewLocations);
                        }

                        LocationManager.Refresh();
                        locationsView.Refresh();
                }

                /// <summary>
                /// Picks the singular or plural warning from the number of selected rows and
                /// returns the user's answer from the confirm box.
                /// </summary>
                private DialogResult GetUserConfirmationToIndex()
                {
                        CheckDisposed();

                        var count = SelectedViewLocations.Count();

                        var messageText = count == 1 ? Ms.Properties.Resources.MarkAsUsedLocationWarning
                                        : Ms.Properties.Resources.MarkAsUsedLocationsWarning;

                        return CustomMessageBox.Confirm(Ms.Properties.Resources.MarkAsUsedConfirmationHeader,
                                        messageText, Ms.Properties.Resources.MarkAsUsedLocationInformation);
                }

                /// <summary>
                /// Guard used at the top of most members once Dispose has run.
                /// </summary>
                private void CheckDisposed()
                {
                        if (disposed)
                        {
                                throw new ObjectDisposedException(GetType().FullName);
                        }
                }
        }
}
