// Stands in for Outlook's folders (Microsoft.Office.Interop.Outlook.MAPIFolder, Folder, Folders and
// Items): a tree of folders per store, each holding its items in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    public interface MAPIFolder
    {
        string Name { get; set; }

        string FolderPath { get; }

        string FullFolderPath { get; }

        string EntryID { get; }

        string StoreID { get; }

        Store Store { get; }

        object Parent { get; }

        OlItemType DefaultItemType { get; }

        Folders Folders { get; }

        Items Items { get; }

        PropertyAccessor PropertyAccessor { get; }

        NameSpace Session { get; }

        void Display();

        Table GetTable(object Filter = null, object TableContents = null);
    }

    public interface Folder : MAPIFolder
    {
    }

    public interface _Folders : IEnumerable
    {
        int Count { get; }

        MAPIFolder this[object Index] { get; }

        MAPIFolder Add(string Name, object Type);
    }

    public interface Folders : _Folders
    {
    }

    public interface _Items : IEnumerable
    {
        int Count { get; }

        object this[object Index] { get; }

        object Add(object Type);
    }

    public interface Items : _Items
    {
    }

    public class FolderClass : Folder
    {
        private readonly StoreClass store;

        private readonly FolderClass parent;

        internal FolderClass(StoreClass store, FolderClass parent, string name, OlItemType defaultItemType)
        {
            this.store = store;
            this.parent = parent;
            Name = name;
            DefaultItemType = defaultItemType;
            EntryID = Ids.New();
            FolderList = new FoldersClass(this);
            ItemList = new ItemsClass(this);
            // PR_ACCESS: the owner of a data file may modify (1), read (2), delete (4) and create folders (8),
            // items (16) and associated items (32) in every folder of it.
            PropertyAccessor = new PropertyAccessorClass(new Dictionary<int, (Func<object>, Action<object>)>
            {
                [0x0FF4] = (() => 0x3F, null),
            });
        }

        public PropertyAccessor PropertyAccessor { get; }

        internal StoreClass StoreObject => store;

        internal FoldersClass FolderList { get; }

        internal ItemsClass ItemList { get; }

        public string Name { get; set; }

        /// <summary>"\\Store\Folder\Subfolder", as Outlook writes it.</summary>
        public string FolderPath => parent == null ? "\\\\" + Name : parent.FolderPath + "\\" + Name;

        public string FullFolderPath => FolderPath;

        public string EntryID { get; }

        public string StoreID => store.StoreID;

        public Store Store => store;

        /// <summary>The parent folder; a store's root folder has the session as parent.</summary>
        public object Parent => (object)parent ?? store.Session;

        public OlItemType DefaultItemType { get; }

        public Folders Folders => FolderList;

        public Items Items => ItemList;

        public NameSpace Session => store.Session;

        /// <summary>A table of the folder's items as they are now (no filter is applied).</summary>
        public Table GetTable(object Filter = null, object TableContents = null) => new TableClass(this, ItemList);

        /// <summary>Opens a new explorer window on this folder and makes it the active window.</summary>
        public void Display() => store.Session.Outlook.Explorers.Add(this, 0);

        internal FolderClass FindFolder(string entryId)
        {
            if (string.Equals(EntryID, entryId, StringComparison.OrdinalIgnoreCase))
            {
                return this;
            }
            foreach (FolderClass child in FolderList)
            {
                var found = child.FindFolder(entryId);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        internal OutlookItem FindItem(string entryId)
        {
            foreach (OutlookItem item in ItemList)
            {
                if (string.Equals(item.EntryID, entryId, StringComparison.OrdinalIgnoreCase))
                {
                    return item;
                }
            }
            foreach (FolderClass child in FolderList)
            {
                var found = child.FindItem(entryId);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }

    public class FoldersClass : Folders
    {
        private readonly FolderClass owner;

        private readonly List<FolderClass> folders = new List<FolderClass>();

        internal FoldersClass(FolderClass owner)
        {
            this.owner = owner;
        }

        public int Count => folders.Count;

        /// <summary>By 1-based position or by name.</summary>
        public MAPIFolder this[object Index]
        {
            get
            {
                if (Index is string name)
                {
                    return folders.Find(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase)) ?? throw new COMException("The folder " + name + " could not be found.", unchecked((int)0x8004010F));
                }
                return folders[Convert.ToInt32(Index) - 1];
            }
        }

        /// <summary>Type is an OlDefaultFolders or OlItemType telling what the folder holds; mail by default.</summary>
        public MAPIFolder Add(string Name, object Type)
        {
            if (folders.Exists(f => string.Equals(f.Name, Name, StringComparison.OrdinalIgnoreCase)))
            {
                throw new COMException("A folder named " + Name + " already exists.");
            }
            var itemType = Type is OlItemType t ? t : Type is OlDefaultFolders d && d == OlDefaultFolders.olFolderCalendar ? OlItemType.olAppointmentItem : OlItemType.olMailItem;
            var folder = new FolderClass(owner.StoreObject, owner, Name, itemType);
            folders.Add(folder);
            return folder;
        }

        public IEnumerator GetEnumerator() => folders.GetEnumerator();
    }

    public class ItemsClass : Items
    {
        private readonly FolderClass owner;

        private readonly List<OutlookItem> items = new List<OutlookItem>();

        internal ItemsClass(FolderClass owner)
        {
            this.owner = owner;
        }

        public int Count => items.Count;

        /// <summary>By 1-based position or by subject.</summary>
        public object this[object Index]
        {
            get
            {
                if (Index is string subject)
                {
                    return items.Find(i => i.Subject == subject) ?? throw new COMException("No item with the subject " + subject, unchecked((int)0x8004010F));
                }
                return items[Convert.ToInt32(Index) - 1];
            }
        }

        /// <summary>
        /// A new item kept in this folder once saved. Type is an OlItemType or a message class
        /// (meeting requests and reports are made by message class); the folder's own type by default.
        /// </summary>
        public object Add(object Type)
        {
            var outlook = owner.StoreObject.Session.Outlook;
            if (Type is string messageClass)
            {
                return OutlookItem.Create(messageClass, owner, outlook);
            }
            return OutlookItem.Create(Type is OlItemType t ? t : owner.DefaultItemType, owner, outlook);
        }

        internal bool Contains(OutlookItem item) => items.Contains(item);

        internal void Put(OutlookItem item)
        {
            if (!items.Contains(item))
            {
                items.Add(item);
            }
        }

        internal void Take(OutlookItem item) => items.Remove(item);

        public IEnumerator GetEnumerator() => items.ToArray().GetEnumerator();
    }
}
