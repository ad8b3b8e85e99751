using System;

using System.Threading;

using Pellenex.Diagnostics;

namespace Cyredor.Search
{
    /// <summary>
    /// Named system mutex that serializes the use of one index directory across processes. The same
    /// directory, regardless of letter case, always gives the same name.
    /// </summary>
    public class IndexMutex :
        IDisposable
    {
        public IndexMutex(IndexLocation indexLocation)
        {
            m_indexLocation = indexLocation;
        }

        public event EventHandler<EventArgs> Wait;
        public event EventHandler<EventArgs> Available;
        public event EventHandler<EventArgs> Released;

        /// <summary>
        /// Blocks until the mutex is held. Wait fires before blocking and Available fires after, so
        /// listeners can show a waiting state.
        /// </summary>
        public void Obtain()
        {
            CheckDisposed();

            OnWait();
            m_indexMutex = Obtain(m_indexLocation);
            OnAvailable();
        }

        public void Release()
        {
            CheckDisposed();
            try
            {
                // ReleaseMutex must run on the thread that called Obtain. All exceptions are
                // swallowed, including the one thrown when Obtain was never called.
                m_indexMutex.ReleaseMutex();
            }
            catch (Exception)
            {
            }
            m_indexMutex = null;

            OnReleased();
        }

        protected virtual void OnWait()
        {
            CheckDisposed();
            EventArgs args = EventArgs.Empty;
            EventHandler<EventArgs> handler = this.Wait;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        protected virtual void OnAvailable()
        {
            CheckDisposed();
            EventArgs args = EventArgs.Empty;
            EventHandler<EventArgs> handler = this.Available;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        protected virtual void OnReleased()
        {
            CheckDisposed();
            EventArgs args = EventArgs.Empty;
            EventHandler<EventArgs> handler = this.Released;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        private void CheckDisposed()
        {
            if (m_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            GC.KeepAlive(this);
        }

        private IndexLocation m_indexLocation;
        private Mutex m_indexMutex;
        private bool m_disposed = false;

        private static Mutex Obtain(IndexLocation indexLocation)
        {
            // Backslashes are replaced because a backslash in a mutex name acts as a namespace
            // separator. The name is upper-cased so that paths differing only in case share one
            // lock.
            string name = "CYREDOR_SEARCH_" +
            indexLocation.IndexDirectory.ToUpperInvariant().Replace('\\', '_');
            // The name is cut to 260 characters to respect the system limit on object names. Two
            // long paths that share their first characters would then share a lock.
            name = name.Substring(0, Math.Min(260, name.Length));
            Mutex mutex = new Mutex(false, name);
            try
            {
                // An AbandonedMutexException means the previous owner exited while holding the
                // mutex. Ownership still passes to this thread, so the mutex is returned as held.
                mutex.WaitOne();
            }
            catch (AbandonedMutexException)
            {
                // do nothing.  The obvious action is to rethrow, but
                // some clients need a mutex in this situation and it is
                // no skin off our noses to assume ownership
            }
            return mutex;
        }

        #region System.IDisposable implementation.

        private void Cleanup()
        {
            ReleaseResources();
        }

        private void ReleaseResources()
        {
            // Dispose releases the mutex only when it is held, and runs at most once.
            if (!m_disposed)
            {
                if (m_indexMutex != null)
                {
                    Release();
                }
                m_disposed = true;
            }
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            /* This class implements the dispose pattern described in :
            "Implementing Finalize and Dispose to Clean Up Unmanaged Resources" - Microsoft Press
            and :
            http://msdn.microsoft.com/en-us/library/system.idisposable.aspx
            '
             */
            if (disposing)
            {
                /* This object will be cleaned up by the Dispose method.
                Therefore, you should call GC.SupressFinalize to
                take this object off the finalization queue 
                and prevent finalization code for this object
                from executing a second time.                    
                */
                Cleanup();
            }
            else
            {
                /* protected destructor called by finalizer*/
                /* This object (representing an unmanaged resource) 
                   has been orphaned.  Cleanup allocated resources.
                */
                ReleaseResources();
            }
        }

        public void Dispose()
        {
            /* 
            Cleanup allocate resources, but do not finalize.
            cleanup has been passed disposing = true, Release
            managed and unamanged Resources 
            */
            Dispose(true);
            /* Take this object off the 
            finalization queue to prevent Finalize code for this object
            from executing a second time.                    
            */
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }

        #endregion

    }
}
