using Pellenex.ValvaRo.Preferences.IO;
using Pellenex.ValvaRo.Preferences.Logger;

namespace Pellenex.ValvaRo.Preferences.Model
{
    /// <summary>
    /// Preferences model for the Local &amp; Network folders page.
    /// </summary>
    public class LocalNetworkFoldersPageModel : NotifyChange
    {
        private ConfigKeyValuePair discoverFileSystemLocations;
        private ConfigKeyValuePair enableFileSystemReadOnlyAttribute;

        public LocalNetworkFoldersPageModel()
        {
            this.LoadSettings();
        }

        /// <summary>
        /// Binds the shared FinalData pairs, so edits here are what the global Save writes.
        /// </summary>
        public void LoadSettings()
        {
            PreferencesLogger.Instance.Log("Loading LocalNetworkFoldersPageModel Settings", string.Empty, Diagnostics.ReportLevelType.Debug);
            this.DiscoverFileSystemLocations = FinalData.DiscoverFileSystemLocations;
            this.EnableFileSystemReadOnlyAttribute = FinalData.EnableFileSystemReadOnlyAttribute;
        }

        public ConfigKeyValuePair DiscoverFileSystemLocations
        {
            get { return this.discoverFileSystemLocations; }
            set
            {
                if (this.discoverFileSystemLocations != value)
                {
                    this.discoverFileSystemLocations = value;
                    this.OnPropertyChanged("DiscoverFileSystemLocations");
                }
            }
        }

        public ConfigKeyValuePair EnableFileSystemReadOnlyAttribute
        {
            get { return this.enableFileSystemReadOnlyAttribute; }
            set
            {
                if (this.enableFileSystemReadOnlyAttribute != value)
                {
                    this.enableFileSystemReadOnlyAttribute = value;
                    this.OnPropertyChanged("EnableFileSystemReadOnlyAttribute");
                }
            }
        }
    }
}
