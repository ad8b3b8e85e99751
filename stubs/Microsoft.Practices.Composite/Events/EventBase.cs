// Stands in for Prism v2's EventBase, IEventSubscription and SubscriptionToken
// (Microsoft.Practices.Composite.Events): the list of subscriptions of one event and its publishing.
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.Composite.Events
{
    /// <summary>Identifies one subscription of an event.</summary>
    public class SubscriptionToken
    {
    }

    public interface IEventSubscription
    {
        SubscriptionToken SubscriptionToken { get; set; }

        /// <summary>The action to run on publishing, or null once the subscriber is gone.</summary>
        Action<object[]> GetExecutionStrategy();
    }

    public abstract class EventBase
    {
        private readonly List<IEventSubscription> subscriptions = new List<IEventSubscription>();

        protected virtual SubscriptionToken InternalSubscribe(IEventSubscription eventSubscription)
        {
            eventSubscription.SubscriptionToken = new SubscriptionToken();
            lock (subscriptions)
            {
                subscriptions.Add(eventSubscription);
            }
            return eventSubscription.SubscriptionToken;
        }

        protected virtual void InternalPublish(params object[] arguments)
        {
            List<Action<object[]>> strategies = new List<Action<object[]>>();
            lock (subscriptions)
            {
                for (int i = subscriptions.Count - 1; i >= 0; i--)
                {
                    Action<object[]> strategy = subscriptions[i].GetExecutionStrategy();
                    if (strategy == null)
                    {
                        subscriptions.RemoveAt(i);
                    }
                    else
                    {
                        strategies.Insert(0, strategy);
                    }
                }
            }
            foreach (Action<object[]> strategy in strategies)
            {
                strategy(arguments);
            }
        }
    }
}
