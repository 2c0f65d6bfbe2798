/*
 * Shows base stations in a data grid and uses its DataContext as the handset manager view model.
 * It passes grid selection clearing and grid focus on to that view model.
 */
using System.Windows;
using System.Windows.Controls;

using Talrelia.SystemManager.HandsetManager.ViewModel;

namespace Talrelia.SystemManager.HandsetManager.View
{
    /// <summary>
    /// Interaction logic for BaseStationsViewAdvanced.xaml
    /// </summary>
    public partial class BaseStationsViewAdvanced : UserControl, IBaseStationsView
    {
        public BaseStationsViewAdvanced()
        {
            InitializeComponent();
        }

        #region IView Members

        public IHandsetManagerViewModel ViewModel
        {
            // Returns whatever the DataContext holds as an IHandsetManagerViewModel, or null when
            // it holds another type.
            get { return this.DataContext as IHandsetManagerViewModel; }
            set { this.DataContext = value; }
        }

        #endregion

        public void DeselectAll()
        {
            dataGrid.UnselectAll();
        }

        private void DataGrid_GotFocus(object sender, RoutedEventArgs e)
        {
            // Runs each time the grid receives focus, so the view model is told whenever base
            // stations become the active list.
            this.ViewModel.BaseStationsGotFocus();
        }
    }
}
