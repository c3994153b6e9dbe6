/*
 * Records, for data tracking, the serial number of each aid on the fitting side that is not
 * branded by the suite. The SkipIsBrandedBySuiteCheck setting can switch this off. It only tracks
 * and never blocks; control always continues to SetFittingTimeState.
 */
using System.Threading.Tasks;
using ProFit.Framework.Configuration;
using ProFit.Framework.Communications;
using ProFit.DataTracking;


namespace ProFit.Application.Main.StartFittingStateMachine.States
{
    public class CheckIsBrandedBySuiteState : StartFittingStateBase
    {
        public CheckIsBrandedBySuiteState(IStartFittingStateMachine stateMachine)
            : base(stateMachine)
        {
        }

        public override Task<StartFittingStateBase> EnterAsync()
        {
            if (!CheckIsBrandedBySuiteState.SkipIsBrandedBySuiteCheckDueToConfigEntry())
            {
                foreach (var startFittingAid in this.StateMachine.StartFittingAids.ViewFrom(this.StateMachine.FittingSide))
                {
                    if (!startFittingAid.IsBrandedBySuite)
                    {
                        TrackData.TrackNonSuiteBrandedDeviceInFitting(startFittingAid.SerialNumber);
                    }
                }
            }

            return Task.FromResult((StartFittingStateBase)this.StateMachine.StateFactory.CreateStartFittingState<SetFittingTimeState>());
        }

        private static bool SkipIsBrandedBySuiteCheckDueToConfigEntry()
        {
            var skipCheckBoolValue = AppConfigSettings.GetAppSettingBool("SkipIsBrandedBySuiteCheck");

            // A setting with no value means the check runs; only an explicit true skips it.
            return skipCheckBoolValue.HasValue && skipCheckBoolValue.Value;
        }
    }
}
