/*
 * Recovers a wired aid after it disconnects. Outside a live fitting, this means one immediate move
 * to the connection state. In a live fitting, it loops over timed recovery attempts governed by
 * the device model's reconnection plan. Each attempt finds a programmable device, either by
 * detecting a new programmer or by reusing the stored identity, then connects to it. While
 * connecting, the side's discovery event is held reset. A working link is wrapped in a connection
 * and handed to the connection manager. After each failed attempt, the plan decides whether to
 * keep retrying and which fitting status to report. A success moves on to firmware control
 * creation.
 */
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ProFit.Framework.Communications.Connection;
using ProFit.Framework.Communications.Exceptions;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.TasksAndTaskRunner;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
using static System.FormattableString;

namespace ProFit.Framework.Communications.StateMachines.DeviceStatus
{
#pragma warning restore SA1600 // ElementsMustBeDocumented

    /// <summary>
    /// <see cref="IWiredDeviceState" />
    /// </summary>
    /// <seealso cref="ProFit.Framework.Communications.StateMachines.DeviceStatus.WiredDeviceState" />
    public class WiredDeviceDisconnectedState : WiredDeviceState
#pragma warning restore SA1600 // ElementsMustBeDocumented
    {
        /// <summary>
        /// This field is fetched on each live-fitting entry and shared with AttemptRecoveryAsync,
        /// which reads its current plan.
        /// </summary>
        private IReconnectionPlanManager _reconnectionPlanManager;
        private readonly IProFitConnectionFactory _proFitConnectionFactory;
        /// <summary>
        /// Once a device is found, it is kept for later passes, so detection or identity lookup
        /// only repeats until a device is known.
        /// </summary>
        private IProgrammableDevice _programmableDevice;

        private readonly bool _isProgrammerRecovery;
        /// <summary>
        /// Because this starts true, the recovery loop runs at least once unless a live-fitting
        /// exit is already in progress.
        /// </summary>
        private bool _retry = true;

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="WiredDeviceDisconnectedState" /> class.
        /// </summary>
        /// <param name="stateMachine">The state machine.</param>
        /// <param name="isProgrammerRecovery">If true, the recovery should attempt to recover by detecting a new programmer. False will attempt to recover from Pairing ID.</param>
        /// <param name="proFitConnectionFactory">The connection factory; the state machine's programmer model is used when none is given.</param>
        public WiredDeviceDisconnectedState(IWiredDeviceStateMachine stateMachine, 
            bool isProgrammerRecovery = false, IProFitConnectionFactory proFitConnectionFactory = null)
            : base(stateMachine)
        {
            // When no factory is passed, the state machine's programmer model builds the wired
            // connections.
            _proFitConnectionFactory = proFitConnectionFactory ?? stateMachine.ProgrammerModel;
            _isProgrammerRecovery = isProgrammerRecovery;
        }
        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Enters the state.
        /// </summary>
        /// <returns>
        /// The state that should be entered next.  A <see langword="null" /> value should be returned if no further state
        /// transitions are necessary.
        /// </returns>
        /// <exception cref="System.Exception">If an issue occurs connecting to the hearing aid.</exception>
        public override async Task<IWiredDeviceState> EnterAsync(CancellationToken cancellationToken)
        {
            // When an exit from live fitting is under way, no recovery is attempted and the
            // machine is stopped outright.
            if (DeviceModel.IsExitLiveFittingInProgress)
            {
                StateMachine.Stop();
                return null;
            }

            if (DeviceModel.InstrumentConnectionStatusProvider.InstrumentConnectionStatus == 
                InstrumentConnectionStatus.Connected)
            {
                // A connection that still reports connected is closed first, so the recovery
                // attempt starts from a closed link.
                DeviceModel.DeviceConnectionManager.CloseConnection();
            }

            // If the user is not in fitting, don't reconnect.
            // This also covers the loss of pair when in fitting case.
            if (!DeviceModel.IsInLiveFitting)
            {
                // attempt to establish the connection right away
                return new EstablishWiredConnectionState(StateMachine);
            }

            // These components are fetched only after the live-fitting check, so they are needed
            // only for the recovery loop.
            _reconnectionPlanManager = DeviceModel.GetDeviceModelComponent<IReconnectionPlanManager>();
            var connectionActivityReporter = DeviceModel.GetDeviceModelComponent<IReportConnectionActivity>();

            while (_retry && !DeviceModel.IsExitLiveFittingInProgress)
            {
                // This is set before each attempt so the recovery states can read it; a successful
                // attempt sets it again from the plan.
                StateMachine.NotifyIfRecoveredFromDisconnect = _reconnectionPlanManager.ReconnectionPlan.NotifyOnReconnectCompleted;
                var success = await AttemptRecoveryAsync(cancellationToken).ConfigureAwait(false);
                // A null result means cancellation or a live-fitting exit. Breaking here still
                // runs the plan restore below, then returns null.
                if (!success.HasValue || cancellationToken.IsCancellationRequested) break; // exit the loop and return null
                if (success.Value && DeviceModel.InstrumentConnectionStatusProvider.InstrumentConnectionStatus ==
                    InstrumentConnectionStatus.Connected)
                {
                    // This return skips RestoreDefaultReconnectionPlan, so the current plan stays
                    // in force after a successful recovery.
                    return new WiredCreateFirmwareControlState(StateMachine);
                }
                var shouldStatus = DeviceModel.FittingConnectionStatusProvider.FittingConnectionStatus;
                // The plan receives the current fitting status and returns whether to retry and
                // which status to report.
                var (should, status) = await _reconnectionPlanManager.ReconnectionPlan
                    .ShouldContinueToReconnectAsync(shouldStatus,cancellationToken)
                    .ConfigureAwait(false);
                // This should force the reconnection to be stopped.
                if(status == FittingConnectionStatus.PermanentlyDisconnected)
                {
                    if (should)
                    {
                        // A plan that asks to retry but also reports a permanent disconnect is
                        // treated as contradictory, and the exception leaves EnterAsync.
                        throw new InvalidOperationException("Reconnection plan says to retry but also wants to set the state to permanently disconnected. This should not happen.");

                    }
                    // A permanent disconnect forces the side into live disconnected mode before
                    // the status is reported.
                    StateMachine.CommunicationsManager.ForceLiveDisconnectedMode(DeviceModel.Side, false);
                }
                connectionActivityReporter.UpdateFittingConnectionStatus(status);


                // A false answer ends the loop, which then restores the default plan and returns
                // null.
                _retry = should;
            }


            _reconnectionPlanManager.RestoreDefaultReconnectionPlan();
            return null;
        }

        /// <summary>
        /// Returns true when a connection was built and handed to the connection manager, false
        /// when the attempt window ran out, and null on cancellation or a live-fitting exit.
        /// </summary>
        private async Task<bool?> AttemptRecoveryAsync(CancellationToken cancellationToken)
        {
            var deviceModelConfiguration = DeviceModel.GetDeviceModelComponent<IDeviceModelConfiguration>();
            // we need to make sure the recovery plan doesn't change while actively trying to reconnect.
            var timeoutTime = DateTime.Now + _reconnectionPlanManager.ReconnectionPlan.ReconnectAttemptDuration;

            var connectionActivityReporter = DeviceModel.GetDeviceModelComponent<IReportConnectionActivity>();
            
            try
            {
                connectionActivityReporter.SetRecoveryInProgress(true);
                // The deadline is fixed once per call. For example, with a ten-second attempt
                // duration, the loop keeps passing until ten seconds after the call started, and
                // each pass ends with a one-second pause.
                while (DateTime.Now < timeoutTime)
                {
                    if (cancellationToken.IsCancellationRequested || DeviceModel.IsExitLiveFittingInProgress)
                    {
                        return null;
                    }

                    if (_programmableDevice == null)
                    {
                        if (_isProgrammerRecovery)
                        {
                            // Programmer recovery looks for a newly attached programmer. A failed
                            // or empty detection leaves the device null, so the pass only pauses
                            // and tries again.
                            var taskDetectProgrammableDevice = new TaskDetectWiredDevices(StateMachine.Dormerex2Side);
                            try
                            {
                                Log.Debug(Invariant($"Attempting to detect device on {StateMachine.Side}"), null);
                                var found = await TaskRunner.ExecuteTaskAsync(taskDetectProgrammableDevice, cancellationToken).ConfigureAwait(false);
                                if (found && taskDetectProgrammableDevice.Result != null)
                                {
                                    Log.Debug(Invariant($"Device detected on {StateMachine.Side}"), null);
                                    _programmableDevice = taskDetectProgrammableDevice.Result;
                                }
                            }
                            catch (OperationCanceledException)
                            {
                                return null;
                            }
                            catch (Exception ex)
                            {
                                Log.Error(ex.Message, ex);
                            }
                        }
                        else
                        {
                            // Without programmer recovery, the device must already be stored. A
                            // missing device throws, and since the surrounding try has only a
                            // finally, the exception leaves EnterAsync.
                            _programmableDevice = deviceModelConfiguration.LiveDeviceIdentity.ProgrammableDevice;
                            if (_programmableDevice == null)
                            {
                                Log.Error(Invariant($"{StateMachine.Side}'s {nameof(_programmableDevice)} is null and {nameof(_isProgrammerRecovery)} is false."), null);
                                throw new InvalidOperationException($"{StateMachine.Side} did not have a reference to a programmable device.");
                            }
                        }
                    }

                    if (_programmableDevice != null)
                    {
                        try
                        {
                            var taskConnectToDevices = new TaskConnectToDevice(DeviceModel.Side, _programmableDevice);
                            // The side's discovery event stays reset while the connect task runs.
                            // It is set again in the finally block, or by CleanReconnectResources
                            // if the token was cancelled.
                            StateMachine.CommunicationsManager.CanStartDiscoveryEvents[StateMachine.Dormerex2Side].Reset();
                            try
                            {
                                await TaskRunner.ExecuteTaskAsync(taskConnectToDevices, cancellationToken).ConfigureAwait(false);
                                // When the connect task completes without cancellation, this call
                                // does nothing.
                                CleanReconnectResources(cancellationToken, taskConnectToDevices.Result);
                            }
                            catch (OperationCanceledException)
                            {
                                CleanReconnectResources(cancellationToken, taskConnectToDevices.Result);
                                return null;
                            }
                            finally
                            {
                                if (!cancellationToken.IsCancellationRequested)
                                {
                                    StateMachine.CommunicationsManager.CanStartDiscoveryEvents[StateMachine.Dormerex2Side].Set();
                                }
                            }

                            if (cancellationToken.IsCancellationRequested) return null;

                            // Only a wired result that confirms it is connected goes on. Any other
                            // result falls through to the pause and another pass.
                            if (taskConnectToDevices.Result is IWiredDeviceConnection wiredDeviceConnection && await wiredDeviceConnection.IsConnectedAsync().ConfigureAwait(false))
                            {
                                try
                                {
                                    if (_isProgrammerRecovery)
                                    {
                                        // After programmer recovery, the stored identity is
                                        // replaced with the new programmable device, and the
                                        // pairing id is taken from the live aid's serial number.
                                        var disconnectedWirelessIdentity = new DisconnectedWirelessIdentity()
                                        {
                                            AidPairingId = DeviceModel.LiveFittingInfo.LiveDeviceIdentity.SerialNumber
                                        };
                                        deviceModelConfiguration.SetLiveDeviceIdentity(_programmableDevice, disconnectedWirelessIdentity);
                                    }

                                    // The plan's reconnection delay is awaited before the protocol
                                    // connection is built.
                                    await _reconnectionPlanManager.ReconnectionPlan.ExecuteReconnectionDelayAsync().ConfigureAwait(false);

                                    var connection = await this._proFitConnectionFactory.CreateProFitWiredConnectionAsync(wiredDeviceConnection).ConfigureAwait(false);

                                    await DeviceModel.DeviceConnectionManager.UpdateConnectionAsync(connection).ConfigureAwait(false);

                                    StateMachine.NotifyIfRecoveredFromDisconnect = _reconnectionPlanManager.ReconnectionPlan.NotifyOnReconnectCompleted;
                                    _reconnectionPlanManager.ReconnectionPlan.FireReconnectingEvent();
                                    // The attempt reports success only after the connection
                                    // manager has the new connection and the reconnecting event
                                    // has fired.
                                    return true;
                                }
                                catch (Exception ex)
                                {
                                    // Errors that are not communications exceptions are wrapped
                                    // before being recorded, and the link is disposed so the next
                                    // pass starts fresh.
                                    if (!(ex is CommunicationsException)) ex = new AidNeedsNewVersionOfProFitException("An error occurred creating the connection protocol.", ex);
                                    DeviceModel.SetForFirmwareReadException(ex, false);
                                    wiredDeviceConnection?.Dispose();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failed connect is only logged, and the loop continues until the
                            // deadline.
                            Log.Warn(Invariant($"{deviceModelConfiguration.LiveDeviceIdentity}: Exception when attempting to reconnect."), ex);
                        }
                    }

                    // This pause is not cut short by the token; cancellation is checked at the top
                    // of the next pass.
                    await Task.Delay(1000, CancellationToken.None).ConfigureAwait(false);
                }

                // this aid didn't recognize the connection, so try it again next time
                return false;
            }
            finally
            {
                // The recovery flag is cleared on every exit, including the timeout, a success and
                // an exception.
                connectionActivityReporter.SetRecoveryInProgress(false);
            }
        }

        /// <summary>
        /// Only acts when the token was cancelled. It then disposes any connection the task
        /// produced and sets the discovery event itself, because the finally block skips setting it
        /// once cancellation is requested.
        /// </summary>
        private void CleanReconnectResources(CancellationToken cancellationToken, IDeviceConnection deviceConnection)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                deviceConnection?.Dispose();
                StateMachine.CommunicationsManager.CanStartDiscoveryEvents[StateMachine.Dormerex2Side].Set();
            }
        }
        #endregion
    }
}
