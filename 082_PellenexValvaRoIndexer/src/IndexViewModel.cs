namespace Pellenex.ValvaRo.Indexer
{
	using System;
	using System.ComponentModel;
	using System.Windows;
	using System.Windows.Controls;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using System.Windows.Data;
	using System.Globalization;
	using System.Windows.Input;
	using Pellenex.ValvaRo.Indexer.Components;
	using Pellenex.ValvaRo.Indexer.Converters;
	using Pellenex.ValvaRo.Locations;
	using Pellenex.Wpf;
	using Pellenex.ValvaRo.Controls.Wpf;
	using TimeSpanConverter = Pellenex.ValvaRo.Indexer.Converters.TimeSpanConverter;

	/// <summary>
	/// Implements an implementation of
	/// <see cref="BindableObject"/>
	/// that holds the information about scanning, indexing and index status.
	/// <para>
	/// This class implements the view-mode of the statistics window in the MVVM
	/// pattern.
	/// </para>
	/// </summary>
	public class IndexViewModel : BindableObject
	{
		/// <summary>
		/// The migrator running flag.
		/// </summary>
		private bool migratorRunning;

		/// <summary>
		/// The migrator import running flag.
		/// </summary>
		private bool migratorImportRunning;

		/// <summary>
		/// The number of index documents to be migrated.
		/// </summary>
		private int migratingIndexDocumentCount;

		/// <summary>
		/// The number of index documents that have been migrated.
		/// </summary>
		private int migratingIndexDocumentCounter;

		/// <summary>
		/// A flag to say whether the indexer is paused.
		/// </summary>
		private bool indexerPaused;

		/// <summary>
		/// The time until the pause expires.
		/// </summary>
		private TimeSpan? pauseTimeRemaining;

		/// <summary>
		/// The interval between index commits.
		/// </summary>
		private TimeSpan commitInterval;

		/// <summary>
		/// The target rate at which the indexer should work.
		/// </summary>
		private double reduceRateFactor;

		/// <summary>
		/// The total target number of items that will be included in the
		/// index.
		/// </summary>
		private int targetItemsTotal;

		/// <summary>
		/// The total number of items currently active in the index.
		/// </summary>
		private int activeItemsTotal;

		/// <summary>
		/// The text for the count of completed index items.
		/// </summary>
		private string completedText;

		/// <summary>
		/// The index size in bytes.
		/// </summary>
		private long indexSize;

		/// <summary>
		/// The last date/time that the index was updated.
		/// </summary>
		private DateTime? indexLastUpdated;

		/// <summary>
		/// The total number of locations to scan.
		/// </summary>
		private int locationCount;

		/// <summary>
		/// The number of locations that have been scanned.
		/// </summary>
		private int locationsScanned;

		/// <summary>
		/// The total number of locations remaining to be scanned.
		/// <para>
		/// This property is identical to the 'ScanningLocationsRemainingCount'
		/// property and remains in the code for historical reasons.
		/// </para>
		/// </summary>
		private int locationsRemaining;

		/// <summary>
		/// The number of locations in the list after it has been filtered by
		/// the location filter.
		/// </summary>
		private int filteredLocationCount;

		/// <summary>
		/// The location filter terms.
		/// </summary>
		private List<string> locationFilterTerms = new List<string>();

		/// <summary>
		/// The locations filter.
		/// </summary>
		private string locationFilter = string.Empty;

		/// <summary>
		/// The locations status string.
		/// </summary>
		private string locationsStatus;

		/// <summary>
		/// The observable collection of items to be displayed.
		/// </summary>
		private ObservableCollection<IndexerFilingLocation> items = new ObservableCollection<IndexerFilingLocation>();

		/// <summary>
		/// The number of locations that have been scanned.
		/// </summary>
		private int finishedScanningLocationsCount;

		/// <summary>
		/// The scanning locations remaining count.
		/// </summary>
		private int scanningLocationsRemainingCount;

		/// <summary>
		/// The location scanning time remaining.
		/// </summary>
		private TimeSpan locationScanningTimeRemaining;

		/// <summary>
		/// The total of the items to build list.
		/// </summary>
		private int builderItemsTotal;

		/// <summary>
		/// The total of the items built for the index.
		/// </summary>
		private int builtItemsTotal;

		/// <summary>
		/// Items remaining in the builder queue.
		/// </summary>
		private int builderQueueTotal;

		/// <summary>
		/// The item scanning time remaining.
		/// </summary>
		private TimeSpan itemBuildingTimeRemaining;

		/// <summary>
		/// The time span converter.
		/// </summary>
		private TimeSpanConverter timeSpanConverter = new TimeSpanConverter();

		/// <summary>
		/// Initialises a new instance of the
		/// <see cref="IndexViewModel"/>
		/// class.
		/// </summary>
		public IndexViewModel()
		{
		}

		/// <summary>
		/// Gets the collection of items in the view.
		/// </summary>
		public ObservableCollection<IndexerFilingLocation> Items
		{
			get
			{
				return this.items;
			}
		}

		/// <summary>
		/// Gets command used to trigger the sorting routine defined in the
		/// <see cref="EnhancedListView"/>
		/// </summary>
		public ICommand ColumnHeaderClickCommand
		{
			get
			{
				// A new command is built on every read. The parameter must be a RoutedEventArgs
				// whose Source is an EnhancedListView, or the casts throw InvalidCastException.
				return new RelayCommand<object>(
				parameter =>
				{
					RoutedEventArgs e = (RoutedEventArgs)parameter;
					EnhancedListView source = (EnhancedListView)e.Source;
					source.HandleColumnClick(source, e);
				});
			}
		}

		/// <summary>
		/// Gets a value indicating whether the indexer is paused.
		/// </summary>
		public bool IndexerPaused
		{
			get
			{
				return this.indexerPaused;
			}

			private set
			{
				if (this.indexerPaused != value)
				{
					this.indexerPaused = value;
					this.RaisePropertyChanged("IndexerPaused");
				}
			}
		}

		/// <summary>
		/// Gets the remaining time of the pause.
		/// </summary>
		public TimeSpan? PauseTimeRemaining
		{
			get
			{
				return this.pauseTimeRemaining;
			}

			private set
			{
				if (this.pauseTimeRemaining != value)
				{
					this.pauseTimeRemaining = value;
					this.RaisePropertyChanged("PauseTimeRemaining");
				}
			}
		}

		/// <summary>
		/// Gets the current commit interval.
		/// </summary>
		public TimeSpan CommitInterval
		{
			get
			{
				return this.commitInterval;
			}

			private set
			{
				if (this.commitInterval != value)
				{
					this.commitInterval = value;
					this.RaisePropertyChanged("CommitInterval");
				}
			}
		}

		/// <summary>
		/// Gets the current rate factor the indexer is operating at.
		/// This is the proportion of time the indexer will sleep.
		/// 0 indicates not sleeping at all.
		/// Values above 0 represent the proportion of time the inxer will be sleeping
		/// i.e. a value of 0.5 wil mean it sleeps half the time.
		/// </summary>
		public double ReduceRateFactor
		{
			get
			{
				return this.reduceRateFactor;
			}

			private set
			{
				if (this.reduceRateFactor != value)
				{
					this.reduceRateFactor = value;
					this.RaisePropertyChanged("ReduceRateFactor");
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether the migrator is running.
		/// </summary>
		public bool MigratorRunning
		{
			get
			{
				return this.migratorRunning;
			}

			private set
			{
				if (this.migratorRunning != value)
				{
					this.migratorRunning = value;
					this.RaisePropertyChanged("MigratorRunning");
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether the migrator is importing data.
		/// </summary>
		public bool MigratorImportRunning
		{
			get
			{
				return this.migratorImportRunning;
			}

			private set
			{
				if (this.migratorImportRunning != value)
				{
					this.migratorImportRunning = value;
					this.RaisePropertyChanged("MigratorImportRunning");
				}
			}
		}

		/// <summary>
		/// Gets the number of index documents to be migrated.
		/// </summary>
		public int MigratingIndexDocumentCount
		{
			get
			{
				return this.migratingIndexDocumentCount;
			}

			private set
			{
				if (this.migratingIndexDocumentCount != value)
				{
					this.migratingIndexDocumentCount = value;
					this.RaisePropertyChanged("MigratingIndexDocumentCount");
				}
			}
		}

		/// <summary>
		/// Gets the number of index documents that have been migrated.
		/// </summary>
		public int MigratingIndexDocumentCounter
		{
			get
			{
				return this.migratingIndexDocumentCounter;
			}

			private set
			{
				if (this.migratingIndexDocumentCounter != value)
				{
					this.migratingIndexDocumentCounter = value;
					this.RaisePropertyChanged("MigratingIndexDocumentCounter");
				}
			}
		}

		/// <summary>
		/// Gets the proportion of the migration that has been completed.
		/// </summary>
		public double MigrationCompletedProportion
		{
			get
			{
				if (!this.MigratorImportRunning)
				{
					return 0;
				}

				// This is 0 unless the import phase is running. For example, 300 documents
				// migrated of 1,200 gives 0.25.
				return (double)this.MigratingIndexDocumentCounter / (double)this.MigratingIndexDocumentCount;
			}
		}

		/// <summary>
		/// Gets the status text for the index builder.
		/// </summary>
		public string CompletedText
		{
			get
			{
				return this.completedText;
			}

			private set
			{
				if (this.completedText != value)
				{
					this.completedText = value;
					this.RaisePropertyChanged("CompletedText");
				}
			}
		}

		/// <summary>
		/// Gets the target number of items that will be contained in the
		/// index.
		/// </summary>
		public int TargetItemsTotal
		{
			get
			{
				return this.targetItemsTotal;
			}

			private set
			{
				if (this.targetItemsTotal != value)
				{
					this.targetItemsTotal = value;
					this.RaisePropertyChanged("TargetItemsTotal");
				}
			}
		}

		/// <summary>
		/// Gets the active items total.
		/// </summary>
		public int ActiveItemsTotal
		{
			get
			{
				return this.activeItemsTotal;
			}

			private set
			{
				if (this.activeItemsTotal != value)
				{
					this.activeItemsTotal = value;
					this.RaisePropertyChanged("ActiveItemsTotal");
				}
			}
		}

		/// <summary>
		/// Gets or sets the locations filter.
		/// </summary>
		public string LocationFilter
		{
			get
			{
				return this.locationFilter;
			}

			set
			{
				// There is no equality check, so setting the same text still rebuilds the terms
				// and refilters the list.
				this.locationFilter = value;
				this.RaisePropertyChanged("LocationFilter");
				// The terms must be rebuilt before StartSearch, because FilterCallback reads
				// LocationFilterTerms.
				this.BuildLocationFilterTerms();
				this.StartSearch();
			}
		}

		/// <summary>
		/// Gets the index size in bytes.
		/// </summary>
		public long IndexSize
		{
			get
			{
				return this.indexSize;
			}

			private set
			{
				if (this.indexSize != value)
				{
					this.indexSize = value;
					this.RaisePropertyChanged("IndexSize");
				}
			}
		}

		/// <summary>
		/// Gets the last date/time the index was updated.
		/// </summary>
		public DateTime? IndexLastUpdated
		{
			get
			{
				return this.indexLastUpdated;
			}

			private set
			{
				if (this.indexLastUpdated != value)
				{
					this.indexLastUpdated = value;
					this.RaisePropertyChanged("IndexLastUpdated");
				}
			}
		}

		/// <summary>
		/// Gets the number of locations that have been scanned.
		/// </summary>
		public int FinishedScanningLocationsCount
		{
			get
			{
				return this.finishedScanningLocationsCount;
			}

			private set
			{
				if (this.finishedScanningLocationsCount != value)
				{
					this.finishedScanningLocationsCount = value;
					this.RaisePropertyChanged("FinishedScanningLocationsCount");
				}
			}
		}

		/// <summary>
		/// Gets the scanning locations remaining count.
		/// </summary>
		public int ScanningLocationsRemainingCount
		{
			get
			{
				return this.scanningLocationsRemainingCount;
			}

			private set
			{
				if (this.scanningLocationsRemainingCount != value)
				{
					this.scanningLocationsRemainingCount = value;
					this.RaisePropertyChanged("ScanningLocationsRemainingCount");
				}
			}
		}

		/// <summary>
		/// Gets the total number of locations to scan.
		/// </summary>
		public int LocationCount
		{
			get
			{
				return this.locationCount;
			}

			private set
			{
				if (this.locationCount != value)
				{
					this.locationCount = value;
					this.RaisePropertyChanged("LocationCount");
				}
			}
		}

		/// <summary>
		/// Gets the number of locations that have been scanned.
		/// </summary>
		public int LocationsScanned
		{
			get
			{
				return this.locationsScanned;
			}

			private set
			{
				if (this.locationsScanned != value)
				{
					this.locationsScanned = value;
					this.RaisePropertyChanged("LocationsScanned");
				}
			}
		}

		/// <summary>
		/// Gets the total number of locations remaining to be scanned.
		/// </summary>
		public int LocationsRemaining
		{
			get
			{
				return this.locationsRemaining;
			}

			private set
			{
				if (this.locationsRemaining != value)
				{
					this.locationsRemaining = value;
					this.RaisePropertyChanged("LocationsRemaining");
				}
			}
		}

		/// <summary>
		/// Gets the time remaining to scan the existing locations.
		/// </summary>
		public TimeSpan LocationScanningTimeRemaining
		{
			get
			{
				return this.locationScanningTimeRemaining;
			}

			private set
			{
				if (this.locationScanningTimeRemaining != value)
				{
					this.locationScanningTimeRemaining = value;
					this.RaisePropertyChanged("LocationScanningTimeRemaining");
				}
			}
		}

		/// <summary>
		/// Gets the builder items total.
		/// </summary>
		public int BuilderItemsTotal
		{
			get
			{
				return this.builderItemsTotal;
			}

			private set
			{
				if (this.builderItemsTotal != value)
				{
					this.builderItemsTotal = value;
					this.RaisePropertyChanged("BuilderItemsTotal");
				}
			}
		}

		/// <summary>
		/// Gets the built items total.
		/// </summary>
		public int BuiltItemsTotal
		{
			get
			{
				return this.builtItemsTotal;
			}

			private set
			{
				if (this.builtItemsTotal != value)
				{
					this.builtItemsTotal = value;
					this.RaisePropertyChanged("BuiltItemsTotal");
				}
			}
		}

		/// <summary>
		/// Gets the builder items remaining.
		/// </summary>
		public int BuilderItemsRemaining
		{
			get
			{
				// Backed by builderQueueTotal, which is fed from the statistics'
				// BuilderQueueTotal. The notified name stays "BuilderItemsRemaining" because the
				// RaisePropertyChanged override matches on it.
				return this.builderQueueTotal;
			}

			private set
			{
				if (this.builderQueueTotal != value)
				{
					this.builderQueueTotal = value;
					this.RaisePropertyChanged("BuilderItemsRemaining");
				}
			}
		}

		/// <summary>
		/// Gets the time remaining to build the index.
		/// </summary>
		public TimeSpan ItemBuildingTimeRemaining
		{
			get 
			{
				return this.itemBuildingTimeRemaining;
			}
			
			private set
			{
				if (this.itemBuildingTimeRemaining != value)
				{
					this.itemBuildingTimeRemaining = value;
					this.RaisePropertyChanged("ItemBuildingTimeRemaining");
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether the indexer is scanning a location.
		/// </summary>
		public bool IsScanning
		{
			get
			{
				// Has no setter. Its change notification comes from the RaisePropertyChanged
				// override whenever LocationsRemaining changes.
				return this.LocationsRemaining > 0;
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
				// Notified through the override whenever BuilderItemsRemaining changes.
				return this.BuilderItemsRemaining > 0;
			}
		}

		/// <summary>
		/// Gets an IEnumerable of the filter terms to apply to the locations
		/// list.
		/// </summary>
		public IEnumerable<string> LocationFilterTerms
		{
			get
			{
				return this.locationFilterTerms;
			}
		}

		/// <summary>
		/// Gets the number of locations in the list after the filter has been
		/// applied.
		/// </summary>
		public int FilteredLocationCount
		{
			get
			{
				// The field is written directly in Update and StartSearch with no notification;
				// the count reaches the UI through LocationsStatus.
				return this.filteredLocationCount;
			}
		}

		/// <summary>
		/// Gets the index scanning status string.
		/// </summary>
		public string IndexScanningStatus
		{
			get
			{
				var cultureInfo = CultureInfo.CurrentCulture;
				// Spaces, not the line break used by IndexerInterface, keep this text on one line.
				return string.Format(
					cultureInfo,
					"Locations to be scanned: {0:N0}   {1}",
					this.LocationsRemaining,
					this.timeSpanConverter.Convert(this.LocationScanningTimeRemaining, typeof(string), null, cultureInfo));
			}
		}

		/// <summary>
		/// Gets the index building status.
		/// </summary>
		public string IndexBuildingStatus
		{
			get
			{
				var cultureInfo = CultureInfo.CurrentCulture;
				return string.Format(
					cultureInfo,
					"Items to be read: {0:N0}   {1}",
					this.BuilderItemsRemaining,
					this.timeSpanConverter.Convert(this.ItemBuildingTimeRemaining, typeof(string), null, cultureInfo));
			}
		}

		/// <summary>
		/// Gets the locations status string.
		/// </summary>
		public string LocationsStatus
		{
			get
			{
				return this.locationsStatus;
			}

			private set
			{
				if (this.locationsStatus != value)
				{
					this.locationsStatus = value;
					this.RaisePropertyChanged("LocationsStatus");
				}
			}
		}

		/// <summary>
		/// Update the statistics to the latest information.
		/// </summary>
		/// <param name="statistics">
		/// The statistics for the Indexer.
		/// </param>
		public void Update(IndexStatistics statistics)
		{
			if (statistics != null)
			{
				// The Guids of every location in this poll, passed to MergeInto together with
				// Items.
				var existing = new HashSet<string>(statistics.FilingLocations.Select(location => location.Guid));
				statistics.MergeInto(this.Items, existing);
				// Uses the same callback as the collection view, so the filtered count stays
				// current after a merge without refreshing the view.
				this.filteredLocationCount = this.Items.Count(this.FilterCallback);

				this.BuildLocationsStatusString();

				this.TargetItemsTotal = statistics.TargetItemsTotal;
				this.ActiveItemsTotal = statistics.ActiveItemsTotal;
				// The text changes only when both totals are positive; otherwise the previous text
				// stays. For example, 250 active of 1,000 target gives 25 percent and "(250 of
				// 1,000)".
				if (this.ActiveItemsTotal > 0 && this.TargetItemsTotal > 0)
				{
					var completed = (double)this.ActiveItemsTotal / (double)this.TargetItemsTotal;
					this.CompletedText = string.Format(
						CultureInfo.CurrentCulture,
						"{0:P0} completed ({1:N0} of {2:N0})",
						completed,
						this.ActiveItemsTotal,
						this.TargetItemsTotal);
				}

				this.IndexSize = statistics.IndexSize;
				this.IndexLastUpdated = statistics.IndexLastUpdated;

				this.MigratorImportRunning = statistics.MigratorImportRunning;
				this.MigratorRunning = statistics.MigratorRunning;
				// While the migrator runs, only the migration counts refresh; the location,
				// builder, pause, rate and commit values keep their last values.
				if (this.MigratorRunning)
				{
					this.MigratingIndexDocumentCount = statistics.MigratingIndexDocumentCount;
					this.MigratingIndexDocumentCounter = statistics.MigratingIndexDocumentCounter;
				}
				else
				{
					this.LocationCount = statistics.LocationCount;
					// LocationsRemaining and ScanningLocationsRemainingCount always get the same
					// value here, as do LocationsScanned and FinishedScanningLocationsCount.
					this.LocationsRemaining = statistics.ScanningLocationsRemainingCount;
					this.LocationsScanned = statistics.FinishedScanningLocationsCount;

					this.FinishedScanningLocationsCount = statistics.FinishedScanningLocationsCount;
					this.ScanningLocationsRemainingCount = statistics.ScanningLocationsRemainingCount;
					this.LocationScanningTimeRemaining = statistics.LocationScanningTimeRemaining;

					this.BuilderItemsTotal = statistics.BuilderItemsTotal;
					this.BuiltItemsTotal = statistics.BuiltItemsTotal;
					this.BuilderItemsRemaining = statistics.BuilderQueueTotal;
					this.ItemBuildingTimeRemaining = statistics.ItemBuildingTimeRemaining;

					this.IndexerPaused = statistics.IndexerPaused;
					this.PauseTimeRemaining = statistics.PauseTimeRemaining;
					this.ReduceRateFactor = statistics.ReduceRateFactor;
					this.CommitInterval = statistics.CommitInterval;
				}

				return;
			}

			// no statistics so clear all items;
			this.Items.Clear();
			// Set directly. LocationsStatus is emptied below rather than rebuilt from this count.
			this.filteredLocationCount = 0;
			this.LocationsStatus = string.Empty;
			this.TargetItemsTotal = 0;
			this.ActiveItemsTotal = 0;
			// Shown in place of the completion percentage while no statistics are available.
			this.CompletedText = "Indexer is unavailable";
			this.IndexSize = 0;
			this.MigratorRunning = false;
			this.MigratorImportRunning = false;
			this.LocationCount = 0;
			this.LocationsRemaining = 0;
			this.LocationsScanned = 0;
			this.FinishedScanningLocationsCount = 0;
			this.ScanningLocationsRemainingCount = 0;
			this.BuilderItemsTotal = 0;
			this.BuiltItemsTotal = 0;
			this.BuilderItemsRemaining = 0;
		}

		/// <summary>
		/// The raise property changed method.
		/// </summary>
		/// <param name="propertyName">
		/// The property which has been changed.
		/// </param>
		protected override void RaisePropertyChanged(string propertyName)
		{
			// The base notification comes first, then the derived names. Those calls re-enter this
			// override, so a derived name must never get a case that raises its own source, or the
			// calls would never end.
			base.RaisePropertyChanged(propertyName);
			switch (propertyName)
			{
				case "BuilderItemsRemaining":
					this.RaisePropertyChanged("IsBuilding");
					this.RaisePropertyChanged("IndexBuildingStatus");
					break;
				case "LocationsRemaining":
					this.RaisePropertyChanged("IsScanning");
					this.RaisePropertyChanged("IndexScanningStatus");
					break;
				case "LocationScanningTimeRemaining":
					this.RaisePropertyChanged("IndexScanningStatus");
					break;
				case "ItemBuildingTimeRemaining":
					this.RaisePropertyChanged("IndexBuildingStatus");
					break;
				case "MigratingIndexDocumentCount":
				case "MigratingIndexDocumentCounter":
					this.RaisePropertyChanged("MigrationCompletedProportion");
					break;
			}
		}

		/// <summary>
		/// Starts the search process by refreshing the collection view.
		/// </summary>
		private void StartSearch()
		{
			// Execute the search
			var view = CollectionViewSource.GetDefaultView(this.Items);
			// Sets the filter on the default view, which is shared by every control bound to
			// Items, so all of them show the filtered list.
			view.Filter = this.FilterCallback;
			view.Refresh();
			// The cast relies on WPF giving an ObservableCollection a CollectionView as its
			// default view.
			this.filteredLocationCount = ((CollectionView)view).Count;
			this.BuildLocationsStatusString();
		}

		/// <summary>
		/// The location list filter callback.
		/// </summary>
		/// <param name="item">
		/// The filing location item.
		/// </param>
		/// <returns>
		/// Returns true if this location passes the filter, false otherwise.
		/// </returns>
		private bool FilterCallback(object item)
		{
			// Every item must be a FilingLocation or a subtype, or the cast throws.
			FilingLocation location = (FilingLocation)item;

			// Check the location description
			var description = location.Description;
			var collectionName = location.Collection;

			// Initially assume that the location is passed
			bool result = true;

			// Check the filter against the location description and collection
			foreach (var term in this.LocationFilterTerms)
			{
				// Every term must appear in either the description or the collection name,
				// ignoring case under the current culture. So "inbox archive" needs both words,
				// and with no terms every location passes.
				if (description.IndexOf(term, StringComparison.CurrentCultureIgnoreCase) != -1 || collectionName.IndexOf(term, StringComparison.CurrentCultureIgnoreCase) != -1)
				{
					//// passes the filter term, so continue
					continue;
				}

				// fails to pass, so break out
				result = false;
				break;
			}

			return result;
		}

		/// <summary>
		/// Builds the filter terms from the location filter.
		/// </summary>
		private void BuildLocationFilterTerms()
		{
			// clear the locaiton filter terms list.
			this.locationFilterTerms.Clear();

			// isolate the terms from the filter string and save them in a list
			var term = string.Empty;
			// Splits on any whitespace and collapses runs, so "  inbox   archive " gives the terms
			// "inbox" and "archive"; an all-blank filter gives no terms.
			foreach (var ch in this.LocationFilter)
			{
				if (char.IsWhiteSpace(ch))
				{
					if (term.Length > 0)
					{
						this.locationFilterTerms.Add(term);
						term = string.Empty;
					}
				}
				else
				{
					term += ch.ToString();
				}
			}

			if (term.Length > 0)
			{
				this.locationFilterTerms.Add(term);
			}

			// notify the update
			this.RaisePropertyChanged("LocationFilterTerms");
		}

		/// <summary>
		/// Builds the locations status string.
		/// </summary>
		private void BuildLocationsStatusString()
		{
			string status = string.Empty;
			var cultureInfo = CultureInfo.CurrentCulture;

			// check if there is a current filter and add that to the display string if needed
			if (this.LocationFilterTerms.Count() > 0)
			{
				// With a filter the text reads, for example, "12 filtered from 50 Locations", or
				// "12 filtered from 40 of 50 Locations" when Items holds fewer than LocationCount.
				status = string.Format(cultureInfo, "{0} filtered from ", this.FilteredLocationCount);
			}

			if (this.Items.Count == this.LocationCount)
			{
				status += string.Format(cultureInfo, "{0} Locations", this.LocationCount);
			}
			else
			{
				status += string.Format(cultureInfo, "{0} of {1} Locations", this.Items.Count, this.LocationCount);
			}

			// save the location string
			this.LocationsStatus = status;
		}
	}
}
