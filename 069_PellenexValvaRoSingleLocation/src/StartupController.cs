namespace Pellenex.ValvaRo.SingleLocation
{
    /// <summary>
    /// Startup controller for client applications
    /// </summary>
    public class StartupController : System.IDisposable
    {
        #region Public Methods

        /// <summary>
        /// Initializes a new instance of the <see cref="StartupController"/> class.
        /// </summary>
        /// <param name="application">The application name.</param>
        /// <param name="assembly">The assembly.</param>
        public StartupController(string application, System.Reflection.Assembly assembly)
        {
            // The library controller is created here and is released only through Dispose.
            this.controllerDmLib = new Cyredor.DmLib.Clr.StartupController(application, assembly);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, 
        /// or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Dispose of the startup controller and SuppressFinalize()
            this.Dispose(true);
            // Called after the release so the runtime does not queue this object for finalization.
            System.GC.SuppressFinalize(this);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Dispose method for the implementation of <see cref="System.IDisposable.Dispose"/>
        /// </summary>
        /// <param name="disposing">if set to <c>true</c> then disposing, else finalizing.</param>
        /// <seealso cref="Dispose()"/>
        private void Dispose(bool disposing)
        {
            // Only the disposing path releases anything. A call with false leaves the library
            // controller untouched.
            if (disposing)
            {
                // The flag makes repeated Dispose calls no-ops, so the library controller is
                // disposed at most once.
                if (!this.disposed)
                {
                    // Dispose of the unmanaged dm lib startup controller
                    if (this.controllerDmLib != null)
                    {
                        this.controllerDmLib.Dispose();
                    }

                    this.disposed = true;
                }
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Stores a reference to the dm lib startup controller
        /// </summary>
        private Cyredor.DmLib.Clr.StartupController controllerDmLib;

        /// <summary>
        /// Stores the disposed status of this instance
        /// </summary>
        private bool disposed;

        #endregion
    }
}
