// Stands in for CSOM's List, ListCollection and ListItem (Microsoft.SharePoint.Client.dll): the lists of
// a site and their items, read through "_api/web/lists".
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Microsoft.SharePoint.Client
{
    public sealed class ListCollection : ClientObjectCollection<List>
    {
        internal ListCollection(ClientRuntimeContext context)
            : base(context)
        {
        }

        public List GetByTitle(string title) => new List(Context, title);

        internal override void Retrieve()
        {
            Items.Clear();
            foreach (JToken list in Context.Request("GET", "web/lists", null)["d"]["results"])
            {
                Items.Add(new List(Context, (Guid)list["Id"], (string)list["Title"]));
            }
        }
    }

    public sealed class List : ClientObject
    {
        internal List(ClientRuntimeContext context, Guid id, string title)
            : base(context)
        {
            Id = id;
            Title = title;
        }

        /// <summary>A list found by its title; its id is read when it is loaded.</summary>
        internal List(ClientRuntimeContext context, string title)
            : this(context, Guid.Empty, title)
        {
        }

        public Guid Id { get; private set; }

        public string Title { get; }

        internal string Call => Id == Guid.Empty ? "web/lists/getbytitle('" + Title.Replace("'", "''") + "')" : "web/lists(guid'" + Id + "')";

        private Folder rootFolder;

        public Folder RootFolder => rootFolder ?? (rootFolder = new Folder(Context, Call + "/RootFolder"));

        internal override void Retrieve()
        {
            Id = (Guid)Context.Request("GET", Call, null)["d"]["Id"];
        }

        public ChangeCollection GetChanges(ChangeQuery query) => new ChangeCollection(Context, this, query);

        public ListItem GetItemById(int id) => new ListItem(Context, this, id);
    }

    public sealed class ListItem : ClientObject
    {
        private readonly List list;
        private readonly int id;

        internal ListItem(ClientRuntimeContext context, List list, int id)
            : base(context)
        {
            this.list = list;
            this.id = id;
        }

        /// <summary>The item's columns by internal name; empty until the item is loaded.</summary>
        public Dictionary<string, object> FieldValues { get; } = new Dictionary<string, object>();

        internal override void Retrieve()
        {
            FieldValues.Clear();
            foreach (JProperty field in ((JObject)Context.Request("GET", list.Call + "/items(" + id + ")", null)["d"]).Properties())
            {
                if (field.Name != "__metadata")
                {
                    FieldValues[field.Name] = (field.Value as JValue)?.Value;
                }
            }
        }
    }
}
