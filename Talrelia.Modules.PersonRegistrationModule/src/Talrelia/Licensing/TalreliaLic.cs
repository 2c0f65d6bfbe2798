/*
 * Defines a signed binary licence record and reads and writes it. LicenseData holds header fields,
 * a list of ProductLicenseData entries that each carry FeatureLicenseData entries, and customer
 * ids. Serialize lays these out in the machine's byte order as a fixed header, then
 * length-prefixed strings, then count-prefixed lists, and appends an RSA SHA-1 signature made with
 * the embedded private key. Deserialize checks the magic number and then the signature with the
 * embedded public key before parsing the same layout back, and returns null on any mismatch or
 * read error. TrialLicenseData is a separate fixed 36-byte record with no magic number or
 * signature.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;

namespace Talrelia.Licensing
{
    /// <summary>
    /// Byte layout from offset 0: magic Int32 at 0, Version at 6, BestBeforeMonths at 7, DongleId
    /// at 8, CreateTime ticks at 12, UpdateTime ticks at 20, UpdateCount at 28. Offsets 4-5 and
    /// 30-45 are never written and stay zero. Variable data starts at 46, and a 48-byte signature
    /// ends the buffer.
    /// </summary>
    class LicenseData
    {
        /// <summary>
        /// Written as the first four bytes of every serialized record; Deserialize rejects data
        /// whose first Int32 differs, before any signature work.
        /// </summary>
        internal const int LicenseDataMagicNumber = 638654817;

        /// <summary>
        /// Sets only Version. Products and Customers stay null, so a caller must assign both before
        /// Serialize, because its foreach loops would otherwise throw.
        /// </summary>
        internal LicenseData()
        {
            Initialise();
        }

        internal byte Version
        {
            get { return _version; }
            set { _version = value; }
        }

        internal uint DongleId
        {
            get { return _dongleId; }
            set { _dongleId = value; }
        }

        internal byte BestBeforeMonths
        {
            get { return _bestBeforeMonths; }
            set { _bestBeforeMonths = value; }
        }

        internal DateTime CreateTime
        {
            get { return _createTime; }
            set { _createTime = value; }
        }

        internal DateTime UpdateTime
        {
            get { return _updateTime; }
            set { _updateTime = value; }
        }

        internal short UpdateCount
        {
            get { return _updateCount; }
            set { _updateCount = value; }
        }

        internal string CreatedBy
        {
            get { return _createdBy; }
            set { _createdBy = value; }
        }

        internal string Licensee
        {
            get { return _licensee; }
            set { _licensee = value; }
        }

        internal DongleUpdateMethod UpdateMethod
        {
            get { return _updateMethod; }
            set { _updateMethod = value; }
        }

        internal List<ProductLicenseData> Products
        {
            get { return _products; }
            set { _products = value; }
        }

        internal List<uint> Customers
        {
            get { return _customers; }
            set { _customers = value; }
        }

        /// <summary>
        /// Stored as two bytes after the licensee string. Members run from 1 to 4, but the cast in
        /// Deserialize accepts any 16-bit value.
        /// </summary>
        internal enum DongleUpdateMethod : ushort
        {
            DonglePluggedInAtTALRELIA = 1,
            RemoteUpdate, // Remote update via some internet/intranet link
            NotPresent, // No dongle so don't know remote update method, maybe trial etc
	        Distributor, // Distributor use this method
        };

        /// <summary>
        /// Returns null rather than throwing when the magic number or signature fails, when the
        /// version is not 1, or when any read runs past the array or yields out-of-range ticks,
        /// because the catch turns every exception into null. Example: a 3-byte array makes ToInt32
        /// throw, which lands in the catch.
        /// </summary>
        internal static LicenseData Deserialize(byte[] data)
        {
            LicenseData ld = null;
            try
            {
                if (BitConverter.ToInt32(data, 0) != LicenseDataMagicNumber)
                    return null;

            // Load the public key
            RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();
            // Pairs with _weakPrivateKey in SerializeData. The two keys must change together, or
            // every previously written record fails verification.
            RSA.FromXmlString(_weakPublicKey);

            // Everything before the last 48 bytes is the signed payload, the same span
            // SerializeData signs. Data shorter than 48 bytes gives a negative length, and the
            // allocation throws into the catch.
            int olen = data.Length-48;
            Byte[] originalData = new Byte[olen];
            Buffer.BlockCopy(data, 0, originalData, 0, data.Length - 48);
            
            // Check signature
            Byte[] signData = new Byte[48];
            Buffer.BlockCopy(data, data.Length - 48, signData, 0, 48);
            // Verification runs before any parsing, so every field read below, Version included,
            // is covered by the signature.
            if (!RSA.VerifyData(originalData, new SHA1CryptoServiceProvider(), signData))
            {
                return null;
            }

                // Parse data
                ld = new LicenseData();

                ld.Version = data[6];

                // Only data version 1 is accepted; a record carrying any other version is rejected
                // even when its signature is valid.
                if (ld.Version != _currentDataVersion)
                    return null;

                ld.BestBeforeMonths = data[7];
                ld.DongleId = BitConverter.ToUInt32(data, 8);

                // DateTimes travel as raw Ticks, so their Kind is lost and comes back as
                // Unspecified.
                ld.CreateTime = new DateTime(BitConverter.ToInt64(data, 12));
                ld.UpdateTime = new DateTime(BitConverter.ToInt64(data, 20));
                ld.UpdateCount = BitConverter.ToInt16(data, 28);

                // Variable-length data starts at offset 46, the same constant that SerializeData
                // begins at.
                int p = 46;

                // The prefix counts UTF-8 bytes, not characters. SerializeData truncates to 50
                // characters before encoding.
                byte sl = data[p];      //  length of created by string (max of 50 bytes, no terminator)
                p++;

                ld.CreatedBy = Encoding.UTF8.GetString(data, p, sl);
                p += sl;

                sl = data[p];      //  length of licensee string (max of 50 bytes, no terminator)
                p++;

                ld.Licensee = Encoding.UTF8.GetString(data, p, sl);
                p += sl;

                ld.UpdateMethod = (DongleUpdateMethod)BitConverter.ToUInt16(data, p);
                p += 2;

                ld.Products = new List<ProductLicenseData>();

                byte pl = data[p];      //  number of product licensees
                p++;

                // Each product takes 31 bytes before its features: ID 2, flags 4, major 2, minor
                // 2, handsets 4, reserved 16 and feature count 1.
                for (int i = 0; i < pl; i++)
                {
                    ProductLicenseData kpl = new ProductLicenseData();
                    ld.Products.Add(kpl);

                    kpl.ProductID = BitConverter.ToUInt16(data, p);
                    p += 2;

                    kpl.Flags = (ProductLicenseData.LicenseFlags)BitConverter.ToUInt32(data, p);
                    p += 4;

                    kpl.MajorVersion = BitConverter.ToUInt16(data, p);
                    p += 2;

                    kpl.MinorVersion = BitConverter.ToUInt16(data, p);
                    p += 2;

                    kpl.MaxNumHandsets = BitConverter.ToUInt32(data, p);
                    p += 4;

                    // reserved bytes
                    p += 16;

                    kpl.Features = new List<FeatureLicenseData>();

                    byte fl = data[p];      //  number of product features
                    p++;

                    // Each feature takes 50 bytes: ID 2, flags 4, three tick values of 8 each,
                    // invocations 4 and reserved 16. A product with two features therefore spans
                    // 31 + 100 = 131 bytes.
                    for (int j = 0; j < fl; j++)
                    {
                        FeatureLicenseData kpf = new FeatureLicenseData();
                        kpl.Features.Add(kpf);

                        kpf.FeatureID = BitConverter.ToUInt16(data, p);
                        p += 2;

                        kpf.Flags = (FeatureLicenseData.FeatureLicenseFlags)BitConverter.ToUInt32(data, p);
                        p += 4;

                        kpf.StartTime = new DateTime(BitConverter.ToInt64(data, p));
                        p += 8;

                        kpf.ExpiryTime = new DateTime(BitConverter.ToInt64(data, p));
                        p += 8;

                        kpf.ExpiryTimePeriod = new TimeSpan(BitConverter.ToInt64(data, p));
                        p += 8;

                        kpf.MaxNumInvocations = BitConverter.ToUInt32(data, p);
                        p += 4;

                        // reserved bytes
                        p += 16;
                    }
                }

                ld.Customers = new List<uint>();

                // The customer list is the last field parsed; the signature bytes after it are not
                // read again here.
                byte cl = data[p];      //  number of customers
                p++;

                for (int i = 0; i < cl; i++)
                {
                    ld.Customers.Add(BitConverter.ToUInt32(data, p));
                    p += 4;
                }
            }
            catch
            {
                ld = null;
            }

            return ld;
        }

        /// <summary>
        /// Resets only Version to 1; every other field keeps its value.
        /// </summary>
        internal void Initialise()
        {
            _version = _currentDataVersion;
        }

        /// <summary>
        /// Returns every product with a matching ID, or an empty list when none match. Returns null
        /// when Products was never assigned, because the resulting exception is swallowed.
        /// </summary>
        internal List<ProductLicenseData> FindProducts(UInt16 productId)
        {
            try
            {
                List<ProductLicenseData> ld = _products.FindAll(delegate(ProductLicenseData a) { return (a.ProductID == productId); });
                return ld;
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Calls SerializeData twice. The null-buffer pass only measures, and the second pass fills
        /// an array of exactly that size. Both passes walk the same fields, so the measured length
        /// matches the bytes written.
        /// </summary>
        internal byte[] Serialize()
        {
            int dataLen = SerializeData(null);

            byte[] buf = new byte[dataLen];

            SerializeData(buf);

            return buf;
        }

        /// <summary>
        /// With buf null, returns the total length without writing; with buf given, it also writes
        /// and signs. Worked size: CreatedBy "abc", an empty Licensee and no products or customers
        /// give 46 + 4 + 1 + 2 + 1 + 1 = 55 signed bytes, plus 48, for 103 in total.
        /// </summary>
        int SerializeData(byte[] buf)
        {
            // How big is my data
            byte[] strBuf;

            // Null names are replaced with empty strings on the object itself, so serializing
            // changes CreatedBy and Licensee.
            if (CreatedBy == null)
                CreatedBy = string.Empty;

            // The limit of 50 counts UTF-16 characters, so the encoded byte count can be larger.
            // That count is stored in a single byte.
            if (CreatedBy.Length > 50)
                strBuf = Encoding.UTF8.GetBytes(CreatedBy.Substring(0,50));
            else
                strBuf = Encoding.UTF8.GetBytes(CreatedBy);
            
            if (Licensee == null)
                Licensee = string.Empty;

            byte[] clsStrBuf;

            if (Licensee.Length > 50)
                clsStrBuf = Encoding.UTF8.GetBytes(Licensee.Substring(0, 50));
            else
                clsStrBuf = Encoding.UTF8.GetBytes(Licensee);
            
            // Bytes 4, 5 and 30 to 45 are skipped here and in Deserialize, so they stay zero in
            // the freshly allocated array.
            if (buf != null)
            {
                Buffer.BlockCopy(BitConverter.GetBytes(LicenseDataMagicNumber), 0, buf, 0, 4);
                buf[6] = Version;
                buf[7] = BestBeforeMonths;
                Buffer.BlockCopy(BitConverter.GetBytes(DongleId), 0, buf, 8, 4);

                Buffer.BlockCopy(BitConverter.GetBytes(CreateTime.Ticks), 0, buf, 12, 8);
                Buffer.BlockCopy(BitConverter.GetBytes(UpdateTime.Ticks), 0, buf, 20, 8);
                Buffer.BlockCopy(BitConverter.GetBytes(UpdateCount), 0, buf, 28, 2);
            }

            // Measuring and writing share this running offset. Each field advances it whether or
            // not buf is null.
            int dataLen = 46;

            if (buf != null)
                buf[dataLen] = (byte)strBuf.Length;
            if (buf != null)
                Buffer.BlockCopy(strBuf, 0, buf, dataLen + 1, strBuf.Length);
            dataLen += strBuf.Length + 1;

            if (buf != null)
                buf[dataLen] = (byte)clsStrBuf.Length;
            if (buf != null)
                Buffer.BlockCopy(clsStrBuf, 0, buf, dataLen + 1, clsStrBuf.Length);
            dataLen += clsStrBuf.Length + 1;

            if (buf != null)
                Buffer.BlockCopy(BitConverter.GetBytes((UInt16)UpdateMethod), 0, buf, dataLen, 2);
            dataLen += 2;

            // Write Product Data

            if (buf != null)
                buf[dataLen] = (byte)Products.Count;
            dataLen++;

            // Products must not be null. Each entry's Features list is read as well; the
            // ProductLicenseData constructor creates that list empty.
            foreach (ProductLicenseData pl in Products)
            {
                // write product data

                if (buf != null)
                    Buffer.BlockCopy(BitConverter.GetBytes((UInt16)pl.ProductID), 0, buf, dataLen, 2);
                dataLen += 2;

                if (buf != null)
                    Buffer.BlockCopy(BitConverter.GetBytes((UInt32)pl.Flags), 0, buf, dataLen, 4);
                dataLen += 4;

                if (buf != null)
                    Buffer.BlockCopy(BitConverter.GetBytes((UInt16)pl.MajorVersion), 0, buf, dataLen, 2);
                dataLen += 2;

                if (buf != null)
                    Buffer.BlockCopy(BitConverter.GetBytes((UInt16)pl.MinorVersion), 0, buf, dataLen, 2);
                dataLen += 2;

                if (buf != null)
                    Buffer.BlockCopy(BitConverter.GetBytes((UInt32)pl.MaxNumHandsets), 0, buf, dataLen, 4);
                dataLen += 4;

                //reserved bytes
                dataLen += 16;

                // write number of features
                if (buf != null)
                    buf[dataLen] = (byte)pl.Features.Count;
                dataLen++;

                foreach (FeatureLicenseData ks in pl.Features)
                {
                    // write feature data

                    if (buf != null)
                        Buffer.BlockCopy(BitConverter.GetBytes((UInt16)ks.FeatureID), 0, buf, dataLen, 2);
                    dataLen += 2;

                    if (buf != null)
                        Buffer.BlockCopy(BitConverter.GetBytes((Int32)(UInt32)ks.Flags), 0, buf, dataLen, 4);
                    dataLen += 4;

                    if (buf != null)
                        Buffer.BlockCopy(BitConverter.GetBytes((Int64)ks.StartTime.Ticks), 0, buf, dataLen, 8);
                    dataLen += 8;

                    if (buf != null)
                        Buffer.BlockCopy(BitConverter.GetBytes((Int64)ks.ExpiryTime.Ticks), 0, buf, dataLen, 8);
                    dataLen += 8;

                    if (buf != null)
                        Buffer.BlockCopy(BitConverter.GetBytes((Int64)ks.ExpiryTimePeriod.Ticks), 0, buf, dataLen, 8);
                    dataLen += 8;

                    if (buf != null)
                        Buffer.BlockCopy(BitConverter.GetBytes((UInt32)ks.MaxNumInvocations), 0, buf, dataLen, 4);
                    dataLen += 4;

                    //reserved bytes
                    dataLen += 16;
                }
            }

            if (buf != null)
                buf[dataLen] = (byte)Customers.Count;
            dataLen++;

            foreach (UInt32 uid in Customers)
            {
                // write customer id

                if (buf != null)
                    Buffer.BlockCopy(BitConverter.GetBytes(uid), 0, buf, dataLen, 4);
                dataLen += 4;
            }

            // Signing covers buf from 0 up to dataLen, the same span Deserialize verifies as every
            // byte except the last 48.
            if (buf != null)
            {
                // Create the signature
                RSACryptoServiceProvider Rsa = new RSACryptoServiceProvider();
                Rsa.FromXmlString(_weakPrivateKey);

                //add signature to end
                byte[] arr = Rsa.SignData(buf, 0, dataLen, new SHA1CryptoServiceProvider());

                // Copies exactly 48 bytes, so the key must produce 48-byte signatures for the
                // measured length and the Deserialize split to hold.
                Buffer.BlockCopy(arr, 0, buf, dataLen, 48);
            }

            // The 48 is added on both passes, so the measured length includes room for the
            // signature.
            dataLen += 48;

            return dataLen;
        }

        static string _weakPrivateKey = @"<RSAKeyValue>PRIVATE_KEY_PLACEHOLDER</RSAKeyValue>";
        static string _weakPublicKey = @"<RSAKeyValue><Modulus>yZvhC6at9o1o+9glkLvrTOTDoc6KlrB/MsmdNWhHy5eT+wEbBxw/+pSOIoz+9XUB</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>"; 

        /// <summary>
        /// The field initialiser and Initialise both set this to _currentDataVersion.
        /// </summary>
        byte _version = _currentDataVersion;
        uint _dongleId = 0;
        byte _bestBeforeMonths = 0;
        DateTime _createTime;
        DateTime _updateTime;
        short _updateCount = 0;
        string _createdBy;
        string _licensee;
        DongleUpdateMethod _updateMethod;
        List<ProductLicenseData> _products;
        List<UInt32> _customers;

        /// <summary>
        /// The only version Deserialize accepts, and the one every new LicenseData writes.
        /// </summary>
        private const byte _currentDataVersion = 1;
    }

    /// <summary>
    /// Per-product entry. The constructor creates an empty Features list, so SerializeData can
    /// count features without a null check.
    /// </summary>
    class ProductLicenseData
    {
        /// <summary>
        /// Stored as the raw UInt32 of the combined bits, so bits without a name also survive a
        /// round trip.
        /// </summary>
        [Flags]
        internal enum LicenseFlags : uint
        {
            VersionIsOnly = 0x00000001U,				//	Product only valid for specified version
            CheckMinorVersion = 0x00000002U,				//	Check minor version number as well as major as of version
        };

        internal ProductLicenseData()
        {
            _features = new List<FeatureLicenseData>();
        }

        internal UInt16 ProductID
        {
            get { return _productID; }
            set { _productID = value; }
        }

        internal LicenseFlags Flags
        {
            get { return _licenseFlags; }
            set { _licenseFlags = value; }
        }

        internal UInt16 MajorVersion
        {
            get { return _majorVersion; }
            set { _majorVersion = value; }
        }

        internal UInt16 MinorVersion
        {
            get { return _minorVersion; }
            set { _minorVersion = value; }
        }

        internal UInt32 MaxNumHandsets
        {
            get { return _maxNumHandsets; }
            set { _maxNumHandsets = value; }
        }

        internal List<FeatureLicenseData> Features
        {
            get { return _features; }
            set { _features = value; }
        }

        /// <summary>
        /// Returns the first feature with the given ID, or null when none matches or Features is
        /// null.
        /// </summary>
        internal FeatureLicenseData FindFeature(UInt16 featureId)
        {
            try
            {
                return _features.Find(delegate(FeatureLicenseData a) { return (a.FeatureID == featureId); });
            }
            catch { }

            return null;
        }

        UInt16 _productID;
        LicenseFlags _licenseFlags;
        UInt16 _majorVersion;
        UInt16 _minorVersion;
        UInt32 _maxNumHandsets;
        List<FeatureLicenseData> _features;
    }

    class FeatureLicenseData
    {
        /// <summary>
        /// Flags and values are stored independently; SerializeData writes all four value fields
        /// whichever flags are set.
        /// </summary>
        [Flags]
        internal enum FeatureLicenseFlags : uint
        {
            StartsAtSpecifiedTime = 0x00000001U,
            ExpiresAtSpecifiedTime = 0x00000002U,
            ExpiresAfterTimePeriod = 0x00000004,
            ExpiresAfterMaxInvocations = 0x00000008U
        }

        internal FeatureLicenseData()
        {
        }

        internal UInt16 FeatureID
        {
            get { return _featureID; }
            set { _featureID = value; }
        }

        internal FeatureLicenseFlags Flags
        {
            get { return _flags; }
            set { _flags = value; }
        }

        internal DateTime StartTime
        {
            get { return _startTime; }
            set { _startTime = value; }
        }

        internal DateTime ExpiryTime
        {
            get { return _expiryTime; }
            set { _expiryTime = value; }
        }

        internal TimeSpan ExpiryTimePeriod
        {
            get { return _expiryTimePeriod; }
            set { _expiryTimePeriod = value; }
        }

        internal UInt32 MaxNumInvocations
        {
            get { return _maxNumInvocations; }
            set { _maxNumInvocations = value; }
        }

        UInt16 _featureID = 0;
        FeatureLicenseFlags _flags = 0;
        DateTime _startTime;
        DateTime _expiryTime;
        TimeSpan _expiryTimePeriod;
        UInt32 _maxNumInvocations = 0;
    }

    /// <summary>
    /// Fixed layout: Version at 0, StartValidTime ticks at 4, EndValidTime ticks at 12, ProductId
    /// at 20, MajorVer at 24 and MinorVer at 28. Serialise allocates 36 bytes, so bytes 32 to 35
    /// stay zero.
    /// </summary>
    class TrialLicenseData
    {
        /// <summary>
        /// Version starts at 1, but Deserialise overwrites it with whatever the buffer holds and
        /// never checks it.
        /// </summary>
        internal TrialLicenseData()
        {
            Version = 1;
        }
        internal UInt32 Version { get; set; }

        internal DateTime StartValidTime { get; set; }

        internal DateTime EndValidTime { get; set; }

        internal UInt32 ProductId { get; set; }

        internal Int32 MajorVer {get; set; }

        internal Int32 MinorVer { get; set; }

        /// <summary>
        /// Needs at least 32 bytes, since BitConverter throws on a shorter buffer; unlike
        /// LicenseData.Deserialize, nothing here catches the exception.
        /// </summary>
        internal void Deserialise(byte[] buf)
        {
            Version = BitConverter.ToUInt32(buf, 0);
            StartValidTime = new DateTime(BitConverter.ToInt64(buf, 4));
            EndValidTime = new DateTime(BitConverter.ToInt64(buf, 12));
            ProductId = BitConverter.ToUInt32(buf, 20);
            MajorVer = BitConverter.ToInt32(buf, 24);
            MinorVer = BitConverter.ToInt32(buf, 28);
        }

        internal byte[] Serialise()
        {
            byte[] buf = new byte[36];

            Buffer.BlockCopy(BitConverter.GetBytes((UInt32)Version), 0, buf, 0, 4);
            Buffer.BlockCopy(BitConverter.GetBytes((Int64)StartValidTime.Ticks), 0, buf, 4, 8);
            Buffer.BlockCopy(BitConverter.GetBytes((Int64)EndValidTime.Ticks), 0, buf, 12, 8);
            Buffer.BlockCopy(BitConverter.GetBytes((UInt32)ProductId), 0, buf, 20, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(MajorVer), 0, buf, 24, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(MinorVer), 0, buf, 28, 4);
            return buf;
        }
    }
}
