/*
 * Hosts the wizard window and controls how it closes. A launch message builds the view with a
 * fresh WizardViewModel and shows it modally. A close message closes it either directly or through
 * the Closing handler, which asks the user to confirm and then cancels any running process.
 * Dispose releases the logger instance and clears every registration on the shared mediator.
 */
namespace Pellenex.ValvaRo.BackupAndRestore.Model
{
    using Pellenex.ValvaRo.BackupAndRestore.Enums;
    using Pellenex.ValvaRo.BackupAndRestore.Logger;
    using Pellenex.ValvaRo.BackupAndRestore.ViewModels;
    using Pellenex.ValvaRo.BackupAndRestore.Views;
    using Pellenex.Wpf.Themes.CustomControls.MessageBox;
    using System;
    using System.ComponentModel;
    using System.Windows;

    public class BackupRestoreWindow : IDisposable
    {
        private WizardView wizardview;
        private WizardViewModel wizardViewModel;
        private bool disposed;

        public BackupRestoreWindow()
        {
            Communicator.BackupAndRestoreCommunicator.Register(MediatorMessage.LaunchApplication, this.LaunchApplication);
            Communicator.BackupAndRestoreCommunicator.Register(MediatorMessage.CloseBackupRestoreView, this.CloseBackupRestoreView);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// UnregisterAllMessages clears the registrations on the shared mediator, including those
        /// made by the progress model and the wizard, so no mediator message reaches any of them
        /// afterwards.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (BackupRestoreLogger.Instance != null)
                    {
                        BackupRestoreLogger.ReleaseCurrentInstance();
                    }

                    if (Communicator.BackupAndRestoreCommunicator != null)
                    {
                        Communicator.BackupAndRestoreCommunicator.UnregisterAllMessages();
                    }

                    this.disposed = true;
                }
            }
        }

        private void LaunchApplication(object paramter)
        {
            BackupRestoreLogger.Instance.Log("Launching the wizard view", string.Empty, Diagnostics.ReportLevelType.Info);
            this.wizardview = new WizardView();
            this.wizardViewModel = new WizardViewModel();
            this.wizardview.DataContext = this.wizardViewModel;
            this.wizardview.Closing += this.wizardview_Closing;
            // ShowDialog blocks until the window closes, so the launch message's sender waits here
            // for the whole wizard session.
            this.wizardview.ShowDialog();
        }

        private void CloseBackupRestoreView(object parameter)
        {
            BackupRestoreLogger.Instance.Log("Trying to close the view", string.Empty, Diagnostics.ReportLevelType.Info);
            if (this.wizardview != null)
            {
                // A true parameter, sent when the wizard's Next is used on its last page, detaches
                // the confirmation handler so the window closes without a prompt. False or any
                // non-bool value, as sent by Cancel, leaves the handler attached, so Close below
                // asks first.
                if (parameter is bool && (bool)parameter)
                {
                    this.wizardview.Closing -= this.wizardview_Closing;
                    BackupRestoreLogger.Instance.Log("Closing the view", string.Empty, Diagnostics.ReportLevelType.Info);
                }

                this.wizardview.Close();
            }
        }

        private void wizardview_Closing(object sender, CancelEventArgs e)
        {
            // Yes asks the view model to cancel a running process. Setting e.Cancel to the negated
            // answer keeps the window open when the user picks No.
            bool result = CustomMessageBox.Show(Properties.Resources.CloseApplicationMessage, MessageBoxButton.YesNo, Properties.Resources.BackupAndRestoreTitle, MessageBoxIcon.Warning);
            if (result)
            {
                this.wizardViewModel.CancelBackupRestoreProcess();
                BackupRestoreLogger.Instance.Log("Cancelling the process and closing the view", string.Empty, Diagnostics.ReportLevelType.Info);
            }

            e.Cancel = !result;
        }
    }
}
