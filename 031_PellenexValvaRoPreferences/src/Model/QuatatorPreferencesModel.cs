using Pellenex.ValvaRo.Preferences.IO;
using Pellenex.ValvaRo.Preferences.Logger;

namespace Pellenex.ValvaRo.Preferences.Model
{
    /// <summary>
    /// Preferences model for the QuataTor page: discovery, filing and indexing of QuataTor locations.
    /// </summary>
    public class QuatatorPreferencesModel : NotifyChange
    {
        private ConfigKeyValuePair discoverQuatatorLocations;
        private ConfigKeyValuePair quatatorEmailsFolderName;
        private ConfigKeyValuePair allowQuatatorFiling;
        private ConfigKeyValuePair allowQuatatorIndexing;

        public QuatatorPreferencesModel()
        {
            this.LoadSettings();
        }

        /// <summary>
        /// Binds the shared FinalData pairs, so edits here are what the global Save writes.
        /// </summary>
        public void LoadSettings()
        {
            PreferencesLogger.Instance.Log("Loading QuatatorPreferencesModel Settings", string.Empty, Diagnostics.ReportLevelType.Debug);
            this.DiscoverQuatatorLocations = FinalData.DiscoverQuatatorLocations;
            this.QuatatorEmailsFolderName = FinalData.QuatatorEmailsFolderName;
            this.AllowQuatatorFiling = FinalData.AllowQuatatorFiling;
            this.AllowQuatatorIndexing = FinalData.AllowQuatatorIndexing;
        }

        public ConfigKeyValuePair DiscoverQuatatorLocations
        {
            get { return this.discoverQuatatorLocations; }
            set
            {
                if (this.discoverQuatatorLocations != value)
                {
                    this.discoverQuatatorLocations = value;
                    this.OnPropertyChanged("DiscoverQuatatorLocations");
                }
            }
        }

        public ConfigKeyValuePair QuatatorEmailsFolderName
        {
            get { return this.quatatorEmailsFolderName; }
            set
            {
                if (this.quatatorEmailsFolderName != value)
                {
                    this.quatatorEmailsFolderName = value;
                    this.OnPropertyChanged("QuatatorEmailsFolderName");
                }
            }
        }

        public ConfigKeyValuePair AllowQuatatorFiling
        {
            get { return this.allowQuatatorFiling; }
            set
            {
                if (this.allowQuatatorFiling != value)
                {
                    this.allowQuatatorFiling = value;
                    this.OnPropertyChanged("AllowQuatatorFiling");
                }
            }
        }

        public ConfigKeyValuePair AllowQuatatorIndexing
        {
            get { return this.allowQuatatorIndexing; }
            set
            {
                if (this.allowQuatatorIndexing != value)
                {
                    this.allowQuatatorIndexing = value;
                    this.OnPropertyChanged("AllowQuatatorIndexing");
                }
            }
        }
    }
}
