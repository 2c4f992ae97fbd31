using System.Collections.Generic;
using VelviTro.UserSettings.Sync.Operations;

namespace VelviTro.UserSettings.Sync.Capturing
{
    /// <summary>
    /// Provides information about the result of a <see cref="Manifest"/> synchronization. 
    /// </summary>
    public class ManifestSyncResult : SyncResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ManifestSyncResult" /> class.
        /// </summary>
        public ManifestSyncResult()
            : base()
        {
            // Starts as not executed, so a result only counts as executed once the sync code sets
            // this flag; the operation lists and new manifests stay null until they are assigned.
            IsExecuted = false;
        }

        /// <summary>
        /// Gets the new local manifest.
        /// </summary>
        /// <value>The new local manifest.</value>
        public Manifest NewLocalManifest { get; internal set; }

        /// <summary>
        /// Gets the new remote manifest.
        /// </summary>
        /// <value>The new remote manifest.</value>
        public Manifest NewRemoteManifest { get; internal set; }

        /// <summary>
        /// Gets the local operations.
        /// </summary>
        /// <value>The local operations.</value>
        public List<FileOperationBase> LocalOperations { get; internal set; }

        /// <summary>
        /// Gets the remote operations.
        /// </summary>
        /// <value>The remote operations.</value>
        public List<FileOperationBase> RemoteOperations { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether the synchronization has been executed or not.
        /// </summary>
        /// <value><c>true</c> if the synchronization has been executed; otherwise, <c>false</c>.</value>
        public bool IsExecuted { get; internal set; }
    }
}
