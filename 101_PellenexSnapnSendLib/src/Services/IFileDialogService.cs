using System.Collections.Generic;

namespace Pellenex.SnapnSendLib.Services
{
    /// <summary>
    /// A kind of file a file dialog offers: its description and its extension (with the dot).
    /// </summary>
    public class FileType
    {
        public FileType(string description, string fileExtension)
        {
            Description = description;
            FileExtension = fileExtension;
        }

        public string Description { get; private set; }

        public string FileExtension { get; private set; }
    }

    /// <summary>
    /// What the user chose in a file dialog; IsValid is false when the dialog was cancelled.
    /// </summary>
    public class FileDialogResult
    {
        public FileDialogResult()
        {
        }

        public FileDialogResult(string fileName, FileType selectedFileType)
        {
            FileName = fileName;
            SelectedFileType = selectedFileType;
        }

        public string FileName { get; private set; }

        public FileType SelectedFileType { get; private set; }

        public bool IsValid
        {
            get { return FileName != null && SelectedFileType != null; }
        }
    }

    /// <summary>
    /// Asks the user for a file to save to.
    /// </summary>
    public interface IFileDialogService
    {
        FileDialogResult ShowSaveFileDialog(FileType fileType, string defaultFileName);

        FileDialogResult ShowSaveFileDialog(IEnumerable<FileType> fileTypes, FileType defaultFileType, string defaultFileName);
    }
}
