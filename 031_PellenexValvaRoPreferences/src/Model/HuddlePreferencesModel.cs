using Pellenex.ValvaRo.Preferences.IO;
using Pellenex.ValvaRo.Preferences.Logger;

namespace Pellenex.ValvaRo.Preferences.Model
{
    /// <summary>
    /// Preferences model for the Huddle page: discovery, filing and indexing of Huddle locations.
    /// </summary>
    public class HuddlePreferencesModel : NotifyChange
    {
        private ConfigKeyValuePair discoverHuddleLocations;
        private ConfigKeyValuePair huddleEmailsFolderName;
        private ConfigKeyValuePair huddleClientId;
        private ConfigKeyValuePair allowHuddleFiling;
        private ConfigKeyValuePair allowHuddleIndexing;

        public HuddlePreferencesModel()
        {
            this.LoadSettings();
        }

        /// <summary>
        /// Binds the shared FinalData pairs, so edits here are what the global Save writes.
        /// </summary>
        public void LoadSettings()
        {
            PreferencesLogger.Instance.Log("Loading HuddlePreferencesModel Settings", string.Empty, Diagnostics.ReportLevelType.Debug);
            this.DiscoverHuddleLocations = FinalData.DiscoverHuddleLocations;
            this.HuddleEmailsFolderName = FinalData.HuddleEmailsFolderName;
            this.HuddleClientId = FinalData.HuddleClientId;
            this.AllowHuddleFiling = FinalData.AllowHuddleFiling;
            this.AllowHuddleIndexing = FinalData.AllowHuddleIndexing;
        }

        public ConfigKeyValuePair DiscoverHuddleLocations
        {
            get { return this.discoverHuddleLocations; }
            set
            {
                if (this.discoverHuddleLocations != value)
                {
                    this.discoverHuddleLocations = value;
                    this.OnPropertyChanged("DiscoverHuddleLocations");
                }
            }
        }

        public ConfigKeyValuePair HuddleEmailsFolderName
        {
            get { return this.huddleEmailsFolderName; }
            set
            {
                if (this.huddleEmailsFolderName != value)
                {
                    this.huddleEmailsFolderName = value;
                    this.OnPropertyChanged("HuddleEmailsFolderName");
                }
            }
        }

        public ConfigKeyValuePair HuddleClientId
        {
            get { return this.huddleClientId; }
            set
            {
                if (this.huddleClientId != value)
                {
                    this.huddleClientId = value;
                    this.OnPropertyChanged("HuddleClientId");
                }
            }
        }

        public ConfigKeyValuePair AllowHuddleFiling
        {
            get { return this.allowHuddleFiling; }
            set
            {
                if (this.allowHuddleFiling != value)
                {
                    this.allowHuddleFiling = value;
                    this.OnPropertyChanged("AllowHuddleFiling");
                }
            }
        }

        public ConfigKeyValuePair AllowHuddleIndexing
        {
            get { return this.allowHuddleIndexing; }
            set
            {
                if (this.allowHuddleIndexing != value)
                {
                    this.allowHuddleIndexing = value;
                    this.OnPropertyChanged("AllowHuddleIndexing");
                }
            }
        }
    }
}
