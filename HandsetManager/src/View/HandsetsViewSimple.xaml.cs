/*
 * Hosts the simple handset grid and implements IHandsetsView the same way as the advanced view.
 * The view model lives in DataContext, the view model can clear the selection, and focus on the
 * grid is reported back to the view model.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Talrelia.SystemManager.HandsetManager.View
{
    /// <summary>
    /// Interaction logic for HandsetsViewSimple.xaml
    /// </summary>
    public partial class HandsetsViewSimple : UserControl, IHandsetsView
    {
        public HandsetsViewSimple()
        {
            InitializeComponent();
        }

        public Talrelia.SystemManager.HandsetManager.ViewModel.IHandsetManagerViewModel ViewModel
        {
            get
            {
                return this.DataContext as Talrelia.SystemManager.HandsetManager.ViewModel.IHandsetManagerViewModel;
            }
            set
            {
                this.DataContext = value;
            }
        }

        public void DeselectAll()
        {
            dataGrid.UnselectAll();
        }

        /// <summary>
        /// Sorts the collection's default view by HandsetIndex ascending and gives that view to the
        /// grid as ItemsSource, so no ItemsSource binding is needed in XAML.
        /// </summary>
        public void SetDefaultSort()
        {
            ICollectionView cv = CollectionViewSource.GetDefaultView(((Talrelia.SystemManager.HandsetManager.ViewModel.HandsetManagerViewModel)this.DataContext).Handsets);
            cv.SortDescriptions.Add(new SortDescription("HandsetIndex", ListSortDirection.Ascending));
            dataGrid.ItemsSource = cv;
        }

        /// <summary>
        /// GotFocus is a routed event, so it also fires when a cell or another child of the grid
        /// gains focus.
        /// </summary>
        private void DataGrid_GotFocus(object sender, RoutedEventArgs e)
        {
            this.ViewModel.HandsetsGotFocus();
        }
    }
}
