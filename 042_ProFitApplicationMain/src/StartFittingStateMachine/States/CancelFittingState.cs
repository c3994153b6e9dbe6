/*
 * Cancels an in-progress start fitting by closing open fitting dialogs, then aborting the fitting
 * in a way that depends on the state machine's flags. Errors are logged rather than thrown, so it
 * always hands over to RestoreCursorState.
 */
using System;
using System.Threading.Tasks;
using ProFit.Framework.Communications;
using ProFit.Framework.UnhandledExceptions;

namespace ProFit.Application.Main.StartFittingStateMachine.States
{
    /// <summary>
    /// Represents the process of canceling a fitting on one or both sides of the aid.
    /// </summary>
    public class CancelFittingState : StartFittingStateBase
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="stateMachine">The hosting state machine.</param>
        public CancelFittingState(IStartFittingStateMachine stateMachine) : base(stateMachine)
        {
        }

        /// <inheritdoc />
        public override Task<StartFittingStateBase?> EnterAsync()
        {
            try
            {
                this.CommUI.CancelAllOpenFittingDialogs();

                // A fitting started from an active session that was never prepared for live
                // fitting aborts without exiting that session; every other case uses AbortFitting.
                if (this.StateMachine.Flags.Contains(StartFittingStateSignals.StartedFromActiveSession) &&
                    !this.StateMachine.Flags.Contains(StartFittingStateSignals.PreparedForLiveSession))
                {
                    this.CommUI.AbortFittingWithoutExitingSession();
                }
                else
                {
                    this.CommUI.AbortFitting();
                }
            }
            catch (Exception e)
            {
                // Swallowing the exception keeps the machine moving to RestoreCursorState;
                // rethrowing would reach the machine's generic handler, which enters another
                // CancelFittingState.
                this.Log.Error(nameof(CancelFittingState), "Unexpected error canceling the start fitting state machine.", e);
            }

            return Task.FromResult<StartFittingStateBase?>(this.StateMachine.StateFactory.CreateStartFittingState<RestoreCursorState>());
        }
    }
}
