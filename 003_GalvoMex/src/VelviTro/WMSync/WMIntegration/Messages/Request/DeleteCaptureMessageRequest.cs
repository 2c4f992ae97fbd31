/*
 * Holds a batch of delete-capture sync requests, tagged WMS_DELETE_CAPTURE, and maps the batch to
 * and from XML. FromXml rebuilds the list from the children of a SyncRequests node. ToXml writes
 * that node back with one SyncRequest child per entry.
 */
using System.Collections.Generic;
using VelviTro.WMSync.WMIntegration.Messages.Base;
using System.Xml;
using GalvoMex;

namespace VelviTro.WMSync.WMIntegration.Messages.Request
{
    [MessageType(WMMessageType.WMS_DELETE_CAPTURE)]
    public class DeleteCaptureMessageRequest : RequestBaseMessage
    {
        public DeleteCaptureMessageRequest()
        {
            SyncRequests = new System.Collections.Generic.List<DeleteCaptureRequest>();
        }

        public List<DeleteCaptureRequest> SyncRequests
        {
            get;
            set;
        }

        public override bool FromXml(System.Xml.XmlNode body)
        {
            DeleteCaptureRequest request = null;
            // The list is cleared before the check below, so repeated calls replace entries
            // instead of appending, and a false result leaves the list empty.
            SyncRequests.Clear();
            bool fromSuccesful = XmlOperations.NodeExist(body, "SyncRequests");
            if (!fromSuccesful)
            {
                return false;
            }
            
            var requestsNode = body.SelectSingleNode("SyncRequests");

            if (requestsNode.HasChildNodes)
            {
                // Every child becomes a request whatever its element name, and the result of each
                // child's FromXml is ignored.
                foreach (XmlNode requestNode in requestsNode.ChildNodes)
                {
                    request = new DeleteCaptureRequest();
                    request.FromXml(requestNode);
                    SyncRequests.Add(request);
                }
            }
            // A SyncRequests node with no children still succeeds and leaves an empty list.
            return true;
        }

        protected override void ToXml(System.Xml.XmlNode target)
        {
            var requestsNode = XmlOperations.CreateNode(target, "SyncRequests");
            XmlNode requestNode = null;
            // With an empty list the output is an empty SyncRequests node, which FromXml reads
            // back as success.
            foreach (var request in SyncRequests)
            {
                requestNode = XmlOperations.CreateNode(requestsNode, "SyncRequest");
                request.ToXml(requestNode);
            }
        }
    }
}
