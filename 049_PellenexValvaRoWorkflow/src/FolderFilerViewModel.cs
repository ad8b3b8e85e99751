namespace Pellenex.ValvaRo.Workflow
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Threading;
    using Common.Registry;
    using Microsoft.Office.Interop.Outlook;
    using Microsoft.Win32;
    using Pellenex.ValvaRo.Filing;
    using Pellenex.Wpf;

    /// <summary>
    /// The Folder Filer: files the messages of an Outlook folder (and its subfolders) to the root
    /// directory. A run first scans (counts) and then files on a worker thread; the Outlook thread is
    /// the window's dispatcher. The counts and the log are read by the window and the log summary.
    /// </summary>
    public sealed class FolderFilerViewModel : BindableObject, IDisposable
    {
        private readonly Dispatcher outlookThread;
        private readonly Folder folder;
        private readonly Logger log = new Logger("ValvaRo Folder Filer");
        private FolderProcessor processor;
        private FilingStatus filingStatus = FilingStatus.Idle;
        private string rootDirectory = string.Empty;
        private int numberOfItemsFound;
        private readonly List<Tuple<string, string>> filed = new List<Tuple<string, string>>();
        private readonly List<Tuple<string, string>> skipped = new List<Tuple<string, string>>();
        private readonly List<Tuple<string, string>> retries = new List<Tuple<string, string>>();
        private readonly List<Tuple<string, string, string>> errors = new List<Tuple<string, string, string>>();

        [CLSCompliant(false)]
        public FolderFilerViewModel(Dispatcher outlookThread, Folder folder)
        {
            this.outlookThread = outlookThread;
            this.folder = folder;
            this.FilingType = FolderFilingType.Copy;
            this.InputDescentType = FolderDescentType.FileCurrent;
            this.OutputDescentType = FolderDescentType.FileCurrent;
            this.RowDeleteType = RowDeleteType.MoveToDeletedItems;
            this.SourceFoldersList = new List<string>();
        }

        public string FolderName => this.folder.Name;

        public FolderFilingType FilingType { get; set; }

        public FolderDescentType InputDescentType { get; set; }

        public FolderDescentType OutputDescentType { get; set; }

        public RowDeleteType RowDeleteType { get; set; }

        public bool IsSelectedFilingCategory { get; set; }

        /// <summary>
        /// A file system folder, or "Protocol:folder" for a location of another protocol.
        /// </summary>
        public string RootDirectory
        {
            get { return this.rootDirectory; }
            set
            {
                this.rootDirectory = value ?? string.Empty;
                this.RaisePropertyChanged("RootDirectory");
            }
        }

        /// <summary>
        /// The protocol the root directory names ("Outlook:..."), else File.
        /// </summary>
        public string Protocol
        {
            get
            {
                int colon = this.rootDirectory.IndexOf(':');
                ProtocolTypes protocol;
                return colon > 1 && Enum.TryParse(this.rootDirectory.Substring(0, colon), true, out protocol) ? this.rootDirectory.Substring(0, colon) : "File";
            }
        }

        public FilingStatus FilingStatus
        {
            get { return this.filingStatus; }
            private set
            {
                this.filingStatus = value;
                this.RaisePropertyChanged("FilingStatus");
            }
        }

        public bool Startable => this.FilingStatus == FilingStatus.Idle && this.rootDirectory.Length > 0;

        public bool Stopable => this.FilingStatus != FilingStatus.Idle;

        internal Logger Log => this.log;

        public int NumberOfItemsFound => this.numberOfItemsFound;

        public int NumberOfItemsProcessed { get; private set; }

        public int NumberOfItemsFiled { get; private set; }

        public int NumberOfInvalidRows { get; private set; }

        public int NumberOfRowExceptions { get; private set; }

        public int NumberOfRowErrors { get; private set; }

        public List<string> SourceFoldersList { get; private set; }

        /// <summary>
        /// Starts a run; it goes on on a worker thread until it ends or is stopped.
        /// </summary>
        public Task Start()
        {
            this.FilingStatus = FilingStatus.Scanning;
            return Task.Run(() => this.Run());
        }

        public void Stop()
        {
            if (this.processor != null)
            {
                this.processor.Stop = true;
            }
        }

        public void LoadState(RegistryKey state)
        {
            this.RootDirectory = (string)state.GetValue("RootDirectory", this.rootDirectory);
            this.FilingType = (FolderFilingType)Enum.Parse(typeof(FolderFilingType), (string)state.GetValue("FilingType", this.FilingType.ToString()));
            this.InputDescentType = (FolderDescentType)Enum.Parse(typeof(FolderDescentType), (string)state.GetValue("InputDescentType", this.InputDescentType.ToString()));
            this.OutputDescentType = (FolderDescentType)Enum.Parse(typeof(FolderDescentType), (string)state.GetValue("OutputDescentType", this.OutputDescentType.ToString()));
            this.RowDeleteType = (RowDeleteType)Enum.Parse(typeof(RowDeleteType), (string)state.GetValue("RowDeleteType", this.RowDeleteType.ToString()));
        }

        public void SaveState(RegistryKey state)
        {
            state.SetValue("RootDirectory", this.rootDirectory);
            state.SetValue("FilingType", this.FilingType.ToString());
            state.SetValue("InputDescentType", this.InputDescentType.ToString());
            state.SetValue("OutputDescentType", this.OutputDescentType.ToString());
            state.SetValue("RowDeleteType", this.RowDeleteType.ToString());
        }

        public void Dispose()
        {
            this.Stop();
        }

        private void Run()
        {
            DateTime startTime = DateTime.Now;
            var request = new FolderFilingRequest(this.folder.Name)
            {
                FilingType = this.FilingType,
                InputDescentType = this.InputDescentType,
                OutputDescentType = this.OutputDescentType,
                RowDeleteType = this.RowDeleteType,
                RootDirectory = this.rootDirectory,
            };
            this.log.Clear();
            this.filed.Clear(); this.skipped.Clear(); this.retries.Clear(); this.errors.Clear();
            this.numberOfItemsFound = this.NumberOfItemsProcessed = this.NumberOfItemsFiled = 0;
            this.NumberOfInvalidRows = this.NumberOfRowExceptions = this.NumberOfRowErrors = 0;
            this.SourceFoldersList = new List<string>();

            try
            {
                // The new filer files the messages listed per folder; the legacy one walks the folder tables.
                Dictionary<string, List<string>> messages = null;
                if (UserSettings.EnableNewBatchFiler)
                {
                    FolderProcessor.InvokeOutlook(this.outlookThread, new ThreadStart(() => messages = this.ListMessages(this.folder, request.InputDescentType)));
                }

                var scanner = new FolderScanner(this.outlookThread, this.folder, request);
                scanner.OnBeginProcessingMessage += (s, e) => this.numberOfItemsFound++;
                scanner.OnBeginProcessingRow += (s, e) => this.numberOfItemsFound++;
                this.Process(scanner, messages);

                if (!scanner.Stop)
                {
                    this.FilingStatus = FilingStatus.Filing;
                    var filer = new FolderFiler(this.outlookThread, this.folder, request);
                    this.Watch(filer);
                    this.Process(filer, messages);
                }

                this.WriteLog(request, startTime);
            }
            catch (System.Exception ex)
            {
                this.log.WriteLine("Folder Filer stopped: " + ex.Message);
            }
            finally
            {
                this.processor = null;
                this.FilingStatus = FilingStatus.Idle;
            }
        }

        private void Process(FolderProcessor folderProcessor, Dictionary<string, List<string>> messages)
        {
            this.processor = folderProcessor;
            if (messages != null)
            {
                folderProcessor.NewProcess(this.Protocol, messages, this.IsSelectedFilingCategory);
            }
            else
            {
                folderProcessor.Process();
            }
        }

        private Dictionary<string, List<string>> ListMessages(MAPIFolder source, FolderDescentType descent)
        {
            var messages = new Dictionary<string, List<string>>();
            messages[source.EntryID] = source.Items.OfType<MailItem>().Select(m => m.EntryID).ToList();
            if (descent == FolderDescentType.Deep)
            {
                foreach (MAPIFolder subfolder in source.Folders)
                {
                    foreach (var entry in this.ListMessages(subfolder, descent))
                    {
                        messages.Add(entry.Key, entry.Value);
                    }
                }
            }
            return messages;
        }

        private void Watch(FolderFiler filer)
        {
            var failed = new HashSet<string>();
            filer.OnBeginProcessingFolder += (s, e) => this.SourceFoldersList.Add(e.Folder.Name);
            filer.OnFolderException += (s, e) => this.log.WriteLineFolderException(e);
            filer.OnMessageRetry += (s, e) => this.retries.Add(Tuple.Create(e.SourceFolderName, e.FileName));
            filer.OnInvalidMessage += (s, e) => { failed.Add(e.EntryId); this.skipped.Add(Tuple.Create(e.SourceFolderName, e.FileName)); };
            filer.OnMessageError += (s, e) => { failed.Add(e.EntryId); this.NumberOfRowErrors++; this.errors.Add(Tuple.Create(e.SourceFolderName, e.FileName, e.Message)); };
            filer.OnMessageException += (s, e) => { failed.Add(e.EntryId); this.NumberOfRowExceptions++; this.errors.Add(Tuple.Create(e.SourceFolderName, e.FileName, e.Error.Message)); };
            filer.OnEndProcessingMessage += (s, e) =>
            {
                this.NumberOfItemsProcessed++;
                if (!failed.Contains(e.EntryId))
                {
                    this.NumberOfItemsFiled++;
                    this.filed.Add(Tuple.Create(e.SourceFolderName, e.FileName));
                }
            };
            filer.OnInvalidRow += (s, e) => { this.NumberOfInvalidRows++; this.log.WriteLineRowInvalid(e); };
            filer.OnRowException += (s, e) => { this.NumberOfRowExceptions++; this.log.WriteLineRowException(e); };
            filer.OnRowError += (s, e) => { this.NumberOfRowErrors++; this.log.WriteLineRowError(e); };
            filer.OnEndProcessingRow += (s, e) => this.NumberOfItemsProcessed++;
        }

        /// <summary>
        /// Writes the run's summary and details and puts the log file beside the filed messages.
        /// </summary>
        private void WriteLog(FolderFilingRequest request, DateTime startTime)
        {
            if (this.NumberOfItemsFiled == 0 && this.filed.Count == 0)
            {
                // The legacy filer reports only failures; every other row processed was filed.
                this.NumberOfItemsFiled = this.NumberOfItemsProcessed - this.NumberOfInvalidRows - this.NumberOfRowExceptions - this.NumberOfRowErrors;
            }
            string target = this.Protocol == "File" ? this.rootDirectory : this.rootDirectory.Substring(this.Protocol.Length + 1);
            this.log.Directory = Path.GetTempPath();
            string logPath = Path.Combine(target, Path.GetFileName(this.log.FileName));
            this.log.WriteHeaderSummary(request, this, startTime, DateTime.Now, this.skipped.Count, target, logPath);
            this.log.WriteFilingDetails(this.filed);
            this.log.WriteSkippedFilingDetails(this.skipped);
            this.log.WriteRetryFilingDetails(this.retries);
            this.log.WriteErrorFilingDetails(this.errors);
            this.log.Save(target, this.Protocol);
        }
    }
}
