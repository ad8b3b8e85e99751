using Pellenex.ValvaRo.Preferences.IO;
using Pellenex.ValvaRo.Preferences.Logger;

namespace Pellenex.ValvaRo.Preferences.Model
{
    /// <summary>
    /// Preferences model for New Outlook Settings
    /// </summary>
    public class NewOutlookPreferencesModel : NotifyChange
    {
        /// <summary>
        /// Backing field for EnableNowmode.
        /// </summary>
        private ConfigKeyValuePair enableNowmode;

        /// <summary>
        /// Backing field for EnableNowFilerDiagnostics.
        /// </summary>
        private ConfigKeyValuePair enableNowFilerDiagnostics;

        /// <summary>
        /// Initializes a new instance of the <see cref="NewOutlookPreferencesModel"/> class.
        /// </summary>
        public NewOutlookPreferencesModel()
        {
            this.LoadSettings();
        }

        /// <summary>
        /// Loads the New Outlook Settings
        /// </summary>
        public void LoadSettings()
        {
            // Diagnostics must be loaded before nowmode, because setting EnableNowmodeValue to
            // false writes to the diagnostics pair.
            this.EnableNowFilerDiagnostics = FinalData.EnableNowFilerDiagnostics;
            this.EnableNowFilerDiagnosticsValue = PellenexConvert.StringToBoolean(this.EnableNowFilerDiagnostics.Value);
            this.EnableNowmode = FinalData.Nowmode;
            this.EnableNowmodeValue = PellenexConvert.StringToBoolean(this.EnableNowmode.Value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the nowmode is enabled in New Outlook.
        /// </summary>
        public ConfigKeyValuePair EnableNowmode
        {
            get
            {
                return this.enableNowmode;
            }

            set
            {
                if (this.enableNowmode != value)
                {
                    this.enableNowmode = value;
                    this.OnPropertyChanged("EnableNowmode");
                }
            }
        }

        /// <summary>
        /// Gets or sets the bool value of EnableNowmode config key value pair.
        /// </summary>
        public bool EnableNowmodeValue
        {
            get
            {
                return PellenexConvert.StringToBoolean(this.EnableNowmode.Value);
            }

            set
            {
                this.EnableNowmode.Value = PellenexConvert.BooleanToString(value);
                this.OnPropertyChanged("EnableNowmodeValue");
                // Turning nowmode off also turns filer diagnostics off; turning it on leaves
                // diagnostics as it was.
                if (!value)
                {
                    this.EnableNowFilerDiagnosticsValue = false;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the filer diagnostics is enabled in New Outlook
        /// </summary>
        public ConfigKeyValuePair EnableNowFilerDiagnostics
        {
            get
            {
                return this.enableNowFilerDiagnostics;
            }

            set
            {
                if (this.enableNowFilerDiagnostics != value)
                {
                    this.enableNowFilerDiagnostics = value;
                    this.OnPropertyChanged("EnableNowFilerDiagnostics");
                }
            }
        }

        /// <summary>
        /// Gets or sets the bool value of EnableNowFilerDiagnostics config key value pair.
        /// </summary>
        public bool EnableNowFilerDiagnosticsValue
        {
            get
            {
                return PellenexConvert.StringToBoolean(this.EnableNowFilerDiagnostics.Value);
            }

            set
            {
                this.EnableNowFilerDiagnostics.Value = PellenexConvert.BooleanToString(value);
                this.OnPropertyChanged("EnableNowFilerDiagnosticsValue");
            }
        }
    }
}
