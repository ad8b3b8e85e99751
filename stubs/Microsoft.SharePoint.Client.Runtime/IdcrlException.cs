// Stands in for CSOM's IdcrlException (Microsoft.SharePoint.Client.Runtime.dll): thrown when the site
// refuses a SharePointOnlineCredentials sign-in.
using System;

namespace Microsoft.SharePoint.Client
{
    public class IdcrlException : Exception
    {
        public IdcrlException(string message)
            : base(message)
        {
        }
    }
}
