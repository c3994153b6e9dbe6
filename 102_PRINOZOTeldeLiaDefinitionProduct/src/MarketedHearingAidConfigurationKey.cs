using YAXLib.Attributes;
using YAXLib.Enums;

using Newtonsoft.Json;

using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.TeldeLia.Definition.ProductStructures;

/// <summary>
/// Represents a unique key for a
/// <see cref="MarketedHearingAidConfiguration"/>.
/// </summary>
[YAXSerializableType(FieldsToSerialize = YAXSerializationFields.AttributedFieldsOnly)]
[JsonObject(MemberSerialization.OptIn)]
[ProtoBuf.ProtoContract]
public sealed record MarketedHearingAidConfigurationKey : HearingAidConfigurationKey,
    IMarketedHearingAidConfigurationKey
{
    /// <summary>
    /// Create a new instance of <see
    /// cref="MarketedHearingAidConfigurationKey"/> with given specific values.
    /// </summary>
    /// <param name="catalogId"> Identifier of Zenrovio HearingAIM catalog.</param>
    /// <param name="masterMarketingLineId">
    /// Master marketing line ID, defines what marketing name (and other JND-independent
    /// attributes) should be used for this product.
    /// </param>
    /// <param name="hearingAidConfigurationId"> Hearing aid configuration
    /// ID.</param>
    /// <param name="crosDeviceType"> CROS device type.</param>
    /// <param name="side"> Side.</param>
    /// <param name="hardwareParameterSetStyle"> Hardware parameter set style.</param>
    public MarketedHearingAidConfigurationKey(int catalogId, int masterMarketingLineId, int hearingAidConfigurationId,
        CrosDeviceType crosDeviceType, Side side = Side.Unknown,
        string? hardwareParameterSetStyle = null) :
        base(hearingAidConfigurationId, crosDeviceType, side, hardwareParameterSetStyle)
    {
        // Private setters mean these IDs can be set only here or by a serializer that can write
        // private members.
        this.CatalogId = catalogId;
        this.MasterMarketingLineId = masterMarketingLineId;
    }

    /// <summary>
    /// This default constructor is used by some serializers to create empty
    /// instances. See
    /// https://docs.microsoft.com/en-us/dotnet/framework/network-programming/serialization
    /// </summary>
    public MarketedHearingAidConfigurationKey()
    {
    }

    /// <summary>
    /// Gets identifier of Zenrovio HearingAIM catalog.
    /// </summary>
    [JsonProperty]
    [ProtoBuf.ProtoMember(4)]
    [YAXSerializableField]
    public int CatalogId { get; private set; } = default;

    /// <summary>
    /// Gets master marketing line ID, defines what marketing name (and other
    /// JND-independent attributes) should be used for this product.
    /// </summary>
    [JsonProperty]
    [ProtoBuf.ProtoMember(5)]
    [YAXSerializableField]
    public int MasterMarketingLineId { get; private set; } = default;

    /// <summary>
    /// Get string representation of the <see
    /// cref="MarketedHearingAidConfigurationKey"/>.
    /// </summary>
    /// <returns> String representation of <see
    /// cref="MarketedHearingAidConfigurationKey"/>.</returns>
    public override string ToString() =>
        FormattableString.Invariant($"{base.ToString()}{Environment.NewLine}\tCatalog ID: {this.CatalogId}, MML ID: {this.MasterMarketingLineId}");
}
