/*
 * Wraps a status window and its view model so callers can show the window, append log lines and
 * refresh the list of filing items. The constructor binds the two through DataContext and hooks
 * Closing, so closing the window only hides it until the wrapper is disposed. Update asks the view
 * model to re-query its results and then raises Updated, swallowing exceptions from either step.
 * Once disposed, ViewModel and Update throw ObjectDisposedException.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Pellenex.Diagnostics;

namespace Pellenex.ValvaRo.Filer.Status
{
	public class FilerStatusInterface : IDisposable
	{
		private readonly FilerStatusViewModel indexViewModel;
		private readonly FilerStatusView indexView;

		private bool disposed;

		[SuppressMessage("Microsoft.Mobility", "CA1601:DoNotUseTimersThatPreventPowerStateChanges", Justification = "<Pending>")]
		public FilerStatusInterface()
		{
			indexViewModel = new FilerStatusViewModel();
			indexView = new FilerStatusView();
			indexView.DataContext = indexViewModel;
			// Without this handler a closed WPF window could not be shown again, so later Show
			// calls would fail.
			indexView.Closing += FilerStatusView_Closing;
		}

		[SuppressMessage("Microsoft.Design", "CA1003:UseGenericEventHandlerInstances", Justification = "<Pending>")]
		public event EventHandler Updated;

		public FilerStatusViewModel ViewModel
		{
			get
			{
				CheckDisposed();
				return indexViewModel;
			}
		}

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

		public void Show()
		{
			indexView.Show();
			// Show leaves an already visible window where it is; Activate brings it to the front.
			indexView.Activate();
		}

		public void Log(string log)
		{
			indexViewModel.Log(log);
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "DebugLog is an external call.")]
		public void Update()
		{
			// Kept outside the try so a disposed wrapper throws instead of having the exception
			// swallowed.
			CheckDisposed();
			try
			{
				indexViewModel.UpdateResults();
				OnUpdated();
			}
			catch (Exception)
			{
			}
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing && !disposed)
			{
				// Stop calls CheckDisposed, so it has to run before the flag is set or it would
				// throw.
				Stop();
				disposed = true;
			}
		}

		private void Stop()
		{
			CheckDisposed();
		}

		private void FilerStatusView_Closing(object sender, CancelEventArgs e)
		{
			if (disposed)
			{
				return;
			}
			
			indexView.Hide();
			// Cancelling keeps the same window object alive for the next Show; after disposal the
			// close goes ahead.
			e.Cancel = true;
		}

		private void OnUpdated()
		{
			CheckDisposed();
			// The local copy keeps an unsubscribe between the null check and the call from causing
			// a null invocation.
			EventHandler handler = Updated;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		private void CheckDisposed()
		{
			if (disposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}
		}
	}
}
