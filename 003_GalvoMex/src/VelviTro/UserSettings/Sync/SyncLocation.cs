namespace VelviTro.UserSettings.Sync
{
    /// <summary>
    /// Defines the locations where files can reside during the sync process.
    /// </summary>
    public enum SyncLocation
	{
        /// <summary>
        /// This pertains to all local files on the client desktop.
        /// </summary>
        Local     = 0,

        /// <summary>
        /// This pertains to all remote files.
        /// </summary>
        Remote    = 1,

        /// <summary>
        /// The side a file is read from, and both sides.
        /// </summary>
        Source    = 2,
        /// <summary>
        /// Values run from 0 to 3 in sequence and are not bit flags, so Both is its own value, not
        /// Local combined with Remote.
        /// </summary>
        Both      = 3
	}
}
