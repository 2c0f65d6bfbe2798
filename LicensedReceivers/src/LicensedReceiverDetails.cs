/*
 * Plain data holder for one licence's details: customer, receiver UID, product name and type, key,
 * creator and version, with no change notification. The supported handset count is not stored but
 * follows from the type.
 */
using System;
namespace LicensedReceivers
{
    public class LicensedReceiverDetails
    {
        /// <summary>
        /// LicensedReceiver compares its handset count with this value to decide that a licence is
        /// Purchase.
        /// </summary>
        public const int MaxNumPurchaseHandsets = 250;
        public const int MaxNumDemoHandsets = 5;

        String _customerName;
        public String CustomerName { get { return _customerName; } set { _customerName = value; } }

        String _receiverUID;
        public String ReceiverUID { get { return _receiverUID; } set { _receiverUID = value; } }

        String _productName;
        public String ProductName { get { return _productName; } set { _productName = value; } }

        ProductType _type;
        public ProductType Type { get { return _type; } set { _type = value; } }

        String _licenceKey;
        public String LicenceKey { get { return _licenceKey; } set { _licenceKey = value; } }

        String _licenceCreatorName;
        public String LicenceCreatorName { get { return _licenceCreatorName; } set { _licenceCreatorName = value; } }

        int _versionMinor;
        public int VersionMinor { get { return _versionMinor; } set { _versionMinor = value; } }

        /// <summary>
        /// A new instance reports version 1.0, since the minor part defaults to 0.
        /// </summary>
        int _versionMajor = 1;
        public int VersionMajor { get { return _versionMajor; } set { _versionMajor = value; } }

        /// <summary>
        /// e.g. Type Demo gives 5 and Type Purchase gives 250.
        /// </summary>
        public int NumberHandsetsSupported { get { return (Type == ProductType.Purchase) ? MaxNumPurchaseHandsets : MaxNumDemoHandsets; } }

        /// <summary>
        /// Purchase is the first member and so the default, meaning a new instance reports 250
        /// handsets until Type is set.
        /// </summary>
        public enum ProductType
        {
            Purchase,
            Demo,
        };
    }
}
