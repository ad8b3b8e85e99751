using System.Windows.Input;

using Microsoft.Win32;

using Pellenex.ValvaRo.Preferences.IO;
using Pellenex.ValvaRo.Preferences.Logger;
using Pellenex.Wpf.Themes.CustomControls.MessageBox;

namespace Pellenex.ValvaRo.Preferences.Model
{
    /// <summary>
    /// Preferences model for ProjectWise Setting
    /// </summary>
    public class ProjectWisePreferencesModel : NotifyChange
    {
        /// <summary>
        /// Holds the value of Discover Projectwise Locations Preference.
        /// </summary>
        private ConfigKeyValuePair discoverProjectWiseLocations;

        /// <summary>
        /// Holds the value of Allow Projectwise File preference.
        /// </summary>
        private ConfigKeyValuePair allowProjectWiseFiling;

        /// <summary>
        /// Holds the value of Allow Projectwise Indexing preference.
        /// </summary>
        private ConfigKeyValuePair allowProjectWiseIndexing;

        /// <summary>
        /// Holds the value of Projectwise Emails Folder Name preference.
        /// </summary>
        private ConfigKeyValuePair projectWiseEmailsFolderName;

        /// <summary>
        /// Holds the value of Projectwise DataSource preference.
        /// </summary>
        private ConfigKeyValuePair projectWiseDataSource;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectWisePreferencesModel"/> class.
        /// </summary>
        public ProjectWisePreferencesModel()
        {
            // Settings are read once here, so the model reflects FinalData as it stood at
            // construction; call LoadSettings again to pick up later changes.
            this.LoadSettings();
        }

        /// <summary>
        /// Loads the Projectwise Settings
        /// </summary>
        public void LoadSettings()
        {
            // The pairs are shared with FinalData rather than copied, so edits made through the
            // Value properties change FinalData directly.
            PreferencesLogger.Instance.Log("Loading ProjectWisePreferencesModel Settings", string.Empty, Diagnostics.ReportLevelType.Minimal);
            this.AllowProjectWiseFiling = FinalData.AllowProjectWiseFiling;
            this.AllowProjectWiseIndexing = FinalData.AllowProjectWiseIndexing;
            // This must be assigned before the enabled flags are read, because
            // ProjectWiseEmailsFolderNameEnabled and ProjectWiseDataSourceEnabled dereference it.
            this.DiscoverProjectWiseLocations = FinalData.DiscoverProjectWiseLocations;

            this.ProjectWiseEmailsFolderName = FinalData.ProjectWiseEmailsFolderName;
            this.ProjectWiseDataSource = FinalData.ProjectWiseDataSource;

            // Bind the Discover Projectwise Emails Folder combobox
            this.DiscoverProjectWiseLocationsValue = PellenexConvert.StringToBoolean(FinalData.DiscoverProjectWiseLocations.Value);
        }

        /// <summary>
        /// Gets the reset Projectwise locations command
        /// </summary>
        public ICommand ResetProjectwiseLocations
        {
            get
            {
                // A new command is built on every get, so bindings that re-read the property
                // receive a fresh instance each time.
                return new RelayCommand<object>(
                    d =>
                    {
                        PreferencesLogger.Instance.Log("On ResetProjectwiseLocations button click", string.Empty, Diagnostics.ReportLevelType.Minimal);
                        // Removing the PWDiscovery subkey under this per-user key is what forces
                        // the next autodiscovery to run from scratch.
                        string regPathParent = @"Software\ValvaRo";
                        try
                        {
                            using (RegistryKey parent = Registry.CurrentUser.OpenSubKey(regPathParent, true))
                            {
                                // If the parent key is absent nothing is deleted and no message is
                                // shown.
                                if (parent != null)
                                {
                                    parent.DeleteSubKeyTree("PWDiscovery");

                                    CustomMessageBox.Show("Full autodiscovery will run during the next autodiscovery", "ValvaRo", MessageBoxIcon.Warning);
                                }
                            }
                        }
                        catch (System.Exception ex)
                        {
                            PreferencesLogger.Instance.Log("Error On ResetProjectwiseLocations", ex, Diagnostics.ReportLevelType.Minimal);
                            // A missing PWDiscovery subkey is detected only by comparing the
                            // exception text, so this branch depends on the exact English message;
                            // any other failure is logged with no message shown.
                            if (ex.Message == "Cannot delete a subkey tree because the subkey does not exist.")
                            {
                                CustomMessageBox.Show("Full autodiscovery has already been scheduled", "ValvaRo", MessageBoxIcon.Warning);
                            }
                        }
                    }, 
                    
                    parameter => 
                    {
                        // The reset can only run when the discovery setting itself is editable.
                        return this.DiscoverProjectWiseLocations.IsEnabled;
                    });
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether Discover-Projectwise-Locations is enabled.
        /// </summary>
        public ConfigKeyValuePair DiscoverProjectWiseLocations
        {
            get
            {
                return this.discoverProjectWiseLocations;
            }

            set
            {
                if (this.discoverProjectWiseLocations != value)
                {
                    this.discoverProjectWiseLocations = value;
                    this.OnPropertyChanged("DiscoverProjectWiseLocations");
                    // The enabled flags are derived from this pair, so bindings on them are
                    // refreshed whenever it is replaced.
                    this.OnPropertyChanged("ProjectWiseEmailsFolderNameEnabled");
                    this.OnPropertyChanged("ProjectWiseDataSourceEnabled");
                }
            }
        }
        
        /// <summary>
        /// Gets or sets a value indicating whether Allow-ProjectWise-Filing.
        /// </summary>
        public ConfigKeyValuePair AllowProjectWiseFiling
        {
            get
            {
                return this.allowProjectWiseFiling;
            }

            set
            {
                if (this.allowProjectWiseFiling != value)
                {
                    this.allowProjectWiseFiling = value;
                    this.OnPropertyChanged("AllowProjectWiseFiling");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether Allow-ProjectWise-Indexing.
        /// </summary>
        public ConfigKeyValuePair AllowProjectWiseIndexing
        {
            get
            {
                return this.allowProjectWiseIndexing;
            }

            set
            {
                if (this.allowProjectWiseIndexing != value)
                {
                    this.allowProjectWiseIndexing = value;
                    this.OnPropertyChanged("AllowProjectWiseIndexing");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether Projectwise-Emails-Folder-Name.
        /// </summary>
        public ConfigKeyValuePair ProjectWiseEmailsFolderName
        {
            get
            {
                return this.projectWiseEmailsFolderName;
            }

            set
            {
                if (this.projectWiseEmailsFolderName != value)
                {
                    this.projectWiseEmailsFolderName = value;
                    this.OnPropertyChanged("ProjectWiseEmailsFolderName");
                }
            }
        }

        /// <summary>
        /// Gets or sets the bool value of DiscoverProjectWiseLocations config key value pair.
        /// </summary>
        public bool DiscoverProjectWiseLocationsValue
        {
            get
            {
                return PellenexConvert.StringToBoolean(FinalData.DiscoverProjectWiseLocations.Value);
            }

            set
            {
                // This writes to the pair held by FinalData, not to the local field; the two are
                // the same object only after LoadSettings.
                FinalData.DiscoverProjectWiseLocations.Value = PellenexConvert.BooleanToString(value);
                this.OnPropertyChanged("DiscoverProjectWiseLocationsValue");
                this.OnPropertyChanged("ProjectWiseEmailsFolderNameEnabled");
                this.OnPropertyChanged("ProjectWiseDataSourceEnabled");
            }
        }

        /// <summary>
        /// Gets a value indicating whether ProjectWise-Emails-Folder-Name is enabled.
        /// </summary>
        public bool ProjectWiseEmailsFolderNameEnabled
        {
            get
            {
                // Admins may edit whenever discovery is on; other users also need the folder name
                // pair itself to be enabled. Example: discovery "true" with IsEnabled false gives
                // true for an admin and false for anyone else.
                return ExeMode.IsAdmin ? PellenexConvert.StringToBoolean(this.DiscoverProjectWiseLocations.Value) : this.ProjectWiseEmailsFolderName.IsEnabled && PellenexConvert.StringToBoolean(this.DiscoverProjectWiseLocations.Value);
            }
        }

        /// <summary>
        /// Gets or sets the value of ProjectWise Datasource Enabled.
        /// </summary>
        public ConfigKeyValuePair ProjectWiseDataSource
        {
            get
            {
                return this.projectWiseDataSource;
            }

            set
            {
                if (this.projectWiseDataSource != value)
                {
                    this.projectWiseDataSource = value;
                    this.OnPropertyChanged("ProjectWiseDataSource");
                }
            }
        }

        /// <summary>
        /// Gets or sets the value of Projectwise Datasource Enabled (true or false).
        /// </summary>
        public bool ProjectWiseDataSourceValue
        {
            get
            {
                return PellenexConvert.StringToBoolean(FinalData.ProjectWiseDataSource.Value);
            }

            set
            {
                // Unlike the discovery flag, this does not notify
                // ProjectWiseEmailsFolderNameEnabled, since that flag does not depend on the data
                // source value.
                FinalData.ProjectWiseDataSource.Value = PellenexConvert.BooleanToString(value);
                this.OnPropertyChanged("ProjectWiseDataSourceValue");
                this.OnPropertyChanged("ProjectWiseDataSourceEnabled");
            }
        }
        
        /// <summary>
        /// Gets a value indicating whether ProjectWise-Datasource is enabled.
        /// </summary>
        public bool ProjectWiseDataSourceEnabled
        {
            get
            {
                // Same rule as the folder name: admins need only discovery on; other users also
                // need the data source pair enabled.
                return ExeMode.IsAdmin ? PellenexConvert.StringToBoolean(this.DiscoverProjectWiseLocations.Value) : this.ProjectWiseDataSource.IsEnabled && PellenexConvert.StringToBoolean(this.DiscoverProjectWiseLocations.Value);
            }
        }
    }
}
