/*
 * Starts a factory reset instead of a fitting. With a wireless programmer, each device first gets
 * a silent reconnection plan that falls back to DoNotReconnectPlan. The reset dialog is then shown
 * for the fitting side and the model sides, and the run always moves to CancelFittingState.
 */
using ProFit.Framework.Communications.Connection;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Components;

namespace ProFit.Application.Main.StartFittingStateMachine.States;

public class ResetToFactorySettingsState : StartFittingStateBase
{
    public ResetToFactorySettingsState(IStartFittingStateMachine stateMachine) : base(stateMachine)
    {            
    }

    public override Task<StartFittingStateBase?> EnterAsync()
    {            
        if (StateMachine.ProgrammerModel.IsProgrammerWireless)
        {
            foreach (var deviceModel in StateMachine.ActiveDeviceModels)
            {
                var reconnectionPlanManager = deviceModel.GetDeviceModelComponent<IReconnectionPlanManager>();
                var silentReconnectReconnectionPlan = new SilentReconnectionPlan(reconnectionPlanManager, 0, 15, new DoNotReconnectPlan());
                reconnectionPlanManager.UseAlternateReconnectionPlan(silentReconnectReconnectionPlan);
            }
        }                       
           
        // Model sides are the sides whose aid was initially selected and that the fitting side
        // includes. Example: a Left-only fitting with both aids selected gives Left.
        var modelSide = StateMachine.StartFittingAids.GetTrueSide((aid, side) => aid.InitiallySelectedInFitting && StateMachine.FittingSide.IsSideIncluded(side));
        CommUI.ShowFactoryResetDialog(StateMachine.FittingSide, modelSide);

        return Task.FromResult<StartFittingStateBase?>(StateMachine.StateFactory.CreateStartFittingState<CancelFittingState>());
    }
}
