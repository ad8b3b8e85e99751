using ValvaRo.Search;
using Pellenex.Diagnostics;
using System;
using System.Collections.Generic;

namespace Cyredor.Search.Mm
{
    /// <summary>
    ///   Provides indexing services to the file system.
    /// </summary>
    public sealed class FileProtocolIndexer : Indexer
    {
        /// <summary>
        ///   Initialises a new <c>FileProtocolIndexer</c> instance.
        /// </summary>
        /// <param name="indexData"> The index data instance that provides storage for the extracted data. </param>
        public FileProtocolIndexer(Index indexData, IEnumerable<Location> folders) : base(indexData, folders)
        {
        }

        /// <summary>
        ///   Attaches scanner delegates to the queue of scanners.
        /// </summary>
        protected sealed override void AttachScannerDelegates()
        {
            try
            {
                // Scanners are not attached once the indexer is finishing, but the base attach in
                // finally runs either way.
                if (!Finish)
                {
                    const string file = "File";
                    // The folder separator for the "File" protocol is fixed here when the scanner
                    // is created.
                    QueueScanner.Add(new FileProtocolScanner(IndexData[file]));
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
                    const string file = "File";
                    // The key "File" pairs this builder with the file scanner's protocol.
                    QueueBuilder.Add(file, new FileProtocolBuilder(IndexData));
                }
            }
            finally
            {
                base.AttachBuilderDelegates();
            }
        }
    }
}
