using GalvoMex;

namespace VelviTro.UserSettings.Sync.Operations
{
    /// <summary>
    /// An operation for copying a file.
    /// </summary>
    public class CopyOperation : FileOperationBase
    {
        #region Constructors

        /// <summary>
        /// Creates a new instance of the <see cref="CopyOperation"/> class.
        /// </summary>
        /// <param name="sourceLocation">Source file sync location</param>
        /// <param name="sourceFolder">Source folder</param>
        /// <param name="sourceFile">Source file</param>
        /// <param name="targetLocation">Target file sync location</param>
        /// <param name="targetFolder">Target folder</param>
        /// <param name="targetFile">Target file (typically null, since you do this when you want to create a new target file, then the source file info is used).</param>
        public CopyOperation(SyncLocation sourceLocation, string sourceFolder, IFileDigest sourceFile, SyncLocation targetLocation, string targetFolder, IFileDigest targetFile)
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
            // The target folder is created on demand, so copying into a new remote or local folder
            // does not fail for a missing directory.
            if (!FolderOperations.FolderExists(this.TargetFolder))
                FolderOperations.CreateFolder(this.TargetFolder);

            // The final argument lets an existing target be overwritten. The result comes from
            // FileOperations.CopyFile rather than from an exception.
            return FileOperations.CopyFile(SourcePath, TargetPath, true);
        }

        #endregion Functions

    } // Class CopyOperation

} // Namespace VelviTro.UserSettings.Sync.Operations
