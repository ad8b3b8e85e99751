/*
 * Keeps at most one batch filing window through a static field: Show creates it, optionally with a
 * file path, or warns that one is running and brings the existing one forward; the Closed handler
 * clears the field so a later call can open a new window.
 */
using System;
using System.Windows;

namespace ValvaRo.BatchPstFiling
{
    public static class BatchFiler
    {
        private static BatchPstFilingWindow filingWindow;

        [CLSCompliant(false)]
        public static void Show(string filePath = "")
        {
            if (filingWindow == null)
            {
                if (string.IsNullOrEmpty(filePath))
                {
                    filingWindow = new BatchPstFilingWindow();
                }
                else
                {
                    filingWindow = new BatchPstFilingWindow(filePath);
                }

                filingWindow.Closed += FilingWindow_Closed;
            }
            else
            {
                string title = "ValvaRo";
                string message = "ValvaRo Pst Filer is already running and can't start new instance";
                string instructionText = "Please stop existing instance.";
                Pellenex.UserInterface.CustomMessageBox.Show(title, message, instructionText);
            }

            // Toggling Topmost around Show brings the window to the front without leaving it
            // pinned above others.
            filingWindow.Topmost = true;
            filingWindow.Show();
            filingWindow.Topmost = false;
        }

        private static void FilingWindow_Closed(object sender, EventArgs e)
        {
            filingWindow = null;
        }
    }
}
