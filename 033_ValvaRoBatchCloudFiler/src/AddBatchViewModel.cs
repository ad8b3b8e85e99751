/*
 * Backs a WPF window for adding filing batches that move mail from Exchange (public folders over
 * EWS, or shared mailboxes over Microsoft Graph) into SharePoint locations, exposing every choice
 * as a property that raises PropertyChanged for bindings. For a single batch, SelectImportLocation
 * and SelectExportLocation open picker dialogs and copy the chosen location's fields into the
 * bound properties. For a CSV of shared mailboxes, IsValidCsvRow and CreateMultipleSharedBatch
 * each record row outcomes in UploadRows, and CreateMultipleSharedBatch also adds built batches to
 * AddedBatches. WriteMultipleSharedMailboxSummary reads both lists to write a log file, whose path
 * OpenLogFolder then opens. Nothing here clears UploadRows or AddedBatches, so they accumulate
 * across every row processed by one instance.
 */
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Graph;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Forms;

namespace ValvaRo.BatchCloudFiler
{
    internal class AddBatchViewModel : INotifyPropertyChanged
    {
        private readonly ExchangeService _exchangeService;
        private readonly GraphServiceClient _graphServiceClient;
        private readonly string _apiBase;
        private Visibility _stackPanelPublicFolderVisibility;
        private ImportLocation _selectedImportLocation;
        private ExportLocation _selectedExportLocation;
        private ExportProtocol _selectedExportProtocol;
        private int _selectedSubfolderDepth;
        private int _selectedTypeIndex;
        private int _batchId;
        private bool _retainHierarchy;
        private string _selectedExportLocationPath = "Add text";
        private string _selectedImportLocationPath = "Enter path";
        private string _selectedBatchFilePath = "Enter path";
        private string _displayedSelectedImportLocationPath = string.Empty;
        private string _selectedImportLocationCollection = string.Empty;
        private string _selectedImportLocationDescription = string.Empty;
        private string _selectedExportLocationNames = string.Empty;
        private string _multipleSharedMailboxLogFilePath = string.Empty;
        private Visibility _stackPanelSharedMailboxVisibility = Visibility.Collapsed;
        private Visibility _stackPanelMultipleSharedMailboxesVisibility = Visibility.Collapsed;
        private Visibility _displaySelectedExportLocationNames = Visibility.Collapsed;
        private bool _destinationSectionIsEnabled;
        private HashSet<string> _uniqueRows = new HashSet<string>();
        private bool _openLogButtonIsEnabled;
        private ObservableCollection<ImportLocation> _cloudFilingLocations;

        /// <summary>
        /// One entry per recorded row outcome: Item1 is the row's columns joined with ", ", and
        /// Item2 is an error message, or string.Empty on success. The summary tells success from
        /// failure only by whether Item2 is empty.
        /// </summary>
        public List<Tuple<string, string>> UploadRows { get; set; } = new List<Tuple<string, string>>();
        public List<Batch> AddedBatches { get; set; } = new List<Batch>();
        /// <summary>
        /// Depth choices offered to the public folder picker; the chosen value reaches it through
        /// SelectedSubfolderDepth when SelectExportLocation opens the dialog.
        /// </summary>
        public static ObservableCollection<int> SubfolderDepths { get; } = new ObservableCollection<int>() { 0, 1, 2, 3, 4 };

        public AddBatchViewModel(ExchangeService exchangeService, GraphServiceClient graphServiceClient, string apiBase)
        {
            _exchangeService = exchangeService;
            _graphServiceClient = graphServiceClient;
            _apiBase = apiBase;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Loaded lazily on the first get by creating an ImportLocationsWindow and asking it to
        /// fetch locations, so the fetch runs once per instance. Later gets return the same
        /// collection unless that fetch left it null, in which case the next get fetches again.
        /// </summary>
        public ObservableCollection<ImportLocation> CloudFilingLocations
        {
            get
            {
                if (_cloudFilingLocations == null)
                {
                    var importLocationsWindow = new ImportLocationsWindow(_apiBase);
                    importLocationsWindow.GetImportLocations();
                    _cloudFilingLocations = importLocationsWindow.CloudFilingLocations;
                }

                return _cloudFilingLocations;
            }
        }

        public ImportLocation SelectedImportLocation
        {
            get { return _selectedImportLocation; }
            // The setter requires a SharePointImportLocation: another subtype fails the cast, and
            // null passes the cast but then fails on member access. Collection, Description and
            // Path are copied into their own bound properties, each raising its own notification,
            // before SelectedImportLocation itself is announced.
            set
            {
                if (_selectedImportLocation != value)
                {
                    _selectedImportLocation = value;

                    SelectedImportLocationCollection = ((SharePointImportLocation)_selectedImportLocation).Collection;
                    SelectedImportLocationDescription = ((SharePointImportLocation)_selectedImportLocation).Description;
                    SelectedImportLocationPath = ((SharePointImportLocation)_selectedImportLocation).Path;
                    DisplayedSelectedImportLocationPath = SelectedImportLocationPath;

                    OnPropertyChanged(nameof(SelectedImportLocation));
                }
            }
        }

        public ExportLocation SelectedExportLocation
        {
            get { return _selectedExportLocation; }
            // Also overwrites SelectedExportLocationPath with the location's MailboxSmtp, so the
            // shared mailbox picker is later seeded with the mailbox actually chosen.
            set
            {
                if (_selectedExportLocation != value)
                {
                    _selectedExportLocation = value;
                    SelectedExportLocationPath = value.MailboxSmtp;
                    OnPropertyChanged(nameof(SelectedExportLocation));
                }
            }
        }

        /// <summary>
        /// Only a dialog result of true changes the selection; cancelling leaves it as it was.
        /// Exceptions are logged, not rethrown, so callers get no sign of failure.
        /// </summary>
        public void SelectImportLocation()
        {
            try
            {
                var setImportLocationsWindow = new ImportLocationsWindow(_apiBase);

                if (setImportLocationsWindow.ShowDialog() == true)
                {
                    SelectedImportLocation = setImportLocationsWindow.SelectedImportLocation;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex, false);
            }
        }

        public void SelectExportLocation()
        {
            try
            {
                // The export protocol decides which picker opens. Any other value throws
                // NotImplementedException, which the catch below logs and swallows.
                switch (_selectedExportProtocol)
                {
                    case ExportProtocol.ExchangePublicFolderEWS:
                        var exportLocationsPublicFolderWindow = new ExportLocationsPublicFolderWindow(_exchangeService, SelectedSubfolderDepth);

                        if (exportLocationsPublicFolderWindow.ShowDialog() == true)
                        {
                            SelectedExportLocation = exportLocationsPublicFolderWindow.SelectedExportLocation;
                        }

                        break;
                    case ExportProtocol.ExchangeSharedMailboxGraph:
                        // Seeded with the current mailbox path and folder names, so reopening the
                        // picker starts from the previous choice.
                        var exportLocationsSharedMailboxWindow =
                            new ExportLocationsSharedMailboxWindow(_graphServiceClient, SelectedExportLocationPath, SelectedExportLocationNames);

                        if (exportLocationsSharedMailboxWindow.ShowDialog() == true)
                        {
                            var checkedFolders = new List<string>();

                            // Cast with 'as'. If the picker returns some other location type, x is
                            // null and the loop throws; the catch below logs that.
                            var x = exportLocationsSharedMailboxWindow.SelectedExportLocation as SharedMailboxExportLocation;

                            // Walks backwards so RemoveAt never shifts an index still to be
                            // visited. For example, with folders A (export), B (no), C (export):
                            // i=2 adds C, i=1 removes B, i=0 adds A. The list becomes [A, C] and
                            // checkedFolders holds [C, A].
                            for (int i = x.MailboxFolders.Count - 1; i >= 0; i--)
                            {
                                if (!x.MailboxFolders[i].Export)
                                {
                                    x.MailboxFolders.RemoveAt(i);
                                }
                                else
                                {
                                    checkedFolders.Add(x.MailboxFolders[i].Name);
                                }
                            }

                            // Runs after pruning, so the path is built from the kept folders only.
                            x.BuildPath();
                            // Set after pruning, so the setter's copy of MailboxSmtp and its
                            // notification describe the final location. The setter does nothing if
                            // the dialog returned the same instance as before.
                            SelectedExportLocation = exportLocationsSharedMailboxWindow.SelectedExportLocation;
                            // Undoes the backwards collection order, so [C, A] becomes [A, C] and
                            // the joined text reads "A, C", matching the list order. No checked
                            // folders gives an empty string.
                            checkedFolders.Reverse();
                            SelectedExportLocationNames = string.Join(", ", checkedFolders).TrimEnd(',', ' ');
                        }

                        break;
                    default:
                        throw new NotImplementedException("Unknown Export Protocol selected.");
                }


            }
            catch (Exception ex)
            {
                Logger.Log(ex, false);
            }
        }

        /// <summary>
        /// A WinForms file dialog restricted to .csv files and starting in C:\. If it is cancelled,
        /// SelectedBatchFilePath keeps its earlier value, initially "Enter path".
        /// </summary>
        public void SelectMultipleSharedLocations()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog()
            {
                Title = "Open File",
                InitialDirectory = @"C:\",
                Filter = "CSV files (*.csv)|*.csv"
            };

            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                SelectedBatchFilePath = openFileDialog.FileName;
            }
        }

        /// <summary>
        /// Hands the summary file path set by WriteMultipleSharedMailboxSummary to the shell, which
        /// opens it with the program associated with .txt. Nothing here catches a failure to start
        /// it.
        /// </summary>
        public void OpenLogFolder()
        {
            Process.Start(MultipleSharedMailboxLogFilePath);
        }

        /// <summary>
        /// Expects at least three columns: mailbox address, folder name and SharePoint URL. Each
        /// path that returns normally adds exactly one UploadRows entry, but only the final path
        /// adds a Batch. Failures after the folder lookup and before the SharePoint block are not
        /// caught here.
        /// </summary>
        public void CreateMultipleSharedBatch(string[] columns)
        {
            var csvRow = string.Join(", ", columns).TrimEnd(',');

            string mailboxAddress = columns[0];
            string folderName = columns[1];
            string sharePointLocation = columns[2];

            var exportLocationsSharedMailboxWindow = new ExportLocationsSharedMailboxWindow(_graphServiceClient, mailboxAddress, SelectedExportLocationNames);

            try
            {
                // The folder lookup runs against the row's mailbox. Any exception becomes the
                // row's failure message, and the row stops here without a batch.
                exportLocationsSharedMailboxWindow.GetExportLocationByFolderName(folderName);
            }
            catch (Exception ex)
            {
                UploadRows.Add(new Tuple<string, string>(csvRow, ex.Message));
                return;
            }

            var sharedMailboxExportLocation = exportLocationsSharedMailboxWindow.SelectedExportLocation as SharedMailboxExportLocation;

            // Keeps only folders flagged Export and refills the same list in place, so BuildPath
            // and the JSON below see only those folders.
            var mailboxFolders = sharedMailboxExportLocation.MailboxFolders.Where(x => x.Export).ToList();

            sharedMailboxExportLocation.MailboxFolders.Clear();
            sharedMailboxExportLocation.MailboxFolders.AddRange(mailboxFolders);
            sharedMailboxExportLocation.BuildPath();

            // The export side of the batch is stored as the location's JSON.
            string exportInfo = exportLocationsSharedMailboxWindow.SelectedExportLocation.GetJsonData();

            string importInfo = string.Empty;

            try
            {
                ValvaRo.SharePoint.REST.Utilities.RetrieveSharePointFolderDetails(sharePointLocation,
                    out var webTitle,
                    out var folderName2,
                    out var filingRoot);

                var collectionName = string.Empty;

                // Picks the collection name. With no folder inside the library, it is the library
                // name. Otherwise it is the last segment of filingRoot: "Shared/Projects/Alpha"
                // gives "Alpha", and a value without '/' gives LastIndexOf -1, so Substring(0)
                // returns the whole string.
                if (string.IsNullOrEmpty(filingRoot))
                {
                    collectionName = folderName2;
                }
                else
                {
                    int indexOfLastBackSlash = filingRoot.LastIndexOf('/');
                    collectionName = filingRoot.Substring(indexOfLastBackSlash + 1);
                }

                // The names SharePointImportLocation reads, as the cloud locations give them: the web
                // address, the library's server-relative address and the folder in the library.
                var sharePointImportLocation = new SharePointImportLocation(JsonConvert.SerializeObject(new
                {
                    collection = collectionName,
                    site = webTitle,
                    path = new Uri(webTitle).PathAndQuery + '/' + folderName2,
                    folder = filingRoot,
                    description = sharePointLocation,
                    library_urn = new Uri(webTitle).AbsolutePath + '/' + folderName2

                }, Formatting.None));

                if (sharePointImportLocation == null)
                {
                    UploadRows.Add(new Tuple<string, string>(csvRow, "SharePoint destination is invalid."));
                    return;
                }

                importInfo = sharePointImportLocation.GetJsonData();
            }
            catch (Exception ex2)
            {
                // Catches failures in the folder lookup, in building the Uri from webTitle and in
                // constructing or serializing the location. The row is logged and recorded with
                // the message, and no batch is added.
                Logger.Log("Error - Failed to get SharePoint location - '" + ex2.Message + "'", false);
                UploadRows.Add(new Tuple<string, string>(csvRow, "Failed to get SharePoint location - '" + ex2.Message + "'"));
                return;
            }

            // Each CSV batch is shared mailbox to SharePoint with hierarchy off and Id 0, and
            // ExportLocationNames is the folder name exactly as the CSV gave it.
            AddedBatches.Add(new Batch()
            {
                Id = 0,
                ExportProtocol = ExportProtocol.ExchangeSharedMailboxGraph,
                ImportProtocol = ImportProtocol.SharePoint,
                ExportInfo = exportInfo,
                ImportInfo = importInfo,
                RetainHierarchy = false,
                ExportLocationNames = folderName
            });

            // string.Empty marks this row as a success for the summary's counts and sections.
            UploadRows.Add(new Tuple<string, string>(csvRow, string.Empty));
        }

        /// <summary>
        /// Checks the mailbox, then the folder, then the URL, and stops at the first failure. That
        /// failure is logged and added to UploadRows, so a row rejected here already has its one
        /// entry.
        /// </summary>
        public bool IsValidCsvRow(string[] columns)
        {
            var csvRow = string.Join(", ", columns).TrimEnd(',');

            Regex regex = new Regex(@"^[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\.[a-zA-Z]{2,}$");

            if (!regex.IsMatch(columns[0]))
            {
                var message = $"Invalid mailbox address: '{columns[0]}'";
                Logger.Log(message, false);
                UploadRows.Add(new Tuple<string, string>(csvRow, message));
                return false;
            }

            var invalidChars = Path.GetInvalidPathChars();

            // Only characters from Path.GetInvalidPathChars, such as '|', reject the folder name.
            // '/' and '\' pass, and so does an empty name.
            if (columns[1].Any(c => invalidChars.Contains(c)))
            {
                var message = $"Invalid folder name: '{columns[1]}'";
                Logger.Log(message, false);
                UploadRows.Add(new Tuple<string, string>(csvRow, message));
                return false;
            }


            if (Uri.TryCreate(columns[2], UriKind.Absolute, out Uri uri))
            {
                if (!uri.Host.Contains("sharepoint.com"))
                {
                    var message = $"Invalid SharePoint URL: '{columns[2]}'";
                    Logger.Log(message, false);
                    UploadRows.Add(new Tuple<string, string>(csvRow, message));
                    return false;
                }
            }
            else
            {
                var message = $"Invalid SharePoint URL: '{columns[2]}'";
                Logger.Log(message, false);
                UploadRows.Add(new Tuple<string, string>(csvRow, message));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Counts come from the accumulated lists, so validation failures count in the totals as
        /// well. For example, five rows with one bad mailbox and one failed SharePoint lookup give
        /// Total 5, Uploaded 3 and Failed 2. Duplicates is whatever number the caller passes in,
        /// not derived here.
        /// </summary>
        public void WriteMultipleSharedMailboxSummary(int numOfDuplicateBatches)
        {
            StringBuilder stringBuilder = new StringBuilder();

            stringBuilder.AppendLine("".PadRight(80, '='));
            stringBuilder.AppendLine("Summary:" + '\n');
            stringBuilder.AppendLine("Total processed: " + UploadRows.Count);
            stringBuilder.AppendLine("Uploaded Successfully: " + AddedBatches.Count);
            stringBuilder.AppendLine("Failed to Upload: " + UploadRows.Where(ur => !string.IsNullOrEmpty(ur.Item2)).Count());
            stringBuilder.AppendLine("Duplicates: " + numOfDuplicateBatches);
            // Prints the chosen CSV file path under the label "Source Folder".
            stringBuilder.AppendLine("Source Folder: " + SelectedBatchFilePath + '\n');

            stringBuilder.AppendLine("".PadRight(80, '='));
            stringBuilder.AppendLine("Detailed:" + '\n');


            stringBuilder.AppendLine("Upload Successful:");
            StringBuilder uploadSuccessBuilder = new StringBuilder();
            // Successful rows are listed by their row text alone; failed rows below are followed
            // by " - " and their message.
            foreach (string uploadRow in UploadRows.Where(ur => ur.Item2 == string.Empty).Select(ur => ur.Item1).ToList())
            {
                uploadSuccessBuilder.AppendLine(uploadRow);
            }

            stringBuilder.AppendLine(uploadSuccessBuilder.ToString());


            stringBuilder.AppendLine("Upload Failed:");
            StringBuilder uploadFailedBuilder = new StringBuilder();
            foreach (var uploadRowTuple in UploadRows.Where(ur => ur.Item2 != string.Empty).ToList())
            {
                string uploadRow = uploadRowTuple.Item1 + " - " + uploadRowTuple.Item2;
                uploadFailedBuilder.AppendLine(uploadRow);
            }

            stringBuilder.AppendLine(uploadFailedBuilder.ToString());

            // Written to a BatchCloudFiler folder under the user's temp directory, named with a
            // yyMMdd_HHmmss timestamp. Setting the property first lets the bound UI and
            // OpenLogFolder pick up the new path.
            string tempFilePath = Path.Combine(Path.GetTempPath(), "BatchCloudFiler");
            MultipleSharedMailboxLogFilePath = Path.Combine(tempFilePath, $"MultipleSharedMailbox_Upload_{DateTime.Now:yyMMdd_HHmmss}.txt");
            Logger.CreateMultipleSharedMailboxLog(stringBuilder.ToString(), MultipleSharedMailboxLogFilePath);
        }

        /// <summary>
        /// This and the plain properties below raise PropertyChanged on every set, even when the
        /// value is unchanged. Only the two location properties above compare values first.
        /// </summary>
        public string MultipleSharedMailboxLogFilePath
        {
            get { return _multipleSharedMailboxLogFilePath; }
            set
            {
                _multipleSharedMailboxLogFilePath = value;
                OnPropertyChanged(nameof(MultipleSharedMailboxLogFilePath));
            }
        }

        public bool RetainHierarchy
        {
            get { return _retainHierarchy; }
            set
            {
                _retainHierarchy = value;
                OnPropertyChanged(nameof(RetainHierarchy));
            }
        }

        public string SelectedImportLocationCollection
        {
            get { return _selectedImportLocationCollection; }
            set
            {
                _selectedImportLocationCollection = value;
                OnPropertyChanged(nameof(SelectedImportLocationCollection));
            }
        }

        public string SelectedImportLocationDescription
        {
            get { return _selectedImportLocationDescription; }
            set
            {
                _selectedImportLocationDescription = value;
                OnPropertyChanged(nameof(SelectedImportLocationDescription));
            }
        }

        public string SelectedImportLocationPath
        {
            get { return _selectedImportLocationPath; }
            set
            {
                _selectedImportLocationPath = value;
                OnPropertyChanged(nameof(SelectedImportLocationPath));
            }
        }

        public string DisplayedSelectedImportLocationPath
        {
            get { return _displayedSelectedImportLocationPath; }
            set
            {
                _displayedSelectedImportLocationPath = value;
                OnPropertyChanged(nameof(DisplayedSelectedImportLocationPath));
            }
        }

        /// <summary>
        /// Starts as "Add text" and is passed to the shared mailbox picker as its mailbox. The
        /// SelectedExportLocation setter replaces it with the chosen MailboxSmtp.
        /// </summary>
        public string SelectedExportLocationPath
        {
            get { return _selectedExportLocationPath; }
            set
            {
                _selectedExportLocationPath = value;
                OnPropertyChanged(nameof(SelectedExportLocationPath));
            }
        }

        public string SelectedBatchFilePath
        {
            get { return _selectedBatchFilePath; }
            set
            {
                _selectedBatchFilePath = value;
                OnPropertyChanged(nameof(SelectedBatchFilePath));
            }
        }

        public bool OpenLogButtonIsEnabled
        {
            get { return _openLogButtonIsEnabled; }
            set
            {
                _openLogButtonIsEnabled = value;
                OnPropertyChanged(nameof(OpenLogButtonIsEnabled));
            }
        }

        /// <summary>
        /// Read only when the public folder picker opens, so changing it afterwards does not affect
        /// a location already chosen.
        /// </summary>
        public int SelectedSubfolderDepth
        {
            get { return _selectedSubfolderDepth; }
            set
            {
                _selectedSubfolderDepth = value;
                OnPropertyChanged(nameof(SelectedSubfolderDepth));
            }
        }

        /// <summary>
        /// Picks the picker in SelectExportLocation. The CSV path ignores it and always builds
        /// shared mailbox batches over Graph.
        /// </summary>
        public ExportProtocol SelectedExportProtocol
        {
            get { return _selectedExportProtocol; }
            set
            {
                _selectedExportProtocol = value;
                OnPropertyChanged(nameof(SelectedExportProtocol));
            }
        }

        public Visibility StackPanelPublicFolderVisibility
        {
            get { return _stackPanelPublicFolderVisibility; }
            set
            {
                _stackPanelPublicFolderVisibility = value;
                OnPropertyChanged(nameof(StackPanelPublicFolderVisibility));
            }
        }

        public Visibility StackPanelSharedMailboxVisibility
        {
            get { return _stackPanelSharedMailboxVisibility; }
            set
            {
                _stackPanelSharedMailboxVisibility = value;
                OnPropertyChanged(nameof(StackPanelSharedMailboxVisibility));
            }
        }

        public Visibility StackPanelMultipleSharedMailboxesVisibility
        {
            get { return _stackPanelMultipleSharedMailboxesVisibility; }
            set
            {
                _stackPanelMultipleSharedMailboxesVisibility = value;
                OnPropertyChanged(nameof(StackPanelMultipleSharedMailboxesVisibility));
            }
        }

        public bool DestinationSectionIsEnabled
        {
            get { return _destinationSectionIsEnabled; }
            set
            {
                _destinationSectionIsEnabled = value;
                OnPropertyChanged(nameof(DestinationSectionIsEnabled));
            }
        }

        public int SelectedTypeIndex
        {
            get { return _selectedTypeIndex; }
            set
            {
                _selectedTypeIndex = value;
                OnPropertyChanged(nameof(SelectedTypeIndex));
            }
        }

        public int BatchId
        {
            get { return _batchId; }
            set
            {
                _batchId = value;
                OnPropertyChanged(nameof(BatchId));
            }
        }

        /// <summary>
        /// Comma-separated names of the checked folders from the last shared mailbox selection. The
        /// shared mailbox picker receives it as a starting value, and so does the picker created
        /// for each CSV row.
        /// </summary>
        public string SelectedExportLocationNames
        {
            get { return _selectedExportLocationNames; }
            set
            {
                _selectedExportLocationNames = value;
                OnPropertyChanged(nameof(SelectedExportLocationNames));
            }
        }

        public Visibility DisplaySelectedExportLocationNames
        {
            get { return _displaySelectedExportLocationNames; }
            set
            {
                _displaySelectedExportLocationNames = value;
                OnPropertyChanged(nameof(DisplaySelectedExportLocationNames));
            }
        }
    }
}
