/*
 * Dialog for choosing which folders of a shared mailbox to export, over a view model built from a
 * Graph client and the mailbox address. On load, when the feature setting is on, folders are
 * fetched, pre-ticked from the list passed in or from default names, and split between two
 * checkbox columns. GetExportLocationByFolderName ticks one folder by name without user input and
 * throws when it cannot. OK is allowed once the selected location has a ticked folder.
 */
using Microsoft.Graph;
using Pellenex.Wpf.Themes.CustomWindow;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Common.Registry;
using Pellenex.Wpf.Themes.CustomControls.MessageBox;

namespace ValvaRo.BatchCloudFiler
{
    /// <summary>
    /// Interaction logic for ExportLocationsSharedMailboxWindow.xaml
    /// </summary>
    public partial class ExportLocationsSharedMailboxWindow : PellenexWindow
    {
        private ExportLocationsSharedMailboxViewModel _viewModel;

        public static RoutedCommand OkCommand { get; } = new RoutedCommand();

        /// <summary>
        /// Folder names joined by ", "; an empty string means the default selection is used on
        /// load.
        /// </summary>
        private string _mailboxFolders = string.Empty;

        public ExportLocationsSharedMailboxWindow(GraphServiceClient graphServiceClient, string mailboxSmtpAddress, string mailboxFolders)
        {
            _mailboxFolders = mailboxFolders;
            _viewModel = new ExportLocationsSharedMailboxViewModel(graphServiceClient, mailboxSmtpAddress);
            DataContext = _viewModel;

            InitializeComponent();
        }

        public ExportLocation SelectedExportLocation
        {
            get { return _viewModel.SelectedLocation; }
        }

        /// <summary>
        /// Fetches the folders, then throws if the name is absent; the existence test compares
        /// exactly, but the loop ticks every folder whose name matches ignoring case and unticks
        /// the rest. A null folder list throws with the view model's info label as its message.
        /// </summary>
        public void GetExportLocationByFolderName(string folderName)
        {
            _viewModel.RetrieveExportLocations();

            if (_viewModel.Items != null)
            {
                bool folderNameExists = _viewModel.Items.Any(item => item.Name == folderName);

                if (!folderNameExists)
                    throw new Exception($"Folder name '{folderName}' does not exist in mailbox");

                for (int i = 0; i < _viewModel.Items.Count; i++)
                {
                    if (string.Equals(_viewModel.Items[i].Name, folderName, StringComparison.OrdinalIgnoreCase))
                        _viewModel.Items[i].Export = true;
                    else
                        _viewModel.Items[i].Export = false;
                }
            }
            else
            {
                throw new Exception(_viewModel.InfoLabelContent);
            }
        }

        #region Events

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // With the setting off, nothing is fetched and both the label and an error box report
            // that the feature is off.
            if (UserSettings.EnableSharedMailboxMigration)
            {
                _viewModel.RetrieveExportLocations();

                // Splits only on comma plus space: "Inbox, Sent Items" gives two names, but
                // "Inbox,Sent Items" stays one.
                List<string> auxMailboxFolders = _mailboxFolders.Split([", "], StringSplitOptions.RemoveEmptyEntries).ToList();


                if (_viewModel.Items != null)
                {
                    var checkboxColumn1 = new System.Collections.ObjectModel.ObservableCollection<MailboxFolder>();
                    var checkboxColumn2 = new System.Collections.ObjectModel.ObservableCollection<MailboxFolder>();

                    for (int i = 0; i < _viewModel.Items.Count; i++)
                    {
                        // A passed-in list ticks exactly the folders it names, matched
                        // case-sensitively; without one, Deleted Items, Drafts, Junk Email and
                        // Outbox are unticked and the other folders keep their Export value.
                        if (!string.IsNullOrEmpty(_mailboxFolders))
                        {
                            if (auxMailboxFolders.Contains(_viewModel.Items[i].Name))
                                _viewModel.Items[i].Export = true;
                            else
                                _viewModel.Items[i].Export = false;
                        }
                        else
                        {
                            if (_viewModel.Items[i].Name == "Deleted Items" ||
                                _viewModel.Items[i].Name == "Drafts" ||
                                _viewModel.Items[i].Name == "Junk Email" ||
                                _viewModel.Items[i].Name == "Outbox")
                                _viewModel.Items[i].Export = false;
                        }

                        // Even indexes go to the first column and odd ones to the second, so
                        // folders 0, 2 and 4 sit left and 1 and 3 right.
                        if (i % 2 == 0)
                            checkboxColumn1.Add(_viewModel.Items[i]);
                        else
                            checkboxColumn2.Add(_viewModel.Items[i]);
                    }

                    checkboxList.ItemsSource = checkboxColumn1;
                    checkboxList2.ItemsSource = checkboxColumn2;
                }
            }
            else
            {
                _viewModel.InfoLabelContent = "Feature not enabled.";
                CustomMessageBox.Show("Enable shared mailbox migration to use this feature", true, false, true, "Feature Not Enabled", MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// The selected location is cast to SharedMailboxExportLocation; OK is enabled only when
        /// one of its folders has Export set.
        /// </summary>
        private void CanExecuteOkButton(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = SelectedExportLocation != null && ((SharedMailboxExportLocation)SelectedExportLocation).MailboxFolders.FirstOrDefault(mf => mf.Export) != null;
            e.Handled = true;
        }

        /// <summary>
        /// A caller of ShowDialog reads DialogResult true as the user confirming the selection.
        /// </summary>
        private void ExecuteOkButton(object sender, ExecutedRoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        #endregion Events
    }
}
