/*
 * Retrieves the email behind a scanned location into a file through QuatatorManager, hands that
 * file path with the item to the inherited Build, and deletes the file afterwards. The metadata
 * comes entirely from the base builder.
 */
using System;
using System.IO;
using Cyredor.Search;
using Cyredor.Search.Mm;
using ValvaRo.Quatator;
using Pellenex.Diagnostics;

namespace Pellenex.ValvaRo.Indexer.Components
{
    public class QuatatorProtocolBuilder: SynergyProtocolBuilder, IBuilder, IReporter
    {
        public QuatatorProtocolBuilder(Index indexData) : base(indexData)
        {
        }

        /// <summary>
        /// Declared with new, so this method hides the base Build; callers holding a base-typed
        /// reference call the base method instead.
        /// </summary>
        public new Metadata Build(Cyredor.Search.ScannedLocation item)
        {
            string emailFilePath = string.Empty;
            try
            {
                var emailName = item.ItemName;
                var emailFolder = item.FolderName;
                var documentId = item.DocumentId.ToString();
                emailFilePath = (new QuatatorManager(emailFolder)).GetEmail(emailFolder, emailName, documentId);
                return base.Build(emailFilePath, item);
            }
            finally
            {
                // Runs whether base.Build returns or throws, so the retrieved email file is not
                // left on disk; the existence check skips deletion when GetEmail failed before
                // producing a file.
                if (File.Exists(emailFilePath))
                {
                    File.Delete(emailFilePath);
                }
            }
        }
    }
}
