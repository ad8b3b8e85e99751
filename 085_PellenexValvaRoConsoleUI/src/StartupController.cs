using System;
using System.Reflection;

namespace Pellenex.ValvaRo.ConsoleUI
{
    /// <summary>
    /// Initialisation controller for linked assemblies.
    /// </summary>
    /// This class must remain an owner even if it no longer does anything, while the initialisation controllers of
    /// dependent subsystems such as DmLib and the Indexer can be relied on.
    ///
    /// ConsoleUI uses Common.DmLib. DmLib is a C library accessed via a CLR (.NET) dll, which expects a reference
    /// counted 'startup' interface.
    public class StartupController : IDisposable
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// Main.
        public StartupController(string application,               //<(i) Application identity.
                                 Assembly assembly)                 //<(i) Main application assembly.
        {
            // reference counting
            if (references++ == 0)
            {
                // Only the first live instance creates the three shared controllers; later
                // instances just raise the count. For example, two instances take the count to 2,
                // and only the second Dispose releases everything.
                controllerDML = new Cyredor.DmLib.Clr.StartupController(application, assembly);
                controllerCacheFiler = new CacheFiler.StartupController(application, assembly);
                controllerIndexer = new Indexer.StartupController();
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Required by the implementation of IDisposable.
        /// </summary>
        public void Dispose()
        {
            // Dispose(false) does nothing, so an instance that is never disposed keeps the shared
            // controllers alive.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose (close) all resources.
        /// </summary>
        private void Dispose(bool disposing)
        {
            // The per-instance flag means disposing one instance twice lowers the count only once.
            if (disposing && !disposed)
            {
                // reference counting
                if (--references == 0)
                {
                    // Released in reverse order of creation: Indexer, then CacheFiler, then DmLib.
                    // Keep this mirrored with the constructor.
                    if (controllerIndexer != null)
                        controllerIndexer.Dispose();

                    if (controllerCacheFiler != null)
                        controllerCacheFiler.Dispose();

                    if (controllerDML != null)
                        controllerDML.Dispose();
                }
                disposed = true;
            }
        }

        #endregion

        /// <summary>
        /// The reference count for this class.
        /// </summary>
        static int references = 0;

        /// <summary>
        /// Controller object for the CLR interface to DmLib.
        /// </summary>
        static Cyredor.DmLib.Clr.StartupController controllerDML = null;

        /// <summary>
        /// Controller object for the CacheFiler dll.
        /// </summary>
        static CacheFiler.StartupController controllerCacheFiler = null;

        /// <summary>
        /// Controller object for the Indexer dll.
        /// </summary>
        static Indexer.StartupController controllerIndexer = null;

        /// <summary>
        /// Called by Dispose.
        /// </summary>
        private bool disposed = false;
    }
}
