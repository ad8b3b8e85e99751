using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Cyredor.Search;
using Pellenex.Diagnostics;
using System.Threading;
using System.Windows.Threading;
using System.Threading.Tasks;
using Pellenex.Wpf.Themes.CustomControls.MessageBox;
using Environment = System.Environment;

namespace Pellenex.ValvaRo.Search.Graph
{
	public partial class GraphUserControl : UserControl, IDisposable, IReporter
	{
		private readonly RelationshipViewModel viewModel;
		private DispatcherOperation startOperation;
		private DispatcherOperation finishOperation;
		private bool disposed;
		IEnumerable<Metadata> documentsForGraph;


		public GraphUserControl(IndexLocation indexLocation, int processingLimit)
		{
			if (indexLocation == null)
			{
				throw new ArgumentNullException("indexLocation");
			}


			viewModel = new RelationshipViewModel(processingLimit);
			viewModel.Announce += RelayAnnounce;
			viewModel.TooManySendersFound += NotifyManySenders;
			DataContext = viewModel;
			InitializeComponent();
		}

		/// <summary>
		/// Raised when a tracing or trouble-shooting message is generated.
		/// </summary>
		public event EventHandler<ReportEventArgs> Announce;

		public event EventHandler<ReportEventArgs> SwitchToPreviewTab;

		/// <summary>
		/// Gets the view model for this control.
		/// </summary>
		public RelationshipViewModel ViewModel
		{
			get
			{
				CheckDisposed();
				return viewModel;
			}
		}

		/// <summary>
		/// Prepares the layout to start loading the specified documents.
		/// </summary>
		/// <param name="documents">Sequence containing documents to load.</param>
		public virtual void LoadDocuments(IEnumerable<Metadata> documents)
		{
			CheckDisposed(); // Not strictly valid, but worth doing.
			
			Wait();
			StartLayout();
			try
			{
				var showGraph = true;
				
				// The count is taken over the whole sequence before loading, so documents is
				// enumerated twice.
				if (CheckIfContactsLimitReached(documents))
				{
					// The prompt text says 1000 while the check below fires only past 1000
					// distinct senders.
					showGraph = CustomMessageBox.Show("About to display 1000 or more items, this may take a while.\n Do you want to continue?", 
						closeBtn: true, 
						okCancel: true, 
						dsblCheckBox: false, 
						icon: MessageBoxIcon.Warning);
				}

				if (showGraph)
				{
					// Runs between StartLayout and FinishLayout so the layout is updated in one
					// batch and re-laid out once.
					viewModel.LoadDocuments(documents);
				}
				else
				{
					//show preview tab - code to let main UI know.
					NotifyManySenders(this, null);
				}
			}
			finally
			{
				FinishLayout();
			}
		}

		public bool CheckIfContactsLimitReached(IEnumerable<Metadata> documents)
		{
			var totalSenders = new List<string>();
			bool alertUser = false;
			var parallelOptions = new ParallelOptions() {MaxDegreeOfParallelism = Environment.ProcessorCount};

			// Senders are deduplicated by address under a lock because the body runs on several
			// threads at once.
			Parallel.ForEach(documents, parallelOptions, (item, state) => {
				var sender = Contacts.ObtainSender(item);
				lock (totalSenders)
				{
					if (!totalSenders.Contains(sender.Item2))
					{
						totalSenders.Add(sender.Item2);
					}
					if (totalSenders.Count > 1000)
					{
						// Break stops new iterations but ones already running still finish, so the
						// list can grow a little past 1001.
						state.Break();
						alertUser = true;
					}
				}
			});

			return alertUser;
		}

		/// <summary>
		/// Prepares the graph to start loading a new set of documents.
		/// </summary>
		public void Start()
		{
			CheckDisposed();
			WaitForFinish();

			// Queued on the dispatcher because the layout and view model must be touched on the UI
			// thread; StartLoading waits for this operation.
			startOperation = Dispatcher.BeginInvoke(new ThreadStart(() =>
				{
					StartLayout();
					// Cancels any layout still running before the view model is reset for the new
					// set.
					graphLayout.CancelLayout();
					viewModel.Start();
				}));
		}

		/// <summary>
		/// Starts loading data in preparation for rendering the graph.
		/// </summary>
		public void StartLoading()
		{
			CheckDisposed();
			WaitForStart();
			viewModel.StartLoading();
		}

		/// <summary>
		/// Completes loading data in preparation for rendering the graph.
		/// </summary>
		public void FinishLoading()
		{
			CheckDisposed();
			viewModel.FinishLoading();
		}

		/// <summary>
		/// Completes display of a loaded document set.
		/// </summary>
		public void Finish(bool cancel)
		{
			CheckDisposed();

			// Queued after the loading work; Start and Wait block on this operation before the
			// next run begins.
			finishOperation = Dispatcher.BeginInvoke(new ThreadStart(() =>
				{
					viewModel.Finish(cancel);
					FinishLayout();
				}));
		}

		/// <summary>
		/// Adds a document to the graph.
		/// </summary>
		/// <param name="document">Document to add.</param>
		/// <returns>True if the document passed validation.</returns>
		public bool LoadDocument(Metadata document)
		{
			if (document == null)
			{
				throw new ArgumentNullException("document");
			}
			CheckDisposed();

			return viewModel.LoadDocument(document);
		}

		/// <summary>
		/// Highlights people and relationships of interest.
		/// </summary>
		public void HighlightDocuments(IEnumerable<Metadata> documents, int limit)
		{
			CheckDisposed();

			// Builds a throwaway graph of just the selected documents, then marks each vertex and
			// edge of the shown graph by whether it appears there.
			var subset = new RelationshipGraph<Person>(limit);
			subset.LoadDocuments(documents);
			foreach (var person in viewModel.Graph.Vertices)
			{
				if (subset.ContainsPerson(person.EmailAddress))
				{
					graphLayout.HighlightVertex(person, null);
				}
				else
				{
					graphLayout.RemoveHighlightFromVertex(person);
				}
			}
			foreach (var edge in viewModel.Graph.Edges)
			{
				if (subset.ContainsConnection(edge.Source.EmailAddress, edge.Target.EmailAddress))
				{
					graphLayout.HighlightEdge(edge, null);
				}
				else
				{
					graphLayout.RemoveHighlightFromEdge(edge);
				}
			}
		}

		/// <summary>
		/// Releases resources.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases resources.
		/// </summary>
		/// <param name="disposing">True to release both managed and unmanaged resources, false for unmanaged only.</param>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing && !disposed)
			{
				// Pending dispatcher operations are waited on first so they cannot touch a
				// disposed view model.
				Wait();
				viewModel.Dispose();

				disposed = true;
			}
		}

		/// <summary>
		/// Prepares the graph to start loading.
		/// </summary>
		private void StartLayout()
		{
			CheckDisposed();
			graphLayout.CancelLayout();
			graphLayout.BeginUpdate();
		}

		/// <summary>
		/// Completes loading the graph.
		/// </summary>
		private void FinishLayout()
		{
			CheckDisposed();
			graphLayout.EndUpdate();

			graphLayout.Relayout();
		}

		/// <summary>
		/// Waits for tasks to complete.
		/// </summary>
		private void Wait()
		{
			CheckDisposed();
			WaitForStart();
			WaitForFinish();
		}

		/// <summary>
		/// Waits for an opening task to complete.
		/// </summary>
		private void WaitForStart()
		{
			CheckDisposed();
			if (startOperation != null)
			{
				// Blocks the calling thread; calling this from the UI thread while the operation
				// is queued there would deadlock.
				while (startOperation.Wait() != DispatcherOperationStatus.Completed)
				{
					;
				}
			}
		}

		/// <summary>
		/// Waits for a closing task to complete.
		/// </summary>
		private void WaitForFinish()
		{
			CheckDisposed();
			if (finishOperation != null)
			{
				while (finishOperation.Wait() != DispatcherOperationStatus.Completed)
				{
					;
				}
			}
		}

		/// <summary>
		/// Throws an exception if this object has been disposed.
		/// </summary>
		private void CheckDisposed()
		{
			if (disposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}
		}

		/// <summary>
		/// Handles announcements from the graph.
		/// </summary>
		/// <param name="sender">Ignored.</param>
		/// <param name="e">Report generated by the graph.</param>
		private void RelayAnnounce(object sender, ReportEventArgs e)
		{
			CheckDisposed();
			OnAnnounce(e.Message);
		}
		
		private void NotifyManySenders(object sender, ReportEventArgs e)
		{
			CheckDisposed();
			// Throws NullReferenceException if no handler is attached to SwitchToPreviewTab.
			SwitchToPreviewTab(this, e);
		}

		/// <summary>
		/// Raises the Announce event.
		/// </summary>
		/// <param name="message">Message to announce.</param>
		private void OnAnnounce(Report message)
		{
			CheckDisposed();
			var handler = Announce;
			if (handler != null)
			{
				handler(this, new ReportEventArgs(message));
			}
		}
	}
}
