/*
 * Builds message type descriptors from a parent type, a side and an event enum. It also lists the
 * message classes the serializer may produce, and a single shared instance is reached through
 * Common.
 */
using ProFit.RemoteProgramming.Interfaces;
using RemoteProgrammingMessageTypes = PRINOZO.FCP.Programmers.RemoteProgramming;
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;

namespace ProFit.RemoteProgramming.Serialization
{
    public class FittingMessageTypeFactory : IFittingMessageTypeFactory
    {
        private static readonly Type[] _supportedMessageTypes =
        {
            typeof(FittingMessageBase),
            typeof(MessageWithNewMemoryName)
        };

        private static FittingMessageTypeFactory _common;

        /// <summary>
        /// The instance is created on first access through ThreadSafe.LazyInit and then reused.
        /// </summary>
        public static IFittingMessageTypeFactory Common => ThreadSafe.LazyInit(ref _common);

        public RemoteProgrammingMessageTypes.IMessageType GetMessageType(RemoteProgrammingMessageTypes.ParentType parentType, RemoteProgrammingMessageTypes.MessageSide side, FittingEventType childType)
        {
            // The child type is the enum name, e.g. FittingEventType.EndFitting gives
            // "EndFitting", which the receive side parses back with Enum.TryParse.
            return new RemoteProgrammingMessageTypes.MessageType(parentType, side, childType.ToString());
        }

        public RemoteProgrammingMessageTypes.IMessageType GetMessageType(RemoteProgrammingMessageTypes.ParentType parentType, RemoteProgrammingMessageTypes.MessageSide side, PatientEventType childType)
        {
            return new RemoteProgrammingMessageTypes.MessageType(parentType, side, childType.ToString());
        }

        public IEnumerable<Type> SupportedMessageClassTypes => _supportedMessageTypes;
    }
}
