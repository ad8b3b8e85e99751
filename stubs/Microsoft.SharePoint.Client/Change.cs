// Stands in for CSOM's change log types (Microsoft.SharePoint.Client.dll): ChangeQuery, ChangeToken and
// the changes List.GetChanges returns, read through "_api/web/lists(...)/getchanges".
using System;
using Newtonsoft.Json.Linq;

namespace Microsoft.SharePoint.Client
{
    public enum ChangeType
    {
        NoChange = 0,
        Add = 1,
        Update = 2,
        DeleteObject = 3,
    }

    public sealed class ChangeToken
    {
        public string StringValue { get; set; }
    }

    public sealed class ChangeQuery
    {
        public ChangeQuery(bool allChangeObjectTypes, bool allChangeTypes)
        {
            Item = allChangeObjectTypes;
            Add = allChangeTypes;
            Update = allChangeTypes;
        }

        public bool Item { get; set; }

        public bool Add { get; set; }

        public bool Update { get; set; }

        public ChangeToken ChangeTokenStart { get; set; }
    }

    public class Change : ClientObject
    {
        internal Change(ClientRuntimeContext context, ChangeType changeType)
            : base(context)
        {
            ChangeType = changeType;
        }

        public ChangeType ChangeType { get; }
    }

    public sealed class ChangeItem : Change
    {
        internal ChangeItem(ClientRuntimeContext context, ChangeType changeType, int itemId)
            : base(context, changeType)
        {
            ItemId = itemId;
        }

        public int ItemId { get; }
    }

    public sealed class ChangeList : Change
    {
        internal ChangeList(ClientRuntimeContext context, ChangeType changeType, string title)
            : base(context, changeType)
        {
            Title = title;
        }

        public string Title { get; }
    }

    public sealed class ChangeCollection : ClientObjectCollection<Change>
    {
        private readonly List list;
        private readonly ChangeQuery query;

        internal ChangeCollection(ClientRuntimeContext context, List list, ChangeQuery query)
            : base(context)
        {
            this.list = list;
            this.query = query;
        }

        internal override void Retrieve()
        {
            var body = new JObject
            {
                ["query"] = new JObject
                {
                    ["__metadata"] = new JObject { ["type"] = "SP.ChangeQuery" },
                    ["Item"] = query.Item,
                    ["Add"] = query.Add,
                    ["Update"] = query.Update,
                },
            };
            if (query.ChangeTokenStart != null)
            {
                body["query"]["ChangeTokenStart"] = new JObject { ["__metadata"] = new JObject { ["type"] = "SP.ChangeToken" }, ["StringValue"] = query.ChangeTokenStart.StringValue };
            }

            Items.Clear();
            foreach (JToken change in Context.Request("POST", list.Call + "/getchanges", body)["d"]["results"])
            {
                var changeType = (ChangeType)(int)change["ChangeType"];
                string type = (string)change["__metadata"]["type"];
                if (type == "SP.ChangeItem")
                {
                    Items.Add(new ChangeItem(Context, changeType, (int)change["ItemId"]));
                }
                else if (type == "SP.ChangeList")
                {
                    Items.Add(new ChangeList(Context, changeType, (string)change["Title"]));
                }
            }
        }
    }
}
