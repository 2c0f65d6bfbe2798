/*
 * Code-behind for a base station list control. It exposes DataContext as a typed view model,
 * clears the grid selection on request, and reports grid focus to the view model.
 */
using System.Windows.Controls;
using Talrelia.SystemManager.HandsetManager.ViewModel;

namespace Talrelia.SystemManager.HandsetManager.View
{
    /// <summary>
    /// Interaction logic for BaseStationsViewSimple.xaml
    /// </summary>
    public partial class BaseStationsViewSimple : UserControl, IBaseStationsView
    {
        public BaseStationsViewSimple()
        {
            this.InitializeComponent();
        }

        public IHandsetManagerViewModel ViewModel
        {
            // The as cast yields null when DataContext is unset or holds another type.
            get { return this.DataContext as IHandsetManagerViewModel; }
            set { this.DataContext = value; }
        }

        /// <summary>
        /// Deselect all of the selected Basestations.
        /// </summary>
        public void DeselectAll()
        {
            this.dataGrid.UnselectAll();
        }

        private void DataGrid_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // Tells the view model that the base station grid has gained focus.
            this.ViewModel.BaseStationsGotFocus();
        }

    }
}
