/*
 * Modal window whose two buttons close it with a DialogResult of true to confirm or false to
 * cancel.
 */
namespace ClickStatusManager
{
  using System.Windows;
  using System.Windows.Controls;

  /// <summary>
  /// Interaction logic for ChangeReceiverSettingsView.xaml
  /// </summary>
  public partial class ChangeReceiverSettingsView : Window
  {
    #region Constructors

    public ChangeReceiverSettingsView()
    {
      InitializeComponent();
    }

    #endregion

    private void button3_Click(object sender, RoutedEventArgs e)
    {
      // On a window shown with ShowDialog, the DialogResult set here becomes ShowDialog's return
      // value.
      this.DialogResult = false;
      Close();
    }

    private void button1_Click(object sender, RoutedEventArgs e)
    {
      this.DialogResult = true;
      Close();
    }
  }
}
