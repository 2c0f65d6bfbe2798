using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;
namespace LicensedReceivers
{
    internal class Decrypter
    {
        private const string PublicKey = "<RSAKeyValue><Modulus>sIzQmj4vqK0QPd7RXKigD7Oi4GKPwvIPoiUyiKJMGP0qcbUkRPioe2psE/d3c1a2NY9oj4Da2y1qetjvKKFad2QAhXuql/gPIb1WmI+f6q555GClvHWEjrJrD/ho7SLoHbWd6oY6fY609N28lWJUYO97RLVaeg2jfNAUSu5bGC8=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        private bool _isSignatureVerified;

        private RSACryptoServiceProvider _rsa;
        private string _decryptedKey = string.Empty;
        private string _encryptedKey = string.Empty;
        private string _xmlFilename = string.Empty;
        
        internal Decrypter(string xmlFilename)
        {
            _xmlFilename = xmlFilename;

            _rsa = new RSACryptoServiceProvider();

            _rsa.FromXmlString(PublicKey);
        }

        internal bool IsSignatureVerified
        {
            get
            {
                _isSignatureVerified = VerifyXmlFile();
                
                return _isSignatureVerified;
            }
        }

        #region Private Methods

        private bool VerifyXmlFile()
        {
            try
            {
                // Create a new XML document.
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.XmlResolver = null;

                // Load the passed XML file using its name.
                xmlDocument.Load(_xmlFilename);

                // Create a new SignedXml object and pass it
                // the XML document class.

                SignedXml signedXml = new SignedXml(xmlDocument);
                // Find the "Signature" node and create a new
                // XmlNodeList object.
                XmlNodeList nodeList = xmlDocument.GetElementsByTagName("Signature");

                // Load the signature node.
                signedXml.LoadXml((XmlElement)nodeList[0]);

                // Check the signature and return the result.
                bool isVerified = signedXml.CheckSignature(_rsa);


                return isVerified;
            }
            catch 
            {
                return false;
            }
        }

        #endregion
    }
}
