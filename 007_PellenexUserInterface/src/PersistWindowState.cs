/*
 * Remembers a form's position, size and window state between runs in a per-user registry key.
 * Start builds an instance, and when it is given a form, Parent hooks that form's Load, Closing,
 * Resize and Move events. Resize and Move keep the last normal-state bounds and the current state
 * in fields. Closing writes those fields when saveSession is set, and Load reads them back.
 * OnLoadState and OnSaveState pass the open key to subscribers so they can store or read extra
 * values in it.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Pellenex.UserInterface
{
    public class PersistWindowState
    {
        #region Parent Form

        private Form parent;
        private bool saveSession;
        private string regPath;
        private bool allowSaveMinimized;
        bool firstRun = true;

        /// <summary>
        /// When parent is null no events are hooked until Parent is called.
        /// </summary>
        private PersistWindowState(Form parent, bool saveSession, string regPath)
        {
            if (parent != null)
                Parent(parent);

            this.saveSession = saveSession;
            this.regPath = regPath;
        }

        #endregion

        #region Events

        public event EventHandler<WindowStateEventArgs> OnLoadState;
        public event EventHandler<WindowStateEventArgs> OnSaveState;

        public static PersistWindowState Start(Form parent, bool saveSession, string regPath)
        {
            return new PersistWindowState(parent, saveSession, regPath);
        }

        #endregion

        public void Parent(Form parentForm)
        {
            parent = parentForm;

            parent.Load += OnLoad;
            parent.Closing += OnClosing;
            parent.Resize += OnResize;
            parent.Move += OnMove;
        }

        #region Private Methods

        /// <summary>
        /// These hold the bounds from the last time the form was in the Normal state, so a
        /// maximized form still saves and restores its un-maximized size.
        /// </summary>
        private int normalLeft;
        private int normalTop;
        private int normalWidth;
        private int normalHeight;
        private FormWindowState windowState;

        private void OnLoad(object sender, EventArgs e)
        {
            if (saveSession)
            {
                RegistryKey key = Registry.CurrentUser.OpenSubKey(regPath);
                if (key != null)
                {
                    // Each missing value falls back to the form's current value. Values are cast
                    // to int, which matches the integers OnClosing writes.
                    int left = (int)key.GetValue("Left", parent.Left);
                    int top = (int)key.GetValue("Top", parent.Top);
                    int width = (int)key.GetValue("Width", parent.Width);
                    int height = (int)key.GetValue("Height", parent.Height);
                    FormWindowState formWindowState = (FormWindowState)key.GetValue("WindowState", (int)parent.WindowState);

                    // The saved bounds apply only if the saved top-left corner lies on a connected
                    // screen. For example, Left = -1500 with a single screen spanning 0..1920
                    // keeps the form's default location and size, but the window state is still
                    // applied.
                    foreach (Screen screen in Screen.AllScreens)
                    {
                        if (screen.Bounds.Contains(left, top))
                        {
                            parent.Location = new System.Drawing.Point(left, top);
                            parent.Size = new System.Drawing.Size(width, height);
                            break;
                        }
                    }

                    parent.WindowState = formWindowState;

                    if (OnLoadState !=null)
                        OnLoadState(this, new WindowStateEventArgs(key));
                }
            }
            else
            {
                // On a Load after the first one, with the form visible, the remembered normal
                // bounds and state are reapplied.
                if (!saveSession && parent.Visible && !firstRun)
                {
                    parent.Location = new System.Drawing.Point(normalLeft, normalTop);
                    parent.Size = new System.Drawing.Size(normalWidth, normalHeight);
                    parent.WindowState = windowState;
                }
            }

            // The first Load captures the starting bounds, so Closing has real values to write
            // even if the form never moves or resizes.
            if (firstRun)
            {
                normalLeft = parent.Left;
                normalTop = parent.Top;
                normalHeight = parent.Height;
                normalWidth = parent.Width;
                firstRun = false;
            }

        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            if (saveSession)
            {
                // CreateSubKey opens the key if it exists, or creates it otherwise.
                RegistryKey key = Registry.CurrentUser.CreateSubKey(regPath);

                key.SetValue("Left", normalLeft);
                key.SetValue("Top", normalTop);
                key.SetValue("Width", normalWidth);
                key.SetValue("Height", normalHeight);
                // Unless allowSaveMinimized is set, a minimized form is stored as Normal so it
                // does not reopen minimized.
                if (!allowSaveMinimized && windowState == FormWindowState.Minimized) windowState = FormWindowState.Normal;
                key.SetValue("WindowState", (int)windowState);

                if (OnSaveState != null)
                    OnSaveState(this, new WindowStateEventArgs(key));
            }
        }

        private void OnResize(object sender, EventArgs e)
        {
            // Size is recorded only in the Normal state, so maximizing or minimizing does not
            // overwrite the restore size.
            if (parent.WindowState == FormWindowState.Normal)
            {
                normalWidth = parent.Width;
                normalHeight = parent.Height;
            }
        }

        private void OnMove(object sender, EventArgs e)
        {
            if (parent.Visible && parent.WindowState == FormWindowState.Normal)
            {
                normalLeft = parent.Left;
                normalTop = parent.Top;
            }

            // The window state is refreshed on every Move, whatever the state, and this value is
            // what Closing stores.
            this.windowState = parent.WindowState;
        }
        #endregion
    }
}
