/*
 * Backs the diagnostics panel. Two commands open the report form and the performance checker
 * through a DiagnosticWindow created with the view model. Four other commands raise static events
 * that outside subscribers handle. Whether the performance-check button is enabled depends on
 * asking SharePoint if a setup file exists in the shared configuration folder.
 */
using Pellenex.ValvaRo.ConsoleUI.Model;
using System;
using System.IO;
using System.Resources;
using System.Windows.Input;

namespace Pellenex.ValvaRo.ConsoleUI.ViewModels
{
    public class DiagnosticsViewModel : Utilities.NotifyChange
    {
        #region Members

        private ResourceManager rm;

        private DiagnosticWindow diagnosticWindow;

        #endregion

        #region Constructors

        internal DiagnosticsViewModel()
        {
            this.diagnosticWindow = new DiagnosticWindow();
            // Initial display value. LocalCacheSize raises no change notification, so a bound view
            // shows later assignments only when it reads the property again.
            this.LocalCacheSize = "0 Mb";
        }





        #endregion

        #region Events

        /// <summary>
        /// These events are static, so subscribers need no reference to an instance. Each is raised
        /// with the pressing instance as sender.
        /// </summary>
        public static event EventHandler OpenReportsEvent;

        public static event EventHandler DeleteReportsEvent;

        public static event EventHandler EnableVerboseDiagnosticsEvent;

        public static event EventHandler ClearFilingCacheEvent;

        
        #endregion


        #region Properties

        public string LocalCacheSize { get; set; }

        /// <summary>
        /// Recomputed on every read, so each evaluation makes a new SharePoint lookup.
        /// </summary>
        public bool IsCheckPerformanceButtonEnabled
        {
            get
            {
                // Drops everything up to and including the first ':'; for example,
                // "x:Shared%20Config" becomes "Shared%20Config". With no colon, IndexOf returns
                // -1, so the whole path is kept.
                string trimmedPath = Common.Registry.SharedConfig.Path.Substring(Common.Registry.SharedConfig.Path.IndexOf(':') + 1);
                // Decodes percent escapes, so "Shared%20Config" becomes "Shared Config" before the
                // lookup.
                trimmedPath = Uri.UnescapeDataString(trimmedPath);
                if (this.CheckSetupFileStreamExists(trimmedPath))
                {
                    return true;
                }
                else
                    return false;
            }
        }

        public DiagnosticWindow DiagnosticWindow
        {
            get { return this.diagnosticWindow; }
            set { this.diagnosticWindow = value; }
        }

        #endregion



        #region Commands

        /// <summary>
        /// Each read builds a new command, and the parameter is ignored.
        /// </summary>
        public ICommand OpenDiagnosticsReportFormCommand
        {
            get
            {
                return new Utilities.RelayCommand<dynamic>(e =>
                       this.DiagnosticWindow.ShowDiagnosticReportWindow());
            }
        }

        public ICommand OpenDiscoveredLocationsPerformanceCheckerCommand
        {
            get
            {
                return new Utilities.RelayCommand<dynamic>(e =>
                       this.DiagnosticWindow.ShowAutoDiscoveryPerformanceChecker());
            }
        }


        public ICommand OpenReportsCommand
        {
            get
            {
                return new Utilities.RelayCommand<dynamic>(e =>
                    this.OnButtonPress(DiagnosticsViewModel.OpenReportsEvent));
            }
        }

        public ICommand DeleteReportsCommand
        {
            get
            {
                return new Utilities.RelayCommand<dynamic>(e =>
                    this.OnButtonPress(DiagnosticsViewModel.DeleteReportsEvent));
            }
        }

        public ICommand EnableVerboseModeCommand
        {
            get
            {
                return new Utilities.RelayCommand<dynamic>(e =>
                    this.OnButtonPress(DiagnosticsViewModel.EnableVerboseDiagnosticsEvent));
            }
        }

        public ICommand ClearFilingCacheCommand
        {
            get
            {
                return new Utilities.RelayCommand<dynamic>(e =>
                    this.OnButtonPress(DiagnosticsViewModel.ClearFilingCacheEvent));
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Invokes the event value that the command read when it ran. With no subscribers, nothing
        /// happens.
        /// </summary>
        private void OnButtonPress(EventHandler handler)
        {
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// True when GetFileStream reports the file as found. The stream is not inspected. Any
        /// exception is logged and gives false.
        /// </summary>
        private bool CheckSetupFileStreamExists(string sharepointFolderPath)
        {
            try
            {
                var sharePointSearchManager = new global::ValvaRo.SharePoint.SearchUtilities.SharePointManager();
                Stream stream;
                var fileStreamFound = sharePointSearchManager.GetFileStream(sharepointFolderPath, "AutoDiscoverySharePoint.txt", out stream);
                return fileStreamFound == true;
            }
            catch (Exception exception)
            {
                // Any failure, including in building the manager, is logged under the SharePoint
                // protocol and falls through to false, which keeps the button disabled.
                global::ValvaRo.AutoDiscovery.Utilities.Logger.Log(global::ValvaRo.AutoDiscovery.Utilities.LogProtocol.SharePoint,
                exception);
            }
            return false;


        }

        #endregion
    }
}
