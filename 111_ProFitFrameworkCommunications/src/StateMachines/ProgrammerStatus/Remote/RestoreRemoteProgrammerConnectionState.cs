/*
 * Rebuilds a remote-fitting session by closing and reopening the cloud device connection manager,
 * storing its programmer connection on the model and marking status Ready. It then creates a fresh
 * wireless connection for each supported side, hands it to that side's device connection manager
 * and starts a remote-fitting device state machine. Every outcome returns to the remote ping
 * delay, so failures are retried on the next poll.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ProFit.Framework.Communications.StateMachines.ProgrammerStatus;
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Framework.Communications.Connection;
using ProFit.Framework.Components;
using ProFit.RemoteProgramming.Interfaces;

namespace ProFit.Framework.Communications.StateMachines.ProgrammerStatus.Remote
{
    public class RestoreRemoteProgrammerConnectionState : ProgrammerState
    {
        public RestoreRemoteProgrammerConnectionState(ProgrammerStateMachine stateMachine) : base(stateMachine)
        {
        }

        public override async Task<ProgrammerState> EnterAsync(CancellationToken cancellationToken)
        {
            ICloudRemoteDeviceConnectionManager remoteDeviceConnectionManager = StateMachine.RemoteSessionConnectionManager.RemoteDeviceConnectionManager;

            try
            {
                // Reset everything
                remoteDeviceConnectionManager.Close();
                await remoteDeviceConnectionManager.OpenAsync().ConfigureAwait(false);
                // If closing, opening or reading the connection fails, status is left unchanged
                // and the state goes back to the ping delay.
                StateMachine.ProgrammerModel.SetProgrammerConnection(remoteDeviceConnectionManager.RemoteDevicesInformation.RemoteProgrammerConnection);
            }
            catch (Exception e)
            {
                Log.Warn("RestoreRemoteProgrammerConnectionState exception", e);

                return new DelayBeforePingRemoteProgrammerState(StateMachine);
            }

            StateMachine.ProgrammerStatus = ProgrammerConnectionStatus.Ready;

            try
            {
                IRemoteDevicesInformation remoteDeviceInformation = remoteDeviceConnectionManager.RemoteDevicesInformation;
                foreach (var side in remoteDeviceInformation.RemoteDeviceConnections.SupportedSide.GetSingleDormerex2SideIterator())
                {
                    // We need to create a new connection each time since the old connection is stale.
                    IProFitDeviceConnection wirelessConnection = await StateMachine.ProgrammerModel.CreateFittingProFitWirelessConnectionAsync(StateMachine.ProgrammerModel.ProgrammerConnection,
                        remoteDeviceInformation.RemoteDeviceConnections[side]).ConfigureAwait(false);

                    await StateMachine.CommunicationsManager.GetDeviceModel(side).DeviceConnectionManager.UpdateConnectionAsync(wirelessConnection).ConfigureAwait(false);
                    // A failure on one side stops the loop, so any side not yet reached gets no
                    // new connection or state machine.
                    StateMachine.CreateDeviceStateMachineForRemoteFitting(side);
                }
            }
            catch (Exception e)
            {
                Log.Warn("RestoreRemoteProgrammerConnectionState exception when restoring device connections", e);
                // Ready was already reported above, so a device failure here reports Error without
                // undoing the restored programmer connection.
                StateMachine.ProgrammerStatus = ProgrammerConnectionStatus.Error;
            }

            return new DelayBeforePingRemoteProgrammerState(StateMachine);
        }
    }
}
