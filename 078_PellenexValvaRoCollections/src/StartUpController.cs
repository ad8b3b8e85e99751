/*
 * Wraps a Cyredor StartupController so it can sit in a using block. Disposing the wrapper disposes
 * the wrapped controller.
 */
using System;
using System.Reflection;
using Cyredor;

namespace Pellenex.ValvaRo.Collections
{
    /// <summary>
    /// Wraps the Cyredor startup controller so a using block can dispose it.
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
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The disposed flag turns repeated Dispose calls into no-ops, so the wrapped
            // controller is disposed at most once.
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
