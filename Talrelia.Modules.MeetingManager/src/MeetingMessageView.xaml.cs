/*
 * Code-behind for the message panel. It loads its markup and keeps its viewmodel as the
 * DataContext, so the title, text and button bindings resolve against that viewmodel.
 */
namespace Talrelia.Modules
{
    using System.Windows;
    using System.Windows.Controls;
    using Talrelia.Modules.Meeting;

    /// <summary>
    /// Displays a message to the user within the meeting manager
    /// </summary>
    public partial class MeetingMessageView : UserControl, IMeetingMessageView
    {
        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public MeetingMessageView()
        {
            InitializeComponent();
        }
        #endregion // Constructor

        #region IMeetingMessageView Interface

        /// <summary>
        /// The viewmodel for this view
        /// </summary>
        public IMeetingMessageViewModel ViewModel
        {
            get
            {
                // Returns null instead of throwing when the DataContext holds another type.
                return DataContext as IMeetingMessageViewModel;
            }
            set
            {
                DataContext = value;
            }
        }
        #endregion
    }
}
