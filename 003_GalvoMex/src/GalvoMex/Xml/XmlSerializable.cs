using System.Text;
using System.Xml;

namespace GalvoMex.Xml
{
    /// <summary>
    /// An adapter class for <see cref="ISerializeXML"/> interface.<br/>
    /// Implements XML document v/s XmlNode conversions in general.<br/>
    /// All sub classes have to implement following methods:<br/>
    /// <see cref="RootNodeName"/> property.<br/>
    /// <see cref="FromXml"/><br/>
    /// <see cref="ToXml"/><br/>
    /// </summary>
    public abstract class XmlSerializable: ISerializeXML
    {
        #region " Private Fields "
        /// <summary>
        /// Fixed at construction and used for every document this object creates or parses.
        /// </summary>
        private readonly XmlEncodingType _encodingType;
        #endregion


        #region " Public Abstract Properties "
        /// <summary>
        /// If is overridden, gets the root node name to save XML object
        /// </summary>
        public abstract string RootNodeName { get; }
        #endregion


        #region " Public Abstract Methods "
        /// <summary>
        /// Updates this instance from a XML node.
        /// </summary>
        /// <param name="rootNode"></param>
        public abstract bool FromXml(XmlNode rootNode);

        /// <summary>
        /// Inplements a common mechanism to serialize and deserialize objects
        /// </summary>
        /// <param name="rootNode">Root node to generate XML code</param>
        protected abstract void ToXml(XmlNode rootNode);
        #endregion


        #region " Public Constructor "
        /// <summary>
        /// Default constructor.
        /// </summary>
        protected XmlSerializable()
            : this(XmlEncodingType.UTF_8)
        {
        }

        /// <summary>
        /// Constructor with encoding type.
        /// </summary>
        /// <param name="encodingType">Encoding type.</param>
        protected XmlSerializable(XmlEncodingType encodingType)
        {
            _encodingType = encodingType;
        }
        #endregion


        #region " Public Methods "

        // Translate this object into a XML document.
        public XmlDocument ToXmlDocument()
        {
            // The root name is placed into the markup unescaped, so it must be a valid XML name or
            // parsing fails.
            XmlDocument d = XmlOperations.CreateDocument(string.Format("<{0}/>", RootNodeName), _encodingType);
            // Subclasses fill the empty root element that has just been created.
            ToXml(d.DocumentElement);
            return d;
        }

        // Translate this object into a XML node.
        public XmlNode ToXmlNode()
        {
            return ToXmlDocument().DocumentElement;
        }

        // Translate this object into byte array.
        public byte[] ToBytes()
        {
            XmlNode n = ToXmlNode();
            // The bytes are UTF-16 without a byte order mark, whatever encoding type was chosen;
            // the XML declaration is not included.
            return (n == null) ? null : Encoding.Unicode.GetBytes(n.OuterXml);
        }

        // Updates this instance from a XML code (as a string)
        public bool FromXml(string xml)
        {
            bool result = false;
            // Any parse or subclass error is swallowed and reported only as false, so the instance
            // may be partly updated.
            try
            {
                XmlDocument d = XmlOperations.CreateDocument(xml, _encodingType);
                if (d != null && d.DocumentElement != null)
                {
                    result = FromXml(d.DocumentElement);
                }
            }
            catch
            {
            }
            return result;
        }
        #endregion

    }
}
