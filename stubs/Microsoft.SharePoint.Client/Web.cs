// Stands in for CSOM's Web (Microsoft.SharePoint.Client.dll): the site of a ClientContext.
namespace Microsoft.SharePoint.Client
{
    public sealed class Web : ClientObject
    {
        private ListCollection lists;

        internal Web(ClientRuntimeContext context)
            : base(context)
        {
        }

        public ListCollection Lists => lists ?? (lists = new ListCollection(Context));

        private WebCollection webs;
        private GroupCollection siteGroups;

        public string Title { get; private set; }

        public WebCollection Webs => webs ?? (webs = new WebCollection(Context));

        public GroupCollection SiteGroups => siteGroups ?? (siteGroups = new GroupCollection(Context));

        /// <summary>Finds the user by logon name, adding them to the site's users when they are new.</summary>
        public User EnsureUser(string logonName)
        {
            var user = new User(Context, logonName);
            Context.Load(user);
            return user;
        }

        public WebTemplateCollection GetAvailableWebTemplates(uint lcid, bool doIncludeCrossLanguage)
        {
            return new WebTemplateCollection(Context, "web/GetAvailableWebTemplates(lcid=" + lcid + ",doincludecrosslanguage=" + (doIncludeCrossLanguage ? "true" : "false") + ")");
        }

        /// <summary>Reads the title and the site groups.</summary>
        internal override void Retrieve()
        {
            Title = (string)Context.Request("GET", "web/title", null)["d"]["Title"];
            SiteGroups.Retrieve();
        }
    }
}
