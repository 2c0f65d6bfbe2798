/*
 * Code-behind for the main handset manager control. ViewModel is a typed wrapper over DataContext,
 * so assigning it supplies the source for the XAML bindings.
 */
using System.Windows;
using System.Windows.Controls;
using Talrelia.SystemManager.HandsetManager.ViewModel;

namespace Talrelia.SystemManager.HandsetManager.View
{
    /// <summary>
    /// Interaction logic for HandsetManagerView.xaml
    /// </summary>
    public partial class HandsetManagerView : UserControl, IHandsetManagerView
    {
        public HandsetManagerView()
        {
            this.InitializeComponent();
        }

        public IHandsetManagerViewModel ViewModel
        {
            get { return this.DataContext as IHandsetManagerViewModel; }
            set { this.DataContext = value; }
        }
    }
}
