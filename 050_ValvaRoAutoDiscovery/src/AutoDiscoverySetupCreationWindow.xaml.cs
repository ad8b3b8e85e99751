/*
 * Builds a discovery setup from a set of discovered paths. Each level of the paths becomes a
 * read-only column in a hierarchy grid, and the user picks which level gives the collection and
 * which levels form the description. Radio buttons and combo boxes store the chosen level numbers
 * in fields and set flags on the per-level SetupLevelData objects. Every such handler then
 * refreshes a filing preview and calls OnSetupLevelDataChange, which clears stale flags, rebuilds
 * the setup pattern text and validates it. Saving is possible only while validation reports no
 * issues; it writes the pattern to a text file and opens the file-system or SharePoint window on
 * it. Level numbers are shared across grid names, combo items and list indexes, so "Level 3" means
 * _setupLevelDataList[3].
 */
using ValvaRo.AutoDiscovery.DataComponents;
using ValvaRo.AutoDiscovery.Implementations;
using ValvaRo.AutoDiscovery.Implementations.SharePoint;
using ValvaRo.AutoDiscovery.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace ValvaRo.AutoDiscovery
{
    public partial class AutoDiscoverySetupCreationWindow : Window
    {
        #region Constructor(s) and Properties
        /// <summary>
        /// The order of steps matters. BuildHierarchyTables must fill _setupLevelDataList before
        /// InitialiseComboBoxesData reads the level count and StartingLevelIndex. That property
        /// caches its value on first read, so reading it from an empty list would fix it at 1. The
        /// path data and protocol come from AutoDiscoveryPathsWindow rather than from parameters,
        /// so that window must have set them first.
        /// </summary>
        public AutoDiscoverySetupCreationWindow()
        {
            InitializeComponent();

            _pathDataList = AutoDiscoveryPathsWindow.PathData;
            _protocol = AutoDiscoveryPathsWindow.ProtocolType.Value;

            BuildHierarchyTables();

            InitialiseRadioButtons();
            InitialiseComboBoxesToggle();
            InitialiseComboBoxesData();

            CreateFilingPreviewDataTable();

            EnableOtherSettingsSection();

            // Off at start. Only ValidateSetup turns it back on, and only when it finds no issues.
            SaveTestButton.IsEnabled = false;

            SetupBuilderLogger.Instance.Log("Initialise AutoDiscoverySetupCreationWindow", string.Empty);
        }

        /// <summary>
        /// Gives the first level from which descriptions may be chosen; it is computed on first
        /// read and cached in _startingLevelIndex. Both protocols scan from the last level down to
        /// level 1 and stop at the first unnamed level, starting there. The file-system scan also
        /// stops at the first non-folder level and starts one after it. Example: levels
        /// Consolidation, Directory, Folder "A", Folder "" and Folder "X" give 3, because level 4
        /// is a named folder and level 3 is unnamed. Levels Consolidation, Directory, Folder "A"
        /// and Folder "B" reach the Directory at level 1 and give 2.
        /// </summary>
        public int StartingLevelIndex
        {
            get
            {
                if (!_startingLevelIndex.HasValue)
                {
                    _startingLevelIndex = 0;

                    if (_protocol == Protocol.FileSystem)
                    {
                        for (int i = _setupLevelDataList.Count - 1; i > 0; i--)
                        {
                            if (string.IsNullOrEmpty(_setupLevelDataList[i].Name))
                            {
                                _startingLevelIndex = i;

                                break;
                            }
                            else if (_setupLevelDataList[i].Type != SetupLevelType.Folder)
                            {
                                _startingLevelIndex = i + 1;

                                break;
                            }
                        }
                    }
                    else if (_protocol == Protocol.SharePoint)
                    {
                        for (int i = _setupLevelDataList.Count - 1; i > 0; i--)
                        {
                            if (string.IsNullOrEmpty(_setupLevelDataList[i].Name))
                            {
                                _startingLevelIndex = i;

                                break;
                            }
                        }
                    }
                }

                // Level 0 is never a start. When no level stopped the scan, for example when all
                // SharePoint levels are named, the index becomes 1.
                if (_startingLevelIndex == 0)
                {
                    _startingLevelIndex = 1;
                }

                return _startingLevelIndex.Value;
            }
        }

        /// <summary>
        /// Holds the level whose grid the user last clicked, set by DataGrid_SelectionChanged; the
        /// setter stores only a value that differs from the current one.
        /// </summary>
        public SetupLevelData SelectedSetupLevel
        {
            get => _selectedSetupLevel;
            set
            {
                if (_selectedSetupLevel != value)
                {
                    _selectedSetupLevel = value;
                }
            }
        }
        #endregion

        #region Fields and Methods
        /// <summary>
        /// Placeholder that ResetDescriptionComboBox keeps as the first item of every level combo
        /// box; the drop-down handlers map it to index 0, meaning no level chosen.
        /// </summary>
        private const string DefaultComboBoxText = "Please select an item...";

        /// <summary>
        /// Read once in the constructor. It picks the column headers, the first level offered for a
        /// collection, the StartingLevelIndex rule, whether Other Settings shows, the directory
        /// check in ValidateSetup, the output folder and the window opened after saving.
        /// </summary>
        private readonly Protocol _protocol;

        /// <summary>
        /// Holds one inner list per discovered path, with one (name, type) tuple per level, level 0
        /// first.
        /// </summary>
        private readonly List<List<Tuple<string, SetupLevelType>>> _pathDataList = new List<List<Tuple<string, SetupLevelType>>>();
        /// <summary>
        /// Holds one SetupLevelData per level, taken from the first path; the list index is the
        /// level number used in Column{N} grid names and "Level N" combo items. Later code indexes
        /// each level's RowData by path number, so RowData[p] is that level's value in path p.
        /// </summary>
        private readonly List<SetupLevelData> _setupLevelDataList = new List<SetupLevelData>();

        /// <summary>
        /// Level numbers picked in the four level combo boxes. 0 means none, since no combo box
        /// ever offers level 0.
        /// </summary>
        private int _collectionLevelSelectedIndex;
        private int _primaryDescriptionSelectedIndex;
        private int _additionalDescription1SelectedIndex;
        private int _additionalDescription2SelectedIndex;
        /// <summary>
        /// Values from the Other Settings combo boxes, which BuildSetup copies onto level flags.
        /// </summary>
        private bool _hasSearchOnlyCollections;
        private bool _hasUnloadedCollections;
        private bool _discoverOnlyFollowedSites;

        /// <summary>
        /// Cache for StartingLevelIndex; null until the first read.
        /// </summary>
        private int? _startingLevelIndex;

        /// <summary>
        /// Setup text that BuildSetup rebuilds from scratch on every change and that
        /// WriteDataToTextFile writes to the file unchanged.
        /// </summary>
        private string pattern = string.Empty;

        private SetupLevelData _selectedSetupLevel;

        #region Basic Curation - Tables
        /// <summary>
        /// Walks every level of every path. The first path creates one DataGrid per level and the
        /// SetupLevelData list, linking each level to its neighbours. Later paths add their value
        /// to the existing levels, and every path appends one row to each of its level grids.
        /// Indexing by column relies on no later path having more levels than the first, because
        /// for deeper levels neither the grid nor the list entry exists.
        /// </summary>
        private void BuildHierarchyTables()
        {
            for (int pathIndex = 0; pathIndex < _pathDataList.Count; pathIndex++)
            {
                var pathData = _pathDataList[pathIndex];
                for (int columnIndex = 0; columnIndex < pathData.Count; columnIndex++)
                {
                    if (pathIndex == 0)
                    {
                        // Grids are created only while reading the first path, so the type shown
                        // in each header comes from that path.
                        CreateDataTables(columnIndex, pathData[columnIndex].Item2);
                    }

                    // A fresh object is made on every call. Only the first path's object is kept
                    // in _setupLevelDataList; the objects for other paths live only as grid rows.
                    SetupLevelData dataTable = SetRowDataToTable(columnIndex, pathData[columnIndex].Item2, pathData[columnIndex].Item1);

                    if (pathIndex == 0)
                    {
                        dataTable.Name = pathData[columnIndex].Item1;

                        _setupLevelDataList.Add(dataTable);
                        try
                        {
                            // At column 0 the index -1 is out of range, and the empty catch
                            // swallows the exception, so level 0 gets no previous level.
                            dataTable.PreviousSetupLevel = _setupLevelDataList[columnIndex - 1];
                        }
                        catch { }

                        try
                        {
                            // Same guard: at column 0 there is no earlier level to link forward to
                            // this one.
                            _setupLevelDataList[columnIndex - 1].NextSetupLevel = dataTable;
                        }
                        catch { }
                    }
                    else
                    {
                        // Later paths only add their value at this level to the level's row data.
                        _setupLevelDataList[columnIndex].AddRowData(pathData[columnIndex].Item1);
                    }

                    if (columnIndex == pathData.Count - 1)
                    {
                        // The last level of each path is flagged as target. Paths of different
                        // lengths can therefore flag more than one level, which ValidateSetup
                        // reports.
                        _setupLevelDataList[columnIndex].IsTargetLevel = true;
                    }

                    // A folder level keeps its name only while every path agrees on it. Example:
                    // for paths ending in Clients\A and Clients\B, the Clients level keeps its
                    // name. The level holding A and B gets an empty Name, which BuildSetup writes
                    // as a bare Folder and StartingLevelIndex treats as a start point.
                    if (pathIndex > 0 && dataTable.Type == SetupLevelType.Folder)
                    {
                        if (_setupLevelDataList[columnIndex].Name != pathData[columnIndex].Item1)
                        {
                            _setupLevelDataList[columnIndex].Name = string.Empty;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the grid for one level to HierarchyTable, in row 1 and in the grid column equal to
        /// the level number. Each call adds three more row definitions and one column definition,
        /// so rows pile up per level while only row 1 holds grids. Each grid shows one read-only,
        /// unsorted text column bound to RowData[0] of every row's SetupLevelData.
        /// </summary>
        private void CreateDataTables(int columnIndex, SetupLevelType type)
        {
            HierarchyTable.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            HierarchyTable.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            HierarchyTable.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            HierarchyTable.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });

            // Name lets FindName locate the grid as Column{N}; Tag holds the level number, which
            // DataGrid_SelectionChanged and GetRowData read back.
            var dataTable = new DataGrid
            {
                Name = $"Column{columnIndex}",
                HeadersVisibility = DataGridHeadersVisibility.Column,
                GridLinesVisibility = DataGridGridLinesVisibility.Horizontal,
                RowHeaderWidth = 0,
                AutoGenerateColumns = false,
                IsReadOnly = true,
                SelectionMode = DataGridSelectionMode.Extended,
                CanUserSortColumns = false,
                Tag = columnIndex
            };

            dataTable.SelectionChanged += DataGrid_SelectionChanged;

            if (columnIndex == 0)
            {
                // Level 0's column is hidden; the collection name text box writes into level 0
                // instead.
                dataTable.Visibility = Visibility.Hidden;
            }

            var dataTableColumn = new DataGridTextColumn();
            // File-system levels may be Consolidation, Directory or Folder; other protocols allow
            // Consolidation, Site, DocLib or Folder. Any other type throws, which aborts
            // BuildHierarchyTables and with it the constructor.
            if (_protocol == Protocol.FileSystem)
            {
                switch (type)
                {
                    case SetupLevelType.Consolidation:
                        dataTableColumn.Header = $"Level {columnIndex} (Consolidation)";
                        dataTableColumn.Binding = new Binding("RowData[0]");
                        dataTable.Columns.Add(dataTableColumn);
                        break;
                    case SetupLevelType.Directory:
                        dataTableColumn.Header = $"Level {columnIndex} (Directory)";
                        dataTableColumn.Binding = new Binding("RowData[0]");
                        dataTable.Columns.Add(dataTableColumn);
                        break;
                    case SetupLevelType.Folder:
                        dataTableColumn.Header = $"Level {columnIndex} (Folder)";
                        dataTableColumn.Binding = new Binding("RowData[0]");
                        dataTable.Columns.Add(dataTableColumn);
                        break;
                    default:
                        throw new Exception("Unknown SetupLevelType is found");
                }
            }
            else
            {
                switch (type)
                {
                    case SetupLevelType.Consolidation:
                        dataTableColumn.Header = $"Level {columnIndex} (Consolidation)";
                        dataTableColumn.Binding = new Binding("RowData[0]");
                        dataTable.Columns.Add(dataTableColumn);
                        break;
                    case SetupLevelType.Site:
                        dataTableColumn.Header = $"Level {columnIndex} (Site)";
                        dataTableColumn.Binding = new Binding("RowData[0]");
                        dataTable.Columns.Add(dataTableColumn);
                        break;
                    case SetupLevelType.DocLib:
                        dataTableColumn.Header = $"Level {columnIndex} (Doc Lib)";
                        dataTableColumn.Binding = new Binding("RowData[0]");
                        dataTable.Columns.Add(dataTableColumn);
                        break;
                    case SetupLevelType.Folder:
                        dataTableColumn.Header = $"Level {columnIndex} (Folder)";
                        dataTableColumn.Binding = new Binding("RowData[0]");
                        dataTable.Columns.Add(dataTableColumn);
                        break;
                    default:
                        throw new Exception("Unknown SetupLevelType is found");
                }
            }

            Grid.SetRow(dataTable, 1);
            Grid.SetColumn(dataTable, columnIndex);

            // Registering the name in this window's name scope lets the FindName lookups in
            // SetRowDataToTable and GetRowData find grids that were built in code.
            RegisterName(dataTable.Name, dataTable);
            HierarchyTable.Children.Add(dataTable);
        }

        /// <summary>
        /// Clicking a row in any level grid selects that level and then every cell of the grid, so
        /// the whole column is highlighted rather than a single path.
        /// </summary>
        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DataGrid dataGrid = (DataGrid)sender;
            if (dataGrid.Tag != null)
            {
                int index = int.Parse(dataGrid.Tag.ToString());

                SelectedSetupLevel = _setupLevelDataList[index];

                dataGrid.SelectAllCells();
            }
        }

        /// <summary>
        /// Creates the SetupLevelData for one path at one level and appends it as a row of that
        /// level's grid. The grid must already exist, so CreateDataTables for this column must have
        /// run while reading the first path.
        /// </summary>
        private SetupLevelData SetRowDataToTable(int columnIndex, SetupLevelType type, string rowData)
        {
            var dataTable = new SetupLevelData(columnIndex, type, rowData);

            DataGrid gridToAppend = (DataGrid)FindName($"Column{columnIndex}");
            gridToAppend.Items.Add(dataTable);

            return dataTable;
        }
        #endregion

        #region Basic Curation - RadioButton Selections
        /// <summary>
        /// Basic and Advanced are kept exclusive by hand: checking one unchecks the other and swaps
        /// which grid is visible.
        /// </summary>
        private void BasicRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            AdvancedRadioButton.IsChecked = false;
            BasicWindowGrid.Visibility = Visibility.Visible;
            AdvancedWindowGrid.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Mirror of BasicRadioButton_Checked.
        /// </summary>
        private void AdvancedRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            BasicRadioButton.IsChecked = false;
            BasicWindowGrid.Visibility = Visibility.Hidden;
            AdvancedWindowGrid.Visibility = Visibility.Visible;
        }
        #endregion

        #region Basic Curation - Description Radio Buttons
        /// <summary>
        /// Marks the level picked in the matching additional slot as a prefix part. BuildSetup
        /// writes such a level as [DP], and UpdateFilingPreviewTable places it before the
        /// description.
        /// </summary>
        private void AdditionalDescriptionPrefix_RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            var radioButton = (RadioButton)sender;
            int selectedIndex;

            // The sender's name decides the slot: button 1 maps to the first additional
            // description, and any other sender maps to the second.
            if (string.Equals(radioButton.Name, "AdditionalDescriptionPrefixRadioButton1", StringComparison.OrdinalIgnoreCase))
            {
                selectedIndex = _additionalDescription1SelectedIndex;
            }
            else
            {
                selectedIndex = _additionalDescription2SelectedIndex;
            }

            // With no level picked (0), nothing is flagged, but the preview and the pattern still
            // refresh.
            if (selectedIndex > 0)
            {
                _setupLevelDataList[selectedIndex].IsDescriptionPartPrefix = true;
                _setupLevelDataList[selectedIndex].IsDescriptionPartLevel = true;
            }

            // The preview runs before the rebuild because UpdateFilingPreviewTable sets level 0's
            // Name from the collection text, and BuildSetup reads that name. Each handler that
            // changes a level choice keeps this order.
            UpdateFilingPreviewTable();

            OnSetupLevelDataChange();
        }

        /// <summary>
        /// Counterpart of the prefix handler: the chosen level becomes a suffix part, written as
        /// [DS] and appended after the description.
        /// </summary>
        private void AdditionalDescriptionSuffix_RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            var radioButton = (RadioButton)sender;
            int selectedIndex;

            if (string.Equals(radioButton.Name, "AdditionalDescriptionSuffixRadioButton1", StringComparison.OrdinalIgnoreCase))
            {
                selectedIndex = _additionalDescription1SelectedIndex;
            }
            else
            {
                selectedIndex = _additionalDescription2SelectedIndex;
            }

            if (selectedIndex > 0)
            {
                _setupLevelDataList[selectedIndex].IsDescriptionPartPrefix = false;
                _setupLevelDataList[selectedIndex].IsDescriptionPartLevel = true;
            }

            UpdateFilingPreviewTable();

            OnSetupLevelDataChange();
        }
        #endregion

        #region Basic Curation - ComboBox
        /// <summary>
        /// Sets the defaults: basic mode, the collection taken from a typed name, and both
        /// additional descriptions as suffixes.
        /// </summary>
        private void InitialiseRadioButtons()
        {
            BasicRadioButton.IsChecked = true;
            AdvancedRadioButton.IsChecked = false;

            NameCollectionRadioButton.IsChecked = true;
            LevelCollectionRadioButton.IsChecked = false;

            AdditionalDescriptionPrefixRadioButton1.IsChecked = false;
            AdditionalDescriptionSuffixRadioButton1.IsChecked = true;

            AdditionalDescriptionPrefixRadioButton2.IsChecked = false;
            AdditionalDescriptionSuffixRadioButton2.IsChecked = true;
        }

        /// <summary>
        /// Description sections start disabled. UpdateNextDescriptionComboBox enables them once a
        /// collection name or level gives them something to follow.
        /// </summary>
        private void InitialiseComboBoxesToggle()
        {
            LevelCollectionComboBox.IsEnabled = false;
            PrimaryDescriptionGrid.IsEnabled = false;
            AdditionalDescriptionGrid1.IsEnabled = false;
            AdditionalDescriptionGrid2.IsEnabled = false;
        }

        /// <summary>
        /// Fills the collection level list and the first primary description list. Example: a
        /// file-system setup with five levels (0 to 4) offers Level 2 and Level 3 as collection
        /// levels. The last level is never offered as a collection because it is the target.
        /// </summary>
        private void InitialiseComboBoxesData()
        {
            ResetDescriptionComboBox(LevelCollectionComboBox);
            ResetDescriptionComboBox(PrimaryDescriptionComboBox);
            ResetDescriptionComboBox(AdditionalDescriptionComboBox1);
            ResetDescriptionComboBox(AdditionalDescriptionComboBox2);

            // File-system collection choices start at level 2; other protocols start at level 1.
            int initialLevel = _protocol == Protocol.FileSystem ? 2 : 1;
            // With exactly three file-system levels the collection list would be empty, so
            // choosing a collection level is disabled altogether.
            if (_protocol == Protocol.FileSystem && initialLevel == _setupLevelDataList.Count - 1)
            {
                LevelCollectionRadioButton.IsEnabled = false;
                LevelCollectionComboBox.IsEnabled = false;
            }
            for (int i = initialLevel; i < _setupLevelDataList.Count - 1; i++)
            {
                LevelCollectionComboBox.Items.Add($"Level {i}");
            }

            // Primary descriptions run from the larger of initialLevel and StartingLevelIndex up
            // to and including the last level.
            for (int i = initialLevel; i < _setupLevelDataList.Count; i++)
            {
                if (i >= StartingLevelIndex)
                {
                    PrimaryDescriptionComboBox.Items.Add($"Level {i}");
                }
            }
        }

        /// <summary>
        /// Switches to a typed collection name. Without a name, all description sections are
        /// cleared and disabled. With one, the primary list is rebuilt from StartingLevelIndex and
        /// the earlier primary pick is restored, while the additional combo boxes are left as they
        /// are.
        /// </summary>
        private void NameCollectionRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            LevelCollectionRadioButton.IsChecked = false;
            LevelCollectionComboBox.IsEnabled = false;

            if (string.IsNullOrEmpty(NameCollectionText.Text))
            {
                ResetDescriptionComboBox(PrimaryDescriptionComboBox, PrimaryDescriptionGrid);
                _primaryDescriptionSelectedIndex = 0;

                ResetDescriptionComboBox(AdditionalDescriptionComboBox1, AdditionalDescriptionGrid1);
                _additionalDescription1SelectedIndex = 0;

                ResetDescriptionComboBox(AdditionalDescriptionComboBox2, AdditionalDescriptionGrid2);
                _additionalDescription2SelectedIndex = 0;
            }
            else
            {
                ResetDescriptionComboBox(PrimaryDescriptionComboBox);
                UpdateNextDescriptionComboBox(StartingLevelIndex - 1, PrimaryDescriptionComboBox, PrimaryDescriptionGrid);

                if (_primaryDescriptionSelectedIndex > 0)
                {
                    PrimaryDescriptionComboBox.SelectedItem = $"Level {_primaryDescriptionSelectedIndex}";
                }
            }

            UpdateFilingPreviewTable();

            OnSetupLevelDataChange();
        }

        /// <summary>
        /// Switches to a collection level. With no level picked, everything below it is cleared.
        /// Otherwise the primary list is rebuilt to start after the collection level and the
        /// previous primary pick is restored.
        /// </summary>
        private void LevelCollectionRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            NameCollectionRadioButton.IsChecked = false;
            LevelCollectionComboBox.IsEnabled = true;

            if (_collectionLevelSelectedIndex == 0)
            {
                ResetDescriptionComboBox(PrimaryDescriptionComboBox, PrimaryDescriptionGrid);
                _primaryDescriptionSelectedIndex = 0;

                ResetDescriptionComboBox(AdditionalDescriptionComboBox1, AdditionalDescriptionGrid1);
                _additionalDescription1SelectedIndex = 0;

                ResetDescriptionComboBox(AdditionalDescriptionComboBox2, AdditionalDescriptionGrid2);
                _additionalDescription2SelectedIndex = 0;
            }
            else
            {
                // The primary list starts after the later of the collection level and
                // StartingLevelIndex - 1. Example: with StartingLevelIndex 3, collection Level 2
                // gives position 2 and options from Level 3, while collection Level 4 gives
                // position 4 and options from Level 5.
                int position = StartingLevelIndex > _collectionLevelSelectedIndex ? StartingLevelIndex - 1 : _collectionLevelSelectedIndex;

                ResetDescriptionComboBox(PrimaryDescriptionComboBox);
                UpdateNextDescriptionComboBox(position, PrimaryDescriptionComboBox, PrimaryDescriptionGrid);

                if (_primaryDescriptionSelectedIndex > 0)
                {
                    PrimaryDescriptionComboBox.SelectedItem = $"Level {_primaryDescriptionSelectedIndex}";
                }

                // No additional description can follow an unset primary or the last level, so the
                // first additional combo box is emptied and disabled; the same check on the first
                // pick governs the second.
                if (_primaryDescriptionSelectedIndex == 0 || _primaryDescriptionSelectedIndex == _setupLevelDataList.Count - 1)
                {
                    ResetDescriptionComboBox(AdditionalDescriptionComboBox1, AdditionalDescriptionGrid1);
                }

                if (_additionalDescription1SelectedIndex == 0 || _additionalDescription1SelectedIndex == _setupLevelDataList.Count - 1)
                {
                    ResetDescriptionComboBox(AdditionalDescriptionComboBox2, AdditionalDescriptionGrid2);
                }
            }

            UpdateFilingPreviewTable();

            OnSetupLevelDataChange();
        }

        /// <summary>
        /// Rejects each typed character that is not an ASCII letter, digit or whitespace. The name
        /// ends up in the setup pattern, which uses | and / as separators, and in the saved file's
        /// name.
        /// </summary>
        private void NameCollectionText_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^a-zA-Z0-9\\s]");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void NameCollectionText_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            // A paste is cancelled as a whole if any of its characters fails the same test;
            // non-text data is passed through unchecked.
            if (e.DataObject.GetDataPresent(DataFormats.Text))
            {
                string text = e.DataObject.GetData(DataFormats.Text) as string;
                Regex regex = new Regex("[^a-zA-Z0-9\\s]");

                if (regex.IsMatch(text))
                {
                    e.CancelCommand();
                }
            }
        }

        /// <summary>
        /// Runs on every edit of the collection name. An empty box clears and disables all
        /// description sections. Otherwise the name is copied into level 0 for every path and the
        /// primary list is rebuilt from StartingLevelIndex.
        /// </summary>
        private void NameChanged_EventHandler(object sender, TextChangedEventArgs args)
        {
            var nameCollectionText = (TextBox)sender;
            if (string.IsNullOrEmpty(nameCollectionText.Text))
            {
                ResetDescriptionComboBox(PrimaryDescriptionComboBox, PrimaryDescriptionGrid);
                _primaryDescriptionSelectedIndex = 0;

                ResetDescriptionComboBox(AdditionalDescriptionComboBox1, AdditionalDescriptionGrid1);
                _additionalDescription1SelectedIndex = 0;

                ResetDescriptionComboBox(AdditionalDescriptionComboBox2, AdditionalDescriptionGrid2);
                _additionalDescription2SelectedIndex = 0;
            }
            else
            {
                PrimaryDescriptionGrid.IsEnabled = true;
                for (int pathIndex = 0; pathIndex < _pathDataList.Count; pathIndex++)
                {
                    _setupLevelDataList[0].RowData[pathIndex] = nameCollectionText.Text;
                }

                ResetDescriptionComboBox(PrimaryDescriptionComboBox);
                UpdateNextDescriptionComboBox(StartingLevelIndex - 1, PrimaryDescriptionComboBox, PrimaryDescriptionGrid);

                if (_primaryDescriptionSelectedIndex > 0)
                {
                    PrimaryDescriptionComboBox.SelectedItem = $"Level {_primaryDescriptionSelectedIndex}";
                }
            }

            // Typing a name switches the collection mode to the typed name, even if a collection
            // level was chosen before.
            NameCollectionRadioButton.IsChecked = true;
            LevelCollectionRadioButton.IsChecked = false;
            LevelCollectionComboBox.IsEnabled = false;

            UpdateFilingPreviewTable();

            OnSetupLevelDataChange();
        }

        /// <summary>
        /// Handles a new collection level choice. Closing the drop-down without changing the choice
        /// returns early, so nothing is reset.
        /// </summary>
        private void LevelCollectionComboBox_DropDownClosed(object sender, EventArgs e)
        {
            var selectedLevelCollection = LevelCollectionComboBox.SelectedValue.ToString();
            // Turns "Level 4" into 4 by taking the first run of digits; the placeholder becomes 0.
            var selectedCollectionIndex = string.Equals(selectedLevelCollection, DefaultComboBoxText) ? 0 : int.Parse(Regex.Match(selectedLevelCollection, @"\d+").Value);

            if (selectedCollectionIndex == _collectionLevelSelectedIndex)
            {
                return;
            }

            _collectionLevelSelectedIndex = selectedCollectionIndex;
            // Uses the same start rule as LevelCollectionRadioButton_Checked: the primary list
            // begins after the later of the collection level and StartingLevelIndex - 1.
            int position = StartingLevelIndex > _collectionLevelSelectedIndex ? StartingLevelIndex - 1 : _collectionLevelSelectedIndex;

            if (_collectionLevelSelectedIndex == 0)
            {
                ResetDescriptionComboBox(PrimaryDescriptionComboBox, PrimaryDescriptionGrid);
                _primaryDescriptionSelectedIndex = 0;

                ResetDescriptionComboBox(AdditionalDescriptionComboBox1, AdditionalDescriptionGrid1);
                _additionalDescription1SelectedIndex = 0;

                ResetDescriptionComboBox(AdditionalDescriptionComboBox2, AdditionalDescriptionGrid2);
                _additionalDescription2SelectedIndex = 0;
            }
            else if (_collectionLevelSelectedIndex < _primaryDescriptionSelectedIndex)
            {
                // The primary pick still lies after the new collection level, so it is kept and
                // selected again in the rebuilt list.
                ResetDescriptionComboBox(PrimaryDescriptionComboBox);
                UpdateNextDescriptionComboBox(position, PrimaryDescriptionComboBox, PrimaryDescriptionGrid);
                PrimaryDescriptionComboBox.SelectedItem = $"Level {_primaryDescriptionSelectedIndex}";
            }
            else if (_collectionLevelSelectedIndex >= _primaryDescriptionSelectedIndex)
            {
                // The primary pick is no longer after the collection level, or none was made. It
                // and both additional picks are cleared, and only the primary list is rebuilt.
                ResetDescriptionComboBox(PrimaryDescriptionComboBox);
                _primaryDescriptionSelectedIndex = 0;
                UpdateNextDescriptionComboBox(position, PrimaryDescriptionComboBox, PrimaryDescriptionGrid);

                ResetDescriptionComboBox(AdditionalDescriptionComboBox1, AdditionalDescriptionGrid1);
                _additionalDescription1SelectedIndex = 0;

                ResetDescriptionComboBox(AdditionalDescriptionComboBox2, AdditionalDescriptionGrid2);
                _additionalDescription2SelectedIndex = 0;
            }
            else
            {
                UpdateNextDescriptionComboBox(position, PrimaryDescriptionComboBox, PrimaryDescriptionGrid);
            }

            UpdateFilingPreviewTable();

            OnSetupLevelDataChange();
        }

        /// <summary>
        /// Handles a new primary description and flags the chosen level as the description. A level
        /// that was the description before keeps its flag here; RemoveTags in
        /// OnSetupLevelDataChange clears it once the level matches no current pick.
        /// </summary>
        private void PrimaryDescriptionComboBox_DropDownClosed(object sender, EventArgs e)
        {
            var selectedPrimaryDescription = PrimaryDescriptionComboBox.SelectedItem.ToString();
            var selectedPrimaryDescriptionIndex = string.Equals(selectedPrimaryDescription, DefaultComboBoxText) ? 0 : int.Parse(Regex.Match(selectedPrimaryDescription, @"\d+").Value);

            if (selectedPrimaryDescriptionIndex == _primaryDescriptionSelectedIndex)
            {
                return;
            }

            _primaryDescriptionSelectedIndex = selectedPrimaryDescriptionIndex;

            // Nothing can follow the placeholder or the last level, so both additional slots are
            // cleared and disabled.
            if (_primaryDescriptionSelectedIndex == 0 || _primaryDescriptionSelectedIndex == _setupLevelDataList.Count - 1)
            {
                ResetDescriptionComboBox(AdditionalDescriptionComboBox1, AdditionalDescriptionGrid1);
                _additionalDescription1SelectedIndex = 0;

                ResetDescriptionComboBox(AdditionalDescriptionComboBox2, AdditionalDescriptionGrid2);
                _additionalDescription2SelectedIndex = 0;

                // The last level may be the description. For the placeholder, index 0 addresses
                // level 0, whose description flag is cleared.
                if (_primaryDescriptionSelectedIndex == _setupLevelDataList.Count - 1)
                {
                    _setupLevelDataList[_primaryDescriptionSelectedIndex].IsDescriptionLevel = true;
                }
                else
                {
                    _setupLevelDataList[_primaryDescriptionSelectedIndex].IsDescriptionLevel = false;
                }
            }
            else if (_primaryDescriptionSelectedIndex < _additionalDescription1SelectedIndex)
            {
                // The first additional pick still comes after the new primary, so its list is
                // rebuilt from primary + 1 and the pick is kept.
                ResetDescriptionComboBox(AdditionalDescriptionComboBox1);
                UpdateNextDescriptionComboBox(_primaryDescriptionSelectedIndex, AdditionalDescriptionComboBox1, AdditionalDescriptionGrid1);
                AdditionalDescriptionComboBox1.SelectedItem = $"Level {_additionalDescription1SelectedIndex}";
                _setupLevelDataList[_primaryDescriptionSelectedIndex].IsDescriptionLevel = true;
            }
            else if (_primaryDescriptionSelectedIndex >= _additionalDescription1SelectedIndex)
            {
                // Otherwise the first additional pick would sit at or before the primary, or none
                // was made. It and the second pick are cleared, and the first list is rebuilt from
                // primary + 1.
                ResetDescriptionComboBox(AdditionalDescriptionComboBox1);
                _additionalDescription1SelectedIndex = 0;
                UpdateNextDescriptionComboBox(_primaryDescriptionSelectedIndex, AdditionalDescriptionComboBox1, AdditionalDescriptionGrid1);

                ResetDescriptionComboBox(AdditionalDescriptionComboBox2, AdditionalDescriptionGrid2);
                _additionalDescription2SelectedIndex = 0;
                _setupLevelDataList[_primaryDescriptionSelectedIndex].IsDescriptionLevel = true;
            }
            else
            {
                UpdateNextDescriptionComboBox(_primaryDescriptionSelectedIndex, AdditionalDescriptionComboBox1, AdditionalDescriptionGrid1);
                _setupLevelDataList[_primaryDescriptionSelectedIndex].IsDescriptionLevel = true;
            }

            UpdateFilingPreviewTable();

            OnSetupLevelDataChange();
        }

        /// <summary>
        /// Handles the first additional description, one step below the primary handler. The chosen
        /// level is a description part, so its description flag is cleared rather than set.
        /// </summary>
        private void AdditionalDescriptionComboBox1_DropDownClosed(object sender, EventArgs e)
        {
            var selectedAdditionalDescription = AdditionalDescriptionComboBox1.SelectedItem.ToString();
            var selectedAdditionalDescriptionIndex = string.Equals(selectedAdditionalDescription, DefaultComboBoxText) ? 0 : int.Parse(Regex.Match(selectedAdditionalDescription, @"\d+").Value);

            if (selectedAdditionalDescriptionIndex == _additionalDescription1SelectedIndex)
            {
                return;
            }

            _additionalDescription1SelectedIndex = selectedAdditionalDescriptionIndex;

            // The placeholder or the last level leaves nothing for the second slot, which is
            // cleared and disabled.
            if (_additionalDescription1SelectedIndex == 0 || _additionalDescription1SelectedIndex == _setupLevelDataList.Count - 1)
            {
                ResetDescriptionComboBox(AdditionalDescriptionComboBox2, AdditionalDescriptionGrid2);
                _additionalDescription2SelectedIndex = 0;
                _setupLevelDataList[_additionalDescription1SelectedIndex].IsDescriptionLevel = false;
            }
            else if (_additionalDescription1SelectedIndex < _additionalDescription2SelectedIndex)
            {
                // Keeps the second pick when it still follows the first, and rebuilds its list
                // from first + 1.
                ResetDescriptionComboBox(AdditionalDescriptionComboBox2);
                UpdateNextDescriptionComboBox(_additionalDescription1SelectedIndex, AdditionalDescriptionComboBox2, AdditionalDescriptionGrid2);
                AdditionalDescriptionComboBox2.SelectedItem = $"Level {_additionalDescription2SelectedIndex}";
                _setupLevelDataList[_additionalDescription1SelectedIndex].IsDescriptionLevel = false;
            }
            else if (_additionalDescription1SelectedIndex >= _additionalDescription2SelectedIndex)
            {
                ResetDescriptionComboBox(AdditionalDescriptionComboBox2);
                _additionalDescription2SelectedIndex = 0;
                UpdateNextDescriptionComboBox(_additionalDescription1SelectedIndex, AdditionalDescriptionComboBox2, AdditionalDescriptionGrid2);
                _setupLevelDataList[_additionalDescription1SelectedIndex].IsDescriptionLevel = false;
            }
            else
            {
                UpdateNextDescriptionComboBox(_additionalDescription1SelectedIndex, AdditionalDescriptionComboBox2, AdditionalDescriptionGrid2);
                _setupLevelDataList[_additionalDescription1SelectedIndex].IsDescriptionLevel = true;
            }

            // The part tags follow the first suffix button: checked gives a suffix part, unchecked
            // a prefix part.
            if (_additionalDescription1SelectedIndex > 0)
            {
                SetPrefixAndSuffixTags(AdditionalDescriptionSuffixRadioButton1, _additionalDescription1SelectedIndex);
            }

            UpdateFilingPreviewTable();

            OnSetupLevelDataChange();
        }

        /// <summary>
        /// Handles the second additional description. As the last slot, it only records the pick
        /// and sets its prefix or suffix tags from the second suffix button.
        /// </summary>
        private void AdditionalDescriptionComboBox2_DropDownClosed(object sender, EventArgs e)
        {
            var selectedAdditionalDescription = AdditionalDescriptionComboBox2.SelectedItem.ToString();
            var selectedAdditionalDescriptionIndex = string.Equals(selectedAdditionalDescription, DefaultComboBoxText) ? 0 : int.Parse(Regex.Match(selectedAdditionalDescription, @"\d+").Value);

            if (selectedAdditionalDescriptionIndex == _additionalDescription2SelectedIndex)
            {
                return;
            }

            _additionalDescription2SelectedIndex = selectedAdditionalDescriptionIndex;

            if (_additionalDescription2SelectedIndex > 0)
            {
                SetPrefixAndSuffixTags(AdditionalDescriptionSuffixRadioButton2, _additionalDescription2SelectedIndex);
            }

            UpdateFilingPreviewTable();

            OnSetupLevelDataChange();
        }

        /// <summary>
        /// Appends Level current+1 through the last level and enables the section. It does not
        /// clear the list, so callers reset the combo box first. Example: current 2 with six levels
        /// adds Level 3, Level 4 and Level 5.
        /// </summary>
        private void UpdateNextDescriptionComboBox(int currentComboBoxLevelIndex, ComboBox nextDescriptionComboxBox, Grid nextDescriptionStackPanel)
        {
            for (int i = currentComboBoxLevelIndex + 1; i < _setupLevelDataList.Count; i++)
            {
                nextDescriptionComboxBox.Items.Add($"Level {i}");
            }

            nextDescriptionStackPanel.IsEnabled = true;
        }

        /// <summary>
        /// Leaves only the placeholder, selected, so the drop-down handlers read 0 from it. When a
        /// grid is passed, that section is disabled too.
        /// </summary>
        private void ResetDescriptionComboBox(ComboBox descriptionComboBox, Grid stackPanel = null)
        {
            descriptionComboBox.Items.Clear();
            descriptionComboBox.Items.Add(DefaultComboBoxText);
            descriptionComboBox.SelectedIndex = 0;

            if (stackPanel != null)
            {
                stackPanel.IsEnabled = false;
            }
        }
        #endregion

        #region Basic Curation - Filing Preview
        /// <summary>
        /// Creates two fixed columns bound to PreviewLocation's Collection and Description, each
        /// 250 wide with wrapping text.
        /// </summary>
        private void CreateFilingPreviewDataTable()
        {
            var textBlockStyle = new Style(typeof(TextBlock));
            textBlockStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));

            var dataTableColumn1 = new DataGridTextColumn() { Header = "Collection", Binding = new Binding("Collection"), Width = 250, ElementStyle = textBlockStyle };
            var dataTableColumn2 = new DataGridTextColumn() { Header = "Description", Binding = new Binding("Description"), Width = 250, ElementStyle = textBlockStyle };

            FilingPreviewTable.Columns.Add(dataTableColumn1);
            FilingPreviewTable.Columns.Add(dataTableColumn2);
        }

        /// <summary>
        /// Rebuilds the preview with one row per path from the current picks. As a side effect it
        /// writes level 0's Name and row data: the typed name in name mode, or empty in level mode.
        /// BuildSetup and WriteDataToTextFile later read that name.
        /// </summary>
        private void UpdateFilingPreviewTable()
        {
            var previewLocations = new List<PreviewLocation>();

            for (int pathIndex = 0; pathIndex < _pathDataList.Count; pathIndex++)
            {
                var previewLocation = new PreviewLocation(string.Empty, string.Empty, null); // new instance for each iteration

                if (NameCollectionRadioButton.IsChecked == true)
                {
                    _setupLevelDataList[0].Name = NameCollectionText.Text;
                    _setupLevelDataList[0].RowData[pathIndex] = NameCollectionText.Text;

                    previewLocation.Collection = NameCollectionText.Text;
                }
                else if (LevelCollectionRadioButton.IsChecked == true)
                {
                    _setupLevelDataList[0].Name = string.Empty;
                    _setupLevelDataList[0].RowData[pathIndex] = string.Empty;

                    // With the placeholder selected the collection is blank; otherwise it is this
                    // path's value at the chosen level.
                    if (LevelCollectionComboBox.SelectedIndex != 0)
                    {
                        var rowData = GetRowData(_collectionLevelSelectedIndex);
                        previewLocation.Collection = rowData[pathIndex];
                    }
                    else
                    {
                        previewLocation.Collection = string.Empty;
                    }
                }

                // GetRowData returns an empty list for index 0, so an unset primary leaves the
                // description blank and skips both parts, and the second part is used only when
                // the first is set. Example: primary "Report", first part "Q1" as suffix and
                // second part "Finance" as prefix give "Finance - Report - Q1".
                var rowDataPrimary = GetRowData(_primaryDescriptionSelectedIndex);
                if (rowDataPrimary.Any())
                {
                    previewLocation.Description = rowDataPrimary[pathIndex];

                    var rowDataSecondaryFirst = GetRowData(_additionalDescription1SelectedIndex);
                    if (rowDataSecondaryFirst.Any())
                    {
                        if (AdditionalDescriptionPrefixRadioButton1.IsChecked == true)
                        {
                            previewLocation.Description = $"{rowDataSecondaryFirst[pathIndex]} - {previewLocation.Description}";
                        }
                        else if (AdditionalDescriptionSuffixRadioButton1.IsChecked == true)
                        {
                            previewLocation.Description += $" - {rowDataSecondaryFirst[pathIndex]}";
                        }

                        var rowDataSecondSecond = GetRowData(_additionalDescription2SelectedIndex);
                        if (rowDataSecondSecond.Any())
                        {
                            if (AdditionalDescriptionPrefixRadioButton2.IsChecked == true)
                            {
                                previewLocation.Description = $"{rowDataSecondSecond[pathIndex]} - {previewLocation.Description}";
                            }
                            else if (AdditionalDescriptionSuffixRadioButton2.IsChecked == true)
                            {
                                previewLocation.Description += $" - {rowDataSecondSecond[pathIndex]}";
                            }
                        }
                    }
                }
                else
                {
                    previewLocation.Description = string.Empty;
                }

                previewLocations.Add(previewLocation);
            }

            // A new list is assigned on each call, which replaces the grid's rows rather than
            // editing them.
            FilingPreviewTable.ItemsSource = previewLocations;
        }
        #endregion

        #region Other Settings
        /// <summary>
        /// Only non-file-system protocols show the Other Settings section, and the window height is
        /// set to fit: 690 without the section and 770 with it.
        /// </summary>
        private void EnableOtherSettingsSection()
        {
            if (_protocol == Protocol.FileSystem)
            {
                OtherSettingsGrid.Visibility = Visibility.Hidden;
                Height = 690;
            }
            else
            {
                OtherSettingsGrid.Visibility = Visibility.Visible;
                Height = 770;
            }
        }

        /// <summary>
        /// Any item other than the first turns search-only collections on.
        /// </summary>
        private void LocationUsageComboBox_DropDownClosed(object sender, EventArgs e)
        {
            if (LocationUsageComboBox.SelectedIndex == 0)
            {
                _hasSearchOnlyCollections = false;
            }
            else
            {
                _hasSearchOnlyCollections = true;
            }

            OnSetupLevelDataChange();
        }

        /// <summary>
        /// Any item other than the first turns unloaded collections on.
        /// </summary>
        private void CollectionVisibilityComboBox_DropDownClosed(object sender, EventArgs e)
        {
            if (CollectionVisibilityComboBox.SelectedIndex == 0)
            {
                _hasUnloadedCollections = false;
            }
            else
            {
                _hasUnloadedCollections = true;
            }

            OnSetupLevelDataChange();
        }

        /// <summary>
        /// Inverted from the other two: the first item turns followed-sites-only discovery on, and
        /// any other item turns it off.
        /// </summary>
        private void OnlyFollowedSitesComboBox_DropDownClosed(object sender, EventArgs e)
        {
            if (OnlyFollowedSitesComboBox.SelectedIndex == 0)
            {
                _discoverOnlyFollowedSites = true;
            }
            else
            {
                _discoverOnlyFollowedSites = false;
            }

            OnSetupLevelDataChange();
        }
        #endregion

        #region Validation
        /// <summary>
        /// Runs after every change. The order matters: BuildSetup sets flags on top of the state
        /// RemoveTags has cleared, and ValidateSetup counts the flags that BuildSetup leaves.
        /// </summary>
        private void OnSetupLevelDataChange()
        {
            RemoveTags();
            BuildSetup();
            ValidateSetup();
        }

        /// <summary>
        /// This runs before BuildSetup, so the collection tags are cleared on every level. Level 1
        /// is assumed to exist for the followed-sites flag.
        /// </summary>
        private void RemoveTags()
        {
            foreach (var setupLevelData in _setupLevelDataList)
            {
                setupLevelData.HasSearchOnlyCollections = false;
                setupLevelData.HasUnloadedCollections = false;
            }
            _setupLevelDataList[1].DiscoverOnlyFollowedSites = false;

            // The loop starts at 1, so level 0's collection and description flags are left as they
            // are here.
            for (int i = 1; i < _setupLevelDataList.Count; i++)
            {
                // Levels still chosen as descriptions keep their flags, because the combo box
                // handlers set those flags; the primary description drops the part flags left from
                // an earlier choice as an additional description.
                if (_primaryDescriptionSelectedIndex != i && _additionalDescription1SelectedIndex != i && _additionalDescription2SelectedIndex != i)
                {
                    _setupLevelDataList[i].IsCollectionLevel = false;
                    _setupLevelDataList[i].IsDescriptionLevel = false;
                    _setupLevelDataList[i].IsDescriptionPartLevel = false;
                    _setupLevelDataList[i].IsDescriptionPartPrefix = false;
                }
                else if (_primaryDescriptionSelectedIndex == i)
                {
                    _setupLevelDataList[i].IsDescriptionPartLevel = false;
                    _setupLevelDataList[i].IsDescriptionPartPrefix = false;
                }
            }
        }

        /// <summary>
        /// Marks the collection level and copies the Other Settings choices onto it. It then writes
        /// one segment per level, joined by " / ": the level type, its name, and tags in a fixed
        /// order (C, D, DP or DS, T, CI, P, URL, SO, U, F). Example: a Consolidation "Reports" in
        /// name mode, Site "Team", DocLib "Docs" and an unnamed target folder chosen as description
        /// give "Consolidation|Reports|[C] / Site|Team / DocLib|Docs / Folder|[D]|[T]".
        /// </summary>
        private void BuildSetup()
        {
            pattern = string.Empty;

            if (LevelCollectionRadioButton.IsChecked == true && _collectionLevelSelectedIndex > 0)
            {
                _setupLevelDataList[_collectionLevelSelectedIndex].IsCollectionLevel = true;
            }
            else
            {
                // In name mode, or with no level picked, the flag is cleared on the remembered
                // index, which may be 0. A named Consolidation level gets the flag back in the
                // loop below.
                _setupLevelDataList[_collectionLevelSelectedIndex].IsCollectionLevel = false;
            }

            // The search-only and unloaded tags go on the last picked collection level, or on
            // level 0 if none was ever picked, even in name mode.
            if (_hasSearchOnlyCollections)
            {
                _setupLevelDataList[_collectionLevelSelectedIndex].HasSearchOnlyCollections = true;
            }

            if (_hasUnloadedCollections)
            {
                _setupLevelDataList[_collectionLevelSelectedIndex].HasUnloadedCollections = true;
            }

            for (int i = 0; i < _setupLevelDataList.Count; i++)
            {
                if (_setupLevelDataList[i].Type == SetupLevelType.Consolidation)
                {
                    // In name mode, a Consolidation level writes its type and name and becomes the
                    // collection only when it is named. In level mode it writes no type or name
                    // and is never the collection.
                    if (NameCollectionRadioButton.IsChecked == true)
                    {
                        if (!string.IsNullOrEmpty(_setupLevelDataList[i].Name))
                        {
                            _setupLevelDataList[i].IsCollectionLevel = true;
                            pattern += $"Consolidation|{_setupLevelDataList[i].Name}";
                        }
                    }
                    else
                    {
                        _setupLevelDataList[i].IsCollectionLevel = false;
                    }
                }

                // Site, DocLib and Directory levels always write "Type|Name", even when the name
                // is empty; only Folder drops the name part when unnamed.
                if (_setupLevelDataList[i].Type == SetupLevelType.Site)
                {
                    pattern += $"Site|{_setupLevelDataList[i].Name}";

                    // Followed-sites-only discovery is tagged only on level 1, and only when that
                    // level is a Site.
                    if (i == 1 && _discoverOnlyFollowedSites)
                    {
                        _setupLevelDataList[i].DiscoverOnlyFollowedSites = true;
                    }
                }

                if (_setupLevelDataList[i].Type == SetupLevelType.DocLib)
                {
                    pattern += $"DocLib|{_setupLevelDataList[i].Name}";
                }

                if (_setupLevelDataList[i].Type == SetupLevelType.Directory)
                {
                    pattern += $"Directory|{_setupLevelDataList[i].Name}";
                }

                if (_setupLevelDataList[i].Type == SetupLevelType.Folder)
                {
                    // A folder name shared by every path is written with the folder; otherwise the
                    // level is a bare Folder.
                    pattern += string.IsNullOrEmpty(_setupLevelDataList[i].Name) ? "Folder" : $"Folder|{_setupLevelDataList[i].Name}";
                }

                if (_setupLevelDataList[i].IsCollectionLevel)
                {
                    pattern += $"|[C]";
                }

                if (_setupLevelDataList[i].IsDescriptionLevel)
                {
                    pattern += $"|[D]";
                }

                if (_setupLevelDataList[i].IsDescriptionPartPrefix && _setupLevelDataList[i].IsDescriptionPartLevel)
                {
                    pattern += $"|[DP]";
                }

                if (!_setupLevelDataList[i].IsDescriptionPartPrefix && _setupLevelDataList[i].IsDescriptionPartLevel)
                {
                    pattern += $"|[DS]";
                }

                if (_setupLevelDataList[i].IsTargetLevel)
                {
                    pattern += $"|[T]";
                }

                // The case-insensitive, partial name and partial URL flags, like the Ignore flag
                // read in ValidateSetup, are never assigned in this class; they are read as they
                // stand on each level.
                if (_setupLevelDataList[i].HasCaseInsensitiveName)
                {
                    pattern += $"|[CI]";
                }

                if (_setupLevelDataList[i].HasPartialNameMatch)
                {
                    pattern += $"|[P]";
                }

                if (_setupLevelDataList[i].HasPartialURLMatch)
                {
                    pattern += $"|[URL]";
                }

                if (_setupLevelDataList[i].HasSearchOnlyCollections)
                {
                    pattern += "|[SO]";
                }

                if (_setupLevelDataList[i].HasUnloadedCollections)
                {
                    pattern += "|[U]";
                }

                if (_setupLevelDataList[i].DiscoverOnlyFollowedSites)
                {
                    pattern += "|[F]";
                }

                pattern += " / ";
            }

            // Each segment ends in " / ". TrimStart drops a leading separator left when level 0
            // writes nothing, as a Consolidation level does in level mode, and Substring cuts the
            // final " / ".
            pattern = pattern.TrimStart(' ', '/');
            pattern = pattern.Substring(0, pattern.Length - 3);
        }

        /// <summary>
        /// Collects every rule broken by the current flags into one text, shows that text as a
        /// single list box entry, and enables saving only when the text is empty.
        /// </summary>
        private void ValidateSetup()
        {
            SetupIssueListBox.Items.Clear();

            string issues = string.Empty;

            // File-system only: the first Directory level, and no later one, must not end in a
            // colon or in two backslashes. A name like C: fails, and a name ending in one
            // backslash passes.
            if (_protocol == Protocol.FileSystem)
            {
                foreach (var setupLevelData in _setupLevelDataList)
                {
                    if (setupLevelData.Type == SetupLevelType.Directory)
                    {
                        if (setupLevelData.Name.EndsWith(":") || setupLevelData.Name.EndsWith(@"\\"))
                        {
                            issues += "Directory Level must end with a single backslash." + Environment.NewLine;
                        }

                        break;
                    }
                }
            }

            // Exactly one collection, one description and one target level are required.
            int collectionCount = 0;
            int descriptionCount = 0;
            int targetCount = 0;
            foreach (var setupLevelData in _setupLevelDataList)
            {
                if (setupLevelData.IsCollectionLevel)
                {
                    collectionCount++;
                }

                if (setupLevelData.IsDescriptionLevel)
                {
                    descriptionCount++;
                }

                if (setupLevelData.IsTargetLevel)
                {
                    targetCount++;
                }
            }

            if (collectionCount == 0)
            {
                issues += "Collection level not found" + Environment.NewLine;
            } else if (collectionCount > 1)
            {
                issues += "More than one Collection level found" + Environment.NewLine;
            }

            if (descriptionCount == 0)
            {
                issues += "Description level not found" + Environment.NewLine;
            } else if (descriptionCount > 1)
            {
                issues += "More than one Description level found" + Environment.NewLine;
            }

            if (targetCount == 0)
            {
                issues += "Target level not found" + Environment.NewLine;
            } else if (targetCount > 1)
            {
                issues += "More than one Target level found" + Environment.NewLine;
            }

            // Each index holds the last level carrying that flag, or 0 when no level does. A
            // missing collection together with a missing description therefore also triggers the
            // same-level rule below.
            int collectionLevelIndex = 0;
            int descriptionLevelIndex = 0;
            int targetLevelIndex = 0;
            for (int i = 0; i < _setupLevelDataList.Count; i++)
            {
                if (_setupLevelDataList[i].IsCollectionLevel)
                {
                    collectionLevelIndex = i;
                }

                if (_setupLevelDataList[i].IsDescriptionLevel)
                {
                    descriptionLevelIndex = i;
                }

                if (_setupLevelDataList[i].IsTargetLevel)
                {
                    targetLevelIndex = i;
                }
            }

            // The required order is collection before description, description at or before
            // target, and target at the last level.
            if (collectionLevelIndex == descriptionLevelIndex)
            {
                issues += "Collection and Description levels can't be the same" + Environment.NewLine;
            }

            if (collectionLevelIndex > descriptionLevelIndex)
            {
                issues += "Description level can't be before Collection level" + Environment.NewLine;
            }

            if (descriptionLevelIndex > targetLevelIndex)
            {
                issues += "Target level can't be before Description level" + Environment.NewLine;
            }

            if (targetLevelIndex != _setupLevelDataList.Count - 1)
            {
                issues += "Target level should be the last level in the setup" + Environment.NewLine;
            }

            // When the description is not the target, every level from StartingLevelIndex + 1 up
            // to the one before the last must be named, and the message is added once per unnamed
            // level. Example: with StartingLevelIndex 2, six levels and level 4 unnamed, levels 3
            // and 4 are checked and one message is added.
            if (descriptionLevelIndex != targetLevelIndex)
            {
                for (int i = StartingLevelIndex + 1; i < _setupLevelDataList.Count - 1; i++)
                {
                    if (string.IsNullOrWhiteSpace(_setupLevelDataList[i].Name))
                    {
                        issues += "All levels after the Description level must be named." + Environment.NewLine;
                    }
                }
            }

            if (descriptionLevelIndex != targetLevelIndex)
            {
                // Levels strictly between the description and the target must not use partial name
                // matching.
                for (int i = descriptionLevelIndex + 1; i < _setupLevelDataList.Count - 1; i++)
                {
                    if (_setupLevelDataList[i].HasPartialNameMatch)
                    {
                        issues += "Levels after the Description cannot be Partial." + Environment.NewLine;
                    }
                }
            }

            // Any level flagged as Ignore must carry a name.
            for (int i = 0; i < _setupLevelDataList.Count; i++)
            {
                if (_setupLevelDataList[i].Ignore && string.IsNullOrWhiteSpace(_setupLevelDataList[i].Name))
                {
                    issues += "Levels that contain Ignore tag [I] must be named." + Environment.NewLine;
                }
            }
            // Trim drops the trailing newline, so an empty result means no issues; the list box
            // still gets one entry, which is blank when every rule passes.
            issues = issues.Trim();

            SetupIssueListBox.Items.Add(issues);

            SaveTestButton.IsEnabled = string.IsNullOrEmpty(issues);
        }

        /// <summary>
        /// Suffix checked gives the [DS] tag. Otherwise the level is marked as a prefix
        /// description part, so BuildSetup writes [DP] for it.
        /// </summary>
        private void SetPrefixAndSuffixTags(RadioButton radioButton, int selectedIndex)
        {
            if (radioButton.IsChecked == true)
            {
                _setupLevelDataList[selectedIndex].IsDescriptionPartPrefix = false;
                _setupLevelDataList[selectedIndex].IsDescriptionPartLevel = true;
            }
            else
            {
                _setupLevelDataList[selectedIndex].IsDescriptionPartPrefix = true;
                _setupLevelDataList[selectedIndex].IsDescriptionPartLevel = true;
            }
        }
        #endregion

        #region Writing Data
        /// <summary>
        /// Writes the current pattern to a text file under the protocol's output folder, creating
        /// the Setups folder if needed, and returns the full path. The local pattern here is the
        /// folder path, while this.pattern is the setup text.
        /// </summary>
        private string WriteDataToTextFile()
        {
            var pattern = _protocol == Protocol.FileSystem ? $"{Globals.FileSystemOutputDirectory}\\Setups" : $"{Globals.SharePointOutputDirectory}\\Setups";
            if (!System.IO.Directory.Exists(pattern))
            {
                System.IO.Directory.CreateDirectory(pattern);

                SetupBuilderLogger.Instance.Log("Create Setups folder path", pattern);
            }

            string fileName;
            string destinationPath;

            // In name mode the file is named after the typed collection name, which
            // UpdateFilingPreviewTable copied into level 0.
            if (NameCollectionRadioButton.IsChecked == true)
            {
                fileName = _setupLevelDataList[0].Name + ".txt";
                destinationPath = System.IO.Path.Combine(pattern, fileName);
            }
            else
            {
                // In level mode, a collection level whose value differs between paths has no
                // single name, so the file gets a timestamp name of the form Setup
                // ddMMyyyy_HHmmss.txt. Otherwise it takes the level's Name.
                if (IsUnnamedCollectionLevel())
                {
                    var day = System.DateTime.Now.ToString("ddMMyyyy");
                    var time = System.DateTime.Now.ToString("HHmmss");

                    fileName = "Setup " + day + "_" + time + ".txt";
                }
                else
                {
                    fileName = _setupLevelDataList[_collectionLevelSelectedIndex].Name + ".txt";
                }

                destinationPath = System.IO.Path.Combine(pattern, fileName);
            }

            // An existing file with the same name is deleted first, so saving the same setup again
            // replaces it.
            if (System.IO.File.Exists(destinationPath))
            {
                System.IO.File.Delete(destinationPath);

                SetupBuilderLogger.Instance.Log("Overwrite file", destinationPath);
            }

            using (System.IO.StreamWriter file = System.IO.File.CreateText(destinationPath))
            {
                file.Write(this.pattern);
            }

            return destinationPath;
        }

        /// <summary>
        /// Returns true when any path's value at the collection level differs from the first
        /// path's. Example: values A, A and B give true, while a single path or identical values
        /// give false.
        /// </summary>
        private bool IsUnnamedCollectionLevel()
        {
            var setupLevelData = _setupLevelDataList[_collectionLevelSelectedIndex];

            for (int i = 0; i < setupLevelData.RowData.Count; i++)
            {
                if (setupLevelData.RowData[0] != setupLevelData.RowData[i])
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Looks up the level's grid by name and returns the RowData of the level its Tag points
        /// to, which is the list that level holds. Index 0 gives a new empty list, which callers
        /// read as no level chosen.
        /// </summary>
        private List<string> GetRowData(int levelIndex)
        {
            if (levelIndex != 0)
            {
                var index = int.Parse(((DataGrid)FindName($"Column{levelIndex}")).Tag.ToString());

                return _setupLevelDataList[index].RowData;
            }
            else
            {
                return new List<string>();
            }
        }
        #endregion
        #endregion

        #region Buttons
        /// <summary>
        /// Closes this window first, then writes the setup file, reports its name, and opens the
        /// matching protocol window modally on the file path. For a protocol other than these two,
        /// no window opens after the message.
        /// </summary>
        private void SaveAndTestButton_Click(object sender, RoutedEventArgs e)
        {
            Close();

            string filePath = WriteDataToTextFile();
            string fileName = System.IO.Path.GetFileName(filePath);

            MessageBox.Show($"{fileName} has been created.", "ValvaRo", MessageBoxButton.OK, MessageBoxImage.Information);

            if (_protocol == Protocol.FileSystem)
            {
                SetupBuilderLogger.Instance.Log("Successfully created FileSystem pattern setup file", fileName);

                var fileSystemWindow = new FileSystemWindow(filePath);
                
                fileSystemWindow.ShowDialog();
            }
            else if (_protocol == Protocol.SharePoint)
            {
                SetupBuilderLogger.Instance.Log("Successfully created SharePoint pattern setup file", fileName);

                var sharePointWindow = new SharePointWindow(false, filePath);
                
                sharePointWindow.ShowDialog();
            }
        }

        /// <summary>
        /// Logs the close, then closes without writing a file.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            SetupBuilderLogger.Instance.Log("Close AutoDiscoverySetupCreationWindow window", string.Empty);

            Close();
        }
        #endregion
    }
}
