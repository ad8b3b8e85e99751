using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Newtonsoft.Json.Linq;
using Pellenex.Diagnostics;
using Pellenex.Wpf;
using ValvaRo.SharePointLocationsBrowser.Logger;
using ValvaRo.SharePointLocationsBrowser.ViewModel;

namespace ValvaRo.SharePointLocationsBrowser
{
    /// <summary>
    /// The browser dialog: offers the root sites of the tenant, shows the document libraries of the chosen one
    /// with their folders (and, when picking a file, the files that match the filter), filters the tree by title
    /// and keeps the chosen location for Manager to read once the dialog closes.
    /// </summary>
    public class MainWindowViewModel : BindableObject, IDisposable
    {
        private readonly bool folderMode;
        private readonly string fileFilter;
        private readonly SettingsViewModel settings;
        private readonly TimerDelay filterDelay = new TimerDelay(500);
        private CredentialsManager credentialsManager;
        private string filterText;
        private bool isSearching;

        public MainWindowViewModel(LocationProtocol protocol, bool folderMode, string filter)
        {
            this.folderMode = folderMode;
            this.fileFilter = filter ?? string.Empty;
            this.SharePointLocations = new ObservableCollection<SharePointLocation>();
            this.settings = new SettingsViewModel(protocol);
            this.filterDelay.DelayElapsed += (sender, e) => this.ApplyFilter();

            // The first tenant site configured is browsed; OneDrive lives on the tenant's "-my" host.
            string tenant = (global::Common.Registry.UserSettings.TenantSiteForSharePointBrowser ?? string.Empty)
                .Split(',').Select(site => site.Trim().TrimEnd('/')).FirstOrDefault(site => site.Length > 0);
            if (string.IsNullOrEmpty(tenant))
            {
                SharePointBrowserLogger.Instance.Log("No tenant site is set for the SharePoint browser", string.Empty, ReportLevelType.Warning);
                return;
            }

            if (protocol == LocationProtocol.OneDrive)
            {
                tenant = Regex.Replace(tenant, @"\.sharepoint\.com", "-my.sharepoint.com", RegexOptions.IgnoreCase);
            }

            try
            {
                this.credentialsManager = new CredentialsManager(tenant);
                this.settings.Build(tenant, this.credentialsManager);
                this.SelectedRootSite = this.settings.SelectedRootSite;
            }
            catch (Exception exception)
            {
                SharePointBrowserLogger.Instance.Log("Unable to read the sites of " + tenant, exception, ReportLevelType.Error);
            }
        }

        /// <summary>
        /// Raised when a location has been chosen, so the window can close with a positive result.
        /// </summary>
        public event EventHandler RequestClose;

        public ObservableCollection<SharePointLocation> RootSites
        {
            get { return this.settings.RootSites; }
        }

        /// <summary>
        /// Choosing a root site lists its libraries and folders afresh.
        /// </summary>
        public SharePointLocation SelectedRootSite
        {
            get
            {
                return this.settings.SelectedRootSite;
            }

            set
            {
                this.settings.SelectedRootSite = value;
                this.RaisePropertyChanged("SelectedRootSite");
                this.LoadLocations(value);
            }
        }

        /// <summary>
        /// The top nodes of the tree: the document libraries of the selected root site.
        /// </summary>
        public ObservableCollection<SharePointLocation> SharePointLocations { get; private set; }

        /// <summary>
        /// Titles are filtered half a second after the last keystroke.
        /// </summary>
        public string FilterText
        {
            get
            {
                return this.filterText;
            }

            set
            {
                if (this.filterText != value)
                {
                    this.filterText = value;
                    this.RaisePropertyChanged("FilterText");
                    this.filterDelay.Reset();
                }
            }
        }

        public bool IsSearching
        {
            get
            {
                return this.isSearching;
            }

            private set
            {
                if (this.isSearching != value)
                {
                    this.isSearching = value;
                    this.RaisePropertyChanged("IsSearching");
                }
            }
        }

        /// <summary>
        /// Full address of the chosen folder or file, e.g. "https://tenant/sites/Team/Shared Documents/Mail".
        /// </summary>
        public string SelectedSharePointFolderPath { get; private set; }

        /// <summary>
        /// Server-relative address of the chosen folder or file, e.g. "/sites/Team/Shared Documents/Mail".
        /// </summary>
        public string ShortenedSelectedPath { get; private set; }

        /// <summary>
        /// Takes the selected tree node: a library or folder when picking a folder, a file when picking a file.
        /// </summary>
        public ICommand SelectCommand
        {
            get
            {
                return new RelayCommand<object>(this.Select, this.CanSelect);
            }
        }

        private bool CanSelect(object parameter)
        {
            SharePointLocation location = parameter as SharePointLocation;
            if (location == null || string.IsNullOrEmpty(location.Id))
            {
                return false;
            }

            return this.folderMode
                ? location.LocationType == LocationType.DocumentLibrary || location.LocationType == LocationType.Folder
                : location.LocationType == LocationType.File;
        }

        private void Select(object parameter)
        {
            if (!this.CanSelect(parameter))
            {
                return;
            }

            SharePointLocation location = (SharePointLocation)parameter;
            this.ShortenedSelectedPath = location.RelativeUrl;
            this.SelectedSharePointFolderPath = new Uri(location.RootUrl).GetLeftPart(UriPartial.Authority) + location.RelativeUrl;
            SharePointBrowserLogger.Instance.Log("Location selected", this.SelectedSharePointFolderPath, ReportLevelType.Info);

            EventHandler requestClose = this.RequestClose;
            if (requestClose != null)
            {
                requestClose(this, EventArgs.Empty);
            }
        }

        private void LoadLocations(SharePointLocation root)
        {
            this.SharePointLocations.Clear();
            if (root == null || string.IsNullOrEmpty(root.RootUrl))
            {
                return;
            }

            try
            {
                IEnumerable<SharePointLocation> libraries = root.LocationType == LocationType.DocumentLibrary
                    ? new[] { new SharePointLocation(root.RootUrl, root.RelativeUrl, LocationType.DocumentLibrary, root.Id, root.Title) }
                    : this.GetLibraries(root.RootUrl);
                foreach (SharePointLocation library in libraries)
                {
                    this.AddFolderContents(library);
                    this.SharePointLocations.Add(library);
                }
            }
            catch (Exception exception)
            {
                SharePointBrowserLogger.Instance.Log("Unable to list the locations of " + root.RootUrl, exception, ReportLevelType.Error);
            }

            if (!string.IsNullOrEmpty(this.filterText))
            {
                this.ApplyFilter();
            }
        }

        private IEnumerable<SharePointLocation> GetLibraries(string webUrl)
        {
            string query = webUrl + "/_api/web/lists?$filter=EntityTypeName%20ne%20'SiteAssets'%20and%20EntityTypeName%20ne%20'Style_x0020_Library'%20and%20EntityTypeName%20ne%20'FormServerTemplates'%20and%20EntityTypeName%20ne%20'AppPackagesList'and%20BaseTemplate%20eq%20101%20or%20BaseTemplate%20eq%20700%20&$expand=RootFolder/ServerRelativeUrl&$select=Title,Id,RootFolder/ServerRelativeUrl,Url";
            return JObject.Parse(this.HttpGetRequest(query))["d"]["results"]
                .Select(item => new SharePointLocation(webUrl, (string)item["RootFolder"]["ServerRelativeUrl"], LocationType.DocumentLibrary, (string)item["Id"], (string)item["Title"]))
                .ToList();
        }

        /// <summary>
        /// Adds the folders below a library or folder, all the way down, and in file mode its matching files.
        /// </summary>
        private void AddFolderContents(SharePointLocation parent)
        {
            string folder = parent.RootUrl + "/_api/web/GetFolderByServerRelativeUrl('" + parent.RelativeUrl.Replace("'", "''") + "')";
            foreach (JToken item in JObject.Parse(this.HttpGetRequest(folder + "/Folders"))["d"]["results"])
            {
                string name = (string)item["Name"];
                if (string.Equals(name, "Forms", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                SharePointLocation child = new SharePointLocation(parent.RootUrl, (string)item["ServerRelativeUrl"], LocationType.Folder, (string)item["UniqueId"], name);
                this.AddFolderContents(child);
                parent.SharePointLocationNodes.Add(child);
            }

            if (!this.folderMode)
            {
                foreach (JToken item in JObject.Parse(this.HttpGetRequest(folder + "/Files"))["d"]["results"])
                {
                    string name = (string)item["Name"];
                    if (name.EndsWith(this.fileFilter, StringComparison.OrdinalIgnoreCase))
                    {
                        parent.SharePointLocationNodes.Add(new SharePointLocation(parent.RootUrl, (string)item["ServerRelativeUrl"], LocationType.File, (string)item["UniqueId"], name));
                    }
                }
            }
        }

        private string HttpGetRequest(string url)
        {
            Uri uri = new Uri(url);
            return this.credentialsManager.Credentials != null
                ? ValvaRo.SharePoint.REST.Utilities.HttpGetRequest(this.credentialsManager.Credentials, uri, false)
                : ValvaRo.SharePoint.REST.Utilities.HttpGetRequest(this.credentialsManager.AuthTokenAsString, uri, false);
        }

        private void ApplyFilter()
        {
            this.IsSearching = true;
            try
            {
                foreach (SharePointLocation location in this.SharePointLocations.ToList())
                {
                    location.FilterValue = location.SetFiler(this.filterText);
                }
            }
            finally
            {
                this.IsSearching = false;
            }
        }

        public void Dispose()
        {
            this.filterDelay.Dispose();
        }
    }
}
