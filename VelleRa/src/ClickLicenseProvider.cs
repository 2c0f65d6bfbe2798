/*
 * Licence provider of ClickBase: grants each instance a licence holding the provider's key, which
 * ValidateAPI compares with the user's decrypted licence key. No vendor key is held here, so the
 * key is empty and no user licence can match it.
 */
using System;
using System.ComponentModel;

namespace VelleRa
{
    class ClickLicenseProvider : LicenseProvider
    {
        public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
        {
            return new ClickLicense();
        }

        private class ClickLicense : License
        {
            public override string LicenseKey
            {
                get { return String.Empty; }
            }

            public override void Dispose()
            {
            }
        }
    }
}
