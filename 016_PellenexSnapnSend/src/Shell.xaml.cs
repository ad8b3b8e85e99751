/*
 * Main window: once its handle exists it adds a window procedure hook that marks one message as
 * handled, and on load it switches to software-only rendering when the ForceSoftwareRendering
 * setting is on.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Interop;
using Pellenex.SnapnSend.Infrastructure;
using Pellenex.SnapnSend.Infrastructure.GlobalEvents;
using Pellenex.Wpf.Themes.CustomWindow;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.UnityExtensions;
using SnapnSendLib = Pellenex.SnapnSendLib;

namespace Pellenex.SnapnSend
{
    public partial class Shell : PellenexWindow
    {
        SnapnSendLib.WindowMessageProcessor messagesProcessor;

        public Shell()
        {
            InitializeComponent();
        }

        static private IntPtr WindowProc(
          IntPtr hwnd,
          int msg,
          IntPtr wParam,
          IntPtr lParam,
          ref bool handled)
        {
            int sendmessage = 0x0024;
            // Setting handled stops WPF and later hooks from processing this message, and the
            // returned zero becomes its result.
            if (msg == sendmessage) handled = true;

            return IntPtr.Zero;
        }

        // Force software rendering when the settings require it
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (Infrastructure.Properties.Settings.Default.ForceSoftwareRendering)
            {
                // The presentation source exists once the window has loaded, which is why this
                // runs in OnLoaded.
                var hwndSource = PresentationSource.FromVisual(this) as HwndSource;

                hwndSource.CompositionTarget.RenderMode = RenderMode.SoftwareOnly;
            }
        }

        private void OnSourceInitialized(object sender, EventArgs e)
        {
            var window = sender as Window;
            if (window != null)
            {
                HwndSource source = HwndSource.FromHwnd(new WindowInteropHelper(window).Handle);
                // SourceInitialized is the first point where the window handle exists, so the hook
                // is attached here.
                source.AddHook(new HwndSourceHook(WindowProc));
            }
        }
    }
}
