// Stands in for CSOM's Site (Microsoft.SharePoint.Client.dll): the site collection of a ClientContext,
// and ClientAction, a change queued on the context that its next ExecuteQuery sends.
using System;

namespace Microsoft.SharePoint.Client
{
    public sealed class Site : ClientObject
    {
        internal Site(ClientRuntimeContext context)
            : base(context)
        {
        }
    }

    internal sealed class ClientAction : ClientObject
    {
        private readonly Action send;

        private ClientAction(ClientRuntimeContext context, Action send)
            : base(context)
        {
            this.send = send;
        }

        internal static void Queue(ClientRuntimeContext context, Action send)
        {
            context.Load(new ClientAction(context, send));
        }

        internal override void Retrieve()
        {
            send();
        }
    }
}
