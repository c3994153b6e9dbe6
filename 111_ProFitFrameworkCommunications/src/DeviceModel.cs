/*
 * Abstract per-side (left or right) model of one hearing aid. It ties the connection manager's
 * status events, the firmware control, the marketed hearing aid controller and the live-fitting
 * session into one state. CreateFWControlAsync fills the firmware control, parameter accessor,
 * unique id and configuration. CreateMHACAsync builds the controller and virtual hearing aid.
 * EnterLiveFittingAsync snapshots these into LiveFittingInfo and binds to their events.
 * ExitLiveFittingAsync writes pending changes, optionally resets or reinitializes the aid,
 * disconnects and finally calls ResetDeviceModel. Connection, read and write flags all flow
 * through RefreshInstrumentState into the single State value and its InstrumentStateChanged event.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters;
using PRINOZO.FCP.FirmwareControl;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using ProFit.DataTracking;
using ProFit.Framework.Communications.Connection;
using ProFit.Framework.Communications.DirectParameterAccess;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.StateMachines.DeviceStatus;
using ProFit.Framework.Communications.TasksAndTaskRunner;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
using ProFit.Framework.Components;
using ProFit.Framework.UnhandledExceptions;
using ProFit.Framework.Utils;
using ProFit.ProductSelection;
using ProFitStringEnums;
using Shared.Framework.Components;
using PRINOZO.App.HearingAid;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Fitting.HearingAid;
using PRINOZO.Fitting.Services.SpeechLanguageLoading;
using Nito.AsyncEx;
using PRINOZO.CalteVo.FirmwareServices;
using PRINOZO.FCP.FirmwareServices.DigitalReceiverIdentification;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.FCP.Protocols;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Indicators;
using PRINOZO.VirtualFitting.HearingAid;
using System.Diagnostics;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.Fitting.Binaural.HearingAid;

namespace ProFit.Framework.Communications
{
    /// <summary>
    /// Besides IDeviceModel, the class implements the configuration, controller-management,
    /// connection-activity and reconnection-plan interfaces itself, which is why
    /// GetDeviceModelComponent can answer component requests with a type check on this.
    /// </summary>
    public abstract class DeviceModel : IDeviceModel, IDeviceModelConfiguration, IManageHearingAidController, IReportConnectionActivity, IReconnectionPlanManager, IDisposable
    {
        /// <summary>
        /// Not null-checked; it is only handed to TaskCreateMarketedHearingAidController in
        /// CreateMHACAsync.
        /// </summary>
        private IPatientDataProvider _patientDataProvider;
        /// <summary>
        /// Asked in OnDisconnected to decide whether binaural references between the left and right
        /// controllers must be torn down.
        /// </summary>
        private readonly Func<bool> _getIsInFittingSession;
        private readonly IDeviceConnectionManager _deviceConnectionManager;
        private readonly ICommunicationsManager _communicationsManager;
        /// <summary>
        /// Restored by RestoreDefaultReconnectionPlan and ResetDeviceModel, so any alternate plan
        /// lasts only until one of those runs.
        /// </summary>
        private readonly IReconnectHearingAidPlan _defaultReconnectHearingAidPlan;
        /// <summary>
        /// Created in EnterLiveFittingAsync and disposed and nulled in ResetDeviceModel, so it is
        /// null outside a live fitting.
        /// </summary>
        private EventNotificationEventProvider _eventNotificationProvider;
        /// <summary>
        /// Created lazily under _longRunningTasksLock by GetLongRunningTaskCancellationToken and
        /// cancelled when the fitting is exited. Every long-running communications task started in
        /// one session shares its token.
        /// </summary>
        private CancellationTokenSource _thisAidExitSessionCancellationTokenSource;
        private ILiveDeviceIdentity _liveDeviceIdentity;
        private IStartFittingAid _startFittingAid;
        /// <summary>
        /// These five flags and MHACCreationFailed are the inputs of HearingAidInitializationState;
        /// ResetHearingAidInitializationState clears them together.
        /// </summary>
        private bool _incorrectSessionSide;
        private bool _unableToReadFirmware;
        private bool _initializationAborted;
        private bool _hasUserBeenNotifiedOfFailedInitializationState;
        private bool _excludedFromFitting;
        /// <summary>
        /// Non-null from EnterLiveFittingAsync until the finally block of ExitLiveFittingAsync.
        /// IsInLiveFitting and the connection manager's callback depend on it, and OnDisconnected
        /// uses it to decide whether to dispose the controller.
        /// </summary>
        private LiveFittingInfo _liveFittingInfo;
        /// <summary>
        /// Set by CreateFWControlAsync when an image switch is found, read once by
        /// ExitLiveFittingAsync to force an aid reset, and cleared in ResetDeviceModel.
        /// </summary>
        private bool _resetOnFittingExit;
        private IMarketedHearingAidConfiguration _marketedHearingAidConfiguration;

        /// <summary>
        /// Fixed at construction; it selects this aid's tasks, its device state machine and its
        /// entry in exception handling.
        /// </summary>
        public Side Side { get; }

        private readonly object _startFittingAidLock = new object();
        private readonly object _liveDeviceIdentityLock = new object();
        /// <summary>
        /// An AsyncLock taken synchronously through Lock(), so the property getter and setter block
        /// rather than await.
        /// </summary>
        private readonly AsyncLock _marketedHearingAidConfigurationLock = new AsyncLock();
        /// <summary>
        /// Exposed for callers to serialise factory resets; nothing in this class takes it.
        /// </summary>
        public AsyncLock ResetToFactoryLock { get; } = new AsyncLock();
        /// <summary>
        /// The connection manager is created and subscribed here, so status events can arrive as
        /// soon as the constructor returns.
        /// </summary>
        protected DeviceModel(Side side, ICommunicationsManager communicationsManager, IPatientDataProvider patientDataProvider, IReconnectHearingAidPlan defaultReconnectHearingAidPlan, IDeviceConnectionManagerFactory deviceConnectionManagerFactory, Func<bool> getIsInFittingSession)
        {
            Side = side;
            _communicationsManager = communicationsManager.ThrowIfNull(nameof(communicationsManager));
            _patientDataProvider = patientDataProvider;
            _getIsInFittingSession = getIsInFittingSession;

            deviceConnectionManagerFactory.ThrowIfNull(nameof(deviceConnectionManagerFactory));
            // The lambda is evaluated by the connection manager whenever it needs it, so it always
            // sees the current live-fitting state, not the state at construction.
            _deviceConnectionManager = deviceConnectionManagerFactory.GetDeviceConnectionManager(() => this.LiveFittingInfo != null);
            // Both subscriptions are removed in Dispose(bool); an override of Dispose(bool) must
            // call the base to keep that.
            _deviceConnectionManager.InstrumentConnectionStatusChanged += DeviceConnectionManager_InstrumentConnectionStatusChanged;
            _deviceConnectionManager.FittingConnectionStatusChanged += DeviceConnectionManager_FittingConnectionStatusChanged;

            // Must be set after device connection manager is created
            _defaultReconnectHearingAidPlan = defaultReconnectHearingAidPlan.ThrowIfNull(nameof(defaultReconnectHearingAidPlan));
            // This goes through the property setter, which raises ReconnectionPlanChanged; no
            // handler can be attached yet at this point.
            ReconnectionPlan = _defaultReconnectHearingAidPlan;

            // The manager receives this model, so it can be used only once the fields above are
            // set.
            LastKnownProtocolCommandStateManager = new LastKnownProtocolCommandStateManager(this);
        }

        #region Dispose

        /// <summary>
        /// Dispose(true) runs at most once; later calls see IsDisposed and do nothing.
        /// </summary>
        public void Dispose()
        {
            if (!IsDisposed)
            {
                Dispose(true);
                IsDisposed = true;
            }
        }

        protected bool IsDisposed { get; private set; }

        /// <summary>
        /// The disposing flag is not consulted; event handlers are detached in both cases.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            _deviceConnectionManager.InstrumentConnectionStatusChanged -= DeviceConnectionManager_InstrumentConnectionStatusChanged;
            _deviceConnectionManager.FittingConnectionStatusChanged -= DeviceConnectionManager_FittingConnectionStatusChanged;
        }

        #endregion


        #region Properties
        public ICommunicationsManager CommunicationsManager => _communicationsManager;

        public IProgrammerModel ProgrammerModel => _communicationsManager.ProgrammerModel;

        internal ICommunicationsTaskRunner TaskRunner => _communicationsManager.TaskRunner;

        /// <summary>
        /// Use this connection manager to interact with devices
        /// e.g. to connect, disconnect, etc.
        /// This will be an engineering or remote aid connection manager
        /// by default, depending on the type of aid.
        /// </summary>
        public IDeviceConnectionManager DeviceConnectionManager => _deviceConnectionManager;
        public IInstrumentConnectionStatusProvider InstrumentConnectionStatusProvider => _deviceConnectionManager;
        public IFittingConnectionStatusProvider FittingConnectionStatusProvider => _deviceConnectionManager;
        #endregion

        #region Connection Manager handlers

        /// <summary>
        /// Runs for every instrument status change. The legacy flag is set first so that
        /// UpdateInstrumentConnectionStatus and OnConnected both see the value for this connection.
        /// </summary>
        private void DeviceConnectionManager_InstrumentConnectionStatusChanged(object sender, InstrumentConnectionStatusEventArgs e)
        {
            if (e.NewStatus == InstrumentConnectionStatus.Connected)
            {
                // A connection whose application id is not a Piccolo protocol id marks the product
                // as legacy; with no device connection the flag becomes false.
                IsLegacyInspireProduct = _deviceConnectionManager.DeviceConnection != null &&
                                         !Protocol.IsPiccoloProtocolApplicationId(_deviceConnectionManager.DeviceConnection!.ApplicationId);
            }

            // State is refreshed before OnConnected or OnDisconnected, so their handlers already
            // observe the new connection state.
            UpdateInstrumentConnectionStatus(e.NewStatus);

            if (e.NewStatus == InstrumentConnectionStatus.Connected)
            {
                OnConnected();
            }
            else
            {
                // Every status other than Connected is treated as a disconnect, including
                // intermediate states, so OnDisconnected must tolerate repeated calls.
                OnDisconnected();
            }
        }

        private void DeviceConnectionManager_FittingConnectionStatusChanged(object sender, FittingConnectionStatusEventArgs e)
        {
            // Fitting status changes only matter here because InstrumentState.InFitting depends on
            // the fitting status.
            RefreshInstrumentState();
        }

        #endregion

        public IEventNotificationEventProvider EventNotificationEventProvider => _eventNotificationProvider;

        /// <summary>
        /// Falls back to a side-specific text when no device identity has been set, so log lines
        /// remain attributable.
        /// </summary>
        public string LoggingIdentity => LiveDeviceIdentity?.ToString() ?? FormattableString.Invariant($@"Empty device Model on {Side}");

        public IStartFittingAid StartFittingAid
        {
            get
            {
                lock (_startFittingAidLock)
                {
                    return _startFittingAid;
                }
            }
            protected set
            {
                lock (_startFittingAidLock)
                {
                    _startFittingAid = value;
                }
            }
        }

        public ILiveDeviceIdentity LiveDeviceIdentity
        {
            get
            {
                lock (_liveDeviceIdentityLock)
                {
                    return _liveDeviceIdentity;
                }
            }
            protected set
            {
                lock (_liveDeviceIdentityLock)
                {
                    _liveDeviceIdentity = value;
                }
            }
        }

        /// <summary>
        /// A null argument clears only LiveDeviceIdentity; StartFittingAid keeps its previous value
        /// until ResetDeviceModel clears it.
        /// </summary>
        public virtual void SetLiveDeviceIdentity(IStartFittingAid startFittingAid)
        {
            if (startFittingAid == null)
            {
                LiveDeviceIdentity = null;
                return;
            }

            StartFittingAid = startFittingAid;
            // The identity is built from the start-fitting aid's device, address and serial
            // number. It is logged after both properties are set.
            LiveDeviceIdentity = new LiveDeviceIdentity(startFittingAid.ProgrammableDevice, startFittingAid.DeviceConnectionAddress, startFittingAid.SerialNumber);
            Logger.Common().Info(nameof(DeviceModel), FormattableString.Invariant($@"{Side}: Setting live device to {LiveDeviceIdentity}."));
        }

        /// <summary>
        /// Unlike the other overload, this leaves StartFittingAid unchanged and does not log.
        /// </summary>
        public void SetLiveDeviceIdentity(IProgrammableDevice programmableDevice, IWirelessIdentity wirelessIdentity)
        {
            LiveDeviceIdentity = new LiveDeviceIdentity(programmableDevice, wirelessIdentity);
        }

        /// <summary>
        /// Thread-safe getter and setter for Marketed Hearing Aid Configuration
        /// Still may be lockable outside the fitting when manual connect, create fw and MHAC is done
        /// This is true for Wired and BLE - not true for wireless, which is currently set in the fitting session
        /// as of 2.4.1: Store Wireless Identifier information in Database
        /// </summary>
        public IMarketedHearingAidConfiguration MarketedHearingAidConfiguration
        {
            get
            {
                using (_marketedHearingAidConfigurationLock.Lock())
                {
                    return _marketedHearingAidConfiguration;
                }
            }
            protected set
            {
                using (_marketedHearingAidConfigurationLock.Lock())
                {
                    _marketedHearingAidConfiguration = value;
                }
            }
        }
        /// <summary>
        /// Generally accessible anytime there is a connection to an instrument
        /// Created while fitting session is in process and fitting over
        /// This is where it is set in a live fitting:
        /// OnProgrammerConnectionOpened->TryToOpenConnection = when a connection task is run
        /// OnDisconnect = lost connection or session ended
        /// </summary>
        public virtual IFirmwareControl FirmwareControl { get; protected set; }

        private IMarketedHearingAidController _marketedHearingAidController;

        /// <summary>
        /// The change event fires only when the reference actually changes; assigning the same
        /// controller again raises nothing.
        /// </summary>
        public IMarketedHearingAidController MarketedHearingAidController
        {
            get { return _marketedHearingAidController; }
            protected set
            {
                if (_marketedHearingAidController != value)
                {
                    _marketedHearingAidController = value;
                    _marketedHearingAidControllerChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Stored in a WeakMulticastDelegate field, and subscribers are added and removed through
        /// its static helpers instead of a plain event field.
        /// </summary>
        private WeakMulticastDelegate<EventHandler> _marketedHearingAidControllerChanged;
        [WeakEvent("_marketedHearingAidControllerChanged")]
        public event EventHandler MarketedHearingAidControllerChanged
        {
            add { WeakMulticastDelegate<EventHandler>.Add(ref _marketedHearingAidControllerChanged, value); }
            remove { WeakMulticastDelegate<EventHandler>.Remove(ref _marketedHearingAidControllerChanged, value); }
        }

        /// <summary>
        /// Assigned by CreateMHACAsync from the controller, and cleared by OnDisconnected outside a
        /// fitting and by ResetDeviceModel.
        /// </summary>
        public IVirtualHearingAid VirtualHearingAid { get; protected set; }

        protected ILastKnownProtocolCommandStateManager LastKnownProtocolCommandStateManager { get; }
        /// <summary>
        /// The same manager object exposed through its read-only interface.
        /// </summary>
        public ILastKnownProtocolCommandStateProvider LastKnownProtocolCommandStateProvider => LastKnownProtocolCommandStateManager;

        public bool IsLegacyInspireProduct { get; internal set; }

        /// <summary>
        /// Gets the unique device identifier, which is retrieved through the ups, ubm, or uds
        /// services depending on what is supported.
        /// </summary>
        public string UniqueDeviceId { get; internal set; }

        /// <summary>
        /// Generally accessible anytime there is a connection to an instrument
        /// Created while fitting session is in process and fitting over, like FirmwareconfigurationVersion
        /// </summary>
        public FirmwareConfigurationVersion FirmwareConfigurationVersion { get; protected set; }

        /// <summary>
        /// Generally accessible anytime there is a connection to an instrument.
        /// Created first, while still in connect and creation tag mode, so creation may not work.
        /// But creation or connection would have to work for this to be populated
        /// </summary>
        private FirmwareVersion _firmwareVersion;
        /// <summary>
        /// Assigning a firmware version drops the cached upgrade path, so FirmwareUpgradeInfo
        /// recomputes it for the new version on the next read.
        /// </summary>
        public FirmwareVersion FirmwareVersion
        {
            get => _firmwareVersion;
            protected set
            {
                _firmwareVersion = value;
                _firmwareUpgradeInfo = null;
            }
        }

        /// <summary>
        /// Used by UpdateFirmware for Device Specific information
        /// </summary>
        public IFittingConfigurationFeature FittingConfiguration => VirtualHearingAid?.GetComponent<IFittingConfigurationFeature>();

        #region State Listeners




        /// <summary>
        /// Called when a connection task has run successfully
        /// </summary>
        public void OnConnected()
        {
            // Only legacy products report read progress on connect. Other products report it from
            // CreateFWControlAsync and CreateMHACAsync once reading has happened.
            if (IsLegacyInspireProduct)
            {
                FireHearingAidReadProgressUpdate();
            }
        }


        /// <summary>
        /// Called anytime a connection task is run and an exception occurs, 
        /// to disable the connection and set up a noconnection state
        /// </summary>
        public virtual void OnDisconnected()
        {
            // Do not perform additional actions if the aid state is not initialized (except for Inspire at this time).
            if (!IsLegacyInspireProduct && VirtualHearingAid == null && LiveFittingInfo == null && FirmwareControl == null &&
                !InstrumentConnectionStatusProvider.InstrumentConnectionStatus.IsConnected())
            {
                // Pre-initialization BLE disconnected mode issue: reset connection for remote BLE models if permanently disconnected.
                if (this is RemoteDeviceModel && DeviceConnectionManager.FittingConnectionStatus == FittingConnectionStatus.PermanentlyDisconnected)
                {
                    // A remote model whose fitting connection is permanently disconnected still
                    // has its connection closed even though nothing else was initialized.
                    DeviceConnectionManager.CloseConnection();
                }

                // Nothing was initialized and the aid is not connected, so there is nothing to
                // tear down.
                return;
            }

            // Clears the failure and legacy flags before teardown, so
            // HearingAidInitializationState reads NotInitialized or InProgress afterwards unless a
            // controller remains.
            ResetHearingAidInitializationState();

            // Binaural references are touched only when every device model of the programmer is in
            // fitting.
            if (_getIsInFittingSession())
            {
                // If all devices are in fitting, destroy binaural session references.
                // LiveHA2DEMO-12282 Destroy references if exiting fitting.
                // LiveHA2DEMO-12800 Destroy references if disconnected but do not exit fitting.
                if (ProgrammerModel.DeviceModels.All(dm => dm.FittingConnectionStatusProvider.FittingConnectionStatus.IsInFitting()))
                {
                    // A failure here is logged and swallowed so the rest of the disconnect
                    // teardown still runs.
                    try
                    {
                        // Need to do a full binaural disconnection if we are exiting fitting.
                        if (IsExitLiveFittingInProgress)
                        {
                            // IsExitLiveFittingInProgress is still true while ExitLiveFittingAsync
                            // calls DisconnectDevices, which selects this full teardown instead of
                            // the live-connected one.
                            BinauralHearingAidConnector.DisconnectAllBinauralReferences(
                                ProgrammerModel.DeviceModels.Left.MarketedHearingAidController?.HearingAidController,
                                ProgrammerModel.DeviceModels.Right.MarketedHearingAidController?.HearingAidController);
                        }
                        else
                        {
                            BinauralHearingAidConnector.DisconnectLiveConnectedBinauralReferences(
                                ProgrammerModel.DeviceModels.Left.MarketedHearingAidController?.HearingAidController,
                                ProgrammerModel.DeviceModels.Right.MarketedHearingAidController?.HearingAidController);
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Common().Error(nameof(DeviceModel), FormattableString.Invariant($@"Failed to disconnect binaural references."), e);
                    }
                }
            }

            // The receiver listener must be detached while FirmwareControl is still set, because
            // StopListeningForReceiverChange finds the component through it.
            StopListeningForReceiverChange();
            SetParameterValueIsOutOfRangeNotifier(null);

            // The identifier set is cleared under the same lock OnParameterValueIsOutOfRange uses,
            // so a late notification cannot interleave with the clear.
            lock (_outOfRangeIdentifierLock)
            {
                OutOfRangeParameterIdentifiers.Clear();
            }

            AnyParameterValueIsOutOfRange = false;

            // Read before CloseConnection below, and passed on to the reconnection tasks.
            var isPermanentlyDisconnected = _deviceConnectionManager.FittingConnectionStatus == FittingConnectionStatus.PermanentlyDisconnected;

            if (isPermanentlyDisconnected)
            {
                // The firmware control is disposed only on a permanent disconnect; otherwise the
                // reference is just dropped.
                FirmwareControl?.Dispose();
            }

            ParameterAccessor = null;
            FirmwareControl = null;

            DeviceConnectionManager.CloseConnection();

            // Detaches the handler CreateMHACAsync attached, so a reused virtual hearing aid does
            // not call into this model twice.
            if (VirtualHearingAid != null)
            {
                VirtualHearingAid.HearingAidConfigurationChangeComplete -= VirtualHearingAid_HearingAidConfigurationChangeComplete;
            }

            // Outside a live fitting the controller and its configuration are discarded. During a
            // fitting the virtual hearing aid and configuration stay available for live
            // disconnected mode.
            if (LiveFittingInfo == null)
            {
                MarketedHearingAidController?.HearingAidController.Dispose();
                VirtualHearingAid = null;
                MarketedHearingAidConfiguration = null;
            }

            // The controller reference is cleared in both cases; a fitting still reaches the old
            // controller through LiveFittingInfo.
            MarketedHearingAidController = null;

            // During a silent reconnect no managed reconnection tasks are scheduled.
            if (!IsPerformingSilentReconnect)
            {
                if (_communicationsManager is IInternalCommunicationsManager mgr)
                {
                    // The work is posted through BeginInvoke and the returned task is not awaited,
                    // so OnDisconnected returns before the reconnection tasks run.
                    mgr.BeginInvoke.BeginInvoke(() =>
                    {
                        // launch an async task to perform the communications tasks seperately from Dispose()
                        // MUST NOT AWAIT in this context, or power down may not be closed!
                        PerformManagedReconnectionCommunicationsTasksAsync(isPermanentlyDisconnected);
                    });
                }
            }
        }

        /// <summary>
        /// The default does nothing; derived models supply the actual reconnection communication.
        /// </summary>
        protected virtual Task PerformManagedReconnectionCommunicationsTasksAsync(bool isPermanentlyDisconnected)
        {
            return Task.CompletedTask;
        }

        #endregion

        #region Feature & Hearing Aid Properties

        /// <summary>
        /// Is hearing aid in update firmware mode
        /// </summary>
        public bool FirmwareUpgradeInProgress => FittingConfiguration?.IsFirmwareUpdateInProgress ?? ParameterAccessor?.FirmwareUpdateInProgress ?? false;
        #endregion

        #region HearingAidLockCode
        public bool IsHearingAidLockCodeDefined => FittingConfiguration?.HearingAidLockCode != 0;
        /// <summary>
        /// raised when the hearing aid lock code value changes. useful for binding, since the View gets the hearing aid
        /// lock code from the view model and immediately converts to a string
        /// </summary>
        public event EventHandler HearingAidLockCodeChanged;

        /// <summary>
        /// Raised only by the HearingAidLockCode setter after a successful write to the fitting
        /// configuration.
        /// </summary>
        private void OnHearingAidLockCodeChanged()
        {
            HearingAidLockCodeChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        ///     Hearing Aid Lock Code associated with this MarketedHearingAidController
        /// </summary>
        public string HearingAidLockCode
        {
            // The fitting configuration is preferred, and the parameter accessor is used when no
            // virtual hearing aid is present.
            get
            {
                int? val = FittingConfiguration?.HearingAidLockCode ?? ParameterAccessor?.HearingAidLockCode;

                // With neither source available the code reads as an empty string, not "0000".
                if (val == null)
                {
                    return string.Empty;
                }

                // Pads to four digits. For example, 42 becomes "0042". A value with more than four
                // digits is not truncated.
                return val.Value.ToString(CultureInfo.InvariantCulture)
                    .PadLeft(4, '0');
            }

            set
            {
                // Text that does not parse as an integer, or a missing fitting configuration, is
                // ignored without an error or an event.
                if (!int.TryParse(value, out var hearingAidLockCode) || FittingConfiguration == null)
                {
                    return;
                }

                // Only 0 to 9999 is accepted. For example, "12345" and "-1" parse but are dropped
                // silently.
                if (hearingAidLockCode is >= 0 and < 10000)
                {
                    FittingConfiguration.HearingAidLockCode = hearingAidLockCode;
                    OnHearingAidLockCodeChanged();
                }
            }
        }
        #endregion

        #region SCIF


        public event EventHandler<PositionChangedEventArgs<bool>> ScifStateChanged;

        /// <summary>
        /// Forwards the SCIF switch's position change with this model as sender; subscribed in
        /// BindMhacToLiveFitting.
        /// </summary>
        private void IsScifEnabled_PositionChanged(object sender, PositionChangedEventArgs<bool> e)
        {
            ScifStateChanged?.Invoke(this, e);
        }

        #endregion

        /// <summary>
        /// The device model's components (configuration, connection activity, reconnection plans,
        /// controller management) are the interfaces it implements itself; another type gives default.
        /// </summary>
        public T GetDeviceModelComponent<T>() => this is T component ? component : default;

        #region Live Fitting Mode

        /// <summary>
        /// Only a snapshot of LiveFittingInfo is exposed, not the mutable field.
        /// </summary>
        public ILiveFittingInfo LiveFittingInfo => _liveFittingInfo;

        public bool ResetOnFittingExit => _resetOnFittingExit;

        /// <summary>
        /// Expects the controller, if any, to have been created already; its state is captured into
        /// a new LiveFittingInfo.
        /// </summary>
        public async Task EnterLiveFittingAsync()
        {
            // Some fitting types may run without a controller; this only logs that case and
            // continues.
            if (CommunicationsManager.FittingType.FittingIsValidWithoutHearingAidController() && MarketedHearingAidController == null)
            {
                Logger.Common().LogMessage(nameof(DeviceModel), LogLevel.Debug, FormattableString.Invariant($@"Entering Fitting without hearing aid controller for {LoggingIdentity}"));
            }

            Logger.Common().LogMessage(nameof(DeviceModel), LogLevel.Debug, FormattableString.Invariant($@"{LoggingIdentity} Starting Live Fitting."));

            // The snapshot keeps the unique id of the aid that started the fitting.
            // CreateFWControlAsync compares against it to detect a different aid on reconnection.
            _liveFittingInfo = new LiveFittingInfo(MarketedHearingAidController, VirtualHearingAid, LiveDeviceIdentity, UniqueDeviceId);
            // Marks the aid connected and refreshes State before the fitting status changes.
            UpdateInstrumentConnectionStatus(InstrumentConnectionStatus.Connected);
            BindMhacToLiveFitting(MarketedHearingAidController);

            // Must follow the assignment of _liveFittingInfo; otherwise IsInLiveFitting is false
            // and UpdateFittingConnectionStatus returns without effect.
            UpdateFittingConnectionStatus(FittingConnectionStatus.ConnectedInFitting);

            _eventNotificationProvider = new EventNotificationEventProvider(InstrumentConnectionStatusProvider);

            // Protocol command state is synchronised before event notifications are subscribed, so
            // incoming notifications apply to synced state.
            await LastKnownProtocolCommandStateManager.SyncStateForFittingStartAsync().ConfigureAwait(false);

            // Requires a live device connection with a protocol at this point.
            _eventNotificationProvider.SubscribeToEnsEvents(DeviceConnectionManager.DeviceConnection.Protocol);

            StartEnterLiveFittingBackgroundTasks();
        }

        /// <summary>
        /// Shared by entry and reconnection: first-read registration, bond info caching, scatternet
        /// update and the debugger log task.
        /// </summary>
        protected void StartEnterLiveFittingBackgroundTasks()
        {
            // Registration runs on a background task and is not awaited.
            BackgroundTask.Run(() => FirstReadTracker.RegisterInstrumentBeingReadOrOpened(MarketedHearingAidConfiguration, NGDataUtils.GetCatalogId()),
                nameof(StartEnterLiveFittingBackgroundTasks));

            // If autodetecting (force read feature) occurred, bond info should now be populated
            CacheBondInfo();

            // False marks a fresh fitting start; CreateMHACAsync passes true on reconnection.
            UpdateScatternetStateIfNeeded(false);

            // Executes a long-running task in the background which continuously writes the log contents of the super debugger log 
            var superDebuggerLogWriteTask = new TaskWriteSuperDebuggerLogs(Side, HearingAidExceptionLogger.Common);
            // Not awaited. The task is tracked in _longRunningTasks and stopped through the
            // session cancellation token when the fitting is exited.
            ExecuteLongRunningCommunicationsTaskAsync(superDebuggerLogWriteTask);
        }

        /// <summary>
        /// The default does nothing; derived models override it to adjust scatternet state.
        /// </summary>
        protected virtual void UpdateScatternetStateIfNeeded(bool isReconnect)
        {
        }

        /// <summary>
        /// Attaches this model's handlers to the controller's feature, indicator and SCIF events.
        /// UnbindMhacFromLiveFitting must be called with the same controller to detach them.
        /// </summary>
        private void BindMhacToLiveFitting(IMarketedHearingAidController mhac)
        {
            // Fittings that are valid without a controller have nothing to bind.
            if (mhac == null)
            {
                return;
            }

            // Feature settings changed
            mhac.HearingAidController.FeatureStateChanged += HearingAidController_FeatureStateChanged;

            // Indicators
            mhac.HearingAidController.GetComponent<IIndicatorPhraseLoadingService>()?.Tee(service =>
                    {
                        service.DownloadStarted += IndicatorPhraseServiceOnDownloadStarted;
                        service.DownloadComplete += IndicatorPhraseServiceOnDownloadComplete;
                    });
            mhac.HearingAidController.VirtualHearingAid.GetComponent<IIndicatorsFeature>()?.Tee(feature =>
                    {
                        feature.SpeechLanguageDownloadStarted += IndicatorsFeatureOnSpeechLanguageDownloadStarted;
                        feature.SpeechLanguageDownloadComplete += IndicatorsFeatureOnSpeechLanguageDownloadComplete;
                    });

            // SCIF state
            mhac.HearingAidController.VirtualHearingAid.GetComponent<IFittingConfigurationFeature>()?.IsScifEnabled?.Tee(isScifEnabled =>
                isScifEnabled.PositionChanged += IsScifEnabled_PositionChanged
            );
        }

        private void VirtualHearingAid_HearingAidConfigurationChangeComplete(object sender, EventArgs e)
        {
            // The marketed hearing aid configuration is reloaded since the part number may have changed and we want it to reflect the updated value
            if (MarketedHearingAidController.MarketedHearingAidConfigurationKey.HearingAidConfigurationId != MarketedHearingAidConfiguration.ToMarketedHearingAidConfigurationKey().HearingAidConfigurationId)
            {
                // Reloads the configuration only when the configuration id differs from the one
                // currently held.
                MarketedHearingAidConfiguration = MarketedHearingAidController.MarketedHearingAidConfigurationKey.GetMarketedConfiguration();
            }

            // The change may affect whether the aid counts as in fitting, so State is recomputed.
            RefreshInstrumentState();
        }

        /// <summary>
        /// Runs as a long-running task, so exiting the fitting can cancel it. The configuration is
        /// replaced with the task's result whatever the returned success flag is.
        /// </summary>
        public async Task RefreshMarketedHearingAidConfigurationAsync()
        {
            var marketedConfigurationTask = new TaskReadMarketedHearingAidConfiguration(Side);
            await ExecuteLongRunningCommunicationsTaskAsync(marketedConfigurationTask)
                .ConfigureAwait(false);

            MarketedHearingAidConfiguration = marketedConfigurationTask.Result;
        }

        /// <summary>
        /// Each feature change marks pending changes and, when the right aid is connected in
        /// fitting, asks the side's device state machine to write.
        /// </summary>
        private void HearingAidController_FeatureStateChanged(object sender, EventArgs e)
        {
            // During firmware update, feature changes are neither tracked nor written.
            if (CommunicationsManager.FittingType == FittingType.UpdateFirmware)
            {
                return;
            }

            // The flag is set before the connection check, so changes made while disconnected
            // still count as pending.
            HasPendingChangesToWrite = true;

            if (!IsCurrentlyConnectedInstrumentInFitting)
            {
                return;
            }

            // If the aid turns out to be disconnected, the model is forced into live disconnected
            // mode instead of writing.
            DoWithConnectionCheck(() =>
            {
                CommunicationsManager.ProgrammerStateMachine.DeviceStateMachines[Side]?.PerformWrite(true);
            });
        }
        #endregion

        #region Exit Live Fitting

        /// <summary>
        /// Also read by OnDisconnected to choose a full binaural teardown while the exit is
        /// running.
        /// </summary>
        public bool IsExitLiveFittingInProgress { get; private set; }

        /// <summary>
        /// A second call while an exit is running returns immediately. Teardown in the finally
        /// block runs even when a step fails.
        /// </summary>
        public async Task ExitLiveFittingAsync(bool shuttingDown = false, bool skipReinit = false, bool stopDeviceStateMachine = true)
        {
            if (IsExitLiveFittingInProgress)
            {
                return;
            }
            IsExitLiveFittingInProgress = true;

            // Cancels the long-running tasks before anything else, so they stop using the
            // connection that is about to be reset.
            RequestLongRunningTaskCancellation();
            // Setting as a local variable, since this.LiveFittingInfo will be set to null while we await.
            var hac = LiveFittingInfo?.MarketedHearingAidController?.HearingAidController;

            try
            {
                // Marks the fitting connection permanently disconnected first, so IsInLiveFitting
                // is false for the rest of the exit.
                DeviceConnectionManager.SetFittingConnectionStatus(FittingConnectionStatus.PermanentlyDisconnected);

                if (MarketedHearingAidController != null)
                {
                    // Writes pending parameter changes through the captured controller before its
                    // handlers are unbound.
                    await CompletePendingChangesAsync(hac).ConfigureAwait(false);
                    UnbindMhacFromLiveFitting(MarketedHearingAidController);
                }

                // Store bond info, if aid is removed.
                if (HearingAidInitializationState == HearingAidInitializationState.Removed)
                {
                    // Bond info is cached only when the aid was removed from the fitting.
                    CacheBondInfo();
                }

                // Reset aid if update firmware was in progress, or device model was told to.
                var resetOnExit = _resetOnFittingExit; // Can be set to true by FW control creation
                // A reset is considered after firmware update fittings, or when firmware-control
                // creation found an image switch.
                if (CommunicationsManager.FittingType == FittingType.UpdateFirmware || resetOnExit)
                {
                    if (DeviceConnectionManager.InstrumentConnectionStatus == InstrumentConnectionStatus.Connected)
                    {
                        // Without a prior request, the firmware update status is read to see if an
                        // image switch is under way.
                        if (!resetOnExit)
                        {
                            // Check if an image switch is in progress before resetting
                            var taskGetDFUStatus = new TaskDFUGetFirmwareUpdateStatus(Side);
                            var success = await TaskRunner.ExecuteTaskAsync(taskGetDFUStatus).ConfigureAwait(false);
                            // A failed status read leaves the flag unchanged. For example, success
                            // false gives false even if a stale state reports a switch.
                            resetOnExit |= success && TaskDFUGetFirmwareUpdateStatus.IsImageSwitchInProgress(taskGetDFUStatus.Result.State);
                        }
                        if (resetOnExit)
                        {
                            // Resetting the aid is done only while the instrument is connected.
                            var taskResetAid = new TaskDFUResetAid(Side, BasicLogManager.GetLogger(typeof(IDeviceModel)));
                            await TaskRunner.ExecuteTaskAsync(taskResetAid).ConfigureAwait(false);
                        }
                    }
                }

                // Reinitialization is skipped after a reset and when there is no protocol.
                if (!skipReinit)
                {
                    // This is only a software disconnect, so devices are still connected. These same devices will be used for tag mode.
                    if (DeviceConnectionManager.DeviceConnection?.Protocol != null && !resetOnExit)
                    {
                        await RunReinitializeDeviceTaskAsync(shuttingDown).ConfigureAwait(false);
                    }
                }
            }
            finally
            {
                // Cleared before DisconnectDevices so OnDisconnected takes the non-fitting path
                // and disposes the controller and virtual hearing aid.
                _liveFittingInfo = null;

                // Disposing and nulling the source makes the next session's first long-running
                // task create a fresh, uncancelled token.
                lock (_longRunningTasksLock)
                {
                    _thisAidExitSessionCancellationTokenSource?.Dispose();
                    _thisAidExitSessionCancellationTokenSource = null;
                }

                try
                {
                    // The side's state machine is stopped and waited for before disconnecting, so
                    // it cannot start another write during teardown.
                    if (stopDeviceStateMachine)
                    {
                        var deviceStateMachine = CommunicationsManager.ProgrammerStateMachine?.DeviceStateMachines[Side];
                        deviceStateMachine?.Stop();
                        deviceStateMachine?.WaitForFinished();
                    }

                    // The existing comment gives the order; failures in these steps are logged and
                    // do not stop the reset below.
                    DisconnectDevices(); // Disconnect must occur before HAC dispose
                    (hac as IDisposable)?.Dispose();
                }
                catch (Exception e)
                {
                    Logger.Common().Error(nameof(DeviceModel), FormattableString.Invariant($@"{LoggingIdentity} Unexpected exception during {nameof(ExitLiveFittingAsync)}."), e);
                }

                // Cleared only after DisconnectDevices, so OnDisconnected still sees the exit in
                // progress.
                IsExitLiveFittingInProgress = false;
                // Always runs last, returning the model to its default state whether or not the
                // steps above succeeded.
                ResetDeviceModel();
            }
        }

        /// <summary>
        /// Remote fitting programmers skip reinitialization entirely.
        /// </summary>
        public virtual async Task RunReinitializeDeviceTaskAsync(bool isSoftwareShuttingDown)
        {
            if (!ProgrammerModel.IsAnyRemoteFittingProgrammer)
            {
                var reInitializeTask = new TaskReinitialize(Side, !isSoftwareShuttingDown);
                // Any tracked long-running tasks must finish or fail before the reinitialize task
                // uses the connection.
                await WaitForLongRunningTasksToEndAsync().ConfigureAwait(false);
                await TaskRunner.ExecuteTaskAsync(reInitializeTask).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Lazily creates the source, so every task started between creation and exit shares one
        /// token. After cancellation the same cancelled token is returned until the source is
        /// disposed.
        /// </summary>
        private CancellationToken GetLongRunningTaskCancellationToken()
        {
            lock (_longRunningTasksLock)
            {
                if (_thisAidExitSessionCancellationTokenSource == null)
                {
                    _thisAidExitSessionCancellationTokenSource = new CancellationTokenSource();
                }

                return _thisAidExitSessionCancellationTokenSource.Token;
            }
        }

        private void RequestLongRunningTaskCancellation()
        {
            lock (_longRunningTasksLock)
            {
                _thisAidExitSessionCancellationTokenSource?.Cancel();
            }
        }

        /// <summary>
        /// Waits on a snapshot taken under the lock; tasks registered afterwards are not awaited.
        /// An empty snapshot completes at once.
        /// </summary>
        protected async Task WaitForLongRunningTasksToEndAsync()
        {
            Task[] tasks = null;

            lock (_longRunningTasksLock)
            {
                tasks = _longRunningTasks.ToArray();
            }

            try
            {
                // Cancellation and task failures are logged here, not rethrown to the caller.
                await Task.WhenAll(tasks).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Logger.Common().Error(nameof(DeviceModel), FormattableString.Invariant($@"{LoggingIdentity} Unexpected exception while waiting for long-running tasks to complete."), e);
            }
        }

        private readonly object _longRunningTasksLock = new object();
        /// <summary>
        /// Registered by UsingLongRunningTask and cleared in ResetDeviceModel.
        /// </summary>
        private IList<Task> _longRunningTasks = new List<Task>();

        /// <summary>
        /// Registers the task and returns an object whose disposal removes it again, so a task
        /// stays visible to WaitForLongRunningTasksToEndAsync only while it is awaited.
        /// </summary>
        private IDisposable UsingLongRunningTask(Task task)
        {
            lock (_longRunningTasksLock)
            {
                _longRunningTasks.Add(task);
            }

            return new DisposableTransaction(() =>
            {
                lock (_longRunningTasksLock)
                {
                    _longRunningTasks.Remove(task);
                }
            });
        }

        /// <summary>
        /// Starts the task with the session token, registers it, and returns the runner's success
        /// flag after it completes.
        /// </summary>
        private async Task<bool> ExecuteLongRunningCommunicationsTaskAsync(ICommunicationsTask task)
        {
            var taskToBeExecuted = TaskRunner.ExecuteTaskAsync(task, GetLongRunningTaskCancellationToken());

            using (UsingLongRunningTask(taskToBeExecuted))
            {
                return await taskToBeExecuted.ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Generic overload for tasks that produce a result; the caller reads the result from the
        /// task object afterwards.
        /// </summary>
        private async Task<bool> ExecuteLongRunningCommunicationsTaskAsync<T>(ICommunicationsTask<T> task)
        {
            var taskToBeExecuted = TaskRunner.ExecuteTaskAsync(task, GetLongRunningTaskCancellationToken());

            using (UsingLongRunningTask(taskToBeExecuted))
            {
                return await taskToBeExecuted.ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The default does nothing; derived models store bond information.
        /// </summary>
        protected virtual void CacheBondInfo()
        {
        }

        /// <summary>
        /// Returns every per-aid field to its constructor state. Called at the end of
        /// ExitLiveFittingAsync, so overrides should call the base.
        /// </summary>
        protected virtual void ResetDeviceModel()
        {
            // State
            ResetHearingAidInitializationState();
            // Clears the protocol command state synced at fitting start or reconnection.
            LastKnownProtocolCommandStateManager.ClearState();
            _isReadInProgress = false;

            LiveDeviceIdentity = null;
            _liveFittingInfo = null;
            StartFittingAid = null;

            SetParameterValueIsOutOfRangeNotifier(null);

            // Device Info
            FirmwareControl = null;
            FirmwareConfigurationVersion = null;
            FirmwareVersion = null;
            ParameterAccessor = null;
            MarketedHearingAidConfiguration = null;
            MarketedHearingAidController = null;
            VirtualHearingAid = null;
            WirelessIdentity = null;
            UniqueDeviceId = null;

            // Reconnection
            ReconnectionPlan = _defaultReconnectHearingAidPlan;

            // The connection manager is reset after all model references are gone.
            DeviceConnectionManager.ResetDeviceConnectionManager();

            _eventNotificationProvider?.Dispose();
            _eventNotificationProvider = null;

            // Removes any remaining tracked tasks without waiting for them.
            lock (_longRunningTasksLock)
            {
                _thisAidExitSessionCancellationTokenSource?.Dispose();
                _thisAidExitSessionCancellationTokenSource = null;
                _longRunningTasks.Clear();
            }

            _resetOnFittingExit = false;
        }

        /// <summary>
        /// Clears all inputs of HearingAidInitializationState except _isReadInProgress and the
        /// controller and firmware references.
        /// </summary>
        protected void ResetHearingAidInitializationState()
        {
            IsLegacyInspireProduct = false;
            _excludedFromFitting = false;
            _unableToReadFirmware = false;
            MHACCreationFailed = false;
            _initializationAborted = false;
            _hasUserBeenNotifiedOfFailedInitializationState = false;
            _incorrectSessionSide = false;
        }

        /// <summary>
        /// Mirror of BindMhacToLiveFitting. It also clears indicator progress, because completion
        /// events from this controller can no longer arrive.
        /// </summary>
        private void UnbindMhacFromLiveFitting(IMarketedHearingAidController mhac)
        {
            mhac.HearingAidController.FeatureStateChanged -= HearingAidController_FeatureStateChanged;

            // Indicators
            mhac.HearingAidController.GetComponent<IIndicatorPhraseLoadingService>()?.Tee(service =>
            {
                service.DownloadStarted -= IndicatorPhraseServiceOnDownloadStarted;
                service.DownloadComplete -= IndicatorPhraseServiceOnDownloadComplete;
            });
            mhac.HearingAidController.VirtualHearingAid.GetComponent<IIndicatorsFeature>()?.Tee(feature =>
            {
                feature.SpeechLanguageDownloadStarted -= IndicatorsFeatureOnSpeechLanguageDownloadStarted;
                feature.SpeechLanguageDownloadComplete -= IndicatorsFeatureOnSpeechLanguageDownloadComplete;
            });
            ResetIndicatorCommunicationsTaskInProgress();

            // SCIF state
            mhac.HearingAidController.VirtualHearingAid.GetComponent<IFittingConfigurationFeature>()?.IsScifEnabled?.Tee(isScifEnabled =>
                isScifEnabled.PositionChanged -= IsScifEnabled_PositionChanged
            );
        }

        /// <summary>
        /// Reads the aid's firmware and fills the firmware control, parameter accessor, unique id
        /// and configuration. On failure it records the state and rethrows.
        /// </summary>
        public async Task CreateFWControlAsync()
        {
            try
            {
                // The update status is checked except when already in a live firmware update
                // fitting.
                if (LiveFittingInfo == null || CommunicationsManager.FittingType != FittingType.UpdateFirmware)
                {
                    var getFirmwareUpdateStatusTask = new TaskDFUGetFirmwareUpdateStatus(Side);
                    await TaskRunner.ExecuteTaskAsync(getFirmwareUpdateStatusTask).ConfigureAwait(false);
                    var getFirmwareUpdateStatusException = getFirmwareUpdateStatusTask.Exception;
                    if (getFirmwareUpdateStatusException != null)
                    {
                        // A failed status read aborts creation with the task's own exception.
                        throw getFirmwareUpdateStatusException;
                    }

                    if (TaskDFUGetFirmwareUpdateStatus.IsImageSwitchInProgress(getFirmwareUpdateStatusTask.Result.State))
                    {
                        // Requests an aid reset when the fitting is exited, before aborting
                        // creation.
                        _resetOnFittingExit = true;
                        throw new Exception(@"Attempt to start a fitting when firmware update is in progress.");
                    }
                }

                // Previous configuration and firmware control are cleared first, so a failure
                // below does not leave stale values.
                MarketedHearingAidConfiguration = null;
                FirmwareControl = null;

                // Versions come from the connection, not from the firmware control.
                FirmwareConfigurationVersion = DeviceConnectionManager.DeviceConnection.FirmwareConfigurationVersion;
                FirmwareVersion = DeviceConnectionManager.DeviceConnection.FirmwareVersion;

                var taskCreateFirmwareControl = new TaskCreateFirmwareControl(Side);
                await ExecuteLongRunningCommunicationsTaskAsync(taskCreateFirmwareControl);

                // The task reports failure through its Exception property, which is rethrown here
                // to reach the catch block.
                if (taskCreateFirmwareControl.Exception != null)
                {
                    throw taskCreateFirmwareControl.Exception;
                }

                FirmwareControl = taskCreateFirmwareControl.FirmwareControl;
                ParameterAccessor = taskCreateFirmwareControl.DirectParameterAccess;
                UniqueDeviceId = taskCreateFirmwareControl.UniqueDeviceId;

                // An aid that is not final programmed is treated as being in firmware update and
                // aborts creation.
                if (!ParameterAccessor.AidIsFinalProgrammed)
                {
                    throw new Exception(UITranslator.GetString(ProFitStringKeys.EngAidInFwUpdate));
                }

                if (LiveFittingInfo != null)
                {
                    // True when the reconnected aid's id differs from the one captured when the
                    // fitting began.
                    LiveFittingInfo.WrongDeviceConnected = (LiveFittingInfo.UniqueDeviceId != this.UniqueDeviceId);
                }

                // Out-of-range notifications come from the new firmware control's digital
                // parameter access.
                SetParameterValueIsOutOfRangeNotifier(FirmwareControl.GetComponent<IDigitalParameterAccess>());

                UpdateWirelessIdentifyIfNecessary(taskCreateFirmwareControl);

                await RefreshMarketedHearingAidConfigurationAsync().ConfigureAwait(false);

                // Aid-specific firmware setup is skipped when a different aid has been connected
                // into the fitting.
                if (LiveFittingInfo?.WrongDeviceConnected != true)
                {
                    AdditionalFirmwareSetupIfNecessary();
                }

                FireHearingAidReadProgressUpdate();
            }
            catch (Exception ex)
            {
                // Firmware-read failure is recorded only if the aid is still connected; a
                // disconnect during reading leaves the flag unset.
                if (InstrumentConnectionStatusProvider.InstrumentConnectionStatus.IsConnected())
                {
                    UnhandledExceptionManager.Instance.HandleUnhandledException(ex, nameof(CreateFWControlAsync));

                    _hasUserBeenNotifiedOfFailedInitializationState = true;

                    // The exception is already handled above, so the recording call is told not to
                    // handle it again.
                    SetForFirmwareReadException(ex, false);
                }

                // With the flag set, only wired models also pass the exception to the
                // communications manager. With the flag unset, every model passes it.
                if (!_unableToReadFirmware || this is WiredDeviceModel)
                {
                    // Note that we will not display the exception to end users if this is wired and we were turned off at startup (never told them aid was connected in the first place)
                    CommunicationsManager.HandleExceptionIfNeeded(Side, ex);
                }

                // Exception needed to bail and remove fitting connection status
                throw;
            }
        }

        /// <summary>
        /// Performs any aid-model specific actions during firmware setup. For example, Bonanza inverts
        /// the data of the FirmwareGPIOBehavior parameter when the power button emulation is disabled.
        /// </summary>
        protected virtual void AdditionalFirmwareSetupIfNecessary()
        {
        }

        /// <summary>
        /// The default does nothing; derived models may update WirelessIdentity from the task.
        /// </summary>
        protected virtual void UpdateWirelessIdentifyIfNecessary(TaskCreateFirmwareControl taskCreateFirmwareControl)
        {
        }

        /// <summary>
        /// Builds the marketed hearing aid controller. During a live fitting it also swaps the new
        /// controller into the session.
        /// </summary>
        public async Task CreateMHACAsync()
        {
            // LiveFittingInfo is passed so the task can work against the running fitting; it is
            // null outside a fitting.
            var taskCreateHearingAidController = new TaskCreateMarketedHearingAidController(Side, _patientDataProvider, LiveFittingInfo);

            try
            {
                var success = await ExecuteLongRunningCommunicationsTaskAsync(taskCreateHearingAidController).ConfigureAwait(false);
                // The task's result is kept only when the runner reports success.
                MarketedHearingAidController = success ? taskCreateHearingAidController.Result : null;

                if (taskCreateHearingAidController.Exception != null)
                {
                    throw taskCreateHearingAidController.Exception;
                }

                // Also used in OnDisconnected, which detaches this configuration-change handler.
                VirtualHearingAid = MarketedHearingAidController?.HearingAidController.VirtualHearingAid;
                VirtualHearingAid.HearingAidConfigurationChangeComplete += VirtualHearingAid_HearingAidConfigurationChangeComplete;
            }
            catch (Exception ex)
            {
                // On any failure the controller reference is cleared, which raises the change
                // event if one was set.
                MarketedHearingAidController = null;

                if (InstrumentConnectionStatusProvider.InstrumentConnectionStatus.IsConnected())
                {
                    // Controller creation is marked failed only while connected. This also affects
                    // the check below.
                    MHACCreationFailed = true;
                    UnhandledExceptionManager.Instance.HandleUnhandledException(ex, nameof(CreateMHACAsync));

                    _hasUserBeenNotifiedOfFailedInitializationState = true;
                }

                // Connected non-wired models have already been handled above; disconnected or
                // wired models go to the communications manager.
                if (!MHACCreationFailed || this is WiredDeviceModel)
                {
                    // Note that we will not display the exception to end users if this is wired and we were turned off at startup (never told them the aid was connected in the first place)
                    CommunicationsManager.HandleExceptionIfNeeded(Side, ex);
                }

                // Read error and progress are raised before rethrowing, so subscribers see the
                // failed state.
                _hearingAidReadError?.Invoke(this, EventArgs.Empty);
                FireHearingAidReadProgressUpdate();

                // Device update fittings keep their current reconnection plan after a failure.
                if (!CommunicationsManager.FittingType.IsDeviceUpdate())
                {
                    RestoreDefaultReconnectionPlan();
                }

                // Exception needed to bail and note screen
                throw;
            }


            // A controller created while in a live fitting replaces the fitting's old controller.
            if (IsInLiveFitting)
            {
                // We are re-connecting during a live fitting.
                UnbindMhacFromLiveFitting(LiveFittingInfo.MarketedHearingAidController);
                // The old controller is unbound and disposed before LiveFittingInfo points at the
                // new one.
                LiveFittingInfo.MarketedHearingAidController.Dispose();
                _liveFittingInfo.UpdateNewMarketedHearingAidController(MarketedHearingAidController);

                ((IInternalCommunicationsManager)_communicationsManager).OnMHacCreatedForReconnection();

                BindMhacToLiveFitting(MarketedHearingAidController);

                // Protocol command state is synced for the reconnection before event notifications
                // are resubscribed.
                await LastKnownProtocolCommandStateManager.SyncStateForReconnectionAsync().ConfigureAwait(false);


                _eventNotificationProvider.SubscribeToEnsEvents(DeviceConnectionManager.DeviceConnection.Protocol);

                StartListeningForReceiverChange();

                // Mark dirty state if there are any changes. We will trigger a write later, during reconnection tasks.
                if (!_writeInProgress && MarketedHearingAidController != null)
                {
                    // Without a running write, pending values left in the new controller mark the
                    // model dirty for the write during reconnection tasks.
                    HasPendingChangesToWrite = MarketedHearingAidController.HearingAidController.GetPendingParameterValues().Any();
                }

                if (!CommunicationsManager.FittingType.IsDeviceUpdate())
                {
                    RestoreDefaultReconnectionPlan();
                }

                // True tells derived models that this is a reconnection, not a fitting start.
                UpdateScatternetStateIfNeeded(true);
            }

            FireHearingAidReadProgressUpdate();
        }

        public bool HasUserBeenNotifiedOfFailedInitializationState => _hasUserBeenNotifiedOfFailedInitializationState;

        /// <summary>
        /// Aggregates the possible values for hearing aid initialization. The value will determine the
        /// screen that will be displayed to the user after connection to a device.
        /// </summary>
        public HearingAidInitializationState HearingAidInitializationState
        {
            // Checks run in fixed priority. For example, a wrong session side wins over an
            // existing controller. With no controller and both firmware and controller failure
            // set, FwControlCreationFailed is returned. An aborted initialization with exclusion
            // gives Removed.
            get
            {

                if (_incorrectSessionSide)
                {
                    return HearingAidInitializationState.IncorrectSessionSide;
                }

                // Some fitting types count as complete once firmware control exists, even without
                // a controller.
                if (MarketedHearingAidController != null || (CommunicationsManager.FittingType.FittingIsValidWithoutHearingAidController() && FirmwareControl != null))
                {
                    return HearingAidInitializationState.Completed;
                }

                if (_unableToReadFirmware)
                {
                    return HearingAidInitializationState.FwControlCreationFailed;
                }

                if (MHACCreationFailed)
                {
                    return HearingAidInitializationState.MhacCreationFailed;
                }

                if (_initializationAborted)
                {
                    return _excludedFromFitting ? HearingAidInitializationState.Removed : HearingAidInitializationState.InitializationAborted;
                }

                if (_isReadInProgress)
                {
                    return HearingAidInitializationState.InProgress;
                }

                return HearingAidInitializationState.NotInitialized;
            }
        }

        /// <summary>
        /// Also marks the user as notified, so the failure is not reported again.
        /// </summary>
        public void SetIncorrectSessionSide()
        {
            _incorrectSessionSide = true;
            _hasUserBeenNotifiedOfFailedInitializationState = true;
        }

        /// <summary>
        /// Records a firmware-read failure. The exception goes to the communications manager only
        /// when handleException is true.
        /// </summary>
        public void SetForFirmwareReadException(Exception exception, bool handleException = true)
        {
            Logger.Common().LogMessage(nameof(DeviceModel), LogLevel.Debug, FormattableString.Invariant($@"{LoggingIdentity} Firmware Read Exception."));
            Logger.Common().Error(nameof(DeviceModel), FormattableString.Invariant($@"{LoggingIdentity} Firmware Read Exception."), exception);

            // This flag makes HearingAidInitializationState report FwControlCreationFailed unless
            // a controller exists or the session side is wrong.
            _unableToReadFirmware = true;

            if (handleException)
            {
                CommunicationsManager.HandleExceptionIfNeeded(Side, exception);
            }

            _hearingAidReadError?.Invoke(this, EventArgs.Empty);
            FireHearingAidReadProgressUpdate();
        }

        /// <summary>
        /// Set only when controller creation fails while the aid is connected; cleared by
        /// ResetHearingAidInitializationState.
        /// </summary>
        public bool MHACCreationFailed { get; private set; }

        /// <summary>
        /// Updates the hearing aid controller and ensures that a communications context is established if needed
        /// </summary>
        public virtual async Task UpdateHearingAidControllerAsync(IHearingAidController newHAC)
        {
            // A new controller is created at the end only if one existed before, so without a
            // prior controller only the firmware control and protocol are swapped.
            var hadMarketedHac = MarketedHearingAidController != null;

            if (hadMarketedHac)
            {
                UnbindMhacFromLiveFitting(MarketedHearingAidController);
                MarketedHearingAidController.Dispose();
                MarketedHearingAidController = null;
            }

            // Need to be removing the FirmwareControl before protocol gets disposed, otherwise FirmwareControl tries to dispose it again
            FirmwareControl?.Dispose();

            // The old protocol is disposed after the old firmware control, and replaced by the new
            // firmware control's protocol.
            DeviceConnectionManager.DeviceConnection?.Protocol?.Dispose();
            FirmwareControl = newHAC?.FirmwareControl;

            // A null newHAC, or one with no firmware control, leaves the connection without a
            // protocol.
            DeviceConnectionManager.DeviceConnection?.UpdateProtocol(FirmwareControl?.Protocol);

            // A connected device left without a protocol gets one recreated.
            if (DeviceConnectionManager.DeviceConnection.IsConnected() && DeviceConnectionManager.DeviceConnection.Protocol == null)
            {
                await DeviceConnectionManager.DeviceConnection.ReCreateProtocolAsync().ConfigureAwait(false);
            }

            // change has been committed and HA is in live-connected state, it's time to consume the new
            // HAC with a new MarketedHearingAidController
            if (hadMarketedHac && newHAC != null)
            {
                // The new controller reuses the key of the current configuration, which must still
                // be set here.
                var config = MarketedHearingAidConfiguration.ToMarketedHearingAidConfigurationKey();

                // The new controller is bound before it is assigned, so its events are handled
                // when the change event fires.
                var mhac = new MarketedHearingAidController(new HearingAidControllerProvider(newHAC), config, Logger.Common());
                BindMhacToLiveFitting(mhac);
                MarketedHearingAidController = mhac;
            }
        }

        #endregion

        #region Connection State Listeners

        /// <summary>
        /// Clearing the identity after OnDisconnected lets the teardown still log with the aid's
        /// identity.
        /// </summary>
        protected void DisconnectDevices()
        {
            OnDisconnected();
            LiveDeviceIdentity = null;
        }
        #endregion

        #region Connection State Helpers

        /// <summary>
        /// A fitting counts as live only while the snapshot exists and the fitting connection is
        /// not permanently disconnected.
        /// </summary>
        public bool IsInLiveFitting => LiveFittingInfo != null && !(FittingConnectionStatusProvider.FittingConnectionStatus == FittingConnectionStatus.PermanentlyDisconnected);

        /// <summary>
        /// False when not live, or when there is no virtual hearing aid and the fitting type
        /// requires one. Otherwise it depends on whether the connected aid is the one the fitting
        /// began with.
        /// </summary>
        public bool IsCurrentlyConnectedInstrumentInFitting
        {
            get
            {
                if (!IsInLiveFitting
                    || (LiveFittingInfo.VirtualHearingAid == null && !CommunicationsManager.FittingType.FittingIsValidWithoutHearingAidController()))
                {
                    return false;
                }

                return !LiveFittingInfo.WrongDeviceConnected;
            }
        }

        /// <summary>
        /// Reflects only the current fitting status, without checking the instrument connection.
        /// </summary>
        public bool IsInLiveDisconnectedMode => FittingConnectionStatusProvider.FittingConnectionStatus == FittingConnectionStatus.LiveDisconnectedMode;


        /// <summary>
        /// When a fitting that is not yet in disconnected mode has lost the instrument, the side is
        /// forced into live disconnected mode and true is returned.
        /// </summary>
        public bool SetDisconnectedModeBasedOnConnectionStatus()
        {
            if (FittingConnectionStatusProvider.FittingConnectionStatus.IsInFitting() &&
                FittingConnectionStatusProvider.FittingConnectionStatus != FittingConnectionStatus.LiveDisconnectedMode &&
                !InstrumentConnectionStatusProvider.InstrumentConnectionStatus.IsConnected())
            {
                CommunicationsManager.ForceLiveDisconnectedMode(Side);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true when already in disconnected mode, or when that mode is entered now.
        /// </summary>
        public bool CheckIsInLiveDisconnectedModeBasedOnConnectionStatus()
        {
            return IsInLiveDisconnectedMode || SetDisconnectedModeBasedOnConnectionStatus();
        }

        /// <summary>
        /// Ignored outside a live fitting.
        /// </summary>
        public void UpdateFittingConnectionStatus(FittingConnectionStatus newStatus)
        {
            if (!IsInLiveFitting)
            {
                return;
            }

            // On entering disconnected mode, an unfinished write is cleared without raising
            // WriteInProgressChanged, and indicator progress is reset.
            if (newStatus == FittingConnectionStatus.LiveDisconnectedMode && FittingConnectionStatusProvider.FittingConnectionStatus != FittingConnectionStatus.LiveDisconnectedMode)
            {
                SetWriteInProgress(false, false);

                // If we have any indicator communications in progress, reset them.
                ResetIndicatorCommunicationsTaskInProgress();
            }

            DeviceConnectionManager.SetFittingConnectionStatus(newStatus);
        }

        /// <summary>
        /// Runs the action only when the connection check did not switch to disconnected mode.
        /// </summary>
        private void DoWithConnectionCheck(Action toDo)
        {
            if (!SetDisconnectedModeBasedOnConnectionStatus())
            {
                toDo?.Invoke();
            }
        }

        /// <summary>
        /// Only Connected counts as connected. Any other status clears the recovery, write, read
        /// and real-time flags.
        /// </summary>
        public void UpdateInstrumentConnectionStatus(InstrumentConnectionStatus instrumentConnectionStatus)
        {
            SetIsConnected(instrumentConnectionStatus == InstrumentConnectionStatus.Connected);
        }

        #endregion

        #region IsWriteInProgress

        /// <summary>
        /// Event for when IsWriteInProgress changes.
        /// </summary>
        private WeakMulticastDelegate<WriteInProgressChangedEventHandler> _writeInProgressChanged;
        [WeakEvent("_writeInProgressChanged")]
        public event WriteInProgressChangedEventHandler WriteInProgressChanged
        {
            add { WeakMulticastDelegate<WriteInProgressChangedEventHandler>.Add(ref _writeInProgressChanged, value); }
            remove { WeakMulticastDelegate<WriteInProgressChangedEventHandler>.Remove(ref _writeInProgressChanged, value); }
        }

        /// <summary>
        /// Notify firmware update or hardware switch program that something has changed on the device hardware status or settings
        /// including the posibility that the hardware state has changed, e.g., start or stop writing, battery change, etc.
        /// </summary>
        private WeakMulticastDelegate<EventHandler> _hearingAidReadProgressUpdate;
        [WeakEvent("_hearingAidReadProgressUpdate")]
        public event EventHandler HearingAidReadProgressUpdate
        {
            add { WeakMulticastDelegate<EventHandler>.Add(ref _hearingAidReadProgressUpdate, value); }
            remove { WeakMulticastDelegate<EventHandler>.Remove(ref _hearingAidReadProgressUpdate, value); }
        }

        /// <summary>
        /// Raised after connecting legacy products, after firmware and controller creation, and on
        /// each read failure.
        /// </summary>
        protected void FireHearingAidReadProgressUpdate()
        {
            _hearingAidReadProgressUpdate?.Invoke(this, EventArgs.Empty);
        }

        private WeakMulticastDelegate<EventHandler> _hearingAidReadError;
        [WeakEvent("_hearingAidReadError")]
        public event EventHandler HearingAidReadError
        {
            add { WeakMulticastDelegate<EventHandler>.Add(ref _hearingAidReadError, value); }
            remove { WeakMulticastDelegate<EventHandler>.Remove(ref _hearingAidReadError, value); }
        }

        #endregion

        #region HasPendingChangesToWrite

        private bool _hasPendingChangesToWrite;
        private WeakMulticastDelegate<EventHandler> _hasPendingChangesToWriteChanged;
        [WeakEvent("_hasPendingChangesToWriteChanged")]
        public event EventHandler HasPendingChangesToWriteChanged
        {
            add { WeakMulticastDelegate<EventHandler>.Add(ref _hasPendingChangesToWriteChanged, value); }
            remove { WeakMulticastDelegate<EventHandler>.Remove(ref _hasPendingChangesToWriteChanged, value); }
        }

        /// <summary>
        /// Set by feature changes and cleared only when a write finishes with no pending parameter
        /// values left.
        /// </summary>
        public bool HasPendingChangesToWrite
        {
            get { return _hasPendingChangesToWrite; }
            private set
            {
                if (_hasPendingChangesToWrite != value)
                {
                    _hasPendingChangesToWrite = value;
                    _hasPendingChangesToWriteChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Writes and waits to complete if HA2 has unwritten pending changes
        /// </summary>
        public Task CompletePendingChangesAsync()
        {
            // Uses the controller captured in the live fitting. Outside a fitting there is none
            // and nothing is written.
            var mhac = LiveFittingInfo?.MarketedHearingAidController?.HearingAidController;
            return CompletePendingChangesAsync(mhac);
        }

        private async Task CompletePendingChangesAsync(IHearingAidController hearingAidController)
        {
            // Pending changes are never committed during firmware update fittings.
            if (CommunicationsManager.FittingType == FittingType.UpdateFirmware)
            {
                return;
            }

            if (hearingAidController?.GetPendingParameterValues().Any() == true)
            {
                // The commit is awaited only when the controller has pending parameter values.
                await hearingAidController
                    .CommitFeatureChangesAsync(false, false)
                    .ConfigureAwait(false);
            }
        }

        public event EventHandler<bool> ReceiverPresentChanged;

        /// <summary>
        /// Guards against subscribing twice; cleared by StopListeningForReceiverChange.
        /// </summary>
        private bool _receiverPresentChangedListening;

        public virtual void StartListeningForReceiverChange()
        {
            if (!_receiverPresentChangedListening)
            {
                // Listen to changes of the Resistive ID to find out whether receiver is in aid.
                if (FirmwareControl?.GetComponent<IDigitalReceiverIdentification>() is { } digitalReceiverIdentification)
                {
                    // The resistive id task is queued on the task runner and not awaited before
                    // subscribing.
                    var task = new TaskStartResistiveID(Side);
                    TaskRunner.ExecuteTask(task);

                    digitalReceiverIdentification.ReceiverPresentChanged += OnReceiverPresentChanged;
                    // Subscribers see a present receiver immediately, because the component may
                    // never report a change.
                    OnReceiverPresentChanged(null, true); // Assume receiver present at start, in case no change happens afterwards.
                    // Set only when the component exists, so a later call retries if the firmware
                    // control was missing before.
                    _receiverPresentChangedListening = true;
                }
            }
            else
            {
                // A repeated start only writes a trace line and leaves the existing subscription.
                Trace.WriteLine(@"Duplicate start called");
            }
        }

        private void OnReceiverPresentChanged(object sender, bool receiverIsConnected)
        {
            ReceiverPresentChanged?.Invoke(this, receiverIsConnected);
        }

        protected virtual void StopListeningForReceiverChange()
        {
            // The flag is cleared even when there is no firmware control to unsubscribe from.
            _receiverPresentChangedListening = false;
            if (FirmwareControl?.GetComponent<IDigitalReceiverIdentification>() is { } digitalReceiverIdentification)
            {
                digitalReceiverIdentification.ReceiverPresentChanged -= OnReceiverPresentChanged;
            }
        }

        #endregion

        #region Read InProgress

        private bool _isReadInProgress;

        /// <summary>
        /// Marks initialization as aborted. removeFromFitting also makes
        /// HearingAidInitializationState report Removed instead of InitializationAborted.
        /// </summary>
        public void SetInitializationAborted(Exception exception = null, bool removeFromFitting = false, bool hasUserBeenNotified = false)
        {
            Logger.Common().Debug(nameof(DeviceModel), FormattableString.Invariant($@"{LoggingIdentity} Setting initialization aborted."));
            // Replaces any earlier notified value, so a default call clears it.
            _hasUserBeenNotifiedOfFailedInitializationState = hasUserBeenNotified;
            _initializationAborted = true;

            if (removeFromFitting)
            {
                Logger.Common().Debug(nameof(DeviceModel), FormattableString.Invariant($@"{LoggingIdentity} Removed from fitting."));
            }

            _excludedFromFitting = removeFromFitting;

            if (exception != null)
            {
                CommunicationsManager.HandleExceptionIfNeeded(Side, exception);
            }

            _hearingAidReadError?.Invoke(this, EventArgs.Empty);
            FireHearingAidReadProgressUpdate();
        }
        #endregion

        #region Instrument State
        /// <summary>
        /// On disconnect all activity flags are cleared so no stale recovery, write or read state
        /// survives.
        /// </summary>
        private void SetIsConnected(bool isConnected)
        {
            if (!isConnected)
            {
                _isInRecovery = false;
                _writeInProgress = false;
                _isReadInProgress = false;
                _isRTDOn = false;
            }
            RefreshInstrumentState();
        }

        private bool _isInRecovery;
        private bool _writeInProgress;
        private bool _isRTDOn;

        private InstrumentState _instrumentState;

        /// <summary>
        /// The change event fires only on a real change and carries the side with the new state.
        /// </summary>
        public InstrumentState State
        {
            get => _instrumentState;
            private set
            {
                if (_instrumentState != value)
                {
                    _instrumentState = value;
                    InstrumentStateChanged?.Invoke(this, (Side, _instrumentState));
                }
            }
        }
        /// <summary>
        /// Priority: recovery, then disconnected, write, read or real-time data, in fitting,
        /// connected. For example, connected with a read running and real-time data on gives
        /// ReadingInProgress. Recovery while disconnected still gives Recovery.
        /// </summary>
        private void RefreshInstrumentState()
        {
            State = _isInRecovery ? InstrumentState.Recovery
                : InstrumentConnectionStatusProvider.InstrumentConnectionStatus.IsConnected() ?
                    _writeInProgress ? InstrumentState.ProgrammingInProgress
                    : _isReadInProgress ? InstrumentState.ReadingInProgress
                    : _isRTDOn ? InstrumentState.ReadingInProgress
                    : FittingConnectionStatusProvider.FittingConnectionStatus == FittingConnectionStatus.ConnectedInFitting && IsCurrentlyConnectedInstrumentInFitting ? InstrumentState.InFitting
                    : InstrumentState.Connected
                : InstrumentState.NotConnected;
        }

        public event EventHandler<(Side side, InstrumentState state)> InstrumentStateChanged;

        /// <summary>
        /// Each of these setters recomputes State immediately.
        /// </summary>
        public void SetRecoveryInProgress(bool value)
        {
            _isInRecovery = value;
            RefreshInstrumentState();
        }
        public void SetReadInProgress(bool value)
        {
            _isReadInProgress = value;
            RefreshInstrumentState();
        }
        /// <summary>
        /// Only an actual change recomputes State.
        /// </summary>
        public void SetRTDOn(bool value)
        {
            if (value != _isRTDOn)
            {
                _isRTDOn = value;
                RefreshInstrumentState();
            }
        }

        /// <summary>
        /// State is recomputed even when the flag did not change.
        /// </summary>
        public void SetWriteInProgress(bool writeInProgress, bool suppressWriteInProgressChangedEvent)
        {
            if (_writeInProgress != writeInProgress)
            {
                _writeInProgress = writeInProgress;
                if (!suppressWriteInProgressChangedEvent)
                {
                    _writeInProgressChanged?.Invoke();
                }

                // Reset the pending changes flag (because changes have been written) but only if the
                // write is completed and HAController does not define pending changes
                if (!writeInProgress && MarketedHearingAidController?.HearingAidController.GetPendingParameterValues().Any() == false)
                {
                    // Pending changes stay flagged if the controller still holds pending values or
                    // no controller exists.
                    HasPendingChangesToWrite = false;
                }
            }

            RefreshInstrumentState();
        }

        /// <summary>
        /// Polls every 100 ms and returns silently on timeout. For example, the default 10 gives at
        /// most about 100 polls, and 0 returns on the first check.
        /// </summary>
        public async Task WaitForWriteIsCompletedAsync(int timeoutInSeconds = 10)
        {
            var startTime = DateTime.Now;
            while (_writeInProgress)
            {
                if ((DateTime.Now - startTime).TotalSeconds >= timeoutInSeconds)
                {
                    break;
                }

                await Task.Delay(100).ConfigureAwait(false);
            }
        }
        #endregion

        #region Indicator In Progress

        /// <summary>
        /// True while a speech language download runs or at least one preset phrase download has
        /// not completed.
        /// </summary>
        public bool IndicatorCommunicationsTaskInProgress => _speechLanguageDownloadInProgress || _inProgressPhrasePresets.Any();

        private bool _speechLanguageDownloadInProgress;
        /// <summary>
        /// A set, so a preset started twice counts once, and completing a preset that was never
        /// added changes nothing.
        /// </summary>
        private readonly HashSet<int> _inProgressPhrasePresets = new HashSet<int>();
        public event EventHandler IndicatorCommunicationsTaskInProgressChanged;

        /// <summary>
        /// Download starts are not tracked while in live disconnected mode.
        /// </summary>
        private void IndicatorPhraseServiceOnDownloadStarted(object sender, PhraseDownloadStartedEventArgs args)
        {
            if (IsInLiveDisconnectedMode) // if disconnected, UI causes infinite loop.
            {
                return;
            }

            _inProgressPhrasePresets.Add(args.PresetIndex);
            IndicatorCommunicationsTaskInProgressChanged?.Invoke(this, EventArgs.Empty);
        }

        private void IndicatorPhraseServiceOnDownloadComplete(object sender, PhraseDownloadCompleteEventArgs args)
        {
            _inProgressPhrasePresets.Remove(args.PresetIndex);
            IndicatorCommunicationsTaskInProgressChanged?.Invoke(this, EventArgs.Empty);
        }

        private void IndicatorsFeatureOnSpeechLanguageDownloadStarted(object sender, EventArgs eventArgs)
        {
            _speechLanguageDownloadInProgress = true;
            IndicatorCommunicationsTaskInProgressChanged?.Invoke(this, EventArgs.Empty);
        }

        private void IndicatorsFeatureOnSpeechLanguageDownloadComplete(object sender, LanguageDownloadCompleteEventArgs languageDownloadCompleteEventArgs)
        {
            _speechLanguageDownloadInProgress = false;
            IndicatorCommunicationsTaskInProgressChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Clears all tracking and always raises the change event, even if nothing was in progress.
        /// </summary>
        private void ResetIndicatorCommunicationsTaskInProgress()
        {
            _speechLanguageDownloadInProgress = false;
            _inProgressPhrasePresets.Clear();
            IndicatorCommunicationsTaskInProgressChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region ParameterAccessor

        /// <summary>
        /// Set from the firmware control task and cleared on disconnect and reset. Lock code and
        /// firmware update status fall back to it.
        /// </summary>
        public IParameterAccessor ParameterAccessor { get; protected set; }

        #endregion

        #region Out-of-Range Notifier

        private IParameterValueIsOutOfRangeNotifier _parameterValueIsOutOfRangeNotifier;
        private readonly object _outOfRangeIdentifierLock = new object();

        /// <summary>
        /// The set is returned directly; this class guards its own additions and clears with
        /// _outOfRangeIdentifierLock.
        /// </summary>
        public HashSet<ParameterIdentifier> OutOfRangeParameterIdentifiers { get; private set; } = new HashSet<ParameterIdentifier>();

        /// <summary>
        /// Moves the subscription from the old notifier to the new one. Passing null only detaches.
        /// </summary>
        protected void SetParameterValueIsOutOfRangeNotifier(IParameterValueIsOutOfRangeNotifier value)
        {
            if (_parameterValueIsOutOfRangeNotifier != null)
            {
                _parameterValueIsOutOfRangeNotifier.ParameterValueIsOutOfRange -= OnParameterValueIsOutOfRange;
            }

            _parameterValueIsOutOfRangeNotifier = value;

            if (_parameterValueIsOutOfRangeNotifier != null)
            {
                _parameterValueIsOutOfRangeNotifier.ParameterValueIsOutOfRange += OnParameterValueIsOutOfRange;
            }
        }

        /// <summary>
        /// Set by any notification and cleared only by OnDisconnected.
        /// </summary>
        public bool AnyParameterValueIsOutOfRange { get; private set; }

        private void OnParameterValueIsOutOfRange(object sender, ParameterValueIsOutOfRangeEventArgs eventArgs)
        {
            lock (_outOfRangeIdentifierLock)
            {
                OutOfRangeParameterIdentifiers.Add(eventArgs.ParameterIdentifier);
            }

            AnyParameterValueIsOutOfRange = true;
        }
        #endregion

        #region Firmware Upgrade Path

        private IProductUpdatePath _firmwareUpgradeInfo = null;

        /// <summary>
        /// Computed lazily once a configuration exists and cached until FirmwareVersion is
        /// assigned. While the configuration is null, null is returned and nothing is cached.
        /// </summary>
        public virtual IProductUpdatePath FirmwareUpgradeInfo
        {
            get
            {
                if (_firmwareUpgradeInfo == null && MarketedHearingAidConfiguration != null)
                {
                    _firmwareUpgradeInfo = NGDataUtils.GetNextFirmwareUpdatePath(MarketedHearingAidConfiguration, FirmwareVersion);
                }

                return _firmwareUpgradeInfo;
            }
        }
        #endregion

        #region Reconnection

        /// <summary>
        /// Set by derived models and cleared by ResetDeviceModel.
        /// </summary>
        public IWirelessIdentity WirelessIdentity { get; protected set; }

        private IReconnectHearingAidPlan _reconnectionPlan;
        private readonly object _reconnectionPlanLockObject = new object();

        public IReconnectHearingAidPlan ReconnectionPlan
        {
            get
            {
                lock (_reconnectionPlanLockObject)
                {
                    return _reconnectionPlan;
                }
            }
            // The assignment happens under the lock, but the change event is raised after the lock
            // is released, so handlers can read ReconnectionPlan.
            private set
            {
                var isFirstSetting = false;

                lock (_reconnectionPlanLockObject)
                {
                    _reconnectionPlan = value;
                    isFirstSetting = true;
                }

                if (isFirstSetting)
                {
                    ReconnectionPlanChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler ReconnectionPlanChanged;

        /// <summary>
        /// A null plan throws instead of clearing the plan.
        /// </summary>
        public void UseAlternateReconnectionPlan(IReconnectHearingAidPlan plan)
        {
            ReconnectionPlan = plan.ThrowIfNull(nameof(plan));
        }

        /// <summary>
        /// Called after controller creation outside device update fittings, both on success during
        /// a fitting and on failure.
        /// </summary>
        public void RestoreDefaultReconnectionPlan()
        {
            ReconnectionPlan = _defaultReconnectHearingAidPlan;
        }

        public bool IsPerformingSilentReconnect
        {
            get
            {
                lock (_reconnectionPlanLockObject)
                {
                    // The getter takes the same lock again; Monitor locks are reentrant, so this
                    // does not block.
                    return ReconnectionPlan is SilentReconnectionPlan;
                }
            }
        }
        #endregion
    }
}
