/*
 * Defines the dongle status values relayed from DongleCache and the numeric ids for full and trial
 * products. Each enum counts up by one from its first member.
 */
using System.Security.Cryptography;
using LicensingHash = System.Security.Cryptography.SHA1CryptoServiceProvider;

namespace Talrelia.Licensing
{
    /// <summary>
    /// Error number convertor
    /// </summary>
    internal enum DongleStatus
    {
        Unknown,
        DriverNotInstalled,
        DongleOut,
        InvalidDongleIn,
        DongleIn
    }

    /// <summary>
    /// Product Id. Must remain constant
    /// </summary>
    internal enum ProductId
    {
        TVT = 101,
        ViewPoint,
        Hub,
        ClickHub,
        ClickLKG,
        TrialLKG,
        CCT,
        QW,
        MeetingExpress,
        FundraiserTabletHub,
        LiveDBBackup,
        TabletControl,
        Satellite
    }

    internal enum TrialProductId
    {
        /// <summary>
        /// Trial ids are numbered separately from ProductId, so Hub is 3 here but 103 there. A
        /// trial file's stored ProductId is compared with this value.
        /// </summary>
        TVT = 1,
        ViewPoint,
        Hub,
        Fundraiser,
        CCT,
        QuestionWizard,
        LiveDBBackup,
        TabletControl
    }
}
