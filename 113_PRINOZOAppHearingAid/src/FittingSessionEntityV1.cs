/*
 * Holds version 1 of a saved fitting session: the virtual hearing aid, the data log, the gain
 * acclimation log, the self-check history, a marketed configuration key and a live device
 * identification. Each text payload is stored once as a UTF-8 byte array, which protobuf writes
 * directly. JSON and YAX XML instead see a string property that converts to and from those bytes
 * on each access. GetNextVersionEntity turns the record into a FittingSessionEntityV2.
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
    /// Each serializer is opt-in, so protobuf sees only the ProtoMember members and JSON and XML
    /// see only the attributed strings and keys. No payload is written twice.
    /// </summary>
    [YAXSerializableType(FieldsToSerialize = YAXSerializationFields.AttributedFieldsOnly)]
    [SerializableEntityVersion(1)]
    [JsonObject(MemberSerialization.OptIn)]
    [ProtoContract]
    public class FittingSessionEntityV1 : IUpgradableEntity
    {
        /// <summary>
        /// Tag numbers identify fields in stored protobuf data, so changing one would break the
        /// reading of existing sessions.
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
                // The field is read once, so the null test and the conversion use the same array.
                var bytes = VirtualHearingAidBytes;
                return bytes is null ? null : bytes.Utf8ToString();
            }
            // Null maps to null, so a missing payload stays missing in every format.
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

        /// <summary>
        /// A null identification is left out of JSON, and a missing XML element raises no error.
        /// </summary>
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

        public object GetNextVersionEntity()
        {
            // The arrays are passed by reference, not copied, so the two objects share them.
            // CompatibilityDataBytes starts null because version 1 has no field for it.
            return new FittingSessionEntityV2
            {
                VirtualHearingAidBytes = VirtualHearingAidBytes,
                DataLogBytes = DataLogBytes,
                GainAcclimationLogBytes = GainAcclimationLogBytes,
                MarketedHearingAidConfigurationKey = MarketedHearingAidConfigurationKey,
                LiveDeviceIdentification = LiveDeviceIdentification,
                SelfCheckHistoryBytes = SelfCheckHistoryBytes,
                CompatibilityDataBytes = null
            };
        }
    }
}
