namespace VelviTro.UserSettings.Sync
{
    /// <summary>
    /// Defines a file group (i.e. a set of intrinsically related data files).
    /// </summary>
    public enum FileGroup
	{
        /// <summary>
        /// Indicates that none of the other file groups apply.
        /// </summary>
        Unknown              = 0,

        /// <summary>
        /// Indicates a UPR file (i.e. registry backup file).
        /// </summary>
        UPR                  = 1,

        /// <summary>
        /// Indicates a UPR restore file (i.e. registry restore script).
        /// </summary>
        UPR_Restore          = 2,

        /// <summary>
        /// Indicates a UPF file (i.e. data file backup file).
        /// </summary>
        UPF                  = 3,

        /// <summary>
        /// Indicates a UPF restore file (i.e. data file restore script).
        /// </summary>
        UPF_Restore          = 4
	}
}
