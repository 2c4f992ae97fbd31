/*
 * Turns a sync-other-files message to and from XML, with the same shape as the capture message:
 * one SyncRequests element whose children each become a SyncOtherFilesRequest. Each child is read
 * by the shared SyncRequest base and then adds a FilePattern; writing emits one SyncRequest
 * element per list entry, with the base fields first.
 */
namespace VelviTro.WMSync.WMIntegration.Messages.Request
{
    using System.Collections.Generic;
    using System.Xml;
    using global::GalvoMex;
    using global::VelviTro.WMSync.WMIntegration.Messages.Base;

    /// <summary>
    /// Class used for syncing other files
    /// </summary>
    [MessageType(WMMessageType.WMS_SYNC_OTHER)]
    public class SyncOtherMessageRequest : RequestBaseMessage
    {
        public SyncOtherMessageRequest()
        {
            this.SyncRequests = new List<SyncOtherFilesRequest>();
        }

        public List<SyncOtherFilesRequest> SyncRequests { get; set; }

        /// <summary>
        /// Every child of the SyncRequests node becomes one request, in document order; false when
        /// that node is missing.
        /// </summary>
        public override bool FromXml(XmlNode body)
        {
            // Clearing before the existence check keeps a reused instance from mixing old and new
            // entries; a false return leaves the list empty.
            this.SyncRequests.Clear();
            if (!XmlOperations.NodeExist(body, "SyncRequests"))
            {
                return false;
            }

            foreach (XmlNode childNode in body.SelectSingleNode("SyncRequests").ChildNodes)
            {
                var req = new SyncOtherFilesRequest();
                req.FromXml(childNode);
                this.SyncRequests.Add(req);
            }
            return true;
        }

        protected override void ToXml(XmlNode target)
        {
            XmlNode rootNode = XmlOperations.CreateNode(target, "SyncRequests");
            foreach (var req in this.SyncRequests)
            {
                XmlNode childNode = XmlOperations.CreateNode(rootNode, "SyncRequest");
                req.ToXml(childNode);
            }
        }
    }

    public class SyncOtherFilesRequest : SyncRequest
    {
        /// <summary>
        /// The constructor is internal, so code outside this assembly can read and change these
        /// requests but cannot construct one directly.
        /// </summary>
        internal SyncOtherFilesRequest() : base() 
        {
            this.FilePattern = "*.*";
        }

        public string FilePattern { get; set; }
                
        internal override bool FromXml(XmlNode body)
        {
            base.FromXml(body);
            // This uses the same *.* fallback as the constructor, so a missing FilePattern element
            // and a new instance agree.
            this.FilePattern = XmlOperations.GetNodeValue(body, "FilePattern", "*.*");
            return true;
        }

        internal override void ToXml(XmlNode target)
        {
            base.ToXml(target);
            XmlOperations.CreateNode(target, "FilePattern", this.FilePattern);
        }
    }
}
