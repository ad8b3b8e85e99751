// Stands in for the Gainsight PX SDK's client: it keeps the identified user, the global context and a
// queue of identify/track actions in memory, bounded by the configured queue limit. Nothing is sent
// anywhere, so Flush keeps the queue and Succeeded/Failed are never raised.
using System;
using System.Collections.Generic;
using GainsightPX.Model;

namespace GainsightPX
{
    public sealed class PXClient
    {
        private readonly object sync = new object();
        private readonly string productKey;
        private readonly Config config;
        private readonly Dictionary<string, object> context = new Dictionary<string, object>();
        private readonly List<PXAction> queue = new List<PXAction>();
        private User user;
        private Account account;

        internal PXClient(string productKey, Config config)
        {
            this.productKey = productKey;
            this.config = config;
        }

        public event Action<PXAction> Succeeded;

        public event Action<PXAction, Exception> Failed;

        public string PXUserId => user?.PXUserId;

        public PXClient SetContext(string key, object value)
        {
            if (string.IsNullOrEmpty(key))
                throw new ArgumentNullException(nameof(key));
            lock (sync)
            {
                context[key] = value;
            }
            return this;
        }

        public void Identify(User user, Account account)
        {
            if (user == null || string.IsNullOrEmpty(user.PXUserId))
                throw new ArgumentException("A user with an id is required", nameof(user));
            lock (sync)
            {
                this.user = user;
                this.account = account;
                Enqueue("identify", null, null);
            }
        }

        public void Track(string eventName, Dictionary<string, object> properties)
        {
            if (string.IsNullOrEmpty(eventName))
                throw new ArgumentNullException(nameof(eventName));
            lock (sync)
            {
                if (user == null)
                    throw new InvalidOperationException("Track before Identify");
                Enqueue("track", eventName, properties);
            }
        }

        public void Flush()
        {
        }

        private void Enqueue(string type, string eventName, Dictionary<string, object> properties)
        {
            queue.Add(new PXAction(type, user.PXUserId, account?.Id, eventName,
                new Dictionary<string, object>(properties ?? new Dictionary<string, object>()),
                new Dictionary<string, object>(context)));
            while (config.QueueLimit > 0 && queue.Count > config.QueueLimit)
                queue.RemoveAt(0);
        }
    }
}
