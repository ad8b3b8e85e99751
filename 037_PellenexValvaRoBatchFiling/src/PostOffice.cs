/*
 * Disposes a MAPI post office: Dispose, both Dispose(bool) branches and Destroy all run Release,
 * which frees native resources and then uninitialises MAPI.
 */
namespace Pellenex.ValvaRo.BatchFiling
{
    using System;
    using System.Runtime.ExceptionServices;

    public sealed partial class PostOffice : IDisposable
    {
        #region IDisposable

        private void Release()
        {
            // The finally makes MAPIUninitialize run even if releasing native resources throws;
            // that exception still propagates to the caller.
            try
            {
                ReleaseNativeResources();
            }
            finally
            {
                MAPIUninitialize();
            }
        }
        private void Destroy()
        {
            Release();
        }

        [HandleProcessCorruptedStateExceptions]
        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                Release();
            }
            else
            {
                Release();
            }
        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
