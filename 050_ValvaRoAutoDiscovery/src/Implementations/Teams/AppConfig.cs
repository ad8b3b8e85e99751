/*
 * Supplies the sign-in settings for Teams access: an authority built from an instance template and
 * a tenant, a client ID, and two fixed permission scope lists, the second adding chat read access.
 */
using System.Globalization;

namespace ValvaRo.AutoDiscovery.Implementations.Teams
{ 
    internal class AppConfig
    {
        public string Instance { get; set; } = "https://login.microsoftonline.com/{0}";
        public string TenantId { get; set; } = "common";
        public string ClientId { get; } = "00000000-0000-0000-0000-000000000000";

        public string Authority
        {
            get
            {
                // Fills the {0} placeholder in Instance with TenantId using invariant culture, so
                // with the defaults the authority ends in /common.
                return string.Format(CultureInfo.InvariantCulture, Instance, TenantId);
            }
        }

        public string[] Scopes
        {
            get
            {
                // Each read returns a new array, so a caller that changes it does not affect later
                // reads.
                return new string[] { "User.Read.All", "Group.Read.All", "Files.ReadWrite.All" };
            }
        }

        public string[] TeamsChatsFilingTestScopes
        {
            get
            {
                return new string[] { "User.Read.All", "Group.Read.All", "Files.ReadWrite.All", "Chat.Read" };
            }
        }
    }
}
