namespace Pellenex.ValvaRo.Collections.Workflow.ViewModel
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Controls.Ribbon;
    using Pellenex.Diagnostics;
    using Pellenex.ValvaRo.Collections.Utilities;
    using Pellenex.ValvaRo.Collections.Utilities.Enums;
    using Pellenex.ValvaRo.Collections.Utilities.IO;
    using Pellenex.ValvaRo.Collections.Utilities.Locations;
    using Pellenex.ValvaRo.Collections.Utilities.Model;
    using Pellenex.Wpf.Behaviours;

    /// <summary>
    /// Edit Panel view model
    /// </summary>
    public class EditPanelViewModel : BindableObject
    {
        /// <summary>
        /// Selected Index
        /// </summary>
        private int selectedIndex;

        /// <summary>
        /// Search Term
        /// </summary>
        private string searchTerm;

        /// <summary>
        /// Replace Term
        /// </summary>
        private string replaceTerm;

        /// <summary>
        /// Show Found Only
        /// </summary>
        private bool showFoundOnly;

        /// <summary>
        /// Match Case
        /// </summary>
        private bool matchCase;

        /// <summary>
        /// Usage Selected Item
        /// </summary>
        private UsageTypeItem usageSelectedItem;

        /// <summary>
        /// Usage Items
        /// </summary>
        private UsageTypeItems usageItems;

        /// <summary>
        /// Is Focused
        /// </summary>
        private bool isFocused;

        /// <summary>
        /// Is Replace Enabled
        /// </summary>
        private bool isReplaceEnabled;

        /// <summary>
        /// Is Find Enabled
        /// </summary>
        private bool isFindEnabled;

        /// <summary>
        /// Is Filter Enabled
        /// </summary>
        private bool isFilterEnabled;

        /// <summary>
        /// Search Filter
        /// </summary>
        private string filter;

        /// <summary>
        /// Selected Item
        /// </summary>
        private Editor selectedItem;

        /// <summary>
        /// Data Grid
        /// </summary>
        private DataGrid dataGrid;

        /// <summary>
        /// Redo Undo
        /// </summary>
        private RedoUndo redoundo;

        /// <summary>
        /// Initializes a new instance of the <see cref="EditPanelViewModel" /> class.
        /// </summary>
        public EditPanelViewModel()
        {
            this.redoundo = new RedoUndo();
            this.Items = new ObservableCollection<Editor>();
            this.UsageItems = new UsageTypeItems();
            // The usage selector starts on All, so this constructor requires UsageTypeItems to
            // contain an All entry; First throws otherwise.
            this.UsageSelectedItem = this.UsageItems.First(e => e.UsageType == FilingLocationUsageType.All);
        }

        /// <summary>
        /// Add Location Event
        /// </summary>
        public event EditorEventHandler AddLocation;

        /// <summary>
        /// Add Locations Event
        /// </summary>
        public event EditorEventHandler AddLocations;

        /// <summary>
        /// Add SharePoint Location Event
        /// </summary>
        public event EditorEventHandler AddSharePointSubsiteLocation;

        /// <summary>
        /// Add Prefix Event
        /// </summary>
        public event EditorEventHandler AddPrefix;

        /// <summary>
        /// Add Suffix Event
        /// </summary>
        public event EditorEventHandler AddSuffix;

        /// <summary>
        /// Append and Create Event
        /// </summary>
        public event EditorEventHandler AppendAndCreate;

        /// <summary>
        /// Loaded Event
        /// </summary>
        public event EditorEventHandler Loaded;

        /// <summary>
        /// Click Event
        /// </summary>
        public event EditorEventHandler Click;

        /// <summary>
        /// Unloading Event
        /// </summary>
        public event EditorEventHandler UNLoading;

        /// <summary>
        /// Error Event
        /// </summary>
        public event EditorEventHandler Error;

        /// <summary>
        /// Clip Board Error Event
        /// </summary>
        public event EditorEventHandler ClipboardError;

        /// <summary>
        /// SaveAs Event
        /// </summary>
        public event EditorEventHandler SaveAs;

        /// <summary>
        /// Create Collection Event
        /// </summary>
        public event EditorEventHandler CreateCollection;

        /// <summary>
        /// Edited Event
        /// </summary>
        public event FilingLocationsEventHandler Edited;

        /// <summary>
        /// Duplicate Location found
        /// </summary>
        public event System.EventHandler<DuplicateLocationEventArgs> DuplicateFound;

        /// <summary>
        /// Sort Event
        /// </summary>
        public event System.EventHandler<SortInfoEventArgs> OnSort;

        /// <summary>
        /// Save Collection
        /// </summary>
        public event System.EventHandler<ItemEventArgs<object>> SaveOnExitWindow;

        /// <summary>
        /// Alert for reload
        /// </summary>
        public event EditorEventHandler ReloadAlert;

        /// <summary>
        /// Prevent Collection loading
        /// </summary>
        public event EditorEventHandler CollectionModifiedAfterLoad;

        /// <summary>
        /// Grid Loaded Event
        /// </summary>
        public event EditorEventHandler GridLoaded;

        /// <summary>
        /// Collections Dropped Event
        /// </summary>
        public event System.EventHandler<ItemEventArgs<object>> OnCollectionsDropped;

        /// <summary>
        /// Drop Event
        /// </summary>
        public event System.EventHandler<StringEventArgs> OnDrop;

        /// <summary>
        /// Gets the GridLoaded Command
        /// </summary>
        /// <value>
        /// The GridLoaded Command.
        /// </value>
        public ICommand GridLoadedCommand
        {
            get
            {
                return new RelayCommand<RoutedEventArgs>(parameter =>
                {
                    this.dataGrid = parameter.Source as DataGrid;
                    if (this.dataGrid != null)
                    {
                        // GridLoaded is raised only when the event source is a DataGrid; the
                        // captured grid is later passed to every editor built by Load.
                        this.RaiseEvent(this.GridLoaded, this);
                    }
                });
            }
        }

        /// <summary>
        /// Gets the CellEditEnding Command
        /// </summary>
        /// <value>
        /// The CellEditEnding Command.
        /// </value>
        public ICommand CellEndEditCommand
        {
            get
            {
                return new RelayCommand<DataGridCellEditEndingEventArgs>(parameter =>
                {
                    // The comparison runs only when edit ends because the user moved to a
                    // different row, that is, when the selected row is no longer the current one.
                    if (this.SelectedItem.TabItem.GridView.SelectedItem != this.SelectedItem.TabItem.GridView.CurrentItem)
                    {
                        // The edited text is read from the editing element's TextBox before the
                        // cell commits, so CompareText sees the new value together with the
                        // column's display position.
                        var textBox = VisualTreeFinder.FindChildControl<TextBox>(parameter.EditingElement).FirstOrDefault();
                        var text = textBox.Text;
                        var displayInfo = parameter.Column.DisplayIndex;
                        this.SelectedItem.TabItem.CompareText(text, displayInfo);
                    }
                });
            }
        }

        /// <summary>
        /// Gets the CurrentCellChanged Command
        /// </summary>
        /// <value>
        /// The CurrentCellChanged Command.
        /// </value>
        public ICommand CurrentCellChangedCommand
        {
            get
            {
                return new RelayCommand<object>(parameter =>
                {
                    // The undo entry is recorded only when the current cell stays on the selected
                    // row, the counterpart of CellEndEditCommand.
                    if (this.SelectedItem.TabItem.GridView.SelectedItem == this.SelectedItem.TabItem.GridView.CurrentItem)
                    {
                        var locations = new List<EditableFilingLocation>();
                        if (this.SelectedItem.TabItem.GridView.SelectedItem != null)
                        {
                          // A clone taken before CommitEdit keeps the pre-edit description and
                          // path, which is what the undo stack needs to restore.
                          var location = (this.SelectedItem.TabItem.GridView.SelectedItem as EditableFilingLocation).Clone();
                          locations.Add(location);
                          this.SelectedItem.TabItem.GridView.CommitEdit();
                          var item = this.SelectedItem.TabItem.GridView.SelectedItem as EditableFilingLocation;
                          if (item != null)
                          {
                              // Usage is reset only when the description or path actually changed,
                              // so simply moving between cells does not add an undo entry.
                              if (location.Description != item.Description || location.Path != item.Path)
                              {
                                  // A path with a searchable protocol becomes a Search location;
                                  // every other edited path becomes Filing, overwriting any usage
                                  // set earlier.
                                  if (!FilingLocations.IsSearchableProtocol(item.Path))
                                  {
                                      item.UsageType = FilingLocationUsageType.Filing;
                                  }
                                  else
                                  {
                                      item.UsageType = FilingLocationUsageType.Search;
                                  }

                                  // Any new edit marks UndoDone as false, which disables
                                  // RedoCommand until the next undo.
                                  this.SelectedItem.TabItem.UndoDone = false;
                                  this.SelectedItem.TabItem.RedoUndo.PushintoUndo(Actions.ReplaceCommand, locations);
                              }
                          }
                       }
                    }
                });
            }
        }

        /// <summary>
        /// Gets or sets the RedoUndoCommands.
        /// </summary>
        /// <value>
        /// The Redo Undo Commands.
        /// </value>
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
        /// Gets or sets a value indicating whether the field is focused or not
        /// </summary>
        /// <value>
        /// Focus Status.
        /// </value>
        public bool IsFocused
        {
            get
            {
                return this.isFocused;
            }

            set
            {
                this.isFocused = value;
                this.SetReplaceEnabled();
                this.SetIsFindEnabled();
                this.SetIsFilterEnabled();
                this.RaisePropertyChanged("IsFocused");
            }
        }

        /// <summary>
        /// Gets a value indicating whether the field is visible or not.
        /// </summary>
        /// <value>
        /// Visibility Status.
        /// </value>
        public bool Visible
        {
            get
            {
                return this.SelectedItem != null;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the field is Replace button is enabled or not
        /// </summary>
        /// <value>
        /// Replace Status.
        /// </value>
        public bool IsReplaceEnabled
        {
            get
            {
                return this.isReplaceEnabled;
            }

            set
            {
                this.isReplaceEnabled = value;
                this.RaisePropertyChanged("IsReplaceEnabled");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the field is Show Only found locations or not
        /// </summary>
        /// <value>
        /// ShowFoundOnly Status.
        /// </value>
        public bool ShowFoundOnly
        {
            get
            {
                return this.showFoundOnly;
            }

            set
            {
                this.showFoundOnly = value;
                // Toggling the option reruns the search with the current term; this throws if no
                // tab is selected.
                this.SelectedItem.StartSearch(this.searchTerm, this.ShowFoundOnly, this.MatchCase);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the field MatchCase is enabled or not
        /// </summary>
        /// <value>
        /// MatchCase Status.
        /// </value>
        public bool MatchCase
        {
            get
            {
                return this.matchCase;
            }

            set
            {
                this.matchCase = value;
                this.SelectedItem.StartSearch(this.searchTerm, this.ShowFoundOnly, this.MatchCase);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the field is Find button is enabled or not
        /// </summary>
        /// <value>
        /// Find Status.
        /// </value>
        public bool IsFindEnabled
        {
            get
            {
                return this.isFindEnabled;
            }

            set
            {
                this.isFindEnabled = value;
                this.RaisePropertyChanged("IsFindEnabled");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the field is Filter textbox is enabled or not
        /// </summary>
        /// <value>
        /// Filter Status.
        /// </value>
        public bool IsFilterEnabled
        {
            get
            {
                return this.isFilterEnabled;
            }

            set
            {
                this.isFilterEnabled = value;
                this.RaisePropertyChanged("IsFilterEnabled");
            }
        }

        /// <summary>
        /// Gets or sets the selected index.
        /// </summary>
        /// <value>
        /// The selected index.
        /// </value>
        public int SelectedIndex
        {
            get { return this.selectedIndex; }
            set { this.selectedIndex = value; this.RaisePropertyChanged("SelectedIndex"); }
        }

        /// <summary>
        /// Gets or sets the replace term.
        /// </summary>
        /// <value>
        /// The replace term.
        /// </value>
        public string ReplaceTerm
        {
            get { return this.replaceTerm; }
            set { this.replaceTerm = value; this.RaisePropertyChanged("ReplaceTerm"); }
        }

        /// <summary>
        /// Gets or sets the filter.
        /// </summary>
        /// <value>
        /// The filter.
        /// </value>
        public string Filter
        {
            get { return this.filter; }
            // Pending grid edits are committed before filtering so that rows are filtered on their
            // edited values; the filter and the search term disable each other through the enabled
            // flags.
            set { this.filter = value; this.CommitChangesInGrid(); this.SelectedItem.TabItem.RibbonFilter(this.filter); this.SetIsFilterEnabled(); this.SetIsFindEnabled(); this.RaisePropertyChanged("Filter"); }
        }

        /// <summary>
        /// Gets or sets the search term.
        /// </summary>
        /// <value>
        /// The search term.
        /// </value>
        public string SearchTerm
        {
            get
            {
                return this.searchTerm;
            }

            set
            {
                this.searchTerm = value;
                // The pending row edit is committed first so the search matches text the user has
                // just typed.
                this.CommitChangesInGrid();
                this.SelectedItem.StartSearch(this.searchTerm, this.ShowFoundOnly, this.MatchCase);
                this.SetReplaceEnabled();
                this.SetIsFilterEnabled();
                this.SetIsFindEnabled();
                this.RaisePropertyChanged("SearchTerm");
            }
        }

        /// <summary>
        /// Gets or sets the selected item.
        /// </summary>
        /// <value>
        /// The selected item.
        /// </value>
        public Editor SelectedItem
        {
            get
            {
                return this.selectedItem;
            }

            set
            {
                this.selectedItem = value;
                this.RaisePropertyChanged("SelectedItem");
                this.RaisePropertyChanged("Visible");
            }
        }

        /// <summary>
        /// Gets or sets the items.
        /// </summary>
        /// <value>
        /// The items.
        /// </value>
        public ObservableCollection<Editor> Items { get; set; }

        /// <summary>
        /// Gets or sets the location usage selected item.
        /// </summary>
        /// <value>
        /// The location usage selected item.
        /// </value>
        public UsageTypeItem UsageSelectedItem
        {
            get { return this.usageSelectedItem; }
            set { this.usageSelectedItem = value; this.RaisePropertyChanged("UsageSelectedItem"); }
        }

        /// <summary>
        /// Gets or sets the location usage items.
        /// </summary>
        /// <value>
        /// The location usage items.
        /// </value>
        public UsageTypeItems UsageItems
        {
            get { return this.usageItems; }
            set { this.usageItems = value; this.RaisePropertyChanged("UsageItems"); }
        }

        /// <summary>
        /// Gets the command to add the location.
        /// </summary>
        /// <value>
        /// The command to add the location.
        /// </value>
        public ICommand AddLocationCommand
        {
            get
            {
                return new RelayCommand<object>(
                    e => this.RaiseEvent(this.AddLocation, this.selectedItem),
                    e => { if (this.SelectedItem != null && this.SelectedItem.IsEditable && this.SelectedItem.TabItem.Items != null) { return true; } return false; });
            }
        }

        /// <summary>
        /// Gets the command to add the SharePoint subsite location.
        /// </summary>
        /// <value>
        /// The command to add the SharePoint subsite location.
        /// </value>
        public ICommand AddSharePointSubsiteLocationCommand
        {
            get
            {
                return new RelayCommand<object>(
                    e => this.RaiseEvent(this.AddSharePointSubsiteLocation, this.selectedItem),
                    e => this.SelectedItem != null && this.SelectedItem.IsEditable);
            }
        }

        /// <summary>
        /// Gets the command to add the locations.
        /// </summary>
        /// <value>
        /// The command to add the locations.
        /// </value>
        public ICommand AddLocationsCommand
        {
            get
            {
                return new RelayCommand<object>(
                    e =>
                    {
                        CollectionLogger.Instance.Log("Adding multiple locations in the collections");
                        this.RaiseEvent(this.AddLocations, this.selectedItem);
                    },
                    e => this.SelectedItem != null && this.SelectedItem.IsEditable);
            }
        }

        /// <summary>
        /// Gets the command to add the prefix.
        /// </summary>
        /// <value>
        /// The command to add the prefix.
        /// </value>
        public ICommand AddPrefixCommand
        {
            get
            {
                return new RelayCommand<object>(
                    e =>
                    {
                        CollectionLogger.Instance.Log("Adding prefix to the description");
                        this.RaiseEvent(this.AddPrefix, this.selectedItem);
                    },
                    e => this.IsFocused && this.SelectedItem != null && this.SelectedItem.TabItem.CanAddSuffixPrefix());
            }
        }

        /// <summary>
        /// Gets the command to append and create folders.
        /// </summary>
        /// <value>
        /// The command to append and create folders.
        /// </value>
        public ICommand AppendAndCreateCommand
        {
            get
            {
                return new RelayCommand<object>(
                    e =>
                    {
                        CollectionLogger.Instance.Log("Appending and creating folder(s)");
                        this.RaiseEvent(this.AppendAndCreate, this.selectedItem);
                    },
                    e => this.IsFocused && this.SelectedItem != null);
            }
        }

        /// <summary>
        /// Gets the command to add the suffix.
        /// </summary>
        /// <value>
        /// The command to add the suffix.
        /// </value>
        public ICommand AddSuffixCommand
        {
            get
            {
                return new RelayCommand<object>(
                    e =>
                    {
                      CollectionLogger.Instance.Log("Adding suffix to the description");
                      this.RaiseEvent(this.AddSuffix, this.selectedItem);
                    },
                    e => this.IsFocused && this.SelectedItem != null && this.SelectedItem.TabItem.CanAddSuffixPrefix());
            }
        }

        /// <summary>
        /// Gets the command to select all locations.
        /// </summary>
        /// <value>
        /// The command to select all locations.
        /// </value>
        public ICommand SelectAllCommand
        {
            get
            {
                return new RelayCommand<object>(
                    e => this.SelectedItem.TabItem.SelectAll(),
                    e => this.IsFocused && this.SelectedItem != null);
            }
        }

        /// <summary>
        /// Gets the command to cut locations.
        /// </summary>
        /// <value>
        /// The command to cut locations.
        /// </value>
        public ICommand CutCommand
        {
            get
            {
                return new RelayCommand<object>(
                    e =>
                    {
                        this.SelectedItem.TabItem.UndoDone = false;
                        var locations = new List<EditableFilingLocation>();
                        // The selection is captured before Cut removes the rows, since afterwards
                        // SelectedItems no longer holds them; the undo entry then records them as
                        // a delete.
                        locations = this.SelectedItem.TabItem.GridView.SelectedItems.Cast<EditableFilingLocation>().ToList();
                        this.selectedItem.TabItem.Cut();
                        this.SelectedItem.TabItem.RedoUndo.PushintoUndo(Actions.DeleteCommand, locations);
                    },
                    e => this.IsFocused && this.SelectedItem != null && this.SelectedItem.TabItem.CanCut());
            }
        }

        /// <summary>
        /// Gets the command to change the location usage.
        /// </summary>
        /// <value>
        /// The command to change the location usage.
        /// </value>
        public ICommand UsageChangedCommand
        {
            get
            {
                return new RelayCommand<RoutedPropertyChangedEventArgs<object>>(
                    this.UsageChanged,
                    e => this.SelectedItem != null && this.SelectedItem.TabItem != null && this.SelectedItem.TabItem.GridView != null);
            }
        }

        /// <summary>
        /// Gets the command to copy locations.
        /// </summary>
        /// <value>
        /// The command to copy locations.
        /// </value>
        public ICommand CopyCommand
        {
            get
            {
                return new RelayCommand<object>(
                    e => this.selectedItem.TabItem.Copy(),
                    e => this.IsFocused && this.SelectedItem != null && this.SelectedItem.TabItem.CanCopy());
            }
        }

        /// <summary>
        /// Gets the command to paste locations.
        /// </summary>
        /// <value>
        /// The command to paste locations.
        /// </value>
        public ICommand PasteCommand
        {
            get
            {
                return new RelayCommand<object>(
                    e => this.selectedItem.TabItem.Paste(),
                    e => this.IsFocused && this.SelectedItem != null && this.SelectedItem.TabItem.CanPaste());
            }
        }

        /// <summary>
        /// Gets the command to delete locations.
        /// </summary>
        /// <value>
        /// The command to delete locations.
        /// </value>
        public ICommand DeleteCommand
        {
            get
            {
                return new RelayCommand<object>(
                    e =>
                    {
                        this.selectedItem.TabItem.UndoDone = false;
                        var locations = new List<EditableFilingLocation>();
                        // The selection is captured before Delete for the same reason as in Cut,
                        // so the undo entry holds the removed locations.
                        locations = this.SelectedItem.TabItem.GridView.SelectedItems.Cast<EditableFilingLocation>().ToList();
                        this.selectedItem.TabItem.Delete();
                        this.SelectedItem.TabItem.RedoUndo.PushintoUndo(Actions.DeleteCommand, locations);
                    },
                    e => this.IsFocused && this.SelectedItem != null && this.SelectedItem.TabItem.CanDelete());
            }
        }

        /// <summary>
        /// Gets the command to explore location folder.
        /// </summary>
        /// <value>
        /// The command to explore location folder.
        /// </value>
        public ICommand ExploreFolderCommand
        {
            get
            {
                return new RelayCommand<object>(
                    e =>
                    {
                        var location = (EditableFilingLocation)this.SelectedItem.TabItem.GridView.SelectedItem;
                        this.SelectedItem.OpenFolder(location.Path);
                        CollectionLogger.Instance.Log("Explore location folder", location.Path);
                    },
                    e => this.IsFocused && this.SelectedItem != null && this.SelectedItem.TabItem.GridView != null && this.SelectedItem.TabItem.CanOpenFolder());
            }
        }

        /// <summary>
        /// Gets the command to edit the path.
        /// </summary>
        /// <value>
        /// The command to edit the path.
        /// </value>
        public ICommand EditPathCommand
        {
            get
            {
                return new RelayCommand<object>(
                    e => this.SelectedItem.TabItem.EditPath(),
                    e => this.IsFocused && this.SelectedItem != null && this.SelectedItem.TabItem.CanEditPath());
            }
        }

        /// <summary>
        /// Gets the command to edit the description.
        /// </summary>
        /// <value>
        /// The command to edit the description.
        /// </value>
        public ICommand EditDescriptionCommand
        {
            get
            {
                return new RelayCommand<object>(
                    e => this.SelectedItem.TabItem.EditDescription(),
                    e => this.IsFocused && this.SelectedItem != null && this.SelectedItem.TabItem.CanEditDescription());
            }
        }

        /// <summary>
        /// Gets the command to switch to UNC path.
        /// </summary>
        /// <value>
        /// The command to switch to UNC path.
        /// </value>
        public ICommand UNCPathCommand
        {
            get
            {
                return new RelayCommand<object>(
                    e => this.SelectedItem.TabItem.GetUNCPath(),
                    e => this.IsFocused && this.SelectedItem != null && this.SelectedItem.TabItem.CanEnableDriveButtons());
            }
        }

        /// <summary>
        /// Gets the command to switch to drive path.
        /// </summary>
        /// <value>
        /// The command to switch to drive path.
        /// </value>
        public ICommand DrivePathCommand
        {
            get
            {
                return new RelayCommand<object>(
                    e => this.SelectedItem.TabItem.GetDrivePath(),
                    e => this.IsFocused && this.SelectedItem != null && this.SelectedItem.TabItem.CanEnableDriveButtons());
            }
        }

        /// <summary>
        /// Gets the command to clear the search term.
        /// </summary>
        /// <value>
        /// The command to clear the search term.
        /// </value>
        public ICommand TextClearCommand
        {
            get
            {
                return new RelayCommand<object>(
                    e => this.SearchTerm = string.Empty);
            }
        }

        /// <summary>
        /// Gets the command to select next search result.
        /// </summary>
        /// <value>
        /// The command to select next search result.
        /// </value>
        public ICommand FindNextCommand
        {
            get
            {
                return new RelayCommand<object>(
                    e => this.SelectedItem.TabItem.FindNext(),
                    e => this.IsFocused && (this.SelectedItem != null && this.SelectedItem.TabItem.IsSearchFound));
            }
        }

        /// <summary>
        /// Gets the command to select previous search result.
        /// </summary>
        /// <value>
        /// The command to select previous search result.
        /// </value>
        public ICommand FindPreviousCommand
        {
            get
            {
                return new RelayCommand<object>(
                    e => this.SelectedItem.TabItem.FindPrevious(),
                    e => this.IsFocused && (this.SelectedItem != null && this.SelectedItem.TabItem.IsSearchFound));
            }
        }

        /// <summary>
        /// Gets the command to replace text in the search results.
        /// </summary>
        /// <value>
        /// The command to replace text in the search results.
        /// </value>
        public ICommand ReplaceCommand
        {
            get
            {
                return new RelayCommand<object>(
                    e => this.SelectedItem.TabItem.Replace(this.ReplaceTerm),
                    e => this.IsFocused && (this.SelectedItem != null && !string.IsNullOrEmpty(this.ReplaceTerm) && this.SelectedItem.IsEditable && this.SelectedItem.TabItem.IsSearchFound));
            }
        }

        /// <summary>
        /// Gets the command to replace all text in the search results.
        /// </summary>
        /// <value>
        /// The command to replace all text in the search results.
        /// </value>
        public ICommand ReplaceAllCommand
        {
            get
            {
                return new RelayCommand<object>(
                    e => this.SelectedItem.TabItem.ReplaceAll(this.ReplaceTerm),
                    e => this.IsFocused && (this.SelectedItem != null && !string.IsNullOrEmpty(this.ReplaceTerm) && this.SelectedItem.IsEditable && this.SelectedItem.TabItem.IsSearchFound));
            }
        }

        /// <summary>
        /// Gets the command to close the Edit panel.
        /// </summary>
        /// <value>
        /// The command to close the Edit panel.
        /// </value>
        public ICommand CloseCommand
        {
            get
            {
                return new RelayCommand<object>(
                    e =>
                    {
                        if (this.RaiseEvent(this.UNLoading, this.SelectedItem))
                        {
                            // The terms are cleared only when an UNLoading handler marks the event
                            // handled; otherwise the tab stays open and only the close is logged.
                            this.ReplaceTerm = this.Filter = string.Empty;
                            // SearchTerm is set while the tab is still selected, since its setter
                            // commits the grid and restarts the search on SelectedItem.
                            this.SearchTerm = string.Empty;
                            // The focus flag is cleared before unloading so the Replace, Find and
                            // Filter flags are recalculated as disabled.
                            this.IsFocused = false;
                            this.UnLoad(this.SelectedItem);
                        }

                        CollectionLogger.Instance.Log("Edit Panel closed");
                    },
                    e => this.SelectedItem != null);
            }
        }

        /// <summary>
        /// Gets the command to save as.
        /// </summary>
        /// <value>
        /// The command to save as.
        /// </value>
        public ICommand SaveAsCommand
        {
            get
            {
                return new RelayCommand<object>(
                    e =>
                    {
                        CollectionLogger.Instance.Log("Performing save as operation");
                        this.RaiseEvent(this.SaveAs, this.SelectedItem);
                    },
                    e => CollectionsWindowViewModel.AllowNewCollection && this.SelectedItem != null);
            }
        }

        /// <summary>
        /// Gets the command to clear filter.
        /// </summary>
        /// <value>
        /// The command to clear filter.
        /// </value>
        public ICommand ClearFilter
        {
            get
            {
                return new RelayCommand<object>(
                    e =>
                    {
                        this.Filter = string.Empty;
                        CollectionLogger.Instance.Log("Clear locations Filter");
                    });
            }
        }

        /// <summary>
        /// Undo the last make change.
        /// </summary>
        public ICommand UndoCommand
        {
            get
            {
                return new RelayCommand<object>(
                   e =>
                   {
                       this.SelectedItem.Undo();
                   },
                   e => this.SelectedItem != null && this
                   .SelectedItem.TabItem.RedoUndo.UndoCommands.Count != 0);
            }
        }

        /// <summary>
        /// Redo the last undo change
        /// </summary>
        public ICommand RedoCommand
        {
            get
            {
                return new RelayCommand<object>(
                   e =>
                   {
                       this.SelectedItem.Redo();
                   },
                   e => this.SelectedItem != null && this
                   .SelectedItem.TabItem.RedoUndo.RedoCommands.Count != 0 && this.SelectedItem.TabItem.UndoDone == true);
            }
        }

        /// <summary>
        /// Copies the selected locations to a new collection.
        /// </summary>
        /// <value>
        /// The command to to a new collection.
        /// </value>
        public ICommand CopyToNewCollection
        {
            get
            {
                return new RelayCommand<object>(
                    e =>
                    {
                        this.RaiseEvent(this.CreateCollection, this.SelectedItem);
                    },
                    e => this.SelectedItem != null && this.SelectedItem.TabItem.CanMoveToNewCollection());
            }
        }

        /// <summary>
        /// Determines whether the selected collection is edited or not.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if save is required; otherwise, <c>false</c>.
        /// </returns>
        public bool SaveRequired()
        {
            // A save is reported only while the panel is focused and the selected collection is
            // editable, even if it has unsaved edits.
            return this.IsFocused && this.SelectedItem != null && this.SelectedItem.IsEditable && this.SelectedItem.IsSaveRequired;
        }

        /// <summary>
        /// Saves the collection.
        /// </summary>
        public void Save()
        {
            this.SelectedItem.Save();
        }

        /// <summary>
        /// Changes the location usage selection form editor items.
        /// </summary>
        /// <param name="sender">The sender usage selection form editor items.</param>
        /// <param name="e">The event data.</param>
        public void ChangeUsageSelection(object sender, ItemEventArgs<object> e)
        {
            // If no usage item matches, UsageSelectedItem becomes null.
            this.UsageSelectedItem = this.UsageItems.FirstOrDefault(gitem => gitem.UsageType.Equals(e.Item));
        }

        /// <summary>
        /// Sets the is find enabled.
        /// </summary>
        public void SetIsFindEnabled()
        {
            // Find stays disabled while a filter is applied, and Filter stays disabled while a
            // search term is present, so only one of them is active at a time.
            this.IsFindEnabled = this.IsFocused && string.IsNullOrEmpty(this.Filter);
        }

        /// <summary>
        /// Sets the is filter enabled.
        /// </summary>
        public void SetIsFilterEnabled()
        {
            this.IsFilterEnabled = this.IsFocused && string.IsNullOrEmpty(this.SearchTerm);
        }

        /// <summary>
        /// Adds the specified collection file.
        /// </summary>
        /// <param name="collection">The collection file.</param>
        /// <param name="items">The items.</param>
        internal void Add(string collection, IEnumerable<EditableFilingLocation> items)
        {
            this.GetItem(collection).Add(items);
        }

        /// <summary>
        /// Loads the specified file.
        /// </summary>
        /// <param name="collectionItem">The collection item.</param>
        /// <param name="fileName">The file name.</param>
        /// <param name="collection">The collection.</param>
        /// <param name="selectedFilter">The selected Filter</param>
        internal void Load(CollectionPanelItem collectionItem, string fileName, string collection, Filter selectedFilter)
        {
            // The status fetch of the tab being left is stopped before switching; for a reopened
            // tab it is restarted only by the reload worker when the file is unchanged.
            if (this.SelectedItem != null)
            {
                this.SelectedItem.TabItem.StopFetchLocationStatus();
            }

            // Tabs are keyed by path, compared without regard to case, so opening the same file
            // again selects the existing tab rather than adding a second one.
            var tabItem = this.GetItem(fileName);
            if (tabItem == null)
            {
                var editor = Editor.Build(collectionItem, fileName, collection, selectedFilter);
                // The editor receives the grid captured by GridLoadedCommand, which is null if the
                // grid has not loaded yet.
                editor.DataGridView = this.dataGrid;
                var bWorker = new BackgroundWorker() { WorkerSupportsCancellation = true };
                bWorker.DoWork += new DoWorkEventHandler(this.Worker_DoWorkLoad);
                bWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.Worker_RunWorkerCompleted);
                // The worker starts before the editor's handlers are attached and before
                // editor.Load runs, so the timestamp read can overlap with loading the collection.
                bWorker.RunWorkerAsync(collectionItem);
                editor.Loaded += (e, i) => { this.RaiseEvent(this.Loaded, editor); };
                editor.Click += (e, i) => { this.RaiseEvent(this.Click, editor); };
                // Edited, DuplicateFound, SaveOnExitWindow, OnSort, OnCollectionsDropped and
                // OnDrop are forwarded by direct invocation, so each throws if nothing has
                // subscribed to the panel's event; the others go through RaiseEvent, which
                // tolerates no subscribers.
                editor.Edited += new FilingLocationsEventHandler((sender, eve) => { this.Edited(this, eve); });
                editor.DuplicateFound += delegate(object sender, DuplicateLocationEventArgs eve) { this.DuplicateFound(sender, eve); };
                editor.UsageChangedFromEditor += new System.EventHandler<ItemEventArgs<object>>(this.ChangeUsageSelection);
                editor.SaveOnExitWindow += delegate(object sender, ItemEventArgs<object> eve) { this.SaveOnExitWindow(sender, eve); };
                editor.OnSort += delegate(object sender, SortInfoEventArgs eve) { this.OnSort(sender, eve); };
                editor.ClipboardError += (e, i) => { this.RaiseEvent(this.ClipboardError, editor); };
                editor.CollectionModifiedAfterLoad += (e, i) => { this.RaiseEvent(this.CollectionModifiedAfterLoad, editor); };
                editor.OnCollectionsDropped += delegate(object sender, ItemEventArgs<object> eve) { this.OnCollectionsDropped(sender, eve); };
                // On an editor error the panel reports it and then removes and disposes that tab,
                // clearing the selection if it was the selected tab.
                editor.Error += delegate(object sender, System.EventArgs eve) { this.RaiseEvent(this.Error, sender); this.UnLoad((Editor)sender); };
                editor.OnDropEvent += delegate(object sender, StringEventArgs eve) { this.OnDrop(sender, eve); };
                editor.Load();
                tabItem = editor;
                this.Items.Add(tabItem);
            }
            else
            {
                var workerList = new List<object>();
                workerList.Add(collectionItem);
                workerList.Add(tabItem);
                var bWorker = new BackgroundWorker() { WorkerSupportsCancellation = true };
                bWorker.DoWork += new DoWorkEventHandler(this.Worker_DoWorkReload);
                bWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.Worker_RunWorkerCompleted);
                bWorker.RunWorkerAsync(workerList);
            }

            // Selection is set for both new and existing tabs, so SelectedIndex always matches the
            // position of the loaded tab in Items.
            this.SelectedItem = tabItem;
            this.SelectedIndex = this.Items.IndexOf(tabItem);
        }

        /// <summary>
        /// Unloads the specified tab item.
        /// </summary>
        /// <param name="tabItem">The tab item.</param>
        internal void UnLoad(Editor tabItem)
        {
            // The selection is cleared before removal so that bindings see a null SelectedItem,
            // and Visible becomes false, rather than a disposed tab.
            if (this.SelectedItem == tabItem)
            {
                this.SelectedItem = null;
            }

            this.Items.Remove(tabItem);
            // Disposal happens after removal from Items, so the tab is no longer reachable from
            // the panel when its resources are released.
            tabItem.TabItem.Dispose();
        }

        /// <summary>
        /// Selects the specified file name file.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        /// <param name="guid">The guid of the item needs to be selected.</param>
        internal void Select(string fileName, string guid)
        {
            var editor = this.GetItem(fileName);
            if (editor != null)
            {
                var gridView = editor.TabItem.GridView;
                // The location id is compared without regard to case; if there is no match or no
                // grid, nothing is selected.
                var location = editor.TabItem.Items.FirstOrDefault(item => item.Id.Equals(guid, System.StringComparison.OrdinalIgnoreCase));
                if (location != null && gridView != null)
                {
                    gridView.CurrentItem = location;
                    gridView.SelectedItem = location;
                    gridView.ScrollIntoView(location);
                }
            }
        }

        /// <summary>
        /// Changes the type.
        /// </summary>
        /// <param name="type">The type.</param>
        internal void ChangeType(string type)
        {
            // ChangeType, Remove and RemoveDuplicate act on Items[SelectedIndex], which requires
            // SelectedIndex to be a valid index; after UnLoad the index is not updated.
            this.Items[this.SelectedIndex].ChangeType(type, null);
        }

        /// <summary>
        /// Gets the item.
        /// </summary>
        /// <param name="itemName">Name of the item.</param>
        /// <returns>Edit Panel item as tab contorl item</returns>
        internal Editor GetItem(string itemName)
        {
            return this.Items.FirstOrDefault(item => item.TabItem.Path.Equals(itemName, System.StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Removes the item with specified status.
        /// </summary>
        /// <param name="status">The status.</param>
        internal void Remove(global::ValvaRo.LocationsStatus.Utilities.LocationStatus status)
        {
            this.Items[this.SelectedIndex].TabItem.Remove(status);
        }

        /// <summary>
        /// Removes the duplicate locations.
        /// </summary>
        internal void RemoveDuplicate()
        {
            this.Items[this.SelectedIndex].TabItem.RemoveDuplicate();
        }

        /// <summary>
        /// Commits the changes in Gridview.
        /// </summary>
        private void CommitChangesInGrid()
        {
            // This dereferences SelectedItem, so setting Filter or SearchTerm with no tab selected
            // throws.
            if (this.SelectedItem.TabItem.GridView != null)
            {
                this.SelectedItem.TabItem.GridView.CommitEdit(DataGridEditingUnit.Row, true);
            }
        }

        /// <summary>
        /// Changes the usage of the locations.
        /// </summary>
        /// <param name="eve">The <see cref="T:System.Windows.RoutedPropertyChangedEventArgs`1" /> instance containing the event data.</param>
        private void UsageChanged(RoutedPropertyChangedEventArgs<object> eve)
        {
            if (this.SelectedItem != null && this.SelectedItem.IsEditable)
            {
                // The usage type is taken from the gallery item's displayed content, so that
                // content must match the type names ChangeType accepts.
                var type = (eve.NewValue as RibbonGalleryItem).Content.ToString();
                this.SelectedItem.ChangeType(type, null);
            }
        }

        /// <summary>
        /// Raises the event.
        /// </summary>
        /// <param name="eventHandler">The event handler.</param>
        /// <param name="sender">The sender.</param>
        /// <returns>true, if the event is handled</returns>
        private bool RaiseEvent(EditorEventHandler eventHandler, object sender)
        {
            var handled = false;
            if (eventHandler != null)
            {
                // A sender that is not an Editor produces arguments whose editor is null.
                var e = new EditorEventArgs(sender as Editor);
                eventHandler(this, e);
                // The return value is the Handled flag of the last handler run; with no
                // subscribers it is false, which makes CloseCommand keep the tab open.
                handled = e.Handled;
            }

            return handled;
        }

        /// <summary>
        /// Sets the Replace Enabled property
        /// </summary>
        private void SetReplaceEnabled()
        {
            this.IsReplaceEnabled = this.SelectedItem != null && this.SelectedItem.TabItem != null && this.SelectedItem.TabItem.IsEditable && this.IsFocused && !string.IsNullOrEmpty(this.SearchTerm);
        }

        /// <summary>
        /// Handles DoWork event for the Load background worker
        /// </summary>
        /// <param name="sender">The sender object as BackGround worker</param>
        /// <param name="e">The event arguments</param>
        private void Worker_DoWorkLoad(object sender, DoWorkEventArgs e)
        {
            var worker = sender as BackgroundWorker;
            var collectionItem = e.Argument as CollectionPanelItem;
            // No caller in this class sets CancelAsync, so this check only matters if a worker is
            // cancelled from elsewhere; a cancelled worker leaves LastModifiedTime unchanged.
            if (!worker.CancellationPending)
            {
                // The modified time is stored on the collection item so that a later Load of the
                // same file can compare against it in Worker_DoWorkReload.
                collectionItem.LastModifiedTime = FileLocator.GetLastModifiedTime(collectionItem.Path, collectionItem.Type);
            }
            else
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Handles DoWork event for the Reload Background worker
        /// </summary>
        /// <param name="sender">The sender object as BackGround worker</param>
        /// <param name="e">The Event Arguments</param>
        private void Worker_DoWorkReload(object sender, DoWorkEventArgs e)
        {
            var worker = sender as BackgroundWorker;
            var tempList = e.Argument as List<object>;
            var collectionItem = tempList[0] as CollectionPanelItem;
            var tabItem = tempList[1] as Editor;
            if (!worker.CancellationPending)
            {
                var lastWriteTime = FileLocator.GetLastModifiedTime(collectionItem.Path, collectionItem.Type);
                // The timestamp read at first load is the baseline; any difference, earlier or
                // later, counts as a change on disk and raises ReloadAlert instead of restarting
                // the status fetch.
                if (collectionItem.LastModifiedTime != lastWriteTime)
                {
                    // This runs on the worker thread, so ReloadAlert handlers are invoked off the
                    // UI thread and must marshal any UI work themselves.
                    this.RaiseEvent(this.ReloadAlert, tabItem);
                }
                else
                {
                    // Status fetching is restarted only when the file is unchanged on disk,
                    // because Load stopped it for the previously selected tab before this worker
                    // was started.
                    tabItem.TabItem.ReStartFetchLocationStatus();
                }
            }
            else
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Handles the RunWorkerCompleted event for the Load and Reload Background Worker
        /// </summary>
        /// <param name="sender">The Sender object as Backgroundworker</param>
        /// <param name="e">The Event Arguments</param>
        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            var worker = sender as BackgroundWorker;
            // Both workers share this handler, which only disposes the worker; any exception
            // raised in DoWork is not examined here.
            worker.Dispose();
        }
    }
}
