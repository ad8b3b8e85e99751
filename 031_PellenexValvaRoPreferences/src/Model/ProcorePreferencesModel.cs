/*
 * Exposes five Procore configuration entries from FinalData as change-notifying properties for
 * binding. It adds a boolean view of the discovery flag and a derived enabled state for the emails
 * folder name. LoadSettings, which the constructor runs, copies each entry from FinalData through
 * the setters so listeners are notified. The boolean view reads and writes
 * FinalData.DiscoverProcoreLocations directly instead of the field. Both discovery setters also
 * raise a change for ProcoreEmailsFolderNameEnabled, because that getter depends on discovery.
 */
using System;

using Pellenex.ValvaRo.Preferences.IO;

namespace Pellenex.ValvaRo.Preferences.Model
{
    /// <summary>
    /// Gets and sets the all Procore settings.
    /// </summary>
    public class ProcorePreferencesModel : NotifyChange
    {
        /// <summary>
        /// These fields hold the ConfigKeyValuePair objects that FinalData supplies; each setter
        /// replaces its field and notifies only when the new value compares unequal with !=.
        /// </summary>
        private ConfigKeyValuePair discoverProcoreLocations;
        private ConfigKeyValuePair allowProcoreFiling;
        private ConfigKeyValuePair allowProcoreIndexing;
        private ConfigKeyValuePair procoreEmailsFolderName;
        private ConfigKeyValuePair procoreDiscoveryMaxLevel;

        /// <summary>
        /// Constructor
        /// </summary>
        public ProcorePreferencesModel()
        {
            // Calling LoadSettings again later re-reads FinalData, and the setters skip
            // notification for entries that compare equal.
            LoadSettings();
        }

        public void LoadSettings()
        {
            Logger.PreferencesLogger.Instance.Log("Loading ProcorePreferencesModel Settings", String.Empty, Diagnostics.ReportLevelType.Debug);
            DiscoverProcoreLocations = FinalData.DiscoverProcoreLocations;
            AllowProcoreFiling = FinalData.AllowProcoreFiling;
            AllowProcoreIndexing = FinalData.AllowProcoreIndexing;
            ProcoreEmailsFolderName = FinalData.ProcoreEmailsFolderName;
            ProcoreDiscoveryMaxLevel = FinalData.ProcoreDiscoveryMaxLevel;
            // This setter has no equality check, so it always notifies, and it writes the value
            // back into FinalData after converting it to a bool and back to a string.
            DiscoverProcoreLocationsValue = PellenexConvert.StringToBoolean(FinalData.DiscoverProcoreLocations.Value);
        }

        /// <summary>
        /// Gets or sets discover procore locations value
        /// </summary>
        public ConfigKeyValuePair DiscoverProcoreLocations
        {
            get
            {
                return discoverProcoreLocations;
            }
            set
            {
                // A change to discovery also changes ProcoreEmailsFolderNameEnabled, so both
                // property names are raised.
                if (discoverProcoreLocations != value)
                {
                    discoverProcoreLocations = value;
                    OnPropertyChanged("DiscoverProcoreLocations");
                    OnPropertyChanged("ProcoreEmailsFolderNameEnabled");
                }
            }
        }

        /// <summary>
        /// Gets or sets procore filing value
        /// </summary>
        public ConfigKeyValuePair AllowProcoreFiling
        {
            get
            {
                return allowProcoreFiling;
            }
            set
            {
                if (allowProcoreFiling != value)
                {
                    allowProcoreFiling = value;
                    OnPropertyChanged("AllowProcoreFiling");
                }
            }
        }

        /// <summary>
        /// Gets or sets Allow procore indexing value
        /// </summary>
        public ConfigKeyValuePair AllowProcoreIndexing
        {
            get
            {
                return allowProcoreIndexing;
            }
            set
            {
                if (allowProcoreIndexing != value)
                {
                    allowProcoreIndexing = value;
                    OnPropertyChanged("AllowProcoreIndexing");
                }
            }
        }

        /// <summary>
        /// Gets or sets procore emails folder name value
        /// </summary>
        public ConfigKeyValuePair ProcoreEmailsFolderName
        {
            get
            {
                return procoreEmailsFolderName;
            }
            set
            {
                if (procoreEmailsFolderName != value)
                {
                    procoreEmailsFolderName = value;
                    OnPropertyChanged("ProcoreEmailsFolderName");
                }
            }
        }

        /// <summary>
        /// Gets or sets procore maximum discovery level.
        /// </summary>
        public ConfigKeyValuePair ProcoreDiscoveryMaxLevel
        {
            get
            {
                return procoreDiscoveryMaxLevel;
            }
            set
            {
                if (procoreDiscoveryMaxLevel != value)
                {
                    procoreDiscoveryMaxLevel = value;
                    OnPropertyChanged("ProcoreDiscoveryMaxLevel");
                }
            }
        }

        /// <summary>
        /// Gets or sets discover procore locations value as boolean
        /// </summary>
        public bool DiscoverProcoreLocationsValue
        {
            get
            {
                // Reads FinalData on every call, so it shows the value held there even if the
                // field has been replaced by another pair.
                var procoreDiscoverLocations = PellenexConvert.StringToBoolean(FinalData.DiscoverProcoreLocations.Value);
                return procoreDiscoverLocations;
            }
            set
            {
                // There is no equality check, so every assignment writes to FinalData and raises
                // both notifications.
                FinalData.DiscoverProcoreLocations.Value = PellenexConvert.BooleanToString(value);
                OnPropertyChanged("DiscoverProcoreLocationsValue");
                OnPropertyChanged("ProcoreEmailsFolderNameEnabled");
            }
        }

        /// <summary>
        /// Gets or sets procore emails folder name enabled value
        /// </summary>
        public bool ProcoreEmailsFolderNameEnabled
        {
            get
            {
                // Administrators depend only on the discovery flag, while others also need the
                // folder-name entry's IsEnabled. Example: a non-admin with IsEnabled false and
                // discovery "true" gets false, while an admin with discovery "true" gets true. The
                // property has no setter and is refreshed only by the notifications the discovery
                // setters raise.
                return ExeMode.IsAdmin ? PellenexConvert.StringToBoolean(DiscoverProcoreLocations.Value) : ProcoreEmailsFolderName.IsEnabled && PellenexConvert.StringToBoolean(DiscoverProcoreLocations.Value);
            }
        }
    }
}
