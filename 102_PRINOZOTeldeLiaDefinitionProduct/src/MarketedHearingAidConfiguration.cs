using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.TeldeLia.Definition.ProductStructures;

/// <summary>
/// Represents hearing aid that is marketed to end customers.
/// </summary>
public class MarketedHearingAidConfiguration :
    HearingAidConfiguration, IMarketedHearingAidConfiguration
{
    /// <summary>
    /// This field caches the shared Empty instance. It stays null until Empty is first read.
    /// </summary>
    private static MarketedHearingAidConfiguration? _empty;

    /// <summary>
    /// Initializes a new instance of the <see
    /// cref="MarketedHearingAidConfiguration"/> class.
    /// </summary>
    /// <param name="hearingAidConfigurationId"> The <see
    /// cref="HearingAidConfigurationId"/> value.</param>
    /// <param name="catalogId"> The <see cref="CatalogId"/> value.</param>
    /// <param name="catalogName"> The <see cref="CatalogName"/> value.</param>
    /// <param name="crosDeviceType"> The <see cref="CrosDeviceType"/> value.</param>
    /// <param name="brand"> The <see cref="Brand"/> value.</param>
    /// <param name="masterMarketingLineId"> The <see cref="MasterMarketingLineId"/> value.</param>
    /// <param name="marketedProductNameStringKey"> The <see cref="MarketedProductNameStringKey"/> value.</param>
    /// <param name="marketedProductSeriesStringKey"> The
    /// <see cref="MarketedProductSeriesStringKey"/> value.</param>
    /// <param name="marketedStyleStringKey"> The <see cref="MarketedStyleStringKey"/> value.</param>
    /// <param name="untranslatedZenrovioMarketingLine"> The <see
    /// cref="UntranslatedZenrovioMarketingLine"/> value.</param>
    /// <param name="untranslatedZenrovioMarketingSeries"> The <see
    /// cref="UntranslatedZenrovioMarketingSeries"/> value.</param>
    /// <param name="productProfile"> The <see cref="ProductProfile"/> value.</param>
    /// <param name="tier"> The <see cref="Tier"/> value.</param>
    /// <param name="style"> The <see cref="Style"/> value.</param>
    /// <param name="side"> The <see cref="Side"/> value.</param>
    /// <param name="matrix"> The <see cref="Matrix"/> value.</param>
    /// <param name="matrixPowerLevel"> The <see cref="MatrixPowerLevel"/> value.</param>
    /// <param name="hardwareParameterSetStyle"> The <see cref="HardwareParameterSetStyle"/> value.</param>
    /// <param name="legacyCircuitFeaturePackageId">
    /// The <see cref="LegacyCircuitFeaturePackageId"/> value.
    /// </param>
    /// <param name="connectivityCapabilities">
    /// The <see cref="ConnectivityCapabilities"/> value.
    /// </param>
    /// <param name="isRechargeable">
    /// The <see cref="IsRechargeable"/> value.
    /// </param>
    /// <param name="availableForFittingProductSelection">
    /// The <see cref="AvailableForFittingProductSelection"/> value.
    /// </param>
    /// <param name="availableForManufacturingNewOrders">
    /// The <see cref="AvailableForManufacturingNewOrders"/> value.
    /// </param>
    /// <param name="availableForManufacturingRemakeOrRepair">
    /// The <see cref="AvailableForManufacturingRemakeOrRepair"/> value.
    /// </param>
    /// <param name="includeInAutoMatrixSelection">
    /// The <see cref="IncludeInAutoMatrixSelection"/> value.
    /// </param>
    /// <param name="firstReadGroupId">
    /// <see cref="FirstReadGroupId"/> value.
    /// </param>
    /// <param name="legacyProductFamilyId"> The <see cref="LegacyProductFamilyId"/> value.</param>
    /// <param name="legacyDesignGroupId"> The <see cref="LegacyDesignGroupId"/> value.</param>
    /// <param name="circuitConfiguration"> The <see cref="CircuitConfiguration"/> value.</param>
    /// <param name="allowedRicReceiverTypes"> The <see cref="AllowedRicReceiverTypes"/> value.</param>
    /// <param name="programReleased"> The <see cref="ProgramReleased"/> value.</param>
    /// <param name="marketedProductSeriesSortOrder"> The <see cref="MarketedProductSeriesSortOrder"/> value.</param>
    /// <param name="marketedProductLineSortOrder"> The <see cref="MarketedProductLineSortOrder"/> value.</param>
    /// <param name="tierSortOrder"> The <see cref="TierSortOrder"/> value.</param>
    /// <param name="legacyProductLineIncludeId"> The <see
    /// cref="LegacyProductLineIncludeId"/> value.</param>
    /// <param name="isHearingProtection">
    /// The <see cref="IsHearingProtection"/> value.
    /// </param>
    public MarketedHearingAidConfiguration(int hearingAidConfigurationId, CrosDeviceType crosDeviceType,
        Side side, string? hardwareParameterSetStyle,
        string productProfile, Tier tier, Style style, Matrix matrix, string matrixPowerLevel,
        int legacyCircuitFeaturePackageId, ConnectivityCapabilities connectivityCapabilities,
        bool isRechargeable,
        int legacyProductFamilyId, int legacyDesignGroupId, CircuitConfiguration circuitConfiguration,
        AllowedRicReceiverTypes allowedRicReceiverTypes, string programReleased, int tierSortOrder,
        bool isHearingProtection,
        int catalogId, string catalogName, Brand brand, int masterMarketingLineId,
        string marketedProductNameStringKey, string marketedProductSeriesStringKey, string marketedStyleStringKey,
        string untranslatedZenrovioMarketingLine, string untranslatedZenrovioMarketingSeries,
        bool availableForFittingProductSelection, bool availableForManufacturingNewOrders,
        bool availableForManufacturingRemakeOrRepair, bool includeInAutoMatrixSelection,
        int? firstReadGroupId,
        int marketedProductSeriesSortOrder, int marketedProductLineSortOrder,
        int legacyProductLineIncludeId)
        : base(hearingAidConfigurationId, crosDeviceType, side, hardwareParameterSetStyle, productProfile,
              tier, style, matrix,
            matrixPowerLevel, legacyCircuitFeaturePackageId, connectivityCapabilities, isRechargeable,
            legacyProductFamilyId,
            legacyDesignGroupId, circuitConfiguration, allowedRicReceiverTypes, programReleased,
        tierSortOrder,
        isHearingProtection)
    {
        // The base constructor has already set the shared hearing aid fields, and only the
        // marketing-specific values are assigned here.
        this.CatalogId = catalogId;
        // The marketing strings are interned so that many configurations can share one reference
        // for equal text. A null argument here would throw when the extension method is called on
        // it.
        this.CatalogName = catalogName.GetInternedReference();
        this.Brand = brand;
        this.MasterMarketingLineId = masterMarketingLineId;
        this.MarketedProductNameStringKey = marketedProductNameStringKey.GetInternedReference();
        this.MarketedProductSeriesStringKey = marketedProductSeriesStringKey.GetInternedReference();
        this.MarketedStyleStringKey = marketedStyleStringKey.GetInternedReference();
        this.UntranslatedZenrovioMarketingLine = untranslatedZenrovioMarketingLine.GetInternedReference();
        this.UntranslatedZenrovioMarketingSeries = untranslatedZenrovioMarketingSeries.GetInternedReference();
        this.AvailableForFittingProductSelection = availableForFittingProductSelection;
        this.AvailableForManufacturingNewOrders = availableForManufacturingNewOrders;
        this.AvailableForManufacturingRemakeOrRepair = availableForManufacturingRemakeOrRepair;
        this.IncludeInAutoMatrixSelection = includeInAutoMatrixSelection;
        // A null first read group ID is kept as null and is not replaced with zero.
        this.FirstReadGroupId = firstReadGroupId;
        this.MarketedProductSeriesSortOrder = marketedProductSeriesSortOrder;
        this.MarketedProductLineSortOrder = marketedProductLineSortOrder;
        this.LegacyProductLineIncludeId = legacyProductLineIncludeId;
    }

    /// <summary>
    /// This default constructor is used by some serializers to create
    /// empty instances.
    /// See https://docs.microsoft.com/en-us/dotnet/framework/network-programming/serialization
    /// </summary>
    public MarketedHearingAidConfiguration()
    {
    }

    /// <inheritdoc/>
    public int CatalogId { get; set; }
    /// <inheritdoc/>
    public string CatalogName { get; set; }
    /// <inheritdoc/>
    public Brand Brand { get; set; }
    /// <inheritdoc/>
    public int MasterMarketingLineId { get; set; }
    /// <inheritdoc/>
    public string MarketedProductNameStringKey { get; set; }
    /// <inheritdoc/>
    public string MarketedProductSeriesStringKey { get; set; }
    /// <inheritdoc/>
    public string MarketedStyleStringKey { get; set; }
    /// <inheritdoc/>
    public string UntranslatedZenrovioMarketingLine { get; set; }
    /// <inheritdoc/>
    public string UntranslatedZenrovioMarketingSeries { get; set; }
    /// <inheritdoc/>
    public bool AvailableForFittingProductSelection { get; set; }
    /// <inheritdoc/>
    public bool AvailableForManufacturingNewOrders { get; set; }
    /// <inheritdoc/>
    public bool AvailableForManufacturingRemakeOrRepair { get; set; }
    /// <inheritdoc/>
    public bool IncludeInAutoMatrixSelection { get; set; }
    /// <inheritdoc/>
    public int? FirstReadGroupId { get; set; }
    /// <inheritdoc/>
    public int MarketedProductSeriesSortOrder { get; set; }
    /// <inheritdoc/>
    public int MarketedProductLineSortOrder { get; set; }
    /// <inheritdoc/>
    public int LegacyProductLineIncludeId { get; set; }

    /// <summary>
    /// Gets an empty <see cref="MarketedHearingAidConfiguration"/> instance.
    /// </summary>
    public static MarketedHearingAidConfiguration Empty =>
        ThreadSafe.LazyInit(ref _empty, static () => new MarketedHearingAidConfiguration(
            default, default, default, default, "",
            Tier.Flagship, Style.Unknown, new Matrix(), "", 0, default, default, 0,
            0, CircuitConfiguration.NoFeatures, AllowedRicReceiverTypes.None, "", default, default, 0,
            "",
            Brand.Zenrovio,
            default, "",
            "", "", "", "",
            default, default, default, default, default, default, default, default));
}
