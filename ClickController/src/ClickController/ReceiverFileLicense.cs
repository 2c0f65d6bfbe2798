/*
 * Reads signed XML licence files for one receiver and picks the valid one with the latest end
 * date. GetLicense scans the licences directory for XML files whose names contain the receiver
 * UID. GetLicenseFromFile checks each file's signature against the embedded RSA key and that the
 * signature covers the LicenceDetail element, then parses that element. Validity then depends on
 * the assembly's major version, the date window and the supplied current time. Every failure path
 * leaves IsLicensed false, and Message is filled only when a current time was given.
 */
using Talrelia;
using Talrelia.Diagnostics;
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace ClickController
{
    internal class ReceiverFileLicense
    {
        private const string publicKey = "<RSAKeyValue><Modulus>sIzQmj4vqK0QPd7RXKigD7Oi4GKPwvIPoiUyiKJMGP0qcbUkRPioe2psE/d3c1a2NY9oj4Da2y1qetjvKKFad2QAhXuql/gPIb1WmI+f6q555GClvHWEjrJrD/ho7SLoHbWd6oY6fY609N28lWJUYO97RLVaeg2jfNAUSu5bGC8=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        private bool _isLicensed;
        private string _receiverUID;
        private uint _maxNumHandsets;
        private string _licenceCreatorName;
        private int _versionMinor;
        /// <summary>
        /// Starts at 1 when a file's values are not read.
        /// </summary>
        private int _versionMajor = 1;
        private string _productName;
        /// <summary>
        /// Both dates default to DateTime.MinValue until a file sets them; GetLicense relies on
        /// this so that any licensed file replaces the starting result.
        /// </summary>
        private DateTime _fromDateTime;
        private DateTime _toDateTime;
        private string _message;

        internal bool IsLicensed
        {
            get { return _isLicensed; }
            set { _isLicensed = value; }
        }

        internal string ReceiverUID
        {
            get { return _receiverUID; }
            set { _receiverUID = value; }
        }

        internal string ProductName
        {
            get { return _productName; }
            set { _productName = value; }
        }

        internal uint MaxNumHandsets
        {
            get { return _maxNumHandsets; }
            set { _maxNumHandsets = value; }
        }

        internal string LicenceCreatorName
        {
            get { return _licenceCreatorName; }
            set { _licenceCreatorName = value; }
        }

        internal int VersionMinor
        {
            get { return _versionMinor; }
            set { _versionMinor = value; }
        }

        internal int VersionMajor
        {
            get { return _versionMajor; }
            set { _versionMajor = value; }
        }

        internal DateTime FromDateTime
        {
            get { return _fromDateTime; }
            set { _fromDateTime = value; }
        }

        internal DateTime ToDateTime
        {
            get { return _toDateTime; }
            set { _toDateTime = value; }
        }

        internal string Message
        {
            get { return _message; }
            set { _message = value; }
        }

        // Verify the signature in an XML file using the embedded public key.
        private static Boolean CheckFileSignature(String filename)
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, loading does not fetch external resources such as DTDs
                // referenced by the file.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(filename);

                SignedXml signedXml = new SignedXml(xmlDoc);

                // Search for the Signature element in the XML file and get it. 
                XmlNodeList nodeList = xmlDoc.GetElementsByTagName("Signature");

                // Load the signature node.
                signedXml.LoadXml((XmlElement)nodeList[0]);

                // The signature is checked against the key in the constant only, not against any
                // key carried in the file. Any exception here, including a file with no Signature
                // element, is caught and returns false.
                System.Security.Cryptography.RSACryptoServiceProvider cryptoServiceProvider = new System.Security.Cryptography.RSACryptoServiceProvider();

                cryptoServiceProvider.FromXmlString(publicKey);

                // Check the signature, then make sure it covers the licence details that are read from the file.
                if (!signedXml.CheckSignature(cryptoServiceProvider))
                {
                    return false;
                }

                // Only the first LicenceDetail is checked, which is the same element
                // GetLicenseFromFile reads.
                XmlNodeList detailList = xmlDoc.GetElementsByTagName("LicenceDetail");
                if (detailList.Count == 0)
                {
                    return false;
                }

                return IsCoveredBySignature(signedXml, xmlDoc, detailList[0]);
            }
            catch
            {
                return false;
            }
        }

        // True if one of the signature references covers the whole document or the given element.
        private static bool IsCoveredBySignature(SignedXml signedXml, XmlDocument xmlDoc, XmlNode element)
        {
            // An empty URI signs the whole document. A "#id" reference is resolved and then the
            // walk climbs from the element through its ancestors, so a reference to LicenceDetail
            // itself or to any element containing it counts, while one to a sibling does not.
            // Other URI forms are skipped.
            foreach (Reference reference in signedXml.SignedInfo.References)
            {
                if (reference.Uri == "")
                {
                    return true;
                }

                if (reference.Uri != null && reference.Uri.StartsWith("#"))
                {
                    XmlElement referenced = signedXml.GetIdElement(xmlDoc, reference.Uri.Substring(1));
                    for (XmlNode node = element; referenced != null && node != null; node = node.ParentNode)
                    {
                        if (node == referenced)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        internal static String LicensesDirectory
        {
            // Recomputed on each access as the Licences subfolder of the shared documents
            // directory from Utils.
            get { return Path.Combine(Utils.GetTalreliaSharedDocumentsDirectory("TALRELIA"), "Licences"); }
        }

        /// <summary>
        /// Any file whose name contains the UID and ends in .xml is tried. Among licensed files,
        /// only a strictly later ToDateTime replaces the current pick, so on a tie the first file
        /// found wins. With no directory or no valid file, the result is unlicensed, keeps the
        /// passed UID and has a null Message. A chosen file's ReceiverUID comes from its own
        /// attribute.
        /// </summary>
        internal static ReceiverFileLicense GetLicense(String receiverUID, CurrentDateTime currentDateTime)
        {
            ReceiverFileLicense result = new ReceiverFileLicense { IsLicensed = false, ReceiverUID = receiverUID };

            if (Directory.Exists(LicensesDirectory))
            {
                string[] licenseFiles = Directory.GetFiles(LicensesDirectory, "*" + receiverUID + "*.xml");

                foreach (string file in licenseFiles)
                {
                    ReceiverFileLicense fileLicense = GetLicenseFromFile(file, currentDateTime);
                    if (fileLicense.IsLicensed)
                    {
                        if (fileLicense.ToDateTime > result.ToDateTime)
                        {
                            result = fileLicense;
                        }
                    }
                }
            }

            return result;
        }

        internal static ReceiverFileLicense GetLicenseFromFile(String fileName, CurrentDateTime currentDateTime)
        {
            ReceiverFileLicense result = new ReceiverFileLicense { IsLicensed = false };

            // A file that fails the signature check yields an unlicensed result with null UID and
            // Message.
            if (CheckFileSignature(fileName))
            {
                try
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.XmlResolver = null;
                    FileInfo fileInfo = new FileInfo(fileName);

                    using (FileStream fileStream = fileInfo.OpenRead())
                    {
                        xmlDoc.Load(fileStream);
                        XmlNodeList xmlList = xmlDoc.GetElementsByTagName("LicenceDetail");

                        result = new ReceiverFileLicense { IsLicensed = false };

                        // If neither attribute spelling is present, ReceiverUID stays null.
                        XmlAttribute att = xmlList[0].Attributes["ReceiverUID"];
                        if (att != null)
                        {
                            result.ReceiverUID = att.Value;
                        }
                        else
                        {
                            att = xmlList[0].Attributes["RecieverUID"];     // misspelt attribute name used by some licence files.
                            if (att != null)
                            {
                                result.ReceiverUID = att.Value;
                            }
                        }
    
                        // Enum.Parse needs the exact name, and a missing or unknown Type throws
                        // into the catch below. A numeric string is also accepted, so "7" parses
                        // to an undefined value and falls to the default limit of 5.
                        ProductType type = (ProductType)Enum.Parse(typeof(ProductType), xmlList[0].Attributes["Type"].Value);
                        switch (type)
                        {
                            case ProductType.PurchaseLarge:
                                result.MaxNumHandsets = 500;
                                break;

                            case ProductType.Purchase:
                                result.MaxNumHandsets = 250;
                                break;

                            case ProductType.Demo:
                            default:
                                result.MaxNumHandsets = 5;
                                break;
                        }

                        // These three attributes are required; a missing one throws and the file
                        // counts as unlicensed.
                        result.ProductName = xmlList[0].Attributes["ProductName"].Value;
                        result.VersionMajor = int.Parse(xmlList[0].Attributes["VersionMajor"].Value);
                        result.VersionMinor = int.Parse(xmlList[0].Attributes["VersionMinor"].Value);

                        // With no FromDateTime, MaxValue marks the licence as undated and
                        // ToDateTime stays MinValue. If FromDateTime is present, ToDateTime must
                        // be too, and both are parsed with the current culture.
                        if (xmlList[0].Attributes["FromDateTime"] != null)
                        {
                            result.FromDateTime = DateTime.Parse(xmlList[0].Attributes["FromDateTime"].Value);
                            result.ToDateTime = DateTime.Parse(xmlList[0].Attributes["ToDateTime"].Value);
                        }
                        else
                        {
                            result.FromDateTime = DateTime.MaxValue;
                        }

                        Version version = Assembly.GetExecutingAssembly().GetName().Version;

                        // With a null currentDateTime nothing is validated and IsLicensed stays
                        // false, even though the fields are filled. The first matching check sets
                        // the message: e.g. assembly major 2 against file major 3 reports a
                        // version clash even with valid dates. Only major versions are compared,
                        // and a time equal to either bound is still valid.
                        if (currentDateTime != null)
                        {
                            // Look for a version clash
                            if (version.Major < result.VersionMajor)
                            {
                                result.Message = String.Format(Properties.Resources.ClickLicenseInvalidVersionMessage, result.ReceiverUID, result.VersionMajor, version.Major);
                            }
                            else if (result.FromDateTime == DateTime.MaxValue)
                            {
                                result.Message = String.Format(Properties.Resources.ClickLicenseNotSupported, result.ReceiverUID);
                            }
                            else if (result.FromDateTime > currentDateTime.Now)
                            {
                                result.Message = String.Format(Properties.Resources.ClickLicenseNotYetValidMessage, result.ReceiverUID, result.FromDateTime);
                            }
                            else if (result.ToDateTime < currentDateTime.Now)
                            {
                                result.Message = String.Format(Properties.Resources.ClickLicenseExpiredMessage, result.ReceiverUID, result.ToDateTime);
                            }
                            // License is valid
                            else
                            {
                                result.IsLicensed = true;
                                result.Message = String.Format(Properties.Resources.ClickLicenseValidMessage, result.MaxNumHandsets, result.ReceiverUID);
                            }
                        }
                    }
                }
                catch(Exception ex)
                {
                    // A parse failure leaves the result unlicensed, with whatever fields were set
                    // before the exception.
                    Log.Info("Exception during GetLicenseFromFile : " + ex);
                    result.IsLicensed = false;
                }
            }

            return result;
        }


        /// <summary>
        /// Member names must match the Type attribute text exactly for Enum.Parse.
        /// </summary>
        private enum ProductType
        {
            PurchaseLarge,
            Purchase,
            Demo
        }
    }
}
