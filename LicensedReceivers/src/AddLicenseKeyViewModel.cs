/*
 * Lets the user pick a licence key file with a file dialog and then hands its bytes and file name
 * to the parent LicensedReceiversViewModel for installation, showing a status line and a message.
 * Picking a file stores its full path, announces the change and re-evaluates the validate command,
 * which is enabled only while the path is non-empty. Validation hides the validate control, reads
 * the file, calls InstallReceiverLicense and sets the status and message from the result. Any
 * exception also ends in the invalid status, with the exception text in the message. The status
 * fields are plain auto-properties, so UpdateProperties must run after they change for bindings to
 * see the new values.
 */
using System;
using Talrelia.MVVM;
using Microsoft.Practices.Composite.Presentation.Commands;
using System.Windows.Forms;
using System.IO;

namespace LicensedReceivers
{
    public class AddLicenseKeyViewModel : Talrelia.MVVM.ViewModelBase
    {
        /// <summary>
        /// Parent view model that installs the licence, supplied by the constructor.
        /// </summary>
        LicensedReceiversViewModel _vm;

        public AddLicenseKeyViewModel(LicensedReceiversViewModel vm)
        {
            _vm = vm;

            GetLicenseKeyfilePathCommand = new DelegateCommand<object>(GetLicenseKeyfilePath, CanGetLicenseKeyfilePath);
            ValidateLicenseKeyfileCommand = new DelegateCommand<object>(ValidateLicenseKeyfile, CanValidateLicenseKeyfile);

            // Empty rather than null matters because CanValidateLicenseKeyfile reads Length on
            // this path, and a null path would throw there.
            LicenseKeyfilePath = String.Empty;
            IsValidateLicenceVisible = true;
            LicenseKeyValidationProgress = Properties.Resources.EnterLicenseKey;
            LicenseKeyValidationMessage = String.Empty;

            // Publishes the initial status values to any bound view.
            UpdateProperties();
        }

        public bool IsValidateLicenceVisible { get; set; }
        public string LicenseKeyfilePath { get; set; }

        public string LicenseKeyValidationProgress { get; set; }
        public string LicenseKeyValidationMessage { get; set; }

        public DelegateCommand<object> GetLicenseKeyfilePathCommand { get; set; }
        public DelegateCommand<object> ValidateLicenseKeyfileCommand { get; set; }

        private void GetLicenseKeyfilePath(object param)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();

            openFileDialog.Filter = Properties.Resources.LicenseKeyFileFilter;
            openFileDialog.Title = Properties.Resources.SelectLicenseKeyFile;

            
            // Only OK stores a path, so cancelling keeps whatever path was chosen before.
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                LicenseKeyfilePath = openFileDialog.FileName;
                String filename = openFileDialog.SafeFileName;
                filename.Replace(".xml", String.Empty);
                
                OnPropertyChanged("LicenseKeyfilePath");

                // The validate command's enabled state depends on the path, so it must be
                // re-queried after the path changes.
                ValidateLicenseKeyfileCommand.RaiseCanExecuteChanged();
            }
        }

        private bool CanGetLicenseKeyfilePath(object param)
        {
            return true;
        }

        private void ValidateLicenseKeyfile(object param)
        {
            try
            {
                // Nothing in this class sets this back to true, so the validate control stays
                // hidden after success, failure or an exception.
                IsValidateLicenceVisible = false;
                LicenseKeyValidationProgress = Properties.Resources.ValidateLicenseKey;
                LicenseKeyValidationMessage = String.Empty;

                // A missing or unreadable file throws here and ends in the catch block with the
                // invalid status.
                byte[] licensedata = File.ReadAllBytes(LicenseKeyfilePath);
                // Only the name part is passed, e.g. C:\keys\rx01.xml gives "rx01.xml".
                ClickManagementAPI.ReceiverLicenseInstallInfo info = _vm.InstallReceiverLicense(licensedata, Path.GetFileName(LicenseKeyfilePath));
                if (info.Succeeded)
                {
                    LicenseKeyValidationProgress = Properties.Resources.LicenseValid;
                    // Format argument 0 is the handset count and 1 is the receiver UID from the
                    // install result.
                    LicenseKeyValidationMessage = String.Format(Properties.Resources.LicenseValidMessage, info.NumHandsets, info.ReceiverUID);
                }
                else
                {
                    LicenseKeyValidationProgress = Properties.Resources.LicenseInvalid;
                    LicenseKeyValidationMessage = Properties.Resources.LicenseKeyInvalidMessage;
                }

                UpdateProperties();
            }
            catch (Exception e)
            {
                LicenseKeyValidationProgress = Properties.Resources.LicenseInvalid;
                LicenseKeyValidationMessage = String.Format(Properties.Resources.LicenceKeyFileException, e.Message);

                UpdateProperties();
            }
        }

        private bool CanValidateLicenseKeyfile(object param)
        {
            // Before any file is picked the path is "", so this returns false and the command
            // stays disabled.
            return LicenseKeyfilePath.Length > 0;
        }

        /// <summary>
        /// LicenseKeyfilePath is not raised here; GetLicenseKeyfilePath raises it itself.
        /// </summary>
        private void UpdateProperties()
        {
            OnPropertyChanged("IsValidateLicenceVisible");
            OnPropertyChanged("LicenseKeyValidationProgress");
            OnPropertyChanged("LicenseKeyValidationMessage");
        }
    }
}
