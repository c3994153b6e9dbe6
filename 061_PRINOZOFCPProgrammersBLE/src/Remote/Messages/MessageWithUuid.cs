/*
 * Message that adds one Uuid, written through JsonUuidConverter, to the base error fields. Its
 * attributes tag it for reads and subscriptions at characteristic level, and for subscriptions and
 * writes at multi-device level, on both programmer sides; the subscribe command builds it through
 * MessageWithUuidFactory.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.Connection.Gatt;
using PRINOZO.FCP.Programmers.RemoteProgramming;
using Newtonsoft.Json;

namespace PRINOZO.FCP.Programmers.BLE.Remote.Messages
{
    [JsonObject(MemberSerialization.OptIn)]
    [SupportsBleMessageType(ParentType.Characteristic, MessageSide.ProgrammerFcp, BleRequestOrResponse.ReadFromCharacteristic)]
    [SupportsBleMessageType(ParentType.Characteristic, MessageSide.ProgrammerTcp, BleRequestOrResponse.ReadFromCharacteristic)]
    [SupportsBleMessageType(ParentType.Characteristic, MessageSide.ProgrammerFcp, BleRequestOrResponse.SubscribeToCharacteristicNotifications)]
    [SupportsBleMessageType(ParentType.Characteristic, MessageSide.ProgrammerTcp, BleRequestOrResponse.SubscribeToCharacteristicNotifications)]
    [SupportsBleMessageType(ParentType.MultiDevice, MessageSide.ProgrammerFcp, BleRequestOrResponse.SubscribeToCharacteristicNotifications)]
    [SupportsBleMessageType(ParentType.MultiDevice, MessageSide.ProgrammerTcp, BleRequestOrResponse.SubscribeToCharacteristicNotifications)]
    [SupportsBleMessageType(ParentType.MultiDevice, MessageSide.ProgrammerFcp, BleRequestOrResponse.WriteToCharacteristicWithResponse)]
    [SupportsBleMessageType(ParentType.MultiDevice, MessageSide.ProgrammerTcp, BleRequestOrResponse.WriteToCharacteristicWithResponse)]
    [SupportsBleMessageType(ParentType.MultiDevice, MessageSide.ProgrammerFcp, BleRequestOrResponse.WriteToCharacteristic)]
    [SupportsBleMessageType(ParentType.MultiDevice, MessageSide.ProgrammerTcp, BleRequestOrResponse.WriteToCharacteristic)]
    public class MessageWithUuid : BleMessageBase, IMessageWithUuid
    {
        [JsonProperty]
        [JsonConverter(typeof(JsonUuidConverter))]
        public Uuid Uuid { get; set; }

        /// <summary>
        /// Parameterless constructor lets Json.NET create the message; the Uuid and error fields
        /// then come from the JSON, and this constructor leaves MessageType unset.
        /// </summary>
        public MessageWithUuid() { }

        internal MessageWithUuid(IMessageType messageType, Uuid uuid, ErrorType errorType = ErrorType.None, string errorMessage = null)
            : base(messageType, errorType, errorMessage)
        {
            // Runs after the base constructor has stored the message type and the error values.
            Uuid = uuid.ThrowIfNull(nameof(uuid));
        }
    }
}
