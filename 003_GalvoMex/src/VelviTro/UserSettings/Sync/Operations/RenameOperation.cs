using System.IO;
using GalvoMex;

namespace VelviTro.UserSettings.Sync.Operations
{
    /// <summary>
    /// An operation for renaming a file.
    /// </summary>
    public class RenameOperation : FileOperationBase
    {
        #region Constructors

        /// <summary>
        /// Creates a new instance of the <see cref="RenameOperation"/> class.
        /// </summary>
        /// <param name="sourceLocation">Source file sync location</param>
        /// <param name="sourceFolder">Source folder</param>
        /// <param name="sourceFile">Source file</param>
        /// <param name="targetFile">Target file (typically null, since you do this when you want to create a new target file, then the source file info is used).</param>
        public RenameOperation(SyncLocation sourceLocation, string sourceFolder, IFileDigest sourceFile, IFileDigest targetFile)
            : base(sourceLocation, sourceFolder, sourceFile, sourceLocation, sourceFolder, targetFile)
        {
        }

        #endregion Constructors

        #region Functions

        /// <summary>
        /// Executes the operation.
        /// </summary>
        protected override bool ExecuteImpl()
        {
            // File.Move throws if the target exists or the source is missing. Execute turns that
            // into a failed result, and the true below is only reached after a successful move.
            System.IO.File.Move(this.SourcePath, this.TargetPath);

            return true;
        }

        #endregion Functions
    } // Class RenameOperation

} // Namespace VelviTro.UserSettings.Sync.Operations
