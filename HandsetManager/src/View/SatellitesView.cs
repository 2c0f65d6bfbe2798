/*
 * WPF user control whose ViewModel property reads and writes its DataContext, so assigning a view
 * model binds the XAML to it.
 */
namespace Talrelia.SystemManager.HandsetManager.View
{
    using System.Windows.Controls;
    using ViewModel;

    /// <summary>
    /// Interaction logic for SatellitesView.xaml
    /// </summary>
    public partial class SatellitesView : UserControl, ISatellitesView
    {
        #region Construction and Destruction

        public SatellitesView()
        {
            // Loads the markup, so named elements exist only after this call.
            this.InitializeComponent();
        }

        #endregion

        #region Properties

        public IHandsetManagerViewModel ViewModel
        {
            // The as-cast yields null when the DataContext holds another type.
            get { return this.DataContext as IHandsetManagerViewModel; }
            set { this.DataContext = value; }
        }
        #endregion
    }
}
