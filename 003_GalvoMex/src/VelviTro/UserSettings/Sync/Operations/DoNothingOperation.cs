using GalvoMex;

namespace VelviTro.UserSettings.Sync.Operations
{
    /// <summary>
    /// An operation for no operation.
    /// </summary>
    public class DoNothingOperation : FileOperationBase
    {
        #region Constructors

        /// <summary>
        /// Creates a new instance of the <see cref="DoNothingOperation"/> class.
        /// </summary>
        /// <param name="location">Mandatory, but use only for informational purpose.</param>
        /// <param name="folder">Mandatory, but use only for informational purpose.</param>
        /// <param name="file">The file that we check for relevant information in the statistics.</param>
        public DoNothingOperation(SyncLocation location, string folder, IFileDigest file)
            : base(location, folder, file, location, folder, file)
        {
        }

        #endregion Constructors

        #region Functions

        /// <summary>
        /// Executes the operation.
        /// </summary>
        protected override bool ExecuteImpl()
        {
            // Always reports success, so the operation still appears in the log and statistics
            // while touching no files.
            return true;
        }

        #endregion Functions

    } // Class DoNothingOperation

} // Namespace VelviTro.UserSettings.Sync.Operations
