/*
 * Window that loads a list of document library entries from a text file and runs a metadata
 * iteration over them on a BackgroundWorker, showing live counters as it goes. Loading the file
 * fills _uniqueDocLibList, and starting an iteration requires that list to be non-empty and no
 * earlier worker to be busy. The iterator reports progress through the worker: 100 marks
 * completion, 0 marks an error, and any other value refreshes the counters. The worker thread
 * waits on a shared flag until one of those final reports sets it.
 */
using ValvaRo.AutoDiscovery.Implementations.SharePoint;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Forms;

namespace ValvaRo.AutoDiscovery
{
    /// <summary>
    /// Interaction logic for MetadataWindow.xaml
    /// </summary>
    public partial class MetadataWindow : Window
    {
        /// <summary>
        /// Stays empty until a file is loaded, and IterateMetadata_Click does nothing while it is
        /// empty.
        /// </summary>
        private List<string> _uniqueDocLibList = new List<string>();
        /// <summary>
        /// Written on the UI thread in Worker_ProgressChanged and polled on the worker thread in
        /// Worker_DoWork; it is the only signal that lets DoWork return.
        /// </summary>
        private bool _workCompleted = false;
        /// <summary>
        /// Replaced with a new worker on each run and disposed when that run completes.
        /// </summary>
        private BackgroundWorker _worker;

        public MetadataWindow()
        {
            InitializeComponent();
        }

        private void OpenLocation_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(Globals.MetadataOutputDirectory);
        }

        private void IterateMetadata_Click(object sender, RoutedEventArgs e)
        {
            // Ignores the click when nothing is loaded or a run is still going; because DoWork
            // does not return until the flag is set, IsBusy stays true for the whole iteration.
            if (_uniqueDocLibList.Count == 0 || (_worker != null && _worker.IsBusy)) { return; }

            ResetMetadataFields();

            ProgressStateLabel.Content = "Metadata Iteration Running...";

            var metadataIterator = new MetadataIterator();

            // Must be cleared before the worker starts, or the polling loop in Worker_DoWork would
            // exit straight away after a previous run.
            _workCompleted = false;

            _worker = new BackgroundWorker();
            // Cancellation is off, so a run ends only through a progress report of 100 or 0.
            _worker.WorkerSupportsCancellation = false;
            _worker.WorkerReportsProgress = true;
            _worker.DoWork += Worker_DoWork;
            _worker.ProgressChanged += Worker_ProgressChanged;
            _worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
            _worker.RunWorkerAsync(metadataIterator);
        }

        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            var worker = sender as BackgroundWorker;
            var metadataIterator = (MetadataIterator)e.Argument;
            // The worker is passed in so the iterator can raise progress reports that arrive in
            // Worker_ProgressChanged on the UI thread.
            metadataIterator.RunMetadataIteration(worker, _uniqueDocLibList);
            // Checks once a second, so the worker finishes up to about a second after the final
            // report sets the flag.
            while (!_workCompleted) // Hack to keep the BGW thread alive, Error Handling is in place for Metadata Iteration
            {
                Thread.Sleep(1000);
            }
        }

        private void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Progress percentage is used as a status code, not a percentage: 100 and 0 end the
            // run, anything else is an interim update.
            switch (e.ProgressPercentage)
            {
                case 100:
                    UpdateUI((MetadataUserState)e.UserState);
                    ProgressStateLabel.Content = "Metadata Iteration Finished";
                    _workCompleted = true; // Signal BGW Hack to End Thread
                    return;

                // The error path does not call UpdateUI, so the labels keep the last counts
                // received.
                case 0:
                    ProgressStateLabel.Content = "Error Encountered";
                    _workCompleted = true; // Signal BGW Hack to End Thread
                    return;

                default:
                    UpdateUI((MetadataUserState)e.UserState);
                    break;
            }
        }

        private void UpdateUI(MetadataUserState metadataUserState)
        {
            ValvaRoColumnsLabel.Content = metadataUserState.ValvaRoColumnsCount;
            ColumnsAddedLabel.Content = metadataUserState.ColumnsAdded;
            ColumnsIndexedLabel.Content = metadataUserState.ColumnsIndexed;
            ColumnsNotIndexedLabel.Content = metadataUserState.ColumnsNotIndexed;
            ColumnsSkippedLabel.Content = metadataUserState.ColumnsSkipped;
            LegacyColumnsDeletedLabel.Content = metadataUserState.LegacyColumnsDeleted;
            InsufficientIndexLabel.Content = metadataUserState.InsuficcientIndexedColumnSpaceCount;
            QueryIssuesLabel.Content = metadataUserState.QueryIssues;
            SamplesUploadedLabel.Content = metadataUserState.SampleFilesUploaded;
            SamplesUpdatedLabel.Content = metadataUserState.SampleFilesUpdated;
            IterationsSucceededLabel.Content = metadataUserState.IterationsSucceeded;
            IterationsFailedLabel.Content = metadataUserState.IterationsFailed;
            // Measured from the StartTime carried in the report to now and rounded to two
            // decimals, so 12.3456 seconds shows as "12.35".
            TimeElapsedLabel.Content = Math.Round((DateTime.Now - metadataUserState.StartTime).TotalSeconds, 2).ToString();
        }

        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            var bgw = sender as BackgroundWorker;
            // Runs after DoWork returns, releasing the worker created for this run.
            bgw.Dispose();
        }

        private void ResetMetadataFields()
        {
            // Statistics are reset before the labels are zeroed so the new run starts counting
            // from zero.
            Statistics.ResetMetadataStatistics();

            TimeElapsedLabel.Content = 0;
            ValvaRoColumnsLabel.Content = 0;
            ColumnsAddedLabel.Content = 0;
            ColumnsIndexedLabel.Content = 0;
            ColumnsNotIndexedLabel.Content = 0;
            ColumnsSkippedLabel.Content = 0;
            InsufficientIndexLabel.Content = 0;
            QueryIssuesLabel.Content = 0;
            SamplesUploadedLabel.Content = 0;
            SamplesUpdatedLabel.Content = 0;
            IterationsSucceededLabel.Content = 0;
            IterationsFailedLabel.Content = 0;
            LegacyColumnsDeletedLabel.Content = 0;
        }

        private void LoadUniqueDocLibsFileButton_Click(object sender, RoutedEventArgs e)
        {
            using (var dialog = new OpenFileDialog())
            {
                dialog.Filter = "Text|*.txt";
                dialog.InitialDirectory = Globals.SharePointOutputDirectory;
                // Cancelling the dialog leaves the previously loaded list and label untouched.
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // Clears the binding first so the list box drops the old items before the
                    // newly loaded list is bound.
                    UniqueDocLibsListBox.ItemsSource = null;
                    UniqueDocLibsLocationsLabel.Content = dialog.FileName;
                    _uniqueDocLibList = SetupUtilities.LoadUniqueDocLibs(dialog.FileName);
                    UniqueDocLibsListBox.ItemsSource = _uniqueDocLibList;
                }
            }
        }

        private void OpenErrorLog_Click(object sender, RoutedEventArgs e)
        {
            // The metadata log is always the file Log.txt in MetadataLogsDirectory; if it does not
            // exist yet, a message box is shown instead of opening Notepad.
            var file = Path.Combine(Globals.MetadataLogsDirectory, "Log.txt");

            if (File.Exists(file))
            {
                Process.Start("notepad.exe", file);
                return;
            }

            System.Windows.MessageBox.Show("There are currently no logged issues for Metadata iteration.");
        }
    }
}
