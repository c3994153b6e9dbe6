using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.TeldeLia.Definition.ProductStructures;

/// <summary>
/// Associates firmware version with the marketing side of the hearing
/// aid configuration.
/// </summary>
public class MarketedFirmwareVersion
{
    /// <summary>
    /// Creates instance of the <see cref="MarketedFirmwareVersion"/> class.
    /// </summary>
    /// <param name="version">Firmware version.</param>
    /// <param name="marketedHearingAidConfiguration"> Marketed hearing aid
    /// configuration.</param>
    public MarketedFirmwareVersion(
        FirmwareVersion version,
        IMarketedHearingAidConfiguration marketedHearingAidConfiguration)
    {
        // Both values are stored as given, without null checks, and no setter exists to replace
        // them later.
        this.Version = version;
        this.MarketedHearingAidConfiguration = marketedHearingAidConfiguration;
    }

    /// <summary>
    /// Gets the firmware version.
    /// </summary>
    public FirmwareVersion Version { get; }

    /// <summary>
    /// Gets the marketed hearing aid configuration.
    /// </summary>
    public IMarketedHearingAidConfiguration MarketedHearingAidConfiguration { get; }

    /// <inheritdoc/>
    public override string ToString() =>
        FormattableString.Invariant(
            $"Version: {this.Version}, Marketed Hearing Aid Configuration: {this.MarketedHearingAidConfiguration}");
}
