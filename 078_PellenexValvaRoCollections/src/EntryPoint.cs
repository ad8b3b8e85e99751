using System;
using System.Runtime.CompilerServices;
using Microsoft.VisualBasic.ApplicationServices;
using Pellenex.Diagnostics;
using Pellenex.ValvaRo.Collections.Utilities;
using Pellenex.ValvaRo.Collections.Workflow;

namespace Pellenex.ValvaRo.Collections
{
    public class EntryPoint
    {
        /// <summary>
        /// WPF and Windows Forms windows both require a single-threaded apartment.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            var instanceManager = new SingleIntanceManager();
            instanceManager.Run(args);
        }
    }

    public class SingleIntanceManager : WindowsFormsApplicationBase
    {
        private App application;

        public SingleIntanceManager()
        {
            // Later launches do not reach OnStartup; their arguments are raised as
            // OnStartupNextInstance in this first process.
            this.IsSingleInstance = true;
        }

        protected override bool OnStartup(StartupEventArgs eventArgs)
        {
            var executingAssembly = System.Reflection.Assembly.GetExecutingAssembly();

            using (new StartUpController("ValvaRo", executingAssembly))
            {
                // First time app is launched
                application = new App();
                application.InitializeComponent();
                // Blocks until the WPF application shuts down, so the startup controller stays
                // alive for the whole session.
                application.Run();
            }

            // Returning false stops the base class from running its own message loop, so the
            // process ends once WPF has exited.
            return false;
        }

        protected override void OnStartupNextInstance(StartupNextInstanceEventArgs eventArgs)
        {
            try
            {
                base.OnStartupNextInstance(eventArgs);

                // Subsequent launches
                application.Activate(eventArgs);
            }
            catch (NullReferenceException nullRefEx)
            {
                // Catch a Null ref which seemed to happen when user clicks multiple times on collections icon.
                // So be aware that eventArgs.CommandLine could be empty. 
                // Not sure of a better way to do this.
                CollectionLogger.Instance.Log("Trying to start another instance of collections", nullRefEx, ReportLevelType.Error);
            }
        }
    }
}
