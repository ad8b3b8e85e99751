/*
 * Main window that either lets a user open each discovery window by button, or, when central mode
 * is set in the loaded settings, runs one discovery unattended and then exits. The constructor
 * resolves the output folders and loads the central settings file, and Window_Loaded then chooses
 * the path from the discovery and shared-config protocols. When either protocol is "SharePoint", a
 * BackgroundWorker runs authentication first and its completion handler starts
 * RunCentralDiscovery; otherwise discovery starts directly. RunCentralDiscovery shows the matching
 * window modally, then UploadToSharedConfig copies or uploads the created collections, and the
 * process ends through CloseApplication with exit code 0 or 1.
 */
using System;
using System.ComponentModel;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using ValvaRo.AutoDiscovery.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static System.CodeDom.Compiler.CodeGenerator;

namespace ValvaRo.AutoDiscovery
{
    /// <summary>
    /// MainWindow.xaml.cs is the main screen of the ValvaRo.AutoDiscovery (11/04/2021).
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Set by AuthWorker_ProgressChanged on the UI thread when the uploader reports 100;
        /// AuthWorker_DoWork polls it once a second and returns only after it is true, so
        /// RunWorkerCompleted waits for that report.
        /// </summary>
        bool _authWorkCompleted = false;
        /// <summary>
        /// Same handshake for the upload worker: UploadWorker_ProgressChanged sets it at 100 and
        /// UploadWorker_DoWork keeps polling until then.
        /// </summary>
        bool _uploadWorkCompleted = false;
        bool _errorEncountered = false;
        
        /// <summary>
        /// Holds whichever worker was started last; the auth and upload methods each replace it
        /// with a new instance, and the completion handlers dispose the worker through their sender
        /// argument.
        /// </summary>
        BackgroundWorker _worker;
        
        /// <summary>
        /// Created only in the constructor, after the central settings load, from the collections
        /// folder of the configured discovery protocol; both workers receive it as their argument.
        /// </summary>
        private CollectionUploader _collectionUploader;

        /// <summary>
        /// Constructor for MainWindow.
        /// </summary>
        public MainWindow()
        {
            try
            {
                this.InitializeComponent();

                // The default output root is a fixed folder under the user's temp path;
                // SetOutputDirectories creates it and the per-protocol folders before any window
                // can write there.
                Globals.OutputDirectory = Path.Combine(Path.GetTempPath(), "ValvaRo", "AutoDiscovery");
                this.SetOutputDirectories();

                // Resolved against the process working directory, not the executable's folder, so
                // central mode depends on where the app is started from.
                Globals.CentralDiscoveryDirectory = Path.Combine(Directory.GetCurrentDirectory(), "CentralAutoDiscovery");
                Logger.Log(LogProtocol.CentralDiscovery, "Central Discovery Directory: " + Globals.CentralDiscoveryDirectory);

                // The label shows the default root; the settings override below changes
                // Globals.OutputDirectory but does not update this label.
                this.SelectTestsLocationLabel.Content = Globals.OutputDirectory;

                // Central mode is entered only when both the directory and the settings file
                // exist; otherwise no settings are read here and the uploader stays null.
                if (Directory.Exists(Globals.CentralDiscoveryDirectory) && File.Exists(Globals.CentralDiscoveryAppSettingsFilename))
                {
                    Logger.Log(LogProtocol.CentralDiscovery, "\"appsettings.json\" file found.");
                    // Any read or JSON error returns from the constructor early, leaving the
                    // window open but skipping the output override and the uploader creation.
                    try { Globals.Settings = JsonConvert.DeserializeObject<Settings>(System.IO.File.ReadAllText(Globals.CentralDiscoveryAppSettingsFilename)); }
                    catch (Exception e)
                    {
                        Logger.Log(LogProtocol.CentralDiscovery, "There's a problem with the \"appsettings.json\" file. Exiting Central Auto Discovery mode");
                        Logger.Log(LogProtocol.CentralDiscovery, e);
                        return;
                    }

                    // Logs the start event, and sends telemetry as well if the settings just
                    // loaded enable it.
                    LoggerWithTelemetry.Log(LogProtocol.CentralDiscovery, LogEvent.CentralAutoDiscoveryStart);
                    // A configured output directory is used only if it already exists; a missing
                    // one is logged, and the temp-path root stays in effect.
                    if (Globals.Settings.General.OutputDirectory != null)
                    {
                        if (Directory.Exists(Globals.Settings.General.OutputDirectory))
                        {
                            Logger.Log(LogProtocol.CentralDiscovery, "Switching Output Directory to: " + Globals.Settings.General.OutputDirectory);
                            this.SetOutputDirectories(Globals.Settings.General.OutputDirectory);
                        }
                        else
                        {
                            Logger.Log(LogProtocol.CentralDiscovery, "Invalid Output Directory: " + Globals.Settings.General.OutputDirectory);
                        }
                    }

                    // Must follow the settings load, because GetCollectionsDirectory reads
                    // Globals.Settings.AutoDiscovery.Protocol.
                    this._collectionUploader = new CollectionUploader(this.GetCollectionsDirectory());
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Temp function while the dropdown option for selecting CenterAutoDiscovery's JSON Parameters is not available
        /// </summary>
        private void ValidateCentralAutoDiscoverySettings()
        {
        }

        /// <summary>
        /// <see cref="Teams"/> Button Click that triggers <see cref="Teams"/> Auto-Discovery.
        /// </summary>
        /// <param name="sender">Object that triggered function.</param>
        /// <param name="e">Routed Event Arguments.</param>
        private void TeamsButton_Click(object sender, RoutedEventArgs e)
        {
            TeamsWindow teamsWindow = new TeamsWindow();

            // ShowDialog blocks this handler until the child window closes, so the main window
            // accepts no other clicks meanwhile; the other buttons open their windows the same
            // way.
            teamsWindow.ShowDialog();
        }

        /// <summary>
        /// Click event for the SharePoint button to open SharePoint window.
        /// </summary>
        /// <param name="sender">Button</param>
        /// <param name="e">Routes Event args.</param>
        private void SharePointButton_Click(object sender, RoutedEventArgs e)
        {
            SharePointWindow sharePointWindow = new SharePointWindow();

            sharePointWindow.ShowDialog();
        }

        private void SharePointV2Button_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("This functionality is currently under development.","Work In Progress", MessageBoxButton.OK, 
                MessageBoxImage.Asterisk);
        }

        private void SharePointSetupBuilderButton_Click(object sender, RoutedEventArgs e)
        {
	        // Both setup-builder buttons open this same locations setup window, centred on the
	        // screen.
	        AutoDiscoveryLocationsSetupWindow setupAutoDiscovery = new AutoDiscoveryLocationsSetupWindow();
	        setupAutoDiscovery.WindowStartupLocation = WindowStartupLocation.CenterScreen;
	        setupAutoDiscovery.ShowDialog();
        }

	    private void FileSystemSetupBuilderButton_Click(object sender, RoutedEventArgs e)
	    {
		    AutoDiscoveryLocationsSetupWindow setupAutoDiscovery = new AutoDiscoveryLocationsSetupWindow();
		    setupAutoDiscovery.WindowStartupLocation = WindowStartupLocation.CenterScreen;
		    setupAutoDiscovery.ShowDialog();
	    }

        private void MetadataButton_Click(object sender, RoutedEventArgs e)
        {
            MetadataWindow metadataWindow = new MetadataWindow();
            metadataWindow.ShowDialog();
        }

        private void FileSystemButton_Click(object sender, RoutedEventArgs e)
        {
            FileSystemWindow fileSystemWindow = new FileSystemWindow();
            fileSystemWindow.ShowDialog();
        }

        private void OneDriveButton_Click(object sender, RoutedEventArgs e)
        {
            OneDriveWindow oneDriveWindow = new OneDriveWindow();
            oneDriveWindow.ShowDialog();
        }

        private void ProjectWiseButton_Click(object sender, RoutedEventArgs e)
        {
            ProjectWiseWindow projectWiseWindow = new ProjectWiseWindow();
            projectWiseWindow.ShowDialog();
        }

        private void SelectTestsLocationButton_Click(object sender, RoutedEventArgs e)
        {
            using (System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                // Cancelling leaves both the label and Globals.OutputDirectory unchanged; the
                // chosen folder is not given per-protocol subfolders here.
                if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    this.SelectTestsLocationLabel.Content = folderBrowserDialog.SelectedPath;

                    Globals.OutputDirectory = folderBrowserDialog.SelectedPath;
                }
            }
        }

        /// <summary>
        /// Sets the root when an argument is given, then creates the root and every per-protocol
        /// output folder that does not exist yet; with null it only ensures the folders under the
        /// current Globals.OutputDirectory.
        /// </summary>
        private void SetOutputDirectories(string outputDirectory = null)
        {
            if (outputDirectory != null)
            {
                Globals.OutputDirectory = outputDirectory;               
            }

            if (!Directory.Exists(Globals.OutputDirectory)) { Directory.CreateDirectory(Globals.OutputDirectory); }

            if (!Directory.Exists(Globals.FileSystemOutputDirectory)) { Directory.CreateDirectory(Globals.FileSystemOutputDirectory); }
            if (!Directory.Exists(Globals.SharePointOutputDirectory)) { Directory.CreateDirectory(Globals.SharePointOutputDirectory); }
            if (!Directory.Exists(Globals.TeamsOutputDirectory)) { Directory.CreateDirectory(Globals.TeamsOutputDirectory); }
            if (!Directory.Exists(Globals.ProjectWiseOutputDirectory)) { Directory.CreateDirectory(Globals.ProjectWiseOutputDirectory); }
            if (!Directory.Exists(Globals.CentralDiscoveryOutputDirectory)) { Directory.CreateDirectory(Globals.CentralDiscoveryOutputDirectory); }
            if (!Directory.Exists(Globals.OneDriveOutputDirectory)) { Directory.CreateDirectory(Globals.OneDriveOutputDirectory); }
        }

        /// <summary>
        /// Returns as soon as the worker is queued; the rest of the central run continues in
        /// AuthWorker_RunWorkerCompleted, not in the caller.
        /// </summary>
        private async Task AuthenticateForSharePointForCentralDiscovery()
        {
            try
            {
                // Reset so that the new worker waits for its own 100% report rather than one from
                // an earlier run.
                this._authWorkCompleted = false;
                this._worker = new BackgroundWorker();
                this._worker.WorkerSupportsCancellation = false;
                // Progress reporting must stay on, because the 100% report is the only signal that
                // ends the wait loop in AuthWorker_DoWork.
                this._worker.WorkerReportsProgress = true;
                this._worker.DoWork += AuthWorker_DoWork;
                this._worker.ProgressChanged += AuthWorker_ProgressChanged;
                this._worker.RunWorkerCompleted += AuthWorker_RunWorkerCompleted;

                // The shared uploader reaches AuthWorker_DoWork as e.Argument.
                this._worker.RunWorkerAsync(this._collectionUploader);
            }
            catch (Exception e)
            {
                LoggerWithTelemetry.Log(LogProtocol.CentralDiscovery, e, "SharePoint Authentication issue encountered");
            }
        }

        /// <summary>
        /// Shows the discovery window for the configured protocol modally, so the later steps wait
        /// until it closes, then logs the end event and starts the shared-config upload. A protocol
        /// value not listed in the switch opens no window but still logs the end and uploads.
        /// </summary>
        private void RunCentralDiscovery()
        {
            try
            {
                Logger.Log(LogProtocol.CentralDiscovery, "Starting Central AutoDiscovery for Protocol:" + Globals.Settings.AutoDiscovery.Protocol.ToString());
                switch (Globals.Settings.AutoDiscovery.Protocol)
                {
                    case "SharePoint":
                        {
                            SharePointWindow sharePointWindow = new SharePointWindow();
                            sharePointWindow.ShowDialog();
                            break;
                        }
                    case "FileSystem":
                        {
                            FileSystemWindow fileSystemWindow = new FileSystemWindow();
                            fileSystemWindow.ShowDialog();
                            break;
                        }
                    case "ProjectWise":
                        {
                            ProjectWiseWindow projectWiseWindow = new ProjectWiseWindow();
                            // The error flag is checked only when the window closes with
                            // DialogResult true; an error exits with code 1 before the end event
                            // or the upload.
                            if (projectWiseWindow.ShowDialog() == true)
                            {
                                if (projectWiseWindow.ErrorEncountered)
                                {
                                    Logger.Log(LogProtocol.CentralDiscovery, "Encountered Central AutoDiscovery Error for Protocol: ProjectWise" + Environment.NewLine +
                                                                             "Exiting Application");
                                    CloseApplication(1);
                                }
                            }
                            break;
                        }
                }
                LoggerWithTelemetry.Log(LogProtocol.CentralDiscovery, LogEvent.CentralAutoDiscoveryEnd, "Finished Central AutoDiscovery for Protocol:" + Globals.Settings.AutoDiscovery.Protocol.ToString());

                this.UploadToSharedConfig();
            }
            catch (Exception e)
            {
                // Only the message is logged; the window stays open and no exit code is set.
                Logger.Log(LogProtocol.CentralDiscovery, e.Message);
            }
        }

        /// <summary>
        /// Dispatches on the shared-config protocol; any value other than the two handled here
        /// uploads nothing and makes no exit call.
        /// </summary>
        private void UploadToSharedConfig()
        {
            if (Globals.Settings.SharedConfig.Protocol == "SharePoint")
            {
                Logger.Log(LogProtocol.CentralDiscovery, "Starting Collections Upload to SharePoint Shared Config");
                // The returned Task is not awaited: the call only starts the upload worker, and
                // UploadWorker_RunWorkerCompleted ends the process later.
                UploadCollectionsFromCentralDiscoveryToSharePoint();
            }
            else if (Globals.Settings.SharedConfig.Protocol == "FileSystem")
            {
                Logger.Log(LogProtocol.CentralDiscovery, "Starting Collections Upload to FileSystem Shared Config");
                // Runs synchronously on the UI thread and ends the process itself.
                UploadCollectionsFromCentralDiscoveryToFileSystem();
            }
        }

        /// <summary>
        /// Starts the upload worker on the shared uploader and returns at once; the process exits
        /// from UploadWorker_RunWorkerCompleted after the worker finishes.
        /// </summary>
        private async Task UploadCollectionsFromCentralDiscoveryToSharePoint()
        {
            try
            {
                this._authWorkCompleted = false;
                this._worker = new BackgroundWorker();
                this._worker.WorkerSupportsCancellation = false;
                this._worker.WorkerReportsProgress = true;
                this._worker.DoWork += UploadWorker_DoWork;
                this._worker.ProgressChanged += UploadWorker_ProgressChanged;
                this._worker.RunWorkerCompleted += UploadWorker_RunWorkerCompleted;

                this._worker.RunWorkerAsync(this._collectionUploader);
            }
            catch (Exception e)
            {
                Logger.Log(LogProtocol.CentralDiscovery, e);
            }
        }

        /// <summary>
        /// Copies every collection file named in CreatedCollections.txt into the shared-config
        /// directory, then the two cache files when they apply, and finally exits the process.
        /// </summary>
        private void UploadCollectionsFromCentralDiscoveryToFileSystem()
        {
            string collectionsDirectory = GetCollectionsDirectory();
            try
            {
                using (StreamReader listReader = new StreamReader(System.IO.Path.Combine(collectionsDirectory, "CreatedCollections.txt")))
                {
                    string collectionFilename = listReader.ReadLine();

                    // Reading stops at end of file, where ReadLine returns null, or at the first
                    // blank or whitespace-only line; for lines "A.json", " ", "B.json" only A.json
                    // is copied.
                    while (!String.IsNullOrWhiteSpace(collectionFilename))
                    {
                        // Each name is combined with both directories as a relative file name, and
                        // the last argument makes the copy overwrite an existing target.
                        File.Copy(Path.Combine(collectionsDirectory, collectionFilename),
                                  Path.Combine(Globals.Settings.SharedConfig.Directory, collectionFilename),
                                  true);

                        collectionFilename = listReader.ReadLine();
                    }
                }

                Logger.Log(LogProtocol.CentralDiscovery, "Finished Collections Upload to FileSystem Shared Config");

                // Cache files are copied only for the "ProjectWise" discovery protocol with
                // GenerateDataCaches on, and each one is skipped without a log line when it was
                // not produced.
                if (Globals.Settings.AutoDiscovery.Protocol == "ProjectWise" && Globals.Settings.AutoDiscovery.GenerateDataCaches)
                {
                    string userCacheFilepath = Path.Combine(collectionsDirectory, "UserCache.json");
                    if (File.Exists(userCacheFilepath))
                    {
                        Logger.Log(LogProtocol.CentralDiscovery, "Starting UserCache Upload to FileSystem Shared Config");

                        File.Copy(userCacheFilepath,
                                  Path.Combine(Globals.Settings.SharedConfig.Directory, "UserCache.json"),
                                  true);

                        Logger.Log(LogProtocol.CentralDiscovery, "Finished UserCache Upload to FileSystem Shared Config");
                    }

                    string locationCacheFilepath = Path.Combine(collectionsDirectory, "LocationCache.json");
                    if (File.Exists(locationCacheFilepath))
                    {
                        Logger.Log(LogProtocol.CentralDiscovery, "Starting LocationCache Upload to FileSystem Shared Config");

                        File.Copy(locationCacheFilepath,
                                  Path.Combine(Globals.Settings.SharedConfig.Directory, "LocationCache.json"),
                                  true);

                        Logger.Log(LogProtocol.CentralDiscovery, "Finished LocationCache Upload to FileSystem Shared Config");
                    }
                }
            }
            catch (Exception e)
            {
                // The first failing copy stops the remaining copies, and the process exits with 1.
                LoggerWithTelemetry.Log(LogProtocol.CentralDiscovery, e);
                this.CloseApplication(1);
            }

            // Reached only when every copy succeeded, because CloseApplication ends the process
            // and never returns to the catch block.
            this.CloseApplication(0);
        }

        /// <summary>
        /// Maps the discovery protocol to its collections folder; "SharePoint" and any unknown
        /// value both get the SharePoint folder.
        /// </summary>
        private string GetCollectionsDirectory()
        {
            switch (Globals.Settings.AutoDiscovery.Protocol)
            {
                case "FileSystem": { return Globals.CentralFileSystemDiscoveryCollectionsDirectory; }
                case "ProjectWise": { return Globals.CentralProjectWiseDiscoveryCollectionsDirectory; }
                default: { return Globals.CentralSharePointDiscoveryCollectionsDirectory; }
            }
        }

        /// <summary>
        /// Runs once the window has loaded, so the minimised state applies to a window that already
        /// exists; when CentralMode is off the window just waits for button clicks.
        /// </summary>
        private void Window_Loaded(Object sender, RoutedEventArgs e)
        {
            if (Globals.Settings.AutoDiscovery.CentralMode)
            {
                if (Globals.Settings.General.Minimised)
                {
                    this.WindowState = WindowState.Minimized;
                    Logger.Log(LogProtocol.CentralDiscovery, "Starting Central Auto Discovery in minimised mode");
                }

                // Authentication runs when either side uses "SharePoint"; for example,
                // "FileSystem" discovery with a "SharePoint" shared config still authenticates
                // before discovery.
                if (Globals.Settings.AutoDiscovery.Protocol == "SharePoint" || Globals.Settings.SharedConfig.Protocol == "SharePoint")
                {
                    if (!Directory.Exists(Globals.CentralSharePointDiscoveryAuthDirectory)) { Directory.CreateDirectory(Globals.CentralSharePointDiscoveryAuthDirectory); }
                    // An empty token file is created if it is missing; the using block disposes
                    // the returned FileStream at once, so the file is not held open.
                    if (!File.Exists(Globals.CentralSharePointDiscoveryAuthTokenFilename))
                    {
                        Logger.Log(LogProtocol.CentralDiscovery, "Creating Auth Token file");
                        using (File.Create(Globals.CentralSharePointDiscoveryAuthTokenFilename)) { }
                    }

                    Logger.Log(LogProtocol.CentralDiscovery, "Authenticating for SharePoint");
                    // The returned Task is not awaited; RunCentralDiscovery starts later from
                    // AuthWorker_RunWorkerCompleted, not here.
                    this.AuthenticateForSharePointForCentralDiscovery();
                }
                else if (Globals.Settings.AutoDiscovery.Protocol == "FileSystem" || Globals.Settings.AutoDiscovery.Protocol == "ProjectWise")
                {
                    this.RunCentralDiscovery();
                }
                else
                {
                    Logger.Log(LogProtocol.CentralDiscovery, "Unknown Central AutoDiscovery Protocol detected. App closing");
                    // Any other discovery protocol, when the shared config is not "SharePoint",
                    // ends the process with code 1.
                    this.CloseApplication(1);
                }
            }
        }

        /// <summary>
        /// Runs on a pool thread: it asks the uploader to check authentication, which reports
        /// through this worker, then blocks until the UI thread has seen a 100% progress report.
        /// </summary>
        private void AuthWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            CollectionUploader collectionUploader = (CollectionUploader)e.Argument;

            // minScopes is true only for "ProjectWise" discovery with cache generation on; every
            // other combination passes false.
            if (Globals.Settings.AutoDiscovery.Protocol == "ProjectWise" && Globals.Settings.AutoDiscovery.GenerateDataCaches)
            {
                collectionUploader.PerformAuthenticationCheck(worker, minScopes: true);
            }
            else
            {
                collectionUploader.PerformAuthenticationCheck(worker, minScopes: false);
            }

            // Sleep-polling keeps DoWork alive until the flag is set; if the uploader never
            // reports 100, this loop does not end and discovery does not start.
            while (!this._authWorkCompleted)
            {
                System.Threading.Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Raised on the UI thread; only exactly 100 counts as done, and lower percentages are
        /// ignored.
        /// </summary>
        private void AuthWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.ProgressPercentage == 100)
            {
                this._authWorkCompleted = true;
            }
        }

        /// <summary>
        /// Runs on the UI thread after DoWork returns, so the modal discovery window opens there;
        /// the worker is disposed first.
        /// </summary>
        private void AuthWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            worker.Dispose();

            this.RunCentralDiscovery();
        }

        /// <summary>
        /// Same wait pattern as the auth worker, ended by _uploadWorkCompleted instead.
        /// </summary>
        private void UploadWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            CollectionUploader collectionUploader = (CollectionUploader)e.Argument;
            collectionUploader.UploadCollections(worker);

            while (!this._uploadWorkCompleted)
            {
                System.Threading.Thread.Sleep(1000);
            }
        }
        /// <summary>
        /// The completion log line is written at the 100% report, before DoWork's next poll lets
        /// the worker finish.
        /// </summary>
        private void UploadWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.ProgressPercentage == 100)
            {
                Logger.Log(LogProtocol.CentralDiscovery, "Finished Collections Upload to SharePoint Shared Config");
                this._uploadWorkCompleted = true;
            }
        }
        /// <summary>
        /// Final step of the "SharePoint" upload path: disposes the worker and exits with code 0.
        /// </summary>
        private void UploadWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            worker.Dispose();

            this.CloseApplication(0);
        }

        /// <summary>
        /// Single exit point for central mode; telemetry is flushed only when both the settings
        /// flag and the Telemetry switch are on.
        /// </summary>
        private void CloseApplication(int exitCode)
        {
            if (Globals.Settings.Telemetry.Enabled && Telemetry.Enabled)
            {
                Telemetry.Flush();
                // A fixed 5-second pause follows Flush, so buffered telemetry has time to be sent
                // before the process ends.
                System.Threading.Thread.Sleep(5000);
            }

            // Environment.Exit ends the process with this code and does not return to the caller.
            Environment.Exit(exitCode);
        }
    }
}
