// Stands in for Microsoft.Exchange.WebServices (the EWS Managed API): ids, views, property sets,
// folders, items and their results.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public abstract class ServiceId
    {
        protected ServiceId(string uniqueId)
        {
            UniqueId = uniqueId;
        }

        public string UniqueId { get; }

        public override string ToString()
        {
            return UniqueId;
        }
    }

    public enum WellKnownFolderName
    {
        PublicFoldersRoot
    }

    public sealed class FolderId : ServiceId
    {
        public FolderId(string uniqueId)
            : base(uniqueId)
        {
        }

        /// <summary>
        /// The server resolves a well-known folder from its name.
        /// </summary>
        public FolderId(WellKnownFolderName folderName)
            : base(folderName.ToString())
        {
        }
    }

    public sealed class ItemId : ServiceId
    {
        public ItemId(string uniqueId)
            : base(uniqueId)
        {
        }

        public static implicit operator ItemId(string uniqueId)
        {
            return new ItemId(uniqueId);
        }
    }

    public enum IdFormat
    {
        EwsLegacyId,
        EwsId,
        EntryId,
        HexEntryId,
        StoreId,
        OwaId
    }

    public abstract class AlternateIdBase
    {
        public IdFormat Format { get; set; }
    }

    public class AlternateId : AlternateIdBase
    {
        public string UniqueId { get; set; }

        public string Mailbox { get; set; }
    }

    public class PropertyDefinitionBase
    {
        internal PropertyDefinitionBase(string name)
        {
            Name = name;
        }

        internal string Name { get; }
    }

    public static class FolderSchema
    {
        public static readonly PropertyDefinitionBase DisplayName = new PropertyDefinitionBase("DisplayName");
    }

    public static class ItemSchema
    {
        public static readonly PropertyDefinitionBase MimeContent = new PropertyDefinitionBase("MimeContent");
        public static readonly PropertyDefinitionBase DateTimeSent = new PropertyDefinitionBase("DateTimeSent");
        public static readonly PropertyDefinitionBase Subject = new PropertyDefinitionBase("Subject");
    }

    public enum BasePropertySet
    {
        IdOnly,
        FirstClassProperties
    }

    public sealed class PropertySet
    {
        private readonly List<PropertyDefinitionBase> additional = new List<PropertyDefinitionBase>();

        public PropertySet(BasePropertySet basePropertySet)
        {
            BasePropertySet = basePropertySet;
        }

        public PropertySet(params PropertyDefinitionBase[] additionalProperties)
            : this(BasePropertySet.IdOnly)
        {
            additional.AddRange(additionalProperties);
        }

        public BasePropertySet BasePropertySet { get; }

        public void Add(PropertyDefinitionBase property)
        {
            additional.Add(property);
        }
    }

    public enum FolderTraversal
    {
        Shallow,
        Deep,
        SoftDeleted
    }

    public abstract class ViewBase
    {
        public PropertySet PropertySet { get; set; }
    }

    public sealed class FolderView : ViewBase
    {
        public FolderView(int pageSize)
        {
            PageSize = pageSize;
        }

        public int PageSize { get; }

        public FolderTraversal Traversal { get; set; }
    }

    public sealed class ItemView : ViewBase
    {
        public ItemView(int pageSize, int offset)
        {
            PageSize = pageSize;
            Offset = offset;
        }

        public int PageSize { get; }

        public int Offset { get; }
    }

    public sealed class FindItemsResults<TItem> : IEnumerable<TItem>
        where TItem : Item
    {
        internal FindItemsResults(IList<TItem> items, bool moreAvailable, int? nextPageOffset)
        {
            Items = new Collection<TItem>(items);
            MoreAvailable = moreAvailable;
            NextPageOffset = nextPageOffset;
        }

        public Collection<TItem> Items { get; }

        public bool MoreAvailable { get; }

        public int? NextPageOffset { get; }

        public IEnumerator<TItem> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public sealed class FindFoldersResults : IEnumerable<Folder>
    {
        internal FindFoldersResults(IList<Folder> folders)
        {
            Folders = new Collection<Folder>(folders);
        }

        public Collection<Folder> Folders { get; }

        public IEnumerator<Folder> GetEnumerator()
        {
            return Folders.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class Folder
    {
        internal Folder(ExchangeService service, JObject json)
        {
            Service = service;
            Id = new FolderId((string)json["id"]);
            DisplayName = (string)json["displayName"];
        }

        public ExchangeService Service { get; }

        public FolderId Id { get; }

        public string DisplayName { get; }

        public static Folder Bind(ExchangeService service, FolderId id)
        {
            return new Folder(service, service.Call(new JObject { ["op"] = "GetFolder", ["folderId"] = id.UniqueId }));
        }
    }

    public sealed class MimeContent
    {
        internal MimeContent(byte[] content)
        {
            Content = content;
        }

        public byte[] Content { get; }
    }

    public class Item
    {
        internal Item(ExchangeService service, JObject json)
        {
            Service = service;
            if (json != null)
            {
                Id = new ItemId((string)json["id"]);
                Subject = (string)json["subject"];
                DateTimeSent = (DateTime?)json["dateTimeSent"] ?? DateTime.MinValue;
                if (json["mime"] != null)
                {
                    MimeContent = new MimeContent(Convert.FromBase64String((string)json["mime"]));
                }
            }
        }

        public ExchangeService Service { get; }

        public ItemId Id { get; private set; }

        public string Subject { get; set; }

        public DateTime DateTimeSent { get; }

        public MimeContent MimeContent { get; }

        public static Item Bind(ExchangeService service, ItemId id, PropertySet propertySet)
        {
            return new EmailMessage(service, service.Call(new JObject { ["op"] = "GetItem", ["itemId"] = id.UniqueId }));
        }

        internal void Assign(ItemId id)
        {
            Id = id;
        }
    }

    public sealed class EmailAddress
    {
        public EmailAddress(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public sealed class EmailAddressCollection : Collection<EmailAddress>
    {
        public EmailAddress Add(string smtpAddress)
        {
            var address = new EmailAddress(smtpAddress);
            Add(address);
            return address;
        }
    }

    public sealed class MessageBody
    {
        public MessageBody(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }

    public class EmailMessage : Item
    {
        public EmailMessage(ExchangeService service)
            : base(service, null)
        {
        }

        internal EmailMessage(ExchangeService service, JObject json)
            : base(service, json)
        {
            DisplayTo = (string)json["displayTo"];
            Sender = new EmailAddress((string)json["sender"]);
        }

        public string DisplayTo { get; }

        public EmailAddress Sender { get; }

        public EmailAddressCollection ToRecipients { get; } = new EmailAddressCollection();

        public MessageBody Body { get; set; }

        public static EmailMessage Bind(ExchangeService service, ItemId id)
        {
            return (EmailMessage)Item.Bind(service, id, new PropertySet(BasePropertySet.FirstClassProperties));
        }

        public void Send()
        {
            JObject reply = Service.Call(new JObject
            {
                ["op"] = "SendItem",
                ["to"] = new JArray(ToRecipients.Select(r => r.Name)),
                ["subject"] = Subject,
                ["body"] = Body?.Text ?? string.Empty,
            });
            Assign(new ItemId((string)reply["id"]));
        }
    }
}
