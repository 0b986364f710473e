using Microsoft.Practices.Prism.PubSubEvents;

namespace Data_Viewer.Models.Event
{
    /// <summary>
    /// The one event aggregator that the SQL window, its tabs, queries and table properties share.
    /// </summary>
    public static class EventInstance
    {
        public static IEventAggregator EventAggregator { get; } = new EventAggregator();
    }
}
