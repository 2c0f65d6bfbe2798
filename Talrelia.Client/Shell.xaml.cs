/*
 * The main window, which shows or collapses its MeetingManagerFrame whenever a
 * MeetingMgrFrameWindowVisibilityChanged event is published with a bool.
 */
using System.Windows;
using Microsoft.Practices.Composite.Events;
using Talrelia.Modules;

namespace Talrelia.Client
{
    public partial class Shell : Window
    {
        public Shell(IEventAggregator eventAggregator)
        {
            InitializeComponent();
            // The subscription comes after InitializeComponent, so MeetingManagerFrame exists when
            // the handler runs.
            eventAggregator.GetEvent<MeetingMgrFrameWindowVisibilityChanged>().Subscribe(ShowMeetingManagerFrame);
        }

        private void ShowMeetingManagerFrame(bool visible)
        {
            MeetingManagerFrame.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
