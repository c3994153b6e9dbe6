/*
 * Opens the wireless connection to this state machine's device, retrying through the task runner.
 * On success it builds the fitting protocol, passes it to the connection manager and moves to
 * WirelessCreateFirmwareControlState. A failure while building the protocol disposes the
 * connection, aborts the fitting and returns null. Cancellation seen before an attempt, or an exit
 * from live fitting, also ends with null, while running out of attempts leads to
 * WirelessDeviceDisconnectedState.
 */
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers;
using ProFit.Framework.Communications.Connection;
using ProFit.Framework.Communications.Exceptions;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.TasksAndTaskRunner;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
using System;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Framework.Communications.StateMachines.DeviceStatus
{
    public class EstablishWirelessConnectionState : WirelessDeviceState
    {
        private readonly int _qtyRetries;
        private readonly bool _attemptingRecovery;
        private readonly ProFit.DataTracking.IHearingAidExceptionLogger _hearingAidExceptionLogger;

        public EstablishWirelessConnectionState(IWirelessDeviceStateMachine stateMachine, int qtyRetries, bool attemptingRecovery, ProFit.DataTracking.IHearingAidExceptionLogger hearingAidExceptionLogger = null)
            : base(stateMachine)
        {
            _qtyRetries = qtyRetries;
            _attemptingRecovery = attemptingRecovery;
            // Falls back to the shared common logger when none is injected.
            _hearingAidExceptionLogger = hearingAidExceptionLogger ?? ProFit.DataTracking.HearingAidExceptionLogger.Common;
        }

        public override async Task<WirelessDeviceState> EnterAsync(CancellationToken cancellationToken)
        {
            if (DeviceModel.IsExitLiveFittingInProgress)
            {
                // If an exit from live fitting is already under way, the machine is stopped
                // instead of connecting.
                StateMachine.Stop();
                return null;
            }

            var deviceIdentity = DeviceModel.GetDeviceModelComponent<IDeviceModelConfiguration>().LiveDeviceIdentity;
            var connectionExceptionLogged = false;

            try
            {
                // Runs _qtyRetries + 1 attempts; with 2, tryCtr takes the values 0, 1 and 2.
                for (var tryCtr = 0; tryCtr <= _qtyRetries; tryCtr++)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return null;
                    }

                    TaskConnectToDeviceBase task;

                    if (_attemptingRecovery)
                    {
                        // The flag is true only on the second attempt: tryCtr 1 gives 1 - 1 == 0,
                        // while 0 gives -1.
                        task = new TaskReconnectToWirelessDevice(
                            DeviceModel.Side,
                            tryCtr - 1 == 0);
                    }
                    else
                    {
                        task = new TaskConnectToDevice(
                            DeviceModel.Side,
                            deviceIdentity.ProgrammableDevice);
                    }

                    try
                    {
                        await TaskRunner.ExecuteTaskAsync(task, cancellationToken)
                            .ConfigureAwait(false);
                    }
                    catch (Exception exception)
                    {
                        Exception rethrowException = null;

                        // The exception object goes to the log only with debug logging off or on
                        // the last attempt. That case marks it as logged, so the outer catch does
                        // not log it again.
                        if (!Log.IsDebugEnabled || tryCtr >= _qtyRetries)
                        {
                            rethrowException = exception;
                            connectionExceptionLogged = true;
                        }

                        Log.Error(FormattableString.Invariant($"{deviceIdentity}: Failed to open a connection, {exception.Message}"), rethrowException);

                        // Earlier attempts move on to the next try. The last one rethrows to the
                        // outer catch, which leads to the disconnected state.
                        if (tryCtr < _qtyRetries)
                        {
                            continue;
                        }

                        throw;
                    }

                    // A null result, or one that is not connected, falls through to the next
                    // attempt without logging; after the last attempt the loop ends.
                    if (task.Result is { } connectionResult && await connectionResult.IsConnectedAsync().ConfigureAwait(false))
                    {
                        try
                        {
                            var protocolData = await StateMachine.ProgrammerModel.CreateFittingProFitWirelessConnectionAsync(
                                DeviceModel.ProgrammerModel.ProgrammerConnection,
                                task.Result as PRINOZO.FCP.Programmers.Connection.IBleDeviceConnection,
                                DeviceModel.GetDeviceModelComponent<IWirelessDeviceModel>().IsPartOfBluetoothE2EFittingPair).ConfigureAwait(false);

                            // The device's hearing-aid exception log goes to the background logger
                            // only when a start-fitting aid is configured.
                            if (protocolData.HearingAidExceptionLog != null)
                            {
                                var startFittingAid = DeviceModel.GetDeviceModelComponent<IDeviceModelConfiguration>().StartFittingAid;

                                if (startFittingAid != null)
                                {
                                    _hearingAidExceptionLogger.LogStartFittingHearingAidExceptionsInBackground(
                                        protocolData.HearingAidExceptionLog,
                                        startFittingAid.MarketedHearingAidConfiguration,
                                        deviceIdentity.SerialNumber,
                                        DeviceModel.Side,
                                        protocolData.FirmwareVersion,
                                        startFittingAid.PairedAidWirelessIdentity?.AidPairingId);
                                }
                            }

                            await DeviceModel.DeviceConnectionManager.UpdateConnectionAsync(protocolData)
                                .ConfigureAwait(false);

                            return new WirelessCreateFirmwareControlState(StateMachine);
                        }
                        catch (Exception exception)
                        {
                            // Anything that is not a CommunicationsException is wrapped as
                            // AidNeedsNewVersionOfProFitException before it is recorded and passed
                            // to the abort.
                            if (!(exception is CommunicationsException))
                            {
                                exception = new AidNeedsNewVersionOfProFitException(@"An error occurred creating the connection protocol.", exception);
                            }

                            // The opened connection is disposed because it will not be used.
                            task.Result.Dispose();
                            DeviceModel.SetForFirmwareReadException(exception, false);
                            await StateMachine.AbortFittingAsync(exception, false, false)
                                .ConfigureAwait(false);

                            return null;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Skips logging when the retry handler already logged this exception with its
                // details.
                if (!connectionExceptionLogged)
                {
                    Log.Error(FormattableString.Invariant($"{deviceIdentity}: Exception connecting to device, {exception.Message}"), exception);
                }
            }

            return new WirelessDeviceDisconnectedState(StateMachine);
        }
    }
}
