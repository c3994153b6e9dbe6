/*
 * Takes snapshots of the installed, targeted and programmed receiver types for both sides in an
 * immutable record, and publishes a new snapshot whenever either side's resistive ID state
 * changes. The constructor merges the two side managers' events into one sided event and computes
 * the first snapshot. Each event recomputes the snapshot under a lock and then raises
 * ResistiveIdStateChange with it.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Framework.Components;
using System;
using System.Linq;
using System.Text;

namespace ProFit.Application.FittingLogicCore.Managers;

public record BinauralReceiverChangeState
{
    /// <summary>
    /// The receiver type that is first detected in the sessions.
    /// </summary>
    public required IReadOnlyPair<RicReceiverType> InstalledReceiverTypes { get; init; }

    /// <summary>
    /// The receiver type that is first adjusted in the sessions.
    /// </summary>
    public required IReadOnlyPair<RicReceiverType> TargetedReceiverTypes { get; init; }

    /// <summary>
    /// The receiver type that is programmed in the device.
    /// </summary>
    public required IReadOnlyPair<RicReceiverType> ProgrammedReceiverTypes { get; init; }

    public required FittingSide InvalidReceiverSides { get; init; }

    /// <summary>
    /// Only InstalledReceiverTypes is checked. For example, a binaural pair of StockWithMic and
    /// another type gives false, while two StockWithMic receivers, a single side, or an Unknown
    /// side give true.
    /// </summary>
    public bool CheckIsReceiverPairCompatible()
    {
        IReadOnlyPair<RicReceiverType> newTraget = InstalledReceiverTypes;

        // A pair that covers one side cannot be mismatched.
        if (newTraget.SupportedSide != FittingSide.Binaural)
        {
            return true;
        }

        // An undetected receiver on either side is not judged as a mismatch.
        if (newTraget.Left == RicReceiverType.Unknown || newTraget.Right == RicReceiverType.Unknown)
        {
            return true;
        }

        // If any of them is stepdown receiver, all of them should be stepdown receiver.
        if (newTraget.Any(r => r.Equals(RicReceiverType.StockWithMic)))
        {
            return newTraget.All(r => r.Equals(RicReceiverType.StockWithMic));
        }

        return true;
    }
}

public class BinauralReceiverChangeManager : IDisposable
{
    private readonly SidedEventAdapter<ReceiverChangeSideManager> _managedRidChangeEvent;
    private readonly object _latestStateLock = new();
    /// <summary>
    /// The snapshot is replaced as a whole rather than changed, and every write happens under
    /// _latestStateLock.
    /// </summary>
    private BinauralReceiverChangeState _latestState;

    public BinauralReceiverChangeManager(IReadOnlyPair<ReceiverChangeSideManager> sideManagers)
    {
        SideManagers = sideManagers;
        // The adapter attaches to and detaches from each side manager's ResistiveIDStateChange and
        // raises a single SidedEvent for both sides.
        _managedRidChangeEvent = sideManagers.ManageEventPair<ReceiverChangeSideManager>(
            (m, h) => m.ResistiveIDStateChange += h,
            (m, h) => m.ResistiveIDStateChange -= h);
        _managedRidChangeEvent.SidedEvent += Manager_ResistiveIDStateChange;

        lock (_latestStateLock)
        {
            _latestState = CalculateState();
        }
    }

    public void Dispose()
    {
        _managedRidChangeEvent.SidedEvent -= Manager_ResistiveIDStateChange;
    }

    public event EventHandler<BinauralReceiverChangeState> ResistiveIdStateChange;

    public IReadOnlyPair<ReceiverChangeSideManager> SideManagers { get; }

    public bool IsRicDevice { get; }

    public BinauralReceiverChangeState LatestState => _latestState;

    /// <summary>
    /// Take snapshot of current state.
    /// </summary>
    private BinauralReceiverChangeState CalculateState() => new()
    {
        InstalledReceiverTypes = SideManagers.Convert(
            m => m.ResistiveIDReceiver?.ReceiverType),
        TargetedReceiverTypes = SideManagers.Convert(
            m => m.ReceiverTypeAdjustment?.Position),
        ProgrammedReceiverTypes = SideManagers.Convert(
            m => m.DeviceReceiverType),
        InvalidReceiverSides = SideManagers.GetTrueSide(m => !m.IsResistiveIdReceiverValid()),
    };

    #region Private Method - Event handler

    private void Manager_ResistiveIDStateChange(object sender, SidedEvent<EventArgs> e)
    {
        lock (_latestStateLock)
        {
            _latestState = CalculateState();
        }

        // The event is raised after the lock is released, so handlers do not run while the lock is
        // held.
        ResistiveIdStateChange?.Invoke(this, _latestState);
    }

    #endregion
}
