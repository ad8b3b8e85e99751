using System;
using System.Reflection;
using System.Threading;

namespace Cyredor
{
    /// <summary>
    /// The root controller every ValvaRo program and add-in opens first and closes last. Instances
    /// share one process-wide count of the controllers open; the Cyredor layer holds no native
    /// module of its own to load for the first or free after the last.
    /// </summary>
    public sealed class StartupController : IDisposable
    {
        private static int references;

        private bool disposed;

        /// <summary>
        /// Constructs a startup controller.
        /// </summary>
        /// <param name="application">The application name, as used in messages to the user.</param>
        /// <param name="assembly">The caller's assembly.</param>
        public StartupController(string application, Assembly assembly)
        {
            Interlocked.Increment(ref references);
        }

        public void Dispose()
        {
            // A second Dispose on the same instance does not lower the shared count again.
            if (disposed)
                return;

            Interlocked.Decrement(ref references);
            disposed = true;
        }
    }
}
