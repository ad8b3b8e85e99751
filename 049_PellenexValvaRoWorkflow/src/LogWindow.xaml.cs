/*
 * Displays a fixed piece of log text. The constructor wraps the given string in a
 * LogWindowViewModel, and when the window loads, that text is copied into the contents control.
 * Two static routed commands, both always enabled, copy the same text to the clipboard or close
 * the window. Window state is persisted through PersistWindowState under the log window's own key.
 */
namespace Pellenex.ValvaRo.Workflow
{
    using Pellenex.Wpf.Behaviours;
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for LogWindow.xaml
    /// </summary>
    public sealed partial class LogWindow
    {
        #region Fields

        private static readonly RoutedCommand copyCommand = new RoutedCommand();
        private static readonly RoutedCommand closeCommand = new RoutedCommand();
        private LogWindowViewModel logging;

        #endregion
        #region Constructors

        public LogWindow(string contents) : base()
        {
            this.logging = new LogWindowViewModel(contents);
            InitializeComponent();

            const string company = "brineLix";
            const string product = "ValvaRo";
            var key = String.Format(CultureInfo.InvariantCulture, @"Software\{0}\{1}\Batch Filer\LogWindow\", company, product);
            // No load or save handlers are attached here, unlike in the filing window.
            PersistWindowState.Start(this, key, true);
        }

        #endregion
        #region Properties

        /// <summary>
        /// Copy command.
        /// </summary>
        public static RoutedCommand CopyCommand
        {
            get { return copyCommand;}
        }

        public static RoutedCommand CloseCommand
        {
            get { return closeCommand;}
        }

        #endregion

        #region Private methods
        #region Events

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The text is set once, on load; later changes to the view model's Contents are not
            // pushed to the control by this code.
            this.contents.Text = this.logging.Contents;
        }

        #endregion

        #region Copy command

        private void ExecuteCopyButton(object sender, ExecutedRoutedEventArgs e)
        {
            // Copies the text held by the view model, which is the same text that was shown on
            // load.
            Clipboard.SetText(this.logging.Contents);
        }

        private void CanExecuteCopyButton(object sender, CanExecuteRoutedEventArgs e)
        {
            // Copy and close are always available, even when the log text is empty.
            e.CanExecute = true;
            e.Handled    = true;
        }

        #endregion
        #region Close command

        private void ExecuteCloseButton(object sender, ExecutedRoutedEventArgs e)
        {
            this.Close();
        }

        private void CanExecuteCloseButton(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        #endregion

        #endregion
    }
}
