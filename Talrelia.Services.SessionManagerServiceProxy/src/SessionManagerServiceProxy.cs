/*
 * Client-side proxy for a session manager service. Each public method forwards its own name and
 * arguments to the inherited Invoke, typed by the result it expects. Subscribe hands a typed topic
 * to the base subscription logic. The constructors choose how the base is set up, and the ones
 * taking a remote address append a fixed service path to it. A send-only subclass registers itself
 * as its own callback instance, so a caller can send requests without supplying a separate
 * event-handler object.
 */
#region Usings...
using System;
using System.Collections.Generic;
using System.Reflection;
using Talrelia.Data;
using Talrelia.ServiceModel;
// ReSharper disable RedundantUsingDirective
using System.ServiceModel;
using System.ServiceModel.Channels;
// ReSharper restore RedundantUsingDirective

#endregion

// ReSharper disable CheckNamespace
namespace Talrelia.Services
{
	public class SessionManagerServiceProxy : SubscriptionServiceProxyBase<ISessionManagerSubscriptionService,
		ISessionManagerServiceEvents>, ISessionManagerServiceProxy
	{
		#region Constructors
		/// <summary>
		/// Leaves the base uninitialized, so a subclass must set it up later, as the send-only
		/// proxy does by calling Initialize.
		/// </summary>
		public SessionManagerServiceProxy()
		{
		}

		public SessionManagerServiceProxy(ISessionManagerServiceEvents callbackInstance,
		                                string endpointConfigurationName
			)
			: base(callbackInstance, endpointConfigurationName)
		{
		}

		/// <summary>
		/// The path is appended without a separator check. For a base address A the endpoint is A +
		/// "/SessionManagerService", so an address ending in a slash produces a double slash.
		/// </summary>
		public SessionManagerServiceProxy(ISessionManagerServiceEvents callbackInstance,
		                                        string endpointConfigurationName, string remoteAddress
			)
			: base(callbackInstance, endpointConfigurationName, remoteAddress + "/SessionManagerService")
		{
		}

		#endregion

		#region ISessionManagerSubscriptionService implementation

		public List<Session> GetSessions(bool includeDeleted)
		{
			// MethodInfo.GetCurrentMethod().Name evaluates to "GetSessions" here. The method's own
			// name is therefore the string given to Invoke, and renaming any method in this class
			// changes what it passes on.
			return Invoke<List<Session>>(MethodInfo.GetCurrentMethod().Name, includeDeleted);
		}
		public Talrelia.Data.Session GetCurrentSession()
		{
			return Invoke<Talrelia.Data.Session>(MethodInfo.GetCurrentMethod().Name);
		}

		public Talrelia.Data.Agenda GetCurrentAgenda()
		{
			return Invoke<Talrelia.Data.Agenda>(MethodInfo.GetCurrentMethod().Name);
		}

		public void NewSession(string sessionName)
		{
			// Methods without a result use the non-generic Invoke and pass their arguments in
			// declaration order after the name.
			Invoke(MethodInfo.GetCurrentMethod().Name, sessionName);
		}

		public void StartSession(int sessionId)
		{
			Invoke(MethodInfo.GetCurrentMethod().Name, sessionId);
		}

		public void UpdateSessions(List<Session> sessions)
		{
			Invoke(MethodInfo.GetCurrentMethod().Name, sessions);
		}

		public void DeleteSessions(List<int> sessionIds)
		{
			Invoke(MethodInfo.GetCurrentMethod().Name, sessionIds);
		}

		/// <summary>
		/// Gets the state of the web service initialization
		/// </summary>
		public ServiceInitialisationStatus GetServiceInitialisationStatus()
		{
			return Invoke<ServiceInitialisationStatus>(MethodInfo.GetCurrentMethod().Name);
		}

		/// <summary>
		/// Gets the web service version.
		/// </summary>
		public Version GetServiceVersion()
		{
			return Invoke<Version>(MethodInfo.GetCurrentMethod().Name);
		}

		/// <summary>
		/// Tells the service to subscribe to all topics of other services it needs to work
		/// </summary>
		public void SubscribeToOtherServices()
		{
			Invoke(MethodInfo.GetCurrentMethod().Name);
		}

		/// <summary>
		/// Starts the web service, opens the host to the clients
		/// </summary>
		public void OpenService()
		{
			Invoke(MethodInfo.GetCurrentMethod().Name);
		}

		public void UnsubscribeAll()
		{
			Invoke(MethodInfo.GetCurrentMethod().Name);
		}
		/// <summary>
		/// Closes the service, unsubscribe all, close all proxies, close the service host
		/// </summary>
		public void CloseService()
		{
			Invoke(MethodInfo.GetCurrentMethod().Name);
		}


		public void SessionManagerServiceResetActionsComplete(string subscriberName)
		{
			// Passes the subscriber's name on, following the same name-based pattern as the other
			// forwarding methods.
			Invoke(MethodInfo.GetCurrentMethod().Name, subscriberName);
		}

		#endregion

		#region ISessionManagerService implementation
		public List<VoteResponse> GetPersonVoteResponses()
		{
			// Returns whatever list Invoke produces, cast to the declared generic type.
			return Invoke<List<VoteResponse>>(MethodInfo.GetCurrentMethod().Name);
		}
		#endregion

		public void Subscribe(SessionManagerServiceSubscriptionTopics topic, string subscriberName)
		{
			// Narrows the base Subscribe to SessionManagerServiceSubscriptionTopics values, so
			// callers of this interface can only pick topics of this service.
			base.Subscribe(topic, subscriberName);
		}
		
	}
	
	public class SessionManagerServiceSendOnlyProxy : SessionManagerServiceProxy,
		ISessionManagerServiceEvents,
		IServiceStatusEvents
	{
		public SessionManagerServiceSendOnlyProxy(string endpointConfigurationName)
		{
			// The parameterless base constructor runs first, so Initialize is the point where this
			// instance becomes the callback object.
			Initialize(this, endpointConfigurationName);
		}
		public SessionManagerServiceSendOnlyProxy(string endpointConfigurationName, string remoteAddress)
		{
			// Builds the endpoint the same way as the three-argument base constructor, by
			// appending "/SessionManagerService" to the given address.
			Initialize(this, endpointConfigurationName, remoteAddress + "/SessionManagerService");
		}
		public void SessionStarted(Session session)
		{
			throw new NotImplementedException();
		}

		public void SessionStopped()
		{
			throw new NotImplementedException();
		}

		public void SessionManagerServiceReset(List<Session> sessions, Session currentSession)
		{
			throw new NotImplementedException();
		}

		public void SessionsUpdated(List<Session> sessions)
		{
			throw new NotImplementedException();
		}

		public void SessionsDeleted(List<int> sessionIds)
		{
			throw new NotImplementedException();

		}

		public void ServiceInitialisationStatusChanged(ServiceInitialisationStatus status, string serviceName)
		{
			throw new NotImplementedException();
		}
	}
}
// ReSharper restore CheckNamespace
