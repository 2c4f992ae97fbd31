using GalvoMex;

namespace VelviTro.UserSettings.Sync.Operations
{
    /// <summary>
    /// An operation for deleting a file.
    /// </summary>
    public class DeleteOperation : FileOperationBase
    {
        #region Constructors

        /// <summary>
        /// Creates a new instance of the <see cref="DeleteOperation"/> class.
        /// </summary>
        /// <param name="sourceLocation">Source file sync location</param>
        /// <param name="sourceFolder">Source folder</param>
        /// <param name="sourceFile">Source file</param>
        public DeleteOperation(SyncLocation sourceLocation, string sourceFolder, IFileDigest sourceFile)
            : base(sourceLocation, sourceFolder, sourceFile, sourceLocation, "", null)
        {
        }

        #endregion Constructors

        #region Functions

        /// <summary>
        /// Executes the operation.
        /// </summary>
        protected override bool ExecuteImpl()
        {
            // Only the source path is used. The base constructor receives an empty target folder
            // and a null target, so TargetPath is only the file name for deletes.
            return FileOperations.DeleteFile(SourcePath);
        }

        #endregion Functions

    } // Class DeleteOperation

} // Namespace VelviTro.UserSettings.Sync.Operations
