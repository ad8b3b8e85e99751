namespace ValvaRo.Protocols
{
    using System.Collections.Generic;
    using ValvaRo.Search;

    /// <summary>
    /// Procore implementation about the top level actions for Outlook.
    /// </summary>
    public class ProcoreProtocolActions : AbstractProtocolActions
    {
        /// <summary>
        /// Explore a folder.
        /// </summary>
        /// <param name="path">The path to explore.</param>
        public override void ExploreFolder(PathInformation path)
        {
            ProcoreImplementation.ExploreFolder(path);
        }

        /// <summary>
        /// Open an item.
        /// </summary>
        /// <param name="path">The path of the item.</param>
        /// <returns>true on success, otherwise false.</returns>
        public override bool OpenItem(PathInformation path)
        {
            return ProcoreImplementation.OpenItem(path);
        }

        /// <summary>
        /// Copies the specified source.
        /// </summary>
        /// <param name="sources">The source.</param>
        /// <param name="useWinforms">Use winforms if true, MFC if false.</param>
        public override void Copy(IEnumerable<PathInformation> sources, bool useWinforms)
        {
            ProcoreImplementation.Copy(sources, useWinforms);
        }

        /// <summary>
        /// Check whether the specified item exists.
        /// </summary>
        /// <param name="path">The item.</param>
        /// <returns>true when the item is found in Procore, otherwise false.</returns>
        public override bool ItemExists(PathInformation path)
        {
            return ProcoreImplementation.ItemExists(path);
        }

        /// <summary>
        /// Deletes items from Procore.
        /// </summary>
        /// <param name="paths">The paths to delete.</param>
        public override void Delete(IEnumerable<PathInformation> paths)
        {
            ProcoreImplementation.Delete(paths);
        }

        /// <summary>
        /// Gets the filename from the path object to be used while saving the item
        /// </summary>
        /// <param name="path">PathInformation object for the mail</param>
        /// <returns>mail subject</returns>
        public override string GetFileName(PathInformation path)
        {
            // The text after '&' in the item name is used as the file name.
            return ProcoreImplementation.GetFileName(path);
        }

        /// <summary>
        /// Downloads the file from Procore to temporary download location
        /// </summary>
        /// <param name="path">The path to be used while downloading</param>
        /// <returns>Full name of the temporary downloaded item</returns>
        public override string GetDownloadItem(PathInformation path)
        {
            return ProcoreImplementation.GetDownloadItem(path);
        }

        /// <summary>
        /// Uploads the file to the specified path (at Procore).
        /// </summary>
        /// <param name="destination">The destination to which the mail should be uploaded</param>
        /// <param name="tempItem">Location of the item to be uploaded</param>
        /// <param name="fileName">Name of the file to be uploaded</param>
        /// <returns>True or False, depending on whether upload is succeeded or not</returns>
        public override bool UploadFile(PathInformation destination, string tempItem, string fileName)
        {
            return ProcoreImplementation.UploadFile(destination, tempItem, fileName);
        }
    }
}
