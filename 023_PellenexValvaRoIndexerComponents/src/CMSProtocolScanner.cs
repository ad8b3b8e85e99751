namespace Pellenex.ValvaRo.Indexer.Components
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Cyredor.Search;
    using Pellenex.Diagnostics;
    using global::ValvaRo.CentralMetadataStore.Models;
    using global::ValvaRo.CentralMetadataStore.SearchUtilities;
    using global::ValvaRo.Search;
    using Logger = global::ValvaRo.CentralMetadataStore.SearchUtilities.Logger;

    /// <summary>
    /// Class for a scanning CMS protocol locatation.
    /// </summary>
    public class CMSProtocolScanner : AbstractScanner, IDisposable
    {
        /// <summary>
        /// Disposed flag.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// LocationManager.
        /// </summary>
        private readonly IndexerFilingLocationManager locationsManager;

        /// <summary>
        /// DocumentsManager.
        /// </summary>
        private readonly DocumentsManager documentsManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="CMSProtocolScanner"/> class.
        /// </summary>
        /// <param name="locationsManager">Locations.</param>
        public CMSProtocolScanner(IndexerFilingLocationManager locationsManager)
                    : base("CMS", "*")
        {
            Logger.Instance.Log("CMSProtocolScanner Constructor", string.Empty);
            this.locationsManager = locationsManager;
            this.documentsManager = new DocumentsManager();
        }

        /// <summary>
        /// Dispose of memory.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Clean up memory used by the class.
        /// </summary>
        /// <param name="dispose">True if we want to dispose of memory.</param>
        protected virtual void Dispose(bool dispose)
        {
            if (!this.disposed)
            {
                // The flag is set only when dispose is true; nothing else is released.
                this.disposed = dispose;
            }
        }

        /// <summary>
        /// Scan a folder.
        /// </summary>
        /// <param name="folder">Name of folder.</param>
        protected override void ScanProtocolFolder(string folder)
        {
            Logger.Instance.Log("ScanProtocolFolder called", string.Empty);
            // The folder argument is ignored; each call queries every indexed location.
            this.StartScan();
        }

        /// <inheritdoc />
        public override void Initialise()
        {
            base.Initialise();
        }

        /// <inheritdoc />
        public override void Terminate()
        {
            base.Terminate();
        }

        /// <summary>
        /// Scan Cms Protocol.
        /// </summary>
        /// <remarks>
        /// Retrieve documents paginated from CMS Service and send down the pipeline.
        /// We only retrieve items from Network File locations only due to lack of document ids
        /// from non Filing locations (user's personal filing locations)
        /// which cannot be used to register for notifications.
        /// </remarks>
        protected void StartScan()
        {
            // After disposal the scan does nothing and raises no error.
            if (!this.disposed)
            {
                string currentSession = null;
                try
                {
                    Logger.Instance.Log("StartScan Begin", string.Empty);

                    Settings settings = Settings.Read();
                    DateTime lastSaveTime = settings.LastScannedTime;
                    Logger.Instance.Log("StartScan Initial LastWriteTime", lastSaveTime.ToString("u"));

                    Logger.Instance.Log("StartScan Session", string.Empty);
                    // The session key is kept outside the try so the catch block can terminate the
                    // session on failure.
                    this.documentsManager.SessionInitialize(out currentSession);
                    Logger.Instance.Log("StartScan Session Key", currentSession);

                    Logger.Instance.Log("StartScan Query", string.Empty);

                    var indexedLocations = this.locationsManager.IndexedLocations.ToList();
                    Logger.Instance.Log("StartScan IndexedLocations", indexedLocations.Count.ToString());

                    string queryId;
                    int totalCount;

                    // This first query covers all indexed locations and only its total is logged;
                    // queryId and totalCount are replaced by the filtered query below.
                    this.documentsManager.Query(
                        currentSession,
                        settings.LastScannedTime,
                        indexedLocations.Select(i => i.Protocol + ":" + Utils.RemoveTrailingFolderSeparator(i.FolderName, i.FolderSeparator)),
                        out totalCount,
                        out queryId);

                    Logger.Instance.Log("StartScan Query Total", string.Format("count:{0}", totalCount));

                    // Remove any non-file locations
                    indexedLocations.RemoveAll(l => !Utils.IsNetworkPath(l.Protocol, l.Path));
                    Logger.Instance.Log("StartScan Query locations with non-network File locations removed", indexedLocations.Count.ToString());

                    // Remove any -my sharepoint locations
                    indexedLocations.RemoveAll(l => Utils.IsMyOneDrive(l.Protocol, l.Path));
                    Logger.Instance.Log("StartScan Query locations with -my Sharepoint locations removed", indexedLocations.Count.ToString());

                    // Unlike the first query, this one uses the local lastSaveTime copy; both
                    // start from the same stored value.
                    this.documentsManager.Query(
                        currentSession,
                        lastSaveTime,
                        indexedLocations.Select(i => i.Protocol + ":" + Utils.RemoveTrailingFolderSeparator(i.FolderName, i.FolderSeparator)),
                        out totalCount,
                        out queryId);

                    Logger.Instance.Log("StartScan Query Filtered", string.Format("count:{0}", totalCount));

                    const int maxCount = 50;
                    // Paging advances by the count actually returned, not by maxCount.
                    for (int startIndex = 0; startIndex < totalCount;)
                    {
                        Logger.Instance.Log("StartScan Results", string.Format("startIndex:{0}, maxCount:{1}", startIndex, maxCount));

                        IEnumerable<IndexDocument> results;
                        this.documentsManager.Results(currentSession, queryId, startIndex, maxCount, out results);
                        foreach (IndexDocument result in results)
                        {
                            Logger.Instance.Log("StartScan OnItemScan", result.Protocol + ":" + result.Location);
                            this.OnItemScan(
                                new ScannedLocation(
                                    new Location(result.Protocol, result.Location, Utils.GetFolderSeparator(result.Protocol)),
                                    result.LastWriteTime,
                                    result.Size)
                                    {
                                        IndexDocument = result
                                    });

                            // The last result of each page becomes the resume point, which assumes
                            // results arrive in write-time order.
                            lastSaveTime = result.LastWriteTime;
                        }

                        // Update saved settings as we iterate so we can pick up from
                        // last written document in case of restart of operation.
                        startIndex += results.Count();
                        // Progress is saved after every page, so a restart resumes from the last
                        // written document instead of from the start.
                        settings.LastScannedTime = lastSaveTime;
                        Settings.Write(settings);
                        Logger.Instance.Log("StartScan Updated LastWriteTime", lastSaveTime.ToString("u"));
                    }

                    // The session is ended only on success; the catch block ends it on failure.
                    this.documentsManager.SessionTerminate(currentSession);
                }
                catch (Exception exception)
                {
                    Logger.Instance.Log("StartScan Error", exception, ReportLevelType.Error);
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(currentSession))
                        {
                            // A failure while terminating is logged and swallowed so that the
                            // original exception is the one rethrown.
                            this.documentsManager.SessionTerminate(currentSession);
                        }
                    }
                    catch (Exception terminateException)
                    {
                        Logger.Instance.Log("StartScan Error (Terminating session)", terminateException, ReportLevelType.Error);
                    }

                    throw;
                }
                finally
                {
                    Logger.Instance.Log("StartScan end", string.Empty);
                }
            }
        }

        /// <summary>
        /// Schedules a rescan of the location path.
        /// </summary>
        /// <param name="path">Path.</param>
        public override void RescanPath(PathInformation path)
        {
            Logger.Instance.Log("RescanPath called", path.Path);
        }
    }
}
