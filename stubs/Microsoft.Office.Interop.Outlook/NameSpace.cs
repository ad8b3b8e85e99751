// Stands in for Outlook's MAPI session (Microsoft.Office.Interop.Outlook.NameSpace): the signed-in
// user, the stores of the profile, and look-ups of folders, items and address entries by their IDs, and
// message files opened as items.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    public interface _NameSpace
    {
        Recipient CurrentUser { get; }

        Stores Stores { get; }

        Store DefaultStore { get; }

        Folders Folders { get; }

        void Logon(object Profile, object Password, object ShowDialog, object NewSession);

        void AddStore(object Store);

        Recipient CreateRecipient(string RecipientName);

        MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType);

        MAPIFolder GetFolderFromID(string EntryIDFolder, object EntryIDStore = null);

        object GetItemFromID(string EntryIDItem, object EntryIDStore = null);

        AddressEntry GetAddressEntryFromID(string ID);

        object OpenSharedItem(string Path);
    }

    public interface NameSpace : _NameSpace
    {
    }

    public class NameSpaceClass : NameSpace
    {
        private readonly Running outlook;

        private readonly Dictionary<string, AddressEntry> addressEntries = new Dictionary<string, AddressEntry>(StringComparer.OrdinalIgnoreCase);

        private RecipientClass currentUser;

        internal NameSpaceClass(Running outlook)
        {
            this.outlook = outlook;
            StoresList = new StoresClass();
            // Outlook logs on to the profile's default data file.
            AddStore(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Microsoft", "Outlook", "Outlook.pst"));
        }

        internal Running Outlook => outlook;

        internal StoresClass StoresList { get; }

        /// <summary>The profile Logon was given.</summary>
        public string CurrentProfileName { get; private set; } = "Outlook";

        public Recipient CurrentUser => currentUser;

        public Stores Stores => StoresList;

        /// <summary>The top folders of the profile: the root folder of each store.</summary>
        public Folders Folders => new SessionFolders(StoresList);

        public void Logon(object Profile, object Password, object ShowDialog, object NewSession)
        {
            if (Profile is string profile && profile.Length > 0)
            {
                CurrentProfileName = profile;
            }
        }

        /// <summary>The account the profile belongs to; its address is the mailbox owner's.</summary>
        public void SetCurrentUser(string name, string smtpAddress)
        {
            currentUser = new RecipientClass(this, name, smtpAddress, OlMailRecipientType.olTo);
        }

        /// <summary>Opens the data file at the path as a store with Outlook's default folders.</summary>
        public void AddStore(object Store)
        {
            string path = Store as string ?? throw new COMException("A store is added by the path of its data file.");
            foreach (StoreClass open in StoresList)
            {
                if (string.Equals(open.FilePath, path, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
            }
            StoresList.Add(new StoreClass(this, Path.GetFileNameWithoutExtension(path), path));
        }

        public Recipient CreateRecipient(string RecipientName)
        {
            return new RecipientClass(this, RecipientName, RecipientName.Contains("@") ? RecipientName : string.Empty, OlMailRecipientType.olTo);
        }

        /// <summary>The store holding the default folders: the first of the profile.</summary>
        public Store DefaultStore => GetDefaultFolder(OlDefaultFolders.olFolderInbox).Store;

        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType)
        {
            if (StoresList.Count == 0)
            {
                throw new COMException("The profile has no store.", unchecked((int)0x8004010F));
            }
            return StoresList[1].GetDefaultFolder(FolderType);
        }

        public MAPIFolder GetFolderFromID(string EntryIDFolder, object EntryIDStore)
        {
            foreach (StoreClass store in StoresFor(EntryIDStore))
            {
                var folder = store.FindFolder(EntryIDFolder);
                if (folder != null)
                {
                    return folder;
                }
            }
            throw new COMException("The folder could not be found.", unchecked((int)0x8004010F));
        }

        public object GetItemFromID(string EntryIDItem, object EntryIDStore)
        {
            foreach (StoreClass store in StoresFor(EntryIDStore))
            {
                var item = store.FindItem(EntryIDItem);
                if (item != null)
                {
                    return item;
                }
            }
            throw new COMException("The item could not be found.", unchecked((int)0x8004010F));
        }

        /// <summary>Opens an Outlook message file (.msg) as an item in no folder; saving the item writes the file again.</summary>
        public object OpenSharedItem(string Path)
        {
            using (var message = new MsgReader.Outlook.Storage.Message(Path))
            {
                var item = OutlookItem.Create("IPM.Note", null, outlook);
                item.Subject = message.Subject ?? string.Empty;
                item.Body = message.BodyText ?? string.Empty;
                item.HTMLBody = message.BodyHtml ?? string.Empty;
                item.SenderName = message.Sender?.DisplayName ?? string.Empty;
                item.SenderEmailAddress = message.Sender?.Email ?? string.Empty;
                item.To = message.GetEmailRecipients(MsgReader.Outlook.RecipientType.To, false, false);
                item.CC = message.GetEmailRecipients(MsgReader.Outlook.RecipientType.Cc, false, false);
                if (message.SentOn.HasValue)
                {
                    item.Sent = true;
                    item.SentOn = message.SentOn.Value.LocalDateTime;
                }
                item.SharedFile = Path;
                // The comment (PR_COMMENT), which the reader does not give, is read from its stream.
                using (var root = OpenMcdf.RootStorage.OpenRead(Path))
                {
                    if (root.TryOpenStream("__substg1.0_3004001F", out OpenMcdf.CfbStream comment))
                    {
                        using (var reader = new StreamReader(comment, System.Text.Encoding.Unicode))
                        {
                            item.PropertyAccessor.SetProperty(PropertyAccessorClass.ProptagSchema + "0x3004001F", reader.ReadToEnd().TrimEnd('\0'));
                        }
                    }
                }
                return item;
            }
        }

        public AddressEntry GetAddressEntryFromID(string ID)
        {
            if (addressEntries.TryGetValue(ID ?? string.Empty, out AddressEntry entry))
            {
                return entry;
            }
            throw new COMException("The address entry could not be found.", unchecked((int)0x8004010F));
        }

        /// <summary>One address entry per address, as the address book holds one per person.</summary>
        internal AddressEntry AddressEntryFor(string name, string address)
        {
            foreach (var entry in addressEntries.Values)
            {
                if (address.Length > 0 ? string.Equals(entry.Address, address, StringComparison.OrdinalIgnoreCase) : entry.Name == name)
                {
                    return entry;
                }
            }
            var created = new AddressEntryClass(Ids.New(), name, address);
            addressEntries.Add(created.ID, created);
            return created;
        }

        private IEnumerable<StoreClass> StoresFor(object entryIdStore)
        {
            foreach (StoreClass store in StoresList)
            {
                if (!(entryIdStore is string storeId) || storeId.Length == 0 || string.Equals(store.StoreID, storeId, StringComparison.OrdinalIgnoreCase))
                {
                    yield return store;
                }
            }
        }
    }

    /// <summary>The session's folders: one root folder per store; stores are added through AddStore.</summary>
    internal class SessionFolders : Folders
    {
        private readonly StoresClass stores;

        internal SessionFolders(StoresClass stores)
        {
            this.stores = stores;
        }

        public int Count => stores.Count;

        /// <summary>By 1-based position or by name.</summary>
        public MAPIFolder this[object Index] => Index is string name
            ? Roots().Find(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase)) ?? throw new COMException("The folder " + name + " could not be found.", unchecked((int)0x8004010F))
            : Roots()[Convert.ToInt32(Index) - 1];

        public MAPIFolder Add(string Name, object Type)
        {
            throw new COMException("A top folder is a store: open its data file with AddStore.");
        }

        public System.Collections.IEnumerator GetEnumerator() => Roots().GetEnumerator();

        private List<MAPIFolder> Roots()
        {
            var roots = new List<MAPIFolder>();
            foreach (StoreClass store in stores)
            {
                roots.Add(store.Root);
            }
            return roots;
        }
    }

    /// <summary>MAPI entry IDs: hex strings unique within the running Outlook.</summary>
    internal static class Ids
    {
        internal static string New() => "00000000" + Guid.NewGuid().ToString("N").ToUpperInvariant();
    }
}
