/*
 * Holds one product's licence terms (an ID, option bits, major and minor version, a handset limit
 * and its features) and looks up a feature by ID; LicenseData stores it as a 31-byte header
 * followed by its features.
 */
using System;
using System.Collections.Generic;

namespace Talrelia.Licensing
{
    internal class ProductLicenseData
    {
        /// <summary>
        /// Bits may be combined and are stored by LicenseData as a raw 32-bit value, so their
        /// values must stay fixed.
        /// </summary>
        [Flags()]
        internal enum LicenseFlags : uint
        {
            VersionIsOnly = 0x00000001,
            CheckMinorVersion = 0x00000002
        };

        /// <summary>
        /// Starting with an empty list lets FindFeature and LicenseData's feature count work on a
        /// new product.
        /// </summary>
        internal ProductLicenseData()
        {
            _features = new List<FeatureLicenseData>();
        }

        private UInt16 _productID;
        private LicenseFlags _licenseFlags;
        private UInt16 _majorVersion;
        private UInt16 _minorVersion;
        private UInt32 _maxNumHandsets;
        private List<FeatureLicenseData> _features;

        internal UInt16 ProductID { get { return _productID; } set { _productID = value; } }
        internal LicenseFlags Flags { get { return _licenseFlags; } set { _licenseFlags = value; } }
        internal UInt16 MajorVersion { get { return _majorVersion; } set { _majorVersion = value; } }
        internal UInt16 MinorVersion { get { return _minorVersion; } set { _minorVersion = value; } }
        internal UInt32 MaxNumHandsets { get { return _maxNumHandsets; } set { _maxNumHandsets = value; } }
        internal List<FeatureLicenseData> Features { get { return _features; } set { _features = value; } }

        /// <summary>
        /// Returns the first feature with the ID, or null when none matches; the catch also turns a
        /// null feature list into null.
        /// </summary>
        internal FeatureLicenseData FindFeature(UInt16 featureId)
        {
            try
            {
                return _features.Find(j => { return (j.FeatureID == featureId); });
            }
            catch { }
            return null; 
        }
    }
}
