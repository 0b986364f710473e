// Stands in for Prism PubSubEvents' PubSubEvent<TPayload> and SubscriptionToken.
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.Prism.PubSubEvents
{
    /// <summary>
    /// An event with a payload. Publishing calls every subscriber at once, on the publisher's thread, in the
    /// order they subscribed. Subscribers are held strongly.
    /// </summary>
    public class PubSubEvent<TPayload>
    {
        private readonly List<Action<TPayload>> subscribers = new List<Action<TPayload>>();

        public SubscriptionToken Subscribe(Action<TPayload> action)
        {
            lock (subscribers)
                subscribers.Add(action);
            return new SubscriptionToken();
        }

        public void Publish(TPayload payload)
        {
            Action<TPayload>[] current;
            lock (subscribers)
                current = subscribers.ToArray();
            foreach (Action<TPayload> action in current)
                action(payload);
        }
    }

    /// <summary>
    /// Names one subscription.
    /// </summary>
    public sealed class SubscriptionToken
    {
        internal SubscriptionToken()
        {
        }
    }
}
