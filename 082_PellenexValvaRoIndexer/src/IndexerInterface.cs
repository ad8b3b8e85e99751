namespace Pellenex.ValvaRo.Indexer
{
	using System;
	using System.Globalization;
	using System.Windows.Threading;
	using Pellenex.ValvaRo.Indexer.Components;
	using Pellenex.ValvaRo.Indexer.Converters;
	using global::ValvaRo.Search.Utilities;

	/// <summary>
	/// Provide the main adaptor class to access the functionality of ValvaRo Search (now know as Indexing).
	/// <para>
	/// This class can be instantiated without regard to whether the indexer
	/// is actually running at the time - it runs autonomously and simply
	/// communicates its results, if it is running, to any client process.
	/// </para>
	/// <para>
	/// Within a ValvaRo (client) process the Start method is called to
	/// establish communication with the indexer and to start updating the
	/// properties of this class with information about the state of indexing.
	/// Calling Dispose will end the updates and this instance will no longer
	/// function.
	/// </para>
	/// <para>It is possible to ask the indexer to show its status window,
	/// which will allow the user to monitor the scanning/indexing progress.
	/// </para>
	/// </summary>
	public class IndexerInterface : IDisposable
	{
		/// <summary>
		/// The index view model.
		/// </summary>
		private readonly IndexViewModel indexViewModel;

		/// <summary>
		/// The indexer message timer.
		/// </summary>
		private readonly DispatcherTimer timer;

		/// <summary>
		/// The time span converter.
		/// </summary>
		private readonly TimeSpanConverter timeSpanConverter = new TimeSpanConverter();

		/// <summary>
		/// The file size converter.
		/// </summary>
		private readonly FileSizeConverter fileSizeConverter = new FileSizeConverter();

		/// <summary>
		/// Index status window.
		/// </summary>
		private IndexView indexView;

		/// <summary>
		/// The communicator.
		/// </summary>
		private DataCommunicator communicator;

		/// <summary>
		/// True if this object has been disposed, false otherwise.
		/// </summary>
		private bool disposed;

		/// <summary>
		/// Initialises a new instance of the
		/// <see cref="IndexerInterface"/>
		/// class.
		/// </summary>
		public IndexerInterface()
		{
			// Only the communication directory is taken from the index location; the indexer's
			// status is read from there on every poll.
			var location = (IndexLocation)Index.Create().Location;
			this.communicator = new DataCommunicator(location.CommunicationDirectory);

			this.indexViewModel = new IndexViewModel();
			// A DispatcherTimer raises Tick on the thread that created it, so this instance must
			// be built on the UI thread, and the view model's collection is then only changed on
			// that thread.
			this.timer = new DispatcherTimer();
			// Polls every ten seconds, but nothing runs until Start is called.
			this.timer.Interval = new TimeSpan(0, 0, 10);
			this.timer.Tick += this.Timer_Tick;
		}

		/// <summary>
		/// Provides notification that the indexer status has been updated.
		/// </summary>
		public event EventHandler Updated;

		/// <summary>
		/// Gets the view model for the index status window.
		/// </summary>
		public IndexViewModel ViewModel
		{
			get
			{
				this.CheckDisposed();
				return this.indexViewModel;
			}
		}

		/// <summary>
		/// Gets the index scanning status string.
		/// </summary>
		public string IndexScanningStatus
		{
			get
			{
				this.CheckDisposed();
				var cultureInfo = CultureInfo.CurrentCulture;
				// N0 groups thousands in the current culture, so 1234 locations shows as 1,234
				// under en-US; the line break puts the count and the time on separate lines.
				return string.Format(
					cultureInfo,
					"Locations to be scanned: {0:N0}\n{1}",
					this.indexViewModel.LocationsRemaining,
					this.timeSpanConverter.Convert(
						this.indexViewModel.LocationScanningTimeRemaining,
						typeof(string),
						null,
						cultureInfo));
			}
		}

		/// <summary>
		/// Gets the index building status.
		/// </summary>
		public string IndexBuildingStatus
		{
			get
			{
				this.CheckDisposed();
				var cultureInfo = CultureInfo.CurrentCulture;
				return string.Format(
					cultureInfo,
					"Items to be read: {0:N0}\n{1}",
					this.indexViewModel.BuilderItemsRemaining,
					this.timeSpanConverter.Convert(
						this.indexViewModel.ItemBuildingTimeRemaining,
						typeof(string),
						null,
						cultureInfo));
			}
		}

		/// <summary>
		/// Gets the index status string.
		/// </summary>
		public string IndexToolTip
		{
			get
			{
				this.CheckDisposed();
				var cultureInfo = CultureInfo.CurrentCulture;
				// The size passes through FileSizeConverter, so 1536 bytes shows as "1.50 KB". The
				// time shown is the item building time, not the scanning time.
				return string.Format(
					cultureInfo,
					"{0:N0} locations\n{1}\n{2}\nIndex size {3}",
					this.indexViewModel.LocationCount,
					this.indexViewModel.CompletedText,
					this.timeSpanConverter.Convert(
						this.indexViewModel.ItemBuildingTimeRemaining,
						typeof(string),
						null,
						cultureInfo),
					this.fileSizeConverter.Convert(
						this.indexViewModel.IndexSize,
						typeof(string),
						null,
						cultureInfo));
			}
		}

		/// <summary>
		/// Gets a value indicating whether the indexer is scanning a location.
		/// </summary>
		public bool IsScanning
		{
			get
			{
				this.CheckDisposed();
				return this.indexViewModel.IsScanning;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the indexer is building and updating
		/// the index.
		/// </summary>
		public bool IsBuilding
		{
			get
			{
				this.CheckDisposed();
				return this.indexViewModel.IsBuilding;
			}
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
		/// Starts the index interface.
		/// <para>
		/// This method will establish communication with the indexer and will
		/// then start a timer to update the values of the
		/// <see cref="ViewModel"/>
		/// property.
		/// </para>
		/// </summary>
		public void Start()
		{
			this.CheckDisposed();
			// The timer starts before the first read so polling goes on even if this read fails;
			// the immediate call means the first values don't wait ten seconds.
			this.timer.Start();
			this.UpdateStatistics();
		}

		/// <summary>
		/// Ask the indexer to show its window.
		/// If the indexer is not running then nothing will happen.
		/// </summary>
		public void Show()
		{
			this.CheckDisposed();
			// There is only one status window per instance. Closing it only hides it (see
			// IndexerStatusView_Closing), so an existing window is shown again instead of being
			// rebuilt.
			if (this.indexView != null)
			{
				this.ActivateIndexView();
				return;
			}

			this.indexView = new IndexView();
			// The window binds to the same view model, so it sees the same updates as the
			// properties of this class.
			this.indexView.DataContext = this.indexViewModel;
			var persistSize = true;
			var valueName = string.Format(CultureInfo.InvariantCulture, @"Software\brineLix\ValvaRo\IndexerStatusWindow");
			Pellenex.Wpf.Behaviours.PersistWindowState.Start(this.indexView, valueName, persistSize);
			// Without this handler the window would close for good, and a closed WPF window cannot
			// be shown again.
			this.indexView.Closing += this.IndexerStatusView_Closing;

			this.ActivateIndexView();
		}

		/// <summary>
		/// The dispose method.
		/// </summary>
		/// <param name="disposing">
		/// Should the instance be disposed?
		/// </param>
		protected virtual void Dispose(bool disposing)
		{
			// Stop calls CheckDisposed, so it must run before the flag is set or Dispose would
			// throw.
			if (disposing && !this.disposed)
			{
				this.Stop();
				if (this.indexView != null)
				{
					this.indexView.Closing -= this.IndexerStatusView_Closing;
					this.indexView.Close();
					this.indexView = null;
				}

				this.disposed = true;
			}
		}

		/// <summary>
		/// Activates the index view.
		/// </summary>
		private void ActivateIndexView()
		{
			if (this.indexView != null)
			{
				// Lets a modeless WPF window receive keyboard input while the host message loop is
				// Windows Forms.
				System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(this.indexView);
				this.indexView.Show();
				// Restores the window if the user had minimised it.
				this.indexView.WindowState = System.Windows.WindowState.Normal;
			}
		}

		/// <summary>
		/// Stops the index interface.
		/// <para>
		/// This method will stop the update timer so that the properties of
		/// this instance will no longer be updated and will retain their last
		/// read values.
		/// </para>
		/// </summary>
		private void Stop()
		{
			this.CheckDisposed();
			this.timer.Stop();
		}

		/// <summary>
		/// The timer tick event handler.
		/// </summary>
		/// <param name="sender">
		/// The sender of the event.
		/// </param>
		/// <param name="e">
		/// Information describing the event.
		/// </param>
		private void Timer_Tick(object sender, EventArgs e)
		{
			this.CheckDisposed();
			this.UpdateStatistics();
		}

		/// <summary>
		/// Update the item counts status from the indexer status file and
		/// broadcast notification that the status has been updated.
		/// </summary>
		private void UpdateStatistics()
		{
			this.CheckDisposed();
			// Any exception, whether from reading the file, updating the view model or an Updated
			// handler, is ignored. The view model keeps its last values and the next tick tries
			// again.
			try
			{
				// A null result still reaches Update, which resets the view model to its
				// unavailable state.
				var statistics = (IndexStatistics)this.communicator.Deserialize();
				// Update changes into the displayed list
				this.indexViewModel.Update(statistics);

				// Notify update
				this.OnUpdated();
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// The closing event handler for the index status window: hide the
		/// window instead of closing it.
		/// </summary>
		/// <param name="sender">
		/// The sender of the event.
		/// </param>
		/// <param name="e">
		/// Information describing the event.
		/// </param>
		private void IndexerStatusView_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			this.CheckDisposed();
			this.indexView.Hide();
			// Cancelling keeps indexView alive so that Show can reuse it.
			e.Cancel = true;
		}

		/// <summary>
		/// Raises the event.
		/// </summary>
		private void OnUpdated()
		{
			this.CheckDisposed();
			// The local copy means the null check and the call use the same delegate, even if a
			// handler unsubscribes in between.
			var handler = this.Updated;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Check whether the disposed has been disposed and if so throw an
		/// <see cref="ObjectDisposedException"/>
		/// </summary>
		private void CheckDisposed()
		{
			// Throw an ObjectDisposedException if the object has been disposed
			// (disposed) so that users of the object know it's definitely been
			// disposed (not just slow performance).
			if (this.disposed)
			{
				throw new ObjectDisposedException(this.GetType().FullName);
			}
		}
	}
}
