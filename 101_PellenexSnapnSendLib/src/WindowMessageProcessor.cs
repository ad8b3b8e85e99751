using System;
using System.Windows;
using System.Windows.Interop;

namespace Pellenex.SnapnSendLib
{
    /// <summary>
    /// Listens on a window for the shutdown message ValvaRo broadcasts, and raises Shutdown when it comes.
    /// </summary>
    public class WindowMessageProcessor
    {
        private readonly uint shutdownMessage;

        public WindowMessageProcessor(Window window)
        {
            shutdownMessage = global::ValvaRo.Common.Native.Wrappers.RegisterWindowMessage("ValvaRo-Shutdown-Message");
            // The window may not be shown yet, so its handle is made here.
            HwndSource.FromHwnd(new WindowInteropHelper(window).EnsureHandle()).AddHook(WndProc);
        }

        public event EventHandler Shutdown;

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam, ref bool handled)
        {
            if (msg == shutdownMessage)
            {
                handled = true;
                EventHandler handler = Shutdown;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
            return IntPtr.Zero;
        }
    }
}
