// Stand-in for Prism's event aggregator (Prism.Events): called members only.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Prism.Events
{
    public enum ThreadOption
    {
        PublisherThread,
        UIThread
    }

    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public abstract class EventBase
    {
        /// <summary>The context that UIThread subscribers are called on; set by the aggregator.</summary>
        public SynchronizationContext SynchronizationContext { get; set; }
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        private class Subscription
        {
            public Action<TPayload> Action;
            public ThreadOption Option;
            public Predicate<TPayload> Filter;
        }

        private readonly List<Subscription> subscriptions = new List<Subscription>();

        public void Subscribe(Action<TPayload> action)
        {
            Subscribe(action, ThreadOption.PublisherThread, false, null);
        }

        /// <summary>
        /// keepSubscriberReferenceAlive is ignored, so every action is held strongly until it is
        /// unsubscribed; Prism holds it weakly when the flag is false, and its Subscribe returns a
        /// SubscriptionToken.
        /// </summary>
        public void Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive = false, Predicate<TPayload> filter = null)
        {
            lock (subscriptions)
                subscriptions.Add(new Subscription { Action = action, Option = threadOption, Filter = filter });
        }

        /// <summary>
        /// Removes every subscription with this action, where Prism removes only the first one.
        /// </summary>
        public void Unsubscribe(Action<TPayload> subscriber)
        {
            lock (subscriptions)
                subscriptions.RemoveAll(s => s.Action == subscriber);
        }

        public void Publish(TPayload payload)
        {
            Subscription[] current;
            lock (subscriptions)
                current = subscriptions.ToArray();
            foreach (var s in current.Where(s => s.Filter == null || s.Filter(payload)))
            {
                switch (s.Option)
                {
                    // Without a context, UIThread subscribers run on the publishing thread here,
                    // while Prism's Subscribe throws for UIThread in that case.
                    case ThreadOption.UIThread when SynchronizationContext != null:
                        SynchronizationContext.Post(_ => s.Action(payload), null);
                        break;
                    default:
                        s.Action(payload);
                        break;
                }
            }
        }
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> events = new Dictionary<Type, EventBase>();
        // Caught when the aggregator is made, as Prism does: on the UI thread this is the dispatcher's context.
        private readonly SynchronizationContext syncContext = SynchronizationContext.Current;

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (events)
            {
                if (!events.TryGetValue(typeof(TEventType), out EventBase ev))
                {
                    ev = new TEventType { SynchronizationContext = syncContext };
                    events[typeof(TEventType)] = ev;
                }
                return (TEventType)ev;
            }
        }
    }
}
