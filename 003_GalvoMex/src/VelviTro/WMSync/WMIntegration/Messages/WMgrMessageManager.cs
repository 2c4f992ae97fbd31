namespace VelviTro.WMSync.WMIntegration.Messages
{
    using System;
    using System.Collections.Generic;
    using VelviTro.WMSync.WMIntegration.Messages.Base;

    /// <summary>
    ///  Container class for WorkspaceManager messaging properties and methods
    /// </summary>
    public static class WMgrMessageManager
    {
        /// <summary>
        /// Paired maps per direction: message type to concrete class and back. Every entry must
        /// name a class derived from BaseMessage with a public parameterless constructor, or the
        /// cast or creation below fails.
        /// </summary>
        static Dictionary<WMMessageType, Type> _MessageTypeMapRequests
                                                   = new Dictionary<WMMessageType, Type>();
        static Dictionary<Type, WMMessageType> _TypeMessageMapRequests
                                                   = new Dictionary<Type, WMMessageType>();
        static Dictionary<WMMessageType, Type> _MessageTypeMapResponses
                                                   = new Dictionary<WMMessageType, Type>();
        static Dictionary<Type, WMMessageType> _TypeMessageMapResponses
                                                   = new Dictionary<Type, WMMessageType>();

        public static BaseMessage CreateInstanceFor(
            WMMessageType messageType,
            RequestResponse direction)
        {
            // Null is the result for an unknown direction or a message type with no mapping, so
            // callers must check it.
            BaseMessage instance = null;
            Type t = null;

            switch (direction)
            {
                case RequestResponse.Request:
                    // A missing key leaves t null rather than throwing.
                    _MessageTypeMapRequests.TryGetValue(messageType, out t);
                    break;
                case RequestResponse.Response:
                    _MessageTypeMapResponses.TryGetValue(messageType, out t);
                    break;
                default:
                    break;
            }

            if (t != null)
            {
                // A new object is built on each call; instances are never shared.
                instance = (BaseMessage)Activator.CreateInstance(t);
            }

            return instance;
        }
    }
}
