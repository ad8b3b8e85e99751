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
    using global::Lucene.Net.Index;
    using global::Lucene.Net.Store;
    using Index = Cyredor.Search.Index;
    using QueryBuilder = Cyredor.Search.QueryBuilder;

    /// <summary>
    /// Implements the export of an Index from its location on disk
    /// to a destination index location.
    /// </summary>
    public class IndexExporter 
        : Cyredor.Search.AbstractRunnable
    {
        /// <summary>
        /// Represents the source for an index export.
        /// </summary>
        readonly global::ValvaRo.Search.Utilities.IndexLocation sourceIndexLocation;

        /// <summary>
        /// Represents the destination for an index export. 
        /// </summary>
        readonly global::ValvaRo.Search.Utilities.IndexLocation destinationIndexLocation;

        /// <summary>
        /// The filing locations whose documents are exported.
        /// </summary>
        readonly IEnumerable<global::ValvaRo.Search.Location> sourceIndexLocations;

        /// <summary>
        /// Initializes a new instance of the <see cref="IndexExporter"/> class.
        /// </summary>
        /// <param name="sourceIndexLocation">The source index location.</param>
        /// <param name="destinationIndexLocation">The destination index location.</param>
        /// <param name="sourceIndexLocations">The filing locations.</param>
        public IndexExporter(
            global::ValvaRo.Search.Utilities.IndexLocation sourceIndexLocation,
            global::ValvaRo.Search.Utilities.IndexLocation destinationIndexLocation,
            IEnumerable<global::ValvaRo.Search.Location> sourceIndexLocations)
        {
            if (sourceIndexLocation == null)
                throw new ArgumentNullException("sourceIndexLocation");
            if (destinationIndexLocation == null)
                throw new ArgumentNullException("destinationIndexLocation");
            if (sourceIndexLocations == null)
                throw new ArgumentNullException("sourceIndexLocations");

            // The locations are stored as given, so a lazy sequence is enumerated again each time
            // a query is built from it.
            this.sourceIndexLocation = sourceIndexLocation;
            this.sourceIndexLocations = sourceIndexLocations;
            this.destinationIndexLocation = destinationIndexLocation;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the controller should finish.
        /// </summary>
        /// <value>
        /// <c>true</c> if the controller should finish; otherwise, <c>false</c>.
        /// </value>
        public override bool Finish
        {
            // Only the setter is overridden; reads go to the base property.
            set
            {
                base.Finish = value;
            }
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
            {
                return "IndexExporterThread";
            }
        }

        /// <summary>
        /// Executes the query processing.
        /// </summary>
        protected override void Work()
        {
            this.OnAnnounce(new Report(this, "Checking for exportable indices"));

            // Finish is checked once before starting; after that it is only passed on to the query
            // runner, one hit at a time.
            if (!this.Finish)
            {
                this.ExportIndex();
            }
        }

		/// <summary>
		/// Processes and indexes the documents.
		/// </summary>
		/// <returns>A value indicating whether the export was actually performed.</returns>
		bool ExportIndex()
		{
            this.OnAnnounce(new Report(this, "Checking index export"));

            if (!System.IO.Directory.Exists(this.sourceIndexLocation.IndexDirectory))
            {
                this.OnAnnounce(new Report(this, "Exportable index not found (aborting)"));
                return false;
            }
            else
            {
                this.OnAnnounce(new Report(this, "Exportable index found (proceeding)"));
            }

            string destinationDirectory = this.destinationIndexLocation.IndexDirectory;
            // An existing destination is deleted outright, so a failed export leaves no
            // destination index at all.
            if (System.IO.Directory.Exists(destinationDirectory))
            {
                this.OnAnnounce(new Report(this, "Destination index exists, will be deleted (proceeding)"));
                System.IO.Directory.Delete(destinationDirectory, true);
            }
            else
            {
                this.OnAnnounce(new Report(this, "Destination index does not exist (proceeding)"));
            }

            // The return value of ExportIndex is ignored by Work; it only reports whether the
            // export ran.
            this.Export(destinationDirectory);
            return true;
		}

        /// <summary>
        /// Exports an index from the source index location to a destination directory on the disk.
        /// </summary>
        /// <param name="destinationIndexDirectoryPath">The directory path of the destination index.</param>
        public void Export(string destinationIndexDirectoryPath)
        {
            if (string.IsNullOrWhiteSpace(destinationIndexDirectoryPath))
                throw new ArgumentNullException("destinationIndexDirectoryPath");

            // The writer is created on a freshly deleted directory, so the Lucene writer starts a
            // new index there.
            using (FSDirectory fsDestinationIndexDirectory = 
                FSDirectory.Open(new DirectoryInfo(destinationIndexDirectoryPath)))
            {
                // Create the source index.
                Index sourceIndex = CustomIndex.Create(this.sourceIndexLocation);

                // Create the destination index.
                Index destinationIndex = CustomIndex.Create(destinationIndexLocation);

                // Create the destination index writer.
                using (var destinationLuceneIndexWriter = new IndexWriter(
                    fsDestinationIndexDirectory,
                    new IndexWriterConfig(global::Lucene.Net.Util.LuceneVersion.LUCENE_48, destinationIndex.Analyzer)))
                {
                    // Build query.
                    QueryBuilder sourceQuery = new QueryBuilder(this.sourceIndexLocations, string.Empty);

                    // Run query.
                    QueryRunner queryRunner = new QueryRunner(sourceIndex, sourceQuery);

                    // Errors are announced and not rethrown, so the export still reports
                    // completion even after query errors.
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

                    queryRunner.Error +=
                        (sender, e) =>
                        {
                            this.OnAnnounce(new Report(
                                ReportLevelType.Error,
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
                            // Copying Finish onto the runner on each hit is how a stop request
                            // reaches a query that is already running.
                            queryRunner.Finish = this.Finish;

                            // The hit is cloned before it is added, so the destination gets its
                            // own document object.
                            var document = Cyredor.Search.Metadata.Clone(e.Item);

                            // Only documents whose location is an item are copied; all others are
                            // reported and dropped.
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

            } // FSDirectory is flushed and closed here.

            // This point is reached after the writer and directory are disposed, so the exported
            // index is complete on disk.
            OnAnnounce(new Report(this, string.Format("Index export complete")));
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

            // DocumentLocation is read without a null check, so a metadata object without a
            // location throws here.
            return
                document.DocumentLocation.IsItem;
        }
    }
}
