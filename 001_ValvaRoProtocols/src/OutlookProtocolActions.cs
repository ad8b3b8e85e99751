namespace ValvaRo.Protocols
{
    using System.Collections.Generic;
    using ValvaRo.Search;
    using Outlook = Microsoft.Office.Interop.Outlook;

    /// <summary>
    /// Implementation of top level actions for Outlook.
    /// </summary>
    public class OutlookProtocolActions : AbstractProtocolActions
    {
        /// <summary>
        /// Gets the email for the specified path.
        /// </summary>
        /// <param name="path">The path of the email.</param>
        /// <returns>The email returned from Outlook.</returns>
        public override Outlook.MailItem GetItem(PathInformation path)
        {
            // The caller owns the returned COM object and must release it.
            return OutlookImplementation.GetItem(path);
        }

        /// <summary>
        /// Links the specified items.
        /// </summary>
        /// <param name="paths">The items.</param>
        public override void LinkItems(IEnumerable<PathInformation> paths)
        {
            OutlookImplementation.LinkItems(paths);
        }

        /// <summary>
        /// Views the email at the specified path in Outlook.
        /// </summary>
        /// <param name="path">The path of the email.</param>
        /// <returns>true on success, otherwise false.</returns>
        public override bool OpenItem(PathInformation path)
        {
            return OutlookImplementation.OpenItem(path);
        }

        /// <summary>
        /// Views the folder at the specified path in Outlook.
        /// </summary>
        /// <param name="path">The path of the folder.</param>
        public override void ExploreFolder(PathInformation path)
        {
            // This throws if the path is not a folder.
            OutlookImplementation.ExploreFolder(path);
        }

        /// <summary>
        /// Deletes the specified items from Outlook.
        /// </summary>
        /// <param name="paths">The items to delete.</param>
        public override void Delete(IEnumerable<PathInformation> paths)
        {
            // Entries that cannot be resolved are skipped without error.
            OutlookImplementation.Delete(paths);
        }

        /// <summary>
        /// Check whether the specified item exists.
        /// </summary>
        /// <param name="path">The item.</param>
        /// <returns>true if the item exists, otherwise false.</returns>
        public override bool ItemExists(PathInformation path)
        {
            return OutlookImplementation.ItemExists(path);
        }
    }
}
