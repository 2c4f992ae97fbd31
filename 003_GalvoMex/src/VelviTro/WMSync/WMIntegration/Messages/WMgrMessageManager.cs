/*
 * Maps each message type to the class that carries it, with separate request and response maps
 * kept in both directions, so messages can be created from a type and a class can be looked up
 * back to its type. RegisterMessageTypes must run first: it fills all four static maps from the
 * MessageTypeAttribute entries found on the request and response base classes. Before that, or for
 * an unmapped type, CreateInstanceFor returns null and LookupMessageType returns Unknown.
 */
namespace VelviTro.WMSync.WMIntegration.Messages
{
    using System;
    using System.Collections.Generic;
    using GalvoMex.Reflection;
    using VelviTro.WMSync.WMIntegration.Messages.Base;

    /// <summary>
    ///  Container class for WorkspaceManager messaging properties and methods
    /// </summary>
    public static class WMgrMessageManager
    {
        /// <summary>
        /// Forward and reverse maps per direction are filled together, so while one class maps to
        /// one type each pair stays mutually consistent.
        /// </summary>
        static Dictionary<WMMessageType, Type> _MessageTypeMapRequests
                                                   = new Dictionary<WMMessageType, Type>();
        static Dictionary<Type, WMMessageType> _TypeMessageMapRequests
                                                   = new Dictionary<Type, WMMessageType>();
        static Dictionary<WMMessageType, Type> _MessageTypeMapResponses
                                                   = new Dictionary<WMMessageType, Type>();
        static Dictionary<Type, WMMessageType> _TypeMessageMapResponses
                                                   = new Dictionary<Type, WMMessageType>();

        /// <summary>
        /// Returns null when no class is registered for the type in that direction, or when the
        /// direction is neither Request nor Response.
        /// </summary>
        public static BaseMessage CreateInstanceFor(
            WMMessageType messageType,
            RequestResponse direction)
        {
            BaseMessage instance = null;
            Type t = null;

            switch (direction)
            {
                case RequestResponse.Request:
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
                // Activator needs a public parameterless constructor on the mapped class, and the
                // cast throws if that class is not a BaseMessage.
                instance = (BaseMessage)Activator.CreateInstance(t);
            }

            return instance;
        }

        /// <summary>
        /// Fills the maps from every message class and its MessageTypeAttribute, requests and
        /// responses apart, so a request and a response may share a message type.
        /// </summary>
        public static void RegisterMessageTypes()
        {
            RegisterMessageTypes(typeof(RequestBaseMessage), _MessageTypeMapRequests, _TypeMessageMapRequests);
            RegisterMessageTypes(typeof(ResponseBaseMessage), _MessageTypeMapResponses, _TypeMessageMapResponses);
        }

        private static void RegisterMessageTypes(
            Type baseClass,
            Dictionary<WMMessageType, Type> messageTypeMap,
            Dictionary<Type, WMMessageType> typeMessageMap)
        {
            // Indexer assignment lets a later attribute with the same message type silently
            // replace an earlier one, and a repeat registration overwrites entries without
            // clearing old ones.
            foreach (MessageTypeAttribute attribute in ReflectionHelper.GetELROVANAttributes<MessageTypeAttribute>(baseClass))
            {
                messageTypeMap[attribute.MessageType] = attribute.TechnicalClassType;
                typeMessageMap[attribute.TechnicalClassType] = attribute.MessageType;
            }
        }

        /// <summary>
        /// Unknown for a class with no mapping in the given direction.
        /// </summary>
        public static WMMessageType LookupMessageType(
            Type messageClass,
            RequestResponse direction)
        {
            // Only returned when TryGetValue finds the class; every other path falls through to
            // Unknown.
            WMMessageType messageType;

            switch (direction)
            {
                case RequestResponse.Request:
                    if (_TypeMessageMapRequests.TryGetValue(messageClass, out messageType))
                        return messageType;
                    break;
                case RequestResponse.Response:
                    if (_TypeMessageMapResponses.TryGetValue(messageClass, out messageType))
                        return messageType;
                    break;
                default:
                    break;
            }

            return WMMessageType.Unknown;
        }
    }
}
