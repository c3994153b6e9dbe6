using YAXLib.Attributes;
using YAXLib.Enums;

using Newtonsoft.Json;

using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.TeldeLia.Definition.ProductStructures;

/// <summary>
/// Represents a unique key for a certain hearing aid
/// configuration.
/// </summary>
[YAXSerializableType(FieldsToSerialize = YAXSerializationFields.AttributedFieldsOnly)]
[JsonObject(MemberSerialization.OptIn)]
[ProtoBuf.ProtoContract]
[ProtoBuf.ProtoInclude(10, typeof(MarketedHearingAidConfigurationKey))]
public record HearingAidConfigurationKey : IHearingAidConfigurationKey
{
    /// <summary>
    /// Create a new instance of <see
    /// cref="HearingAidConfigurationKey"/> that represents the specific
    /// configuration without a catalog ID or a MML ID.
    /// </summary>
    /// <param name="hearingAidConfigurationId"> Hearing aid configuration
    /// ID.</param>
    /// <param name="crosDeviceType"> CROS device type.</param>
    /// <param name="side"> Side.</param>
    /// <param name="hardwareParameterSetStyle"> Hardware parameter set style.</param>
    public HearingAidConfigurationKey(int hearingAidConfigurationId, CrosDeviceType crosDeviceType,
        Side side = Side.Unknown, string? hardwareParameterSetStyle = null)
    {
        // Fields are assigned directly because the setters are protected; a derived key sets its
        // own members after this base constructor has run.
        this.HearingAidConfigurationId = hearingAidConfigurationId;
        this.CrosDeviceType = crosDeviceType;
        this.Side = side;
        this.HardwareParameterSetStyle = hardwareParameterSetStyle;
    }

    /// <summary>
    /// This default constructor is used by some serializers to create empty
    /// instances. See
    /// https://docs.microsoft.com/en-us/dotnet/framework/network-programming/serialization
    /// </summary>
    public HearingAidConfigurationKey()
    {
    }

    /// <summary>
    /// Gets hearing aid configuration ID.
    /// </summary>
    [ProtoBuf.ProtoMember(1)]
    [YAXSerializableField()]
    [JsonProperty()]
    public int HearingAidConfigurationId { get; protected set; } = default;

    /// <summary>
    /// Gets the CROS device type.
    /// </summary>
    [ProtoBuf.ProtoMember(2)]
    [YAXSerializableField()]
    [JsonProperty()]
    public CrosDeviceType CrosDeviceType { get; protected set; } = default;

    /// <summary>
    /// Gets ear side the hearing aid is for.
    /// </summary>
    [ProtoBuf.ProtoMember(6, IsRequired = false)]
    [YAXSerializableField()]
    [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
    [JsonProperty()]
    public Side Side { get; protected set; } = default;

    /// <summary>
    /// Gets parameter set style, which determines the hardware (i.e., which
    /// parameter set should be used in FOBs and firmware).
    /// </summary>
    [ProtoBuf.ProtoMember(7, IsRequired = false)]
    [YAXSerializableField()]
    [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
    [JsonProperty()]
    public string? HardwareParameterSetStyle { get; protected set; } = default;

    /// <summary>
    /// Get string representation of <see
    /// cref="HearingAidConfigurationKey"/>.
    /// </summary>
    /// <returns> String representation of <see
    /// cref="HearingAidConfigurationKey"/>.</returns>
    public override string ToString()
    {
        // A null parameter set style adds no trailing separator, so keys without a style print as
        // three comma-separated parts.
        string hardwarePasStyle = (this.HardwareParameterSetStyle is null)
            ? ""
            : $", {this.HardwareParameterSetStyle}";
        // Invariant formatting keeps the integer ID free of culture-specific digit grouping, so
        // the text stays the same on every machine.
        return (FormattableString.Invariant($"{this.HearingAidConfigurationId}, {this.CrosDeviceType}, {this.Side.ToString()}{hardwarePasStyle}"));
    }
}
