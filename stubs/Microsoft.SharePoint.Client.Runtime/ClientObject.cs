// Stands in for CSOM's ClientObject and ClientObjectCollection (Microsoft.SharePoint.Client.Runtime.dll):
// an object of the site whose state is read when the context that loaded it runs ExecuteQuery.
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Microsoft.SharePoint.Client")]
[assembly: InternalsVisibleTo("Microsoft.SharePoint.Client.Publishing")]
[assembly: InternalsVisibleTo("Microsoft.Online.SharePoint.Client.Tenant")]

namespace Microsoft.SharePoint.Client
{
    public class ClientObject
    {
        protected ClientObject(ClientRuntimeContext context)
        {
            Context = context;
        }

        public ClientRuntimeContext Context { get; }

        /// <summary>Reads the object's state from the site; ExecuteQuery runs it for each loaded object.</summary>
        internal virtual void Retrieve()
        {
        }
    }

    public class ClientObjectCollection<T> : ClientObject, IEnumerable<T>
        where T : ClientObject
    {
        protected ClientObjectCollection(ClientRuntimeContext context)
            : base(context)
        {
        }

        internal List<T> Items { get; } = new List<T>();

        public IEnumerator<T> GetEnumerator() => Items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
