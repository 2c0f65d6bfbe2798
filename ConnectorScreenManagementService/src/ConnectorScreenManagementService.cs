/*
 * Tracks the custom standby screens that each connected basestation reports, merges them into one
 * hub-wide view for subscribers, and sends the selected home and link screens back out to the
 * basestations. Basestation add and remove events keep a dictionary of per-UID entries. Inbound
 * screen-link messages fill those entries, and a completion message marks an entry valid and
 * triggers CheckScreenData. CheckScreenData derives the hub state from the valid entries,
 * publishes two events and queues per-basestation commands. The router drains that queue one
 * message at a time, while a periodic callback rebuilds address-0 commands from the current state;
 * _lock guards all shared fields.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using APIInterfaces;
using BasestationRouterInterface;
using Connector.RadioMessaging;
using ConnectorMessaging;
using HandsetState;
using Talrelia.Diagnostics;
using SubscriptionServices;

namespace ConnectorScreenManagementAPI
{
	/// <summary>
	/// WCF's concurrency setting governs only service calls, not the monitor event or the router
	/// callbacks, so those paths still go through _lock.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
	public class ConnectorScreenManagementService : IConnectorScreenManagementAPISubscriptionService, IMessageCallback
	{
		private const string HomeScreenDefault = "TALRELIA Default Logo";
		private const string LinkScreenDefault = "<None>";
		
		/// <summary>
		/// Filled under _lock by QueueMessagesForBasestations and drained without the lock by
		/// SendLinkScreenMessageToBasestationCallback; ConcurrentQueue lets the two sides work
		/// without sharing a lock.
		/// </summary>
		private ConcurrentQueue<byte[]> _basestationLinkMessagesQueue =new ConcurrentQueue<byte[]>();

		private string _hubUID;
		private SubscriptionServices.ISubscriberAccess _subscriberAccess;
		private CustomScreenDataState _dataState;
		private string _configFullName;
		private string _homeScreen;
		private string _linkScreen;
		public LinkMenuDescriptionType _linkMenuDescription;
		public string _linkMenuDescriptionCustomValue;
		private List<CustomScreenInformation> _availableCustomScreens;
		/// <summary>
		/// Keyed by basestation UID. Only entries with Valid set count in CheckScreenData and
		/// receive queued commands.
		/// </summary>
		private Dictionary<uint, BasestationScreenInformation> _screenData;
		
		private object _lock = new object();

		public ConnectorScreenManagementService(IHubUID uidProvider, IBasestationRouter usbRouter, IBasestationMonitor basestationManager)
		{
			_hubUID = uidProvider.GetHubUID();
			Log.Info("Screen Management Service Starting");

			_screenData = new Dictionary<uint, BasestationScreenInformation>();

			_dataState = CustomScreenDataState.NotApplicable;
			_configFullName = string.Empty;
			_homeScreen = HomeScreenDefault;
			_linkScreen = LinkScreenDefault;
			_linkMenuDescription = LinkMenuDescriptionType.Default;
			_linkMenuDescriptionCustomValue = string.Empty;
			_availableCustomScreens = new List<CustomScreenInformation>();

			_subscriberAccess = new SubscriberAccess();
			// Each getter builds a fresh event from the current fields under _lock.
			_subscriberAccess.RegisterGetForType(typeof(CustomScreenListEvent).FullName, () => GetCustomScreenListEventObject());
			_subscriberAccess.RegisterGetForType(typeof(ActiveCustomScreensEvent).FullName, () => GetActiveCustomScreensEventObject());
			
			basestationManager.HubStatusUpdatedEvent += OnBasestationsChanged;
			
			usbRouter.SubscribeForInboundMessages((byte)BasestationFeature.ScreenLinkManagement, this);
			// With period 5000, the router collects the three address-0 commands built from
			// whatever state is current at that moment.
			usbRouter.AddGuaranteedRateCallback(5000, SendLinkScreenMessagesCallback);
			usbRouter.AddBackgroundPriorityCallback(SendLinkScreenMessageToBasestationCallback);
		}

		private void OnBasestationsChanged(object sender, UpdateData e)
		{
			lock (_lock)
			{
                if (e.Added != null)
                {
                    foreach (BaseStation add in e.Added)
                    {
                        // Dictionary.Add throws on a UID already present, so the same basestation
                        // must not be reported added twice without a removal between.
                        _screenData.Add(add.UID, new BasestationScreenInformation { Valid = false });
                    }
                }

                if (e.Removed != null)
                {
                    foreach (BaseStation remove in e.Removed)
                    {
                        _screenData.Remove(remove.UID);
                    }
                }

				// Removing the last valid basestation makes CheckScreenData fall back to the
				// default screens with state NotApplicable.
				CheckScreenData();
			}
		}

		private EventBase GetActiveCustomScreensEventObject()
		{
			EventBase retval;

			lock (_lock)
			{
				retval = new ActiveCustomScreensEvent(_hubUID, _homeScreen, _linkScreen, _linkMenuDescription, _linkMenuDescriptionCustomValue);
			}

			return retval;
		}

		private EventBase GetCustomScreenListEventObject()
		{
			EventBase retval;

			lock (_lock)
			{
				retval = new CustomScreenListEvent(_hubUID, _dataState, _configFullName, _availableCustomScreens);
			}

			return retval;
		}

		#region ISubscriptionService Implementation

		public List<EventBase> Subscribe(List<string> eventTypes, string subscriberName)
		{
			return _subscriberAccess.Subscribe(eventTypes, subscriberName);
		}

		public void KeepAlive()
		{
		}

		public void Dispose()
		{
			((IDisposable)_subscriberAccess).Dispose();
		}
		
		#endregion

		public void SetActiveCustomScreens(string homeScreen, string linkScreen, LinkMenuDescriptionType linkMenuDescription, string linkMenuDescriptionCustomValue)
		{
			lock (_lock)
			{
				_homeScreen = homeScreen;
				_linkScreen = linkScreen;
				_linkMenuDescription = linkMenuDescription;
				_linkMenuDescriptionCustomValue = linkMenuDescriptionCustomValue;
				
				// The nested lock in the getter is reentrant on the same thread, so it does not
				// block. The values are not checked against the available screens, and the next
				// completed report from a basestation overwrites them in CheckScreenData.
				_subscriberAccess.Publish(GetActiveCustomScreensEventObject());

				QueueMessagesForBasestations();
			}
		}

		#region IMessageCallback Implementation

		public void OnNewMessage(byte[] message, uint basestation, string location)
		{
			lock (_lock)
			{
				BasestationSubFeature messageType = (BasestationSubFeature)MessageHelpers.ExtractMessageSubFeature(message);
				
				// The address is matched against the UID keys, so messages from basestations not
				// in _screenData are dropped.
				uint address = MessageHelpers.ExtractMessageAddress(message);

				if (_screenData.TryGetValue(address, out var bssInfo))
				{
					switch (messageType)
					{
						case BasestationSubFeature.ActiveCustomScreensNameReport:
							CustomScreenName screenName = CustomScreenName.FromBytes(message);
							// Name reports accumulate until a Complete message sets Valid; the
							// first name after a completed list starts a new list. For example, A,
							// B, Complete gives [A, B] with Valid set; a later report C clears the
							// list to [C] and unsets Valid. The merged state is not recomputed
							// until the next Complete.
							if (bssInfo.Valid)
							{
								// A new report has begun; discard the previously completed list
								bssInfo.ScreenList.Clear();
								bssInfo.Valid = false;
							}
							bssInfo.ScreenList.Add(new CustomScreenInformation { Name = screenName.ScreenName, IsRoot = screenName.IsRoot != 0 });
							break;
						case BasestationSubFeature.ActiveCustomScreensLink:
							ActiveCustomScreenLink linkReport = ActiveCustomScreenLink.FromBytes(message);
							switch (linkReport.Link)
							{
								case ScreenLinkType.Home:
									bssInfo.HomeScreen = linkReport.Name;
									break;
								case ScreenLinkType.Link:
									bssInfo.LinkScreen = linkReport.Name;
									break;
								default:
									break;
							}
							break;
						case BasestationSubFeature.ActiveLinkMenuDescription:
							ActiveLinkMenuDescription linkMenuDescription = ActiveLinkMenuDescription.FromBytes(message);
							// The radio and API enum types differ, so the value is carried across
							// by its byte value.
							bssInfo.LinkMenuDescription = (LinkMenuDescriptionType)(byte)linkMenuDescription.Description;
							bssInfo.LinkMenuDescriptionCustomValue = linkMenuDescription.DescriptionCustomValue;
							break;
						case BasestationSubFeature.ActiveCustomScreensComplete:
							CustomScreenListComplete info = CustomScreenListComplete.FromBytes(message);
							bssInfo.ConfigFullName = info.ConfigFullName;
							bssInfo.Valid = true;
							// Only a completion message triggers a recompute; name, link and
							// description reports just update the entry.
							CheckScreenData();
							break;
						default:
							// Don't care
							break;
					}
				}
			}
		}

		#endregion

		private void CheckScreenData()
		{
			lock (_lock)
			{
				// Three outcomes. With no valid entry, or with valid entries that all have an
				// empty config name, the defaults are used with state NotApplicable. If all valid
				// names match and are non-empty, the first valid entry's data is used with state
				// Available. If the names differ, for example "cfgA" and "cfgB", the defaults are
				// used with state NotReady.
				if (!_screenData.Values.Any(sd => sd.Valid))
				{
					_availableCustomScreens.Clear();
					_configFullName = string.Empty;
					_homeScreen = HomeScreenDefault;
					_linkScreen = LinkScreenDefault;
					_linkMenuDescription = LinkMenuDescriptionType.Default;
					_linkMenuDescriptionCustomValue = string.Empty;
					_dataState = CustomScreenDataState.NotApplicable;
					QueueMessagesForBasestations();
				}
				else
				{
					// Where is lazy, so First and All each enumerate it again; this stays
					// consistent because the dictionary is read under _lock.
					IEnumerable<BasestationScreenInformation> validScreenData = _screenData.Values.Where(sd => sd.Valid);

					BasestationScreenInformation firstValid = validScreenData.First();

					// Only ConfigFullName is compared. The screen list, links and description come
					// from whichever valid entry the dictionary enumerates first.
					if (validScreenData.All(sd => sd.ConfigFullName == firstValid.ConfigFullName))
					{
						if (string.IsNullOrEmpty(firstValid.ConfigFullName))
						{
							_availableCustomScreens.Clear();
							_configFullName = string.Empty;
							_homeScreen = HomeScreenDefault;
							_linkScreen = LinkScreenDefault;
							_linkMenuDescription = LinkMenuDescriptionType.Default;
							_linkMenuDescriptionCustomValue = string.Empty;
							_dataState = CustomScreenDataState.NotApplicable;
							QueueMessagesForBasestations();
						}
						else
						{
							// This is a copy, because a new name report clears the basestation's
							// own list and would otherwise empty the published list.
							_availableCustomScreens = new List<CustomScreenInformation>(firstValid.ScreenList);
							_configFullName = firstValid.ConfigFullName;
							_homeScreen = firstValid.HomeScreen;
							_linkScreen = firstValid.LinkScreen;
							_linkMenuDescription = firstValid.LinkMenuDescription;
							_linkMenuDescriptionCustomValue = firstValid.LinkMenuDescriptionCustomValue;
							_dataState = CustomScreenDataState.Available;
							QueueMessagesForBasestations();
						}
					}
					else
					{
						_availableCustomScreens.Clear();
						_configFullName = string.Empty;
						_homeScreen = HomeScreenDefault;
						_linkScreen = LinkScreenDefault;
						_linkMenuDescription = LinkMenuDescriptionType.Default;
						_linkMenuDescriptionCustomValue = string.Empty;
						_dataState = CustomScreenDataState.NotReady;
						QueueMessagesForBasestations();
					}
				}

				// Both events are published on every recompute, even when nothing has changed.
				_subscriberAccess.Publish(GetCustomScreenListEventObject());
				_subscriberAccess.Publish(GetActiveCustomScreensEventObject());
			}
		}

		private void QueueMessagesForBasestations()
		{
			lock (_lock)
			{
				foreach (var kvp in _screenData.Where(kvp => kvp.Value.Valid))
				{
					// Each valid basestation gets three commands addressed to its UID, in the
					// order home link, link screen, menu description.
					_basestationLinkMessagesQueue.Enqueue(new StandbyScreenLinkCommand(kvp.Key, ScreenLinkType.Home, _homeScreen).ToBytes());
					_basestationLinkMessagesQueue.Enqueue(new StandbyScreenLinkCommand(kvp.Key, ScreenLinkType.Link, _linkScreen).ToBytes());
					_basestationLinkMessagesQueue.Enqueue(new StandbyScreenMenuInfoCommand(kvp.Key, (Connector.RadioMessaging.LinkMenuDescriptionType)(byte)_linkMenuDescription, _linkMenuDescriptionCustomValue).ToBytes());
				}
			}
		}

		private List<byte[]> SendLinkScreenMessagesCallback()
		{
			List<byte[]> retval = new List<byte[]>();
			lock (_lock)
			{
				// Address 0 is used instead of a UID. The fields are read on each call, so changes
				// from SetActiveCustomScreens appear here even while the queue is still draining.
				retval.Add(new StandbyScreenLinkCommand(0, ScreenLinkType.Home, _homeScreen).ToBytes());
				retval.Add(new StandbyScreenLinkCommand(0, ScreenLinkType.Link, _linkScreen).ToBytes());
				retval.Add(new StandbyScreenMenuInfoCommand(0, (Connector.RadioMessaging.LinkMenuDescriptionType)(byte)_linkMenuDescription, _linkMenuDescriptionCustomValue).ToBytes());
			}
			
			return retval;
		}

		private byte[] SendLinkScreenMessageToBasestationCallback()
		{
			byte[] retval = null;
			// When the queue is empty, TryDequeue leaves retval null and the method returns null.
			_basestationLinkMessagesQueue.TryDequeue(out retval);
			return retval;
		}
	}

	/// <summary>
	/// Holds the per-basestation state built from inbound reports. ScreenList has no setter, but
	/// OnNewMessage still clears and adds to the list it returns.
	/// </summary>
	internal class BasestationScreenInformation
	{
		public List<CustomScreenInformation> ScreenList => _list;

		public string HomeScreen { get; set; }
		public string LinkScreen { get; set; }

		public LinkMenuDescriptionType LinkMenuDescription { get; set; }
		public string LinkMenuDescriptionCustomValue { get; set; }

		public string ConfigFullName { get; set; }
		public bool Valid { get; set; }

		private List<CustomScreenInformation> _list = new List<CustomScreenInformation>();
	}
}
