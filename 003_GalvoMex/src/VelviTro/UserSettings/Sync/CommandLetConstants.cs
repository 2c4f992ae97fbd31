namespace VelviTro.UserSettings.Sync
{
    /// <summary>
    /// The capture file names: the extensions that give a file its group, the markers of its history suffix
    /// (compared upper case), and the format that joins an extension and its suffix.
    /// </summary>
    public static class CommandLetConstants
    {
        public const string FILE_EXTENSION = ".upm";
        public const string MANIFEST_FILE_EXTENSION = ".upmf";
        public const string FILE_EXTENSION_HISTORY = "LASTSYNC";
        public const string FILE_EXTENSION_RESTORE = "RESTORE";
        public const string FORMAT_STRING_AS_PARAMETER = "{0}{1}";
    }
}
