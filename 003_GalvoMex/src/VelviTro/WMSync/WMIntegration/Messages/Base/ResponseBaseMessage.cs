/*
 * Base for every response message; Direction is sealed at Response, so no subclass can report
 * another direction.
 */
using VelviTro.WMSync.WMIntegration.Messages;

namespace VelviTro.WMSync.WMIntegration.Messages.Base
{
    public abstract class ResponseBaseMessage : BaseMessage
    {
        public sealed override RequestResponse Direction
        {
            get { return RequestResponse.Response; }
        }
    }
}
