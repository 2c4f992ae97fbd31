/*
 * Implemented by handlers that take a request message and return the response message to send
 * back.
 */
using VelviTro.WMSync.WMIntegration.Messages.Base;

namespace VelviTro.WMSync.WMIntegration
{
	public interface IHandleWorkspaceManagerMessages
	{
		ResponseBaseMessage WorkspaceManagerMessageReceived(RequestBaseMessage message);
	}
}
