using GalvoMex;

namespace VelviTro.UserSettings.Sync.Operations
{
    /// <summary>
    /// An operation for copying a file and and letting both the source and target file compute their file digest.
    /// </summary>
    public class CopyAndHashOperation : CopyOperation
    {
        #region Constructors

        /// <summary>
        /// Creates a new instance of the <see cref="CopyAndHashOperation"/> class.
        /// </summary>
        /// <param name="sourceLocation">Source file sync location</param>
        /// <param name="sourceFolder">Source folder</param>
        /// <param name="sourceFile">Source file</param>
        /// <param name="targetLocation">Target file sync location</param>
        /// <param name="targetFolder">Target folder</param>
        /// <param name="targetFile">Target file (typically null, since you do this when you want to create a new target file, then the source file info is used).</param>
        public CopyAndHashOperation(SyncLocation sourceLocation, string sourceFolder, FileDigest sourceFile, SyncLocation targetLocation, string targetFolder, FileDigest targetFile)
            : base(sourceLocation, sourceFolder, sourceFile, targetLocation, targetFolder, targetFile)
        {
        }

        #endregion Constructors

        #region Functions

        /// <summary>
        /// Executes the operation.
        /// </summary>
        protected override bool ExecuteImpl()
        {
            // The copy runs first so that the file being hashed already exists at both ends. The
            // copy result is returned even though the hash is computed regardless of it.
            var executed = base.ExecuteImpl();

            // The hash is read from the source path when the source side is Source or Both,
            // otherwise from the target path. Both digests then get the same value.
            var hash = (SourceLocation == SyncLocation.Source || SourceLocation == SyncLocation.Both)
                       ? Utils.ComputeHash(this.SourcePath)
                       : Utils.ComputeHash(this.TargetPath);

            // These casts need FileDigest instances, which the constructor only accepts. A null
            // target (a copy under the source's name) has no digest to take the hash.
            var source = Source as FileDigest;
            var target = Target as FileDigest;

            if (target != null)
                target.Hash = hash;
            source.Hash = hash;

            return executed;
        }

        #endregion Functions
    } // Class CopyAndHashOperation

} // Namespace VelviTro.UserSettings.Sync.Operations
