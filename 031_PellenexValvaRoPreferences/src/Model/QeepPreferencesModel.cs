using Pellenex.ValvaRo.Preferences.IO;
using Pellenex.ValvaRo.Preferences.Logger;

namespace Pellenex.ValvaRo.Preferences.Model
{
    /// <summary>
    /// Preferences model for Qeep Settings
    /// </summary>
    public class QeepPreferencesModel : NotifyChange
    {
        /// <summary>
        /// Holds the value of Allow Qeep File preference.
        /// </summary>
        private ConfigKeyValuePair allowQeepFiling;

        /// <summary>
        /// Initializes a new instance of the <see cref="QeepPreferencesModel"/> class.
        /// </summary>
        public QeepPreferencesModel()
        {
            // The filing flag is loaded once on construction; later FinalData changes are not seen
            // until LoadSettings is called again.
            this.LoadSettings();
        }

        /// <summary>
        /// Loads the Qeep Settings
        /// </summary>
        public void LoadSettings()
        {
            PreferencesLogger.Instance.Log("Loading QeepPreferencesModel Settings", string.Empty, Diagnostics.ReportLevelType.Minimal);
            // The same pair object as FinalData holds is stored, so edits through it change the
            // shared settings.
            this.AllowQeepFiling = FinalData.AllowQeepFiling;
        }

        /// <summary>
        /// Gets or sets a value indicating whether Allow-Qeep-Filing.
        /// </summary>
        public ConfigKeyValuePair AllowQeepFiling
        {
            get
            {
                return this.allowQeepFiling;
            }

            set
            {
                if (this.allowQeepFiling != value)
                {
                    this.allowQeepFiling = value;
                    this.OnPropertyChanged("AllowQeepFiling");
                }
            }
        }
    }
}
