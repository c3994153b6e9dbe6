namespace ProFit.Framework.Communications
{
    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.Common.Definition.FirmwareStructures;
    using PRINOZO.FCP.FirmwareControl;
    using PRINOZO.App.HearingAid;
    using PRINOZO.TeldeLia.Definition.ProductStructures;
    using PRINOZO.VirtualFitting.Features.FittingConfiguration;
    using PRINOZO.VirtualFitting.HearingAid;
    using ProFit.Framework.Communications.DirectParameterAccess;
    using ProFit.Framework.Communications.Interfaces;
    using ProFit.Framework.Communications.TasksAndTaskRunner;
    using ProFit.Framework.Components;
    using ProFit.Framework.Utils;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

    /// <summary>
    /// These delegates carry the side, so one handler can serve both aids.
    /// </summary>
    public delegate void InitialReadCompleteChangedEventHandler(Side side);
    public delegate void InstrumentTransitionWhileInFittingEventHandler(CommunicationsManagers.InstrumentTransitionStateEventArgs e);
    public delegate void LiveDisconnectedModeChangedEventHandler(Side side, bool inLiveDisconnectedMode);
    public delegate void InstrumentConnectionStatusChangedEventHandler(PRINOZO.Common.ComponentFramework.Data.Side side, InstrumentConnectionStatus status);

    /// <summary>
    /// Represents the state and services of one aid, for one side.
    /// </summary>
    public interface IDeviceModel
    {
        Side Side { get; }

        /// <summary>
        /// Resolves an optional part of the model by type.
        /// </summary>
        T GetDeviceModelComponent<T>();

        IDeviceConnectionManager DeviceConnectionManager { get; }
        IFittingConnectionStatusProvider FittingConnectionStatusProvider { get; }
        IInstrumentConnectionStatusProvider InstrumentConnectionStatusProvider { get; }
        ILastKnownProtocolCommandStateProvider LastKnownProtocolCommandStateProvider { get; }
        IEventNotificationEventProvider EventNotificationEventProvider { get; }
        ILiveFittingInfo LiveFittingInfo { get; }
        IMarketedHearingAidConfiguration MarketedHearingAidConfiguration { get; }
        IFirmwareControl FirmwareControl { get; }
        IMarketedHearingAidController MarketedHearingAidController { get; }
        IVirtualHearingAid VirtualHearingAid { get; }
        /// <summary>
        /// Legacy products may need different handling, so check this flag before using newer
        /// features.
        /// </summary>
        bool IsLegacyInspireProduct { get; }

        /// <summary>
        /// UniqueDeviceId identifies the device; LoggingIdentity is the label written to logs.
        /// </summary>
        string UniqueDeviceId { get; }
        string LoggingIdentity { get; }

        FirmwareConfigurationVersion FirmwareConfigurationVersion { get; }
        FirmwareVersion FirmwareVersion { get; }

        bool FirmwareUpgradeInProgress { get; }

        IFittingConfigurationFeature FittingConfiguration { get; }
        bool IsHearingAidLockCodeDefined { get; }
        /// <summary>
        /// Settable. Changes are announced through HearingAidLockCodeChanged.
        /// </summary>
        string HearingAidLockCode { get; set; }
        event EventHandler HearingAidLockCodeChanged;
        InstrumentState State { get; }

        /// <summary>
        /// The tuple carries both the side and the new state, so handlers need not query the model
        /// again.
        /// </summary>
        event EventHandler<(Side side, InstrumentState state)> InstrumentStateChanged;

        ICommunicationsManager CommunicationsManager { get; }
        IProgrammerModel ProgrammerModel { get; }
        IParameterAccessor ParameterAccessor { get; }

        /// <summary>
        /// These three flags are separate. A side can be in a live fitting and still be in live
        /// disconnected mode.
        /// </summary>
        bool IsInLiveFitting { get; }
        bool IsCurrentlyConnectedInstrumentInFitting { get; }
        bool IsInLiveDisconnectedMode { get; }

        /// <summary>
        /// Sets the IsInLiveDisconnectedMode property based upon the current instrument connection status.
        /// </summary>
        /// <returns>True if the IsInLiveDisconnectedMode property changed as a result of the call, otherwise false.</returns>
        bool SetDisconnectedModeBasedOnConnectionStatus();

        /// <summary>
        /// Checks whether the IsInLiveDisconnectedMode property should be set based upon the 
        /// current instrument connection status.
        /// </summary>
        /// <returns>True if the IsInLiveDisconnectedMode property property should be set to True 
        /// based on the current connection status and the current state of this object, otherwise false.</returns>
        bool CheckIsInLiveDisconnectedModeBasedOnConnectionStatus();

        /// <summary>
        /// Creating the firmware control and the MHAC can fail independently. The failures show up
        /// as FwControlCreationFailed and MhacCreationFailed.
        /// </summary>
        Task EnterLiveFittingAsync();
        Task CreateFWControlAsync();
        Task CreateMHACAsync();
        /// <summary>
        /// By default this also stops the device state machine; skipReinit skips reinitialization.
        /// </summary>
        Task ExitLiveFittingAsync(bool shuttingDown = false, bool skipReinit = false, bool stopDeviceStateMachine = true);

        bool IsExitLiveFittingInProgress { get; }
        /// <summary>
        /// Lets callers avoid showing the same failure to the user twice.
        /// </summary>
        bool HasUserBeenNotifiedOfFailedInitializationState { get; }
        HearingAidInitializationState HearingAidInitializationState { get; }
        bool MHACCreationFailed { get; }
        /// <summary>
        /// The bool is the new receiver-present value.
        /// </summary>
        event EventHandler<bool> ReceiverPresentChanged;
        /// <summary>
        /// Need to call this method before setting up any event subscriptions that
        /// include the following events:
        /// * MarketedHearingAidControllerChanged
        /// * HearingAidReadProgressUpdate
        /// * HearingAidReadError
        /// </summary>
        void StartListeningForReceiverChange();

        event EventHandler HearingAidReadError;
        event EventHandler HearingAidReadProgressUpdate;
        event EventHandler MarketedHearingAidControllerChanged;
        bool HasPendingChangesToWrite { get; }
        event EventHandler HasPendingChangesToWriteChanged;
        /// <summary>
        /// Waits for pending writes, limited to a timeout that defaults to 10 seconds.
        /// </summary>
        Task WaitForWriteIsCompletedAsync(int timeoutInSeconds = 10);
        /// <summary>
        /// Use this to push out writes that are still queued, rather than only waiting for them.
        /// </summary>
        Task CompletePendingChangesAsync();
        event WriteInProgressChangedEventHandler WriteInProgressChanged;
        void SetForFirmwareReadException(Exception exception, bool handleException = false);
        /// <summary>
        /// All arguments are optional. removeFromFitting also takes the aid out of the fitting, and
        /// hasUserBeenNotified prevents a second message.
        /// </summary>
        void SetInitializationAborted(Exception exception = null, bool removeFromFitting = false, bool hasUserBeenNotified = false);
        /// <summary>
        /// Marks the aid as IncorrectSessionSide, the state used when the pair was inserted the
        /// wrong way round.
        /// </summary>
        void SetIncorrectSessionSide();
        IWirelessIdentity WirelessIdentity { get; }
        IProductUpdatePath FirmwareUpgradeInfo { get; }
        
        /// <summary>
        /// Gets a value indicating whether a communications task that's hosted by
        /// the indicator activity is in progress. This takes up our capacity to
        /// communicate with devices because we limit the number of outstanding
        /// communications requests, so we have to queue up.
        /// </summary>
        bool IndicatorCommunicationsTaskInProgress { get; }
        event EventHandler IndicatorCommunicationsTaskInProgressChanged;

        /// <summary>
        /// Turns RTD on or off on the device.
        /// </summary>
        void SetRTDOn(bool value);

        /// <summary>
        /// Ensure sequential execution of the reset to factory process, prompt the user signal for settings save
        /// and complete the reset to factory process
        /// </summary>
        global::Nito.AsyncEx.AsyncLock ResetToFactoryLock { get; }

        /// <summary>
        /// When this is true, OutOfRangeParameterIdentifiers lists which parameters are out of
        /// range.
        /// </summary>
        bool AnyParameterValueIsOutOfRange { get; }

        HashSet<PRINOZO.Common.ComponentFramework.Data.ParameterIdentifier> OutOfRangeParameterIdentifiers { get; }

        /// <summary>
        /// When true, the aid is reset when the fitting exits.
        /// </summary>
        bool ResetOnFittingExit { get; }

        /// <summary>
        /// The event args carry the change to the bool state.
        /// </summary>
        event EventHandler<PositionChangedEventArgs<bool>> ScifStateChanged;

        /// <summary>
        /// This method needs to be called for master pair communications issue fixes.
        ///
        /// Do not call this formulaic/indicator communications. Those are tasks
        /// that are scheduled through the indicator activity.
        /// </summary>
        Task RunReinitializeDeviceTaskAsync(bool isSoftwareShuttingDown);
    }
}
