/*
 * Reference-counts start-up of the add-in's subsystems. The first instance created builds seven
 * subsystem controllers, held in static fields, in a fixed order, and later instances only raise
 * the count. Disposing the last live instance tears the controllers down in reverse order. The
 * counter is shared by all instances, while the disposed flag belongs to each instance, so every
 * instance lowers the count at most once.
 */
using System;
using System.Reflection;

namespace Pellenex.ValvaRo.Managed
{
    /// <summary>
    /// The object responsible for initialising the Pellenex ValvaRo Managed Add-In.
    /// </summary>
    internal class StartupController : IDisposable
    {
        /// <summary>
        /// Count of undisposed instances. The controllers are created when it goes from 0 to 1 and
        /// disposed when it returns to 0.
        /// </summary>
        private static int references;

        private static Cyredor.StartupController cyredorController;

        private static Cyredor.DmLib.Clr.StartupController dmlibController;

        private static Cyredor.Search.Mm.StartupController valvaRoSearchUtilitiesController;

        private static Pellenex.ValvaRo.FilingUI.StartUpController controllerFilingUI;

        private static Pellenex.ValvaRo.Indexer.StartupController controllerIndexer;

        private static Pellenex.ValvaRo.Indexer.Components.StartupController controllerIndexerComponents;

        private static Pellenex.ValvaRo.Workflow.StartupController workflowController;

        private bool disposed;

        /// <summary>
        /// Constructs a startup controller for the Pellenex ValvaRo Managed Add-In.
        /// </summary>
        /// <param name="application">An application.</param>
        /// <param name="assembly">The caller's assembly.</param>
        public StartupController(string application, Assembly assembly)
        {
            // The post-increment compares the old value, so only the call that finds zero creates
            // the controllers. If all instances have been disposed and a new one is made, the
            // count is back at zero and a fresh set is built.
            if (references++ == 0)
            {
                // Order of initialisation is important.
                cyredorController = new Cyredor.StartupController(application, assembly);
                // Internal controllers.

                dmlibController = new Cyredor.DmLib.Clr.StartupController(application, assembly);
                valvaRoSearchUtilitiesController = new Cyredor.Search.Mm.StartupController();
                controllerFilingUI = new Pellenex.ValvaRo.FilingUI.StartUpController(application, assembly);

                controllerIndexer = new Pellenex.ValvaRo.Indexer.StartupController();
                controllerIndexerComponents = new Pellenex.ValvaRo.Indexer.Components.StartupController();
                workflowController = new Pellenex.ValvaRo.Workflow.StartupController(application, assembly);
            }
        }

        #region IDisposable member
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion


        #region Implementation

        private void Dispose(bool disposing)
        {
            // Only the explicit Dispose path does any work. The flag makes a second Dispose on the
            // same instance a no-op, so one object cannot pull the shared count down twice.
            if (disposing && (!disposed))
            {
                // The pre-decrement means teardown runs only when this dispose brings the count to
                // zero. The controllers are then disposed in the reverse of their creation order.
                if (--references == 0)
                {
                    // Order of un-initialisation is important.

                    if (workflowController != null)
                    {
                        workflowController.Dispose();
                    }

                    if (controllerIndexerComponents != null)
                    {
                        controllerIndexerComponents.Dispose();
                    }

                    if (controllerIndexer != null)
                    {
                        controllerIndexer.Dispose();
                    }

                    if (controllerFilingUI != null)
                    {
                        controllerFilingUI.Dispose();
                    }

                    if (valvaRoSearchUtilitiesController != null)
                    {
                        valvaRoSearchUtilitiesController.Dispose();
                    }

                    if (dmlibController != null)
                    {
                        dmlibController.Dispose();
                    }

                    if (cyredorController != null)
                    {
                        cyredorController.Dispose();
                    }
                    // Release resources.
                }

                disposed = true;
            }
        }

        #endregion
    }
}
