using System.Threading;
using System.Threading.Tasks;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.TasksAndTaskRunner;
using ProFit.Framework.Components;
using PRINOZO.Common.Extensions.System;

namespace ProFit.Framework.Communications.StateMachines.DeviceStatus
{
    /// <summary>
    /// The abstract class used to intialize all states.
    /// </summary>
    public abstract class WiredDeviceState : IWiredDeviceState
    {
        /// <summary>
        /// Gets the state machine.
        /// </summary>
        protected IWiredDeviceStateMachine StateMachine
        {
            // Set once in the constructor and never null.
            get;
        }

        /// <summary>
        /// Gets the device model.
        /// </summary>
        protected IWiredDeviceModel DeviceModel
        {
            // Read from the state machine on each access rather than cached.
            get { return StateMachine.WiredDeviceModel; }
        }

        /// <summary>
        /// Gets the task runner from the state machine.
        /// </summary>
        protected ICommunicationsTaskRunner TaskRunner
        {
            // May be null; several states check this before running tasks.
            get { return StateMachine.CommunicationsManager.TaskRunner; }
        }

        /// <summary>
        /// Gets the IBasicLog to use for logging, it is defaulted to
        /// this type.
        /// </summary>
        protected IBasicLog Log { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="WiredDeviceState"/> class.
        /// </summary>
        /// <param name="stateMachine">The state machine.</param>
        protected WiredDeviceState(IWiredDeviceStateMachine stateMachine)
        {
            // Fails at construction so no state exists without a state machine.
            stateMachine.ThrowIfNull(nameof(stateMachine));
            StateMachine = stateMachine;
            // The logger is named after the concrete state type, not this base class.
            Log = BasicLogManager.GetLogger(GetType());
        }

        /// <summary>
        /// Enters the state.
        /// </summary>
        /// <returns>
        /// The state that should be entered next.  A <see langword="null"/> value should be returned if no further state transitions
        ///  are necessary.
        /// </returns>
        /// <exception cref="System.Exception">If an issue occurs entering the state.</exception>
        public abstract Task<IWiredDeviceState> EnterAsync(CancellationToken cancellationToken);

    }
}
