/*
 * Final state after a failed recovery attempt: it tells the user recovery failed, puts each
 * applicable side into permanent live-disconnected mode during a firmware update, and returns null
 * so the programmer state machine stops.
 */
using System.Threading;
using System.Threading.Tasks;
using ProFit.Framework.Components;
using ProFit.Framework.Communications.StateMachines.ProgrammerStatus;

namespace ProFit.Framework.Communications.StateMachines.ProgrammerStatus
{
    public class RecoveryFailedProgrammerState : ProgrammerState
    {
        public RecoveryFailedProgrammerState(ProgrammerStateMachine stateMachine) : base(stateMachine)
        {
        }

        public override async Task<ProgrammerState> EnterAsync(CancellationToken cancellationToken)
        {
            StateMachine.CommunicationsUI.DisplayProgrammerRecoveryFailed();

            if (StateMachine.CommunicationsManager.FittingType == FittingType.UpdateFirmware)
            {
                await StateMachine.CommunicationsManager.FittingSide.DoForApplicableSidesAsync(side =>
                    StateMachine.CommunicationsManager.ForcePermanentLiveDisconnectedModeAsync(side)).ConfigureAwait(false);
            }

            // Null ends the state loop, which then stops the device state machines.
            return null;
        }
    }
}
