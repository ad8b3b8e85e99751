using Microsoft.WindowsAPICodePack.Dialogs;
using Pellenex.ValvaRo.Preferences.Enums;
using Pellenex.ValvaRo.Preferences.IO;
using Pellenex.ValvaRo.Preferences.Logger;
using Pellenex.ValvaRo.Preferences.ViewModels;
using Pellenex.ValvaRo.Preferences.Views;
using Pellenex.Wpf.Behaviours;
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Pellenex.ValvaRo.Preferences.Model
{
    /// <summary>
    /// Class used to control the views for critical settings and preferences.
    /// </summary>
    public class PreferenceWindows : IDisposable
    {
        #region Private variables

        /// <summary>
        /// Object of preference ui.
        /// </summary>
        private PreferencesUI mainWindow;

        /// <summary>
        /// The active active window.
        /// </summary>
        private object activeWindow;

        /// <summary>
        /// The initial page in the tree to display.
        /// </summary>
        private SettingPage initialPage;

        /// <summary>
        /// Flag indicating whether the object has been disposed.
        /// </summary>
        private bool disposed = false;

        #endregion Private variables

        #region Constructor

        /// <summary>
        /// Initializes an instance of the <see cref="PreferenceWindows"/> class.
        /// </summary>
        /// <param name="activeWindow">The currently active window before this is created.</param>
        /// <param name="initialPage">The initial page to display</param>
        public PreferenceWindows(object activeWindow, SettingPage initialPage)
        {
            // The two constructor arguments are only stored here. The owner window and the first
            // page are used later, when CreatePreferencesView builds the main window.
            this.activeWindow = activeWindow;
            this.initialPage = initialPage;

            Communicator.PreferenceCommunicator.Register(MediatorMessage.LaunchApplication, this.LaunchApplication);
            // Fixed-text requests are keyed as "<message>_<suffix>" with invariant formatting, one
            // key per page, e.g. the Review page listens on the message name followed by
            // "_Review". A sender must build the identical string or no handler runs.
            Communicator.PreferenceCommunicator.Register(string.Format(CultureInfo.InvariantCulture, "{0}_{1}", MediatorMessage.ShowFixedTextWindow, PatternPage.Review.ToString()), this.CreateFixedTextView);
            Communicator.PreferenceCommunicator.Register(string.Format(CultureInfo.InvariantCulture, "{0}_{1}", MediatorMessage.ShowFixedTextWindow, PatternPage.Attachments.ToString()), this.CreateFixedTextView);
            Communicator.PreferenceCommunicator.Register(string.Format(CultureInfo.InvariantCulture, "{0}_{1}", MediatorMessage.ShowFixedTextWindow, PatternPage.ReceivedMessages.ToString()), this.CreateFixedTextView);
            Communicator.PreferenceCommunicator.Register(string.Format(CultureInfo.InvariantCulture, "{0}_{1}", MediatorMessage.ShowFixedTextWindow, PatternPage.SentMessages.ToString()), this.CreateFixedTextView);
            Communicator.PreferenceCommunicator.Register(string.Format(CultureInfo.InvariantCulture, "{0}_{1}", MediatorMessage.ShowFixedTextWindow, PatternPage.CalendarItems.ToString()), this.CreateFixedTextView);

            // The categories editor uses literal suffixes rather than PatternPage values. Every
            // key routes to the same handler, which tells callers apart only by the Name carried
            // in the parameter.
            Communicator.PreferenceCommunicator.Register(string.Format(CultureInfo.InvariantCulture, "{0}_{1}", MediatorMessage.ShowFixedTextWindow, "Categories_Add"), this.CreateFixedTextView);
            Communicator.PreferenceCommunicator.Register(string.Format(CultureInfo.InvariantCulture, "{0}_{1}", MediatorMessage.ShowFixedTextWindow, "Categories_Edit"), this.CreateFixedTextView);

            // Everything registered here and in CreatePreferencesView is removed together by
            // UnregisterAllMessages in Dispose.
            Communicator.PreferenceCommunicator.Register(MediatorMessage.ClosePreferencesView, this.ClosePreferencesView);
            Communicator.PreferenceCommunicator.Register(MediatorMessage.CreateReloadOrOverwriteView, this.CreateReloadOrOverwriteView);
            Communicator.PreferenceCommunicator.Register(MediatorMessage.CreateFilingCategoriesView, this.CreateFilingCategoriesView);
            Communicator.PreferenceCommunicator.Register(MediatorMessage.CreateSharePointTenantsView, this.CreateSharePointTenantsView);
            Communicator.PreferenceCommunicator.Register(MediatorMessage.CreateSharePointBrowserSitesView, this.CreateSharePointBrowserSitesView);
        }

        #endregion Constructor

        #region Public functions

        /// <summary>
        /// Dispose function which cleans up the custom messages that were registered.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion Public functions

        #region Protected functions

        /// <summary>
        /// Dispose the message communicator
        /// </summary>
        /// <param name="disposing">Whether the object is disposing already.</param>
        protected virtual void Dispose(bool disposing)
        {
            // The flag is set only on the disposing path, so a second Dispose call does nothing.
            if (!disposed)
            {
                if (disposing)
                {
                    // This disposes the shared logger instance. It also clears every message on
                    // the communicator, including any registered outside this class.
                    if (PreferencesLogger.Instance != null)
                    {
                        PreferencesLogger.Instance.Dispose();
                    }

                    if (Communicator.PreferenceCommunicator != null)
                        Communicator.PreferenceCommunicator.UnregisterAllMessages();

                    disposed = true;
                }
            }
        }

        #endregion Protected functions

        #region Private functions

        /// <summary>
        /// Function to initially call from the relay command when the application loads.
        /// </summary>
        /// <param name="parameter">The application is in admin or user mode.</param>
        private void LaunchApplication(object parameter)
        {
            PreferencesLogger.Instance.Log("Preparing to show either SharedConfig or Preferences view", string.Empty, Pellenex.Diagnostics.ReportLevelType.Info);

            // The payload must be a boxed bool; null or any other type makes the unboxing throw
            // before any window is shown.
            bool isAdmin = (bool)parameter;
            bool loadPreferences = true;

            // In admin mode the shared-config dialog comes first. Cancel or a failure there
            // returns false, so settings are not loaded and the preferences window never opens.
            if (isAdmin)
            {
                loadPreferences = CreateSharedConfigView(null);
            }

            // Settings are loaded before the preferences window and its view model are created. On
            // the admin path this reads from the config file path set in CreateSharedConfigView.
            if (loadPreferences)
            {
                // Load the settings from the registry key or configuration file
                Settings.Load();

                // Load the main window.
                CreatePreferencesView(null);
            }
        }

        /// <summary>
        /// Function to call to load the shared config view where the system
        /// administrator can select a certain path to load from.
        /// </summary>
        /// <param name="parameter">not used.</param>
        /// <returns>boolean indicating whether to load from the server or the local version.</returns>
        private bool CreateSharedConfigView(object parameter)
        {
            // Need to load was a try catch so will default to false anyway
            bool returnValue = false;

            try
            {
                // Create control main view
                PreferencesLogger.Instance.Log("Creating SharedConfig view", string.Empty, Pellenex.Diagnostics.ReportLevelType.Info);

                // Explicit shutdown is requested before the dialog opens, so closing this dialog,
                // possibly the only window, does not end the application before the preferences
                // window appears.
                RaiseModifyShutDownMode(ShutdownMode.OnExplicitShutdown);
                SharedConfig sharedConfigView = new SharedConfig();
                SharedConfigViewModel sharedConfigViewModel = new SharedConfigViewModel();
                sharedConfigView.DataContext = sharedConfigViewModel;
                sharedConfigView.WindowStartupLocation = WindowStartupLocation.CenterScreen;

                // The nullable dialog result is cast to bool; an exception anywhere in this block
                // is caught below and also shuts the application down.
                returnValue = (bool)sharedConfigView.ShowDialog();

                if (returnValue)
                {
                    PreferencesLogger.Instance.Log(string.Format(CultureInfo.InvariantCulture, "Set Shared config path to \"{0}\"", sharedConfigViewModel.SharedConfigModel.SharedConfigPath), string.Empty, Pellenex.Diagnostics.ReportLevelType.Info);
                    // The chosen folder gets the fixed file name appended, e.g. "\\server\share"
                    // becomes "\\server\share\AdminEmailFiling.cfg".
                    Settings.SetConfigFilePath(sharedConfigViewModel.SharedConfigModel.SharedConfigPath + @"\AdminEmailFiling.cfg");
                }
                else
                {
                    // Change shutdown mode so that the entire application can be cancelled without preference view.
                    PreferencesLogger.Instance.Log("Preparing to shutdown application on Cancel in SharedConfig view", string.Empty, Pellenex.Diagnostics.ReportLevelType.Info);
                    // On cancel, shutdown is requested and false is returned, so LaunchApplication
                    // skips loading.
                    RaiseShutDowmApplication();
                }
            }
            catch (Exception ex)
            {
                // Log the failure and shut the application down.
                PreferencesLogger.Instance.Log("Preparing to shutdown application on exception in SharedConfig view", ex, Pellenex.Diagnostics.ReportLevelType.Error);
                RaiseShutDowmApplication();
            }

            return returnValue;
        }

        /// <summary>
        /// Function to call to load the shared config view where the system
        /// administrator can select a different path than the one configured.
        /// And this returns the intended config file path
        /// </summary>
        /// <returns>a string value indicating config file path or empty.</returns>
        public string LaunchSharedConfigViewFromPreferences()
        {
            // Empty means cancelled or failed. Unlike the startup path, this returns only the
            // folder without the file name, and changes neither the shutdown mode nor the settings
            // path.
            string configFilePath = string.Empty;

            try
            {
                // Create control main view
                PreferencesLogger.Instance.Log("Creating SharedConfig view from Preferences", string.Empty, Pellenex.Diagnostics.ReportLevelType.Info);

                SharedConfig sharedConfigView = new SharedConfig();
                SharedConfigViewModel sharedConfigViewModel = new SharedConfigViewModel();
                sharedConfigView.DataContext = sharedConfigViewModel;
                sharedConfigView.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                // When the preferences window exists it becomes the owner, so the dialog stays
                // above it.
                if (mainWindow != null)
                {
                    Window window = mainWindow as Window;
                    if (window != null)
                    {
                        sharedConfigView.Owner = window;
                    }
                }

                bool returnValue = (bool)sharedConfigView.ShowDialog();

                if (returnValue)
                {
                    PreferencesLogger.Instance.Log(string.Format(CultureInfo.InvariantCulture, "Shared config path selected \"{0}\"", sharedConfigViewModel.SharedConfigModel.SharedConfigPath), string.Empty, Pellenex.Diagnostics.ReportLevelType.Info);
                    configFilePath = sharedConfigViewModel.SharedConfigModel.SharedConfigPath;
                }
                else
                {
                    // this will be cancelling
                    PreferencesLogger.Instance.Log("Cancel in SharedConfig view", string.Empty, Pellenex.Diagnostics.ReportLevelType.Info);
                }
            }
            catch (Exception ex)
            {
                // Log the failure; an empty path is returned.
                PreferencesLogger.Instance.Log("Exception in SharedConfig view", ex, Pellenex.Diagnostics.ReportLevelType.Error);
            }
            return configFilePath;
        }

        /// <summary>
        /// Function to call to load the preferences window.
        /// </summary>
        /// <param name="parameter">not used.</param>
        private void CreatePreferencesView(object parameter)
        {
            // Log event of creating view.
            PreferencesLogger.Instance.Log("Creating Preferences view", string.Empty, Pellenex.Diagnostics.ReportLevelType.Info);

            // Create main view
            RaiseModifyShutDownMode(ShutdownMode.OnLastWindowClose);
            // mainWindow is assigned before ShowDialog blocks. Handlers invoked while the modal
            // window is open (fixed text, editors, close) depend on it being set.
            mainWindow = new PreferencesUI();
            PreferencesViewModel preferencesViewModel = new PreferencesViewModel(this, this.initialPage, mainWindow);

            // The reset handler is bound to this particular view model, so a newly created
            // preferences window registers its own.
            Communicator.PreferenceCommunicator.Register(MediatorMessage.ResetSettings, preferencesViewModel.ResetSettings);

            mainWindow.DataContext = preferencesViewModel;
            PersistWindowState.Start(mainWindow, RegistrySettings.PreferencesRegistryPath, true);
            // The owner is set only outside admin mode and before the window is shown. The host
            // window may be a WPF Window or a host object reached through dynamic, whose native
            // handle is obtained via OfficeWin32Window.
            if (!ExeMode.IsAdmin && this.activeWindow != null)
            {
                if (this.activeWindow is System.Windows.Window)
                {
                    ((System.Windows.Window)mainWindow).Owner = (System.Windows.Window)this.activeWindow;
                }
                else
                {
                    // Set the active window if it hasn't already been set because currently MP doesn't support WPF
                    IntPtr mainWindowHandle = new global::ValvaRo.Common.Native.OfficeWin32Window((dynamic)this.activeWindow).Handle;
                    // A native handle can only be attached as owner through WindowInteropHelper.
                    WindowInteropHelper helper = new WindowInteropHelper(mainWindow);
                    helper.Owner = mainWindowHandle;
                }
            }

            // Show modal dialog
            mainWindow.ShowDialog();
        }

        /// <summary>
        /// Function to call to load the fixed text window.
        /// </summary>
        /// <param name="parameter">an instance of FixedTextWindowCaller object.</param>
        private void CreateFixedTextView(object parameter)
        {
            // Log event of creating view.
            PreferencesLogger.Instance.Log("Creating FixedText view", string.Empty, Pellenex.Diagnostics.ReportLevelType.Info);

            // Any payload other than FixedTextWindowCaller yields null here, and the property
            // reads below then throw once the main window exists.
            FixedTextWindowCaller fixedTextWindowCaller = parameter as FixedTextWindowCaller;

            // Create child window
            if (mainWindow != null)
            {
                // Without a preferences window nothing is shown and no reply message is sent.
                FixedText fixedFilingDialog = new FixedText();

                FixedTextViewModel fixedFilingViewModel = new FixedTextViewModel(fixedTextWindowCaller.IllegalCharacters, fixedTextWindowCaller.OnlyWhiteSpaceCharsAllowed);
                fixedFilingViewModel.FixedText = fixedTextWindowCaller.Message;
                fixedFilingViewModel.FixedTextTitle = fixedTextWindowCaller.FixedTextTitle;
                fixedFilingDialog.DataContext = fixedFilingViewModel;
                fixedFilingDialog.Owner = mainWindow as System.Windows.Window;
                fixedFilingDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                // Show modal dialog
                fixedFilingDialog.ShowDialog();

                // Retrieve value from dialog and update
                if (fixedFilingDialog.DialogResult == true)
                {
                    // Send message
                    Communicator.PreferenceCommunicator.NotifyColleagues(string.Format(CultureInfo.InvariantCulture, "{0}_{1}", MediatorMessage.AddEnteredFixedText, fixedTextWindowCaller.Name), fixedFilingViewModel.FixedText);
                }
            }
        }

        /// <summary>
        /// Function to call to load the reload/overwrite window.
        /// </summary>
        /// <param name="parameter">not used.</param>
        private void CreateReloadOrOverwriteView(object parameter)
        {
            // Log event of creating view.
            PreferencesLogger.Instance.Log("Creating ReloadOrOverwrite view", string.Empty, Pellenex.Diagnostics.ReportLevelType.Info);

            // Only an explicit true result reloads from ConfigFilePath. Any other result,
            // including closing the dialog, saves the current settings over that file.
            ReloadOrOverwrite reloadOrOverwriteView = new ReloadOrOverwrite();
            ReloadOrOverwriteViewModel reloadOrOverwriteViewModel = new ReloadOrOverwriteViewModel();
            reloadOrOverwriteView.DataContext = reloadOrOverwriteViewModel;
            reloadOrOverwriteView.Owner = mainWindow as Window;

            // Show modal dialog
            reloadOrOverwriteView.ShowDialog();

            // Retrieve value from dialog and update
            if (reloadOrOverwriteView.DialogResult == true)
            {
                // Reload settings
                PreferencesLogger.Instance.Log("Reloading Settings on reload button ", string.Empty, Pellenex.Diagnostics.ReportLevelType.Info);
                Settings.ReloadSettings(Settings.ConfigFilePath);
            }
            else
            {
                // Overwrite settings
                PreferencesLogger.Instance.Log("Overwriting settings on overwrite button", string.Empty, Pellenex.Diagnostics.ReportLevelType.Info);
                Settings.Save(Settings.ConfigFilePath);
            }
        }

        /// <summary>
        /// Function to call to load the filing categories view window.
        /// </summary>
        /// <param name="parameter">A parameter on how the view loads.</param>
        private void CreateFilingCategoriesView(object parameter)
        {
            // Log event of creating view.
            PreferencesLogger.Instance.Log("Creating FilingCategories view", string.Empty, Pellenex.Diagnostics.ReportLevelType.Info);

            // The payload must be a string or null; any other type throws InvalidCastException.
            string modeOfLoading = (string)parameter;

            FilingCategories filingCategoriesView = new FilingCategories();
            FilingCategoriesViewModel filingCategoriesViewModel = new FilingCategoriesViewModel(modeOfLoading, "ValvaRo – Categories Editor", "When available ValvaRo categories will appear as an option in the filing dialog", "Enter fixed text...");
            filingCategoriesView.DataContext = filingCategoriesViewModel;
            filingCategoriesView.Owner = mainWindow as Window;

            // Show modal dialog
            filingCategoriesView.ShowDialog();

            // Retrieve value from dialog and update
            if (filingCategoriesView.DialogResult == true)
            {
                // Overwrite categories
                bool isSame = FinalData.FilingCategories.Value.Equals(filingCategoriesViewModel.CategoriesString);
                if (!isSame)
                {
                    // Set new value of pattern
                    FinalData.FilingCategories.Value = filingCategoriesViewModel.CategoriesString;
                }
            }
            else
            {
                PreferencesLogger.Instance.Log("Cancel/Esc/Close selected on filing categories window", string.Empty, Pellenex.Diagnostics.ReportLevelType.Info);
            }
        }

        /// <summary>
        /// Function to call to load the filing Sharepoint tenants view window.
        /// </summary>
        /// <param name="parameter">A parameter on how the view loads.</param>
        private void CreateSharePointTenantsView(object parameter)
        {
            // Log event of creating view.
            PreferencesLogger.Instance.Log("Creating Sharepoint tenants view", string.Empty, Pellenex.Diagnostics.ReportLevelType.Info);

            string modeOfLoading = (string)parameter;

            // Tenants reuse the categories view and view model, with a different title, hint and
            // prompt; the result is written to TenantSiteForSharePointBrowser.
            FilingCategories filingCategoriesView = new FilingCategories();
            FilingCategoriesViewModel filingCategoriesViewModel = new FilingCategoriesViewModel(modeOfLoading, "ValvaRo – SharePoint Tenant", "When configured, they will appear in SharePoint tenant menu of ValvaRo Sharepoint Location Browser", "Enter URL");
            filingCategoriesView.DataContext = filingCategoriesViewModel;
            filingCategoriesView.Owner = mainWindow as Window;

            // Show modal dialog
            filingCategoriesView.ShowDialog();

            // Retrieve value from dialog and update
            if (filingCategoriesView.DialogResult == true)
            {
                // Overwrite categories
                bool isSame = FinalData.TenantSiteForSharePointBrowser.Value.Equals(filingCategoriesViewModel.CategoriesString);
                if (!isSame)
                {
                    // Set new value of pattern
                    FinalData.TenantSiteForSharePointBrowser.Value = filingCategoriesViewModel.CategoriesString;
                }
            }
            else
            {
                PreferencesLogger.Instance.Log("Cancel/Esc/Close selected on sharepoint tenants window", string.Empty, Pellenex.Diagnostics.ReportLevelType.Info);
            }
        }

        /// <summary>
        /// Function to call to load the filing sharepoint browser sites view window.
        /// </summary>
        /// <param name="parameter">A parameter on how the view loads.</param>
        private void CreateSharePointBrowserSitesView(object parameter)
        {
            // Log event of creating view.
            PreferencesLogger.Instance.Log("Creating sharepoint browser sites view", string.Empty, Pellenex.Diagnostics.ReportLevelType.Info);

            string modeOfLoading = (string)parameter;

            // Browser sites use the same categories editor; the result is written to
            // SharePointBrowserSites.
            FilingCategories filingCategoriesView = new FilingCategories();
            FilingCategoriesViewModel filingCategoriesViewModel = new FilingCategoriesViewModel(modeOfLoading, "ValvaRo – Start From", "When configured, they will appear in Start From menu of ValvaRo Sharepoint Location Browser", "Enter URL");
            filingCategoriesView.DataContext = filingCategoriesViewModel;
            filingCategoriesView.Owner = mainWindow as Window;

            // Show modal dialog
            filingCategoriesView.ShowDialog();

            // Retrieve value from dialog and update
            if (filingCategoriesView.DialogResult == true)
            {
                // Overwrite categories
                bool isSame = FinalData.SharePointBrowserSites.Value.Equals(filingCategoriesViewModel.CategoriesString);
                if (!isSame)
                {
                    // Set new value of pattern
                    FinalData.SharePointBrowserSites.Value = filingCategoriesViewModel.CategoriesString;
                }
            }
            else
            {
                PreferencesLogger.Instance.Log("Cancel/Esc/Close selected on sharepoint browser sites categories window", string.Empty, Pellenex.Diagnostics.ReportLevelType.Info);
            }
        }

        /// <summary>
        /// Function to call to close the preference window.
        /// </summary>
        /// <param name="parameter">not used.</param>
        private void ClosePreferencesView(object parameter)
        {
            // Check if main window object has been created
            if (mainWindow != null)
            {
                // Log event of closing view.
                PreferencesLogger.Instance.Log("Closing Preferences view", string.Empty, Pellenex.Diagnostics.ReportLevelType.Info);

                // Close the view window.
                mainWindow.Close();
            }
        }

        /// <summary>
        /// Function to raise an event to up the call stack to modify shut down mode of application.
        /// </summary>
        /// <param name="shutDownMode">shut down mode required to be set for the application.</param>
        private void RaiseModifyShutDownMode(ShutdownMode shutDownMode)
        {
            PreferencesLogger.Instance.Log(string.Format(CultureInfo.InvariantCulture, "Setting {0} as shutdown mode", shutDownMode), string.Empty, Pellenex.Diagnostics.ReportLevelType.Info);
            // The mode is not changed here; it takes effect only if a SetShutdownMode listener
            // applies it.
            Communicator.PreferenceCommunicator.NotifyColleagues(MediatorMessage.SetShutdownMode, shutDownMode);
        }

        /// <summary>
        /// Function to raise an event to up the call stack to shut down the application.
        /// </summary>
        private void RaiseShutDowmApplication()
        {
            // The message carries no payload; the listener decides how shutdown happens.
            Communicator.PreferenceCommunicator.NotifyColleagues(MediatorMessage.ShutdownApplication, null);
        }

        #endregion Private functions
    }
}
