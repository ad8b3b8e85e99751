/*
 * Code-behind for the main preferences window: it closes itself when a NowModeWatcher reports a
 * change, and restores and raises itself when SingleInstanceApplication.WM_SHOWME arrives. The
 * watcher is optional; when TryCreate returns null, neither the Changed nor the Closed handler is
 * attached.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using Pellenex.ValvaRo.Preferences.Helpers;

namespace Pellenex.ValvaRo.Preferences.Views
{
    /// <summary>
    /// Interaction logic for PreferencesUI.xaml
    /// </summary>
    public partial class PreferencesUI
    {
        readonly Helpers.NowModeWatcher nowModeWatcher;

        public PreferencesUI()
        {
            InitializeComponent();

            nowModeWatcher = Helpers.NowModeWatcher.TryCreate();
            if (nowModeWatcher != null)
            {
                nowModeWatcher.Changed += OnNowModeChanged;
                // OnClosed is attached only alongside the Changed handler, and it unsubscribes and
                // disposes the watcher, so it never runs with a null watcher.
                Closed += OnClosed;
            }
        }
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            var source = PresentationSource.FromVisual(this) as System.Windows.Interop.HwndSource;
            source.AddHook(WndProc);
        }
        private void OnNowModeChanged(object sender, EventArgs e)
        {
            // BeginInvoke queues Close onto the window's dispatcher, whichever thread raised
            // Changed.
            Dispatcher.BeginInvoke(new Action(Close));
        }

        private void OnClosed(object sender, EventArgs e)
        {
            Closed -= OnClosed;
            nowModeWatcher.Changed -= OnNowModeChanged;
            nowModeWatcher.Dispose();
        }

        IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam, ref bool handled)
        {
            if (msg == Helpers.SingleInstanceApplication.WM_SHOWME)
            {
                if (WindowState == System.Windows.WindowState.Minimized)
                {
                    WindowState = System.Windows.WindowState.Normal;
                }
                bool top = Topmost;
                // Setting Topmost to true and then back to its old value brings the window to the
                // front without leaving it pinned there.
                Topmost = true;
                Topmost = top;
            }

            return IntPtr.Zero;
        }
    }
}
