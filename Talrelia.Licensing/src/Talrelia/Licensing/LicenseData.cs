/*
 * Builds and parses a signed binary licence image holding dongle and timing details, creator and
 * licensee names, a list of products each with its features, and a list of customer numbers.
 * Serialize calls SerializeData twice, first with a null buffer to measure the size and then to
 * write, and appends an RSA signature over a SHA-1 hash of everything before it. Deserialize
 * checks the magic number, verifies that trailing signature with the public key, checks the
 * version byte, then walks the same layout with a running index. Any change to field order or
 * sizes must be made in both SerializeData and Deserialize.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;

namespace Talrelia.Licensing
{
    internal class LicenseData
    {
        /// <summary>
        /// Stored as a raw 16-bit value and cast back without range checks, so these numbers are
        /// part of the stored format.
        /// </summary>
        internal enum DongleUpdateMethod : ushort
        {
            DonglePluggedInAtTALRELIA = 1,
            RemoteUpdate = 2,
            NotPresent = 3,
            Distributor = 4
        };

        /// <summary>
        /// Occupies the first four bytes of every image; Helpers.ExtractDataAndSig also uses it to
        /// tell a bare image from a length-prefixed one.
        /// </summary>
        internal const int LicenseDataMagicNumber = 638654817;

        /// <summary>
        /// Deserialize returns null for any image whose byte 6 differs from this value; new
        /// instances get it through Initialise.
        /// </summary>
        private const byte CurrentDataVersion = 1;

        private byte _version;
        private uint _dongleId;
        private byte _bestBeforeMonths;
        private DateTime _createTime;
        private DateTime _updateTime;
        private Int16 _updateCount;
        private string _createdBy;
        private string _licensee;
        private DongleUpdateMethod _updateMethod;
        private List<ProductLicenseData> _products;
        private List<uint> _customers;

        /// <summary>
        /// Key strings in the XML form read by RSACryptoServiceProvider.FromXmlString: the private
        /// one signs in SerializeData and the public one verifies in Deserialize.
        /// </summary>
        private static string _weakPrivateKey = "<RSAKeyValue>PRIVATE_KEY_PLACEHOLDER</RSAKeyValue>";
        private static string _weakPublicKey = "<RSAKeyValue><Modulus>yZvhC6at9o1o+9glkLvrTOTDoc6KlrB/MsmdNWhHy5eT+wEbBxw/+pSOIoz+9XUB</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        internal LicenseData()
        {
            Initialise();
        }

        internal byte Version { get { return _version; } set { _version = value; } }
        internal UInt32 DongleId { get { return _dongleId; } set { _dongleId = value; } }
        internal byte BestBeforeMonths { get { return _bestBeforeMonths; } set { _bestBeforeMonths = value; } }
        internal DateTime CreateTime { get { return _createTime; } set { _createTime = value; } }
        internal DateTime UpdateTime { get { return _updateTime; } set { _updateTime = value; } }
        internal Int16 UpdateCount { get { return _updateCount; } set { _updateCount = value; } }
        internal string CreatedBy { get { return _createdBy; } set { _createdBy = value; } }
        internal string Licensee { get { return _licensee; } set { _licensee = value; } }
        internal DongleUpdateMethod UpdateMethod { get { return _updateMethod; } set { _updateMethod = value; } }
        internal List<ProductLicenseData> Products { get { return _products; } set { _products = value; } }
        internal List<UInt32> Customers { get { return _customers; } set { _customers = value; } }

        /// <summary>
        /// Returns null when the magic number, signature or version does not match, and also when
        /// any read runs past the buffer, since every exception is caught. The layout is fixed up
        /// to byte 29, then variable from byte 46: length-prefixed UTF-8 names, the update method,
        /// products and customers.
        /// </summary>
        internal static LicenseData Deserialize(byte[] data)
        {
            LicenseData ld = null;
            try
            {
                if (BitConverter.ToInt32(data, 0) != LicenseDataMagicNumber)
                {
                    return null;
                }
                RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
                rsa.FromXmlString(_weakPublicKey);
                // The last 48 bytes are taken as the signature and everything before them as the
                // signed data, matching what SerializeData writes.
                byte[] licData = new byte[data.Length - 48];
                System.Buffer.BlockCopy(data, 0, licData, 0, (Int32)(data.Length - 48));
                byte[] sig = new byte[48];
                System.Buffer.BlockCopy(data, data.Length - 48, sig, 0, 48);
                if (rsa.VerifyData(licData, new SHA1CryptoServiceProvider(), sig) == false)
                {
                    return null;
                }

                ld = new LicenseData();
                ld.Version = data[6];
                if(ld.Version != LicenseData.CurrentDataVersion)
                {
                    return null; // An unsupported licence Data Structure
                }
                ld.BestBeforeMonths = data[7];
                ld.DongleId = BitConverter.ToUInt32(data, 8);
                // Timestamps are stored as raw DateTime ticks, so the Kind is not kept and comes
                // back as Unspecified.
                ld.CreateTime = new DateTime(BitConverter.ToInt64(data, 12));
                ld.UpdateTime = new DateTime(BitConverter.ToInt64(data, 20));
                ld.UpdateCount = BitConverter.ToInt16(data, 28);
                int index = 46;
                // Each name is a one-byte UTF-8 byte count followed by that many bytes; a count of
                // zero gives an empty string.
                byte createdByStrLen = data[index];
                index++;
                ld.CreatedBy = Encoding.UTF8.GetString(data, index, createdByStrLen);
                index += createdByStrLen;
                byte licenseeStrLen = data[index];
                index++;
                ld.Licensee = Encoding.UTF8.GetString(data, index, licenseeStrLen);
                index += licenseeStrLen;
                ld.UpdateMethod = (DongleUpdateMethod)BitConverter.ToUInt16(data, index);
                index += 2;
                ld.Products = new List<ProductLicenseData>();
                byte numProducts = data[index];
                index++;
                // Each product is a 31-byte header (ID 2, flags 4, major 2, minor 2, handset limit
                // 4, 16 reserved, feature count 1) followed by 50 bytes per feature.
                for (int productIdx = 0; productIdx < numProducts; productIdx++)
                {
                    ProductLicenseData prod = new ProductLicenseData();
                    ld.Products.Add(prod);
                    prod.ProductID = BitConverter.ToUInt16(data, index);
                    index += 2;
                    prod.Flags = (ProductLicenseData.LicenseFlags)BitConverter.ToUInt32(data, index);
                    index += 4;
                    prod.MajorVersion = BitConverter.ToUInt16(data, index);
                    index += 2;
                    prod.MinorVersion = BitConverter.ToUInt16(data, index);
                    index += 2;
                    prod.MaxNumHandsets = BitConverter.ToUInt32(data, index);
                    index += 4;
                    index += 0x10; // reserved
                    prod.Features = new List<FeatureLicenseData>();
                    byte numFeatures = data[index];
                    index++;
                    // Each feature is 50 bytes: ID 2, flags 4, three 8-byte tick values,
                    // invocation limit 4 and 16 reserved.
                    for (int featureIdx = 0; featureIdx < numFeatures; featureIdx++)
                    {
                        FeatureLicenseData feat = new FeatureLicenseData();
                        prod.Features.Add(feat);
                        feat.FeatureID = BitConverter.ToUInt16(data, index);
                        index += 2;
                        feat.Flags = (FeatureLicenseData.FeatureLicenseFlags)BitConverter.ToUInt32(data, index);
                        index += 4;
                        feat.StartTime = new DateTime(BitConverter.ToInt64(data, index));
                        index += 8;
                        feat.ExpiryTime = new DateTime(BitConverter.ToInt64(data, index));
                        index += 8;
                        feat.ExpiryTimePeriod = new TimeSpan(BitConverter.ToInt64(data, index));
                        index += 8;
                        feat.MaxNumInvocations = BitConverter.ToUInt32(data, index);
                        index += 4;
                        index += 0x10; // reserved
                    }
                    // All features processed
                }
                // All products processed
                // Process Customers ..
                ld.Customers = new List<uint>();
                // Customers are a one-byte count then four bytes each; any bytes between the last
                // customer and the signature are ignored.
                byte numCustomers = data[index];
                index++;
                for (int custIdx = 0; custIdx < numCustomers; custIdx++)
                {
                    ld.Customers.Add(BitConverter.ToUInt32(data, index));
                    index += 4;
                }
            }
            catch
            {
                // Any exception, such as an out-of-range read from a truncated or inconsistent
                // buffer, ends in null rather than a partly filled object.
                ld = null;
            }
            return ld;
        }

        /// <summary>
        /// Only sets the version; SerializeData needs CreatedBy, Products and Customers assigned
        /// before use, while Licensee alone may be left null.
        /// </summary>
        internal void Initialise()
        {
            this._version = LicenseData.CurrentDataVersion;
        }

        /// <summary>
        /// FindAll returns every product with the given ID, or an empty list when none match; null
        /// comes back only when the product list itself is null and the call throws.
        /// </summary>
        internal List<ProductLicenseData> FindProducts(UInt16 productId)
        {
            try
            {
                return _products.FindAll(j => { return (j.ProductID == productId); });
            }
            catch { }
            return null;
        }

        /// <summary>
        /// The first pass with a null buffer only advances the index to get the total size
        /// including the 48-byte signature slot, so the second pass fills an array of exactly that
        /// size. For example, CreatedBy "abc", an empty licensee and no products or customers give
        /// 46 + 4 + 1 + 2 + 1 + 1 = 55 data bytes and 103 in all.
        /// </summary>
        internal byte[] Serialize()
        {
            int length = SerializeData(null);
            byte[] buf = new byte[length];
            SerializeData(buf);
            return buf;
        }

        /// <summary>
        /// Every write is guarded by buf != null while every index step is not, so both passes
        /// reach the same offsets; any new field must keep this pairing.
        /// </summary>
        private int SerializeData(byte[] buf)
        {
            byte[] nameBytes;
            // Names are cut to 50 characters; at no more than three UTF-8 bytes per UTF-16
            // character that is at most 150 bytes, so the length fits the one-byte prefix.
            if (CreatedBy.Length > 50)
            {
                nameBytes = Encoding.UTF8.GetBytes(CreatedBy.Substring(0, 50));
            }
            else
            {
                nameBytes = Encoding.UTF8.GetBytes(CreatedBy);
            }
            // A null licensee is replaced on the object itself, so after serializing the property
            // reads as empty.
            if (Licensee == null) Licensee = string.Empty;
            byte[] licBytes;
            if (Licensee.Length > 50)
            {
                licBytes = Encoding.UTF8.GetBytes(Licensee.Substring(0, 50));
            }
            else
            {
                licBytes = Encoding.UTF8.GetBytes(Licensee);
            }

            int index;
            if (buf != null)
            {
                // Fixed header: magic at 0, version at 6, best-before months at 7, dongle ID at 8,
                // create and update ticks at 12 and 20, and the update count at 28.
                byte[] magNum = BitConverter.GetBytes(LicenseDataMagicNumber);
                System.Buffer.BlockCopy(magNum, 0, buf, 0, 4);
                buf[6] = this.Version;
                buf[7] = this.BestBeforeMonths;
                byte[] dongleIdBytes = BitConverter.GetBytes(this.DongleId);
                System.Buffer.BlockCopy(dongleIdBytes, 0, buf, 8, 4);
                DateTime t = this.CreateTime;
                long dateBin = t.Ticks;
                System.Buffer.BlockCopy(BitConverter.GetBytes(dateBin), 0, buf, 12, 8);
                t = this.UpdateTime;
                dateBin = t.Ticks;
                System.Buffer.BlockCopy(BitConverter.GetBytes(dateBin), 0, buf, 20, 8);
                System.Buffer.BlockCopy(BitConverter.GetBytes(this.UpdateCount), 0, buf, 28, 2);
            }
            // Variable data starts at 46, the same offset Deserialize reads from.
            index = 46;
            if (buf != null) buf[index] = (byte)nameBytes.Length;
            if (buf != null) System.Buffer.BlockCopy(nameBytes, 0, buf, index + 1, nameBytes.Length);
            index += nameBytes.Length + 1;

            if (buf != null) buf[index] = (byte)licBytes.Length;
            if (buf != null) System.Buffer.BlockCopy(licBytes, 0, buf, index + 1, licBytes.Length);
            index += licBytes.Length + 1;

            // 2 Bytes Update Method
            if (buf != null) System.Buffer.BlockCopy(BitConverter.GetBytes((UInt16)UpdateMethod), 0, buf, index, 2);
            index += 2;

            // Num Products ..
            if (buf != null) buf[index] = (byte)Products.Count;
            index++;
            foreach (ProductLicenseData p in Products)
            {
                if (buf != null) System.Buffer.BlockCopy(BitConverter.GetBytes(p.ProductID), 0, buf, index, 2);
                index += 2;
                if (buf != null) System.Buffer.BlockCopy(BitConverter.GetBytes((UInt32)p.Flags), 0, buf, index, 4);
                index += 4;
                if (buf != null) System.Buffer.BlockCopy(BitConverter.GetBytes((UInt16)p.MajorVersion), 0, buf, index, 2);
                index += 2;
                if (buf != null) System.Buffer.BlockCopy(BitConverter.GetBytes((UInt16)p.MinorVersion), 0, buf, index, 2);
                index += 2;
                if (buf != null) System.Buffer.BlockCopy(BitConverter.GetBytes((UInt32)p.MaxNumHandsets), 0, buf, index, 4);
                index += 4;
                index += 0x10; // Reserved
                if (buf != null) buf[index] = (byte)p.Features.Count;
                index++;
                foreach (FeatureLicenseData f in p.Features)
                {
                    if (buf != null) System.Buffer.BlockCopy(BitConverter.GetBytes(f.FeatureID), 0, buf, index, 2);
                    index += 2;
                    if (buf != null) System.Buffer.BlockCopy(BitConverter.GetBytes((int)f.Flags), 0, buf, index, 4);
                    index += 4;
                    if (buf != null) System.Buffer.BlockCopy(BitConverter.GetBytes(f.StartTime.Ticks), 0, buf, index, 8);
                    index += 8;
                    if (buf != null) System.Buffer.BlockCopy(BitConverter.GetBytes(f.ExpiryTime.Ticks), 0, buf, index, 8);
                    index += 8;
                    if (buf != null) System.Buffer.BlockCopy(BitConverter.GetBytes(f.ExpiryTimePeriod.Ticks), 0, buf, index, 8);
                    index += 8;
                    if (buf != null) System.Buffer.BlockCopy(BitConverter.GetBytes(f.MaxNumInvocations), 0, buf, index, 4);
                    index += 4;
                    index += 0x10; // Reserved
                }
            }
            // Num Customers ..
            if (buf != null) buf[index] = (byte)Customers.Count;
            index++;
            foreach (UInt32 cId in Customers)
            {
                if (buf != null) System.Buffer.BlockCopy(BitConverter.GetBytes(cId), 0, buf, index, 4);
                index += 4;
            }

            // Add the signature on the end ..
            if (buf != null)
            {
                // The signature covers bytes 0 to index-1, and its first 48 bytes are placed right
                // after them, in the space the size pass counted.
                RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
                rsa.FromXmlString(_weakPrivateKey);
                byte[] sig = rsa.SignData(buf, 0, index, new SHA1CryptoServiceProvider());
                System.Buffer.BlockCopy(sig, 0, buf, index, 48);
            }


            // Both passes return this same value: data length plus the 48-byte signature slot.
            return (index + 48); // Add the SHA-SIG
        }
    }
}
