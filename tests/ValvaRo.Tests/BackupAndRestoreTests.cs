using System;
using System.IO;
using Pellenex.ValvaRo.BackupAndRestore.Enums;
using Pellenex.ValvaRo.BackupAndRestore.Model;
using Pellenex.ValvaRo.BackupAndRestore.ViewModels;
using Xunit;

namespace ValvaRo.Tests
{
    /// <summary>
    /// The wizard's pages and the data they choose. The backup and restore themselves (ValvaRoData) ask
    /// through the WPF message box, which Mono cannot load, so they do not run here.
    /// </summary>
    public class BackupAndRestoreTests : IDisposable
    {
        public void Dispose()
        {
            Communicator.BackupAndRestoreCommunicator.UnregisterAllMessages();
        }

        [Fact]
        public void ChoicesOnThePages_ReachTheFileDataTheProgressPageRunsWith()
        {
            var wizard = new WizardModel();
            var option = new ChooseOptionViewModel();
            var folder = new SelectFolderViewModel();
            var file = new SelectFileViewModel();

            option.IsBackup = true;
            folder.FolderPath = Path.GetTempPath();
            Assert.Equal(ProcessMode.BackupMode, wizard.FileData.ProcessMode);
            Assert.Equal(Path.GetTempPath() + "\\" + folder.FileName, wizard.FileData.ExportFilePath);

            option.IsRestore = true;
            file.FilePath = Path.Combine(Path.GetTempPath(), "backup.zip");
            Assert.Equal(ProcessMode.RestoreMode, wizard.FileData.ProcessMode);
            Assert.Equal(Path.Combine(Path.GetTempPath(), "backup.zip"), wizard.FileData.ImportFilePath);
        }
    }
}
