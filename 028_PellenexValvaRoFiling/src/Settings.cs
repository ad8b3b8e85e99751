namespace Pellenex.ValvaRo.Filing
{
    using System;
    using System.Globalization;
    using System.Security.Permissions;
    using BatchFiling;
    using Interop = Microsoft.Office.Interop.Outlook;

    public class Settings
    {
        /// <summary>
        /// Only static members; never instantiated.
        /// </summary>
        private Settings()
        {
        }

        // assumes method is called within outlook thread context
        public static Interop.Folder BuildDeletedItemsFolder(Interop.NameSpace session)
        {
            // Build is expected to return a non-null string, since Length is read directly.
            string deletedFolderName = DeletedItemsFolder.Build();
            // An empty configured name selects the store's default Deleted Items folder.
            return (deletedFolderName.Length != 0) ? BuildCustomDeletedItemsFolder(session, deletedFolderName) : BuildDefaultDeletedItemsFolder(session);
        }

        // assumes method is called within outlook thread context
        private static Interop.Folder BuildCustomDeletedItemsFolder(Interop.NameSpace session, string deletedFolderName)
        {
            // a custom deleted items folder was configured, resolve folder entry identifier, either using
            // the configured deleted items folder name or, using store display name and configured deleted items folder name
            using (BatchFiling.Session instance = new Session())
            {
                // The name is first tried as given, then qualified by the default store's display
                // name, e.g. "Archive" becomes "\\Store\Archive".
                string deletedFolderEntryId = instance.GetFolderEntryId(deletedFolderName);
                if (deletedFolderEntryId == null)
                {
                    using (DisposableComObject<Interop.Store> defaultStore = new DisposableComObject<Interop.Store>(session.DefaultStore))
                    {
                        string defaultStoreDisplayName = defaultStore.Value.DisplayName;
                        string fullyQualifiedFolderName = String.Format(CultureInfo.InvariantCulture, "\\\\{0}\\{1}", defaultStoreDisplayName, deletedFolderName);
                        deletedFolderEntryId = instance.GetFolderEntryId(fullyQualifiedFolderName);
                    }
                }

                // Stays null if neither lookup resolves; RowFiler's constructor rejects a null
                // folder.
                Interop.Folder deletedItemsFolder = null;
                if (deletedFolderEntryId != null)
                {
                    deletedItemsFolder = (Interop.Folder)session.GetFolderFromID(deletedFolderEntryId);
                }

                return deletedItemsFolder;
            }
        }

        // assumes method is called within outlook thread context
        public static EnterpriseVault.ISettings BuildEnterpriseVaultSettings(Interop.Folder folder)
        {
            using (DisposableComObject<Interop.NameSpace> session = new DisposableComObject<Interop.NameSpace>(folder.Session))
            {
                return new EnterpriseVault.Settings(session.Value);
            }
        }

        // assumes method is called within outlook thread context
        private static Interop.Folder BuildDefaultDeletedItemsFolder(Interop.NameSpace session)
        {
            // a default deleted items folder was configured, resolve default deleted items folder
            return (Interop.Folder)session.GetDefaultFolder(Interop.OlDefaultFolders.olFolderDeletedItems);
        }
    }
}
