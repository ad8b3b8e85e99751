/*
 * Backs a grid of filing records. UpdateResults reads records from the cache processor for the
 * time window chosen in the up-to list, and rebuilds the observable collection and its
 * ListCollectionView only when the set of guid, status and update-time keys changes; it then
 * restores the earlier selection by guid and reapplies the show filter. Grid load and scroll
 * events record which rows are visible, and a three-second timer hands that list to the location
 * status manager on a worker thread. Commands act on SelectedItems; refiling asks a locations
 * dialog for destinations and writes new records inside transactions on two databases.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Security;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Pellenex.Diagnostics;
using Pellenex.ValvaRo.CacheFiler;
using Pellenex.ValvaRo.ConsoleUI.Model;
using Pellenex.Wpf;
using Pellenex.Wpf.Behaviours;
using Cyredor.DmLib.Clr;
using Logger = Pellenex.Diagnostics.Logger;
using Pellenex.UserInterface;
using System.Collections.ObjectModel;
using Pellenex.ValvaRo.StoresDb;
using System.Threading;

namespace Pellenex.ValvaRo.ConsoleUI.ViewModels
{
	/// <summary>
	/// Filing Status view model
	/// </summary>
	public class FilingActivityViewModel : BindableObject, IDisposable
	{
		/// <summary>
		/// Provides access to the ui drop down options
		/// </summary>
		private DropDownLists dropDownLists;

		/// <summary>
		/// Holds the Up to selected value
		/// </summary>
		private UpToListCriteria uptoCriteriaSelectedValue;

		/// <summary>
		/// Collection of Items staging to be filed in outlook
		/// </summary>
		private readonly ObservableCollection<FilingItem> items = new ObservableCollection<FilingItem>();

		/// <summary>
		/// Collection of Items Guid
		/// </summary>
		private readonly HashSet<string> itemsCurrentSet = new HashSet<string>();

		/// <summary>
		/// Collection of Items guid coming from database on each refresh
		/// </summary>
		private readonly HashSet<string> itemsNewSet = new HashSet<string>();

		/// <summary>
		/// Holds the show selected value
		/// </summary>
		private ShowListCriteria showCriteriaSelectedValue;

		/// <summary>
		/// Holds the selected Items
		/// </summary>
		private IList selectedItems;

		/// <summary>
		/// Provides the logging instance
		/// </summary>
		private static Logger logger = new Logger("FilingActivity");

		/// <summary>
		/// View Source for the data
		/// </summary>
		private ListCollectionView view;

		/// <summary>
		/// Volatile Registry setting
		/// </summary>
		private Microsoft.Win32.RegistryKey registry;

		/// <summary>
		/// Get the locations from Windows Locations Api's
		/// </summary>
		private LocationsUtility locationsUtility;

		/// <summary>
		/// Whether the object has been disposed
		/// </summary>
		private bool disposed;

		/// <summary>
		/// Object to store and fetch CacheFiler properties.
		/// </summary>
		private Processor cacheprocessor = null;

		/// <summary>
		/// Sync object
		/// </summary>
		private static object syncRoot = new object();

		/// <summary>
		/// Data Table object to Filter and select list of location guids and status for fetching location details
		/// </summary>
		private static DataTable locationsTable;

		/// <summary>
		/// The file path of locations status database
		/// </summary>
		private string locationsDatabaseFilePath = string.Empty;

		/// <summary>
		/// The name of locations status database
		/// </summary>
		private string locationsDatabaseName = "LocationsStatus.db";

		/// <summary>
		/// Contains the location status as of now in view
		/// </summary>
		private List<FilingItem> iteminView = new List<FilingItem>();

        /// <summary>
        /// Status refresh timer
        /// </summary>
        private System.Timers.Timer statusRefreshTimer;

        /// <summary>
        /// Status refresh interval: 3 seconds
        /// </summary>
        private int statusRefreshInterval = 3000;

        /// <summary>
        /// Status refresh loack object
        /// </summary>
        private object statusRefreshLockObject = new object();

        /// <summary>
        /// Object to check whether the exception log should be logged or not in fetch location status
        /// </summary>
        private int loopWarningLogCount = 0;

        /// <summary>
        /// Max limit for exception warning log in fetch location status
        ///  </summary>
        private int loopWarningLogMaxCount = 200;

        /// <summary>
        /// Initializes a new instance of the <see cref="FilingActivityViewModel"/> class.
        /// </summary>
        internal FilingActivityViewModel()
        {
            #region Location status database

            // Picks the folder for the locations status database: the redirected root from user
            // settings when it is set, otherwise the per-user local data directory.
            string locationsDatabaseDirectoryPath = string.Empty;
            string redirectedRootDirectory = Common.Registry.UserSettings.Redirected_RootDirectory;
            if (!string.IsNullOrEmpty(redirectedRootDirectory))
            {
                locationsDatabaseDirectoryPath = redirectedRootDirectory;
            }
            else
            {
                locationsDatabaseDirectoryPath = Common.Locations.Locator.UserLocalPellenexValvaRoDataDirectory;
            }

            // The database file name is appended to whichever folder was chosen; a redirected root
            // of D:\Data gives D:\Data\LocationsStatus.db.
            locationsDatabaseFilePath = Path.Combine(locationsDatabaseDirectoryPath, locationsDatabaseName);

            #endregion

            logger.Profile();

            // Create the locations data table
            locationsTable = new DataTable("Locations");
            // The table is static, so each construction replaces the one shared by every instance;
            // it holds two string columns, LocationGUID and Status.
            locationsTable.Columns.Add(new DataColumn("LocationGUID", typeof(string)));
            locationsTable.Columns.Add(new DataColumn("Status", typeof(string)));

            this.dropDownLists = new DropDownLists();
            this.locationsUtility = new LocationsUtility();
            // These defaults are set before GetRegistrySettings opens the key. While registry is
            // still null, the setter refreshes results when the value changes but writes nothing
            // back.
            this.UpToCriteriaSelectedValue = UpToListCriteria.LastWeek;
            this.ShowCriteriaSelectedValue = ShowListCriteria.All;
            // Opens or creates the settings key and, if an up-to value is stored there, applies it
            // through the property; when that value differs, results are refreshed again and
            // saved.
            this.GetRegistrySettings();
            // Created after the first UpdateResults calls made by the setters above. Those calls
            // get through because SelectedItems is still null, so the save step is skipped, and
            // the restore step checks CachedSelection for null.
            CachedSelection = new List<string>();

            // With AutoReset on, Elapsed fires every 3000 ms until the timer is stopped. No
            // synchronizing object is set, so the handler runs on a thread-pool thread, not the UI
            // thread.
            statusRefreshTimer = new System.Timers.Timer(statusRefreshInterval);
            statusRefreshTimer.Elapsed += StatusRefreshTimer_Elapsed;
            statusRefreshTimer.AutoReset = true;

            // Starting is skipped when the registry disables location status, so no polling
            // happens until StartLocationsStatusRefreshTimer is called again with the setting
            // cleared.
            StartLocationsStatusRefreshTimer();
        }

        #region Property Registrations

        /// <summary>
        /// Provides the activty status drop down list entries
        /// </summary>
        public DropDownLists ActivityDropDownLists
        {
            get { return this.dropDownLists; }
        }

        /// <summary>
        /// Gets or sets the item selected in view
        /// </summary>
        public ListCollectionView View
        {
            get
            {
                return this.view;
            }

            set
            {
                // UpdateResults replaces the view whenever the records change; the notification
                // makes the grid rebind, and the new view has no filter until FilterView runs.
                this.view = value;
                this.RaisePropertyChanged("View");
            }
        }

        /// <summary>
        /// Gets or sets the selected Up to criteria item
        /// </summary>
        public UpToListCriteria UpToCriteriaSelectedValue
        {
            get
            {
                return this.uptoCriteriaSelectedValue;
            }

            set
            {
                // The equality check stops a repeated selection of the same value from reloading
                // records and rewriting the registry.
                if (this.uptoCriteriaSelectedValue != value)
                {
                    this.uptoCriteriaSelectedValue = value;
                    // Records are reloaded before the value is saved, so
                    // ActivityDisplayRangeQueryText already matches the new choice. The save is
                    // skipped while registry is null during construction.
                    this.UpdateResults();
                    if (this.registry != null)
                    {
                        // Stored as its integer value, which GetRegistrySettings reads back and
                        // checks with Enum.IsDefined.
                        this.registry.SetValue("FilingActivityUpTo", (int)this.uptoCriteriaSelectedValue);
                    }

                    // Raised after the reload, so bindings see the new value only once the grid
                    // contents already match it.
                    this.RaisePropertyChanged("UpToCriteriaSelectedValue");
                }
            }
        }

        /// <summary>
        /// Gets or sets the Show criteria item
        /// </summary>
        public ShowListCriteria ShowCriteriaSelectedValue
        {
            get
            {
                return this.showCriteriaSelectedValue;
            }

            set
            {
                // Only the filter changes here. No records are reloaded, because the show list
                // narrows the rows already fetched.
                if (this.showCriteriaSelectedValue != value)
                {
                    this.showCriteriaSelectedValue = value;
                    this.FilterView();
                    this.RaisePropertyChanged("ShowCriteriaSelectedValue");
                }
            }
        }

        /// <summary>
        /// Gets or sets the Selected Cached items
        /// </summary>
        public IList SelectedItems
        {
            get
            {
                return this.selectedItems;
            }

            set
            {
                // The grid's selected-items list is bound here. UpdateResults adds restored rows
                // straight into this object, so it must accept Add.
                this.selectedItems = value;
                this.RaisePropertyChanged("SelectedItems");
            }
        }

        /// <summary>
        /// Gets or sets the items in view
        /// </summary>
        public List<FilingItem> ItemsInView
        {
            get
            {
                return this.iteminView;
            }

            set
            {
                // The list is replaced only when the new one has an element the old one lacks. Old
                // [A, B] with new [B] keeps [A, B]; new [B, C] replaces it. An empty new list
                // never clears the old one. The setter swaps the reference and never changes a
                // list in place, and the timer thread reads the field on each tick.
                if (value.Except(this.iteminView).Count() > 0)
                {
                    this.iteminView = value;
                }
            }
        }

        #endregion

        #region Command Registration

        /// <summary>
        /// Gets or sets Cancel Filing Command
        /// </summary>
        public ICommand CancelFilingCommand
        {
            get
            {
                // A new RelayCommand is built on every get. Its can-execute delegate enables it
                // when any selected item reports CanBeCancelled.
                return new RelayCommand<object>(
                    (paramter) =>
                       {
                           var selectedItems = (this.SelectedItems?.Cast<FilingItem>()).ToList();
                           if (selectedItems != null)
                           {
                               logger.Profile();
                               // Uncancellable items in a mixed selection are dropped here:
                               // selecting three items of which one reports CanBeCancelled cancels
                               // just that one.
                               var items = (from item in selectedItems where item.CanBeCancelled select item).ToList();
                               if (this.CacheProcessor != null)
                               {
                                   try
                                   {
                                       // Items are cancelled one at a time by ItemId. If a call
                                       // throws, the items before it stay cancelled and the rest
                                       // are not attempted.
                                       items.ForEach((item) => this.CacheProcessor.CancelItemFilingWithItemId(item.ItemId));
                                   }
                                   catch (SQLiteException ex)
                                   {
                                       // A busy database is reported in the session log and the
                                       // window switches to that tab instead of failing. Any other
                                       // SQLite error is logged and rethrown to the caller.
                                       if (ex.ResultCode == SQLiteErrorCode.Busy)
                                       {
                                           Pellenex.ValvaRo.ConsoleUI.Utilities.ConsoleUILogger.Instance.Log(
                                               $"Unable to CancelItemFiling (database busy)",
                                               ex,
                                               ReportLevelType.Error);

                                           SessionLogViewModel.Log(Pellenex.ValvaRo.ConsoleUI.Properties.Resources.CancelFilingItem + ": " + Pellenex.ValvaRo.ConsoleUI.Properties.Resources.DatabaseBusyWarning);
                                           Manager.ShiftToSessionLogTab();
                                       }
                                       else
                                       {
                                           Pellenex.ValvaRo.ConsoleUI.Utilities.ConsoleUILogger.Instance.Log(
                                           $"Unable to CancelItemFiling (Unknown SQLiteException)",
                                           ex,
                                           ReportLevelType.Error);
                                           throw;
                                       }
                                   }
                               }
                               else
                               {
                                   // CacheProcessor is null only after a busy database stopped its
                                   // creation; nothing is cancelled in that case, and the next use
                                   // tries to create it again.
                                   Pellenex.ValvaRo.ConsoleUI.Utilities.ConsoleUILogger.Instance.Log(
                                           $"Failed to CancelItemFiling() as there is no Cacheprocessor object",
                                           string.Empty,
                                           ReportLevelType.Error);
                               }

                           }
                       }, (e) => this.CanMsgBeCancelled());
            }
        }

        /// <summary>
        /// Gets or sets the Copy To clipboard command
        /// </summary>
        public ICommand CopyToClipboardCommand
        {
            get
            {
                return new RelayCommand<object>(
                    (e) =>
                    {
                        var items = (SelectedItems?.Cast<FilingItem>()).ToList();

                        if (items != null)
                        {
                            logger.Profile();
                            
                            // Keeps items whose Status is Completed, ignoring case, and whose file
                            // exists at LocationPath plus a backslash plus Filename; C:\Files with
                            // a.msg gives C:\Files\a.msg.
                            var itemsWithAccessiblePath = (from item in items
                                                           where File.Exists(item.LocationPath + "\\" + item.Filename) && string.Equals(item.Status, "Completed", StringComparison.OrdinalIgnoreCase)
                                                           select item).ToList();

                            // CopyToClipboard checks each file's existence again, and logs a
                            // warning instead of copying when no path is left.
                            this.CopyToClipboard(itemsWithAccessiblePath);
                        }
                    },
                    (e) =>
                    {
                        // The can-execute rule matches the filter above: the command is enabled
                        // when at least one selected item would pass it.
                        return this.CanMsgBeCopied();
                    });
            }
        }

        /// <summary>
        /// Gets the help command (link to the ValvaRo dashboard)
        /// </summary>
        public ICommand HelpCommand
        {
            get
            {
                return new RelayCommand<object>(
                    (e) =>
                    {
                        // Opens the help topic whose key is h_dashboard through the shared menu
                        // helper.
                        Common.Menu.Invoke.OpenHelpTopicLink("h_dashboard");
                    });
            }
        }

        /// <summary>
        /// Gets the tutorials command
        /// </summary>
        public ICommand TutorialsCommand
        {
            get
            {
                return new RelayCommand<object>(
                    (e) =>
                    {
                        // The fixed address is checked as an HTTP or HTTPS URL before it is passed
                        // to Process.Start.
                        string targetUri = Common.Utilities.UriValidator.ValidateHttpUrl("https://www.product-tutorials.example/tutorials", "url");
                        Process.Start(new ProcessStartInfo(targetUri));
                    });
            }
        }

        /// <summary>
        /// Gets or sets the Open From Cache command
        /// </summary>
        public ICommand OpenFromCacheCommand
        {
            get
            {
                return new RelayCommand<object>(
                    (paramter) =>
                    {
                        // Uses the first selected item. The can-execute check allows this only
                        // when exactly one item is selected, it reports CanBeOpened, and its
                        // cached copy exists.
                        var item = (from FilingItem i in this.SelectedItems select i).ToList()[0];

                        if (item != null)
                        {
                            logger.Profile();

                            // This is the guid-named .msg copy in the cache directory, not the
                            // filed copy at the location.
                            string cachedFileName = this.GetCacheFileName(item);

                            // Existence is checked again because the file can vanish between the
                            // can-execute query and execution; a missing file gets the same
                            // message as a rejected path.
                            if (File.Exists(cachedFileName))
                            {
                                try
                                {
                                    // A path rejected here surfaces as ArgumentException or
                                    // SecurityException, caught below and shown to the user as the
                                    // cached file no longer being available.
                                    string sanitizedPath = Common.Utilities.ProcessSanitizer.SanitizeFilePath(cachedFileName, "cacheMessage");
                                    // Shell execution opens the file in whatever application is
                                    // associated with its extension.
                                    var psi = new ProcessStartInfo
                                    {
                                        FileName = sanitizedPath,
                                        UseShellExecute = true
                                    };
                                    Process.Start(psi);
                                }
                                catch (ArgumentException ex)
                                {
                                    logger.Log("Cache file path failed validation", ex, ReportLevelType.Warning);
                                    CustomMessageBox.Show(Properties.Resources.UICaption, Properties.Resources.CachedFileNolongerAvailable, Properties.Resources.OpenFromFiledLocation);
                                }
                                catch (SecurityException ex)
                                {
                                    logger.Log("Cache file path blocked by security validation", ex, ReportLevelType.Warning);
                                    CustomMessageBox.Show(Properties.Resources.UICaption, Properties.Resources.CachedFileNolongerAvailable, Properties.Resources.OpenFromFiledLocation);
                                }
                            }
                            else
                            {
                                logger.Log(Properties.Resources.CachedFileNolongerAvailable, cachedFileName, ReportLevelType.Warning);
                                CustomMessageBox.Show(Properties.Resources.UICaption, Properties.Resources.CachedFileNolongerAvailable, Properties.Resources.OpenFromFiledLocation);
                            }
                        }
                    },
                    (e) => this.CanSelectedItemBeOpenedFromCache);
            }
        }

        /// <summary>
        /// Gets or sets the Explore command
        /// </summary>
        public ICommand ExploreCommand
        {
            get
            {
                return new RelayCommand<object>(
                    (paramter) =>
                    {
                        // Uses the first selected item. IsLocationActive enables the command only
                        // for a single selection whose LocationPath is not empty.
                        var item = (from FilingItem i in this.SelectedItems select i).ToList()[0];

                        if (item != null)
                        {
                            logger.Profile();

                            try
                            {
                                // Trailing backslashes are removed before paths are joined, so
                                // C:\Files\ becomes C:\Files.
                                string locationPathForFile = item.LocationPath?.TrimEnd('\\');
                                string filePath = string.Empty;
                                // Only the File protocol builds a file path. Json resolves the
                                // location to its full path, and any other protocol leaves
                                // filePath empty, so File.Exists fails and the location itself is
                                // opened below.
                                if (string.Equals(item.LocationProtocol, "File", StringComparison.OrdinalIgnoreCase))
                                {
                                    filePath = Path.Combine(locationPathForFile, item.Filename);
                                }
                                else if (string.Equals(item.LocationProtocol, "Json", StringComparison.OrdinalIgnoreCase))
                                {
                                    // The protocol name is put back in front before lookup, so a
                                    // Json location stored as a\b is resolved from Json:a\b.
                                    locationPathForFile = Common.Utilities.JsonLocation.GetLocationFromPath(item.LocationProtocol + ":" + locationPathForFile).GetFullPath();
                                }

                                // When the filed file exists, Explorer opens its folder with the
                                // file selected; otherwise the location's folder or URL is opened.
                                if (File.Exists(filePath))
                                {
                                    // Select the file in Explorer
                                    string sanitizedItemPath = Common.Utilities.ProcessSanitizer.SanitizeFilePath(filePath, "itemPath");
                                    // The path is quoted inside the /select argument so spaces do
                                    // not split it. UseShellExecute is false because explorer.exe
                                    // is started directly.
                                    var psi = new ProcessStartInfo
                                    {
                                        FileName = "explorer.exe",
                                        Arguments = "/select, \"" + sanitizedItemPath + "\"",
                                        UseShellExecute = false
                                    };
                                    Process.Start(psi);
                                }
                                else
                                {
                                    // Validate locationPathForFile before launching (remote URL or local path)
                                    string sanitizedLocationPath;
                                    // An absolute http or https location is checked as a URL and
                                    // anything else as a file path; either way the result is
                                    // opened through the shell's default handler.
                                    if (System.Uri.TryCreate(locationPathForFile, System.UriKind.Absolute, out var uri) &&
                                        (uri.Scheme == System.Uri.UriSchemeHttp || uri.Scheme == System.Uri.UriSchemeHttps))
                                    {
                                        // Remote HTTP(S) URL
                                        sanitizedLocationPath = Common.Utilities.UriValidator.ValidateHttpUrl(locationPathForFile, "locationPath");
                                    }
                                    else
                                    {
                                        // Local path
                                        sanitizedLocationPath = Common.Utilities.ProcessSanitizer.SanitizeFilePath(locationPathForFile, "locationPath");
                                    }

                                    var psi = new ProcessStartInfo
                                    {
                                        FileName = sanitizedLocationPath,
                                        UseShellExecute = true
                                    };
                                    Process.Start(psi);
                                }
                            }
                            catch (Win32Exception ex)
                            {
                                // Process.Start reports a launch failure, such as no associated
                                // application, as a Win32Exception; its message is shown
                                // unchanged.
                                CustomMessageBox.Show(Properties.Resources.UICaption, ex.Message, string.Empty);
                            }
                            catch (ArgumentException ex)
                            {
                                // Validation failures are logged as warnings and shown to the
                                // user, and nothing is launched.
                                logger.Log("Path validation failed in ExploreCommand", ex, ReportLevelType.Warning);
                                CustomMessageBox.Show(Properties.Resources.UICaption, ex.Message, string.Empty);
                            }
                            catch (SecurityException ex)
                            {
                                logger.Log("Path blocked by security validation in ExploreCommand", ex, ReportLevelType.Warning);
                                CustomMessageBox.Show(Properties.Resources.UICaption, "The file path contains content that cannot be opened for security reasons.", string.Empty);
                            }
                        }
                    },
                    (e) => this.IsLocationActive());
            }
        }

        /// <summary>
        /// Gets or sets the Open command
        /// </summary>
        public ICommand OpenCommand
        {
            get
            {
                return new RelayCommand<object>(
                    (paramter) =>
                    {
                        // CanMsgBeOpened guarantees a single selection that is Completed, reports
                        // CanBeOpened, and has an existing file at its location.
                        var item = (from FilingItem i in this.SelectedItems select i).ToList()[0];

                        if (item != null)
                        {
                            logger.Profile();

                            // This is the filed copy at the destination, unlike
                            // OpenFromCacheCommand, which opens the guid-named copy in the cache.
                            string eml = Path.Combine(item.LocationPath, item.Filename);
                            try
                            {
                                string sanitizedEmlPath = Common.Utilities.ProcessSanitizer.SanitizeFilePath(eml, "msg");
                                var psi = new ProcessStartInfo
                                {
                                    FileName = sanitizedEmlPath,
                                    UseShellExecute = true
                                };
                                Process.Start(psi);
                            }
                            catch (Win32Exception ex)
                            {
                                CustomMessageBox.Show(Properties.Resources.UICaption, ex.Message, string.Empty);
                            }
                            catch (ArgumentException ex)
                            {
                                logger.Log("Path validation failed in OpenCommand", ex, ReportLevelType.Warning);
                                CustomMessageBox.Show(Properties.Resources.UICaption, ex.Message, string.Empty);
                            }
                            catch (SecurityException ex)
                            {
                                logger.Log("Path blocked by security validation in OpenCommand", ex, ReportLevelType.Warning);
                                CustomMessageBox.Show(Properties.Resources.UICaption, "The file path contains content that cannot be opened for security reasons.", string.Empty);
                            }
                        }
                    },
                    (e) => this.CanMsgBeOpened());
            }
        }

        /// <summary>
        /// Gets or sets the Edit Location command
        /// </summary>
        public ICommand EditLocation
        {
            get
            {
                return new RelayCommand<object>(
                    (paramter) =>
                    {
                        // Enabled only for one selected item whose location is not empty and whose
                        // collection type is not autodiscovery.
                        var item = (from FilingItem i in this.SelectedItems select i).ToList()[0];

                        if (item != null)
                        {
                            logger.Profile();
                            // The collection path and tool path are computed before the try, so
                            // the Win32Exception handler can report both.
                            var path = this.locationsUtility.GetCollectionPath(item.LocationGuid);
                            var locationsToolExePath = Path.Combine(Common.Locations.Locator.InstallationDirectory, "x86", "ValvaRo.Collections.exe");

                            try
                            {
                                // Sanitize arguments to prevent command injection
                                string sanitizedPath = Common.Utilities.ProcessSanitizer.SanitizeFilePath(path, "collectionPath");
                                // Each part is checked by its own kind: the collection path and
                                // tool path as file paths, and the location guid as a plain
                                // argument.
                                string sanitizedItemGuid = Common.Utilities.ProcessSanitizer.SanitizeArgument(item.LocationGuid, "LocationGuid");
                                string sanitizedToolPath = Common.Utilities.ProcessSanitizer.SanitizeFilePath(locationsToolExePath, "locationsToolExePath");

                                // The path is quoted and the guid follows unquoted; path C:\My
                                // Coll with guid g gives the argument string "C:\My Coll" g,
                                // quotes included.
                                string arguments = "\"" + sanitizedPath + "\" " + sanitizedItemGuid;

                                var psi = new ProcessStartInfo
                                {
                                    FileName = sanitizedToolPath,
                                    Arguments = arguments,
                                    UseShellExecute = false
                                };
                                // UseShellExecute is false, so the tool executable starts directly
                                // with these arguments.
                                Process.Start(psi);
                            }
                            catch (Win32Exception ex)
                            {
                                // A launch failure, such as a missing executable, logs both paths
                                // and shows the tool path to the user.
                                string exceptionString = "Unable to launch the Locations tool.\nCollection Path: " + path + "\nLocations Executable Path: " + locationsToolExePath;
                                logger.Log(exceptionString, ex, ReportLevelType.Error);
                                Pellenex.Wpf.Themes.CustomControls.MessageBox.CustomMessageBox.Show(Properties.Resources.ErrorUnabletoLaunchLoctionsTool + "\n" + locationsToolExePath, "ValvaRo", Pellenex.Wpf.Themes.CustomControls.MessageBox.MessageBoxIcon.Error);
                            }
                            catch (ArgumentException ex)
                            {
                                logger.Log("Path validation failed in EditLocation", ex, ReportLevelType.Warning);
                                Pellenex.Wpf.Themes.CustomControls.MessageBox.CustomMessageBox.Show(ex.Message, "ValvaRo", Pellenex.Wpf.Themes.CustomControls.MessageBox.MessageBoxIcon.Error);
                            }
                            catch (SecurityException ex)
                            {
                                logger.Log("Path blocked by security validation in EditLocation", ex, ReportLevelType.Warning);
                                Pellenex.Wpf.Themes.CustomControls.MessageBox.CustomMessageBox.Show("The file path contains content that cannot be opened for security reasons.", "ValvaRo", Pellenex.Wpf.Themes.CustomControls.MessageBox.MessageBoxIcon.Error);
                            }
                        }
                    },
                    (e) => this.IsLocationActive() && !this.IsAutoDiscoveryType());
            }
        }

        /// <summary>
        /// Gets or sets the Move to command
        /// </summary>
        public ICommand MoveToCommand
        {
            get
            {
                // Enabled when any selected item is Completed with a cached copy and any item,
                // possibly a different one, uses one of the four movable location protocols.
                // MoveTo then keeps only the items that meet every condition together.
                return new RelayCommand<object>(
                    this.MoveTo,
                    (e) => this.ExistsInCache() && this.CanMsgBeMoved());
            }
        }

        /// <summary>
        /// Gets or sets the copy to command
        /// </summary>
        public ICommand CopyToCommand
        {
            get
            {
                // Copy has no protocol rule: any selected Completed item with a cached copy can be
                // copied.
                return new RelayCommand<object>(
                    this.CopyTo,
                    (e) => this.ExistsInCache());
            }
        }

        /// <summary>
        /// Gets or sets the bring item in the view
        /// </summary>
        public ICommand RequestBringIntoViewCommand
        {
            get
            {
                return new RelayCommand<RequestBringIntoViewEventArgs>(
                    (RequestBringIntoViewEventArgs parameter) =>
                    {
                        // Bound to the grid's RequestBringIntoView event, so clicking a partly
                        // hidden cell does not scroll the grid sideways.
                        this.StopAutoScrollOfDataGridColumns(parameter);
                    });
            }
        }

        /// <summary>
        /// Gets or sets the preview key down command
        /// </summary>
        public ICommand PreviewMouseDownCommand
        {
            get
            {
                return new RelayCommand<MouseButtonEventArgs>(
                    (MouseButtonEventArgs parameter) =>
                    {
                        // Mouse presses on the expand button toggle row details; the Return key is
                        // handled through PreviewKeyDownCommand.
                        this.PreviewMouseDown(parameter);
                    });
            }
        }

        /// <summary>
        /// Gets or sets the preview key down command
        /// </summary>
        public ICommand PreviewKeyDownCommand
        {
            get
            {
                return new RelayCommand<KeyEventArgs>(
                    (KeyEventArgs parameter) =>
                    {
                        this.PreviewKeyDown(parameter);
                    });
            }
        }

        /// <summary>
        /// Gets or sets the row double click command
        /// </summary>
        public ICommand DatagridRowMouseDoubleClickCommand
        {
            get
            {
                return new RelayCommand<MouseButtonEventArgs>(
                    (MouseButtonEventArgs parameter) =>
                    {
                        // Double-clicking anywhere on a row toggles the same details panel as the
                        // expand button.
                        this.RowMouseDoubleClick(parameter);
                    });
            }
        }

        /// <summary>
        /// Gets or sets the data grid loaded command
        /// </summary>
        public ICommand GridLoadedCommand
        {
            get
            {
                // Loading and scrolling both feed GetItemsInView, which decides which rows the
                // status timer polls.
                return new RelayCommand<RoutedEventArgs>(this.OnGridLoaded);
            }
        }

        /// <summary>
        /// Gets or sets the scroll changed command
        /// </summary>
        public ICommand ScrollChangedCommand
        {
            get
            {
                return new RelayCommand<RoutedEventArgs>(this.OnScrollChanged);
            }
        }

        #endregion

        /// <summary>
        /// Implement timer start and stop
        /// </summary>
        public void StartLocationsStatusRefreshTimer()
        {
            // The registry is read on every call, so clearing the disable setting takes effect the
            // next time this runs.
            if (!this.IsLocationsStatusDisabled)
            {
                if (statusRefreshTimer != null)
                {
                    statusRefreshTimer.Start();
                }
            }
        }

        /// <summary>
        /// Stops the location status refresh timer
        /// </summary>
        public void StopLocationsStatusRefreshTimer()
        {
            if (statusRefreshTimer != null)
            {
                // Stop prevents further ticks but does not wait for a StatusRefreshTimer_Elapsed
                // call that is already running.
                statusRefreshTimer.Stop();
            }
        }

        /// <summary>
        /// Gets the registry key value to check if the locations status is disabled in ValvaRo dashboard
        /// </summary>
        public bool IsLocationsStatusDisabled
        {
            get
            {
                // Location status is enabled by default: a missing
                // DisableLocationStatusInDashboard value leaves isDisabled false.
                bool isDisabled = false;
                var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\brineLix\ValvaRo");
                object value = key.GetValue("DisableLocationStatusInDashboard");
                if (value != null)
                {
                    // Convert.ToBoolean treats a non-zero DWORD as true and accepts the strings
                    // True or False in any case, without depending on the user's culture.
                    isDisabled = Convert.ToBoolean(value, System.Globalization.CultureInfo.InvariantCulture);
                }

                return isDisabled;
            }
        }

        /// <summary>
        /// Triggers when the refresh locations status timer started
        /// </summary>
        /// <param name="sender">The event handler</param>
        /// <param name="e">The event argument</param>
        private void StatusRefreshTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // TryEnter makes a tick give up when the previous one still holds the lock, so status
            // retrieval never runs twice at once; skipped ticks are not queued.
            if (Monitor.TryEnter(this.statusRefreshLockObject))
            {
                try
                {
                    // Passes the list held in the field at this moment. The grid thread may
                    // replace the field during the call, and the next tick picks up the new list.
                    LocationStatusManager.StartRetrievingLocationStatus(this.iteminView);
                }
                catch (Exception ex)
                {
                    // At most 200 warnings are logged over the life of the view model. The counter
                    // is never reset, so later failures are not logged.
                    if (this.loopWarningLogCount < this.loopWarningLogMaxCount)
                    {
                        this.loopWarningLogCount++;
                        logger.Log("Exception in retrieving status refresh timer", ex, ReportLevelType.Warning);
                    }
                }
                finally
                {
                    // Released in finally, so an exception cannot leave the lock held and make
                    // every later tick give up.
                    Monitor.Exit(this.statusRefreshLockObject);
                }
            }
        }

        /// <summary>
        /// Gets or sets the display range query text
        /// </summary>
        public string ActivityDisplayRangeQueryText { get; set; }

        /// <summary>
        /// Gets a value indicating whether the single cache item message can be opened
        /// </summary>
        private bool CanSelectedItemBeOpenedFromCache
        {
            get
            {
                FilingItem item;
                bool result = false;
                // True only for exactly one selected item that reports CanBeOpened and has its
                // guid-named .msg in the cache. This runs on each can-execute query, so it hits
                // the file system each time.
                if (this.SelectedItems != null && this.SelectedItems.Count == 1)
                {
                    item = (from FilingItem i in this.SelectedItems select i).ToList()[0];

                    if (item != null)
                    {
                        if (item.CanBeOpened)
                        {
                            if (File.Exists(this.GetCacheFileName(item)))
                            {
                                result = true;
                            }
                        }
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Gets an initialised instance of CacheFiler from the Filer database represented by the view model
        /// </summary>
        private Processor CacheProcessor
        {
            get
            {
                // Double-checked creation: the outer test skips the lock once a processor exists,
                // and the inner test stops two callers from both creating one. syncRoot is static,
                // so creation is serialised across all instances.
                if (this.cacheprocessor == null)
                {
                    lock (syncRoot)
                    {
                        if (this.cacheprocessor == null)
                        {
                            try
                            {
                                this.cacheprocessor = new Processor();
                            }
                            catch (SQLiteException ex)
                            {
                                // A busy database leaves the field null so the next access
                                // retries, and callers check for null. Any other SQLite error is
                                // logged and rethrown.
                                this.cacheprocessor = null;
                                if (ex.ResultCode == SQLiteErrorCode.Busy)
                                {
                                    Pellenex.ValvaRo.ConsoleUI.Utilities.ConsoleUILogger.Instance.Log(
                                            $"Unable to create the Processor() (database busy).",
                                            ex,
                                            ReportLevelType.Error);
                                }
                                else
                                {
                                    Pellenex.ValvaRo.ConsoleUI.Utilities.ConsoleUILogger.Instance.Log(
                                            $"Unable to create the Processor() (Unknown SQLiteException).",
                                            ex,
                                            ReportLevelType.Error);

                                    throw;
                                }
                            }
                        }
                    }
                }

                return this.cacheprocessor;
            }
        }

        /// <summary>
        /// Gets or sets the cached selection
        /// </summary>
        private List<string> CachedSelection { get; set; }

        /// <summary>
        /// Updates the view with the results of the query represented by this view model
        /// </summary>
        public void UpdateResults()
        {
            // Sets ActivityDisplayRangeQueryText from the up-to choice before the query below uses
            // it.
            this.UpdateDisplayRange();
            try
            {
                List<FilingItem> items = new List<FilingItem>();
                if (this.CacheProcessor != null)
                {
                    // The range text goes in unchanged, such as -7 Day for LastWeek. With no
                    // processor the list stays empty, and if rows were shown the key sets differ,
                    // so the grid is emptied.
                    items = this.CacheProcessor.RetrieveFilingDetails(this.ActivityDisplayRangeQueryText).ToList();
                }
                else
                {
                    Pellenex.ValvaRo.ConsoleUI.Utilities.ConsoleUILogger.Instance.Log(
                                           $"Failed to RetrieveFilingDetails() as there is no Cacheprocessor object",
                                           string.Empty,
                                           ReportLevelType.Error);
                }

                // itemsNewSet is rebuilt from scratch on each call and compared with
                // itemsCurrentSet, which holds the keys of the rows on screen.
                this.itemsNewSet.Clear();
                items.ForEach(i =>
                    {
                        // Availability set by the status manager lives on the previous row
                        // objects. A new row copies it from the first visible row with the same
                        // location path, compared ignoring case; rows with no visible match keep
                        // the IsAvailable the query gave them.
                        if (this.ItemsInView.Count() > 0)
                        {
                            if (this.ItemsInView.Exists(location => string.Equals(location.LocationPath, i.LocationPath, StringComparison.OrdinalIgnoreCase)))
                            {
                                i.IsAvailable = this.ItemsInView.Where(location => string.Equals(location.LocationPath, i.LocationPath, StringComparison.OrdinalIgnoreCase)).First().IsAvailable;
                            }
                        }

                        // The key joins guid, status and update time with no separator, so a
                        // change in status or update time on any row changes the set and forces a
                        // rebuild.
                        this.itemsNewSet.Add(i.ItemGuid + i.Status + i.UpdateTime.ToString());
                    });

                // Equal sets mean nothing on screen would change, so the collection, view and
                // selection are left exactly as they are.
                if (!this.itemsCurrentSet.SetEquals(this.itemsNewSet))
                {
                    if (this.SelectedItems != null && this.SelectedItems.Count > 0)
                    {
                        // The rows are about to be replaced by new objects, so the selection is
                        // saved by guid and matched again afterwards.
                        foreach (FilingItem item in this.SelectedItems)
                        {
                            if (!this.CachedSelection.Contains(item.ItemGuid))
                            {
                                this.CachedSelection.Add(item.ItemGuid);
                            }
                        }
                    }

                    logger.Profile();

                    // The same ObservableCollection is emptied and refilled, then wrapped in a new
                    // ListCollectionView with no filter; FilterView at the end applies the show
                    // choice.
                    this.items.Clear();
                    items.ForEach(this.items.Add);

                    this.itemsCurrentSet.Clear();
                    // itemsCurrentSet now holds the keys of the rows just loaded, the baseline for
                    // the next refresh.
                    this.itemsCurrentSet.UnionWith(this.itemsNewSet);

                    this.View = new ListCollectionView(this.items);

                    // Restore selection from previously selected items
                    if (this.CachedSelection != null)
                    {
                        // Each saved guid is looked up among the new rows, and guids no longer
                        // returned, such as rows now outside the time window, are dropped. The
                        // list is then cleared, so the next rebuild starts empty.
                        foreach (string cachedItemGuId in this.CachedSelection)
                        {
                            var resultitem = (from item in this.items where item.ItemGuid == cachedItemGuId select item).FirstOrDefault();
                            if (resultitem != null)
                            {
                                // Adds straight into the bound selection list. SelectedItems is
                                // non-null here whenever CachedSelection gained entries above,
                                // because those entries came from it.
                                this.SelectedItems.Add(resultitem);
                            }
                        }

                        this.CachedSelection.Clear();
                    }

                    this.FilterView();
                }
            }
            catch (SQLiteException sex)
            {
                SQLiteErrorCode errCode = sex.ResultCode;
                switch (errCode)
                {
                    // Busy means another writer holds the database; this refresh is skipped and
                    // the next call tries again. Any other SQLite error propagates.
                    case SQLiteErrorCode.Busy:
                        {
                            // ignore, the database is being updated
                            break;
                        }

                    default:
                        {
                            throw;
                        }
                }
            }
            catch (AggregateException agex)
            {
                // Every inner exception, flattened out of nested aggregates, is logged as a
                // warning, and the refresh ends without rebuilding.
                foreach (Exception e in agex.Flatten().InnerExceptions)
                {
                    Pellenex.ValvaRo.ConsoleUI.Utilities.ConsoleUILogger.Instance.Log(
                                        $"AggregateException while fetching the location status for Filing items.",
                                        e,
                                        ReportLevelType.Warning);
                }
            }
        }

        /// <summary>
        /// Perform required UI Cleanup operations
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Invoked to stop background jobs and release up any cached resources
        /// </summary>
        /// <param name="disposing">A value indicating whether the object is being disposed</param>
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes a second Dispose do nothing. Only the locations utility is released
            // here; the status timer is stopped through StopLocationsStatusRefreshTimer.
            if (disposing && !this.disposed)
            {
                if (this.locationsUtility != null)
                {
                    this.locationsUtility.Dispose();
                }

                this.disposed = true;
            }
        }

        /// <summary>
        /// Copies the path for all the items in list
        /// </summary>
        /// <param name="items">List of items</param>
        private void CopyToClipboard(List<FilingItem> items)
        {
            // Existence is checked again for each item, so a file deleted after the command
            // filtered it is simply left out.
            List<string> paths = new List<string>();
            if (items != null)
            {
                foreach (FilingItem item in items)
                {
                    string itemfullpath = item.LocationPath + "\\" + item.Filename;
                    if (System.IO.File.Exists(itemfullpath))
                    {
                        paths.Add(itemfullpath);
                    }
                }
            }

            if (paths.Count > 0)
            {
                // All remaining paths are handed over in one call. With none left, a warning is
                // logged and the copy call is not made.
                FileMovement.Copy_MFC(paths);
            }
            else
            {
                logger.Log("There are no accessible paths to copy to clipboard", string.Empty, ReportLevelType.Warning);
            }
        }

        /// <summary>
        /// Override to handle the pressing of the Enter key as well as the mouse click
        /// </summary>
        /// <param name="parameter">The arguments provided by the event</param>
        private void PreviewKeyDown(KeyEventArgs parameter)
        {
            // Only Return is handled. Other keys pass through, since Handled is never set.
            if (parameter.Key == Key.Return)
            {
                DependencyObject originalSource = (DependencyObject)parameter.OriginalSource;
                DataGridCell cell = VisualTreeFinder.FindParentControl<DataGridCell>(originalSource);
                // The details column is recognised by its header text: two spaces and a plus sign.
                // Changing that header in the view breaks this match.
                if (cell != null && cell.Column.Header.Equals("  +"))
                {
                    // For the keyboard, the element that received the key must itself be the
                    // button, unlike the mouse path, which searches up from the clicked element
                    // for a Button ancestor.
                    Button button = parameter.OriginalSource as Button;
                    if (button != null)
                    {
                        // Sets row details visibility to the respective item
                        var cellowner = parameter.Source as DataGridCellsPresenter;
                        // The event source is expected to be the row's cells presenter, whose Item
                        // is the bound FilingItem.
                        this.SetRowDetailsVisibility(cellowner, button);
                    }
                }
            }
        }

        /// <summary>
        /// Set manual expand and collapse row details functionality for "+" button
        /// </summary>
        /// <param name="parameter">Expand and Collapse button</param>
        private void PreviewMouseDown(MouseButtonEventArgs parameter)
        {
            // Uses the same column test as PreviewKeyDown; a click elsewhere in the cell, not on
            // the button, does nothing.
            DependencyObject originalSource = (DependencyObject)parameter.OriginalSource;
            DataGridCell cell = VisualTreeFinder.FindParentControl<DataGridCell>(originalSource);
            if (cell != null && cell.Column.Header.Equals("  +"))
            {
                // The click may land on content inside the button, so the button is found by
                // walking up the visual tree.
                Button button = VisualTreeFinder.FindParentControl<Button>(originalSource);
                if (button != null)
                {
                    // Sets row details visibility to the respective item
                    var cellowner = parameter.Source as DataGridCellsPresenter;
                    this.SetRowDetailsVisibility(cellowner, button);
                }
            }
        }

        /// <summary>
        /// Set manual expand and collapse row details functionality for double click
        /// </summary>
        /// <param name="parameter">Expand and Collapse button</param>
        private void RowMouseDoubleClick(MouseButtonEventArgs parameter)
        {
            // A source that is not a row, or a row whose item is not a FilingItem, is ignored,
            // because ToggleRowDetailsVisibility checks for null.
            var row = parameter.Source as DataGridRow;
            if (row != null)
            {
                var item = row.Item as FilingItem;
                this.ToggleRowDetailsVisibility(item);
            }
        }

        /// <summary>
        /// Sets the rows details visibility for the item
        /// </summary>
        /// <param name="cellsPresenter">The cell presenter</param>
        /// <param name="button">The details button</param>
        private void SetRowDetailsVisibility(DataGridCellsPresenter cellsPresenter, Button button)
        {
            if (cellsPresenter != null)
            {
                // The presenter's Item identifies the row whose details are toggled.
                var item = cellsPresenter.Item as FilingItem;
                this.ToggleRowDetailsVisibility(item);
            }
        }

        /// <summary>
        /// Toggle the row details
        /// </summary>
        /// <param name="item">The item</param>
        private void ToggleRowDetailsVisibility(FilingItem item)
        {
            if (item != null)
            {
                // Toggles between Visible and Collapsed. Any other value, such as Hidden, becomes
                // Visible.
                item.DetailsVisibility = item.DetailsVisibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        /// <summary>
        /// Stop automatic grid scroll to the column selection
        /// </summary>
        /// <param name="parameter">The request event args</param>
        private void StopAutoScrollOfDataGridColumns(object parameter)
        {
            RequestBringIntoViewEventArgs args = parameter as RequestBringIntoViewEventArgs;
            if (args != null)
            {
                DataGridCell cell = args.OriginalSource as DataGridCell;
                if (cell != null)
                {
                    // Handling requests raised by a cell stops the grid from scrolling to bring
                    // that cell fully into view; requests raised by other elements still scroll.
                    args.Handled = true;
                }
            }
        }

        /// <summary>
        /// Gets the cache file name of the item
        /// </summary>
        /// <param name="item">The filing item</param>
        /// <returns>Name of the filing item in cache</returns>
        private string GetCacheFileName(FilingItem item)
        {
            // The cache filer keeps each message as the item guid plus ".msg", whatever name it
            // was filed under: guid "abc" filed as "Report.eml" is "abc.msg" in the cache directory.
            string originalFileName = item.ItemGuid + ".msg";
            return Path.Combine(FilerDb.CacheDirectory, originalFileName);
        }

        /// <summary>
        /// Filters the view depending on the applied criteria
        /// </summary>
        private void FilterView()
        {
            // Before the first rebuild there is no view, so there is nothing to filter.
            // UpdateResults calls this again after it creates each view.
            if (this.View != null)
            {
                if (this.ShowCriteriaSelectedValue != ShowListCriteria.All)
                {
                    // Each filter compares Progress or FilingMethod ignoring case. A choice not
                    // listed in the switch leaves the view's current filter unchanged.
                    switch (this.ShowCriteriaSelectedValue)
                    {
                        case ShowListCriteria.Cancelled:
                            {
                                this.View.Filter = item => (item as FilingItem).Progress.Equals("Cancelled", StringComparison.OrdinalIgnoreCase);
                                break;
                            }

                        case ShowListCriteria.ErrorsAndPending:
                            {
                                // ErrorsAndPending shows rows whose Progress is Pending or Error.
                                this.View.Filter = item => (item as FilingItem).Progress.Equals("Pending", StringComparison.OrdinalIgnoreCase) || (item as FilingItem).Progress.Equals("Error", StringComparison.OrdinalIgnoreCase);
                                break;
                            }

                        case ShowListCriteria.Filed:
                            {
                                // Filed also includes the assisted and mobile variants of the
                                // Filed progress text.
                                this.View.Filter = item => (item as FilingItem).Progress.Equals("Filed", StringComparison.OrdinalIgnoreCase) || (item as FilingItem).Progress.Equals("Filed (assisted)", StringComparison.OrdinalIgnoreCase) ||
                                (item as FilingItem).Progress.Equals("Filed (mobile)", StringComparison.OrdinalIgnoreCase);
                                break;
                            }

                        case ShowListCriteria.AssistedFiling:
                            {
                                // Assisted filing is matched on FilingMethod AutoFiling, not on
                                // Progress, so those rows appear whatever their progress state.
                                this.View.Filter = item => (item as FilingItem).FilingMethod.Equals("AutoFiling", StringComparison.OrdinalIgnoreCase);
                                break;
                            }

                        case ShowListCriteria.MobileFiling:
                            {
                                this.View.Filter = item => (item as FilingItem).FilingMethod.Equals("MobileFiling", StringComparison.OrdinalIgnoreCase);
                                break;
                            }
                    }
                }
                else
                {
                    // All removes the filter. Assigning Filter makes the view refresh at once, so
                    // no separate Refresh call is needed.
                    this.View.Filter = null;
                }
            }
        }

        /// <summary>
        /// Updates the display range based on the selection up to criteria
        /// </summary>
        private void UpdateDisplayRange()
        {
            // The text chosen here is passed unchanged as query input to RetrieveFilingDetails, so
            // its format must stay what that method expects.
            switch (this.UpToCriteriaSelectedValue)
            {
                case UpToListCriteria.Instant:
                    {
                        this.ActivityDisplayRangeQueryText = "-5 Minute";
                        break;
                    }

                case UpToListCriteria.VeryRecent:
                    {
                        this.ActivityDisplayRangeQueryText = "-30 Minute";
                        break;
                    }

                case UpToListCriteria.LastFewHours:
                    {
                        this.ActivityDisplayRangeQueryText = "-4 Hour";
                        break;
                    }

                case UpToListCriteria.OneDay:
                    {
                        this.ActivityDisplayRangeQueryText = "-1 Day";
                        break;
                    }

                case UpToListCriteria.LastWeek:
                    {
                        this.ActivityDisplayRangeQueryText = "-7 Day";
                        break;
                    }

                default:
                    {
                        // An unknown value uses the LastWeek range and logs a warning; the
                        // selected value itself is not changed.
                        this.ActivityDisplayRangeQueryText = "-7 Day";
                        logger.Log("UpToCriteriaSelectedValue is unknown.", "Setting the default swith case.", ReportLevelType.Warning);
                        break;
                    }
            }
        }

        /// <summary>
        /// Invoke event
        /// </summary>
        /// <param name="handler">event</param>
        private void OnButtonPress(EventHandler handler)
        {
            // Raises the given handler with this view model as sender and empty arguments; a null
            // handler is ignored.
            if (handler != null)
            {
                handler.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets the registry settings to populate the last remembered dropdown values
        /// </summary>
        private void GetRegistrySettings()
        {
            // CreateSubKey opens the key with write access, creating it when absent; the UpTo
            // setter needs that access to save the choice.
            this.registry = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\brineLix\ValvaRo\Filer Status");

            if (this.registry != null)
            {
                // A missing value leaves the constructor's LastWeek default in place.
                object upToValue = this.registry.GetValue("FilingActivityUpTo");
                if (upToValue != null)
                {
                    // The stored value is the int written by the UpTo setter. A number outside the
                    // enum, such as 99, resets the choice to LastWeek.
                    bool defined = Enum.IsDefined(typeof(UpToListCriteria), upToValue);
                    if (defined)
                    {
                        // Setting the property here refreshes results when the value changes, and
                        // writes it back to the key that is now open.
                        this.UpToCriteriaSelectedValue = (UpToListCriteria)upToValue;
                    }
                    else
                    {
                        this.UpToCriteriaSelectedValue = UpToListCriteria.LastWeek;
                    }
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the location has been deleted
        /// </summary>
        private bool IsLocationActive()
        {
            // True only for exactly one selected item with a non-empty LocationPath. It does not
            // check that the location still exists on disk.
            if (this.SelectedItems != null && this.SelectedItems.Count == 1)
            {
                var item = (from FilingItem i in this.SelectedItems select i).ToList()[0];

                if (item != null)
                {
                    return !string.IsNullOrEmpty(item.LocationPath);
                }
            }

            return false;
        }

        /// <summary>
        /// Gets a value indicating whether the Location type is auto discovery
        /// </summary>
        /// <returns>true if the location type is auto discovery else false</returns>
        private bool IsAutoDiscoveryType()
        {
            // Opens the stores database on each evaluation. With several items selected, each pass
            // overwrites the flag, so the result is that of the last item; a null selection gives
            // false without opening the database.
            bool isAutoDiscovery = false;
            if (this.SelectedItems != null)
            {
                var items = (from FilingItem i in this.SelectedItems select i).ToList<FilingItem>();
                using (var stores = new Pellenex.ValvaRo.StoresDb.Stores())
                {
                    foreach (var item in items)
                    {
                        // The collection type must equal autodiscovery exactly, in lower case.
                        isAutoDiscovery = stores.GetStoreCollectionType(item.LocationGuid) == "autodiscovery";
                    }
                }
            }

            return isAutoDiscovery;
        }

        /// <summary>
        /// Gets a value indicating whether the selected message can be cancelled
        /// </summary>
        /// <returns>true if cancellable else false</returns>
        private bool CanMsgBeCancelled()
        {
            bool value = false;
            // True when at least one selected item reports CanBeCancelled, so a mixed selection
            // enables the command, which then cancels only that subset.
            if (this.SelectedItems != null && this.SelectedItems.Count >= 1)
            {
                var items = this.SelectedItems?.Cast<FilingItem>()?.ToList();
                if (items != null)
                {
                    value = (from item in items where item.CanBeCancelled select item).Any();
                }
            }

            return value;
        }

        /// <summary>
        /// Gets a value indicating whether the selected message can be copied
        /// </summary>
        /// <returns>true if it is copiable else false</returns>
        private bool CanMsgBeCopied()
        {
            bool value = false;
            if (this.SelectedItems != null && this.SelectedItems.Count >= 1)
            {
                var items = this.SelectedItems?.Cast<FilingItem>()?.ToList();
                if (items != null)
                {
                    // Uses the same rule as the copy command's filter: Completed status, ignoring
                    // case, and an existing file at LocationPath joined to Filename by a
                    // backslash.
                    value = (from item in items where string.Equals(item.Status, "Completed", StringComparison.OrdinalIgnoreCase) && File.Exists(item.LocationPath + "\\" + item.Filename) select item).Any();
                }
            }

            return value;
        }

        /// <summary>
        /// Gets a value indicating whether the message exist in the cache
        /// </summary>
        /// <returns>true if it is exists in the cache else false</returns>
        private bool ExistsInCache()
        {
            bool value = false;
            if (this.SelectedItems != null && this.SelectedItems.Count >= 1)
            {
                var items = this.SelectedItems?.Cast<FilingItem>()?.ToList();
                if (items != null)
                {
                    // True when any selected item is Completed and has its guid-named .msg in the
                    // cache; both refile commands need that cached copy.
                    value = (from item in items where string.Equals(item.Status, "Completed", StringComparison.OrdinalIgnoreCase) && File.Exists(this.GetCacheFileName(item)) select item).Any();
                }
            }

            return value;
        }

        /// <summary>
        /// Gets a value indicating whether the message can be opened
        /// </summary>
        /// <returns>true if its can be opened else false</returns>
        private bool CanMsgBeOpened()
        {
            bool value = false;
            if (this.SelectedItems != null && this.SelectedItems.Count == 1)
            {
                var item = (from FilingItem i in this.SelectedItems select i).ToList()[0];

                if (item != null)
                {
                    // All three must hold: Completed status, CanBeOpened, and the filed file
                    // present at its location.
                    value = string.Equals(item.Status, "Completed", StringComparison.OrdinalIgnoreCase) && item.CanBeOpened && File.Exists(item.LocationPath + "\\" + item.Filename);
                }
            }

            return value;
        }

        /// <summary>
        /// Gets a value indicating whether the selected items can be refiled
        /// </summary>
        /// <returns>true if it is movable else false</returns>
        private bool CanMsgBeMoved()
        {
            bool value = false;
            // Any selected item with one of the four protocols, compared ignoring case, enables
            // moving; there is no limit on how many items are selected.
            if (this.SelectedItems != null)
            {
                var items = (from FilingItem i in this.SelectedItems select i).ToList<FilingItem>();
                if (items != null)
                {
                    value = (from item in items
                             where string.Equals(item.LocationProtocol, "File", StringComparison.OrdinalIgnoreCase) ||
                             string.Equals(item.LocationProtocol, "Sharepoint", StringComparison.OrdinalIgnoreCase) ||
                             string.Equals(item.LocationProtocol, "Json", StringComparison.OrdinalIgnoreCase) ||
                             string.Equals(item.LocationProtocol, "Pw", StringComparison.OrdinalIgnoreCase)
                             select item).Any();
                }
            }

            return value;
        }

        /// <summary>
        /// Event for Move to operation of selected Items (Begin)
        /// </summary>
        /// <param name="parameter">New Location Path</param>
        private void MoveTo(object parameter)
        {
            // Move differs from copy in the dialog, which allows one destination and is told the
            // current locations, and in recording where each new item was moved from.
            RefileMode mode = RefileMode.Move;

            logger.Log("Launching the refile operation", "MOVE", ReportLevelType.Production);

            var selectedItems = (from FilingItem i in this.SelectedItems select i).ToList();
            if (selectedItems != null)
            {
                // Keeps only items that meet every move condition together, since the can-execute
                // check only proved that each condition held for some item.
                var items = (from item in selectedItems
                             where 
                             (
                                string.Equals(item.LocationProtocol, "File", StringComparison.OrdinalIgnoreCase) ||
                                string.Equals(item.LocationProtocol, "Json", StringComparison.OrdinalIgnoreCase) ||
                                string.Equals(item.LocationProtocol, "Sharepoint", StringComparison.OrdinalIgnoreCase) ||
                                string.Equals(item.LocationProtocol, "Pw", StringComparison.OrdinalIgnoreCase)) &&
                             string.Equals(item.Status, "Completed", StringComparison.OrdinalIgnoreCase) && File.Exists(this.GetCacheFileName(item))
                             select item).ToList();

                this.RefileItems(mode, items);
            }
        }

        /// <summary>
        /// Event for Copy to operation of selected Items (Begin)
        /// </summary>
        /// <param name="parameter">New Location Path</param>
        private void CopyTo(object parameter)
        {
            RefileMode mode = RefileMode.Copy;

            logger.Log("Launching the refile operation", "COPY", ReportLevelType.Production);

            var selectedItems = (from FilingItem i in this.SelectedItems select i).ToList();
            if (selectedItems != null)
            {
                // Copy keeps Completed items that have a cached copy, whatever their protocol.
                var items = (from item in selectedItems where string.Equals(item.Status, "Completed", StringComparison.OrdinalIgnoreCase) && File.Exists(this.GetCacheFileName(item)) select item).ToList();
                this.RefileItems(mode, items);
            }
        }

        /// <summary>
        /// The Refile operation for the items
        /// </summary>
        /// <param name="refileMode">The refile mode Move/Copy</param>
        /// <param name="selectedItems">The selected file items</param>
        private void RefileItems(RefileMode refileMode, List<FilingItem> selectedItems)
        {
            // The count logged is that of the filtered list, not of the whole selection.
            logger.Log("Number of items selected for refile operation", selectedItems.Count.ToString(), ReportLevelType.Production);
            // GetLocations shows a modal dialog. Null means it was cancelled or the mode was
            // invalid, and nothing is written.
            List<ConsoleDialogLocation> selectedDestinations = this.GetLocations(refileMode, selectedItems);
            if (selectedDestinations != null)
            {
                // Destinations are joined for the log with a comma and a space, so paths A and B
                // give A, B.
                string destinationsArray = string.Join(", ", selectedDestinations.Select(location => location.Path).ToArray());
                logger.Log("Locations selected for refile", destinationsArray, ReportLevelType.Production);
                ReFileItems(selectedDestinations, selectedItems, refileMode);
            }
            else
            {
                logger.Log("Cancelled refile operation", string.Empty, ReportLevelType.Production);
            }
        }

        /// <summary>
        /// Execute refile operation
        /// </summary>
        /// <param name="selectedDestinations">The selected refiling path collection</param>
        /// <param name="selectedItems">The selected items</param>
        /// <param name="mode">The refile mode Copy/Move</param>
        private static void ReFileItems(List<ConsoleDialogLocation> selectedDestinations, List<FilingItem> selectedItems, RefileMode mode)
        {
            // Both databases stay open for the whole refile and are disposed in reverse order of
            // opening, item data first.
            try
            {
                using (var filerdb = new FilerDb())
                {
                    using (var itemdb = new ItemDataDb())
                    {
                        ReFileItems(selectedDestinations, selectedItems, mode, filerdb, itemdb);
                    }
                }
            }
            catch (SQLiteException sex)
            {
                // Failures are shown in a message box and logged rather than rethrown, so the
                // dashboard keeps running. Transactions not yet committed roll back when they are
                // disposed.
                if (sex.ResultCode == SQLiteErrorCode.Busy)
                {
                    Pellenex.Wpf.Themes.CustomControls.MessageBox.CustomMessageBox.Show("Unable to file message (database busy). Please try again in a few seconds or restart Outlook", "ValvaRo", Pellenex.Wpf.Themes.CustomControls.MessageBox.MessageBoxIcon.Error);

                    logger.Log(
                        $"Unable to file messages (database busy).",
                        sex,
                        ReportLevelType.Error);
                }
                else
                {
                    logger.Log(
                        $"Unable to file messages (Unknown SQLiteException).",
                        sex,
                        ReportLevelType.Error);

                    Pellenex.Wpf.Themes.CustomControls.MessageBox.CustomMessageBox.Show("Unable to file messages, Unknown SQLiteException", "ValvaRo", Pellenex.Wpf.Themes.CustomControls.MessageBox.MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                // Any other exception, including a failed cache file copy in RefileItem, is
                // reported the same way.
                logger.Log(
                        $"Unable to file messages (Unknown Exception).",
                        ex,
                        ReportLevelType.Error);

                Pellenex.Wpf.Themes.CustomControls.MessageBox.CustomMessageBox.Show("Unable to file messages, Unknown Exception", "ValvaRo", Pellenex.Wpf.Themes.CustomControls.MessageBox.MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Execute refile opreation in cache database (locking transaction during set of operations in the caches)
        /// </summary>
        /// <param name="selectedDestinations">The selected refiling path collection</param>
        /// <param name="selectedItems">The selected items</param>
        /// <param name="mode">The refile mode Copy/Move</param>
        /// <param name="filerdb">The filer db</param>
        /// <param name="itemdb">The item data Db</param>
        private static void ReFileItems(List<ConsoleDialogLocation> selectedDestinations, List<FilingItem> selectedItems, RefileMode mode, FilerDb filerdb, ItemDataDb itemdb)
        {
            // The item-data transaction commits before the filer transaction. If any item fails,
            // neither commit is reached and both roll back on disposal; cache files copied for
            // earlier items are outside the transactions.
            using (var filerdbTransaction = filerdb.BeginTransaction())
            {
                using (var itemdbTransaction = itemdb.BeginTransaction())
                {
                    // Destinations form the outer loop, so two destinations and three items make
                    // six new records, each with its own guid and cached file.
                    foreach (var destination in selectedDestinations)
                    {
                        foreach (var item in selectedItems)
                        {
                            RefileItem(mode, filerdbTransaction, itemdbTransaction, destination, item);
                        }
                    }

                    itemdbTransaction.Commit();
                }

                filerdbTransaction.Commit();
            }

            // Logged only after both commits succeed.
            logger.Log("Successfully refiled all the items with mode", mode.ToString(), ReportLevelType.Production);
        }

        /// <summary>
        /// Exceute refile opreation for selected item
        /// </summary>
        /// <param name="mode">The refile mode Copy/Move</param>
        /// <param name="filerdbTransaction">The transaction object for filer db</param>
        /// <param name="itemdbTransaction">The transaction object for item data db</param>
        /// <param name="destination">The select location for dispatch</param>
        /// <param name="item">The selected item for refiling</param>
        private static void RefileItem(RefileMode mode, SQLiteTransaction filerdbTransaction, SQLiteTransaction itemdbTransaction, ConsoleDialogLocation destination, FilingItem item)
        {
            logger.Log("Refiling item with itemGuid", item.ItemGuid, ReportLevelType.Production);

            // Both entry ids are read from the original record and written with the new one, so
            // the new record carries the same ids.
            var mapiEntryID = FilerDb.GetMapiEntryId(filerdbTransaction, item.ItemGuid);
            var mapiStoreEntryID = FilerDb.GetMapiStoreEntryId(filerdbTransaction, item.ItemGuid);

            // Generate a new guid for the new refiling operation
            var newItemGuid = Guid.NewGuid().ToString();
            logger.Log("Refiling the item with new guid", newItemGuid, ReportLevelType.Production);
            // The new record points at the destination's guid, has status Cached, and copies the
            // original's flags; empty strings fill the remaining fields.
            FilerDb.InsertItem(filerdbTransaction, newItemGuid, destination.Guid, "Cached", mapiEntryID, string.Empty, string.Empty, FilerDb.GetFlags(filerdbTransaction, item.ItemGuid), string.Empty);
            // The original's key is copied to the new record.
            FilerDb.SetItemKey(filerdbTransaction, newItemGuid, item.Key);

            var itemData = ItemDataDb.getFilingItemData(itemdbTransaction, item.ItemGuid);
            // The item data written under the new guid comes from the FilingItem row held in
            // memory.
            ItemDataDb.setFilingItemData(itemdbTransaction, newItemGuid, item.Data);
            FilerDb.RecordStoreInformation(filerdbTransaction, mapiEntryID, mapiStoreEntryID);

            logger.Log("Queued new item information in databases", string.Empty, ReportLevelType.Production);

            // Copy message in the cache directory for the new refiled store
            string oldfile = Path.Combine(FilerDb.CacheDirectory, item.ItemGuid + ".msg");
            string newfile = Path.Combine(FilerDb.CacheDirectory, newItemGuid + ".msg");
            // Overwrite is allowed. A missing source .msg throws, which ends the refile before any
            // commit.
            File.Copy(oldfile, newfile, true);

            // File.Copy carries the source's attributes over, so the copy is then set to Normal,
            // clearing flags such as read-only.
            logger.Log("Copied the item in cache folder", string.Empty, ReportLevelType.Production);

            // Set the Attributes of the file to Normal
            File.SetAttributes(newfile, FileAttributes.Normal);

            // Copy the attachments information
            var attachments = FilerDb.GetAttachmentsInformation(filerdbTransaction, item.ItemGuid);
            // The original's attachment records are queued against the new guid, and only when
            // there are any.
            if (attachments.Count() > 0)
            {
                logger.Log("Queing attachment information", string.Empty, ReportLevelType.Production);
                FilerDb.QueueAttachmentsInformation(filerdbTransaction, attachments, newItemGuid);
            }

            if (mode == RefileMode.Move)
            {
                logger.Log("Case of refile with move option. Adding guids to the database", string.Empty, ReportLevelType.Production);
                // Only moves link the new guid to the original ItemId; a copy leaves the original
                // record with no link to the new one.
                FilerDb.AddMovedFromItemData(filerdbTransaction, newItemGuid, item.ItemId);
            }

            logger.Log("Successfully queued and cached refiling item with new itemGuid", newItemGuid, ReportLevelType.Production);
        }

        /// <summary>
        /// Get the list of locations from location dialog
        /// </summary>
        /// <param name="refileMode">The refile mode</param>
        /// <param name="selectedItems">The selected file items</param>
        /// <returns>The List of locations as per the mode</returns>
        private List<ConsoleDialogLocation> GetLocations(RefileMode refileMode, List<FilingItem> selectedItems)
        {
            System.Windows.Controls.DataGridSelectionMode selectionMode;
            List<string> alreadyFilingLocations = null;
            // Move allows one destination and passes the distinct current locations of the items
            // to the dialog: items in C:\A, C:\A and C:\B give [C:\A, C:\B]. Copy allows several
            // destinations.
            if (refileMode == RefileMode.Move)
            {
                selectionMode = System.Windows.Controls.DataGridSelectionMode.Single;
                alreadyFilingLocations = selectedItems.Select(item => item.LocationPath).Distinct().ToList();
            }
            else if (refileMode == RefileMode.Copy)
            {
                selectionMode = System.Windows.Controls.DataGridSelectionMode.Extended;
            }
            else
            {
                // Any other mode logs an error and returns null, which RefileItems treats like a
                // cancelled dialog.
                logger.Log("Invalid refile selection mode", string.Empty, ReportLevelType.Error);
                return null;
            }

            var fileLocations = new Pellenex.ValvaRo.ConsoleUI.Views.ConsoleLocations();
            var locationsModel = new ConsoleLocationsViewModel(refileMode, selectionMode);

            if (refileMode == RefileMode.Move)
            {
                logger.Log("Set the already filed locations for move operation", string.Join(", ", alreadyFilingLocations.ToArray()), ReportLevelType.Production);
                locationsModel.SetAlreadyFiledLocations(alreadyFilingLocations);
            }

            logger.Log("Launching the locations dialog", string.Empty, ReportLevelType.Production);
            fileLocations.DataContext = locationsModel;
            // ShowDialog blocks until the dialog closes. GetValueOrDefault turns a null result
            // into false, so only an accepted dialog returns its selected locations.
            if (fileLocations.ShowDialog().GetValueOrDefault())
            {
                return locationsModel.SelectedItems.Cast<ConsoleDialogLocation>().ToList();
            }

            return null;
        }
        #region Grid Event Handlers

        /// <summary>
        /// Invoked when the Grid is loaded
        /// </summary>
        /// <param name="parameter">The event argument</param>
        private void OnGridLoaded(object parameter)
        {
            RoutedEventArgs args = parameter as RoutedEventArgs;
            // Returns without reading anything when the source is not a DataGrid; the grid's
            // ScrollViewer is then found by a depth-first search of its visual tree.
            DataGrid grid = args.Source as DataGrid;
            if (grid != null)
            {
                ScrollViewer scrollViewer = FindVisualChild<ScrollViewer>(grid);

                // The offsets are cast to whole rows, which equals row counts when the grid
                // scrolls by item: offset 12.0 and viewport 20 give rows 12 to 32.
                int firstRow = (int)scrollViewer.VerticalOffset;
                int lastRow = (int)scrollViewer.VerticalOffset + (int)scrollViewer.ViewportHeight;

                this.GetItemsInView(grid, firstRow, lastRow);
            }
        }

        /// <summary>
        /// Invoked when the Scroll is changed
        /// </summary>
        /// <param name="parameter">The event argument</param>
        private void OnScrollChanged(object parameter)
        {
            ScrollChangedEventArgs args = parameter as ScrollChangedEventArgs;
            DataGrid grid = args.Source as DataGrid;
            if (grid != null)
            {
                // Scroll events raised before the grid has loaded are ignored; OnGridLoaded takes
                // the first reading.
                if (grid.IsLoaded == true)
                {
                    // The event's own offsets are used, so the reading reflects the scroll that
                    // raised it.
                    int firstRow = (int)args.VerticalOffset;
                    int lastRow = (int)args.VerticalOffset + (int)args.ViewportHeight;

                    this.GetItemsInView(grid, firstRow, lastRow);
                }
            }
        }

        /// <summary>
        /// Gets the items in view
        /// </summary>
        /// <param name="grid">Grid view</param>
        /// <param name="firstRow">First row</param>
        /// <param name="lastRow">Last row</param>
        private void GetItemsInView(DataGrid grid, int firstRow, int lastRow)
        {
            if (grid.ItemsSource != null)
            {
                // The default view is the filtered view the grid shows, so indexes count visible
                // rows only, not the whole collection.
                CollectionView collectionView = (CollectionView)CollectionViewSource.GetDefaultView(grid.ItemsSource);
                if (collectionView != null)
                {
                    var allItems = collectionView.OfType<FilingItem>().ToList();
                    // Both bounds are clamped to the list. With 50 rows, rows 45 to 65 give start
                    // 45 and end 50, a range of 5; a first row past the end gives an empty range,
                    // which the ItemsInView setter ignores.
                    int start = Math.Min(Math.Max(firstRow, 0), allItems.Count);
                    int end = Math.Min(Math.Max(lastRow, start), allItems.Count);
                    this.ItemsInView = allItems.GetRange(start, end - start);
                }
            }
        }

        /// <summary>
        /// Recursive function to Find a DependancyObject of type T by examining the Child.
        /// </summary>
        /// <typeparam name="T">Searched type of Dependency Object</typeparam>
        /// <param name="obj">Parent Object</param>
        /// <returns>Found parent or child Object</returns>
        private T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            // Depth-first: each child is tested before its own children are searched, and the
            // first match found is returned.
            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is T)
                {
                    return (T)child;
                }
                else
                {
                    T childOfChild = this.FindVisualChild<T>(child);
                    if (childOfChild != null)
                    {
                        return childOfChild;
                    }
                }
            }

            // Null when no descendant of type T exists.
            return null;
        }

        #endregion
    }
}
