/*
 * Fans display requests out to the subscribed hub connections and folds their replies and events
 * into one view of the display feature. Each display or popup call starts one task per subscribed
 * DisplayStateProxy in _proxies and waits for all of them under lock (this). A display call counts
 * as successful if any hub returned Success, and that sets _isDisplayOpen. Feature-status,
 * modal-state and fault events update the proxy keyed by the event's EndpointUID. After a
 * modal-state or fault event, CheckHubStates closes the display if a proxy lost its mode, then
 * raises AggregateFeatureUsageStateUpdate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using APIInterfaces;
using APIInterfaces.Display;
using APIProxiesShared;
using SubscriptionServices;

namespace DisplayAPIProxy
{
	public class DisplayHubManager : SubscriptionServiceProxyAggregatorBase<DisplayStateProxy, DisplayStateProxyFactory>, IDisposable
	{
		#region Constructors
		public DisplayHubManager()
		{
			_eventDispatcher.RegisterHandlerForType(typeof(FeatureStatusEvent), FeatureAvailabilityChanged);
			_eventDispatcher.RegisterHandlerForType(typeof(ModalStateEvent), HandleModalStateEvent);
		}
		#endregion
		
		#region Events
		/// <summary>
		/// Starts with an empty delegate, so CheckHubStates can raise the event with no null check
		/// when nobody has subscribed.
		/// </summary>
		public event AggregateFeatureUsageStateEventHandler AggregateFeatureUsageStateUpdate
            = delegate { };
		#endregion

		#region Properties
	
		#endregion

		#region Fields
		
		#endregion

		#region Methods

		// Dispose
		public override void Dispose()
		{
			base.Dispose();
		}

		// Interface Methods
		public bool DisplayMessages(List<MessageInformation> messages)
		{
			// The outer lock serialises this call with the other display and popup calls; _proxies
			// is locked only while the tasks are started, not while they are awaited.
			lock (this)
			{
				List<Task<APIMethodInvocationResult>> invocations = new List<Task<APIMethodInvocationResult>>();

				lock (_proxies)
				{
					foreach (DisplayStateProxy tempProxy in _proxies.Values.Where(p => p.Subscribed))
					{
						// copy to temp for closure
						var temp = tempProxy;

						// Each hub call runs on its own task so that hubs are contacted in
						// parallel; temp gives each lambda its own proxy reference.
						invocations.Add(Task<APIMethodInvocationResult>.Factory.StartNew(() => temp.DisplayMessages(messages)));
					}
				}

				try
				{
					// If any hub call threw, WaitAll raises AggregateException once every task has
					// finished. The exception is swallowed because the status check below skips
					// faulted tasks.
					Task.WaitAll(invocations.ToArray());
				}
				catch (AggregateException)
				{
				}

				// One successful hub is enough: with two hubs where one faults and one returns
				// Success, the display is marked open and true is returned. Unlike DisplayIdentity
				// and DisplayScores, a failed call here returns false even if _isDisplayOpen is
				// already true.
				if (invocations.Any(t => t.Status == TaskStatus.RanToCompletion && t.Result.Result == APIMethodInvocationResultType.Success))
				{
					_isDisplayOpen = true;
					return true;
				}

				return false;
			}
		}

		public bool DisplayIdentity(FixedIdentityType fixedIdentityType, bool alert)
		{
			List<Task<APIMethodInvocationResult>> invocations = new List<Task<APIMethodInvocationResult>>();

			lock (this)
			{
				lock (_proxies)
				{
					foreach (DisplayStateProxy tempProxy in _proxies.Values.Where(p => p.Subscribed))
					{
						// copy to temp for closure
						var temp = tempProxy;

						invocations.Add(Task<APIMethodInvocationResult>.Factory.StartNew(() => temp.DisplayIdentity(fixedIdentityType, alert)));
					}
				}

				try
				{
					Task.WaitAll(invocations.ToArray());
				}
				catch (AggregateException)
				{
				}

				if (invocations.Any(t => t.Status == TaskStatus.RanToCompletion && t.Result.Result == APIMethodInvocationResultType.Success))
				{
					_isDisplayOpen = true;
				}

				// Returns the stored flag, so a failed call made after an earlier success still
				// reports true until CheckHubStates clears it.
				return _isDisplayOpen;
			} 
		}

		public bool DisplayScores(List<ScoreInformation> scores)
		{
		    lock (this)
		    {
                List<Task<APIMethodInvocationResult>> invocations = new List<Task<APIMethodInvocationResult>>();
		        foreach (DisplayStateProxy tempProxy in _proxies.Values.Where(p => p.Subscribed))
                {
                    // copy to temp for closure
                    var temp = tempProxy;

                    invocations.Add(Task<APIMethodInvocationResult>.Factory.StartNew(() => temp.DisplayScores(scores)));
                }

                try
                {
                    Task.WaitAll(invocations.ToArray());
                }
                catch (AggregateException)
                {
                }

                if (invocations.Any(t => t.Status == TaskStatus.RanToCompletion && t.Result.Result == APIMethodInvocationResultType.Success))
                {
                    _isDisplayOpen = true;
                }

                return _isDisplayOpen;
		    }
		}

		public void CloseDisplay()
		{
		    lock (this)
		    {
                // Acts only while a display is open; each subscribed proxy closes the handle it
                // requested, and proxies holding handle 0 send nothing.
                if (_isDisplayOpen)
                {
                    // Clear the modal display
                    foreach (DisplayStateProxy tempProxy in _proxies.Values.Where(p => p.Subscribed))
                    {
                        var temp = tempProxy;
                        // The close tasks are not awaited and _isDisplayOpen stays set; only
                        // CheckHubStates clears it.
                        Task.Factory.StartNew(() => temp.CloseModalDisplay());
                    }
                }
		    }
		}

        public void PopupIdentity(IIdentity identityToRouteTo, FixedIdentityType identityToDisplay, bool userCloseable, byte timeout, bool alert)
        {
            // Popups wait for all hubs as the display calls do, but they ignore the results and
            // leave _isDisplayOpen and the proxies' handle state unchanged.
            lock (this)
            {
                List<Task<APIMethodInvocationResult>> invocations = new List<Task<APIMethodInvocationResult>>();

                foreach (DisplayStateProxy tempProxy in _proxies.Values.Where(p => p.Subscribed))
                {
                    var temp = tempProxy;

                    invocations.Add(Task<APIMethodInvocationResult>.Factory.StartNew(() => temp.PopupIdentity(identityToRouteTo, identityToDisplay, userCloseable, timeout, alert)));
                }
                
                try
                {
                    Task.WaitAll(invocations.ToArray());
                }
                catch (AggregateException)
                {
                }
            }
        }

        public void PopupMessage(IIdentity identityToRouteTo, string message, bool userCloseable, byte timeout, bool alert)
        {
            lock (this)
            {
                List<Task<APIMethodInvocationResult>> invocations = new List<Task<APIMethodInvocationResult>>();

                // The single message is wrapped in a one-item list because the hub operation takes
                // a batch, along with the close and timeout options.
                MessageInformation messageInformation = new MessageInformation {IdentityToRouteTo = identityToRouteTo, Message = message, Alert = alert};
                List<MessageInformation> messagesInfo = new List<MessageInformation> {messageInformation};

                foreach (DisplayStateProxy tempProxy in _proxies.Values.Where(p => p.Subscribed))
                {
                    var temp = tempProxy;

                    invocations.Add(Task<APIMethodInvocationResult>.Factory.StartNew(() => temp.PopupMessages(messagesInfo, userCloseable, timeout)));
                }

                try
                {
                    Task.WaitAll(invocations.ToArray());
                }
                catch (AggregateException)
                {
                }
            }
        }
		#endregion

		#region Utilities

        protected override void HandleFaultedEvent(EventBase theEvent)
        {
            base.HandleFaultedEvent(theEvent);
            // The proxy is marked before the check, so a proxy that held a lock moves to Lost and
            // CheckHubStates then closes the display.
            _proxies[theEvent.EndpointUID].HandleFaulted();
            CheckHubStates();
        }

		// Handle FeatureStatusEvents
        private void FeatureAvailabilityChanged(EventBase theEvent)
        {
            
            if (theEvent is FeatureStatusEvent)
            {
                FeatureStatusEvent featureStatusEvent = (FeatureStatusEvent) theEvent;

                // Stores the licence and open flags on the proxy that sent the event; this event
                // raises no aggregate update.
                _proxies[featureStatusEvent.EndpointUID].HandleFeatureStatusUpdate(featureStatusEvent.Status);
            }
        }

        private void HandleModalStateEvent(EventBase theEvent)
        {
            if (theEvent is ModalStateEvent)
            {
                ModalStateEvent modalStateEvent = theEvent as ModalStateEvent;
                _proxies[modalStateEvent.EndpointUID].HandleModeHandleUpdate(modalStateEvent);

                
                // The proxy has already compared the new mode handle with its own, so the check
                // now sees any lost lock.
                CheckHubStates();
            }
        }

		#endregion

		/// <summary>
		/// Set when any subscribed hub accepts a display call; cleared only by CheckHubStates once
		/// a proxy reports its mode lost.
		/// </summary>
		private bool _isDisplayOpen;

        private void CheckHubStates()
        {
            if (_isDisplayOpen)
            {
                lock (_proxies)
                {
                    // Every proxy is checked, subscribed or not, and each one found Lost sends a
                    // close to all subscribed proxies.
                    foreach (DisplayStateProxy tempProxy in _proxies.Values)
                    {
                        if (tempProxy.ModeLost())
                        {
                            // Clear the modal display
                            foreach (DisplayStateProxy proxy in _proxies.Values.Where(p => p.Subscribed))
                            {
                                var temp = proxy;
                                Task.Factory.StartNew(() => temp.CloseModalDisplay());
                            }
                            _isDisplayOpen = false;
                        }
                    }
                }
            }

            AggregateFeatureUsageStateUpdate(GetAggregateFeatureUsageState());
        }

        /// <summary>
        /// The checks run in order, and All is true for an empty set, so having no proxies gives
        /// Unavailable. From the second check on, Unavailable hubs are ignored: {Available,
        /// Unavailable} gives Available and {InUseByThis, Unavailable} gives InUseByThis. Mixes
        /// such as {InUseByThis, Available}, or any InUseByOther, give InUseWithOther.
        /// </summary>
        private AggregateFeatureUsageState GetAggregateFeatureUsageState()
        {
            // unavailable
            if (_proxies.All(p => p.Value.GetDeviceFeatureAvailabilityState() == FeatureUsageState.Unavailable))
                return AggregateFeatureUsageState.Unavailable;

            // available
            if (_proxies.All(p => p.Value.GetDeviceFeatureAvailabilityState() == FeatureUsageState.Available || p.Value.GetDeviceFeatureAvailabilityState() == FeatureUsageState.Unavailable))
                return AggregateFeatureUsageState.Available;

            // in use with this
            if (_proxies.All(p => p.Value.GetDeviceFeatureAvailabilityState() == FeatureUsageState.InUseByThis || p.Value.GetDeviceFeatureAvailabilityState() == FeatureUsageState.Unavailable))
                return AggregateFeatureUsageState.InUseByThis;

            // in use with other
            return AggregateFeatureUsageState.InUseWithOther;
        }
	}
}
