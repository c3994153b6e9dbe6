namespace PRINOZO.TeldeLia.Definition.ProductStructures;

/// <summary>
/// Represents methods that extend <see
/// cref="IMarketedHearingAidConfiguration"/> implementations.
/// </summary>
public static class MarketedHearingAidConfigurationExtensions
{
    /// <summary>
    /// Converts the specified
    /// <see cref="IMarketedHearingAidConfiguration"/> to a
    /// <see cref="IMarketedHearingAidConfigurationKey"/>.
    /// </summary>
    /// <param name="marketedHearingAidConfiguration"> The
    /// <see cref="IMarketedHearingAidConfiguration"/> to convert.</param>
    /// <returns> The converted
    /// <see cref="IMarketedHearingAidConfigurationKey"/>.</returns>
    public static IMarketedHearingAidConfigurationKey ToMarketedHearingAidConfigurationKey(
        this IMarketedHearingAidConfiguration marketedHearingAidConfiguration)
    {
        // The argument order here is catalog ID, then marketing line ID, then configuration ID.
        // All three are ints, so swapping them would still compile without any error.
        return new MarketedHearingAidConfigurationKey(
            marketedHearingAidConfiguration.CatalogId,
            marketedHearingAidConfiguration.MasterMarketingLineId,
            marketedHearingAidConfiguration.HearingAidConfigurationId,
            marketedHearingAidConfiguration.CrosDeviceType,
            marketedHearingAidConfiguration.Side,
            marketedHearingAidConfiguration.HardwareParameterSetStyle);
    }
}
