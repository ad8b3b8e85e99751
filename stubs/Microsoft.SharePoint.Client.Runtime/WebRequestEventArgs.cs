// Stands in for CSOM's WebRequestEventArgs and WebRequestExecutor (Microsoft.SharePoint.Client.Runtime.dll):
// the request about to be sent, as handed to ClientRuntimeContext.ExecutingWebRequest handlers.
using System;
using System.Net;

namespace Microsoft.SharePoint.Client
{
    public class WebRequestEventArgs : EventArgs
    {
        public WebRequestEventArgs(WebRequestExecutor executor)
        {
            WebRequestExecutor = executor;
        }

        public WebRequestExecutor WebRequestExecutor { get; }
    }

    public class WebRequestExecutor
    {
        public WebRequestExecutor(HttpWebRequest webRequest)
        {
            WebRequest = webRequest;
        }

        public HttpWebRequest WebRequest { get; }
    }
}
