/*
 * Defines the status responses for sync operations, each a list of pairs of a settings container
 * id and a status code. The abstract base holds the list and maps it to a guids element with one
 * guid element per pair. The track and status response types add only their message type
 * attribute. That type matches the one used by the request of the same name.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using GalvoMex;
using VelviTro.WMSync.WMIntegration.Messages.Base;

namespace VelviTro.WMSync.WMIntegration.Messages.Response
{
    #region Embedded classes
    public class SyncStatus
    {
        public SyncStatus()
        {
        }

        /// <summary>
        /// Written to and read from the guid id element inside each guid element.
        /// </summary>
        public Guid SettingsContainer { get; set; }
        public SyncStatusCode Status { get; set; }
    }

    #endregion

    public abstract class SyncStatusBaseResponseMessage : ResponseBaseMessage
    {
        public SyncStatusBaseResponseMessage()
            : base()
        {
            // Starts empty so both serializers can iterate over it without a null check.
            Statuses = new List<SyncStatus>();
        }

        #region Properties

        public List<SyncStatus> Statuses { get; set; }

        #endregion

        #region ResponseMessageBase overrides

        /// <summary>
        /// The inverse of ToXml: one status for each child of the guids element.
        /// </summary>
        public override bool FromXml(XmlNode body)
        {
            // Cleared so that parsing replaces earlier entries; with no guids element the list
            // stays empty.
            Statuses.Clear();
            if (XmlOperations.NodeExist(body, Constants.SYNC_GUIDS_ELEMENT))
            {
                foreach (XmlNode syncStatus in body.SelectSingleNode(Constants.SYNC_GUIDS_ELEMENT).ChildNodes)
                {
                    // Unknown is passed as the fallback value when reading the status code
                    // element.
                    Statuses.Add(new SyncStatus()
                    {
                        SettingsContainer = XmlOperations.GetGuidNodeValue(syncStatus, Constants.SYNC_GUID_ID_ELEMENT),
                        Status = XmlOperations.GetEnumNodeValue<SyncStatusCode>(syncStatus, Constants.SYNC_STATUS_CODE_ELEMENT, SyncStatusCode.Unknown)
                    });
                }
            }
            return true;
        }

        /// <summary>
        /// Each status becomes a guid element holding the
        /// container id and its status code as child elements.
        /// </summary>
        protected override void ToXml(XmlNode target)
        {
            XmlNode statuses = XmlOperations.CreateNode(target, Constants.SYNC_GUIDS_ELEMENT);
            foreach(SyncStatus status in Statuses)
            {
                XmlNode syncStatus = XmlOperations.CreateNode(statuses, Constants.SYNC_GUIDS_GUID_ELEMENT);
                XmlOperations.CreateGuidNode(syncStatus, Constants.SYNC_GUID_ID_ELEMENT, status.SettingsContainer);
                XmlOperations.CreateEnumNode<SyncStatusCode>(syncStatus, Constants.SYNC_STATUS_CODE_ELEMENT, status.Status);
            }
        }

        #endregion
    }

    /// <summary>
    /// Shares its message type with SyncTrackMessageRequest.
    /// </summary>
    [MessageType(WMMessageType.WMS_SYNC_TRACK)]
    public class SyncTrackMessageResponse : SyncStatusBaseResponseMessage
    {
        public SyncTrackMessageResponse()
            : base()
        {
        }
    }

    /// <summary>
    /// Shares its message type with SyncStatusMessageRequest, whose guids this answers with
    /// statuses.
    /// </summary>
    [MessageType(WMMessageType.WMS_GET_SYNC_STATUS)]
    public class SyncStatusMessageResponse : SyncStatusBaseResponseMessage
    {
        public SyncStatusMessageResponse()
            : base()
        {
        }
    }
}
