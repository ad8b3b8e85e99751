using System;
using System.Reflection;
using Pellenex.Diagnostics;

namespace MmSearch
{
    /// <summary>
    /// Application start-up controller.
    /// </summary>
    internal class StartupController : IDisposable, IReporter
    {
        /// <summary>
        /// Application name for sub-controllers.
        /// </summary>
        private readonly string application;

        /// <summary>
        /// The application's compiled assembly.
        /// </summary>
        private readonly Assembly assembly;

        /// <summary>
        /// Cyredor application controller.
        /// </summary>
        private Cyredor.StartupController controllerCyredor;

        /// <summary>
        /// ValvaRo Shell Extension controller.
        /// </summary>
        private Pellenex.ValvaRo.ShellExtension.StartupController controllerShellExtension;

        /// <summary>
        /// Cache Filer controller.
        /// </summary>
        private Pellenex.ValvaRo.CacheFiler.StartupController controllerCacheFiler;

        /// <summary>
        /// Indexer component start-up controller.
        /// </summary>
        private Pellenex.ValvaRo.Indexer.Components.StartupController controllerIndexerComponents;

        /// <summary>
        /// ValvaRo.Protocols controller.
        /// </summary>
        private ValvaRo.Protocols.StartupController controllerProtocols;

        /// <summary>
        /// Disposed flag.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="StartupController"/> class.
        /// </summary>
        /// <param name="application">Application name for indentification.</param>
        /// <param name="assembly">Application's compiled assembly.</param>
        public StartupController(string application, Assembly assembly)
        {
            // Both values are stored unchecked and handed unchanged to the sub-controllers in
            // Start.
            this.application = application;
            this.assembly = assembly;
        }

        /// <summary>
        /// Message announcement event handler.
        /// </summary>
        public event EventHandler<ReportEventArgs> Announce;

        /// <summary>
        /// Register dependent application components. This must be done before any classes are initialised because
        /// many classes look up the singleton instance of the global lookup object (set by the controller), and cache
        /// local references.
        /// </summary>
        public void Start()
        {
            this.OnAnnounce(new Report(this, "Starting search UI controller"));

            this.OnAnnounce(new Report(this, "Begin opening sub-controllers"));
            // Sub-controllers are created in this fixed order and disposed in the reverse order,
            // so keep Start and Dispose matched when adding one. The indexer components controller
            // is the only one created without the name and assembly.
            this.controllerCyredor = new Cyredor.StartupController(this.application, this.assembly);
            this.controllerShellExtension = new Pellenex.ValvaRo.ShellExtension.StartupController(this.application, this.assembly);
            this.controllerCacheFiler = new Pellenex.ValvaRo.CacheFiler.StartupController(this.application, this.assembly);
            this.controllerIndexerComponents = new Pellenex.ValvaRo.Indexer.Components.StartupController();
            this.controllerProtocols = new ValvaRo.Protocols.StartupController(this.application, this.assembly);
            this.OnAnnounce(new Report(this, "Finished opening sub-controllers"));
        }

        /// <summary>
        /// Dispose of resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose of resources.
        /// </summary>
        /// <param name="disposing">Indicates whether managed objects are to be disposed.</param>
        private void Dispose(bool disposing)
        {
            // Only the explicit Dispose path does any work, and the disposed flag makes a second
            // call a no-op.
            if (disposing && !this.disposed)
            {
                this.OnAnnounce(new Report(this, "Begin closing sub-controllers"));
                // This is the reverse of the creation order in Start, so a later controller is
                // closed before an earlier one.
                if (this.controllerProtocols != null) this.controllerProtocols.Dispose();
                if (this.controllerIndexerComponents != null) this.controllerIndexerComponents.Dispose();
                if (this.controllerCacheFiler != null) this.controllerCacheFiler.Dispose();
                if (this.controllerShellExtension != null) this.controllerShellExtension.Dispose();
                if (this.controllerCyredor != null) this.controllerCyredor.Dispose();
                this.OnAnnounce(new Report(this, "Finished closing sub-controllers"));

                this.disposed = true;
            }
        }

        /// <summary>
        /// Raises the <see cref="Announce"/> event.
        /// </summary>
        /// <param name="message">The message to announce.</param>
        private void OnAnnounce(Report message)
        {
            // Copying the delegate to a local avoids a null call if the last handler unsubscribes
            // between the check and the invocation.
            var handler = this.Announce;
            if (handler != null)
            {
                handler(this, new ReportEventArgs(message));
            }
        }

        /// <summary>
        /// Relays MAPI initialising event.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void MapInitialising(object sender, EventArgs e)
        {
            this.OnAnnounce(new Report(this, "MAPI initialising"));
        }

        /// <summary>
        /// Relays MAPI initialised event.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void MapInitialised(object sender, EventArgs e)
        {
            this.OnAnnounce(new Report(this, "MAPI initialised"));
        }

        /// <summary>
        /// Relays duplicate MAPI initialisation event.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void DuplicateMapiInitialisationDetected(object sender, EventArgs e)
        {
            // The abnormal MAPI states are reported at Warning level, while the other relays use
            // the two-argument Report constructor.
            this.OnAnnounce(new Report(ReportLevelType.Warning, this, "Duplicate MAPI termination detected"));
        }

        /// <summary>
        /// Relays MAPI terminating event.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void MapTerminating(object sender, EventArgs e)
        {
            this.OnAnnounce(new Report(this, "MAPI terminating"));
        }

        /// <summary>
        /// Relays MAPI terminated event.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void MapTerminated(object sender, EventArgs e)
        {
            this.OnAnnounce(new Report(this, "MAPI terminated"));
        }

        /// <summary>
        /// Relays unnecessary MAPI termination event.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void UnnecessaryMapiTerminationDetected(object sender, EventArgs e)
        {
            this.OnAnnounce(new Report(ReportLevelType.Warning, this, "Unnecessary MAPI termination detected"));
        }

        /// <summary>
        /// Relays MAPI initialisation leak event.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void MapiInitialisationLeakDetected(object sender, EventArgs e)
        {
            this.OnAnnounce(new Report(ReportLevelType.Warning, this, "Unterminated MAPI threads remaining"));
        }
    }
}
