/*
 * Runs a device update on one or both hearing-aid sides, with one monaural process per side, and
 * combines their progress and status into a single view. SetupSidesToRun builds the processes and
 * hooks connection events. Those events pause and resume the sides together. Each process gets a
 * reconnection plan whose two callbacks show the initial and then the secondary "device
 * disconnected" dialog and wait on a per-side AsyncAutoResetEvent until the dialog's Closed event
 * sets it. When a side finishes, its event hooks are removed. The secondary dialog is moved to the
 * side still running, or the paired process is cancelled.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using Nito.AsyncEx;
using ProFit.Application.FittingLogicCore.LongRunningProcess.DeviceUpdate.FirmwareUpdate;
using ProFit.Application.FittingLogicCore.LongRunningProcessRunner;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using Shared.Framework.MVVM;

namespace ProFit.Application.FittingLogicCore.LongRunningProcess;

public class DeviceUpdateRunner : LongRunningProcessRunnerBase
{
    private readonly IDeviceUpdateFactory _deviceUpdateFactory;
    private readonly IReadOnlyPair<IFittingInstrument> _fittingInstruments;
    /// <summary>
    /// Per-side events that the initial dialog's Closed handler sets. WaitForFirstUserResponseAsync
    /// replaces the event for a side on each prompt.
    /// </summary>
    private readonly IPair<AsyncAutoResetEvent> _initialMessageClosedEvents;
    /// <summary>
    /// Per-side events that the secondary dialog's Closed handler sets.
    /// WaitForSecondUserResponseAsync replaces the event for a side on each prompt.
    /// </summary>
    private readonly IPair<AsyncAutoResetEvent> _secondaryMessageClosedEvents;
    private readonly IBasicLog _logger;
    private ISideAwareMessageHandler _deviceDisconnectedInitialMessageHandler;
    /// <summary>
    /// Reassigned by UpdateSecondaryDialogSide, so the Closed subscription must move with it.
    /// </summary>
    private ISideAwareMessageHandler _deviceDisconnectedSecondaryMessageHandler;

    public DeviceUpdateRunner(
        IReadOnlyPair<IFittingInstrument> fittingInstruments,
        IDeviceUpdateFactory monauralDeviceUpdateFactory)
    {
        _fittingInstruments = (IReadOnlyPair<IFittingInstrument>)fittingInstruments.ThrowIfNullOrEmpty(nameof(fittingInstruments));
        _deviceUpdateFactory = monauralDeviceUpdateFactory.ThrowIfNull(nameof(monauralDeviceUpdateFactory));
        _initialMessageClosedEvents = new Pair<AsyncAutoResetEvent>();
        _secondaryMessageClosedEvents = new Pair<AsyncAutoResetEvent>();
        _logger = BasicLogManager.GetLogger(monauralDeviceUpdateFactory.LoggingCategory);
    }

    /// <summary>
    /// Sides whose process is a MonauralFirmwareUpdate with HasStuckBit set. Any other process type
    /// counts as false.
    /// </summary>
    public FittingSide SidesWithStuckBit => InternalProcesses.GetTrueSide(x => x is MonauralFirmwareUpdate { HasStuckBit: true });

    protected override void SetupSidesToRun(FittingSide side)
    {
        _logger.Debug($"{nameof(DeviceUpdateRunner)} setting up an update for the {side} side.");

        // Both dialog handlers are created for the whole requested side, which may be binaural,
        // while processes are created per single side below.
        _deviceDisconnectedInitialMessageHandler = _deviceUpdateFactory.CreateInitialDisconnectedMessageHandler(side);
        // ReSharper disable once PossibleNullReferenceException
        _deviceDisconnectedInitialMessageHandler.Closed += DeviceDisconnectedInitialMessageHandler_Closed;

        _deviceDisconnectedSecondaryMessageHandler = _deviceUpdateFactory.CreateSecondaryDisconnectedMessageHandler(side);
        _deviceDisconnectedSecondaryMessageHandler.Closed += DeviceDisconnectedSecondaryMessageHandler_Closed;

        foreach (var singleSide in side.GetSingleDormerex2SideIterator())
        {
            // The plan carries this runner's two wait callbacks, so the process asks the runner to
            // prompt the user when it needs a reconnect.
            var reconnectionPlan = new DeviceUpdateReconnectionPlan(singleSide, WaitForFirstUserResponseAsync, WaitForSecondUserResponseAsync);
            _fittingInstruments[singleSide].InstrumentConnectionStatusChanged += FittingInstrument_InstrumentConnectionStatusChanged;
            _fittingInstruments[singleSide].CommServices.GetSideInterface<ISideConnectionStatusServices>(singleSide).FittingConnectionStatusChanged +=
                DeviceUpdateRunner_FittingConnectionStatusChanged;
            InternalProcesses[singleSide] = _deviceUpdateFactory.CreateMonauralLongRunningProcess(_fittingInstruments[singleSide], reconnectionPlan);
        }

        // Only when both sides are synchronized processes is each one made to listen to the
        // other's status. A mixed or single-side setup is left unlinked.
        if (InternalProcesses.Left is IMonauralSynchronizedDFU leftDFU && InternalProcesses.Right is IMonauralSynchronizedDFU rightDFU)
        {
            leftDFU.ListenToOtherSideStatusUpdates(rightDFU);
            rightDFU.ListenToOtherSideStatusUpdates(leftDFU);
        }

        _logger.Debug($"{nameof(DeviceUpdateRunner)} competed setup for side {side}");
    }

    protected override async void MonauralProcess_StatusChanged(
        object sender,
        LongRunningProcessState e)
    {
        base.MonauralProcess_StatusChanged(sender, e);

        if (e.HasFinished())
        {
            // Maps the finished process back to its side by reference equality against the pair.
            var side = InternalProcesses.GetTrueSide(x => x.Equals(sender)).ToSide();

            _fittingInstruments[side].InstrumentConnectionStatusChanged -= FittingInstrument_InstrumentConnectionStatusChanged;
            _fittingInstruments[side].CommServices.GetSideInterface<ISideConnectionStatusServices>(side).FittingConnectionStatusChanged -= DeviceUpdateRunner_FittingConnectionStatusChanged;
            // Sides still running after this one finished. Exactly one single side means the
            // partner is still going, and None means nothing is left.
            var fittingSide = InternalProcesses.GetTrueSide(x => x.Status.InProgress());
            if (fittingSide.IsSingleSide())
            {
                // A failed synchronized side cancels its partner, marked as cancelled by the
                // binaural pair. Otherwise the partner keeps running and the secondary dialog is
                // re-targeted to it.
                if (InternalProcesses[side] is IMonauralSynchronizedDFU && e == LongRunningProcessState.Failed)
                {
                    await InternalProcesses[fittingSide.ToSide()].CancelAsync(CancellationReason.CancelledByBinauralPair).ConfigureAwait(false);
                }
                else
                {
                    UpdateSecondaryDialogSide(fittingSide.ToSide());
                }
            }
            else if (fittingSide == FittingSide.None)
            {
                // The dialog hooks are removed only once no side is in progress, since a running
                // side may still prompt.
                _deviceDisconnectedInitialMessageHandler.Closed -= DeviceDisconnectedInitialMessageHandler_Closed;
                _deviceDisconnectedSecondaryMessageHandler.Closed -= DeviceDisconnectedSecondaryMessageHandler_Closed;
            }
        }
    }

    /// <summary>
    /// Progress is the slowest of the sides that are running or completed, and negative values are
    /// ignored. For example, left 40 and right 70 gives 40. With no such side, or no non-negative
    /// value, the result is 0.
    /// </summary>
    protected override int CalculateProgress(IReadOnlyPair<int> sideValues)
    {
        var fittingSide = Status.GetTrueSide(x => x.InProgress() || x == LongRunningProcessState.CompletedSuccessfully);

        if (fittingSide == FittingSide.None)
        {
            return 0;
        }

        var progressValues = sideValues.ViewFrom(fittingSide).Where(x => x >= 0);

        return !progressValues.Any() ? 0 : progressValues.Min();
    }

    /// <summary>
    /// Negative states are dropped, and the lowest remaining enum value becomes the overall status.
    /// If none are left, the result is NotStarted.
    /// </summary>
    protected override LongRunningProcessState CalculateStatus(IReadOnlyPair<LongRunningProcessState> sideValues)
    {
        var values = sideValues.Where(x => (int)x >= 0);

        return !values.Any() ? LongRunningProcessState.NotStarted : values.Min();
    }

    private async void DeviceUpdateRunner_FittingConnectionStatusChanged(object sender, FittingConnectionStatusEventArgs e)
    {
        // A Silent connection on any subscribed side cancels every activated side.
        if (e.NewStatus == FittingConnectionStatus.Silent)
        {
            await CancelAsync(ActivatedSides).ConfigureAwait(false);
        }
    }

    private async void FittingInstrument_InstrumentConnectionStatusChanged(object sender, InstrumentConnectionStatusEventArgs e)
    {
        var fi = sender as IFittingInstrument;

        _logger.Debug($"{nameof(DeviceUpdateRunner)} The connection state for side {fi.Side} has changed to {e.NewStatus}");
        var deviceManager = fi.CommServices.CommunicationsManager.GetDeviceModel(fi.Side)
            .GetDeviceModelComponent<IReconnectionPlanManager>();

        // Reconnects run by the reconnection plan manager itself are ignored, so they don't pause
        // or resume the update.
        if (deviceManager.IsPerformingSilentReconnect)
        {
            _logger.Debug($"This is due to managed reconnect so no action will be taken.");
            return;
        }

        var otherSide = fi.Side.OtherSide();

        // Losing the connection on one side pauses both, so the two sides don't drift apart. The
        // other side may have no process, and then a completed task stands in for it.
        if (e.NewStatus != InstrumentConnectionStatus.Connected)
        {
            var thisTask = InternalProcesses[fi.Side].PauseAsync();
            var otherTask = InternalProcesses[otherSide]?.PauseAsync() ?? Task.CompletedTask;
            await Task.WhenAll(thisTask, otherTask);

            _logger.Debug($"{nameof(DeviceUpdateRunner)} has paused the update for side {fi.Side} and any other running sides.");
        }
        else if (InternalProcesses[fi.Side].Status == LongRunningProcessState.Paused && _fittingInstruments[fi.Side].CanCommunicateWithLiveInstrument)
        {
            if (InternalProcesses[otherSide]?.Status == LongRunningProcessState.Paused)
            {
                // If the other side is paused but can't communicate yet, nothing happens here.
                // Both sides resume later, when the other side's own Connected event arrives.
                if (_fittingInstruments[otherSide].CanCommunicateWithLiveInstrument)
                {
                    var thisSideResume = InternalProcesses[fi.Side].ResumeAsync();
                    var otherSideResume = InternalProcesses[otherSide].ResumeAsync();

                    await Task.WhenAll(thisSideResume, otherSideResume);
                    // If one resume fails and that side is still paused, the side that did resume
                    // is paused again, so the pair stays paused together.
                    if (!thisSideResume.Result || !otherSideResume.Result)
                    {
                        if ((!thisSideResume.Result) && InternalProcesses[fi.Side].Status == LongRunningProcessState.Paused)
                        {
                            _logger.Debug($"{nameof(DeviceUpdateRunner)} has failed to resume the update for side {fi.Side} and will pause the other side.");
                            await InternalProcesses[otherSide].PauseAsync();
                        }
                        else if (InternalProcesses[otherSide].Status == LongRunningProcessState.Paused)
                        {
                            _logger.Debug($"{nameof(DeviceUpdateRunner)} has failed to resume the update for side {otherSide} and will pause the other side.");
                            await InternalProcesses[fi.Side].PauseAsync();
                        }
                    }
                    else
                    {
                        _logger.Debug($"{nameof(DeviceUpdateRunner)} has resumed the update for side {fi.Side} and any other paused sides.");
                    }
                }
            }
            else
            {
                // The other side is not paused or has no process, so only this side resumes.
                await InternalProcesses[fi.Side].ResumeAsync();
                _logger.Debug($"{nameof(DeviceUpdateRunner)} has resumed the update for side {fi.Side}.");
            }
        }
    }

    /// <summary>
    /// Shows the initial dialog for one side and waits until it closes. Returns false only if
    /// cancellation was already requested once the dialog was shown. A cancellation during the wait
    /// removes the dialog for this side and still returns true.
    /// </summary>
    private async Task<bool> WaitForFirstUserResponseAsync(PRINOZO.Common.ComponentFramework.Data.Side side, CancellationToken token)
    {
        _logger.Debug($"{nameof(DeviceUpdateRunner)} prompting the user to reconnect the hearing aid for side {side} for the first time.");

        // ReSharper disable once PossibleNullReferenceException
        try
        {
            // A fresh non-signalled event is created before the dialog is shown, so the Closed
            // handler releases this wait and not an earlier one.
            _initialMessageClosedEvents[side] = new AsyncAutoResetEvent(false);
            _deviceDisconnectedInitialMessageHandler.ShowMessage(side.ToFittingSide());
            if (token.IsCancellationRequested)
            {
                return false;
            }

            await _initialMessageClosedEvents[side].WaitAsync(token);
        }
        catch (OperationCanceledException)
        {
            _deviceDisconnectedInitialMessageHandler.CancelMessageForSide(side.ToFittingSide());
        }

        return true;
    }

    private void DeviceDisconnectedInitialMessageHandler_Closed(object sender, (FittingSide Side, DialogResult Result) e)
    {
        // A binaural dialog closing sets the events of both single sides, which releases both
        // pending waits.
        e.Side.GetSingleDormerex2SideIterator().ForEach(singleSide => _initialMessageClosedEvents[singleSide].Set());
    }

    /// <summary>
    /// Swaps the secondary handler for one bound to the given side. The Closed handler is detached
    /// first, so the old handler no longer signals the events.
    /// </summary>
    private void UpdateSecondaryDialogSide(PRINOZO.Common.ComponentFramework.Data.Side newDialogSide)
    {
        _deviceDisconnectedSecondaryMessageHandler.Closed -= DeviceDisconnectedSecondaryMessageHandler_Closed;
        _deviceDisconnectedSecondaryMessageHandler = _deviceUpdateFactory.CreateSecondaryDisconnectedMessageHandler(newDialogSide.ToFittingSide());
        _deviceDisconnectedSecondaryMessageHandler.Closed += DeviceDisconnectedSecondaryMessageHandler_Closed;
    }

    /// <summary>
    /// Shows the secondary dialog and acts on the answer. It returns false on every path.
    /// </summary>
    private async Task<bool> WaitForSecondUserResponseAsync(PRINOZO.Common.ComponentFramework.Data.Side side, CancellationToken token)
    {
        _logger.Debug($"{nameof(DeviceUpdateRunner)} prompting the user to reconnect the hearing aid for side {side} for the second time.");

        // ReSharper disable once PossibleNullReferenceException
        try
        {
            _secondaryMessageClosedEvents[side] = new AsyncAutoResetEvent(false);
            _deviceDisconnectedSecondaryMessageHandler.ShowMessage(side.ToFittingSide());
            if (token.IsCancellationRequested)
            {
                _logger.Debug($"Leaving {nameof(DeviceUpdateRunner)}.{nameof(WaitForSecondUserResponseAsync)} for side {side} due to cancellation token");
                return false;
            }

            await _secondaryMessageClosedEvents[side].WaitAsync(token);

            // LastResult.Side tells whether the answered dialog covered both sides. That decides
            // the cancellation reason given to the other side.
            var result = _deviceDisconnectedSecondaryMessageHandler.LastResult;

            // A No answer cancels both sides. This side is marked as cancelled due to error, and
            // the other side is marked as cancelled by the pair or by the user.
            if (_deviceDisconnectedSecondaryMessageHandler.LastResult.Result == DialogResult.No)
            {
                _logger.Debug($"{nameof(DeviceUpdateRunner)} The device update for the side {side} has been cancelled. This will also cancel the other side.");
                var cancellationReason = result.Side == FittingSide.Binaural ? CancellationReason.CancelledByBinauralPair : CancellationReason.CancelledByUser;
                InternalProcesses[side.OtherSide()]?.CancelAsync(cancellationReason);
                InternalProcesses[side].CancelAsync(CancellationReason.CancelledDueToError);
            }
            else
            {
                _logger.Debug($"{nameof(DeviceUpdateRunner)} The device update for the side {side} has been cancelled. The other side will resume if connected.");
                // Any other answer gives up only this side. The dialog moves to the other side,
                // and that side resumes if it is paused and can communicate.
                var otherSide = side.OtherSide();
                UpdateSecondaryDialogSide(otherSide);
                if (InternalProcesses[otherSide]?.Status == LongRunningProcessState.Paused
                    && _fittingInstruments[otherSide].CanCommunicateWithLiveInstrument)
                {
                    InternalProcesses[otherSide]?.ResumeAsync();
                }

                await InternalProcesses[side].CancelAsync(CancellationReason.CancelledByUser);
                // After cancelling, this side is forced into permanent live-disconnected mode.
                _fittingInstruments[side].CommServices.CommunicationsManager.ForcePermanentLiveDisconnectedModeAsync(side);
            }
        }
        catch (OperationCanceledException)
        {
            _deviceDisconnectedSecondaryMessageHandler.CancelMessageForSide(side.ToFittingSide());
        }

        return false;
    }

    private void DeviceDisconnectedSecondaryMessageHandler_Closed(object sender, (FittingSide Side, DialogResult Result) e)
    {
        // Same per-side fan-out as the initial handler, here releasing the secondary waits.
        e.Side.GetSingleDormerex2SideIterator().ForEach(singleSide => _secondaryMessageClosedEvents[singleSide].Set());
    }
}
