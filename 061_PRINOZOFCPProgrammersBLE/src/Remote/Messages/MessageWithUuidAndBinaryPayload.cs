/*
 * Message that adds a binary payload to MessageWithUuid, serialized as a base64 string by
 * BinaryPayloadConverter. Its attributes tag it for characteristic writes, device-level
 * characteristic notifications and multi-device reads on both programmer sides; both write
 * commands build it through MessageWithUuidAndPayloadFactory.
 */
using System.Collections.Generic;
using PRINOZO.FCP.Programmers.Connection.Gatt;
using PRINOZO.FCP.Programmers.RemoteProgramming;
using Newtonsoft.Json;

namespace PRINOZO.FCP.Programmers.BLE.Remote.Messages
{
    [JsonObject(MemberSerialization.OptIn)]
    [SupportsBleMessageType(ParentType.Characteristic, MessageSide.ProgrammerFcp, BleRequestOrResponse.WriteToCharacteristic)]
    [SupportsBleMessageType(ParentType.Characteristic, MessageSide.ProgrammerTcp, BleRequestOrResponse.WriteToCharacteristic)]
    [SupportsBleMessageType(ParentType.Characteristic, MessageSide.ProgrammerFcp, BleRequestOrResponse.WriteToCharacteristicWithResponse)]
    [SupportsBleMessageType(ParentType.Characteristic, MessageSide.ProgrammerTcp, BleRequestOrResponse.WriteToCharacteristicWithResponse)]
    [SupportsBleMessageType(ParentType.Device, MessageSide.ProgrammerFcp, BleEvent.CharacteristicNotification)]
    [SupportsBleMessageType(ParentType.Device, MessageSide.ProgrammerTcp, BleEvent.CharacteristicNotification)]
    [SupportsBleMessageType(ParentType.MultiDevice, MessageSide.ProgrammerFcp, BleRequestOrResponse.ReadFromCharacteristic)]
    [SupportsBleMessageType(ParentType.MultiDevice, MessageSide.ProgrammerTcp, BleRequestOrResponse.ReadFromCharacteristic)]
    public class MessageWithUuidAndBinaryPayload : MessageWithUuid, IMessageWithUuidAndBinaryPayload
    {
        [JsonProperty]
        [JsonConverter(typeof(BinaryPayloadConverter))]
        public IEnumerable<byte> Payload { get; set; }

        /// <summary>
        /// Parameterless constructor for Json.NET; on read the payload becomes the byte array
        /// decoded from base64.
        /// </summary>
        public MessageWithUuidAndBinaryPayload() { }

        internal MessageWithUuidAndBinaryPayload(IMessageType messageType, Uuid uuid, IEnumerable<byte> payload, ErrorType errorType = ErrorType.None, string errorMessage = null)
            : base(messageType, uuid, errorType, errorMessage)
        {
            // Stores the caller's sequence reference as given and does not enumerate it here;
            // BinaryPayloadConverter enumerates it when the message is written.
            this.Payload = payload;
        }
    }
}
