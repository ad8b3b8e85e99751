using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Office.Interop.Outlook;
using Microsoft.WindowsAPICodePack.Dialogs;
using Pellenex.ValvaRo.Workflow;
using Pellenex.Wpf;

namespace ValvaRo.BatchPstFiling
{
    /// <summary>
    /// Files the messages of PST archives into a folder or a filing location. The source is one PST
    /// file, a folder of PST files, or a CSV file whose rows give PST files (or folders of them) and
    /// the destination for each. Every archive is opened in Outlook, its mail folders are read into
    /// <see cref="FolderData"/>, and the messages are filed on a background task into the
    /// destination, under the archive's name and its folder tree. The log shows each message.
    /// </summary>
    public class BatchPstFilingViewModel : BindableObject, IDisposable
    {
        private const string Placeholder = "Enter path";

        /// <summary>
        /// The source types in the order of the window's type list.
        /// </summary>
        private static readonly string[] SourceTypes = { "Single PST file", "Folder of PST files", "CSV file" };

        private readonly Dispatcher dispatcher;
        private string pstFilePathText = Placeholder;
        private string pstFolderPathText = Placeholder;
        private string csvFilePathText = Placeholder;
        private string fullDestinationFolderPath = Placeholder;
        private bool isEditable = true;
        private int selectedTypeIndex;

        /// <summary>
        /// Whether the log shows; held as a flag so the model needs no WPF type until it is bound.
        /// </summary>
        private bool isProgressInformationVisible;
        private volatile bool cancelled;
        private Task filing;

        public BatchPstFilingViewModel(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
            this.Log = new Logger();
        }

        public Logger Log { get; }

        public string PstFilePathText
        {
            get { return this.pstFilePathText; }
            set { this.pstFilePathText = value; RaisePropertyChanged("PstFilePathText"); }
        }

        public string PstFolderPathText
        {
            get { return this.pstFolderPathText; }
            set { this.pstFolderPathText = value; RaisePropertyChanged("PstFolderPathText"); }
        }

        public string CsvFilePathText
        {
            get { return this.csvFilePathText; }
            set { this.csvFilePathText = value; RaisePropertyChanged("CsvFilePathText"); }
        }

        /// <summary>
        /// A folder, or a location as "Protocol:path".
        /// </summary>
        public string FullDestinationFolderPath
        {
            get { return this.fullDestinationFolderPath; }
            set { this.fullDestinationFolderPath = value; RaisePropertyChanged("FullDestinationFolderPath"); }
        }

        public bool IsEditable
        {
            get { return this.isEditable; }
            set { this.isEditable = value; RaisePropertyChanged("IsEditable"); }
        }

        /// <summary>
        /// 0 a single PST file, 1 a folder of PST files, 2 a CSV file.
        /// </summary>
        public int SelectedTypeIndex
        {
            get { return this.selectedTypeIndex; }
            set { this.selectedTypeIndex = value; RaisePropertyChanged("SelectedTypeIndex"); }
        }

        public Visibility IsProgressInformationVisibility
        {
            get { return this.isProgressInformationVisible ? Visibility.Visible : Visibility.Collapsed; }
            set { this.isProgressInformationVisible = value == Visibility.Visible; RaisePropertyChanged("IsProgressInformationVisibility"); }
        }

        public void SelectPstFile()
        {
            string file = PickFile("Outlook data files (*.pst)|*.pst");
            if (file != null)
            {
                this.PstFilePathText = file;
            }
        }

        public void SelectCsvFile()
        {
            string file = PickFile("CSV files (*.csv)|*.csv");
            if (file != null)
            {
                this.CsvFilePathText = file;
            }
        }

        public void SelectPstFolder(Window owner)
        {
            string folder = PickFolder(owner);
            if (folder != null)
            {
                this.PstFolderPathText = folder;
            }
        }

        public void BrowseFolder(Window owner)
        {
            string folder = PickFolder(owner);
            if (folder != null)
            {
                this.FullDestinationFolderPath = folder;
            }
        }

        /// <summary>
        /// Picks a filing location; a File location is its folder, any other "Protocol:folder".
        /// </summary>
        public void BrowseLocation()
        {
            var locations = new FilingLocationWindow(LocationsMode.BatchFiling);
            if (locations.ShowDialog().GetValueOrDefault())
            {
                this.FullDestinationFolderPath = (locations.Selected.Protocol == ProtocolTypes.File.ToString())
                    ? locations.Selected.FolderName
                    : locations.Selected.Protocol + ":" + locations.Selected.FolderName;
            }
        }

        public bool IsDestinationProtocolValid()
        {
            if (!string.IsNullOrEmpty(Utilities.SetProtocolAndFolderPath(this.FullDestinationFolderPath).Item1))
            {
                return true;
            }

            Pellenex.UserInterface.CustomMessageBox.Show("ValvaRo", "The destination is neither a folder nor a filing location.", "Choose a folder or a location to file to.");
            return false;
        }

        /// <summary>
        /// A File destination must be a folder that exists; any other names its folder.
        /// </summary>
        public bool IsDestinationFolderPathValid()
        {
            var destination = Utilities.SetProtocolAndFolderPath(this.FullDestinationFolderPath);
            bool valid = destination.Item1 == ProtocolTypes.File.ToString()
                ? Directory.Exists(destination.Item2)
                : !string.IsNullOrWhiteSpace(destination.Item2);
            if (!valid)
            {
                Pellenex.UserInterface.CustomMessageBox.Show("ValvaRo", "The destination folder does not exist.", "Choose a folder or a location to file to.");
            }

            return valid;
        }

        /// <summary>
        /// Starts filing the chosen sources; a run in progress is left to finish.
        /// </summary>
        public void Start()
        {
            if (this.filing != null && !this.filing.IsCompleted)
            {
                return;
            }

            this.cancelled = false;
            this.isProgressInformationVisible = true;
            RaisePropertyChanged("IsProgressInformationVisibility");
            int type = this.SelectedTypeIndex;
            this.filing = Task.Run(() => this.File(type));
        }

        /// <summary>
        /// Stops a run after the message being filed.
        /// </summary>
        public void Dispose()
        {
            this.cancelled = true;
        }

        private static string PickFile(string filter)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog { Filter = filter, Multiselect = false };
            return dialog.ShowDialog().GetValueOrDefault() ? dialog.FileName : null;
        }

        private static string PickFolder(Window owner)
        {
            using (var dialog = new CommonOpenFileDialog())
            {
                dialog.IsFolderPicker = true;
                dialog.Multiselect = false;
                dialog.Title = "Select folder";
                var result = (owner != null) ? dialog.ShowDialog(owner) : dialog.ShowDialog();
                return result == CommonFileDialogResult.Ok ? dialog.FileName : null;
            }
        }

        /// <summary>
        /// The PST files to file, each with its destination.
        /// </summary>
        private List<Tuple<string, string>> GetSources(int type)
        {
            var sources = new List<Tuple<string, string>>();
            if (type == 0)
            {
                sources.Add(Tuple.Create(this.PstFilePathText, this.FullDestinationFolderPath));
            }
            else if (type == 1)
            {
                AddPstFiles(sources, this.PstFolderPathText, this.FullDestinationFolderPath);
            }
            else
            {
                // Each row is "PST files or folders, destination"; the first may be a header.
                string[] lines = System.IO.File.ReadAllLines(this.CsvFilePathText);
                for (int row = 0; row < lines.Length; row++)
                {
                    string[] columns = Utilities.ParseCsvLine(lines[row]);
                    if (row == 0 && Utilities.IsHeaderRow(columns))
                    {
                        continue;
                    }

                    if (columns.Length < 2)
                    {
                        this.Log.WriteLine(string.Format("Row {0} skipped: it needs the PST files and a destination", row + 1));
                        continue;
                    }

                    foreach (string path in Utilities.ConvertStringIntoList(columns[0]))
                    {
                        if (!Utilities.IsPath(path))
                        {
                            this.Log.WriteLine(string.Format("Row {0}: {1} not found", row + 1, path));
                        }
                        else if (Directory.Exists(path))
                        {
                            AddPstFiles(sources, path, columns[1]);
                        }
                        else
                        {
                            sources.Add(Tuple.Create(path, columns[1]));
                        }
                    }
                }
            }

            return sources;
        }

        private static void AddPstFiles(List<Tuple<string, string>> sources, string folder, string destination)
        {
            foreach (string pstFile in Directory.GetFiles(folder, "*.pst"))
            {
                sources.Add(Tuple.Create(pstFile, destination));
            }
        }

        private void File(int type)
        {
            var summary = new CachedFilingData
            {
                FilingType = SourceTypes[Math.Min(Math.Max(type, 0), 2)],
                CsvFileName = type == 2 ? Path.GetFileName(this.CsvFilePathText) : string.Empty,
                PstFileNames = new List<string>(),
                PstFolderNames = new List<string>(),
                DestinationFolderPaths = new List<string>()
            };
            this.Log.WriteLine("Batch PST filing started: " + DateTime.Now);
            try
            {
                this.FileSources(this.GetSources(type), summary);
            }
            catch (System.Exception ex)
            {
                // A source that cannot be read (a missing folder or CSV file) ends the run.
                this.Log.WriteLine("Error   : " + ex.Message);
            }

            this.Log.WriteLine("Summary");
            this.Log.WriteLine("Source type     : " + summary.FilingType);
            if (summary.CsvFileName.Length > 0)
            {
                this.Log.WriteLine("CSV file        : " + summary.CsvFileName);
            }

            this.Log.WriteLine("PST file(s)     : " + string.Join(", ", summary.PstFileNames));
            this.Log.WriteLine("PST folder(s)   : " + string.Join(", ", summary.PstFolderNames));
            this.Log.WriteLine("Destination(s)  : " + string.Join(", ", summary.DestinationFolderPaths));
            this.Log.WriteLine("Filed           : " + summary.NumberOfItemsFiled);
            this.Log.WriteLine("Skipped         : " + summary.NumberOfItemsSkipped);
            this.Log.WriteLine("Batch PST filing " + (this.cancelled ? "stopped" : "finished") + ": " + DateTime.Now);

            // The window's buttons ask again now that the log has content.
            this.dispatcher.BeginInvoke(new Action(() => CommandManager.InvalidateRequerySuggested()));
        }

        private void FileSources(List<Tuple<string, string>> sources, CachedFilingData summary)
        {
            NameSpace session = new Microsoft.Office.Interop.Outlook.Application().Session;
            foreach (var source in sources)
            {
                if (this.cancelled)
                {
                    break;
                }

                var destination = Utilities.SetProtocolAndFolderPath(source.Item2);
                if (string.IsNullOrEmpty(destination.Item1))
                {
                    this.Log.WriteLine("Not filed: " + source.Item1 + " (destination " + source.Item2 + " is neither a folder nor a location)");
                    continue;
                }

                if (!System.IO.File.Exists(source.Item1))
                {
                    this.Log.WriteLine("Not filed: " + source.Item1 + " (no such file)");
                    continue;
                }

                summary.PstFileNames.Add(Path.GetFileName(source.Item1));
                summary.DestinationFolderPaths.Add(source.Item2);
                foreach (FolderData folder in ReadPst(session, source.Item1, destination.Item1, destination.Item2))
                {
                    summary.PstFolderNames.Add(folder.PstFolderName);
                    this.FileFolder(session, folder, summary);
                }
            }
        }

        /// <summary>
        /// Opens the archive in Outlook and lists its folders that hold mail, each with the folder
        /// it files into: the destination, then the archive's name, then the folder's path in it.
        /// </summary>
        private static List<FolderData> ReadPst(NameSpace session, string pstFile, string protocol, string destinationFolder)
        {
            session.AddStore(pstFile);
            Store store = session.Stores.Cast<Store>().First(s => string.Equals(s.FilePath, pstFile, StringComparison.OrdinalIgnoreCase));
            var folders = new List<FolderData>();
            AddFolder(folders, store.GetRootFolder(), string.Empty, new FolderData
            {
                Protocol = protocol,
                PstFileName = Path.GetFileName(pstFile),
                StoreId = store.StoreID,
                DestinationFolder = Path.Combine(destinationFolder, Path.GetFileNameWithoutExtension(pstFile))
            });
            return folders;
        }

        private static void AddFolder(List<FolderData> folders, MAPIFolder folder, string path, FolderData archive)
        {
            List<string> messages = folder.Items.OfType<MailItem>().Select(mail => mail.EntryID).ToList();
            if (messages.Count > 0)
            {
                folders.Add(new FolderData
                {
                    Protocol = archive.Protocol,
                    PstFileName = archive.PstFileName,
                    PstFolderName = path,
                    StoreId = archive.StoreId,
                    FolderId = folder.EntryID,
                    MessageEntryIds = messages,
                    DestinationFolder = Path.Combine(archive.DestinationFolder, path)
                });
            }

            foreach (MAPIFolder subfolder in folder.Folders)
            {
                AddFolder(folders, subfolder, Path.Combine(path, subfolder.Name), archive);
            }
        }

        /// <summary>
        /// Saves each message of the folder as a message file in its destination folder. Only
        /// File destinations are written here; messages for other protocols are skipped.
        /// </summary>
        private void FileFolder(NameSpace session, FolderData folder, CachedFilingData summary)
        {
            foreach (string entryId in folder.MessageEntryIds)
            {
                if (this.cancelled)
                {
                    return;
                }

                var mail = (MailItem)session.GetItemFromID(entryId, folder.StoreId);
                if (folder.Protocol != ProtocolTypes.File.ToString())
                {
                    summary.NumberOfItemsSkipped++;
                    this.Log.WriteLine("Skipped : " + folder.PstFileName + " " + folder.PstFolderName + " \"" + mail.Subject + "\" (" + folder.Protocol + " locations are not filed from archives)");
                    continue;
                }

                try
                {
                    Directory.CreateDirectory(folder.DestinationFolder);
                    string fileName = MessageFileName(folder.DestinationFolder, mail.Subject);
                    mail.SaveAs(fileName, OlSaveAsType.olMSG);
                    summary.NumberOfItemsFiled++;
                    this.Log.WriteLine("Filed   : " + folder.PstFileName + " " + folder.PstFolderName + " \"" + mail.Subject + "\" to " + fileName);
                }
                catch (System.Exception ex)
                {
                    summary.NumberOfItemsSkipped++;
                    this.Log.WriteLine("Failed  : " + folder.PstFileName + " " + folder.PstFolderName + " \"" + mail.Subject + "\" (" + ex.Message + ")");
                }
            }
        }

        /// <summary>
        /// The subject as a file name in the folder ("Untitled" when empty), numbered when taken:
        /// "Budget.msg", "Budget (2).msg".
        /// </summary>
        private static string MessageFileName(string folder, string subject)
        {
            string name = new string((subject ?? string.Empty).Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c).ToArray()).Trim();
            if (name.Length == 0)
            {
                name = "Untitled";
            }

            string fileName = Path.Combine(folder, name + ".msg");
            for (int number = 2; System.IO.File.Exists(fileName); number++)
            {
                fileName = Path.Combine(folder, name + " (" + number + ").msg");
            }

            return fileName;
        }
    }
}
