/*
 * Opens the connection to the programmer and routes the programmer state machine from the result.
 * If a connection already exists, it goes straight to the ping delay. Otherwise it sets status to
 * Connecting, runs TaskOpenProgrammerConnection through the task runner and stores the returned
 * connection on the model. Failure leads to RecoveryFailedProgrammerState during recovery or
 * DisconnectedProgrammerState otherwise. Success sets Ready and, during recovery, rebuilds device
 * state machines for each device in live fitting.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
using ProFit.Framework.Components;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Programmers.Connection;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.TasksAndTaskRunner;
using ProFit.Framework.Communications.StateMachines.ProgrammerStatus;

namespace ProFit.Framework.Communications.StateMachines.ProgrammerStatus
{
    public class ConnectToProgrammerState : ProgrammerState
    {
        /// <summary>
        /// True when entered after a lost connection. It adds a 3 second wait before opening, picks
        /// RecoveryFailedProgrammerState over DisconnectedProgrammerState on failure, and recreates
        /// device state machines on success.
        /// </summary>
        private readonly bool _attemptingRecovery;

        public ConnectToProgrammerState(ProgrammerStateMachine stateMachine, bool attemptingRecovery) : base(stateMachine)
        {
            _attemptingRecovery = attemptingRecovery;
        }

        public override async Task<ProgrammerState> EnterAsync(CancellationToken cancellationToken)
        {
            IProgrammerModel programmer = StateMachine.ProgrammerModel;

            try
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return null;
                }

                if (programmer.HasProgrammerConnection)
                {
                    return new DelayBeforePingProgrammerState(StateMachine);
                }

                if (_attemptingRecovery)
                {
                    // Cancellation here throws out of the delay into the catch below, which sets
                    // status to Error; with no connection, the state then moves to
                    // RecoveryFailedProgrammerState.
                    await Task.Delay(System.TimeSpan.FromSeconds(3), cancellationToken).ConfigureAwait(false);
                }

                StateMachine.ProgrammerStatus = ProgrammerConnectionStatus.Connecting;

                var task = new TaskOpenProgrammerConnection();
                // Both a false result from the runner and a null connection take the else branch,
                // which clears any connection on the model.
                if (await StateMachine.CommunicationsManager.TaskRunner.ExecuteTaskAsync(task, cancellationToken).ConfigureAwait(false)
                    && task.Result != null)
                {
                    programmer.SetProgrammerConnection(task.Result);

                    if (programmer.IsZenrovioRemoteFittingProgrammer == false)
                    {
                        string firmwareVersion = (programmer.ProgrammerInformation as IPhysicalProgrammerInformation)?.FirmwareVersion;
                        Log.Info($"Opened a connection to {programmer.ProgrammerInformation?.ProgrammerType} with serial {programmer.ProgrammerInformation?.Programmer?.Serial} running firmware version {firmwareVersion}");
                    }
                }
                else
                {
                    Log.Warn("Null result in TaskOpenProgrammerConnection");
                    StateMachine.ProgrammerStatus = ProgrammerConnectionStatus.NotConnected;
                    programmer.SetProgrammerConnection(null);
                }
            }
            catch (Exception communicationsException)
            {
                // Shows the one-time driver-failure dialog when the exception message matches,
                // before the general warning is logged.
                ProgrammerStateUtilities.CheckForNoahlinkSoftwareException(communicationsException, StateMachine, GetType());
                Log.Warn("Exception thrown from TaskOpenProgrammerConnection", communicationsException);
                StateMachine.ProgrammerStatus = ProgrammerConnectionStatus.Error;
            }

            // HasProgrammerConnection is the single test of success here, so exceptions and null
            // results end in the same failure states.
            if (!programmer.HasProgrammerConnection)
            {
                if (_attemptingRecovery)
                {
                    return new RecoveryFailedProgrammerState(StateMachine);
                }

                return new DisconnectedProgrammerState(StateMachine);
            }

            StateMachine.ProgrammerStatus = ProgrammerConnectionStatus.Ready;

            if (_attemptingRecovery)
            {
                foreach (var deviceModel in StateMachine.ProgrammerModel.DeviceModels)
                {
                    if (deviceModel.IsInLiveFitting)
                    {
                        if (StateMachine.IsWireless)
                        {
                            StateMachine.CreateWirelessDeviceStateMachine(deviceModel.Side, _attemptingRecovery);
                        }
                        else
                        {
                            // Wired machines are recreated with no connection and no firmware
                            // control, only the side and the recovery flag.
                            StateMachine.CreateWiredDeviceStateMachine(deviceModel.Side, null, null, _attemptingRecovery);
                        }
                    }
                }
            }

            return new DelayBeforePingProgrammerState(StateMachine);
        }
    }
}
