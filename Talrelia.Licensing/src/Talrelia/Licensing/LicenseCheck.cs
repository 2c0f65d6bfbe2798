/*
 * Checks whether the running product and its features are licensed. It uses data read from a
 * hardware dongle, or for trials a signed licence file, and verifies RSA signatures against the
 * embedded public key. The constructor finds the DongleLicensing assembly, either already loaded
 * or decrypted from an embedded resource. It locates that assembly's DongleCache type by
 * reflection and relays its status event through DongleStatusChanged. AmILicensed must run first,
 * because it parses the dongle data and fills the product list that the public IsFeatureLicensed
 * overload searches. Start and expiry checks use the dongle's time rather than the PC clock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using LicensingHash = System.Security.Cryptography.SHA1CryptoServiceProvider; // SHA1CryptoServiceProvider or MD5CryptoServiceProvider

namespace Talrelia.Licensing
{
    /// <summary>
    /// This class contains the glue between the licensing code and the actual software
    /// </summary>
    internal class LicenseCheck
    {
        //----------------------------------------------------------------------------
        #region Event Handler Delegates

        internal delegate void DongleStatusChangedEventHandler(DongleStatus ds);

        #endregion
        //----------------------------------------------------------------------------
        #region Internal events
        internal event DongleStatusChangedEventHandler DongleStatusChanged
        {
            // Adds the handler without a lock. It reads the current delegate, builds the combined
            // one, and retries if another thread replaced the field between that read and the
            // CompareExchange swap.
            add
            {
                DongleStatusChangedEventHandler handler;
                DongleStatusChangedEventHandler newHandler;
                do
                {
                    handler = _dongleStatusChanged;
                    newHandler = (DongleStatusChangedEventHandler)
                        Delegate.Combine(handler, value);
                } while (Interlocked.CompareExchange(ref _dongleStatusChanged,
                    newHandler, handler) != handler);
            }
            // Removes the handler with the same retry loop as add. The field's initial empty
            // lambda stays in the chain, so the field is still non-null after every subscriber has
            // gone.
            remove
            {
                DongleStatusChangedEventHandler handler;
                DongleStatusChangedEventHandler newHandler;
                do
                {
                    handler = _dongleStatusChanged;
                    newHandler = (DongleStatusChangedEventHandler)
                        Delegate.Remove(handler, value);
                } while (Interlocked.CompareExchange(ref _dongleStatusChanged,
                    newHandler, handler) != handler);
            }
        }
        #endregion
        //----------------------------------------------------------------------------
        #region Internal props
        internal DongleStatus DongleState
        {
            // Reads DongleCache's static DongleState property and casts the boxed value. If the
            // constructor found no DongleCache type, _dongleCacheType is null and this throws.
            get
            {
                var dongleState = _dongleCacheType.GetProperty("DongleState").GetValue(null, null);
                return (DongleStatus)dongleState;
            }
        }
        #endregion
        //----------------------------------------------------------------------------
        #region Constructor
        internal LicenseCheck(string manifestResourceString = null)
        {
            _initialised = false;
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            // Matching on the "DongleLicensing," substring of the full name reuses a copy that is
            // already loaded instead of loading a second one.
            Assembly thisAssembly = assemblies.FirstOrDefault(j => j.FullName.Contains("DongleLicensing,")); // spaces removed...
            if (thisAssembly == null)
            {
                // Extract the embedded assembly within the assembly resources
                thisAssembly = LoadEmbeddedLicencingCode(manifestResourceString);
            }
            // If no assembly or no DongleCache type is found, _initialised stays false, so
            // AmILicensed and the public IsFeatureLicensed return false.
            if (thisAssembly != null)
            {
                _dongleCacheType = thisAssembly.GetType("Talrelia.Licensing.DongleCache");
                if (_dongleCacheType != null)
                {
                    // There's a DongleStatusChanged event in the DongleCache class that we need to subscribe to and pass 
                    // on to our own users. We need to use some reflection for this because the two assemblies (this one and DongleLicensing.dll) share no type definitions.
                    EventInfo evt = _dongleCacheType.GetEvent("DongleStatusChanged");
                    Type evtType = evt.EventHandlerType;
                    // CreateDelegate binds the private CacheDongleStatusChanged to the event's own
                    // delegate type, so that type's signature must be compatible with a single int
                    // parameter.
                    var del = GetType().GetMethod("CacheDongleStatusChanged", BindingFlags.NonPublic | BindingFlags.Instance);
                    Delegate d = Delegate.CreateDelegate(evtType, this, del);
                    MethodInfo addHandlerMethod = evt.GetAddMethod();
                    Object[] addHandlerArgs = { d };
                    // The add accessor is invoked with a null target, so DongleCache's event is
                    // static.
                    addHandlerMethod.Invoke(null, addHandlerArgs);
                    // The instance is marked usable only once the subscription has succeeded.
                    _initialised = true;
                }
            }
        }
        #endregion
        //----------------------------------------------------------------------------
        #region Internal methods

        internal bool TestTrialLicense(TrialProductId productId, string version, out int numDaysRemaining, out string error, string licenseFilePath = null)
        {
            // The trial file holds base64 of a serialised TrialLicenseData followed directly by
            // its RSA signature. Each failure returns false with a message in error, and any
            // exception is caught the same way.
            error = string.Empty;
            numDaysRemaining = 0;
            try
            {
                // Only the first two dot-separated parts count: "3.2.1" gives major 3 and minor 2.
                // A part that fails TryParse becomes 0, so "x.2" is checked as major 0.
                var splitVer = version.Split('.');
                if (splitVer.Length < 2)
                {
                    error = "Can't parse version " + version;
                    return false;
                }
                int majVersion;
                int.TryParse(splitVer[0], out majVersion);
                int minVersion;
                int.TryParse(splitVer[1], out minVersion);

                string fileName = string.Empty;

                if (licenseFilePath == null)
                {
                    // The default name is the enum name plus a suffix, e.g. TrialProductId.Hub
                    // gives "Hub_license.txt". It is looked for in the current directory first,
                    // then in the user's Personal folder.
                    string licenseFileName = productId + "_license.txt";
                    fileName = licenseFileName;
                    if (!File.Exists(fileName))
                    {
                        fileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), licenseFileName);
                    }
                }
                else
                {
                    fileName = licenseFilePath;
                }

                if (!File.Exists(fileName))
                {
                    error = "File " + fileName + " does not exist";
                    return false;
                }
                byte[] dataAndSig;
                using (var file = File.OpenText(fileName))
                {
                    dataAndSig = Convert.FromBase64String(file.ReadToEnd());
                }

                var trialLicenseData = new TrialLicenseData();
                trialLicenseData.Deserialise(dataAndSig);

                // Re-serialising yields the signed bytes, and their length marks where the
                // signature starts. For example, a 300-byte decoded file whose data serialises to
                // 44 bytes leaves the last 256 bytes as the signature. This split depends on
                // Serialise reproducing the deserialised bytes exactly.
                byte[] data = trialLicenseData.Serialise();
                var sigLen = dataAndSig.Length - data.Length;
                var sig = new byte[sigLen];
                Buffer.BlockCopy(dataAndSig, data.Length, sig, 0, sigLen);
                var key = new RSACryptoServiceProvider();
                key.FromXmlString(PublicKey);

                // The digest used with the RSA key is the one named by the LicensingHash alias.
                if (!key.VerifyData(data, new LicensingHash(), sig))
                {
                    error = "Signature mismatch";
                    return false;
                }
                if (trialLicenseData.ProductId != (uint)productId)
                {
                    error = "Trial file " + fileName + " contains the wrong product Id";
                    return false;
                }
                // A stored version of -1 matches any running major version, and likewise any minor
                // version below.
                if (trialLicenseData.MajorVer != -1 && trialLicenseData.MajorVer != majVersion)
                {
                    error = "Trial file " + fileName + " contains the wrong major version";
                    return false;
                }
                if (trialLicenseData.MinorVer != -1 && trialLicenseData.MinorVer != minVersion)
                {
                    error = "Trial file " + fileName + " contains the wrong minor version";
                    return false;
                }
                object[] parms = { null };
                // GetDongleTime returns its time through an out parameter, and reflection writes
                // it back into parms[0].
                bool ok = (bool) _dongleCacheType.InvokeMember("GetDongleTime", BindingFlags.Public | BindingFlags.Static | BindingFlags.InvokeMethod, null, null, parms);
                if (!ok)
                {
                    error = "Failed to read the time from the dongle : " + GetLastError();
                    return false;
                }
                DateTime now = ((DateTime) parms[0]);

                // Both window checks compare against the dongle's clock, and the message labels
                // the start time as UTC.
                if (now < trialLicenseData.StartValidTime)
                {
                    error = "Licence has not started yet. It is due to start at " +
                                trialLicenseData.StartValidTime + " UTC";
                    return false;
                }
                if (now > trialLicenseData.EndValidTime)
                {
                    error = "Licence has expired";
                    return false;
                }
                // The cast truncates, so 2.9 days left reports 2.
                numDaysRemaining = (int)(trialLicenseData.EndValidTime - now).TotalDays;
                return true;
            }
            catch (Exception ex)
            {
                error = "Exception : " + ex.ToString();
                return false;
            }
        }

        // The most important one: find out whether we can use this product at the specified version
        internal bool AmILicensed( ProductId productId, string version, out uint maxNumHandsets, out int remainingDays )
        {
            // remainingDays starts at -1, meaning no expiry. It stays -1 only if every accepted
            // product's base feature is indefinite, because Max(-1, 30) gives 30.
            maxNumHandsets = 0;
            remainingDays = -1;  //indefinite!
            lock (this)
            {
                // Clearing first means a failed call leaves no products for IsFeatureLicensed to
                // find. The lock matches the one held while IsFeatureLicensed iterates the list.
                _products.Clear();
            }

            if (!_initialised)
            {
                return false;
            }

            try
            {
                var splitVer = version.Split('.');
                if (splitVer.Length < 2)
                {
                    return false;
                }
                int majVersion;
                int.TryParse(splitVer[0], out majVersion);
                int minVersion;
                int.TryParse(splitVer[1], out minVersion);
                
                // Fetch the data from dongle: only do this once - force a revalidation if needed
                object[] parms = { null };
                // ReadDongle hands back the raw data-plus-signature blob through its out
                // parameter, picked up from parms[0].
                var readOk = (bool) _dongleCacheType.InvokeMember("ReadDongle", BindingFlags.Public | BindingFlags.Static | BindingFlags.InvokeMethod, null, null, parms);
                if (!readOk)
                {
                    return false;
                }
                byte[] dataAndSig = (byte[]) parms[0]; 
                
                byte[] data;
                byte[] sig;
                if (!Helpers.ExtractDataAndSig(dataAndSig, out data, out sig))
                {
                    return false;
                }
                // The parsed data is kept in a field, and the public IsFeatureLicensed treats a
                // null value as AmILicensed not having run.
                _licenseData = LicenseData.Deserialize(data);
                if (_licenseData == null)
                {
                    return false;
                }

                // Find out if our specified ProductId is valid. First there must be at least one Product Data with that id ...
                if (_licenseData.Products != null && _licenseData.Products.Count > 0)
                {
                    // A signature that does not verify against the embedded public key rejects the
                    // whole dongle.
                    var key = new RSACryptoServiceProvider();
                    key.FromXmlString(PublicKey);
                    if (!key.VerifyData(data, new LicensingHash(), sig))
                    {
                        return false;
                    }
                }

                // The enum value is cast to ushort for the lookup, e.g. ProductId.Hub looks up
                // 103.
                var productDatas = _licenseData.FindProducts((ushort)productId);
                if( productDatas.Count == 0 ) return false;

                // ... and that must have the correct version
                bool result = false;
                // Every matching record is tried, and the caller receives the largest handset
                // count and day count among those that pass.
                foreach( var pld in productDatas ) 
                {
                    // check this major/minor release version
                    // ====  Main product version === RRRR.0000
                    // ==== Feature version === RRRR.MMMM
                    // Does this feature check the version number ?
                    if ((pld.Flags & ProductLicenseData.LicenseFlags.VersionIsOnly) != 0)
                    {
                        if (majVersion != pld.MinorVersion)
                            continue;
                        // Does this feature check the minor version number separately?
                        if ((pld.Flags & ProductLicenseData.LicenseFlags.CheckMinorVersion) != 0)
                        {
                            if (minVersion != pld.MinorVersion)
                                continue;
                        }
                    }
                    else
                    {
                        // Have to be at least equal to the main verison ... note RRRR is the 
                        // major version
                        if( majVersion > pld.MajorVersion )
                            continue;
                        // Does this feature check the minor version number separately?
                        if ((pld.Flags & ProductLicenseData.LicenseFlags.CheckMinorVersion) != 0)
                        {
                            // Without VersionIsOnly, a record covers every major version up to its
                            // MajorVersion. Take a record 5.3 with CheckMinorVersion: it accepts
                            // 4.9 and 5.2 but rejects 5.4 and 6.0. Without that flag it accepts
                            // any 5.x.
                            if (majVersion == pld.MajorVersion)
                            {
                                if (minVersion > pld.MinorVersion)
                                    continue;
                            }
                        }
                    }


                    int tempRemainingDays;
                    // Feature id 0 stands for the product's base entry. A product record is
                    // accepted only if feature 0 exists and passes its time checks.
                    if (IsFeatureLicensed(pld, 0, out tempRemainingDays))
                    {
                        result = true;
                        // The list is shared with the public IsFeatureLicensed, so additions take
                        // the same lock.
                        lock (this)
                        {
                            _products.Add(pld);
                        }
                        maxNumHandsets = Math.Max(maxNumHandsets, pld.MaxNumHandsets);
                        remainingDays = Math.Max(remainingDays, tempRemainingDays);
                    }
                }
                return result;
            }
            catch
            {
                // Any exception, such as a reflection failure or a malformed blob, counts as not
                // licensed.
                return false;
            }
        }

        /// <summary>
        /// Returns true if any product accepted by the last AmILicensed holds this feature within
        /// its time window. remainingDays starts at 0 here, so an indefinite feature (-1) reports 0
        /// unless another product gives a positive count.
        /// </summary>
        internal bool IsFeatureLicensed(UInt16 featureId, out int remainingDays)
        {
            remainingDays = 0;
            if (!_initialised)
            {
                return false;
            }
            // _licenseData stays null until AmILicensed has parsed dongle data.
            if (_licenseData == null)
            {
                // Should always call AmILicensed() first
                return false;
            }

            bool licensed = false;
            int tempRemainingDays = 0;
            // The lock keeps AmILicensed from clearing or adding to _products during the loop.
            lock( this )
            {
                foreach( var pld in _products )
                {
                    var featureLicensed = IsFeatureLicensed( pld, featureId, out tempRemainingDays);
                    if (featureLicensed) 
                    {
                        licensed = true;
                        remainingDays = Math.Max(remainingDays, tempRemainingDays);
                    }
                }
            }
            return licensed;
        }

        /// <summary>
        /// Converts DongleCache's numeric LastError into text through its static GetErrorString
        /// method.
        /// </summary>
        internal string GetLastError()
        {
            var lastErrorId = (int)_dongleCacheType.GetProperty("LastError").GetValue(null, null); 
            object[] parms = { lastErrorId };
            return (string) _dongleCacheType.InvokeMember("GetErrorString", BindingFlags.Public | BindingFlags.Static | BindingFlags.InvokeMethod, null, null, parms);
        }
        #endregion
        //----------------------------------------------------------------------------
        #region Private methods
        private bool IsFeatureLicensed( ProductLicenseData pld, UInt16 featureId, out int remainingDays)
        {
            // Returns true only when the feature exists, the dongle time can be read, the time
            // lies within any start and expiry window, and neither the ExpiresAfterTimePeriod nor
            // the ExpiresAfterMaxInvocations flag is set.
            remainingDays = 0;
            try
            {
                // Check the alt id. Is this feature present
                if (pld == null)
                {
                    return false;
                }

                var fld = pld.FindFeature(featureId);
                if (fld == null)
                {
                    return false;
                }

                object[] parms = { null }; // no need to use a reference object, that is for method parameter modifications (e.g. ref T param)

                // An unreadable dongle time means no window can be checked, so the feature is
                // refused.
                var getDongleTimeOk = (bool) _dongleCacheType.InvokeMember("GetDongleTime", BindingFlags.Public | BindingFlags.Static | BindingFlags.InvokeMethod, null, null, parms);
                if (!getDongleTimeOk)
                {
                    return false;
                }
                // We can use this data as an approximation as to when the dongle was last invalidated - thus preventing the user from
                // resetting the clock on his PC to avoid licensing restrictions. Not much else we can do without using a network time
                // client...
                DateTime dongleTime = ((DateTime) parms[0]);

                // A start time is enforced only when its flag is set, and the feature is refused
                // until the dongle time reaches it.
                if( (fld.Flags & FeatureLicenseData.FeatureLicenseFlags.StartsAtSpecifiedTime) != 0 )
                {
                    // Is the current time earlier than the start time - in which case we don't need to check further
                    if (getDongleTimeOk && fld.StartTime > dongleTime)
                    {
                        return false;
                    }
                }
                // Expiry is exclusive: at exactly ExpiryTime the feature is already refused. With
                // 10.5 days left, remainingDays becomes 10.
                if( (fld.Flags & FeatureLicenseData.FeatureLicenseFlags.ExpiresAtSpecifiedTime ) != 0 )
                {
                    //is the current time after the expiry time - in which case don't need to check further
                    if (getDongleTimeOk && fld.ExpiryTime <= dongleTime)
                    {
                        return false; 
                    }
                    remainingDays = (int) (fld.ExpiryTime - dongleTime).TotalDays;
                }
                else
                {
                    // -1 marks a feature with no expiry time, which callers' Max comparisons treat
                    // as the smallest value.
                    remainingDays = -1; //indefinite use
                }

                if( (fld.Flags & FeatureLicenseData.FeatureLicenseFlags.ExpiresAfterTimePeriod ) != 0 )
                {
                    return false;
                }
                if( (fld.Flags & FeatureLicenseData.FeatureLicenseFlags.ExpiresAfterMaxInvocations ) != 0 )
                {
                    return false;
                }
                return true;
            }
            catch
            {
            }
            // Exceptions are swallowed, so any failure during the checks reports the feature as
            // unlicensed.
            return false;
        }

        /// <summary>
        /// Decrypts an assembly stored as a manifest resource. Rijndael in CBC mode uses a 32-byte
        /// key derived by PasswordDeriveBytes (SHA1, 5 iterations) from fixed password and
        /// salt-value strings. The IV is taken from another fixed string. Returns null for a null
        /// resource name, a missing resource, or any exception.
        /// </summary>
        private Assembly LoadEmbeddedLicencingCode(string manifestResourceString)
        {
            try
            {
                // Extract the embedded assembly within the assembly resources
                if (manifestResourceString == null)
                {
                    return null;
                }
                var manifestResourceStream =
                    Assembly.GetExecutingAssembly().GetManifestResourceStream(manifestResourceString);
                if (manifestResourceStream == null)
                {
                    return null;
                }
                var ms = new MemoryStream();
                manifestResourceStream.CopyTo(ms);
                var password = @"PASSWORD_PLACEHOLDER";

                var saltStr = @"SALT_PLACEHOLDER_0123456789";
                var salt = Encoding.UTF8.GetBytes(saltStr);
                var iv = new byte[16];
                // The IV is the first 16 bytes of the UTF-8 string. A shorter string makes
                // BlockCopy throw, which the catch turns into null.
                Buffer.BlockCopy(salt, 0, iv, 0, 16);

                const string saltValueStr = @"SALT_VALUE_PLACEHOLDER";
                var saltValue = Encoding.UTF8.GetBytes(saltValueStr);
                var cipherText = new byte[ms.Length];
                // GetBuffer can return more capacity than was written, so only ms.Length bytes are
                // copied.
                Buffer.BlockCopy(ms.GetBuffer(), 0, cipherText, 0, cipherText.Length);

                var pdb = new PasswordDeriveBytes(password, saltValue, "SHA1", 5);
                // 256 / 8 gives a 32-byte key, which sets Rijndael to a 256-bit key with its
                // default block size.
                var keyBytes = pdb.GetBytes(256 / 8);

                var symmetricKey = new RijndaelManaged();
                symmetricKey.Mode = CipherMode.CBC;

                var decryptor = symmetricKey.CreateDecryptor(keyBytes, iv);
                var memoryStream = new MemoryStream(cipherText);
                var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);
                // Decrypted output is never longer than the ciphertext, so a buffer of that size
                // holds it. Any bytes past the plaintext stay zero, and Assembly.Load receives the
                // whole buffer.
                var tempBytes = new Byte[cipherText.Length];


                cryptoStream.Read(tempBytes, 0, tempBytes.Length);
                memoryStream.Close();
                cryptoStream.Close();
                var thisAssembly = Assembly.Load(tempBytes);
                return thisAssembly;
            }
            catch
            {
                return null;
            }
        }
        #endregion
        //----------------------------------------------------------------------------
        #region Private event handlers
        private void CacheDongleStatusChanged(int ds)
        { 
            // The int from DongleCache is cast straight to DongleStatus, so 0 becomes Unknown and
            // 4 becomes DongleIn.
            _dongleStatusChanged((DongleStatus)ds);
        }
        #endregion
        //----------------------------------------------------------------------------


        //----------------------------------------------------------------------------
        #region Private data

        private const string PublicKey = "<RSAKeyValue><Modulus>sJgoVH6/fgAitXR99Y8DFP8a56JfeKqDFDCiQ/Wgwo/3jzzI7TvvaFyEMaHuT2veEPjIxVugwQ5ouRtwbcfk8UZv7eypoETGMfOOPF3XG28Gnd1Hod1qVwpoMUjf7m+8a9oOkytUIL/vl016DX8jTpvwwg+ZErpjgBKbsVmOBS56vHN5CMbKkdJij3fUEQQ3A26MRzv1QnssoYrRJqFAzkS8fCoqP7VUekRM7G/HMyCLG8tt0XH6Hha/LEGZGPPlH9TUEouud7I6PRiSjtH4fMUFICc+1sMoqcSvCI0lUz5Hhd5BCfadnUZKrl0hbY+BjTVSPAi4+QNI/mAY5p+KAQ==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
        /// <summary>
        /// Starting with an empty lambda lets CacheDongleStatusChanged invoke the field without a
        /// null check.
        /// </summary>
        private DongleStatusChangedEventHandler _dongleStatusChanged = (ds => { });
        private LicenseData _licenseData;
        /// <summary>
        /// Holds the product records accepted by the last AmILicensed call, and is guarded by
        /// lock(this).
        /// </summary>
        private List<ProductLicenseData> _products = new List<ProductLicenseData>();
        /// <summary>
        /// Null when the constructor found no DongleCache type.
        /// </summary>
        private Type _dongleCacheType;
        private bool _initialised;
        #endregion
        //----------------------------------------------------------------------------
    }
}
