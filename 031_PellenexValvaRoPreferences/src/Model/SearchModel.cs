using Pellenex.ValvaRo.Preferences.IO;

namespace Pellenex.ValvaRo.Preferences.Model
{
    /// <summary>
    /// This exposes the four search toggles taken from FinalData. Each setter raises
    /// PropertyChanged only when the new value differs from the stored one by the != comparison.
    /// </summary>
    public class SearchModel : NotifyChange
    {
        #region Fields

        /// <summary>
        /// The settings <see cref="ConfigKeyValuePair"/>
        /// for enabling search.
        /// </summary>
        private ConfigKeyValuePair enableSearch;

        /// <summary>
        /// The settings <see cref="ConfigKeyValuePair"/>
        /// for searching only used locations.
        /// </summary>
        private ConfigKeyValuePair searchOnlyUsedLocations;

        /// <summary>
        /// The settings <see cref="ConfigKeyValuePair"/>
        /// for disabling move to option in search window.
        /// </summary>
        private ConfigKeyValuePair disableSearchMoveToOption;

        /// <summary>
        /// The settings <see cref="ConfigKeyValuePair"/>
        /// for disabling delete to option in search window.
        /// </summary>
        private ConfigKeyValuePair disableSearchDeleteOption;

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="SearchModel"/> class.
        /// </summary>
        public SearchModel()
        {
            // Settings are loaded in the constructor, so bindings see the FinalData values as soon
            // as the model exists.
            LoadSettings();
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// Gets or sets a <see cref="EnableSearch"/>
        /// value indicating whether the toggle is on or off.
        /// </summary>
        public ConfigKeyValuePair EnableSearch
        {
            get
            {
                return this.enableSearch;
            }

            set
            {
                if (this.enableSearch != value)
                {
                    this.enableSearch = value;
                    this.OnPropertyChanged("EnableSearch");
                }
            }
        }

        /// <summary>
        /// Gets or sets a <see cref="SearchOnlyUsedLocations"/>
        /// value indicating whether the toggle is on or off.
        /// </summary>
        public ConfigKeyValuePair SearchOnlyUsedLocations
        {
            get
            {
                return this.searchOnlyUsedLocations;
            }

            set
            {
                if (this.searchOnlyUsedLocations != value)
                {
                    this.searchOnlyUsedLocations = value;
                    this.OnPropertyChanged("SearchOnlyUsedLocations");
                }
            }
        }
        /// <summary>
        /// Gets or sets a <see cref="DisableSearchDeleteOption"/>
        /// value indicating whether the toggle is on or off.
        /// </summary>
        public ConfigKeyValuePair DisableSearchDeleteOption
        {
            get
            {
                return this.disableSearchDeleteOption;
            }

            set
            {
                if (this.disableSearchDeleteOption != value)
                {
                    this.disableSearchDeleteOption = value;
                    this.OnPropertyChanged("DisableSearchDeleteOption");
                }
            }
        }


        /// <summary>
        /// Gets or sets a <see cref="DisableSearchMoveToOption"/>
        /// value indicating whether the toggle is on or off.
        /// </summary>
        public ConfigKeyValuePair DisableSearchMoveToOption
        {
            get
            {
                return this.disableSearchMoveToOption;
            }

            set
            {
                if (this.disableSearchMoveToOption != value)
                {
                    this.disableSearchMoveToOption = value;
                    this.OnPropertyChanged("DisableSearchMoveToOption");
                }
            }
        }

        #endregion Properties

        #region Public methods

        /// <summary>
        /// Loads the settings.
        /// </summary>
        public void LoadSettings()
        {
            Logger.PreferencesLogger.Instance.Log("Loading SearchModel settings", string.Empty, Pellenex.Diagnostics.ReportLevelType.Info);

            // The FinalData entries are assigned through the property setters. Calling
            // LoadSettings again raises notifications only for entries that differ, in the order
            // of these assignments.
            EnableSearch = FinalData.EnableSearch;
            SearchOnlyUsedLocations = FinalData.SearchOnlyUsedLocations;
            DisableSearchDeleteOption = FinalData.DisableSearchDeleteOption;
            DisableSearchMoveToOption = FinalData.DisableSearchMoveToOption;
        }
        #endregion Public methods
    }
}
