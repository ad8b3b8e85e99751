/*
 * Holds the advanced filing preferences for data binding: a default path type, a
 * release-network-key-on-exit setting and the shared configuration folder path. The first two are
 * copied from FinalData when the model is built. The folder path has no field of its own and reads
 * and writes RegistrySettings.SharedConfigPath directly. A browse command lets the user pick a new
 * folder, and it can run only while the shared path is not locked. Each setter raises a change
 * notification only when the new value differs from the current one.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using Common.Menu;
using Pellenex.ValvaRo.Preferences.IO;
using Pellenex.ValvaRo.Preferences.Logger;

namespace Pellenex.ValvaRo.Preferences.Model
{
    [ExcludeFromCodeCoverage] 
    public class AdvancedFilingPreferencesModel : NotifyChange
    {
        //40513: Implementation for "Default UNC/Drive" preference in Preferences.
        private IO.ConfigKeyValuePair defaultPath;
        private IO.ConfigKeyValuePair releaseNetworkKeyOnExit;

        /// <summary>
        /// Loading runs inside the constructor, so both values are filled before any view binds to
        /// this model.
        /// </summary>
        public AdvancedFilingPreferencesModel()
        {
            LoadSettings();
        }

        public IO.ConfigKeyValuePair DefaultPath
        {
            get
            {
                return defaultPath;
            }
            set
            {
                // The value is stored and the notification raised only when it differs, which
                // avoids refreshing bindings for no change.
                if (defaultPath != value)
                {
                    defaultPath = value;
                    OnPropertyChanged("DefaultPath");
                }
            }
        }

        public IO.ConfigKeyValuePair ReleaseNetworkKeyOnExit
        {
            get
            {
                return releaseNetworkKeyOnExit;
            }
            set
            {
                if (releaseNetworkKeyOnExit != value)
                {
                    releaseNetworkKeyOnExit = value;
                    OnPropertyChanged("ReleaseNetworkKeyOnExit");
                }
            }
        }

        /// <summary>
        /// Reads and writes go straight to the registry setting, so the value stays in line with
        /// any other code that uses SharedConfigPath.
        /// </summary>
        public string ConfigFolderPath
        {
            get
            {
                return IO.RegistrySettings.SharedConfigPath;
            }
            set
            {
                if (IO.RegistrySettings.SharedConfigPath != value)
                {
                    IO.RegistrySettings.SharedConfigPath = value;
                    OnPropertyChanged("ConfigFolderPath");
                }
            }
        }

        /// <summary>
        /// Worked out again on each read as the opposite of SharedConfigPathLock. No change
        /// notification is raised for it.
        /// </summary>
        public bool ConfigFolderPathEnabled
        {
            get
            {
                return !IO.RegistrySettings.SharedConfigPathLock;
            }
        }

        public ICommand BrowseCommand
        {
            get
            {
                // Each read builds a new command. The second lambda is the can-execute check, so
                // the button is disabled while the shared path is locked.
                return new RelayCommand<object>((d) =>
                {
                    PreferencesLogger.Instance.Log("On AdvancedFilingPreferencesModel Browse button click", string.Empty, Diagnostics.ReportLevelType.Informational);
                    string browsedPath = Utilities.OpenBrowser();
                    // A null or empty result from the browser leaves the current folder path as it
                    // is.
                    if (!string.IsNullOrEmpty(browsedPath))
                    {
                        // Assigning through the property rather than the registry setting raises
                        // the change notification as well.
                        this.ConfigFolderPath = browsedPath;
                    }
                }, parameter => ConfigFolderPathEnabled);
            }
        }

        //40513: Implementation for "Default UNC/Drive" preference in Preferences.
        public List<string> PathType
        {
            get
            {
                // Returns a new list on each read, holding "UNC" and "Drive" in that order.
                return PathTypeValues();
            }
        }

        public void LoadSettings()
        {
            PreferencesLogger.Instance.Log("Loading AdvancedFilingPreferencesModel Settings", string.Empty, Diagnostics.ReportLevelType.Informational);
            //40513: Implementation for "Default UNC/Drive" preference in Preferences
            DefaultPath = FinalData.DefaultPathType;
            // Both values are assigned through their properties, so bound views are notified of
            // the loaded values.
            ReleaseNetworkKeyOnExit = FinalData.ReleaseNetworkKeyOnExit;
        }

        //40513: Implementation for "Default UNC/Drive" preference in Preferences.
        private List<string> PathTypeValues()
        {
            // A new list is built on each call, so a caller that changes the list does not affect
            // the next caller.
            List<string> paths = new List<string>();
            paths.Add("UNC");
            paths.Add("Drive");
            return paths;
        }


    }
}
