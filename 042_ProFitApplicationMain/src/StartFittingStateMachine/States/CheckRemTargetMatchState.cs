/*
 * Finds the sides whose automatic real-ear measurement uses measured unaided gain without measured
 * model error. It asks CommUI to clear that measurement for those sides in one call, then always
 * continues to ClearHearingAidLockCodeState.
 */
using System.Threading.Tasks;
using PRINOZO.VirtualFitting.Features.MeasuredRealEarData;
using ProFit.Framework.Communications;
using ProFit.Framework.Components;

namespace ProFit.Application.Main.StartFittingStateMachine.States
{
    public class CheckRemTargetMatchState : StartFittingStateBase
    {
        public CheckRemTargetMatchState(IStartFittingStateMachine stateMachine)
            : base(stateMachine)
        {
        }

        public override Task<StartFittingStateBase> EnterAsync()
        {
            var sideHelper = new SideHelper();
            foreach (var deviceModel in this.StateMachine.ActiveDeviceModels)
            {
                var autoRealEarMeasurementSubFeature = deviceModel.VirtualHearingAid?.GetComponent<IMeasuredRealEarDataFeature>()?.AutoRealEarMeasurementSubFeature;
                var useMeasuredRealEarUnaidedGain = autoRealEarMeasurementSubFeature?.UseMeasuredRealEarUnaidedGain;
                var useMeasuredModelError = autoRealEarMeasurementSubFeature?.UseMeasuredModelError;
                // Missing features or unset values count as false, so such devices are never
                // added.
                if ((useMeasuredRealEarUnaidedGain.GetValueOrDefault(false)) && (!useMeasuredModelError.GetValueOrDefault(false)))
                {
                    sideHelper.Add(deviceModel.Side);
                }
            }

            // No clear call is made when no side qualified.
            if (!sideHelper.IsNone)
            {
                CommUI.ClearAutoRealEarMeasurement(sideHelper.Side);
            }

            return Task.FromResult((StartFittingStateBase)this.StateMachine.StateFactory.CreateStartFittingState<ClearHearingAidLockCodeState>());
        }
    }
}
