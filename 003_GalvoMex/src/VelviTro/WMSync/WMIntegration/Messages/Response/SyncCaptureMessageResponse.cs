/*
 * Sync capture response that reuses the shared status list and its XML form unchanged.
 */
using GalvoMex;
using VelviTro.WMSync.WMIntegration.Messages.Base;

namespace VelviTro.WMSync.WMIntegration.Messages.Response
{
    [MessageType(WMMessageType.WMS_SYNC_CAPTURE)]
    public class SyncCaptureMessageResponse : SyncStatusBaseResponseMessage
    {
        public SyncCaptureMessageResponse()
            : base()
        {
        }
    }
}
