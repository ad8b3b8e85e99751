/*
 * Exposes the Viewpoint preference entries held by FinalData to bound UI as properties that raise
 * change notifications. The constructor calls LoadSettings, which passes each FinalData entry
 * through its property setter. DiscoverViewPointLocationsValue is a boolean view that reads and
 * writes FinalData's discover entry directly instead of a field. The two read-only Enabled
 * properties combine that flag with an entry's IsEnabled, and ignore IsEnabled in admin mode.
 * Changes to the discover flag also raise notifications for the dependent Enabled properties, so
 * bound controls re-evaluate them.
 */
using Pellenex.ValvaRo.Preferences.IO;
using Pellenex.ValvaRo.Preferences.Logger;

namespace Pellenex.ValvaRo.Preferences.Model
{
    /// <summary>
    /// ViewPoint Preferences Model
    /// </summary>
    public class ViewPointPreferencesModel : NotifyChange
    {
        /// <summary>
        /// The backing fields hold entries taken from FinalData and are assigned only through the
        /// property setters below.
        /// </summary>
        private ConfigKeyValuePair discoverViewPointLocations;

        private ConfigKeyValuePair allowViewPointFiling;

        private ConfigKeyValuePair allowViewPointIndexing;

        private ConfigKeyValuePair enableViewPointDescription;

        private ConfigKeyValuePair statusForViewPoint;

        private ConfigKeyValuePair viewPointEmailsFolderName;

        private ConfigKeyValuePair viewPointDiscoveryMaxLevel;

        /// <summary>
        /// Constructor of ViewPointPreferencesModel
        /// </summary>
        public ViewPointPreferencesModel()
        {
            // Loading in the constructor means the properties hold FinalData's entries as soon as
            // the model exists.
            LoadSettings();
        }

        /// <summary>
        /// Load ViewPoint Preferences
        /// </summary>
        public void LoadSettings()
        {
            PreferencesLogger.Instance.Log("Loading ViewPointPreferencesModel Settings", string.Empty, Diagnostics.ReportLevelType.Info);
            // Each assignment goes through a setter, so notifications are raised only for entries
            // that differ from what the property already holds.
            DiscoverViewPointLocations = FinalData.DiscoverViewPointLocations;
            AllowViewPointFiling = FinalData.AllowViewPointFiling;
            AllowViewPointIndexing = FinalData.AllowViewPointIndexing;
            EnableViewPointDescription = FinalData.EnableViewPointDescription;
            StatusForViewPoint = FinalData.StatusForViewPoint;
            ViewPointEmailsFolderName = FinalData.ViewPointEmailsFolderName;
            ViewPointDiscoveryMaxLevel = FinalData.ViewPointDiscoveryMaxLevel;
            // Assigning through the bool property writes the parsed flag back into FinalData as a
            // string via BooleanToString. It also raises its three notifications, even when the
            // flag did not change.
            DiscoverViewPointLocationsValue = PellenexConvert.StringToBoolean(FinalData.DiscoverViewPointLocations.Value);
        }

        /// <summary>
        /// Gets or sets DiscoverViewPointLocations
        /// </summary>
        public ConfigKeyValuePair DiscoverViewPointLocations
        {
            get
            {
                return discoverViewPointLocations;
            }

            set
            {
                // The != check skips the notifications when the same entry is assigned again.
                if (this.discoverViewPointLocations != value)
                {
                    this.discoverViewPointLocations = value;
                    OnPropertyChanged("DiscoverViewPointLocations");
                    // ViewPointEmailsFolderNameEnabled reads this entry's Value, so bindings to it
                    // are refreshed along with the entry.
                    OnPropertyChanged("ViewPointEmailsFolderNameEnabled");
                }
            }
        }

        /// <summary>
        /// Gets or sets ViewPointEmailsFolderName
        /// </summary>
        public ConfigKeyValuePair ViewPointEmailsFolderName
        {
            get
            {
                return viewPointEmailsFolderName;
            }

            set
            {
                if (this.viewPointEmailsFolderName != value)
                {
                    this.viewPointEmailsFolderName = value;
                    OnPropertyChanged("ViewPointEmailsFolderName");
                }
            }
        }

        /// <summary>
        /// Gets or sets ViewPointDiscoveryMaxLevel
        /// </summary>
        public ConfigKeyValuePair ViewPointDiscoveryMaxLevel
        {
            get
            {
                return viewPointDiscoveryMaxLevel;
            }

            set
            {
                if (this.viewPointDiscoveryMaxLevel != value)
                {
                    this.viewPointDiscoveryMaxLevel = value;
                    OnPropertyChanged("ViewPointDiscoveryMaxLevel");
                }
            }
        }

        /// <summary>
        /// Gets or sets AllowViewPointFiling
        /// </summary>
        public ConfigKeyValuePair AllowViewPointFiling
        {
            get
            {
                return allowViewPointFiling;
            }

            set
            {
                if (this.allowViewPointFiling != value)
                {
                    this.allowViewPointFiling = value;
                    OnPropertyChanged("AllowViewPointFiling");
                }
            }
        }

        /// <summary>
        /// Gets or sets AllowViewPointIndexing
        /// </summary>
        public ConfigKeyValuePair AllowViewPointIndexing
        {
            get
            {
                return allowViewPointIndexing;
            }

            set
            {
                if (this.allowViewPointIndexing != value)
                {
                    this.allowViewPointIndexing = value;
                    OnPropertyChanged("AllowViewPointIndexing");
                }
            }
        }

        /// <summary>
        /// Gets or sets EnableViewPointDescription
        /// </summary>
        public ConfigKeyValuePair EnableViewPointDescription
        {
            get
            {
                return enableViewPointDescription;
            }

            set
            {
                if (this.enableViewPointDescription != value)
                {
                    this.enableViewPointDescription = value;
                    OnPropertyChanged("EnableViewPointDescription");
                }
            }
        }

        /// <summary>
        /// Gets or sets StatusForViewPoint
        /// </summary>
        public ConfigKeyValuePair StatusForViewPoint
        {
            get
            {
                return statusForViewPoint;
            }

            set
            {
                if (this.statusForViewPoint != value)
                {
                    this.statusForViewPoint = value;
                    OnPropertyChanged("StatusForViewPoint");
                }
            }
        }

        /// <summary>
        /// Gets or sets DiscoverViewPointLocationsValue
        /// </summary>
        public bool DiscoverViewPointLocationsValue
        {
            get
            {
                // There is no backing field: the value is parsed from FinalData on every read, so
                // it follows any change made to that entry elsewhere.
                var discoverLocations = PellenexConvert.StringToBoolean(FinalData.DiscoverViewPointLocations.Value);
                return discoverLocations;
            }

            set
            {
                // The setter has no equality check and always notifies. It also raises both
                // Enabled properties, because each depends on the discover flag.
                FinalData.DiscoverViewPointLocations.Value = PellenexConvert.BooleanToString(value);
                OnPropertyChanged("DiscoverViewPointLocationsValue");
                OnPropertyChanged("ViewPointEmailsFolderNameEnabled");
                OnPropertyChanged("ViewPointNestedFoldersEnabled");
            }
        }

        /// <summary>
        /// Gets a value indicating whether ViewPointEmailsFolderNameEnabled
        /// </summary>
        public bool ViewPointEmailsFolderNameEnabled
        {
            get
            {
                // Admins see the field enabled whenever discovery is on; other users also need the
                // folder-name entry's IsEnabled. For example, discovery on with IsEnabled false
                // gives true for an admin and false for anyone else. Discovery off gives false for
                // everyone.
                return ExeMode.IsAdmin ? PellenexConvert.StringToBoolean(DiscoverViewPointLocations.Value) : (ViewPointEmailsFolderName.IsEnabled && PellenexConvert.StringToBoolean(DiscoverViewPointLocations.Value));
            }
        }

        /// <summary>
        /// Gets a value indicating whether ViewPointNestedFoldersEnabled
        /// </summary>
        public bool ViewPointNestedFoldersEnabled
        {
            get
            {
                // This follows the same rule as ViewPointEmailsFolderNameEnabled, except that
                // non-admins are gated by the discovery max level entry's IsEnabled.
                return ExeMode.IsAdmin ? PellenexConvert.StringToBoolean(DiscoverViewPointLocations.Value) : (ViewPointDiscoveryMaxLevel.IsEnabled && PellenexConvert.StringToBoolean(DiscoverViewPointLocations.Value));
            }
        }
    }
}
