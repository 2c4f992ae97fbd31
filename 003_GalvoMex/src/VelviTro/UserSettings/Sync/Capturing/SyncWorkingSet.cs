using System.Collections.Generic;

namespace VelviTro.UserSettings.Sync.Capturing
{
    /// <summary>
    /// Provides the working set that is used during a <see cref="FileGroup"/> synchronization.
    /// </summary>
    public class SyncWorkingSet
    {
        /// <summary>
        /// Named list type for the parts of one working set, so the set can expose a typed
        /// collection.
        /// </summary>
        public class WorkingsetPartCollection : List<WorkingsetPart>
        {
        }

        /// <summary>
        /// Provides a single part of a <see cref="SyncWorkingSet"/>.
        /// </summary>
        public class WorkingsetPart
        {
            /// <summary>
            /// Gets or sets the target file.
            /// </summary>
            /// <value>The target file.</value>
            public FileDigest TargetFile { get; set; }

            /// <summary>
            /// Gets or sets the local file.
            /// </summary>
            /// <value>The local file.</value>
            public FileDigest LocalFile { get; set; }

            /// <summary>
            /// Gets or sets the remote file.
            /// </summary>
            /// <value>The remote file.</value>
            public FileDigest RemoteFile { get; set; }

            /// <summary>
            /// Gets a value indicating whether the <see cref="LocalFile"/> is present in this workspace or not.
            /// </summary>
            /// <value><c>true</c> if <see cref="LocalFile"/> is set; otherwise, <c>false</c>.</value>
            public bool LocalFilePresent
            {
                // Presence is judged only by a non-null digest, not by any file on disk.
                get { return (LocalFile != null); }
            }

            /// <summary>
            /// Gets a value indicating whether the <see cref="RemoteFile"/>is present in this workspace or not.
            /// </summary>
            /// <value><c>true</c> if <see cref="RemoteFile"/> is set; otherwise, <c>false</c>.</value>
            public bool RemoteFilePresent
            {
                // As with the local side, a null remote digest means the file is absent from the
                // remote store.
                get { return (RemoteFile != null); }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncWorkingSet" /> class.
        /// </summary>
        /// <param name="fileGroup">The file group.</param>
        /// <param name="local">The local manifest.</param>
        /// <param name="remote">The remote manifest.</param>
        public SyncWorkingSet(FileGroup fileGroup, Manifest local, Manifest remote)
        {
            // The group and both manifests are fixed here; only the parts list changes after
            // construction.
            FileGroup = fileGroup;
            LocalManifest = local;
            RemoteManifest = remote;
            // Parts starts empty and is filled by the caller, one part per compared file.
            Parts = new WorkingsetPartCollection();
        }

        /// <summary>
        /// Gets the file group.
        /// </summary>
        /// <value>The file group.</value>
        public FileGroup FileGroup { get; private set; }

        /// <summary>
        /// Gets the local manifest.
        /// </summary>
        /// <value>The local manifest.</value>
        public Manifest LocalManifest { get; private set; }

        /// <summary>
        /// Gets the remote manifest.
        /// </summary>
        /// <value>The remote manifest.</value>
        public Manifest RemoteManifest { get; private set; }

        /// <summary>
        /// Gets the parts.
        /// </summary>
        /// <value>The parts.</value>
        public WorkingsetPartCollection Parts { get; private set; }
    }
}
