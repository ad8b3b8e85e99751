// Stands in for CSOM's Group, GroupCollection, User and UserCollection (Microsoft.SharePoint.Client.dll):
// the site groups and their members, through "_api/web/sitegroups" and "_api/web/ensureuser".
using System;
using Newtonsoft.Json.Linq;

namespace Microsoft.SharePoint.Client
{
    public sealed class GroupCollection : ClientObjectCollection<Group>
    {
        internal GroupCollection(ClientRuntimeContext context)
            : base(context)
        {
        }

        public Group GetByName(string name) => new Group(Context, name);

        internal override void Retrieve()
        {
            Items.Clear();
            foreach (JToken group in Context.Request("GET", "web/sitegroups", null)["d"]["results"])
            {
                Items.Add(new Group(Context, (string)group["Title"]));
            }
        }
    }

    public sealed class Group : ClientObject
    {
        private UserCollection users;

        internal Group(ClientRuntimeContext context, string title)
            : base(context)
        {
            Title = title;
        }

        public string Title { get; }

        public UserCollection Users => users ?? (users = new UserCollection(Context, "web/sitegroups/getbyname('" + Title.Replace("'", "''") + "')/users"));
    }

    public sealed class UserCollection : ClientObjectCollection<User>
    {
        private readonly string call;

        internal UserCollection(ClientRuntimeContext context, string call)
            : base(context)
        {
            this.call = call;
        }

        /// <summary>Queues adding a user of the site to the group.</summary>
        public void AddUser(User user)
        {
            ClientAction.Queue(Context, () => Context.Request("POST", call, new JObject { ["__metadata"] = new JObject { ["type"] = "SP.User" }, ["LoginName"] = user.LoginName }));
        }

        /// <summary>Queues taking the user out of the group.</summary>
        public void RemoveByLoginName(string loginName)
        {
            ClientAction.Queue(Context, () => Context.Request("POST", call + "/removebyloginname(@v)?@v='" + Uri.EscapeDataString(loginName.Replace("'", "''")) + "'", new JObject()));
        }

        internal override void Retrieve()
        {
            Items.Clear();
            foreach (JToken user in Context.Request("GET", call, null)["d"]["results"])
            {
                Items.Add(new User(Context, (string)user["Title"], (string)user["LoginName"]));
            }
        }
    }

    public sealed class User : ClientObject
    {
        private readonly string logonName;

        /// <summary>A user to be ensured on the site by logon name; read when the context runs its query.</summary>
        internal User(ClientRuntimeContext context, string logonName)
            : base(context)
        {
            this.logonName = logonName;
        }

        internal User(ClientRuntimeContext context, string title, string loginName)
            : base(context)
        {
            Title = title;
            LoginName = loginName;
        }

        public string Title { get; private set; }

        public string LoginName { get; private set; }

        internal override void Retrieve()
        {
            if (logonName != null)
            {
                JToken user = Context.Request("POST", "web/ensureuser", new JObject { ["logonName"] = logonName })["d"];
                Title = (string)user["Title"];
                LoginName = (string)user["LoginName"];
            }
        }
    }
}
