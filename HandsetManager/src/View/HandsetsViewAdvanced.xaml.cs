/*
 * Hosts the advanced handset grid and implements IHandsetsView, so the view model can clear the
 * selection, apply the default sort and hear when the grid gains focus. The view model is kept
 * only as DataContext. The ViewModel getter reads it back with a soft cast and returns null when
 * DataContext holds another type.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Talrelia.SystemManager.HandsetManager.View
{
    /// <summary>
    /// Interaction logic for HandsetsViewAdvanced.xaml
    /// </summary>
    public partial class HandsetsViewAdvanced : UserControl, IHandsetsView
    {
        public HandsetsViewAdvanced()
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
        /// Requires DataContext to be a HandsetManagerViewModel, otherwise the cast throws. The
        /// default view is shared by every binding to the same Handsets collection, and each call
        /// adds one more HandsetIndex sort description to it.
        /// </summary>
        public void SetDefaultSort()
        {
            ICollectionView cv = CollectionViewSource.GetDefaultView(((Talrelia.SystemManager.HandsetManager.ViewModel.HandsetManagerViewModel)this.DataContext).Handsets);
            cv.SortDescriptions.Add(new SortDescription("HandsetIndex", ListSortDirection.Ascending));
            dataGrid.ItemsSource = cv;
        }

        private void DataGrid_GotFocus(object sender, RoutedEventArgs e)
        {
            this.ViewModel.HandsetsGotFocus();
        }
    }
}
