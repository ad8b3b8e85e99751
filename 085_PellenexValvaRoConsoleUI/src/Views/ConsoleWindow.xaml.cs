/*
 * Dashboard window that sets the UI culture before loading its XAML. It catches exceptions left
 * unhandled on its dispatcher, logs each one and shows a message box that closes itself.
 */
using System.Windows;
using System.Windows.Threading;
using Pellenex.ValvaRo.Text;
using Pellenex.Diagnostics;
using Pellenex.Wpf.Themes.CustomWindow;
using Pellenex.Wpf.Themes.CustomControls.MessageBox;

namespace Pellenex.ValvaRo.ConsoleUI.Views
{
    /// <summary>
    /// Console (dashboard) window definition.
    /// </summary>
    public sealed partial class ConsoleWindow : PellenexWindow
    {
        /// <summary>
        /// Constructor to initialize window.
        /// </summary>
        public ConsoleWindow()
        {
            // 14.1 language ---
            LanguageSupport.initialiseUICulture();

            InitializeComponent();

            // A window's Dispatcher belongs to its UI thread, so this handler also sees unhandled
            // exceptions from other windows on that thread.
            Dispatcher.UnhandledException += new DispatcherUnhandledExceptionEventHandler(Dispatcher_UnhandledException);
        }

        /// <summary>
        /// 7.5.4 Safeguard against unhandled exceptions
        /// </summary>
        private void Dispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Marking the exception handled keeps the dispatcher running instead of letting the
            // exception end the application.
            e.Handled = true;
            var errorText = error.DashboardException;
            var caption = general.ApplicationName;
            logger.Log(errorText, e.Exception, ReportLevelType.Error);
            AutoCloseMessageBox.Show(errorText, caption, 5000);
        }

        /// <summary>
        /// Our logger object.
        /// </summary>
        private static Logger logger = new Logger("DashboardUI");
    }
}
