// Stands in for the Gainsight PX SDK's queued action (identify or track) as the client's Succeeded and
// Failed events hand it out.
using System;
using System.Collections.Generic;

namespace GainsightPX.Model
{
    public sealed class PXAction
    {
        internal PXAction(string type, string pxUserId, string accountId, string eventName,
            Dictionary<string, object> properties, Dictionary<string, object> context)
        {
            Type = type;
            MessageId = Guid.NewGuid().ToString();
            PXUserId = pxUserId;
            AccountId = accountId;
            EventName = eventName;
            Properties = properties;
            Context = context;
            Timestamp = DateTime.UtcNow;
        }

        public string Type { get; }
        public string MessageId { get; }
        internal string PXUserId { get; }
        internal string AccountId { get; }
        internal string EventName { get; }
        internal Dictionary<string, object> Properties { get; }
        internal Dictionary<string, object> Context { get; }
        internal DateTime Timestamp { get; }
    }
}
