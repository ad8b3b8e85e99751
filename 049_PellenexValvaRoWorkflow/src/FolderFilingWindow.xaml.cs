/*
 * Hosts the batch-filing window for one Outlook folder. The constructor builds a
 * FolderFilerViewModel on the window's dispatcher and makes it the data context before the XAML
 * loads. It also hooks window-state persistence so that the view model loads and saves its own
 * settings under the same key as the window. Six static routed commands are exposed as properties;
 * their Execute handlers forward to the view model or open child dialogs, and their CanExecute
 * handlers read view-model state such as Startable, Stopable, FilingStatus and the log text.
 * Closing the window disposes the view model.
 */
namespace Pellenex.ValvaRo.Workflow
{
    using Microsoft.WindowsAPICodePack.Dialogs;
    using Pellenex.Wpf.Behaviours;
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;

    /// <summary>
    /// Interaction logic for FolderFilingWindow.xaml
    /// </summary>
    public sealed partial class FolderFilingWindow : IDisposable
    {
        #region Fields

        private static readonly RoutedCommand startCommand = new RoutedCommand();
        private static readonly RoutedCommand stopCommand = new RoutedCommand();
        private static readonly RoutedCommand closeCommand = new RoutedCommand();
        private static readonly RoutedCommand browseCommand = new RoutedCommand();
        private static readonly RoutedCommand locationCommand = new RoutedCommand();
        private static readonly RoutedCommand openLogCommand = new RoutedCommand();
        /// <summary>
        /// Created in the constructor and read by every command handler, which all assume it is
        /// non-null.
        /// </summary>
        private FolderFilerViewModel filer;

        #endregion
        #region Constructors

        [CLSCompliant(false)]
        public FolderFilingWindow(Microsoft.Office.Interop.Outlook.Folder folder) : base()
        {
            // Built and assigned as DataContext before InitializeComponent, so the bindings
            // declared in XAML find the view model as soon as the components are created.
            this.filer = new FolderFilerViewModel(this.Dispatcher, folder);
            this.DataContext = this.filer;
            this.InitializeComponent();

            const string company            = "brineLix";
            const string product            = "ValvaRo";
            // The key ends in the filing window's own segment, which keeps its saved state apart
            // from the log window's key.
            var key                         = String.Format(CultureInfo.InvariantCulture, @"Software\{0}\{1}\Batch Filer\FilingWindow\", company, product);
            // The load and save events hand this same key to the view model, so its settings are
            // stored alongside the window's state.
            var persist_window              = PersistWindowState.Start(this, key, false);
            persist_window.OnLoadState      += this.WindowState_OnLoadState;
            persist_window.OnSaveState      += this.WindowState_OnSaveState;
        }

        #endregion
        #region Properties

        /// <summary>
        /// Start command.
        /// </summary>
        public static RoutedCommand StartCommand
        {
            get { return startCommand;}
        }

        /// <summary>
        /// Stop command.
        /// </summary>
        public static RoutedCommand StopCommand
        {
            get { return stopCommand;}
        }

        /// <summary>
        /// Close command.
        /// </summary>
        public static RoutedCommand CloseCommand
        {
            get { return closeCommand;}
        }

        /// <summary>
        /// Browse command.
        /// </summary>
        public static RoutedCommand BrowseCommand
        {
            get { return browseCommand;}
        }

        /// <summary>
        /// Location command.
        /// </summary>
        public static RoutedCommand LocationCommand
        {
            get { return locationCommand;}
        }

        /// <summary>
        /// OpenLog command.
        /// </summary>
        public static RoutedCommand OpenLogCommand
        {
            get { return openLogCommand;}
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Forwards to Dispose(true) and suppresses finalization. OnClosed also calls it, so
        /// closing the window releases the view model.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Private methods
        #region Overrides

        protected override void OnClosed(EventArgs e)
        {
            // Disposing before base.OnClosed releases the view model before subscribers to the
            // Closed event run.
            this.Dispose();
            base.OnClosed(e);
        }

        #endregion

        private void Dispose(bool disposing)
        {
            // Only the view model is released here; the null check skips disposal when it is
            // absent.
            if (disposing && (this.filer != null))
            {
                this.filer.Dispose();
            }
        }

        #region Start command

        private void ExecuteStartButton(object sender, ExecutedRoutedEventArgs e)
        {
            this.filer.Start();
        }

        /// <summary>
        /// Setting Handled stops the CanExecute query from routing further up the element tree, so
        /// this handler alone decides whether the button is enabled.
        /// </summary>
        private void CanExecuteStartButton(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.filer.Startable;
            e.Handled = true;
        }

        #endregion
        #region Stop command

        private void ExecuteStopButton(object sender, ExecutedRoutedEventArgs e)
        {
            this.filer.Stop();
        }

        private void CanExecuteStopButton(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.filer.Stopable;
            e.Handled = true;
        }

        #endregion
        #region Close command

        private void ExecuteCloseButton(object sender, ExecutedRoutedEventArgs e)
        {
            this.Close();
        }

        private void CanExecuteCloseButton(object sender, CanExecuteRoutedEventArgs e)
        {
            // Closing is allowed only while filing is idle, so the window cannot be closed, and
            // its view model disposed, in the middle of a run.
            e.CanExecute = (this.filer.FilingStatus == Filing.FilingStatus.Idle);
            e.Handled = true;
        }

        #endregion
        #region Browse command

        private void ExecuteBrowseButton(object sender, ExecutedRoutedEventArgs e)
        {
            // When the command's sender is a Window, the folder dialog is owned by it; otherwise
            // the dialog opens with no owner.
            var owner = sender as Window;
            using (var dialog = new CommonOpenFileDialog())
            {
                dialog.IsFolderPicker = true;
                dialog.Multiselect    = false;
                dialog.Title          = "Select folder";

                var result = (owner != null) ? dialog.ShowDialog(owner) : dialog.ShowDialog();
                if (result == CommonFileDialogResult.Ok)
                {
                    // Only an Ok result changes the root directory; cancelling leaves it as it
                    // was.
                    this.filer.RootDirectory = dialog.FileName;
                }
            }
        }

        private void CanExecuteBrowseButton(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        #endregion
        #region Location command

        private void ExecuteLocationButton(object sender, ExecutedRoutedEventArgs e)
        {
            // Opens the locations dialog in batch-filing mode. ShowDialog returns a nullable bool,
            // and both null and false count as cancelled.
            var locations = new FilingLocationWindow(LocationsMode.BatchFiling);

            if (locations.ShowDialog().GetValueOrDefault())
            {
                // A File location stores the bare folder name. Any other protocol is prefixed with
                // its name and a colon, so protocol P with folder X becomes P:X.
                this.filer.RootDirectory = (locations.Selected.Protocol == "File")
                    ? locations.Selected.FolderName
                    : locations.Selected.Protocol + @":" + locations.Selected.FolderName;
            }
        }

        #endregion
        #region OpenLog command

        private void ExecuteOpenLogButton(object sender, ExecutedRoutedEventArgs e)
        {
            // The log window receives the log text as it is at this moment; anything logged later
            // does not appear in it.
            var log = new LogWindow(this.filer.Log.Contents);
            log.ShowDialog();
        }

        private void CanExecuteOpenLogButton(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled only once the log holds at least one character. Each query builds the full
            // string under the logger's lock.
            bool can_execute = (this.filer.Log.Contents.Length > 0);
            e.CanExecute = can_execute;
            e.Handled = true;
        }

        #endregion

        #region TitleBar

        private void TitleBarView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove lets the custom title bar move the window while the left button is held
            // down.
            this.DragMove();
        }

        private void TitleBarView_ShowHelp(object sender, EventArgs e)
        {
            Help.Show(@"H_Filing_multiple_messages.htm");
        }

        #endregion

        private void WindowState_OnLoadState(object sender, WindowStateEventArgs e)
        {
            // Passes the persistence key along so the view model restores its settings from the
            // same location as the window state.
            filer.LoadState(e.Key);
        }

        private void WindowState_OnSaveState(object sender, WindowStateEventArgs e)
        {
            filer.SaveState(e.Key);
        }

        /// <summary>
        /// Bind the "Add previously filed items" checkbox in 
        /// FilingWindow
        /// </summary>
        private void AddFiledCategory_Changed(object sender, RoutedEventArgs e)
        {
            var checkbox = sender as System.Windows.Controls.CheckBox;

            // Copies the checkbox state into the view model; the cast expects IsChecked to hold
            // true or false.
            filer.IsSelectedFilingCategory = (bool)checkbox.IsChecked;
        }

        #endregion
    }
}
