namespace Pellenex.ValvaRo.Search.Graph
{
    using Cyredor.Search;
    using Diagnostics;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;

    /// <summary>
    /// Owns the contacts manager and the graph, and relays reports from both through its own
    /// Announce event. Dispose releases only the contacts manager.
    /// </summary>
    public class RelationshipViewModel : IDisposable, INotifyPropertyChanged, IReporter
    {
        /// <summary>The Lync contacts manager</summary>
        private readonly LyncContactsManager contactsManager;

        /// <summary>The relationship graph</summary>
        private readonly LyncRelationshipGraph<LyncPerson> graph;

        /// <summary>The name to CLR type of graphsharp layout algorithms</summary>
        private string layoutAlgorithmType;

        /// <summary>Flag: Has Dispose already been called?</summary>
        private bool disposed;

        /// <summary>Initializes a new instance of the <see cref="RelationshipViewModel"/> class.</summary>
        /// <param name="processingLimit">The processing limit.</param>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Subverts threading rules")]
        public RelationshipViewModel(int processingLimit)
        {
            this.contactsManager = new LyncContactsManager();
            // Handlers are attached before InitializeConnections runs, so reports raised during it
            // are relayed.
            this.contactsManager.Announce += this.RelayAnnounce;

            this.graph = new LyncRelationshipGraph<LyncPerson>(processingLimit, this.contactsManager);
            this.graph.Announce += this.RelayAnnounce;

            // Name of the GraphSharp layout algorithm used until the property is set.
            this.layoutAlgorithmType = "ISOM";
            // Runs last, once the graph has been built around the manager.
            this.contactsManager.InitializeConnections();
        }

        /// <summary>Announces status messages.</summary>
        public event EventHandler<ReportEventArgs> Announce;

        /// <summary>Announces that too many senders were found.</summary>
        public event EventHandler<ReportEventArgs> TooManySendersFound;

        /// <summary>Event fired when a property on this object changes.</summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Gets or sets the name of the layout algorithm type.</summary>
        public string LayoutAlgorithmType
        {
            get
            {
                this.CheckDisposed();
                return this.layoutAlgorithmType;
            }

            set
            {
                this.CheckDisposed();
                this.layoutAlgorithmType = value;
                this.OnPropertyChanged("LayoutAlgorithmType");
            }
        }
        /// <summary>Gets the relationship graph.</summary>
        public LyncRelationshipGraph<LyncPerson> Graph
        {
            get
            {
                this.CheckDisposed();
                return this.graph;
            }
        }

        /// <summary>Loads the specified documents.</summary>
        /// <param name="documents">The documents.</param>
        public virtual void LoadDocuments(IEnumerable<Metadata> documents)
        {
            this.CheckDisposed();
            // Runs the whole Start-to-Finish sequence. The step methods below let a caller run the
            // same sequence one step at a time.
            this.Graph.LoadDocuments(documents);
        }

        /// <summary>Signals that prep is complete and that loading is about to commence.</summary>
        public void Start()
        {
            this.CheckDisposed();
            this.Graph.Start();
        }

        /// <summary>Signals that prep is complete and that loading is about to commence.</summary>
        public void StartLoading()
        {
            this.CheckDisposed();
            this.Graph.StartLoading();
        }

        /// <summary>Signals that prep is complete and that loading is about to commence.</summary>
        public void FinishLoading()
        {
            this.CheckDisposed();
            this.Graph.FinishLoading();
        }

        /// <summary>Signals that work has finished.</summary>
        /// <param name="cancel">Cancel loaded data.</param>
        public void Finish(bool cancel)
        {
            this.CheckDisposed();
            this.Graph.Finish(cancel);
        }

        /// <summary>Loads the specified document and returns false to terminate loading.</summary>
        /// <param name="document">The document.</param>
        /// <returns>A value indicating whether to continue processing documents</returns>
        public bool LoadDocument(Metadata document)
        {
            this.CheckDisposed();
            return this.Graph.LoadDocument(document);
        }

        /// <summary>Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.</summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.</summary>
        /// <param name="disposing">Value indicating whether disposing of resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Later calls do nothing. After the first call, every member that checks disposal
            // throws ObjectDisposedException.
            if (disposing && !this.disposed)
            {
                this.contactsManager.Dispose();

                // Note that this is disposed already
                this.disposed = true;
            }
        }

        /// <summary>ConstructS a message from the specified parameters and calls <see cref="Announce"/>.</summary>
        /// <param name="message">The message to send.</param>
        protected void OnAnnounce(Report message)
        {
            // Raising Announce after Dispose throws instead of reaching handlers.
            this.CheckDisposed();

            var handler = this.Announce;
            if (handler != null)
            {
                handler(this, new ReportEventArgs(message));
            }
        }

        /// <summary>Triggers the PropertyChanged event.</summary>
        /// <param name="propertyName">The name of the changed property.</param>
        private void OnPropertyChanged(string propertyName)
        {
            this.CheckDisposed();

            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>Triggers the Announce event.</summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void RelayAnnounce(object sender, ReportEventArgs e)
        {
            // A report relayed after Dispose throws back into whoever raised it.
            this.CheckDisposed();
            this.OnAnnounce(e.Message);
        }

        /// <summary>Ensures the object instance has not been disposed.</summary>
        private void CheckDisposed()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }
        }
    }
}
