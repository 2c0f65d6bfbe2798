/*
 * A WPF dialog window that loads its XAML layout and closes with a true result when its button is
 * clicked.
 */
using System.Windows;
using System.Windows.Controls;

namespace Talrelia.SystemManager.HandsetManager.View
{
    /// <summary>
    /// Interaction logic for ConfigureSatellitesView.xaml
    /// </summary>
    public partial class ConfigureSatellitesView : Window
    {
        public ConfigureSatellitesView ()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Assigning DialogResult closes a window opened with ShowDialog, which then returns
            // true.
            DialogResult = true;
        }
    }
}
