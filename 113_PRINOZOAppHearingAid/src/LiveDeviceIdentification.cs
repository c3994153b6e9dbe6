/*
 * Carries a device's unique id and serial number for serialization by YAXLib, Json.NET and
 * protobuf. Each format picks up only the marked fields, and JSON output leaves out a field that
 * is null.
 */
using YAXLib;
using YAXLib.Attributes;
using YAXLib.Enums;
using Newtonsoft.Json;
using ProtoBuf;

namespace PRINOZO.App.HearingAid
{
    [YAXSerializableType(FieldsToSerialize = YAXSerializationFields.AttributedFieldsOnly)]
    [JsonObject(MemberSerialization.OptIn)]
    [ProtoContract]
    public class LiveDeviceIdentification
    {
        /// <summary>
        /// The protobuf tags 1 and 2 identify the fields in stored data, so renumbering them breaks
        /// reading data written earlier. A missing XML element is ignored rather than raising an
        /// error.
        /// </summary>
        [ProtoMember(1)][JsonProperty(NullValueHandling = NullValueHandling.Ignore)][YAXSerializableField][YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public string UniqueDeviceId;

        [ProtoMember(2)][JsonProperty(NullValueHandling = NullValueHandling.Ignore)][YAXSerializableField][YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public string SerialNumber;
    }
}
