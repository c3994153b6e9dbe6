using System.Threading.Tasks;
using ProFit.Framework.Communications.TasksAndTaskRunner;
using PRINOZO.Common.Extensions.System;

using PRINOZO.Common.Logging;

namespace ProFit.Framework.Communications.StateMachines.WiredDiscovery
{
    /// <summary>
    /// This is the base class for all the wired discovery states
    /// </summary>
    public abstract class WiredDiscoveryState : IWiredDiscoveryState
    {
        /// <summary>
        /// Gets the state machine.
        /// </summary>
        /// <value>The state machine.</value>
        protected IWiredDiscoveryStateMachineWithDeviceData StateMachine { get; }

        /// <summary>
        /// Gets the task runner.
        /// </summary>
        /// <value>The task runner.</value>
        protected ICommunicationsTaskRunner TaskRunner => StateMachine.CommunicationsManager.TaskRunner;

        /// <summary>
        /// Each state takes the common logger when it is constructed.
        /// </summary>
        protected Logger Log { get; }


        /// <summary>
        /// Initializes a new instance of the <see cref="WiredDiscoveryState" /> class.
        /// </summary>
        /// <param name="stateMachine">The state machine.</param>
        protected WiredDiscoveryState(IWiredDiscoveryStateMachineWithDeviceData stateMachine)
        {
            // A null state machine throws before any property is assigned.
            stateMachine.ThrowIfNull(nameof(stateMachine));
            StateMachine = stateMachine;
            Log = Logger.Common();
        }

        /// <summary>
        /// Called when [enter].
        /// </summary>
        /// <param name="cancellationToken">Cancellation token to cancel task in background thread.</param>
        public abstract Task<IWiredDiscoveryState> EnterAsync(System.Threading.CancellationToken cancellationToken);
    }
}
