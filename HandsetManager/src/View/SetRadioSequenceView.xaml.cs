using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Talrelia.SystemManager.HandsetManager.ViewModel;

namespace Talrelia.SystemManager.HandsetManager.View
{
    /// <summary>
    /// Interaction logic for SetRadioSequenceView.xaml
    /// </summary>
    public partial class SetRadioSequenceView : Window, ISetRadioSequenceView
    {
        public SetRadioSequenceView()
        {
            this.InitializeComponent();
        }

        public ISetRadioSequenceViewModel ViewModel
        {
            get
            {
                return this.DataContext as ISetRadioSequenceViewModel;
            }

            set
            {
                this.DataContext = value;
            }
        }

        /// <summary>
        /// Handles the IsVisibleChanged event of the Window control.
        /// Sets the keyboard input focus.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.Visibility == Visibility.Visible)
            {
                this.Dispatcher.BeginInvoke((Action)(() =>
                                                     {
                                                         Keyboard.Focus(this.radioChannel);
                                                     }),
                                            System.Windows.Threading.DispatcherPriority.Render);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }


    }
}
