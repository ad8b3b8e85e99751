using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace Pellenex.SnapnSendLib.Services
{
    /// <summary>
    /// The save dialog of the system, with one filter per file type.
    /// </summary>
    public class FileDialogService : IFileDialogService
    {
        public FileDialogResult ShowSaveFileDialog(FileType fileType, string defaultFileName)
        {
            return ShowSaveFileDialog(new[] { fileType }, fileType, defaultFileName);
        }

        public FileDialogResult ShowSaveFileDialog(IEnumerable<FileType> fileTypes, FileType defaultFileType, string defaultFileName)
        {
            List<FileType> types = fileTypes.ToList();
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = string.Join("|", types.Select(t => t.Description + " (*" + t.FileExtension + ")|*" + t.FileExtension));
            int defaultIndex = types.IndexOf(defaultFileType);
            dialog.FilterIndex = defaultIndex < 0 ? 1 : defaultIndex + 1;
            dialog.FileName = defaultFileName;
            dialog.AddExtension = true;
            dialog.OverwritePrompt = true;
            if (dialog.ShowDialog() == true)
            {
                return new FileDialogResult(dialog.FileName, types[dialog.FilterIndex - 1]);
            }
            return new FileDialogResult();
        }
    }
}
