/*
 * Brings up the startup controllers of the underlying libraries and decides whether this process
 * may run, using a named mutex as a single-instance marker; Dispose releases all of them.
 */
using System;
using System.Reflection;
using System.Threading;
using Cyredor.Search.Mm;

namespace Pellenex.ValvaRo.BackgroundIndexer
{
    using Pellenex.Diagnostics;
    using SearchUtilities.Utility;

    public class StartupController : IDisposable
    {
        private readonly Cyredor.StartupController cyredorStartupController;
        private readonly Cyredor.Search.Mm.StartupController valvaRoSearchStartupController;
        private readonly Pellenex.ValvaRo.Indexer.Components.StartupController indexerController;
        private readonly Mutex indexerMutex;
        private readonly bool blocked;
        private bool disposed;

        public StartupController(string application, Assembly assembly)
        {          
            cyredorStartupController = new Cyredor.StartupController(application, assembly);
            valvaRoSearchStartupController = new Cyredor.Search.Mm.StartupController();            
            indexerController = new Pellenex.ValvaRo.Indexer.Components.StartupController();

            // If OpenExisting finds the mutex, another instance created it and blocked stays true.
            // Only when the mutex does not exist is it created, without taking ownership, and
            // blocked cleared. The handle stays open until Dispose, so later processes can see it.
            const string mutexName = "ValvaRo.BackgroundIndexer_SINGLE_INSTANCE_MUTEX";
            try
            {
                blocked = true;
                indexerMutex = Mutex.OpenExisting(mutexName);
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                indexerMutex = new Mutex(false, mutexName);
                blocked = false;
            }
        }   

        /// <summary>
        /// Evaluated by the protection helper on every read, so it can turn false while running,
        /// which the indexer's licence timer checks.
        /// </summary>
        public static bool Licensed => Cyredor.ProtectionHelper.isSharedMemoryProtectionValid("PROTECTION-KEY-PLACEHOLDER");

        public bool Blocked
        {
            get { return blocked; }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !disposed)
            {
                indexerMutex?.Close();
                indexerController.Dispose();
                valvaRoSearchStartupController.Dispose();
                cyredorStartupController.Dispose();
                disposed = true;
            }
        }

        private void CheckDisposed()
        {
            if (disposed)
                throw new ObjectDisposedException(GetType().FullName);
        }
    }
}
