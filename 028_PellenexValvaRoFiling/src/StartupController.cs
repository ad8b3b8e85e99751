/*
 * Reference-counts access to one shared BatchFiling.StartupController: the first instance
 * constructed creates it, and the Dispose that brings the static count back to zero disposes it.
 * The static field is not cleared, so a later constructor finds the count at zero and creates a
 * new one.
 */
namespace Pellenex.ValvaRo.Filing
{
    using System;
    using System.Reflection;
    using BatchFiling;

#pragma warning disable 0618, 0672

    // Ensures that the batch filing startup controller is not
    // disposed until all referencing instances of this type are disposed
    public class StartupController : IDisposable
    {
        private static int references;
        private static BatchFiling.StartupController batchFilingController;

        /// <summary>
        /// Makes repeated Dispose calls on one instance decrement the shared count only once.
        /// </summary>
        private bool disposed;

        public StartupController(string application, Assembly assembly)
        {
            if (StartupController.references++ == 0)
            {
                StartupController.batchFilingController = new BatchFiling.StartupController(application, assembly);
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing && !this.disposed)
            {
                if (--StartupController.references == 0 && StartupController.batchFilingController != null)
                {
                    StartupController.batchFilingController.Dispose();
                }

                this.disposed = true;
            }
        }
    }
}
