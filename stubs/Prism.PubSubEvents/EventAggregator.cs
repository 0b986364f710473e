// Stands in for Prism PubSubEvents' IEventAggregator and EventAggregator.
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.Prism.PubSubEvents
{
    public interface IEventAggregator
    {
        /// <summary>
        /// Gets the one instance of an event type that this aggregator holds.
        /// </summary>
        TEvent GetEvent<TEvent>() where TEvent : new();
    }

    /// <summary>
    /// Holds one instance of each event type, created when it is first asked for.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, object> events = new Dictionary<Type, object>();

        public TEvent GetEvent<TEvent>() where TEvent : new()
        {
            lock (events)
            {
                if (!events.TryGetValue(typeof(TEvent), out object existing))
                {
                    existing = new TEvent();
                    events.Add(typeof(TEvent), existing);
                }
                return (TEvent)existing;
            }
        }
    }
}
