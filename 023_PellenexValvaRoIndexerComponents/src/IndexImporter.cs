namespace Pellenex.ValvaRo.Indexer.Components
{
	using Cyredor.Search;
	using Common.Registry;
	using ValvaRo.Indexer.Communication;
    using global::ValvaRo.Search;
    using global::ValvaRo.Search.Utilities;
	using Pellenex.Diagnostics;
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using global::Lucene.Net.Index;
	using global::Lucene.Net.Store;
	using Index = Cyredor.Search.Index;
	using QueryBuilder = Cyredor.Search.QueryBuilder;

	/// <summary>
	/// Implements the import of an Index from an external directory chosen by the user
	/// into the Indexers standard index location. The process only occurs if the import
    /// location setting is specified by the user in the registry base and if the standard
    /// index doesn't already exist.
	/// </summary>
	public class IndexImporter 
        : Cyredor.Search.AbstractRunnable
    {
        /// <summary>
        /// Name of the temporary directory that holds the copied index.
        /// </summary>
		const string tempIndexDirectoryName = "ValvaRo Import Index";
		/// <summary>
		/// Free space on the temp drive must be at least this multiple of the source size. Example:
		/// a 3 GB source needs 6 GB free.
		/// </summary>
		const int tempIndexDirectoryAvailableDiskSpaceFactor = 2;

        /// <summary>
        /// Represents the destination for an index import. 
        /// </summary>
        readonly Cyredor.Search.IndexLocation destinationIndexLocation;

        /// <summary>
        /// The filing locations whose documents are imported.
        /// </summary>
        readonly IEnumerable<IndexerFilingLocation> destinationIndexFilingLocations;

        /// <summary>
        /// Initializes a new instance of the <see cref="IndexImporter"/> class.
        /// </summary>
        /// <param name="destinationIndexLocation">The index to import to.</param>
        /// <param name="destinationIndexFilingLocations">The filing locations.</param>
        public IndexImporter(
            Cyredor.Search.IndexLocation destinationIndexLocation,
            IEnumerable<IndexerFilingLocation> destinationIndexFilingLocations)
        {
            if (destinationIndexLocation == null)
                throw new ArgumentNullException("destinationIndexLocation");

            if (destinationIndexFilingLocations == null)
                throw new ArgumentNullException("destinationIndexFilingLocations");

            this.destinationIndexLocation = destinationIndexLocation;
            this.destinationIndexFilingLocations = destinationIndexFilingLocations;
        }

		/// <summary>
		/// Gets the name of the thread used for executing the query.
		/// </summary>
		/// <value>
		/// The name of the thread used for executing the query.
		/// </value>
		protected override string ThreadName
		{
			get
			{ return "IndexImporterThread"; }
		}

		/// <summary>
		/// Executes the query processing.
		/// </summary>
		protected override void Work()
		{
			if (!this.Finish)
			{
				ImportIndex();
			}
		}

		/// <summary>
		/// Processes and indexes the documents.
		/// </summary>
		/// <returns>A value indicating whether the import was actually performed.</returns>
		bool ImportIndex()
		{
			this.OnAnnounce(new Report(this, "Checking index import"));

            // An existing destination makes the import stop, so the import can never overwrite an
            // index that is already there.
            if (System.IO.Directory.Exists(destinationIndexLocation.IndexDirectory))
			{
				this.OnAnnounce(new Report(
					this,
                    "Destination index exists (aborting)",
					destinationIndexLocation.IndexDirectory));
				return false;
			}
			else
			{
				this.OnAnnounce(new Report(
					this,
					"Destination index does not exist (proceeding)",
                    destinationIndexLocation.IndexDirectory));
			}

			string importIndexLocationPath =
                UserSettings.IndexImportLocation;

			// A null or whitespace setting means no import was asked for; this is the normal way
			// to skip the import.
			if (string.IsNullOrWhiteSpace(importIndexLocationPath))
			{
				this.OnAnnounce(new Report(
					this,
                    "Importable index location path not specified (aborting)",
                    importIndexLocationPath));
				return false;
			}
			else
			{
				this.OnAnnounce(new Report(
					this,
                    "Importable index location path specified (proceeding)",
                    importIndexLocationPath));
			}

            CustomIndexLocation sourceLocation = new CustomIndexLocation(importIndexLocationPath);

            if (!System.IO.Directory.Exists(sourceLocation.IndexDirectory))
			{
				this.OnAnnounce(new Report(
					this,
                    "Importable index not found (aborting)",
                    sourceLocation.IndexDirectory));
				return false;
			}
			else
			{
				this.OnAnnounce(new Report(
					this,
                    "Importable index found (proceeding)",
                    sourceLocation.IndexDirectory));
			}

			// The temp folder name is fixed, so leftovers from an earlier run are found and
			// cleared below.
			CustomIndexLocation tempLocation =
				new CustomIndexLocation(Path.Combine(Path.GetTempPath(), tempIndexDirectoryName));

			if (System.IO.Directory.Exists(tempLocation.IndexDirectory))
			{
				this.OnAnnounce(new Report(
					this,
					"Temp index exists (proceeding)",
					tempLocation.IndexDirectory));

				// Old temp contents are deleted first, because DirectoryCopy refuses to overwrite
				// files.
				System.IO.Directory.Delete(tempLocation.IndexDirectory, true);
			}
			
			// Space is measured on the drive of the temp path's root, which exists even after the
			// temp folder itself has been deleted.
			Int64 tempLocationDiskSpace =
				AvailableFreeSpace(tempLocation.IndexDirectory);

			this.OnAnnounce(new Report(
				this,
				"Available free space in temp index drive",
				tempLocationDiskSpace.ToString()));

            // The size counts every file in the source tree, subfolders included.
            Int64 sourceDirectorySize =
                DirectorySize(sourceLocation.IndexDirectory);

            this.OnAnnounce(new Report(
                this,
                "Source index size",
                sourceDirectorySize.ToString()));

			// Temp index directory must be at least twice the size of the source index directory.
			if (tempLocationDiskSpace < (tempIndexDirectoryAvailableDiskSpaceFactor * sourceDirectorySize))
			{
				this.OnAnnounce(new Report(
					this,
					"Not enough disk space (aborting)",
					tempLocation.IndexDirectory));

				return false;
			}
			else
			{
				this.OnAnnounce(new Report(
					this,
					"Enough disk space (proceeding)",
					tempLocation.IndexDirectory));
			}

			// The finally block removes the temp copy whether the import succeeds or throws.
			try
			{
                // Copy the source index into the temp location.
				this.OnAnnounce(new Report(
					this,
					"Copying to temp index",
					tempLocation.IndexDirectory));

				// The import reads from a copy, so the source index at the user's location is
				// never opened for writing.
				DirectoryCopy(
                    sourceLocation.IndexDirectory,
					tempLocation.IndexDirectory,
					true);

                // Process the source index from the temp location into the destination index.
				this.OnAnnounce(new Report(
					this,
					"Importing temp index",
					tempLocation.IndexDirectory));

                // The temp copy is used as the source; its analyzer is also the one the
                // destination writer uses.
                this.Import(tempLocation, destinationIndexLocation);
			}
			finally
			{
				// If the copy failed before the folder was created, this delete throws and hides
				// the original exception.
				System.IO.Directory.Delete(tempLocation.IndexDirectory, true);
			}

			return true;
		}

        /// <summary>
        /// Imports an index from one index location to another.
        /// </summary>
        /// <param name="sourceIndexLocation">Specifies the source index for the import.</param>
        /// <param name="destinationIndexLocation">Specifies the destination index for the import.</param>
        void Import(
            Cyredor.Search.IndexLocation sourceIndexLocation,
            Cyredor.Search.IndexLocation destinationIndexLocation)
        {
            // Opening a directory that does not exist yet is expected here, because the
            // destination was checked to be absent above.
            using (FSDirectory fsDestinationIndexDirectory =
                FSDirectory.Open(new DirectoryInfo(destinationIndexLocation.IndexDirectory)))
            {
                // Create the source index.
                using (Index sourceIndex =
                    CustomIndex.Create(sourceIndexLocation))
                {

                    // Create the destination index writer.
                    using (var destinationLuceneIndexWriter = new IndexWriter(
                        fsDestinationIndexDirectory,
                        new IndexWriterConfig(global::Lucene.Net.Util.LuceneVersion.LUCENE_48, sourceIndex.Analyzer)))
                    {
                        // Build query.
                        QueryBuilder sourceQuery =
                            new QueryBuilder(this.destinationIndexFilingLocations, string.Empty);

                        // Run query.
                        using (QueryRunner queryRunner = new QueryRunner(sourceIndex, sourceQuery))
                        {
                            queryRunner.FatalErrorOccured +=
                                (sender, e) =>
                                {
                                    this.OnAnnounce(new Report(
                                        ReportLevelType.Critical,
                                        this,
                                        PrivacyLevelType.AvailableToUser,
                                        e.Exception.Message,
                                        e.Exception.StackTrace));
                                };

                            // Ordinary query errors are reported as Critical here, unlike in the
                            // exporter, and the import goes on.
                            queryRunner.Error +=
                                (sender, e) =>
                                {
                                    this.OnAnnounce(new Report(
                                        ReportLevelType.Critical,
                                        this,
                                        PrivacyLevelType.AvailableToUser,
                                        e.Exception.Message,
                                        e.Exception.StackTrace));
                                };

                            queryRunner.BeginSearching +=
                                (sender, e) =>
                                {
                                    this.OnAnnounce(new Report(this, string.Format("Beginning searching")));
                                };

                            queryRunner.EndSearching +=
                                (sender, e) =>
                                {
                                    this.OnAnnounce(new Report(this, string.Format("End searching")));
                                    // The source searcher is closed once searching ends, so the
                                    // temp copy can be deleted afterwards.
                                    sourceIndex.CloseSearcher();
                                };

                            queryRunner.BeginProcessingResults +=
                                (sender, e) =>
                                {
                                    this.OnAnnounce(new Report(this, string.Format("Beginning processing results ({0})", e.TotalHits)));
                                };

                            queryRunner.EndProcessingResults +=
                                (sender, e) =>
                                {
                                    this.OnAnnounce(new Report(this, string.Format("Completed processing results ({0})", e.TotalHits)));
                                };

                            queryRunner.ProcessHit +=
                                (sender, e) =>
                                {
                                    // Copying Finish onto the runner on each hit lets a stop
                                    // request cut the import short, which leaves a partial
                                    // destination index.
                                    queryRunner.Finish = this.Finish;

                                    var document = Cyredor.Search.Metadata.Clone(e.Item);

                                    if (IsDocumentValid(document))
                                    {
                                        destinationLuceneIndexWriter.AddDocument(document.Document);
                                    }
                                    else
                                    {
                                        OnAnnounce(new Report(
                                            ReportLevelType.Error,
                                            this,
                                            "Skipping invalid document",
                                            document.DocumentLocation.Path));
                                    }
                                };

                            queryRunner.Execute();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether the specified document is valid.
        /// </summary>
        /// <param name="document">The document to validate.</param>
        /// <returns>
        /// 	<c>true</c> if the document is valid; otherwise, <c>false</c>.
        /// </returns>
        static bool IsDocumentValid(Cyredor.Search.Metadata document)
        {
            if (document == null)
                throw new ArgumentNullException("document");

            // Items are the only documents imported; DocumentLocation must not be null.
            return
                document.DocumentLocation.IsItem;
        }

        /// <summary>
        /// Copies a source directory to a destination directory.
        /// </summary>
        /// <param name="sourceDir">The source directory path.</param>
        /// <param name="destDir">The destination directory path.</param>
        /// <param name="copySubDirs">Indicates whether sub-directories should be copied.</param>
		static void DirectoryCopy(string sourceDir, string destDir, bool copySubDirs)
		{
			DirectoryInfo dir = new DirectoryInfo(sourceDir);

			if (!dir.Exists)
			{
				throw new DirectoryNotFoundException(
					"Source directory does not exist or could not be found: "
					+ sourceDir);
			}

			// Get the subdirectories for the specified directory.
			DirectoryInfo[] dirs = dir.GetDirectories();

			// If the destination directory doesn't exist, create it.
			System.IO.Directory.CreateDirectory(destDir);

			// Get the files in the directory and copy them to the new location.
			FileInfo[] files = dir.GetFiles();
			foreach(FileInfo file in files)
			{
				string temppath = Path.Combine(destDir, file.Name);
				// Overwrite is false, so any existing file of the same name makes the copy throw.
				file.CopyTo(temppath, false);            
			}

			// If copying subdirectories, copy them and their contents to new location.
			if (copySubDirs)
			{
				// The subfolder list was taken before the destination was created, so a
				// destination nested inside the source is not copied into itself.
				foreach(DirectoryInfo subdir in dirs)
				{
					string temppath = Path.Combine(destDir, subdir.Name);
					DirectoryCopy(subdir.FullName, temppath, copySubDirs);
				}
			}
		}

		/// <summary>
		/// Computes the size of the directory and subdirectories.
		/// </summary>
		/// <param name="dir">The root directory.</param>
		/// <returns>The total size of the files, in bytes.</returns>
		static Int64 DirectorySize(string dir)
		{
			// Recurse subdirectories.
			DirectoryInfo directoryInfo = new DirectoryInfo(dir);
			// Sum over long values; an empty folder gives 0, which always passes the space check.
			return directoryInfo
				.EnumerateFiles("*.*", SearchOption.AllDirectories)
				.Sum(fi => fi.Length);
		}

		/// <summary>
		/// Gets the available drive space of the drive in which the directory is currently located.
		/// </summary>
		/// <param name="dir">The directory.</param>
		/// <returns>The available free space, in bytes.</returns>
		static Int64 AvailableFreeSpace(string dir)
		{
			// GetPathRoot needs a rooted path; a relative path gives an empty root and DriveInfo
			// throws.
			DriveInfo dirDrive = new DriveInfo(Path.GetPathRoot(dir));
			return dirDrive.AvailableFreeSpace;
		}
	}
}
