/*
 * Wraps one read-only collection for display. It builds a ReadOnlyPanelTabItem from a panel item
 * and forwards the grid, the filter text and load requests to it. ClickCommand toggles a
 * location's usage when a cell in the "Loaded" column is clicked. It records the new usage type on
 * the tab item and then flips the location's IsON flag.
 */
using Pellenex.ValvaRo.Collections.Utilities;
using Pellenex.ValvaRo.Collections.Utilities.Locations;
using Pellenex.ValvaRo.Collections.Utilities.Model;
using Pellenex.Wpf.Behaviours;
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace Pellenex.ValvaRo.Collections.Workflow.ViewModel
{
    public class Reader : BindableObject
    {
        private bool _isLoading;
        private DataGrid _dataGrid;
        private ReadOnlyPanelTabItem _tabItem;

        #region Constructor 
        public Reader(CollectionPanelItem collectionPanelItem)
        {
            _tabItem = ReadOnlyPanelTabItem.Build(collectionPanelItem);
        }
        #endregion

        #region Properties
        public ReadOnlyPanelTabItem TabItem
        {
            get { return _tabItem; }
            set { _tabItem = value; }
        }

        public DataGrid DataGridView
        {
            get { return _dataGrid; }
            // The tab item gets the same grid, so GridView selection queries made elsewhere read
            // this control.
            set
            {
                _dataGrid = value;
                TabItem.GridView = _dataGrid;
            }
        }

        public ICommand ClickCommand
        {
            get
            {
                return new RelayCommand<object>((parameter) =>
                {
                    // The parameter must be MouseButtonEventArgs, otherwise the cast throws.
                    // Clicks whose source has no DataGridCell ancestor are ignored.
                    DataGridCell cell = VisualTreeFinder.FindParentControl<DataGridCell>(((MouseButtonEventArgs)parameter).OriginalSource as System.Windows.DependencyObject);
                    if (cell != null && cell.Column.Header.Equals("Loaded"))
                    {
                        DataGridRow row = VisualTreeFinder.FindParentControl<DataGridRow>(cell);

                        ReadOnlyLocation item = (ReadOnlyLocation)row.Item;
                        if (item == null)
                        {
                            return;
                        }

                        CollectionLogger.Instance.Log("Updating location with usage in storesdb", item.StoreGuid);
                        // ChangeType is called while IsON still holds the old state. An enabled
                        // item is recorded as Deleted, a disabled one as Enabled, and the flag is
                        // flipped only afterwards.
                        if (item.IsON)
                        {
                            TabItem.ChangeType(item, FilingLocationUsageType.Deleted);
                        }
                        else
                        {
                            TabItem.ChangeType(item, FilingLocationUsageType.Enabled);
                        }

                        item.IsON = !item.IsON;
                    }
                },
                (e) => true);
            }
        }

        public bool IsLoading
        {
            get { return _isLoading; }
            private set
            {
                _isLoading = value;
                RaisePropertyChanged("IsLoading");
            }
        }

        #endregion

        #region Methods
        internal void Load()
        {
            // IsLoading is raised before the tab item loads, so a busy indicator can show during
            // LoadCollection.
            IsLoading = true;
            TabItem.LoadCollection();
        }

        internal void Filter(string filterString)
        {
            TabItem.FilterLocations(filterString);
        }
        #endregion
    }

    /// <summary>
    /// Carries the Reader for GridLoaded; the item may be null when the sender is not a Reader.
    /// </summary>
    public class ReaderEventArgs : ItemEventArgs<Reader>
    {
        public ReaderEventArgs(Reader item) : base(item)
        {

        }
    }
}
