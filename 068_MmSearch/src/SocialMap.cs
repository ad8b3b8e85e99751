using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Pellenex.Diagnostics;
using Pellenex.ValvaRo.Search.Graph;
using Cyredor.Search;

namespace MmSearch
{
    /// <summary>
    /// Social map to show document to document linkages.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Visual graph requires integrating with indexer collection objects and search results objects")]
    internal class SocialMap : IDisposable, IReporter
    {
        /// <summary>
        /// The results view the map is linked to.
        /// </summary>
        private readonly ResultsView resultsView;

        /// <summary>
        /// The control.
        /// </summary>
        private readonly GraphUserControl control;

        /// <summary>
        /// Indicates whether a document will need to be loaded in order to add to the social map.
        /// </summary>
        private bool loadDocumentRequired;

        /// <summary>
        /// Flag to indicate whether this object instance has been disposed of.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Initialises a new instance of the <see cref="SocialMap"/> class.
        /// </summary>
        /// <param name="resultsView">The results view the map is linked to.</param>
        public SocialMap(ResultsView resultsView)
        {
            // Result events are hooked only while Enabled is true, but the control's own events
            // are hooked here once and stay hooked until Dispose.
            if (resultsView == null)
            {
                throw new ArgumentNullException("resultsView");
            }

            this.resultsView = resultsView;
            this.control = new GraphUserControl(this.resultsView.IndexData.Location, 1000);
            this.control.SwitchToPreviewTab += this.Control_SwitchToPreviewTab;
            // Control announcements are relayed with the control as sender. OnAnnounce uses this
            // instance, so listeners can tell the two apart.
            this.control.Announce += this.RelayAnnounce;
        }

        /// <summary>
        /// Announce progress event.
        /// </summary>
        public event EventHandler<ReportEventArgs> Announce;

        /// <summary>
        /// Switch to preview tab event.
        /// </summary>
        public event EventHandler<ReportEventArgs> SwitchToPreviewTab;

        /// <summary>
        /// Gets the control.
        /// </summary>
        public GraphUserControl Control
        {
            get
            {
                // This throws ObjectDisposedException after Dispose, so callers cannot reach the
                // disposed control.
                this.CheckDisposed();
                return this.control;
            }
        }

        /// <summary>
        /// Sets a value indicating whether this instance is enabled or not.
        /// </summary>
        public bool Enabled
        {
            set
            {
                this.CheckDisposed();
                // Enabling loads every document already in the results view before hooking the
                // result events, so the graph starts from the current results and then follows new
                // ones. Disabling only unhooks, and the graph keeps what it shows.
                if (value)
                {
                    this.RefreshGraph();
                    this.AddResultHandlers();
                }
                else
                {
                    // Removing a handler that was never added is a no-op for C# events, so
                    // disabling before any enabling does not fail.
                    this.RemoveResultHandlers();
                }
            }
        }

        /// <summary>
        /// Disposes of assets used by this object.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes of assets used by this object.
        /// </summary>
        /// <param name="disposing">True to dispose of unmanaged and managed resources, false to dispose unmanaged resources only.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The results view is unhooked before the control is disposed, so no result event
                // reaches a disposed control. The disposed flag is set last because
                // RemoveResultHandlers calls CheckDisposed.
                this.RemoveResultHandlers();
                if (this.control != null)
                {
                    this.control.Announce -= this.RelayAnnounce;
                    this.control.Dispose();
                }

                this.disposed = true;
            }
        }

        /// <summary>
        /// Raises the Announce event to relay the given message.
        /// </summary>
        /// <param name="message">The message to publish</param>
        protected void OnAnnounce(Report message)
        {
            this.CheckDisposed();
            this.RelayAnnounce(this, new ReportEventArgs(message));
        }

        /// <summary>
        /// Raises the Announce event to relay the given message.
        /// </summary>
        /// <param name="sender">The message sender.</param>
        /// <param name="e">The report to publish.</param>
        private void RelayAnnounce(object sender, ReportEventArgs e)
        {
            this.CheckDisposed();
            // Copying the delegate to a local means an unsubscribe between the check and the call
            // cannot leave a null handler.
            var handler = this.Announce;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        /// <summary>
        /// Adds delegates as event handlers on the results view.
        /// </summary>
        private void AddResultHandlers()
        {
            this.CheckDisposed();
            this.resultsView.SelectionChanged += this.ResultsView_SelectionChanged;
            this.resultsView.ProcessStarting += this.ResultsView_ProcessStarting;
            this.resultsView.AddingRows += this.ResultsView_AddingRows;
            this.resultsView.AddedRow += this.ResultsView_AddedRow;
            this.resultsView.AddedRows += this.ResultsView_AddedRows;
            this.resultsView.ProcessFinished += this.ResultsView_ProcessFinished;
        }

        /// <summary>
        /// Removes delegates as event handlers from the results view.
        /// </summary>
        private void RemoveResultHandlers()
        {
            this.CheckDisposed();
            this.resultsView.SelectionChanged -= this.ResultsView_SelectionChanged;
            this.resultsView.ProcessStarting -= this.ResultsView_ProcessStarting;
            this.resultsView.AddingRows -= this.ResultsView_AddingRows;
            this.resultsView.AddedRow -= this.ResultsView_AddedRow;
            this.resultsView.AddedRows -= this.ResultsView_AddedRows;
            this.resultsView.ProcessFinished -= this.ResultsView_ProcessFinished;
        }

        /// <summary>
        /// Handles change in row selection in results view.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void ResultsView_SelectionChanged(object sender, EventArgs e)
        {
            this.CheckDisposed();
            // Select is deferred, so SelectedItems is read when the sequence is enumerated, not at
            // this line.
            IEnumerable<Metadata> searchResults = this.resultsView.SelectedItems.Select(item => item.Source);
            this.control.HighlightDocuments(searchResults, 1000);
        }

        /// <summary>
        /// Handles start of process in results view.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void ResultsView_ProcessStarting(object sender, EventArgs e)
        {
            this.CheckDisposed();
            this.control.Start();
        }

        /// <summary>
        /// Handles adding of rows in results view.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void ResultsView_AddingRows(object sender, ProcessResultsEventArgs e)
        {
            this.CheckDisposed();
            this.control.StartLoading();
            // This arms loading for the new batch of rows, and ResultsView_AddedRow clears it.
            this.loadDocumentRequired = true;
        }

        /// <summary>
        /// Handles adding of row in results view.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void ResultsView_AddedRow(object sender, DocumentEventArgs e)
        {
            this.CheckDisposed();

            // only load the first document
            if (this.loadDocumentRequired)
            {
                // The flag stays set while LoadDocument returns true, so rows keep being offered
                // until one returns false. Later rows in the batch are then skipped until the next
                // AddingRows.
                this.loadDocumentRequired = this.control.LoadDocument(e.Item);
            }
        }

        /// <summary>
        /// Handles adding of rows in results view completion.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void ResultsView_AddedRows(object sender, ProcessResultsEventArgs e)
        {
            this.CheckDisposed();
            this.control.FinishLoading();
        }

        /// <summary>
        /// Handles process completion in results view.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void ResultsView_ProcessFinished(object sender, EventArgs e)
        {
            this.CheckDisposed();
            // The sender must implement IStoppable, or this cast throws InvalidCastException.
            this.control.Finish(((IStoppable)sender).Finish);
        }

        /// <summary>
        /// Handles preview tab switching
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void Control_SwitchToPreviewTab(object sender, ReportEventArgs e)
        {
            var handler = this.SwitchToPreviewTab;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        /// <summary>
        /// Refreshes the whole graph.
        /// </summary>
        private void RefreshGraph()
        {
            this.CheckDisposed();
            IEnumerable<Metadata> sources = this.resultsView.Documents.Select(item => item.Source);
            this.control.LoadDocuments(sources);
        }

        /// <summary>
        /// Checks whether this instance has been disposed of, and throws an exception if so.
        /// </summary>
        /// <exception cref="ObjectDisposedException">If this instance has been disposed of.</exception>
        private void CheckDisposed()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }
        }
    }
}
