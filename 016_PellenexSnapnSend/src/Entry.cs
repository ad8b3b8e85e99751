/*
 * Shows the splash screen, then creates and runs App on an STA thread; Bootstrapper closes the
 * splash before modules initialize.
 */
using System;
using System.Windows;
using Pellenex.SnapnSend.Infrastructure;

namespace Pellenex.SnapnSend
{
    public class Entry
    {
        [STAThread]
        [System.Diagnostics.DebuggerNonUserCode]
        public static void Main()
        {
            SplashScreenHelper.Instance.ShowSplashScreen();
            App app = new App();
            app.InitializeComponent();
            app.Run();
        }
    }
}
