/*
 * Shows the collections window after a protection check passes, and feeds later launch arguments
 * into that same window. OnStartup runs the check inside a startup controller scope. On success it
 * hands up to two command-line arguments to WindowServices, subscribes to its location-added event
 * and shows the window; on failure it shows a message and shuts down. Activate and
 * Window_LocationsAdded both rely on the window field set during OnStartup, so they only work
 * after a successful startup.
 */
using System;
using System.Reflection;
using System.Windows;
using Cyredor;
using Microsoft.VisualBasic.ApplicationServices;
using Pellenex.ValvaRo.Collections.Utilities.Model;
using Pellenex.ValvaRo.Collections.Utilities.Locations;
using Pellenex.ValvaRo.Collections.Workflow;
using Pellenex.UserInterface;

namespace Pellenex.ValvaRo.Collections
{
    public partial class App : Application, IDisposable
    {
        private WindowServices window;

        public void Activate(StartupNextInstanceEventArgs eventArgs)
        {
            if (eventArgs.CommandLine.Count > 0)
            {
                var parameter1 = string.Empty;
                var parameter2 = string.Empty;

                var numberOfParameters = eventArgs.CommandLine.Count;

                parameter1 = eventArgs.CommandLine[0];

                // With three or more arguments only the first is used and parameter2 stays empty.
                if (numberOfParameters == 2)
                {
                    parameter2 = eventArgs.CommandLine[1];
                }

                // This only runs when at least one argument arrives, so a bare relaunch just
                // brings the window forward without reloading.
                window.ViewModel.Load(parameter1, parameter2);
            }

            window.CollectionsWindow.WindowState = System.Windows.WindowState.Normal;
            window.CollectionsWindow.Focus();
            // Setting Topmost on and then off raises the window above others without leaving it
            // pinned on top.
            window.CollectionsWindow.Topmost = true;
            window.CollectionsWindow.Topmost = false;
            window.CollectionsWindow.Activate();
        }


        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }

        protected override void OnStartup(System.Windows.StartupEventArgs e)
        {
            bool isValid;

            var executingAssembly = Assembly.GetExecutingAssembly();
            // The controller lives only for the check and is disposed as soon as the result is
            // stored.
            using (new StartupController("ValvaRo", executingAssembly))
            {
                isValid = ProtectionHelper.isSharedMemoryProtectionValid("BSM-961a29fc-adc0-11e3-a5e2-0800200c9a66-15-4");
            }

            if (isValid)
            {
                base.OnStartup(e);
                var parameter1 = string.Empty;
                var parameter2 = string.Empty;

               

                //if just one parameter then it would be the address hence parameter1 will have the value of first parameter 
                //if both parmeters then parameter2 has the value of second parameter i.e the address 
                if (e.Args.Length == 1)
                {
                    parameter1 = e.Args[0];
                }
                else if (e.Args.Length == 2)
                {
                    parameter1 = e.Args[0];
                    parameter2 = e.Args[1];
                }

                using (window = new WindowServices())
                {
                    // The handler is attached before the window is shown, so locations added from
                    // the window reach the view model.
                    window.LocationsAdded += new FilingLocationsEventHandler(Window_LocationsAdded);
                    window.ShowCollectionsWindow(parameter1, parameter2);
                }
            }
            else
            {
                ShowStartupProblemMessage();
                Shutdown();
            }
        }

        private void Window_LocationsAdded(object sender, EditableLocationEventArgs e)
        {
            window.ViewModel.Add(e.Collection, e.Item);
        }

        private void ShowStartupProblemMessage()
        {
            var title = "ValvaRo";
            var informationText = "ValvaRo and Outlook need to be running for \"Locations Editor\" to work";
            var instructionSubText = "Please restart Outlook.";

            CustomMessageBox.Show(title, informationText, instructionSubText);
        }
    }
}
