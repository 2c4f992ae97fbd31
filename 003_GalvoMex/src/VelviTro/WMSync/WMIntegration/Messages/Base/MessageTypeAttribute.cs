/*
 * Attribute that tags a message class with the WMMessageType it carries, as the request classes
 * here do on their declarations.
 */
using GalvoMex.Reflection;

namespace VelviTro.WMSync.WMIntegration.Messages.Base
{
    public class MessageTypeAttribute : ELROVANAttribute
    {
        public MessageTypeAttribute(WMMessageType messageType)
        {
            this.MessageType = messageType;
        }

        public WMMessageType MessageType
        {
            get;
            set;
        }
    }
}
