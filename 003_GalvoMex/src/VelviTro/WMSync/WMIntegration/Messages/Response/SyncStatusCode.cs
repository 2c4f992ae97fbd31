/*
 * Status reported in responses: Failed is -1, Unknown 0, Pending 1 and OK 2.
 */
namespace VelviTro.WMSync.WMIntegration.Messages.Response
{
	public enum SyncStatusCode
	{
		Failed = -1,
		Unknown = 0,
		Pending,
		OK
	}
}
