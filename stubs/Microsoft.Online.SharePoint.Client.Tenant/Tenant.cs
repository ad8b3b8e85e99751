// Stands in for CSOM's tenant administration (Microsoft.Online.SharePoint.Client.Tenant.dll): Tenant, on a
// context of the tenant admin site, makes site collections ("_api/SPSiteManager") and lists them
// ("_api/Microsoft.Online.SharePoint.TenantAdministration.Tenant").
using Microsoft.SharePoint.Client;
using Newtonsoft.Json.Linq;

namespace Microsoft.Online.SharePoint.TenantAdministration
{
    public sealed class Tenant : ClientObject
    {
        public Tenant(ClientRuntimeContext context)
            : base(context)
        {
        }

        /// <summary>Queues the making of the site collection; the operation tells when it is ready.</summary>
        public SpoOperation CreateSite(SiteCreationProperties siteCreationProperties)
        {
            var operation = new SpoOperation(Context, siteCreationProperties);
            Context.Load(operation);
            return operation;
        }

        public SPOSitePropertiesEnumerable GetSitePropertiesFromSharePoint(string startIndex, bool includeDetail)
        {
            return new SPOSitePropertiesEnumerable(Context, startIndex, includeDetail);
        }
    }

    public sealed class SiteCreationProperties
    {
        public string Url { get; set; }

        public string Owner { get; set; }

        public string Template { get; set; }

        public string Title { get; set; }

        public long StorageMaximumLevel { get; set; }

        public long StorageWarningLevel { get; set; }

        public int TimeZoneId { get; set; }
    }

    public sealed class SpoOperation : ClientObject
    {
        private SiteCreationProperties creation;
        private readonly string url;

        internal SpoOperation(ClientRuntimeContext context, SiteCreationProperties creation)
            : base(context)
        {
            this.creation = creation;
            this.url = creation.Url;
        }

        public bool IsComplete { get; private set; }

        /// <summary>The first run sends the queued creation; every run reads whether the site is ready.</summary>
        internal override void Retrieve()
        {
            JToken site;
            if (creation != null)
            {
                var request = new JObject
                {
                    ["Title"] = creation.Title,
                    ["Url"] = creation.Url,
                    ["Owner"] = creation.Owner,
                    ["WebTemplate"] = creation.Template,
                    ["TimeZoneId"] = creation.TimeZoneId,
                    ["StorageMaximumLevel"] = creation.StorageMaximumLevel,
                    ["StorageWarningLevel"] = creation.StorageWarningLevel,
                };
                creation = null;
                site = Context.Request("POST", "SPSiteManager/create", new JObject { ["request"] = request })["d"];
            }
            else
            {
                site = Context.Request("GET", "SPSiteManager/status?url='" + System.Uri.EscapeDataString(url.Replace("'", "''")) + "'", null)["d"];
            }

            // SiteStatus 2 is "ready".
            IsComplete = (int)site["SiteStatus"] == 2;
        }
    }

    public sealed class SiteProperties : ClientObject
    {
        internal SiteProperties(ClientRuntimeContext context, string title, string url)
            : base(context)
        {
            Title = title;
            Url = url;
        }

        public string Title { get; }

        public string Url { get; }
    }

    public sealed class SPOSitePropertiesEnumerable : ClientObjectCollection<SiteProperties>
    {
        private readonly string startIndex;
        private readonly bool includeDetail;

        internal SPOSitePropertiesEnumerable(ClientRuntimeContext context, string startIndex, bool includeDetail)
            : base(context)
        {
            this.startIndex = startIndex;
            this.includeDetail = includeDetail;
        }

        /// <summary>Where the next page starts; null when this page is the last.</summary>
        public string NextStartIndexFromSharePoint { get; private set; }

        internal override void Retrieve()
        {
            var filter = new JObject { ["speFilter"] = new JObject { ["StartIndex"] = startIndex, ["IncludeDetail"] = includeDetail } };
            Items.Clear();
            JToken page = Context.Request("POST", "Microsoft.Online.SharePoint.TenantAdministration.Tenant/GetSitePropertiesFromSharePointByFilters", filter)["d"];
            foreach (JToken site in page["results"])
            {
                Items.Add(new SiteProperties(Context, (string)site["Title"], (string)site["Url"]));
            }

            NextStartIndexFromSharePoint = (string)page["NextStartIndexFromSharePoint"];
        }
    }
}
