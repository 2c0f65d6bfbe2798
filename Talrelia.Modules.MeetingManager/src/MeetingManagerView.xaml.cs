/*
 * Code-behind for the meeting manager page. It loads its markup and stores the viewmodel in
 * DataContext, so the XAML bindings resolve against it.
 */
namespace Talrelia.Modules
{
    using System.Windows.Controls;
    using Talrelia.Modules.Meeting;

    /// <summary>
    /// Interaction logic for MeetingManagerView.xaml
    /// </summary>
    public partial class MeetingManagerView : UserControl, IMeetingManagerView
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public MeetingManagerView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The viewmodel associated with this view
        /// </summary>
        public IMeetingManagerViewModel ViewModel
        {
            get
            {
                // The "as" cast gives null when the DataContext is any other type.
                return DataContext as IMeetingManagerViewModel;
            }
            set
            {
                DataContext = value;
            }
        }
    }
}
