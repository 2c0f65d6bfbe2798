/*
 * Root control of the add-in; once loaded, it updates its regions so the views registered for them
 * appear.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.Composite.Presentation.Regions;

namespace ClickSystemManagerPlugin
{
    public partial class Shell : UserControl
    {
        public Shell()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            RegionManager.UpdateRegions();
        }
    }
}
