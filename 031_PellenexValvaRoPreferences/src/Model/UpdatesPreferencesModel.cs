using Pellenex.ValvaRo.Preferences.IO;
using Pellenex.ValvaRo.Preferences.Logger;

namespace Pellenex.ValvaRo.Preferences.Model
{
    /// <summary>
    /// Preferences model for Updates Setting
    /// </summary>
    public class UpdatesPreferencesModel : NotifyChange
    {
        /// <summary>
        /// Backing field for EnableCheckForupdates.
        /// </summary>
        private ConfigKeyValuePair enablecheckforUpdates;

        /// <summary>
        /// Backing field for Enableupdatesilently.
        /// </summary>
        private ConfigKeyValuePair enableupdateSilently;

        /// <summary>
        /// Backing field for Showcheckforupdates.
        /// </summary>
        private ConfigKeyValuePair showCheckForUpdates;

        /// <summary>
        /// Backing field for Allowunpromptedupdates.
        /// </summary>
        private ConfigKeyValuePair allowUnpromptedUpdates;

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdatesPreferencesModel"/> class.
        /// </summary>
        public UpdatesPreferencesModel()
        {
            this.LoadSettings();
        }

        /// <summary>
        /// Loads the Updates Settings
        /// </summary>
        public void LoadSettings()
        {
            // All pairs are assigned before the boolean below, because setting
            // EnableCheckForUpdatesValue to false writes to EnableUpdateSilently.
            this.EnableCheckForUpdates = FinalData.EnableCheckForUpdates;
            this.EnableUpdateSilently = FinalData.EnableUpdateSilently;
            this.ShowCheckForUpdates = FinalData.ShowCheckForUpdates;
            this.AllowUnpromptedUpdates = FinalData.AllowUnpromptedUpdates;
            this.EnableCheckForUpdatesValue = PellenexConvert.StringToBoolean(this.EnableCheckForUpdates.Value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether unprompted updates are allowed.
        /// </summary>
        public ConfigKeyValuePair AllowUnpromptedUpdates
        {
            get
            {
                return this.allowUnpromptedUpdates;
            }

            set
            {
                if (this.allowUnpromptedUpdates != value)
                {
                    this.allowUnpromptedUpdates = value;
                    this.OnPropertyChanged("AllowUnpromptedUpdates");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether Check For Updates is enabled.
        /// </summary>
        public ConfigKeyValuePair EnableCheckForUpdates
        {
            get
            {
                return this.enablecheckforUpdates;
            }

            set
            {
                if (this.enablecheckforUpdates != value)
                {
                    this.enablecheckforUpdates = value;
                    this.OnPropertyChanged("EnableCheckForUpdates");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether Check For Updates is enabled, as a boolean value.
        /// </summary>
        public bool EnableCheckForUpdatesValue
        {
            get
            {
                return PellenexConvert.StringToBoolean(this.EnableCheckForUpdates.Value);
            }

            set
            {
                this.EnableCheckForUpdates.Value = PellenexConvert.BooleanToString(value);
                // Disabling update checks also disables silent updates; enabling checks does not
                // turn silent updates on.
                if (!value)
                {
                    this.EnableUpdateSilentlyValue = value;
                }

                this.OnPropertyChanged("EnableCheckForUpdatesValue");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether Update Silently is enabled, as a boolean value.
        /// </summary>
        public bool EnableUpdateSilentlyValue
        {
            get
            {
                return PellenexConvert.StringToBoolean(this.EnableUpdateSilently.Value);
            }

            set
            {
                this.EnableUpdateSilently.Value = PellenexConvert.BooleanToString(value);
                this.OnPropertyChanged("EnableUpdateSilentlyValue");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether Update Silently is enabled.
        /// </summary>
        public ConfigKeyValuePair EnableUpdateSilently
        {
            get
            {
                return this.enableupdateSilently;
            }

            set
            {
                if (this.enableupdateSilently != value)
                {
                    this.enableupdateSilently = value;
                    this.OnPropertyChanged("EnableUpdateSilently");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether Show Check For Updates is enabled.
        /// </summary>
        public ConfigKeyValuePair ShowCheckForUpdates
        {
            get
            {
                return this.showCheckForUpdates;
            }

            set
            {
                if (this.showCheckForUpdates != value)
                {
                    this.showCheckForUpdates = value;
                    this.OnPropertyChanged("ShowCheckForUpdates");
                }
            }
        }
    }
}
