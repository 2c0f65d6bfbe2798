/*
 * The receiver's channel and addressing mode, as the hub's ReceiverData reports them, and the edited
 * copies the change dialog works on; its OK sends them to the hub's receiver.
 */
namespace ClickStatusManager
{
  using System;
  using System.Collections.Generic;
  using System.ServiceModel;
  using System.Windows.Threading;
  using ClickManagementAPI;
  using ClickManagementAPIProxy;
  using Microsoft.Practices.Composite.Events;
  using Microsoft.Practices.Composite.Presentation.Commands;
  using SubscriptionServices;
  using Talrelia.Modules.Shared.Events;
  using Talrelia.MVVM;

  public interface IClickStatusManagerViewModel
  {
  }

  /// <summary>
  /// Also the subscription callback: the management proxy delivers events to OnEvent.
  /// </summary>
  public class ClickStatusManagerViewModel : ViewModelBase, IClickStatusManagerViewModel, ISubscriptionEvent
  {
    public ClickStatusManagerViewModel(IEventAggregator eventAggregator)
    {
      // The dispatcher of the constructing thread. OnEvent uses it to run property updates on that
      // thread, whatever thread the event arrives on.
      _dispatcher = Dispatcher.CurrentDispatcher;
      ChangeReceiverSettingsCommand = new DelegateCommand<object>(ChangeReceiverSettings);
      eventAggregator.GetEvent<HubConnectionEvent>().Subscribe(OnHubConnectionStatus);
    }

    // Subscribes to the receiver's state at <hub>clickmanagement once the hub is connected, as LicensedReceivers does.
    private void OnHubConnectionStatus(HubConnectionState hubConnectionState)
    {
      // Only a Connected state with a net.tcp address leads to a subscription; other states leave
      // the current proxy as it is.
      if (hubConnectionState.State != HubConnectionState.HubConnectionStates.Connected || !hubConnectionState.Address.StartsWith("net.tcp://"))
        return;
      // Only ReceiverData events are requested, the one payload OnEvent handles.
      var events = new List<string> { typeof(ReceiverData).FullName };
      var endpoint = new EndpointAddress(new Uri(hubConnectionState.Address + "clickmanagement"), EndpointIdentity.CreateSpnIdentity(string.Empty));
      (_clickManagementProxy as IDisposable)?.Dispose();
      // No transport security, and no retry if the first subscribe fails.
      _clickManagementProxy = new ClickManagementAPIProxyFactory().CreateInstance(string.Empty, "ClickSystemManager", this, events,
        new NetTcpBinding { Security = new NetTcpSecurity { Mode = SecurityMode.None } }, endpoint, false);
    }

    // The hub answers with the receiver's new ReceiverData.
    private void ChangeReceiverSettings(object parameter)
    {
      // Sends the edited copies, not the displayed values; the displayed ones change only when the
      // hub's ReceiverData arrives.
      _clickManagementProxy.ConfigureReceiver(IsReceiverAddressModeDynamicTemp, ReceiverChannelNumberTemp);
    }

    public void OnEvent(EventBase payload)
    {
      var receiverData = payload as ReceiverData;
      if (receiverData != null)
      {
        // BeginInvoke queues the update and returns at once, so OnEvent does not wait for the UI
        // thread.
        _dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
        {
          ReceiverChannel = receiverData.Channel;
          ReceiverAddressingMode = receiverData.AddressingMode;
        }));
      }
    }

    #region Fields

    private readonly Dispatcher _dispatcher;
    private IClickManagementProxy _clickManagementProxy;

    private int _receiverChannel;
    private ReceiverData.ReceiverAddressingMode _receiverAddressingMode;
    private int _receiverChannelNumberTemp;
    private bool _isReceiverAddressModeDynamicTemp;

    #endregion

    #region Properties

    public DelegateCommand<object> ChangeReceiverSettingsCommand { get; private set; }

    public int ReceiverChannel
    {
      get { return _receiverChannel; }
      set { _receiverChannel = value; OnPropertyChanged("ReceiverChannel"); }
    }

    public ReceiverData.ReceiverAddressingMode ReceiverAddressingMode
    {
      get { return _receiverAddressingMode; }
      set { _receiverAddressingMode = value; OnPropertyChanged("ReceiverAddressingMode"); }
    }

    public int ReceiverChannelNumberTemp
    {
      get { return _receiverChannelNumberTemp; }
      set { _receiverChannelNumberTemp = value; OnPropertyChanged("ReceiverChannelNumberTemp"); }
    }

    public bool IsReceiverAddressModeDynamicTemp
    {
      get { return _isReceiverAddressModeDynamicTemp; }
      set { _isReceiverAddressModeDynamicTemp = value; OnPropertyChanged("IsReceiverAddressModeDynamicTemp"); }
    }

    #endregion
  }
}
