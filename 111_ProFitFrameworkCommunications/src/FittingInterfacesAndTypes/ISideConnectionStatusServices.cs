/*
 * Reports one side's connection and fitting state through flags, two status values and change
 * events. ForceLiveDisconnectedMode is its only method.
 */
using ProFit.Framework.Communications.Interfaces;

namespace ProFit.Framework.Communications.FittingInterfacesAndTypes;

public interface ISideConnectionStatusServices
{
    event EventHandler InitialReadCompleteChanged;

    bool IsInstrumentConnectedAndInFitting { get; }

    bool InstrumentIsConnected { get; }

    FittingConnectionStatus FittingConnectionStatus { get; }

    InstrumentConnectionStatus InstrumentConnectionStatus { get; }

    bool IsInLiveDisconnectedMode { get; }

    bool IsInLiveFitting { get; }

    bool IsExitLiveFittingInProgress { get; }

    void ForceLiveDisconnectedMode();

    /// <summary>
    /// The HasPendingChangesToWriteChanged event below signals when this flag changes.
    /// </summary>
    bool HasPendingChangesToWrite { get; }

    event EventHandler HasPendingChangesToWriteChanged;

    /// <summary>
    /// These events carry the same status types as the FittingConnectionStatus and
    /// InstrumentConnectionStatus properties above.
    /// </summary>
    event EventHandler<FittingConnectionStatusEventArgs> FittingConnectionStatusChanged;

    event EventHandler<InstrumentConnectionStatusEventArgs> InstrumentConnectionStatusChanged;

    /// <summary>
    /// Fired when the primary or secondary controller is changed or if either is set to null.
    /// </summary>
    event EventHandler MarketedHearingAidControllerChanged;
}
