using System;
using Cyredor.Mapi;
using Microsoft.Office.Interop.Outlook;
using ValvaRo.Search;

namespace Cyredor.Search.Mm
{
    /// <summary>
    ///   Enumerates the folders and items of the session's stores.
    /// </summary>
    public sealed partial class OutlookProtocolScanner
    {
        private const uint PR_ENTRYID = 0x0FFF0102;
        private const uint PR_LAST_MODIFICATION_TIME = 0x30080040;
        private const uint PR_MESSAGE_SIZE = 0x0E080003;

        /// <summary>
        ///   The columns read from each row of a folder's contents table: entry ID, last modification time and size.
        /// </summary>
        private static uint[] m_contentsTableColumns;

        /// <summary>
        ///   Ends the session and MAPI on the scanning thread, pairing <c>Initialise</c>.
        /// </summary>
        public sealed override void Terminate()
        {
            m_mapiSession = null;
            StartupController.TerminateMapi();
            base.Terminate();
        }

        /// <summary>
        ///   Scans the items of a folder, "\\Store\Folder\Subfolder\", then its subfolders.
        /// </summary>
        /// <param name="folder"> The location of the folder, ending with the folder separator. </param>
        protected override void ScanProtocolFolder(string folder)
        {
            if (string.IsNullOrEmpty(folder))
            {
                throw new ArgumentNullException("folder");
            }
            if (!folder.EndsWith(FolderSeparator, StringComparison.Ordinal))
            {
                throw new ArgumentOutOfRangeException("folder", folder, "Folder must end wih a trailing separator");
            }

            MAPIFolder mapiFolder = OpenFolder(SplitLocation(folder));
            foreach (object item in mapiFolder.Items)
            {
                if (Finish)
                {
                    break;
                }
                ScanItem(folder, new OutlookMessage(item));
            }
            foreach (MAPIFolder subfolder in mapiFolder.Folders)
            {
                if (Finish)
                {
                    break;
                }
                AddSubfolder(CreatePathInformation(folder), subfolder.Name);
                ScanFolder(CreateLocation(folder + subfolder.Name + FolderSeparator));
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        ///   Scans an item again, found by its entry ID (the item name of its location); nothing is done for a folder.
        /// </summary>
        public override void RescanPath(PathInformation path)
        {
            if (path.IsItem)
            {
                ScanItem(path.FolderName, m_mapiSession.OpenEntry(path.ItemName));
            }
        }

        private static void buildContentsTableQueryColumns()
        {
            m_contentsTableColumns = new uint[] { PR_ENTRYID, PR_LAST_MODIFICATION_TIME, PR_MESSAGE_SIZE };
        }

        /// <summary>
        ///   Reports an item of the folder, named by its entry ID.
        /// </summary>
        private void ScanItem(string folder, IMessage message)
        {
            object[] row = Array.ConvertAll(m_contentsTableColumns, message.GetProp);
            string entryId = BitConverter.ToString((byte[])row[0]).Replace("-", string.Empty);
            OnItemScan(new ScannedLocation(CreateLocation(folder + entryId), (DateTime)row[1], Convert.ToInt64(row[2])));
        }

        /// <summary>
        ///   Opens the folder a split location names: the root folder of the store named first, then each subfolder by name.
        /// </summary>
        private MAPIFolder OpenFolder(string[] location)
        {
            MAPIFolder folder = null;
            foreach (Store store in m_mapiSession.Stores)
            {
                if (string.Equals(store.GetRootFolder().Name, location[0], StringComparison.OrdinalIgnoreCase))
                {
                    folder = store.GetRootFolder();
                }
            }
            if (folder == null)
            {
                throw new ArgumentOutOfRangeException("location", location[0], "No store has this folder");
            }
            for (int i = 1; i < location.Length; i++)
            {
                folder = folder.Folders[location[i]];
            }
            return folder;
        }
    }
}
