/*
 * User control returned as the add-in's UI; it keeps an injected event aggregator.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Regions;

namespace ConnectorSystemManagerPlugin
{
    public partial class Shell : UserControl
    {
        private readonly IEventAggregator _eventAggregator;

        public Shell(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs once the control is loaded, so the regions it declares already exist when the
            // region manager updates them.
            RegionManager.UpdateRegions();
        }
    }
}
