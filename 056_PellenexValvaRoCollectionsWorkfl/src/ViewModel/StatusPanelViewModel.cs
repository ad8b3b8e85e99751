/*
 * Keeps the counters shown in a status panel and lets that panel filter the selected editor by
 * location category. Update recounts collections from the collections panel and locations from the
 * editor selected in the edit panel, raising one change notification per counter through
 * BindableObject. Each category command calls Filter, which clears the edit panel's text filter,
 * asks the selected editor to filter, and records the chosen EditViewType. The next Update reads
 * that view type and reports zero for the category currently on display. Filter does not call
 * Update, so the counters change only when Update runs again.
 */
using System.Linq;
using System.Windows.Input;
using Pellenex.ValvaRo.Collections.Utilities;
using Pellenex.ValvaRo.Collections.Utilities.Locations;
using Pellenex.ValvaRo.Collections.Utilities.Model;
using FilingLocationUsageType = Pellenex.ValvaRo.Collections.Utilities.Locations.FilingLocationUsageType;

namespace Pellenex.ValvaRo.Collections.Workflow.ViewModel
{
    public class StatusPanelViewModel : BindableObject
    {
        /// <summary>
        /// Collection counters, recomputed from the collections panel's Items on every Update.
        /// </summary>
        private int collectionsCount;
        private int missingCollectionsCount;
        private int offlineCollectionsCount;

        /// <summary>
        /// Location counters for the editor selected in the edit panel; the else branch of Update
        /// zeroes them all when no editor or item list is present.
        /// </summary>
        private int locationsTotal;
        private int selectedLocationsTotal;

        private int missingLocationsTotal;
        private int duplicateLocationsTotal;
        private int incompleteLocationsTotal;
        private int nonFileableLocationsTotal;
        private int modifiedCount;

        /// <summary>
        /// Sources read by Update and Filter, stored by the constructor as given.
        /// </summary>
        private readonly CollectionsPanelViewModel collectionsPanelViewModel;
        private readonly EditPanelViewModel editPanelViewModel;
        private readonly RibbonWindowViewModel ribbonWindowViewModel;

        private bool isFiltered;
        /// <summary>
        /// Last category applied through Filter; Default stands for the unfiltered view.
        /// </summary>
        private EditViewType viewType;

        public StatusPanelViewModel(CollectionsPanelViewModel collectionsPanelViewModel,
                                    EditPanelViewModel editPanelViewModel,
                                    RibbonWindowViewModel ribbonWindowViewModel)
        {
            this.collectionsPanelViewModel = collectionsPanelViewModel;
            this.editPanelViewModel = editPanelViewModel;
            this.ribbonWindowViewModel = ribbonWindowViewModel;
        }

        /// <summary>
        /// Gets the incomplete command.
        /// </summary>
        /// <value>The incomplete command.</value>
        public ICommand IncompleteCommand
        {
            // A new RelayCommand is built on every read; it ignores its parameter and applies the
            // Incomplete category to the selected editor, like the other category commands below.
            get
            {
                return new RelayCommand<object>(e => Filter(EditViewType.Incomplete));
            }
        }

        /// <summary>
        /// Gets the missing command.
        /// </summary>
        /// <value>The missing command.</value>
        public ICommand MissingCommand
        {
            get
            {
                return new RelayCommand<object>(e => Filter(EditViewType.Missing));
            }
        }

        /// <summary>
        /// Gets the duplicate command.
        /// </summary>
        /// <value>The duplicate command.</value>
        public ICommand DuplicateCommand
        {
            get
            {
                return new RelayCommand<object>(e => Filter(EditViewType.Duplicate));
            }
        }

        /// <summary>
        /// Gets the show all command.
        /// </summary>
        /// <value>The show all command.</value>
        public ICommand ShowAllCommand
        {
            get
            {
                // Default brings back the unfiltered view, and through the ViewType setter it
                // clears IsFiltered.
                return new RelayCommand<object>(e => Filter(EditViewType.Default));
            }
        }

        /// <summary>
        /// Gets the non fileable command.
        /// </summary>
        /// <value>The non fileable command.</value>
        public ICommand NonFileableCommand
        {
            get
            {
                return new RelayCommand<object>(e => Filter(EditViewType.NonFileable));
            }
        }

        /// <summary>
        /// Gets the modified command.
        /// </summary>
        /// <value>The modified command.</value>
        public ICommand ModifiedCommand
        {
            get
            {
                return new RelayCommand<object>(e => Filter(EditViewType.Modified));
            }
        }

        public int CollectionsCount
        {
            get
            {
                return this.collectionsCount;
            }

            set
            {
                this.collectionsCount = value;
                this.RaisePropertyChanged("CollectionsCount");
            }
        }

        public int MissingCollectionsCount
        {
            get
            {
                return this.missingCollectionsCount;
            }

            set
            {
                this.missingCollectionsCount = value;
                this.RaisePropertyChanged("MissingCollectionsCount");
            }
        }

        public int OfflineCollectionsCount
        {
            get
            {
                return this.offlineCollectionsCount;
            }

            set
            {
                this.offlineCollectionsCount = value;
                this.RaisePropertyChanged("OfflineCollectionsCount");
            }
        }

        public int LocationsTotal
        {
            get
            {
                return this.locationsTotal;
            }

            set
            {
                this.locationsTotal = value;
                this.RaisePropertyChanged("LocationsTotal");
            }
        }

        public int SelectedLocationsTotal
        {
            get
            {
                return this.selectedLocationsTotal;
            }

            set
            {
                this.selectedLocationsTotal = value;
                this.RaisePropertyChanged("SelectedLocationsTotal");
            }
        }

        public int IncompleteLocationsTotal
        {
            get
            {
                return this.incompleteLocationsTotal;
            }

            set
            {
                this.incompleteLocationsTotal = value;
                this.RaisePropertyChanged("IncompleteLocationsTotal");
            }
        }

        public int MissingLocationsTotal
        {
            get
            {
                return this.missingLocationsTotal;
            }

            set
            {
                this.missingLocationsTotal = value;
                this.RaisePropertyChanged("MissingLocationsTotal");
            }
        }

        public int DuplicateLocationsTotal
        {
            get
            {
                return this.duplicateLocationsTotal;
            }

            set
            {
                this.duplicateLocationsTotal = value;
                this.RaisePropertyChanged("DuplicateLocationsTotal");
            }
        }

        public int NonFileableLocationsTotal
        {
            get
            {
                return this.nonFileableLocationsTotal;
            }

            set
            {
                this.nonFileableLocationsTotal = value;
                this.RaisePropertyChanged("NonFileableLocationsTotal");
            }
        }

        public int ModifiedCount
        {
            get
            {
                return this.modifiedCount;
            }

            set
            {
                this.modifiedCount = value;
                this.RaisePropertyChanged("ModifiedCount");
            }
        }

        public bool IsFiltered
        {
            get
            {
                return this.isFiltered;
            }

            set
            {
                this.isFiltered = value;
                this.RaisePropertyChanged("IsFiltered");
            }
        }

        public EditViewType ViewType
        {
            get
            {
                return this.viewType;
            }

            set
            {
                this.viewType = value;
                // IsFiltered is derived here: any category other than Default counts as filtered.
                // Bindings are notified of the change through IsFiltered.
                this.IsFiltered = this.viewType != EditViewType.Default;
            }
        }

        /// <summary>
        /// Recounts every status counter from the current panels; call it after the collections,
        /// the selected editor, its rows or the active filter change.
        /// </summary>
        public void Update(int index)
        {
            this.CollectionsCount = this.collectionsPanelViewModel.Items.Count;
            // Missing and offline collections are counted separately by each item's
            // CollectionStatus, so an item in neither state adds only to CollectionsCount.
            this.MissingCollectionsCount = this.collectionsPanelViewModel.Items.Where(item => item.IsAvailable == Utilities.IO.CollectionStatus.Missing).Count();
            this.OfflineCollectionsCount = this.collectionsPanelViewModel.Items.Where(item => item.IsAvailable == Utilities.IO.CollectionStatus.Offline).Count();

            Editor editor = this.editPanelViewModel.SelectedItem;

            // Both the editor and its item list must exist; otherwise every location counter is
            // reset in the else branch.
            if (editor != null && editor.Items != null)
            {
                this.LocationsTotal = editor.Items.Count;

                // The category being shown reports zero instead of its count. For example, with 5
                // rows of which 2 have the Search usage type, this gives 2 normally and 0 while
                // the NonFileable view is active. Each item is cast to FilingLocation to read
                // UsageType.
                this.NonFileableLocationsTotal = this.viewType == EditViewType.NonFileable
                    ? 0
                    : editor.Items.Where(item => ((FilingLocation)item).UsageType == FilingLocationUsageType.Search).Count();

                // Counts rows whose status is Missing, or reports 0 while the Missing view is
                // active.
                this.MissingLocationsTotal = this.viewType == EditViewType.Missing
                    ? 0
                    : editor.Items.Where(item => item.IsAvailable == global::ValvaRo.LocationsStatus.Utilities.LocationStatus.Missing).Count();

                // Counts rows flagged IsDuplicate, with the same zero rule for the Duplicate view.
                this.DuplicateLocationsTotal = this.viewType == EditViewType.Duplicate
                    ? 0
                    : editor.Items.Where(item => item.IsDuplicate).Count();

                // Counts rows whose status is Incomplete, or 0 while the Incomplete view is shown.
                this.IncompleteLocationsTotal = this.viewType == EditViewType.Incomplete
                    ? 0
                    : editor.Items.Where(item => item.IsAvailable == global::ValvaRo.LocationsStatus.Utilities.LocationStatus.Incomplete).Count();

                // RowState is a string here, so it is compared against the names of the New and
                // Update row states. A row counts as modified if it is in either state.
                this.ModifiedCount = this.viewType == EditViewType.Modified
                    ? 0
                    : editor.Items.Where(item => (item.RowState == Utilities.IO.EditorRowState.New.ToString()) || (item.RowState == Utilities.IO.EditorRowState.Update.ToString())).Count();

                // When the tab has no grid view, SelectedLocationsTotal keeps the value from the
                // previous Update.
                if (editor.TabItem.GridView != null)
                {
                    this.SelectedLocationsTotal = editor.TabItem.GridView.SelectedItems.Count;
                }
            }
            else
            {
                // The collection counters above stay set; only the location counters fall back to
                // zero.
                this.LocationsTotal = 0;
                this.ModifiedCount = 0;
                this.MissingLocationsTotal = 0;
                this.DuplicateLocationsTotal = 0;
                this.IncompleteLocationsTotal = 0;
                this.NonFileableLocationsTotal = 0;
                this.SelectedLocationsTotal = 0;
            }
        }

        private void Filter(EditViewType editViewType)
        {
            // The text filter is cleared first so that only the chosen category limits the rows.
            this.editPanelViewModel.Filter = string.Empty;

            Editor editor = this.editPanelViewModel.SelectedItem;

            // With no selected editor, nothing more happens: the text filter is still cleared, but
            // ViewType and IsFiltered keep their old values.
            if (editor != null)
            {
                editor.Filter(editViewType);
                this.ViewType = editViewType;
            }
        }
    }
}
