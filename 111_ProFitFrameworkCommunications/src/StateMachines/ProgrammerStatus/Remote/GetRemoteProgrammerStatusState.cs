using System.Threading;
using System.Threading.Tasks;
using ProFit.Framework.Communications.StateMachines.ProgrammerStatus;
using PRINOZO.FCP.Programmers.BLE.Remote.Programmer;

namespace ProFit.Framework.Communications.StateMachines.ProgrammerStatus.Remote
{
    public class GetRemoteProgrammerStatusState : ProgrammerState
    {
        public GetRemoteProgrammerStatusState(ProgrammerStateMachine stateMachine) : base(stateMachine)
        {
        }

        public override Task<ProgrammerState> EnterAsync(CancellationToken cancellationToken)
        {
            // We need to check the direct programmer connection vs the cloud connection manager because the RemoteInformation will not be set to null
            // If the session information is purged in the cloud, but the connection manager managed to open a connection afterwords. This will cause
            // A wifi to remote fitting switch to crash the app due to the channel info being null.
            if (StateMachine.ProgrammerModel.ProgrammerConnection is IRemoteProgrammerConnection programmerConnection)
            {
                if (programmerConnection.IsOpen)
                {
                    // Could still be reconnecting. Once the connection is rebuilt, it will attempt to restore the programmer connection with the RestoreRemoteProgrammerConnectionState,
                    // So we don't need to do anything else.
                    StateMachine.ProgrammerStatus = StateMachine.RemoteSessionConnectionManager.IsReconnecting
                        ? ProgrammerConnectionStatus.Connecting
                        : ProgrammerConnectionStatus.Ready;

                    // Falling into the below line with quick reconnections will cause the ConnectionVerified to be set to false due to the
                    // STFComms.Connection.Wireless.Remote.RemoteConnections.RemoteDevicesInformation not being set (it's still set to null), thus
                    // causing NoahLink timeouts
                    return Task.FromResult((ProgrammerState)new DelayBeforePingRemoteProgrammerState(StateMachine));
                }

                return Task.FromResult((ProgrammerState)new DisconnectedRemoteProgrammerState(StateMachine));
            }

            // With no connection object, a restore is attempted only once device information
            // exists and the remote client is connected; otherwise it waits and checks again.
            if (StateMachine.RemoteSessionConnectionManager.RemoteDeviceConnectionManager.RemoteDevicesInformation != null)
            {
                if (StateMachine.RemoteSessionConnectionManager.IsRemoteClientConnected)
                {
                    return Task.FromResult((ProgrammerState)new RestoreRemoteProgrammerConnectionState(StateMachine));
                }

                if (!cancellationToken.IsCancellationRequested)
                {
                    return Task.FromResult((ProgrammerState)new DelayBeforePingRemoteProgrammerState(StateMachine));
                }
            }

            // Reached when no remote device information exists, or on cancellation; either way
            // this ends the state machine.
            return Task.FromResult((ProgrammerState)null);
        }
    }
}
