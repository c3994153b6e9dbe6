/*
 * Shows the fitting-in-progress cursor and records whether the run began inside an active fitting
 * session. Remote fittings then go to EstablishRemoteConnectionState, and every other type goes to
 * CanStartFittingState.
 */
using ProFit.Framework.Communications;
using Zenrovio.Shared.Controls.WPF;

namespace ProFit.Application.Main.StartFittingStateMachine.States;

public class SetCursorState : StartFittingStateBase
{
    public SetCursorState(IStartFittingStateMachine stateMachine) : base(stateMachine)
    {
    }

    public override Task<StartFittingStateBase?> EnterAsync()
    {
        // The flag is recorded before the cursor changes and before any connection work, so it
        // captures the session state at the start of the run.
        if (CommUI.IsInFittingSession)
        {
            StateMachine.Flags.Add(StartFittingStateSignals.StartedFromActiveSession);
        }

        CommUI.UpdateCursor(true, CursorType.FittingInProgress);

        if (StateMachine.FittingType == FittingType.RemoteFitting)
        {
            return Task.FromResult<StartFittingStateBase?>(StateMachine.StateFactory.CreateStartFittingState<EstablishRemoteConnectionState>());
        }

        return Task.FromResult<StartFittingStateBase?>(StateMachine.StateFactory.CreateStartFittingState<CanStartFittingState>());
    }
}
