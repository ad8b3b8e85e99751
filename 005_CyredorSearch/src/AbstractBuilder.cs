/*
 * Copies a scanned item's protocol, path, last write time and size into a Metadata document, after
 * checking both arguments for null.
 */
using System;
using ValvaRo.Search;

namespace Cyredor.Search {

    public class AbstractBuilder {
        #region Methods ...

        protected void AddScannedInformation(Metadata document, ScannedLocation item) {

            if (document == null) {
                throw new ArgumentNullException("document");
            } else if (item == null) {
                throw new ArgumentNullException("item");
            }

            // Each indexer write appends a field, so calling this twice on one document duplicates
            // all four keys.
            document["Protocol"] = item.Protocol;
            document["Location"] = item.Path;
            DateTime lastWriteTime = item.LastUpdated;
            document["LastWriteTime"] = lastWriteTime;
            long size = item.Size;
            document["Size"] = size;
        }
        #endregion
    }
}
