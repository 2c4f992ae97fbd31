/*
 * Delete-capture entry that adds nothing to SyncRequest. The internal constructor keeps creation
 * inside the assembly, as the message's FromXml does.
 */
using System.Xml;
using GalvoMex;

namespace VelviTro.WMSync.WMIntegration.Messages.Request
{
    public class DeleteCaptureRequest : SyncRequest
    {
        internal DeleteCaptureRequest()
        {

        }

        internal override bool FromXml(System.Xml.XmlNode body)
        {
            base.FromXml(body);
            // Always reports success, whatever the base parse returned.
            return true;
        }

        internal override void ToXml(System.Xml.XmlNode target)
        {
            base.ToXml(target);
        }
    }
}
