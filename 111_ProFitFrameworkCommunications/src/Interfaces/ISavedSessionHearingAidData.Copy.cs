using PRINOZO.App.HearingAid;
using PRINOZO.Common.Definition.FirmwareStructures;

namespace ProFit.Framework.Communications.Interfaces;

/// <summary>
///     This interface exists just to provide things needed to compare the saved session hearing aid to the currently connected
///     hearing aid.
///     Initially this will just be used to compare firmware version, model type, and cable size.
///     It would be nice if the SavedSessionHearingAidExtension pulled in all those values and exposed them independently
///     (e.g. SavedSessionHearingAidExtension.Model, SavedSessionHearingAidExtension.FirmwareVersion, etc), but doing that
///     involves a lot of refactoring. This interface will be things that it has already.
/// </summary>
public interface ISavedSessionHearingAidData
{
    /// <summary>
    ///     Gets the marketed hearing aid controller for the hearing aid saved in the session.
    /// </summary>
    IMarketedHearingAidController MarketedHearingAidController { get; }

    /// <summary>
    ///     Gets the firmware version for the hearing aid saved in the session.
    /// </summary>
    FirmwareVersion FirmwareVersion { get; }

    /// <summary>
    ///     Cable Size in millimeters, nullable if we don't know (if it's a Mimi or whatever).
    /// </summary>
    int? RicCableSize { get; }
}
