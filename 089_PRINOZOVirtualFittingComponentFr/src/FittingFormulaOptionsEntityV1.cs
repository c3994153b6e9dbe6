/*
 * Describes the older stored layout of fitting formula options. It has the same twelve fields and
 * protobuf tags as FittingFormulaOptionsEntityV2 but no hearing-loss transform.
 * GetNextVersionEntity upgrades it to a V2 entity by copying each field across and filling the two
 * transform lists from a newly constructed FittingFormulaOptions.
 */
using System.Collections.Generic;

using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Serialization;
using Newtonsoft.Json;
using ProtoBuf;
using YAXLib;
using YAXLib.Attributes;
using YAXLib.Enums;

namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    /// <summary>
    /// Marked as version 1 and given JSON opt-in, YAXLib and protobuf contracts; as JSON, only
    /// members carrying JsonProperty are written.
    /// </summary>
    [SerializableEntityVersion(1)]
    [JsonObject(MemberSerialization.OptIn)]
    [YAXSerializableType(Options = YAXSerializationOptions.ThrowUponSerializingCyclingReferences)]
    [ProtoContract]
    public class FittingFormulaOptionsEntityV1 : IUpgradableEntity
    {
        /// <summary>
        /// Tags 1 to 12 here must stay in step with the same properties in
        /// FittingFormulaOptionsEntityV2.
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
        /// List properties are assigned by reference, so the returned V2 entity shares the same
        /// List instances as this one.
        /// </summary>
        public object GetNextVersionEntity()
        {
            var entity = new FittingFormulaOptionsEntityV2
            {
                RealEarCouplerDifferenceType = RealEarCouplerDifferenceType,
                RealEarCouplerDifference = RealEarCouplerDifference,
                RealEarUnaidedGainType = RealEarUnaidedGainType,
                RealEarUnaidedGain = RealEarUnaidedGain,
                PatientType = PatientType,
                AudiometryType = AudiometryType,
                Frequencies = Frequencies,
                Thresholds = Thresholds,
                IsAirBoneResponseEnabled = IsAirBoneResponseEnabled,
                AuditoryBrainstemResponseType = AuditoryBrainstemResponseType,
                RealEarCouplerDifferenceFrequencies = RealEarCouplerDifferenceFrequencies,
                RealEarUnaidedGainFrequencies = RealEarUnaidedGainFrequencies
            };
            // A new options object is made only to read its default transform, which is adapted to
            // the constructor's default ten-frequency grid rather than to this entity's
            // Frequencies; FittingFormulaOptions.Deserialize later resamples it onto the loaded
            // grid.
            var options = new FittingFormulaOptions();
            entity.NormalizedHearingLossToEstimatedHearingLossTransformLevelsIndBSPL = options.DefaultNormalizedHearingLossToEstimatedHearingLossTransform.Levels.ToList();
            entity.NormalizedHearingLossToEstimatedHearingLossTransformFrequenciesHz = options.DefaultNormalizedHearingLossToEstimatedHearingLossTransform.Frequencies.ToList();
            return entity;
        }
    }
}
