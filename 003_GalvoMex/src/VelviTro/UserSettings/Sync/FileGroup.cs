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
        UPF_Restore          = 4,

        /// <summary>
        /// No group: turns the history date cut-off off.
        /// </summary>
        CompFiles            = Unknown,

        /// <summary>
        /// The capture sync passes, each main group followed by its restore group.
        /// </summary>
        Group1               = UPR,
        /// <summary>
        /// Each group number matches its underlying value, so Group2 is 2.
        /// </summary>
        Group2               = UPR_Restore,
        Group3               = UPF,
        Group4               = UPF_Restore,

        /// <summary>
        /// The groups a file digest takes from its extension, main and restore.
        /// </summary>
        Application          = Group1,
        /// <summary>
        /// These aliases share values with the names above, so a switch cannot list both a name and
        /// its alias. For example, User is UPR_Restore, which is 2.
        /// </summary>
        User                 = Group2,
        Manifest             = Group3,
        UserManifest         = Group4
	}
}
