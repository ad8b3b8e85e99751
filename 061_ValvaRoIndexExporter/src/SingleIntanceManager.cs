/*
 * Makes the program single-instance. The first launch runs the WPF App inside a StartUpController
 * scope, and later launches are redirected to the running process, which brings its window
 * forward.
 */
using System;
using System.Reflection;
using Pellenex.Diagnostics;
using Microsoft.VisualBasic.ApplicationServices;

namespace ValvaRo.IndexExporter
{
    public class SingleIntanceManager : WindowsFormsApplicationBase
    {
        #region Fields

        private App application;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new instance of the <see cref="SingleIntanceManager"/> class.
        /// </summary>
        public SingleIntanceManager()
        {
            // With this set, a second launch raises OnStartupNextInstance in the first process
            // instead of starting again.
            this.IsSingleInstance = true;
        }

        #endregion Constructors

        #region Method Overrides

        protected override bool OnStartup(StartupEventArgs eventArgs)
        {
            Assembly applicationAssembly;

            applicationAssembly = Assembly.GetExecutingAssembly();

            using (new StartUpController("ValvaRo", applicationAssembly))
            {
                this.application = new App();
                // Run blocks until the App exits, so the controller is disposed only after the
                // application closes.
                this.application.Run();
            }

            // Returning false tells the base class not to go on with its own run, since App.Run
            // has already finished.
            return false;
        }

        #endregion Method Overrides

        #region Event Handlers

        /// <summary>
        /// This method handles the startup when the application is run a second time.
        /// </summary>
        /// <param name="eventArgs"></param>
        protected override void OnStartupNextInstance(StartupNextInstanceEventArgs eventArgs)
        {
            try
            {
                base.OnStartupNextInstance(eventArgs);

                // Activate reads the App's window, which is null if the App was not created yet or
                // startup never opened a window. That case is logged as an Alert instead of
                // failing.
                this.application.Activate(eventArgs);
            }
            catch (System.NullReferenceException nullReferenceExceprion)
            {
                IndexExporterLogger.Instance.Log("Trying to start another instance of index exporter", nullReferenceExceprion, ReportLevelType.Alert);
            }
        }

        #endregion Event Handlers
    }
}
