// Stands in for the Lync SDK's exceptions (Microsoft.Lync.Model), with the SDK's base class.
using System;

namespace Microsoft.Lync.Model
{
    public class LyncClientException : Exception
    {
        public LyncClientException(string message) : base(message)
        {
        }
    }

    public class ClientNotFoundException : LyncClientException
    {
        public ClientNotFoundException(string message) : base(message)
        {
        }
    }

    public class NotSignedInException : LyncClientException
    {
        public NotSignedInException(string message) : base(message)
        {
        }
    }

    public class NotReadyException : LyncClientException
    {
        public NotReadyException(string message) : base(message)
        {
        }
    }

    public class ItemNotFoundException : LyncClientException
    {
        public ItemNotFoundException(string message) : base(message)
        {
        }
    }
}
