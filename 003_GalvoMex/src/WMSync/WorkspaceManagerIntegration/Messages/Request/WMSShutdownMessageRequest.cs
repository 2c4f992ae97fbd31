/*
 * Request message of type WMS_SHUTDOWN that carries no body. FromXml accepts any body as valid,
 * and ToXml writes nothing.
 */
using VelviTro.WMSync.WMIntegration.Messages.Base;
using System.Xml;

namespace WMSync.WorkspaceManagerIntegration.Messages.Request
{
    [MessageType(VelviTro.WMSync.WMIntegration.Messages.WMMessageType.WMS_SHUTDOWN)]
    public class WMSShutdownMessageRequest : RequestBaseMessage
    {
        public WMSShutdownMessageRequest(): base()
        {
        }

        public override bool FromXml(XmlNode body)
        {
            return true;
        }

        protected override void ToXml(XmlNode target)
        {
        }
    }
}
