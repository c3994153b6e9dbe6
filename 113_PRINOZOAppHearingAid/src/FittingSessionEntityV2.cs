/*
 * Holds version 2 of a saved fitting session. It has every version 1 payload under the same
 * protobuf tags, plus a compatibility-data payload under tag 8. As in version 1, protobuf writes
 * the raw UTF-8 byte arrays, while JSON and YAX XML read and write string properties that convert
 * those arrays on each access. GetNextVersionEntity carries the data forward into a
 * FittingSessionEntityV3 and leaves the LE audio field empty.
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
    /// Because JSON, XML and protobuf are all opt-in, each byte array is written by protobuf alone
    /// and each string only by JSON and XML.
    /// </summary>
    [YAXSerializableType(FieldsToSerialize = YAXSerializationFields.AttributedFieldsOnly)]
    [SerializableEntityVersion(2)]
    [JsonObject(MemberSerialization.OptIn)]
    [ProtoContract]
    public class FittingSessionEntityV2 : IUpgradableEntity
    {
        /// <summary>
        /// Tags 1, 2 and 4 to 7 match version 1, so protobuf data written for either version fills
        /// the same fields.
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
                // Copying the field to a local makes the null test and the decoding act on the
                // same array.
                var bytes = VirtualHearingAidBytes;
                return bytes is null ? null : bytes.Utf8ToString();
            }
            // A null string clears the array rather than storing an empty one.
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
        /// Tag 8 is new in this version. Older data has no tag 8, so the field is left null after
        /// loading.
        /// </summary>
        [ProtoMember(8)]
        public byte[] CompatibilityDataBytes;

        /// <summary>
        /// Unlike the other payloads, this string has no nested JSON or XML serializer, so it is
        /// written as a plain string. A null value is omitted from JSON, and a missing XML element
        /// raises no error, so older XML still loads.
        /// </summary>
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

        public object GetNextVersionEntity()
        {
            // The arrays are shared by reference with the new object rather than copied.
            // LEAudioAccessoriesBytes is null because this version has no such data.
            return new FittingSessionEntityV3
            {
                VirtualHearingAidBytes = VirtualHearingAidBytes,
                DataLogBytes = DataLogBytes,
                GainAcclimationLogBytes = GainAcclimationLogBytes,
                MarketedHearingAidConfigurationKey = MarketedHearingAidConfigurationKey,
                LiveDeviceIdentification = LiveDeviceIdentification,
                SelfCheckHistoryBytes = SelfCheckHistoryBytes,
                CompatibilityDataBytes = CompatibilityDataBytes,
                LEAudioAccessoriesBytes = null
            };
        }
    }
}
