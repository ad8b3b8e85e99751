// Stands in for Prism v2's CompositePresentationEvent<TPayload> and ThreadOption
// (Microsoft.Practices.Composite.Presentation.Events): an event with a payload whose subscribers run on the
// publisher's thread, the UI thread or a pool thread, held strongly or weakly.
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Practices.Composite.Events;

namespace Microsoft.Practices.Composite.Presentation.Events
{
    public enum ThreadOption
    {
        PublisherThread,
        UIThread
    }

    public class CompositePresentationEvent<TPayload> : EventBase
    {
        public virtual SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive)
        {
            return InternalSubscribe(new Subscription(action, threadOption, keepSubscriberReferenceAlive));
        }

        public virtual void Publish(TPayload payload)
        {
            InternalPublish(payload);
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
                Dispatcher dispatcher = ApplicationDispatcher();
                if (dispatcher != null)
                {
                    dispatcher.BeginInvoke(action, payload);
                }
                else
                {
                    action(payload);
                }
            }

            // Where the WPF framework itself is absent there can be no application.
            private static Dispatcher ApplicationDispatcher()
            {
                try
                {
                    return CurrentApplicationDispatcher();
                }
                catch (System.IO.FileNotFoundException)
                {
                    return null;
                }
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private static Dispatcher CurrentApplicationDispatcher()
            {
                return Application.Current != null ? Application.Current.Dispatcher : null;
            }
        }
    }
}
