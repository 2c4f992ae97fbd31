/*
 * Carries the capture values that the entry points set and the tasks read: history count, both
 * manifest paths and the delete direction, added to the SyncTaskParameters members.
 */
using VelviTro.Manifests;
using VelviTro.Services.FileService;
using VelviTro.UserSettings.Files;
using VelviTro.Agents;

namespace VelviTro.UserSettings.Sync.Capturing
{
    class CaptureTaskParameters : SyncTaskParameters
    {
        public CaptureTaskParameters()
        {
        }

        public int NumberOfHistoryItemsToKeep { get; set; }

        public string LocalManifestFile { get; set; }

        public string RemoteManifestFile { get; set; }

        public DirectionTypes Direction { get; set; }
    }
}
