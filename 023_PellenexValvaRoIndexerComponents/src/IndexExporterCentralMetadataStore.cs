using Cyredor.Search;
using ValvaRo.Search;
using ValvaRo.Search.Utilities;
using Pellenex.Diagnostics;
using System;
using System.IO;
using System.Collections.Generic;
using ValvaRo.CentralMetadataStore.SearchUtilities;
using ValvaRo.CentralMetadataStore.Models;
using Common.Registry;
using Index = Cyredor.Search.Index;
using QueryBuilder = Cyredor.Search.QueryBuilder;

namespace Pellenex.ValvaRo.Indexer.Components
{
	/// <summary>
	/// Exports an Index.
	/// </summary>
	public class IndexExporterCentralMetadataStore : AbstractRunnable
	{
        #region Fields

        private readonly global::ValvaRo.Search.Utilities.IndexLocation sourceIndexLocation;
        private readonly DocumentsManager centralMetadataStoreDocumentsManager;

        private readonly IEnumerable<Location> sourceIndexLocations;

        #endregion


        #region Constructors

        /// <summary>
        /// Creates an instance of IndexExporterCentralMetadataStore.
        /// </summary>
        /// <param name="sourceIndexLocation">Source index which is exported from.</param>
        /// <param name="sourceIndexLocations">Locations used to query the source index.</param>
        public IndexExporterCentralMetadataStore(global::ValvaRo.Search.Utilities.IndexLocation sourceIndexLocation, IEnumerable<Location> sourceIndexLocations)
        {
            // Both arguments are required because Export builds the index and the query from them.
            if (sourceIndexLocation == null)
            {
                throw new ArgumentNullException(nameof(sourceIndexLocation));
            }

            if (sourceIndexLocations == null)
            {
                throw new ArgumentNullException(nameof(sourceIndexLocations));
            }

            this.sourceIndexLocation = sourceIndexLocation;
            this.sourceIndexLocations = sourceIndexLocations;

            this.centralMetadataStoreDocumentsManager = new DocumentsManager();
        }

        #endregion


        #region Properties

        /// <summary>
        /// Sets the finish of the indexer.
        /// </summary>
        /// <value>The finish.</value>
        override public bool Finish
        {
            set
            {
                base.Finish = value;
            }
        }

        #endregion

        #region AbstractRunnable Implementation

        /// <inheritdoc/>
        protected override string ThreadName
        {
            get
            {
                return "IndexExporterThread";
            }
        }

        /// <inheritdoc/>
        protected override void Work()
        {
            OnAnnounce(new Report(this, "Checking for exportable indices"));

            // Skips the export when a stop was requested before work began.
            if (!Finish)
            {
                ExportIndex();
            }
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Export the Central Metadata Store from the index.
        /// </summary>
        /// <returns>True if actioned.</returns>
        private bool ExportIndex()
        {
            OnAnnounce(new Report(this, "Checking index export"));

            bool result = false;

            // The index must exist to be exported
            if (!Directory.Exists(sourceIndexLocation.IndexDirectory))
            {
                OnAnnounce(new Report(this, "Exportable index not found (aborting)"));
                return result;
            }
            else
            {
                OnAnnounce(new Report(this, "Exportable index found (proceeding)"));
            }

            Export();
            result = true;

            return result;
        }

        /// <summary>
        /// Export the Central Metadata Store from the index.
        /// </summary>
        public void Export()
        {
            // Written only by the BeginProcessingResults handler, so the batch size and the
            // final-flush test in ProcessHit depend on that event firing before any hit.
            int totalHits = 0; // number of results to process

            List<IndexDocument> indexDocuments = new List<IndexDocument>();
            int indexDocumentsCount = 0;
            // Upper bound on documents sent to the central store in one AddOrUpdate call.
            int indexDocumentsChunkSize = 500;

            // Read existing index
            Index index = CustomIndex.Create(this.sourceIndexLocation);
            QueryBuilder queryBuilder = new QueryBuilder(this.sourceIndexLocations, string.Empty);

            QueryRunner queryRunner = new QueryRunner(index, queryBuilder);

            queryRunner.FatalErrorOccured += (object sender, ExceptionEventArgs e) =>
            {
                OnAnnounce(new Report(ReportLevelType.Fatal, this, PrivacyLevelType.Default, e.Exception.Message, e.Exception.StackTrace));
            };

            queryRunner.Error += (object sender, ExceptionEventArgs e) =>
            {
                OnAnnounce(new Report(ReportLevelType.Error, this, PrivacyLevelType.Default, e.Exception.Message, e.Exception.StackTrace));
            };

            queryRunner.BeginSearching += (object sender, EventArgs e) =>
            {
                this.OnAnnounce(new Report(this, string.Format("Beginning searching")));
            };

            queryRunner.EndSearching += (object sender, EventArgs e) =>
            {
                this.OnAnnounce(new Report(this, string.Format("End searching")));
            };

            queryRunner.BeginProcessingResults += (object sender, ProcessResultsEventArgs e) =>
            {
                totalHits = e.TotalHits;
                this.OnAnnounce(new Report(this, string.Format("Beginning processing results ({0})", e.TotalHits)));
                this.OnAnnounce(new Report(this, string.Format("Using CentralMetadataStoreTenantUrl {0}", UserSettings.CentralMetadataStoreTenantSite)));
            };

            queryRunner.EndProcessingResults += (object sender, ProcessResultsEventArgs e) =>
            {
                this.OnAnnounce(new Report(this, string.Format("Completed processing results ({0} of {1})", e.TotalHits, totalHits)));
                this.OnAnnounce(new Report(this, string.Format("Completed processing results")));
            };

            queryRunner.ProcessHit += (object sender, DocumentEventArgs e) =>
            {
                // Copies the runner's Finish flag on every hit so a stop request reaches the query
                // loop between hits.
                queryRunner.Finish = this.Finish;
                Metadata document = Metadata.Clone(e.Item);

                if (IsDocumentValid(document))
                {
                    // When the result set is smaller than a chunk, the batch size shrinks to the
                    // hit count, e.g. 120 hits gives batches of 120 instead of 500.
                    int indexDocumentsChunkSizeCopy = Math.Min(indexDocumentsChunkSize, totalHits);
                    IndexDocument newDocument = Utils.GetIndexDocument(document);

                    // Only network-path documents outside the user's OneDrive are queued; skipped
                    // ones still count toward indexDocumentsCount so the final flush still
                    // triggers.
                    if (!Utils.IsMyOneDrive(newDocument.Protocol, newDocument.Location) && Utils.IsNetworkPath(newDocument.Protocol, newDocument.Location))
                    {
                        indexDocuments.Add(newDocument);
                    }
                    else
                    {
                        this.OnAnnounce(new Report(this, $"Skipping {newDocument.Protocol}:{newDocument.Location}"));
                    }

                    // Counts every valid hit, queued or skipped, so it can be compared against
                    // totalHits.
                    indexDocumentsCount++;
                    // Flushes when the batch is full or the last counted hit arrives; invalid hits
                    // are not counted, so if any occur the final partial batch may not be sent
                    // here.
                    if (indexDocuments.Count == indexDocumentsChunkSizeCopy || indexDocumentsCount == totalHits)
                    {
                        // The reported range assumes a full batch, e.g. at hit 1000 with size 500
                        // it reports 501 to 1000, even when skipped documents made the batch
                        // smaller.
                        this.OnAnnounce(new Report(this, $"Processing results ({indexDocumentsCount - indexDocumentsChunkSizeCopy + 1} to {indexDocumentsCount})"));
                        centralMetadataStoreDocumentsManager.AddOrUpdate(string.Empty, indexDocuments);
                        // The list is reused for the next batch, so it is cleared only after
                        // AddOrUpdate returns.
                        indexDocuments.Clear();
                    }
                }
                else
                {
                    this.OnAnnounce(new Report(ReportLevelType.Error, this, "Skipping invalid document", document.DocumentLocation.Path));
                }
            };

            // Runs the query synchronously; all handlers above fire inside this call.
            queryRunner.Execute();
            this.OnAnnounce(new Report(this, $"Index export complete"));
        }

        #endregion

        #region Static Implementation

        /// <summary>
        /// Checks that the document metadata is valid.
        /// </summary>
        /// <param name="document">Document to check.</param>
        /// <returns>True if the document is valid.</returns>
        static bool IsDocumentValid(Metadata document)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            // Only item locations are exported; folder entries are reported as invalid.
            return document.DocumentLocation.IsItem;
        }

        #endregion
    }
}
