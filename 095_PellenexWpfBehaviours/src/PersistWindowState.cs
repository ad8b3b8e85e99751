using System;
using System.ComponentModel;
using System.Windows;
using Microsoft.Win32;

namespace Pellenex.Wpf.Behaviours
{
    /// <summary>
    /// Saves a window's normal-state position (and size, when asked) and window state under a
    /// per-user registry key when it closes, and puts them back when it next loads. Create one
    /// through Start.
    /// </summary>
    public class PersistWindowState
    {
        private readonly Window parent;
        private readonly string regPath;
        private readonly bool persistSize;

        private PersistWindowState(Window parent, string regPath, bool persistSize)
        {
            this.parent = parent;
            this.regPath = regPath;
            this.persistSize = persistSize;

            parent.SourceInitialized += this.OnLoad;
            parent.Closing += this.OnClosing;
        }

        public event EventHandler<WindowStateEventArgs> OnLoadState;
        public event EventHandler<WindowStateEventArgs> OnSaveState;

        public static PersistWindowState Start(Window parent, string regPath, bool persistSize)
        {
            return new PersistWindowState(parent, regPath, persistSize);
        }

        private void OnLoad(object sender, EventArgs e)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(this.regPath))
            {
                if (key == null)
                {
                    return;
                }

                // Each value falls back to the window's current setting if it is missing.
                var left = Convert.ToDouble(key.GetValue("Left", this.parent.Left));
                var top = Convert.ToDouble(key.GetValue("Top", this.parent.Top));
                var width = Convert.ToDouble(key.GetValue("Width", this.parent.Width));
                var height = Convert.ToDouble(key.GetValue("Height", this.parent.Height));

                // The saved position is applied only if it lies on the desktop as it is now, so a
                // window does not reopen off-screen after a monitor is removed.
                if (left >= SystemParameters.VirtualScreenLeft && top >= SystemParameters.VirtualScreenTop
                    && left < SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth
                    && top < SystemParameters.VirtualScreenTop + SystemParameters.VirtualScreenHeight)
                {
                    this.parent.WindowStartupLocation = WindowStartupLocation.Manual;
                    this.parent.Left = left;
                    this.parent.Top = top;
                    if (this.persistSize)
                    {
                        this.parent.Width = width;
                        this.parent.Height = height;
                    }
                }

                this.parent.WindowState = (WindowState)Convert.ToInt32(key.GetValue("WindowState", (int)this.parent.WindowState));

                this.OnLoadState?.Invoke(this, new WindowStateEventArgs(key));
            }
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(this.regPath))
            {
                // RestoreBounds holds the normal bounds even while maximized or minimized.
                var bounds = this.parent.WindowState == WindowState.Normal
                    ? new Rect(this.parent.Left, this.parent.Top, this.parent.Width, this.parent.Height)
                    : this.parent.RestoreBounds;

                key.SetValue("Left", (int)bounds.Left);
                key.SetValue("Top", (int)bounds.Top);
                key.SetValue("Width", (int)bounds.Width);
                key.SetValue("Height", (int)bounds.Height);
                // A window closed while minimized is saved as Normal, so it does not reopen
                // minimized.
                var state = this.parent.WindowState == WindowState.Minimized ? WindowState.Normal : this.parent.WindowState;
                key.SetValue("WindowState", (int)state);

                this.OnSaveState?.Invoke(this, new WindowStateEventArgs(key));
            }
        }
    }
}
