/*
 * Carries two sync request messages as XML: one lists sync ids whose status is wanted, the other
 * lists sync track requests. Each message writes a guids element with one guid element per entry,
 * and FromXml reads that same shape back into its list. For status requests, each guid element
 * wraps a same-named child that holds the value. For track requests, the SyncRequest base writes
 * its own fields into the guid element. FromXml returns true whether or not the guids element is
 * present.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using GalvoMex;
using VelviTro.WMSync.WMIntegration.Messages.Base;

namespace VelviTro.WMSync.WMIntegration.Messages.Request
{
    [MessageType(WMMessageType.WMS_GET_SYNC_STATUS)]
    public class SyncStatusMessageRequest : RequestBaseMessage
    {
        public SyncStatusMessageRequest()
        {
            // Starts empty so FromXml and ToXml can use the list without a null check.
            SyncRequests = new List<Guid>();
        }

        #region Properties

        public List<Guid> SyncRequests
        {
            get;
            set;
        }

        #endregion

        #region Overrides

        public override bool FromXml(XmlNode body)
        {
            // Cleared first so that reading a second body replaces the list instead of appending
            // to it.
            SyncRequests.Clear();

            if (XmlOperations.NodeExist(body, Constants.SYNC_GUIDS_ELEMENT))
            {
                XmlNode SyncRequestsNode = body.SelectSingleNode(Constants.SYNC_GUIDS_ELEMENT);

                if (SyncRequestsNode.HasChildNodes)
                {
                    foreach (XmlNode child in SyncRequestsNode.ChildNodes)
                    {
                        // Reads the inner guid element of each child, matching the nesting that
                        // ToXml writes below.
                        Guid g = XmlOperations.GetGuidNodeValue(child, Constants.SYNC_GUIDS_GUID_ELEMENT);
                        SyncRequests.Add(g);
                    }
                }
            }
            return true;
        }

        protected override void ToXml(XmlNode target)
        {
            XmlNode requests = XmlOperations.CreateNode(target, Constants.SYNC_GUIDS_ELEMENT);
            // An empty list still produces an empty guids element.
            foreach(Guid g in this.SyncRequests)
            {
                XmlNode guidNode = XmlOperations.CreateNode(requests, Constants.SYNC_GUIDS_GUID_ELEMENT);
                XmlOperations.CreateGuidNode(guidNode, Constants.SYNC_GUIDS_GUID_ELEMENT, g);
            }
        }

        #endregion

    }

    /// <summary>
    /// Tagged with the same message type as SyncTrackMessageResponse.
    /// </summary>
    [MessageType(WMMessageType.WMS_SYNC_TRACK)]
    public class SyncTrackMessageRequest : RequestBaseMessage
    {
        public SyncTrackMessageRequest()
        {
            SyncRequests = new List<SyncTrackRequest>();
        }

        #region Properties
        
        public List<SyncTrackRequest> SyncRequests
        {
            get;
            set;
        }
        
        #endregion

        #region Overrides

        public override bool FromXml(XmlNode body)
        {
            SyncRequests.Clear();

            if (XmlOperations.NodeExist(body, Constants.SYNC_GUIDS_ELEMENT))
            {
                XmlNode SyncRequestsNode = body.SelectSingleNode(Constants.SYNC_GUIDS_ELEMENT);

                if (SyncRequestsNode.HasChildNodes)
                {
                    foreach (XmlNode child in SyncRequestsNode.ChildNodes)
                    {
                        SyncTrackRequest str = new SyncTrackRequest();
                        // Each child is passed whole to the SyncRequest base, which reads the
                        // fields from it.
                        str.FromXml(child);
                        SyncRequests.Add(str);                        
                    }
                }
            }
            return true;
        }

        protected override void ToXml(XmlNode target)
        {
            XmlNode requests = XmlOperations.CreateNode(target, Constants.SYNC_GUIDS_ELEMENT);
            foreach(SyncTrackRequest str in this.SyncRequests)
            {
                XmlNode guidNode = XmlOperations.CreateNode(requests, Constants.SYNC_GUIDS_GUID_ELEMENT);
                str.ToXml(guidNode);
            }
        }

        #endregion

    }

    public class SyncTrackRequest : SyncRequest
    {
        #region constructors

        /// <summary>
        /// Internal, so only code in this assembly creates instances, as FromXml above does.
        /// </summary>
        internal SyncTrackRequest(): base()
        {
        }

        #endregion

        #region Overrides

        internal override bool FromXml(XmlNode body)
        {
            // The base result is discarded, so this override reports success regardless.
            base.FromXml(body);
            return true;
        }

        internal override void ToXml(XmlNode target)
        {
            base.ToXml(target);
        }

        #endregion
    }
}
