using System;

namespace Talrelia.Services
{
    /// <summary>
    /// Server side of a subscription service: records the subscribers' callback channels per topic and publishes to them.
    /// </summary>
    public interface ISubscriberAccess<TCallback> : IDisposable where TCallback : class
    {
        void Subscribe(Enum topic, string subscriberName);

        void UnsubscribeFromAllTopics();

        bool AmISubscribed();

        void Publish(Enum topic, Action<TCallback> action);
    }
}
