/*
 * Keeps the date filter on one of two sources, a toolbar trackbar or a separate date window, and
 * forwards date changes from either one through its own DateChanged event. The window is created
 * only when first shown. When the window shows or hides, the trackbar is enabled only while the
 * window is hidden, the button's checked state follows the window, and the newly active source
 * re-raises its date. Every handler checks for disposal first and throws ObjectDisposedException
 * once the presenter is disposed.
 */
using System;
using System.Windows.Forms;

using Common.Statistics;

namespace MmSearch
{
    /// <summary>
    /// Presents the date range selection window.
    /// </summary>
    public class DateSelectionPresenter : IDisposable
    {
        /// <summary>
        /// Null until VerifySelectionWindow creates it on first show; Close and Dispose skip it
        /// while it is still null.
        /// </summary>
        private DateSelectionWindow dateSelectionWindow;
        private readonly Form formView;
        private readonly ToolStripTrackBar trackBar;
        private readonly ToolStripButton buttonSentDate;
        private bool disposed;

        internal DateSelectionPresenter(Form formView, ToolStripTrackBar trackBar, ToolStripButton buttonSentDate)
        {
            this.formView = formView;

            this.trackBar = trackBar;
            // Both the trackbar and the window feed OnDateChanged, so DateChanged listeners get a
            // single stream whichever control is active.
            this.trackBar.DateChanged += OnDateChanged;

            this.buttonSentDate = buttonSentDate;
            this.buttonSentDate.Click += ButtonSentDate_Click;
        }

        internal event EventHandler<EventArgs> DateChanged;

        /// <summary>
        /// Dispose date selection
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        internal void Close()
        {
            CheckDisposed();

            if (dateSelectionWindow != null)
            {
                dateSelectionWindow.Close();
            }
        }

        /// <summary>
        /// Dispose date selection
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (dateSelectionWindow != null)
                {
                    dateSelectionWindow.Dispose();
                }

                disposed = true;
            }
        }

        private void ButtonSentDate_Click(object sender, EventArgs e)
        {
            CheckDisposed();

            Common.Statistics.ValvaRo.Logger.AddFeatureUsage("MmSearch::SelectDateRange");

            // Checked mirrors the window's visibility, as set in
            // DateSelectionWindow_VisibleChanged, so an unchecked button shows the window and a
            // checked one hides it.
            Show(buttonSentDate.Checked);
        }

        private void Show(bool isVisible)
        {
            CheckDisposed();

            VerifySelectionWindow();

            if (!isVisible)
            {
                dateSelectionWindow.Show(formView);
            }
            else
            {
                dateSelectionWindow.Hide();
            }
        }

        private void VerifySelectionWindow()
        {
            CheckDisposed();

            if (dateSelectionWindow == null)
            {
                dateSelectionWindow = new DateSelectionWindow();
                dateSelectionWindow.VisibleChanged += DateSelectionWindow_VisibleChanged;
                dateSelectionWindow.DateChanged += OnDateChanged;
            }
        }

        private void DateSelectionWindow_VisibleChanged(object sender, EventArgs e)
        {
            CheckDisposed();

            bool isWindowVisible = dateSelectionWindow.Visible;
            // Only one date source is usable at a time: the trackbar is disabled while the window
            // is open.
            trackBar.Enabled = !isWindowVisible;
            buttonSentDate.Checked = isWindowVisible;

            // After a switch, the now active source raises its current date so listeners move to
            // its range instead of keeping the one just left.
            if (isWindowVisible)
            {
                dateSelectionWindow.OnDateChanged();
            }
            else
            {
                trackBar.OnDateChanged();
            }
        }

        private void OnDateChanged(object sender, EventArgs e)
        {
            CheckDisposed();

            DateChanged?.Invoke(sender, e);
        }

        private void CheckDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
        }
    }
}
