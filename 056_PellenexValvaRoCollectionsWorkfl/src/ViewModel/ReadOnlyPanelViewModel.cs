/*
 * Drives the read-only panel for auto-discovery and database collections. It keeps one Reader per
 * collection path in Items and reuses it when the same collection is loaded again. The view's grid
 * reaches the readers through GridLoadedCommand, which stores the DataGrid and raises GridLoaded.
 * Load clears the filter, finds or creates the reader, and sets the banner message and
 * IsLoadedLocationsAvailable from the collection type. It then selects that reader. The Filter
 * text and the explore command both act on whichever reader is selected.
 */
using Pellenex.ValvaRo.Collections.Utilities;
using Pellenex.ValvaRo.Collections.Utilities.Locations;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Pellenex.ValvaRo.Collections.Workflow.ViewModel
{
    public class ReadOnlyPanelViewModel : BindableObject
    {
        private string _message;
        private string filter;
        private Reader reader;
        private Visibility _visible;
        private DataGrid _dataGrid;
        private bool isLoadedLocationsAvailable;

        #region constructor
        public ReadOnlyPanelViewModel()
        {
            Visible = Visibility.Hidden;
            Items = new ObservableCollection<Reader>();
        }
        #endregion

        #region Events 
        public event ReaderEventHandler GridLoaded;
        #endregion

        #region Properties
        public ICommand GridLoadedCommand
        {
            get
            {
                // Stores the grid only when the event source is a DataGrid. A reader created in
                // Load before this runs receives a null grid.
                return new RelayCommand<RoutedEventArgs>((parameter) =>
                {

                    _dataGrid = parameter.Source as DataGrid;

                    if (_dataGrid != null)
                    {
                        RaiseEvent(GridLoaded, this);
                    }
                });
            }
        }

        public ICommand ExploreFolderCommand
        {
            get
            {
                // The execute part casts the grid's current selection without checks. It relies on
                // the can-execute delegate below having returned true.
                return new RelayCommand<object>((e) =>
                {
                    ReadOnlyLocation location = (ReadOnlyLocation)SelectedItem.TabItem.GridView.SelectedItem;
                    location.OpenFolder();

                    CollectionLogger.Instance.Log("Explore location folder", location.Location);
                },
                (e) =>
                {
                    // Returns false when there is no reader or no grid selection, otherwise defers
                    // to the location's own CanOpenFolder.
                    if (SelectedItem == null)
                    {
                        return false;
                    }
                    ReadOnlyLocation location = (ReadOnlyLocation)SelectedItem.TabItem.GridView.SelectedItem;
                    if (location == null)
                    {
                        return false;
                    }
                    else
                    {
                        return location.CanOpenFolder();
                    }
                });
            }
        }

        public ObservableCollection<Reader> Items { get; set; }

        public Visibility Visible
        {
            get { return _visible; }
            set
            {
                _visible = value;
                RaisePropertyChanged("Visible");
            }
        }

        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                RaisePropertyChanged("Message");
            }
        }

        public string Filter
        {
            get { return filter; }

            // Setting this pushes the text to the selected reader straight away, before listeners
            // are notified.
            set
            {
                filter = value;
                FilterLocations(filter);
                RaisePropertyChanged("Filter");
            }
        }

        public Reader SelectedItem
        {
            get { return reader; }
            set
            {
                reader = value;
                RaisePropertyChanged("SelectedItem");
            }
        }

        public bool IsLoadedLocationsAvailable
        {
            get { return isLoadedLocationsAvailable; }
            set
            {
                isLoadedLocationsAvailable = value;
                RaisePropertyChanged("IsLoadedLocationsAvailable");
            }
        }
        #endregion

        #region Methods

        internal void FilterLocations(string filterString)
        {
            // With no reader selected, the filter text is stored on the property only and is not
            // applied anywhere.
            if (SelectedItem != null)
            {
                reader.Filter(filterString);
            }
        }

        internal void Load(CollectionPanelItem collectionPanelItem)
        {
            // SelectedItem still holds the previously shown reader at this point, so clearing
            // Filter resets that reader's filter, not the one about to be loaded.
            Filter = string.Empty;
            Reader reader = GetItem(collectionPanelItem.Path);
            if (reader == null)
            {
                // Only a newly created reader receives the grid. A cached reader keeps whatever
                // grid it was given when it was created.
                reader = new Reader(collectionPanelItem);
                reader.DataGridView = _dataGrid;
                reader.Load();

                Items.Add(reader);
            }
            else
            {
                reader.Load();
            }

            if (collectionPanelItem.CollectionType == CollectionType.StoresIDX)
            {
                Message = string.Format("This is a read only {0} auto discovery collection. (Last auto discovered: {1})", reader.TabItem.Protocol, reader.TabItem.Time);
                // Loaded locations are offered only for auto-discovery collections whose protocol
                // equals this literal, compared ignoring case. Any other protocol turns the option
                // off.
                if (reader.TabItem.Protocol.Equals("Projectwise", System.StringComparison.OrdinalIgnoreCase))
                {
                    IsLoadedLocationsAvailable = true;
                }
                else
                {
                    IsLoadedLocationsAvailable = false;
                }
            }
            else if (collectionPanelItem.CollectionType == CollectionType.StoresDB)
            {
                // Loaded locations do not apply to this branch or to the one below.
                IsLoadedLocationsAvailable = false;
                Message = "This is a read only Qeep collection.";
            }
            else
            {
                IsLoadedLocationsAvailable = false;
                Message = "Invalid collection type.";
            }
            // Selection is set last, so bindings see the reader only after its message and flags
            // are in place.
            SelectedItem = reader;
        }

        internal Reader GetItem(string itemPath)
        {
            // Paths are matched ignoring case, so two paths that differ only in letter case map to
            // the same cached reader. If nothing matches, the result is null.
            return Items.FirstOrDefault(item => item.TabItem.Path.Equals(itemPath, System.StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The result is false when nothing is subscribed. Otherwise it is the Handled flag the
        /// handlers left on the args, and a sender that is not a Reader becomes a null item.
        /// </summary>
        bool RaiseEvent(ReaderEventHandler eventHandler, object sender = null)
        {
            ReaderEventArgs eventArgs = null;
            bool wasHandled = false;
            if (eventHandler != null)
            {
                eventArgs = new ReaderEventArgs(sender as Reader);
                eventHandler(this, eventArgs);
                wasHandled = eventArgs.Handled;
            }

            return wasHandled;
        }
        #endregion
    }
}
