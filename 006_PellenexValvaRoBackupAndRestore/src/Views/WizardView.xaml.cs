/*
 * Window code-behind that hooks the Win32 message loop once the window handle exists. On
 * WM_SHOWME_BACKUPRESTORE it restores a minimized window and brings it to the front.
 */
using Pellenex.ValvaRo.BackupAndRestore.Model;
using System;
using System.Windows;

namespace Pellenex.ValvaRo.BackupAndRestore.Views
{
    /// <summary>
    /// Interaction logic for WizardView.xaml
    /// </summary>
    public partial class WizardView
    {
        public WizardView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The HwndSource exists only once the source is initialized, so the hook is added here
        /// rather than in the constructor.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            (PresentationSource.FromVisual(this) as System.Windows.Interop.HwndSource).AddHook(
                new System.Windows.Interop.HwndSourceHook(WndProc));
        }
        
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam, ref bool handled)
        {          
            if (msg == SingleInstanceApplication.WM_SHOWME_BACKUPRESTORE)
            {
                if (this.WindowState == WindowState.Minimized)
                {
                    WindowState = WindowState.Normal;
                }

                // Setting Topmost to true and then back to the saved value raises the window above
                // the others without leaving it permanently topmost.
                bool topMost = Topmost;
                Topmost = true;
                Topmost = topMost;
            }

            // handled is never set, so every message, including this one, still gets its normal
            // processing.
            return IntPtr.Zero;
        }
    }
}
