/*
 * Exposes one side's device model as connection, connection-status, binaural feature command and
 * error-handling services. It implements each of these interfaces itself, so GetInterface is a
 * plain cast. The constructor subscribes to four device-model events and Dispose removes those
 * handlers, so Dispose is needed to detach this adapter from the device model. Each device event
 * is re-raised with this adapter as sender through weak multicast delegate fields. A fitting
 * status change to InFitting additionally raises InitialReadCompleteChanged. The properties read
 * through to the device model or communications manager on every access.
 */
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
using ProFit.Framework.Components;
using Shared.Framework.Components;
using System.Runtime.CompilerServices;
using ProFit.Application.FittingLogicCore;

namespace ProFit.Application.MVC;

public class SideCommunicationsAdapter :
    ISideCommunicationsServiceProvider,
    IDisposable,
    ISideConnectionServices,
    ISideConnectionStatusServices,
    IBinauralFeatureCommandServices,
    ISideErrorAndExceptionServices
{
    public IDeviceModel DeviceModel { get; init; }
    public ICommunicationsManager CommunicationsManager => DeviceModel.CommunicationsManager;
    public PRINOZO.Common.ComponentFramework.Data.Side Side => DeviceModel.Side;

    public SideCommunicationsAdapter(IDeviceModel deviceModel)
    {
        DeviceModel = deviceModel;
        DeviceModel.FittingConnectionStatusProvider.FittingConnectionStatusChanged += FittingConnectionStatusProviderOnFittingConnectionStatusChanged;
        DeviceModel.InstrumentConnectionStatusProvider.InstrumentConnectionStatusChanged += InstrumentConnectionStatusProviderOnInstrumentConnectionStatusChanged;
        DeviceModel.HasPendingChangesToWriteChanged += DeviceModel_HasPendingChangesToWriteChanged;
        DeviceModel.MarketedHearingAidControllerChanged += DeviceModel_MarketedHearingAidControllerChanged;
    }

    public void Dispose()
    {
        DeviceModel.FittingConnectionStatusProvider.FittingConnectionStatusChanged -= FittingConnectionStatusProviderOnFittingConnectionStatusChanged;
        DeviceModel.InstrumentConnectionStatusProvider.InstrumentConnectionStatusChanged -= InstrumentConnectionStatusProviderOnInstrumentConnectionStatusChanged;
        DeviceModel.HasPendingChangesToWriteChanged -= DeviceModel_HasPendingChangesToWriteChanged;
        DeviceModel.MarketedHearingAidControllerChanged -= DeviceModel_MarketedHearingAidControllerChanged;
    }
        

    /// <summary>
    /// Unlike TryGetInterface, this throws with the requested interface name when the cast fails.
    /// </summary>
    public T GetInterface<T>() where T : class => (this as T) ?? throw new Exception(FormattableString.Invariant($"Interface {typeof(T).Name} is not implemented by SideCommunicationsAdapter"));
    public T? TryGetInterface<T>() where T : class => this as T;

    // --- ISideConnectionServices
    public PRINOZO.VirtualFitting.HearingAid.IVirtualHearingAid? VirtualHearingAid => DeviceModel.VirtualHearingAid;
    /// <summary>
    /// Looked up from the communications manager for this side on each access.
    /// </summary>
    public IAidDiscoveryData? FittingAidDiscoveryData => CommunicationsManager.GetFittingAidDiscoveryData(Side);
    /// <summary>
    /// There is no device event behind this one. It is raised only from the fitting-status handler,
    /// when the new status is InFitting.
    /// </summary>
    [WeakEventAttribute(nameof(_initialReadCompleteChanged))]
    public event EventHandler? InitialReadCompleteChanged
    {
        add => WeakMulticastDelegate<EventHandler>.Add(ref _initialReadCompleteChanged, value);
        remove => WeakMulticastDelegate<EventHandler>.Remove(ref _initialReadCompleteChanged, value);
    }

    // --- ISideConnectionStatusServices
    public bool InstrumentIsConnected => DeviceModel.InstrumentConnectionStatusProvider.InstrumentConnectionStatus.IsConnected();
    /// <summary>
    /// Only the exact InFitting status counts. Every other fitting connection status yields false.
    /// </summary>
    public bool IsInstrumentConnectedAndInFitting => DeviceModel.FittingConnectionStatusProvider.FittingConnectionStatus == FittingConnectionStatus.InFitting;
    public FittingConnectionStatus FittingConnectionStatus => DeviceModel.FittingConnectionStatusProvider.FittingConnectionStatus;
    public InstrumentConnectionStatus InstrumentConnectionStatus => DeviceModel.InstrumentConnectionStatusProvider.InstrumentConnectionStatus;
    public bool IsInLiveDisconnectedMode => DeviceModel.IsInLiveDisconnectedMode;
    public bool IsInLiveFitting => DeviceModel.IsInLiveFitting;
    public bool IsExitLiveFittingInProgress => DeviceModel.IsExitLiveFittingInProgress;
    public async Task ForcePermanentLiveDisconnectedMode() => await CommunicationsManager.ForcePermanentLiveDisconnectedModeAsync(Side);

    public void ForceLiveDisconnectedMode() => CommunicationsManager.ForceLiveDisconnectedMode(Side);
    [WeakEventAttribute(nameof(_fittingConnectionStatusChanged))]
    public event EventHandler<FittingConnectionStatusEventArgs>? FittingConnectionStatusChanged 
    {
        add => WeakMulticastDelegate<EventHandler<FittingConnectionStatusEventArgs>>.Add(ref _fittingConnectionStatusChanged, value);
        remove => WeakMulticastDelegate<EventHandler<FittingConnectionStatusEventArgs>>.Remove(ref _fittingConnectionStatusChanged, value);
    }
    /// <summary>
    /// Subscribers to the status event are notified before InitialReadCompleteChanged is raised.
    /// </summary>
    private void FittingConnectionStatusProviderOnFittingConnectionStatusChanged(object? sender, FittingConnectionStatusEventArgs e)
    {
        _fittingConnectionStatusChanged?.Invoke(this, e);
        if (e.NewStatus == FittingConnectionStatus.InFitting)
        {
            _initialReadCompleteChanged?.Invoke(this, new EventArgs());
        }
    }
    [WeakEventAttribute(nameof(_instrumentConnectionStatusChanged))]
    public event EventHandler<InstrumentConnectionStatusEventArgs>? InstrumentConnectionStatusChanged 
    {
        add => WeakMulticastDelegate<EventHandler<InstrumentConnectionStatusEventArgs>>.Add(ref _instrumentConnectionStatusChanged, value);
        remove => WeakMulticastDelegate<EventHandler<InstrumentConnectionStatusEventArgs>>.Remove(ref _instrumentConnectionStatusChanged, value);
    }
    private void InstrumentConnectionStatusProviderOnInstrumentConnectionStatusChanged(object? sender, InstrumentConnectionStatusEventArgs e)
    {
        // Forwards the original event args unchanged, with this adapter as sender.
        _instrumentConnectionStatusChanged?.Invoke(this, e);
    }
    [WeakEventAttribute(nameof(_marketedHearingAidControllerChanged))]
    public event EventHandler? MarketedHearingAidControllerChanged 
    {
        add => WeakMulticastDelegate<EventHandler>.Add(ref _marketedHearingAidControllerChanged, value);
        remove => WeakMulticastDelegate<EventHandler>.Remove(ref _marketedHearingAidControllerChanged, value);
    }
    private void DeviceModel_MarketedHearingAidControllerChanged(object? sender, EventArgs e)
    {
        _marketedHearingAidControllerChanged?.Invoke(this, e);
    }
    public bool HasPendingChangesToWrite => DeviceModel.HasPendingChangesToWrite;
    [WeakEventAttribute(nameof(_hasPendingChangesToWriteChanged))]
    public event EventHandler? HasPendingChangesToWriteChanged 
    {
        add => WeakMulticastDelegate<EventHandler>.Add(ref _hasPendingChangesToWriteChanged, value);
        remove => WeakMulticastDelegate<EventHandler>.Remove(ref _hasPendingChangesToWriteChanged, value);
    }
    /// <summary>
    /// Listeners receive EventArgs.Empty rather than the device model's original args.
    /// </summary>
    private void DeviceModel_HasPendingChangesToWriteChanged(object? sender, EventArgs e)
    {
        _hasPendingChangesToWriteChanged?.Invoke(this, EventArgs.Empty);
    }
    /// <summary>
    /// These fields stay null until something subscribes, and each ?.Invoke skips raising while its
    /// field is null.
    /// </summary>
    private WeakMulticastDelegate<EventHandler>? _initialReadCompleteChanged;
    private WeakMulticastDelegate<EventHandler<FittingConnectionStatusEventArgs>>? _fittingConnectionStatusChanged;
    private WeakMulticastDelegate<EventHandler<InstrumentConnectionStatusEventArgs>>? _instrumentConnectionStatusChanged;
    private WeakMulticastDelegate<EventHandler>? _marketedHearingAidControllerChanged;
    private WeakMulticastDelegate<EventHandler>? _hasPendingChangesToWriteChanged;

    // --- IBinauralFeatureCommandServices
    public ProFit.Framework.Communications.TasksAndTaskRunner.FeatureCommandAgent FeatureCommandAgent => CommunicationsManager.GetFeatureCommandAgent(Side);
    /// <summary>
    /// The side is converted to a FittingSide because the communications manager's message lookup
    /// takes that type.
    /// </summary>
    public string TranslatedGenericCommunicationsErrorMessage => CommunicationsManager.GetTranslatedGenericCommunicationsErrorMessage(Side.ToFittingSide());

    // --- ISideErrorAndExceptionServices
    public bool HandleExceptionIfNeeded(string errorMsg, Exception? exception) => CommunicationsManager.HandleExceptionIfNeeded(Side.ToFittingSide(), errorMsg, exception);
    /// <summary>
    /// Always logs the message at Info level first. Then, if the communications manager reports the
    /// exception as handled, it logs again at Info; otherwise it logs through
    /// SwallowedExceptionDebug. All three calls use the FeatureCommandExecutor logger.
    /// </summary>
    public void HandleException(Exception ex)
    {
        var message = CommunicationsManager.GetTranslatedGenericCommunicationsErrorMessage(Side.ToFittingSide());
        BasicLogManager.GetLogger(typeof(FeatureCommandExecutor)).Info(message, ex);
        if (HandleExceptionIfNeeded(message, ex))
        {
            BasicLogManager.GetLogger(typeof(FeatureCommandExecutor)).Info(message, ex);
        }
        else
        {
            BasicLogManager.GetLogger(typeof(FeatureCommandExecutor)).SwallowedExceptionDebug(message, ex);
        }
    }
}
