/*
 * Adapts a remote person registration service to the module's person registration interfaces. An
 * endpoint address event closes the current proxy and builds a new one on a thread-pool thread,
 * blocking the caller on an AutoResetEvent for up to a minute; a created proxy marks the adapter
 * connected and caches the registration actions. Data calls go through the proxy only while
 * connected and turn failures into empty lists or null. Service callbacks are re-raised as .NET
 * events on Task threads, while meeting connect and disconnect events set _meetingOpen and raise
 * DataSourceReset or DataSourceFaulted.
 */
using Talrelia.Services;
using Talrelia.Modules;
using Talrelia.Diagnostics;
using Talrelia.Data;
using System.Collections.Generic;
using System;
using Microsoft.Practices.Composite.Events;
using Talrelia.ServiceModel;
using System.Threading.Tasks;
using System.Threading;

namespace Talrelia.Modules.PersonRegistrationModule
{
	/// <summary>
	/// The proxy is constructed with this instance, so the adapter is both the caller of the
	/// service and the receiver of its notification callbacks.
	/// </summary>
	public class ServiceDataAdapter : IPersonRegistration, IPersonRegistrationIdentityVisibilityChanger, IPersonRegistrationServiceEvents, IServiceStatusEvents
	{
		private IEventAggregator _eventAggregator;
		private PersonRegistrationServiceProxy _proxy;
		/// <summary>
		/// Only a proxy that exists after EndpointAddressChanged sets NoError; an empty address or
		/// no proxy sets NotConfigured again.
		/// </summary>
		private ServiceConnectorError _error = ServiceConnectorError.NotConfigured;
		/// <summary>
		/// Null until the first endpoint change or RegistrationActionsUpdated callback.
		/// </summary>
		private List<RegistrationAction> _regActions;
		private bool _connected;
		private string _dataSourceName = string.Empty;
		/// <summary>
		/// Set by meeting connect and disconnect events; PersonRegistrationServiceReset raises
		/// DataSourceReset only while it is true.
		/// </summary>
		private bool _meetingOpen;
        /// <summary>
        /// Set in the CreateProxy work item's finally block, so EndpointAddressChanged stops
        /// waiting whether creation succeeded or threw.
        /// </summary>
        private AutoResetEvent _createProxyResetEvent = new AutoResetEvent(false);

		#region properties
		public ServiceConnectorError Error
		{
			get { return _error; }
		}
		#endregion

		#region constructor
		public ServiceDataAdapter(IEventAggregator eventAggregator)
		{
			_eventAggregator = eventAggregator;
			// No proxy exists until the first EndpointAddressChanged event arrives.
			_eventAggregator.GetEvent<EndpointAddressChangedEvent>().Subscribe(EndpointAddressChanged);
			_eventAggregator.GetEvent<MeetingConnectedEvent>().Subscribe(MeetingConnected);
			_eventAggregator.GetEvent<MeetingDisconnectedEvent>().Subscribe(MeetingDisconnected);
		}
		#endregion

		#region public methods

		// Call the service implementation
		public List<Person> GetPeople(bool includeDeleted)
		{
			// Returns an empty list rather than null when disconnected or when the call throws, so
			// callers can enumerate the result without checks.
			if (!_connected)
			{
				return new List<Person>();
			}
			try
			{
				return _proxy.GetPeople(includeDeleted);
			}
			catch (Exception ex)
			{
				Log.Error("Error in Person Registration Service adapter.GetPeople : " + ex);
				return new List<Person>();
			}
		}

		public List<RegistrationAction> GetRegistrationActions()
		{
			// Returns the cached list without a service call.
			return _regActions;
		}

		public List<Tuple<Type, bool>> GetValidIdentityTypes()
		{
			var types = new List<Tuple<Type, bool>>();
			// With no proxy the list is empty; otherwise it has three entries, each pairing an
			// identity type with whether the service lists that type's full name as supported.
			if (_proxy != null)
			{
				var supportIdentities = _proxy.GetSupportedIdentityTypes();
				types.Add(new Tuple<Type, bool>(typeof(SmartcardIdentity), supportIdentities.Contains(typeof(SmartcardIdentity).FullName)));
				types.Add(new Tuple<Type, bool>(typeof(HandsetIndexIdentity), supportIdentities.Contains(typeof(HandsetIndexIdentity).FullName)));
				types.Add(new Tuple<Type, bool>(typeof(UsernamePasswordIdentity), supportIdentities.Contains(typeof(UsernamePasswordIdentity).FullName)));
			}
			return types;
		}

		public bool IsPersonSelfRegistrationStarted()
		{
			return _proxy.IsPersonSelfRegistrationStarted();
		}

		public void StartPersonSelfRegistration()
		{
			_proxy.StartPersonSelfRegistration();
		}

		public void StopPersonSelfRegistration()
		{
			_proxy.StopPersonSelfRegistration();
		}

		public void RaiseDataSourceReset()
		{
			// Raising an event that has no subscribers would throw NullReferenceException.
			if (DataSourceReset != null)
			{
				DataSourceReset.Invoke();
			}
		}
		#endregion

		#region events
		public event PersonsChangedEvent PersonsChanged;
		public event RegistrationAttributesUpdatedEvent RegistrationAttributesUpdated;
		public event DataSourceResetEvent DataSourceReset;
		public event DataSourceFaultedEvent DataSourceFaulted;
		public event DataSourceSelfRegEvent PersonsSelfRegistrationStarted;
		public event DataSourceSelfRegEvent PersonsSelfRegistrationStopped;
		#endregion

		public UpdatePersonReturn UpdatePeople(List<Person> people)
		{
			// Null means nothing was sent or the call failed, so callers must check for it.
			if (!_connected)
			{
				return null;
			}
			try
			{
				List<UpdatePersonError> updateErrors = new List<UpdatePersonError>();

				Talrelia.Services.UpdatePersonReturn result = _proxy.UpdatePeople(people);
				// map the service contract errors object to the module type.
				foreach (Talrelia.Services.UpdatePersonError error in result.Errors)
				{
					// Result is converted to the module's ResultCode enum by numeric value; the
					// ResultParams cast throws if the value is not a List<object>, which sends the
					// call to the catch and returns null.
					updateErrors.Add(new UpdatePersonError
					{
						PersonInError = error.PersonInError,
						Result = (UpdatePersonError.ResultCode)error.Result,
						ResultParams = (List<object>)error.ResultParams
					});
				}
				return new UpdatePersonReturn
				{
					TransactionId = result.TransactionId,
					Errors = updateErrors
				};
			}
			catch (Exception ex)
			{
				Log.Error("Error in Person Registration Service adapter.UpdatePeople : " + ex);
				return null;
			}
		}


		public UpdatePersonReturn ReplacePeople(List<Person> people)
		{
			if (!_connected)
			{
				return null;
			}
			try
			{
				List<UpdatePersonError> updateErrors = new List<UpdatePersonError>();

				Talrelia.Services.UpdatePersonReturn result = _proxy.ReplacePeople(people);
				// map the service contract errors object to the module type.
				foreach (Talrelia.Services.UpdatePersonError error in result.Errors)
				{
					updateErrors.Add(new UpdatePersonError
					{
						PersonInError = error.PersonInError,
						Result = (UpdatePersonError.ResultCode)error.Result,
						ResultParams = (List<object>)error.ResultParams
					});
				}
				return new UpdatePersonReturn
				{
					TransactionId = result.TransactionId,
					Errors = updateErrors
				};
			}
			catch (Exception ex)
			{
				Log.Error("Error in Person Registration Service adapter.ReplacePeople : " + ex);
				return null;
			}
		}

		public void UpdateRegistrationActions(List<RegistrationAction> regActions)
		{
			// When disconnected the update is dropped, and service errors are only logged, so the
			// caller gets no sign of failure.
			if (_connected)
			{
				try
				{
					_proxy.UpdateRegistrationActions(regActions);
				}
				catch (Exception ex)
				{
					Log.Error("Error in Person Registration Service adapter.UpdateRegistrationActions : " + ex);
				}
			}
		}

		/// <summary>
		/// Person Registration data source name.
		/// </summary>
		public string DataSourceName
		{
			get { return _dataSourceName; }
			set { _dataSourceName = value; }
		}

		#region events from service implementation
		public void PeopleUpdated(int transactionNumber, List<Person> people)
		{
			// Raising on a Task returns the service callback at once; nothing observes the task,
			// so exceptions from raising are logged here or would be lost.
			Task.Factory.StartNew(() =>
				{
					try
					{
						PersonsChanged(transactionNumber, people);
					}
					catch (Exception e)
					{
						Log.Error("*-*-*-*- Exception in PeopleUpdated: " + e.ToString());
					}
				});
		}

		public void IdentitiesUpdated(int transactionNumber, List<Identity> idents)
		{
			// not supported by person registration
		}

		public void RegistrationActionsUpdated(List<RegistrationAction> regActions)
		{
			Task.Factory.StartNew(() =>
				{
					try
					{
						// The cache is updated before the event is raised, so handlers that call
						// GetRegistrationActions see the new list.
						_regActions = regActions;
						RegistrationAttributesUpdated(regActions);
					}
					catch (Exception e)
					{
						Log.Error("*-*-*-*- Exception in RegistrationActionsUpdated: " + e.ToString());
					}
				});
		}

		public void PersonSelfRegistrationStarted()
		{
			Task.Factory.StartNew(() =>
				{
					if (PersonsSelfRegistrationStarted != null)
					{
						PersonsSelfRegistrationStarted();
					}
				});
		}

		public void PersonSelfRegistrationStopped()
		{
			Task.Factory.StartNew(() =>
				{
					if (PersonsSelfRegistrationStopped != null)
					{
						PersonsSelfRegistrationStopped();
					}
				});
		}

		public void ServiceInitialisationStatusChanged(ServiceInitialisationStatus status, string serviceName)
		{
		}
		
		public void PersonRegistrationServiceReset(List<Person> people)
		{
			Task.Factory.StartNew(() =>
				{
					// Read when the task runs rather than when the callback arrived, so a meeting
					// that disconnected in between suppresses the reset.
					if (_meetingOpen)
					{
						// only want to reset if the meeting is still running.
						if (DataSourceReset != null)
						{
							DataSourceReset();
						}
					}
				});
		}
		#endregion

		#region helper methods
		/// <summary>
		/// _proxy is assigned only after the proxy constructor returns; if a later Subscribe
		/// throws, _proxy stays set with only the earlier topics subscribed.
		/// </summary>
		private void CreateProxy(string endpointAddress)
		{
            ThreadPool.QueueUserWorkItem(obj =>
			{
			    try
			    {
                    Log.Verbose ("ServiceDataAdapter - CreateProxy " + endpointAddress);
                    _proxy = new PersonRegistrationServiceProxy(this, "PersonRegistrationServiceClient", endpointAddress);
                    // One subscription per service notification, all under the same subscriber
                    // name.
                    _proxy.Subscribe(PersonRegistrationServiceSubscriptionTopics.PeopleUpdated, "PersonRegServiceAdaptor");
                    _proxy.Subscribe(PersonRegistrationServiceSubscriptionTopics.RegistrationActionsUpdated, "PersonRegServiceAdaptor");
                    _proxy.Subscribe(PersonRegistrationServiceSubscriptionTopics.PersonSelfRegistrationStarted, "PersonRegServiceAdaptor");
                    _proxy.Subscribe(PersonRegistrationServiceSubscriptionTopics.PersonSelfRegistrationStopped, "PersonRegServiceAdaptor");                    
		            _proxy.Subscribe ( PersonRegistrationServiceSubscriptionTopics.PersonRegistrationServiceReset, "PersonRegServiceAdaptor" );
                    Log.Verbose ("ServiceDataAdapter - CreateProxy finished");
                }
                catch (Exception ex)
                {
                    Log.Error ( "Exception PersonRegistrationModule.ServiceDataAdaptor.CreateProxy: " + ex.ToString () );
                }
				finally
				{
					_createProxyResetEvent.Set();
				}
			});
		}

		private void CloseProxy()
		{
			if (_proxy != null)
			{
				// Clearing the field lets GetValidIdentityTypes and the check after the wait in
				// EndpointAddressChanged see that no proxy exists.
				_proxy.UnsubscribeFromAllTopicsAndDispose();
				_proxy = null;
			}
		}
		#endregion

		#region event handlers
		private void EndpointAddressChanged(string newAddress)
		{
			// The old proxy is disposed before the address is checked, so even an empty address
			// disconnects it.
			CloseProxy();

			// A null or empty address resets to the constructor's state, except that the action
			// list becomes empty rather than staying null.
			if (String.IsNullOrEmpty(newAddress))
			{
				_connected = false;
				_regActions = new List<RegistrationAction>();
				_error = ServiceConnectorError.NotConfigured;
				return;
			}

			// Resetting first keeps a stale signal from releasing the wait below before this
			// creation finishes.
			_createProxyResetEvent.Reset();
			CreateProxy("net.tcp://" + newAddress);
			// Blocks this event thread for up to 60,000 ms; the wait result is ignored, so a
			// timeout shows up only as _proxy still being null.
			_createProxyResetEvent.WaitOne(1000 * 60);
			if (_proxy == null)
			{
				Log.Error("Error in Person Registration Service adapter.EndpointAddressChanged : proxy not created");
				_connected = false;
				_regActions = new List<RegistrationAction>();
				_error = ServiceConnectorError.NotConfigured;
				return;
			}
			try
			{
				// If fetching the actions fails, the error is logged and _regActions keeps its
				// previous value, but the adapter still counts as connected.
				_regActions = _proxy.GetRegistrationActions();
			}
			catch (Exception ex)
			{
				Log.Error("Error in Person Registration Service adapter.EndpointAddressChanged : " + ex);
			}
			_connected = true;
			_error = ServiceConnectorError.NoError;
		}

		private void MeetingConnected(MeetingConnectedData data)
		{
			// DataSourceReset is raised synchronously on the event thread here, not on a Task as
			// the service reset callback does.
			_meetingOpen = true;
            if (DataSourceReset != null)
            {
                DataSourceReset();
            }
		}

		private void MeetingDisconnected(object o)
		{
			// Clearing the flag stops later service reset callbacks from raising DataSourceReset
			// until the next meeting connects.
			_meetingOpen = false;
			if (DataSourceFaulted != null)
			{
				DataSourceFaulted();
			}
		}
		#endregion
	}
}
