namespace ValvaRo.Protocols
{
    using System.Collections.Generic;
    using ValvaRo.Search;

    /// <summary>
    /// Implementation of top level actions for SharePoint locations described in JSON.
    /// </summary>
    public class JsonProtocolActions : AbstractProtocolActions
    {
        /// <summary>
        /// Explore a folder.
        /// </summary>
        /// <param name="path">The path to explore.</param>
        public override void ExploreFolder(PathInformation path)
        {
            // Every action here delegates to JsonImplementation, which checks arguments and
            // ignores locations that are not of the Json protocol.
            JsonImplementation.ExploreFolder(path);
        }

        /// <summary>
        /// Links items from SharePoint.
        /// </summary>
        /// <param name="paths">The paths to link.</param>
        public override void LinkItems(IEnumerable<PathInformation> paths)
        {
            // Items with a non-Json location are left out of the links without any error.
            JsonImplementation.LinkItems(paths);
        }

        /// <summary>
        /// Open an item.
        /// </summary>
        /// <param name="path">The path of the item.</param>
        /// <returns>true on success, otherwise false.</returns>
        public override bool OpenItem(PathInformation path)
        {
            return JsonImplementation.OpenItem(path);
        }

        /// <summary>
        /// Copy items specified.
        /// </summary>
        /// <param name="sources">The sources to copy.</param>
        /// <param name="useWinforms">Use winforms if true, MFC if false.</param>
        public override void Copy(IEnumerable<PathInformation> sources, bool useWinforms)
        {
            JsonImplementation.Copy(sources, useWinforms);
        }

        /// <summary>
        /// Check whether the specified item exists.
        /// </summary>
        /// <param name="path">The item.</param>
        /// <returns>true if the item exists, otherwise false.</returns>
        public override bool ItemExists(PathInformation path)
        {
            return JsonImplementation.ItemExists(path);
        }

        /// <summary>
        /// Deletes items from SharePoint.
        /// </summary>
        /// <param name="paths">The paths to delete.</param>
        public override void Delete(IEnumerable<PathInformation> paths)
        {
            JsonImplementation.Delete(paths);
        }

        /// <summary>
        /// Gets the filename from the path object to be used while saving the item
        /// </summary>
        /// <param name="path">PathInformation object for the mail</param>
        /// <returns>mail subject</returns>
        public override string GetFileName(PathInformation path)
        {
            // The file name is the item name as stored, with no changes.
            return JsonImplementation.GetFileName(path);
        }

        /// <summary>
        /// Downloads file from SharePoint to temporaty download location
        /// </summary>
        /// <param name="path">The path to be used while downloading</param>
        /// <returns>Full name of the temporary downloaded item</returns>
        public override string GetDownloadItem(PathInformation path)
        {
            // The result is an empty string when the location is not Json.
            return JsonImplementation.GetDownloadItem(path);
        }

        /// <summary>
        /// Uploads the file to the specified path (at SharePoint).
        /// </summary>
        /// <param name="destination">The destination to which the mail should be uploaded</param>
        /// <param name="tempItem">Location of the item to be uploaded</param>
        /// <param name="fileName">Name of the file to be uploaded</param>
        /// <returns>True or False, depending on whether upload is succeeded or not</returns>
        public override bool UploadFile(PathInformation destination, string tempItem, string fileName)
        {
            // The result is false when the location is not Json, and no upload is attempted.
            return JsonImplementation.UploadFile(destination, tempItem, fileName);
        }
    }
}
