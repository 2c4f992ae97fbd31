using System;
using System.IO;
using System.Text;
using System.Xml;
using GalvoMex;
using GalvoMex.Xml;

namespace VelviTro.WMSync.WMIntegration.Messages.Base
{
    /// <summary>
    /// Base class for all messages.
    /// </summary>
    public abstract class BaseMessage : XmlSerializable
    {
        #region ABSTRACT
        /// <summary>
        /// Get direction of message.
        /// </summary>
        public abstract RequestResponse Direction { get; }


        /// <summary>
        /// Load message content from xml.
        /// </summary>
        /// <param name="body">
        /// Xml element containing message content.
        /// </param>
        public abstract override bool FromXml(XmlNode body);

        /// <summary>
        /// Write message data to xml.
        /// </summary>
        /// <param name="rootNode">
        /// Xml element where message data will be written.
        /// </param>
        protected abstract override void ToXml(XmlNode rootNode);

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor.
        /// The message is initiated.
        /// </summary>
        public BaseMessage()
        {
            Header = new MessageHeader();
            CallerTraceInfo = string.Empty;
            // Direction is abstract and is called from the base constructor, so overrides must not
            // depend on fields set in the derived constructor.
            Header.MessageType = WMgrMessageManager.LookupMessageType(GetType(), Direction);
            IsTestPurposeMessage = false;

        }

        #endregion

        #region State

        private const byte BOM_MARKER = 0xFE;
        private const byte EOM_MARKER = 0xFF;

        public MessageHeader Header { get; private set; }

        public override string RootNodeName
        {
            get
            {
                // Example: a request of message type 12 has root element "ELROVAN.Request.12".
                return string.Format("ELROVAN.{0}.{1}",
                    Direction == RequestResponse.Request ? "Request" : "Response",
                    ((int)Header.MessageType).ToString());
            }
        }

        public bool IsTestPurposeMessage { get; set; }

        public string CallerTraceInfo { get; set; }

        #endregion

        #region XmlReadWrite

        /// <summary>
        /// Frame layout: byte 0xFE, a length-prefixed UTF-16 string holding the XML, then byte
        /// 0xFF. Any other first or last byte throws InvalidDataException.
        /// </summary>
        public void Deserialize(Stream inputStream)
        {
            var inputStreamReader = new BinaryReader(inputStream, Encoding.Unicode);
            Byte bom = inputStreamReader.ReadByte();
            if (bom != BOM_MARKER)
            {
                throw new InvalidDataException("Bad data in inputstream");
            }

            // ReadString reads a 7-bit encoded byte length and then decodes that many bytes as
            // UTF-16.
            string xmlString = inputStreamReader.ReadString();

            try
            {
                ELROVANDiagnostics.TraceDebug("Prepareing to DeSerialize: " + xmlString);
            }
            catch { }

            var xmlDoc = new XmlDocument();
            // A null resolver stops the document from loading external entities or DTDs.
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(xmlString);
            // Only the presence of the attribute counts; its value is ignored.
            IsTestPurposeMessage = XmlOperations.AttributeExist(xmlDoc.DocumentElement, "TestPurposeMessage");
            CallerTraceInfo = XmlOperations.GetAttributeValue(xmlDoc.DocumentElement, "CallerTraceInfo");
            FromXml(xmlDoc.DocumentElement);
            // The end marker is checked only after FromXml has run, so a bad trailer throws after
            // the message fields are already filled in.
            Byte eom = inputStreamReader.ReadByte();
            if (eom != EOM_MARKER)
            {
                throw new InvalidDataException("Invalid end");
            }
        }

        /// <summary>
        /// Writes the frame that Deserialize reads: byte 0xFE, the XML (with the TestPurposeMessage
        /// and CallerTraceInfo attributes) as a length-prefixed UTF-16 string, then byte 0xFF.
        /// </summary>
        public void Serialize(Stream outputStream)
        {
            XmlNode rootNode = ToXmlNode();
            if (IsTestPurposeMessage)
            {
                XmlOperations.CreateAttribute(rootNode, "TestPurposeMessage");
            }
            if (!string.IsNullOrEmpty(CallerTraceInfo))
            {
                XmlOperations.CreateAttribute(rootNode, "CallerTraceInfo", CallerTraceInfo);
            }

            var outputStreamWriter = new BinaryWriter(outputStream, Encoding.Unicode);
            outputStreamWriter.Write(BOM_MARKER);
            outputStreamWriter.Write(rootNode.OuterXml);
            outputStreamWriter.Write(EOM_MARKER);
            outputStreamWriter.Flush();
        }

        #endregion


    }


}
