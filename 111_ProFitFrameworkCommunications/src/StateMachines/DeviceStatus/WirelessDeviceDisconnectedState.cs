/*
 * Runs the recovery of a live-fitting wireless device after its connection drops, as one state of
 * a wireless device state machine. EnterAsync closes any open connection, then loops:
 * AttemptRecovery rediscovers and reconnects over BLE until the reconnection plan's time runs out,
 * and if that fails the plan is asked whether to keep trying. A successful reconnect moves the
 * machine to the firmware-control state. Otherwise the loop ends with a null next state, after the
 * default plan is restored. Alongside this, a one-second timer counts the disconnect duration,
 * which is reported when the device reconnects and with each plan response.
 */
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.BLE;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.Common.Definition.FirmwareStructures;
using ProFit.Framework.Communications.Connection;
using ProFit.Framework.Communications.Exceptions;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
using ProFit.DataTracking;
using System;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

namespace ProFit.Framework.Communications.StateMachines.DeviceStatus
{
    public class WirelessDeviceDisconnectedState : WirelessDeviceState
    {
        /// <summary>
        /// Set at the start of EnterAsync's recovery path and read by AttemptRecovery, so
        /// AttemptRecovery must not run before it is assigned.
        /// </summary>
        private IReconnectionPlanManager _reconnectionPlanManager;
        private readonly IProFitConnectionFactory _proFitConnectionFactory;
        private readonly IHearingAidExceptionLogger _hearingAidExceptionLogger;
        /// <summary>
        /// Exists only while the plan's retry response is awaited; it is created and cleared under
        /// _recoveryTokenLockObject.
        /// </summary>
        private CancellationTokenSource _recoveryTokenSource;
        private readonly object _recoveryTokenLockObject = new object();
        private System.Timers.Timer _dataTrackingTimer;
        /// <summary>
        /// Seconds counted by OneSecondElapsed since the drop, minus any time the timer was
        /// stopped; DisposeDataTrackingTimer resets it to zero.
        /// </summary>
        private int _dataTrackingDisconnectDurationInSeconds;
        private CancellationToken _dataTrackingCancellationToken = CancellationToken.None;
        private readonly bool _isDataTrackingSupported;
        /// <summary>
        /// Updated from each plan response; the recovery loop ends once it becomes false.
        /// </summary>
        private bool _retry = true;

        public WirelessDeviceDisconnectedState(IWirelessDeviceStateMachine stateMachine, IProFitConnectionFactory proFitConnectionFactory = null, IHearingAidExceptionLogger hearingAidExceptionLogger = null)
            : base(stateMachine)
        {
            // With no factory passed in, the state machine's programmer model is used as the
            // connection factory.
            _proFitConnectionFactory = proFitConnectionFactory ?? stateMachine.ProgrammerModel;
            _hearingAidExceptionLogger =
                hearingAidExceptionLogger ?? HearingAidExceptionLogger.Common;
            // Decided once at construction: disconnect tracking is off for firmware-update
            // fittings, for the remote-fitting programmer, and when the device is not in live
            // fitting at this moment.
            _isDataTrackingSupported = stateMachine.CommunicationsManager.FittingType != FittingType.UpdateFirmware &&
                                       !stateMachine.ProgrammerModel.IsZenrovioRemoteFittingProgrammer &&
                                       DeviceModel.IsInLiveFitting;
        }

        public override async Task<WirelessDeviceState> EnterAsync(CancellationToken cancellationToken)
        {
            // When live fitting is being left, recovery is pointless, so the machine is stopped
            // and no next state is given.
            if (DeviceModel.IsExitLiveFittingInProgress)
            {
                StateMachine.Stop();
                return null;
            }

            // A connection still reported as connected is closed first, so rediscovery starts from
            // a closed link.
            if (DeviceModel.InstrumentConnectionStatusProvider.InstrumentConnectionStatus == InstrumentConnectionStatus.Connected)
            {
                DeviceModel.DeviceConnectionManager.CloseConnection();
            }

            // Outside live fitting there is no recovery loop; control passes straight to
            // establishing a new wireless connection.
            if (DeviceModel.IsInLiveFitting == false)
            {
                return new EstablishWirelessConnectionState(StateMachine, 4, false, _hearingAidExceptionLogger);
            }

            _reconnectionPlanManager = DeviceModel.GetDeviceModelComponent<IReconnectionPlanManager>();
            IReportConnectionActivity connectionActivityReporter = DeviceModel.GetDeviceModelComponent<IReportConnectionActivity>();
            // The drop is recorded and the duration timer is started before the first attempt, so
            // the count includes the reconnect time.
            StartDataTrackingDisconnect(cancellationToken);

            while (_retry && !DeviceModel.IsExitLiveFittingInProgress)
            {
                StateMachine.NotifyIfRecoveredFromDisconnect = _reconnectionPlanManager.ReconnectionPlan.NotifyOnReconnectCompleted;
                var didRecover = await AttemptRecovery(cancellationToken).ConfigureAwait(false);
                // A null result means cancellation or exit from live fitting, which ends recovery
                // without asking the plan.
                if (didRecover == null || cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                // Recovery counts only if the attempt succeeded and the status provider also
                // reports Connected; otherwise the plan is asked whether to go on.
                if (didRecover.Value && DeviceModel.InstrumentConnectionStatusProvider.InstrumentConnectionStatus == InstrumentConnectionStatus.Connected)
                {
                    DataTrackReconnect();
                    return new WirelessCreateFirmwareControlState(StateMachine);
                }

                // The duration count is paused while the plan's response is awaited;
                // DataTrackResponse restarts it only if a retry is chosen.
                _dataTrackingTimer?.Stop();
                var currentConnectionStatus = DeviceModel.FittingConnectionStatusProvider.FittingConnectionStatus;

                Log.Debug(
                    FormattableString.Invariant(
                        $"Reconnection plan retry response requested for {StateMachine.Side}."));

                // The token source is stored under the lock, so access through the same lock sees
                // either a live source or null.
                lock (_recoveryTokenLockObject)
                {
                    _recoveryTokenSource = new CancellationTokenSource();
                }

                var responseValue =
                    await _reconnectionPlanManager.ReconnectionPlan.ShouldContinueToReconnectAsync(currentConnectionStatus, _recoveryTokenSource.Token).ConfigureAwait(false);

                lock (_recoveryTokenLockObject)
                {
                    _recoveryTokenSource.Dispose();
                    _recoveryTokenSource = null;
                }

                Log.Debug(
                    FormattableString.Invariant($"Reconnection plan response received for side {StateMachine.Side}. Retry: {responseValue.Retry}"));

                DataTrackResponse(responseValue.Retry);

                // A permanent disconnect must come with Retry false; the combination with Retry
                // true throws rather than leaving the side both retrying and disconnected.
                if (responseValue.FittingConnectionStatus == FittingConnectionStatus.PermanentlyDisconnected)
                {
                    if (responseValue.Retry)
                    {
                        throw new InvalidOperationException(
                            "Reconnection plan says to retry but also wants to set the state to permanently disconnected. This should not happen.");
                    }

                    DeviceModel.CommunicationsManager.ForceLiveDisconnectedMode(DeviceModel.Side, false);
                }

                // The new fitting status is reported on every pass, including ones that go on to
                // retry.
                connectionActivityReporter.UpdateFittingConnectionStatus(responseValue.FittingConnectionStatus);
                _retry = responseValue.Retry;
            }

            // Reached on cancellation, exit from live fitting, or a plan response that stops
            // retrying; the default plan is restored and the timer is disposed before the null
            // next state is returned.
            _reconnectionPlanManager.RestoreDefaultReconnectionPlan();
            DisposeDataTrackingTimer();

            return null;
        }

        /// <summary>
        /// Returns true once a fitting connection is set up, false when the plan's attempt duration
        /// and any extra attempts run out, and null on cancellation or exit from live fitting.
        /// </summary>
        private async Task<bool?> AttemptRecovery(CancellationToken cancellationToken)
        {
            var deviceConfiguration = DeviceModel.GetDeviceModelComponent<IDeviceModelConfiguration>();
            IProgrammableDevice programmableDevice = deviceConfiguration.LiveDeviceIdentity.ProgrammableDevice;
            // The deadline is fixed once, from the plan's attempt duration at the time of the
            // call.
            DateTime stopReconnectTime = (DateTime.Now + _reconnectionPlanManager.ReconnectionPlan.ReconnectAttemptDuration);
            TaskConnectToDevice taskDiscoverConnectDevice = null;
            var programmerConnection =
                StateMachine?.CommunicationsManager?.ProgrammerModel?.ProgrammerConnection as IBleProgrammerConnection;

            IReportConnectionActivity connectionActivityReporter =
                DeviceModel.GetDeviceModelComponent<IReportConnectionActivity>();

            int? connectionAttempts = null;

            try
            {
                connectionActivityReporter.SetRecoveryInProgress(true);
                // The side's discovery event stays unsignalled while recovery runs; the finally
                // block signals it again on every exit path.
                StateMachine.CommunicationsManager.CanStartDiscoveryEvents[StateMachine.Dormerex2Side].Reset();
                bool isDfuRebootDelayCompleted = false;
                // Once fewer than one second remains, two extra attempts are granted. For example,
                // if a device is found with 0.5 s left, connectionAttempts becomes 2. After the
                // deadline passes, the loop runs twice more, decrementing to 1 and then to 0, and
                // then stops.
                while (DateTime.Now < stopReconnectTime || (connectionAttempts.HasValue && connectionAttempts.Value > 0))
                {
                    if (connectionAttempts.HasValue)
                    {
                        connectionAttempts--;
                    }

                    if (cancellationToken.IsCancellationRequested || DeviceModel.IsExitLiveFittingInProgress)
                    {
                        return null;
                    }

                    try
                    {
                        IBleProgrammableDevice bleProgrammableDevice;
                        // Bthci transceivers find the device by its stored connection address;
                        // other transceivers resolve it through the wireless model's identity
                        // resolving key.
                        if (programmerConnection.BleTransceiverInformation.BLETransceiverType == BleTransceiverType.Bthci)
                        {
                            bleProgrammableDevice = (IBleProgrammableDevice)await programmerConnection.DiscoverDeviceAsync(deviceConfiguration.LiveDeviceIdentity.DeviceConnectionAddress, cancellationToken: cancellationToken).ConfigureAwait(false);
                        }
                        else
                        {
                            bleProgrammableDevice = await programmerConnection.DiscoverBleDeviceAsync((DeviceModel as WirelessDeviceModel).IdentityResolvingKey, cancellationToken: cancellationToken).ConfigureAwait(false);
                        }
                        if (bleProgrammableDevice == null)
                        {
                            Log.Info(FormattableString.Invariant($"{deviceConfiguration.LiveDeviceIdentity}: BLE device could not be discovered, sleeping and trying again."));

                            // A cancelled delay throws OperationCanceledException, which the outer
                            // catch turns into a null result.
                            await Task.Delay(TimeSpan.FromSeconds(1), cancellationToken).ConfigureAwait(false);

                            continue;
                        }

                        Log.Info(FormattableString.Invariant($"{deviceConfiguration.LiveDeviceIdentity}: BLE device discovered, moving to attempting to connect."));

                        // A one-time wait after the first successful discovery; on the Crescendo
                        // firmware platform it pauses 200 ms before the first connect.
                        if (!isDfuRebootDelayCompleted)
                        {
                            isDfuRebootDelayCompleted = true;
                            if (DeviceModel.FirmwareConfigurationVersion?.FirmwarePlatform == FirmwarePlatform.Crescendo)
                            {
                                await Task.Delay(TimeSpan.FromMilliseconds(200.0), cancellationToken).ConfigureAwait(false);
                            }
                        }

                        // The newly discovered device replaces the stored one, so later attempts
                        // and other users of the live identity see it.
                        programmableDevice = deviceConfiguration.LiveDeviceIdentity.ProgrammableDevice = bleProgrammableDevice;

                        taskDiscoverConnectDevice = new TaskConnectToDevice(DeviceModel.Side, programmableDevice);

                        // Extra attempts are granted only once per call, since the HasValue check
                        // prevents the countdown from being reset.
                        if ((stopReconnectTime - DateTime.Now).TotalSeconds <= 1 && !connectionAttempts.HasValue)
                        {
                            connectionAttempts = 2;
                        }

                        await TaskRunner.ExecuteTaskAsync(taskDiscoverConnectDevice, cancellationToken).ConfigureAwait(false);
                        // Acts only if cancellation has been requested; in that case it disposes
                        // the new connection and signals the discovery event early.
                        CleanReconnectResources(cancellationToken, taskDiscoverConnectDevice.Result);

                        if (cancellationToken.IsCancellationRequested)
                        {
                            return null;
                        }
                        var bleDeviceConnection = taskDiscoverConnectDevice.Result as IBleDeviceConnection;
                        // If no connected BLE connection results, nothing more happens in this
                        // pass and the loop waits one second before the next attempt.
                        if (bleDeviceConnection != null && await bleDeviceConnection.IsConnectedAsync().ConfigureAwait(false))
                        {
                            try
                            {
                                // The plan's delay runs before the fitting protocol connection is
                                // created on top of the BLE link.
                                await _reconnectionPlanManager.ReconnectionPlan.ExecuteReconnectionDelayAsync().ConfigureAwait(false);

                                var fittingConnection =
                                    await _proFitConnectionFactory
                                        .CreateFittingProFitWirelessConnectionAsync(programmerConnection,
                                                                                    bleDeviceConnection, (DeviceModel as IWirelessDeviceModel).IsPartOfBluetoothE2EFittingPair).ConfigureAwait(false);

                                // Exceptions reported by the device are logged in the background,
                                // and only when start-fitting data for the device is available.
                                if (fittingConnection.HearingAidExceptionLog != null)
                                {
                                    var startFittingAid = DeviceModel.GetDeviceModelComponent<IDeviceModelConfiguration>().StartFittingAid;
                                    if (startFittingAid != null)
                                    {
                                        _hearingAidExceptionLogger.LogStartFittingHearingAidExceptionsInBackground(
                                            fittingConnection.HearingAidExceptionLog,
                                            startFittingAid.MarketedHearingAidConfiguration,
                                            deviceConfiguration.LiveDeviceIdentity.SerialNumber,
                                            DeviceModel.Side,
                                            fittingConnection.FirmwareVersion,
                                            startFittingAid.PairedAidWirelessIdentity?.AidPairingId);
                                    }
                                }

                                await DeviceModel.DeviceConnectionManager.UpdateConnectionAsync(fittingConnection).ConfigureAwait(false);

                                // Whether the machine should notify of recovery is refreshed from
                                // the current plan before the plan raises its reconnecting event.
                                StateMachine.NotifyIfRecoveredFromDisconnect = _reconnectionPlanManager.ReconnectionPlan.NotifyOnReconnectCompleted;
                                _reconnectionPlanManager.ReconnectionPlan.FireReconnectingEvent();

                                return true;
                            }
                            catch (Exception e)
                            {
                                // Anything that is not a CommunicationsException is wrapped before
                                // it is passed to the device model. The BLE connection is then
                                // disposed, and the loop goes on to its next attempt.
                                if (!(e is CommunicationsException))
                                {
                                    e = new AidNeedsNewVersionOfProFitException("An error occurred creating the connection protocol.", e);
                                }

                                DeviceModel.SetForFirmwareReadException(e, false);
                                bleDeviceConnection.Dispose();
                            }
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation from any awaited call inside the attempt ends recovery with
                        // null rather than being logged as a failure.
                        return null;
                    }
                    catch (Exception e)
                    {
                        // Any other failure is logged, and the loop goes on to the one-second
                        // delay and the next attempt.
                        Log.Warn(FormattableString.Invariant($"{deviceConfiguration.LiveDeviceIdentity}: Exception when attempting to reconnect."), e);
                    }

                    try
                    {
                        await Task.Delay(1000, cancellationToken).ConfigureAwait(false);
                    }
                    catch (OperationCanceledException)
                    {
                        return null;
                    }
                }
            }
            finally
            {
                connectionActivityReporter.SetRecoveryInProgress(false);
                StateMachine.CommunicationsManager.CanStartDiscoveryEvents[StateMachine.Dormerex2Side].Set();
            }

            return false;
        }

        /// <summary>
        /// Disposes the connection and signals the discovery event only when cancellation has been
        /// requested; otherwise it returns without doing anything.
        /// </summary>
        private void CleanReconnectResources(CancellationToken cancellationToken, IDeviceConnection deviceConnection)
        {
            if (!cancellationToken.IsCancellationRequested)
            {
                return;
            }

            deviceConnection?.Dispose();
            StateMachine.CommunicationsManager.CanStartDiscoveryEvents[StateMachine.Dormerex2Side].Set();
        }

        /// <summary>
        /// When tracking is supported, records the drop and starts an auto-resetting one-second
        /// timer whose ticks add to the disconnect duration. Failures are logged and never stop
        /// recovery.
        /// </summary>
        private void StartDataTrackingDisconnect(CancellationToken cancellationToken)
        {
            if (_isDataTrackingSupported)
            {
                try
                {
                    _dataTrackingCancellationToken = cancellationToken;
                    TrackData.TrackBleAidConnectionDropped(StateMachine.Dormerex2Side);
                    _dataTrackingTimer = new System.Timers.Timer
                    {
                        AutoReset = true,
                        Interval = 1000 //millisecond
                    };

                    _dataTrackingTimer.Elapsed += OneSecondElapsed;
                    _dataTrackingTimer.Enabled = true;
                    _dataTrackingTimer.Start();
                }
                catch (Exception e)
                {
                    Log.Warn($"Caught {e.Message} attempting to data track a connection drop.", e);
                }
            }
        }

        /// <summary>
        /// Raised by the timer; ticks after the stored token is cancelled are ignored, so the count
        /// stops growing once the caller cancels.
        /// </summary>
        private void OneSecondElapsed(object source, ElapsedEventArgs e)
        {
            if (_dataTrackingCancellationToken.IsCancellationRequested == false)
            {
                _dataTrackingDisconnectDurationInSeconds++;
            }
        }

        /// <summary>
        /// Stops the count, reports the reconnect with the seconds counted, then disposes the
        /// timer, which also resets the counter.
        /// </summary>
        private void DataTrackReconnect()
        {
            if (_isDataTrackingSupported)
            {
                try
                {
                    _dataTrackingTimer?.Stop();
                    TrackData.TrackBleAidConnectionReconnected(_dataTrackingDisconnectDurationInSeconds, StateMachine.Dormerex2Side);
                    DisposeDataTrackingTimer();
                }
                catch (Exception e)
                {
                    Log.Warn($"Caught {e.Message} attempting to data track a connection drop.", e);
                }
            }
        }

        /// <summary>
        /// Reports the plan's decision with the duration so far. A retry resumes the paused timer,
        /// while a stop disposes the timer and resets the count.
        /// </summary>
        private void DataTrackResponse(bool retry)
        {
            if (_isDataTrackingSupported)
            {
                try
                {
                    TrackData.TrackBleAidConnectionDialog(retry, _dataTrackingDisconnectDurationInSeconds, StateMachine.Dormerex2Side
                    );
                    if (retry)
                    {
                        _dataTrackingTimer.Start();
                    }
                    else
                    {
                        DisposeDataTrackingTimer();
                    }
                }
                catch (Exception e)
                {
                    Log.Warn($"Caught {e.Message} attempting to data track a connection drop.", e);
                }
            }
        }

        /// <summary>
        /// Unsubscribes, stops and disposes the timer if one exists. The counter and stored token
        /// are reset in every case, so a second call just re-zeroes them.
        /// </summary>
        private void DisposeDataTrackingTimer()
        {
            try
            {
                if (_dataTrackingTimer != null)
                {
                    _dataTrackingTimer.Elapsed -= OneSecondElapsed;
                    _dataTrackingTimer.Stop();
                    _dataTrackingTimer.Dispose();
                    _dataTrackingTimer = null;
                }

                _dataTrackingDisconnectDurationInSeconds = 0;
                _dataTrackingCancellationToken = CancellationToken.None;
            }
            catch (Exception e)
            {
                Log.Warn($"Caught {e.Message} attempting to data track a connection drop.", e);
            }
        }
    }
}
