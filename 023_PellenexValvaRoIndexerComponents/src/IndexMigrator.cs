using System;
using System.IO;
using Pellenex.Diagnostics;
using Cyredor.Search;
using ValvaRo.Search.Utilities;
using Index = Cyredor.Search.Index;
using IndexLocation = ValvaRo.Search.Utilities.IndexLocation;

namespace Pellenex.ValvaRo.Indexer.Components
{
	/// <summary>
	/// Migrates 1.x indexes to 2.x, awaits completion
	/// </summary>
	public class IndexMigrator: AbstractRunnable
	{
		/// <summary>
		/// Migrates the 1.x indexes found beside the given index
		/// </summary>
		public IndexMigrator(Index indexData)
		{
			if (indexData == null)
			{
				throw new ArgumentNullException("indexData");
			}
			this.indexData = indexData;
			upgradableVersions = new string[] { "1.0" };
			indexProcessor = new IndexProcessor(indexData);
			indexProcessor.Announce += OnAnnounce;
			indexProcessor.BeginImportingIndex += RelayBeginImportingIndex;
			indexProcessor.EndImportingIndex += RelayEndImportingIndex;
			indexProcessor.ImportingDocument += RelayImportingDocument;
			indexProcessor.BeginReplacingDirectory += RelayBeginReplacingDirectory;
			indexProcessor.EndReplacingDirectory += RelayEndReplacingDirectory;
			indexProcessor.IndexCommitted += RelayIndexCommitted;
		}

		/// <summary>
		/// Raised at the start of each data set within the index
		/// </summary>
		public event EventHandler<ProcessResultsEventArgs> BeginImportingIndex;

		/// <summary>
		/// Raised at the end of every data set within the index
		/// </summary>
		public event EventHandler<ProcessResultsEventArgs> EndImportingIndex;

		/// <summary>
		/// Raised at the start of a document within a data set
		/// </summary>
		public event EventHandler<DocumentEventArgs> ImportingDocument;

		/// <summary>
		/// Raised at the start of a directory replacement
		/// </summary>
		public event EventHandler<ReplaceDirectoryEventArgs> BeginReplacingDirectory;

		/// <summary>
		/// Raised at the end of a directory replacement
		/// </summary>
		public event EventHandler<ReplaceDirectoryEventArgs> EndReplacingDirectory;

		/// <summary>
		/// Raised when an index commit has been made
		/// </summary>
		public event EventHandler<EventArgs> IndexCommitted;

		/// <summary>
		/// Gets and sets the finish flag, also affecting migration request loops
		/// </summary>
		public override bool Finish
		{
			set
			{
				base.Finish = value;
				// The flag is passed on to the processor so that a long import already running
				// also sees the request to finish.
				indexProcessor.Finish = value;
			}
		}

		/// <summary>
		/// Gets the thread name
		/// </summary>
		protected override string ThreadName
		{
			get
			{
				return "IndexUpgradeThread";
			}
		}

		/// <summary>
		/// Request work when data is available in the locations database
		/// </summary>
		protected override void Work()
		{
			OnAnnounce(new Report(this, "Checking for upgradable indices"));
			foreach (string upgradableVersion in upgradableVersions)
			{
				// The loop stops after the first version that is upgraded; other versions wait for
				// a later Work pass.
				if (!Finish && UpgradeIndex(upgradableVersion))
				{
					break;
				}
			}
		}

		/// <summary>
		/// Upgrades indexes for a particular version
		/// </summary>
		private bool UpgradeIndex(string version)
		{
			// The first company name is tried first; the second is checked only when the first did
			// not upgrade.
			return UpgradeIndex("brineLix", version) || UpgradeIndex("Pellenex", version);
		}

		/// <summary>
		/// Builds the fallback index root based on the currentl index root, for local or storage locations
		/// </summary>
		private string BuildLocationRoot(IndexLocation locator, string company)
		{
			// Try corporate index
			string corporateRoot = locator.BuildLocalProductDirectory(company) + @"Index\";

			// Try fallback index root
			string localRoot = locator.BuildFallbackRootDirectory();

			// Otherwise report the current index
			return corporateRoot.Equals(localRoot, StringComparison.OrdinalIgnoreCase) ? locator.RootDirectory : corporateRoot;
		}

		/// <summary>
		/// Upgrades indexes for a particular version and company
		/// </summary>
		private bool UpgradeIndex(string company, string version)
		{
			if (string.IsNullOrWhiteSpace(company))
			{
				throw new ArgumentNullException("company");
			}
			if (string.IsNullOrWhiteSpace(version))
			{
				throw new ArgumentNullException("version");
			}
			OnAnnounce(new Report(this, PrivacyLevelType.LowClassified, "Checking upgrade", version));
			IndexLocation locations = (IndexLocation)indexData.Location;
			string upgradableIndex = Path.Combine(BuildLocationRoot(locations, company), version);
			string newIndex = locations.IndexDirectory;
			string backupIndex = locations.BackupDirectory;
			bool upgraded = false;
			if (Directory.Exists(upgradableIndex))
			{
				OnAnnounce(new Report(this, "Upgradable index found"));
				// Upgrade runs only when there is no current-format index yet, so an existing new
				// index is never overwritten.
				if (!Directory.Exists(newIndex))
				{
					OnAnnounce(new Report(this, "New index not found (upgrade proceeding)"));
					try
					{
						// The old index is moved to the backup location first, and then imported
						// from there.
						indexProcessor.ReplaceDirectoryOnUpgrade(upgradableIndex, backupIndex, true);
						if (!Finish)
						{
							indexProcessor.Import(backupIndex);
							upgraded = true;
						}
					}
					catch
					{
						// Any failure puts the old index back and removes the partial new index
						// before the exception is rethrown.
						ResetIndexState(newIndex, upgradableIndex, backupIndex);
						throw;
					}
					// A finish request, whether made before or during the import, rolls the
					// upgrade back, so the next run starts again from the old index.
					if (Finish)
					{
						ResetIndexState(newIndex, upgradableIndex, backupIndex);
					}
					else
					{
						// The backup is deleted only after a complete import.
						Directory.Delete(backupIndex, true);
					}
				}
			}
			return upgraded;
		}

		/// <summary>
		/// Relays begin processing index notifications
		/// </summary>
		private void RelayBeginImportingIndex(object sender, ProcessResultsEventArgs e)
		{
			EventHandler<ProcessResultsEventArgs> beginImportingIndex = BeginImportingIndex;
			if (beginImportingIndex != null)
			{
				beginImportingIndex(sender, e);
			}
		}

		/// <summary>
		/// Relays end processing index notifications
		/// </summary>
		private void RelayEndImportingIndex(object sender, ProcessResultsEventArgs e)
		{
			EventHandler<ProcessResultsEventArgs> endImportingIndex = EndImportingIndex;
			if (endImportingIndex != null)
			{
				endImportingIndex(sender, e);
			}
		}

		/// <summary>
		/// Relays import document notifications
		/// </summary>
		private void RelayImportingDocument(object sender, DocumentEventArgs e)
		{
			EventHandler<DocumentEventArgs> importingDocument = ImportingDocument;
			if (importingDocument != null)
			{
				importingDocument(sender, e);
			}
		}

		/// <summary>
		/// Relays index committed notifications
		/// </summary>
		private void RelayIndexCommitted(object sender, EventArgs e)
		{
			EventHandler<EventArgs> indexCommitted = IndexCommitted;
			if (indexCommitted != null)
			{
				indexCommitted(sender, e);
			}
		}

		/// <summary>
		/// Relays start of directory replace notifications
		/// </summary>
		private void RelayBeginReplacingDirectory(object sender, ReplaceDirectoryEventArgs e)
		{
			EventHandler<ReplaceDirectoryEventArgs> beginReplacingDirectory = BeginReplacingDirectory;
			if (beginReplacingDirectory != null)
			{
				beginReplacingDirectory(sender, e);
			}
		}

		/// <summary>
		/// Relays end of directory replace notifications
		/// </summary>
		private void RelayEndReplacingDirectory(object sender, ReplaceDirectoryEventArgs e)
		{
			EventHandler<ReplaceDirectoryEventArgs> endReplacingDirectory = EndReplacingDirectory;
			if (endReplacingDirectory != null)
			{
				endReplacingDirectory(sender, e);
			}
		}

		/// <summary>
		/// Ensures that the index state is left consistent after a premature exit request
		/// </summary>
		private void ResetIndexState(string newIndex, string oldIndex, string backupIndex)
		{
			if (string.IsNullOrWhiteSpace(newIndex))
			{
				throw new ArgumentNullException("newIndex");
			}
			if (string.IsNullOrWhiteSpace(oldIndex))
			{
				throw new ArgumentNullException("oldIndex");
			}
			if (string.IsNullOrWhiteSpace(backupIndex))
			{
				throw new ArgumentNullException("backupIndex");
			}
			OnAnnounce(new Report(this, "Premature exit request, index state reset"));
			// The backup is moved back only when the original directory is gone, so an existing
			// old index is never overwritten.
			if (Directory.Exists(backupIndex) && !Directory.Exists(oldIndex))
			{
				indexProcessor.ReplaceDirectoryOnUpgrade(backupIndex, oldIndex);
				Directory.Delete(backupIndex, true);
			}
			if (Directory.Exists(newIndex))
			{
				Directory.Delete(newIndex, true);
			}
		}

		/// <summary>
		/// Index
		/// </summary>
		private readonly Index indexData;

		/// <summary>
		/// Processor for index requests
		/// </summary>
		private readonly IndexProcessor indexProcessor;

		/// <summary>
		/// Upgradab indices
		/// </summary>
		private readonly string[] upgradableVersions;
	}
}
