namespace ValvaRo.Protocols
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using ValvaRo.Search;
    using Pellenex.ValvaRo.ShellExtension;
    using Outlook = Microsoft.Office.Interop.Outlook;

    /// <summary>
    /// Implementation of top level actions for Outlook.
    /// </summary>
    public class OutlookImplementation
    {
        /// <summary>
        /// Prevents a default instance of the <see cref="OutlookImplementation"/> class from being created.
        /// </summary>
        private OutlookImplementation()
        {
            /* Private constructor */
        }

        /// <summary>
        /// Gets the email for the specified path.
        /// </summary>
        /// <param name="path">The path of the email.</param>
        /// <returns>The email returned from Outlook.</returns>
        public static Outlook.MailItem GetItem(PathInformation path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            if (!path.IsItem)
            {
                throw new ArgumentOutOfRangeException("path", path, "Path is not an item");
            }

            // For Outlook paths, ItemName holds the store's entry id, not a subject.
            return GetMailItemByEntryId(path.ItemName);
        }

        /// <summary>
        /// Links items from Outlook.
        /// </summary>
        /// <param name="paths">The paths to link.</param>
        /// <param name="locationsOnly">Whether to show the location only or the linking box, default is false.</param>
        public static void LinkItems(IEnumerable<PathInformation> paths, bool locationsOnly = false)
        {
            if (paths == null)
            {
                throw new ArgumentNullException("paths");
            }

            // Only the raw path strings are passed on to the linker.
            ItemLinker.OutlookLink(paths.Select(path => path.Path), locationsOnly);
        }

        /// <summary>
        /// Views the email at the specified path in Outlook.
        /// </summary>
        /// <param name="path">The path of the email.</param>
        /// <returns>true on success, otherwise false.</returns>
        public static bool OpenItem(PathInformation path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            if (!path.IsItem)
            {
                throw new ArgumentOutOfRangeException("path", path, "Path is not an item");
            }

            return DisplayMailItemByEntryId(path.ItemName);
        }

        /// <summary>
        /// Views the folder at the specified path in Outlook.
        /// </summary>
        /// <param name="path">The path of the folder.</param>
        public static void ExploreFolder(PathInformation path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            if (!path.IsFolder)
            {
                throw new ArgumentOutOfRangeException("path", path, "Path is not a folder");
            }

            // Only the first character of FolderSeparator is used as the separator.
            DisplayFolderByPath(path.Path, path.FolderSeparator[0]);
        }

        /// <summary>
        /// Deletes the specified items.
        /// </summary>
        /// <param name="paths">The items to delete.</param>
        public static void Delete(IEnumerable<PathInformation> paths)
        {
            if (paths == null)
            {
                throw new ArgumentNullException("paths");
            }

            // One Application and one MAPI namespace are shared across all deletions, and each COM
            // object is released in reverse order of acquisition.
            Outlook.Application app = new Outlook.Application();
            try
            {
                Outlook.NameSpace mapi = app.GetNamespace("MAPI");
                try
                {
                    foreach (string entryId in paths.Select(path => path.ItemName))
                    {
                        Outlook.MailItem item = GetMailItemByEntryId(mapi, entryId);
                        // Entry ids that cannot be resolved, or that point to something other than
                        // a mail item, are skipped silently.
                        if (item != null)
                        {
                            try
                            {
                                item.Delete();
                            }
                            finally
                            {
                                if (Marshal.IsComObject(item)) Marshal.ReleaseComObject(item);
                            }
                        }
                    }
                }
                finally
                {
                    if (Marshal.IsComObject(mapi)) Marshal.ReleaseComObject(mapi);
                }
            }
            finally
            {
                if (Marshal.IsComObject(app)) Marshal.ReleaseComObject(app);
            }
        }

        /// <summary>
        /// Check whether the specified item exists.
        /// </summary>
        /// <param name="path">The item.</param>
        /// <returns>true if the item exists, otherwise false.</returns>
        public static bool ItemExists(PathInformation path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            if (!path.IsItem)
            {
                throw new ArgumentOutOfRangeException("path", path, "Path is not an item");
            }

            // Any item type counts as existing here, not only mail items.
            object item = GetItemByEntryId(path.ItemName);
            if (item != null)
            {
                if (Marshal.IsComObject(item)) Marshal.ReleaseComObject(item);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the folder with the specified path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="folderSeparator">The folder separator used in the path.</param>
        /// <returns>The Outlook folder, if it exists, otherwise null.</returns>
        public static Outlook.MAPIFolder GetFolderByPath(string path, char folderSeparator)
        {
            if (String.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentNullException("path");
            }

            // Empty segments are dropped, so leading, trailing or doubled separators do not
            // produce empty folder names; for example "\\Inbox\\\\Sub" becomes Inbox, Sub.
            string[] folderNames = path.Split(new[]
            {
                folderSeparator
            }, StringSplitOptions.RemoveEmptyEntries);

            int folderNamesLength = folderNames.Length;
            if (folderNamesLength > 0)
            {
                Outlook.Application app = new Outlook.Application();
                try
                {
                    // The first segment names a top-level store folder of the session, and each
                    // later segment is a subfolder.
                    Outlook.MAPIFolder folder = app.Session.Folders[folderNames[0]];
                    for (int i = 1; i != folderNamesLength; i++)
                    {
                        string folderName = folderNames[i];

                        Outlook.Folders folders = folder.Folders;
                        try
                        {
                            // The parent folder is released as soon as its Folders collection is
                            // in hand, so only the current folder stays referenced; the caller
                            // owns and must release the returned folder.
                            if (Marshal.IsComObject(folder)) Marshal.ReleaseComObject(folder);
                            folder = folders [folderName];
                        }
                        finally
                        {
                            if (Marshal.IsComObject(folders)) Marshal.ReleaseComObject(folders);
                        }
                    }

                    return folder;
                }
                finally
                {
                    if (Marshal.IsComObject(app)) Marshal.ReleaseComObject(app);
                }
            }

            // A path made only of separators gives null.
            return null;
        }

        /// <summary>
        /// Gets the item for the specified entry id.
        /// </summary>
        /// <param name="mapi">The mapi.</param>
        /// <param name="entryId">The entry id.</param>
        /// <returns>The object if it exists, otherwise null.</returns>
        public static object GetItemByEntryId(Outlook.NameSpace mapi, string entryId)
        {
            if (entryId == null)
            {
                throw new ArgumentNullException("entryId");
            }

            try
            {
                // When GetItemFromID fails with a COM error, the item counts as missing and null
                // is returned.
                return mapi.GetItemFromID(entryId);
            }
            catch (COMException)
            {
            }

            return null;
        }

        /// <summary>
        /// Gets the item for the specified entry id.
        /// </summary>
        /// <param name="entryId">The entry id.</param>
        /// <returns>The object if it exists, otherwise null.</returns>
        public static object GetItemByEntryId(string entryId)
        {
            if (entryId == null)
            {
                throw new ArgumentNullException("entryId");
            }

            Outlook.Application app = new Outlook.Application();
            try
            {
                Outlook.NameSpace mapi = app.GetNamespace("MAPI");
                try
                {
                    return GetItemByEntryId(mapi, entryId);
                }
                finally
                {
                    if (Marshal.IsComObject(mapi)) Marshal.ReleaseComObject(mapi);
                }
            }
            finally
            {
                if (Marshal.IsComObject(app)) Marshal.ReleaseComObject(app);
            }
        }

        /// <summary>
        /// Gets the Outlook mail item with the specified entry id.
        /// </summary>
        /// <param name="mapi">The mapi.</param>
        /// <param name="entryId">The entry id.</param>
        /// <returns>The Outlook MailItem if it exists, otherwise null.</returns>
        public static Outlook.MailItem GetMailItemByEntryId(Outlook.NameSpace mapi, string entryId)
        {
            object item = GetItemByEntryId(mapi, entryId);
            if (item != null)
            {
                // A non-mail item is released here, so that only the returned MailItem stays for
                // the caller to release.
                Outlook.MailItem mailItem = item as Outlook.MailItem;
                if (mailItem != null)
                {
                    return mailItem;
                }

                if (Marshal.IsComObject(item)) Marshal.ReleaseComObject(item);
            }

            return null;
        }

        /// <summary>
        /// Gets the Outlook mail item with the specified entry id.
        /// </summary>
        /// <param name="entryId">The entry id.</param>
        /// <returns>The Outlook MailItem if it exists, otherwise null.</returns>
        public static Outlook.MailItem GetMailItemByEntryId(string entryId)
        {
            object item = GetItemByEntryId(entryId);
            if (item != null)
            {
                Outlook.MailItem mailItem = item as Outlook.MailItem;
                if (mailItem != null)
                {
                    return mailItem;
                }

                if (Marshal.IsComObject(item)) Marshal.ReleaseComObject(item);
            }

            return null;
        }

        /// <summary>
        /// Display the Outlook mail item with the specified entry id.
        /// </summary>
        /// <param name="entryId">The entry id.</param>
        /// <returns>true on success, otherwise false.</returns>
        public static bool DisplayMailItemByEntryId(string entryId)
        {
            // The item is released even when Display throws.
            Outlook.MailItem item = GetMailItemByEntryId(entryId);

            if (item != null)
            {
                try
                {
                    item.Display();
                    return true;
                }
                finally
                {
                    if (Marshal.IsComObject(item)) Marshal.ReleaseComObject(item);
                }
            }

            return false;
        }

        /// <summary>
        /// Display the Outlook folder with the specified path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="folderSeparator">The folder separator used in the path.</param>
        /// <returns>true on success, otherwise false.</returns>
        public static bool DisplayFolderByPath(string path, char folderSeparator)
        {
            Outlook.MAPIFolder folder = GetFolderByPath(path, folderSeparator);

            if (folder != null)
            {
                try
                {
                    folder.Display();
                    return true;
                }
                finally
                {
                    if (Marshal.IsComObject(folder)) Marshal.ReleaseComObject(folder);
                }
            }

            return false;
        }
    }
}
