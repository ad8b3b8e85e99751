using Pellenex.ValvaRo.BackupAndRestore.Model;
using Pellenex.ValvaRo.BackupAndRestore.Properties;
using System;

namespace Pellenex.ValvaRo.BackupAndRestore.ViewModels
{
    /// <summary>
    /// Base view model for all the wizard pages
    /// </summary>
    public abstract class BaseViewModel : NotifyChange, IDisposable
    {
        protected BaseViewModel()
        {
        }

        /// <summary>
        /// Gets the next button text.
        /// </summary>
        public virtual string NextButtonText
        {
            get
            {
                // Pages that end a step override this label. The default is Next.
                return Resources.Next;
            }
        }

        #region IDisposable Members

        bool disposed;

        /// <summary>
        /// Perform actions for disposing
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        //Dispose() calls Dispose(true)
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // disposed is set only when disposing is true. A call with false therefore leaves
                // a later Dispose(true) still able to run.
                if (disposing)
                {                    
                    disposed = true;
                }
            }
        }

        #endregion

        /// <summary>
        /// Checks if the page data is valid
        /// </summary>
        internal abstract bool IsValidPage();
    }
}
