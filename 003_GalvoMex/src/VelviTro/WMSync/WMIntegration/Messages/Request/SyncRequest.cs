/*
 * Shared base for the individual sync entries: it holds the folder settings, the settings
 * container id, the client name, the direction and the wait flag, and reads and writes all of them
 * as flat children of the one node that also carries the subclass fields.
 */
namespace VelviTro.WMSync.WMIntegration.Messages.Request
{
    using System;
    using System.Xml;
    using global::GalvoMex;

    public abstract class SyncRequest
    {
        public SyncRequest()
        {
            this.Settings = new SettingsData();
        }

        public SettingsData Settings { get; set; }

        public Guid SettingsContainerGuid { get; set; }

        public string ClientName { get; set; }

        public SyncDirection Direction { get; set; }

        public bool WaitForCompletion { get; set; }

        internal virtual bool FromXml(XmlNode body)
        {
            // A fresh SettingsData replaces the old one, so an object handed out earlier through
            // Settings is not changed by re-parsing.
            this.Settings = new SettingsData();

            this.SettingsContainerGuid = XmlOperations.GetGuidNodeValue(body, "SettingsContainerGuid");
            this.ClientName = XmlOperations.GetNodeValue(body, "ClientName", string.Empty);
            this.Direction = XmlOperations.GetEnumNodeValue<SyncDirection>(body, "Direction", SyncDirection.Bidirectional);
            this.WaitForCompletion = XmlOperations.GetBoolNodeValue(body, "WaitForCompletion", false);

            this.Settings.FromXml(body);
            return true;
        }

        internal virtual void ToXml(XmlNode target)
        {
            this.Settings.ToXml(target);
            XmlOperations.CreateGuidNode(target, "SettingsContainerGuid", this.SettingsContainerGuid);
            // ClientName is left out when null or empty; reading falls back to an empty string, so
            // a null name comes back as empty.
            if (!string.IsNullOrEmpty(this.ClientName))
            {
                XmlOperations.CreateNode(target, "ClientName", this.ClientName);
            }

            XmlOperations.CreateEnumNode<SyncDirection>(target, "Direction", this.Direction);
            XmlOperations.CreateBoolNode(target, "WaitForCompletion", this.WaitForCompletion);
        }
    }
}
