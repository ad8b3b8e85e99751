/*
 * Backs the restore page that selects a backup zip file. Choosing or typing a path sets FilePath,
 * which broadcasts the import path on the shared mediator. The browse dialog starts in the folder
 * remembered in the current user's registry, and after a choice that folder is saved back in UNC
 * form. The page counts as valid only for an existing file whose name ends in ".zip".
 */
namespace Pellenex.ValvaRo.BackupAndRestore.ViewModels
{
    using Pellenex.ValvaRo.BackupAndRestore.Enums;
    using Pellenex.ValvaRo.BackupAndRestore.Model;
    using static Pellenex.ValvaRo.BackupAndRestore.Model.Communicator;
    using System;
    using System.IO;
    using global::ValvaRo.LocationsStatus.Utilities;
    using System.Windows.Forms;
    using System.Windows.Input;

    public class SelectFileViewModel : BaseViewModel
    {
        private string filePath;

        public SelectFileViewModel()
        {
            this.filePath = string.Empty;
        }

        public string FilePath
        {
            get
            {
                return this.filePath;
            }

            set
            {
                if (this.filePath != value)
                {
                    this.filePath = value;
                    this.OnPropertyChanged("FilePath");
                    // The broadcast follows each change of value, so listeners on the mediator
                    // always see the path that is currently shown.
                    BackupAndRestoreCommunicator.NotifyColleagues(MediatorMessage.UpdateImportFilePath, this.filePath);
                }
            }
        }

        public ICommand FileBrowseCommand
        {
            get
            {
                return new RelayCommand<object>((e) =>
                    {
                        // open file dialog 
                        using (OpenFileDialog openFileDialog = new OpenFileDialog())
                        {
                            openFileDialog.Filter = "Zip files (*.zip) | *.zip"; // file types 
                            string initialDirectoryvalue = string.Empty;
                            // Lookup failure or an empty stored value leaves the dialog at its
                            // default start folder. A stored UNC path is mapped back to a drive
                            // path before use.
                            if (Utilities.GetCurrentUserRegistryValue("Software\\Pellenex\\ValvaRo", "last used BackupRestore folder", ref initialDirectoryvalue))
                            {
                                if (!string.IsNullOrEmpty(initialDirectoryvalue))
                                {
                                    openFileDialog.InitialDirectory = NetworkDrives.GetDrivePath(initialDirectoryvalue);
                                }
                            }

                            if (openFileDialog.ShowDialog() == DialogResult.OK)
                            {
                                this.FilePath = openFileDialog.FileName;
                                // The stored value is the selected file's parent folder in UNC
                                // form, under the same key the folder page uses, so the backup and
                                // restore pages share one remembered location.
                                Utilities.SetCurrentUserRegistryValue("Software\\Pellenex\\ValvaRo", "last used BackupRestore folder", Path.GetDirectoryName(NetworkDrives.GetUncPath(this.FilePath)));
                            }
                        }
                    });
            }
        }

        internal override bool IsValidPage()
        {
            // The suffix check is case-sensitive, so a file named BACKUP.ZIP fails it even though
            // it exists.
            return File.Exists(this.FilePath) && this.FilePath.EndsWith(".zip");
        }
    }
}
