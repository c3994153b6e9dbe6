using System;
using System.Threading;
using System.Threading.Tasks;
using ProFit.Framework.Components;

namespace ProFit.Framework.Communications.StateMachines.WirelessDiscovery
{

    /// <summary>
    /// Base class for supported (BLuetooth) states.
    /// </summary>
    public abstract class BleDiscoveryStateBase : IDiscoveryState, IDisposable
    {
        /// <summary>
        /// Initializes a new instance of <see cref="BleDiscoveryStateBase"/>.
        /// </summary>
        /// <param name="stateMachine">The state machine parent.</param>
        protected BleDiscoveryStateBase(BleDiscoveryStateMachine stateMachine)
        {
            StateMachine = stateMachine;

            // The logger takes the concrete type, so messages show which state wrote them.
            Log = BasicLogManager.GetLogger(this.GetType());
        }

        /// <summary>
        /// Abstract method to enter state.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <exception cref="OperationCanceledException">If cancelled. Precedence is transferred to previous state.</exception>
        /// <returns>The next state, or null.</returns>
        public abstract Task<IDiscoveryState> EnterAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Cleans up the state.
        /// </summary>
        public void Dispose()
        {
            // The machine disposes each state once it leaves it. Subclasses override Dispose(bool)
            // to release their own resources.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Cleans up the state, optionally only doing managed cleanup.
        /// </summary>
        /// <param name="disposing">Indicates whether or not to do unmanaged cleanup.</param>
        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Gets the state machine this state belongs to.
        /// </summary>
        protected BleDiscoveryStateMachine StateMachine { get; }

        protected IBasicLog Log { get; }

    }
}
