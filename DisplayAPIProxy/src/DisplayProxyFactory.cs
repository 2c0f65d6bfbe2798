/*
 * Creates plain DisplayProxy instances for generic code that takes an
 * ISubscriptionServiceProxyFactory<DisplayProxy>. Each of the three CreateInstance overloads calls
 * the matching DisplayProxy constructor with the same connection arguments and adds nothing of its
 * own.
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
	/// Holds no state, so one instance can serve any number of hubs.
	/// </summary>
	public class DisplayProxyFactory : ISubscriptionServiceProxyFactory<DisplayProxy>
	{
		// ISubscriptionServiceProxyFactory
		public DisplayProxy CreateInstance(string hubId, string subscriberName, ISubscriptionEvent callbackObject, List<string> eventTypeNames, string endpointConfigurationName, bool retryIfInitialSubscribeFails)
		{
			return new DisplayProxy(hubId, subscriberName, callbackObject, eventTypeNames, endpointConfigurationName, retryIfInitialSubscribeFails);			
		}

		public DisplayProxy CreateInstance(string hubId, string subscriberName, ISubscriptionEvent callbackObject, List<string> eventTypeNames, string endpointConfigurationName, string remoteAddress, bool retryIfInitialSubscribeFails)
		{			
			return new DisplayProxy(hubId, subscriberName, callbackObject, eventTypeNames, endpointConfigurationName, remoteAddress, retryIfInitialSubscribeFails);
		}

		public DisplayProxy CreateInstance(string hubId, string subscriberName, ISubscriptionEvent callbackObject, List<string> eventTypeNames, Binding binding, EndpointAddress remoteAddress, bool retryIfInitialSubscribeFails)
		{
			// Passes a Binding and EndpointAddress instead of an endpoint configuration name.
			return new DisplayProxy(hubId, subscriberName, callbackObject, eventTypeNames, binding, remoteAddress, retryIfInitialSubscribeFails);
		}
	}
}
