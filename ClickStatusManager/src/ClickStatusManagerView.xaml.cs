/*
 * Shows the receiver status through a view model held in DataContext and opens a modal dialog for
 * changing the receiver's channel and addressing mode, seeded from their current values.
 */
namespace ClickStatusManager
{
  using System.Windows;
  using System.Windows.Controls;

  using ClickManagementAPI;

  /// <summary>
  /// Interaction logic for ClickStatusManagerView.xaml
  /// </summary>
  public partial class ClickStatusManagerView : UserControl, IClickStatusManagerView
  {
    #region Constructors

    public ClickStatusManagerView()
    {
      InitializeComponent();
    }

    #endregion

    #region ViewModel

    public IClickStatusManagerViewModel ViewModel
    {
      get { return this.DataContext as IClickStatusManagerViewModel; }
      set { this.DataContext = value; }
    }

    #endregion

    #region Private methods

    private void button3_Click(object sender, RoutedEventArgs e)
    {
      var viewModel = ViewModel as ClickStatusManagerViewModel;
      // Copies the live values into the editable ones first, so the dialog, which shares this view
      // model, opens on the current settings.
      viewModel.ReceiverChannelNumberTemp = viewModel.ReceiverChannel;
      // Only Dynamic maps to true.
      viewModel.IsReceiverAddressModeDynamicTemp = viewModel.ReceiverAddressingMode == ClickManagementAPI.ReceiverData.ReceiverAddressingMode.Dynamic;
      var changeReceiverSettingsView = new ChangeReceiverSettingsView() {DataContext = viewModel};
      changeReceiverSettingsView.ShowDialog();
    }

    #endregion
  }
}
