/*
 * Requested sync direction: None is 0, Down 1, Up 2, and Bidirectional is an alias of Both (3).
 */
namespace VelviTro.WMSync.WMIntegration.Messages.Request
{
	public enum SyncDirection
	{
		None = 0,
		Down,
		Up,
		Both,
		Bidirectional = Both
	}
}
