/*
 * Runs a per-side streaming demo on live hearing instruments. BindToInstrument records each side's
 * instrument, event provider and a fresh SideDemoState. EnterDemoModeAsync then queues device
 * tasks that switch the scatternet to mobile, start the demo and snapshot the volumes, and only
 * after that subscribes to streaming-control notifications. Those notifications update each side's
 * stream type and raise StatusChanged, while an optional timer resends a broadcast start command
 * as long as a side reports STOP. Muting and unmuting swap volumes between the saved snapshots,
 * and leaving demo mode or a connection change restores the saved volumes and preset and resets
 * the side.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.Connection.Gatt;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.Fitting.Services.LEAudioDevice;
using PRINOZO.VirtualFitting.Features;
using PRINOZO.VirtualFitting.Features.Accessories.LEAudio;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.Streaming;
using Nito.AsyncEx;
using ProFit.DataTracking;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.TasksAndTaskRunner;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;

namespace ProFit.Application.FittingLogicCore.Managers;

/// <summary>
/// Sides are handled independently through Pair containers indexed by Side. A side has a
/// SideDemoState only when BindToInstrument found demo support for it, and a side whose state is
/// null is ignored by the connection handler and reported as STOP in status updates.
/// </summary>
public class AudioStreamingDemoManager
{
    private readonly ICommunicationsTaskRunner _taskRunner;
    private readonly IPair<SideDemoState> _demoState;
    private readonly IPair<IFittingInstrument> _fittingInstruments;
    private readonly IPair<IEventNotificationEventProvider> _eventProviders;
    /// <summary>
    /// Holds the disposable returned by the caller's navigation-blocking delegate. At most one is
    /// held at a time, and disposing it ends the block.
    /// </summary>
    private IDisposable _blockingContext;
    /// <summary>
    /// Serves as both the first delay and the period of the broadcast resend timer, and is also the
    /// value handed to ParameterWriteMonitor when the equalizer is reset.
    /// </summary>
    private const int StartStreamingTimerIntervalInMs = 3000;
    /// <summary>
    /// Guards every read and write of _demoState entries. The async paths take it only around state
    /// access and release it before awaiting device tasks. AsyncLock is not reentrant, so code that
    /// holds it must not call the locking properties such as IsInDemoMode.
    /// </summary>
    private readonly AsyncLock _demoStateAsyncLock = new();
    private readonly IBasicLog _log = BasicLogManager.GetLogger(typeof(AudioStreamingDemoManager));
    /// <summary>
    /// Holds one optional timer per side, where null means no resend timer is running. A timer is
    /// created only when the demo was started with the start-stream command flag.
    /// </summary>
    private readonly Pair<Timer> _startStreamingTimers = new();
    /// <summary>
    /// A separate plain lock for _blockingContext, so that navigation blocking never waits on the
    /// demo-state AsyncLock.
    /// </summary>
    private readonly object _blockingContextLock = new();

    public AudioStreamingDemoManager(ICommunicationsTaskRunner taskRunner)
    {
        _taskRunner = taskRunner;
        _demoState = new Pair<SideDemoState>();
        _fittingInstruments = new Pair<IFittingInstrument>();
        _eventProviders = new Pair<IEventNotificationEventProvider>();
    }

    /// <summary>
    /// Stops only the resend timers. Demo state, event subscriptions and bindings are left
    /// untouched.
    /// </summary>
    public void SetInactive()
    {
        // Visits each single side contained in the timers' supported side and converts the
        // FittingSide value to a Side index.
        foreach (var side in FittingSideExtensions.GetSingleSideIterator(_startStreamingTimers.SupportedSide))
        {
            _startStreamingTimers[SideConversions.ToSide(side)]?.Dispose();
            _startStreamingTimers[SideConversions.ToSide(side)] = null;
        }
    }

    /// <summary>
    /// Replaces any existing block. The previous context is disposed before the delegate creates
    /// the new one, so only one block is active at a time.
    /// </summary>
    public void BlockNavigation(Func<IDisposable> blockNavigation)
    {
        lock (_blockingContextLock)
        {
            _blockingContext?.Dispose();
            _blockingContext = blockNavigation();
        }

        _log.Debug($"UI blocking: {_blockingContext}");
    }

    /// <summary>
    /// Does nothing when no block is held. The message is logged only when a context is actually
    /// released, and the field is cleared so that a repeated call is a no-op.
    /// </summary>
    public void UnblockNavigation(string contextMessage)
    {
        lock (_blockingContextLock)
        {
            if (_blockingContext is not null)
            {
                _log.Debug(contextMessage);
                _blockingContext.Dispose();
                _blockingContext = null;
            }
        }
    }

    public FittingSide SupportedSide => _demoState.SupportedSide;

    /// <summary>
    /// The instrument is stored even when demo mode is unsupported. The connection handler, the
    /// event provider and the SideDemoState are set only for a live instrument that has a streaming
    /// feature, and only when a task runner exists.
    /// </summary>
    public void BindToInstrument(IFittingInstrument fittingInstrument)
    {
        fittingInstrument.ThrowIfNull(nameof(fittingInstrument));

        var side = fittingInstrument.Side;
        _fittingInstruments[side] = fittingInstrument;
        var deviceModel = fittingInstrument.CommServices.CommunicationsManager.GetDeviceModel(side);
        var streamingFeature = fittingInstrument.VirtualHearingAid?.GetComponent<IStreamingFeature>();
        // Example: a live instrument whose virtual hearing aid has no IStreamingFeature yields
        // false. That side then gets no SideDemoState, so SupportsDemoMode and the handlers ignore
        // it.
        var supportsDemoMode = _taskRunner is not null && streamingFeature is not null &&
                               fittingInstrument.Source == FittingInstrumentSource.Live;

        if (supportsDemoMode)
        {
            fittingInstrument.InstrumentConnectionStatusChanged += FittingInstrument_InstrumentConnectionStatusChanged!;

            // The provider is only stored here. The streaming-control handlers are attached later
            // in EnterDemoModeSingleSideAsync, once the device has accepted the demo start.
            _eventProviders[side] = deviceModel.EventNotificationEventProvider;

            using (_demoStateAsyncLock.Lock())
            {
                _demoState[side] = new SideDemoState();
            }
        }
    }

    public void UnbindFromInstruments()
    {
        foreach (var side in FittingSideExtensions.GetSingleSideIterator(_demoState.SupportedSide))
        {
            UnbindFromSingleSide(SideConversions.ToSide(side));
        }
    }

    /// <summary>
    /// Tears down in order: timer, notification subscriptions, connection handler, then demo state.
    /// Each step checks for null, so a side that was bound without demo support, and therefore has
    /// no event provider, still unbinds without error.
    /// </summary>
    private void UnbindFromSingleSide(Side side)
    {
        if (_startStreamingTimers[side] is not null)
        {
            _startStreamingTimers[side].Dispose();
            _startStreamingTimers[side] = null;
        }

        if (_eventProviders[side] is not null)
        {
            _eventProviders[side].StreamingControlStateChanged -= OnStreamingControlStateChanged;
            _eventProviders[side].StreamingControlStateV1bChanged -= OnStreamingControlStateV1bChanged;
            _eventProviders[side].Streaming2ControlStateChanged -= OnStreaming2ControlStateChanged;
            _eventProviders[side] = null;
        }

        if (_fittingInstruments[side] is not null)
        {
            _fittingInstruments[side].InstrumentConnectionStatusChanged -=
                FittingInstrument_InstrumentConnectionStatusChanged!;
            _fittingInstruments[side] = null!;
        }

        // Nulling the entry makes the connection handler and FireStatusChanged treat this side as
        // absent.
        using (_demoStateAsyncLock.Lock())
        {
            _demoState[side] = null;
        }
    }

    /// <summary>
    /// Holds four byte volume levels read from the device: the microphone and three stream paths.
    /// </summary>
    private struct VolumeState
    {
        public byte MicVolume { get; set; }
        public byte AshaStreamVolume { get; set; }
        public byte LeaStreamVolume { get; set; }
        public byte LeAudioStreamVolume { get; set; }
    }

    /// <summary>
    /// Per-side mutable record. StreamType is updated from device notifications. The two nullable
    /// snapshots hold the volumes captured on demo entry (not streaming) and just before muting
    /// (streaming).
    /// </summary>
    private class SideDemoState
    {
        public int PresetIndex { get; set; }
        public bool IsInDemoMode { get; set; }
        public StreamTypesV2 StreamType { get; set; }
        public bool IsMuted { get; set; }
        public VolumeState? VolumeStateWhenStreaming { get; set; }
        public VolumeState? VolumeStateWhenNotStreaming { get; set; }

        /// <summary>
        /// Returns the side to its not-in-demo defaults. The object itself is kept, so the side
        /// stays bound.
        /// </summary>
        public void Reset()
        {
            PresetIndex = 0;
            IsInDemoMode = false;
            StreamType = StreamTypesV2.STOP;
            IsMuted = false;
            VolumeStateWhenNotStreaming = null;
            VolumeStateWhenStreaming = null;
        }
    }

    /// <summary>
    /// Because this event handler returns void, the instrument raising the event does not wait for
    /// the other side to leave demo mode.
    /// </summary>
    private async void FittingInstrument_InstrumentConnectionStatusChanged(object sender,
        InstrumentConnectionStatusEventArgs e)
    {
        var changedSide = (sender as IFittingInstrument)!.Side;

        SideDemoState demoState;
        // The lock is held only for the lookup. An unbound side, whose state is null, ends the
        // handler without raising StatusChanged.
        using (var cancelDemoState = _demoStateAsyncLock.Lock())
        {
            demoState = _demoState[changedSide];
            if (demoState is null)
            {
                return;
            }
        }

        // Any connection status change, not only a disconnect, drops this side out of demo mode
        // locally without sending device commands, since the event arguments are not inspected.
        demoState.Reset();

        _startStreamingTimers[changedSide]?.Dispose();
        _startStreamingTimers[changedSide] = null;

        // The provider reference is kept here, unlike in UnbindFromSingleSide, so a later
        // EnterDemoModeSingleSideAsync can subscribe again.
        if (_eventProviders[changedSide] is not null)
        {
            _eventProviders[changedSide].StreamingControlStateChanged -= OnStreamingControlStateChanged;
            _eventProviders[changedSide].StreamingControlStateV1bChanged -= OnStreamingControlStateV1bChanged;
            _eventProviders[changedSide].Streaming2ControlStateChanged -= OnStreaming2ControlStateChanged;
        }

        try
        {
            SideDemoState unchangedSideDemoState;
            using (_demoStateAsyncLock.Lock())
            {
                unchangedSideDemoState = _demoState[changedSide.OtherSide()];
            }

            // Demo mode is treated as a pair. When one side's connection changes, the other side
            // is also taken out of demo mode on the device, which restores its saved volumes and
            // preset.
            if (unchangedSideDemoState?.IsInDemoMode == true)
            {
                await LeaveDemoModeSingleSideAsync(changedSide.OtherSide()).ConfigureAwait(false);
            }
        }
        finally
        {
            // Raised whether or not the other side's exit succeeded, so listeners see this side's
            // reset state.
            FireStatusChanged();
        }
    }

    /// <summary>
    /// True when any side's state has IsInDemoMode set. The SupportedSide check short-circuits
    /// before Any is evaluated when the pair reports no side.
    /// </summary>
    public bool IsInDemoMode
    {
        get
        {
            using (_demoStateAsyncLock.Lock())
            {
                return _demoState.SupportedSide != FittingSide.None && _demoState.Any(s => s.IsInDemoMode);
            }
        }
    }

    /// <summary>
    /// Requires at least one side with demo state, and every instrument in the supported side must
    /// be live-connected and not patient-BLE-blocked. A missing blocking adjustment counts as not
    /// blocked, because the null-conditional yields null, and null is not true.
    /// </summary>
    public bool SupportsDemoMode
    {
        get
        {
            using (_demoStateAsyncLock.Lock())
            {
                return _demoState.Any(s => s is not null) &&
                       _fittingInstruments.ViewFrom(_demoState.SupportedSide).All(fi =>
                           fi.CanCommunicateWithLiveInstrument &&
                           fi.VirtualHearingAid.GetComponent<IFittingConfigurationFeature>().IsPatientBleBlocked?
                               .Position is not true);
            }
        }
    }

    /// <summary>
    /// Raised after demo entry, demo exit, mute changes, connection changes and stream-type
    /// changes. Handlers may run on any thread, since the awaits before it use
    /// ConfigureAwait(false).
    /// </summary>
    public event EventHandler<AudioStreamingStatus> StatusChanged;

    /// <summary>
    /// Returns at once when any side is already in demo mode. Otherwise live sides are entered in
    /// parallel, and a side whose steps fail simply stays out of demo mode without throwing.
    /// </summary>
    public async Task EnterDemoModeAsync()
    {
        if (IsInDemoMode)
        {
            return;
        }

        if (!SupportsDemoMode)
        {
            throw new InvalidOperationException("Streaming demo mode is not supported for this fitting.");
        }

        try
        {
            // The tracking call runs before any device work, so it records the attempt even if
            // entry then fails.
            TrackData.TrackAudioStreamingDemoState(true);

            List<Task> tasks = new();
            foreach (var fittingInstrument in _fittingInstruments.ViewFrom(_demoState.SupportedSide))
            {
                if (fittingInstrument.CanCommunicateWithLiveInstrument)
                {
                    tasks.Add(EnterDemoModeSingleSideAsync(fittingInstrument.Side));
                }
            }

            await Task.WhenAll(tasks).ConfigureAwait(false);
        }
        finally
        {
            // Success is judged afterwards. Example: if left succeeds and right fails,
            // IsInDemoMode is true, StatusChanged fires and right is left as is. If no side
            // succeeded, each live side is sent the exit sequence; those exit tasks are started
            // but not awaited, and no StatusChanged is raised on this path.
            if (IsInDemoMode)
            {
                FireStatusChanged();
            }
            else
            {
                foreach (var fittingInstrument in _fittingInstruments.ViewFrom(_demoState.SupportedSide))
                {
                    if (fittingInstrument.CanCommunicateWithLiveInstrument)
                    {
                        LeaveDemoModeSingleSideAsync(fittingInstrument.Side);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Per side: optionally reset the streaming equalizer, set the scatternet to mobile, start the
    /// demo, optionally start the resend timer, subscribe to notifications, then record the preset
    /// and volumes. A failed step returns early without marking the side; a failed switch to mobile
    /// also skips logging.
    /// </summary>
    private async Task EnterDemoModeSingleSideAsync(Side singleSide)
    {
        var fittingInstrument = _fittingInstruments[singleSide];
        var streamingFeature = fittingInstrument.VirtualHearingAid.GetComponent<IStreamingFeature>();

        // The demo is not started while a non-default streaming equalizer gain is in use. The gain
        // is reset first, and the side is skipped if that write does not complete.
        if (streamingFeature.IsGlobalStreamingEqualizerGainInUse)
        {
            if (!await ResetStreamingEqualizerAsync(singleSide).ConfigureAwait(false))
            {
                _log.Debug(
                    "An attempt to reset the streaming equalizer gain before entering streaming demo mode was unsuccessful.");
                return;
            }
        }

        var taskSetToMobile = new TaskSetScatternetState(singleSide, ScatternetState.MOBILE);

        if (await _taskRunner.ExecuteTaskAsync(taskSetToMobile).ConfigureAwait(false))
        {
            var leAudioDeviceService = fittingInstrument.MarketedHearingAidController.HearingAidController
                .GetComponent<ILEAudioDeviceService>();
            var feature = fittingInstrument.MarketedHearingAidController.HearingAidController
                .GetComponent<IAccessoriesLEAudioFeature>();
            // Because && binds tighter than ||, this is true when there is no auto start/stop
            // adjustment, or when auto start is off and the specific broadcast device is listed.
            // Example: AutoStartOff with no such device gives false, so there is no start-command
            // flag and no timer.
            var needToSendStartStreamCommand = feature.BroadcastAutoStartStopAdjustment is null ||
                                               feature.BroadcastAutoStartStopAdjustment.Position ==
                                                   BroadcastAutoStartStopPosition.AutoStartOff &&
                                               leAudioDeviceService.BroadcastDevices.Any(d =>
                                                   d.DeviceIdentifier == BroadcastDeviceIdentifier.ZenrovioTVStreamer);
            
            var taskStartStreamingMode = new TaskStartStreamingDemoMode(singleSide, needToSendStartStreamCommand);
            if (!await _taskRunner.ExecuteTaskAsync(taskStartStreamingMode).ConfigureAwait(false))
            {
                _log.Debug("An attempt to start streaming demo mode was unsuccessful.");
                return;
            }

            // The timer fires first after 3000 ms and then every 3000 ms, with the boxed side
            // passed as its state.
            if (needToSendStartStreamCommand)
            {
                _startStreamingTimers[singleSide] = new Timer(OnStartStreamingTimerInterval, singleSide,
                    StartStreamingTimerIntervalInMs, StartStreamingTimerIntervalInMs);
            }

            var deviceModel = fittingInstrument.CommServices.CommunicationsManager.GetDeviceModel(singleSide);
            _eventProviders[singleSide].StreamingControlStateChanged += OnStreamingControlStateChanged;
            _eventProviders[singleSide].StreamingControlStateV1bChanged += OnStreamingControlStateV1bChanged;
            _eventProviders[singleSide].Streaming2ControlStateChanged += OnStreaming2ControlStateChanged;

            using (_demoStateAsyncLock.Lock())
            {
                // The active preset is saved so that TaskStopStreamingDemoMode can restore it on
                // exit.
                _demoState[singleSide].PresetIndex = deviceModel.LastKnownProtocolCommandStateProvider.ActivePresetIndex;
                _demoState[singleSide].IsInDemoMode = true;
                // The task's Result is a four-item tuple of volumes read while starting the demo.
                // It becomes the not-streaming snapshot, which muting and the exit path rely on.
                _demoState[singleSide].VolumeStateWhenNotStreaming = new VolumeState
                {
                    MicVolume = taskStartStreamingMode.Result.Item1,
                    AshaStreamVolume = taskStartStreamingMode.Result.Item2,
                    LeaStreamVolume = taskStartStreamingMode.Result.Item3,
                    LeAudioStreamVolume = taskStartStreamingMode.Result.Item4
                };
            }
        }
    }

    /// <summary>
    /// Returns false when the monitor's wait reports that the parameter write did not complete.
    /// </summary>
    private async Task<bool> ResetStreamingEqualizerAsync(Side singleSide)
    {
        var streamingFeature = _fittingInstruments[singleSide].VirtualHearingAid.GetComponent<IStreamingFeature>();
        ParameterIdentifier streamingGainParameter = new("StreamingGeneral", "StreamingEqualizerGains");

        // The monitor is created before the reset call so that the write triggered by
        // ResetStreamingEqualizerGain is observed. It is given the same 3000 ms value as the
        // timer.
        using (var parameterWriteMonitor =
               new ParameterWriteMonitor(streamingGainParameter, StartStreamingTimerIntervalInMs))
        {
            streamingFeature.ResetStreamingEqualizerGain();

            if (!await parameterWriteMonitor.WaitForCompletionAsync().ConfigureAwait(false))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Runs on a timer thread. While the side is live and its stream type is still STOP, it queues
    /// another broadcast start command, so it repeats every 3 s until a notification reports some
    /// other stream type or the timer is disposed.
    /// </summary>
    private void OnStartStreamingTimerInterval(object state)
    {
        using (_demoStateAsyncLock.Lock())
        {
            var side = (Side)state;
            try
            {
                var fi = _fittingInstruments[side];
                if (fi.CanCommunicateWithLiveInstrument && _demoState[fi.Side].StreamType == StreamTypesV2.STOP)
                {
                    _taskRunner.ExecuteTask(new TaskSendStartBroadcastCommand(fi.Side));
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged at info level and swallowed, so none escape onto the timer
                // thread.
                _log.Info($"Error sending command to start streaming on {side}", e);
            }
        }
    }

    /// <summary>
    /// STOP, and any value other than these three, counts as not streaming.
    /// </summary>
    private static bool IsValidStreamingType(StreamTypesV2 streamType)
    {
        return streamType is StreamTypesV2.ASHA_AUDIO or StreamTypesV2.LE_AUDIO or StreamTypesV2.LEA_AUDIO;
    }

    private void OnStreaming2ControlStateChanged(object sender, IUiStreaming2ControlStateChangedV1Notification e)
    {
        // The side is found by comparing references: any sender other than the left provider is
        // treated as the right side.
        UpdateStreamingDemoState(_eventProviders.Left == sender ? Side.Left : Side.Right, e.StreamType);
    }

    private void OnStreamingControlStateV1bChanged(object sender,
        IUiStreamingControlStateChangedV1bStreamingControlDeviceListNotification e)
    {
        UpdateStreamingDemoState(_eventProviders.Left == sender ? Side.Left : Side.Right, e.StreamType);
    }

    private void OnStreamingControlStateChanged(object sender, IUiStreamingControlStateChangedV1aNotification e)
    {
        UpdateStreamingDemoState(_eventProviders.Left == sender ? Side.Left : Side.Right, e.StreamType);
    }

    /// <summary>
    /// Only a real change of stream type raises StatusChanged. The event fires after the lock is
    /// released, because FireStatusChanged takes the same non-reentrant lock.
    /// </summary>
    private void UpdateStreamingDemoState(Side side, StreamTypesV2 streamType)
    {
        bool changed;
        using (_demoStateAsyncLock.Lock())
        {
            var prevStreamType = _demoState[side].StreamType;
            _demoState[side].StreamType = streamType;

            changed = prevStreamType != streamType;
        }

        if (changed)
        {
            FireStatusChanged();
        }
    }

    /// <summary>
    /// Reads both stream types under the lock, reporting a missing side as STOP. It then adds
    /// IsInDemoMode and IsMuted, each of which locks again, so the status is assembled from
    /// separate lock sections.
    /// </summary>
    private void FireStatusChanged()
    {
        StreamTypesV2 leftStreamType, rightStreamType;

        using (_demoStateAsyncLock.Lock())
        {
            leftStreamType = _demoState[Side.Left]?.StreamType ?? StreamTypesV2.STOP;
            rightStreamType = _demoState[Side.Right]?.StreamType ?? StreamTypesV2.STOP;
        }

        StatusChanged?.Invoke(this, new AudioStreamingStatus(IsInDemoMode, leftStreamType, rightStreamType, IsMuted));
    }

    public async Task LeaveDemoModeAsync()
    {
        // Timers are stopped first, even when no side turns out to be in demo mode.
        foreach (var side in FittingSideExtensions.GetSingleSideIterator(_startStreamingTimers.SupportedSide))
        {
            _startStreamingTimers[SideConversions.ToSide(side)]?.Dispose();
            _startStreamingTimers[SideConversions.ToSide(side)] = null;
        }

        using (await _demoStateAsyncLock.LockAsync())
        {
            // Unlike IsInDemoMode, this check tolerates null entries. When no side is in demo
            // mode, the method returns without tracking or raising StatusChanged.
            if (!_demoState.Any(s => (s is not null) && s.IsInDemoMode))
            {
                return;
            }
        }

        TrackData.TrackAudioStreamingDemoState(false);

        List<Task> tasks = new();
        try
        {
            foreach (var fittingInstrument in _fittingInstruments.ViewFrom(_demoState.SupportedSide))
            {
                if (fittingInstrument.CanCommunicateWithLiveInstrument)
                {
                    tasks.Add(LeaveDemoModeSingleSideAsync(fittingInstrument.Side));
                }
            }

            // Both sides exit in parallel, and StatusChanged is raised in finally even if a side
            // throws.
            await Task.WhenAll(tasks).ConfigureAwait(false);
        }
        finally
        {
            FireStatusChanged();
        }
    }

    /// <summary>
    /// Sets the scatternet back to master, then restores the saved volumes and preset. The results
    /// of both tasks are ignored, and the finally block always unsubscribes and resets the side, so
    /// local state leaves demo mode even when the device commands fail.
    /// </summary>
    private async Task LeaveDemoModeSingleSideAsync(Side singleSide)
    {
        var taskSetToMaster = new TaskSetScatternetState(singleSide, ScatternetState.MASTER);
        try
        {
            await _taskRunner.ExecuteTaskAsync(taskSetToMaster).ConfigureAwait(false);

            byte? restoredMicVolume;
            byte? restoredAshaStreamVolume;
            byte? restoredLeaStreamVolume;
            byte? restoredLeAudioStreamVolume;
            int restoredPresetIndex;
            // The snapshot values are null when the side never completed entry, and they are
            // passed to the stop task as null.
            using (await _demoStateAsyncLock.LockAsync())
            {
                restoredMicVolume = _demoState[singleSide].VolumeStateWhenNotStreaming?.MicVolume;
                restoredAshaStreamVolume = _demoState[singleSide].VolumeStateWhenNotStreaming?.AshaStreamVolume;
                restoredLeaStreamVolume = _demoState[singleSide].VolumeStateWhenNotStreaming?.LeaStreamVolume;
                restoredLeAudioStreamVolume = _demoState[singleSide].VolumeStateWhenNotStreaming?.LeAudioStreamVolume;
                restoredPresetIndex = _demoState[singleSide].PresetIndex;
            }

            await _taskRunner.ExecuteTaskAsync(new TaskStopStreamingDemoMode(singleSide, restoredMicVolume,
                restoredAshaStreamVolume, restoredLeaStreamVolume, restoredLeAudioStreamVolume, restoredPresetIndex))
                .ConfigureAwait(false);
        }
        finally
        {
            _eventProviders[singleSide].StreamingControlStateChanged -= OnStreamingControlStateChanged;
            _eventProviders[singleSide].StreamingControlStateV1bChanged -= OnStreamingControlStateV1bChanged;
            _eventProviders[singleSide].Streaming2ControlStateChanged -= OnStreaming2ControlStateChanged;

            using (await _demoStateAsyncLock.LockAsync())
            {
                _demoState[singleSide].Reset();
            }
        }
    }

    public bool IsStreaming
    {
        get
        {
            using (_demoStateAsyncLock.Lock())
            {
                // True when any side reports ASHA, LE audio or LEA audio.
                return _demoState.Any(s => IsValidStreamingType(s.StreamType));
            }
        }
    }

    public bool IsStreamingLeft
    {
        get
        {
            using (_demoStateAsyncLock.Lock())
            {
                // A missing side reads as STOP, which means not streaming.
                return IsValidStreamingType(_demoState[Side.Left]?.StreamType ?? StreamTypesV2.STOP);
            }
        }
    }

    public bool IsStreamingRight
    {
        get
        {
            using (_demoStateAsyncLock.Lock())
            {
                return IsValidStreamingType(_demoState[Side.Right]?.StreamType ?? StreamTypesV2.STOP);
            }
        }
    }

    public bool IsMuted
    {
        get
        {
            using (_demoStateAsyncLock.Lock())
            {
                // True when the mute command succeeded on at least one side.
                return _demoState.Any(s => s.IsMuted);
            }
        }
    }

    /// <summary>
    /// Skips only when in demo mode with nothing streaming; outside demo mode it proceeds. In a
    /// first pass it reads each live side's current streaming volumes into VolumeStateWhenStreaming
    /// so that unmute can restore them, and in a second pass it mutes both sides in parallel.
    /// </summary>
    public async Task MuteStream()
    {
        if (IsInDemoMode && !IsStreaming)
        {
            return;
        }

        TrackData.TrackAudioStreamingDemoMuteState(true);

        try
        {
            foreach (var demoSide in _demoState.SupportedSide.GetDormerex2SingleSideIterator())
            {
                if (_fittingInstruments[demoSide].CanCommunicateWithLiveInstrument)
                {
                    var taskGetPreMuteStreamingState = new TaskGetPreMuteStreamingState(demoSide);
                    // If the read fails, the earlier streaming snapshot, if any, stays in place
                    // for unmute.
                    if (await _taskRunner.ExecuteTaskAsync(taskGetPreMuteStreamingState))
                    {
                        using (await _demoStateAsyncLock.LockAsync())
                        {
                            _demoState[demoSide].VolumeStateWhenStreaming = new VolumeState
                            {
                                MicVolume = taskGetPreMuteStreamingState.Result.Item1,
                                AshaStreamVolume = taskGetPreMuteStreamingState.Result.Item2,
                                LeaStreamVolume = taskGetPreMuteStreamingState.Result.Item3,
                                LeAudioStreamVolume = taskGetPreMuteStreamingState.Result.Item4
                            };
                        }
                    }
                }
            }

            List<Task> muteTasks = new();
            foreach (var demoSide in _demoState.SupportedSide.GetDormerex2SingleSideIterator())
            {
                // Sides are not filtered here, because SetMuteStateSingleSide itself skips sides
                // that are not live.
                muteTasks.Add(SetMuteStateSingleSide(demoSide, true));
            }

            await Task.WhenAll(muteTasks).ConfigureAwait(false);
        }
        finally
        {
            FireStatusChanged();
        }
    }

    public async Task UnmuteStreamAsync()
    {
        if (IsInDemoMode && !IsStreaming)
        {
            return;
        }

        TrackData.TrackAudioStreamingDemoMuteState(false);

        List<Task> tasks = new();
        try
        {
            foreach (var fittingInstrument in _fittingInstruments.ViewFrom(_demoState.SupportedSide))
            {
                if (fittingInstrument.CanCommunicateWithLiveInstrument)
                {
                    tasks.Add(SetMuteStateSingleSide(fittingInstrument.Side, false));
                }
            }

            await Task.WhenAll(tasks).ConfigureAwait(false);
        }
        finally
        {
            FireStatusChanged();
        }
    }

    /// <summary>
    /// Muting keeps the microphone at its not-streaming level and sets all three stream volumes to
    /// 0. Unmuting restores all four values captured before the mute. IsMuted changes only when the
    /// device task reports success.
    /// </summary>
    private async Task SetMuteStateSingleSide(Side side, bool mute)
    {
        if (!_fittingInstruments[side].CanCommunicateWithLiveInstrument)
        {
            return;
        }

        if (mute)
        {
            byte? micVolume = null;
            using (await _demoStateAsyncLock.LockAsync())
            {
                if (_demoState[side].VolumeStateWhenNotStreaming is not null)
                {
                    micVolume = _demoState[side].VolumeStateWhenNotStreaming.Value.MicVolume;
                }
            }

            // Without a not-streaming snapshot, no command is sent and the side stays unmuted.
            // Example: a snapshot microphone value of 12 sends TaskSetStreamingMuteState(side, 12,
            // 0, 0, 0).
            var success = micVolume is not null && await _taskRunner
                .ExecuteTaskAsync(new TaskSetStreamingMuteState(side, micVolume.Value, 0, 0, 0))
                .ConfigureAwait(false);

            if (success)
            {
                using (await _demoStateAsyncLock.LockAsync())
                {
                    _demoState[side].IsMuted = true;
                }
            }
        }
        else
        {
            byte? micVolume;
            byte? ashaVolume;
            byte? leaVolume;
            byte? leAudioVolume;
            using (await _demoStateAsyncLock.LockAsync())
            {
                micVolume = _demoState[side].VolumeStateWhenStreaming?.MicVolume;
                ashaVolume = _demoState[side].VolumeStateWhenStreaming?.AshaStreamVolume;
                leaVolume = _demoState[side].VolumeStateWhenStreaming?.LeaStreamVolume;
                leAudioVolume = _demoState[side].VolumeStateWhenStreaming?.LeAudioStreamVolume;
            }

            // All four values must be present. If the pre-mute read failed, nothing is sent and
            // the side stays muted.
            if (micVolume.HasValue && ashaVolume.HasValue && leaVolume.HasValue && leAudioVolume.HasValue)
            {
                if (await _taskRunner
                        .ExecuteTaskAsync(new TaskSetStreamingMuteState(side, micVolume.Value, ashaVolume.Value,
                            leaVolume.Value, leAudioVolume.Value))
                        .ConfigureAwait(false))
                {
                    using (await _demoStateAsyncLock.LockAsync())
                    {
                        _demoState[side].IsMuted = false;
                    }
                }
            }
        }
    }
}
