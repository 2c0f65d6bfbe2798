/*
 * Modal dialog that uses a ChangeInteractiveScreensPopupViewModel as its data context and reports
 * the user's choice through DialogResult. OK sets it to true and Cancel to false, and that value
 * is what ShowDialog returns to the caller.
 */
using System.Windows;
using System.Windows.Controls;
using ScreenManager.ViewModel;

namespace ScreenManager.View
{
    /// <summary>
    /// Interaction logic for ChangeInteractiveScreensPopupView.xaml
    /// </summary>
    public partial class ChangeInteractiveScreensPopupView : Window
    {
        public ChangeInteractiveScreensPopupView(ChangeInteractiveScreensPopupViewModel vm)
        {
            this.InitializeComponent();
            DataContext = vm;
        }

        void OkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            this.Close();
        }

        void CancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();
        }
    }
}
