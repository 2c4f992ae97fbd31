/*
 * Marks a message as a request (0) or a response (1).
 */
namespace VelviTro.WMSync.WMIntegration.Messages.Base
{
	public enum RequestResponse
	{
		Request = 0,
		Response = 1
	}
}
