namespace Pellenex.ValvaRo.BackupAndRestore.Model
{
    using Pellenex.ValvaRo.BackupAndRestore.Enums;

    /// <summary>
    /// Collects what the wizard pages choose (the mode and the zip file for it) into the
    /// <see cref="FileData"/> that the progress page runs with.
    /// </summary>
    public class WizardModel
    {
        public WizardModel()
        {
            this.FileData = new FileData();
            Communicator.BackupAndRestoreCommunicator.Register(MediatorMessage.UpdateProcessMode, this.UpdateProcessMode);
            Communicator.BackupAndRestoreCommunicator.Register(MediatorMessage.UpdateExportFilePath, this.UpdateExportFilePath);
            Communicator.BackupAndRestoreCommunicator.Register(MediatorMessage.UpdateImportFilePath, this.UpdateImportFilePath);
        }

        public FileData FileData
        {
            get;
            private set;
        }

        private void UpdateProcessMode(object parameter)
        {
            this.FileData.ProcessMode = (ProcessMode)parameter;
        }

        private void UpdateExportFilePath(object parameter)
        {
            this.FileData.ExportFilePath = (string)parameter;
        }

        private void UpdateImportFilePath(object parameter)
        {
            this.FileData.ImportFilePath = (string)parameter;
        }
    }
}
