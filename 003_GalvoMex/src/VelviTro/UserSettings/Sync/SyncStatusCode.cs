namespace VelviTro.UserSettings.Sync
{
	public enum SyncStatusCode
	{
		Failed = -1,
		Unknown = 0,
		Pending,
		OK
	}
}
