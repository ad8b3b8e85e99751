/*
 * Code-behind for a batch PST filing window. It creates a view model, sets it as DataContext, and
 * routes a set of static routed commands to handlers that call into that view model. Most handlers
 * branch on SelectedTypeIndex: 0 works from a single PST file, 1 from a PST folder, and any other
 * value from a CSV file. The path text boxes show "Enter path" as a gray placeholder, and the
 * Start command stays disabled while a required box still holds it. Closing the window disposes
 * the view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Pellenex.Wpf.Themes.CustomWindow;

namespace ValvaRo.BatchPstFiling
{
    public partial class BatchPstFilingWindow : PellenexWindow, IDisposable
    {
        /// <summary>
        /// These are shared command instances, and each one has an Execute handler and a CanExecute
        /// handler below.
        /// </summary>
        public static RoutedCommand BrowseSourceFileCommand { get; } = new RoutedCommand();
        public static RoutedCommand BrowsePstFolderCommand { get; } = new RoutedCommand();
        public static RoutedCommand BrowseFolderCommand { get; } = new RoutedCommand();
        public static RoutedCommand BrowseLocationCommand { get; } = new RoutedCommand();
        public static RoutedCommand StartCommand { get; } = new RoutedCommand();
        public static RoutedCommand CloseCommand { get; } = new RoutedCommand();
        public static RoutedCommand OpenLogCommand { get; } = new RoutedCommand();
        public static RoutedCommand ToggleDetailsCommand { get; } = new RoutedCommand();

        private readonly BatchPstFilingViewModel _viewModel;

        /// <summary>
        /// Opens with a given PST file preloaded and IsEditable set to false. Both values are set
        /// on the view model before InitializeComponent, so the first binding pass already reads
        /// them.
        /// </summary>
        public BatchPstFilingWindow(string pstFilePath)
        {
            _viewModel = new BatchPstFilingViewModel(Dispatcher);
            _viewModel.PstFilePathText = pstFilePath;
            _viewModel.IsEditable = false;
            DataContext = _viewModel;
            InitializeComponent();
        }

        public BatchPstFilingWindow()
        {
            _viewModel = new BatchPstFilingViewModel(Dispatcher);
            DataContext = _viewModel;
            InitializeComponent();
        }

        private void ExecuteBrowseSourceFileButton(object sender, ExecutedRoutedEventArgs e)
        {
            // When the index is 1 or above 2, this handler does nothing.
            if (_viewModel.SelectedTypeIndex == 0)
            {
                _viewModel.SelectPstFile();
            }
            else if (_viewModel.SelectedTypeIndex == 2)
            {
                _viewModel.SelectCsvFile();
            }
        }

        private void ExecuteBrowsePstFolderButton(object sender, ExecutedRoutedEventArgs e)
        {
            // If the sender is not a Window, the cast yields null, and that null is passed on
            // unchanged.
            var view = sender as Window;
            _viewModel.SelectPstFolder(view);
        }   

        private void ExecuteBrowseFolderButton(object sender, ExecutedRoutedEventArgs e)
        {
            var view = sender as Window;
            _viewModel.BrowseFolder(view);
        }

        private void ExecuteBrowseLocationButton(object sender, ExecutedRoutedEventArgs e)
        {
            _viewModel.BrowseLocation();
        }

        private void ExecuteStartButton(object sender, ExecutedRoutedEventArgs e)
        {
            // For indexes 0 and 1, the destination protocol and folder path must both validate
            // before Start runs, and if either check fails the handler returns without starting.
            // Indexes 2 and above start with no destination checks.
            if (_viewModel.SelectedTypeIndex < 2)
            {
                if (_viewModel.IsDestinationProtocolValid() && _viewModel.IsDestinationFolderPathValid())
                {
                    _viewModel.Start();
                    return;
                }
            }
            else
            {
                _viewModel.Start();
                return;
            }
        }

        private void ExecuteCloseButton(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }

        private void ExecuteOpenLogButton(object sender, ExecutedRoutedEventArgs e)
        {
            var view = new Pellenex.ValvaRo.Workflow.LogWindow(_viewModel.Log.Contents);
            view.ShowDialog();
        }

        private void ExecuteToggleDetailsButton(object sender, ExecutedRoutedEventArgs e)
        {
            // Any value other than Visible, including Hidden, becomes Visible, so repeated toggles
            // settle into the Visible and Collapsed pair.
            _viewModel.IsProgressInformationVisibility =
                _viewModel.IsProgressInformationVisibility == Visibility.Visible
                    ? Visibility.Collapsed
                    : Visibility.Visible;
        }
        
        private void CanExecuteBrowseSourceFileButton(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        private void CanExecuteBrowsePstFolderButton(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        private void CanExecuteBrowseFolderButton(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }
        
        private void CanExecuteBrowseLocationButton(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }
        
        /// <summary>
        /// The placeholder compare here ignores case. For example, with index 1, a folder path of
        /// "C:\Pst" and a destination reading "enter PATH", the destination still counts as the
        /// placeholder and Start stays disabled.
        /// </summary>
        private void CanExecuteStartButton(object sender, CanExecuteRoutedEventArgs e)
        {
            bool canExecute;

            switch (_viewModel.SelectedTypeIndex)
            {
                case 0:
                    canExecute = !string.Equals(_viewModel.PstFilePathText, "Enter path", StringComparison.OrdinalIgnoreCase) && 
                                !string.Equals(_viewModel.FullDestinationFolderPath, "Enter path", StringComparison.OrdinalIgnoreCase);
                    break;
                case 1:
                    canExecute = !string.Equals(_viewModel.PstFolderPathText, "Enter path", StringComparison.OrdinalIgnoreCase) && 
                                !string.Equals(_viewModel.FullDestinationFolderPath, "Enter path", StringComparison.OrdinalIgnoreCase);
                    break;
                default:
                    // The CSV case checks only the CSV path. This matches ExecuteStartButton,
                    // which skips destination validation for this case.
                    canExecute = !string.Equals(_viewModel.CsvFilePathText, "Enter path", StringComparison.OrdinalIgnoreCase);
                    break;
            }

            e.CanExecute = canExecute;
            e.Handled = true;
        }

        private void CanExecuteCloseButton(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        private void CanExecuteOpenLogButton(object sender, CanExecuteRoutedEventArgs e)
        {
            // The log viewer is enabled only once the log holds some content.
            e.CanExecute = _viewModel.Log.Contents.Length > 0;
            e.Handled = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing && _viewModel != null)
            {
                _viewModel.Dispose();
            }
        }

        /// <summary>
        /// Disposing here ties the view model's lifetime to the window.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            this.Dispose();
            base.OnClosed(e);
        }

        private void RemoveTextBoxPlaceholder_GotFocus(object sender, RoutedEventArgs e)
        {
            // The cast assumes the handler is attached only to TextBox controls, and any other
            // sender throws InvalidCastException.
            var textBox = (TextBox)sender;

            // Only an exact, case-sensitive match of the placeholder is cleared, so text the user
            // typed is kept.
            if (string.Equals(textBox.Text, "Enter path"))
            {
                textBox.Text = string.Empty;
                textBox.Foreground = System.Windows.Media.Brushes.Black;
            }
        }

        private void AddTextBoxPlaceholderText_LostFocus(object sender, RoutedEventArgs e)
        {
            var textBox = (TextBox)sender;

            // Empty or whitespace-only text is replaced by the placeholder, which
            // CanExecuteStartButton then treats as no path.
            if (string.IsNullOrWhiteSpace(textBox.Text))
            {
                textBox.Text = "Enter path";
                textBox.Foreground = System.Windows.Media.Brushes.Gray;
            }
        }

        /// <summary>
        /// The color is set on every change, so placeholder text set from code or a binding turns
        /// gray and any other text turns black.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = (TextBox)sender;

            if (string.Equals(textBox.Text, "Enter path"))
            {
                textBox.Foreground = System.Windows.Media.Brushes.Gray;
            }
            else
            {
                textBox.Foreground = System.Windows.Media.Brushes.Black;
            }
        }

        private void Window_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Moves focus from a focused path box to its matching browse button, so a click on the
            // window itself takes focus away from the box.
            if (DestinationTextBox.IsFocused)
            {
                DestinationFolderButton.Focus();
            }
            else if (SinglePstFileTextBox.IsFocused)
            {
                SinglePstBrowseButton.Focus();
            }
            else if (MultiplePstFolderTextBox.IsFocused)
            {
                MultiplePstBrowseButton.Focus();
            }
            else if (SingleCsvFileTextBox.IsFocused)
            {
                SingleCsvBrowseButton.Focus();
            }
        }
    }
}
