/*
 * Supplies the data behind a location picker. The constructor decides which location sources to
 * load from the mode and user settings, loads all locations once, and copies them into an
 * observable collection. Setting LocationFilter splits the text into whitespace-separated terms,
 * installs a filter on the collection's default view, refreshes it, records how many items remain
 * visible, and rebuilds the status text. An item stays visible only if every term appears,
 * ignoring case, in its description or its collection. Changes are raised through PropertyChanged
 * so bindings update.
 */
namespace Pellenex.ValvaRo.Workflow
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Windows.Data;
    using Locations;
    using Common.Registry;

    public class FilingLocationViewModel : INotifyPropertyChanged
    {
        #region Fields, Strings and Constants

        /// <summary>
        /// Cleared and refilled rather than replaced, so LocationFilterTerms always exposes this
        /// same list instance.
        /// </summary>
        private readonly List<string> locationFilterTerms = new List<string>();

        private readonly FilingLocationManager<FilingLocation> manager;
        private readonly ObservableCollection<FilingLocation> items;
        private string locationFilter;
        /// <summary>
        /// Set only by StartSearch; FilteredLocationCount raises no change notice of its own, so
        /// the count reaches the UI through LocationsStatus.
        /// </summary>
        private int filteredLocationCount;
        private string locationsStatus;
        private FilingLocation selectedLocation;

        #endregion

        #region Constructors, Destructors and Finalizers

        public FilingLocationViewModel(LocationsMode locationsMode)
        {
            // Keys name the location sources to load, and every key maps to a backslash separator.
            Dictionary<string, string> folderSeparators = GetFolderSeparators(locationsMode);

            // Get all the latest locations.
            this.manager = new FilingLocationManager<FilingLocation>(folderSeparators, false);
            this.manager.Refresh();

            // Reload all the items into the observable collection.
            ReadOnlyCollection<FilingLocation> locations = this.manager.AllLocations;
            // A snapshot taken at construction; later changes in the manager do not reach this
            // collection.
            this.items = new ObservableCollection<FilingLocation>(locations);

            this.BuildLocationsStatusString();
        }

        #endregion

        #region Public Properties

        public ObservableCollection<FilingLocation> Items => this.items;

        public FilingLocation SelectedLocation
        {
            get
            {
                return this.selectedLocation;
            }

            set
            {
                // Skips the notification when the same item is assigned again.
                if (this.selectedLocation != value)
                {
                    selectedLocation = value;
                    this.OnPropertyChanged("SelectedLocation");
                }
            }
        }

        public string LocationFilter
        {
            get
            {
                return this.locationFilter;
            }

            set
            {
                // Strings compare by value, so setting identical text skips the re-splitting and
                // re-filtering.
                if (this.locationFilter != value)
                {
                    this.locationFilter = value;
                    this.OnPropertyChanged("LocationFilter");
                    // Terms must be rebuilt before StartSearch, because both the filter callback
                    // and the status string read them.
                    this.BuildLocationFilterTerms();
                    this.StartSearch();
                }
            }
        }

        public IEnumerable<string> LocationFilterTerms
        {
            get { return this.locationFilterTerms; }
        }

        public int FilteredLocationCount => this.filteredLocationCount;

        public string LocationsStatus
        {
            get { return this.locationsStatus;  }

            private set
            {
                if (this.locationsStatus != value)
                {
                    this.locationsStatus = value;
                    this.OnPropertyChanged("LocationsStatus");
                }
            }
        }

        #endregion

        #region Methods

        protected void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local means a subscriber removed after the null check
            // cannot cause a null invocation.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void StartSearch()
        {
            // WPF returns the same default view for the same collection, so every control bound to
            // Items sees this filter.
            ICollectionView view = CollectionViewSource.GetDefaultView(this.Items);
            view.Filter = this.FilterCallback;
            view.Refresh();
            
            // Track the number of locations that are displayed after applying the filter.
            this.filteredLocationCount = ((CollectionView)view).Count;

            this.BuildLocationsStatusString();
        }
      
        private void BuildLocationsStatusString()
        {
            string status = string.Empty;
            CultureInfo ci = CultureInfo.CurrentCulture;
            // With no terms, only the total is shown, e.g. "10 Locations"; with terms and 4
            // matches it becomes "4 filtered from 10 Locations".
            if (this.LocationFilterTerms.Count() != 0)
            {
                // Include the number of locations that were filtered out, e.g. 10 filtered from
                status = string.Format(ci, "{0} filtered from ", this.FilteredLocationCount);
            }
           
            status += string.Format(ci, "{0} Locations", this.items.Count);

            this.LocationsStatus = status;
        }

        /// <summary>
        /// Gets the list of valid folder names.
        /// </summary>
        private Dictionary<string, string> GetFolderSeparators(LocationsMode locationsMode)
        {
            // "File" is included in every mode.
            var separators = new Dictionary<string, string>();
            separators.Add("File", @"\");

            // FiledFolder mode always takes this branch, and BatchFiling does so only when
            // EnableNewBatchFiler is on; Outlook is then always added, and the other sources are
            // added according to their settings.
            if (locationsMode == LocationsMode.FiledFolder || 
                (UserSettings.EnableNewBatchFiler && locationsMode == LocationsMode.BatchFiling))
            {
                if (UserSettings.AllowSharePointFiling || UserSettings.AllowLegacySharePointFiling)
                {
                   separators.Add("Sharepoint", @"\");
                }

                separators.Add("Outlook", @"\");
                
                if (UserSettings.AllowProjectWiseFiling)
                {
                    separators.Add("Pw", @"\");
                }

                if (UserSettings.AllowViewPointFiling)
                {
                    separators.Add("Viewpoint", @"\");
                }

                if (UserSettings.AllowSynergyFiling)
                {
                    separators.Add("Synergy", @"\");
                }

                if (UserSettings.AllowQuatatorFiling)
                {
                    separators.Add("Quatator", @"\");
                }

                if (UserSettings.AllowProcoreFiling)
                {
                    separators.Add("Procore", @"\");
                }

                if (UserSettings.AllowJsonLocationsFiling)
                {
                    separators.Add("Json", @"\");
                }

                if (UserSettings.AllowHuddleFiling)
                {
                    separators.Add("Huddle", @"\");
                }

            }
            else if (locationsMode == LocationsMode.MoveTo)
            {
                // MoveTo can add only SharePoint; any other mode, or BatchFiling without the
                // setting, keeps just "File".
                if (UserSettings.AllowSharePointFiling || UserSettings.AllowLegacySharePointFiling)
                {
                    separators.Add("Sharepoint", @"\");
                }
            }

            return separators;
        }

        private void BuildLocationFilterTerms()
        {
            // Runs of whitespace produce no empty terms: "  pw   alpha " yields exactly ["pw",
            // "alpha"].
            this.locationFilterTerms.Clear();

            var sb = string.Empty;
            foreach (char c in this.LocationFilter)
            {
                // Check for whitespace and then start a new sub-string
                if (char.IsWhiteSpace(c))
                {
                    if (sb.Length > 0)
                    {
                        this.locationFilterTerms.Add(sb);
                        sb = string.Empty;
                    }
                }
                else
                {
                    sb += c;
                }
            }

            // Check for the last term in the filter
            if (sb.Length > 0)
            {
                this.locationFilterTerms.Add(sb);
            }

            // Raised after the list is rebuilt so bindings reread the new terms.
            this.OnPropertyChanged("LocationFilterTerms");
        }

        private bool FilterCallback(object item)
        {
            // The cast relies on the view's source being Items, which holds only FilingLocation
            // objects.
            FilingLocation filingLocation = (FilingLocation)item;
            string itemDescription = filingLocation.Description;
            string itemCollection = filingLocation.Collection;

            bool addToCollection = true;
            // Assume we want to display this example. Now look at each
            // term in the filter to see if we still want to display
            foreach (string term in this.LocationFilterTerms)
            {
                // Check if our example doesn't contain a term. If it doesn't,
                // we no longer want to display the substring in the collection
                if ((itemDescription.IndexOf(term, StringComparison.CurrentCultureIgnoreCase) == -1) &&
                    (itemCollection.IndexOf(term, StringComparison.CurrentCultureIgnoreCase) == -1))
                {
                    // Example: with terms ["pw", "beta"] and an item described "Alpha Project" in
                    // collection "PW", "pw" matches the collection but "beta" matches neither
                    // field, so the item is hidden. With no terms the loop never runs and every
                    // item is shown.
                    addToCollection = false;
                    break;
                }
            }

            return addToCollection;
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised by OnPropertyChanged for SelectedLocation, LocationFilter, LocationFilterTerms
        /// and LocationsStatus.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        
        #endregion
    }
}
