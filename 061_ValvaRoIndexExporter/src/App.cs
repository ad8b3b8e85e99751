using System;
using System.Reflection;
using Cyredor;
using Pellenex.UserInterface;
using Microsoft.Win32;
using Pellenex.Diagnostics;
using System.Windows;

namespace ValvaRo.IndexExporter
{
    public class App : Application
    {
        private IndexExporterWindow window;

        #region Methods

        /// <summary>
        /// Displays an instance of the window if it is missing and brings to front if it's active.
        /// </summary>
        /// <param name="eventArgs">Contains Custom Data.</param>
        public void Activate(Microsoft.VisualBasic.ApplicationServices.StartupNextInstanceEventArgs eventArgs)
        {
            // Restores a minimized window before it is focused.
            this.window.WindowState = System.Windows.WindowState.Normal;

            this.window.Focus();

            // Setting Topmost and then clearing it lifts the window above others without leaving
            // it pinned on top.
            this.window.Topmost = true;
            this.window.Topmost = false;

            this.window.Activate();
        }

        /// <summary>
        /// Disposes managed resources.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            Boolean protected_sm_Valid = false;
            Assembly applicationAssembly;
            
            applicationAssembly = Assembly.GetExecutingAssembly();

            using (StartupController startupController = new StartupController("ValvaRo", applicationAssembly))
            {
                // The check runs inside the StartupController scope, and that controller is
                // disposed before any window opens.
                protected_sm_Valid = ProtectionHelper.isSharedMemoryProtectionValid("BSM-961a29fc-adc0-11e3-a5e2-0800200c9a66-15-4");
            }

            if (protected_sm_Valid)
            {
                // The window is assigned before ShowDialog blocks, so Activate has a window to
                // bring forward while the dialog is open.
                this.window = new IndexExporterWindow();

                window.ShowDialog();
            }
            else
            {
                // When the check fails, the user is told that ValvaRo and Outlook must be
                // running, and the application shuts down without ever opening a window.
                ShowStartupProblemMessage();
                Shutdown();
            }
        }

        private void ShowStartupProblemMessage()
        {
            string title = "ValvaRo";
            string message01 = "ValvaRo and Outlook need to be running for \"Index Exporter\" to work";
            string message02 = "Please restart Outlook.";
            CustomMessageBox.Show(title, message01, message02);
        }
        #endregion Methods
    }
}
