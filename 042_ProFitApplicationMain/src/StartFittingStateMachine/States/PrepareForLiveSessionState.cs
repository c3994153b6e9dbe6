/*
 * Closes the current session, adds the PreparedForLiveSession flag and routes by fitting type.
 * Device updates skip ahead to CreateFittingConditionsState, Reset goes to
 * ResetToFactorySettingsState, and every other type goes to CheckIsBrandedBySuiteState.
 */
using ProFit.Framework.Communications;

namespace ProFit.Application.Main.StartFittingStateMachine.States;

public class PrepareForLiveSessionState : StartFittingStateBase
{
    public PrepareForLiveSessionState(IStartFittingStateMachine stateMachine) : base(stateMachine)
    {
    }

    public override Task<StartFittingStateBase?> EnterAsync()
    {
        // The argument is false only for remote fittings.
        CommUI.CloseSession(StateMachine.FittingType != FittingType.RemoteFitting);
        StateMachine.Flags.Add(StartFittingStateSignals.PreparedForLiveSession);

        if (StateMachine.FittingType.IsDeviceUpdate())
        {
            return Task.FromResult<StartFittingStateBase?>(StateMachine.StateFactory.CreateStartFittingState<CreateFittingConditionsState>());
        }
        if (StateMachine.FittingType == FittingType.Reset)
        {
            return Task.FromResult<StartFittingStateBase?>(StateMachine.StateFactory.CreateStartFittingState<ResetToFactorySettingsState>());
        }
        return Task.FromResult<StartFittingStateBase?>(StateMachine.StateFactory.CreateStartFittingState<CheckIsBrandedBySuiteState>());            
    }
}
