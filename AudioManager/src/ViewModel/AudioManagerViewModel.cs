/*
 * Holds the audio settings shown in the manager view and keeps them in step with a remote audio
 * service over WCF. A hub state of Connected makes it create a subscription proxy, whose callbacks
 * reach OnEvent and are queued on the UI dispatcher to set the connection flag or copy incoming
 * state into the fields without sending anything back. User edits flow the other way: enum and
 * mute setters call UpdateHandset at once, while slider and text edits restart a shared 300 ms
 * timer whose tick sends the full settings. Nothing is sent until a SubscribedEvent has set
 * Connected.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Windows.Threading;
using ConnectorAudioAPI;
using ConnectorAudioAPIProxy;
using Talrelia.Modules.Shared.Events;
using Talrelia.MVVM;
using Talrelia.SystemManager.AudioManager.View;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Commands;
using SubscriptionServices;

namespace Talrelia.SystemManager.AudioManager.ViewModel
{	
	/// <summary>
	/// Members take implicit values 0 to 12 in declaration order; UpdateHandset casts them to byte
	/// and HandleAudioStateChangedEvent casts incoming bytes back, so reordering members changes
	/// what is sent. An incoming byte above 12 still casts but matches no named member.
	/// </summary>
	public enum HPFValues
	{
		Hpf_25Hz,
		Hpf_31Hz,
		Hpf_40Hz,
		Hpf_50Hz,
		Hpf_63Hz,
		Hpf_79Hz,
		Hpf_100Hz,
		Hpf_126Hz,
		Hpf_159Hz,
		Hpf_200Hz,
		Hpf_252Hz,
		Hpf_317Hz,
		Hpf_400Hz,
	}

	public interface IAudioManagerViewModel
	{
		IAudioManagerView View { get; }
	}
	
	public class AudioManagerViewModel : ViewModelBase, IAudioManagerViewModel, ISubscriptionEvent, IDisposable
	{
		private const string ThisModule = "AudioManager";

		/// <summary>
		/// Taken from the constructing thread, so OnEvent's queued work runs on the thread that
		/// built this view model.
		/// </summary>
		private Dispatcher _dispatcher;

		private bool _connected;
		private string _errorMessage;
		/// <summary>
		/// One timer is shared by every slider and both description strings, so edits to several
		/// controls within 300 ms end in a single send.
		/// </summary>
		private DispatcherTimer _delayedUpdateTimer;
		
		private ConnectorAudioScenario _audioScenario;
		
		private ConnectorStreamDescriptionType _audioStream1Description;
		private string _audioStream1DescriptionString;
		
		private ConnectorStreamDescriptionType _audioStream2Description;
		private string _audioStream2DescriptionString;
		
		private bool _speakerMuted;
		private SliderControlViewModel _speakerVolume;
		private SliderControlViewModel _speakerEqHi;
		private SliderControlViewModel _speakerEqLo;
		private HPFValues _speakerHPF;
		
		private SliderControlViewModel _intMicComp;
		private SliderControlViewModel _intMicGain;
		private SliderControlViewModel _intMicEqHi;
		private SliderControlViewModel _intMicEqLo;
		private HPFValues _intMicHPF;

		private SliderControlViewModel _extMicComp;
		private SliderControlViewModel _extMicGain;
		private SliderControlViewModel _extMicEqHi;
		private SliderControlViewModel _extMicEqLo;
		private HPFValues _extMicHPF;

		private ConnectorAudioProxy _audioProxy;

		// Commands
		private DelegateCommand<object> _resetAllLevelsCommand;
		
		public AudioManagerViewModel(IAudioManagerView view ,IEventAggregator eventAggregator)
		{
			_dispatcher = Dispatcher.CurrentDispatcher;

			// Every edit calls Stop then Start, so the tick fires only once 300 ms have passed
			// since the last edit.
			_delayedUpdateTimer = new DispatcherTimer{ Interval = new TimeSpan(0,0,0,0,300) };
			_delayedUpdateTimer.Tick += SliderTimer_Tick;

			// SET DEFAULTS
			ErrorText = "Connecting to TALRELIA Connector Hub...";

			View = view;
			// Sets the view's DataContext to this instance, so the view's bindings resolve against
			// these properties.
			View.ViewModel = this;

			// audio
			_audioScenario = ConnectorAudioScenario.UserDefined;
			_audioStream1Description = ConnectorStreamDescriptionType.ScenarioName;
			_audioStream1DescriptionString = "1";
			_audioStream2Description = ConnectorStreamDescriptionType.ScenarioName;
			_audioStream2DescriptionString = "2";
			// Starts muted, so SpeakerOn is false in any send made before incoming state replaces
			// this field.
			_speakerMuted = true;
			// Only the range is set; each slider's Value starts at the 10 set in
			// SliderControlViewModel until incoming state or the user changes it.
			_speakerVolume = new SliderControlViewModel(_delayedUpdateTimer) { Minimum = 0, Maximum = 35}; 
			_speakerEqHi = new SliderControlViewModel(_delayedUpdateTimer) { Minimum = -9, Maximum = 9 }; 
			_speakerEqLo = new SliderControlViewModel(_delayedUpdateTimer) { Minimum = -9, Maximum = 9 };
            _speakerHPF = HPFValues.Hpf_25Hz;
            _intMicComp = new SliderControlViewModel(_delayedUpdateTimer) { Minimum = 0, Maximum = 6 }; 
			_intMicGain = new SliderControlViewModel(_delayedUpdateTimer) { Minimum = 0, Maximum = 95}; 
			_intMicEqHi = new SliderControlViewModel(_delayedUpdateTimer) { Minimum = -9, Maximum = 9 }; 
			_intMicEqLo = new SliderControlViewModel(_delayedUpdateTimer) { Minimum = -9, Maximum = 9 };
		    _intMicHPF = HPFValues.Hpf_25Hz;
			_extMicComp = new SliderControlViewModel(_delayedUpdateTimer) { Minimum = 0, Maximum = 6 }; 
			_extMicGain = new SliderControlViewModel(_delayedUpdateTimer) { Minimum = 0, Maximum = 95 }; 
			_extMicEqHi = new SliderControlViewModel(_delayedUpdateTimer) { Minimum = -9, Maximum = 9 }; 
			_extMicEqLo = new SliderControlViewModel(_delayedUpdateTimer) { Minimum = -9, Maximum = 9 }; 
			_extMicHPF = HPFValues.Hpf_25Hz;

			// command
			_resetAllLevelsCommand = new DelegateCommand<object>(OnResetLevels);

			_audioScenario = ConnectorAudioScenario.UserDefined;
						
			// subscribe to connector comms state
			eventAggregator.GetEvent<HubConnectionEvent>().Subscribe(OnHubConnectionStatus);
		}

		// Commands
		public DelegateCommand<object> ResetLevelsCommand
		{
			get
			{
				return _resetAllLevelsCommand;
			}
		}
		
		public string ErrorText
		{
			get
			{
				return _errorMessage;
			}
			set
			{
				_errorMessage = value;
				OnPropertyChanged("ErrorText");
			}
		}
		
		public bool Connected
		{
			get
			{
				return _connected;
			}
			set
			{
				_connected = value;
				OnPropertyChanged("Connected");
			}
		}

		public bool SpeakerMuted
		{
			get
			{
				return _speakerMuted;
			}
			// Sends immediately and raises no PropertyChanged; a view showing it refreshes only
			// when HandleAudioStateChangedEvent raises SpeakerMuted.
			set
			{
				_speakerMuted = value;
				UpdateHandset();
			}
		}

		public ConnectorAudioScenario AudioScenario
		{
			get
			{
				return _audioScenario;
			}
			set
			{
				_audioScenario = value;
				UpdateHandset();
			}
		}

		public ConnectorStreamDescriptionType AudioStream1Description
		{
			get
			{
				return _audioStream1Description;
			}
			set
			{
				_audioStream1Description = value;
				UpdateHandset();
			}
		}

		public string AudioStream1DescriptionString
		{
			get
			{
				return _audioStream1DescriptionString;
			}
			// Text changes go through the debounce timer rather than UpdateHandset, so a run of
			// changes sends once, 300 ms after the last one.
			set
			{
				_audioStream1DescriptionString = value;
				_delayedUpdateTimer.Stop();
				_delayedUpdateTimer.Start();
			}
		}

		public ConnectorStreamDescriptionType AudioStream2Description
		{
			get
			{
				return _audioStream2Description;
			}
			set
			{
				_audioStream2Description = value;
				UpdateHandset();
			}
		}

		public string AudioStream2DescriptionString
		{
			get
			{
				return _audioStream2DescriptionString;
			}
			set
			{
				_audioStream2DescriptionString = value;
				_delayedUpdateTimer.Stop();
				_delayedUpdateTimer.Start();
			}
		}

		public SliderControlViewModel SpeakerVolume
		{
			get
			{
				return _speakerVolume;
			}
		}

		public SliderControlViewModel SpeakerEqHi
		{
			get
			{
				return _speakerEqHi;
			}
		}

		public SliderControlViewModel SpeakerEqLo
		{
			get
			{
				return _speakerEqLo;
			}
		}

		public HPFValues SpeakerHPF
		{
			get
			{
				return _speakerHPF;
			}
			set
			{
				_speakerHPF = value;
				UpdateHandset();
			}
		}

		public SliderControlViewModel IntMicComp
		{
			get
			{
				return _intMicComp;
			}
		}

		public SliderControlViewModel IntMicGain
		{
			get
			{
				return _intMicGain;
			}
		}

		public SliderControlViewModel IntMicEqHi
		{
			get
			{
				return _intMicEqHi;
			}
		}

		public SliderControlViewModel IntMicEqLo
		{
			get
			{
				return _intMicEqLo;
			}
		}

		public HPFValues IntMicHPF
		{
			get
			{
				return _intMicHPF;
			}
			set
			{
				_intMicHPF = value;
				UpdateHandset();
			}
		}

		public SliderControlViewModel ExtMicComp
		{
			get
			{
				return _extMicComp;
			}
		}

		public SliderControlViewModel ExtMicGain
		{
			get
			{
				return _extMicGain;
			}
		}

		public SliderControlViewModel ExtMicEqHi
		{
			get
			{
				return _extMicEqHi;
			}
		}

		public SliderControlViewModel ExtMicEqLo
		{
			get
			{
				return _extMicEqLo;
			}
		}

		public HPFValues ExtMicHPF
		{
			get
			{
				return _extMicHPF;
			}
			set
			{
				_extMicHPF = value;
				UpdateHandset();
			}
		}

		/// <summary>
		/// Also called by SubscribeToFeature to release the old proxy before a new one is made;
		/// with no proxy yet it does nothing.
		/// </summary>
		public void Dispose()
		{
			if(_audioProxy!=null)
				(_audioProxy as SubscriptionServiceProxyBase<IConnectorAudioAPISubscriptionService>).Abort();
		}

		#region IAudioManagerViewModel implementation
		public IAudioManagerView View { get; set; }
		#endregion

		#region ISubscriptionEvent

		/// <summary>
		/// The payload's full type name is read first and matched inside the queued action; the
		/// three handled names are the notification types requested in SubscribeToFeature, and any
		/// other type is ignored.
		/// </summary>
		public void OnEvent(EventBase payload)
		{
			// our callback incoming event has come in

			// test on type of payload
			string eventType = payload.GetType().FullName;

			// forward to dispatcher
			_dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
			{
				switch (eventType)
				{
					case "ConnectorAudioAPI.AudioStateEvent":
						// Applies remote state straight into the fields, so this path never
						// triggers a send back to the service.
						HandleAudioStateChangedEvent(payload as AudioStateEvent);
						break;
					case "SubscriptionServices.SubscribedEvent":
						// From here on UpdateHandset and OnResetLevels send requests; settings
						// edited while disconnected are not replayed at this point.
						Connected = true;
						ErrorText = string.Empty;
						break;
					case "SubscriptionServices.FaultedEvent":
						// Sends stop until a new SubscribedEvent; the proxy itself stays until the
						// next Connected hub state replaces it.
						Connected = false;
						ErrorText = "Connection broken to TALRELIA Connector Hub";
						break;
					default:
						break;
				}
			}));
		}

		#endregion

		private void SliderTimer_Tick(object sender, EventArgs e)
		{
			// Stopping first makes one burst of edits produce one send; the next edit starts the
			// timer again.
			_delayedUpdateTimer.Stop();
			UpdateHandset();
		}

		/// <summary>
		/// Only Connected leads to a subscription; the other handled states change ErrorText alone,
		/// and Disconnected leaves Connected untouched because only a FaultedEvent clears it. Each
		/// Connected state creates a fresh proxy.
		/// </summary>
		private void OnHubConnectionStatus(HubConnectionState hubConnectionState)
		{
			switch (hubConnectionState.State)
			{
				case HubConnectionState.HubConnectionStates.Disconnected:
					ErrorText = "Trying to connect...";
					break;
				case HubConnectionState.HubConnectionStates.BadVersion:
					ErrorText = string.Format(Properties.Resources.CanOnlyRunAgainsVersion, "2");
					break;
				case HubConnectionState.HubConnectionStates.Connected:
					// subscribe to network service
					ErrorText = "Initializing";
					SubscribeToFeature(hubConnectionState.Address);
					break;
			}
		}

		private void SubscribeToFeature(string address)
		{
			try
			{
				// create proxy
				var proxyFactory = new ConnectorAudioProxyFactory();

				// add to list of asked for notifications to receive
				var notificationsToReceive = new List<string>
				{
					typeof(SubscribedEvent).FullName,
					typeof(FaultedEvent).FullName,
                    typeof(AudioStateEvent).FullName
				};

				// setup WCF parameters

				Binding proxyEPBinding = null;
				if (address.StartsWith("net.pipe://"))
				{
					proxyEPBinding = new NetNamedPipeBinding();
				} else if(address.StartsWith("net.tcp://"))
				{
					proxyEPBinding = new NetTcpBinding() { Security = new NetTcpSecurity() { Mode = SecurityMode.None } };
				}
				if (proxyEPBinding == null)
					return;
				// The feature name is appended as plain text, so a hub address ending in "/" gets
				// "audio" as its last path segment; new Uri throws on a malformed result, which
				// lands in the catch below.
				var proxyEPAddress = new EndpointAddress(new Uri(address + "audio"), EndpointIdentity.CreateSpnIdentity(string.Empty)); // address + audio feature name

				// release any previous proxy before creating a new one
				Dispose();
				// Cleared before CreateInstance so that, if creation throws, the field is null
				// rather than pointing at the aborted proxy.
				_audioProxy = null;

				// pass the listenerAPI to the proxy
				_audioProxy = proxyFactory.CreateInstance(
					string.Empty,
					"SystemManager",
					this,
					notificationsToReceive,
					proxyEPBinding,
					proxyEPAddress,
					false
											);
			}
			catch
			{
				// Every failure, a malformed address included, ends in this one message; the
				// exception details are discarded.
				ErrorText = "Problem";
			}
		}

		/// <summary>
		/// Always sends the complete settings rather than only the changed field, so every edit
		/// path ends here, and it returns early while disconnected. Slider ints are cast unchecked:
		/// a gain of 95 stays byte 95 and an EQ of -9 becomes sbyte -9, while an int such as 300
		/// would truncate to byte 44.
		/// </summary>
		private void UpdateHandset()
		{
			// sent whole options to handset
			if (!_connected)
				return;

			try
			{
				_audioProxy.RequestSetAudioSettings(new ConnectorAudioSettings
				{
					Scenario = AudioScenario,
					Stream1Description = _audioStream1Description,
					Stream1UserDefinedText = _audioStream1DescriptionString,
					Stream2Description = _audioStream2Description,
					Stream2UserDefinedText = _audioStream2DescriptionString,
					SpeakerOn = !_speakerMuted,
					SpeakerVolume = (byte)SpeakerVolume.Value,
					SpeakerEqHi = (sbyte)SpeakerEqHi.Value,
					SpeakerEqLo = (sbyte)SpeakerEqLo.Value,
					SpeakerHpf = (byte)_speakerHPF,
					IntMicCompression = (byte)IntMicComp.Value,
					IntMicGain = (byte)IntMicGain.Value,
					IntMicEqHi = (sbyte)IntMicEqHi.Value,
					IntMicEqLo = (sbyte)IntMicEqLo.Value,
					IntMicHpf = (byte)_intMicHPF,
					ExtMicCompression = (byte)ExtMicComp.Value,
					ExtMicGain = (byte)ExtMicGain.Value,
					ExtMicEqHi = (sbyte)ExtMicEqHi.Value,
					ExtMicEqLo = (sbyte)ExtMicEqLo.Value,
					ExtMicHpf = (byte)_extMicHPF,
				});
			}
			catch (Exception ex)
			{
				ErrorText = "Failed to send audio settings: " + ex.Message;
			}
		}
		
		/// <summary>
		/// Sends fixed default levels while keeping the current scenario, descriptions and mute
		/// state; an Hpf of 0 corresponds to Hpf_25Hz. Local fields are left unchanged, so the
		/// sliders move only when an AudioStateEvent arrives.
		/// </summary>
		private void OnResetLevels(object obj)
		{
			// reset button pressed

			if (!_connected)
				return;

			try
			{
				_audioProxy.RequestSetAudioSettings(new ConnectorAudioSettings
				{
					Scenario = AudioScenario,
					Stream1Description = _audioStream1Description,
					Stream1UserDefinedText = _audioStream1DescriptionString,
					Stream2Description = _audioStream2Description,
					Stream2UserDefinedText = _audioStream2DescriptionString,
					SpeakerOn = !_speakerMuted,
					SpeakerVolume = 12,
					SpeakerEqHi = 0,
					SpeakerEqLo = 0,
					SpeakerHpf = 0,
					IntMicCompression = 2,
					IntMicGain = 30,
					IntMicEqHi = 0,
					IntMicEqLo = 0,
					IntMicHpf = 0,
					ExtMicCompression = 0,
					ExtMicGain = 40,
					ExtMicEqHi = 0,
					ExtMicEqLo = 0,
					ExtMicHpf = 0,
				});
			}
			catch (Exception ex)
			{
				ErrorText = "Failed to reset levels: " + ex.Message;
			}
		}

		/// <summary>
		/// Writes fields directly, bypassing the setters, so applying remote state never restarts
		/// the timer or calls UpdateHandset and cannot echo the settings back. Each slider gets its
		/// public _value set and then raises Value so its bindings refresh.
		/// </summary>
		private void HandleAudioStateChangedEvent(AudioStateEvent newAudioState)
		{
			_audioScenario = newAudioState.Settings.Scenario;
			OnPropertyChanged("AudioScenario");
			_audioStream1Description = newAudioState.Settings.Stream1Description;
			OnPropertyChanged("AudioStream1Description");
			_audioStream1DescriptionString = newAudioState.Settings.Stream1UserDefinedText;
			OnPropertyChanged("AudioStream1DescriptionString");
			_audioStream2Description = newAudioState.Settings.Stream2Description;
			OnPropertyChanged("AudioStream2Description");
			_audioStream2DescriptionString = newAudioState.Settings.Stream2UserDefinedText;
			OnPropertyChanged("AudioStream2DescriptionString");
			_speakerMuted = !newAudioState.Settings.SpeakerOn;
			OnPropertyChanged("SpeakerMuted");
			_speakerVolume._value = newAudioState.Settings.SpeakerVolume;
			_speakerVolume.TriggerOnValuePropertyChanged();
			_speakerEqHi._value = newAudioState.Settings.SpeakerEqHi;
			_speakerEqHi.TriggerOnValuePropertyChanged();
			_speakerEqLo._value = newAudioState.Settings.SpeakerEqLo;
			_speakerEqLo.TriggerOnValuePropertyChanged();
			_speakerHPF = (HPFValues)newAudioState.Settings.SpeakerHpf;
			OnPropertyChanged("SpeakerHPF");
			_intMicComp._value = newAudioState.Settings.IntMicCompression;
			_intMicComp.TriggerOnValuePropertyChanged();       
			_intMicGain._value = newAudioState.Settings.IntMicGain;
			_intMicGain.TriggerOnValuePropertyChanged();
			_intMicEqHi._value = newAudioState.Settings.IntMicEqHi;
			_intMicEqHi.TriggerOnValuePropertyChanged();
			_intMicEqLo._value = newAudioState.Settings.IntMicEqLo;
			_intMicEqLo.TriggerOnValuePropertyChanged();
			_intMicHPF = (HPFValues)newAudioState.Settings.IntMicHpf;
			OnPropertyChanged("IntMicHPF");
			_extMicComp._value = newAudioState.Settings.ExtMicCompression;
			_extMicComp.TriggerOnValuePropertyChanged();
			_extMicGain._value = newAudioState.Settings.ExtMicGain;
			_extMicGain.TriggerOnValuePropertyChanged();
			_extMicEqHi._value = newAudioState.Settings.ExtMicEqHi;
			_extMicEqHi.TriggerOnValuePropertyChanged();
			_extMicEqLo._value = newAudioState.Settings.ExtMicEqLo;
			_extMicEqLo.TriggerOnValuePropertyChanged();
			_extMicHPF = (HPFValues)newAudioState.Settings.ExtMicHpf;
			OnPropertyChanged("ExtMicHPF");
		}

	}
}
