/*
 * Drives the collections grid by wrapping a CollectionsManager, which owns the items and the
 * current selection. It turns grid clicks, drops and menu commands into adds, removals, load
 * toggles and dialogs. It re-raises the manager's item events, and its own requests, as
 * CollectionEventHandler events for the hosting window. Every change the manager reports leads to
 * a save through the manager and a window message broadcast. Commands whose CanExecute tests
 * GridView or IsFocused stay disabled until the view sets those. The unload prompt preference is a
 * registry value under a per-user key opened in the constructor, read before each prompt and
 * written back after it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Xml;
using Microsoft.Win32;
using Pellenex.Diagnostics;
using Pellenex.ValvaRo.Collections.Utilities;
using Pellenex.ValvaRo.Collections.Utilities.IO;
using Pellenex.ValvaRo.Collections.Utilities.Model;
using Pellenex.ValvaRo.Collections.Workflow.Properties;
using Pellenex.Wpf.Behaviours;
using Pellenex.Wpf.Themes.CustomControls.MessageBox;
using MessageBox = Pellenex.Wpf.Themes.CustomControls.MessageBox.CustomMessageBox;
using Invoke = Common.Menu.Invoke;
using ValvaRo.SharePointSiteCollections;
using Common.Registry;
using Common.Statistics;
using ValvaRo.SharePoint.REST;


namespace Pellenex.ValvaRo.Collections.Workflow.ViewModel
{
    /// <summary>
    /// View model for CollectionsPanel.xaml
    /// </summary>
    public class CollectionsPanelViewModel : ControlViewModel
    {
        /// <summary>
        /// Shared manager behind Items and SelectedItem; the selection is stored there, so reading
        /// SelectedItem here always reflects the manager's state.
        /// </summary>
        private CollectionsManager collections;

        /// <summary>
        /// Backing field for Visible; nothing in this class reads it apart from the property.
        /// </summary>
        private bool visible;

        /// <summary>
        /// Subscribes to the manager's events before anything else touches it. Each handler casts
        /// the EventArgs to ItemEventArgs&lt;CollectionPanelItem&gt;, so the manager must raise
        /// these events with that type or the cast throws InvalidCastException.
        /// </summary>
        public CollectionsPanelViewModel(CollectionsManager collections)
        {
            this.collections = collections;
            // Any change reported by the manager triggers Save and then a window message
            // broadcast, in that order.
            this.collections.OnChanged += this.Collections_OnChanged;
            // Once the manager finishes adding an item it becomes the selection; going through the
            // SelectedItem setter also raises PropertyChanged so the bound grid follows.
            this.collections.OnEndItemAdd += (sender, eve) =>
            {
                this.SelectedItem = ((ItemEventArgs<CollectionPanelItem>)eve).Item;
            };
            // Duplicate and reload notifications are passed on unchanged, carrying the same item,
            // to this panel's own subscribers.
            this.collections.OnItemDuplicate += (sender, eve) =>
            {
                this.RaiseEvent(this.OnItemDuplicate, ((ItemEventArgs<CollectionPanelItem>)eve).Item);
            };
            this.collections.OnReloadSelectedItem += (sender, eve) =>
            {
                this.RaiseEvent(this.OnReloadSelectedItem, ((ItemEventArgs<CollectionPanelItem>)eve).Item);
            };
            // The panel starts with the normal arrow cursor; CustomCursor is a bindable property,
            // so the view can show a busy cursor by setting it.
            this.CustomCursor = Cursors.Arrow;
            this.regPath = PathLocator.RegistryPath;
            // CreateSubKey opens the per-user key for writing and creates it if missing; the
            // unload prompt needs write access to store DontPromptOnUnload.
            this.key = Registry.CurrentUser.CreateSubKey(this.regPath);
        }

        #region Events

        /// <summary>
        /// Raised only through RaiseEvent, which wraps the item in CollectionEventArgs and does
        /// nothing when no handler is attached.
        /// </summary>
        public event CollectionEventHandler OnBeginItemOpen;
        public event CollectionEventHandler OnEndItemOpen;
        public event CollectionEventHandler OnItemDuplicate;
        public event CollectionEventHandler OnReloadSelectedItem;
        public event CollectionEventHandler OnMove;
        public event CollectionEventHandler OnRenameCollection;
        public event CollectionEventHandler OnRemove;

        /// <summary>
        /// Unlike the other events this carries no item; HelperDialog raises it with
        /// EventArgs.Empty.
        /// </summary>
        public event EventHandler ShowHelperDialog;

        /// <summary>
        /// SelectionChanged carries the selected item, while MultipleSelected and SingleSelected
        /// are raised with a null item.
        /// </summary>
        public event CollectionEventHandler SelectionChanged;
        public event CollectionEventHandler MultipleSelected;
        public event CollectionEventHandler SingleSelected;

        #endregion
        /// <summary>
        /// Grid the panel works on. OnClick assigns it from the clicked control, and several
        /// CanExecute checks return false while it is null.
        /// </summary>
        public DataGrid GridView { get; set; }

        #region Bindings

        /// <summary>
        /// Command raised when the selection in the collections grid changes
        /// </summary>
        public ICommand SelectionChangedCommand
        {
            // Each read of the property builds a new RelayCommand, so bindings get a fresh
            // instance every time.
            get
            {
                return new RelayCommand<object>(e =>
                {
                    // With two or more rows selected, only MultipleSelected is raised; nothing is
                    // opened.
                    if (GridView != null && GridView.SelectedItems.Count > 1)
                    {
                        RaiseEvent(MultipleSelected, null);
                    }
                    else
                    {
                        // For a single selection the item is opened on a background worker.
                        // SingleSelected and SelectionChanged are raised on the calling thread
                        // right after the worker starts, so they can fire before or after the open
                        // events.
                        var worker = new BackgroundWorker
                        {
                            WorkerSupportsCancellation = true
                        };
                        worker.DoWork += Worker_DoWork;
                        worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
                        worker.RunWorkerAsync();
                    RaiseEvent(SingleSelected, null);
                    RaiseEvent(SelectionChanged, SelectedItem);
                    CollectionLogger.Instance.Log("Selection changed for collection");
                    }
                }, e =>
                {
                    // The command can run only while the manager has a selected item, which
                    // Worker_DoWork relies on when it reads SelectedItem.Path.
                    return SelectedItem != null;
                });
            }
        }

        /// <summary>
        /// Creates a new collection file from a save dialog. For example, folder C:\Data with name
        /// Plants gives C:\Data\Plants.mmcollection, while a name already ending in .MMCollection
        /// is kept as is because the check ignores case.
        /// </summary>
        public ICommand NewCommand
        {
            get
            {
                return new RelayCommand<object>(e =>
                {
                    var browser = new NewCollectionBrowser();
                    var dataContext = new NewCollectionBrowserViewModel("Save");
                    browser.DataContext = dataContext;
                    var result = browser.ShowDialog();

                    // A null dialog result, as when the window closes without a result, counts as
                    // cancel through GetValueOrDefault.
                    if (result.GetValueOrDefault())
                    {
                        var filePath = dataContext.SelectedLocationPath;
                        var fileName = dataContext.FileName;
                        var collectionType = dataContext.SelectedLocationProtocol;
                        // An empty file name or empty folder skips creation silently, with no
                        // message shown.
                        if (!string.IsNullOrEmpty(fileName) && !string.IsNullOrEmpty(filePath))
                        {
                            if(!fileName.EndsWith(".mmcollection", StringComparison.OrdinalIgnoreCase))
                            {
                                fileName = fileName + ".mmcollection";
                            }

                            var createdFile = Path.Combine(filePath, fileName);

                            // CreateCollection has the manager write the file and then adds it as
                            // the selected item; its own exception handling shows any error.
                            CreateCollection(createdFile, collectionType);

                            CollectionLogger.Instance.Log("Added existing collection", createdFile);
                        }

                    }
                }, e => CollectionsWindowViewModel.AllowNewCollection);
            }
        }

        /// <summary>
        /// Creates a SharePoint site collection through a form and then registers a matching
        /// collection file. This works only when the subscription setting is enabled; otherwise it
        /// only shows an information message.
        /// </summary>
        public ICommand NewSharePointSiteCollection
        {
            get
            {
                return new RelayCommand<object>(e =>
                {
                    if (UserSettings.EnableValvaRoSubscription)
                    {
                        var siteCollection = new SiteCollectionCreationForm();
                        var dataContext = new SiteCollectionCreationFormViewModel();
                        siteCollection.DataContext = dataContext;
                        var result = siteCollection.ShowDialog();

                        if (result.GetValueOrDefault())
                        {
                            // The success message covers only the site; the collection file is
                            // created and uploaded afterwards and can still fail.
                            MessageBox.Show("Site collection has been created Successfully: " + Environment.NewLine + siteCollection.SiteCollectionUrl, "ValvaRo", MessageBoxIcon.Information);

                            string sitecollectionName = siteCollection.SiteCollectionName;
                            string sitecollectionUrl = siteCollection.SiteCollectionUrl;
                            string userName = siteCollection.UserName;
                            CreateCollectionForSharePointSite(sitecollectionName, sitecollectionUrl, userName);
                        }
                    }
                    else
                    {
                        MessageBox.Show("Only available with a subscription licence", "ValvaRo", MessageBoxIcon.Information);
                    }

                }, e => CollectionsWindowViewModel.AllowNewCollection);
            }
        }

        /// <summary>
        /// Builds an empty collection file in the temp folder, uploads it to the shared config
        /// folder and adds it as a SharePoint collection. It returns the upload status as it stood
        /// when the method ended, which is false if the upload failed or an exception came before
        /// it. Exceptions are logged and never rethrown.
        /// </summary>
        private bool CreateCollectionForSharePointSite(string sitecollectionName, string sitecollectionUrl, string userName)
        {
            bool sharePointSiteStatus = false;
            try
            {
                CollectionLogger.Instance.Log("Trying to create .mmcollection in shared config folder for the site collection created ", sitecollectionName);

                // The header comment records site name, URL, owner, the current Windows user and
                // the current time in UTC, each entry ended by a semicolon and a newline.
                string comment = "Site Collection Name: " + sitecollectionName + " Site Collection Url: " + sitecollectionUrl + " Site Collection Owner: " + userName + ";" + Environment.NewLine;
                comment += "Modified by: " + Environment.UserName + " " + DateTime.Now.ToUniversalTime().ToString() + ";" + Environment.NewLine;
                // A fresh temp file name is turned into an .mmcollection path in the temp folder,
                // so each call writes to its own file.
                string tempCollectionFile = Path.GetTempFileName().Replace(".tmp", ".mmcollection");

                // creating empty collection file in TEMP folder
                var dataSet = new DataSet { Locale = CultureInfo.InvariantCulture };
                // Only the schema is loaded, so the DataSet has tables but no rows, and WriteXml
                // writes an empty collection document.
                dataSet.ReadXmlSchema(PathLocator.SchemaFile);
                var settings = new XmlWriterSettings();
                settings.Indent = true;
                // The comment goes in first, so it sits above the data in the file. Flush and
                // Close finish the file on disk before the upload reads it.
                var writer = XmlWriter.Create(tempCollectionFile, settings);

                writer.WriteComment(comment);
                dataSet.WriteXml(writer);
                writer.Flush();
                writer.Close();
                dataSet.Dispose();

                // get Shared config Folder path from registry key
                string keyName = "Master Config Folder";
                string keyPath = "Software\\Pellenex\\ValvaRo";
                // Opened read-only; it is null when the per-user key does not exist, which the
                // fallback check below tests.
                RegistryKey key = Registry.CurrentUser.OpenSubKey(keyPath);
                // Reads the machine-wide value from the 32-bit registry view.
                bool force32Bit = true;
                // The machine-wide value wins. The per-user value under HKCU is read only when
                // HKLM gives an empty string, and only if the HKCU key exists.
                string SharedConfigFolderPath = GetLocalMachineKeyValue(keyName, force32Bit);
                // The per-user value is consulted only when the machine value is empty and the key
                // was found. A missing value becomes an empty string.
                if(String.IsNullOrEmpty(SharedConfigFolderPath) && key != null)
                {
                    object value = key.GetValue(keyName);
                    SharedConfigFolderPath = value != null ? value.ToString() : string.Empty;
                }

                // Only a folder value starting with "Sharepoint:", in any case, leads to an
                // upload; any other value, including a local folder path, takes the else branch.
                if (!String.IsNullOrEmpty(SharedConfigFolderPath) && SharedConfigFolderPath.StartsWith("Sharepoint:",StringComparison.OrdinalIgnoreCase))
                {
                    //set sharedConfigFolderPath removing Sharepoint prefix
                    Regex regexReplace = new Regex("Sharepoint:", RegexOptions.IgnoreCase);
                    // Every case-insensitive occurrence of the prefix is removed; for example
                    // "SharePoint:/sites/cfg" becomes "/sites/cfg".
                    string sharepointSharedConfigFolderPath = regexReplace.Replace(SharedConfigFolderPath, String.Empty);

                    // No extra upload parameters are sent; the dictionary is passed empty.
                    var parameters = new Dictionary<string, string>();

                    // The upload name gets the .mmcollection suffix if it lacks one, so "Team" is
                    // uploaded as "Team.mmcollection".
                    if (!sitecollectionName.EndsWith(".mmcollection", StringComparison.OrdinalIgnoreCase))
                    {
                        sitecollectionName = sitecollectionName + ".mmcollection";
                    }
                    // upload mmcollection file into site collections config; title refers upload FileName
                    sharePointSiteStatus = Uploader.Upload(sharepointSharedConfigFolderPath, tempCollectionFile, sitecollectionName, parameters);
                    CollectionLogger.Instance.Log("Upload into sharepoint:  sharepoint site creation: " + (sharePointSiteStatus ? "Success" : "Failed"), sitecollectionName);

                    // On success the collection path joins folder and name with a forward slash,
                    // as in "/sites/cfg/Team.mmcollection", and Add registers it as a
                    // SharePointCollection.
                    if (sharePointSiteStatus)
                    {
                        //create collection
                        Add(sharepointSharedConfigFolderPath + "/" + sitecollectionName, CollectionType.SharePointCollection);

                        CollectionLogger.Instance.Log("Added sharepoint site collection", sitecollectionName);
                    }
                }
                else
                {
                    // Here the name has no suffix added, so the format string's ".mmcollection"
                    // completes it, as in "Team.mmcollection".
                    string message = string.Format("Shared configuration folder not set. Unable to create {0}.mmcollection", sitecollectionName);
                    CollectionLogger.Instance.Log(message, string.Empty, ReportLevelType.Error);
                    CollectionsMessageBox.Show(message, "Collections");
                }

            }
            catch (Exception exp)
            {
                // Any failure, from schema reading to upload or Add, is logged only; the user sees
                // no message from this catch.
                CollectionLogger.Instance.Log("Exception in sharepoint site uploading", exp, ReportLevelType.Error);
            }
            return sharePointSiteStatus;
        }

        /// <summary>
        /// Opens the user and group management form. It is enabled only by the
        /// EnableSharePointUserGroups setting, and any exception is logged and shown in a message
        /// box.
        /// </summary>
        public ICommand SharePointSiteCollectionUserGroups
        {
            get
            {
                return new RelayCommand<object>(e =>
                {
                    try
                    {
                        SiteCollectionUsersManagementForm siteUsersMgmt = new SiteCollectionUsersManagementForm();
                        siteUsersMgmt.ShowDialog();
                    }
                    catch (Exception exp)
                    {
                        CollectionLogger.Instance.Log("Exception in sharepoint user management", exp, ReportLevelType.Error);
                        CollectionsMessageBox.Show("Exception in sharepoint user management: " + exp.Message, "Collections");
                    }

                }, e => UserSettings.EnableSharePointUserGroups);
            }
        }

        /// <summary>
        /// Exposes the same setting that gates SharePointSiteCollectionUserGroups, so the view can
        /// bind visibility to it.
        /// </summary>
        public bool EnableSharePointUserGroups
        {

            get
            {
                return UserSettings.EnableSharePointUserGroups;
            }

        }



        /// <summary>
        /// The manager creates the file first, and then the path is added to the panel; Add only
        /// runs if Create did not throw. The constant named selected is passed as Add's third
        /// argument, allowOverWrite.
        /// </summary>
        private void CreateCollection(string fileName, CollectionType collectionType)
        {
            CollectionLogger.Instance.Log("Create new collection", fileName);

            try
            {
                if (!string.IsNullOrEmpty(fileName))
                {
                    const bool selected = true;
                    this.collections.Create(fileName, collectionType);
                    this.Add(fileName, collectionType, selected);
                }

                // Feature usage is recorded even when fileName was empty and nothing was created,
                // but not when an exception was thrown.
                Common.Statistics.ValvaRo.Logger.AddFeatureUsage(
                    "Collections::CollectionsPanel::AddNew");

            }
            catch (UnauthorizedAccessException ex)
            {
                // Missing write permission produces a warning naming the file.
                CollectionLogger.Instance.Log(
                    "UnauthorizedAccessException occurred from create new collection operation",
                    ex, ReportLevelType.Error);
                CollectionsMessageBox.Show(
                    string.Format(
                        "{0} \"{1}\".", Resources.WarningPermissionToSave,
                        fileName), "Collections");
            }
            catch (CollectionMidAirCollisionException ex)
            {
                // A mid-air collision is only logged; the user is shown nothing.
                CollectionLogger.Instance.Log(
                    "CollectionMidAirCollisionException occurred from EditPanel Save as operation",
                    ex, ReportLevelType.Error);
            }
            catch (Exception ex)
            {
                // Any other failure shows a generic save warning with the file name and the
                // exception message.
                CollectionLogger.Instance.Log(
                    "Unknown exception occurred while writing collection file",
                    ex, ReportLevelType.Error);
                CollectionsMessageBox.Show(
                    string.Format(
                        "{0} \"{1}\". \n{2}", Resources.WarningUnknownErrorToSave,
                        fileName, ex.Message), "Collections");
            }
        }

        /// <summary>
        /// Add existing command implementation.
        /// </summary>
        public ICommand AddCommand
        {
            // Adds an existing collection chosen in the locations browser. It passes false for
            // allowOverWrite, and records feature usage even when the dialog was cancelled.
            get
            {
                return new RelayCommand<object>(e =>
                {
                    var browser = new LocationsBrowserWindow();
                    var dataContext = new LocationsBrowserWindowViewModel();
                    browser.DataContext = dataContext;
                    var result = browser.ShowDialog();

                    // Cancel, or a closed window returning null, adds nothing.
                    if (result.GetValueOrDefault())
                    {
                        var filePath = dataContext.SelectedLocationPath;
                        var collectionType = dataContext.SelectedLocationProtocol;
                        if (!string.IsNullOrEmpty(filePath))
                        {
                            // Added allowOverwrite = false since this collection is added from Collections pane
                            this.Add(filePath, collectionType, false);

                            CollectionLogger.Instance.Log("Added existing collection", filePath);
                        }
                    }
                    Common.Statistics.ValvaRo.Logger.AddFeatureUsage(
                    "Collections::CollectionsPanel::AddExisting");

                }, e => CollectionsWindowViewModel.AllowNewCollection);
            }
        }
        /// <summary>
        /// Remove command implementation.
        /// </summary>
        public ICommand RemoveCommand
        {
            get
            {
                return new RelayCommand<object>(e =>
                {
                    // The selection is copied to a list first, so handlers that remove items from
                    // the grid do not change the collection being enumerated. The panel itself
                    // removes nothing; it raises OnRemove once per item.
                    var items = GridView.SelectedItems.Cast<CollectionPanelItem>().ToList();
                    foreach (CollectionPanelItem it in items)
                    {
                        CollectionLogger.Instance.Log("Removing collection");
                        this.RaiseEvent(
                            this.OnRemove,
                            it);

                        Common.Statistics.ValvaRo.Logger.AddFeatureUsage(
                            "Collections::CollectionsPanel::Remove");
                    }
                }, e =>
                {
                    // Disabled while nothing is selected, or when any selected item has type
                    // AutoDiscovery (compared without case).
                    return GridView != null && GridView.SelectedItems.Count > 0
                    && GridView.SelectedItems.Cast<CollectionPanelItem>().FirstOrDefault(cpi => cpi.Type.Equals("AutoDiscovery", StringComparison.OrdinalIgnoreCase)) == null;
                });
            }
        }

        /// <summary>
        /// Load command implementation
        /// </summary>
        public ICommand LoadCommand
        {
            get
            {
                return new RelayCommand<object>(e =>
                {
                    // An empty result, such as a cancelled file dialog, opens nothing.
                    var fileName = FileLocator.OpenFile(string.Empty);
                    if (!string.IsNullOrEmpty(fileName))
                    {
                        this.Open(fileName);
                    }
                });
            }
        }
       

        public ICommand LoadCollectionsCommand
        {
            get
            {
                return new RelayCommand<object>(e =>
                {
                    // Only items whose LoadStatus is "unloaded" are toggled, so loaded items in a
                    // mixed selection stay as they are. CanExecute guarantees at least one
                    // unloaded item and a non-null GridView.
                    foreach (CollectionPanelItem it in GridView.SelectedItems)
                    {
                        // If the Load status of any collection is 
                        // false then only call ToggleVisible function
                        // So that on400 exception occuring while loading multiple collections is avoided
                        // Similarly while unloading collection if load status is false then don't call
                        // ToggleVisible function so as to avoid on400 exaception.
                        if (it.LoadStatus.Equals("unloaded", StringComparison.OrdinalIgnoreCase))
                        {
                            this.collections.ToggleVisible(it);
                        }
                    }
                }, e => SelectionHasUnloadedItems());
            }

            
        }

        public ICommand UnloadCollectionsCommand
        {
            get
            {
                // Unloads the loaded items in the selection after an optional confirmation. The
                // stored preference is read first; if it is true the prompt is skipped and
                // confirmation counts as given.
                return new RelayCommand<CollectionPanelItem>(
                                e =>
                {
                    
                    // read registry's 'promptAgain' value
                    GetRegistryValue();

                    // prompt the user if they really want to unload
                    var confirmation = dontPromptOnUnload || MessageBox.Show(
                    "Are you sure you want to unload this selection?", ref dontPromptOnUnload,
                    MessageBoxButton.YesNo, "ValvaRo", Visibility.Visible, MessageBoxIcon.Information);


                    // write new 'promptAgain' value to registry
                    this.key.SetValue("DontPromptOnUnload", dontPromptOnUnload, RegistryValueKind.DWord);

                    // A No answer leaves every item untouched.
                    if (confirmation)
                    {
                        foreach (CollectionPanelItem it in GridView.SelectedItems)
                        {
                            // Only items reporting "loaded" are toggled, mirroring
                            // LoadCollectionsCommand.
                            if (it.LoadStatus.Equals("loaded", StringComparison.OrdinalIgnoreCase))
                            {
                                this.collections.ToggleVisible(it);
                            }
                        }
                    }

                                }, e => SelectionHasLoadedItems());
            }
        }
        /// <summary>
        /// File move command implementation
        /// </summary>
        public ICommand FileMoveCommand
        {
            get
            {
                // Moving is handled by OnMove subscribers. The panel only raises the event with
                // the selected item and records feature usage.
                return new RelayCommand<CollectionPanelItem>(e =>
                {
                    this.RaiseEvent(this.OnMove, this.SelectedItem);

                    Common.Statistics.ValvaRo.Logger.AddFeatureUsage(
                        "Collections::CollectionsPanel::Move");

                }, e =>
                {
                    // Needs focus, a selected item and exactly one selected row. It is also
                    // refused for Qeep, SharePoint, ViewPointCollection and AutoDiscovery types.
                    return this.IsItemSelected(this.SelectedItem) && GridView != null
                    && GridView.SelectedItems.Count == 1 && !this.QeepLocation() && !SharePointLocation()
                    && !this.ViewPointCollection() && !this.AutoDiscoveryCollection();

                });
            }
        }

        public ICommand EditPathCommad
        {
            get
            {
              
                // Puts the single selected row into edit mode; CanExecute ensures exactly one row
                // is selected.
                return new RelayCommand<CollectionPanelItem>(e =>
                {
                    // ContainerFromItem gives the row control for the selected item; focus is
                    // moved inside it before BeginEdit.
                    var row = (DataGridRow)GridView.ItemContainerGenerator.ContainerFromItem(GridView.SelectedItem);

                    // Move focus to cell, so on clicking outside the datagrid cell focus is set to same cell
                    row.MoveFocus(new TraversalRequest(FocusNavigationDirection.Last));

                    // BeginEdit starts editing on the grid's current cell.
                    GridView.BeginEdit();

                }, e =>
                {
                    return (GridView != null && GridView.SelectedItems.Count == 1) ? true : false;
                });
                                
            }
        }

        /// <summary>
        /// Rename command implementation
        /// </summary>
        public ICommand RenameCommand
        {
            get
            {
                // Renaming is done by OnRenameCollection subscribers. The panel raises the event,
                // records usage and logs.
                return new RelayCommand<object>(e =>
                {
                    this.RaiseEvent(this.OnRenameCollection, this.SelectedItem);

                    Common.Statistics.ValvaRo.Logger.AddFeatureUsage(
                        "Collections::CollectionsPanel::Rename");

                    CollectionLogger.Instance.Log("Collection renamed");

                }, e =>
                {
                    // Has the same type exclusions as FileMoveCommand and additionally requires
                    // IsFocused directly.
                    return this.IsFocused && GridView != null && GridView.SelectedItems.Count == 1
                    && this.IsItemSelected(this.SelectedItem) && !this.QeepLocation() && !SharePointLocation() && 
                    !this.ViewPointCollection() && !this.AutoDiscoveryCollection();
                });
            }
        }
        public ICommand UndoCommand
        {
            get
            {
                return new RelayCommand<object>(e =>
                {
                    CollectionsMessageBox.Show("yet to be implemented.", "Collections");
                });
            }
        }

        public ICommand RedoCommand
        {
            get
            {
                return new RelayCommand<object>(e =>
                {
                    CollectionsMessageBox.Show("yet to be implemented.", "Collections");
                });
            }
        }

        /// <summary>
        /// Gets HelpCommand
        /// </summary>
        public ICommand HelpCommand
        {
            get
            {
                // Opens the help topic "h_locations" and logs the same key.
                return new RelayCommand<object>(e =>
                {
                    Invoke.OpenHelpTopicLink("h_locations");
                    CollectionLogger.Instance.Log("Show Help", "h_locations");
                });
            }
        }

        /// <summary>
        /// Gets TutorialsCommand
        /// </summary>
        public ICommand TutorialsCommand
        {
            get
            {
                // Logs first, then asks Invoke to open the "tutorials" web feature.
                return new RelayCommand<object>(e =>
                {
                    CollectionLogger.Instance.Log("Opening Tutorial page for collections");
                    Invoke.WebFeature("tutorials");
                });
            }
        }


        /// <summary>
        /// method raising the event to display the Helper dialog
        /// </summary>
        public ICommand HelperDialog
        {
            get
            {
                // With no subscriber the command does nothing.
                return new RelayCommand<object>(e =>
                    {
                        if (ShowHelperDialog != null)
                        {
                                ShowHelperDialog(this, EventArgs.Empty);
                        }
                    });
            }
        }

        /// <summary>
        /// Command sorting the collections by modified date
        /// </summary>
        public ICommand SortByModifiedDateCommand
        {
            get
            {
                // The command parameter is passed on as the sort direction; see
                // SortByModifiedDate.
                return new RelayCommand<object>(this.SortByModifiedDate);
            }
        }

        /// <summary>
        /// Enabled for one selected row whose type CanbeExplored accepts; the parameter given to
        /// OnExplore is ignored there.
        /// </summary>
        public override ICommand OpenParentFolderCommand
        {
            get
            {
                return new RelayCommand<object>(this.OnExplore, e =>
                {
                    return this.CanbeExplored(e) && GridView != null && GridView.SelectedItems.Count == 1;
                });
            }
        }

        /// <summary>
        /// Gets AddSharePointCollectionWindow
        /// </summary>
        public ICommand AddSharePointCollectionWindow
        {
            get
            {
                // Both SharePoint commands share ShowSharePointDialog; this one adds the chosen
                // path as a SharePointCollection.
                return new RelayCommand<object>(e =>
                {
                    CollectionLogger.Instance.Log(
                         "Add Sharepoint collection dialog");
                    ShowSharePointDialog(CollectionType.SharePointCollection);
                });
            }
        }

        /// <summary>
        /// Gets ShowSharePointWindow
        /// </summary>
        public ICommand ShowSharePointWindow
        {
            get
            {
                // This variant adds the chosen path with the plain SharePoint type.
                return new RelayCommand<object>(e =>
                {
                    CollectionLogger.Instance.Log(
                         "Show Sharepoint dialog");
                    ShowSharePointDialog(CollectionType.SharePoint);

                });
            }
        }

        /// <summary>
        /// Gets the collections
        /// </summary>
        public ObservableCollection<CollectionPanelItem> Items
        {
            get
            {
                // The manager's collection itself is returned, so adds and removals in the manager
                // show directly in the grid and in its default view.
                return this.collections.Items;
            }
        }

        /// <summary>
        /// Gets or sets the SelectedItem
        /// </summary>
        public CollectionPanelItem SelectedItem
        {
            get
            {
                return this.collections.SelectedItem;
            }

            // The manager is updated before PropertyChanged is raised, so listeners reading
            // SelectedItem get the new value.
            set
            {
                this.collections.SelectedItem = value;
                this.RaisePropertyChanged("SelectedItem");
            }
        }

        /// <summary>
        /// Backing field for the bindable cursor; it starts as the arrow set in the constructor.
        /// </summary>
        private System.Windows.Input.Cursor customCursor;
        public System.Windows.Input.Cursor CustomCursor
        {
            get
            {
                return this.customCursor;
            }
            set
            {
                this.customCursor = value;
                RaisePropertyChanged("CustomCursor");
            }
        }

        /// <summary>
        /// Must be set by the view. ItemFocusedAndSelected, and therefore Move, Rename and Open
        /// Parent Folder, stay disabled while it is false.
        /// </summary>
        private bool isFocused = false;
        public bool IsFocused
        {
            get { return this.isFocused; }
            set
            {
                this.isFocused = value;
                RaisePropertyChanged("IsFocused");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this view and its contents are visible.
        /// </summary>
        public bool Visible
        {
            get
            {
                return this.visible;
            }

            // Raises PropertyChanged on every assignment, even when the value is unchanged.
            set
            {
                this.visible = value;
                this.RaisePropertyChanged("Visible");
            }
        }

        private string listFilterText;
        public string ListFilterText
        {
            get
            {
                return this.listFilterText;
            }
            // Every new value rebuilds the grid filter. An empty string matches all items, because
            // every string contains the empty string.
            set
            {
                listFilterText = value;
                this.SetFilter(listFilterText);
                RaisePropertyChanged("ListFilterText");
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Save leads to OnSave, which saves through the manager first and then runs the base save.
        /// </summary>
        public void Collections_OnChanged(object sender, EventArgs e)
        {
            this.Save();
            WindowMessageProcessor.BroadCastMessages();
        }

        /// <summary>
        /// API to add Qeep collection.
        /// </summary>
        /// <param name="fileName">Name of the file</param>
        /// <returns>Instance of collection</returns>
        public CollectionPanelItem QeepAdd(string fileName)
        {
            // Adds through the manager with the Qeep type and returns the item it creates; the
            // overwrite argument is not passed.
            return this.collections.Add(fileName, CollectionType.Qeep);
        }


        /// <summary>
        /// API to add sharepoint collection.
        /// </summary>
        /// <param name="fileName">Name of the file</param>
        /// <returns>Instance of collection</returns>
        public CollectionPanelItem SharePointAdd(string fileName)
        {
            // Adds with the plain SharePoint type; ShowSharePointDialog calls it for that choice.
            return this.collections.Add(fileName, CollectionType.SharePoint);
        }

        /// <summary>
        /// Private counterpart used for the SharePointCollection type.
        /// </summary>
        private CollectionPanelItem SharePointCollectionAdd(string fileName)
        {
            return this.collections.Add(fileName, CollectionType.SharePointCollection);
        }

        public void Save()
        {
            this.OnSave(null);
        }

        /// <summary>
        /// Both events carry the item that was selected on entry, so later selection changes do not
        /// change what subscribers receive. OnEndItemOpen is raised in finally.
        /// </summary>
        public void Open(string fileName)
        {
            CollectionPanelItem cpi = this.SelectedItem;

            this.RaiseEvent(this.OnBeginItemOpen, cpi);
            try
            {
               }
            finally
            {
                this.RaiseEvent(this.OnEndItemOpen, cpi);
            }
        }

        /// <summary>
        /// The parameter is ignored and the selected item's Path is used instead; CanExecute
        /// ensures a selected item exists.
        /// </summary>
        public override void OnExplore(object parameter)
        {
            base.OnExplore(this.SelectedItem.Path);
        }

        public bool SaveRequired()
        {
            return false;
        }

        /// <summary>
        /// Remove command implementation.
        /// </summary>
        /// <param name="path">Path of the collection to be removed</param>
        public void Remove(string path)
        {
            // Removal by path goes straight to the manager, unlike RemoveCommand, which only
            // raises OnRemove.
            this.collections.Remove(path);
        }

        /// <summary>
        /// Entry point for drops from the editor; it goes through the same filtering as OnDrop.
        /// </summary>
        public void OnEditorDrop(DragEventArgs parameter)
        {
            this.OnDrop(parameter);
        }

        /// <summary>
        /// Called when save Command is clicked
        /// </summary>
        /// <param name="parameter">Object argument</param>
        protected override void OnSave(object parameter)
        {
            // The manager's save runs before the base save.
            this.collections.Save();
            base.OnSave(parameter);
        }

        /// <summary>
        /// On click command
        /// </summary>
        /// <param name="parameter">Instance of MouseButtonEventArgs</param>
        protected override void OnClick(MouseButtonEventArgs parameter)
        {
            // The click's Source must be a DataGrid or the cast throws; this is where GridView
            // gets its value for the command checks.
            base.OnClick(parameter);
            MouseButtonEventArgs e = parameter;
            this.GridView = (DataGrid)e.Source;
            var cell =
                VisualTreeFinder.FindParentControl<DataGridCell>(e.OriginalSource as DependencyObject);
            // Only clicks inside the column whose header equals the string "Loaded" toggle an
            // item; other cells just update GridView.
            if (cell != null && cell.Column.Header.Equals("Loaded"))
            {
                var item =
                    (CollectionPanelItem)
                    (VisualTreeFinder.FindParentControl<DataGridRow>(cell)).Item;

               
                // Loading an unloaded item needs no confirmation; only unloading a loaded item
                // (IsON true) can prompt.
                bool doAction = true;

                // On clicking the unload specific column, only if the collection is loaded, ask the to confirm unload
                if (item.IsON)
                {
                    string action = "unload";

                    // read registry's 'promptAgain' value
                    GetRegistryValue();

                    // prompt the user if they really want to unload
                    doAction = dontPromptOnUnload || MessageBox.Show(String.Format("Are you sure you want to {0} this collection?", action), ref dontPromptOnUnload,
                        MessageBoxButton.YesNo, "ValvaRo", Visibility.Visible, MessageBoxIcon.Information);


                    // write new 'promptAgain' value to registry
                    this.key.SetValue("DontPromptOnUnload", dontPromptOnUnload, RegistryValueKind.DWord);
                }

                // if the action is confirmed then toggle
                if (doAction)
                {
                    // ToggleVisible flips the item between loaded and unloaded states.
                    this.collections.ToggleVisible(item);
                    
                } 
            }
        }

        protected override bool IsValidFormat(string path)
        {
            // True only while new collections are allowed and the extension is .mmcollection in
            // any case. For example, "a.MMCOLLECTION" passes, while "a.xml" and a path with no
            // extension fail.
            return CollectionsWindowViewModel.AllowNewCollection && Path.GetExtension(
                path).Equals(".mmcollection", StringComparison.OrdinalIgnoreCase);
        }

        protected override bool IsItemSelected(object parameter)
        {
            // Ignores the parameter; selection alone does not count unless the panel has focus
            // too.
            return this.ItemFocusedAndSelected();
        }

        protected override void OnDoubleClick(MouseButtonEventArgs parameter)
        {
            // A double click opens the selected item only from the "Collection" or "Status"
            // columns; it is logged either way.
            DataGridCell cell = VisualTreeFinder.FindParentControl<DataGridCell>(
                parameter.OriginalSource as DependencyObject);
            if (this.SelectedItem != null && cell != null)
            {
                if (cell.Column.Header.Equals("Collection") || cell.Column.Header.Equals("Status"))
                {
                    this.Open(this.SelectedItem.Path);
                }
            }
            CollectionLogger.Instance.Log("On Double Clicking Collections");
        }

        protected override void OnDrop(DragEventArgs parameter)
        {
            // Each accepted path is added with CollectionType.Unknown, and usage is recorded even
            // when nothing was added.
            CollectionLogger.Instance.Log("Ondrop");
            // Only dropped files with the .mmcollection extension are added, and only while new
            // collections are allowed. Drops without FileDrop data, such as text, add nothing.
            foreach (string item in (((parameter.Data.GetData(DataFormats.FileDrop) as string[]) ?? new string[0])
                .Where(item => this.IsValidFormat(item))))
            {
                this.Add(item, CollectionType.Unknown);
            }

            Common.Statistics.ValvaRo.Logger.AddFeatureUsage(
                    "Collections::CollectionsPanel::DragDrop");
            CollectionLogger.Instance.Log("Collection drop successfull");
        }

        private bool CanbeExplored(object parameter)
        {
            // Excludes Qeep, ViewPointCollection and AutoDiscovery, but not SharePoint, unlike
            // Move and Rename.
            return this.IsItemSelected(null) && !this.QeepLocation()  && !this.ViewPointCollection() && !this.AutoDiscoveryCollection();
        }

        private bool ItemFocusedAndSelected()
        {
            // Both conditions are required: the panel has focus and the manager has a selection.
            return IsFocused && this.SelectedItem != null;
        }

        /// <summary>
        /// Add command implementation.
        /// </summary>
        /// <param name="file">New collection</param>
        public CollectionPanelItem Add(string file, CollectionType collectionType, bool allowOverWrite = false)
        {
               // All adds from this panel go through here to the manager, with allowOverWrite
               // false unless a caller passes true.
               return this.collections.Add(file , collectionType, allowOverWrite);
            
        }

        /// <summary>
        /// The handler is passed in as a parameter, so the null check and the call use the same
        /// delegate.
        /// </summary>
        private void RaiseEvent(CollectionEventHandler handler, CollectionPanelItem item)
        {
            if (handler != null)
            {
                handler(this, new CollectionEventArgs(item));
            }
        }

        /// <summary>
        /// method to initialise collections view's filter
        /// </summary>
        /// <param name="filterstring"></param>
        private void SetFilter(string filterstring)
        {
            // The default view is shared by every control bound to Items, so the filter applies to
            // all of them. A new predicate replaces the old one each time.
            ICollectionView collectionView = CollectionViewSource.GetDefaultView(this.Items);
            if (collectionView != null)
            {
                collectionView.Filter = item =>
                                            {
                                                // Matching ignores case by lowering both sides; for
                                                // example, the text "pl" keeps an item named
                                                // "Plants".
                                                return (item as CollectionPanelItem).Collection.ToLower().Contains(
                                                    filterstring.ToLower());
                                            };
            }
        }

        /// <summary>
        /// Method to Sort the collections based on the last write time
        /// </summary>
        /// <param name="paramter"></param>
        private void SortByModifiedDate(object paramter)
        {
            CollectionLogger.Instance.Log("Sorting collections based on modified Date");

            // Existing sort descriptions are cleared first, so the list is sorted only by
            // LastModifiedTime.
            if (GridView.Items.SortDescriptions.Count > 0)
            {
                GridView.Items.SortDescriptions.Clear();
            }

            // Only the exact string "Ascending" sorts ascending; any other value, null included,
            // gives descending.
            ListSortDirection direction = (paramter as string) == "Ascending" ?
                ListSortDirection.Ascending : ListSortDirection.Descending;

            GridView.Items.SortDescriptions.Add(new SortDescription("LastModifiedTime", direction));
            
            CollectionLogger.Instance.Log("Sorting collections based on modified Date", direction.ToString());
        }

        /// <summary>
        /// Worker which runs in a new thread
        /// </summary>
        /// <param name="sender">Instance of background worker</param>
        /// <param name="e">Instance of DoWorkEventArgs</param>
        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a worker thread and opens the selected item. If cancellation was requested
            // before it started, it marks the result as cancelled instead.
            if (!(sender as BackgroundWorker).CancellationPending)
            {
                this.Open(this.SelectedItem.Path);
            }
            else
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Worker execution event
        /// </summary>
        /// <param name="sender">Instance of the sender</param>
        /// <param name="e">Instance of RunWorkerCompletedEventArgs</param>
        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            (sender as BackgroundWorker).Dispose();
        }


        /// <summary>
        /// Method to check  whether QeepManager is selected as location for collection
        /// </summary>
        /// <returns>Flag to indicate whether Qeep is selected location</returns>
        private bool QeepLocation()
        {
            // The type checks below each compare SelectedItem.Type without case and return false
            // when nothing is selected.
            bool isQeepLocation = false;
            if (this.SelectedItem != null)
            {
                isQeepLocation = this.SelectedItem.Type.Equals("Qeep", StringComparison.OrdinalIgnoreCase);
            }

            return isQeepLocation;
        }

        /// <summary>
        /// Method to check whether SharePoint is selected as location for collection
        /// </summary>
        /// <returns>Flag to indicate whether SharePoint is selected location</returns>
        private bool SharePointLocation()
        {
            bool isSharePointLocation = false;
            if (this.SelectedItem != null)
            {
                isSharePointLocation = this.SelectedItem.Type.Equals("SharePoint", StringComparison.OrdinalIgnoreCase) ;
            }

            return isSharePointLocation;
        }

        // CMARE-505 - Unloading multiple selection of items
        // check if it is true that alteast any of the selected items is loaded
        private bool SelectionHasLoadedItems()
        {
            // True when GridView exists and at least one selected item reports "loaded"; it is the
            // CanExecute for UnloadCollectionsCommand.
            return (GridView != null && GridView.SelectedItems.Cast<CollectionPanelItem>().Where(i => i.LoadStatus.Equals("loaded", StringComparison.OrdinalIgnoreCase)).Count() > 0);
        }

        // check if it is true that alteast any of the selected items is unloaded
        private bool SelectionHasUnloadedItems()
        {
            // The counterpart for "unloaded", used by LoadCollectionsCommand.
            return (GridView != null && GridView.SelectedItems.Cast<CollectionPanelItem>().Where(i => i.LoadStatus.Equals("unloaded", StringComparison.OrdinalIgnoreCase)).Count() > 0);
        }

        /// <summary>
        /// Method to check whether SharePointCollection is selected as location for collection
        /// </summary>
        /// <returns>Flag to indicate whether SharePointCollection is selected location</returns>
        private bool SharePointCollection()
        {
            bool isSharePointCollection = false;
            if (this.SelectedItem != null)
            {
                isSharePointCollection = this.SelectedItem.Type.Equals("sharepointcollection", StringComparison.OrdinalIgnoreCase);
            }

            return isSharePointCollection;
        }

        /// <summary>
        /// Used by Move, Rename and Open Parent Folder to keep ViewPointCollection items out of
        /// those actions.
        /// </summary>
        private bool ViewPointCollection()
        {
            bool isViewPointCollection = false;
            if (this.SelectedItem != null)
            {
                isViewPointCollection = this.SelectedItem.Type.Equals("ViewPointCollection", StringComparison.OrdinalIgnoreCase);
            }

            return isViewPointCollection;
        }

        /// <summary>
        /// Method to check whether Automatic Discovery is true 
        /// </summary>
        /// <returns></returns>
        private bool AutoDiscoveryCollection()
        {
            // AutoDiscovery items are also excluded from Remove, which checks every selected row
            // rather than only SelectedItem.
            bool isAutoDiscoveryLocation = false;
            if (this.SelectedItem != null)
            {
                isAutoDiscoveryLocation = this.SelectedItem.Type.Equals("AutoDiscovery", StringComparison.OrdinalIgnoreCase);
            }

            return isAutoDiscoveryLocation;
        }

       
        /// <summary>
        /// Shows the SharePoint dialog and adds the chosen path as a collection.
        /// </summary>
        /// <param name="collectionType">Collection type</param>
        private void ShowSharePointDialog(CollectionType collectionType)
        {
            // Opens the SharePoint dialog modally. Only the SharePoint and SharePointCollection
            // types add anything; a cancelled dialog or empty path adds nothing.
            var browser = new SharePointWindow();
            var dataContext = new SharePointWindowViewModel();
            browser.DataContext = dataContext;
            var result = browser.ShowDialog();

            if (result.GetValueOrDefault())
            {
                if (!string.IsNullOrEmpty(dataContext.SharePointPath))
                {
                    if (collectionType == CollectionType.SharePoint)
                    {
                        this.SharePointAdd(dataContext.SharePointPath);
                    }
                    else if (collectionType == CollectionType.SharePointCollection)
                    {
                        this.SharePointCollectionAdd(dataContext.SharePointPath);
                    }
                }
            }
        }


        // boolean to store the 'dontprompt' prefernce of user temporarily before setting the registry
        bool dontPromptOnUnload = false;

        // registry key storing preference of user's prompt
        RegistryKey key;

        /// <summary>
        /// Path of the per-user key, taken from PathLocator in the constructor.
        /// </summary>
        string regPath;

        /// <summary>
        /// Populate the local variable with the value in registry
        /// </summary>
        private void GetRegistryValue()
        {
            // With no key, dontPromptOnUnload keeps its previous value. A missing value means
            // false, and Convert.ToBoolean maps a stored 0 to false and any other number to true.
            if (this.key != null)
            {
                object dontPrompt = this.key.GetValue("DontPromptOnUnload");
                dontPromptOnUnload = dontPrompt != null ? Convert.ToBoolean(dontPrompt) : false;
            }
        }

       
        /// <summary>
        /// Reads a value under Software\Pellenex\ValvaRo in HKLM. With force32Bit the 32-bit
        /// registry view is opened explicitly, so a 64-bit process still sees values written by a
        /// 32-bit installer under WOW6432Node. Any exception, such as a security error on reading
        /// HKLM, is swallowed and an empty string is returned, so callers treat "missing" and
        /// "unreadable" the same way.
        /// </summary>
        private static string GetLocalMachineKeyValue(string name, bool force32Bit = false)
        {
            string result = string.Empty;
            try
            {
                RegistryKey pRK;
                if (force32Bit)
                {
                    // OpenBaseKey selects the 32-bit view explicitly; Registry.LocalMachine uses
                    // the process's own view.
                    pRK = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                }
                else
                {
                    pRK = Registry.LocalMachine;
                }

                const string keyPath = @"Software\Pellenex\ValvaRo";
                // Opened read-only; a missing key leaves the result empty.
                RegistryKey rkApp = pRK.OpenSubKey(keyPath, false);
                if (rkApp != null)
                {
                    var oValue = rkApp.GetValue(name);
                    if (oValue != null)
                        result = oValue.ToString();
                }
            }
            catch (Exception)
            {
            }

            return result;
        }
       #endregion

    }
}
