/*
 * Runs the image-switch stage of a device firmware update for one side and then waits for the
 * device to come back over a silent reconnection plan. The plan manager's current plan is saved,
 * and a silent plan is swapped in before the switch request is sent. The task then waits for the
 * connection to drop: a wired connection is disposed directly, and any other connection gets up to
 * 15 s before it is closed. It then waits for the silent plan's reconnect signal. Every handler
 * and the original plan are restored in the finally block, whichever way the method exits.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using Nito.AsyncEx;
using ProFit.DataTracking;
using ProFit.DataTracking.DataTrackingObjects;
using ProFit.Framework.Communications.Connection;
using ProFit.Framework.Communications.Interfaces;
using System;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Fitting.Services.DeviceFirmwareUpdate;
using ProFit.Framework.Components;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Programmers;
using PRINOZO.TeldeLia.Parameters;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
    public class TaskDFUSwitchImageAndReconnect : TaskDFUBase
    {
        /// <summary>
        /// Seconds allowed for the device to drop the connection on its own after the image switch,
        /// before the task closes it.
        /// </summary>
        private const int PreDisconnectTimeout = 15;
        private const int SilentReconnectTimeout = 120;
        /// <summary>
        /// Seconds the default silent plan waits before reconnecting; this is also added to the
        /// reconnect wait so that delay is not counted against the plan's attempt time.
        /// </summary>
        private const int DelayBeforeReconnectInSeconds = 10;
        private readonly IDeviceFirmwareUpdateService _firmwareUpdateService;

        /// <summary>
        /// Set once the silent plan reports reconnecting; the main flow waits on it before it can
        /// report success.
        /// </summary>
        private AsyncManualResetEvent _readyForFirmwareValidation;
        private IReconnectHearingAidPlan _originalDeviceReconnectionPlan;
        private IReconnectHearingAidPlan _silentReconnectReconnectionPlan;
        private Func<bool> _imageConfirmationComplete;
        private IReconnectionPlanManager _reconnectionPlanManager;
        /// <summary>
        /// Becomes true once the disconnect step is done. From then on the task cannot be
        /// restarted, and a failure is reported as CompletedWithDisconnectedException.
        /// </summary>
        private bool _silentReconnectStarted;
        private DfuProgress _mostRecentDfuProgress;
        /// <summary>
        /// Poll interval in milliseconds for the image-confirmation callback; 1000 unless the
        /// constructor override replaces it.
        /// </summary>
        private readonly int _dfuCompleteDelay = 1000;

        public TaskDFUSwitchImageAndReconnect(Side side,
            IDeviceFirmwareUpdateService firmwareUpdateService,
            Func<bool> imageConfirmationComplete,
            IBasicLog logger,
            IReconnectHearingAidPlan silentReconnectOverride = null, int dfuCompleteDelayOverride = 0)
            : base(side, logger)
        {
            _firmwareUpdateService = firmwareUpdateService.ThrowIfNull(nameof(firmwareUpdateService));
            _silentReconnectReconnectionPlan = silentReconnectOverride;
            _imageConfirmationComplete = imageConfirmationComplete;
            // A zero override keeps the 1000 ms default; any other value, for example 250,
            // replaces it.
            _dfuCompleteDelay = (dfuCompleteDelayOverride == 0) ? _dfuCompleteDelay : dfuCompleteDelayOverride;
        }

        /// <summary>
        /// Restarting is refused after the connection has been torn down or once a stuck bit has
        /// been detected during the switch.
        /// </summary>
        public override bool CanRestart => !this._silentReconnectStarted && !this.HasStuckBit;

        /// <summary>
        /// Reports the stage reached so far, which the catch block also uses to attribute a failure
        /// to the right stage.
        /// </summary>
        protected override DfuProgress DfuProgress => _mostRecentDfuProgress;

        protected override async Task ExecuteDFUTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken)
        {
            var deviceModel = taskDataProvider.GetDeviceModel(this.Side);
            _reconnectionPlanManager = deviceModel.GetDeviceModelComponent<IReconnectionPlanManager>();
            // Captured before the silent plan is swapped in, so the finally block can put it back.
            this._originalDeviceReconnectionPlan = _reconnectionPlanManager.ReconnectionPlan;
            this._readyForFirmwareValidation = new AsyncManualResetEvent(false);
            var connectionDroppedEvent = new AsyncManualResetEvent();

            // Raised by the silent plan's IsReconnecting event. It waits for image confirmation
            // inside the handler through AwaitSynchronously.
            void OnSilentReconnectCompleted(object sender, EventArgs e)
            {
                this.LogDebugMessage("Silent reconnect completed");
                this.BlockTheDeviceStateMachineUntilImageConfirmationCompletesAsync(cancellationToken).AwaitSynchronously();
            }

            // Any connection-change notification counts as the drop. The handler removes itself,
            // so it only sets the event once.
            void OnConnectionDropped(object sender, EventArgs e)
            {
                connectionDroppedEvent.Set();
                deviceModel.DeviceConnectionManager.DeviceConnectionChanged -= OnConnectionDropped;
            }

            bool completedSuccessfully = false;
            bool exceptionTracked = false;
            this._mostRecentDfuProgress = DfuProgress.SwitchImage;
            try
            {
                if (this._silentReconnectReconnectionPlan == null)
                {
                    // Default silent plan, built from the plan that is current at this point (the
                    // original), before UseAlternateReconnectionPlan replaces it below.
                    _silentReconnectReconnectionPlan = new SilentReconnectionPlan(_reconnectionPlanManager, DelayBeforeReconnectInSeconds, SilentReconnectTimeout, _reconnectionPlanManager.ReconnectionPlan);
                }
                this._silentReconnectReconnectionPlan.IsReconnecting += OnSilentReconnectCompleted;
                _reconnectionPlanManager.UseAlternateReconnectionPlan(_silentReconnectReconnectionPlan);
                _reconnectionPlanManager.ReconnectionPlanChanged += DeviceModel_ReconnectionPlanChanged;
                deviceModel.DeviceConnectionManager.DeviceConnectionChanged += OnConnectionDropped;

                try
                {
                    DigitalInstrumentValues customInstrumentValueDictionary = null;
                    // Only a Windows Bluetooth programmer gets
                    // FirmwareUpdateAcknowledgementTimeout set to SilentReconnectTimeout; every
                    // other programmer type passes null.
                    if (deviceModel.ProgrammerModel.ProgrammerConnection.ProgrammerType == ProgrammerType.WindowsBluetooth)
                    {
                        customInstrumentValueDictionary = new DigitalInstrumentValues { [new ParameterIdentifier("System", nameof(PRINOZO.Common.Parameters.ParameterId.FirmwareUpdateAcknowledgementTimeout))] = SilentReconnectTimeout };
                    }

                    await _firmwareUpdateService.SetTargetImageParametersAndSwitchImageAsync(customInstrumentValueDictionary, cancellationToken).ConfigureAwait(false);
                    TrackData.TrackDfuAgentProgress(this.Side, DfuProgress.SwitchImage, true, null);
                }
                catch (OperationCanceledException)
                {
                    // Marks the failure as already tracked, so the outer catch does not record it
                    // a second time.
                    exceptionTracked = true;
                    TrackData.TrackDfuAgentProgress(this.Side, DfuProgress.SwitchImage, false, "cancellationToken was cancelled.");
                    throw;
                }
                catch (Exception ex)
                {
                    exceptionTracked = true;
                    TrackData.TrackDfuAgentProgress(this.Side, DfuProgress.SwitchImage, false, $"Exception {ex.Message}");
                    // Flagging a stuck bit here makes CanRestart false for this task.
                    if (this.CouldAStuckBitHaveCausedThisException(ex))
                    {
                        this.HasStuckBit = true;
                    }

                    throw;
                }

                // A cancellation that arrives after a successful switch ends the task quietly. The
                // silent reconnect has not started, so the finally block leaves Status unchanged.
                if (cancellationToken.IsCancellationRequested)
                {
                    this._mostRecentDfuProgress = DfuProgress.CompletingFirmwareUpdateAfterSuccess;
                    TrackData.TrackDfuAgentProgress(this.Side, DfuProgress.CompletingFirmwareUpdateAfterSuccess, false, "cancellationToken was cancelled after the parameter script package transfer/update request completed.");
                    return;
                }

                this._mostRecentDfuProgress = DfuProgress.DisconnectAndReconnect;
                using (var connectionDisconnectTimeoutCts = new CancellationTokenSource())
                {
                    // Try to close the connection now.  Often it's still open at this point.
                    // Resources should be disposed as soon as possible whenever connections are closed.
                    if (deviceModel.DeviceConnectionManager.DeviceConnection is ProFitWiredConnection proFitWiredConnection)
                    {
                        proFitWiredConnection.Dispose();
                    }
                    else
                    {
                        try
                        {
                            // Waits up to PreDisconnectTimeout seconds for OnConnectionDropped;
                            // WithTimeout raises TimeoutException if the event does not arrive.
                            await connectionDroppedEvent.WaitAsync(connectionDisconnectTimeoutCts.Token).WithTimeout(connectionDisconnectTimeoutCts.Token, TimeSpan.FromSeconds(PreDisconnectTimeout)).ConfigureAwait(false);
                            TrackData.TrackDfuAgentProgress(this.Side, DfuProgress.DisconnectAndReconnect, true, null);
                            this._silentReconnectStarted = true;
                        }
                        catch (TimeoutException)
                        {
                            // Connection doesn't appear to be dropping.  Close the connection, start the silent reconnect plan, log the problem, and move on.
                            var disconnectTimedOutMessage = $"Failed to receive a disconnect event after {PreDisconnectTimeout} seconds from device {deviceModel.LoggingIdentity}";
                            LogWarningMessage(disconnectTimedOutMessage);
                            TrackData.TrackDfuAgentProgress(this.Side, DfuProgress.DisconnectAndReconnect, false, disconnectTimedOutMessage);
                            // Forces the disconnect, so the silent plan still has a dropped
                            // connection to reconnect.
                            deviceModel.DeviceConnectionManager.CloseConnection();
                        }
                        finally
                        {
                            // Cancels the token given to the wait, so nothing still waiting on it
                            // outlives this step.
                            connectionDisconnectTimeoutCts.Cancel();
                        }
                    }

                    // Start silent reconnect regardless.
                    TrackData.TrackDfuAgentProgress(this.Side, DfuProgress.DisconnectAndReconnect, true, null);
                    this._silentReconnectStarted = true;
                }

                this._mostRecentDfuProgress = DfuProgress.WaitingForReconnect;
                try
                {
                    // The timeout is the plan's ReconnectAttemptDuration plus
                    // DelayBeforeReconnectInSeconds; for a 120 s duration it waits 130 s. The
                    // caller's token still cancels the wait early.
                    await _readyForFirmwareValidation.WaitAsync(cancellationToken)
                        .WithTimeout(cancellationToken, _silentReconnectReconnectionPlan.ReconnectAttemptDuration.Add(TimeSpan.FromSeconds(DelayBeforeReconnectInSeconds)))
                        .ConfigureAwait(false);
                }
                catch (TimeoutException operationCanceledException)
                {
                    LogWarningMessage($"Side {this.Side} timed out waiting for the reconnect plan to succeed for device {deviceModel.LoggingIdentity}");
                    TrackData.TrackDfuAgentProgress(this.Side, DfuProgress.WaitingForReconnect, false, $"Exception {operationCanceledException.Message}");

                    // A timeout alone is not a failure: if the device is connected anyway, the
                    // flow continues and reports success. A null connection counts as not
                    // connected.
                    bool deviceIsConnectedAnyways = false;
                    if (deviceModel.DeviceConnectionManager.DeviceConnection != null)
                        deviceIsConnectedAnyways = await deviceModel.DeviceConnectionManager.DeviceConnection.IsConnectedAsync().ConfigureAwait(false);

                    if (!deviceIsConnectedAnyways)
                    {
                        // Silent reconnect timed out while disconnected.  Log it and return.
                        this.LogErrorMessage(FormattableString.Invariant($"Silent reconnect timed out for {deviceModel.LoggingIdentity} on the {this.Side} side."), operationCanceledException);
                        TrackData.TrackDfuAgentProgress(this.Side, DfuProgress.WaitingForReconnect, false, $"Silent reconnect timed out for {deviceModel.LoggingIdentity}.");
                        // Returning here leaves completedSuccessfully false while
                        // _silentReconnectStarted is true, so the finally block marks Status as
                        // CompletedWithDisconnectedException.
                        return;
                    }

                    // Try to continue on and attempt image confirmation anyways.
                    this.LogInfoMessage($"Device {deviceModel.LoggingIdentity} for side {this.Side} is connected; attempting image confirmation anyways.");
                }

                TrackData.TrackDfuAgentProgress(this.Side, DfuProgress.WaitingForReconnect, true, null);
                completedSuccessfully = true;
            }
            catch (Exception e)
            {
                if (!exceptionTracked)
                {
                    // Attributes an untracked failure to the stage in _mostRecentDfuProgress; for
                    // example, an exception while waiting for the reconnect is recorded against
                    // WaitingForReconnect.
                    TrackData.TrackDfuAgentProgress(this.Side, this._mostRecentDfuProgress, false, $"Exception {e.Message}");
                }

                this.LogErrorMessage($"Device firmware update failed due to an exception.", e);
                throw;
            }
            finally
            {
                // clean-up/prevent memory leaks
                deviceModel.DeviceConnectionManager.DeviceConnectionChanged -= OnConnectionDropped;
                this._silentReconnectReconnectionPlan.IsReconnecting -= OnSilentReconnectCompleted;
                // This handler is removed before the original plan is restored on the next line,
                // so restoring the plan raises no debug log from it.
                this._reconnectionPlanManager.ReconnectionPlanChanged -= DeviceModel_ReconnectionPlanChanged;
                this._reconnectionPlanManager.UseAlternateReconnectionPlan(this._originalDeviceReconnectionPlan);
                if (this._silentReconnectStarted && !completedSuccessfully)
                {
                    this.Status = CommunicationsTaskStatus.CompletedWithDisconnectedException;
                }
                this.LogDebugMessage(FormattableString.Invariant($"Leaving {nameof(TaskDFUSwitchImageAndReconnect)}.{nameof(this.ExecuteTaskImplAsync)}"));
            }
        }

        /// <summary>
        /// Logs the first time the manager switches away from the silent plan, then unsubscribes,
        /// so later plan changes are ignored.
        /// </summary>
        private void DeviceModel_ReconnectionPlanChanged(object sender, EventArgs e)
        {
            if (_reconnectionPlanManager.ReconnectionPlan != _silentReconnectReconnectionPlan)
            {
                LogDebugMessage(FormattableString.Invariant($"Reconnection plan changed from Silent reconnect to new plan of type {_reconnectionPlanManager.ReconnectionPlan?.GetType()?.Name ?? "null"}"));
                _reconnectionPlanManager.ReconnectionPlanChanged -= DeviceModel_ReconnectionPlanChanged;
            }
        }

        /// <summary>
        /// Releases the main flow's wait first, and only then holds the reconnect handler until
        /// confirmation finishes.
        /// </summary>
        private async Task BlockTheDeviceStateMachineUntilImageConfirmationCompletesAsync(CancellationToken cancellationToken)
        {
            this.LogDebugMessage("Reconnected following image switch");
            this._readyForFirmwareValidation.Set();


            // A null confirmation callback means there is nothing to wait for, so the method
            // returns right after setting the event.
            if (_imageConfirmationComplete != null)
            {
                // Polls the callback every _dfuCompleteDelay ms. A cancelled Delay is swallowed,
                // and the token check then ends the loop.
                while (_imageConfirmationComplete() == false && !cancellationToken.IsCancellationRequested)
                {
                    try
                    {
                        await Task.Delay(_dfuCompleteDelay, cancellationToken).ConfigureAwait(false);
                    }
                    catch { }
                }
            }
        }
    }
}
