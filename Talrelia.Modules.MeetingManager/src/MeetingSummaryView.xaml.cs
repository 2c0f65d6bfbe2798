/*
 * Code-behind for the summary page. It only loads its markup and stores its viewmodel as the
 * DataContext, so bindings in the XAML resolve against that viewmodel.
 */
namespace Talrelia.Modules
{
    using Talrelia.Modules.Meeting;
    using System.Windows.Controls;
    using System.Windows;

    /// <summary>
    /// Code-behind for the MeetingSummaryView
    /// </summary>
    public partial class MeetingSummaryView : UserControl, IMeetingSummaryView
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public MeetingSummaryView()
        {    
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the viewmodel
        /// </summary>
        public IMeetingSummaryViewModel ViewModel
        {
            get
            {
                // Uses "as", so this returns null instead of throwing when the DataContext is
                // something else.
                return this.DataContext as IMeetingSummaryViewModel;
            }
            set
            {
                this.DataContext = value;
            }
        }
    }
}
