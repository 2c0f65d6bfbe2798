using System;
using System.ServiceModel;

namespace Talrelia.ServiceModel
{
    /// <summary>
    /// A client proxy of a subscription service: a communication object that can be disposed.
    /// </summary>
    public interface ISubscriptionServiceProxy : ICommunicationObject, IDisposable
    {
    }
}
