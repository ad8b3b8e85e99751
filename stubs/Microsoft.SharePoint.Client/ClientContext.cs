// Stands in for CSOM's ClientContext (Microsoft.SharePoint.Client.dll): the context of one SharePoint site.
namespace Microsoft.SharePoint.Client
{
    public class ClientContext : ClientRuntimeContext
    {
        public ClientContext(string webFullUrl)
            : base(webFullUrl)
        {
        }

        public ClientContext(System.Uri webFullUrl)
            : this(webFullUrl?.AbsoluteUri)
        {
        }

        private Web web;

        public Web Web => web ?? (web = new Web(this));

        private Site site;

        public Site Site => site ?? (site = new Site(this));
    }
}
