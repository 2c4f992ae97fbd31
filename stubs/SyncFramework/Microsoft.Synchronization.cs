// Stand-in for Microsoft Sync Framework's core (Microsoft.Synchronization.dll), which no package
// serves: only the members TelneZo calls. SyncOrchestrator runs the passes that its direction names
// between two FileSyncProviders (see Microsoft.Synchronization.Files.cs).
using System;
using Microsoft.Synchronization.Files;

namespace Microsoft.Synchronization
{
    internal enum SyncDirectionOrder
    {
        Upload,
        Download,
        UploadAndDownload,
        DownloadAndUpload
    }

    internal class SyncId
    {
        private readonly Guid _id;

        public SyncId(Guid id)
        {
            _id = id;
        }

        public Guid GetGuidId()
        {
            return _id;
        }
    }

    internal class SyncOrchestrator
    {
        public FileSyncProvider LocalProvider { get; set; }
        public FileSyncProvider RemoteProvider { get; set; }
        public SyncDirectionOrder Direction { get; set; }

        /// <summary>
        /// Detects the changes of both replicas, then carries them across in the direction's
        /// order: upload is local to remote, download is remote to local.
        /// </summary>
        public void Synchronize()
        {
            LocalProvider.DetectChanges();
            RemoteProvider.DetectChanges();
            if (Direction == SyncDirectionOrder.Download || Direction == SyncDirectionOrder.DownloadAndUpload)
                LocalProvider.ApplyChanges(RemoteProvider);
            if (Direction != SyncDirectionOrder.Download)
                RemoteProvider.ApplyChanges(LocalProvider);
            if (Direction == SyncDirectionOrder.UploadAndDownload)
                LocalProvider.ApplyChanges(RemoteProvider);
            LocalProvider.SaveMetadata();
            RemoteProvider.SaveMetadata();
        }
    }
}
