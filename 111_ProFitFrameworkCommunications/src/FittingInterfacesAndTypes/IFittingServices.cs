/*
 * Controls fitting sessions: terminating a side, checking which of the requested sides are
 * disconnected, and starting remote fitting along with its cloud presets manager and flags.
 */
using ProFit.Framework.Components;
using ProFit.RemoteProgramming.Interfaces;

namespace ProFit.Framework.Communications.FittingInterfacesAndTypes;

public interface IFittingServices
{
    bool IsRemoteCloudProgrammingSupportedAndEnabled { get; }
    ICloudPresetsManager CloudPresetsManager { get; }
    Task TerminateFittingAsync(FittingSide side, bool shuttingDown);
    Task<FittingSide> VerifyIfAnySidesAreDisconnectedAsync(FittingSide sidesToCheck);
    void StartRemoteFitting();
    bool IsRemoteFitting { get; }
}
