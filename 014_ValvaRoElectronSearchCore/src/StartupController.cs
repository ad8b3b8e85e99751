using Pellenex.Diagnostics;
using System;
using System.Reflection;

namespace ValvaRo.ElectronSearch.Core
{
    /// <summary>
    /// A controller that opens and closes ValvaRo parts to be used by the Electron Search DLL
    /// </summary>
    internal class StartupController : IDisposable, IReporter
    {
        /// <summary>
        /// Summary of the application, displayed in messages to the user
        /// </summary>
        private readonly string application;

        /// <summary>
        /// An object representing the executing DLL, used in licensing checks
        /// </summary>
        private readonly System.Reflection.Assembly assembly;

        /// <summary>
        /// The Cyredor.StartupController instance this class contains
        /// </summary>
        private Cyredor.StartupController controllerCyredor;

        /// <summary>
        /// The Pellenex.ValvaRo.ShellExtension.StartupController instance this class contains
        /// </summary>
        private Pellenex.ValvaRo.ShellExtension.StartupController controllerShellExtension;

        /// <summary>
        /// The Pellenex.ValvaRo.CacheFiler.StartupController instance this class contains
        /// </summary>
        private Pellenex.ValvaRo.CacheFiler.StartupController controllerCacheFiler;

        /// <summary>
        /// The Pellenex.ValvaRo.Indexer.Components.StartupController instance this class contains
        /// </summary>
        private Pellenex.ValvaRo.Indexer.Components.StartupController controllerIndexerComponents;

        /// <summary>
        /// A protocol controller instance managing all the protocols in use
        /// </summary>
        private ValvaRo.Protocols.StartupController controllerProtocols;

        /// <summary>
        /// True if this instance has been disposed
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Initializes a new instance of the StartupController class
        /// </summary>
        /// <param name="application">The parent application (for licensing and box titles)</param>
        /// <param name="assembly">An object representing the executing DLL (for registry access)</param>
        public StartupController(
            string application,
            System.Reflection.Assembly assembly)
        {
            this.application = application;
            this.assembly = assembly;
        }

        /// <summary>
        /// Gets the ValvaRo license status for this assembly
        /// </summary>
        public static bool Licensed
        {
            // Evaluated on every read with nothing cached, so a change in protection state shows
            // up at the next check.
            get
            {
                // Prevent use contrary to the license agreement
                var key = "YOUR-PROTECTION-KEY";
                return Cyredor.ProtectionHelper.isSharedMemoryProtectionValid(key);
            }
        }

        /// <summary>
        /// Event fired when there is something of interest to report
        /// </summary>
        public event EventHandler<ReportEventArgs> Announce;

        /// <summary>
        /// Open all cached instances used by programs in the DLL
        /// </summary>
        public void Start()
        {
            // Inform
            this.OnAnnounce(new Report(this, "Starting ElectronSearch controller"));

            // Open sub-controllers
            this.OnAnnounce(new Report(this, "Begin opening sub-controllers"));
            // Sub-controllers open in a fixed order. Dispose closes them in reverse order.
            this.controllerCyredor = new Cyredor.StartupController(
                this.application, 
                this.assembly);
            this.controllerShellExtension = new Pellenex.ValvaRo.ShellExtension.StartupController(
                this.application, 
                this.assembly);
            this.controllerCacheFiler = new Pellenex.ValvaRo.CacheFiler.StartupController(
                this.application,
                this.assembly);
            // Unlike the others, this one takes neither the application name nor the assembly.
            this.controllerIndexerComponents = new Pellenex.ValvaRo.Indexer.Components.StartupController();
            this.controllerProtocols = new Protocols.StartupController(
                this.application,
                this.assembly);
            this.OnAnnounce(new Report(this, "Finished opening sub-controllers"));
        }

        /// <summary>
        /// Releases used resources
        /// </summary>
        public void Dispose()
        {
            // Invoke Dispose code (below)
            this.Dispose(true);

            // Free the GC from need to do finalisation
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases used resources
        /// </summary>
        /// <param name="disposing">True if components should be disposed</param>
        private void Dispose(bool disposing)
        {
            // Check it's safe to Dispose
            if (disposing && !this.disposed)
            {
                // Close sub-controllers
                this.OnAnnounce(new Report(this, "Begin closing sub-controllers"));
                // Closes in reverse of the opening order in Start, so each controller closes
                // before those opened ahead of it.
                if (this.controllerProtocols != null) this.controllerProtocols.Dispose();
                if (this.controllerIndexerComponents != null) this.controllerIndexerComponents.Dispose();
                if (this.controllerCacheFiler != null) this.controllerCacheFiler.Dispose();
                if (this.controllerShellExtension != null) this.controllerShellExtension.Dispose();
                if (this.controllerCyredor != null) this.controllerCyredor.Dispose();
                this.OnAnnounce(new Report(this, "Finished closing sub-controllers"));

                // Avoid repetition
                this.disposed = true;
            }
        }

        /// <summary>
        /// Invoke an event to indicate something of interest has occurred
        /// </summary>
        /// <param name="message">The message for the open report</param>
        private void OnAnnounce(Report message)
        {
            // Get delegates to event handlers subscribed
            EventHandler<ReportEventArgs> announce = this.Announce;

            // Notify any event handlers
            if (announce != null)
            {
                // Invokes the local copy, so a handler that unsubscribes after the null check does
                // not cause a null call.
                announce(this, new ReportEventArgs(message));
            }
        }

        /// <summary>
        /// Event fired when Mapi initialisation is starting
        /// </summary>
        /// <param name="sender">The object invoking this handler</param>
        /// <param name="e">Event Args (unused)</param>
        private void MapInitialising(object sender, EventArgs e)
        {
            this.OnAnnounce(new Report(this, "MAPI initialising"));
        }

        /// <summary>
        /// Event fired when Mapi initialisation has completed
        /// </summary>
        /// <param name="sender">The object invoking this handler</param>
        /// <param name="e">Event Args (unused)</param>
        private void MapInitialised(object sender, EventArgs e)
        {
            this.OnAnnounce(new Report(this, "MAPI initialised"));
        }

        /// <summary>
        /// Event fired when an interlocked MAPI diagnostic detects a duplicate test termination
        /// </summary>
        /// <param name="sender">The object invoking this handler</param>
        /// <param name="e">Event Args (unused)</param>
        /// <remarks>Debug aid</remarks>
        private void DuplicateMapiInitialisationDetected(object sender, EventArgs e)
        {
            this.OnAnnounce(new Report(ReportLevelType.Warning, this, "Duplicate MAPI termination detected"));
        }

        /// <summary>
        /// Event fired when MAPI termination is starting
        /// </summary>
        /// <param name="sender">The object invoking this handler</param>
        /// <param name="e">Event Args (unused)</param>
        private void MapTerminating(object sender, EventArgs e)
        {
            this.OnAnnounce(new Report(this, "MAPI terminating"));
        }

        /// <summary>
        /// Event fired when Mapi termination has completed
        /// </summary>
        /// <param name="sender">The object invoking this handler</param>
        /// <param name="e">Event Args (unused)</param>
        private void MapTerminated(object sender, EventArgs e)
        {
            this.OnAnnounce(new Report(this, "MAPI terminated"));
        }

        /// <summary>
        /// Event fired when an interlocked MAPI diagnostic detects a duplicate test termination
        /// </summary>
        /// <param name="sender">The object invoking this handler</param>
        /// <param name="e">Event Args (unused)</param>
        /// <remarks>Debug aid</remarks>
        private void UnnecessaryMapiTerminationDetected(object sender, EventArgs e)
        {
            this.OnAnnounce(new Report(ReportLevelType.Warning, this, "Unnecessary MAPI termination detected"));
        }

        /// <summary>
        /// Event fired when an interlocked MAPI diagnostic detects a Termination Thread leak
        /// </summary>
        /// <param name="sender">The object invoking this handler</param>
        /// <param name="e">Event Args (unused)</param>
        /// <remarks>Debug aid</remarks>
        private void MapiInitialisationLeakDetected(object sender, EventArgs e)
        {
            this.OnAnnounce(new Report(ReportLevelType.Warning, this, "Unterminated MAPI threads remaining"));
        }
    }
}
