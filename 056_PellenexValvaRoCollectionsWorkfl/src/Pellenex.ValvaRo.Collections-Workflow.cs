/*
 * Opens the collections editor and its helper dialogs as modal windows, and routes the editor's
 * requests to the matching dialog. WindowServices creates one CollectionsManager in its
 * constructor. The main view model and every location window share it, and Dispose releases it.
 * ShowCollectionsWindow must run first, because it creates the window and view model and wires the
 * handlers that open the prefix, suffix, append-and-create, location and SharePoint subsite
 * dialogs. Accepted location dialogs report back through LocationsAdded when they close. Unhandled
 * exceptions are logged and shown in a crash window, and a synchronized settings singleton
 * follows.
 */
namespace Pellenex.ValvaRo.Collections.Workflow {
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Threading;
    using Common.Registry;
    using global::ValvaRo.SharePointSiteCollections;
    using Pellenex.ValvaRo.Collections.Utilities;
    using Pellenex.ValvaRo.Collections.Utilities.IO;
    using Pellenex.ValvaRo.Collections.Utilities.Locations;
    using Pellenex.ValvaRo.Collections.Utilities.Model;
    using Pellenex.ValvaRo.Collections.Workflow.ViewModel;
    using Pellenex.ValvaRo.Collections.Workflow.Views;
    using Pellenex.Wpf.Behaviours;
    using Pellenex.Wpf.Themes.CustomControls.MessageBox;

    /// <summary>
    /// Construct this on the thread that will show the windows, because crash reports are
    /// marshalled back to the dispatcher captured here.
    /// </summary>
    public class WindowServices : IDisposable {
        /// <summary>
        /// Dispatcher of the constructing thread, used so exceptions raised on other threads build
        /// the crash window on this thread.
        /// </summary>
        private Dispatcher dispatcher;

        private CollectionsWindowViewModel viewModel;

        private CollectionsManager collections;

        /// <summary>
        /// Guards Dispose(bool) so the shared CollectionsManager is disposed at most once, however
        /// often Dispose is called.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Set only by ShowCollectionsWindow; until then it is null, so a crash window shown
        /// earlier has no owner.
        /// </summary>
        private Window window;

        public WindowServices() {
            this.dispatcher = Dispatcher.CurrentDispatcher;
            // Without a WPF Application object, dispatcher exceptions are not routed here and only
            // the AppDomain event below is subscribed.
            if (Application.Current != null) {
                Application.Current.DispatcherUnhandledException += this.App_DispatcherUnhandledException;
            }

            AppDomain.CurrentDomain.UnhandledException += this.CurrentDomain_UnhandledException;
            this.collections = new CollectionsManager();
        }

        /// <summary>
        /// Passes false so the finalizer never touches the managed CollectionsManager, which may
        /// already have been finalized.
        /// </summary>
        ~WindowServices() => this.Dispose(false);

        public CollectionsWindowViewModel ViewModel {
            get => this.viewModel;
            set => this.viewModel = value;
        }

        public Window CollectionsWindow => this.window;

        public void Dispose() {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Each call replaces the stored window and view model, then blocks in ShowDialog until the
        /// user closes the editor.
        /// </summary>
        public void ShowCollectionsWindow(string fileName, string guid) {
            this.window = new CollectionsRibbonWindow();
            this.viewModel = new CollectionsWindowViewModel(this.window, this.collections, fileName, guid);
            this.viewModel.AddLocation += this.ViewModel_SingleLocation;
            this.viewModel.AddLocations += this.ViewModel_MultipleLocations;
            this.viewModel.AddSharePointSubsiteLocation += this.ViewModel_AddSharePointSubsiteLocation;
            this.viewModel.AddPrefix += this.ViewModel_AddPrefix;
            this.viewModel.AddSuffix += this.ViewModel_AddSuffix;
            this.viewModel.AppendAndCreate += this.ViewModel_AppendAndCreate;
            // Re-raises the view model's save request through the static OnSaveFromExitWindow
            // event, so listeners do not need this instance.
            this.viewModel.OnSaveFromExitWindow +=
                (sender, eve) => { OnSaveFromExitWindow.Invoke(sender, eve); };
            this.window.DataContext = this.viewModel;
            string fileLocation = PathLocator.MainWindowSizeRegistry;
            // Started before ShowDialog so window-state persistence is attached, using the
            // registry location, before the window first appears.
            PersistWindowState.Start(this.window, fileLocation, true);
            this.window.ShowDialog();
        }

        /// <summary>
        /// Needs the subscription setting; otherwise it only shows an information box. After the
        /// form is accepted, it builds one filing location and adds it to the collection whose name
        /// matches the form's site collection.
        /// </summary>
        private void ViewModel_AddSharePointSubsiteLocation(object sender, EditorEventArgs eve) {
            if (UserSettings.EnableValvaRoSubscription) {
                SubsiteCreationForm subsiteCreationForm = new SubsiteCreationForm();
                SubsiteCreationFormViewModel subsiteCreationFormViewModel = new SubsiteCreationFormViewModel();
                subsiteCreationForm.DataContext = subsiteCreationFormViewModel;
                if (subsiteCreationForm.ShowDialog() == true) {
                    string siteCollectionUrl = subsiteCreationForm.SiteCollectionUrl;
                    string folderPath = subsiteCreationForm.FolderPath;
                    string subsiteDescription = subsiteCreationForm.Description;
                    string siteCollectionName = subsiteCreationForm.SiteCollectionName;
                    // For example, URL "U" and folder "Docs/Team" give "SharePoint:U/Docs/Team".
                    string path = $"SharePoint:{siteCollectionUrl}/{folderPath}";
                    var filingLocationList = new System.Collections.Generic.List<EditableFilingLocation>();
                    filingLocationList.Add(EditableFilingLocation.Build(path, subsiteDescription, default));
                    // Case-insensitive name match against every loaded collection item.
                    var collectionPanelItem = this.collections.Items.Where(item => item.Collection.Equals(siteCollectionName, StringComparison.OrdinalIgnoreCase));
                    // Only an exact single match is used; none, or two or more, falls through to
                    // the error box and log entry.
                    if (collectionPanelItem.Count() == 1) {
                        var collectionItem = collectionPanelItem.First();
                        var collectionLocation = collectionItem.Path;
                        this.Add(collectionLocation, filingLocationList, collectionItem.CollectionType);
                    } else {
                        string logmessage = $"Subsite created could not be added into the collection file as {siteCollectionName}.mmcollection doesn't exist";
                        MessageBox.Show(logmessage, "ValvaRo", MessageBoxButton.OK, MessageBoxImage.Error);
                        CollectionLogger.Instance.Log(
                            logmessage,
                            siteCollectionName,
                            Diagnostics.ReportLevelType.Error);
                    }
                }
            } else {
                CustomMessageBox.Show(
                "Only available with a subscription licence",
                "ValvaRo",
                MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// UpdateSelection runs before the view model is built, so the view model starts from the
        /// collection chosen by fileName. Results are handled by OnClose when the dialog closes,
        /// and an owner is set only when a parent is given.
        /// </summary>
        public void ShowSingleLocationWindow(string folder, bool isCollectionReadOnly, string fileName, bool fromExe, bool filterCollections, Window parent = null) {
            SingleLocationWindow window = new SingleLocationWindow();
            this.collections.UpdateSelection(fileName);
            SingleLocationWindowViewModel viewModel = new SingleLocationWindowViewModel(window, folder, isCollectionReadOnly, this.collections, fromExe, filterCollections);
            window.DataContext = viewModel;
            window.Closing += this.OnClose;
            if (parent != null) {
                window.Owner = parent;
            }

            window.ShowDialog();
        }

        public void ShowAppendAndCreateFoldersWindow(Editor editor, Window parent = null) {
            var window2 = new AppendAndCreateWindow(editor);
            if (parent != null) {
                window2.Owner = parent;
            }

            window2.ShowDialog();
        }

        /// <summary>
        /// Same flow as the single-location window, but it never sets an owner.
        /// </summary>
        public void ShowMultipleLocationsWindow(string folder, bool isCollectionReadOnly, string fileName) {
            MultipleLocationsWindow window = new MultipleLocationsWindow();
            this.collections.UpdateSelection(fileName);
            MultipleLocationsWindowViewModel viewModel = new MultipleLocationsWindowViewModel(window, folder, isCollectionReadOnly, this.collections);
            window.DataContext = viewModel;
            window.Closing += this.OnClose;
            window.ShowDialog();
        }

        /// <summary>
        /// BroadCastMessages runs only after AddTo returns; if AddTo throws, no broadcast happens.
        /// </summary>
        public void Add(string collection, System.Collections.Generic.IEnumerable<EditableFilingLocation> items, CollectionType collectionType) {
            this.collections.AddTo(collection, items, collectionType);
            WindowMessageProcessor.BroadCastMessages();
        }

        /// <summary>
        /// Wraps one editor in a list so both overloads share the same exit dialog.
        /// </summary>
        internal static bool ShowExitWindow(Editor item)
            => ShowExitWindow(new System.Collections.Generic.List<BindableObject> { item });

        internal static bool ShowExitWindow(System.Collections.Generic.List<BindableObject> items) {
            ExitWindow window = new ExitWindow();
            ExitWindowViewModel viewModel = new ExitWindowViewModel(window, items);
            window.DataContext = viewModel;
            // Adds the static SaveonExit delegate as it stands at this moment. Handlers attached
            // to SaveonExit later are not added to this view model, and if there are none, nothing
            // is added.
            viewModel.SaveonExit += SaveonExit;
            CollectionLogger.Instance.Log(
                "Launching the Exiting Window",
                string.Empty,
                Diagnostics.ReportLevelType.Basic);
            window.ShowDialog();
            // Read after the modal dialog closes; this is the caller's signal whether exiting
            // should go ahead.
            return viewModel.Exiting;
        }

        /// <summary>
        /// prefix true edits the description prefix and false the suffix, as the AddPrefix and
        /// AddSuffix handlers pass.
        /// </summary>
        internal static void ShowDescriptionModifierWindow(
            Editor editor,
            bool prefix) {
            DescriptionModifierWindow window = new DescriptionModifierWindow();
            DescriptionModifierWindowViewModel viewModel = new DescriptionModifierWindowViewModel(window, editor, prefix);
            window.DataContext = viewModel;
            window.ShowDialog();
        }

        /// <summary>
        /// When disposing is false (finalizer path), only the flag is set and no managed object is
        /// touched.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (!this.disposed) {
                if (disposing) {
                    this.collections.Dispose();
                }

                this.disposed = true;
            }
        }

        private void ViewModel_AddPrefix(object sender, EditorEventArgs e) =>
            ShowDescriptionModifierWindow(e.Item, true);

        private void ViewModel_AddSuffix(object sender, EditorEventArgs e) =>
            ShowDescriptionModifierWindow(e.Item, false);

        private void ViewModel_AppendAndCreate(object sender, EditorEventArgs e) =>
            this.ShowAppendAndCreateFoldersWindow(e.Item);

        /// <summary>
        /// Opens the single-location dialog with an empty folder, read-only set, the editor tab's
        /// path as file name, fromExe and filterCollections false, and no owner window.
        /// </summary>
        private void ViewModel_SingleLocation(
            object sender,
            EditorEventArgs e) =>
            this.ShowSingleLocationWindow(
                string.Empty,
                true,
                e.Item.TabItem.Path,
                false,
                false);

        private void ViewModel_MultipleLocations(
            object sender,
            EditorEventArgs e) =>
            this.ShowMultipleLocationsWindow(
                string.Empty,
                true,
                e.Item.TabItem.Path);

        /// <summary>
        /// Acts only when the dialog's DataContext is a LocationWindowViewModel and DialogResult is
        /// true; a null or false result closes the window without reporting. LocationsAdded is
        /// raised synchronously inside this handler, so a listener's exception of one of the four
        /// caught types keeps the dialog open and shows a message. Any other exception type
        /// propagates.
        /// </summary>
        private void OnClose(object sender, System.ComponentModel.CancelEventArgs e) {
            var window = (Window)sender;
            if (window.DataContext is LocationWindowViewModel viewModel) {
                bool? result = window.DialogResult;
                if (result.HasValue) {
                    if (result.Value == true) {
                        try {
                            this.OnLocationsAdded(
                                new EditableLocationEventArgs(
                                    viewModel.FilingLocations,
                                    viewModel.Collection(),
                                    viewModel.SelectedItem.CollectionType));
                        } catch (DuplicateFoundException dex) {
                            CollectionLogger.Instance.Log(
                                "Duplicate found on closing",
                                dex,
                                Diagnostics.ReportLevelType.Warning);
                            // Cancelling the close leaves the dialog and its entries in place so
                            // the user can remove the duplicate and try again.
                            e.Cancel = true;
                            CollectionsMessageBox.Show(
                                "Duplicates not allowed.",
                                "Collections");
                        } catch (UnauthorizedAccessException dex) {
                            CollectionLogger.Instance.Log(
                                "Collection not accessible",
                                dex,
                                Diagnostics.ReportLevelType.Warning);
                            // Same handling as for duplicates: log a warning, keep the dialog open
                            // and explain why.
                            e.Cancel = true;
                            CollectionsMessageBox.Show(
                                "Inaccessible collection.",
                                "Collections");
                        } catch (System.IO.FileNotFoundException dex) {
                            CollectionLogger.Instance.Log(
                                "Collection not found",
                                dex,
                                Diagnostics.ReportLevelType.Warning);
                            e.Cancel = true;
                            CollectionsMessageBox.Show(
                                "Collection not found.",
                                "Collections");
                        } catch (System.IO.DirectoryNotFoundException dex) {
                            // Missing directories are treated like a missing collection file, with
                            // the same log text and message.
                            CollectionLogger.Instance.Log(
                                "Collection not found",
                                dex,
                                Diagnostics.ReportLevelType.Warning);
                            e.Cancel = true;
                            CollectionsMessageBox.Show(
                                "Collection not found.",
                                "Collections");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// With no subscribers the null-conditional call does nothing, so the dialog closes without
        /// any error.
        /// </summary>
        private void OnLocationsAdded(EditableLocationEventArgs e) =>
            this.LocationsAdded?.Invoke(this, e);

        /// <summary>
        /// Raised on whichever thread failed, so the report is run on the dispatcher captured in
        /// the constructor and waited for before the handler returns. The ExceptionObject is not
        /// always an Exception; the cast yields null in that case.
        /// </summary>
        private void CurrentDomain_UnhandledException(
            object sender,
            UnhandledExceptionEventArgs e) =>
            this.dispatcher.Invoke(
                new ErrorDelegate(this.OnUnhandledException),
                e.ExceptionObject as Exception);

        /// <summary>
        /// Marking the exception handled keeps the WPF dispatcher from tearing down the application
        /// after the crash window is shown.
        /// </summary>
        private void App_DispatcherUnhandledException(
            object sender,
            DispatcherUnhandledExceptionEventArgs e) {
            this.OnUnhandledException(e.Exception);
            e.Handled = true;
        }

        /// <summary>
        /// Flushes the log before building any UI, so the critical entry is written even if showing
        /// the window fails. The crash window opens without blocking, via Show, owned by the main
        /// collections window.
        /// </summary>
        private void OnUnhandledException(Exception exce) {
            CollectionLogger.Instance.Log(
                "Unhandled Exception occured",
                exce,
                Diagnostics.ReportLevelType.Critical);
            CollectionLogger.Instance.Flush();
            CrashMessageBox crashMessageBoxWindow = new CrashMessageBox();
            CrashMessageBoxViewModel viewmodel = new CrashMessageBoxViewModel(exce.ToString());
            crashMessageBoxWindow.DataContext = viewmodel;
            crashMessageBoxWindow.Owner = this.window;
            crashMessageBoxWindow.Closing += viewmodel.OnClosing;
            crashMessageBoxWindow.Show();
        }

        /// <summary>
        /// Signature matches OnUnhandledException so Dispatcher.Invoke can call it with the
        /// exception as its single argument.
        /// </summary>
        private delegate void ErrorDelegate(Exception exception);

        /// <summary>
        /// Static, so every instance forwards main-window save requests to the same set of
        /// subscribers.
        /// </summary>
        public static event EventHandler<ItemEventArgs<object>>
            OnSaveFromExitWindow;

        /// <summary>
        /// Static event whose handlers ShowExitWindow adds to each exit dialog's view model when
        /// that dialog is created.
        /// </summary>
        public static event EventHandler<ItemEventArgs<object>>
            SaveonExit;

        /// <summary>
        /// Raised from OnClose with the accepted filing locations, the target collection and its
        /// type.
        /// </summary>
        public event FilingLocationsEventHandler LocationsAdded;
    }
}

namespace Pellenex.ValvaRo.Collections.Workflow.Properties {
    /// <summary>
    /// Generated settings class exposing a single shared instance through Default.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.10.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        /// <summary>
        /// Synchronized wraps the instance so property reads and writes are serialized across
        /// threads.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
    }
}
