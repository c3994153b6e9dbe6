/*
 * Defines three successive schema versions of a serialized virtual hearing aid, each mapped for
 * protobuf, Json.NET and YAXLib through its attributes. V1 and V2 each build the next version in
 * GetNextVersionEntity, so a stored V1 reaches V3 in two upgrade steps. V3 has no upgrade method
 * and is the end of the chain. Protobuf members 1 to 5 keep the same numbers and types in all
 * three versions, apart from the versioned formula options, and V3 adds Side and
 * HardwareParameterSetStyle as members 6 and 7.
 */
#nullable enable

using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Serialization;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProtoBuf;
using CommonData = PRINOZO.Common.ComponentFramework.Data;
using YAXLib.Attributes;
using YAXLib.Enums;

namespace PRINOZO.VirtualFitting.HearingAid.Factory.Sessions
{
    [SerializableEntityVersion(1)]
    [ProtoContract]
    public class SerializedVirtualHearingAidV1 : IUpgradableEntity
    {
        [ProtoMember(1)]
        public string? FirmwareConfigurationVersion { get; set; }

        [ProtoMember(2)]
        public CommonData.CrosDeviceType CrosDeviceType { get; set; }

        [ProtoMember(3)]
        public int HearingAidConfigurationId { get; set; }

        [ProtoMember(4)]
        [Newtonsoft.Json.JsonConverter(typeof(CommonData.Serialization.InstrumentValuesJsonConverter<CommonData.AnchoredInstrumentValues>))]
        public CommonData.AnchoredInstrumentValues? ParameterValues { get; set; }

        /// <summary>
        /// Optional in both protobuf and YAXLib input, so data without formula options still loads
        /// with this property left null.
        /// </summary>
        [ProtoMember(5, IsRequired = false)]
        [YAXSerializableField]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public FittingFormulaOptionsEntityV1? FittingFormulaOptions { get; set; }

        /// <summary>
        /// Copies the shared fields unchanged and upgrades the formula options through their own
        /// chain. The as cast leaves the field null when there are no options or when that step
        /// returns something other than FittingFormulaOptionsEntityV2.
        /// </summary>
        public object GetNextVersionEntity()
        {
            SerializedVirtualHearingAidV2? nextVersion = new SerializedVirtualHearingAidV2
            {
                FirmwareConfigurationVersion = FirmwareConfigurationVersion,
                CrosDeviceType = CrosDeviceType,
                HearingAidConfigurationId = HearingAidConfigurationId,
                ParameterValues = ParameterValues,
                FittingFormulaOptions = FittingFormulaOptions?.GetNextVersionEntity() as FittingFormulaOptionsEntityV2
            };


            return nextVersion;
        }
    }

    [SerializableEntityVersion(2)]
    [ProtoContract]
    public class SerializedVirtualHearingAidV2 : IUpgradableEntity
    {
        [ProtoMember(1)]
        public string? FirmwareConfigurationVersion { get; set; }

        [ProtoMember(2)]
        public CommonData.CrosDeviceType CrosDeviceType { get; set; }

        [ProtoMember(3)]
        public int HearingAidConfigurationId { get; set; }

        [ProtoMember(4)]
        [Newtonsoft.Json.JsonConverter(typeof(CommonData.Serialization.InstrumentValuesJsonConverter<CommonData.AnchoredInstrumentValues>))]
        public CommonData.AnchoredInstrumentValues? ParameterValues { get; set; }

        [ProtoMember(5, IsRequired = false)]
        [YAXSerializableField]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public FittingFormulaOptionsEntityV2? FittingFormulaOptions { get; set; }

        public object GetNextVersionEntity()
        {
            // Side and HardwareParameterSetStyle are new in V3; they are derived below from the V2
            // data.
            var nextVersion = new SerializedVirtualHearingAidV3
            {
                FirmwareConfigurationVersion = FirmwareConfigurationVersion,
                CrosDeviceType = CrosDeviceType,
                HearingAidConfigurationId = HearingAidConfigurationId,
                ParameterValues = ParameterValues,
                FittingFormulaOptions = FittingFormulaOptions,
            };

            // These defaults remain for any platform on which IsPiccolo is false: Side is Left and
            // the style is null.
            CommonData.Side side = CommonData.Side.Left;
            string? hardwareParameterSetStyle = null;

            var firmwareConfigurationVersion = PRINOZO.Common.Definition.FirmwareStructures.FirmwareConfigurationVersion.Parse(FirmwareConfigurationVersion);
            if (FirmwarePlatformExtensions.IsPiccolo(firmwareConfigurationVersion.FirmwarePlatform))
            {
                // The side is read from FittingConfiguration/Side first and, only when that key is
                // absent, from System/Side; StringToSide converts the value's string form. If
                // neither key exists, the side stays Left.
                var sideKey = new CommonData.ParameterIdentifier("FittingConfiguration", "Side");
                if (ParameterValues.ContainsKey(sideKey))
                {
                    side = CommonData.SideFunctions.StringToSide(ParameterValues[sideKey].ToString());
                }
                else
                {
                    sideKey = new CommonData.ParameterIdentifier("System", "Side");
                    if (ParameterValues.ContainsKey(sideKey))
                    {
                        side = CommonData.SideFunctions.StringToSide(ParameterValues[sideKey].ToString());
                    }
                }

                // Only the configuration ids listed here get a style; any other id leaves it null.
                switch (HearingAidConfigurationId)
                {
                    case 21150:
                    case 21151:
                    case 21153:
                    case 21155:
                    case 21156:
                    case 23265:
                        hardwareParameterSetStyle = "R05R04";
                        break;
                    case 21080:
                    case 21081:
                    case 21083:
                    case 21085:
                    case 21086:
                    case 23255:
                        hardwareParameterSetStyle = "R04R04";
                        break;
                    default:
                        break;
                }
            }

            // Both new fields are set on every path, whether or not the platform branch ran.
            nextVersion.Side = side;
            nextVersion.HardwareParameterSetStyle = hardwareParameterSetStyle;

            return nextVersion;
        }
    }

    [SerializableEntityVersion(3)]
    [ProtoContract]
    public class SerializedVirtualHearingAidV3
    {
        [ProtoMember(1)]
        public string? FirmwareConfigurationVersion { get; set; }

        [ProtoMember(2)]
        public CommonData.CrosDeviceType CrosDeviceType { get; set; }

        [ProtoMember(3)]
        public int HearingAidConfigurationId { get; set; }

        [ProtoMember(4)]
        [Newtonsoft.Json.JsonConverter(typeof(CommonData.Serialization.InstrumentValuesJsonConverter<CommonData.AnchoredInstrumentValues>))]
        public CommonData.AnchoredInstrumentValues? ParameterValues { get; set; }

        /// <summary>
        /// Unlike in V1 and V2, member 5 carries no optional-field or YAXLib missing-field
        /// attributes here.
        /// </summary>
        [ProtoMember(5)]
        public FittingFormulaOptionsEntityV2? FittingFormulaOptions { get; set; }

        [ProtoMember(6)]
        public CommonData.Side Side { get; set; }

        [ProtoMember(7)]
        public string? HardwareParameterSetStyle { get; set; }
    }
}
