/*
 * Backs the main preferences window. It builds a grouped list of setting pages, creates one view
 * model per page, exposes each through a read-only property for binding, and tracks the selected
 * page. Its commands load a shared admin configuration, save, cancel, and launch the separate
 * admin preferences program. Settings, used through static members, is the state they share: OK
 * writes it to its config path, Open reloads it from a chosen folder, and ResetSettings calls
 * LoadSettings on every page model and then announces a FilePath change. Disposal is passed on
 * only to the PreferenceWindows helper given to the constructor.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Common.Locations;
using Pellenex.ValvaRo.Preferences.Enums;
using Pellenex.ValvaRo.Preferences.IO;
using Pellenex.ValvaRo.Preferences.Logger;
using Pellenex.ValvaRo.Preferences.Model;
using static Pellenex.ValvaRo.Preferences.Model.Communicator;
using Pellenex.ValvaRo.Preferences.Views;

namespace Pellenex.ValvaRo.Preferences.ViewModels
{
    /// <summary>
    /// Implements IDisposable to pass disposal on to the PreferenceWindows helper. The per-page
    /// view models are not disposed here.
    /// </summary>
    public class PreferencesViewModel : NotifyChange, IDisposable
    {
        #region Private members
        private PreferencePage selectedItem;
        private ICollectionView view;
        /// <summary>
        /// Supplied by the caller and used by OpenCommand to show the shared-config picker. Dispose
        /// disposes it, so this view model takes ownership of it.
        /// </summary>
        private PreferenceWindows preferencesWindows;
        /// <summary>
        /// The five naming-pattern view models share one type and differ only in the PatternPage
        /// passed to each constructor.
        /// </summary>
        private NamingPatternFabricatorViewModel advancedReviewViewModel;
        private NamingPatternFabricatorViewModel advancedAttachmentsViewModel;
        private NamingPatternFabricatorViewModel advancedReceivedMessagesViewModel;
        private NamingPatternFabricatorViewModel advancedSentMessagesViewModel;
        private NamingPatternFabricatorViewModel advancedCalendarItemsViewModel;
        private GeneralFilingPreferencesViewModel generalFilingPreferencesViewModel;
        private SearchViewModel searchViewModel;
        private DropFoldersViewModel dropFoldersViewModel;
        private Office365PreferencesViewModel office365PreferencesViewModel;
        private UpdatesPreferencesViewModel updatesPreferencesViewModel;
        private NewOutlookPreferencesViewModel newOutlookPreferencesViewModel;
        private LicencePreferencesViewModel licencePreferencesViewModel;
        private LocalNetworkFoldersPageViewModel localNetworkFoldersPageViewModel;
        private HuddlePreferencesViewModel huddlePreferencesViewModel;
        private ProjectWisePreferencesViewModel projectWisePreferencesViewModel;
        private QeepPreferencesViewModel qeepPreferencesViewModel;
        private SynergyPreferencesViewModel synergyPreferencesViewModel;
        private QuatatorPreferencesViewModel quatatorPreferencesViewModel;
        private ViewPointPreferencesViewModel viewPointPreferencesViewModel;
        private DiagnosticsPreferencesViewModel diagnosticsPreferencesViewModel;
        private ProcorePreferencesViewModel procorePreferencesViewModel;
        /// <summary>
        /// Kept so OpenCommand can assign this view model to the window's DataContext again after a
        /// reload.
        /// </summary>
        private PreferencesUI _mainWindow;
        #endregion

        #region Constructor
        public PreferencesViewModel(PreferenceWindows preferencesWindows, SettingPage initialPage, PreferencesUI mainWindow)
        {

           
            this.preferencesWindows = preferencesWindows;

            SettingPages pages;
            pages = new SettingPages();

            // Generate must run before the default view is taken and before pages is indexed by
            // initialPage below.
            pages.Generate();

            // The view is the collection's default view, so the grouping added next belongs to the
            // same instance the View property returns.
            view = CollectionViewSource.GetDefaultView(pages.PreferenceItems);
            // Pages are grouped by each item's Group property value.
            view.GroupDescriptions.Add(new PropertyGroupDescription("Group"));

            generalFilingPreferencesViewModel = new GeneralFilingPreferencesViewModel();
            advancedReviewViewModel = new NamingPatternFabricatorViewModel(PatternPage.Review);
            advancedAttachmentsViewModel = new NamingPatternFabricatorViewModel(PatternPage.Attachments);
            advancedReceivedMessagesViewModel = new NamingPatternFabricatorViewModel(PatternPage.ReceivedMessages);
            advancedSentMessagesViewModel = new NamingPatternFabricatorViewModel(PatternPage.SentMessages);
            advancedCalendarItemsViewModel = new NamingPatternFabricatorViewModel(PatternPage.CalendarItems);
            dropFoldersViewModel = new DropFoldersViewModel();
            searchViewModel = new SearchViewModel();
            office365PreferencesViewModel = new Office365PreferencesViewModel();
            updatesPreferencesViewModel = new UpdatesPreferencesViewModel();
            newOutlookPreferencesViewModel = new NewOutlookPreferencesViewModel();
            licencePreferencesViewModel = new LicencePreferencesViewModel();
            localNetworkFoldersPageViewModel = new LocalNetworkFoldersPageViewModel();
            huddlePreferencesViewModel = new HuddlePreferencesViewModel();
            procorePreferencesViewModel = new ProcorePreferencesViewModel();
            projectWisePreferencesViewModel = new ProjectWisePreferencesViewModel();
            qeepPreferencesViewModel = new QeepPreferencesViewModel();
            synergyPreferencesViewModel = new SynergyPreferencesViewModel();
            quatatorPreferencesViewModel = new QuatatorPreferencesViewModel();
            viewPointPreferencesViewModel = new ViewPointPreferencesViewModel();
            diagnosticsPreferencesViewModel = new DiagnosticsPreferencesViewModel();
            _mainWindow = mainWindow;
            // Set last, after every page view model exists, so anything reacting to the
            // SelectedItem change can already reach all of them.
            SelectedItem = pages[initialPage];
            

        }

        #endregion

        #region Public properties
        /// <summary>
        /// Returns the grouped view created in the constructor; the same instance comes back on
        /// every read.
        /// </summary>
        public ICollectionView View
        {
            get { return this.view; }
        }

        /// <summary>
        /// Gets or sets selectedItem property
        /// </summary>
        public PreferencePage SelectedItem
        {
            get
            {
                return selectedItem;
            }

            set
            {
                // There is no equality check, so assigning the same page again still raises the
                // change notification.
                selectedItem = value;
                OnPropertyChanged("SelectedItem");
            }
        }

        /// <summary>
        /// Gets preference view title
        /// </summary>
        public string Title
        {
            get
            {
                // ExeMode.IsAdmin is read on each get to pick the admin or user title. No change
                // notification is raised if it differs later.
                if (ExeMode.IsAdmin)
                {
                    return "Jalroro ValvaRo - Admin Preferences";
                }
                else

                    return "Jalroro ValvaRo - User Preferences";
            }


        }

        /// <summary>
        /// Gets advanced Review View Model property
        /// </summary>
        public NamingPatternFabricatorViewModel AdvancedReviewViewModel
        {
            get { return advancedReviewViewModel; }
        }

        /// <summary>
        /// Gets advanced Attachments View Model property
        /// </summary>
        public NamingPatternFabricatorViewModel AdvancedAttachmentsViewModel
        {
            get { return advancedAttachmentsViewModel; }
        }

        /// <summary>
        /// Gets advanced ReceivedMessages View Model property
        /// </summary>
        public NamingPatternFabricatorViewModel AdvancedReceivedMessagesViewModel
        {
           get { return advancedReceivedMessagesViewModel; }
        }

        /// <summary>
        /// Gets advanced SentMessages View Model property
        /// </summary>
        public NamingPatternFabricatorViewModel AdvancedSentMessagesViewModel
        {
            get { return advancedSentMessagesViewModel; }
        }

        /// <summary>
        /// Gets advanced CalendarItems View Model property
        /// </summary>
        public NamingPatternFabricatorViewModel AdvancedCalendarItemsViewModel
        {
            get { return advancedCalendarItemsViewModel; }
        }

        /// <summary>
        /// Gets general filing Preferences View Model property
        /// </summary>
        public GeneralFilingPreferencesViewModel GeneralFilingPreferencesViewModel
        {
            get { return generalFilingPreferencesViewModel; }
        }

        /// <summary>
        /// Gets diagnostics Preferences View Model property
        /// </summary>
        public DiagnosticsPreferencesViewModel DiagnosticsPreferencesViewModel
        {
            get { return diagnosticsPreferencesViewModel; }
        }


        

        /// <summary>
        /// Gets Search Page's View Model property
        /// </summary>
        public SearchViewModel SearchViewModel
        {
            get { return searchViewModel; }
        }

        /// <summary>
        /// Gets Drop Folders Page's View Model property
        /// </summary>
        public DropFoldersViewModel DropFoldersViewModel
        {
            get { return dropFoldersViewModel; }
        }

        /// <summary>
        /// Gets Huddle Page's View Model property
        /// </summary>
        public HuddlePreferencesViewModel HuddlePreferencesViewModel
        {
            get { return huddlePreferencesViewModel; }
        }

        /// <summary>
        /// Gets Office 365 Page's View Model property
        /// </summary>
        public Office365PreferencesViewModel Office365PreferencesViewModel
        {
            get { return office365PreferencesViewModel; }
        }

        /// <summary>
        /// Gets Procore Page's View Model property
        /// </summary>
        public ProcorePreferencesViewModel ProcorePreferencesViewModel
        {
            get { return procorePreferencesViewModel; }
        }

        /// <summary>
        /// Gets Project Wise Page's View Model property
        /// </summary>
        public ProjectWisePreferencesViewModel ProjectWisePreferencesViewModel
        {
            get { return projectWisePreferencesViewModel; }
        }

        /// <summary>
        /// Gets Qeep Page's View Model property
        /// </summary>
        public QeepPreferencesViewModel QeepPreferencesViewModel
        {
            get { return qeepPreferencesViewModel; }
        }

        /// <summary>
        /// Gets Synergy Page's View Model property
        /// </summary>
        public SynergyPreferencesViewModel SynergyPreferencesViewModel
        {
            get { return synergyPreferencesViewModel; }
        }

        /// <summary>
        /// Gets Quatator Page's View Model property
        /// </summary>
        public QuatatorPreferencesViewModel QuatatorPreferencesViewModel
        {
            get { return quatatorPreferencesViewModel; }
        }

        /// <summary>
        /// Gets ViewPoint Page's View Model property
        /// </summary>
        public ViewPointPreferencesViewModel ViewPointPreferencesViewModel
        {
            get { return viewPointPreferencesViewModel; }
        }

        /// <summary>
        /// Gets updates page view model property
        /// </summary>
        public UpdatesPreferencesViewModel UpdatesPreferencesViewModel
        {
            get
            {
                return updatesPreferencesViewModel;
            }
        }

        /// <summary>
        /// Gets the new outlook preferences view model property
        /// </summary>
        public NewOutlookPreferencesViewModel NewOutlookPreferencesViewModel
        {
            get
            {
                return newOutlookPreferencesViewModel;
            }
        }

        /// <summary>
        /// Gets the licence preferences view model property
        /// </summary>
        public LicencePreferencesViewModel LicencePreferencesViewModel
        {
            get
            {
                return licencePreferencesViewModel;
            }
        }


        /// <summary>
        /// Gets the local network folders preference view model
        /// </summary>
        public LocalNetworkFoldersPageViewModel LocalNetworkFoldersPageViewModel
        {
            get
            {
                return localNetworkFoldersPageViewModel;
            }
        }

        #endregion

        #region Command methods
        public ICommand OpenCommand
        {
            get { return new RelayCommand<object>(
                (d) => 
                {
                    PreferencesLogger.Instance.Log("Open button clicked on Preferences", string.Empty, Diagnostics.ReportLevelType.Debug);
                    //load the shared config path
                    string configFileDirectory = preferencesWindows.LaunchSharedConfigViewFromPreferences();
                    // A null or empty directory from the picker ends the command here, with
                    // nothing written and nothing reloaded.
                    if (!string.IsNullOrEmpty(configFileDirectory))
                    {
                        //load the support files into the shared folder on admin preferences starting up or after clicking open
                        if(Utilities.CreateAdminConfigFile(configFileDirectory))
                        {
                            // Reload runs only when CreateAdminConfigFile returns true; on false
                            // the command ends without a message. Example: a chosen folder
                            // D:\Shared reloads D:\Shared\AdminEmailFiling.cfg.
                            PreferencesLogger.Instance.Log("Starting File Reload", string.Empty, Diagnostics.ReportLevelType.Debug);
                            //Reload the files on load of the shared config
                            Settings.ReloadSettings(configFileDirectory + "\\AdminEmailFiling.cfg");
                            //Reload the datacontext on load of the ConfigFilePath
                            _mainWindow.DataContext = this;
                        }
                    }                  
                }); }                
        }

        public ICommand OkCommand
        {
            get { return new RelayCommand<object>(
                (d) => 
                {
                    // Saves to Settings.ConfigFilePath, the same path FilePath exposes. Nothing in
                    // this command closes the window.
                    PreferencesLogger.Instance.Log("Ok button clicked on Preferences", string.Empty, Diagnostics.ReportLevelType.Debug);
                    try
                    {
                        // Only UnauthorizedAccessException is caught and shown here. Any other
                        // exception leaves the command. The flag is set only once the save has
                        // not thrown.
                        Settings.SaveSettings(Settings.ConfigFilePath);
                        Settings.IsOkClicked = true;
                    }
                    catch (UnauthorizedAccessException Ex)
                    {
                        MessageBox.Show(Ex.Message ?? "", "ValvaRo", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }); }
        }

        public ICommand CancelCommand
        {
            get 
            {
                return new RelayCommand<object>(
                (d) =>
                {
                    PreferencesLogger.Instance.Log("Cancel button clicked on Preferences", string.Empty, Diagnostics.ReportLevelType.Debug);
                    // Cancel writes nothing. It only broadcasts ClosePreferencesView with a null
                    // payload, and closing is left to the handlers registered for that message.
                    PreferenceCommunicator.NotifyColleagues(MediatorMessage.ClosePreferencesView, null);
                }); 
            }
        }

        public ICommand OpenAdminPreferencesCommand
        {
            get
            {
                return new RelayCommand<object>(
                (d) =>
                {
                    // Any exception from finding or starting the program, such as a missing file,
                    // is caught, shown in a message box and logged at error level.
                    try
                    {
                        PreferencesLogger.Instance.Log("OpenAdminPreferencesCommand called in Preferences", string.Empty, Diagnostics.ReportLevelType.Debug);
                        string installationDir = Locator.InstallationDirectory;
                        // Example: an installation directory C:\App gives
                        // C:\App\x86\ValvaRo.Preferences.exe.
                        string fullPath = System.IO.Path.Combine(installationDir, "x86", "ValvaRo.Preferences.exe");
                        Process.Start(fullPath);
                    }
                    catch (Exception Ex)
                    {
                        MessageBox.Show("Failed to launch ValvaRo.Preferences.exe \n" + Ex.Message, "ValvaRo", MessageBoxButton.OK, MessageBoxImage.Error);
                        PreferencesLogger.Instance.Log("OpenAdminPreferencesCommand error ", Ex, Diagnostics.ReportLevelType.Error);
                    }
                }); 
            }
        }

        #endregion

        #region IDispose
        /// <summary>
        /// Disposed flag
        /// </summary>
        private bool disposed = false;

        /// <summary>The file path</summary>
        public string FilePath
        {
            // Reads the static config path on every get. ResetSettings raises the FilePath change
            // so bindings read the new path.
            get { return Settings.ConfigFilePath; }
        }

        /// <summary>
        /// Dispose Method
        /// </summary>
        public void Dispose()
        {
            // Dispose(true) takes the managed path, and SuppressFinalize stops the GC from
            // finalizing this object afterwards.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose Method that accepts boolean
        /// </summary>
        /// <param name="disposing">Bool value</param>
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeat Dispose calls do nothing. It is set only on the disposing
            // path, so a call with false neither disposes nor marks the object.
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (this.preferencesWindows != null)
                    {
                        // Only the PreferenceWindows helper is disposed; the page view models and
                        // the main window are left alone.
                        this.preferencesWindows.Dispose();
                    }

                    this.disposed = true;
                }
            }
        }

        /// <summary>
        /// Reset settings on the pages to match with new setting file
        /// </summary>
        /// <param name="paramter">paramter</param>
        public void ResetSettings(object paramter)
        {
            // Calls LoadSettings on the model of every page view model held here, one after
            // another, so all pages pick up the newly opened settings file.
            PreferencesLogger.Instance.Log("Populating required fields with new data on opening new settings file", string.Empty, Diagnostics.ReportLevelType.Debug);

            //Review Settings
            this.AdvancedReviewViewModel.NamingPatternFabricatorModel.LoadSettings();
            this.AdvancedAttachmentsViewModel.NamingPatternFabricatorModel.LoadSettings();
            this.AdvancedReceivedMessagesViewModel.NamingPatternFabricatorModel.LoadSettings();
            this.AdvancedSentMessagesViewModel.NamingPatternFabricatorModel.LoadSettings();
            this.AdvancedCalendarItemsViewModel.NamingPatternFabricatorModel.LoadSettings();
            
            //GeneralFilingPreferences
            this.GeneralFilingPreferencesViewModel.GeneralFilingPreferencesModel.LoadSettings();
            // The filing-option defaults model is reached through the general filing view model,
            // which owns it, because no field here holds it.
            this.GeneralFilingPreferencesViewModel.FilingOptionDefaultsViewModel.FilingOptionDefaultsModel.LoadSettings();
            this.SearchViewModel.SearchModel.LoadSettings();
            this.DropFoldersViewModel.DropFoldersModel.LoadSettings();
            this.Office365PreferencesViewModel.Office365PreferencesModel.LoadSettings();
            this.UpdatesPreferencesViewModel.UpdatesPreferencesModel.LoadSettings();
            this.NewOutlookPreferencesViewModel.NewOutlookPreferencesModel.LoadSettings();
            this.LicencePreferencesViewModel.LicencePreferencesModel.LoadSettings();
            this.LocalNetworkFoldersPageViewModel.LocalNetworkFoldersPageModel.LoadSettings();
            this.ProjectWisePreferencesViewModel.ProjectWisePreferencesModel.LoadSettings();
            this.QeepPreferencesViewModel.QeepPreferencesModel.LoadSettings();

            this.SynergyPreferencesViewModel.SynergyPreferencesModel.LoadSettings();
            this.ViewPointPreferencesViewModel.ViewPointPreferencesModel.LoadSettings();
            this.DiagnosticsPreferencesViewModel.DiagnosticsPreferencesModel.LoadSettings();
            this.ProcorePreferencesViewModel.ProcorePreferencesModel.LoadSettings();
            this.HuddlePreferencesViewModel.HuddlePreferencesModel.LoadSettings();
            this.QuatatorPreferencesViewModel.QuatatorPreferencesModel.LoadSettings();

            // Raised after every model has reloaded, so the path shown changes only once the pages
            // already hold the new file's settings.
            OnPropertyChanged("FilePath");
        }

        #endregion
    }
}
