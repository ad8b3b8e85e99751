/*
 * Drives the progress page of a backup or restore by turning mediator messages into bindable
 * progress, visibility and message properties. A run message carries a FileData whose mode picks
 * export or import on a ValvaRoData instance, and that instance is recreated if an earlier failure
 * disposed it. Count messages move CurrentCount toward TotalCount. The completion message swaps
 * the in-progress view for the finished view and builds the final text; this class sends that
 * message itself, with false, when a run throws. Only messages sent after the constructor has
 * registered its handlers reach this instance.
 */
namespace Pellenex.ValvaRo.BackupAndRestore.Model
{
    using Pellenex.ValvaRo.BackupAndRestore.Enums;
    using Pellenex.ValvaRo.BackupAndRestore.Logger;
    using Pellenex.ValvaRo.BackupAndRestore.Properties;
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Windows;
    using System.Windows.Input;

    public class BRProgressModel : NotifyChange, IDisposable
    {
        private bool disposed;
        private ValvaRoData valvarodata;
        /// <summary>
        /// Starts at 100 so a bound progress range exists before any total-count message arrives.
        /// </summary>
        private int totalCount = 100;
        private int currentCount;
        /// <summary>
        /// Left at the enum default, which is Visibility.Visible, so the in-progress part shows
        /// until completion hides it.
        /// </summary>
        private Visibility inProgress;
        private Visibility completed = Visibility.Hidden;
        private string folderPath = string.Empty;
        private string finishedMessage = "Finished";
        private ProcessMode processMode = ProcessMode.InvalidMode;
        private string errorMessage = string.Empty;
        public BRProgressModel()
        {
            this.valvarodata = new ValvaRoData();
            // Each handler is keyed by its message on the shared mediator, so any sender of these
            // messages reaches this instance without holding a reference to it.
            Communicator.BackupAndRestoreCommunicator.Register(MediatorMessage.RunExportOrImportProcess, this.RunExportOrImportProcess);
            Communicator.BackupAndRestoreCommunicator.Register(MediatorMessage.CancelProcess, this.CancelProcess);
            Communicator.BackupAndRestoreCommunicator.Register(MediatorMessage.UpdateCount, this.UpdateCount);
            Communicator.BackupAndRestoreCommunicator.Register(MediatorMessage.TotalCount, this.UpdateTotalCount);
            Communicator.BackupAndRestoreCommunicator.Register(MediatorMessage.ProcessComplete, this.ProcessComplete);
        }

        public Visibility InProgress
        {
            get
            {
                return this.inProgress;
            }

            set
            {
                if (this.inProgress != value)
                {
                    this.inProgress = value;
                    this.OnPropertyChanged("InProgress");
                }
            }
        }

        public Visibility Completed
        {
            get
            {
                return this.completed;
            }

            set
            {
                if (this.completed != value)
                {
                    this.completed = value;
                    this.OnPropertyChanged("Completed");
                }
            }
        }

        public int TotalCount
        {
            get
            {
                return this.totalCount;
            }

            set
            {
                if (this.totalCount != value)
                {
                    this.totalCount = value;
                    this.OnPropertyChanged("TotalCount");
                }
            }
        }

        public int CurrentCount
        {
            get
            {
                return this.currentCount;
            }

            set
            {
                if (this.currentCount != value)
                {
                    this.currentCount = value;
                    this.OnPropertyChanged("CurrentCount");
                }
            }
        }

        /// <summary>
        /// Both this and InProgressMessage are computed from processMode, which is set when a run
        /// starts; before any run they give "Error" and "Invalid Mode".
        /// </summary>
        public string Status
        {
            get
            {
                if (this.processMode == ProcessMode.BackupMode)
                {
                    return "Backup";
                }

                if (this.processMode == ProcessMode.RestoreMode)
                {
                    return "Restore";
                }

                return "Error";
            }
        }

        public string InProgressMessage
        {
            get
            {
                if (this.processMode == ProcessMode.BackupMode)
                {
                    return Resources.BackupProgressMessage;
                }

                if (this.processMode == ProcessMode.RestoreMode)
                {
                    return Resources.RestoreProgressMessage;
                }

                return "Invalid Mode";
            }
        }

        public string FinishedMessage
        {
            get
            {
                return this.finishedMessage;
            }

            set
            {
                if (this.finishedMessage != value)
                {
                    this.finishedMessage = value;
                    this.OnPropertyChanged("FinishedMessage");
                }
            }
        }

        public string FolderPath
        {
            get
            {
                return this.folderPath;
            }

            set
            {
                if (this.folderPath != value)
                {
                    this.folderPath = value;
                    this.OnPropertyChanged("FolderPath");
                }
            }
        }

        public ICommand OpenFolderPathCommand
        {
            get
            {
                // A new command object is built on each read. The shell is handed the folder only
                // when it exists, so after a restore or a failure, with FolderPath empty, the
                // command does nothing.
                return new RelayCommand<object>((e) =>
                {
                    if (Directory.Exists(this.FolderPath))
                    {
                        Process.Start(this.FolderPath);
                    }
                });
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag is set only on the disposing path, so a later Dispose call does not
        /// dispose valvarodata a second time.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    this.valvarodata.Dispose();
                    this.disposed = true;
                }
            }
        }

        private void RunExportOrImportProcess(object parameter)
        {
            BackupRestoreLogger.Instance.Profile();
            try
            {
                // A failed earlier run disposes valvarodata in the catch below, so a retry needs a
                // fresh instance here.
                if (this.valvarodata.IsDisposed())
                {
                    this.valvarodata = new ValvaRoData();
                }

                // The parameter should be a FileData. Anything else casts to null, the next line
                // throws, and the catch reports the run as failed.
                FileData fileData = parameter as FileData;
                this.processMode = fileData.ProcessMode;
                if (fileData.ProcessMode == ProcessMode.BackupMode)
                {
                    BackupRestoreLogger.Instance.Log("Launching backup process", string.Empty, Diagnostics.ReportLevelType.Info);
                    // Example: an export path of C:\Backups\AB_MM_Backup_x.zip sets FolderPath to
                    // C:\Backups and the finished text to "AB_MM_Backup_x" followed by the
                    // resource text.
                    this.FolderPath = Path.GetDirectoryName(fileData.ExportFilePath);
                    this.FinishedMessage = Path.GetFileNameWithoutExtension(fileData.ExportFilePath) + Resources.BackupFinishedMessage;
                    this.valvarodata.SetFilePath(fileData.ExportFilePath);
                    this.valvarodata.Export();
                }
                else if (fileData.ProcessMode == ProcessMode.RestoreMode)
                {
                    BackupRestoreLogger.Instance.Log("Launching restore process", string.Empty, Diagnostics.ReportLevelType.Info);
                    // Restore leaves FolderPath as it was, so the open-folder command has nothing
                    // to open after a restore.
                    this.FinishedMessage = Resources.RestoreFinishedMessage;
                    this.valvarodata.SetFilePath(fileData.ImportFilePath);
                    this.valvarodata.Import();
                }
            }
            catch (Exception ex)
            {
                BackupRestoreLogger.Instance.Log(ex.Message, ex, Diagnostics.ReportLevelType.Error);
                // errorMessage is kept here because ProcessComplete reads the data object's own
                // error text only while that object is not disposed.
                this.valvarodata.Dispose();
                this.errorMessage = ex.Message;
                // This instance is itself registered for ProcessComplete, so this broadcast runs
                // the failure branch below as well as reaching any other listener.
                Communicator.BackupAndRestoreCommunicator.NotifyColleagues(MediatorMessage.ProcessComplete, false);
            }
        }

        private void UpdateCount(object parameter)
        {
            // Each message adds exactly one, and its parameter is ignored; the total comes
            // separately through UpdateTotalCount.
            this.CurrentCount++;
        }

        private void UpdateTotalCount(object parameter)
        {
            // The parameter must be a boxed int, or the cast throws.
            this.TotalCount = (int)parameter;
        }

        private void ProcessComplete(object parameter)
        {
            // A false result replaces the finished text with the error resource, the optional
            // error details and the send-report text, in that order.
            if (!(bool)parameter)
            {
                this.FinishedMessage = Resources.ErrorMessage;
                // A data object that is still alive gives the newest error text; otherwise the
                // message stored by the catch in RunExportOrImportProcess is used.
                if (!this.valvarodata.IsDisposed())
                {
                    this.errorMessage = this.valvarodata.ErrorMessage;
                }

                if (!string.IsNullOrEmpty(this.errorMessage))
                {
                    this.FinishedMessage += ("\nError details:\n" + this.errorMessage + "\n");
                }

                this.FinishedMessage += ("\n" + Resources.SendReportMessage);
                // Clearing the folder keeps the open-folder command from offering the folder of a
                // backup that failed.
                this.FolderPath = string.Empty;
            }

            this.InProgress = Visibility.Hidden;
            this.Completed = Visibility.Visible;
            // The requery is queued on the application dispatcher so that commands bound to the
            // wizard buttons re-evaluate their enabled state on the UI thread, whatever thread
            // sent the completion.
            Application.Current.Dispatcher.BeginInvoke(new VoidDelegate(CommandManager.InvalidateRequerySuggested));
        }

        private void CancelProcess(object parameter)
        {
            this.valvarodata.CancelExportorImport();
        }

        private delegate void VoidDelegate();
    }
}
