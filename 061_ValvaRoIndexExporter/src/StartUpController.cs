using System;
using System.Reflection;
using Cyredor;
using Common.Registry;

namespace ValvaRo.IndexExporter
{
    /// <summary>
    /// Wraps the Cyredor StartupController so it can be scoped with using; disposing this wrapper
    /// disposes the inner controller.
    /// </summary>
    public class StartUpController : IDisposable
    {
        private StartupController cyredorStartupController;
        private bool disposed;

        public StartUpController(string application, Assembly assembly)
        {
            cyredorStartupController = new StartupController(application, assembly);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes managed resources.
        /// </summary>
        /// <param name="disposing">Indicates whether the object is being disposed.</param>
        protected virtual void Dispose(bool disposing)
        {
            // The disposed flag turns repeat Dispose calls into no-ops, and a call with disposing
            // false releases nothing.
            if (disposing && !disposed)
            {
                if (cyredorStartupController != null)
                {
                    cyredorStartupController.Dispose();
                }

                disposed = true;
            }
        }
    }
}
