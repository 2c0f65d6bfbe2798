/*
 * Code-behind for the smartcard message view. Its ViewModel property simply reads and writes the
 * control's DataContext, exposed as the message view-model interface.
 */
using System.Windows.Controls;

namespace Talrelia.Modules.PersonRegistrationModule
{
    /// <summary>
    /// Interaction logic for SmartcardMessageView.xaml
    /// </summary>
    public partial class SmartcardMessageView : UserControl, ISmartcardMessageView
    {
        public SmartcardMessageView()
        {
            InitializeComponent();
        }

        #region ISmartcardMessageView Members

        public ISmartcardMessageViewModel ViewModel
        {
            get
            {
                // Returns null when the DataContext does not implement ISmartcardMessageViewModel.
                return this.DataContext as ISmartcardMessageViewModel;
            }
            set
            {
                this.DataContext = value;
            }
        }

        #endregion

    }
}
