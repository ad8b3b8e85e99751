// Stands in for CSOM's DesignPackage and DesignPackageInfo (Microsoft.SharePoint.Client.Publishing.dll):
// installs a solution package from the site collection's Solution Gallery and applies it, through
// "_api/Microsoft.SharePoint.Publishing.DesignPackage".
using System;
using Newtonsoft.Json.Linq;

namespace Microsoft.SharePoint.Client.Publishing
{
    public sealed class DesignPackageInfo
    {
        public Guid PackageGuid { get; set; }

        public int MajorVersion { get; set; }

        public int MinorVersion { get; set; }

        public string PackageName { get; set; }
    }

    public static class DesignPackage
    {
        /// <summary>Queues installing the package stored at the server-relative path.</summary>
        public static void Install(ClientRuntimeContext context, Site site, DesignPackageInfo info, string path)
        {
            context.Load(new Call(context, "Install", new JObject { ["info"] = Json(info), ["path"] = path }));
        }

        /// <summary>Queues applying an installed package, which offers its site template.</summary>
        public static void Apply(ClientRuntimeContext context, Site site, DesignPackageInfo info)
        {
            context.Load(new Call(context, "Apply", new JObject { ["info"] = Json(info) }));
        }

        private static JObject Json(DesignPackageInfo info)
        {
            return new JObject { ["PackageGuid"] = info.PackageGuid, ["MajorVersion"] = info.MajorVersion, ["MinorVersion"] = info.MinorVersion, ["PackageName"] = info.PackageName };
        }

        private sealed class Call : ClientObject
        {
            private readonly string method;
            private readonly JObject body;

            public Call(ClientRuntimeContext context, string method, JObject body)
                : base(context)
            {
                this.method = method;
                this.body = body;
            }

            internal override void Retrieve()
            {
                Context.Request("POST", "Microsoft.SharePoint.Publishing.DesignPackage." + method, body);
            }
        }
    }
}
