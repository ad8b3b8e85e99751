/*
 * Backs up and restores the application's data as a single zip archive. Export gathers the
 * collection files listed in the stores database, the user preference file and the stores database
 * itself into a ZipFile under folder-prefixed entry names. It records each source path, with the
 * roaming and local application data folders swapped for tokens, next to its entry name in a
 * filesCopied.tmp map stored at the archive root, then saves and validates the archive on a worker
 * thread. Import reads that map back, extracts the archive on a worker thread into a timestamped
 * temporary folder, checks every entry name and target location, and copies each item back to its
 * source. Totals, progress and completion go to the mediator through NotifyColleagues, while
 * CancelExportorImport or Dispose set a shared flag that the zip progress handlers turn into a
 * cancelled save or extraction.
 */
namespace Pellenex.ValvaRo.BackupAndRestore.Model
{
    using System;
    using System.Collections.Generic;
    using System.Data.SQLite;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Windows;

    using Ionic.Zip;

    using Pellenex.Diagnostics;
    using static Pellenex.ValvaRo.BackupAndRestore.Model.Communicator;
    using Pellenex.ValvaRo.BackupAndRestore.Enums;
    using Pellenex.ValvaRo.BackupAndRestore.Properties;
    using Pellenex.ValvaRo.StoresDb;
    using Pellenex.Wpf.Themes.CustomControls.MessageBox;

    using BackupRestoreLogger = Pellenex.ValvaRo.BackupAndRestore.Logger.BackupRestoreLogger;

    /// <summary>
    /// Base class which performs backup and restore operations.
    /// </summary>
    public class ValvaRoData : IDisposable
    {
        #region Fields

        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        /// <value>The error message.</value>
        public string ErrorMessage { get; set; }
        private static int fileCounter = 1;
        /// <summary>
        /// Writer for the map file; kept as a field so Dispose can close it if writing is
        /// interrupted.
        /// </summary>
        private StreamWriter filesWriter;
        /// <summary>
        /// The archive being built by Export or read by Import; disposed in Dispose, and shared
        /// with the worker thread that saves or extracts it.
        /// </summary>
        private ZipFile zipFile;
        private string applicationDataPath;
        private string localApplicationDataPath;
        /// <summary>
        /// Full path of the map file written during export, under the local application data Temp
        /// folder, and removed again once the archive is saved or fails.
        /// </summary>
        private string tempCopiedfilesLogPath;
        /// <summary>
        /// One line per backed-up item in the form "sourcePath?entryName", where sourcePath carries
        /// the *%appdata%* or *%localappdata%* token; written to the map file and reused by
        /// ValidateZipFile.
        /// </summary>
        private List<string> copiedFilesMap;
        /// <summary>
        /// Number of files found on disk for each folder added by AddfolderIntoZipFile, keyed by
        /// the folder's zip entry name, so ValidateZipFile can compare it with the files in the
        /// saved archive.
        /// </summary>
        private Dictionary<string, int> fileCountInFolder;
        private string zipFilePath;
        private bool disposed;
        /// <summary>
        /// Set by CancelExportorImport or Dispose and polled by the progress handlers on the worker
        /// thread, which then cancel the running save or extraction.
        /// </summary>
        private bool isCancelled;
        /// <summary>
        /// Fixed once per instance, so the temporary folder computed separately in Import,
        /// CopyToActualLocationAndDeleteTempDirectory and DeleteTemporaryDirectory always resolves
        /// to the same path, and the same suffix names the displaced folder during a restore.
        /// </summary>
        private string dateTimeNowstring = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss-tt", CultureInfo.InvariantCulture);
        /// <summary>
        /// Name of the map entry at the archive root; Import rejects any archive without it.
        /// </summary>
        private string copiedfilesLog = "filesCopied.tmp";

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ValvaRoData"/> class.
        /// </summary>
        public ValvaRoData()
        {
            this.applicationDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            this.localApplicationDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            this.copiedFilesMap = new List<string>();
            this.fileCountInFolder = new Dictionary<string, int>();
            // The map file lives in the Temp folder under local application data; SaveZipFile
            // creates that folder before writing.
            this.tempCopiedfilesLogPath = this.localApplicationDataPath + "\\Temp\\" + this.copiedfilesLog;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The method to get file path.
        /// </summary>
        /// <param name="filePath">
        /// The file path.
        /// </param>
        public void SetFilePath(string filePath)
        {
            // Must be called before Export or Import, which both read this path without a null
            // check.
            this.zipFilePath = filePath;
        }

        /// <summary>
        /// The export.
        /// </summary>
        public void Export()
        {
            // A target such as "backup" becomes "backup.zip"; a name already ending in ".ZIP" in
            // any case is left unchanged.
            if (!this.zipFilePath.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
            {
                this.zipFilePath = this.zipFilePath + ".zip";
            }

            if (File.Exists(this.zipFilePath))
            {
                // If the user agrees, the old archive is made writable and deleted first;
                // otherwise the mediator is told to step back and no export starts.
                if (CustomMessageBox.Show(
                    Resources.FileAlreadyExists,
                    MessageBoxButton.YesNo,
                    Resources.BackupTitle,
                    MessageBoxIcon.Warning))
                {
                    File.SetAttributes(this.zipFilePath, FileAttributes.Normal);
                    File.Delete(this.zipFilePath);
                }
                else
                {
                    BackupAndRestoreCommunicator.NotifyColleagues(MediatorMessage.GoToPreviousPage, null);
                    BackupAndRestoreCommunicator.NotifyColleagues(MediatorMessage.GoToPreviousPage, null);
                    return;
                }
            }

            BackupRestoreLogger.Instance.Log("Starting the export process", this.zipFilePath, ReportLevelType.Info);
            // A new, empty archive; entries are only added to it in memory until SaveAsZipFile
            // writes it on the worker thread.
            this.zipFile = new ZipFile();

            //To enable Zip64 support
            this.zipFile.UseZip64WhenSaving = Zip64Option.AsNecessary;

            // Parallel Compression is used to false to avoid blanks in create zip files in disk
            this.zipFile.ParallelDeflateThreshold = -1;

            // Removes a map file left behind by an earlier run so that SaveZipFile starts from an
            // empty one.
            if (File.Exists(this.tempCopiedfilesLogPath))
            {
                File.SetAttributes(this.tempCopiedfilesLogPath, FileAttributes.Normal);
                File.Delete(this.tempCopiedfilesLogPath);
            }

            #region Exporting

            // The order matters only for skipping duplicates: AddIntoZipFile ignores any path
            // already recorded, so a file listed both as a collection and under a later part is
            // stored once, under Collections.
            this.ExportLocalCollections();
            this.ExportUserPreferences();
            this.ExportStoresDatabase();
            // Writes the map file and starts the worker thread that saves the archive; Export
            // returns before the save finishes and completion arrives as ProcessComplete.
            this.SaveZipFile();
            #endregion
        }

        /// <summary>
        /// The import.
        /// </summary>
        public void Import()
        {
            // The file must both exist and end with .zip in any case; otherwise the user is warned
            // and sent back to the previous page.
            if (!File.Exists(this.zipFilePath) || !this.zipFilePath.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
            {
                CustomMessageBox.Show(Resources.RestoreMessage, Resources.RestoreTitle, MessageBoxIcon.Warning);
                BackupAndRestoreCommunicator.NotifyColleagues(MediatorMessage.GoToPreviousPage, null);
                return;
            }

            BackupRestoreLogger.Instance.Log("Starting the import process", this.zipFilePath, ReportLevelType.Info);

            string tempoutputDirectory = this.localApplicationDataPath
                      + "\\Temp\\";
            // Same temporary folder name that CopyToActualLocationAndDeleteTempDirectory and
            // DeleteTemporaryDirectory rebuild from the shared timestamp.
            tempoutputDirectory = tempoutputDirectory + "MailMangerDataTemp" + this.dateTimeNowstring;

            this.zipFile = ZipFile.Read(this.zipFilePath);
            // An archive made by Export always holds the map entry at its root, so its absence
            // marks the file as not being a backup of this kind.
            ZipEntry copiedFilesEntry = this.zipFile[this.copiedfilesLog];

            if (copiedFilesEntry == null)
            {
                this.ErrorMessage = "filesCopied.tmp does not exist. Zip file is not in the required format";
                BackupRestoreLogger.Instance.Log(this.ErrorMessage, string.Empty, ReportLevelType.Error);
                BackupAndRestoreCommunicator.NotifyColleagues(MediatorMessage.ProcessComplete, false);
                return;
            }

            Directory.CreateDirectory(tempoutputDirectory);

            // extracting only file filesCopied.tmp to validate whether the correct zip file is selected or not
            copiedFilesEntry.Extract(tempoutputDirectory, ExtractExistingFileAction.OverwriteSilently);

            // Confirmation comes only after the archive has been opened and its map entry
            // extracted, so a wrong file is reported before the user is asked to overwrite data.
            if (!CustomMessageBox.Show(Resources.RestoreMessage, MessageBoxButton.YesNo, Resources.RestoreTitle, MessageBoxIcon.Warning))
            {
                this.ErrorMessage = "Restore process is cancelled by the user";
                BackupRestoreLogger.Instance.Log(this.ErrorMessage, string.Empty, ReportLevelType.Warning);
                BackupAndRestoreCommunicator.NotifyColleagues(MediatorMessage.ProcessComplete, false);
                return;
            }

            // Hooked before extraction starts so each extracted entry reports progress and a
            // cancellation is noticed between entries.
            this.zipFile.ExtractProgress += this.ExtractProgressEventHandler;

            // The total includes every entry in the archive, the map entry among them, so one
            // UpdateCount per extracted entry can reach it.
            BackupAndRestoreCommunicator.NotifyColleagues(MediatorMessage.TotalCount, this.zipFile.Count);

            // Extraction and copying run off the calling thread; their outcome is reported only
            // through ProcessComplete, and ErrorMessage is set on failure.
            Thread zipExtractionThread = new Thread(() => this.ExtractToTempDir(tempoutputDirectory, this.zipFile));
            zipExtractionThread.Start();
        }

        /// <summary>
        /// The cancel export or import.
        /// </summary>
        public void CancelExportorImport()
        {
            // Only raises the flag; the running save or extraction stops when its next progress
            // event sees it.
            this.isCancelled = true;
        }

        /// <summary>
        /// To check this state of disposed flag
        /// </summary>
        /// <returns>
        /// Whether the object is disposed or not
        /// </returns>
        public bool IsDisposed()
        {
            return this.disposed;
        }

        #endregion

        #region Private Methods

        #region IDisposable implementation

        public void Dispose()
        {
            // call derived class dispose here
            this.Dispose(true);
            // The cleanup is already done, so the finalizer does not need to run.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The dispose.
        /// </summary>
        /// <param name="disposing">
        /// The disposing.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls do nothing after the first.
            if (this.disposed)
            {
                return;
            }

            // Stop the thread
            this.isCancelled = true;
           
            // The writer is normally already closed by SaveZipFile; this covers an exception
            // raised while it was still writing.
            if (this.filesWriter != null)
            {
                this.filesWriter.Close();
            }

            if (this.zipFile != null)
            {
                this.zipFile.Dispose();
            }

            this.disposed = true;
        }
        #endregion IDisposable implementation

        /// <summary>
        /// Returns path validity
        /// </summary>
        /// <param name="path">full path is an input</param>
        /// <returns>True if the path is valid else returns false</returns>
        private static bool IsValidPath(string path)
        {
            bool isValidPath = false;
            try
            {
                // Paths starting with two backslashes, "http" or "Qeep" are rejected outright; any
                // other path is accepted only if its drive is not a network drive.
                if (!path.StartsWith("\\\\", StringComparison.OrdinalIgnoreCase) && !path.StartsWith("http", StringComparison.OrdinalIgnoreCase) && !path.StartsWith("Qeep", StringComparison.OrdinalIgnoreCase))
                {
                    // A relative path has an empty root, which DriveInfo rejects with an
                    // exception; the catch then logs it and returns false.
                    DriveInfo drive = new DriveInfo(Path.GetPathRoot(path));
                    isValidPath = !(drive.DriveType == DriveType.Network);
                }
            }
            catch (Exception exception)
            {
                BackupRestoreLogger.Instance.Log("Exception in checking for the path " + path, exception, ReportLevelType.Error);
                isValidPath = false;
            }

            return isValidPath;
        }

        /// <summary>
        /// Checks whether a relative path resolves to a location inside the given directory
        /// </summary>
        /// <param name="baseDirectory">The directory the path must stay in</param>
        /// <param name="relativePath">The path relative to the directory, or a full path</param>
        /// <returns>True if the resolved path is inside the directory else returns false</returns>
        private static bool IsWithinDirectory(string baseDirectory, string relativePath)
        {
            // The trailing separator stops a sibling from matching by prefix: with base C:\Temp\X,
            // the path C:\Temp\XY\a is refused because it does not start with C:\Temp\X\.
            string basePath = Path.GetFullPath(baseDirectory).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // When relativePath is already absolute, Path.Combine returns it unchanged, so full
            // paths are checked as they stand; ".." segments are resolved by GetFullPath before
            // the comparison.
            string fullPath = Path.GetFullPath(Path.Combine(baseDirectory, relativePath));
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Checks whether a backup entry is restored where its part of the backup belongs: the preferences file, the
        /// stores database and the index and filing cache folders stay inside their own folders, and a collection,
        /// which the user keeps in any local folder, is restored only as a collection file
        /// </summary>
        /// <param name="backupFileZip">The entry's name in the backup, under the folder of its part</param>
        /// <param name="location">The location the entry is restored to</param>
        /// <returns>True if the location belongs to the entry's part else returns false</returns>
        private bool IsLocationOfEntry(string backupFileZip, string location)
        {
            string fullPath = Path.GetFullPath(location);
            // The first segment of the entry name picks the part, so
            // "Collections\<guid>.mmcollection" yields "Collections" and
            // "UserPreferenceFile\<guid>.cfg" yields "UserPreferenceFile".
            switch (backupFileZip.Split('\\', '/')[0])
            {
                case "Collections":
                    // A collection can live in any local folder, so only its extension is checked,
                    // not its directory.
                    return Path.GetExtension(fullPath).Equals(".mmcollection", StringComparison.OrdinalIgnoreCase);
                case "UserPreferenceFile":
                    return IsWithinDirectory(Path.Combine(this.applicationDataPath, "Pellenex", "ValvaRo"), fullPath);
                case "StoresDatabase":
                    return IsWithinDirectory(Path.GetDirectoryName(Stores.DatabasePath), fullPath);
                case "SearchIndex":
                case "FilingCache":
                    return IsWithinDirectory(Path.Combine(this.localApplicationDataPath, "Pellenex", "ValvaRo"), fullPath);
                // Any other first segment, including an entry at the archive root, is not a
                // restorable part and is refused.
                default:
                    return false;
            }
        }

        /// <summary>
        /// The extract progress event handler.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void ExtractProgressEventHandler(object sender, ExtractProgressEventArgs e)
        {
            // Cancelling here stops ExtractAll; ProcessComplete false is sent from this handler
            // rather than from the worker thread.
            if (this.isCancelled)
            {
                e.Cancel = true;
                this.ErrorMessage = "Restore process is cancelled by the user";
                BackupRestoreLogger.Instance.Log(this.ErrorMessage, string.Empty, ReportLevelType.Warning);
                BackupAndRestoreCommunicator.NotifyColleagues(MediatorMessage.ProcessComplete, false);
                return;
            }

            // One UpdateCount per extracted entry, matching the TotalCount sent from Import.
            if (e.EventType == ZipProgressEventType.Extracting_AfterExtractEntry)
            {
                BackupAndRestoreCommunicator.NotifyColleagues(MediatorMessage.UpdateCount, null);
            }
            else if (e.EventType == ZipProgressEventType.Extracting_AfterExtractAll)
            {
                BackupRestoreLogger.Instance.Log("Backup data is extracted to temporary location", string.Empty, ReportLevelType.Info);
            }
        }

        /// <summary>
        /// Extracting the .zip file from temporary directory to actual location
        /// </summary>
        /// <param name="tempoutputDirectory">
        /// temporary output directory
        /// </param>
        private void CopyfromTempDirToActualLocation(string tempoutputDirectory)
        {
            // Reads the map extracted from the archive; each line is
            // "tokenizedSourcePath?entryName", for example
            // "*%appdata%*\Pellenex\ValvaRo\EmailFiling.cfg?UserPreferenceFile\<guid>.cfg".
            foreach (string eachLine in File.ReadAllLines(tempoutputDirectory + "\\" + this.copiedfilesLog))
            {
                string[] tempMap = eachLine.Split('?');

                // A line that does not split into exactly two parts on '?' is logged and skipped,
                // and the remaining lines are still processed.
                if (tempMap.Count() != 2)
                {
                    BackupRestoreLogger.Instance.Log(string.Format("File {0} cannot be imported", tempMap), string.Empty, ReportLevelType.Warning);

                    continue;
                }

                BackupRestoreLogger.Instance.Log(string.Format("Extracting {0} into the actual directory", tempMap[0]), string.Empty, ReportLevelType.Info);

                string actualFileLocation = tempMap[0];
                // Turns the tokens back into this machine's roaming or local application data
                // folders, so a backup restores under the current user's profile.
                string actualLocationinLocalDrive = this.ReplaceBackLocalAndRoamingPath(actualFileLocation);
                string backupFileZip = tempMap[1];
                // The entry name must stay inside the temporary folder and the target must belong
                // to the entry's part; a line failing either check is logged and skipped.
                if (!IsWithinDirectory(tempoutputDirectory, backupFileZip) || !this.IsLocationOfEntry(backupFileZip, actualLocationinLocalDrive))
                {
                    BackupRestoreLogger.Instance.Log(string.Format("File {0} cannot be imported", backupFileZip), string.Empty, ReportLevelType.Warning);

                    continue;
                }

                string backupFileLocation = tempoutputDirectory + "\\" + backupFileZip;
                // For a file this is its parent folder, which has to exist before the copy or
                // move.
                string directoryToCreate = Path.GetDirectoryName(actualLocationinLocalDrive);

                // check if the backup file is a file or folder
                if (File.Exists(backupFileLocation))
                {
                    // if the directory exist then add the file
                    if (this.CheckAndCreateDirectoryRecursive(directoryToCreate))
                    {
                        // if the file exist then overwrite the file
                        if (File.Exists(actualLocationinLocalDrive))
                        {
                            // Clears attributes such as read-only so that the overwriting copy can
                            // succeed.
                            File.SetAttributes(actualLocationinLocalDrive, FileAttributes.Normal);

                            File.Copy(backupFileLocation, actualLocationinLocalDrive, true);
                        }
                        else
                        {
                            // if file doesn't exist at the location then just move it to the new location
                            File.Move(backupFileLocation, actualLocationinLocalDrive);
                        }
                    }
                }
                else if (Directory.Exists(backupFileLocation))
                {
                    // if the directory exist then add the all the files
                    if (this.CheckAndCreateDirectoryRecursive(actualLocationinLocalDrive))
                    {
                        // CheckAndCreateDirectoryRecursive has just created the target if it was
                        // missing, so this move always has a source; the current folder is renamed
                        // with the timestamp suffix, the extracted folder takes its place, and the
                        // renamed one is deleted.
                        Directory.Move(actualLocationinLocalDrive, actualLocationinLocalDrive + this.dateTimeNowstring);
                        Directory.Move(backupFileLocation, actualLocationinLocalDrive);

                        // remove new folder name
                        this.DeleteFileOrDirectoryRecursive(actualLocationinLocalDrive + this.dateTimeNowstring);
                    }
                }
            }

            // Reached after every line has been handled, including lines that were skipped or
            // whose target folder could not be created.
            BackupRestoreLogger.Instance.Log("Backup data is copied from temporary location to actual location", string.Empty, ReportLevelType.Info);
        }

        /// <summary>
        /// Extracting the .zip file into temporary location
        /// </summary>
        /// <param name="tempoutputDirectory">
        /// temporary output directory
        /// </param>
        /// <param name="zip">
        /// The zip file to extract
        /// </param>
        private void ExtractToTempDir(string tempoutputDirectory, ZipFile zip)
        {
            // Runs on the worker thread started by Import.
            BackupRestoreLogger.Instance.Profile();
            try
            {
                // Every entry name is checked before anything is extracted, so one entry resolving
                // outside the temporary folder aborts the whole extraction through the catch
                // below.
                foreach (ZipEntry entry in zip)
                {
                    if (!IsWithinDirectory(tempoutputDirectory, entry.FileName))
                    {
                        throw new InvalidDataException(string.Format("Zip entry {0} is not in the required format", entry.FileName));
                    }
                }

                // overwrites file if already exist
                zip.ExtractAll(tempoutputDirectory, ExtractExistingFileAction.OverwriteSilently);

                BackupRestoreLogger.Instance.Log(
                    "Valvaro data is extracted to the temporary directory",
                    tempoutputDirectory,
                    ReportLevelType.Info);
                // Copying and cleanup continue on this worker thread; that method skips copying if
                // the flag was set.
                this.CopyToActualLocationAndDeleteTempDirectory();
            }
            catch (Exception exception)
            {
                // On any failure the partly extracted temporary folder is removed before the
                // failure is reported.
                this.DeleteTemporaryDirectory();
                BackupRestoreLogger.Instance.Log(exception.Message, exception, ReportLevelType.Error);
                this.ErrorMessage = exception.Message;
                BackupAndRestoreCommunicator.NotifyColleagues(MediatorMessage.ProcessComplete, false);
            }
        }

        /// <summary>
        /// To copy from temp dir to actual
        /// </summary>
        private void CopyToActualLocationAndDeleteTempDirectory()
        {
            BackupRestoreLogger.Instance.Profile();
            // Rebuilds the same folder name that Import used, from the same timestamp field.
            string tempoutputDirectory = this.localApplicationDataPath
                + "\\Temp\\";
            tempoutputDirectory = tempoutputDirectory + "MailMangerDataTemp" + this.dateTimeNowstring;

            // After a cancellation nothing is copied, but the temporary folder is still deleted.
            if (!this.isCancelled)
            {
                this.CopyfromTempDirToActualLocation(tempoutputDirectory);
            }

            // Deleting Temp location data
            this.DeleteFileOrDirectoryRecursive(tempoutputDirectory);
            // Completion reports success unless the cancel flag is set at this point.
            BackupRestoreLogger.Instance.Log("Temporary directory data is deleted", string.Empty, ReportLevelType.Info);

            // Import process is done.
            BackupAndRestoreCommunicator.NotifyColleagues(MediatorMessage.ProcessComplete, !this.isCancelled);
        }

        /// <summary>
        /// Delete the temporary directory
        /// </summary>
        private void DeleteTemporaryDirectory()
        {
            string tempoutputDirectory = this.localApplicationDataPath + "\\Temp\\";
            tempoutputDirectory = tempoutputDirectory + "MailMangerDataTemp" + this.dateTimeNowstring;
            // The folder may not exist if the failure happened before extraction created it.
            if (Directory.Exists(tempoutputDirectory))
            {
                this.DeleteFileOrDirectoryRecursive(tempoutputDirectory);
            }
        }

        /// <summary>
        /// The save zip file.
        /// </summary>
        private void SaveZipFile()
        {
            BackupRestoreLogger.Instance.Profile();
            try
            {
                // Makes sure the Temp folder exists before the map file is created in it.
                Directory.CreateDirectory(this.localApplicationDataPath + "\\Temp");
                this.filesWriter = File.CreateText(this.tempCopiedfilesLogPath);
                // Writes one line per recorded item; an empty map produces an empty file.
                foreach (string eachLine in this.copiedFilesMap)
                {
                    this.filesWriter.WriteLine(eachLine);
                }

                // Closed here so SaveAsZipFile can add the file to the archive on the other
                // thread.
                this.filesWriter.Close();
                BackupAndRestoreCommunicator.NotifyColleagues(MediatorMessage.TotalCount, this.zipFile.Count);
                // The save runs on this new thread while the caller returns; failures from this
                // point on are reported through ProcessComplete, not thrown.
                Thread saveAsZipThread = new Thread(() => this.SaveAsZipFile());
                saveAsZipThread.Start();
            }
            catch (Exception exception)
            {
                // A failure before the thread starts removes the partial map file, logs the error
                // and rethrows it to the caller of Export.
                if (File.Exists(this.tempCopiedfilesLogPath))
                {
                    File.Delete(this.tempCopiedfilesLogPath);
                }

                BackupRestoreLogger.Instance.Log(exception.Message, exception, ReportLevelType.Error);
                throw;
            }
        }

        /// <summary>
        /// The save as zip file.
        /// </summary>
        private void SaveAsZipFile()
        {
            bool isErrorOccurred = false;
            try
            {
                // The empty directory path places the map at the archive root under its own name,
                // where Import looks it up.
                this.zipFile.AddFile(this.tempCopiedfilesLogPath, string.Empty);

                // Hooked just before Save so each written entry reports progress and a
                // cancellation is seen between entries.
                this.zipFile.SaveProgress += this.SaveProgressInBar;

                this.zipFile.Save(this.zipFilePath);
            }
            catch (Exception exception)
            {
                // A failed save reports failure and deletes any partly written archive.
                isErrorOccurred = true;
                this.ErrorMessage = exception.Message;
                BackupRestoreLogger.Instance.Log(exception.Message, exception, ReportLevelType.Error);
                BackupAndRestoreCommunicator.NotifyColleagues(MediatorMessage.ProcessComplete, false);
                this.DeleteZipFileCreated();
            }
            finally
            {
                // The map file is only a staging copy and is removed whether the save succeeded,
                // failed or was cancelled.
                if (File.Exists(this.tempCopiedfilesLogPath))
                {
                    File.Delete(this.tempCopiedfilesLogPath);
                }

                // Validation runs only after a save that neither failed nor was cancelled; a
                // cancelled save has already been reported by SaveProgressInBar.
                if (!isErrorOccurred && !this.isCancelled)
                {
                    if (this.ValidateZipFile())
                    {
                        BackupRestoreLogger.Instance.Log(
                            "Backup data created is successfully validated",
                            string.Empty,
                            ReportLevelType.Info);
                        BackupAndRestoreCommunicator.NotifyColleagues(MediatorMessage.ProcessComplete, true);
                    }
                    else
                    {
                        this.ErrorMessage = "Error in validating the created zip file.";
                        BackupAndRestoreCommunicator.NotifyColleagues(MediatorMessage.ProcessComplete, false);
                        // An archive that fails validation is reported as failed and then deleted.
                        this.DeleteZipFileCreated();
                    }
                }
            }
        }

        /// <summary>
        /// The save progress in bar.
        /// </summary>
        /// <param name="sender">
        /// sender is a object
        /// </param>
        /// <param name="e">
        /// e is save progess event
        /// </param>
        private void SaveProgressInBar(object sender, SaveProgressEventArgs e)
        {
            // Cancelling stops Zip.Save; ProcessComplete false is sent from this handler.
            if (this.isCancelled)
            {
                e.Cancel = true;
                this.ErrorMessage = "Backup process is cancelled by the user";
                BackupRestoreLogger.Instance.Log(this.ErrorMessage, string.Empty, ReportLevelType.Warning);
                BackupAndRestoreCommunicator.NotifyColleagues(MediatorMessage.ProcessComplete, false);
                return;
            }

            // One UpdateCount before each entry is written.
            if (e.EventType == ZipProgressEventType.Saving_BeforeWriteEntry)
            {
                BackupAndRestoreCommunicator.NotifyColleagues(MediatorMessage.UpdateCount, null);
            }
            else if (e.EventType == ZipProgressEventType.Saving_Completed)
            {
                BackupRestoreLogger.Instance.Log("Backup data is successfully created", string.Empty, ReportLevelType.Info);
            }
        }

        /// <summary>
        /// Validate the zip file created with the files that are copied.
        /// </summary>
        private bool ValidateZipFile()
        {
            BackupRestoreLogger.Instance.Log("Validating the zip file", string.Empty, ReportLevelType.Info);
            // Starts true, and becomes false on the first missing entry, file-count mismatch,
            // unreadable archive or exception.
            bool result = true;
            ZipFile validateZipFile = null;
            try
            {
                // Check for a valid zip file
                if (ZipFile.IsZipFile(this.zipFilePath))
                {
                    validateZipFile = ZipFile.Read(this.zipFilePath);
                    // Each map line is checked against the saved archive by its entry name; the
                    // loop stops at the first problem.
                    foreach (string eachLine in this.copiedFilesMap)
                    {
                        string[] tempMap = eachLine.Split('?');
                        string sourceFileLocation = tempMap[0];
                        string backupFileZip = tempMap[1];
                        BackupRestoreLogger.Instance.Log("Validating data of the entry", sourceFileLocation, ReportLevelType.Info);
                        ZipEntry fileEntry = validateZipFile[backupFileZip];

                        // Check whether the entry exists
                        if (fileEntry == null)
                        {
                            BackupRestoreLogger.Instance.Log(
                                "Could not find the file in the created zip file",
                                backupFileZip,
                                ReportLevelType.Error);
                            result = false;
                            break;
                        }

                        // For a folder entry, the number of non-directory entries under its name
                        // must equal the file count taken from disk when the folder was added.
                        if (fileEntry.IsDirectory)
                        {
                            int fileCountInLocal = this.fileCountInFolder[backupFileZip];
                            // Counts the files in the archive whose names begin with the folder's
                            // entry name.
                            int fileCountInZip = validateZipFile.SelectEntries(backupFileZip + "*")
                                .Count(entry => !entry.IsDirectory);
                            if (fileCountInLocal != fileCountInZip)
                            {
                                BackupRestoreLogger.Instance.Log(
                                    "Number of files in the folder do not match",
                                    backupFileZip,
                                    ReportLevelType.Error);
                                result = false;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    BackupRestoreLogger.Instance.Log(
                        "The backup zip file created is not a valid zip file, indicating a corrupt file",
                        string.Empty,
                        ReportLevelType.Error);
                    result = false;
                }
            }
            catch (Exception exception)
            {
                BackupRestoreLogger.Instance.Log(
                    "Unhandled exception during validating the created zip file",
                    exception,
                    ReportLevelType.Error);
                result = false;
            }
            finally
            {
                // dispose the zip file to avoid file being in use
                if (validateZipFile != null)
                {
                    // Releases the archive so the file is not left open after validation.
                    validateZipFile.Dispose();
                }
            }

            return result;
        }

        /// <summary>
        /// Deletes the zip file created
        /// </summary>
        private void DeleteZipFileCreated()
        {
            // Does nothing when no archive was written, and clears attributes so a read-only
            // archive can still be deleted.
            if (File.Exists(this.zipFilePath))
            {
                BackupRestoreLogger.Instance.Log("Deleting zip file created", string.Empty, ReportLevelType.Info);
                File.SetAttributes(this.zipFilePath, FileAttributes.Normal);
                File.Delete(this.zipFilePath);
            }
        }

        /// <summary>
        /// The export email stores.
        /// </summary>
        private void ExportStoresDatabase()
        {
            BackupRestoreLogger.Instance.Profile();
            // The stores database is stored as a single file under StoresDatabase, which is also
            // where Restore requires it to return to.
            string path = Stores.DatabasePath;
            List<string> filePaths = new List<string> { path };
            this.AddIntoZipFile("StoresDatabase", filePaths);
        }

        /// <summary>
        /// The export local collections.
        /// </summary>
        private void ExportLocalCollections()
        {
            BackupRestoreLogger.Instance.Profile();
            // Only collection paths that pass IsValidPath are returned, so files on network drives
            // or UNC shares are left out of the backup.
            List<string> collectionPaths = this.GetLocalCollectionData();
            this.AddIntoZipFile("Collections", collectionPaths);
        }

        /// <summary>
        /// The export user preferences.
        /// </summary>
        private void ExportUserPreferences()
        {
            BackupRestoreLogger.Instance.Profile();
            // The preference file sits under the roaming application data folder, so its map line
            // carries the *%appdata%* token.
            string path = Path.Combine(this.applicationDataPath, "Pellenex", "ValvaRo", "EmailFiling.cfg");
            List<string> filePaths = new List<string> { path };
            this.AddIntoZipFile("UserPreferenceFile", filePaths);
        }

        /// <summary>
        /// The method to add folder into zip.
        /// </summary>
        /// <param name="folder">
        /// The folder.
        /// </param>
        /// <param name="listofFiles">
        /// The list of files.
        /// </param>
        private void AddIntoZipFile(string folder, IEnumerable<string> listofFiles)
        {
            foreach (string filepath in listofFiles)
            {
                BackupRestoreLogger.Instance.Log("Add file in zip: ", filepath, ReportLevelType.Info);

                // Check if the path exits
                if (!File.Exists(filepath))
                {
                    BackupRestoreLogger.Instance.Log(
                        string.Format("File {0} does not Exist.It can not be copied", filepath),
                        string.Empty,
                        ReportLevelType.Warning);
                    continue;
                }

                // Skips any path that already appears within a recorded map line.
                if (this.copiedFilesMap.Any(str => str.Contains(filepath)))
                {
                    continue;
                }

                try
                {
                    string extension = Path.GetExtension(filepath);
                    // A new GUID per file keeps entry names unique, so two collections with the
                    // same file name in different folders cannot collide in the archive; for
                    // example a file ending in ".mmcollection" becomes
                    // "Collections\<guid>.mmcollection".
                    string targetFileName = folder + "\\" + Guid.NewGuid().ToString() + extension;
                    fileCounter++;
                    ZipEntry entry = this.zipFile.AddFile(filepath, folder);
                    // Renames the entry after adding it, so the archive holds the GUID name
                    // instead of the original file name.
                    entry.FileName = targetFileName;
                    string replaceLocalandRoamingPath = this.ReplaceLocalAndRoamingPath(filepath);
                    // Records the tokenized source path against the entry name, which is all
                    // Import needs to find the file and send it back.
                    this.copiedFilesMap.Add(replaceLocalandRoamingPath + "?" + targetFileName);
                    BackupRestoreLogger.Instance.Log("File name in zip: ", targetFileName, ReportLevelType.Info);
                }
                catch (Exception exception)
                {
                    BackupRestoreLogger.Instance.Log(exception.Message, exception, ReportLevelType.Error);
                    // Rethrown so the failure reaches Export's caller after being logged.
                    throw;
                }
            }
        }

        /// <summary>
        /// The method to get Local Collection Data.
        /// </summary>
        /// <returns>
        /// The System.Collections.Generic.List`1[T -&gt; System.String].
        /// </returns>
        private List<string> GetLocalCollectionData()
        {
            BackupRestoreLogger.Instance.Log("Retrieving the local collection data", string.Empty, ReportLevelType.Info);
            List<string> localFolderPaths = new List<string>();
            // Reads each stored collection path from the Collections table of the stores database.
            string command = "SELECT path FROM Collections;";
            string databasepath = Stores.DatabasePath;
            string connString = string.Format(CultureInfo.InvariantCulture, "Data Source={0}", databasepath);

            try
            {
                using (SQLiteConnection connection = new SQLiteConnection(connString))
                {
                    SQLiteCommand cmd = new SQLiteCommand(command, connection);
                    connection.Open();
                    SQLiteDataReader sqlReader = cmd.ExecuteReader();

                    while (sqlReader.Read())
                    {
                        string filepath = sqlReader.GetString(0);
                        // A path refused by IsValidPath is only logged, and the rest of the rows
                        // are still read.
                        if (IsValidPath(filepath))
                        {
                            localFolderPaths.Add(filepath);
                        }
                        else
                        {
                            BackupRestoreLogger.Instance.Log("skipping the collection file", filepath, ReportLevelType.Info);
                        }
                    }

                    sqlReader.Close();
                }
            }
            catch (Exception exception)
            {
                BackupRestoreLogger.Instance.Log(exception.Message, exception, ReportLevelType.Error);
                // Any database error is logged and rethrown, so Export stops before the archive is
                // saved.
                throw;
            }

            return localFolderPaths;
        }

        /// <summary>
        /// The check and create directory recursive.
        /// </summary>
        /// <param name="directoryName">
        /// The directory name.
        /// </param>
        /// <returns>
        /// The System.Boolean.
        /// </returns>
        private bool CheckAndCreateDirectoryRecursive(string directoryName)
        {
            // An empty or refused path, such as one on a network drive, reports false, and nothing
            // is created.
            if ((directoryName.Length == 0) || !IsValidPath(directoryName))
            {
                return false; // The path is empty
            }

            if (Directory.Exists(directoryName))
            {
                return true;
            }

            // Stops the recursion at a drive root that does not exist, so nothing is created on a
            // missing drive.
            if (Path.GetPathRoot(directoryName) == directoryName)
            {
                return false;
            }

            string parentDirectory = Path.GetDirectoryName(directoryName);
            // Walks up until a folder exists, then creates each missing level on the way back; for
            // C:\A\B with only C:\ present, C:\A is created first and C:\A\B after it.
            bool isParentExists = this.CheckAndCreateDirectoryRecursive(parentDirectory);
            if (isParentExists)
            {
                Directory.CreateDirectory(directoryName);
            }

            return isParentExists;
        }

        /// <summary>
        /// Deletes files and folders recursively
        /// </summary>
        /// <param name="path">
        /// The path is a input where it contains full directory of a certain file or folder
        /// </param>
        private void DeleteFileOrDirectoryRecursive(string path)
        {
            // Clears attributes first so that read-only files can be deleted.
            if (File.Exists(path))
            {
                File.SetAttributes(path, FileAttributes.Normal);

                File.Delete(path);
            }
            else if (Directory.Exists(path))
            {
                // The list is taken before any deletion, so entries already removed with an
                // earlier subfolder fail both existence checks and are skipped.
                foreach (string fileOrDirectory in Directory.GetFileSystemEntries(path, "*", SearchOption.AllDirectories))
                {
                    this.DeleteFileOrDirectoryRecursive(fileOrDirectory);
                }

                // Clears the folder's own attributes before the final recursive delete.
                File.SetAttributes(path, FileAttributes.Normal);

                Directory.Delete(path, true);
            }
        }

        /// <summary>
        /// The export search index.
        /// </summary>
        private void ExportSearchIndex()
        {
            BackupRestoreLogger.Instance.Profile();
            IEnumerable<string> indexfolderPaths = Directory.EnumerateDirectories(
                this.localApplicationDataPath + "\\Pellenex\\ValvaRo",
                "Index");

            // Stores each matching folder under SearchIndex, where IsLocationOfEntry later expects
            // it to be restored inside the local application data folder.
            this.AddfolderIntoZipFile("SearchIndex", indexfolderPaths);
        }

        /// <summary>
        /// The export filing cache.
        /// </summary>
        private void ExportFilingCache()
        {
            BackupRestoreLogger.Instance.Profile();
            IEnumerable<string> filingCachefolderPaths = Directory.EnumerateDirectories(
                this.localApplicationDataPath + "\\Pellenex\\ValvaRo",
                "FilingCache");

            // Stores each matching folder under FilingCache, restored under the same rule as
            // SearchIndex.
            this.AddfolderIntoZipFile("FilingCache", filingCachefolderPaths);
        }

        /// <summary>
        /// The AddfolderIntoZipFile method.
        /// </summary>
        /// <param name="folder">
        /// The folder.
        /// </param>
        /// <param name="listofFolders">
        /// The listof folders.
        /// </param>
        private void AddfolderIntoZipFile(string folder, IEnumerable<string> listofFolders)
        {
            foreach (string folderpath in listofFolders)
            {
                BackupRestoreLogger.Instance.Log("Add folder in zip: ", folderpath, ReportLevelType.Info);

                // Folder path is local to numbered folder
                string localFolderPath = folder;

                // Check if the path exits
                if (!Directory.Exists(folderpath))
                {
                    BackupRestoreLogger.Instance.Log(
                        string.Format("Directory {0} does not Exist.It can not be copied", folderpath),
                        string.Empty,
                        ReportLevelType.Warning);
                    continue;
                }

                // Skips a folder that already appears within a recorded map line.
                if (this.copiedFilesMap.Any(str => str.Contains(folderpath)))
                {
                    BackupRestoreLogger.Instance.Log(
                        string.Format("Directory {0} is already copied. Skipping now", folderpath),
                        string.Empty,
                        ReportLevelType.Info);
                    continue;
                }

                try
                {
                    // The entry keeps the folder's own name, so for example a folder named Index
                    // becomes "SearchIndex\Index".
                    localFolderPath += "\\" + Path.GetFileName(folderpath);
                    ZipEntry zEntry = this.zipFile.AddDirectory(folderpath, localFolderPath);
                    string replaceLocalandRoamingPath = this.ReplaceLocalAndRoamingPath(folderpath);
                    this.copiedFilesMap.Add(replaceLocalandRoamingPath + "?" + zEntry.FileName);
                    int count = this.GetFileCount(folderpath);
                    // The disk file count is stored under the entry's name, which is the key
                    // ValidateZipFile looks up for folder entries.
                    this.fileCountInFolder.Add(zEntry.FileName, count);
                    BackupRestoreLogger.Instance.Log("Number of files in folder: " + zEntry.FileName, count.ToString(), ReportLevelType.Info);
                }
                catch (Exception exception)
                {
                    BackupRestoreLogger.Instance.Log(exception.Message, exception, ReportLevelType.Error);
                    throw;
                }
            }
        }

        /// <summary>
        /// Replaces the string %appdata% and %localappdata% with the original system path when taking a backup
        /// </summary>
        /// <param name="path">
        /// Actual string with appdata and localappdata
        /// </param>
        /// <returns>
        /// Replaces the string with a special reference character so that it can be easily replaced on importing
        /// </returns>
        private string ReplaceLocalAndRoamingPath(string path)
        {
            // The roaming folder is tested first; a matching prefix is replaced with *%appdata%*
            // so the map stays usable when the backup is restored under another profile.
            if (path.StartsWith(this.applicationDataPath))
            {
                return path.Replace(this.applicationDataPath, "*%appdata%*");
            }

            if (path.StartsWith(this.localApplicationDataPath))
            {
                // A path under the local application data folder gets the *%localappdata%* token
                // instead.
                return path.Replace(this.localApplicationDataPath, "*%localappdata%*");
            }

            // Paths outside both folders, such as collections kept elsewhere, are stored unchanged
            // and restored to the same absolute path.
            return path;
        }

        /// <summary>
        /// Reverse of ReplaceLocalAndRoamingPath
        /// </summary>
        /// <param name="path">
        /// Special character based string
        /// </param>
        /// <returns>
        /// Actual system path which can now be used to copy files
        /// </returns>
        private string ReplaceBackLocalAndRoamingPath(string path)
        {
            // Mirrors ReplaceLocalAndRoamingPath, swapping each token for this machine's folder.
            if (path.StartsWith("*%appdata%*"))
            {
                return path.Replace("*%appdata%*", this.applicationDataPath);
            }

            if (path.StartsWith("*%localappdata%*"))
            {
                return path.Replace("*%localappdata%*", this.localApplicationDataPath);
            }

            return path;
        }

        /// <summary>
        /// The GetFileCount method.
        /// </summary>
        /// <param name="folderPath">
        /// The folder path.
        /// </param>
        /// <returns>
        /// The System.Int32.
        /// </returns>
        private int GetFileCount(string folderPath)
        {
            DirectoryInfo dInfo = new DirectoryInfo(folderPath);
            // Counts files in all subfolders, but not the folders themselves, matching how
            // ValidateZipFile counts only non-directory entries.
            return dInfo.EnumerateFiles("*", SearchOption.AllDirectories).Count();
        }

        private delegate void ExtractEntryProgress(ExtractProgressEventArgs e);

        private delegate void SaveEntryProgress(SaveProgressEventArgs e);

        #endregion
    }
}
