// Small working replacement for Prism's event aggregator (Prism.Events); not the vendor's code.
// As in Prism, a subscriber is held by a weak reference: a collected subscriber gets no more events.
using System.Reflection;

namespace Prism.Events
{
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    /// <summary>
    /// One event instance per type; UIThread subscribers are called through the context it was created on.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();
        private readonly SynchronizationContext _synchronizationContext = SynchronizationContext.Current;

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEventType), out EventBase existing))
                {
                    existing = new TEventType { SynchronizationContext = _synchronizationContext };
                    _events[typeof(TEventType)] = existing;
                }
                return (TEventType)existing;
            }
        }
    }

    /// <summary>
    /// Prism's ThreadOption also has BackgroundThread, which runs the subscriber on a thread-pool
    /// thread. This stub has only these two options.
    /// </summary>
    public enum ThreadOption
    {
        PublisherThread,
        UIThread
    }

    public sealed class SubscriptionToken : IDisposable
    {
        private Action<SubscriptionToken> _unsubscribeAction;

        public SubscriptionToken(Action<SubscriptionToken> unsubscribeAction)
        {
            _unsubscribeAction = unsubscribeAction;
        }

        public void Dispose()
        {
            _unsubscribeAction?.Invoke(this);
            _unsubscribeAction = null;
        }
    }

    public abstract class EventBase
    {
        private sealed class Subscription
        {
            public SubscriptionToken Token;
            public ThreadOption ThreadOption;
            public WeakReference Target;
            public MethodInfo Method;
            public Type DelegateType;

            public Delegate GetAction()
            {
                object target = Target.Target;
                return Method.IsStatic ? Method.CreateDelegate(DelegateType)
                    : target == null ? null : Method.CreateDelegate(DelegateType, target);
            }
        }

        private readonly List<Subscription> _subscriptions = new List<Subscription>();

        public SynchronizationContext SynchronizationContext { get; set; }

        protected SubscriptionToken InternalSubscribe(Delegate action, ThreadOption threadOption)
        {
            if (threadOption == ThreadOption.UIThread && SynchronizationContext == null)
            {
                throw new InvalidOperationException("To use the UIThread option for subscribing, the EventAggregator must be constructed on the UI thread.");
            }
            var subscription = new Subscription
            {
                Token = new SubscriptionToken(Unsubscribe),
                ThreadOption = threadOption,
                Target = new WeakReference(action.Target),
                Method = action.Method,
                DelegateType = action.GetType()
            };
            lock (_subscriptions)
            {
                _subscriptions.Add(subscription);
            }
            return subscription.Token;
        }

        /// <summary>
        /// Calls every live subscriber with <paramref name="invoke"/>, dropping those that were collected.
        /// </summary>
        protected void InternalPublish(Action<Delegate> invoke)
        {
            var calls = new List<(Delegate, ThreadOption)>();
            lock (_subscriptions)
            {
                for (int i = _subscriptions.Count - 1; i >= 0; i--)
                {
                    Delegate action = _subscriptions[i].GetAction();
                    if (action == null)
                    {
                        _subscriptions.RemoveAt(i);
                    }
                    else
                    {
                        calls.Insert(0, (action, _subscriptions[i].ThreadOption));
                    }
                }
            }
            foreach (var (action, threadOption) in calls)
            {
                if (threadOption == ThreadOption.UIThread)
                {
                    SynchronizationContext.Post(_ => invoke(action), null);
                }
                else
                {
                    invoke(action);
                }
            }
        }

        protected bool InternalContains(Delegate action)
        {
            lock (_subscriptions)
            {
                return _subscriptions.Any(s => action.Equals(s.GetAction()));
            }
        }

        protected void InternalUnsubscribe(Delegate action)
        {
            lock (_subscriptions)
            {
                _subscriptions.RemoveAll(s => action.Equals(s.GetAction()));
            }
        }

        public void Unsubscribe(SubscriptionToken token)
        {
            lock (_subscriptions)
            {
                _subscriptions.RemoveAll(s => s.Token == token);
            }
        }
    }

    public class PubSubEvent : EventBase
    {
        public SubscriptionToken Subscribe(Action action, ThreadOption threadOption = ThreadOption.PublisherThread)
        {
            return InternalSubscribe(action, threadOption);
        }

        public void Publish()
        {
            InternalPublish(action => ((Action)action)());
        }

        public void Unsubscribe(Action subscriber)
        {
            InternalUnsubscribe(subscriber);
        }

        public bool Contains(Action subscriber)
        {
            return InternalContains(subscriber);
        }
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        /// <summary>
        /// Prism also has overloads that take keepSubscriberReferenceAlive and a filter predicate.
        /// Here every subscriber is held weakly and gets every payload, and unlike Prism's generic
        /// event there is no Contains.
        /// </summary>
        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption = ThreadOption.PublisherThread)
        {
            return InternalSubscribe(action, threadOption);
        }

        public void Publish(TPayload payload)
        {
            InternalPublish(action => ((Action<TPayload>)action)(payload));
        }

        public void Unsubscribe(Action<TPayload> subscriber)
        {
            InternalUnsubscribe(subscriber);
        }
    }
}
