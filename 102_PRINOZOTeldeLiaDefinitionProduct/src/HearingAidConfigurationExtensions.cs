namespace PRINOZO.TeldeLia.Definition.ProductStructures;

/// <summary>
/// Represents methods that extend <see cref="IHearingAidConfiguration"/>
/// implementations.
/// </summary>
public static class HearingAidConfigurationExtensions
{
    /// <summary>
    /// Converts the specified
    /// <see cref="IHearingAidConfiguration"/> to a
    /// <see cref="IHearingAidConfigurationKey"/>.
    /// </summary>
    /// <param name="hearingAidConfiguration"> The <see
    /// cref="IHearingAidConfiguration"/> to convert.</param>
    /// <returns> The converted <see
    /// cref="IHearingAidConfigurationKey"/>.</returns>
    public static IHearingAidConfigurationKey ToHearingAidConfigurationKey(
        this IHearingAidConfiguration hearingAidConfiguration)
    {
        // The result is a plain key with no catalog or marketing line ID, even when the source is
        // a marketed configuration.
        return new HearingAidConfigurationKey(
            hearingAidConfiguration.HearingAidConfigurationId,
            hearingAidConfiguration.CrosDeviceType,
            hearingAidConfiguration.Side,
            hearingAidConfiguration.HardwareParameterSetStyle);
    }
}
