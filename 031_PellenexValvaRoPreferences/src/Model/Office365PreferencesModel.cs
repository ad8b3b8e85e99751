using Pellenex.ValvaRo.Preferences.IO;
using Pellenex.ValvaRo.Preferences.Logger;
using System.Windows.Input;
using Pellenex.ValvaRo.Preferences.Enums;
using static Pellenex.ValvaRo.Preferences.Model.Communicator;

namespace Pellenex.ValvaRo.Preferences.Model
{
    /// <summary>
    /// Preferences model for the Microsoft 365 page: SharePoint, Teams and OneDrive locations and the SharePoint browser lists.
    /// </summary>
    public class Office365PreferencesModel : NotifyChange
    {
        private ConfigKeyValuePair allowSharePointFiling;
        private ConfigKeyValuePair allowSharePointIndexing;
        private ConfigKeyValuePair discoverSharePointLocations;
        private ConfigKeyValuePair discoverTeamsLocations;
        private ConfigKeyValuePair createTeamsEmailsFolder;
        private ConfigKeyValuePair createTeamsChannelFolder;
        private ConfigKeyValuePair discoverOneDriveLocations;
        private ConfigKeyValuePair createOneDriveEmailsFolderAndPersonalSubfolder;
        private ConfigKeyValuePair enableCloudLocationsSync;
        private ConfigKeyValuePair enableSharePointBrowser;
        private ConfigKeyValuePair tenantSiteForSharePointBrowser;
        private ConfigKeyValuePair sharePointBrowserSites;

        public Office365PreferencesModel()
        {
            this.LoadSettings();
        }

        /// <summary>
        /// Binds the shared FinalData pairs, so edits here are what the global Save writes.
        /// </summary>
        public void LoadSettings()
        {
            PreferencesLogger.Instance.Log("Loading Office365PreferencesModel Settings", string.Empty, Diagnostics.ReportLevelType.Debug);
            this.AllowSharePointFiling = FinalData.AllowSharePointFiling;
            this.AllowSharePointIndexing = FinalData.AllowSharePointIndexing;
            this.DiscoverSharePointLocations = FinalData.DiscoverSharePointLocations;
            this.DiscoverTeamsLocations = FinalData.DiscoverTeamsLocations;
            this.CreateTeamsEmailsFolder = FinalData.CreateTeamsEmailsFolder;
            this.CreateTeamsChannelFolder = FinalData.CreateTeamsChannelFolder;
            this.DiscoverOneDriveLocations = FinalData.DiscoverOneDriveLocations;
            this.CreateOneDriveEmailsFolderAndPersonalSubfolder = FinalData.CreateOneDriveEmailsFolderAndPersonalSubfolder;
            this.EnableCloudLocationsSync = FinalData.EnableCloudLocationsSync;
            this.EnableSharePointBrowser = FinalData.EnableSharePointBrowser;
            this.TenantSiteForSharePointBrowser = FinalData.TenantSiteForSharePointBrowser;
            this.SharePointBrowserSites = FinalData.SharePointBrowserSites;
        }

        public ConfigKeyValuePair AllowSharePointFiling
        {
            get { return this.allowSharePointFiling; }
            set
            {
                if (this.allowSharePointFiling != value)
                {
                    this.allowSharePointFiling = value;
                    this.OnPropertyChanged("AllowSharePointFiling");
                }
            }
        }

        public ConfigKeyValuePair AllowSharePointIndexing
        {
            get { return this.allowSharePointIndexing; }
            set
            {
                if (this.allowSharePointIndexing != value)
                {
                    this.allowSharePointIndexing = value;
                    this.OnPropertyChanged("AllowSharePointIndexing");
                }
            }
        }

        public ConfigKeyValuePair DiscoverSharePointLocations
        {
            get { return this.discoverSharePointLocations; }
            set
            {
                if (this.discoverSharePointLocations != value)
                {
                    this.discoverSharePointLocations = value;
                    this.OnPropertyChanged("DiscoverSharePointLocations");
                }
            }
        }

        public ConfigKeyValuePair DiscoverTeamsLocations
        {
            get { return this.discoverTeamsLocations; }
            set
            {
                if (this.discoverTeamsLocations != value)
                {
                    this.discoverTeamsLocations = value;
                    this.OnPropertyChanged("DiscoverTeamsLocations");
                }
            }
        }

        public ConfigKeyValuePair CreateTeamsEmailsFolder
        {
            get { return this.createTeamsEmailsFolder; }
            set
            {
                if (this.createTeamsEmailsFolder != value)
                {
                    this.createTeamsEmailsFolder = value;
                    this.OnPropertyChanged("CreateTeamsEmailsFolder");
                }
            }
        }

        public ConfigKeyValuePair CreateTeamsChannelFolder
        {
            get { return this.createTeamsChannelFolder; }
            set
            {
                if (this.createTeamsChannelFolder != value)
                {
                    this.createTeamsChannelFolder = value;
                    this.OnPropertyChanged("CreateTeamsChannelFolder");
                }
            }
        }

        public ConfigKeyValuePair DiscoverOneDriveLocations
        {
            get { return this.discoverOneDriveLocations; }
            set
            {
                if (this.discoverOneDriveLocations != value)
                {
                    this.discoverOneDriveLocations = value;
                    this.OnPropertyChanged("DiscoverOneDriveLocations");
                }
            }
        }

        public ConfigKeyValuePair CreateOneDriveEmailsFolderAndPersonalSubfolder
        {
            get { return this.createOneDriveEmailsFolderAndPersonalSubfolder; }
            set
            {
                if (this.createOneDriveEmailsFolderAndPersonalSubfolder != value)
                {
                    this.createOneDriveEmailsFolderAndPersonalSubfolder = value;
                    this.OnPropertyChanged("CreateOneDriveEmailsFolderAndPersonalSubfolder");
                }
            }
        }

        public ConfigKeyValuePair EnableCloudLocationsSync
        {
            get { return this.enableCloudLocationsSync; }
            set
            {
                if (this.enableCloudLocationsSync != value)
                {
                    this.enableCloudLocationsSync = value;
                    this.OnPropertyChanged("EnableCloudLocationsSync");
                }
            }
        }

        public ConfigKeyValuePair EnableSharePointBrowser
        {
            get { return this.enableSharePointBrowser; }
            set
            {
                if (this.enableSharePointBrowser != value)
                {
                    this.enableSharePointBrowser = value;
                    this.OnPropertyChanged("EnableSharePointBrowser");
                }
            }
        }

        public ConfigKeyValuePair TenantSiteForSharePointBrowser
        {
            get { return this.tenantSiteForSharePointBrowser; }
            set
            {
                if (this.tenantSiteForSharePointBrowser != value)
                {
                    this.tenantSiteForSharePointBrowser = value;
                    this.OnPropertyChanged("TenantSiteForSharePointBrowser");
                }
            }
        }

        public ConfigKeyValuePair SharePointBrowserSites
        {
            get { return this.sharePointBrowserSites; }
            set
            {
                if (this.sharePointBrowserSites != value)
                {
                    this.sharePointBrowserSites = value;
                    this.OnPropertyChanged("SharePointBrowserSites");
                }
            }
        }

        /// <summary>
        /// Opens the list editor on the tenant list; the parameter is the current comma-separated value.
        /// </summary>
        public ICommand SharePointTenantsUpdateCommand => new RelayCommand<object>(para =>
            {
                PreferenceCommunicator.NotifyColleagues(MediatorMessage.CreateSharePointTenantsView, para);
            });

        /// <summary>
        /// Opens the list editor on the "Start From" sites; the parameter is the current comma-separated value.
        /// </summary>
        public ICommand SharePointBrowserSitesUpdateCommand => new RelayCommand<object>(para =>
            {
                PreferenceCommunicator.NotifyColleagues(MediatorMessage.CreateSharePointBrowserSitesView, para);
            });
    }
}
