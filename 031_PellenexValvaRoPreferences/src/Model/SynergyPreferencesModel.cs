using Pellenex.ValvaRo.Preferences.IO;
using Pellenex.ValvaRo.Preferences.Logger;

namespace Pellenex.ValvaRo.Preferences.Model
{
    /// <summary>
    /// Preferences model for Synergy Setting
    /// </summary>
    public class SynergyPreferencesModel : NotifyChange
    {
        /// <summary>
        /// Holds the value of Discover Synergy Locations Preference.
        /// </summary>
        private ConfigKeyValuePair discoverSynergyLocations;

        /// <summary>
        /// Holds the value of Allow Synergy Filing Preference.
        /// </summary>
        private ConfigKeyValuePair allowSynergyFiling;

        /// <summary>
        /// Holds the value of Allow Synergy Indexing Preference.
        /// </summary>
        private ConfigKeyValuePair allowSynergyIndexing;

        /// <summary>
        /// Holds the value of Synergy Emails Folder Name Preference.
        /// </summary>
        private ConfigKeyValuePair synergyEmailsFolderName;

        /// <summary>
        /// Initializes a new instance of the <see cref="SynergyPreferencesModel"/> class.
        /// </summary>
        public SynergyPreferencesModel()
        {
            // Settings are loaded once on construction from FinalData, sharing its pair objects.
            this.LoadSettings();
        }

        /// <summary>
        /// Loads the Synergy Settings
        /// </summary>
        public void LoadSettings()
        {
            PreferencesLogger.Instance.Log("Loading SynergyPreferencesModel Settings", string.Empty, Diagnostics.ReportLevelType.Minimal);
            // This must be set before SynergyEmailsFolderNameEnabled is read, since that getter
            // dereferences it.
            this.DiscoverSynergyLocations = FinalData.DiscoverSynergyLocations;
            this.AllowSynergyFiling = FinalData.AllowSynergyFiling;
            this.AllowSynergyIndexing = FinalData.AllowSynergyIndexing;
            this.SynergyEmailsFolderName = FinalData.SynergyEmailsFolderName;

            // Bind the Discover Synergy Emails Folder combobox
            this.DiscoverSynergyLocationsValue = PellenexConvert.StringToBoolean(FinalData.DiscoverSynergyLocations.Value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether Discover-Synergy-Locations is enabled.
        /// </summary>
        public ConfigKeyValuePair DiscoverSynergyLocations
        {
            get
            {
                return this.discoverSynergyLocations;
            }

            set
            {
                if (this.discoverSynergyLocations != value)
                {
                    this.discoverSynergyLocations = value;
                    this.OnPropertyChanged("DiscoverSynergyLocations");
                    // The folder name enabled flag depends on this pair, so its binding is
                    // refreshed here too.
                    this.OnPropertyChanged("SynergyEmailsFolderNameEnabled");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether Allow-Synergy-Filing.
        /// </summary>
        public ConfigKeyValuePair AllowSynergyFiling
        {
            get
            {
                return this.allowSynergyFiling;
            }

            set
            {
                if (this.allowSynergyFiling != value)
                {
                    this.allowSynergyFiling = value;
                    this.OnPropertyChanged("AllowSynergyFiling");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether Allow-Synergy-Indexing.
        /// </summary>
        public ConfigKeyValuePair AllowSynergyIndexing
        {
            get
            {
                return this.allowSynergyIndexing;
            }

            set
            {
                if (this.allowSynergyIndexing != value)
                {
                    this.allowSynergyIndexing = value;
                    this.OnPropertyChanged("AllowSynergyIndexing");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether Synergy-Emails-Folder-Name.
        /// </summary>
        public ConfigKeyValuePair SynergyEmailsFolderName
        {
            get
            {
                return this.synergyEmailsFolderName;
            }

            set
            {
                if (this.synergyEmailsFolderName != value)
                {
                    this.synergyEmailsFolderName = value;
                    this.OnPropertyChanged("SynergyEmailsFolderName");
                }
            }
        }

        /// <summary>
        /// Gets or sets the bool value of DiscoverSynergyLocations config key value pair.
        /// </summary>
        public bool DiscoverSynergyLocationsValue
        {
            get
            {
                return PellenexConvert.StringToBoolean(FinalData.DiscoverSynergyLocations.Value);
            }

            set
            {
                // This writes through FinalData's pair, which is the same object as the local
                // field once LoadSettings has run.
                FinalData.DiscoverSynergyLocations.Value = PellenexConvert.BooleanToString(value);
                this.OnPropertyChanged("DiscoverSynergyLocationsValue");
                this.OnPropertyChanged("SynergyEmailsFolderNameEnabled");
            }
        }

        /// <summary>
        /// Gets a value indicating whether Synergy-Emails-Folder-Name is enabled.
        /// </summary>
        public bool SynergyEmailsFolderNameEnabled
        {
            get
            {
                // Admins can edit the folder name whenever discovery is on; other users also need
                // the folder name pair enabled. Example: discovery "false" gives false for
                // everyone.
                return ExeMode.IsAdmin ? PellenexConvert.StringToBoolean(this.DiscoverSynergyLocations.Value) : this.SynergyEmailsFolderName.IsEnabled && PellenexConvert.StringToBoolean(this.DiscoverSynergyLocations.Value);
            }
        }
    }
}
