/*
 * Starts the app by creating a controller that monitors it, then checking a shared-memory
 * protection flag and shutting down with a message if the check fails. When the check passes, it
 * reads an optional startup mode from the first command-line argument and prepares settings and UI
 * culture. It then runs the markup file upgrade dialog if the settings ask for it, and hands
 * control to the Bootstrapper. Any exception thrown during these steps shows its message and stack
 * trace and shuts the app down. The controller created here is disposed in OnExit.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Globalization;
using System.Windows;
using Pellenex.SnapnSend.Infrastructure;
using Pellenex.UserInterface;

namespace Pellenex.SnapnSend
{
    public partial class App : Application
    {
        private Cyredor.StartupController cyredorStartupController;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            try
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                // Create a startup controller object which monitors this app.
                cyredorStartupController = new Cyredor.StartupController("ValvaRo", assembly);

                // Check that the shared memory protection of the host applications is valid
                bool protectionActivated = Cyredor.ProtectionHelper.isSharedMemoryProtectionValid("BSM-961a29fc-adc0-11e3-a5e2-0800200c9a66-15-4");

                // Shutdown only requests the exit, so the return is what stops settings, culture
                // and bootstrapper work from running after a failed check.
                if (!protectionActivated)
                {
                    string title = "Snap'n'Send";
                    string message = "ValvaRo and Outlook need to be running for \"Snap'n'Send\" to work";
                    string message2 = "Please restart Outlook.";
                    CustomMessageBox.Show(title, message, message2);

                    Application.Current.Shutdown();
                    return;
                }

                int intStartupMode;
                // Only the first argument is read; a missing or non-numeric one leaves StartupMode
                // untouched, while for example "2" is cast straight to the enum value 2.
                if (e.Args.Length > 0 && Int32.TryParse(e.Args[0], out intStartupMode))
                {
                    GlobalProperties.Instance.StartupMode = (StartupMode)intStartupMode;
                }

                // Settings are upgraded and validated before the next lines read UICulture from
                // them.
                SettingsHelper.Instance.UpgradeIfNecessary();
                SettingsHelper.Instance.MakeValid();

                Thread.CurrentThread.CurrentUICulture = Infrastructure.Properties.Settings.Default.UICulture;
                // The Language default is overridden before any window exists, so WPF elements
                // format text with CultureInfo.CurrentCulture rather than the default language.
                FrameworkElement.LanguageProperty.OverrideMetadata(
                    typeof(FrameworkElement),
                    new FrameworkPropertyMetadata(
                        System.Windows.Markup.XmlLanguage
                            .GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));


                // We need to upgrade the file extension of markups from '.ssf' to '.ssfx'
                if (Infrastructure.Properties.Settings.Default.CallFileUpgrade)
                {
                    // Upgrade the file names of markups from '.ssf' to '.ssfx'
                    FileUpgradeWindow fileUpgradeWindow = new FileUpgradeWindow();
                    // ShowDialog blocks until the upgrade window closes, so the bootstrapper
                    // starts only after the conversion finishes.
                    fileUpgradeWindow.ShowDialog();
                }

                Bootstrapper bootstrapper = new Bootstrapper();
                bootstrapper.Run();
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    ex.Message + Environment.NewLine + ex.StackTrace
                    );
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// The controller may be null if OnStartup failed before creating it.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            // Dispose our startup controller before calling base.OnExit
            if (cyredorStartupController != null) cyredorStartupController.Dispose();

            base.OnExit(e);
        }
    }
}
