namespace VelviTro.UserSettings.Sync
{
    /// <summary>
    /// The settings container and the two folders a synchronisation task works on.
    /// </summary>
    public class SyncTaskParameters
    {
        public SettingContainer SettingsContainer { get; set; }

        public string LocalFolder { get; set; }

        public string RemoteFolder { get; set; }
    }
}
