/*
 * Resets the lock code on every active device to "0" unless the IgnoreLockCode setting holds a
 * value other than empty or "false". It then continues to CommitParameterChangesState, or to
 * NavigateToStartingViewState for device updates.
 */
using System.Threading.Tasks;
using ProFit.Framework.Communications;
using ProFit.Framework.Configuration;


namespace ProFit.Application.Main.StartFittingStateMachine.States
{
    public class ClearHearingAidLockCodeState : StartFittingStateBase
    {
        public ClearHearingAidLockCodeState(IStartFittingStateMachine stateMachine)
            : base(stateMachine)
        {
        }

        public override Task<StartFittingStateBase> EnterAsync()
        {
            var ignoreLockCodeStr = AppConfigSettings.GetAppSettingFromAnywhere("IgnoreLockCode");
            if (string.IsNullOrEmpty(ignoreLockCodeStr) || ignoreLockCodeStr.ToLowerInvariant() == "false")
            {
                foreach (var deviceModel in this.StateMachine.ActiveDeviceModels)
                {
                    // Applies to all active devices, whatever lock code they held.
                    deviceModel.HearingAidLockCode = "0";
                }
            }

            return !this.StateMachine.FittingType.IsDeviceUpdate()
                       ? Task.FromResult((StartFittingStateBase)this.StateMachine.StateFactory.CreateStartFittingState<CommitParameterChangesState>())
                       : Task.FromResult((StartFittingStateBase)this.StateMachine.StateFactory.CreateStartFittingState<NavigateToStartingViewState>());
        }
    }
}
