using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.Unity;

namespace LicensedReceivers
{
    public partial class LicencedReceiversView : UserControl
    {
        public LicencedReceiversView()
        {
            InitializeComponent();
        }

        // The licence key entry works on its own view model, made for the receivers' one.
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var viewModel = e.NewValue as LicensedReceiversViewModel;
            if (viewModel != null)
            {
                AddLicenseKey.DataContext = viewModel.Container.Resolve<AddLicenseKeyViewModel>();
            }
        }
    }
}
