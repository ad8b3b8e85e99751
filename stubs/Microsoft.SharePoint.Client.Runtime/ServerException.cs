// Stands in for CSOM's ServerException (Microsoft.SharePoint.Client.Runtime.dll): the site refused a
// request of ExecuteQuery with an error of its own.
using System;

namespace Microsoft.SharePoint.Client
{
    public class ServerException : Exception
    {
        public ServerException(string message)
            : base(message)
        {
        }
    }
}
