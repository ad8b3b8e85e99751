/*
 * Shows a single-folder picker through the Windows API Code Pack common dialog and returns the
 * chosen path, or an empty string if the user cancels. The two wrappers differ only in the title
 * they pass, one for adding a location and one for choosing where to move a file.
 */
using Microsoft.Win32;
using System.Windows;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace ValvaRo.LocationsStatus.Utilities
{
    public static class DirectoryLocator
    {
        public static string BrowseFolder(string folder, string description, Window window)
        {
            string folderToAdd = string.Empty;
            using (var dialog = new CommonOpenFileDialog())
            {
                dialog.IsFolderPicker = true;
                dialog.Multiselect = false;
                dialog.Title = description;
                dialog.InitialDirectory = folder;
                // When a window is given, the dialog is shown with it as owner so it stays modal
                // to that window; otherwise it is shown with no owner.
                if ((window != null ? dialog.ShowDialog(window) : dialog.ShowDialog()) == CommonFileDialogResult.Ok)
                {
                    folderToAdd = dialog.FileName;
                }
            }

            return folderToAdd;
        }

        public static string BrowseToAdd(string folder, Window window)
        {
            string description = "Select the directory that you want to use as the Location.";
            return BrowseFolder(folder, description, window);
        }

        public static string BrowseToMove(string folder, Window window)
        {
            string description = "Select the directory where you want to move the file.";
            return BrowseFolder(folder, description, window);
        }
    }
}
