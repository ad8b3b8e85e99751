/*
 * Backs the index export window. It finds the current index and its locations, lets the user
 * choose source and destination folders and tick locations, and starts an exporter on the ticked
 * ones. A normal export writes to a chosen absolute folder, while the central metadata store
 * export takes no destination. Each run first detaches the handlers from the previous exporter,
 * then builds a new AbstractRunnable, attaches handlers and calls Go. The exporter's BeginWork,
 * EndWork and FatalErrorOccured events drive IsExporting, which enables or disables every command
 * except Help, and its Announce events build up the Announcement text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using MmSearch;

using ValvaRo.Search.Utilities;

using Pellenex.Diagnostics;
using Pellenex.Wpf.Themes.CustomControls.MessageBox;
using Pellenex.ValvaRo.Indexer.Components;
using Pellenex.ValvaRo.Collections.Utilities;

using Cyredor.Search;

using Common.Registry;
using Common.Menu;
using IndexLocation = ValvaRo.Search.Utilities.IndexLocation;

namespace ValvaRo.IndexExporter
{
    /// <summary>
    /// Each settable property calls RaisePropertyChanged with its own name, so bound controls
    /// refresh whenever the value is assigned.
    /// </summary>
    public class IndexExporterViewModel : BindableObject
    {
        /// <summary>
        /// Only the exporter event handlers write this, never the Execute methods, so it reflects
        /// what the exporter has reported rather than what was requested.
        /// </summary>
        private bool _isExporting;
        private string _announcement;
        private string _sourceIndexLocation;
        private string _destinationIndexLocation;
        private bool _allowCentralMetadataStoreIndexing;

        #region Constructors

        /// <summary>
        /// Creates a new instance of the <see cref="IndexExporterViewModel"/> class.
        /// </summary>        
        public IndexExporterViewModel()
        {
            // If reading the index or user settings fails, the error is logged as Fatal and shown.
            // The view model is still created, holding whichever properties were assigned before
            // the throw. If SourceIndexLocation was never set, both export commands stay disabled.
            try
            {
                Cyredor.Search.Index index = ValvaRo.Search.Utilities.Index.Create();
                // The manager is refreshed and every indexed location is selected, so by default
                // an export covers all indexed locations until the user unticks some.
                SearchLocationManager fullLocationCollection = new SearchLocationManager(index.FolderSeparators);
                fullLocationCollection.Refresh();
                fullLocationCollection.SelectAllIndexedLocations();
                
                this.SourceIndexLocation = index.Location.RootDirectory;
                // The saved import location only sets the folder the destination browse dialogs
                // open at.
                this.DestinationIndexLocation = UserSettings.IndexImportLocation;

                // OrderBy is a stable sort, so the second call orders by Collection and keeps
                // Description order within each collection. For example, (B, x), (A, y), (A, x)
                // given as (Collection, Description) come out as (A, x), (A, y), (B, x). The query
                // is deferred and runs again over AllLocations each time it is enumerated.
                this.LocationsPanelItems =
                    fullLocationCollection.AllLocations.OrderBy(l => l.Description).OrderBy(l => l.Collection);

                this.AllowCentralMetadataStoreIndexing = UserSettings.AllowCentralMetadataStoreIndexing;                
            }
            catch (Exception exception)
            {
                IndexExporterLogger.Instance.Log(exception.Message, exception, ReportLevelType.Fatal);
                CustomMessageBox.Show(exception.Message, "ValvaRo", MessageBoxIcon.Error);
            }
        
        }
        #endregion Constructors

        #region Properties

        /// <summary>
        /// Assigned only in the constructor. The window's checkboxes change Location.Selected on
        /// these items, and both exports pass on only the items whose Selected is true.
        /// </summary>
        public IEnumerable<Location> LocationsPanelItems { get; }

        /// <summary>
        /// Keeps the most recent exporter so its handlers can be detached before the next run and
        /// so Cancel can signal it.
        /// </summary>
        private AbstractRunnable IndexExporter { get; set; }

        public bool IsExporting
        {
            get
            {
                return this._isExporting;
            }

            set
            {
                this._isExporting = value;
                RaisePropertyChanged("IsExporting");
            }
        }

        public string Announcement
        {
            get
            {
                return this._announcement;
            }

            set
            {
                this._announcement = value;                
                RaisePropertyChanged("Announcement");
            }
        }

        public string SourceIndexLocation
        {
            get
            {
                return this._sourceIndexLocation;
            }

            set
            {
                this._sourceIndexLocation = value;
                RaisePropertyChanged("SourceIndexLocation");
            }
        }

        public string DestinationIndexLocation
        {
            get
            {
                return this._destinationIndexLocation;
            }

            set
            {
                this._destinationIndexLocation = value;
                RaisePropertyChanged("DestinationIndexLocation");
            }
        }

        public bool AllowCentralMetadataStoreIndexing
        {
            get
            {
                return this._allowCentralMetadataStoreIndexing;
            }

            set
            {
                this._allowCentralMetadataStoreIndexing = value;
                RaisePropertyChanged("AllowCentralMetadataStoreIndexing");
            }
        }

        #endregion Properties

        #region Commands

        #region Export

        /// <summary>
        /// Stays null until ExportCommand is first read.
        /// </summary>
        private ICommand exportCommand = null;

        /// <summary>
        /// The command is created on first read and reused afterwards. The second lambda decides
        /// whether the bound control is enabled.
        /// </summary>
        public ICommand ExportCommand
        {
            get
            {
                if (null == this.exportCommand)
                {
                    this.exportCommand =
                        new RelayCommand<object>(
                            e => this.Export_Execute(),
                            e => this.Export_CanExecute());
                }

                return this.exportCommand;
            }
        }

        /// <summary>
        /// Disabled while an export runs, or when no source folder is known, for example after a
        /// failed constructor.
        /// </summary>
        private bool Export_CanExecute()
        {
            return (false == this.IsExporting) && (false == string.IsNullOrEmpty(this.SourceIndexLocation));
        }

        private void Export_Execute()
        {
            try
            {
                // Detaching first stops a previous exporter's late events from changing
                // IsExporting or Announcement during the new run.
                this.UnsubscribeIndexExporterEventHandlers();

                this.Announcement = string.Empty; // clean previous announcement list

                // Cancelling this dialog cancels the export.
                using (System.Windows.Forms.FolderBrowserDialog fb = new System.Windows.Forms.FolderBrowserDialog())
                { 
                    // The dialog opens at the current destination. Cancel returns before anything
                    // else changes, so the previous destination and the already cleared
                    // announcement remain.
                    fb.SelectedPath = this.DestinationIndexLocation;
                    
                    if (System.Windows.Forms.DialogResult.OK != fb.ShowDialog())
                    {
                        return;
                    }

                    this.DestinationIndexLocation = fb.SelectedPath;
                }

                // source
                IndexLocation customSourceIndex = new CustomIndexLocation(this.SourceIndexLocation);
                // destination
                if (!System.IO.Path.IsPathRooted(DestinationIndexLocation))
                {
                    // A relative choice such as exports\index is rejected here. The exception
                    // reaches the catch below, where it is logged as Fatal and shown, and no
                    // exporter is created.
                    throw new Exception("'" + DestinationIndexLocation + "' is not an absolute path");
                }

                IndexLocation customDestinationIndex = new CustomIndexLocation(this.DestinationIndexLocation);

                // Only locations with Selected set are passed. Because Where is deferred, Selected
                // is read when the result is enumerated, not at this line.
                this.IndexExporter =
                    new Pellenex.ValvaRo.Indexer.Components.IndexExporter(
                        customSourceIndex,
                        customDestinationIndex,
                        this.LocationsPanelItems.Where(l => l.Selected));

                // Handlers are attached before Go, so events raised while Go runs, such as
                // BeginWork, reach this view model.
                this.SubscribeIndexExporterEventHandlers();
                this.IndexExporter.Go();
            }
            catch (Exception exception)
            {
                IndexExporterLogger.Instance.Log(exception.Message, exception, ReportLevelType.Fatal);
                CustomMessageBox.Show(exception.Message, "ValvaRo", MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Attaches the four handlers that copy exporter state into IsExporting and Announcement.
        /// UnsubscribeIndexExporterEventHandlers removes the same four.
        /// </summary>
        private void SubscribeIndexExporterEventHandlers()
        {
            this.IndexExporter.Announce += new EventHandler<ReportEventArgs>(this.IndexExporter_Announce);
            this.IndexExporter.BeginWork += new EventHandler<EventArgs>(this.IndexExporter_BeginWork);
            this.IndexExporter.EndWork += new EventHandler<EventArgs>(this.IndexExporter_EndWork);
            this.IndexExporter.FatalErrorOccured += new EventHandler<ExceptionEventArgs>(this.IndexExporter_FatalErrorOccured);
        }

        private void UnsubscribeIndexExporterEventHandlers()
        {
            // This is null on the first run, when no exporter exists yet. Removing a newly built
            // delegate works because delegates for the same method on the same target compare
            // equal.
            if (null != this.IndexExporter)
            {
                this.IndexExporter.FatalErrorOccured -= new EventHandler<ExceptionEventArgs>(this.IndexExporter_FatalErrorOccured);
                this.IndexExporter.EndWork -= new EventHandler<EventArgs>(this.IndexExporter_EndWork);
                this.IndexExporter.BeginWork -= new EventHandler<EventArgs>(this.IndexExporter_BeginWork);
                this.IndexExporter.Announce -= new EventHandler<ReportEventArgs>(this.IndexExporter_Announce);
            }
        }

        /// <summary>
        /// IsExporting becomes true only here. From this point Cancel is available and the export
        /// and folder commands are locked.
        /// </summary>
        private void IndexExporter_BeginWork(Object sender, EventArgs e)
        {
            this.IsExporting = true;
        }

        private void IndexExporter_EndWork(Object sender, EventArgs e)
        {
            this.IsExporting = false;
        }

        /// <summary>
        /// A fatal error ends the run as far as the UI is concerned and re-enables the export
        /// commands. The exception itself is not shown by this handler.
        /// </summary>
        private void IndexExporter_FatalErrorOccured(Object sender, ExceptionEventArgs e)
        {
            this.IsExporting = false;
        }

        private void IndexExporter_Announce(Object sender, ReportEventArgs e)
        {
            // A line break is added only when text already exists. Messages A then B yield A, a
            // line break, then B, with no leading empty line.
            if (!string.IsNullOrWhiteSpace(this.Announcement))
            {
                this.Announcement += Environment.NewLine;
            }

            this.Announcement += e.Message.Message;
            // Each message also goes to the log at Info level, so the log keeps what the
            // announcement box showed.
            IndexExporterLogger.Instance.Log(e.Message.Message, string.Empty, ReportLevelType.Info);
        }
        #endregion Export
        #region ExportToCentralMetadataStore
        private ICommand exportToCentralMetadataStoreCommand = null;

        public ICommand ExportToCentralMetadataStoreCommand
        {
            get
            {
                if (null == this.exportToCentralMetadataStoreCommand)
                {
                    this.exportToCentralMetadataStoreCommand =
                        new RelayCommand<object>(
                            e => this.Export_To_CentralMetadataStore_Execute(),
                            e => this.Export_To_CentralMetadataStore_CanExecute());
                }

                return this.exportToCentralMetadataStoreCommand;
            }
        }

        /// <summary>
        /// Uses the same rule as Export_CanExecute: idle and with a known source folder.
        /// </summary>
        private bool Export_To_CentralMetadataStore_CanExecute()
        {
            return (false == this.IsExporting) && (false == string.IsNullOrEmpty(this.SourceIndexLocation));
        }

        private void Export_To_CentralMetadataStore_Execute()
        {
            try
            {
                this.UnsubscribeIndexExporterEventHandlers();
                this.Announcement = string.Empty; // clean previous announcement list

                // The destination is cleared because this exporter takes no destination folder,
                // and this method never reads the field after this point.
                this.DestinationIndexLocation = string.Empty; // the location of the central metadata store is already defined

                // source
                IndexLocation customSourceIndex = new CustomIndexLocation(this.SourceIndexLocation);
                // Unlike Export, no folder dialog or absolute-path check runs. Only the source and
                // the selected locations are passed.
                this.IndexExporter =
                    new IndexExporterCentralMetadataStore(
                        customSourceIndex,
                        this.LocationsPanelItems.Where(l => l.Selected));

                this.SubscribeIndexExporterEventHandlers();
                this.IndexExporter.Go();
            }
            catch (Exception exception)
            {
                IndexExporterLogger.Instance.Log(exception.Message, exception, ReportLevelType.Fatal);
                CustomMessageBox.Show(exception.Message, "ValvaRo", MessageBoxIcon.Error);
            }
        }

        #endregion ExportToCentralMetadataStore
        #region CancelExport

        private ICommand cancelExportCommand = null;

        public ICommand CancelExportCommand
        {
            get
            {
                if (null == this.cancelExportCommand)
                {
                    this.cancelExportCommand =
                        new RelayCommand<object>(
                            e => this.CancelExport_Execute(),
                            e => this.CancelExport_CanExecute());
                }

                return this.cancelExportCommand;
            }
        }

        private void CancelExport_Execute()
        {
            try
            {
                // Setting Finish asks the running exporter to stop. IsExporting stays true until
                // the exporter raises EndWork or FatalErrorOccured.
                this.IndexExporter.Finish = true;
            }
            catch (Exception exception)
            {
                // The error is routed through the announce handler, so it is appended to the
                // announcement text and logged the same way as exporter messages, then shown.
                this.IndexExporter_Announce(this, new ReportEventArgs(new Report(ReportLevelType.Fatal, this, exception.Message)));
                CustomMessageBox.Show(exception.Message, "ValvaRo", MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// IsExporting is only true after BeginWork, and that handler is attached only after
        /// IndexExporter is assigned, so IndexExporter is set whenever this command is enabled.
        /// </summary>
        private bool CancelExport_CanExecute() => this.IsExporting;

        #endregion CancelExport
        #region SelectSourceIndex

        private ICommand _selectSourceIndexCommand = null;

        public ICommand SelectSourceIndexCommand
        {
            get
            {
                if (null == this._selectSourceIndexCommand)
                {
                    this._selectSourceIndexCommand =
                        new RelayCommand<object>(
                            e => this.SelectSourceIndexCommand_Execute(),
                            e => this.SelectSourceIndexCommand_CanExecute());
                }

                return this._selectSourceIndexCommand;
            }
        }

        /// <summary>
        /// Source and destination cannot be changed while an export runs.
        /// </summary>
        private bool SelectSourceIndexCommand_CanExecute() => !this.IsExporting;

        private void SelectSourceIndexCommand_Execute()
        {
            try
            {
                using (System.Windows.Forms.FolderBrowserDialog fb = new System.Windows.Forms.FolderBrowserDialog())
                {                    
                    fb.SelectedPath = this.SourceIndexLocation;
                    
                    // Cancelling the dialog keeps the current source. Choosing a folder when the
                    // source was empty enables both export commands.
                    if (System.Windows.Forms.DialogResult.OK == fb.ShowDialog())
                    {
                        this.SourceIndexLocation = fb.SelectedPath;
                    }
                }
            }
            catch (Exception exception)
            {
                IndexExporterLogger.Instance.Log(exception.Message, exception, ReportLevelType.Fatal);
                CustomMessageBox.Show(exception.Message, "ValvaRo", MessageBoxIcon.Error);
            }
        }

        #endregion SelectSourceIndex

        #region SelectDestinationIndex

        private ICommand _selectDestinationIndexCommand = null;

        public ICommand SelectDestinationIndexCommand
        {
            get
            {
                if (null == this._selectDestinationIndexCommand)
                {
                    this._selectDestinationIndexCommand =
                        new RelayCommand<object>(
                            e => this.SelectDestinationIndexCommand_Execute(),
                            e => this.SelectDestinationIndexCommand_CanExecute());
                }

                return this._selectDestinationIndexCommand;
            }
        }

        private bool SelectDestinationIndexCommand_CanExecute() => !this.IsExporting;
        
        private void SelectDestinationIndexCommand_Execute()
        {
            try
            {
                using (System.Windows.Forms.FolderBrowserDialog fb = new System.Windows.Forms.FolderBrowserDialog())
                {                    
                    fb.SelectedPath = this.DestinationIndexLocation;
                    
                    // Cancelling keeps the current destination. The constructor, this dialog,
                    // Export's own dialog and the central store export are the places that set it.
                    if (System.Windows.Forms.DialogResult.OK == fb.ShowDialog())
                    {
                        this.DestinationIndexLocation = fb.SelectedPath;
                    }
                }
            }
            catch (Exception exception)
            {
                IndexExporterLogger.Instance.Log(exception.Message, exception, ReportLevelType.Fatal);
                CustomMessageBox.Show(exception.Message, "ValvaRo", MessageBoxIcon.Error);
            }
        }
        #endregion SelectDestinationIndex

        #region Help

        private ICommand helpCommand = null;

        public ICommand HelpCommand
        {
            get
            {
                if (null == this.helpCommand)
                {
                    this.helpCommand =
                        new RelayCommand<object>(
                            e => this.Help_Execute(),
                            e => this.Help_CanExecute());
                }

                return this.helpCommand;
            }
        }

        private void Help_Execute()
        {
            try
            {
                // Any failure opening the topic is logged as Fatal and shown, like the other
                // command errors.
                Invoke.OpenHelpTopicLink("H_Additional_Features_Index_Exporter");
            }
            catch (Exception exception)
            {
                IndexExporterLogger.Instance.Log(exception.Message, exception, ReportLevelType.Fatal);
                CustomMessageBox.Show(exception.Message, "ValvaRo", MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Help stays enabled even during an export.
        /// </summary>
        private bool Help_CanExecute() => true;
        #endregion Help
        #endregion Commands
    }
}
