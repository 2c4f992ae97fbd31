/*
 * Carries the local and remote folder pair of a sync request and moves it to and from XML as two
 * sibling elements, LocalFolder and RemoteFolder, placed directly under whatever node the caller
 * supplies.
 */
namespace VelviTro.WMSync.WMIntegration.Messages.Request
{
    using System.Xml;
    using global::GalvoMex;

    public class SettingsData
    {
        public string LocalFolder { get; set; }

        public string RemoteFolder { get; set; }

        internal bool FromXml(XmlNode body)
        {
            this.LocalFolder = XmlOperations.GetNodeValue(body, "LocalFolder", string.Empty);
            this.RemoteFolder = XmlOperations.GetNodeValue(body, "RemoteFolder", string.Empty);
            return true;
        }

        internal void ToXml(XmlNode target)
        {
            // Null folders are written as empty elements rather than being left out.
            XmlOperations.CreateNode(target, "LocalFolder", this.LocalFolder ?? string.Empty);
            XmlOperations.CreateNode(target, "RemoteFolder", this.RemoteFolder ?? string.Empty);
        }
    }
}
