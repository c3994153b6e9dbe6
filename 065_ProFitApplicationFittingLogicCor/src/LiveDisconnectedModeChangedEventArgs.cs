/*
 * Wraps a fitting connection status for an event and exposes it as two flags: live-disconnected
 * mode and connected.
 */
using System;
using ProFit.Framework.Communications;

namespace ProFit.Application.FittingLogicCore;

public class LiveDisconnectedModeChangedEventArgs : EventArgs
{
    private readonly FittingConnectionStatus _fittingConnectionStatus;

    /// <summary>
    /// Both flags are false for any status other than these two values.
    /// </summary>
    public bool IsInLiveDisconnectedMode => _fittingConnectionStatus == FittingConnectionStatus.LiveDisconnected;
    public bool IsConnected => _fittingConnectionStatus == FittingConnectionStatus.Connected;

    public LiveDisconnectedModeChangedEventArgs(FittingConnectionStatus fittingStatus)
    {
        _fittingConnectionStatus = fittingStatus;
    }
}
