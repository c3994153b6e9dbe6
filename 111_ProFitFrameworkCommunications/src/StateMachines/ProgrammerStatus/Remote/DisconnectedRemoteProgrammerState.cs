using System.Threading;
using System.Threading.Tasks;
using ProFit.Framework.Communications.StateMachines.ProgrammerStatus;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Components;

namespace ProFit.Framework.Communications.StateMachines.ProgrammerStatus.Remote
{
    public class DisconnectedRemoteProgrammerState : ProgrammerState
    {
        private IReadOnlyPair<IRemoteDeviceModel> _remoteModels => StateMachine.ProgrammerModel.DeviceModels.Convert(x => x as IRemoteDeviceModel);

        public DisconnectedRemoteProgrammerState(ProgrammerStateMachine stateMachine) : base(stateMachine)
        {
        }

        /// <summary>
        /// The first disconnect clears state and notifies; later entries while already NotConnected
        /// skip the teardown and only keep polling.
        /// </summary>
        public override Task<ProgrammerState> EnterAsync(CancellationToken cancellationToken)
        {
            if (StateMachine.ProgrammerStatus == ProgrammerConnectionStatus.NotConnected)
            {
                // This is allowed to fall through if  it never said that it got an angel response (always connected to "remote")
                // so that we can go to the delay before ping to avoid freezing the UI
                return Task.FromResult((ProgrammerState)new DelayBeforePingRemoteProgrammerState(StateMachine));
            }

            StateMachine.ProgrammerStatus = ProgrammerConnectionStatus.NotConnected;

            // Also known as RemoteProgrammerConnection. Can't just use RemoteProgrammerConnection because it isn't set to null when disconnected
            StateMachine.ProgrammerModel.SetProgrammerConnection(null);

            // Both sides are forced into disconnected mode here, whatever the fitting side is.
            StateMachine.CommunicationsManager.ForceLiveDisconnectedMode(FittingSide.Binaural, false);

            StateMachine.StopDeviceStateMachines();

            // The cast yields null for a model that is not remote, so those entries are skipped.
            foreach (var model in _remoteModels)
            {
                model?.ClearCachedRemoteConnectionObjects();
            }

            return Task.FromResult((ProgrammerState)new DelayBeforePingRemoteProgrammerState(StateMachine));
        }
    }
}
