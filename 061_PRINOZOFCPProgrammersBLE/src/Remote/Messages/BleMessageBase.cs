/*
 * Base JSON message carrying an error type and an error message; opt-in serialization writes only
 * members marked JsonProperty, so MessageType never appears in the JSON. The
 * SupportsBleMessageType attributes tag the parent, side and event or request combinations that
 * use this class with no extra data.
 */
using System.ComponentModel;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.RemoteProgramming;
using Newtonsoft.Json;

namespace PRINOZO.FCP.Programmers.BLE.Remote.Messages
{
    [JsonObject(MemberSerialization.OptIn)]
    [SupportsBleMessageType(ParentType.Device, MessageSide.ProgrammerFcp, BleEvent.Connected)]
    [SupportsBleMessageType(ParentType.Device, MessageSide.ProgrammerTcp, BleEvent.Connected)]
    [SupportsBleMessageType(ParentType.Device, MessageSide.ProgrammerFcp, BleEvent.Disconnected)]
    [SupportsBleMessageType(ParentType.Device, MessageSide.ProgrammerTcp, BleEvent.Disconnected)]
    [SupportsBleMessageType(ParentType.Characteristic, MessageSide.Remote, BleRequestOrResponse.GetConnectedDeviceInformation)]
    public class BleMessageBase : IMessageBase
    {
        [JsonIgnore]
        public IMessageType MessageType { get; set; }

        /// <summary>
        /// When ErrorType equals None it is left out of the written JSON; otherwise
        /// ErrorTypeConverter writes it as its enum name.
        /// </summary>
        [JsonProperty(Required = Required.Default, DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(Remote.ErrorType.None)]
        [JsonConverter(typeof(ErrorTypeConverter))]
        public ErrorType ErrorType { get; set; }

        /// <summary>
        /// A null message is omitted from the output.
        /// </summary>
        [JsonProperty(Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Public parameterless constructor lets Json.NET create instances while deserializing.
        /// </summary>
        public BleMessageBase() { }

        internal BleMessageBase(IMessageType messageType, ErrorType errorType = ErrorType.None, string errorMessage = null)
        {
            MessageType = messageType.ThrowIfNull(nameof(messageType));
            ErrorType = errorType;
            ErrorMessage = errorMessage;
        }
    }
}
