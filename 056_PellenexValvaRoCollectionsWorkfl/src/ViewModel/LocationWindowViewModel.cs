/*
 * Base view model for the "Add location" window. It pairs a folder, held in a FolderProtocol, with
 * a collection chosen from a CollectionsManager. OK is enabled only when a collection is selected
 * and the folder protocol accepts it. OnOk asks the virtual BuildFilingLocation for the result,
 * stores it in FilingLocations and exits with true. Derived classes supply that result and may
 * override folder handling. The base BuildFilingLocation returns null. The collection view can
 * hide auto-discovery collections when filterCollection is set.
 */
using Pellenex.ValvaRo.Collections.Utilities;
using Pellenex.ValvaRo.Collections.Utilities.Locations;
using Pellenex.ValvaRo.Collections.Utilities.Model;
using ValvaRo.LocationsStatus.Utilities;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace Pellenex.ValvaRo.Collections.Workflow.ViewModel
{
    public abstract class LocationWindowViewModel : WindowViewModel
    {
        protected FolderProtocol folderProtocol;
        CollectionsManager collection;
        Window window;
        bool filterCollection;

        /// <summary>
        /// SelectedFolder is virtual and is called here, so a derived override runs before the
        /// derived constructor body. filterCollection must be assigned before Collections, because
        /// the Collections setter reads it to decide whether to attach the filter.
        /// </summary>
        protected LocationWindowViewModel(Window window, string folder, bool isCollectionReadOnly, CollectionsManager collections, bool filterCollection) : base(window, "Add location")
        {
            this.window = window;
            folderProtocol = FolderProtocol.Build(folder);
            SelectedFolder(folderProtocol);
            IsFolderReadOnly = string.IsNullOrEmpty(folder) ? true : false;
            // IsCollectionReadOnly holds the inverse of the isCollectionReadOnly argument. For
            // example, passing false yields true.
            IsCollectionReadOnly = !isCollectionReadOnly ? true : false;
            this.filterCollection = filterCollection;
            Collections = collections;
        }

        public ICommand BrowseCommand
        {
            get
            {
                // The command parameter is turned into a fresh protocol. The current folder is
                // replaced only when BrowseFolder returns true, so a cancelled browse leaves the
                // previous folder in place.
                return new RelayCommand<object>((parameter) =>
                {
                    CollectionLogger.Instance.Log("Browsing for folders to add locations through Multiple Locations Window ", "");
                    FolderProtocol protocol = FolderProtocol.Build(parameter.ToString(), string.Empty);
                    if (protocol.BrowseFolder(window))
                    {
                        SelectedFolder(protocol);
                    }
                });
            }
        }

        public CollectionsManager Collections
        {
            get { return collection; }
            // The filter goes onto the default view of Items, which is shared by every control
            // bound to that same collection, not only by this window.
            private set
            {
                collection = value;
                ICollectionView collectionView = CollectionViewSource.GetDefaultView(value.Items);
                if (filterCollection)
                    collectionView.Filter = FilterCallback;
            }
        }

        public CollectionPanelItem SelectedItem
        {
            get { return Collections.SelectedItem; }
            set
            {
                Collections.SelectedItem = value;
                RaisePropertyChanged("SelectedItem");
            }
        }

        public ReadOnlyCollection<EditableFilingLocation> FilingLocations { get; private set; }

        public virtual string Folder
        {
            get { return folderProtocol.Folder; }
            set
            {
                // Writes into the current protocol object, so a later browse that swaps the
                // protocol discards this value.
                folderProtocol.Folder = value;
                RaisePropertyChanged("Folder");
            }
        }


        public bool IsFolderReadOnly { get; private set; }


        public bool IsCollectionReadOnly { get; private set; }

        public virtual string Collection()
        {
            CollectionItem item = this.Collections.SelectedItem;
            return item.Path;
        }

        public virtual void SelectedFolder(FolderProtocol folder)
        {
            folderProtocol = folder;
        }

        protected override void OnOk(object parameter)
        {
            FilingLocations = BuildFilingLocation();
            Exit(true);
        }

        protected override void OnCancel(object parameter)
        {
            Exit(false);
        }

        /// <summary>
        /// With no selection this returns false without consulting the protocol, which is what
        /// disables OK at startup.
        /// </summary>
        protected override bool CanExecute(object parameter)
        {
           if (Collections.SelectedItem == null)
            {
                return false;
            }
            return folderProtocol.CanExecute(Collections.SelectedItem);
        }

        protected virtual ReadOnlyCollection<EditableFilingLocation> BuildFilingLocation()
        {
            return null;
        }

        /// <summary>
        /// Items are cast to CollectionPanelItem, and every entry of type StoresIDX is hidden from
        /// the view.
        /// </summary>
        private bool FilterCallback(object item)
        {
            CollectionType collectionType = ((CollectionPanelItem)item).CollectionType;
            return collectionType != CollectionType.StoresIDX;
        }

    }
}
