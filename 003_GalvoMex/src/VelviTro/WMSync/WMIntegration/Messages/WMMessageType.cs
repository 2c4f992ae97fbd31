/*
 * Numeric codes for host/agent message types. Unknown is -1, so the default value 0 means
 * WMS_GENERIC, not Unknown.
 */
namespace VelviTro.WMSync.WMIntegration.Messages
{
    /// <summary>
    /// Valid message types for WM/Agent interactions. <see cref="WorkspaceManager.WMSync.WMIntegration.Messages.WMMessageType"/>
    /// </summary>
    public enum WMMessageType : int
    {
        Unknown = -1,
        WMS_GENERIC = 0,
        WMS_HANDSHAKE = 1,
        WMS_SYNC_CAPTURE = 2,
        WMS_SYNC_TRACK = 3,
        WMS_SYNC_OTHER = 4,
        WMS_GET_SYNC_STATUS = 5,
        WMS_FILESYSTEM_CHANGED = 6,
        WMS_DELETE_CAPTURE = 7,
        WMS_DELETE_TRACK = 8,
        WMS_SHUTDOWN = 9999
    }
}
