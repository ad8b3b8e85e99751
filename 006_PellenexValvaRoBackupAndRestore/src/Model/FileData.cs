/*
 * Carries the chosen mode and file paths for one run. It starts in InvalidMode with empty paths; a
 * backup uses ExportFilePath and a restore uses ImportFilePath.
 */
namespace Pellenex.ValvaRo.BackupAndRestore.Model
{
    using Pellenex.ValvaRo.BackupAndRestore.Enums;

    public class FileData
    {
        public FileData()
        {
            this.ProcessMode = ProcessMode.InvalidMode;
            this.ExportFilePath = string.Empty;
            this.ImportFilePath = string.Empty;
        }

        public ProcessMode ProcessMode
        {
            get;
            set;
        }

        public string ExportFilePath
        {
            get;
            set;
        }

        public string ImportFilePath
        {
            get;
            set;
        }
    }
}
