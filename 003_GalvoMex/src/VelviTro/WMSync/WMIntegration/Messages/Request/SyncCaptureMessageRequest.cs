/*
 * Turns a capture sync message to and from XML: the body holds one SyncRequests element, and each
 * of its children maps to a SyncCaptureRequest. Parsing walks those children in order, and the
 * shared SyncRequest base reads folders, client and direction before the capture class adds its
 * history limit; writing mirrors this with one SyncRequest element per list entry.
 */
namespace VelviTro.WMSync.WMIntegration.Messages.Request
{
    using System.Collections.Generic;
    using System.Xml;
    using global::GalvoMex;
    using global::VelviTro.WMSync.WMIntegration.Messages.Base;

    /// <summary>
    /// Class used for Sync Capture
    /// </summary>
    [MessageType(WMMessageType.WMS_SYNC_CAPTURE)]
    public class SyncCaptureMessageRequest : RequestBaseMessage
    {
        public SyncCaptureMessageRequest()
        {
            this.SyncRequests = new List<SyncCaptureRequest>();
        }

        public List<SyncCaptureRequest> SyncRequests { get; set; }

        /// <summary>
        /// Every child of the SyncRequests node becomes one request, in document order; false when
        /// that node is missing.
        /// </summary>
        public override bool FromXml(XmlNode body)
        {
            // Clearing first means a reused instance reflects only the latest body, and a body
            // without SyncRequests leaves the list empty rather than stale.
            this.SyncRequests.Clear();
            if (!XmlOperations.NodeExist(body, "SyncRequests"))
            {
                return false;
            }

            // Child element names are not checked here, so any child becomes a request; only
            // writing fixes the name SyncRequest.
            foreach (XmlNode childNode in body.SelectSingleNode("SyncRequests").ChildNodes)
            {
                var req = new SyncCaptureRequest();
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

    public class SyncCaptureRequest : SyncRequest
    {
        public SyncCaptureRequest() : base()
        {
        }

        public int MaxHistoryItems { get; set; }

        internal override bool FromXml(XmlNode body)
        {
            base.FromXml(body);
            // A missing element yields 5, while a freshly constructed instance holds 0 until set.
            this.MaxHistoryItems = XmlOperations.GetIntNodeValue(body, "MaxHistoryItems", 5);
            return true;
        }

        internal override void ToXml(XmlNode target)
        {
            base.ToXml(target);
            XmlOperations.CreateIntNode(target, "MaxHistoryItems", this.MaxHistoryItems);
        }
    }
}
