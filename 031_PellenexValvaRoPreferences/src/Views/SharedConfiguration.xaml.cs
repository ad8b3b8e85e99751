/*
 * Code-behind for the SharedConfig window, which leaves the minimized state and comes to the front
 * when SingleInstanceApplication.WM_SHOWME arrives. The message hook is added in
 * OnSourceInitialized, when the native window handle first exists.
 */
using Pellenex.ValvaRo.Preferences.ViewModels;
using Pellenex.ValvaRo.Preferences.Views;
using System;
using System.Windows;

namespace Pellenex.ValvaRo.Preferences.Views
{
    /// <summary>
    /// Interaction logic for SharedConfig.xaml
    /// </summary>
    public partial class SharedConfig
    {
        public SharedConfig()
        {
            this.InitializeComponent();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            var source = PresentationSource.FromVisual(this) as System.Windows.Interop.HwndSource;
            source.AddHook(WndProc);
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
                // Raising Topmost and then restoring its old value brings the window forward
                // without changing its topmost setting.
                Topmost = true;
                Topmost = top;
            }

            return IntPtr.Zero;
        }
    }
}
