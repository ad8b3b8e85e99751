using ValvaRo.Search;
using System.Collections.Generic;
using ValvaRo.Synergy;

namespace ValvaRo.Protocols
{
    /// <summary>
    /// Protocol actions for Synergy items. Opening, exploring, copying, downloading and uploading
    /// go to SynergyImplementation. Linking and deleting always throw NotSupportedException.
    /// </summary>
    public class SynergyProtocolActions : AbstractProtocolActions
    {

        public SynergyProtocolActions()
        {
        }

        /// <summary>
        /// Opens the given synergy item according to its file extension.
        /// </summary>
        /// <param name="path">The <see cref="PathInformation"/> object of the given synergy item.</param>
        /// <returns>True if the item has been opened, False otherwise.</returns>
        public override bool OpenItem(PathInformation path)
        {
            // Returns false, not an exception, when the item can't be resolved or opened. A null
            // path or one that is not an item still throws.
            return SynergyImplementation.OpenItem(path);
        }

        /// <summary>
        /// Explores the folder containing the item.
        /// </summary>
        /// <param name="path">The <see cref="PathInformation"/> object of the given Synergy folder.</param>
        public override void ExploreFolder(PathInformation path)
        {
            // Blocks the calling thread until the folder details are fetched, then opens the
            // project's documents page.
            SynergyImplementation.ExploreFolder(path);
        }

        /// <summary>
        /// Linking is not supported for Synergy items.
        /// </summary>
        /// <param name="paths">The items to link.</param>
        public override void LinkItems(IEnumerable<PathInformation> paths)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Copies the given items to the clipboard.
        /// </summary>
        /// <param name="sources">A <see cref="IEnumerable{PathInformation}"/> of Synergy items to copy.</param>
        /// <param name="useWinforms">True to use Winforms, False to use MFC.</param>
        public override void Copy(IEnumerable<PathInformation> sources, bool useWinforms)
        {
            // Errors are reported in a message box by SynergyImplementation and never reach this
            // caller.
            SynergyImplementation.Copy( sources, useWinforms );
        }

        /// <summary>
        /// Checks whether the Synergy folder holds the given item.
        /// </summary>
        /// <param name="path">The <see cref="PathInformation"/> object of the given Synergy item.</param>
        /// <returns>True if the folder holds a document of the item's name, False otherwise.</returns>
        public override bool ItemExists(PathInformation path)
        {
            return SynergyImplementation.ItemExists(path);
        }

        /// <summary>
        /// Deleting is not supported for Synergy items.
        /// </summary>
        /// <param name="paths">The <see cref="IEnumerable{PathInformation}"/> object containing the items to delete.</param>
        public override void Delete(IEnumerable<PathInformation> paths)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Gets the file name of the given Synergy item.
        /// </summary>
        /// <param name="path">The <see cref="PathInformation"/> object of the given Synergy item.</param>
        /// <returns>The item file name.</returns>
        public override string GetFileName(PathInformation path)
        {
            return SynergyImplementation.GetFileName(path);
        }

        /// <summary>
        /// Downloads the raw Synergy item represented by the given path object into the local's user temporary folder.
        /// </summary>
        /// <param name="path">The <see cref="PathInformation"/> object of the given Synergy item.</param>
        /// <returns>The temporary binary representation of the Synergy object.</returns>
        public override string GetDownloadItem(PathInformation path)
        {
            // Blocks until the item is resolved. A null path or one that is not an item fails
            // inside the task and surfaces from Wait as an AggregateException.
            return SynergyImplementation.GetDownloadItem(path);
        }

        /// <summary>
        /// Uploads the temporarily downlaoded item back to the Synergy library
        /// </summary>
        /// <param name="destination">The <see cref="PathInformation"/> object of the Synergy destination </param>
        /// <param name="tempItem">The temporarily stored item on the user's disk</param>
        /// <param name="fileName">The name of the new item after being uploaded</param>
        /// <returns>A boolean indicating if the item has successfully been uploaded</returns>
        public override bool UploadFile(PathInformation destination, string tempItem, string fileName)
        {
            // Blocks until the upload task finishes and returns the uploader's result.
            return SynergyImplementation.UploadFile(destination, tempItem, fileName);
        }
    }
}
