/*
 * Collects the rename settings from the window, writes them to a temporary JSON file and runs the
 * external rename executable with that file's path as its only argument. The child's stdout and
 * stderr lines are queued onto the window's dispatcher into OutputMessages, which the view lists.
 * ProcessYetToStart and ProcessEnded track the run: they gate the commands here and the close
 * prompt in Manager. When the child exits, a summary is logged, the JSON file is deleted, the
 * collected log is saved under local application data and a message box reports completion.
 */
namespace MessageRenameHelper
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using Microsoft.WindowsAPICodePack.Dialogs;
    using System.Windows;
    using System.Windows.Input;

    public class MessageRenameViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Used for its Dispatcher when marshalling log lines and for DialogResult on cancel.
        /// </summary>
        private Window window;

        private string rootFolderPath;
        private string deletedFolderName;
        private string openOrCloseLog = "Open Log";
        private string extensions;
        private bool jsonOutput;
        private bool debug;
        private bool reUseOutlookSession;
        private int suffixLimit;
        private bool logVisible;
        /// <summary>
        /// True until the child process is launched; nothing here sets it back to true.
        /// </summary>
        private bool processYetToStart = true;
        private Process process;
        private DateTime processStartTime;

        /// <summary>
        /// Plain field with no change notification, set from the process's Exited callback.
        /// </summary>
        public bool ProcessEnded;
        private ObservableCollection<string> outputMessages = new ObservableCollection<string>();
        /// <summary>
        /// 250 while the log is hidden and 385 while it is shown; see OpenLogCommand.
        /// </summary>
        private double minimumHeight = 250;
        private DateTime lastUpdated = DateTime.Now;

        public MessageRenameViewModel(Window window)
        {
            this.rootFolderPath = string.Empty;
            // Set through the property, so PropertyChanged fires, but no binding is attached yet.
            this.SuffixLimit = 10;
            this.deletedFolderName = "Duplicates";
            this.extensions = ".msg";
            this.reUseOutlookSession = true;
            this.jsonOutput = false;
            this.debug = false;
            this.window = window;
        }

        /// <summary>
        /// Filled only by LogOutPut on the dispatcher thread; the view's list shows these lines.
        /// </summary>
        public ObservableCollection<string> OutputMessages { get { return this.outputMessages; } }

        public string RootFolderPath
        {
            get
            {
                return this.rootFolderPath;
            }

            set
            {
                // Like every setter below, raises PropertyChanged only when the value actually
                // changes.
                if (value != this.rootFolderPath)
                {
                    this.rootFolderPath = value;
                    this.OnPropertyChanged("RootFolderPath");
                }
            }
        }

        public string DeletedFolderName
        {
            get
            {
                return this.deletedFolderName;
            }

            set
            {
                if (value != this.deletedFolderName)
                {
                    this.deletedFolderName = value;
                    this.OnPropertyChanged("DeletedFolderName");
                }
            }
        }

        public string OpenOrCloseLog
        {
            get
            {
                return this.openOrCloseLog;
            }
            set
            {
                if (value != this.openOrCloseLog)
                {
                    this.openOrCloseLog = value;
                    this.OnPropertyChanged("OpenOrCloseLog");
                }
            }
        }

        public string Extensions
        {
            get
            {
                return this.extensions;
            }

            set
            {
                if (value != this.extensions)
                {
                    this.extensions = value;
                    this.OnPropertyChanged("Extensions");
                }
            }
        }

        public int SuffixLimit
        {
            get
            {
                return this.suffixLimit;
            }

            set
            {
                if (value != this.suffixLimit)
                {
                    this.suffixLimit = value;
                    this.OnPropertyChanged("SuffixLimit");
                }
            }
        }

        public bool ProcessYetToStart
        {
            get { return this.processYetToStart; }
            set
            {
                if(value != this.processYetToStart)
                {
                    this.processYetToStart = value;
                    this.OnPropertyChanged("ProcessYetToStart");
                }
            }
        }

        public bool ReUseOutlookSession
        {
            get
            {
                return this.reUseOutlookSession;
            }
            set
            {
                if (value != this.reUseOutlookSession)
                {
                    this.reUseOutlookSession = value;
                    this.OnPropertyChanged("ReUseOutlookSession");
                }
            }
        }

        public bool JsonOutput
        {
            get
            {
                return this.jsonOutput;
            }

            set
            {
                if (value != this.jsonOutput)
                {
                    this.jsonOutput = value;
                    this.OnPropertyChanged("JsonOutput");
                }
            }
        }

        public bool Debug
        {
            get
            {
                return this.debug;
            }

            set
            {
                if (value != this.debug)
                {
                    this.debug = value;
                    this.OnPropertyChanged("Debug");
                }
            }
        }

        public bool LogVisible
        {
            get
            {
                return this.logVisible;
            }

            set
            {
                if (value != this.logVisible)
                {
                    this.logVisible = value;
                    this.OnPropertyChanged("LogVisible");
                }
            }
        }

        public double MinimumHeight
        {
            get
            {
                return this.minimumHeight;
            }

            set
            {
                if (value != this.minimumHeight)
                {
                    this.minimumHeight = value;
                    this.OnPropertyChanged("MinimumHeight");
                }
            }
        }

        /// <summary>
        /// Each get builds a new RelayCommand; its enablement predicate is re-evaluated whenever
        /// WPF requeries commands.
        /// </summary>
        public ICommand FolderBrowseCommand
        {
            get
            {
                return new RelayCommand<object>(
                    e =>
                    {
                        using (CommonOpenFileDialog dialog = new CommonOpenFileDialog())
                        {
                            dialog.IsFolderPicker = true;
                            dialog.Multiselect = false;
                            dialog.Title = "Select folder";
                            if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
                            {
                                this.RootFolderPath = dialog.FileName;
                                // Appends a backslash, e.g. "C:\Mail" becomes "C:\Mail\"; a drive
                                // root such as "C:\" already ends in one.
                                if (!this.RootFolderPath.EndsWith("\\"))
                                {
                                    RootFolderPath += "\\";
                                }
                            }
                        }
                    },
                    e => this.ProcessYetToStart);
            }
        }

        public ICommand OpenLogCommand
        {
            get
            {
                return new RelayCommand<object>(
                    e =>
                    {
                        // Toggles visibility; the button caption and the window's minimum height
                        // follow the new state.
                        this.LogVisible = !this.LogVisible;
                        if (!this.LogVisible)
                        {
                            this.OpenOrCloseLog = "Open Log";
                            this.MinimumHeight = 250;
                        }
                        else
                        {
                            this.OpenOrCloseLog = "Hide Log";
                            this.MinimumHeight = 385;
                        }
                    }, e => !this.ProcessYetToStart);
            }
        }

        /// <summary>
        /// Kills the child and waits until it is gone, so a closing window returns only afterwards;
        /// does nothing before launch or after exit. Since EnableRaisingEvents is set, Exited still
        /// fires and ProcessExited still runs.
        /// </summary>
        public void StopRunning()
        {
            if(this.process != null)
            {
                if(!this.process.HasExited)
                {
                    this.process.Kill();
                    this.process.WaitForExit();
                }
            }
        }

        public ICommand OKCommand
        {
            get
            {
                return new RelayCommand<object>(
                    e =>
                    {
                        this.DumpAsJsonFileAndLaunchMessageRename();
                    },
                     e => this.ValidateParameters());
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return new RelayCommand<object>(
                    e =>
                    {
                        // Setting DialogResult closes the modal window, which goes through
                        // Manager's Closing prompt.
                        this.window.DialogResult = true;
                    });
            }
        }

        private void DumpAsJsonFileAndLaunchMessageRename()
        {
            // Both paths are normalized through the property setters, so bound fields update too,
            // e.g. "Duplicates" becomes "Duplicates\".
            if (!RootFolderPath.EndsWith("\\"))
            {
                RootFolderPath += "\\";
            }

            if (!DeletedFolderName.EndsWith("\\"))
            {
                DeletedFolderName += "\\";
            }

            Cleaner cleaner = new Cleaner
            {
                root = RootFolderPath,
                deleteFolder = DeletedFolderName,
                suffixLimit = SuffixLimit,
                extensions = Extensions
            };

            Data data = new Data()
            {
                debug = Debug,
                delimiter = ",",
                reuseOutlookSession = ReUseOutlookSession,
                jsonOutput = JsonOutput,
                Cleaner = cleaner
            };

            // Keys follow the property names, e.g. {"debug": false, "delimiter": ",", ...,
            // "Cleaner": {"root": "C:\\Mail\\", ...}}.
            var jsonObject = Newtonsoft.Json.JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.Indented);

            // A new GUID per run keeps the file name unique, e.g. message_rename followed by the
            // GUID and ".json" in the temp folder.
            string filePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "message_rename" + System.Guid.NewGuid().ToString() + ".json");
            try
            {
                System.IO.File.WriteAllText(filePath, jsonObject);
                this.LaunchMessageRenameTool(filePath);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void LaunchMessageRenameTool(string filePath)
        {
            // Same location rule as the assembly resolver: the parent of this assembly's folder
            // plus the registry-named subfolder.
            var baseDir = System.IO.Path.GetDirectoryName(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location));
            string outlookBitNess = string.Empty;
            Manager.GetCurrentUserRegistryValue("Software\\Pellenex\\ValvaRo", "Outlook Bitness", ref outlookBitNess);

            string exeFilename = "ValvaRo.MessageRename.exe";
            var exeFilePath = System.IO.Path.Combine(baseDir, outlookBitNess, exeFilename);
            // Quotes keep a temp path containing spaces as a single argument.
            var arguments = string.Format(System.Globalization.CultureInfo.InvariantCulture, "\"{0}\"", filePath);

            ProcessStartInfo processStartInfo = new ProcessStartInfo(exeFilePath, arguments);
            processStartInfo.RedirectStandardOutput = true;
            processStartInfo.RedirectStandardError = true;
            // Stream redirection requires UseShellExecute to be false.
            processStartInfo.UseShellExecute = false;
            this.process = Process.Start(processStartInfo);
            if(this.process == null)
            {
                throw new System.InvalidOperationException("Unable to start search process");
            }
            this.processStartTime = DateTime.Now;
            // Without this, the Exited event would not be raised.
            this.process.EnableRaisingEvents = true;
            this.process.OutputDataReceived += (s, e) => { this.LogOutPut(e.Data); };
            this.process.ErrorDataReceived += (s, e) => { this.LogOutPut(e.Data); };

            // From here browse and OK are disabled and the log toggle is enabled; with
            // ProcessEnded still false, closing prompts.
            this.ProcessYetToStart = false;
            this.process.Exited += (s, e) =>
            {
                this.ProcessExited(filePath);
            };
            // Async reading starts only after both data handlers are attached, so early lines
            // reach LogOutPut.
            this.process.BeginOutputReadLine();
            this.process.BeginErrorReadLine();

        }

        /// <summary>
        /// Runs from the Exited event, usually on a thread other than the UI thread.
        /// </summary>
        private async void ProcessExited(string jsonFilePath)
        {
            this.ProcessEnded = true;

            var time = process.ExitTime;
            var exitCode = process.ExitCode;
            var diff = time.Subtract(this.processStartTime);
            // Shows only the Hours, Minutes and Seconds parts, e.g. 1:05:03.7 gives "1 hours, 5
            // minutes, 3 seconds ".
            string timeSpanSearch = string.Format("{0} hours, {1} minutes, {2} seconds ", diff.Hours, diff.Minutes, diff.Seconds);
            string message = "Message rename completed. \nTotal time taken: " + timeSpanSearch + "\nExit code: " + exitCode.ToString();
            // Queued on the dispatcher after any output lines already pending, so the summary
            // lands last in the log.
            this.LogOutPut(message);
            if(System.IO.File.Exists(jsonFilePath))
            {
                System.IO.File.Delete(jsonFilePath);
            }

            var basePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            var vendorName = "brineLix";
            var product = "ValvaRo";
            var log = "Logs";
            var targetFolder = System.IO.Path.Combine(basePath, vendorName, product, log);
            // CreateDirectory also succeeds when the folder already exists.
            System.IO.Directory.CreateDirectory(targetFolder);
            var logFile = "MessageRenameLog";
            var fileName = System.IO.Path.Combine(targetFolder, logFile + ".txt");
            string finalValue = string.Empty;

            string[] outPutarray = null;
            // The collection belongs to the UI thread, so it is copied there; awaiting the
            // dispatcher operation makes the array ready before the join.
            if (!window.Dispatcher.CheckAccess())
            {
                await window.Dispatcher.BeginInvoke(new Action(() =>
                {
                    outPutarray = this.OutputMessages.ToArray();
                }));
            }
            else
            {
                outPutarray = this.OutputMessages.ToArray();
            }
            finalValue = string.Join(Environment.NewLine, outPutarray);
           
            // Overwrites the log file from any previous run.
            System.IO.File.WriteAllText(fileName, finalValue);
           
            MessageBox.Show(message);
            
        }

        private void LogOutPut(string message)
        {
            // Null signals the end of a redirected stream; empty lines are skipped as well.
            if (!string.IsNullOrEmpty(message))
            {
                // BeginInvoke queues without blocking the reader thread and keeps lines in arrival
                // order.
                window.Dispatcher.BeginInvoke(new Action(() =>
                {
                    outputMessages.Add(message);
                }));
            }
        }

        private bool ValidateParameters()
        {
            // Requires that the run has not started, the root folder exists, the suffix limit is
            // positive and extensions is non-empty; e.g. SuffixLimit 0 disables OK.
            bool result = this.ProcessYetToStart
                && !string.IsNullOrEmpty(RootFolderPath)
                && System.IO.Directory.Exists(RootFolderPath)
                && SuffixLimit > 0
                && !string.IsNullOrEmpty(Extensions);
            return result;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

       
    }
}
