/*
 * A WPF dialog creates or edits batches that copy Exchange public folder or shared mailbox content
 * into SharePoint. All state lives in an AddBatchViewModel, which is the DataContext. The
 * code-behind routes button commands to that view model and toggles panels for the chosen export
 * type. It also manages placeholder text, checks typed SharePoint paths against the view model's
 * CloudFilingLocations, and parses a CSV of shared mailboxes into batches. For types 0 and 1, OK
 * rebuilds AddedBatches as a single batch; for type 2 the list is already filled by the CSV load.
 * The caller reads AddedBatches once DialogResult is true.
 */
using ValvaRo.SharePoint.REST;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Graph;
using Newtonsoft.Json;
using Pellenex.Wpf.Themes.CustomWindow;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ValvaRo.BatchCloudFiler
{
    /// <summary>
    /// Interaction logic for AddBatchWindow.xaml
    /// </summary>
    public partial class AddBatchWindow : PellenexWindow
    {
        /// <summary>
        /// Every handler reads and writes this view model. Both constructors create it before
        /// InitializeComponent.
        /// </summary>
        private readonly AddBatchViewModel _viewModel;

        public static RoutedCommand ExportLocationsCommand { get; } = new RoutedCommand();

        public static RoutedCommand ImportLocationsCommand { get; } = new RoutedCommand();

        public static RoutedCommand BrowseFileCommand { get; } = new RoutedCommand();

        public static RoutedCommand OpenLogCommand { get; } = new RoutedCommand();

        public static RoutedCommand OkCommand { get; } = new RoutedCommand();

        public AddBatchWindow(ExchangeService service, GraphServiceClient graphServiceClient, string apiBase)
        {
            // The DataContext is assigned before InitializeComponent, so bindings created while
            // the markup loads resolve against this view model at once.
            _viewModel = new AddBatchViewModel(service, graphServiceClient, apiBase);
            DataContext = _viewModel;
            InitializeComponent();
            Title = "Add New Batch";
            // Only the title and button label differ between the add and edit constructors. Both
            // fix the height at 470.
            this.OkButton.Content = "Add";
            Height = 470;
        }

        /// <summary>
        /// Rebuilds the view model's selections from a stored batch, so the dialog opens showing
        /// what the batch was saved with.
        /// </summary>
        public AddBatchWindow(ExchangeService service, GraphServiceClient graphServiceClient, string apiBase, Batch batch)
        {
            // Stays empty unless the batch is a shared-mailbox batch. Then it becomes a display
            // string such as "Inbox, Archive" for folders named Inbox and Archive.
            string selectedLocationNames = string.Empty;
            if (batch.ExportProtocol == ExportProtocol.ExchangeSharedMailboxGraph)
            {
                StringBuilder stringBuilder = new StringBuilder();
                var mailboxes = SharedMailboxExportLocation.FromJson(batch.ExportInfo).MailboxFolders;

                for (int i = 0; i < mailboxes.Count; i++)
                {
                    stringBuilder.Append($"{mailboxes[i].Name}, ");
                }

                // TrimEnd drops every trailing comma and space, not just the final ", ". A last
                // folder name ending in a comma or space is therefore shortened too.
                selectedLocationNames = stringBuilder.ToString().TrimEnd(',', ' ');
            }

            // SelectedTypeIndex is the enum's numeric value, so the type combo box order must
            // match ExportProtocol values. ComboBox_SelectionChanged relies on the same mapping in
            // reverse. Shared-mailbox ExportInfo is parsed as JSON; any other protocol passes the
            // raw string to PublicFolderExportLocation. ImportInfo is always deserialized as a
            // SharePointImportLocation.
            _viewModel = new AddBatchViewModel(service, graphServiceClient, apiBase)
            {
                BatchId = batch.Id,
                SelectedTypeIndex = (int)batch.ExportProtocol,
                SelectedExportProtocol = batch.ExportProtocol,
                SelectedExportLocation = batch.ExportProtocol == ExportProtocol.ExchangeSharedMailboxGraph
                    ? SharedMailboxExportLocation.FromJson(batch.ExportInfo)
                    : (ExportLocation)new PublicFolderExportLocation(batch.ExportInfo),
                SelectedImportLocation = JsonConvert.DeserializeObject<SharePointImportLocation>(batch.ImportInfo),
                RetainHierarchy = batch.RetainHierarchy,
                SelectedExportLocationNames = selectedLocationNames
            };
            DataContext = _viewModel;
            InitializeComponent();
            Title = "Edit Batch";
            this.OkButton.Content = "Modify";
            Height = 470;
        }

        // Table of added batch items
        public List<Batch> AddedBatches { get { return _viewModel.AddedBatches; } }

        #region Button commands

        private void ExecuteExportLocationsButton(object sender, ExecutedRoutedEventArgs args)
        {
            _viewModel.SelectExportLocation();
        }

        private void ExecuteImportLocationsButton(object sender, ExecutedRoutedEventArgs args)
        {
            _viewModel.SelectImportLocation();
        }

        private void ExecuteBrowseFileButton(object sender, ExecutedRoutedEventArgs args)
        {
            _viewModel.SelectMultipleSharedLocations();
        }

        private void ExecuteOpenLogButton(object sender, ExecutedRoutedEventArgs args)
        {
            _viewModel.OpenLogFolder();
        }

        private void CanExecuteExportLocationsButton(object sender, CanExecuteRoutedEventArgs e)
        {
            // Browsing needs typed text that is neither empty nor the "Add text" placeholder,
            // compared case-insensitively.
            e.CanExecute =
                (!string.Equals(_viewModel.SelectedExportLocationPath, "Add text", StringComparison.OrdinalIgnoreCase) &&
                !string.IsNullOrEmpty(_viewModel.SelectedExportLocationPath));
            e.Handled = true;
        }

        /// <summary>
        /// Both location buttons use this always-true handler.
        /// </summary>
        private void CanExecuteExportImportLocationsButton(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        private void CanExecuteBrowseFileButton(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        private void CanExecuteOpenLogButton(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        private void CanExecuteOkButton(object sender, CanExecuteRoutedEventArgs e)
        {
            // Index 2 is the multiple-mailbox mode. OK is enabled only after a CSV load produced
            // at least one batch. The other modes need both an export and an import location
            // chosen.
            if (TypeComboBox.SelectedIndex == 2)
            {
                e.CanExecute = _viewModel.AddedBatches.Count > 0;
            }
            else
            {
                e.CanExecute = _viewModel.SelectedExportLocation != null && _viewModel.SelectedImportLocation != null;
            }
            
            e.Handled = true;
        }

        /// <summary>
        /// Assigns the protocol only when it differs, so the view model setter is not re-run for an
        /// unchanged value.
        /// </summary>
        public void SelectExportProtocol(ExportProtocol exportProtocol)
        {
            if (_viewModel.SelectedExportProtocol != exportProtocol)
            {
                _viewModel.SelectedExportProtocol = exportProtocol;

            }
        }

        private void ExecuteOkButton(object sender, ExecutedRoutedEventArgs e)
        {
            // AddedBatches is cleared first, so it holds exactly one batch in these modes. The Id
            // comes from BatchId, which the edit constructor sets. GetJsonData is called on both
            // selections; CanExecuteOkButton has already required them to be non-null. In mode 2
            // the list loaded from the CSV is kept as it is.
            if (TypeComboBox.SelectedIndex < 2) // Public/Shared Mailbox
            {
                _viewModel.AddedBatches.Clear();
                _viewModel.AddedBatches.Add(new Batch
                {
                    Id = _viewModel.BatchId,
                    ExportProtocol = _viewModel.SelectedExportProtocol,
                    ImportProtocol = ImportProtocol.SharePoint,
                    ExportInfo = _viewModel.SelectedExportLocation.GetJsonData(),
                    ImportInfo = _viewModel.SelectedImportLocation.GetJsonData(),
                    RetainHierarchy = _viewModel.RetainHierarchy,
                    ExportLocationNames = _viewModel.SelectedExportLocationNames
                });
            }

            // Setting DialogResult requires the window to have been opened with ShowDialog;
            // otherwise WPF throws InvalidOperationException.
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Display extra fields when the Export Location is set to Shared Mailbox
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;

            // hide all
            _viewModel.StackPanelPublicFolderVisibility = Visibility.Collapsed;
            _viewModel.StackPanelSharedMailboxVisibility = Visibility.Collapsed;
            _viewModel.StackPanelMultipleSharedMailboxesVisibility = Visibility.Collapsed;
            _viewModel.DisplaySelectedExportLocationNames = Visibility.Collapsed;
            // Every panel is collapsed and the destination section re-enabled before the chosen
            // one is shown. Switching type therefore never leaves another mode's panel visible or
            // the destination disabled.
            _viewModel.DestinationSectionIsEnabled = true;

            // Show only what is needed
            if (comboBox.SelectedIndex == 0) // Export Location is set to Public Folder
            {
                _viewModel.StackPanelPublicFolderVisibility = Visibility.Visible;
            }
            else if (comboBox.SelectedIndex == 1) // Export Location is set to Single Shared Mailbox
            {
                _viewModel.StackPanelSharedMailboxVisibility = Visibility.Visible;
                _viewModel.DisplaySelectedExportLocationNames = Visibility.Visible;
            }
            else // Multiple Shared Mailboxes
            {
                _viewModel.StackPanelMultipleSharedMailboxesVisibility = Visibility.Visible;
                _viewModel.DestinationSectionIsEnabled = false; // Import location browse button is disabled when Multiple Shared Mailboxes are selected at Export Location
            }

            // The selected index is cast straight to ExportProtocol, so index 2 becomes whatever
            // enum value 2 is.
            SelectExportProtocol((ExportProtocol)comboBox.SelectedIndex);
        }

        /// <summary>
        /// Remove Placeholder Text when the shared mailbox and file path textbox get focus
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RemoveTextBoxPlaceholder_GotFocus(object sender, RoutedEventArgs e)
        {
            var textBox = (TextBox)sender;
            // Either placeholder string is cleared in any textbox that uses this handler. The
            // exact, case-sensitive match means text that only resembles a placeholder is kept.
            if (textBox.Text == "Add text" || textBox.Text == "Enter path")
            {
                textBox.Text = string.Empty;
                textBox.Foreground = Brushes.Black;
            }
        }

        /// <summary>
        /// Display Placeholder Text when the shared mailbox and file path textbox loses focus and the text is empty
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AddPlaceholderText(object sender, RoutedEventArgs e)
        {
            var textBox = (TextBox)sender;
            // Whitespace-only text counts as empty and is replaced by the placeholder.
            if (string.IsNullOrWhiteSpace(textBox.Text))
            {
                SetPlaceholderText(textBox);
            }
        }

        /// <summary>
        /// Validate folder path of import location
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FolderPathTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var textBox = (TextBox)sender;
            // Set to true from inside the parallel loop when any available location matches.
            bool isValid = false;

            if (string.IsNullOrWhiteSpace(textBox.Text))
            {
                SetPlaceholderText(textBox);
                return;
            }

            // Only an absolute URL whose host contains "sharepoint.com" is checked against
            // locations. Any other text is rejected with an error.
            if (IsSharePointUrl(textBox))
            {
                // The typed path and each available location are reduced to the same
                // host/site/folder form before comparing. Differences in URL shape outside those
                // three parts therefore do not matter.
                string simpliedPath = GetSimplifiedSharepointPath(textBox.Text);
                CancellationTokenSource cts = new CancellationTokenSource();

                // Each location is cast to SharePointImportLocation, so CloudFilingLocations must
                // hold only that type or the cast throws. After a match, state.Break stops later
                // iterations from starting; iterations already running still finish.
                Parallel.ForEach(_viewModel.CloudFilingLocations, (filingLocation, state) =>
                {
                    var sharePointLocation = (SharePointImportLocation)filingLocation;
                    string availablePath = GetSimplifiedSharepointPath(sharePointLocation.Path);

                    Task.Delay(10).Wait();

                    if (string.Equals(simpliedPath, availablePath, StringComparison.OrdinalIgnoreCase))
                    {
                        isValid = true;
                        cts.Cancel();
                        state.Break();
                    }
                });

                // A valid path is left in the textbox as typed; nothing else is stored here. An
                // invalid one is replaced by the placeholder after the message.
                if (!isValid)
                {
                    MessageBox.Show("Please enter an available SharePoint filing location path.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    SetPlaceholderText(textBox);
                    return;
                }
            }
            else
            {
                MessageBox.Show("Please enter a SharePoint path.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                SetPlaceholderText(textBox);
            }
        }

        /// <summary>
        /// Remove Placeholder
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SingleMailboxTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = (TextBox)sender;
            // Only the colour changes here. Gray is restored solely by SetPlaceholderText or the
            // multiple-mailbox handler.
            if (textBox.Text != "Add text")
            {
                textBox.Foreground = Brushes.Black;
            }
        }

        /// <summary>
        /// Remove Placeholder
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MultipleMailboxTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = (TextBox)sender;

            // Unlike the focus handler, this comparison ignores case, so "enter path" also shows
            // gray.
            if (string.Equals("Enter path", textBox.Text, StringComparison.OrdinalIgnoreCase))
            {
                textBox.Foreground = Brushes.Gray;
            }
            else
            {
                textBox.Foreground = Brushes.Black;
            }

            // This runs on every keystroke, but loading starts only when the text is a rooted path
            // to an existing .csv file. Partial paths typed along the way are ignored.
            if (Path.IsPathRooted(textBox.Text) && File.Exists(textBox.Text) && Path.GetExtension(textBox.Text).Equals(".csv", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    HashSet<string> uniqueRows = new HashSet<string>();
                    int duplicateCounter = 0;

                    int i = 0;
                    // Rows, batches and log state from any earlier load are reset, so loading
                    // another file replaces the previous results instead of adding to them.
                    _viewModel.UploadRows.Clear();
                    _viewModel.AddedBatches.Clear();
                    _viewModel.OpenLogButtonIsEnabled = false;
                    _viewModel.MultipleSharedMailboxLogFilePath = string.Empty; // reset LogFile folder	
                    using (StreamReader sr = new StreamReader(textBox.Text))
                    {
                        
                        while (!sr.EndOfStream)
                        {
                            var row = sr.ReadLine();
                            // Columns come from a plain split on every comma, with no handling of
                            // quoted fields.
                            var columns = row.Split(',');

                            try
                            {
                                // The first line is always skipped as a header, whatever it
                                // contains.
                                if (i == 0) // CSV Header
                                {
                                    i++;
                                    continue;
                                }

                                // counts the duplicate rows
                                if (!uniqueRows.Add(row))
                                {
                                    duplicateCounter++;
                                }

                                // Rows that fail IsValidCsvRow create no batch. An exception from
                                // one row is logged and reading continues with the next row.
                                if (_viewModel.IsValidCsvRow(columns))
                                {
                                    _viewModel.CreateMultipleSharedBatch(columns);
                                }
                            }
                            catch (Exception exception)
                            {
                                Logger.Log(exception, false);
                            }
                            i++;
                        }

                        // The summary is written once, after the whole file is read, with the
                        // duplicate total.
                        _viewModel.WriteMultipleSharedMailboxSummary(duplicateCounter);

                        if (_viewModel.AddedBatches.Count == 0)
                        {
                            MessageBox.Show("All rows within CSV file are invalid.", "Failed to add batches", MessageBoxButton.OK, MessageBoxImage.Hand);
                            _viewModel.SelectedBatchFilePath = "Enter path"; // reset textbox
                            // Focus moves to the window itself, taking it off the textbox.
                            FocusManager.SetFocusedElement(this, this);
                        }
                        else
                        {
                            int validBatchesCount = _viewModel.AddedBatches.Count;
                            // Failed rows are UploadRows entries whose second item is non-empty.
                            // For example, 7 batches and 3 such rows show "(7) items loaded & (3)
                            // items failed."
                            int invalidBatchesCount = _viewModel.UploadRows.Count(s => s.Item2 != string.Empty);
                            MessageBox.Show($"({validBatchesCount}) items loaded & ({invalidBatchesCount}) items failed.", "Add batches", MessageBoxButton.OK, MessageBoxImage.Information);

                            _viewModel.OpenLogButtonIsEnabled = true;
                        }

                    }
                }
                catch (IOException exception)
                {
                    MessageBox.Show(exception.Message, "Can't Open CSV", MessageBoxButton.OK, MessageBoxImage.Hand);
                    _viewModel.SelectedBatchFilePath = "Enter path"; // reset textbox
                    FocusManager.SetFocusedElement(this, this);
                }
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Parsing is left to Utilities.RetrieveSharePointFolderDetails and the pieces are joined
        /// with slashes. Trimming trailing slashes means an empty folder part gives "host/site",
        /// not "host/site/".
        /// </summary>
        private string GetSimplifiedSharepointPath(string path)
        {
            Utilities.RetrieveSharePointFolderDetails(path, out string hostName, out string siteName, out string folderPath);
            return $"{hostName}/{siteName}/{folderPath}".TrimEnd('/');
        }

        /// <summary>
        /// A relative path or a URI that fails to parse returns false, as does any host lacking
        /// "sharepoint.com".
        /// </summary>
        private bool IsSharePointUrl(TextBox textBox)
        {
            if (Uri.TryCreate(textBox.Text, UriKind.Absolute, out Uri resultUri))
            {
                if (!resultUri.Host.Contains("sharepoint.com"))
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        private void SetPlaceholderText(TextBox textBox)
        {
            // The placeholder is chosen by control name. A textbox with any other name, such as
            // the import folder path box, keeps its text and only turns gray.
            if (textBox.Name == "SingleSharedMailboxTextBox")
            {
                textBox.Text = "Add text";
            }
            else if (textBox.Name == "MultipleSharedMailboxTextBox")
            {
                textBox.Text = "Enter path";
            }

            textBox.Foreground = Brushes.Gray;
        }

        #endregion
    }
}
