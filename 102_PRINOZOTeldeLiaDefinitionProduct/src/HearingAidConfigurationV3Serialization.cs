using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Serialization.Parameters.Attributes;

namespace PRINOZO.TeldeLia.Definition.ProductStructures;

/// <summary>
/// Provides a means to serialize and deserialize a type of hearing aid
/// configuration that uses the V3 parameter system to store values.
/// </summary>
public class HearingAidConfigurationV3Serialization
{
    /// <summary>
    /// Gets or sets hearing aid configuration ID. Non-legacy part of parameter.
    /// </summary>
    [ParameterAssociation("Manufacturer", "HearingAidConfigurationId")]
    public int HearingAidConfigurationId { get; set; }

    /// <summary>
    /// Gets or sets catalog ID. Non-legacy part of parameter.
    /// </summary>
    [ParameterAssociation("Manufacturer", "CatalogId")]
    public int CatalogId { get; set; }

    /// <summary>
    /// Gets or sets master marketing line ID. Non-legacy part of parameter.
    /// </summary>
    [ParameterAssociation("Manufacturer", "MasterMarketingLineId")]
    public int MasterMarketingLineId { get; set; }

    /// <summary>
    /// Gets or sets CROS device type. Non-legacy part of parameter.
    /// </summary>
    [ParameterAssociation("System", "WiCrosDeviceType")]
    public string? CrosDeviceTypeID { get; set; }

    /// <summary>
    /// Gets or sets side. Non-legacy part of parameter.
    /// </summary>
    [ParameterAssociation("FittingConfiguration", "Side")]
    public string? Side { get; set; }

    /// <summary>
    /// Gets or sets hardware-driving PAS style. Non-legacy part of parameter.
    /// </summary>
    [ParameterAssociation("System", "ParameterSetStyle")]
    public string? HardwareParameterSetStyle { get; set; }

    /// <summary>
    /// Create instance of the
    /// <see cref="HearingAidConfigurationV3Serialization"/> from the
    /// instance of the <see cref="MarketedHearingAidConfigurationKey"/>.
    /// </summary>
    /// <param name="marketedHearingAidConfigurationKey">Instance of the
    /// <see cref="MarketedHearingAidConfigurationKey"/> to create the class
    /// from.</param>
    /// <returns> Instance of the
    /// <see cref="HearingAidConfigurationV3Serialization"/>.</returns>
    public static HearingAidConfigurationV3Serialization FromMarketedHearingAidConfigurationKey(
        IMarketedHearingAidConfigurationKey marketedHearingAidConfigurationKey)
    {
        // Catalog and master marketing line IDs are carried over unchanged, while the CROS type
        // and side become strings. Side uses the enum member name, so renaming a Side member
        // changes the stored value.
        return new HearingAidConfigurationV3Serialization()
        {
            HearingAidConfigurationId = marketedHearingAidConfigurationKey.HearingAidConfigurationId,
            CatalogId = marketedHearingAidConfigurationKey.CatalogId,
            MasterMarketingLineId = marketedHearingAidConfigurationKey.MasterMarketingLineId,
            CrosDeviceTypeID = marketedHearingAidConfigurationKey.CrosDeviceType.ToPiccoloEnumString(),
            Side = marketedHearingAidConfigurationKey.Side.ToString(),
            HardwareParameterSetStyle = marketedHearingAidConfigurationKey.HardwareParameterSetStyle,
        };
    }
}
