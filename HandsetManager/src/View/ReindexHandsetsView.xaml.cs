/*
 * Dialog window for reindexing handsets. When shown, it puts keyboard focus in the start index
 * box, and when its button is clicked it closes with a true dialog result. This code never reads
 * the start index text itself.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Talrelia.SystemManager.HandsetManager.View
{
    /// <summary>
    /// Interaction logic for ReindexHandsetsView.xaml
    /// </summary>
    public partial class ReindexHandsetsView : Window, IReindexHandsetsView
    {
        public ReindexHandsetsView()
        {
            InitializeComponent();
        }

        public Talrelia.SystemManager.HandsetManager.ViewModel.IReindexHandsetsViewModel ViewModel
        {
            get
            {
                return this.DataContext as Talrelia.SystemManager.HandsetManager.ViewModel.IReindexHandsetsViewModel;
            }
            set
            {
                this.DataContext = value;
            }
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Reads the window's current Visibility rather than the event's new value, so it acts
            // on any change that leaves the window visible.
            if (Visibility == System.Windows.Visibility.Visible)
            {
                // Focus is deferred to Render priority because the text box may not yet be laid
                // out and able to take focus when visibility first changes.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render,
                                        (Action)(() =>
                                        {
                                            System.Windows.Input.Keyboard.Focus(startIndex);
                                        }));
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Makes ShowDialog return true to the caller. Setting it is allowed only while the
            // window is shown as a modal dialog.
            DialogResult = true;
            Close();
        }
    }
}
