/*
 * Plain data layout that FittingFormulaOptions writes and reads as JSON, YAXLib or protobuf,
 * depending on the serialization strategy. Each spectrum is stored as parallel lists of levels and
 * frequencies, and Frequencies is the shared grid that Thresholds is read against.
 */
using System.Collections.Generic;
using PRINOZO.Common.Serialization;
using Newtonsoft.Json;
using ProtoBuf;
using YAXLib;
using YAXLib.Attributes;
using YAXLib.Enums;

namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    [SerializableEntityVersion(2)]
    [JsonObject(MemberSerialization.OptIn)]
    [YAXSerializableType(Options = YAXSerializationOptions.ThrowUponSerializingCyclingReferences)]
    [ProtoContract]
    public class FittingFormulaOptionsEntityV2
    {
        /// <summary>
        /// Protobuf tags 1 to 12 match those in FittingFormulaOptionsEntityV1; only tags 13 and 14
        /// are new in this layout.
        /// </summary>
        [JsonProperty]
        [ProtoMember(1)]
        public RealEarCouplerDifferenceType RealEarCouplerDifferenceType { get; set; }

        [JsonProperty]
        [ProtoMember(2)]
        public List<double> RealEarCouplerDifference { get; set; }

        [JsonProperty]
        [ProtoMember(3)]
        public RealEarUnaidedGainType RealEarUnaidedGainType { get; set; }

        [JsonProperty]
        [ProtoMember(4)]
        public List<double> RealEarUnaidedGain { get; set; }

        [JsonProperty]
        [ProtoMember(5)]
        public PatientType PatientType { get; set; }

        [JsonProperty]
        [ProtoMember(6)]
        public AudiometryType AudiometryType { get; set; }

        [JsonProperty]
        [ProtoMember(7)]
        public List<int> Frequencies { get; set; }

        [JsonProperty]
        [ProtoMember(8)]
        public List<double> Thresholds { get; set; }

        /// <summary>
        /// FittingFormulaOptions maps this to and from IsAuditoryBrainstemResponseEnabled.
        /// </summary>
        [JsonProperty]
        [ProtoMember(9)]
        public bool IsAirBoneResponseEnabled { get; set; }

        [JsonProperty]
        [ProtoMember(10)]
        public AuditoryBrainstemResponseType AuditoryBrainstemResponseType { get; set; }

        [JsonProperty]
        [ProtoMember(11)]
        public List<int> RealEarCouplerDifferenceFrequencies { get; set; }

        [JsonProperty]
        [ProtoMember(12)]
        public List<int> RealEarUnaidedGainFrequencies { get; set; }

        /// <summary>
        /// Paired by index with the frequency list below; Serialize writes both from the transform
        /// as it was resampled onto the grid at the time it was set.
        /// </summary>
        [JsonProperty]
        [ProtoMember(13)]
        public List<double> NormalizedHearingLossToEstimatedHearingLossTransformLevelsIndBSPL { get; set; }

        [JsonProperty]
        [ProtoMember(14)]
        public List<int> NormalizedHearingLossToEstimatedHearingLossTransformFrequenciesHz { get; set; }
    }
}
