using ValvaRo.Search;
using Pellenex.Diagnostics;
using System;
using System.Collections.Generic;

namespace Cyredor.Search.Mm
{
    /// <summary>
    ///   Provides indexing services to MAPI.
    /// </summary>
    public sealed class OutlookProtocolIndexer : Indexer
    {
        /// <summary>
        ///   Initialises a new <c>OutlookProtocolIndexer</c> instance.
        /// </summary>
        /// <param name="indexData"> The index data instance that provides storage for the extracted data. </param>
        public OutlookProtocolIndexer(Index indexData, IEnumerable<Location> folders) : base(indexData, folders)
        {
        }

        /// <summary>
        ///   Attaches scanner delegates to the queue of scanners.
        /// </summary>
        protected sealed override void AttachScannerDelegates()
        {
            try
            {
                // Nothing is queued once indexing is finishing, but the base attach still runs in
                // finally.
                if (!Finish)
                {
                    const string outlook = "Outlook";
                    QueueScanner.Add(new OutlookProtocolScanner(IndexData[outlook]));
                }
            }
            finally
            {
                base.AttachScannerDelegates();
            }
        }

        /// <summary>
        ///   Attaches builder delegates to the queue of builders.
        /// </summary>
        protected sealed override void AttachBuilderDelegates()
        {
            try
            {
                if (!Finish)
                {
                    const string outlook = "Outlook";
                    // The key "Outlook" matches the protocol name the scanner was created with.
                    QueueBuilder.Add(outlook, new OutlookProtocolBuilder(IndexData));
                }
            }
            finally
            {
                base.AttachBuilderDelegates();
            }
        }
    }
}
