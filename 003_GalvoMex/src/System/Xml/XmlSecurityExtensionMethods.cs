/*
 * Signs and verifies whole XmlDocuments with an enveloped XML-DSig signature that uses HMAC-SHA1
 * keyed from the fixed SIGNKEY constant. Sign removes any earlier signature that
 * GetSignatureElement finds, signs the whole document, tags the new Signature element with
 * SIGNATURE_ID and appends it under the root. VerifySignature finds that same tagged element,
 * checks it with a MAC built from the same key, and by default removes it. Both methods log any
 * exception and return false instead of throwing.
 */
using System.Linq;

namespace System.Xml
{
    public static class XmlSecurityExtensionMethods
    {
        /// <summary>
        /// This is a private signature key for the servers
        /// </summary>
        private const string SIGNKEY = "<SIGNING_KEY_PLACEHOLDER>";

        /// <summary>
        /// Id attribute value that marks a Signature element as one this code made;
        /// GetSignatureElement matches it ignoring case.
        /// </summary>
        private const string SIGNATURE_ID = "ELROVAN";

        public static bool VerifySignature(this XmlDocument xml, bool keepSignatureElement = false)
        {
            bool retVal = false;
            try
            {
                // When no tagged Signature element exists, nothing is checked and the result stays
                // false.
                XmlElement sigXmlElem = GetSignatureElement(xml);

                if (sigXmlElem != null)
                {
                    // Create SignedXml object.
                    System.Security.Cryptography.Xml.SignedXml signedXml = new System.Security.Cryptography.Xml.SignedXml(xml);
                    // Load the sig we found
                    signedXml.LoadXml(sigXmlElem);

                    System.Security.Cryptography.HMACSHA1 mac = new System.Security.Cryptography.HMACSHA1();
                    
                    // The key bytes must match those Sign uses, or CheckSignature returns false.
                    mac.Key = System.Text.Encoding.UTF8.GetBytes(SIGNKEY);

                    // Check signature against the references the loaded signature carries.
                    retVal = signedXml.CheckSignature(mac);
                    // Removal runs whether the check passed or failed, but not when an earlier
                    // step threw.
                    if (!keepSignatureElement)
                        xml.DocumentElement.RemoveChild(sigXmlElem);
                }
            }
            catch (Exception ex)
            {
                GalvoMex.ExceptionHandler.HandleException(ex);
                GalvoMex.ELROVANDiagnostics.TraceCritical("Failed to verify the signature of a xml element");
            }
            return retVal;
        }

        public static bool Sign(this XmlDocument xml)
        {
            bool retVal = false;
            try
            {
                // A document without a root element is left unchanged and reported as false.
                if (xml.DocumentElement != null)
                {
                    XmlElement sigXmlElem = GetSignatureElement(xml);
                    // Dropping the old signature first keeps it from being signed along with the
                    // content.
                    if (sigXmlElem != null)
                        xml.DocumentElement.RemoveChild(sigXmlElem);
                    System.Security.Cryptography.Xml.SignedXml signedXml = new System.Security.Cryptography.Xml.SignedXml(xml);
                    System.Security.Cryptography.HMACSHA1 mac = new System.Security.Cryptography.HMACSHA1();
                    mac.Key = System.Text.Encoding.UTF8.GetBytes(SIGNKEY);

                    System.Security.Cryptography.Xml.Reference r = new System.Security.Cryptography.Xml.Reference();
                    // An empty Uri references the whole document.
                    r.Uri = "";
                    System.Security.Cryptography.Xml.XmlDsigEnvelopedSignatureTransform env =
                        new System.Security.Cryptography.Xml.XmlDsigEnvelopedSignatureTransform();
                    // The enveloped transform leaves the Signature element out of the digest, so
                    // it can sit inside the root it signs.
                    r.AddTransform(env);
                    
                    signedXml.AddReference(r);

                    signedXml.ComputeSignature(mac);

                    XmlElement xmlDigitalSignature = signedXml.GetXml();
                    // The Id is added after signing, which is fine because the enveloped transform
                    // removes the whole Signature element before digesting.
                    GalvoMex.XmlOperations.CreateAttribute(xmlDigitalSignature, "Id", SIGNATURE_ID);
                    // ImportNode makes the element belong to xml so it can be appended there.
                    xml.DocumentElement.AppendChild(xml.ImportNode(xmlDigitalSignature, true));

                    retVal = true;
                }
            }
            catch (Exception ex)
            {
                GalvoMex.ExceptionHandler.HandleException(ex);
                GalvoMex.ELROVANDiagnostics.TraceCritical("Failed to sign a xml element");
            }
            return retVal;
        }

        private static XmlElement GetSignatureElement(XmlDocument xml)
        {
            // Returns the first signature in the XML-DSig namespace whose Id matches SIGNATURE_ID,
            // or null if there is none.
            return xml.GetElementsByTagName("Signature", "http://www.w3.org/2000/09/xmldsig#")
                .Cast<XmlNode>()
                .Where(candidate => GalvoMex.XmlOperations.GetAttributeValue(candidate, "Id").Equals(SIGNATURE_ID, StringComparison.InvariantCultureIgnoreCase))
                .Select(candidate => candidate as XmlElement)
                .FirstOrDefault();
        }
    }
}
