/*
 * A client proxy for a person registration service over a duplex WCF channel. Every operation
 * forwards to the inherited Invoke, passing its own method name and its arguments in declaration
 * order, and returns what Invoke yields. Subscription calls go through the inherited Subscribe,
 * and events arrive on the callback instance given at construction. The send-only subclass
 * supplies itself as that callback instance and throws from every event method, so it serves only
 * for outgoing calls.
 */
using System.Reflection;
using System.ServiceModel;

using Talrelia.Data;
using Talrelia.ServiceModel;

namespace Talrelia.Services
{
	/// <summary>
	/// ConcurrencyMode.Single makes WCF deliver callbacks to this instance one at a time, with no
	/// reentrant calls while one is being handled.
	/// </summary>
	[CallbackBehavior(ConcurrencyMode=ConcurrencyMode.Single)]
	public class PersonRegistrationServiceProxy : SubscriptionServiceProxyBase<IPersonRegistrationSubscriptionService, IPersonRegistrationServiceEvents>, IPersonRegistrationServiceProxy
	{
		/// <summary>
		/// The send-only subclass relies on this constructor and then sets up the channel itself
		/// through Initialize.
		/// </summary>
		public PersonRegistrationServiceProxy() : base(){}

		public PersonRegistrationServiceProxy(IPersonRegistrationServiceEvents callbackInstance, string endpointConfigurationName) : base(callbackInstance, endpointConfigurationName){}

		/// <summary>
		/// The service path is appended to the given address, so a base address A becomes
		/// A/PersonRegistrationService. A trailing slash on A yields a doubled slash.
		/// </summary>
		public PersonRegistrationServiceProxy(IPersonRegistrationServiceEvents callbackInstance, string endpointConfigurationName, string remoteAddress) : base(callbackInstance, endpointConfigurationName, remoteAddress + "/PersonRegistrationService"){}

		#region IPersonRegistrationService Members

		public System.Collections.Generic.List<string> GetSupportedIdentityTypes()
		{
			// The name comes from reflection on the running method, so renaming any of these
			// methods changes the string Invoke receives.
			return Invoke<System.Collections.Generic.List<string>>(MethodBase.GetCurrentMethod().Name);
		}

		public System.Collections.Generic.List<Talrelia.Data.Person> GetPeople(bool includeDeleted)
		{
			// Arguments are handed to Invoke positionally after the name, so their order here must
			// stay as declared.
			return Invoke<System.Collections.Generic.List<Talrelia.Data.Person>>(MethodBase.GetCurrentMethod().Name, includeDeleted);
		}

		public System.Collections.Generic.List<Talrelia.Data.Identity> GetIdentities()
		{
			return Invoke<System.Collections.Generic.List<Talrelia.Data.Identity>>(MethodBase.GetCurrentMethod().Name);
		}

		public System.Collections.Generic.List<Talrelia.Data.RegistrationAction> GetRegistrationActions()
		{
			return Invoke<System.Collections.Generic.List<Talrelia.Data.RegistrationAction>>(MethodBase.GetCurrentMethod().Name);
		}

		public void UpdateRegistrationActions(System.Collections.Generic.List<Talrelia.Data.RegistrationAction> regActions)
		{
			Invoke(MethodBase.GetCurrentMethod().Name, regActions);
		}

		public UpdatePersonReturn UpdatePeople(System.Collections.Generic.List<Talrelia.Data.Person> people)
		{
			// UpdatePeople and ReplacePeople send the same argument and expect the same return
			// type. Only the method name passed to Invoke tells them apart.
			return Invoke<UpdatePersonReturn>(MethodBase.GetCurrentMethod().Name, people);
		}

		public UpdatePersonReturn ReplacePeople(System.Collections.Generic.List<Talrelia.Data.Person> people)
		{
			return Invoke<UpdatePersonReturn>(MethodBase.GetCurrentMethod().Name, people);
		}

		public void StartPersonSelfRegistration()
		{
			Invoke(MethodBase.GetCurrentMethod().Name);
		}

		public void StopPersonSelfRegistration()
		{
			Invoke(MethodBase.GetCurrentMethod().Name);
		}

		public bool IsPersonSelfRegistrationStarted()
		{
			return Invoke<bool>(MethodBase.GetCurrentMethod().Name);
		}

		public System.Collections.Generic.List<Talrelia.Data.Person> GetPersonFromIdentity(Talrelia.Data.Identity ident, bool includeDeleted)
		{
			// Both the identity and the includeDeleted flag are forwarded, in that order, and a
			// list is expected back rather than a single person.
			return Invoke<System.Collections.Generic.List<Talrelia.Data.Person>>(MethodBase.GetCurrentMethod().Name, ident, includeDeleted);
		}

		public Talrelia.Data.Person GetPersonFromPersonId(int personId)
		{
			return Invoke<Talrelia.Data.Person>(MethodBase.GetCurrentMethod().Name, personId);
		}

		public System.Collections.Generic.List<Talrelia.Data.Identity> GetOrCreateIdentities(System.Collections.Generic.List<Talrelia.Data.Identity> identities)
		{
			return Invoke<System.Collections.Generic.List<Talrelia.Data.Identity>>(MethodBase.GetCurrentMethod().Name, identities);
		}

		public Talrelia.Data.Identity FindIdentity(Talrelia.Data.Identity ident)
		{
			return Invoke<Talrelia.Data.Identity>(MethodBase.GetCurrentMethod().Name, ident);
		}

		#endregion

		#region IServiceStatus Members

		public ServiceInitialisationStatus GetServiceInitialisationStatus()
		{
			return Invoke<ServiceInitialisationStatus>(MethodBase.GetCurrentMethod().Name);
		}

		public System.Version GetServiceVersion()
		{
			return Invoke<System.Version>(MethodBase.GetCurrentMethod().Name);
		}

		#endregion

		#region ISubscriptionService Members

		public void SubscribeToOtherServices()
		{
			Invoke(MethodBase.GetCurrentMethod().Name);
		}

		public void OpenService()
		{
			Invoke(MethodBase.GetCurrentMethod().Name);
		}

		public void UnsubscribeAll()
		{
			Invoke(MethodBase.GetCurrentMethod().Name);
		}

		public void CloseService()
		{
			Invoke(MethodBase.GetCurrentMethod().Name);
		}
		#endregion

		#region IPersonRegistrationSubscriptionService Members

		public void Subscribe(PersonRegistrationServiceSubscriptionTopics topic, string subscriberName)
		{
			// The base qualifier makes the call resolve to the inherited Subscribe rather than
			// back to this overload, which would otherwise recurse.
			base.Subscribe(topic, subscriberName);
		}
		#endregion
	}

	/// <summary>
	/// The proxy acts as its own callback so that the duplex contract has an event sink without a
	/// separate object.
	/// </summary>
	public class PersonRegistrationServiceSendOnlyProxy : PersonRegistrationServiceProxy, IPersonRegistrationServiceEvents
	{
		public PersonRegistrationServiceSendOnlyProxy(string endpointConfigurationName)
		{
			// A constructor initializer cannot pass this, so the callback instance and endpoint
			// are handed to Initialize in the body, after the parameterless base constructor has
			// run.
			Initialize(this, endpointConfigurationName);
		}

		public void PeopleUpdated(int transactionId, System.Collections.Generic.List<Talrelia.Data.Person> people)
		{
			// Any callback the service delivers to this proxy raises NotImplementedException, as
			// in each event method below.
			throw new System.NotImplementedException();
		}

		public void PersonRegistrationServiceReset(System.Collections.Generic.List<Talrelia.Data.Person> people)
		{
			throw new System.NotImplementedException();
		}

		public void RegistrationActionsUpdated(System.Collections.Generic.List<Talrelia.Data.RegistrationAction> regActions)
		{
			throw new System.NotImplementedException();
		}

		public void PersonSelfRegistrationStarted()
		{
			throw new System.NotImplementedException();
		}

		public void PersonSelfRegistrationStopped()
		{
			throw new System.NotImplementedException();
		}

		#region IServiceStatusEvents Members

		public void ServiceInitialisationStatusChanged(ServiceInitialisationStatus status, string serviceName)
		{
			throw new System.NotImplementedException();
		}
		#endregion

		#region IPersonRegistrationServiceEvents Members


		public void IdentitiesUpdated(int transactionId, System.Collections.Generic.List<Talrelia.Data.Identity> idents)
		{
			throw new System.NotImplementedException();
		}

		#endregion
	}
}
