/*
 * Drives the dialog for adding one filing location: the user picks a protocol from a
 * settings-filtered list, browses or pastes a folder, picks a description and a usage, and
 * BuildFilingLocation turns these into one EditableFilingLocation. Every write to Folder goes
 * through its setter, which may map the path to UNC form, rewrite a OneDrive-synced local path
 * into a "SharePoint:" URL (switching the protocol), and reset the usage index and its lock from
 * the path. BuildFilingLocation then adds the protocol prefix, which writes Folder again, so it
 * saves the user's usage choice and puts it back around that step. Description choices come from
 * the browsed folder's Descriptions or from the path's segments, and ChangeDescription steps
 * through them cyclically.
 */
namespace Pellenex.ValvaRo.Collections.Workflow
{
    using Pellenex.Diagnostics;
    using Pellenex.ValvaRo.Collections.Utilities;
    using Pellenex.ValvaRo.Collections.Utilities.Locations;
    using Pellenex.ValvaRo.Collections.Utilities.Model;
    using Pellenex.ValvaRo.Collections.Workflow.ViewModel;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Input;
    using Common.Menu;
    using Common.Registry;
    using Microsoft.Win32;

    /// <summary>
    /// View model for single folder location window.
    /// </summary>
    internal class SingleLocationWindowViewModel : LocationWindowViewModel
    {
        private string description;
        /// <summary>
        /// Holds a position in FilingLocationsOptions rather than an enum value:
        /// BuildFilingLocation reads 1 as Filing, 2 as Retrieval and anything else as
        /// DefaultFiling.
        /// </summary>
        private int filingLocationUsageType;
        private Window window;
        /// <summary>
        /// Filled once by InitializeLocationProtocols; keys are the protocols and values the labels
        /// shown, with file system always present and the others only when their UserSettings
        /// switch is on.
        /// </summary>
        private Dictionary<LocationProtocols, string> locationProtocolDropDownItems;
        private LocationProtocols selectedLocationProtocol;
        /// <summary>
        /// Starts true; the Folder setter turns it off for non-searchable paths, which also pins
        /// the usage to Retrieval.
        /// </summary>
        private bool isUsageEnabled = true;
        /// <summary>
        /// Initializes a new instance of the SingleLocationWindowViewModel class.
        /// </summary>
        /// <param name="window">window reference as parameter</param>
        /// <param name="folder">folder path as parameter</param>
        /// <param name="isCollectionReadOnly">Indicates whether the current collection is read only</param>
        /// <param name="collections">CollectionsManager reference of the current collection</param>
        public SingleLocationWindowViewModel(Window window, string folder, bool isCollectionReadOnly, CollectionsManager collections, bool fromExe, bool filterCollections)
            : base(window, folder, isCollectionReadOnly, collections, filterCollections)
        {
            this.window = window;
            this.InitializeLocationProtocols(folder);
            if (fromExe)
            {
                // The hook is attached on Loaded because WindowMessageProcessor looks up the
                // window's HwndSource, which is available by the time Loaded fires.
                window.Loaded += (sender, args) =>
                {
                    var processor = new WindowMessageProcessor(window);
                    // Raised when the activate message is broadcast, as SendActivateMessage does;
                    // the user is told the dialog is already open and this window is brought
                    // forward.
                    processor.Activate += ((source, eventArgs) =>
                    {
                        CollectionsMessageBox.Show("'Pellenex Add Location' dialog is already opened in another context. Close and try again.", true, "Collections");
                        // Restoring WindowState brings the window back if it was minimized, and
                        // switching Topmost on and then off again lifts it above other windows
                        // without leaving it pinned on top.
                        window.Topmost = true;
                        window.WindowState = WindowState.Normal;
                        window.Activate();
                        window.Topmost = false;
                    });
                };
            }
        }

        public List<FilingLocationOptions> FilingLocationsOptions
        {
            get
            {
                // Non-searchable paths get the three-entry list that adds "File" (Retrieval);
                // searchable ones get only the first two entries. The Folder setter raises this
                // property on every change, so the list is rebuilt each time.
                if (!Utilities.Locations.FilingLocations.IsSearchableProtocol(Folder))
                {
                    return FilingLocationsWithFile();
                }
                else
                {
                    return FilingLocationsWithoutFile();
                }
            }
        }

        /// <summary>
        /// Gets or sets Folder.
        /// </summary>
        public override string Folder
        {
            get
            {
                return this.folderProtocol.Folder;
            }

            set
            {
                // With DefaultDrivePath off, the value is passed through NetworkDrives.GetUncPath
                // before storing; with it on, the value is kept as entered.
                var fld = UserSettings.DefaultDrivePath ? value : global::ValvaRo.LocationsStatus.Utilities.NetworkDrives.GetUncPath(value);
                // The OneDrive rewrite runs on the mapped path and may also switch
                // SelectedLocationProtocol to SharePoint; null or empty paths skip it.
                if (UserSettings.EnableConvertOneDrivePathToSharePointUrl && !string.IsNullOrEmpty(fld))
                {
                    ConvertPathToSharePointUrl(ref fld);
                }

                this.folderProtocol.Folder = fld;
                // The options list depends on the path, so it is refreshed before the usage index
                // below is set against it.
                this.RaisePropertyChanged("FilingLocationsOptions");
                // Tests the incoming value, not the mapped fld. A non-searchable path is forced to
                // Retrieval with the usage selector disabled; any other path resets to
                // DefaultFiling and unlocks it, discarding an earlier user choice, which is why
                // BuildFilingLocation saves the index before rewriting Folder.
                if (!Utilities.Locations.FilingLocations.IsSearchableProtocol(value))
                {
                    FilingLocationUsageTypeIndex = (int)FilingLocationUsageType.Retrieval;
                    IsUsageEnabled = false;
                }
                else
                {
                    FilingLocationUsageTypeIndex = (int)FilingLocationUsageType.DefaultFiling;
                    IsUsageEnabled = true;
                }

                this.RaisePropertyChanged("Folder");
            }
        }

        /// <summary>
        /// Converts 2013/2016 onedrive folder paths to sharepoint url.
        /// </summary>
        /// <param name="folderPath">Collection folder path.</param>
        public void ConvertPathToSharePointUrl(ref string folderPath)
        {
            // Each subkey is read for a MountPoint, a local path prefix, and a UrlNamespace that
            // replaces that prefix.
            using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey(@"Software\\SyncEngines\\Providers\\OneDrive"))
            {
                try
                {
                    var origString = folderPath;
                    bool isOneDriveFolder = false;
                    foreach (var subkeyName in regKey.GetSubKeyNames())
                    {
                        var innerKey = regKey.OpenSubKey(subkeyName);
                        var mountPoint = innerKey.GetValue("MountPoint").ToString();
                        // A plain case-sensitive prefix test; the first subkey whose MountPoint
                        // prefixes the path wins and later subkeys are not examined.
                        if (folderPath.StartsWith(mountPoint))
                        {
                            var urlNameSpace = innerKey.GetValue("UrlNamespace").ToString().TrimEnd('/');
                            if (innerKey.GetValue("IsFolderScope") != null)
                            {
                                // Keeps what follows the first '-' of the mount point's last
                                // segment, trimmed: a mount point ending "\Org - Docs" yields
                                // "Docs", so the namespace becomes UrlNamespace + "/Docs". With no
                                // '-', IndexOf gives -1 and the whole segment is kept.
                                var srLastName = mountPoint.Split('\\').Last();
                                var spFolderName = srLastName.Substring(srLastName.IndexOf('-') + 1).TrimStart();
                                urlNameSpace = urlNameSpace + "/" + spFolderName;
                            }

                            // Worked example: with mount point M and namespace N (after the
                            // folder-scope step), "M\A\B" becomes "N\A\B", then "N/A/B", then
                            // "SharePoint:N/A/B". Replace swaps every occurrence of M, not only
                            // the leading one.
                            folderPath = folderPath.Replace(mountPoint, urlNameSpace);
                            folderPath = folderPath.Replace("\\", "/");
                            folderPath = "SharePoint:" + folderPath;
                            CollectionLogger.Instance.Log("Found " + origString, "Convert to " + folderPath, ReportLevelType.Output);
                            // Switching to SharePoint lets SelectedFolder take the description
                            // from the URL and lets AddProtocolToFolderPath keep the already
                            // prefixed path.
                            this.SelectedLocationProtocol = LocationProtocols.LP_SharePoint;
                            isOneDriveFolder = true;
                            return;
                        }
                    }

                    // Reached only when no mount point matched, since a match returns from inside
                    // the loop.
                    if (!isOneDriveFolder)
                    {
                        CollectionLogger.Instance.Log("Cannot find OneDrive registry key", string.Empty, ReportLevelType.Warning);
                    }
                }
                catch (Exception e)
                {
                    // Any exception while reading the registry, such as a subkey lacking
                    // MountPoint (GetValue returns null and ToString throws), is logged as an
                    // error and not rethrown.
                    CollectionLogger.Instance.Log("Failed to find OneDrive registry path", e.Message, ReportLevelType.Error);
                }
            }
        }

        /// <summary>
        /// Gets or sets Description for the location.
        /// </summary>
        public string Description
        {
            get
            {
                return this.description;
            }

            set
            {
                this.description = value;
                this.RaisePropertyChanged("Description");
            }
        }

        /// <summary>
        /// Gets TextBox hint text for folder path.
        /// </summary>
        public string EmptyFolderString
        {
            get
            {
                var retVal = string.Empty;

                // Placeholder text for the folder box; SelectedLocationProtocol raises
                // EmptyFolderString when it changes, so the hint follows the protocol.
                switch (this.SelectedLocationProtocol)
                {
                    case LocationProtocols.LP_FileSystem:
                        retVal = "Select a folder";
                        break;

                    case LocationProtocols.LP_Outlook:
                        retVal = "Select an outlook folder";
                        break;

                    case LocationProtocols.LP_ProjectWise:
                        retVal = "Copy & Paste your link from ProjectWise here";
                        break;

                    case LocationProtocols.LP_SharePoint:
                        retVal = "Copy & Paste your link from SharePoint here";
                        break;

                    case LocationProtocols.LP_OneDrive:
                        retVal = "Copy & Paste your link from OneDrive here";
                        break;

                    case LocationProtocols.LP_ViewPoint:
                        retVal = "Copy & Paste your link from Viewpoint here";
                        break;

                    case LocationProtocols.LP_Synergy:
                        retVal = "Select synergy folder";
                        break;

                    case LocationProtocols.LP_Quatator:
                        retVal = "Copy & Paste your link from Quatator explorer here";
                        break;
                }

                return retVal;
            }
        }

        public int FilingLocationUsageTypeIndex
        {
            get => this.filingLocationUsageType;
            set
            {
                this.filingLocationUsageType = value;
                this.RaisePropertyChanged("FilingLocationUsageTypeIndex");
            }
        }

        public bool IsUsageEnabled
        {
            get => this.isUsageEnabled;
            set
            {
                this.isUsageEnabled = value;
                this.RaisePropertyChanged("IsUsageEnabled");
            }
        }

        /// <summary>
        /// Gets command to invoke while clicking browse button.
        /// </summary>
        public ICommand BrowseCommand
        {
            get
            {
                return new RelayCommand<object>((parameter) =>
                 {
                     string protocol;

                     // The parameter is either a LocationProtocols value, mapped to a protocol
                     // name here, or any other object whose ToString is used directly as the name.
                     if (parameter is LocationProtocols)
                     {
                         if (LocationProtocols.LP_Outlook.Equals(parameter))
                         {
                             protocol = "Outlook";
                         }
                         else if (LocationProtocols.LP_SharePoint.Equals(parameter))
                         {
                             protocol = "SharePoint";
                         }
                         else if (LocationProtocols.LP_OneDrive.Equals(parameter))
                         {
                             protocol = "OneDrive";
                         }
                         else if (LocationProtocols.LP_Synergy.Equals(parameter))
                         {
                             protocol = "Synergy";
                         }
                         else
                         {
                             // File system, ProjectWise, ViewPoint and Quatator all browse as
                             // "File".
                             protocol = "File";
                         }
                     }
                     else
                     {
                         protocol = parameter.ToString();
                     }

                     // Builds an empty FolderProtocol of that kind; BrowseFolder shows its picker
                     // owned by this window and reports whether the user chose something.
                     var pathToFolder = global::ValvaRo.LocationsStatus.Utilities.FolderProtocol.Build(protocol, string.Empty);

                     if (pathToFolder.BrowseFolder(this.window))
                     {
                         // SelectedFolder writes Folder, which resets the usage index; the index
                         // is then written back with its current value only to raise its change
                         // notification again.
                         this.SelectedFolder(pathToFolder);
                         var val = this.filingLocationUsageType;
                         this.FilingLocationUsageTypeIndex = val;
                     }

                     // Logged whether or not the browse was confirmed.
                     CollectionLogger.Instance.Log("Browsing Folder while adding a single location", pathToFolder.Folder, ReportLevelType.Output);
                 });
            }
        }

        /// <summary>
        /// Gets command to invoke while clicking change description button.
        /// </summary>
        public ICommand ChangeDescriptionCommand
        {
            // Enabled once there is a path or a description list to step through; the command
            // parameter is the step added to the current description's position.
            get { return new RelayCommand<object>(this.ChangeDescription, (e) => !string.IsNullOrEmpty(this.Folder) || this.Descriptions != null); }
        }

        /// <summary>
        /// Gets command to open help page on how to share locations.
        /// </summary>
        public ICommand OpenHelpPageCommand
        {
            get
            {
                return new RelayCommand<object>((e) => { Invoke.OpenHelpTopicLink("h_locations_sharing_locations"); }, null);
            }
        }

        /// <summary>
        /// Gets the index of the value in the given location array
        /// </summary>
        /// <param name="locArr">array of descriptions</param>
        /// <param name="cellValue">string value to get index for</param>
        /// <returns>the index of that string value</returns>
        public static int GetIndexOf(string[] locArr, string cellValue)
        {
            int intRetVal = -1;
            // The comparison ignores case and the loop does not stop at a hit, so with duplicates
            // the last matching index is returned, and -1 means no match: ["A","b","a"] with "a"
            // gives 2.
            for (int intLoop = 0; intLoop < locArr.Length; intLoop++)
            {
                if (locArr[intLoop].Equals(cellValue, StringComparison.OrdinalIgnoreCase))
                {
                    intRetVal = intLoop;
                }
            }

            return intRetVal;
        }

        public Dictionary<LocationProtocols, string> LocationProtocolDropDownItems
        {
            get
            {
                return this.locationProtocolDropDownItems;
            }
        }

        public LocationProtocols SelectedLocationProtocol
        {
            get
            {
                return this.selectedLocationProtocol;
            }

            set
            {
                // Notifications fire only on a real change; IsBrowseEnabled and EmptyFolderString
                // depend on the protocol, so they are raised with it.
                if (this.selectedLocationProtocol != value)
                {
                    this.selectedLocationProtocol = value;
                    this.RaisePropertyChanged("SelectedLocationProtocol");
                    this.RaisePropertyChanged("IsBrowseEnabled");
                    this.RaisePropertyChanged("EmptyFolderString");
                }
            }
        }

        public bool IsBrowseEnabled
        {
            get
            {
                // False whenever IsFolderReadOnly is false. Otherwise file system and Outlook are
                // browsable, SharePoint and OneDrive only with EnableSharePointBrowser, Synergy
                // only with EnableSynergyLocations, and ProjectWise, ViewPoint and Quatator never.
                return this.IsFolderReadOnly ? (this.SelectedLocationProtocol.Equals(LocationProtocols.LP_FileSystem) || this.SelectedLocationProtocol.Equals(LocationProtocols.LP_Outlook)
                    || ((this.SelectedLocationProtocol.Equals(LocationProtocols.LP_SharePoint) || this.SelectedLocationProtocol.Equals(LocationProtocols.LP_OneDrive)) && UserSettings.EnableSharePointBrowser) || (this.SelectedLocationProtocol.Equals(LocationProtocols.LP_Synergy) && UserSettings.EnableSynergyLocations)) : false;
            }
        }

        /// <summary>
        /// Gets or sets Descriptions of the folder.
        /// </summary>
        public string[] Descriptions { get; private set; }

        /// <summary>
        /// Entry order matters: BuildFilingLocation maps the selected position 0, 1, 2 to
        /// DefaultFiling, Filing, Retrieval, matching these three entries.
        /// </summary>
        public List<FilingLocationOptions> FilingLocationsWithFile()
        {
            return new List<FilingLocationOptions>
            {
                new FilingLocationOptions(FilingLocationUsageType.DefaultFiling, "File and search"),
                new FilingLocationOptions(FilingLocationUsageType.Filing, "Search"),
                new FilingLocationOptions(FilingLocationUsageType.Retrieval, "File"),
            };
        }

        /// <summary>
        /// Same first two entries as FilingLocationsWithFile, so positions 0 and 1 mean the same
        /// usage in both lists.
        /// </summary>
        public List<FilingLocationOptions> FilingLocationsWithoutFile()
        {
            return new List<FilingLocationOptions>
            {
                new FilingLocationOptions(FilingLocationUsageType.DefaultFiling, "File and search"),
                new FilingLocationOptions(FilingLocationUsageType.Filing, "Search"),
            };
        }

        /// <summary>
        /// Update properties after selecting a folder.
        /// </summary>
        /// <param name="folder">selected folder</param>
        public override void SelectedFolder(global::ValvaRo.LocationsStatus.Utilities.FolderProtocol folder)
        {
            // Base handling runs first; assigning Folder then applies the setter's drive mapping,
            // OneDrive rewrite and usage reset.
            base.SelectedFolder(folder);
            this.Folder = folder.Folder;

            // When the rewrite produced a SharePoint URL, the description is the text after the
            // last '/', e.g. "SharePoint:N/A/B" gives "B", and Descriptions keeps its earlier
            // value.
            if (UserSettings.EnableConvertOneDrivePathToSharePointUrl && this.SelectedLocationProtocol == LocationProtocols.LP_SharePoint)
            {
                this.Description = folder.Folder.Split('/').Last();
            }
            else
            {
                this.Descriptions = folder.Descriptions;
                // Otherwise the description defaults to the last entry of the folder's own list,
                // e.g. ["Projects", "Alpha"] gives "Alpha"; a null or empty list leaves
                // Description as it was.
                if (this.Descriptions != null && this.Descriptions.Length > 0)
                {
                    this.Description = this.Descriptions[this.Descriptions.Length - 1];
                }
            }
        }

        /// <summary>
        /// Checks if OK command can be executed.
        /// </summary>
        /// <param name="parameter">Ok button as parameter</param>
        /// <returns>True if OK command can be executed</returns>
        protected override bool CanExecute(object parameter)
        {
            // The description is required, so OK stays disabled until it is non-empty.
            return base.CanExecute(parameter) && !string.IsNullOrEmpty(this.description);
        }

        /// <summary>
        /// Build a list of selected locations.
        /// </summary>
        /// <returns>List of selected locations</returns>
        protected override System.Collections.ObjectModel.ReadOnlyCollection<EditableFilingLocation> BuildFilingLocation()
        {
            // Prefixing must happen before the location is built, because Folder is read
            // afterwards. Setting Folder resets the usage, so the user's choice is put back
            // unless the prefixed location locks it.
            var usageTypeIndex = this.FilingLocationUsageTypeIndex;
            this.AddProtocolToFolderPath();
            if (this.IsUsageEnabled)
            {
                this.FilingLocationUsageTypeIndex = usageTypeIndex;
            }

            // Position to usage: e.g. index 2 on a non-searchable path (the three-entry list,
            // "File") gives Retrieval; any value other than 1 or 2 falls back to DefaultFiling.
            var filingUsageType = FilingLocationUsageType.DefaultFiling;
            if (this.FilingLocationUsageTypeIndex == 1)
            {
                filingUsageType = FilingLocationUsageType.Filing;
            }
            else if (this.FilingLocationUsageTypeIndex == 2)
            {
                filingUsageType = FilingLocationUsageType.Retrieval;
            }
            Common.Statistics.ValvaRo.Logger.AddFeatureUsage("Collections::AddSingleFileSystemLocation");
            // Returns exactly one location, built from the prefixed Folder, the description field
            // and the chosen usage.
            return new List<EditableFilingLocation> { EditableFilingLocation.Build(this.Folder, this.description, filingUsageType) }.AsReadOnly();
        }

        /// <summary>
        /// this is a secondary check ensuring that the error icon cannot be boundary exceeded
        /// </summary>
        /// <param name="locArr">array of values - eg descriptions</param>
        /// <param name="index">the index you want to get value for</param>
        /// <returns>returns a string value or the value in the previous/next index (modded)</returns>
        private static string GetValueAtIndex(string[] locArr, int index)
        {
            string strRetVal = string.Empty;
            // Wraps at each end: any negative index gives the last element and any index at or
            // past the end gives the first, e.g. for ["a","b","c"], -1 gives "c" and 3 gives "a".
            // The array must not be empty.
            if (index < 0)
            {
                strRetVal = locArr[locArr.Length - 1];
            }
            else if (index >= locArr.Length)
            {
                strRetVal = locArr[0];
            }
            else
            {
                strRetVal = locArr[index];
            }

            return strRetVal;
        }

        /// <summary>
        /// Keys of the protocol drop-down; EmptyFolderString, IsBrowseEnabled, BrowseCommand and
        /// AddProtocolToFolderPath each branch on these values.
        /// </summary>
        public enum LocationProtocols
        {
            LP_FileSystem,
            LP_Outlook,
            LP_SharePoint,
            LP_OneDrive,
            LP_ProjectWise,
            LP_ViewPoint,
            LP_Synergy,
            LP_Quatator,
        }

        private void InitializeLocationProtocols(string folder)
        {
            this.locationProtocolDropDownItems = new Dictionary<LocationProtocols, string>();
            this.locationProtocolDropDownItems.Add(LocationProtocols.LP_FileSystem, "Local and network folder");
            if (UserSettings.EnableAddOutlookLocations)
            {
                this.locationProtocolDropDownItems.Add(LocationProtocols.LP_Outlook, "Outlook");
            }

            if (UserSettings.EnableAddSharePointLocations)
            {
                this.locationProtocolDropDownItems.Add(LocationProtocols.LP_SharePoint, "SharePoint");
            }

            if (UserSettings.EnableAddOneDriveLocations)
            {
                this.locationProtocolDropDownItems.Add(LocationProtocols.LP_OneDrive, "OneDrive");
            }

            if (UserSettings.EnableAddProjectwiseLocations)
            {
                this.locationProtocolDropDownItems.Add(LocationProtocols.LP_ProjectWise, "ProjectWise");
            }

            if (UserSettings.EnableAddViewPointLocations)
            {
                this.locationProtocolDropDownItems.Add(LocationProtocols.LP_ViewPoint, "Viewpoint");
            }

            if (UserSettings.EnableSynergyLocations)
            {
                this.locationProtocolDropDownItems.Add(LocationProtocols.LP_Synergy, "Synergy");
            }

            if (UserSettings.EnableQuatatorIntegration)
            {
                this.locationProtocolDropDownItems.Add(LocationProtocols.LP_Quatator, "Quatator");
            }

            // The starting protocol follows the folder passed in: Outlook for a path starting
            // "Outlook:" in any case, otherwise file system.
            if (!string.IsNullOrEmpty(folder) && folder.StartsWith("Outlook:", StringComparison.OrdinalIgnoreCase))
            {
                this.SelectedLocationProtocol = LocationProtocols.LP_Outlook;
            }
            else
            {
                this.SelectedLocationProtocol = LocationProtocols.LP_FileSystem;
            }
        }

        private void AddProtocolToFolderPath()
        {
            // With OneDrive conversion on, a path already rewritten to "SharePoint:" keeps its
            // form and only forces the protocol to SharePoint, whatever protocol is selected.
            if (UserSettings.EnableConvertOneDrivePathToSharePointUrl && this.Folder.StartsWith("SharePoint:", StringComparison.OrdinalIgnoreCase))
            {
                this.SelectedLocationProtocol = LocationProtocols.LP_SharePoint;
                return;
            }

            // Each branch adds its prefix only if missing, case-insensitively, so a second run
            // adds nothing; file system paths get no prefix. Each assignment goes back through the
            // Folder setter.
            switch (this.SelectedLocationProtocol)
            {
                case LocationProtocols.LP_Outlook:
                    if (!this.Folder.StartsWith("Outlook:", StringComparison.OrdinalIgnoreCase))
                    {
                        this.Folder = "Outlook:" + this.Folder;
                    }

                    break;

                // SharePoint and OneDrive share the "SharePoint:" prefix, and both leave the path
                // bare when AddJsonFormatLocations is on.
                case LocationProtocols.LP_SharePoint:
                    if (!(UserSettings.AddJsonFormatLocations || this.Folder.StartsWith("SharePoint:", StringComparison.OrdinalIgnoreCase)))
                    {
                        this.Folder = "SharePoint:" + this.Folder;
                    }

                    break;

                case LocationProtocols.LP_OneDrive:
                    if (!(UserSettings.AddJsonFormatLocations || this.Folder.StartsWith("SharePoint:", StringComparison.OrdinalIgnoreCase)))
                    {
                        this.Folder = "SharePoint:" + this.Folder;
                    }

                    break;

                case LocationProtocols.LP_ProjectWise:
                    if (!this.Folder.StartsWith("pw:", StringComparison.OrdinalIgnoreCase))
                    {
                        this.Folder = "pw:" + this.Folder;
                    }

                    break;

                case LocationProtocols.LP_ViewPoint:
                    // Simplifying comes first because it strips any "ViewPoint:" prefix while
                    // rewriting Folder; the prefix is added back just after.
                    this.SimplifyViewPointPath();
                    if (!this.Folder.StartsWith("ViewPoint:", StringComparison.OrdinalIgnoreCase))
                    {
                        this.Folder = "ViewPoint:" + this.Folder;
                    }

                    break;

                case LocationProtocols.LP_Synergy:
                    if (!this.Folder.StartsWith("Synergy:", StringComparison.OrdinalIgnoreCase))
                    {
                        this.Folder = "Synergy:" + this.Folder;
                    }

                    break;

                case LocationProtocols.LP_Quatator:
                    if (!this.Folder.StartsWith("Quatator:", StringComparison.OrdinalIgnoreCase))
                    {
                        this.Folder = "Quatator:" + this.Folder;
                    }

                    break;
            }
        }

        /// <summary>
        /// Simplify viewpoint location path so that the path can be read and used by valvaro and clients.
        /// </summary>
        private void SimplifyViewPointPath()
        {
            CollectionLogger.Instance.Log("Simplifying Viewpoint location path", this.Folder, ReportLevelType.Output);

            // Removes every occurrence of "ViewPoint:", in any case, from a local copy; Folder
            // itself is rewritten only at the end of each branch below.
            Regex viewpointProtocol = new Regex("ViewPoint:", RegexOptions.IgnoreCase);
            var folderPath = viewpointProtocol.Replace(this.Folder, string.Empty);

            Uri result;
            // Only absolute http or https addresses take the URL branch; anything else is treated
            // as a slash-separated path.
            if (Uri.TryCreate(folderPath, UriKind.Absolute, out result) && result != null
                && (result.Scheme == Uri.UriSchemeHttp || result.Scheme == Uri.UriSchemeHttps))
            {
                // Http/Https path is being used by Viewpoint.
                // https protocol along with domain name.
                var host = result.Host;

                // Path/Query string for required params.
                string containerGuid = "containerguid";
                string containerGuidValue = string.Empty;
                // Scans '&'-separated segments for a containerguid key in any case; a segment
                // counts only if splitting on '=' gives exactly two non-empty parts, and the first
                // match wins.
                foreach (var keyValue in folderPath.Split("&".ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
                {
                    var keyValuePair = keyValue.Split("=".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    if (keyValuePair.Length == 2 && !string.IsNullOrEmpty(keyValuePair[0]) && !string.IsNullOrEmpty(keyValuePair[1]))
                    {
                        var key = keyValuePair[0].Trim();
                        if (containerGuid.Equals(key, StringComparison.OrdinalIgnoreCase))
                        {
                            containerGuidValue = keyValuePair[1].Trim();
                            break;
                        }
                    }
                }

                // e.g. host "h" and containerguid "G" give "h&containerguid=G", which the caller
                // then prefixes to "ViewPoint:h&containerguid=G"; the scheme, path and other
                // parameters are dropped.
                if (!string.IsNullOrEmpty(containerGuidValue))
                {
                    // Attach location with domain name and containerGuid.
                    this.Folder = host + "&" + containerGuid + "=" + containerGuidValue;
                }
                else
                {
                    // fatal.
                    var message = "ViewPoint location url path is not in the correct format.";
                    // On this branch the error is logged and shown, Folder keeps its unsimplified
                    // value, and the caller still adds the prefix.
                    CollectionLogger.Instance.Log(message, folderPath, ReportLevelType.Error);
                    CollectionsMessageBox.Show(message, true, "Collections");
                }
            }
            else
            {
                // Path/Query string for slashes.
                var folderNames = folderPath.Split("\\/".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).Select(str => str.Trim()).ToArray();
                // Splits on both slash kinds, drops empty pieces, trims each and rejoins with
                // backslashes: " a / b\c" becomes "a\b\c".
                this.Folder = string.Join(@"\", folderNames);
            }

            CollectionLogger.Instance.Log("Simplified viewpoint location path", this.Folder, ReportLevelType.Output);
        }

        /// <summary>
        /// Gets descriptions and changes to the new value based on given index.
        /// </summary>
        /// <param name="parameter">index as parameter</param>
        private void ChangeDescription(object parameter)
        {
            string[] descriptions;
            // Candidates are the folder's Descriptions if there are any, else the path split on
            // both slash kinds; with neither there is nothing to step through.
            if (this.Descriptions != null && this.Descriptions.Length > 0)
            {
                descriptions = this.Descriptions;
            }
            else if (!string.IsNullOrEmpty(this.Folder))
            {
                var separator = new char[] { '\\', '/' };
                descriptions = this.Folder.Split(separator, StringSplitOptions.RemoveEmptyEntries);
            }
            else
            {
                return;
            }

            // The parameter is the step, converted with Convert.ToInt32: +1 moves to the next
            // candidate and -1 to the previous.
            int intCellIndex = Convert.ToInt32(parameter);
            int intDescriptionIndex = GetIndexOf(descriptions, this.Description);
            bool isYes = true;
            // A description not found among the candidates counts as typed by hand, and the user
            // must confirm before it is replaced; an empty description is replaced without asking.
            if (intDescriptionIndex == -1 && !string.IsNullOrEmpty(this.Description))
            {
                isYes = CollectionsMessageBox.Show(string.Format("\"{0}\" is an edited value. Do you want to change this?", this.Description), MessageBoxButton.YesNo, "Collections");
            }

            if (isYes)
            {
                // Worked example: candidates ["a","b","c"] and Description "c" (index 2), step +1
                // gives 3, which wraps to "a". For a confirmed edited value the index is -1, so +1
                // gives "a" and -1 gives "c".
                this.Description = GetValueAtIndex(descriptions, intDescriptionIndex + intCellIndex);
            }
        }
    }
}
