/*
 * Screen manager user control whose view model is held as its DataContext, so XAML bindings
 * resolve against it. The getter returns null if the DataContext holds another type.
 */
using System.Windows.Controls;

namespace ScreenManager.View
{
    /// <summary>
    /// Interaction logic for ScreenManagerView.xaml
    /// </summary>
    public partial class ScreenManagerView : UserControl, IScreenManagerView
    {
        public ScreenManagerView()
        {
            InitializeComponent();

        }

        public ViewModel.IScreenManagerViewModel ViewModel
        {
            get { return DataContext as ViewModel.IScreenManagerViewModel; }
            set { DataContext = value; }
        }

    }
}
