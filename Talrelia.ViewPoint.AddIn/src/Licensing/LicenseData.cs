/*
 * Reads and writes a signed binary license record. The record holds a magic number and a
 * fixed-offset header, then two length-prefixed strings and a byte-counted list of products, each
 * with its own byte-counted feature list. A byte-counted list of customer IDs follows, and a
 * 48-byte RSA signature over everything before it closes the record. Serialize runs SerializeData
 * twice, once with a null buffer to measure and once to fill and sign. Deserialize checks magic
 * number, signature and version, then walks the same layout with a running offset.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Talrelia.Licensing
{
	internal class LicenseData
	{
		/// <summary>
		/// RSA keys in the XML form FromXmlString accepts; SerializeData signs with the first and
		/// Deserialize verifies with the second, so they must form a matching pair.
		/// </summary>
		private static string _weakPrivateKey = "<RSAKeyValue>PRIVATE_KEY_PLACEHOLDER</RSAKeyValue>";
		private static string _weakPublicKey = "<RSAKeyValue><Modulus>yZvhC6at9o1o+9glkLvrTOTDoc6KlrB/MsmdNWhHy5eT+wEbBxw/+pSOIoz+9XUB</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

		private byte _version;
		private UInt32 _dongleId;
		private byte _bestBeforeMonths;
		private DateTime _createTime;
		private DateTime _updateTime;
		private Int16 _updateCount;
		private string _createdBy;
		private string _licensee;
		private DongleUpdateMethod _updateMethod;
		private List<ProductLicenseData> _products;
		internal LicenseData()
		{
			Initialise();
		}

		internal enum DongleUpdateMethod : ushort
		{
			DonglePluggedInAtTALRELIA = 1,
			RemoteUpdate = 2,
			NotPresent = 3,
			Distributor = 4
		}
		/// <summary>
		/// Stored in the first four bytes; Helpers.ExtractDataAndSig also tests for it to tell a
		/// bare record from a length-prefixed one.
		/// </summary>
		internal const int LicenseDataMagicNumber = 638654817;
		private const byte CurrentDataVersion = 1;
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

		private List<UInt32> _customers;
		internal List<UInt32> Customers { get { return _customers; } set { _customers = value; } }

		/// <summary>
		/// Returns null instead of throwing on a wrong magic number, a failed signature check or an
		/// unknown version. Any exception, such as reading past the end of a truncated buffer, also
		/// yields null.
		/// </summary>
		internal static LicenseData Deserialize(byte[] data)
		{
			LicenseData result = null;
			try
			{
				if (BitConverter.ToInt32(data, 0) != LicenseData.LicenseDataMagicNumber)
				{
					return null;
				}

				System.Security.Cryptography.RSACryptoServiceProvider rsaCsp = new System.Security.Cryptography.RSACryptoServiceProvider();
				rsaCsp.FromXmlString(_weakPublicKey);

				// The last 48 bytes are the signature and the rest is the signed payload, matching
				// what SerializeData appends; a buffer shorter than 48 bytes throws here and ends
				// as null.
				byte[] licData = new byte[data.Length - 48];
				System.Buffer.BlockCopy(data, 0, licData, 0, data.Length - 48);

				byte[] licDataSig = new byte[48];
				System.Buffer.BlockCopy(data, data.Length - 48, licDataSig, 0, 48);

				if (!rsaCsp.VerifyData(licData, new System.Security.Cryptography.SHA1CryptoServiceProvider(), licDataSig))
				{
					return null;
				}

				result = new LicenseData();
				// Offsets 4-5 and 30-45 are neither read here nor written by SerializeData, so
				// they stay zero in records this class produces.
				result.Version = data[6];
				if (result.Version != CurrentDataVersion)
				{
					return null;
				}

				result.BestBeforeMonths = data[7];
				result.DongleId = BitConverter.ToUInt32(data, 8);
				result.CreateTime = new DateTime(BitConverter.ToInt64(data, 12));
				result.UpdateTime = new DateTime(BitConverter.ToInt64(data, 20));
				result.UpdateCount = BitConverter.ToInt16(data, 28);

				// From offset 46 the layout is variable, so dataPos advances past each field; each
				// string has a one-byte length prefix, capping it at 255 UTF-8 bytes.
				UInt32 dataPos = 46;
				byte len = data[dataPos]; dataPos += 1;
				result.CreatedBy = Encoding.UTF8.GetString(data, (Int32)dataPos, len); dataPos += len;

				len = data[dataPos]; dataPos += 1;
				result.Licensee = Encoding.UTF8.GetString(data, (Int32)dataPos, len); dataPos += len;

				result.UpdateMethod = (DongleUpdateMethod)BitConverter.ToUInt16(data, (Int32)dataPos); dataPos += 2;

				result.Products = new List<ProductLicenseData>();
				// Each product takes 30 bytes (ID 2, flags 4, major 2, minor 2, handsets 4, then
				// 16 skipped) before its one-byte feature count.
				len = data[dataPos]; dataPos += 1;
				for (int i = 0; i < len; i++)
				{
					ProductLicenseData p = new ProductLicenseData();
					result.Products.Add(p);
					p.ProductID = BitConverter.ToUInt16(data, (Int32)dataPos); dataPos += 2;
					p.Flags = (ProductLicenseData.LicenseFlags)BitConverter.ToUInt32(data, (Int32)dataPos); dataPos += 4;
					p.MajorVersion = BitConverter.ToUInt16(data, (Int32)dataPos); dataPos += 2;
					p.MinorVersion = BitConverter.ToUInt16(data, (Int32)dataPos); dataPos += 2;
					p.MaxNumHandsets = BitConverter.ToUInt32(data, (Int32)dataPos); dataPos += 4;
					dataPos += 16;
					p.Features = new List<FeatureLicenseData>();
					// Each feature is 50 bytes: ID 2, flags 4, three 8-byte tick values,
					// invocations 4, then 16 skipped. One product with two features thus takes 30
					// + 1 + 2 × 50 = 131 bytes.
					byte len2 = data[dataPos]; dataPos++;
					for (int j = 0; j < len2; j++)
					{
						FeatureLicenseData f = new FeatureLicenseData();
						p.Features.Add(f);
						f.FeatureID = BitConverter.ToUInt16(data, (Int32)dataPos); dataPos += 2;
						f.Flags = (FeatureLicenseData.FeatureLicenseFlags)BitConverter.ToUInt32(data, (Int32)dataPos); dataPos += 4;
						f.StartTime = new DateTime(BitConverter.ToInt64(data, (Int32)dataPos)); dataPos += 8;
						f.ExpiryTime = new DateTime(BitConverter.ToInt64(data, (Int32)dataPos)); dataPos += 8;
						f.ExpiryTimePeriod = new TimeSpan(BitConverter.ToInt64(data, (Int32)dataPos)); dataPos += 8;
						f.MaxNumInvocations = BitConverter.ToUInt32(data, (Int32)dataPos); dataPos += 4;
						dataPos += 16;
					}
				}
				result.Customers = new List<uint>();
				byte len3 = data[dataPos]; dataPos++;
				for (int i = 0; i < len3; i++)
				{
					result.Customers.Add(BitConverter.ToUInt32(data, (Int32)dataPos)); dataPos += 4;
				}
			}
			catch
			{
				result = null;
			}       
			return result;
		}

		/// <summary>
		/// Sets version 1, equal to CurrentDataVersion, so a freshly built object serializes to a
		/// version Deserialize accepts.
		/// </summary>
		internal void Initialise()
		{
			_version = 1;
		}

		/// <summary>
		/// Returns every product with the given ID, or an empty list when none match; if _products
		/// is null the exception is swallowed and null is returned.
		/// </summary>
		internal List<ProductLicenseData> FindProducts(UInt16 productId)
		{
			try
			{
				return _products.FindAll(delegate(ProductLicenseData a) { return a.ProductID == productId; });
			}
			catch { }
			return null;
		}

		/// <summary>
		/// The first call only measures, so the array is sized exactly before the second call fills
		/// and signs it; both calls must see the same field values.
		/// </summary>
		internal Byte[] Serialize()
		{
			Int32 nLen = this.SerializeData(null);
			Byte[] buf = new Byte[nLen];

			SerializeData(buf);

			return buf;
		}

		/// <summary>
		/// Every write is guarded by buf != null while nPtr advances in both passes, keeping
		/// measured length and written layout identical. Returns payload length plus 48: empty
		/// strings, no products and no customers give 46 + 1 + 1 + 2 + 1 + 1 = 52, so 100.
		/// </summary>
		private Int32 SerializeData(Byte[] buf)
		{
			Byte[] createdBy;
			// Cut to 50 characters before encoding so the byte count fits the one-byte prefix:
			// even 50 three-byte characters make only 150 bytes.
			if (this.CreatedBy.Length > 50)
			{
				createdBy = System.Text.Encoding.UTF8.GetBytes(this.CreatedBy.Substring(0, 50));
			}
			else
			{
				createdBy = System.Text.Encoding.UTF8.GetBytes(this.CreatedBy);
			}

			// Replaces a null Licensee on the object itself, not just for this write.
			if (Licensee == null) Licensee = String.Empty;

			Byte[] licensee;
			if (Licensee.Length > 50)
			{
				licensee = System.Text.Encoding.UTF8.GetBytes(Licensee.Substring(0, 50));
			}
			else
			{
				licensee = System.Text.Encoding.UTF8.GetBytes(Licensee);
			}

			if(buf!=null)
				System.Buffer.BlockCopy(System.BitConverter.GetBytes(LicenseDataMagicNumber), 0, buf, 0, 4);
			if(buf!=null)
				buf[6] = this.Version;
			if(buf!=null)
				buf[7] = this.BestBeforeMonths;
			if(buf!=null)
				System.Buffer.BlockCopy(System.BitConverter.GetBytes(this.DongleId), 0, buf, 8, 4);
			if(buf!=null)
				System.Buffer.BlockCopy(System.BitConverter.GetBytes(this.CreateTime.Ticks), 0, buf, 12, 8);
			if(buf!=null)
				System.Buffer.BlockCopy(System.BitConverter.GetBytes(this.UpdateTime.Ticks), 0, buf, 20, 8);
			if(buf!=null)
				System.Buffer.BlockCopy(System.BitConverter.GetBytes(this.UpdateCount), 0, buf, 28, 2);
			
			Int32 nPtr = 46;
			if(buf!=null)
				buf[nPtr] = (byte)createdBy.Length;
			if(buf!=null)
				System.Buffer.BlockCopy(createdBy, 0, buf, nPtr + 1, createdBy.Length);
			nPtr += createdBy.Length + 1;

			if(buf!=null)
				buf[nPtr] = (byte)licensee.Length;
			if(buf!=null)
				System.Buffer.BlockCopy(licensee, 0, buf, nPtr + 1, licensee.Length);
			nPtr += licensee.Length + 1;

			if(buf!=null)
				System.Buffer.BlockCopy(System.BitConverter.GetBytes((UInt16)this.UpdateMethod), 0, buf, nPtr, 2);
			nPtr += 2;

			if(buf!=null)
				buf[nPtr] = (byte)Products.Count;
			nPtr++;
			foreach (ProductLicenseData pl in Products)
			{
				if(buf!=null)
					System.Buffer.BlockCopy(System.BitConverter.GetBytes(pl.ProductID), 0, buf, nPtr, 2);
				nPtr += 2;
				if(buf!=null)
					System.Buffer.BlockCopy(System.BitConverter.GetBytes((UInt32)pl.Flags), 0, buf, nPtr, 4);
				nPtr += 4;
				if(buf!=null)
					System.Buffer.BlockCopy(System.BitConverter.GetBytes(pl.MajorVersion), 0, buf, nPtr, 2);
				nPtr += 2;
				if(buf!=null)
					System.Buffer.BlockCopy(System.BitConverter.GetBytes(pl.MinorVersion), 0, buf, nPtr, 2);
				nPtr += 2;
				if(buf!=null)
					System.Buffer.BlockCopy(System.BitConverter.GetBytes(pl.MaxNumHandsets), 0, buf, nPtr, 4);
				nPtr += 4;
				nPtr += 16;

				if(buf!=null)
					buf[nPtr] = (byte)pl.Features.Count;
				nPtr++;
				foreach (FeatureLicenseData flic in pl.Features)
				{
					if(buf!=null)
						System.Buffer.BlockCopy(System.BitConverter.GetBytes(flic.FeatureID), 0, buf, nPtr, 2);
					nPtr += 2;
					if(buf!=null)
						System.Buffer.BlockCopy(System.BitConverter.GetBytes((Int32)(UInt32)flic.Flags), 0, buf, nPtr, 4);
					nPtr += 4;
					if(buf!=null)
						System.Buffer.BlockCopy(System.BitConverter.GetBytes(flic.StartTime.Ticks), 0, buf, nPtr, 8);
					nPtr += 8;
					if(buf!=null)
						System.Buffer.BlockCopy(System.BitConverter.GetBytes(flic.ExpiryTime.Ticks), 0, buf, nPtr, 8);
					nPtr += 8;
					if(buf!=null)
						System.Buffer.BlockCopy(System.BitConverter.GetBytes(flic.ExpiryTimePeriod.Ticks), 0, buf, nPtr, 8);
					nPtr += 8;
					if(buf!=null)
						System.Buffer.BlockCopy(System.BitConverter.GetBytes(flic.MaxNumInvocations), 0, buf, nPtr, 4);
					nPtr += 4;
					nPtr += 16;
				}
			}

			if(buf!=null)
				buf[nPtr] = (byte)Customers.Count;
			nPtr ++;
			foreach (uint customerId in Customers)
			{
				if(buf!=null)
					System.Buffer.BlockCopy(System.BitConverter.GetBytes(customerId), 0, buf, nPtr, 4);
				nPtr+=4;
			}

			// Only the filling pass signs: SHA1 over bytes 0 to nPtr, with the 48-byte signature
			// placed right after the payload where Deserialize expects it.
			if (buf != null)
			{
				System.Security.Cryptography.RSACryptoServiceProvider rsaCsp = new System.Security.Cryptography.RSACryptoServiceProvider();
				rsaCsp.FromXmlString(_weakPrivateKey);
				System.Buffer.BlockCopy(rsaCsp.SignData(buf, 0, nPtr, new System.Security.Cryptography.SHA1CryptoServiceProvider()), 0, buf, nPtr, 48);
			}

			return nPtr+48;
		}

	}
		
	
}
