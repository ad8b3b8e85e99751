/*
 * Starts the preferences window as a single instance. With exactly two command-line arguments, the
 * first becomes the sustaining flag and the second chooses a settings page by its description.
 * Otherwise the flag is true and the Filing page opens. A later launch calls PostMessage and shuts
 * itself down. The first instance registers mediator handlers that let other code change the
 * shutdown mode or close the app, then shows the window through Manager.
 */
using Pellenex.ValvaRo.Preferences.Enums;
using Pellenex.ValvaRo.Preferences.Helpers;
using Pellenex.ValvaRo.Preferences.Model;
using static Pellenex.ValvaRo.Preferences.Model.Communicator;
using System;
using System.Windows;
using System.Windows.Threading;

namespace Pellenex.ValvaRo.Preferences
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // bool.Parse throws on anything but "true" or "false" (case-insensitive). With one or
            // three arguments the flag stays true and the page argument is ignored.
            bool isSustainingInstance = e.Args.Length == 2 ? bool.Parse(e.Args[0]) : true;

            SingleInstanceApplication.SetGuid(isSustainingInstance);
            if (SingleInstanceApplication.IsFirst())
            {
                // The finally block releases the mutex even when startup or Show throws.
                try
                {
                    base.OnStartup(e);

                    PreferenceCommunicator.Register(MediatorMessage.SetShutdownMode, SetShutDownMode);
                    PreferenceCommunicator.Register(MediatorMessage.ShutdownApplication, ShutDownApplication);

                    var pageName = Enums.SettingPage.GeneralFilingPreferences;
                    if (e.Args.Length == 2)
                    {
                        var parName = e.Args[1];

                        // Page descriptions are matched case-insensitively and the first match
                        // wins; an unknown name leaves the first (Filing) page.
                        foreach (Enums.SettingPage page in Enum.GetValues(typeof(Enums.SettingPage)))
                        {
                            var enumName = EnumAttributes.GetDescription(page);

                            if (enumName.Equals(parName, StringComparison.InvariantCultureIgnoreCase))
                            {
                                pageName = page;
                                break;
                            }
                        }
                    }

                    Manager.Show(isSustainingInstance, null, pageName);
                }
                finally
                {
                    SingleInstanceApplication.ReleaseMutex();
                }
            }
            else
            {
                SingleInstanceApplication.PostMessage();
                this.Shutdown();
                return;
            }
        }


        private void SetShutDownMode(object parameter)
        {
            // This is an unboxing cast, so any parameter that is not a boxed ShutdownMode throws
            // InvalidCastException.
            ShutdownMode mode = (ShutdownMode)parameter;
            this.ShutdownMode = mode;
        }

        private void ShutDownApplication(object parameter)
        {
            // The parameter is ignored.
            Shutdown();
        }
    }
}
