using PRINOZO.App.HearingAid;
using PRINOZO.Common.Definition.FirmwareStructures;

namespace ProFit.Framework.Communications.Interfaces;

/// <summary>
/// Saved session hearing aid data
/// </summary>
public interface ISavedSessionHearingAidData
{
    /// <summary>
    /// Gets the marketed hearing aid controller.
    /// </summary>
    IMarketedHearingAidController MarketedHearingAidController { get; }

    /// <summary>
    /// Gets the firmware version.
    /// </summary>
    FirmwareVersion FirmwareVersion { get; }

    /// <summary>
    /// Gets the ric cable size.
    /// </summary>
    int? RicCableSize { get; }
}
