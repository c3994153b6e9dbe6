using PRINOZO.App.HearingAid;
using PRINOZO.Common.Definition.FirmwareStructures;
using ProFit.Framework.Communications.Interfaces;

namespace ProFit.Framework.Communications;

/// <summary>
/// Saved session hearing aid data.
/// </summary>
public class SavedSessionHearingAidData : ISavedSessionHearingAidData
{
    /// <summary>
    ///  Gets the marketed hearing aid controller.
    /// </summary>
    public IMarketedHearingAidController MarketedHearingAidController { get; }

    /// <summary>
    /// Gets the firmware version.
    /// </summary>
    public FirmwareVersion FirmwareVersion { get; }

    /// <summary>
    /// Gets the ric cable size.
    /// </summary>
    public int? RicCableSize { get; }

    /// <summary>
    ///  Initializes a new instance of the <see cref="SavedSessionHearingAidData"/> class.
    /// </summary>
    /// <param name="marketedHearingAidController">The marketed hearing aid controller.</param>
    /// <param name="firmwareVersion">The firmware version.</param>
    /// <param name="ricCableSize">The RIC cable size.</param>
    public SavedSessionHearingAidData(
        IMarketedHearingAidController marketedHearingAidController,
        FirmwareVersion firmwareVersion,
        int? ricCableSize)
    {
        // Values are stored as given, with no checks, and are read-only afterwards.
        MarketedHearingAidController = marketedHearingAidController;
        FirmwareVersion = firmwareVersion;
        // Null means no cable size was recorded for the saved session.
        RicCableSize = ricCableSize;
    }
}
