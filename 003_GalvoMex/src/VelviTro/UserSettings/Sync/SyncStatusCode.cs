/*
 * Sync status: Failed is -1 and Unknown is 0, and the later names are aliases of Pending (1) or OK
 * (2).
 */
namespace VelviTro.UserSettings.Sync
{
	public enum SyncStatusCode
	{
		Failed = -1,
		Unknown = 0,
		Pending,
		OK,

		Synchronising = Pending,
		Running = Pending,
		IN_PROGRESS = Pending,
		Synchronised = OK,
		Completed = OK,
		Success = OK
	}
}
