/*
 * Builds IMessageType values from a parent type, a side and a request or event enum, and lists the
 * four message classes this BLE layer uses.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.RemoteProgramming;

namespace PRINOZO.FCP.Programmers.BLE.Remote.Messages
{
    public class BleMessageTypeFactory : IBleMessageTypeFactory
    {
        private static BleMessageTypeFactory _common;
        public static IBleMessageTypeFactory Common => ThreadSafe.LazyInit(ref _common);
        /// <summary>
        /// Returns the shared static array, so every instance reports the same classes.
        /// </summary>
        public IEnumerable<Type> SupportedMessageClassTypes => _supportedMessageTypes;

        private static Type[] _supportedMessageTypes = new[]
        {
            typeof(GetConnectedDeviceInformationMessage),
            typeof(MessageWithUuid),
            typeof(MessageWithUuidAndBinaryPayload),
            typeof(BleMessageBase)
        };

        public IMessageType GetMessageType(ParentType parentType, MessageSide side, BleRequestOrResponse childType)
        {
            // The child type travels as the enum member's name, so GetConnectedDeviceInformation
            // becomes the string "GetConnectedDeviceInformation".
            return new MessageType(parentType, side, childType.ToString());
        }

        public IMessageType GetMessageType(ParentType parentType, MessageSide side, BleEvent childType)
        {
            return new MessageType(parentType, side, childType.ToString());
        }
    }
}
