/*
 * Answers connection, preset activation, data log and mute requests for one fitting instrument,
 * and passes any interface it does not implement to the shared SideCommunicationsAdapter. Mute
 * access goes through a connection check that returns the default value when the instrument is not
 * in fitting. For live or cloud sources, that check also forces live-disconnected mode. The
 * live-connection methods test the device model's status flags before issuing an asynchronous
 * verification of the instrument.
 */
using ProFit.Framework.Components;
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using ProFit.Framework.Communications.TasksAndTaskRunner;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
using Zenrovio.Shared.Controls.WPF;
using System.Runtime.CompilerServices;

namespace ProFit.Application.MVC;

public class FittingInstrumentCommunicationsAdapter :
    ISideCommunicationsServiceProvider,
    IFittingInstrumentConnectionStatusServices,
    IFittingInstrumentActivatePresetServices,
    IFittingInstrumentClearDataLogServices,
    IFittingInstrumentMuteServices
{
    private readonly IFittingInstrument _fittingInstrument;
    private readonly SideCommunicationsAdapter _sideCommAdapter;
    private readonly IDeviceModel _deviceModel;
    private readonly IBasicLog _log;

    public FittingInstrumentCommunicationsAdapter(SideCommunicationsAdapter sideCommAdapter, IFittingInstrument fittingInstrument, IDeviceModel deviceModel)
    {
        _deviceModel = deviceModel;
        _sideCommAdapter = sideCommAdapter;
        _fittingInstrument = fittingInstrument;
        _log = BasicLogManager.GetLogger<FittingInstrumentCommunicationsAdapter>();
    }

    /// <summary>
    /// This adapter takes priority when both it and the side adapter implement T. If neither does,
    /// the side adapter's GetInterface throws.
    /// </summary>
    public T GetInterface<T>() where T : class => this as T ?? _sideCommAdapter.GetInterface<T>();

    public T? TryGetInterface<T>() where T : class => this as T ?? _sideCommAdapter.TryGetInterface<T>();

    private T? DoWithConnectionCheck<T>(Func<T?> toDo)
    {
        if (!_sideCommAdapter.GetInterface<ISideConnectionStatusServices>().IsInstrumentConnectedAndInFitting)
        {
            if (_fittingInstrument.Source.IsLiveOrCloud())
            {
                _sideCommAdapter.CommunicationsManager.ForceLiveDisconnectedMode(_fittingInstrument.Side);
            }

            return default;
        }

        return toDo();
    }

    /// <summary>
    /// Returns true only when every cheap check passes (live or cloud source, not
    /// live-disconnected, status not Disconnected, virtual hearing aid and controller present,
    /// instrument in fitting) and the verification then reports Connected.
    /// </summary>
    public async Task<bool> VerifyHearingAidIsConnectedInLiveFittingAsync()
    {
        if (!_fittingInstrument.Source.IsLiveOrCloud() ||
            _deviceModel.IsInLiveDisconnectedMode ||
            _deviceModel.FittingConnectionStatusProvider.FittingConnectionStatus == FittingConnectionStatus.Disconnected)
        {
        _log.Debug($"Hearing aid is not in a live fitting connection. Live/Cloud source: {_fittingInstrument.Source.IsLiveOrCloud()}, IsInLiveDisconnectedMode: {_deviceModel.IsInLiveDisconnectedMode}, FittingConnectionStatus: {_deviceModel.FittingConnectionStatusProvider.FittingConnectionStatus}");
            return false;
        }

        if (_deviceModel.VirtualHearingAid == null || _deviceModel.MarketedHearingAidController == null)
        {
            return false;
        }

        if (_deviceModel.IsCurrentlyConnectedInstrumentInFitting)
        {
            bool isConnected = (await _deviceModel.InstrumentConnectionStatusProvider.VerifyInstrumentConnectionStatusAsync() ==
                                InstrumentConnectionStatus.Connected);
            _log.Debug($"Hearing aid connection verification result: {isConnected}");
            return isConnected;
        }

        return false;
    }

    public async Task ForceLiveDisconnectedModeIfCurrentlyNotLiveOnWireAsync()
    {
        if (_fittingInstrument.Source.IsLiveOrCloud() &&
            !_deviceModel.IsInLiveDisconnectedMode &&
            _deviceModel.FittingConnectionStatusProvider.FittingConnectionStatus != FittingConnectionStatus.Disconnected &&
            _deviceModel.VirtualHearingAid != null &&
            _deviceModel.MarketedHearingAidController != null &&
            _deviceModel.IsCurrentlyConnectedInstrumentInFitting)
        {
            // The status is captured before verification because verification can update it, and
            // only a change from connected to not connected forces disconnected mode.
            bool wasConnected = _deviceModel.InstrumentConnectionStatusProvider.InstrumentConnectionStatus.IsConnected();
            // The customer could have removed the side from their charger right before a live exit takes place, thus we must check...
            await _deviceModel.InstrumentConnectionStatusProvider.VerifyInstrumentConnectionStatusAsync();
            if (wasConnected &&
                !_deviceModel.InstrumentConnectionStatusProvider.InstrumentConnectionStatus.IsConnected() &&
                !_deviceModel.IsInLiveDisconnectedMode)
            {
                // Forced only if the device model does not yet report live-disconnected mode after
                // verification.
                _deviceModel.CommunicationsManager.ForceLiveDisconnectedMode(_fittingInstrument.Side);
            }
        }
    }

    public async Task AttemptActivateCurrentPresetAsync(Action postAction)
    {
        // ConfigureAwait(false) means the code after the await is not returned to the caller's
        // context. postAction is passed along to the communications manager.
        await _deviceModel.CommunicationsManager.ActivatePresetAsync(_fittingInstrument.Side, _fittingInstrument.CurrentPresetIndex, postAction).ConfigureAwait(false);
    }

    public bool AttemptClearDataLog(bool enableDataLog)
    {
        var task = new TaskClearDataLog(_fittingInstrument.Side, enableDataLog);
        _sideCommAdapter.CommunicationsManager.TaskRunner.ExecuteTask(task);
        // The result is read from the task status as soon as ExecuteTask returns.
        return task.Status == CommunicationsTaskStatus.Succeeded;
    }

    public bool AttemptRefreshDataLog()
    {
        var task = new TaskRefreshDataLog(_fittingInstrument.Side);
        // If TaskRunner is null, the task is not executed and the return value comes from its
        // unexecuted status.
        _sideCommAdapter.CommunicationsManager.TaskRunner?.ExecuteTask(task);
        return task.Status == CommunicationsTaskStatus.Succeeded;
    }

    /// <summary>
    /// Reports false, rather than a stale value, whenever the instrument is not in fitting.
    /// </summary>
    public bool LastKnownMuteState => DoWithConnectionCheck(() => _deviceModel.LastKnownProtocolCommandStateProvider.IsMuteEnabled);

    public bool AttemptSetMuteState(bool mute, bool forceMute = false)
    {
        // Blocks the caller until the asynchronous mute write completes. Returns false without
        // writing when the connection check fails.
        return DoWithConnectionCheck(() => AsyncHelper.RunSync(() => _deviceModel.LastKnownProtocolCommandStateProvider.SetMuteStateAsync(mute, forceMute)));
    }
}
