/*
 * Holds one undo snapshot, made of anchored parameter values plus four pieces of text stored as
 * UTF-8 byte arrays. Protobuf writes ParameterValues and the byte fields under tags 1 to 5. The
 * string properties are views over the same byte fields and use NestedJsonSerializer for JSON, so
 * each string and its bytes stay in step.
 */
namespace PRINOZO.App.HearingAid
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Text;

    using global::PRINOZO.Common.ComponentFramework.Data;
    using global::PRINOZO.Common.ComponentFramework.Data.Serialization;
    using global::PRINOZO.Common.Extensions.System;
    using global::PRINOZO.Common.Serialization;
    using global::Newtonsoft.Json;
    using global::ProtoBuf;

    /// <summary>
    /// ProtoMember numbers identify fields in stored data, so changing or reusing a tag breaks
    /// reading snapshots already written.
    /// </summary>
    [SerializableEntityVersion(1)]
    [ProtoContract]
    public class UndoEntityV1
    {
        [ProtoMember(2)]
        public byte[] LinkedPresetsBytes;

        [ProtoMember(3)]
        public byte[] GlobalIndicatorGroupBytes;

        [ProtoMember(4)]
        public byte[] FittingFormulaOptionsBytes;

        [ProtoMember(5)]
        public byte[] TinnitusSpectralTiltServiceBytes;

        /// <summary>
        /// Gets or sets the values.
        /// </summary>
        /// <value>
        /// The values.
        /// </value>
        [ProtoMember(1)]
        [JsonConverter(typeof(InstrumentValuesJsonConverter<AnchoredInstrumentValues>))]
        public AnchoredInstrumentValues ParameterValues { get; set; }

        [JsonConverter(typeof(NestedJsonSerializer))]
        public string LinkedPresets
        {
            // The null-conditional operators make a null byte array read as null and a null string
            // clear the field, so an absent value survives the round trip.
            get => this.LinkedPresetsBytes?.Utf8ToString();
            set => this.LinkedPresetsBytes = value?.GetUtf8Bytes();
        }

        [JsonConverter(typeof(NestedJsonSerializer))]
        public string GlobalIndicatorGroup
        {
            get => this.GlobalIndicatorGroupBytes?.Utf8ToString();
            set => this.GlobalIndicatorGroupBytes = value?.GetUtf8Bytes();
        }

        [JsonConverter(typeof(NestedJsonSerializer))]
        public string FittingFormulaOptions
        {
            get => this.FittingFormulaOptionsBytes?.Utf8ToString();
            set => this.FittingFormulaOptionsBytes = value?.GetUtf8Bytes();
        }

        [JsonConverter(typeof(NestedJsonSerializer))]
        public string TinnitusSpectralTiltService
        {
            get => this.TinnitusSpectralTiltServiceBytes?.Utf8ToString();
            set => this.TinnitusSpectralTiltServiceBytes = value?.GetUtf8Bytes();
        }
    }
}
