namespace GalvoMex
{
    using System.Xml;

    public static partial class XmlOperations
    {
        /// <summary>
        /// Sets the encoding of the document's XML declaration, adding a version 1.0 declaration when it has none.
        /// </summary>
        public static void SetEncoding(XmlDocument document, XmlEncodingType encodingType)
        {
            string encoding = XmlOperations.XmlEncodingTypeToString(encodingType);

            if (document.FirstChild is XmlDeclaration declaration)
            {
                declaration.Encoding = encoding;
            }
            else
            {
                document.InsertBefore(document.CreateXmlDeclaration("1.0", encoding, null), document.FirstChild);
            }
        }
    }
}
