/*
 * Shows one warning when any active device's fitting configuration reports test mode, then always
 * moves on to CheckFittingTimeState. The warning appears once however many devices are in test
 * mode.
 */
using System.Threading.Tasks;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using ProFit.Framework.Communications;

namespace ProFit.Application.Main.StartFittingStateMachine.States
{
    public class CheckIsHearingAidInTestModeState : StartFittingStateBase
    {
        public CheckIsHearingAidInTestModeState(IStartFittingStateMachine stateMachine)
            : base(stateMachine)
        {
        }


        public override Task<StartFittingStateBase> EnterAsync()
        {
            if (this.IsInTestMode())
            {
                CommUI.ShowAidInTestModeWarning(string.Empty);
            }

            return Task.FromResult((StartFittingStateBase)this.StateMachine.StateFactory.CreateStartFittingState<CheckFittingTimeState>());
        }

        private bool IsInTestMode()
        {
            // Stops at the first device in test mode. Devices with no fitting configuration
            // feature count as not in test mode.
            foreach (var deviceModel in this.StateMachine.ActiveDeviceModels)
            {
                var fittingConfigurationFeature = deviceModel.FittingConfiguration;
                if (fittingConfigurationFeature != null && fittingConfigurationFeature.IsInTestMode())
                {
                    return true;
                }
            }

            return false;
        }
    }
}
