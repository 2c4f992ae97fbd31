using GalvoMex;

namespace VelviTro.UserSettings.Sync.Operations
{
    /// <summary>
    /// An operation for deleting a file that is too old.
    /// </summary>
    public class DeleteTooOldOperation : DeleteOperation
    {
        #region Constructors

        /// <summary>
        /// Creates a new instance of the <see cref="DeleteTooOldOperation"/> class.
        /// </summary>
        /// <param name="sourceLocation">Source file sync location</param>
        /// <param name="sourceFolder">Source folder</param>
        /// <param name="sourceFile">Source file</param>
        public DeleteTooOldOperation(SyncLocation sourceLocation, string sourceFolder, FileDigest sourceFile)
            : base(sourceLocation, sourceFolder, sourceFile)
        {
        }

        #endregion Constructors

    } // Class DeleteTooOldOperation

} // Namespace VelviTro.UserSettings.Sync.Operations
