// Stands in for Outlook's stores (Microsoft.Office.Interop.Outlook.Stores and Store): the data files of
// the profile, each with a root folder holding Outlook's default folders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    public interface _Stores : IEnumerable
    {
        int Count { get; }

        Store this[object Index] { get; }
    }

    public interface Stores : _Stores
    {
    }

    public interface _Store
    {
        string DisplayName { get; }

        string StoreID { get; }

        string FilePath { get; }

        OlExchangeStoreType ExchangeStoreType { get; }

        MAPIFolder GetRootFolder();

        MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType);
    }

    public interface Store : _Store
    {
    }

    public class StoresClass : Stores
    {
        private readonly List<StoreClass> stores = new List<StoreClass>();

        public int Count => stores.Count;

        /// <summary>By 1-based position or by display name.</summary>
        public Store this[object Index]
        {
            get
            {
                if (Index is string name)
                {
                    return stores.Find(s => string.Equals(s.DisplayName, name, StringComparison.OrdinalIgnoreCase)) ?? throw new COMException("No store named " + name);
                }
                return stores[Convert.ToInt32(Index) - 1];
            }
        }

        internal void Add(StoreClass store) => stores.Add(store);

        public IEnumerator GetEnumerator() => stores.GetEnumerator();
    }

    public class StoreClass : Store
    {
        private static readonly (OlDefaultFolders type, string name, OlItemType items)[] DefaultFolders =
        {
            (OlDefaultFolders.olFolderDeletedItems, "Deleted Items", OlItemType.olMailItem),
            (OlDefaultFolders.olFolderInbox, "Inbox", OlItemType.olMailItem),
            (OlDefaultFolders.olFolderOutbox, "Outbox", OlItemType.olMailItem),
            (OlDefaultFolders.olFolderSentMail, "Sent Items", OlItemType.olMailItem),
            (OlDefaultFolders.olFolderDrafts, "Drafts", OlItemType.olMailItem),
            (OlDefaultFolders.olFolderJunk, "Junk Email", OlItemType.olMailItem),
            (OlDefaultFolders.olFolderCalendar, "Calendar", OlItemType.olAppointmentItem),
        };

        private readonly Dictionary<OlDefaultFolders, FolderClass> defaults = new Dictionary<OlDefaultFolders, FolderClass>();

        internal StoreClass(NameSpaceClass session, string displayName, string filePath)
        {
            Session = session;
            DisplayName = displayName;
            FilePath = filePath;
            StoreID = Ids.New();
            Root = new FolderClass(this, null, displayName, OlItemType.olMailItem);
            foreach (var folder in DefaultFolders)
            {
                defaults.Add(folder.type, (FolderClass)Root.Folders.Add(folder.name, folder.items));
            }
        }

        internal NameSpaceClass Session { get; }

        internal FolderClass Root { get; }

        public string DisplayName { get; }

        public string StoreID { get; }

        public string FilePath { get; }

        /// <summary>A data file opened by path is no Exchange store.</summary>
        public OlExchangeStoreType ExchangeStoreType => OlExchangeStoreType.olNotExchange;

        public MAPIFolder GetRootFolder() => Root;

        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType)
        {
            if (defaults.TryGetValue(FolderType, out FolderClass folder))
            {
                return folder;
            }
            throw new COMException("The store has no such default folder.", unchecked((int)0x8004010F));
        }

        internal FolderClass FindFolder(string entryId) => Root.FindFolder(entryId);

        internal OutlookItem FindItem(string entryId) => Root.FindItem(entryId);
    }
}
