/*
 * Code-behind for the meeting list page. It loads its markup and holds its viewmodel as the
 * DataContext, so bindings in the XAML resolve against that viewmodel and the getter reads it
 * back.
 */
namespace Talrelia.Modules
{
    using System.Windows.Controls;
    using Talrelia.Modules.Meeting;

    /// <summary>
    /// User has chosen to join/mirror an existing meeting.
    /// </summary>
    public partial class MeetingListView : UserControl, IMeetingListView
    {
        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public MeetingListView()
        {
            InitializeComponent();
        }
        #endregion // Constructor

        #region IMeetingListView Interface

        /// <summary>
        /// The viewmodel for this view
        /// </summary>
        public IMeetingListViewModel ViewModel
        {
            get
            {
                // Yields null rather than throwing if the DataContext holds some other type.
                return DataContext as IMeetingListViewModel;
            }
            set
            {
                DataContext = value;
            }
        }
        #endregion
    }
}
