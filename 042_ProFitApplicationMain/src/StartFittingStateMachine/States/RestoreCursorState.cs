/*
 * Clears the fitting-in-progress cursor and returns null as the next state, which ends the chain.
 * CompleteLiveSessionConnectState and NavigateToStartingViewState both route here.
 */
using Zenrovio.Shared.Controls.WPF;

namespace ProFit.Application.Main.StartFittingStateMachine.States;

public class RestoreCursorState : StartFittingStateBase
{
    public RestoreCursorState(IStartFittingStateMachine stateMachine) : base(stateMachine)
    {
    }

    public override Task<StartFittingStateBase?> EnterAsync()
    {
        CommUI.UpdateCursor(false, CursorType.FittingInProgress);
        return Task.FromResult<StartFittingStateBase?>(null);
    }
}
