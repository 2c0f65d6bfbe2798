/*
 * Creates the DisplayStateProxy instances used as the proxy type of DisplayHubManager's base
 * class. Each CreateInstance overload forwards its connection arguments to the matching
 * constructor, which then resets the proxy's handle state.
 */
using System.Collections.Generic;
using System.ServiceModel.Channels;
using System.ServiceModel;

using SubscriptionServices;
using APIInterfaces;
using APIInterfaces.Display;

namespace DisplayAPIProxy
{
	/// <summary>
	/// The DisplayStateProxy constructors are internal, so code outside this assembly must go
	/// through a factory such as this one to get an instance.
	/// </summary>
	public class DisplayStateProxyFactory : ISubscriptionServiceProxyFactory<DisplayStateProxy>
	{
		// ISubscriptionServiceProxyFactory
		public DisplayStateProxy CreateInstance(string hubUid, string subscriberName, ISubscriptionEvent callbackObject, List<string> eventTypeNames, string endpointConfigurationName, bool retryIfInitialSubscribeFails)
		{
			return new DisplayStateProxy(hubUid, subscriberName, callbackObject, eventTypeNames, endpointConfigurationName, retryIfInitialSubscribeFails);			
		}

		public DisplayStateProxy CreateInstance(string hubUid, string subscriberName, ISubscriptionEvent callbackObject, List<string> eventTypeNames, string endpointConfigurationName, string remoteAddress, bool retryIfInitialSubscribeFails)
		{			
			return new DisplayStateProxy(hubUid, subscriberName, callbackObject, eventTypeNames, endpointConfigurationName, remoteAddress, retryIfInitialSubscribeFails);
		}

		public DisplayStateProxy CreateInstance(string hubUid, string subscriberName, ISubscriptionEvent callbackObject, List<string> eventTypeNames, Binding binding, EndpointAddress remoteAddress, bool retryIfInitialSubscribeFails)
		{
			return new DisplayStateProxy(hubUid, subscriberName, callbackObject, eventTypeNames, binding, remoteAddress, retryIfInitialSubscribeFails);
		}
	}
}
