using System;
using System.Reflection;
namespace ValvaRo.Protocols
{
    /// <summary>
    /// Every instance counts as one user of the native helper libraries. The libraries stay set up
    /// while at least one instance is undisposed.
    /// </summary>
    public class StartupController : IDisposable
    {
        /// <summary>
        /// Represents the number of instances of the class using the underlying managed libraries.
        /// </summary>
        private static int references = 0;

        /// <summary>
        /// Reference to the underlying unmanaged library containing the registered protocol file systems.
        /// </summary>
        private static Cyredor.DmLib.Clr.StartupController controllerDML;

        /// <summary>
        /// Reference to the underlying unmanaged library containing the Windows Explorer's IDataObject helper functions.
        /// </summary>
        private static Pellenex.ValvaRo.ShellExtension.StartupController controllerShellExtension;

        public StartupController(string application, Assembly assembly)
        {
            // Only the first instance creates both controllers. Later instances only raise the
            // count.
            if (references++ == 0)
            {
                controllerDML = new Cyredor.DmLib.Clr.StartupController(application, assembly);
                controllerShellExtension = new Pellenex.ValvaRo.ShellExtension.StartupController(application, assembly);
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // The disposed flag stops a second Dispose on one instance from lowering the count
            // again. With two live instances, two calls on the same one would otherwise reach 0.
            if (disposing && !disposed)
            {
                if (--references == 0)
                {
                    // Released in the reverse order of creation.
                    controllerShellExtension.Dispose();
                    controllerDML.Dispose();
                }
                disposed = true;
            }
        }

        private bool disposed = false;

        #endregion IDisposable Members
    }
}
