namespace VelviTro.UserSettings.Sync
{
    /// <summary>
    /// The status and phase a synchroniser reports.
    /// </summary>
    public class SyncStatus
    {
        public SyncStatusCode Status { get; set; }

        public SyncPhase Phase { get; set; }
    }
}
