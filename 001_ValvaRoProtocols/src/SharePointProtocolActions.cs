using ValvaRo.Search;
using System.Collections.Generic;

namespace ValvaRo.Protocols
{
    /// <summary>
    /// Protocol actions for SharePoint items. Each member hands its arguments to the static
    /// SharePointImplementation unchanged and returns its result as is, so all behaviour lives
    /// there.
    /// </summary>
    public class SharePointProtocolActions : AbstractProtocolActions
    {
        /// <summary>
        /// Opens the given sharepoint item according to its file extension.
        /// </summary>
        /// <param name="path">The <see cref="PathInformation"/> object of the given sharepoint item.</param>
        /// <returns>True if the item has been opened, False otherwise.</returns>
        public override bool OpenItem(PathInformation path)
        {
            // No exception is caught here, so anything thrown by SharePointImplementation reaches
            // the caller directly.
            return SharePointImplementation.OpenItem(path);
        }

        /// <summary>
        /// Explores the folder containing the item.
        /// </summary>
        /// <param name="path">The <see cref="PathInformation"/> object of the given sharepoint folder.</param>
        public override void ExploreFolder(PathInformation path)
        {
            SharePointImplementation.ExploreFolder(path);
        }

        /// <summary>
        /// Generates a FLUID URL for the sharepoint items and adds them into the clipboard.
        /// </summary>
        /// <param name="paths">The items to create FLUID URLs from.</param>
        public override void LinkItems(IEnumerable<PathInformation> paths)
        {
            // The whole sequence is passed on as is. This class does not enumerate it or check it
            // for null.
            SharePointImplementation.LinkItems(paths);
        }

        /// <summary>
        /// Copies the given items to a destination folder of the user's choosing.
        /// </summary>
        /// <param name="sources">A <see cref="IEnumerable{PathInformation}"/> of sharepoint items to copy.</param>
        /// <param name="useWinforms">True to use Winforms, False to use MFC.</param>
        public override void Copy(IEnumerable<PathInformation> sources, bool useWinforms)
        {
            // useWinforms is only forwarded. SharePointImplementation chooses the clipboard path
            // from it.
            SharePointImplementation.Copy(sources, useWinforms);
        }

        /// <summary>
        /// Checks if the given sharepoint item exists or not.
        /// </summary>
        /// <param name="path">The <see cref="PathInformation"/> object of the given sharepoint item.</param>
        /// <returns>True if the item exists, False otherwise.</returns>
        public override bool ItemExists(PathInformation path)
        {
            return SharePointImplementation.ItemExists(path);
        }

        /// <summary>
        /// Deletes the given sharepoint item from the Sharepoint library.
        /// </summary>
        /// <param name="paths">The <see cref="IEnumerable{PathInformation}"/> object containing the items to delete.</param>
        public override void Delete(IEnumerable<PathInformation> paths)
        {
            // Every item in the sequence goes to SharePointImplementation in a single call.
            SharePointImplementation.Delete(paths);
        }

        /// <summary>
        /// Gets the file name of the given sharepoint item.
        /// </summary>
        /// <param name="path">The <see cref="PathInformation"/> object of the given sharepoint item.</param>
        /// <returns>The item file name.</returns>
        public override string GetFileName(PathInformation path)
        {
            return SharePointImplementation.GetFileName(path);
        }

        /// <summary>
        /// Downloads the raw sharepoint item represented by the given path object into the local's user temporary folder.
        /// </summary>
        /// <param name="path">The <see cref="PathInformation"/> object of the given sharepoint item.</param>
        /// <returns>The temporary binary representation of the sharepoint object.</returns>
        public override string GetDownloadItem(PathInformation path)
        {
            return SharePointImplementation.GetDownloadItem(path);
        }

        /// <summary>
        /// Uploads the temporarily downlaoded item back to the Sharepoint library
        /// </summary>
        /// <param name="destination">The <see cref="PathInformation"/> object of the sharepoint destination </param>
        /// <param name="tempItem">The temporarily stored item on the user's disk</param>
        /// <param name="fileName">The name of the new item after being uploaded</param>
        /// <returns>A boolean indicating if the item has successfully been uploaded</returns>
        public override bool UploadFile(PathInformation destination, string tempItem, string fileName)
        {
            // The boolean result comes unchanged from SharePointImplementation. No retry is made
            // here.
            return SharePointImplementation.UploadFile(destination, tempItem, fileName);
        }
    }
}
