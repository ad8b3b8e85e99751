/*
 * Backs the backup page where the user picks a target folder and file name. The file name is
 * prefilled from the user's initials and a timestamp. Each change to either property broadcasts
 * the combined export path, folder plus backslash plus name, on the shared mediator. The browse
 * dialog picks a single folder, starts from the folder remembered in the registry, and saves the
 * new choice back in UNC form. The page is valid when the folder exists and the name is non-empty
 * and free of characters that are invalid in file names.
 */
namespace Pellenex.ValvaRo.BackupAndRestore.ViewModels
{
    using Microsoft.WindowsAPICodePack.Dialogs;
    using Pellenex.ValvaRo.BackupAndRestore.Enums;
    using Pellenex.ValvaRo.BackupAndRestore.Logger;
    using Pellenex.ValvaRo.BackupAndRestore.Model;
    using static Pellenex.ValvaRo.BackupAndRestore.Model.Communicator;
    using System;
    using System.Globalization;
    using System.IO;
    using global::ValvaRo.LocationsStatus.Utilities;
    using System.Windows.Input;

    public class SelectFolderViewModel : BaseViewModel
    {
        private static char[] invalidCharacter = Path.GetInvalidFileNameChars();
        private string fileName;

        private string folderpath;

        public SelectFolderViewModel()
        {
            // Example: user "ab.cd" gives a name such as "AC_MM_Backup_2000-01-31_235959.zip". The
            // invariant culture keeps the digits and separators the same in every locale.
            this.FileName = this.GetUserInitials() + "_MM_Backup_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss", CultureInfo.InvariantCulture) + ".zip";
            // FileName was set first, while folderpath was still null, so both broadcasts so far
            // send just a backslash and the file name.
            this.FolderPath = string.Empty;
        }

        public string FileName
        {
            get
            {
                return this.fileName;
            }

            set
            {
                if (this.fileName != value)
                {
                    this.fileName = value;
                    this.OnPropertyChanged("FileName");
                    // Both setters build the same combined string, so the export path stays
                    // current whichever part changes last.
                    BackupAndRestoreCommunicator.NotifyColleagues(MediatorMessage.UpdateExportFilePath, this.FolderPath + "\\" + fileName);
                }
            }
        }

        public string FolderPath
        {
            get
            {
                return this.folderpath;
            }

            set
            {
                if (this.folderpath != value)
                {
                    this.folderpath = value;
                    this.OnPropertyChanged("FolderPath");
                    BackupAndRestoreCommunicator.NotifyColleagues(MediatorMessage.UpdateExportFilePath, this.folderpath + "\\" + FileName);
                }
            }
        }

        public ICommand FolderBrowseCommand
        {
            get
            {
                return new RelayCommand<object>((e) =>
                {
                    // open folder dialog 
                    using (CommonOpenFileDialog dialog = new CommonOpenFileDialog())
                    {
                        dialog.IsFolderPicker = true;
                        dialog.Multiselect = false;
                        dialog.Title = "Select folder";
                        string initialDirectoryvalue = string.Empty;
                        if (Utilities.GetCurrentUserRegistryValue("Software\\Pellenex\\ValvaRo", "last used BackupRestore folder", ref initialDirectoryvalue))
                        {
                            if (!string.IsNullOrEmpty(initialDirectoryvalue))
                            {
                                // A stored UNC path is mapped to a drive path before the dialog
                                // opens; a missing or empty value leaves the default start folder.
                                dialog.InitialDirectory = NetworkDrives.GetDrivePath(initialDirectoryvalue);
                            }
                        }

                        if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
                        {
                            this.FolderPath = dialog.FileName;
                            // Unlike the file page, which saves the parent folder, this saves the
                            // chosen folder itself.
                            Utilities.SetCurrentUserRegistryValue("Software\\Pellenex\\ValvaRo", "last used BackupRestore folder", NetworkDrives.GetUncPath(this.FolderPath));
                        }
                    }
                });
            }
        }

        internal override bool IsValidPage()
        {
            // Rejecting invalid file-name characters also rules out backslashes, so the name
            // cannot reach into subfolders of FolderPath.
            return Directory.Exists(this.FolderPath) && !string.IsNullOrEmpty(this.FileName) && this.FileName.IndexOfAny(invalidCharacter) < 0;
        }

        private string GetUserInitials()
        {
            string initials = string.Empty;
            try
            {
                // The user name is split at spaces and dots, and each part contributes its first
                // letter in upper case. Empty parts, for example from "a..b", are skipped, so
                // "a..b" gives "AB".
                string[] username = Environment.UserName.Split(" .".ToCharArray());
                foreach (string word in username)
                {
                    if (!String.IsNullOrEmpty(word))
                    {
                        initials += word.Substring(0, 1).ToUpper();
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure is only logged, and the initials built so far are returned, which may
                // be empty.
                BackupRestoreLogger.Instance.Log(ex.Message, ex, Diagnostics.ReportLevelType.Error);
            }

            return initials;
        }
    }
}
