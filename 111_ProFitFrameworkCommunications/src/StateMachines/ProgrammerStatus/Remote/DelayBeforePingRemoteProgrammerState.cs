/*
 * Ping delay for a remote-fitting programmer: after the polling interval it enters
 * GetRemoteProgrammerStatusState, or returns null to end the run when cancelled.
 */
using ProFit.Framework.Communications.StateMachines.ProgrammerStatus;

namespace ProFit.Framework.Communications.StateMachines.ProgrammerStatus.Remote
{
    public class DelayBeforePingRemoteProgrammerState : BaseDelayBeforePingProgrammerState
    {
        public DelayBeforePingRemoteProgrammerState(ProgrammerStateMachine stateMachine) : base(stateMachine)
        {
        }

        protected override ProgrammerState GetNextProgrammerState(bool isCancelled)
        {
            if (!isCancelled)
            {
                return new GetRemoteProgrammerStatusState(StateMachine);
            }

            return null;
        }
    }
}
