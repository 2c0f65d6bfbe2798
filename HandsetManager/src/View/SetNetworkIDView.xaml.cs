/*
 * Dialog window for entering a network ID. ViewModel wraps DataContext. When the window becomes
 * visible, focus moves to the systemID entry through a deferred dispatcher call. The button sets
 * DialogResult to true, so ShowDialog returns true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Talrelia.SystemManager.HandsetManager.ViewModel;

namespace Talrelia.SystemManager.HandsetManager.View
{
    /// <summary>
    /// Interaction logic for SetNetworkIDView.xaml
    /// </summary>
    public partial class SetNetworkIDView : Window, ISetNetworkIDView
    {
        public SetNetworkIDView()
        {
            this.InitializeComponent();
        }

        public ISetNetworkIDViewModel ViewModel
        {
            get
            {
                return this.DataContext as ISetNetworkIDViewModel;
            }

            set
            {
                this.DataContext = value;
            }
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Once the window is visible set the Focus to the System ID entry
            if (this.Visibility == Visibility.Visible)
            {
                // The focus call is queued at Render priority so that it runs after the window's
                // current layout work. Calling Keyboard.Focus directly in this handler could run
                // before the entry can take focus.
                this.Dispatcher.BeginInvoke((Action)(() =>
                                                     {
                                                         Keyboard.Focus(this.systemID);
                                                     }),
                                            System.Windows.Threading.DispatcherPriority.Render);
            }
        }

        private void SetSysIdButton_Click(object sender, RoutedEventArgs e)
        {
            // In WPF, setting DialogResult is only allowed on a window opened with ShowDialog; on
            // a window opened any other way it throws InvalidOperationException.
            this.DialogResult = true;
            this.Close();
        }


    }
}
