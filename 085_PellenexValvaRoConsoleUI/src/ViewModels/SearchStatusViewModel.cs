using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Pellenex.ValvaRo.ConsoleUI.Converters;
using Pellenex.ValvaRo.ConsoleUI.Utilities;

namespace Pellenex.ValvaRo.ConsoleUI.ViewModels
{
    /// <summary>
    /// This is the Search Status viewmodel class.
    /// 
    /// This class is the extension of the NotifyChange class.
    /// </summary>
    public class SearchStatusViewModel : NotifyChange, IDisposable
    {
        /// <summary>
        /// Created on first read of IndexerInterface, not in the constructor.
        /// </summary>
        Indexer.IndexerInterface indexerInterface;
        Indexer.Communication.IClient clientCommunicator;
        System.Timers.Timer indexerStatusTimer = new System.Timers.Timer();
        bool pauseCommandEnabled;
        bool indexingRateCommandEnabled;
        bool disposed;
        bool? indexerPaused = null;
        /// <summary>
        /// Tolerance for comparing rate factors. A selection whose factor is within 0.000001 of the
        /// current one sends no request.
        /// </summary>
        const float fuzzFactor = 0.000001f;

        /// <summary>
        /// Each name is passed to RatingConverter.ConvertBack and the result is cast to double, so
        /// every entry must be a name it converts to a double.
        /// </summary>
        string[] indexingRateOptions =
            { "Fastest", "Faster", "Fast", "Normal", "Slow", "Slower", "Slowest" };

        internal SearchStatusViewModel()
        {
            // Polling starts as soon as the view model is constructed.
            InitialiseTimer();
        }

        /// <summary>
        /// Gets the index status job status window.
        /// </summary>
        public Indexer.IndexerInterface IndexerInterface
        {
            get
            {
                // The first read creates, starts and subscribes to the interface, whether it comes
                // from the UI or from the status timer. Later reads return the same instance.
                if (indexerInterface == null)
                {
                    indexerInterface = new Indexer.IndexerInterface();
                    IndexerInterface.Start();

                    // A ReduceRateFactor change from this view model is what re-enables the rate
                    // command after a rate request.
                    IndexerInterface.ViewModel.PropertyChanged += ViewModel_PropertyChanged;
                }

                return indexerInterface;
            }
        }

        /// <summary>
        /// Sets up a new Indexer interface as supplied through the Manager singleton.
        /// </summary>
        public Indexer.Communication.IClient ClientCommunicator
        {
            get
            {
                return clientCommunicator;
            }

            set
            {
                // Handlers are attached once for each distinct non-null communicator. Assigning
                // the same instance again attaches nothing.
                if (clientCommunicator != value)
                {
                    clientCommunicator = value;

                    if (clientCommunicator != null)
                        {
                        clientCommunicator.IndexerPaused += ClientCommunicator_IndexerPaused;
                        clientCommunicator.IndexerResumed += ClientCommunicator_IndexerResumed;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Indexer was last know to be paused.
        /// </summary>
        /// <remarks>
        /// This is not the process that pauses the indexer and therefore may not represent its
        /// current state.
        /// </remarks>
        public bool? IndexerPaused
        {
            get
            {
                return indexerPaused;
            }

            set
            {
                // Change notification is raised only on a real change, including a change to or
                // from null.
                if (indexerPaused != value)
                {
                    indexerPaused = value;
                    OnPropertyChanged("IndexerPaused");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the pause (resume) command is enabled.
        /// </summary>
        public bool PauseCommandEnabled
        {
            get
            {
                return pauseCommandEnabled;
            }

            set
            {
                if (pauseCommandEnabled != value)
                {
                    pauseCommandEnabled = value;
                    OnPropertyChanged("PauseCommandEnabled");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the indexing rate command is enabled.
        /// </summary>
        public bool IndexingRateCommandEnabled
        {
            get
            {
                return indexingRateCommandEnabled;
            }

            set
            {
                if (indexingRateCommandEnabled != value)
                {
                    indexingRateCommandEnabled = value;
                    OnPropertyChanged("IndexingRateCommandEnabled");
                }
            }
        }

        /// <summary>
        /// Gets a list of available reduce rate options.
        /// </summary>
        public ReadOnlyCollection<string> IndexingRateOptions
        {
            get
            {
                // A new read-only copy on every read, so callers cannot alter the option array.
                return (new List<string>(indexingRateOptions)).AsReadOnly();
            }
        }

        /// <summary>
        /// Gets the index status command.
        /// </summary>
        public ICommand IndexStatusCommand
        {
            get
            {
                return new RelayCommand<object>(GetIndexStatus);
            }
        }

        /// <summary>
        /// Gets the pause resume command.
        /// </summary>
        public ICommand PauseResumeCommand
        {
            get
            {
                return new RelayCommand<object>(parameter =>
                    {
                        // Only the exact text "Pause Indexer" pauses. Any other parameter resumes.
                        if (parameter.Equals("Pause Indexer"))
                        {
                            PauseIndexer();
                        }
                        else
                        {
                            ResumeIndexer();
                        }

                        // Stays off until the communicator raises IndexerPaused or IndexerResumed,
                        // or until the timer finds the service healthy again after an outage.
                        PauseCommandEnabled = false;
                    });
            }
        }

        /// <summary>
        /// Gets the reduce indexing rate command.
        /// </summary>
        public ICommand IndexingRateCommand
        {
            get
            {
                return new RelayCommand<SelectionChangedEventArgs>(SetIndexingRate);
            }
        }

        /// <summary>
        /// Gets the Search preferences command.
        /// </summary>
        public ICommand SearchPreferencesCommand
        {
            get
            {
                return new RelayCommand<object>(GetSearchPreferences);
            }
        }

        #region IDisposable Support

        /// <summary>
        /// Dispose machinery, called either explicitly or as a result of garbage collection
        /// of this object before it is finalised for garbage collection.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Part of the typical IDisposable pattern.
        /// </summary>
        /// <param name="disposing">This will be true if called from the Dispose method.</param>
        protected virtual void Dispose(bool disposing)
        {
            // A second call does nothing. When disposing is false, nothing is released.
            if (disposing && !disposed)
            {
                if (indexerStatusTimer != null)
                {
                    indexerStatusTimer.Dispose();
                }

                if (indexerInterface != null)
                {
                    indexerInterface.Dispose();
                }

                disposed = true;
            }
        }

        #endregion

        void GetIndexStatus(object parameter)
        {
            IndexerInterface.Show();
        }

        void PauseIndexer()
        {
            // Refreshing first sends the request to the communicator the Manager holds now.
            RefreshClientCommunicator();

            clientCommunicator.RequestPauseServer();
        }

        void ResumeIndexer()
        {
            RefreshClientCommunicator();

            clientCommunicator.RequestResumeServer();
        }

        void SetIndexingRate(SelectionChangedEventArgs parameter)
        {
            // The rate name is the selected item of the ComboBox that raised the selection change.
            string rateName = (parameter.Source as ComboBox).SelectedItem.ToString();
            RatingConverter converter = new RatingConverter();

            var newFactor = (double)converter.ConvertBack(
                rateName,
                typeof(string),
                null,
                CultureInfo.InvariantCulture);

            // Reselecting the current speed sends nothing and leaves the command enabled.
            if (Math.Abs(IndexerInterface.ViewModel.ReduceRateFactor - newFactor) > fuzzFactor)
            {
                RefreshClientCommunicator();
                clientCommunicator.RequestReduceRateServer(newFactor);
                // after the service responds to us either by an event or the
                // polling mechanism the command will be renabled.
                IndexingRateCommandEnabled = false;
            }
        }

       /// <summary>
       /// This method is used to popup the search preferences once we select the search preferences from the settings. 
       /// </summary>
       /// <param name="parameter"></param>
        void GetSearchPreferences(object parameter)
        {
            MessageBox.Show("Search Preferences, yet to be implemented");
        }

        /// <summary>
        /// Creates and setups up a timer to check the indexer status.
        /// </summary>
        void InitialiseTimer()
        {
            // Poll every 2000 ms, i.e. every 2 seconds.
            indexerStatusTimer.Interval = 2000;
            indexerStatusTimer.Elapsed += IndexerStatusTimer_Elapsed;
            indexerStatusTimer.Start();
        }

        void IndexerStatusTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Each tick also picks up a communicator the Manager has swapped.
            RefreshClientCommunicator();

            if (clientCommunicator != null && clientCommunicator.Healthy)
            {
                // State is read from the indexer only when it is unknown: on the first healthy
                // tick, or the first healthy tick after an outage. After that, the paused and
                // resumed events keep it current, and healthy ticks leave it alone.
                if (!indexerPaused.HasValue)
                {
                    IndexerPaused = IndexerInterface.ViewModel.IndexerPaused;
                    PauseCommandEnabled = true;
                    IndexingRateCommandEnabled = true;
                }
            }
            else
            {
                // as we are clearly not managing changes through the communicator
                // then stop the control from being updated on a transition from
                // null to anything else.
                IndexerPaused = null;
                PauseCommandEnabled = false;
                IndexingRateCommandEnabled = false;
            }
        }

        void ClientCommunicator_IndexerPaused(object sender, EventArgs e)
        {
            IndexerPaused = true;
            // Either event re-enables the pause command that a pause or resume request turned off.
            PauseCommandEnabled = true;
        }

        void ClientCommunicator_IndexerResumed(object sender, EventArgs e)
        {
            IndexerPaused = false;
            PauseCommandEnabled = true;
        }

        void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A new ReduceRateFactor means the service has taken a rate, so another rate may be
            // chosen.
            if (e.PropertyName.Equals("ReduceRateFactor"))
            {
                IndexingRateCommandEnabled = true;
            }
        }

        /// <summary>
        /// Checks that the current Client Communicator is consistent with the
        /// provider associated with the Manager singleton and if not switches it.
        /// </summary>
        /// <remarks>
        /// Running diagnostics will switch the communicators in the indexer and
        /// in this instance so they need to remain in step. The manager ensures
        /// what the indexer has is used in the ribbon - i.e. the provider property
        /// change notifications for the ribbon and in this instance - therefore
        /// periodically the check needs to be performed in the timer.
        /// Better mechanisms would involve property change notifications and so
        /// forth but this will serve!
        /// </remarks>
        private void RefreshClientCommunicator()
        {
            // This is a reference comparison. Assigning through the property attaches the event
            // handlers to the new communicator.
            if (clientCommunicator != Manager.ClientCommunicator)
            {
                // direct access to field caused errors if Manager communicator was null.
                ClientCommunicator = Manager.ClientCommunicator;
            }
        }
    }
}
