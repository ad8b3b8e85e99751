// Stands in for Prism v2's CompositePresentationEvent<TPayload> and ThreadOption
// (Microsoft.Practices.Composite.Presentation.Events): an event with a payload whose subscribers run on the
// publisher's thread, the UI thread or a pool thread, held strongly or weakly.
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using Microsoft.Practices.Composite.Events;

namespace Microsoft.Practices.Composite.Presentation.Events
{
    public enum ThreadOption
    {
        PublisherThread,
        UIThread,
        BackgroundThread
    }

    public class CompositePresentationEvent<TPayload> : EventBase
    {
        public SubscriptionToken Subscribe(Action<TPayload> action)
        {
            return Subscribe(action, ThreadOption.PublisherThread, false);
        }

        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption)
        {
            return Subscribe(action, threadOption, false);
        }

        public SubscriptionToken Subscribe(Action<TPayload> action, bool keepSubscriberReferenceAlive)
        {
            return Subscribe(action, ThreadOption.PublisherThread, keepSubscriberReferenceAlive);
        }

        public virtual SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive)
        {
            return InternalSubscribe(new Subscription(action, threadOption, keepSubscriberReferenceAlive));
        }

        public virtual void Publish(TPayload payload)
        {
            InternalPublish(payload);
        }

        public virtual void Unsubscribe(Action<TPayload> subscriber)
        {
            IEventSubscription found;
            lock (Subscriptions)
            {
                found = Subscriptions.Cast<Subscription>().FirstOrDefault(s => s.Matches(subscriber));
            }
            if (found != null)
            {
                Unsubscribe(found.SubscriptionToken);
            }
        }

        public virtual bool Contains(Action<TPayload> subscriber)
        {
            lock (Subscriptions)
            {
                return Subscriptions.Cast<Subscription>().Any(s => s.Matches(subscriber));
            }
        }

        private class Subscription : IEventSubscription
        {
            private readonly Action<TPayload> strongAction;
            private readonly WeakReference weakTarget;
            private readonly MethodInfo method;
            private readonly bool isStatic;
            private readonly ThreadOption threadOption;

            public Subscription(Action<TPayload> action, ThreadOption threadOption, bool keepAlive)
            {
                if (action == null)
                {
                    throw new ArgumentNullException("action");
                }
                this.threadOption = threadOption;
                method = action.Method;
                isStatic = action.Target == null;
                if (keepAlive || isStatic)
                {
                    strongAction = action;
                }
                else
                {
                    weakTarget = new WeakReference(action.Target);
                }
            }

            public SubscriptionToken SubscriptionToken { get; set; }

            private Action<TPayload> Action
            {
                get
                {
                    if (strongAction != null)
                    {
                        return strongAction;
                    }
                    object target = weakTarget.Target;
                    return target == null ? null : (Action<TPayload>)Delegate.CreateDelegate(typeof(Action<TPayload>), target, method);
                }
            }

            public bool Matches(Action<TPayload> other)
            {
                Action<TPayload> action = Action;
                return action != null && action.Method == other.Method && Equals(action.Target, other.Target);
            }

            public Action<object[]> GetExecutionStrategy()
            {
                Action<TPayload> action = Action;
                if (action == null)
                {
                    return null;
                }
                return arguments =>
                {
                    TPayload payload = arguments != null && arguments.Length > 0 && arguments[0] != null ? (TPayload)arguments[0] : default(TPayload);
                    switch (threadOption)
                    {
                        case ThreadOption.UIThread:
                            InvokeOnUIThread(action, payload);
                            break;
                        case ThreadOption.BackgroundThread:
                            ThreadPool.QueueUserWorkItem(state => action(payload));
                            break;
                        default:
                            action(payload);
                            break;
                    }
                };
            }

            // As Prism's default dispatcher: the application's dispatcher when there is an application,
            // else the publisher's thread.
            private static void InvokeOnUIThread(Action<TPayload> action, TPayload payload)
            {
                if (Application.Current != null)
                {
                    Application.Current.Dispatcher.BeginInvoke(action, payload);
                }
                else
                {
                    action(payload);
                }
            }
        }
    }
}
