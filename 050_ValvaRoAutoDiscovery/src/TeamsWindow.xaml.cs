using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using ValvaRo.AutoDiscovery.Implementations.Teams;

namespace ValvaRo.AutoDiscovery
{
	/// <summary>
	/// Interaction logic for TeamsWindow.xaml
	/// </summary>

	public partial class TeamsWindow : Window
	{
		/// <summary>
		/// Written by the UI thread in the progress handler and read by the worker thread's wait
		/// loop.
		/// </summary>
		private bool _workCompleted;
		private BackgroundWorker _worker;

		public TeamsWindow()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Repeat clicks are ignored while an earlier worker is still busy, so the shared Teams
		/// statistics are only reset between runs.
		/// </summary>
		private async void DiscoverLocationsButton_Click(object sender, RoutedEventArgs e)
		{
			if (_worker != null && _worker.IsBusy)
			{
				return;
			}

			ResetTeamsFields();

			ProgressStateLabel.Content = "Discovery Running...";

			var discoveryObject = new TeamsAutoDiscovery(
				emailsFolderName: EmailFolderNameTextBox.Text.Trim(),
				createEmailsFolder: CreateEmailsFolderCheckBox.IsChecked.HasValue
					? CreateEmailsFolderCheckBox.IsChecked.Value
					: false,
				createChannelFolder: CreateChannelFolderCheckBox.IsChecked.HasValue
					? CreateChannelFolderCheckBox.IsChecked.Value
					: false);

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
			Process.Start(Globals.TeamsOutputDirectory);
		}

		/// <summary>
		/// RunAutoDiscovery is started without waiting for it, so the loop below keeps the worker
		/// busy until progress 100 or 0 sets the completion flag.
		/// </summary>
		private void Worker_DoWork(object sender, DoWorkEventArgs args)
		{
			BackgroundWorker worker = sender as BackgroundWorker;
			((TeamsAutoDiscovery)args.Argument).RunAutoDiscovery(worker);

			// Wait for the worker to mark itself as complete.
			while (_workCompleted == false) { System.Threading.Thread.Sleep(1000); }
		}

		/// <summary>
		/// Only 100 and 0 end the run; any other percentage is treated as a live update and its
		/// UserState must be a TeamsUserState.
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
				TeamsUserState state = (TeamsUserState)e.UserState;

				LocationsDiscoveredLabel.Content = state.LocationsDiscovered;
				EmailFoldersCreatedLabel.Content = state.EmailFoldersCreated;
				ChannelFoldersCreatedLabel.Content = state.ChannelFoldersCreated;
				NotFoundErrorsLabel.Content = state.NotFoundErrors;
				BadGatewayErrorsLabel.Content = state.BadGatewayErrors;
				ForbiddenErrorsLabel.Content = state.ForbiddenErrors;
				AccessDeniedErrorsLabel.Content = state.AccessDeniedErrors;
				OtherErrorsLabel.Content = state.OtherErrors;

				// The five error counters are summed here; for example 1 not found, 2 bad gateway,
				// 0 forbidden, 1 access denied and 3 other gives 7.
				int totalErrors = state.NotFoundErrors + state.BadGatewayErrors +
					state.ForbiddenErrors + state.AccessDeniedErrors +
					state.OtherErrors;
				TotalErrorsLabel.Content = totalErrors;

				TimeElapsedLabel.Content = Math.Round((DateTime.Now - state.StartTime).TotalSeconds, 2).ToString();
			}
		}

		private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			(sender as BackgroundWorker).Dispose();
		}

		/// <summary>
		/// Clears the shared Teams statistics before the labels so a new run starts its counts from
		/// zero.
		/// </summary>
		private void ResetTeamsFields()
        {
			Statistics.ResetTeamsStatistics();

			LocationsDiscoveredLabel.Content = 0;
			EmailFoldersCreatedLabel.Content = 0;
			ChannelFoldersCreatedLabel.Content = 0;
			NotFoundErrorsLabel.Content = 0;
			BadGatewayErrorsLabel.Content = 0;
			ForbiddenErrorsLabel.Content = 0;
			AccessDeniedErrorsLabel.Content = 0;
			OtherErrorsLabel.Content = 0;
			TotalErrorsLabel.Content = 0;
			TimeElapsedLabel.Content = 0;
		}

		private void OpenErrorLog_Click(object sender, RoutedEventArgs e)
		{
			string errorLogFilePath = Path.Combine(Globals.TeamsLogsDirectory, "Log.txt");
			if (File.Exists(errorLogFilePath))
			{
				Process.Start("notepad.exe", errorLogFilePath);
			} 
			else
            {
				MessageBox.Show("There are currently no logged issues for Teams auto discovery.");
			}
		}

		private void JsonLocationsCheckBox_Changed(object sender, RoutedEventArgs e)
        {
			CheckBox checkBox = sender as CheckBox;
			// This sets a global flag that the OneDrive window also writes, so whichever window
			// changes it last applies to both.
			Globals.WriteLocationsInJsonFormat = checkBox.IsChecked == true;
		}
	}
}
