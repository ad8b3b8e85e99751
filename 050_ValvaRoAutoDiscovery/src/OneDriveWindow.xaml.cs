using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace ValvaRo.AutoDiscovery
{
	/// <summary>
	/// Interaction logic for OneDriveWindow.xaml
	/// </summary>
	
	public partial class OneDriveWindow : Window
    {
		/// <summary>
		/// Set only from the progress handler on the UI thread and polled by the worker thread; it
		/// is not volatile, so the worker may read a stale value.
		/// </summary>
		private bool _workCompleted;
		private BackgroundWorker _worker;

		public OneDriveWindow()
        {
			InitializeComponent();
		}

		/// <summary>
		/// Repeat clicks are ignored while an earlier worker is still busy, so the shared OneDrive
		/// statistics are only reset between runs.
		/// </summary>
		private async void DiscoverLocationsButton_Click(object sender, RoutedEventArgs e)
		{
			if (_worker != null && _worker.IsBusy)
			{
				return;
			}

			ResetOneDriveFields();

			ProgressStateLabel.Content = "Discovery Running...";

			var discoveryObject = new Implementations.OneDrive.OneDriveAutoDiscovery(
				emailsFolderName: EmailFolderNameTextBox.Text.Trim(),
				createEmailsFolder: CreateEmailsFolderCheckBox.IsChecked.HasValue
					? CreateEmailsFolderCheckBox.IsChecked.Value
					: false);

			// Cleared before the worker starts so the wait loop in Worker_DoWork does not exit at
			// once after a previous run.
			_workCompleted = false;

			// create a background worker
			_worker = new BackgroundWorker();
			_worker.WorkerSupportsCancellation = false;
			_worker.WorkerReportsProgress = true;
			_worker.DoWork += new DoWorkEventHandler(Worker_DoWork);
			_worker.ProgressChanged += new ProgressChangedEventHandler(Worker_ProgressChanged);
			_worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Worker_RunWorkerCompleted);
			_worker.RunWorkerAsync(discoveryObject);
		}

		private void OpenLocation_Click(object sender, RoutedEventArgs e)
		{
			Process.Start(Globals.OneDriveOutputDirectory);
		}

		/// <summary>
		/// The discovery call is not awaited, so this thread stays alive only through the wait
		/// loop; the worker is released only after progress 100 or 0 arrives.
		/// </summary>
		private void Worker_DoWork(object sender, DoWorkEventArgs args)
		{
			BackgroundWorker worker = sender as BackgroundWorker;
			((Implementations.OneDrive.OneDriveAutoDiscovery)args.Argument).RunAutoDiscovery(worker).GetAwaiter();

			// Wait for the worker to mark itself as complete.
			while (_workCompleted == false) { System.Threading.Thread.Sleep(1000); }
		}

		/// <summary>
		/// Progress 100 means finished and 0 means error; any other value must carry a
		/// OneDriveUserState, or the cast throws.
		/// </summary>
		private void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			int progressPercentage = e.ProgressPercentage;
			if (progressPercentage == 100)
			{
				ProgressStateLabel.Content = "Discovery Finished";
				_workCompleted = true;
			}
			else if (progressPercentage == 0)
			{
				ProgressStateLabel.Content = "Error Encountered";
				_workCompleted = true;
			}
			else
			{
				Implementations.OneDrive.OneDriveUserState state = (Implementations.OneDrive.OneDriveUserState)e.UserState;

				LocationsDiscoveredLabel.Content = state.LocationsDiscovered;
				EmailFoldersCreatedLabel.Content = state.EmailFoldersCreated;
				BadGatewayErrorsLabel.Content = state.BadGatewayErrors;
				OtherErrorsLabel.Content = state.OtherErrors;

				// Only the two error counters shown here make up the total, for example 2 bad
				// gateway plus 3 other gives 5.
				int totalErrors = state.BadGatewayErrors + state.OtherErrors;
				TotalErrorsLabel.Content = totalErrors;

				TimeElapsedLabel.Content = Math.Round((DateTime.Now - state.StartTime).TotalSeconds, 2).ToString();
			}
		}

		private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			(sender as BackgroundWorker).Dispose();
		}

		/// <summary>
		/// Resets the shared statistics as well as the labels, so counts from a previous run are
		/// not carried into the new one.
		/// </summary>
		private void ResetOneDriveFields()
		{
			Statistics.ResetOneDriveStatistics();

			LocationsDiscoveredLabel.Content = 0;
			EmailFoldersCreatedLabel.Content = 0;
			BadGatewayErrorsLabel.Content = 0;
			OtherErrorsLabel.Content = 0;
			TotalErrorsLabel.Content = 0;
			TimeElapsedLabel.Content = 0;
		}

		private void OpenErrorLog_Click(object sender, RoutedEventArgs e)
		{
			string errorLogFilePath = Path.Combine(Globals.OneDriveLogsDirectory, "Log.txt");
			if (File.Exists(errorLogFilePath))
			{
				Process.Start("notepad.exe", errorLogFilePath);
			}
			else
			{
				MessageBox.Show("There are currently no logged issues for OneDrive auto discovery.");
			}
		}

		private void JsonLocationsCheckBox_Changed(object sender, RoutedEventArgs e)
		{
			CheckBox checkBox = sender as CheckBox;
			// This writes a global flag shared by every window, so the last window to toggle it
			// decides the format for all of them.
			Globals.WriteLocationsInJsonFormat = checkBox.IsChecked == true;
		}
	}
}
