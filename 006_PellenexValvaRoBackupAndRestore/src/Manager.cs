/*
 * Show builds the wizard window, then broadcasts LaunchApplication through the communicator. Any
 * exception from that broadcast is logged at high level and shown in an error box with the
 * exception message appended. The window is disposed whether the broadcast succeeds or fails.
 */
using Pellenex.ValvaRo.BackupAndRestore.Logger;
using Pellenex.ValvaRo.BackupAndRestore.Model;
using static Pellenex.ValvaRo.BackupAndRestore.Model.Communicator;
using Pellenex.Wpf.Themes.CustomControls.MessageBox;
using System;

namespace Pellenex.ValvaRo.BackupAndRestore
{
    /// <summary>
    /// Business logic class
    /// </summary>
    public class Manager
    {      
        /// <summary>
        /// Solves memory leak
        /// </summary>        
        public static void Show()
        {
            // The window is created outside the try block, so it exists for the finally block to
            // dispose.
            BackupRestoreWindow window = new BackupRestoreWindow();
            try
            {
                BackupAndRestoreCommunicator.NotifyColleagues(Enums.MediatorMessage.LaunchApplication, null);
            }
            catch (Exception ex)
            {
                BackupRestoreLogger.Instance.Log(ex.Message, ex, Pellenex.Diagnostics.ReportLevelType.High);

                CustomMessageBox.Show(Properties.Resources.ErrorMessage + "\nError details: " + ex.Message, Properties.Resources.BackupAndRestoreTitle, MessageBoxIcon.Error);
            }
            finally
            {
                // Runs after the broadcast returns or throws, so the window is released on both
                // paths.
                window.Dispose();
            }
        }
    }
}
