/*
 * Base for every request message; Direction is sealed at Request, so no subclass can report
 * another direction.
 */
using VelviTro.WMSync.WMIntegration.Messages;

namespace VelviTro.WMSync.WMIntegration.Messages.Base
{
    public abstract class RequestBaseMessage : BaseMessage
    {
        public sealed override RequestResponse Direction
        {
            get { return RequestResponse.Request; }
        }
    }
}
