/*
 * Ping delay for a directly connected programmer: after the polling interval it moves on to
 * GetProgrammerStatusState, or returns null to end the run if the delay was cancelled.
 */
using ProFit.Framework.Configuration;
using ProFit.Framework.Communications.StateMachines.ProgrammerStatus;

namespace ProFit.Framework.Communications.StateMachines.ProgrammerStatus
{
    public class DelayBeforePingProgrammerState : BaseDelayBeforePingProgrammerState
    {
        public DelayBeforePingProgrammerState(ProgrammerStateMachine stateMachine) : base(stateMachine)
        {
        }

        protected override ProgrammerState GetNextProgrammerState(bool isCancelled)
        {
            if (!isCancelled)
            {
                return new GetProgrammerStatusState(StateMachine);
            }

            return null;
        }
    }
}
