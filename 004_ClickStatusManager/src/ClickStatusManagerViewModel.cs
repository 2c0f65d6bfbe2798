/*
 * The receiver's channel and addressing mode, and the edited copies the change dialog works on.
 */
namespace ClickStatusManager
{
  using ClickManagementAPI;
  using Talrelia.MVVM;

  public interface IClickStatusManagerViewModel
  {
  }

  public class ClickStatusManagerViewModel : ViewModelBase, IClickStatusManagerViewModel
  {
    #region Fields

    private int _receiverChannel;
    private ReceiverData.ReceiverAddressingMode _receiverAddressingMode;
    private int _receiverChannelNumberTemp;
    private bool _isReceiverAddressModeDynamicTemp;

    #endregion

    #region Properties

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
