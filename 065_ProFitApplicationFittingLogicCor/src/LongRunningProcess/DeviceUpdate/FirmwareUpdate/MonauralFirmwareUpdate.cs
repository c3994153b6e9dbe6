/*
 * Runs the firmware update for one hearing-aid side as a chain of communication tasks: a status
 * query, an optional aid reset, the package transfer, the image switch and the image confirmation,
 * each run through the instrument's task runner. When a partner instance is registered, the two
 * sides exchange FirmwareUpdateSyncStatus change events, and each side blocks on reset events
 * until the partner reaches a matching stage, so both aids switch and confirm images together.
 * Pause and cancel cancel the run's token, then wait (with a timeout) for the run's finally block
 * to signal them before they set the final Status. A failed or disconnected task becomes a pause
 * or an automatic resume. NVM write errors found in the aid's exception log can force a restart of
 * the transfer or end the update as Failed.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.Fitting.Services.DeviceFirmwareUpdate;
using Nito.AsyncEx;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.Exceptions;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.TasksAndTaskRunner;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using SideConversions = ProFit.Framework.Components.SideConversions;

namespace ProFit.Application.FittingLogicCore.LongRunningProcess.DeviceUpdate.FirmwareUpdate
{
    public class MonauralFirmwareUpdate : IMonauralSynchronizedDFU, IMonauralLongRunningProcess
    {
        /// <summary>
        /// Set to true when the count of NVM write errors reaches the threshold, or copied from the
        /// ended DFU task in the finally block. When true, the run ends Failed instead of being
        /// retried.
        /// </summary>
        public bool HasStuckBit;

        /// <summary>
        /// Called on every begin and resume to get a fresh service. A null result makes
        /// SetCurrentFirmwareUpdateServiceAsync throw.
        /// </summary>
        private readonly Func<Task<IDeviceFirmwareUpdateService>> _getFirmwareUpdateService;

        private readonly IFirmwareUpdateTaskFactory _firmwareUpdateTaskFactory;

        private readonly IFittingInstrument _fittingInstrument;

        private readonly IReconnectHearingAidPlan _firmwareUpdatePlan;

        private readonly IBasicLog _logger;

        private readonly Side _side;

        /// <summary>
        /// Each stage stores its task here and clears it once the task reports success. A non-null
        /// value in the catch or finally block therefore marks the stage that did not finish, and
        /// its Status drives the outcome. Shares _statusLock with Status.
        /// </summary>
        private ICommunicationsTaskBase CurrentTask {
            get {
                lock ( _statusLock )
                {
                    return _currentTask;
                }
            }
            set {
                lock ( _statusLock )
                {
                    _currentTask = value;
                }
            }
        }

        private IDeviceFirmwareUpdateService _firmwareUpdateService;

        /// <summary>
        /// Last DFU agent state and error code seen in progress events. They are used to log only
        /// real changes and to choose the progress value.
        /// </summary>
        private DfuStatesV1 _currentUpdateStatus;

        private DfuErrors _currentAgentErrorCode;

        private readonly object _statusLock = new object();

        /// <summary>
        /// Counts restartable failures that were not disconnects. With DFUMaxNumberOfTries = 3,
        /// failures one and two resume automatically and the third sets Failed. Reset to 0 whenever
        /// Status reaches a finished state.
        /// </summary>
        private int _retryCounter;

        /// <summary>
        /// Starts as null, so the first exception log that has any records read compares unequal
        /// and counts as new.
        /// </summary>
        private int? _currentBootCount;

        /// <summary>
        /// Only incremented for NVM write errors found after _calledIntoDfuApi became true.
        /// Compared against requiredNvmWriteErrors, which is 1 or 2.
        /// </summary>
        private int _nvmWriteErrorCountCausedByProFit;

        /// <summary>
        /// Set to true just before the first status query and not cleared anywhere in this class.
        /// </summary>
        private bool _calledIntoDfuApi;

        private const int DFUMaxNumberOfTries = 3;

        /// <summary>
        /// Set when a disconnect, a pause or an automatic retry leaves the run stopped. ResumeAsync
        /// requires it, and CancelAsync uses it to finish at once without waiting for a run.
        /// </summary>
        private bool _isPaused;

        private bool _isResuming;

        private ICommunicationsTaskBase _currentTask;

        /// <summary>
        /// Serialises CancelAsync, PauseAsync, ResumeAsync, the cancel and pause background tasks,
        /// and the run's finally block, so that no two of them change status at the same time.
        /// </summary>
        private AsyncLock _lockInterruptSignaling = new AsyncLock();

        /// <summary>
        /// Token source of the current run. It is replaced on BeginAsync and on each resume, and it
        /// is cancelled by pause, by cancel and by a confirmation failure that involves only the
        /// partner.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Timeout sources created with _cancellationTimeout for a pending cancel or pause. A
        /// successful run cancels them so that the waiting task sees IsCancellationRequested and
        /// leaves the status alone.
        /// </summary>
        private CancellationTokenSource _cancellingCancellationTokenSource;

        private CancellationTokenSource _cancellingPausingTokenSource;

        private readonly TimeSpan _cancellationTimeout;

        /// <summary>
        /// Created by CancelAsync or PauseAsync and set by the run's finally block once a cancelled
        /// run has stopped. This lets the waiting background task apply the Cancelled, Failed or
        /// Paused status.
        /// </summary>
        private AsyncManualResetEvent _isCancellingResetEvent;

        private AsyncManualResetEvent _isPausingResetEvent;

        /// <summary>
        /// In-flight cancel and pause tasks. A concurrent caller awaits the same task instead of
        /// starting a second one.
        /// </summary>
        private Task<bool> _cancelTask;

        private Task<bool> _pauseTask;

        /// <summary>
        /// Null means there is no partner: WaitForOtherSideAsync returns at once and confirmation
        /// runs without waiting.
        /// </summary>
        private IMonauralSynchronizedDFU _otherSideMonauralDFU;

        private FirmwareUpdateSyncStatus _firmwareUpdateSyncStatus;

        /// <summary>
        /// Set by OtherSideMonauralDFU_FirmwareUpdateSyncStatusChanged and awaited by
        /// WaitForOtherSideAsync. They are recreated by ListenToOtherSideStatusUpdates and reset at
        /// the end of every run.
        /// </summary>
        private AsyncManualResetEvent _waitForOtherSideStatusCheckEvent;

        private AsyncManualResetEvent _waitForOtherSideImageSwitchEvent;

        private AsyncManualResetEvent _waitForOtherSideImageConfirmationEvent;

        private AsyncManualResetEvent _waitForOtherSideImageConfirmationCompleteEvent;

        /// <summary>
        /// cancellationTimeoutOverride is in seconds, so the default gives pause and cancel 30
        /// seconds to see the run stop. Every dependency is null-checked, and the side is taken
        /// from the instrument once.
        /// </summary>
        public MonauralFirmwareUpdate(IFittingInstrument fittingInstrument, Func<Task<IDeviceFirmwareUpdateService>> getFirmwareUpdateService, IFirmwareUpdateTaskFactory firmwareUpdateTaskFactory, IReconnectHearingAidPlan disconnectionPlan, IBasicLog logger, int cancellationTimeoutOverride = 30)
        {
            _fittingInstrument = fittingInstrument.ThrowIfNull( nameof( fittingInstrument ) );
            _getFirmwareUpdateService = getFirmwareUpdateService.ThrowIfNull( nameof( getFirmwareUpdateService ) );
            _firmwareUpdateTaskFactory = firmwareUpdateTaskFactory.ThrowIfNull( nameof( firmwareUpdateTaskFactory ) );
            _firmwareUpdatePlan = disconnectionPlan.ThrowIfNull( nameof( disconnectionPlan ) );
            _logger = logger.ThrowIfNull( nameof( logger ) );
            _side = _fittingInstrument.Side;
            Status = LongRunningProcessState.NotStarted;
            FirmwareUpdateSyncStatus = FirmwareUpdateSyncStatus.NotRunning;
            _cancellationTimeout = TimeSpan.FromSeconds( cancellationTimeoutOverride );
        }

        /// <summary>
        /// Must complete before RunFirmwareUpdateAsync, which reads UpdatePackage from the service
        /// and unsubscribes from it in its finally block. Unsubscribing first stops a service from
        /// an earlier run from delivering progress events twice.
        /// </summary>
        private async Task SetCurrentFirmwareUpdateServiceAsync()
        {
            // Unsubscribe from the previous service if there is one
            if ( _firmwareUpdateService != null )
                _firmwareUpdateService.FirmwareUpdateProgressChanged -= FirmwareUpdateService_FirmwareUpdateProgressChanged;

            var serviceGetter = await _getFirmwareUpdateService();
            if ( serviceGetter == null )
                throw new InvalidOperationException( $"The {nameof( IDeviceFirmwareUpdateService )} could not be found." );

            _firmwareUpdateService = serviceGetter;
            _firmwareUpdateTaskFactory.SetFirmwareUpdateService( _firmwareUpdateService );

            // Subscribe to the new service
            _firmwareUpdateService.FirmwareUpdateProgressChanged += FirmwareUpdateService_FirmwareUpdateProgressChanged;
        }

        /// <summary>
        /// Sets up binaural synchronisation and has to be called before BeginAsync for the waits to
        /// apply. Each side is handed its partner. New events are created here, so any signal left
        /// from an earlier pairing is dropped.
        /// </summary>
        public void ListenToOtherSideStatusUpdates( IMonauralSynchronizedDFU otherSideMonauralDFU )
        {
            _otherSideMonauralDFU = otherSideMonauralDFU;

            _waitForOtherSideStatusCheckEvent = new AsyncManualResetEvent();
            _waitForOtherSideImageSwitchEvent = new AsyncManualResetEvent();
            _waitForOtherSideImageConfirmationEvent = new AsyncManualResetEvent();
            _waitForOtherSideImageConfirmationCompleteEvent = new AsyncManualResetEvent();

            _otherSideMonauralDFU.FirmwareUpdateSyncStatusChanged += OtherSideMonauralDFU_FirmwareUpdateSyncStatusChanged;
        }

        /// <summary>
        /// Sets the event matching this side's current stage when the partner's reported stage
        /// permits it. Example: this side is ReadyToDownload and the partner reports
        /// DownloadingPackages, so the status-check wait is released.
        /// </summary>
        private void OtherSideMonauralDFU_FirmwareUpdateSyncStatusChanged( object sender, FirmwareUpdateSyncStatus e )
        {
            if ( this.FirmwareUpdateSyncStatus == FirmwareUpdateSyncStatus.ReadyToDownload &&
                 ( e == FirmwareUpdateSyncStatus.ReadyToDownload || e == FirmwareUpdateSyncStatus.DownloadingPackages ) )
            {
                _waitForOtherSideStatusCheckEvent.Set();
            }
            else if ( this.FirmwareUpdateSyncStatus == FirmwareUpdateSyncStatus.ReadyToConfirm &&
                      ( e == FirmwareUpdateSyncStatus.ReadyToDownload || e == FirmwareUpdateSyncStatus.ReadyToConfirm || e == FirmwareUpdateSyncStatus.WaitingToConfirmImage ) )
            {
                _waitForOtherSideStatusCheckEvent.Set();
            }
            else if ( this.FirmwareUpdateSyncStatus <= FirmwareUpdateSyncStatus.WaitingToSwitchImage &&
                      ( e == FirmwareUpdateSyncStatus.WaitingToSwitchImage || e == FirmwareUpdateSyncStatus.RunningImageSwitch ) )
            {
                _waitForOtherSideImageSwitchEvent.Set();
            }
            else if ( this.FirmwareUpdateSyncStatus == FirmwareUpdateSyncStatus.WaitingToConfirmImage )
            {
                if ( e == FirmwareUpdateSyncStatus.WaitingToConfirmImage || e == FirmwareUpdateSyncStatus.RunningImageConfirmation )
                {
                    _waitForOtherSideImageConfirmationEvent.Set();
                }
                else if ( e == FirmwareUpdateSyncStatus.Complete )
                {
                    _waitForOtherSideImageConfirmationCompleteEvent.Set();
                }
            }
        }

        /// <summary>
        /// The partner's current status is replayed through the handler first. A stage the partner
        /// reached before this side began waiting would otherwise never set the event. Cancelling
        /// the token ends the wait with an OperationCanceledException, which the run's outer catch
        /// handles.
        /// </summary>
        private async Task WaitForOtherSideAsync(CancellationToken token)
        {
            if ( _otherSideMonauralDFU == null )
                return;

            OtherSideMonauralDFU_FirmwareUpdateSyncStatusChanged( null, _otherSideMonauralDFU.FirmwareUpdateSyncStatus );

            switch ( this.FirmwareUpdateSyncStatus )
            {
                default:
                    // No waiting needed
                    break;
                case FirmwareUpdateSyncStatus.ReadyToDownload:
                case FirmwareUpdateSyncStatus.ReadyToConfirm:
                    _logger.Debug( $"{_side} side waiting for status of {_side.OtherSide()} side" );
                    await _waitForOtherSideStatusCheckEvent.WaitAsync( token ).ConfigureAwait( false );
                    break;
                case FirmwareUpdateSyncStatus.WaitingToSwitchImage:
                    _logger.Debug( $"{_side} side waiting on {_side.OtherSide()} side to start the firmware image switch task" );
                    await _waitForOtherSideImageSwitchEvent.WaitAsync( token ).ConfigureAwait( false );
                    break;
                case FirmwareUpdateSyncStatus.WaitingToConfirmImage:
                    // The second call made in this stage, after the partner is already confirming,
                    // waits for the partner's completion instead of its start.
                    if ( !_waitForOtherSideImageConfirmationEvent.IsSet )
                    {
                        _logger.Debug( $"{_side} side waiting on {_side.OtherSide()} side to start the firmware image confirmation task" );
                        await _waitForOtherSideImageConfirmationEvent.WaitAsync( token ).ConfigureAwait( false );
                    }
                    else
                    {
                        _logger.Debug( $"{_side} side waiting on {_side.OtherSide()} side firmware image confirmation task to complete" );
                        await _waitForOtherSideImageConfirmationCompleteEvent.WaitAsync( token ).ConfigureAwait( false );
                    }

                    break;
            }

            _logger.Debug( $"{_side} side no longer waiting on {_side.OtherSide()} side!" );
        }

        /// <summary>
        /// Kept between 0 and 100. It only moves forward unless a value is forced.
        /// </summary>
        private int _progressPercent;

        private LongRunningProcessState _status;

        /// <summary>
        /// Raises FirmwareUpdateSyncStatusChanged only on a real change. The partner's handler
        /// consumes this event, so each assignment can release a wait on the other side.
        /// </summary>
        public FirmwareUpdateSyncStatus FirmwareUpdateSyncStatus {
            get => _firmwareUpdateSyncStatus;
            private set {
                if ( value == _firmwareUpdateSyncStatus )
                    return;

                _firmwareUpdateSyncStatus = value;
                FirmwareUpdateSyncStatusChanged?.Invoke( this, _firmwareUpdateSyncStatus );
            }
        }

        public int ProgressPercent => _progressPercent;

        /// <summary>
        /// Example: if progress is 50, SetProgress(40) is ignored, while SetProgress(40, true) sets
        /// 40 and raises ProgressChanged.
        /// </summary>
        private void SetProgress( int value, bool forceValue = false )
        {
            if ( forceValue || value > _progressPercent )
            {
                _progressPercent = value;
                ProgressChanged?.Invoke( this, _progressPercent );
            }
        }

        /// <summary>
        /// The lock covers only the compare-and-assign step. Progress reset, clean-up on finish,
        /// logging and StatusChanged run outside the lock, so handlers do not run while the lock is
        /// held.
        /// </summary>
        public LongRunningProcessState Status {
            get {
                lock ( _statusLock )
                {
                    return _status;
                }
            }
            private set {
                lock ( _statusLock )
                {
                    if ( _status == value )
                        return;

                    _status = value;
                }

                // The cancelled and failed ends always reset progress to 0, bypassing the forward-only
                // rule.
                if ( value == LongRunningProcessState.Cancelled || value == LongRunningProcessState.Failed || value == LongRunningProcessState.FailedAbortedDuringRecovery )
                    SetProgress( 0, true );

                // Undoes the alternate reconnection plan that RunFirmwareUpdateAsync installs, and
                // clears the retry count for any later run.
                if ( value.HasFinished() )
                {
                    _retryCounter = 0;
                    _fittingInstrument.CommServices.CommunicationsManager.GetDeviceModel( _side )
                        .GetDeviceModelComponent<IReconnectionPlanManager>().RestoreDefaultReconnectionPlan();
                }

                _logger.Debug( $"{nameof( MonauralFirmwareUpdate )}.{nameof( Status )} updated to {value} ({_side})" );
                StatusChanged?.Invoke( this, value );
            }
        }

        public event EventHandler<LongRunningProcessState> StatusChanged;

        public event EventHandler<int> ProgressChanged;

        public event EventHandler<FirmwareUpdateSyncStatus> FirmwareUpdateSyncStatusChanged;

        /// <summary>
        /// Maps DFU agent progress reports to an overall percentage, with different ranges for the
        /// download phase and the switch and confirm phases. States that are not listed return
        /// without changing progress.
        /// </summary>
        private void FirmwareUpdateService_FirmwareUpdateProgressChanged( object sender, DeviceFirmwareUpdateImageTransferStatus e )
        {
            double progressPercent = 0;
            var forceValue = false;


            // Log DFU Agent status changes only when they change
            if ( ( _currentUpdateStatus != e.UpdateState ) || ( _currentAgentErrorCode != e.DfuAgentErrorCode ) )
            {
                _currentUpdateStatus = e.UpdateState;
                _currentAgentErrorCode = e.DfuAgentErrorCode;
                _logger.Debug( $"Firmware Update State changed to {e.UpdateState}, error code: {e.DfuAgentErrorCode}." );
                ProFit.DataTracking.TrackData.TrackDfuAgentStateChanges( _side, e.UpdateState, e.DfuAgentErrorCode );
            }

            // Depends on enum order: any stage up to ResettingAid reports 10, and this only takes
            // effect while progress is below 10.
            if ( this.FirmwareUpdateSyncStatus <= FirmwareUpdateSyncStatus.ResettingAid )
            {
                progressPercent = 0.1; // 10%
            }
            else if ( this.FirmwareUpdateSyncStatus == FirmwareUpdateSyncStatus.DownloadingPackages )
            {
                switch ( _currentUpdateStatus )
                {
                    default:
                        return;
                    // Forcing the value lets progress fall back, for example from 42 to 3, when
                    // the agent is reset and the transfer starts over.
                    case DfuStatesV1.DfuResetAgentReset:
                        progressPercent = 0.03; // 3%
                        forceValue = true;
                        break;
                    case DfuStatesV1.DfuErase:
                    case DfuStatesV1.DfuTriggerRead:
                        progressPercent = 0.04; // 4%
                        break;
                    case DfuStatesV1.DfuWrite:
                        // Parcels fill the range from 4% to 81%. Example: 50 of 100 parcels gives
                        // 0.04 + 0.5 × 0.77 = 0.425, and Convert.ToInt32(42.5) rounds to even,
                        // giving 42. A missing or zero total leaves the value at 0, which the
                        // forward-only rule ignores.
                        if ( e.TotalApplicationPackageParcels != null && e.TotalApplicationPackageParcels != 0 )
                            progressPercent = 0.04 + ( (double) e.CompletedApplicationParcels.GetValueOrDefault() / e.TotalApplicationPackageParcels.Value ) * 0.77;
                        break;
                    case DfuStatesV1.DfuTransferValidate:
                        progressPercent = 0.82; // 82%
                        break;
                    case DfuStatesV1.DfuTest:
                        progressPercent = 0.86; // 86%
                        break;
                }
            }
            else
            {
                switch ( _currentUpdateStatus )
                {
                    default:
                        return;
                    case DfuStatesV1.DfuTest:
                        progressPercent = 0.86; // 86%
                        break;
                    case DfuStatesV1.DfuConfirm:
                        progressPercent = 0.88; // 88%
                        break;
                    case DfuStatesV1.DfuCopy:
                        progressPercent = 0.92; // 92%
                        break;
                    case DfuStatesV1.DfuAppChk:
                        progressPercent = 0.95; // 95%
                        break;
                    case DfuStatesV1.DfuConfirmPassed:
                        progressPercent = 1;
                        break;
                }
            }

            SetProgress( Convert.ToInt32( progressPercent * 100 ), forceValue );
        }

        /// <summary>
        /// Awaits the whole update, including the partner waits. Pauses and cancels end this await
        /// early by cancelling the token created here.
        /// </summary>
        public async Task BeginAsync()
        {
            _logger.Debug( $"Beginning {nameof( MonauralFirmwareUpdate )} for side {_side}" );
            await SetCurrentFirmwareUpdateServiceAsync();

            _cancellationTokenSource = new CancellationTokenSource();
            await RunFirmwareUpdateAsync( _cancellationTokenSource.Token );
        }

        /// <summary>
        /// Works as a stage machine: each block runs only if the sync status equals its entry stage
        /// and the token is not cancelled, so a failed or cancelled stage skips the ones after it.
        /// A resumed run starts again from the status query and lets the device's reported state
        /// decide whether to download again or go straight to confirmation.
        /// </summary>
        private async Task RunFirmwareUpdateAsync( CancellationToken cancellationToken )
        {
            if ( !_firmwareUpdateTaskFactory.DependenciesSatisfied )
                throw new InvalidOperationException( $"Starting DFU with an invalid task factory" );

            _logger.Debug( $"Setting up firmware update for side {_side}" );
            Status = LongRunningProcessState.Running;
            FirmwareUpdateSyncStatus = FirmwareUpdateSyncStatus.GettingStatus;
            // Unsubscribed in the finally block, so each run holds exactly one subscription.
            _fittingInstrument.LiveDisconnectedModeChanged += FittingInstrument_LiveDisconnectedModeChanged;

            var taskRunner = _fittingInstrument.CommServices.CommunicationsManager.TaskRunner;
            var deviceModel = _fittingInstrument.CommServices.CommunicationsManager.GetDeviceModel( _side );
            // Replaced for the length of the update. The Status setter restores the default plan
            // once the status reaches a finished state.
            deviceModel.GetDeviceModelComponent<IReconnectionPlanManager>().UseAlternateReconnectionPlan( _firmwareUpdatePlan );

            _logger.Info( _logger.MakeSummaryString( $"Starting DFU ({_side} - {deviceModel.LoggingIdentity})" ) );
            _logger.Info( $"Current FW Version: {deviceModel.FirmwareVersion}" );
            _logger.Info( $"New FW Version: {_firmwareUpdateService.UpdatePackage.FirmwareVersion}" );

            var hearingAidExceptionLog = deviceModel.DeviceConnectionManager.DeviceConnection.HearingAidExceptionLog;
            var hasNewExceptionLogRecords = false;
            var restartFromBeginning = false;
            var allowDifferentialParcels = false;

            // Firmware older than 10.1.0.0.0 fails after one NVM write error, newer firmware after
            // two.
            var dfuAgentResetRequired = deviceModel.FirmwareVersion.IsManualDfuAgentResetRequiredIfNvmWriteErrorDetected();
            var bootloaderBuildDoesNotSupportDfu = deviceModel.FirmwareVersion < FirmwareVersion.Parse( "10.1.0.0.0" );
            var requiredNvmWriteErrors = ( bootloaderBuildDoesNotSupportDfu ) ? 1 : 2;
            allowDifferentialParcels = true;
            // Exception records count as new only when the boot count has changed since the last
            // check and at least one record was read. Example: boot count 7 seen on the previous
            // run and still 7 now means the same log, so it is skipped.
            if ( hearingAidExceptionLog != null )
            {
                // If the boot count changes, we need to re-check as we will have a new exception log.
                if ( _currentBootCount != hearingAidExceptionLog.AidBootCount && hearingAidExceptionLog.ExceptionLog?.RecordsRead > 0 )
                    hasNewExceptionLogRecords = true;

                _currentBootCount = hearingAidExceptionLog.AidBootCount;
            }

            IAfsReadExceptionLogV1BaseFrame exceptionFrame = null;

            if ( hasNewExceptionLogRecords )
            {
                // Only the first frame that IsNvmWriteError accepts is considered.
                exceptionFrame = hearingAidExceptionLog.ExceptionLog.Frames?.FirstOrDefault( x => IsNvmWriteError( x ) );
                if ( exceptionFrame != null )
                {
                    if ( dfuAgentResetRequired )
                        restartFromBeginning = true;
                    _logger.Info( $"{_side} - {deviceModel.LoggingIdentity}: new or previously unseen flash write error, the DFU agent must be reset: {Environment.NewLine}\t{exceptionFrame}" );

                    // Only flash write errors seen after we have called into the DFU API are counted as caused by Pro Fit.
                    if ( _calledIntoDfuApi )
                    {
                        _nvmWriteErrorCountCausedByProFit++;
                        _logger.Info( $"{_side} - {deviceModel.LoggingIdentity}: incrementing the count of NvmWriteErrors directly " +
                                      $"caused by Pro Fit trying to transfer the application package: {_nvmWriteErrorCountCausedByProFit}" );
                    }

                    if ( dfuAgentResetRequired && !bootloaderBuildDoesNotSupportDfu )
                    {
                        // We can't trust that any differential parcels computed are correct because the
                        // bad sectors may be on parcels containing data that was not modified by this update.
                        allowDifferentialParcels = false;
                    }
                }
            }

            var isDisconnected = false;

            try
            {
                try
                {
                    // Checked before any DFU call. The MemoryException goes to the outer catch,
                    // which marks the run Failed. Because CurrentTask is null, the finally block
                    // then throws InvalidOperationException.
                    if ( _nvmWriteErrorCountCausedByProFit >= requiredNvmWriteErrors )
                    {
                        _logger.Error( $"{_side} - {deviceModel.LoggingIdentity}: NVM write errors were observed while trying to update this device's firmware. It probably has bad flash." );
                        HasStuckBit = true;
                        Status = LongRunningProcessState.Failed;
                        CurrentTask = null;
                        throw new MemoryException( SideConversions.ToFittingSide( _side ), FormattableString.Invariant( $"{deviceModel.LoggingIdentity}: NVM write errors were observed while trying to update this device's firmware. It probably has bad flash." ) );
                    }

                    _calledIntoDfuApi = true;
                    var firmwareUpdateStatusTask = _firmwareUpdateTaskFactory.GetFirmwareUpdateStatusTask();
                    CurrentTask = firmwareUpdateStatusTask;
                    // Runs with the default token, so a pause or cancel cannot interrupt the
                    // status query. If it returns false, the sync status stays GettingStatus,
                    // every later stage is skipped, and the finally block judges the unfinished
                    // task.
                    if ( await taskRunner.ExecuteTaskAsync( firmwareUpdateStatusTask, default ).ConfigureAwait( false ) )
                    {
                        (var currentUpdateStatus, var agentErrorCode) = firmwareUpdateStatusTask.Result;
                        CurrentTask = null;
                        ProFit.DataTracking.TrackData.TrackDfuAgentStateChanges( _side, currentUpdateStatus, agentErrorCode );
                        _logger.Debug( $"Initial DFU status for {_side} is {currentUpdateStatus}. Error code: {agentErrorCode}" );
                        FirmwareUpdateSyncStatus = TaskDFUGetFirmwareUpdateStatus.IsWaitingForImageConfirmation( currentUpdateStatus )
                            ? FirmwareUpdateSyncStatus.ReadyToConfirm
                            : FirmwareUpdateSyncStatus.ReadyToDownload;
                    }

                    await WaitForOtherSideAsync( cancellationToken ).ConfigureAwait( false );

                    // If this side is already waiting to confirm while the partner still has to
                    // download, resetting this aid puts both sides back at the download stage so
                    // they stay in step.
                    if ( _otherSideMonauralDFU != null &&
                         _otherSideMonauralDFU.FirmwareUpdateSyncStatus == FirmwareUpdateSyncStatus.ReadyToDownload &&
                         this.FirmwareUpdateSyncStatus == FirmwareUpdateSyncStatus.ReadyToConfirm )
                    {
                        _logger.Debug( $"The {_side} side is waiting to confirm the image but the other side is at an earlier stage." );
                        _logger.Debug( $"Resetting the {_side} to ensure binaural synchronization can work." );

                        FirmwareUpdateSyncStatus = FirmwareUpdateSyncStatus.ResettingAid;

                        var resetAidTask = _firmwareUpdateTaskFactory.GetResetAidTask();
                        CurrentTask = resetAidTask;
                        if ( await taskRunner.ExecuteTaskAsync( resetAidTask, cancellationToken ).ConfigureAwait( false ) )
                        {
                            CurrentTask = null;
                            FirmwareUpdateSyncStatus = FirmwareUpdateSyncStatus.ReadyToDownload;
                        }
                    }

                    // A device that is already waiting for confirmation skips the transfer and
                    // image switch stages.
                    if ( this.FirmwareUpdateSyncStatus == FirmwareUpdateSyncStatus.ReadyToConfirm )
                    {
                        this.FirmwareUpdateSyncStatus = FirmwareUpdateSyncStatus.WaitingToConfirmImage;
                    }

                    if ( !cancellationToken.IsCancellationRequested &&
                         this.FirmwareUpdateSyncStatus == FirmwareUpdateSyncStatus.ReadyToDownload )
                    {
                        SetProgress( 3 );
                        this.FirmwareUpdateSyncStatus = FirmwareUpdateSyncStatus.DownloadingPackages;
                        _logger.Debug( $"Starting the firmware package download task for side {_side}, restart from beginning: {restartFromBeginning}, allow differential DFU: {allowDifferentialParcels}" );
                        // The last argument tells the transfer task whether any NVM write error
                        // has been counted against this update.
                        var transferApplicationPackagesTask = _firmwareUpdateTaskFactory.GetTransferApplicationPackagesTask( restartFromBeginning, allowDifferentialParcels, _nvmWriteErrorCountCausedByProFit > 0 );
                        CurrentTask = transferApplicationPackagesTask;
                        if ( await taskRunner.ExecuteTaskAsync( transferApplicationPackagesTask, cancellationToken ).ConfigureAwait( false ) )
                        {
                            CurrentTask = null;
                            this.FirmwareUpdateSyncStatus = FirmwareUpdateSyncStatus.WaitingToSwitchImage;
                            // Raises progress to at least 80 in case the agent's progress reports
                            // stopped short of it.
                            if ( _progressPercent < 80 )
                            {
                                SetProgress( 80 );
                            }
                        }
                    }

                    if ( !cancellationToken.IsCancellationRequested &&
                         this.FirmwareUpdateSyncStatus == FirmwareUpdateSyncStatus.WaitingToSwitchImage )
                    {
                        await WaitForOtherSideAsync( cancellationToken ).ConfigureAwait( false );

                        if ( !cancellationToken.IsCancellationRequested )
                        {
                            // Image switch / reset for the application
                            this.FirmwareUpdateSyncStatus = FirmwareUpdateSyncStatus.RunningImageSwitch;
                            _logger.Debug( $"Starting the firmware image switch task for side {_side}" );

                            var imageConfirmationStates = new[]
                                                          {
                                                              FirmwareUpdateSyncStatus.WaitingToConfirmImage,
                                                              FirmwareUpdateSyncStatus.RunningImageConfirmation,
                                                              FirmwareUpdateSyncStatus.RunningImageSwitch
                                                          };

                            // The predicate passed to the switch task becomes true once this side
                            // leaves the switch and confirm stages, the Status has finished, or
                            // the token is cancelled.
                            var switchImageAndReconnectTask = _firmwareUpdateTaskFactory.GetSwitchImageAndReconnectTask( () => !imageConfirmationStates.Contains( FirmwareUpdateSyncStatus ) || this.Status.HasFinished() || cancellationToken.IsCancellationRequested );
                            CurrentTask = switchImageAndReconnectTask;
                            if ( await taskRunner.ExecuteTaskAsync( switchImageAndReconnectTask, cancellationToken ).ConfigureAwait( false ) )
                            {
                                CurrentTask = null;
                                this.FirmwareUpdateSyncStatus = FirmwareUpdateSyncStatus.WaitingToConfirmImage;
                            }
                        }
                    }

                    if ( !cancellationToken.IsCancellationRequested &&
                         this.FirmwareUpdateSyncStatus == FirmwareUpdateSyncStatus.WaitingToConfirmImage )
                    {
                        await WaitForOtherSideAsync( cancellationToken ).ConfigureAwait( false );

                        if ( !cancellationToken.IsCancellationRequested )
                        {
                            // Runs its own confirmation only when there is no partner or the
                            // partner is also waiting to confirm. Otherwise it waits on the
                            // partner again and marks this side Complete without running the
                            // confirmation task.
                            if ( _otherSideMonauralDFU == null || _otherSideMonauralDFU.FirmwareUpdateSyncStatus == FirmwareUpdateSyncStatus.WaitingToConfirmImage )
                            {
                                _logger.Debug( $"Starting the firmware image confirmation task for side {_side}" );
                                this.FirmwareUpdateSyncStatus = FirmwareUpdateSyncStatus.RunningImageConfirmation;
                                var imageConfirmationTask = _firmwareUpdateTaskFactory.GetImageConfirmationTask();
                                CurrentTask = imageConfirmationTask;
                                try
                                {
                                    if ( await taskRunner.ExecuteTaskAsync( imageConfirmationTask, cancellationToken ).ConfigureAwait( false ) )
                                    {
                                        CurrentTask = null;
                                        this.FirmwareUpdateSyncStatus = FirmwareUpdateSyncStatus.Complete;
                                    }
                                }
                                catch ( Exception ex )
                                {
                                    // If the failure involves the partner, the partner is
                                    // cancelled as an error. If it involves only the partner, this
                                    // run's token is also cancelled, so the finally block treats
                                    // this side as cancelled rather than failed. The exception is
                                    // then rethrown to the outer catch.
                                    var otherSide = _side.GetOtherSide();

                                    if ( _otherSideMonauralDFU != null && imageConfirmationTask.ExceptionSide.IsSideIncluded( otherSide ) )
                                    {
                                        _logger.Error( $"An exception occurred on the {otherSide} aid when retrieving protocols for image confirmation.", ex );

                                        // Cancel the other side so the devices are not left in an inconsistent state when the image confirmation task fails
                                        await _otherSideMonauralDFU.CancelAsync( CancellationReason.CancelledDueToError ).ConfigureAwait( false );

                                        if ( !imageConfirmationTask.ExceptionSide.IsSideIncluded( _side ) )
                                        {
                                            _cancellationTokenSource.Cancel();
                                        }
                                    }

                                    throw;
                                }
                            }
                            else
                            {
                                await WaitForOtherSideAsync( cancellationToken ).ConfigureAwait( false );

                                if ( !cancellationToken.IsCancellationRequested )
                                {
                                    this.FirmwareUpdateSyncStatus = FirmwareUpdateSyncStatus.Complete;
                                }
                            }
                        }
                    }
                }
                catch ( Exception ex )
                {
                    // Decides how the failure is reported. A disconnected task only marks the run
                    // as disconnected. A failed task first re-checks the connection, and only a
                    // live connection with a non-cancellation error is reported and sets Failed. A
                    // cancellation is just logged, and any other error sets Failed.
                    if ( CurrentTask != null && CurrentTask.Status == CommunicationsTaskStatus.Disconnected )
                    {
                        isDisconnected = true;
                    }
                    else if ( CurrentTask != null && CurrentTask.Status == CommunicationsTaskStatus.Failed )
                    {
                        isDisconnected = await deviceModel.InstrumentConnectionStatusProvider.VerifyInstrumentConnectionStatusAsync( sync: true ).ConfigureAwait( false ) != InstrumentConnectionStatus.Connected;
                        if ( !( ex is OperationCanceledException ) && !( ex.InnerException is OperationCanceledException ) && !isDisconnected )
                        {
                            _logger.Error( "DFU task ended with an exception", ex );
                            // Does not pass the exception on when the DFU task has flagged a stuck
                            // bit.
                            if ( CurrentTask is TaskDFUBase dfuTask && !dfuTask.HasStuckBit )
                            {
                                _fittingInstrument.CommServices.CommunicationsManager.HandleExceptionIfNeeded( _side, ex );
                            }

                            Status = LongRunningProcessState.Failed;
                        }
                    }
                    else if ( ex is OperationCanceledException )
                    {
                        _logger.Info( "DFU task was cancelled" );
                    }
                    else
                    {
                        _logger.Error( "DFU task ended with an exception", ex );
                        _fittingInstrument.CommServices.CommunicationsManager.HandleExceptionIfNeeded( _side, ex );
                        Status = LongRunningProcessState.Failed;
                    }
                }
            }
            finally
            {
                // Holding the interrupt lock keeps cancel, pause and resume from changing state
                // while the outcome is decided. Resetting the events makes a resumed run wait for
                // the partner again rather than reuse old signals.
                using ( await _lockInterruptSignaling.LockAsync().ConfigureAwait( false ) )
                {
                    _firmwareUpdateService.FirmwareUpdateProgressChanged -= FirmwareUpdateService_FirmwareUpdateProgressChanged;
                    _fittingInstrument.LiveDisconnectedModeChanged -= FittingInstrument_LiveDisconnectedModeChanged;
                    _waitForOtherSideStatusCheckEvent?.Reset();
                    _waitForOtherSideImageSwitchEvent?.Reset();
                    _waitForOtherSideImageConfirmationEvent?.Reset();
                    _waitForOtherSideImageConfirmationCompleteEvent?.Reset();

                    var finalStatus = Status;
                    // A completed update wins over any pending cancel or pause: cancelling their
                    // timeout sources makes those tasks leave the status as CompletedSuccessfully.
                    if ( FirmwareUpdateSyncStatus == FirmwareUpdateSyncStatus.Complete )
                    {
                        SetProgress( 100, true );
                        finalStatus = LongRunningProcessState.CompletedSuccessfully;
                        _cancellingCancellationTokenSource?.Cancel();
                        _cancellingPausingTokenSource?.Cancel();
                    }
                    else if ( cancellationToken.IsCancellationRequested )
                    {
                        // If a cancel or pause is waiting, its event is set and that task applies
                        // the final status once this lock is released. Otherwise, as when the
                        // token was cancelled after a partner-only confirmation failure, the run
                        // ends as Cancelled.
                        if ( _isCancellingResetEvent != null || _isPausingResetEvent != null )
                        {
                            _isCancellingResetEvent?.Set();
                            _isPausingResetEvent?.Set();
                        }
                        else
                        {
                            finalStatus = LongRunningProcessState.Cancelled;
                        }

                        CurrentTask = null;
                    }
                    else
                    {
                        // Stopping with no task in progress, no cancellation and no completion has
                        // no known cause, so the run is marked Failed and an exception is thrown.
                        if ( CurrentTask == null )
                        {
                            Status = LongRunningProcessState.Failed;
                            throw new InvalidOperationException( FormattableString.Invariant( $"Ending firmware update due to an unknown error." ) );
                        }

                        var taskStatus = CurrentTask.Status;
                        var canRestart = true;
                        // Tasks that are not DFU tasks keep the default, which allows a restart.
                        if ( CurrentTask is ITaskDFU dfuTask )
                        {
                            HasStuckBit = dfuTask.HasStuckBit;
                            canRestart = dfuTask.CanRestart;
                        }

                        var endedTask = CurrentTask;
                        CurrentTask = null;

                        if ( HasStuckBit )
                        {
                            finalStatus = LongRunningProcessState.Failed;
                        }
                        else if ( taskStatus == CommunicationsTaskStatus.Disconnected || taskStatus == CommunicationsTaskStatus.Failed )
                        {
                            if ( !canRestart )
                            {
                                finalStatus = LongRunningProcessState.Failed;
                            }
                            else
                            {
                                // When auto-resume applies, ResumeAsync waits for this lock, so
                                // the new run starts only after this block ends. Reading Status
                                // back keeps the Paused or Failed value set by the handler.
                                HandleFirmwareUpdateExceptions( true, isDisconnected || taskStatus == CommunicationsTaskStatus.Disconnected );
                                finalStatus = Status;
                            }
                        }
                        else
                        {
                            Status = LongRunningProcessState.Failed;
                            throw new InvalidOperationException( FormattableString.Invariant( $"Ending firmware update due to an unknown error in {endedTask.GetType().Name}." ) );
                        }
                    }

                    Status = finalStatus;
                    _logger.Info( $"Ending firmware update for side {_side} with the status of {Status}" );
                }
            }
        }


        /// <summary>
        /// A disconnect pauses the update so that it can be resumed later. Any other failure uses
        /// up one retry: with autoResumeIfPossible, counts 1 and 2 start a resume, while count 3,
        /// or any count without auto-resume, sets Failed.
        /// </summary>
        private void HandleFirmwareUpdateExceptions( bool autoResumeIfPossible, bool isDisconnected )
        {
            if ( isDisconnected )
            {
                _isPaused = true;
                Status = LongRunningProcessState.Paused;
            }
            else
            {
                _retryCounter++;
                if ( autoResumeIfPossible && _retryCounter < DFUMaxNumberOfTries )
                {
                    _isPaused = true;
                    ResumeAsync();
                }
                else
                {
                    Status = LongRunningProcessState.Failed;
                }
            }
        }

        public bool CanCancel => Status.InProgress();

        /// <summary>
        /// A paused update is marked at once. Otherwise the run's token is cancelled, and a
        /// background task waits up to _cancellationTimeout for the run's finally block. If the run
        /// signals in time and has not finished, the expected status is applied. Either way the
        /// result is true only if Status ends as Cancelled, Failed or FailedAbortedDuringRecovery.
        /// </summary>
        public async Task<bool> CancelAsync( CancellationReason reason = CancellationReason.CancelledByUser )
        {
            _logger.Debug( $"A request to cancel the firmware update for side {_side} has been made." );

            Task<bool> cancelTask;
            using ( await _lockInterruptSignaling.LockAsync().ConfigureAwait( false ) )
            {
                if ( Status == LongRunningProcessState.Cancelled )
                {
                    _logger.Debug( $"Firmware update for side {_side} - Cancelled: true (previously cancelled)" );
                    return true;
                }

                if ( CanCancel == false )
                {
                    _logger.Debug( $"Firmware update for side {_side} - Cancelled: false (Can not cancel)" );
                    return false;
                }

                // A cancel caused by an error ends the run as Failed, one caused by the partner's
                // failure as FailedAbortedDuringRecovery; a cancel requested by the user ends it as Cancelled.
                var expectedStatus = reason == CancellationReason.CancelledDueToError ? LongRunningProcessState.Failed
                    : reason == CancellationReason.CancelledByBinauralPair ? LongRunningProcessState.FailedAbortedDuringRecovery : LongRunningProcessState.Cancelled;
                if ( _isPaused )
                {
                    Status = expectedStatus;
                    _isPaused = false;
                    _logger.Debug( $"Firmware update for side for side {_side} - Cancelled: true (previously paused)" );
                    return true;
                }

                if ( _cancelTask != null )
                {
                    _logger.Debug( $"Cancel firmware update for side {_side} already in progress; awaiting." );
                    cancelTask = _cancelTask;
                }
                else
                {
                    _logger.Debug( $"Attempting to cancel the firmware update for side {_side}" );

                    _isCancellingResetEvent = new AsyncManualResetEvent();
                    _cancellationTokenSource.Cancel();
                    _cancellingCancellationTokenSource = new CancellationTokenSource( _cancellationTimeout );
                    cancelTask = _cancelTask = Task.Run( async () =>
                    {
                        try
                        {
                            await _isCancellingResetEvent.WaitAsync( _cancellingCancellationTokenSource.Token );
                        }
                        catch ( OperationCanceledException ) { }

                        using ( await _lockInterruptSignaling.LockAsync().ConfigureAwait( false ) )
                        {
                            // If the update stopped before the timeout
                            if ( _cancellingCancellationTokenSource.IsCancellationRequested == false && Status.HasFinished() == false )
                            {
                                Status = expectedStatus;
                                _isPaused = false;
                            }

                            _cancellingCancellationTokenSource.Dispose();

                            _cancellingCancellationTokenSource = null;
                            _isCancellingResetEvent = null;
                            var finalStatus = Status == LongRunningProcessState.Cancelled || Status == LongRunningProcessState.Failed || Status == LongRunningProcessState.FailedAbortedDuringRecovery;
                            _logger.Debug( $"Firmware update for side {_side} - Cancelled: {finalStatus}" );
                            _cancelTask = null;
                            return finalStatus;
                        }
                    } );
                }
            }

            return await cancelTask.ConfigureAwait( false );
        }

        /// <summary>
        /// Being an event handler, this returns void and awaits the cancel itself. Entering live
        /// disconnected mode cancels the update as an error unless the reconnection manager is
        /// doing a silent reconnect. The log line is written before the condition is checked.
        /// </summary>
        private async void FittingInstrument_LiveDisconnectedModeChanged( object sender, LiveDisconnectedModeChangedEventArgs e )
        {
            _logger.Debug( $"The {_side} aid entered Live Disconnected Mode - Cancel the firmware update." );
            if ( e.IsInLiveDisconnectedMode && !_fittingInstrument.CommServices.CommunicationsManager.GetDeviceModel( _side ).GetDeviceModelComponent<IReconnectionPlanManager>().IsPerformingSilentReconnect )
                await CancelAsync( CancellationReason.CancelledDueToError );
        }

        public bool CanPause => CanCancel;

        /// <summary>
        /// Uses the same handshake as CancelAsync, but only from Running, and it ends with Paused.
        /// Returns the final paused flag, so a run that finished or a wait that timed out gives
        /// false.
        /// </summary>
        public async Task<bool> PauseAsync()
        {
            _logger.Debug( $"A request to pause firmware update for side {_side} has been made." );

            Task<bool> pauseTask;
            using ( await _lockInterruptSignaling.LockAsync().ConfigureAwait( false ) )
            {
                if ( _isPaused )
                {
                    _logger.Debug( $"Firmware update for {_side} is already paused." );
                    return true;
                }

                if ( Status != LongRunningProcessState.Running )
                {
                    _logger.Debug( $"Firmware update NOT RUNNING for side {_side} - Paused: {_isPaused}" );
                    return _isPaused;
                }

                if ( _pauseTask != null )
                {
                    _logger.Debug( $"Pause firmware update for side {_side} already in progress; awaiting." );
                    pauseTask = _pauseTask;
                }
                else
                {
                    _logger.Debug( $"Attempting to pause the firmware update for side {_side}" );

                    _isPausingResetEvent = new AsyncManualResetEvent();
                    _cancellationTokenSource.Cancel();
                    _cancellingPausingTokenSource = new CancellationTokenSource( _cancellationTimeout );
                    pauseTask = _pauseTask = Task.Run( async () =>
                    {
                        try
                        {
                            await _isPausingResetEvent.WaitAsync( _cancellingPausingTokenSource.Token );
                        }
                        catch ( OperationCanceledException ) { }

                        using ( await _lockInterruptSignaling.LockAsync().ConfigureAwait( false ) )
                        {
                            // If the update stopped before the timeout
                            if ( _cancellingPausingTokenSource.IsCancellationRequested == false && Status.HasFinished() == false )
                            {
                                _isPaused = true;
                                Status = LongRunningProcessState.Paused;
                            }

                            _cancellingPausingTokenSource.Dispose();

                            _cancellingPausingTokenSource = null;
                            _isPausingResetEvent = null;
                            _logger.Debug( $"Firmware update for side {_side} - Paused: {_isPaused}" );
                            _pauseTask = null;
                            return _isPaused;
                        }
                    } );
                }
            }

            return await pauseTask.ConfigureAwait( false );
        }

        /// <summary>
        /// Starts a new run from the status query, without awaiting it, and returns true as soon as
        /// the run has started. Failures while getting the service are passed to
        /// HandleFirmwareUpdateExceptions without auto-resume, so they pause the update on a
        /// disconnect and otherwise mark it Failed.
        /// </summary>
        public async Task<bool> ResumeAsync()
        {
            _logger.Debug( $"A request to resume Firmware Update for side {_side} has been made." );

            using ( await _lockInterruptSignaling.LockAsync().ConfigureAwait( false ) )
            {
                if ( _isResuming )
                {
                    _logger.Debug( $"Firmware update for side {_side} is already resuming." );
                    return true;
                }

                if ( _isPaused == false )
                {
                    _logger.Debug( $"Firmware update for side {_side} was not resumed as it is not paused." );
                    return false;
                }

                if ( _status.HasFinished() )
                {
                    _logger.Debug( $"Firmware update for side {_side} was not resumed as it is already finished." );
                    return false;
                }

                // _isPaused stays true, so a later resume can still go ahead once the aid is
                // reachable.
                if ( !_fittingInstrument.CanCommunicateWithLiveInstrument )
                {
                    _logger.Debug( $"Firmware update for side {_side} was not resumed as it is not connected." );
                    Status = LongRunningProcessState.Paused;
                    return false;
                }

                _isResuming = true;
                _isPaused = false;

                try
                {
                    _logger.Debug( $"Attempting to resume firmware update for side {_side}." );
                    await SetCurrentFirmwareUpdateServiceAsync();

                    // Re-Sync the firmware update status for both sides in case one was paused before the other one did
                    if ( _otherSideMonauralDFU != null )
                    {
                        // Relies on the enum's ordering: any partner already at or past these
                        // stages would send no further change event, so the matching waits are
                        // released here.
                        if ( _otherSideMonauralDFU.FirmwareUpdateSyncStatus >= FirmwareUpdateSyncStatus.ReadyToDownload )
                        {
                            _waitForOtherSideStatusCheckEvent.Set();
                        }

                        if ( _otherSideMonauralDFU.FirmwareUpdateSyncStatus >= FirmwareUpdateSyncStatus.WaitingToSwitchImage )
                        {
                            _waitForOtherSideImageSwitchEvent.Set();
                        }
                    }

                    _cancellationTokenSource = new CancellationTokenSource();
                    RunFirmwareUpdateAsync( _cancellationTokenSource.Token );
                    return true;
                }
                catch ( Exception ex )
                {
                    var isAlreadyDisconnected = await _fittingInstrument.CommServices.CommunicationsManager.GetDeviceModel( _side ).InstrumentConnectionStatusProvider.VerifyInstrumentConnectionStatusAsync( sync: true ).ConfigureAwait( false ) != InstrumentConnectionStatus.Connected;
                    HandleFirmwareUpdateExceptions( false, isAlreadyDisconnected );
                    if ( isAlreadyDisconnected )
                    {
                        _logger.Debug( $"Firmware update for side {_side} was not resumed as the aid is disconnected." );
                    }
                    else
                    {
                        _logger.Error( $"Firmware update for side {_side} was not resumed due to an exception.", ex );
                    }

                    return false;
                }
                finally
                {
                    _isResuming = false;
                    _logger.Debug( $"Firmware update for side {_side} - Resumed: {Status == LongRunningProcessState.Running} " );
                }
            }
        }

        /// <summary>
        /// Accepts an NVM write-error frame only for the InstructionMemoryMainImageUpper space, and
        /// a CM3 exception record only when its code is InvalidStoreAddress.
        /// </summary>
        internal static bool IsNvmWriteError( IAfsReadExceptionLogV1BaseFrame frame ) => frame is IAfsReadExceptionLogV1Cm3NvmWriteErrorFrame { SpaceId: MemoryTargetIdsV1.InstructionMemoryMainImageUpper } || frame is IAfsReadExceptionLogV1Cm3ExceptionRecordFrame { ExceptionCode: EzairoCm3ExceptionCodes.InvalidStoreAddress };
    }
}
