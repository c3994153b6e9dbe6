/*
 * Holds version 3 of a saved fitting session: all the version 2 payloads under unchanged tags,
 * plus LE audio accessories under protobuf tag 9. Each payload lives in one UTF-8 byte array that
 * protobuf writes directly, while JSON and YAX XML use a string property that decodes or encodes
 * it on each access. The class does not implement IUpgradableEntity and has no
 * GetNextVersionEntity, so the upgrade chain shown ends at this type.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Serialization;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using Newtonsoft.Json;
using ProtoBuf;
using YAXLib;
using YAXLib.Attributes;
using YAXLib.Enums;

namespace PRINOZO.App.HearingAid
{
    /// <summary>
    /// The opt-in attributes keep the byte fields out of JSON and XML, and keep the string
    /// properties out of protobuf.
    /// </summary>
    [YAXSerializableType(FieldsToSerialize = YAXSerializationFields.AttributedFieldsOnly)]
    [SerializableEntityVersion(3)]
    [JsonObject(MemberSerialization.OptIn)]
    [ProtoContract]
    public class FittingSessionEntityV3
    {
        /// <summary>
        /// Tags 1, 2 and 4 to 8 match versions 1 and 2, so data from those versions fills the same
        /// fields here.
        /// </summary>
        [ProtoMember(1)]
        public byte[] VirtualHearingAidBytes;

        [JsonProperty]
        [JsonConverter(typeof(NestedJsonSerializer))]
        [YAXSerializableField]
        [YAXCustomSerializer(typeof(YaxNestedXmlSerializer))]
        public string VirtualHearingAid
        {
            get
            {
                // The single read of the field ensures that a concurrent set cannot switch the
                // array between the null test and the decoding.
                var bytes = VirtualHearingAidBytes;
                return bytes is null ? null : bytes.Utf8ToString();
            }
            set => VirtualHearingAidBytes = value is null ? null : value.GetUtf8Bytes();
        }

        [ProtoMember(2)]
        public byte[] DataLogBytes;

        [JsonProperty]
        [JsonConverter(typeof(NestedJsonSerializer))]
        [YAXSerializableField]
        [YAXCustomSerializer(typeof(YaxNestedXmlSerializer))]
        public string DataLog
        {
            get
            {
                var bytes = DataLogBytes;
                return bytes is null ? null : bytes.Utf8ToString();
            }
            set => DataLogBytes = value is null ? null : value.GetUtf8Bytes();
        }

        [ProtoMember(4)]
        public byte[] GainAcclimationLogBytes;

        [JsonProperty]
        [JsonConverter(typeof(NestedJsonSerializer))]
        [YAXSerializableField]
        [YAXCustomSerializer(typeof(YaxNestedXmlSerializer))]
        public string GainAcclimationLog
        {
            get
            {
                var bytes = GainAcclimationLogBytes;
                return bytes is null ? null : bytes.Utf8ToString();
            }
            set => GainAcclimationLogBytes = value is null ? null : value.GetUtf8Bytes();
        }

        [ProtoMember(5)]
        [JsonProperty]
        [YAXSerializableField]
        public MarketedHearingAidConfigurationKey MarketedHearingAidConfigurationKey;

        [ProtoMember(6)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        [YAXSerializableField]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public LiveDeviceIdentification LiveDeviceIdentification;

        [ProtoMember(7)]
        public byte[] SelfCheckHistoryBytes;

        [JsonProperty]
        [JsonConverter(typeof(NestedJsonSerializer))]
        [YAXSerializableField]
        [YAXCustomSerializer(typeof(YaxNestedXmlSerializer))]
        public string SelfCheckHistory
        {
            get
            {
                var bytes = SelfCheckHistoryBytes;
                return bytes is null ? null : bytes.Utf8ToString();
            }
            set => SelfCheckHistoryBytes = value is null ? null : value.GetUtf8Bytes();
        }

        /// <summary>
        /// Compatibility data keeps tag 8 from version 2, and the V2 upgrade copies it over
        /// unchanged.
        /// </summary>
        [ProtoMember(8)]
        public byte[] CompatibilityDataBytes;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        [YAXSerializableField]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public string CompatibilityData
        {
            get
            {
                var bytes = CompatibilityDataBytes;
                return bytes is null ? null : bytes.Utf8ToString();
            }
            set => CompatibilityDataBytes = value is null ? null : value.GetUtf8Bytes();
        }

        /// <summary>
        /// Data saved before version 3 has no tag 9, so this array stays null after loading.
        /// </summary>
        [ProtoMember(9)]
        public byte[] LEAudioAccessoriesBytes;

        /// <summary>
        /// The property is spelled LeAudioAccessories while the field uses LEAudio. JSON and XML
        /// names follow the property. Like CompatibilityData, it is a plain string with no nested
        /// serializer, is omitted from JSON when null and may be absent from XML.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        [YAXSerializableField]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public string LeAudioAccessories
        {
            get
            {
                var bytes = LEAudioAccessoriesBytes;
                return bytes is null ? null : bytes.Utf8ToString();
            }
            // Null input clears the byte array, so the getter returns null again rather than an
            // empty string.
            set => LEAudioAccessoriesBytes = value is null ? null : value.GetUtf8Bytes();
        }
    }
}
