/*
 * Serializable snapshot of a data log service for XML, JSON and protobuf. It stores the simulation
 * flag, the parameter values that were read, an end date kept as a UTC DateTime, and presets. The
 * text formats see the presets as strings, while protobuf sees them as UTF-8 byte arrays under the
 * same keys.
 */
using System;
using System.Collections.Generic;

using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.ComponentFramework.Data.Serialization;
using PRINOZO.Common.Extensions.System;

using PRINOZO.Common.Serialization;

using Newtonsoft.Json;

using ProtoBuf;

using YAXLib.Enums;
using YAXLib.Attributes;

namespace PRINOZO.Fitting.Services.DataLog.Implementation.GlobalData
{
    /// <summary>
    ///     A class for data log service serialization used as enterprise object.
    /// </summary>
    [SerializableEntityVersion(1)]
    [JsonObject(MemberSerialization.OptIn)]
    [ProtoContract]
    [YAXSerializableType(FieldsToSerialize = YAXSerializationFields.AllFields)]
    public class DataLogServiceEntityV1
    {
        /// <summary>
        /// Converts to and from the UTC field. For example, setting 10:00 at +02:00 stores 08:00
        /// UTC, and reading then returns 08:00 with a zero offset, so the original offset is not
        /// kept.
        /// </summary>
        public DateTimeOffset EndDate
        {
            get => new(EndDateForSerializing, TimeSpan.Zero);
            set => EndDateForSerializing = value.UtcDateTime;
        }

        /// <summary>
        /// Defaults to the creation time in UTC when a serializer does not supply a value. XML
        /// input that lacks this field is ignored rather than rejected.
        /// </summary>
        [YAXSerializableField]
        [YAXCustomSerializer(typeof(InvariantCultureDateSerializer))]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        [JsonProperty]
        [ProtoMember(5)]
        public DateTime EndDateForSerializing = DateTime.UtcNow;

        [YAXSerializableField]
        [JsonProperty]
        [ProtoMember(1)]
        public bool IsDataSimulated { get; set; }

        [YAXSerializableField]
        [JsonConverter(typeof(InstrumentValuesJsonConverter<DigitalInstrumentValues>))]
        [JsonProperty]
        [ProtoMember(3)]
        public DigitalInstrumentValues ParameterValues { get; set; }

        /// <summary>
        /// View over PresetsAsByteArray used by the XML and JSON serializers. Each get decodes a
        /// fresh dictionary, so edits made to the returned dictionary are not written back. Null
        /// maps to null in both directions.
        /// </summary>
        [YAXSerializableField]
        [YAXCustomSerializer(typeof(YaxNestedXmlDictionarySerializer<int>))]
        [JsonConverter(typeof(NestedJsonDictionarySerializer<int>))]
        [JsonProperty]
        public Dictionary<int, string> Presets
        {
            get
            {
                if (PresetsAsByteArray == null)
                {
                    return null;
                }

                Dictionary<int, string> presetsAsStringDictionary = new Dictionary<int, string>(PresetsAsByteArray.Count);
                foreach (KeyValuePair<int, byte[]> keyValue in PresetsAsByteArray)
                {
                    presetsAsStringDictionary.Add(keyValue.Key, keyValue.Value.Utf8ToString());
                }

                return presetsAsStringDictionary;
            }
            set
            {
                if (value == null)
                {
                    PresetsAsByteArray = null;
                    return;
                }

                Dictionary<int, byte[]> byteArrayDictionary = new Dictionary<int, byte[]>(value.Count);
                foreach (KeyValuePair<int, string> keyValue in value)
                {
                    byteArrayDictionary.Add(keyValue.Key, keyValue.Value.GetUtf8Bytes(false));
                }

                PresetsAsByteArray = byteArrayDictionary;
            }
        }

        /// <summary>
        /// Storage behind Presets and the member that protobuf writes. It holds each preset string
        /// as UTF-8 bytes under the same key.
        /// </summary>
        [ProtoMember(4)]
        public Dictionary<int, byte[]> PresetsAsByteArray;
    }
}
