/*
 * Defines two schema versions of the compatibility data stored for a virtual hearing aid. V1
 * upgrades to V2 in GetNextVersionEntity by copying its four fields and filling the fields that V2
 * adds with fixed values. V2 has no upgrade method and is the end of the chain.
 */
#nullable enable
using PRINOZO.Common.Serialization;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using Newtonsoft.Json;
using ProtoBuf;
using YAXLib.Attributes;
using YAXLib.Enums;
using CommonData = PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.HearingAid.Factory.Sessions
{
    [SerializableEntityVersion(1)]
    [ProtoContract]
    public class VirtualHearingAidCompatibilityDataEntityV1 : IUpgradableEntity
    {
        [ProtoMember(1)]
        public string? FirmwareConfigurationVersion
        {
            get;
            set;
        }

        [ProtoMember(2)]
        public CommonData.CrosDeviceType CrosDeviceType
        {
            get;
            set;
        }

        [ProtoMember(3)]
        public int HearingAidConfigurationId
        {
            get;
            set;
        }

        /// <summary>
        /// When null, FitDepth is left out of JSON output, and YAXLib input without it still loads.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        [YAXSerializableField, YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        [ProtoMember(4)]
        public uint? FitDepth
        {
            get; set;
        }

        /// <summary>
        /// Side is always Left and the style always null here, with no lookup of parameter values.
        /// IsScifAllowed is not set, so it stays null.
        /// </summary>
        public object GetNextVersionEntity()
        {
            var entityV2 = new VirtualHearingAidCompatibilityDataEntityV2
            {
                FirmwareConfigurationVersion = FirmwareConfigurationVersion,
                CrosDeviceType = CrosDeviceType,
                HearingAidConfigurationId = HearingAidConfigurationId,
                FitDepth = FitDepth,
                Side = CommonData.Side.Left,
                HardwareParameterSetStyle = null
            };

            return entityV2;
        }
    }

    [SerializableEntityVersion(2)]
    [ProtoContract]
    public class VirtualHearingAidCompatibilityDataEntityV2
    {
        [ProtoMember(1)]
        public string? FirmwareConfigurationVersion
        {
            get;
            set;
        }

        [ProtoMember(2)]
        public CommonData.CrosDeviceType CrosDeviceType
        {
            get;
            set;
        }

        [ProtoMember(3)]
        public int HearingAidConfigurationId
        {
            get;
            set;
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        [YAXSerializableField, YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        [ProtoMember(4)]
        public uint? FitDepth
        {
            get; set;
        }

        [ProtoMember(5)]
        public CommonData.Side Side
        {
            get; set;
        }

        [ProtoMember(6)]
        public string? HardwareParameterSetStyle
        {
            get; set;
        }

        /// <summary>
        /// The V1 upgrade never sets this flag, so upgraded data carries null here, and a null
        /// value is left out of JSON output.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        [YAXSerializableField, YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        [ProtoMember(7)]
        public bool? IsScifAllowed
        {
            get; set;
        }
    }
}
