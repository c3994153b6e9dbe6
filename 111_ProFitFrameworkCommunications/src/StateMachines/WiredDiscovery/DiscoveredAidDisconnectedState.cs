/*
 * Clears the discovered hearing aid data held by the wired discovery machine and then restarts
 * detection. The data is disposed even when cancellation is already requested. Only the choice of
 * next state depends on the token: null when cancelled, otherwise a new detection state.
 */
using System.Threading;
using System.Threading.Tasks;
using ProFit.Framework.Communications.Connection;
using ProFit.Framework.Communications.StateMachines.ProgrammerStatus.Remote;

namespace ProFit.Framework.Communications.StateMachines.WiredDiscovery
{
    public class DiscoveredAidDisconnectedState : WiredDiscoveryState
    {
        #region Constructor

        public DiscoveredAidDisconnectedState(IWiredDiscoveryStateMachineWithDeviceData stateMachine)
            : base(stateMachine)
        {
        }

        #endregion

        #region IWiredDiscoveryState methods

        public override Task<IWiredDiscoveryState> EnterAsync(CancellationToken cancellationToken)
        {
            StateMachine.DisposeDiscoveredAidData();

            return cancellationToken.IsCancellationRequested
                ? Task.FromResult<IWiredDiscoveryState>(null)
                : Task.FromResult<IWiredDiscoveryState>(new DetectWiredDeviceState(StateMachine));
        }

        #endregion
    }
}
