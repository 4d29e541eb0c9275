// Stand-in for Prism 4's event aggregation (Microsoft.Practices.Prism.Events): IEventAggregator,
// EventAggregator, EventBase and CompositePresentationEvent<TPayload>, with the members the program
// uses. Subscribers are called on the publishing thread.
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.Prism.Events
{
    /// <summary>
    /// Hands out one shared instance of each event type.
    /// </summary>
    public interface IEventAggregator
    {
        /// <summary>
        /// The single instance of the event type, created on first request.
        /// </summary>
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    /// <summary>
    /// Base of every event that the aggregator hands out.
    /// </summary>
    public abstract class EventBase
    {
    }

    /// <summary>
    /// Keeps one instance per event type.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> events = new Dictionary<Type, EventBase>();

        /// <summary>
        /// The single instance of the event type, created on first request.
        /// </summary>
        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (events)
            {
                EventBase existing;
                if (!events.TryGetValue(typeof(TEventType), out existing))
                {
                    existing = new TEventType();
                    events[typeof(TEventType)] = existing;
                }
                return (TEventType)existing;
            }
        }
    }

    /// <summary>
    /// An event with a payload: Publish calls every subscriber, in the order they subscribed, on the
    /// publishing thread.
    /// </summary>
    public class CompositePresentationEvent<TPayload> : EventBase
    {
        private readonly List<Action<TPayload>> subscribers = new List<Action<TPayload>>();

        /// <summary>
        /// Adds a subscriber.
        /// </summary>
        public void Subscribe(Action<TPayload> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }
            lock (subscribers)
            {
                subscribers.Add(action);
            }
        }

        /// <summary>
        /// Calls every subscriber with the payload.
        /// </summary>
        public void Publish(TPayload payload)
        {
            Action<TPayload>[] current;
            lock (subscribers)
            {
                current = subscribers.ToArray();
            }
            foreach (Action<TPayload> action in current)
            {
                action(payload);
            }
        }
    }
}
