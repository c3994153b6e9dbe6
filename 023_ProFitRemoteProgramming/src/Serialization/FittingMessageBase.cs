using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.RemoteProgramming;
using Newtonsoft.Json;
using ProFit.RemoteProgramming.Enums;
using ProFit.RemoteProgramming.Interfaces;
using RemoteProgrammingMessageTypes = PRINOZO.FCP.Programmers.RemoteProgramming;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace ProFit.RemoteProgramming.Serialization
{
    /// <summary>
    /// Only members marked JsonProperty are serialized. Each SupportsFittingMessageType attribute
    /// declares one parent, side and event combination that this class carries.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [SupportsFittingMessageType(
        RemoteProgrammingMessageTypes.ParentType.Client, RemoteProgrammingMessageTypes.MessageSide.Incoming,
        PatientEventType.RequestEndFitting)]
    [SupportsFittingMessageType(
        RemoteProgrammingMessageTypes.ParentType.Client, RemoteProgrammingMessageTypes.MessageSide.Outgoing,
        PatientEventType.RequestEndFitting)]
    [SupportsFittingMessageType(
        RemoteProgrammingMessageTypes.ParentType.Child, RemoteProgrammingMessageTypes.MessageSide.Incoming,
        FittingEventType.EndFitting)]
    [SupportsFittingMessageType(
        RemoteProgrammingMessageTypes.ParentType.Child, RemoteProgrammingMessageTypes.MessageSide.Outgoing,
        FittingEventType.EndFitting)]
    public class FittingMessageBase : IFittingMessageBase
    {
        /// <summary>
        /// The message type is carried outside the JSON body, so it is not serialized.
        /// </summary>
        [JsonIgnore]
        public IMessageType MessageType { get; set; }

        /// <summary>
        ///     The error type of the message. This property
        ///     is serialized but its not required as part of
        ///     the json object
        /// </summary>
        [DefaultValue(FittingErrorType.None)]
        [JsonProperty(Required = Required.Default, DefaultValueHandling = DefaultValueHandling.Populate)]
        [JsonConverter(typeof(JsonFittingErrorTypeConverter))]
        public FittingErrorType ErrorType { get; set; }

        /// <summary>
        ///     The error message of the message. This property
        ///     is not required in the Json object
        /// </summary>
        [JsonProperty(Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string ErrorMessage { get; set; }

        // Default parameter-less constructor, used by Newtonsoft when deserializing. Not used explicitly in code.
        [SuppressMessage("Microsoft.Performance", "CA1801: Review unused parameters",
            Justification = "By JSON deserializer")]
        public FittingMessageBase()
        {
        }

        /// <summary>
        /// Used by code that builds outgoing messages. A null message type throws here.
        /// </summary>
        internal FittingMessageBase(RemoteProgrammingMessageTypes.IMessageType messageType, FittingErrorType errorType = FittingErrorType.None,
                                   string errorMessage = null)
        {
            MessageType = messageType.ThrowIfNull(nameof(messageType));

            ErrorType = errorType;
            ErrorMessage = errorMessage;
        }
    }
}
