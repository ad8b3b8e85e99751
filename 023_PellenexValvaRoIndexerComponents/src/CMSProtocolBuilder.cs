namespace Pellenex.ValvaRo.Indexer.Components
{
    using System;
    using Cyredor.Search;
    using Pellenex.Diagnostics;
    using Pellenex.ValvaRo.Locations;
    using global::ValvaRo.CentralMetadataStore.SearchUtilities;
    using Logger = global::ValvaRo.CentralMetadataStore.SearchUtilities.Logger;

    /// <summary>
    /// An implementation of an <see cref="IBuilder"/> for processing documents from the Central Metadata Store.
    /// </summary>
    public class CMSProtocolBuilder : AbstractBuilder, IBuilder
    {
        /// <summary>
        /// Stores the Index.
        /// </summary>
        private Index index;

        /// <summary>
        /// Initializes a new instance of the <see cref="CMSProtocolBuilder"/> class.
        /// </summary>
        /// <param name="indexData">Location of index storage.</param>
        /// <param name="locationsManager">Locations.</param>
        public CMSProtocolBuilder(Index indexData, IndexerFilingLocationManager locationsManager)
        {
            Logger.Instance.Log("CentralMetadataStoreProtocolBuilder Constructor", string.Empty);
            this.index = indexData;
        }

        /// <summary>
        /// Occurs when the protocol builder announces an event.
        /// </summary>
        public event EventHandler<ReportEventArgs> Announce;

        /// <summary>
        /// Acceptable.
        /// </summary>
        /// <param name="item">Item.</param>
        /// <returns>Always true for now.</returns>
        public bool Acceptable(ScannedLocation item)
        {
            return true;
        }

        /// <summary>
        /// Build.
        /// </summary>
        /// <param name="item">Item to build.</param>
        /// <returns>Metadata.</returns>
        public Metadata Build(ScannedLocation item)
        {
            // item is used without a null check, so a null item throws NullReferenceException
            // here.
            Logger.Instance.Log("CentralMetadataStoreBuilder Build Start", item.Protocol + ":" + item.Path);
            try
            {
                // Metadata comes from the IndexDocument the scanner attached; nothing is read from
                // the path itself.
                Metadata metadata = Utils.GetMetadata(this.index, item.IndexDocument);
                Logger.Instance.Log("CentralMetadataStoreBuilder Build End", item.Protocol + ":" + item.Path);
                return metadata;
            }
            catch (Exception exception)
            {
                // The error is logged and then rethrown unchanged so the caller still sees the
                // failure.
                Logger.Instance.Log("CentralMetadataStoreBuilder Build Error", exception, ReportLevelType.Error);
                throw;
            }
        }

        /// <summary>
        /// Initialization.
        /// </summary>
        public void Initialise()
        {
            return;
        }

        /// <summary>
        /// ShutDown.
        /// </summary>
        public void Terminate()
        {
            return;
        }
    }
}
