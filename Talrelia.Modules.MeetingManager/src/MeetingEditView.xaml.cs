/*
 * Code-behind for the name-entry page. It loads its markup, keeps its viewmodel in the DataContext
 * for bindings, and moves focus to the name box when that box's visibility changes.
 */
namespace Talrelia.Modules
{
    using System.Windows.Controls;
    using Talrelia.Modules.Meeting;

    /// <summary>
    /// Code-behind for the MeetingEditView
    /// </summary>
    public partial class MeetingEditView : UserControl, IMeetingEditView
    {
        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public MeetingEditView()
        {
            InitializeComponent();
        }
        #endregion // Constructor

        #region IMeetingEditView Interface

        /// <summary>
        /// The viewmodel for this view
        /// </summary>
        public IMeetingEditViewModel ViewModel
        {
            get
            {
                // Null when the DataContext is not an IMeetingEditViewModel, since "as" does not
                // throw.
                return DataContext as IMeetingEditViewModel;
            }
            set
            {
                DataContext = value;
            }
        }
        #endregion

        #region Helper Methods
        private void TxtBox_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // Runs on every visibility change, to shown or to hidden; only a change to visible can
            // give the box keyboard focus.
            txtBox.Focus();
        }
        #endregion
    }
}
