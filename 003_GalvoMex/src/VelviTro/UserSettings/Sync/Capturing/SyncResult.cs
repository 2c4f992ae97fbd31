namespace VelviTro.UserSettings.Sync.Capturing
{
    /// <summary>
    /// Provides information about the result of a synchronization. 
    /// </summary>
    public class SyncResult
    {
        /// <summary>
        /// Base type for sync results; it carries no state of its own, so derived results add every
        /// field they need.
        /// </summary>
        public SyncResult()
        {
        }
    }
}
