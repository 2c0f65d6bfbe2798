/*
 * Code-behind for the microphone manager control; its ViewModel property is just the DataContext,
 * so setting it gives the XAML bindings their source.
 */
using System.Windows.Controls;
using MicrophoneManager.ViewModel;

namespace MicrophoneManager.View
{
    /// <summary>
    /// Interaction logic for MicrophoneManagerView.xaml
    /// </summary>
    public partial class MicrophoneManagerView : UserControl, IMicrophoneManagerView
    {
        public MicrophoneManagerView()
        {
            InitializeComponent();
        }

        public IMicrophoneManagerViewModel ViewModel
        {
            get
            {
                // The as-cast yields null when DataContext holds anything other than an
                // IMicrophoneManagerViewModel.
                return DataContext as IMicrophoneManagerViewModel;
            }
            set
            {
                DataContext = value;
            }
        }
    }
}
