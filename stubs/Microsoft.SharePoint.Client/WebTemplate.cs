// Stands in for CSOM's WebTemplate, WebCollection and WebCreationInformation (Microsoft.SharePoint.Client.dll):
// the templates a site offers and the making of subsites, through "_api/web".
using Newtonsoft.Json.Linq;

namespace Microsoft.SharePoint.Client
{
    public sealed class WebTemplate : ClientObject
    {
        internal WebTemplate(ClientRuntimeContext context, string name)
            : base(context)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public sealed class WebTemplateCollection : ClientObjectCollection<WebTemplate>
    {
        private readonly string call;

        internal WebTemplateCollection(ClientRuntimeContext context, string call)
            : base(context)
        {
            this.call = call;
        }

        internal override void Retrieve()
        {
            Items.Clear();
            foreach (JToken template in Context.Request("GET", call, null)["d"]["results"])
            {
                Items.Add(new WebTemplate(Context, (string)template["Name"]));
            }
        }
    }

    public sealed class WebCreationInformation
    {
        public string Title { get; set; }

        public string Url { get; set; }

        public string Description { get; set; }

        public string WebTemplate { get; set; }
    }

    public sealed class WebCollection : ClientObjectCollection<Web>
    {
        internal WebCollection(ClientRuntimeContext context)
            : base(context)
        {
        }

        /// <summary>Queues the making of a subsite below the context's site.</summary>
        public void Add(WebCreationInformation parameters)
        {
            var body = new JObject
            {
                ["parameters"] = new JObject
                {
                    ["__metadata"] = new JObject { ["type"] = "SP.WebCreationInformation" },
                    ["Title"] = parameters.Title,
                    ["Url"] = parameters.Url,
                    ["Description"] = parameters.Description,
                    ["WebTemplate"] = parameters.WebTemplate,
                    ["Language"] = 1033,
                    ["UseSamePermissionsAsParentSite"] = true,
                },
            };
            ClientAction.Queue(Context, () => Context.Request("POST", "web/webs/add", body));
        }
    }
}
