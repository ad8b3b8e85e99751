/*
 * Keeps at most one folder filing window open at a time. Show creates the window for the given
 * Outlook folder when none exists and hooks its Closed event, whose handler clears the static
 * field so a later call can build a new one. If a window already exists, a message box is shown
 * instead, and that existing window is brought forward again.
 */
namespace Pellenex.ValvaRo.Workflow
{
    using System;
    using Pellenex.UserInterface;
    /// <summary>
    /// Workflow entry process.
    /// </summary>
    public static class BatchFiler
    {
        #region Fields

        /// <summary>
        /// Non-null only while a window is open.
        /// </summary>
        private static FolderFilingWindow filingWindow;

        #endregion

        #region Public Methods

        [System.CLSCompliant(false)]
        public static void Show(Microsoft.Office.Interop.Outlook.Folder folder)
        {
            if (filingWindow == null)
            {
                filingWindow = new FolderFilingWindow(folder);
                filingWindow.Closed += FilingWindow_Closed;
            }
            else
            {
                string caption = "ValvaRo";
                string message = "ValvaRo Folder Filer is already running and can't start new instance";
                string info = "Please stop existing instance.";

                CustomMessageBox.Show(caption, message, info);
            }

            // Ensure the window appears in front of outlook.
            filingWindow.Topmost = true;
            // Toggling Topmost around Show raises the window above Outlook without leaving it
            // pinned on top.
            filingWindow.Show();
            filingWindow.Topmost = false;
        }

        #endregion

        #region Events

        private static void FilingWindow_Closed(object sender, EventArgs e)
        {
            // Lets the next Show call create a new window.
            filingWindow = null;
        }

        #endregion
    }
}
