/*
 * Stamps the current UTC time as the fitting time on each connected active device, then moves to
 * CheckForPediatricConflictsState.
 */
using ProFit.Framework.Communications;

namespace ProFit.Application.Main.StartFittingStateMachine.States;

public class SetFittingTimeState : StartFittingStateBase
{
    public SetFittingTimeState(IStartFittingStateMachine stateMachine) : base(stateMachine)
    {
    }

    public override Task<StartFittingStateBase?> EnterAsync()
    {
        // Disconnected devices keep their earlier FittingTime. UtcNow is read separately for each
        // device, so the stamps can differ slightly.
        foreach (var deviceModel in StateMachine.ActiveDeviceModels.Where(deviceModel => deviceModel.InstrumentConnectionStatusProvider.InstrumentConnectionStatus.IsConnected()))
        {                
            deviceModel.FittingConfiguration.FittingTime = DateTimeOffset.UtcNow;                
        }

        return Task.FromResult<StartFittingStateBase?>(StateMachine.StateFactory.CreateStartFittingState<CheckForPediatricConflictsState>());
    }        
}
