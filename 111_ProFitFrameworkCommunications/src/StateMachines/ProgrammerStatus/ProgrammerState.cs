using System.Threading;
using System.Threading.Tasks;
using ProFit.Framework.Components;
using ProFit.Framework.Communications.StateMachines.ProgrammerStatus;

namespace ProFit.Framework.Communications.StateMachines.ProgrammerStatus
{
    public abstract class ProgrammerState
    {
        protected ProFit.Framework.Communications.StateMachines.ProgrammerStatus.ProgrammerStateMachine StateMachine { get; }

        // It is recommended to access the log within the child class as this was not wrapped inside of an outstanding events check
        protected IBasicLog Log { get; }

        /// <summary>
        /// The logger is created for the concrete state type, so log entries name the actual state
        /// class.
        /// </summary>
        protected ProgrammerState(ProgrammerStateMachine stateMachine)
        {
            StateMachine = stateMachine;
            Log = BasicLogManager.GetLogger(GetType());
        }

        public abstract Task<ProgrammerState> EnterAsync(CancellationToken cancellationToken);
    }
}
