/*
 * Caches the last known command state of one side's hearing aid (mute, tinnitus stimulus mute,
 * active preset, default levels, supported UI feature ids) and sends commands as tasks through the
 * device model's communications task runner. SyncStateForFittingStartAsync has to run first. It
 * runs the entering-fitting task, seeds the cache from that task's results, and only then
 * subscribes to the device model's event notification provider, so later notifications from the
 * aid keep tinnitus mute and the default levels current. ClearState drops that subscription and
 * resets the cache, while SyncStateForReconnectionAsync runs its configuration task without
 * touching the cache.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using ProFit.DataTracking;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.TasksAndTaskRunner;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;

using static System.FormattableString;

namespace ProFit.Framework.Communications;

internal class LastKnownProtocolCommandStateManager : ILastKnownProtocolCommandStateManager,
    ILastKnownProtocolCommandStateProvider
{
    /// <summary>
    /// Guards only the two default-level fields, which are written both from the event-provider
    /// handlers and from the sync and clear calls.
    /// </summary>
    private readonly object _propertyUpdateLockObject = new object();

    private readonly ICommunicationsTaskRunner _taskRunner;
    private readonly Side _side;
    private readonly IDeviceModel _parentDeviceModel;

    private IEventNotificationEventProvider? _eventProvider;
    private bool _isTinnitusStimulusMuted;
    private int? _defaultVolumeLevel;
    private int? _defaultTinnitusLevel;

    public LastKnownProtocolCommandStateManager(IDeviceModel deviceModel)
    {
        _parentDeviceModel = deviceModel.ThrowIfNull(nameof(deviceModel));
        _side = _parentDeviceModel.Side;
        _taskRunner = _parentDeviceModel.CommunicationsManager.TaskRunner;
    }

    /// <summary>
    /// Stays null until SyncStateForFittingStartAsync copies it from the entering-fitting task;
    /// ClearState does not reset it.
    /// </summary>
    private ISet<int>? _aidUiFeatureIdCapabilities { get; set; }

    /// <inheritdoc />
    public bool IsFeatureIdSupported(FeatureIds featureId)
    {
        return featureId.IsSupported(_aidUiFeatureIdCapabilities);
    }

    public int ActivePresetIndex { get; private set; }

    /// <inheritdoc />
    public async Task SetActivePresetAsync(int presetIndex)
    {
        // The preset task is told which default volume to apply: only the microphone volume while
        // the tinnitus stimulus is muted, otherwise all audio.
        var task = new TaskActivatePreset(_side, presetIndex, IsTinnitusStimulusMuted
            ? DefaultVolumeSetting.MicVolumeOnly
            : DefaultVolumeSetting.AllAudio);

        await _taskRunner.ExecuteTaskAsync(task).ConfigureAwait(false);

        // Set only after the awaited task completes, so an exception from the runner leaves the
        // previous index cached.
        ActivePresetIndex = presetIndex;
        Logger.Common().Debug("CommandStateManager",
            Invariant($"Active preset set to {ActivePresetIndex} for {_parentDeviceModel.LoggingIdentity}"));
    }

    /// <inheritdoc />
    public bool IsMuteEnabled { get; private set; }

    /// <inheritdoc />
    public async Task<bool> SetMuteStateAsync(bool isMuted, bool forceMute = false)
    {
        // Skips sending when the cache already matches, e.g. cached true and isMuted true returns
        // false with no task run; forceMute bypasses this check.
        if (!forceMute && IsMuteEnabled == isMuted)
        {
            Logger.Common().Debug("CommandStateManager",
                $"Mute task not called as current mute state and new state match. Muted = {isMuted}");

            return false;
        }

        var task = new TaskMute(_side, isMuted);

        // The cache changes only when the runner reports success, and the value returned is then
        // the task's own Result, so a successful run can still return false.
        if (await _taskRunner.ExecuteTaskAsync(task).ConfigureAwait(false))
        {
            IsMuteEnabled = isMuted;
            Logger.Common().Debug("CommandStateManager",
                Invariant($"Mute is set to {IsMuteEnabled} for {_parentDeviceModel.LoggingIdentity}"));

            return task.Result;
        }

        return false;
    }

    /// <inheritdoc />
    public bool IsTinnitusStimulusMuted
    {
        get => _isTinnitusStimulusMuted;
        private set
        {
            // Raising only on a real change keeps repeated notifications with the same value from
            // firing IsTinnitusStimulusMutedChanged again.
            if (_isTinnitusStimulusMuted != value)
            {
                _isTinnitusStimulusMuted = value;

                Logger.Common().Debug("CommandStateManager",
                    Invariant($"Tinnitus Stimulus Mute is set to {value} for {_parentDeviceModel.LoggingIdentity}"));

                IsTinnitusStimulusMutedChanged?.Invoke(this, value);
            }
        }
    }

    /// <inheritdoc />
    public event EventHandler<bool>? IsTinnitusStimulusMutedChanged;

    /// <inheritdoc />
    public async Task SetTinnitusStimulusMutedAsync(bool isMuted)
    {
        var task = new TaskMuteTinnitusOnly(_side, isMuted);

        // The request is tracked before the task runs; IsTinnitusStimulusMuted is not set here but
        // follows the TinnitusMuteState notification from the aid.
        TrackData.TinnitusStimulusPausing(isMuted);

        await _taskRunner.ExecuteTaskAsync(task).ConfigureAwait(false);
    }

    /// <summary>
    /// These handlers copy values reported by the aid into the cache and are attached only between
    /// SyncStateForFittingStartAsync and ClearState.
    /// </summary>
    private void EventProvider_TinnitusMuteStateReported(object? sender, bool e)
    {
        IsTinnitusStimulusMuted = e;
    }

    private void EventProvider_DefaultTinnitusLevelChanged(object? sender, int e)
    {
        DefaultTinnitusLevel = e;
    }

    private void EventProvider_DefaultVolumeLevelChanged(object? sender, int e)
    {
        DefaultVolumeLevel = e;
    }

    public int? DefaultVolumeLevel
    {
        get
        {
            lock (_propertyUpdateLockObject)
            {
                return _defaultVolumeLevel;
            }
        }

        private set
        {
            lock (_propertyUpdateLockObject)
            {
                _defaultVolumeLevel = value;
            }
        }
    }

    public int? DefaultTinnitusLevel
    {
        get
        {
            lock (_propertyUpdateLockObject)
            {
                return _defaultTinnitusLevel;
            }
        }

        private set
        {
            lock (_propertyUpdateLockObject)
            {
                _defaultTinnitusLevel = value;
            }
        }
    }

    /// <inheritdoc />
    public async Task SyncStateForFittingStartAsync()
    {
        // Taken from the device model on each fitting start, so the subscription below uses the
        // provider the model holds at that moment.
        _eventProvider = _parentDeviceModel.EventNotificationEventProvider;

        var configureForFittingStart = new TaskConfigureAidForEnteringFitting(_side);
        await _taskRunner.ExecuteTaskAsync(configureForFittingStart).ConfigureAwait(false);

        IsMuteEnabled = configureForFittingStart.InitialMuteState;
        IsTinnitusStimulusMuted = configureForFittingStart.InitialTinnitusMuteState;
        // DefaultTinnitusLevel gets no initial value here and keeps its current value until a
        // notification sets it.
        DefaultVolumeLevel = (int)configureForFittingStart.InitialDefaultVolumeLevel;
        ActivePresetIndex = 0;

        _aidUiFeatureIdCapabilities = configureForFittingStart.AidUiFeatureIdCapabilities;

        Logger.Common().Debug("CommandStateManager",
            Invariant($"Aid configured for initial fitting state for {_parentDeviceModel.LoggingIdentity}"));

        // Subscribing after seeding means later notifications overwrite the seeded values instead
        // of being overwritten by them.
        SubscribeToEventProviderEvents();
    }

    /// <inheritdoc />
    public async Task SyncStateForReconnectionAsync()
    {
        var configureForReconnectionTask = new TaskConfigureAidForReconnection(_side);

        await _taskRunner.ExecuteTaskAsync(configureForReconnectionTask).ConfigureAwait(false);
        Logger.Common().Debug("CommandStateManager",
            Invariant($"Aid configured for reconnection for {_parentDeviceModel.LoggingIdentity}"));
    }

    /// <inheritdoc />
    public void ClearState()
    {
        // Unsubscribing first stops late notifications from refilling the cache after the reset;
        // setting IsTinnitusStimulusMuted to false raises its changed event if it was true.
        UnsubscribeFromEventProvider();

        ActivePresetIndex = 0;
        IsMuteEnabled = false;
        IsTinnitusStimulusMuted = false;
        DefaultVolumeLevel = null;
        DefaultTinnitusLevel = null;
    }

    private void SubscribeToEventProviderEvents()
    {
        // The null-forgiving operators rely on SyncStateForFittingStartAsync having just assigned
        // _eventProvider.
        _eventProvider!.TinnitusMuteState += EventProvider_TinnitusMuteStateReported;
        _eventProvider!.DefaultVolumeLevelChanged += EventProvider_DefaultVolumeLevelChanged;
        _eventProvider!.DefaultTinnitusLevelChanged += EventProvider_DefaultTinnitusLevelChanged;
    }

    private void UnsubscribeFromEventProvider()
    {
        // With no provider set, this only clears the field, so ClearState can run before any
        // fitting start.
        if (_eventProvider != null)
        {
            _eventProvider!.TinnitusMuteState -= EventProvider_TinnitusMuteStateReported;
            _eventProvider!.DefaultVolumeLevelChanged -= EventProvider_DefaultVolumeLevelChanged;
            _eventProvider!.DefaultTinnitusLevelChanged -= EventProvider_DefaultTinnitusLevelChanged;
        }

        _eventProvider = null;
    }
}
