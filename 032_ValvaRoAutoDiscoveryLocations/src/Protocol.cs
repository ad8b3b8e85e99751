/*
 * Lists the location protocols as enum members, each tagged with a Description text.
 */
using System.ComponentModel;

namespace ValvaRo.AutoDiscoveryLocations
{
    public enum Protocol
    {
        [Description("ViewPoint")]
        ViewPoint,
        [Description("Teams")]
        Teams,
        [Description("Synergy")]
        Synergy,
        [Description("SharePoint")]
        SharePoint,
        [Description("Procore")]
        Procore,
        [Description("FileSystem")]
        FileSystem,
        [Description("Quatator")]
        Quatator,
        [Description("Huddle")]
        Huddle,
        [Description("OneDrive")]
        OneDrive,
        /// <summary>
        /// SharePointV2 has the same Description as SharePoint, so that text alone cannot tell the
        /// two apart.
        /// </summary>
        [Description("SharePoint")]
        SharePointV2,
        [Description("CyredorPDE")]
        CyredorPDE,
        [Description("Projectwise")]
        Projectwise
    }
}
